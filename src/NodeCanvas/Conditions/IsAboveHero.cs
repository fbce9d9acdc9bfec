/*
 * Condition that is true when the agent's lane number is strictly greater than the hero car's;
 * sharing the hero's lane gives false.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [Name("Is Above Hero")]
  [Category("BELTENIX - Driving AI")]
  [AgentType(typeof(DrivingGridNavigator))]
  public class IsAboveHero : ConditionTask
  {
    private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

    protected override string info
    {
      get { return "Is Above Hero"; }
    }

    protected override bool OnCheck()
    {
      // Higher lane numbers count as above, just as IsLaneClear checks Lane + 1 for the lane
      // above.
      return navigator.Lane > HeroCar.Instance.DrivingGridNavigator.Lane;
    }
  }
}
