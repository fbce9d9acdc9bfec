/*
 * Shifts a driving agent one lane toward the hero car's lane when it is more than Offset lanes
 * away, and succeeds only if a move was actually made.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [AgentType(typeof(DrivingGridNavigator))]
  [Name("Move Towards Hero Lane")]
  [Category("BELTENIX - Driving AI")]
  public class MoveTowardsHeroLane : ActionTask
  {
    private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

    public BBInt Offset;

    protected override string info
    {
      get { return "Move Towards Hero Lane"; }
    }

    protected override void OnExecute()
    {
      var heroDrivingNavigator = HeroCar.Instance.DrivingGridNavigator;
      bool result = false;
      // E.g. agent lane 1, Offset 1, hero lane 3: 2 < 3, so it moves up. With hero lane 2 neither
      // branch fires and the task fails.
      if (navigator.Lane + Offset < heroDrivingNavigator.Lane)
      {
        result = navigator.TryMove(DirectionType.Up);
      }
      else if (navigator.Lane - Offset > heroDrivingNavigator.Lane)
      {
        result = navigator.TryMove(DirectionType.Down);
      }

      EndAction(result);
    }
  }
}
