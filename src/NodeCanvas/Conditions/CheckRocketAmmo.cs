/*
 * Condition that is true when the hero car agent holds at least Threshold rockets.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [Description("Check to see if the given HeroCar has at least this much rocket ammo.")]
  [Category("BELTENIX - AI")]
  [Name("Check Rocket Ammo")]
  [AgentType(typeof (HeroCar))]
  public class CheckRocketAmmo : ConditionTask
  {
    public HeroCar Agent { get { return agent as HeroCar; } }
    public BBInt Threshold;

    protected override string info
    {
      get
      {
        return "Rocket Ammo >= " + Threshold.value;
      }
    }

    protected override bool OnCheck()
    {
      // Inclusive bound: with Threshold 3, holding exactly 3 rockets passes.
      return Agent.RocketAmmo >= Threshold;
    }
  }

}
