/*
 * Condition that is true when the agent is vertically aligned with the current enemy target within
 * Radius, optionally faces the target, and optionally is horizontally closer than MinX.
 */
using GAF.Extras;
using BELTENIX.Driving;
using BELTENIX.Steering;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
  [AgentType(typeof (Entity))]
  [Name("At Attack Y")]
  [Category("BELTENIX - AI")]
  public class AtAttackY : ConditionTask
  {
    public Entity Agent
    {
      get
      {
        return agent as Entity;
      }
    }

    public BBFloat Radius = .5f;
    public BBFloat MinX = 0;
    public BBBool RequireFacing = true;

    protected override string info
    {
      get
      {
        return "At Attack Y";
      }
    }

    protected override bool OnCheck()
    {
      var heroPosition = BELTENIX.Gameplay.Instance.EnemyTarget.transform.position;
      var toHero = heroPosition - Agent.transform.position;
      var scaleX = Agent.transform.localScale.x;
      // Facing comes from the sign of the x scale, where negative means facing left; a target
      // exactly level in x counts as being to the right.
      var facingLeft = scaleX < 0;
      var heroLeft = toHero.x < 0;
      var facingCorrectly = facingLeft && heroLeft || !facingLeft && !heroLeft;

      // MinX of 0 turns off the horizontal check; e.g. MinX 2 passes a gap of 1.5 and fails a gap
      // of 2.5.
      return
        Mathf.Abs(toHero.y) <= Radius
        && (!RequireFacing || facingCorrectly)
        && (MinX != 0 ? (MinX > Mathf.Abs(agent.transform.position.x - heroPosition.x)) : true);
    }
  }
}
