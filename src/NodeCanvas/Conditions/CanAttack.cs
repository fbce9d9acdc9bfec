/*
 * Condition that returns the agent entity's own CanAttack result unchanged.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Conditions
{
  [AgentType(typeof (Entity))]
  [Category("BELTENIX - AI")]
  [Name("Can Attack")]
  public class CanAttack : ConditionTask
  {
    protected override string info { get { return "Can Attack"; } }

    protected override bool OnCheck()
    {
      // The agent cast assumes the Entity agent type declared on the class.
      return (agent as Entity).CanAttack();
    }
  }
}
