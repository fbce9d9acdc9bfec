/*
 * Copies a blackboard integer into the truck agent's TargetSlot and always succeeds at once.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Category("BELTENIX - Driving AI")]
  [Name("Set Target Slot")]
  [AgentType(typeof(Truck))]
  public class SetTargetSlot : ActionTask
  {
    public Truck Truck { get { return agent as Truck; } }

    protected override string info { get { return "Set Target Slot"; } }

    public BBInt Slot;

    protected override void OnExecute()
    {
      // The blackboard value is read when the action runs, so later changes to it have no effect
      // until the next run.
      Truck.TargetSlot = Slot;
      EndAction(true);
    }
  }
}
