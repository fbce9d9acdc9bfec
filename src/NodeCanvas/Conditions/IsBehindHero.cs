/*
 * Condition that is true when the hero car is not boosting and the agent sits exactly one slot
 * below the hero's slot.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [Name("Is Behind Hero")]
  [Category("BELTENIX - Driving AI")]
  [AgentType(typeof(DrivingGridNavigator))]
  public class IsBehindHero : ConditionTask
  {
    private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

    protected override string info
    {
      get { return "Is Behind Hero"; }
    }

    protected override bool OnCheck()
    {
      // E.g. with the hero in slot 4, only an agent in slot 3 matches, whatever its lane.
      return !HeroCar.Instance.IsBoosting && navigator.Slot == (HeroCar.Instance.DrivingGridNavigator.Slot-1);
    }
  }
}
