/*
 * Checks whether this object stands in the right lane and slot relative to the hero car on the
 * driving grid. Each axis takes a rule: None always passes, Same needs equal values, and Adjacent
 * needs a difference of exactly one. The car and both navigators are looked up once in Start.
 * Check fails when there is no car, or when a rule needs a navigator that is missing.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
    public class DrivingAttackRequirements : MonoBehaviour
    {
        public enum RequirementType
        {
            None,
            Same,
            Adjacent,
        }

        public RequirementType LaneRequirement;
        public RequirementType SlotRequirement;

        HeroCar car;
        DrivingGridNavigator navigator;
        DrivingGridNavigator carNavigator;
        // Use this for initialization
        void Start()
        {
            // If no car exists at Start, the navigators stay null and Check returns false from
            // then on.
            car = HeroCar.Instance;

            if (car == null)
                return;

            navigator = GetComponent<DrivingGridNavigator>();
            carNavigator = car.GetComponent<DrivingGridNavigator>();
        }

        public bool Check()
        {
            if (car == null)
                return false;

            // The navigators are only required when some rule uses them, so None/None passes even
            // without them.
            if(LaneRequirement != RequirementType.None || SlotRequirement != RequirementType.None)
            {
                if (navigator == null || carNavigator == null)
                    return false;
            }

            bool laneOK = false;
            switch (LaneRequirement)
            {
                case RequirementType.None:
                    laneOK = true;
                    break;
                case RequirementType.Same:
                    laneOK = navigator.Lane == carNavigator.Lane;
                    break;
                case RequirementType.Adjacent:
                    // For example, lanes 2 and 3 pass, while lanes 2 and 4, or equal lanes, fail.
                    laneOK = MathExtensions.Abs(navigator.Lane - carNavigator.Lane) == 1;
                    break;
            }

            bool slotOK = false;
            switch (SlotRequirement)
            {
                case RequirementType.None:
                    slotOK = true;
                    break;
                case RequirementType.Same:
                    slotOK = navigator.Slot == carNavigator.Slot;
                    break;
                case RequirementType.Adjacent:
                    slotOK = MathExtensions.Abs(navigator.Slot - carNavigator.Slot) == 1;
                    break;
            }

            return laneOK && slotOK;
        }
    }
}
