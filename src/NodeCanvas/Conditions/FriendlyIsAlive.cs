/*
 * Condition that fails when the agent is not a Prop or its health reports dead, and passes
 * otherwise.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [AgentType(typeof(Prop))]
  [Name("Friendly Is Alive")]
  [Category("BELTENIX - AI")]
  public class FriendlyIsAlive : ConditionTask
  {
    public Prop Agent { get { return agent as Prop; } }

    protected override string info
    {
      get { return "Friendly is alive"; }
    }

    protected override bool OnCheck()
    {
      // The as cast gives null for agents of other types.
      if (Agent == null)
      {
        return false;
      }

      if (Agent.Health.IsDead())
      {
        return false;
      }

      return true;
    }
  }
}
