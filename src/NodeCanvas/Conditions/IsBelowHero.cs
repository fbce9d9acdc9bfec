/*
 * Condition that is true when the agent's lane number is strictly less than the hero car's; the
 * same lane gives false.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [Name("Is Below Hero")]
  [Category("BELTENIX - Driving AI")]
  [AgentType(typeof(DrivingGridNavigator))]
  public class IsBelowHero : ConditionTask
  {
    private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

    protected override string info
    {
      get { return "Is Below Hero"; }
    }

    protected override bool OnCheck()
    {
      // Mirror of IsAboveHero: with the hero in lane 2, agents in lanes 0 and 1 pass.
      return navigator.Lane < HeroCar.Instance.DrivingGridNavigator.Lane;
    }
  }
}
