/*
 * Shows the hero's super resource as a row of tank widgets. Start subscribes to the resource's
 * fill changes and forces one update so the bar is right before any change arrives. Each update
 * first rebuilds the row if the tank count differs. It then pours the total fill across the tanks
 * from left to right. Tanks are loaded from a Resources prefab and placed TankPadding apart along
 * x.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    public class SuperBar : MonoBehaviour
    {
        public float TankPadding = 50f;

        private List<SuperTank> superTanks = new List<SuperTank>();

        void Start ()
        {
            // Listen to the hero's super resource
            Hero hero = Gameplay.Instance.Hero;
            hero.Super.OnFillChanged += OnSuperChanged;
            
            // Force initial update
            UpdateTankStates(hero.Super.FillAmount, hero.Super.TankCount);
        }

        void OnDestroy ()
        {
            Gameplay.Instance.Hero.Super.OnFillChanged -= OnSuperChanged;
        }
        
        private void OnSuperChanged ()
        {
            Hero hero = Gameplay.Instance.Hero;
            UpdateTankStates(hero.Super.FillAmount, hero.Super.TankCount);
        }
        
        
        private void UpdateTankStates (float fillAmount, int tankCount)
        {
            // The row is rebuilt only when the count changes, so plain fill changes reuse the
            // existing tanks. A count of zero leaves an empty row.
            if (superTanks.Count != tankCount)
            {
                CreateTanks(tankCount);
            }
            
            float amount = fillAmount;
            
            foreach (SuperTank tank in superTanks)
            {
                // SetFill keeps at most 1 and returns what the tank kept, so the rest carries on
                // to the next tank. Example with fill 2.4 and three tanks: the first keeps 1 (1.4
                // left), the second keeps 1 (0.4 left) and the third shows 0.4.
                amount = Mathf.Clamp(amount - tank.SetFill(amount), 0f, tankCount);
            }
        }
        
        private void CreateTanks(int count)
        {
            // Remove any existing tanks
            foreach (SuperTank tank in superTanks)
            {
                Destroy(tank.gameObject);
            }
            superTanks.Clear();
            
            // Instantiate all the tanks
            for (int i = 0; i < count; ++i)
            {
                SuperTank tank = CreateNewTank();
            
                // Position tank
                Vector3 position = tank.transform.localPosition;
                    
                // Example: with the default padding, the tank at index 2 sits at x = 100.
                position.x = i * TankPadding;
                
                tank.transform.localPosition = position;
                
                superTanks.Add(tank);
            }
        }
        
        private SuperTank CreateNewTank()
        {
            // Instantiate as a sibling so the anchors are correct
            SuperTank tank = Instantiate(Resources.Load<SuperTank>("Prefabs/UI/HUD/SuperTank"), this.transform.position, Quaternion.identity);
            // Keeping the world position leaves the tank where it was spawned, at this bar's
            // origin, before CreateTanks overwrites its local x.
            tank.transform.SetParent(this.transform, worldPositionStays:true);
            tank.transform.localScale = Vector3.one;

            return tank;
        }
    }
}
