/*
 * Condition that is true when the grid cell in the next lane up or down, at the agent's current
 * slot, has no occupant.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [Name("Is Lane Clear")]
  [AgentType(typeof(DrivingGridNavigator))]
  [Category("BELTENIX - Driving AI")]
  public class IsLaneClear : ConditionTask
  {
    private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

    public bool Above;

    protected override string info
    {
      get { return "Is Lane " + (Above ? "Above" : "Below") + " Clear"; }
    }

    protected override bool OnCheck()
    {
      // Lane + 1 is above and Lane - 1 is below; e.g. lane 2, slot 5 with Above checks cell (3,
      // 5).
      return DrivingTarget.Instance.GetOccupant(navigator.Lane + (Above ? 1 : -1), navigator.Slot) == null;
    }
  }
}
