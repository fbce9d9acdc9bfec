/*
 * Picks a point past the target on its far side from the agent and writes it to a blackboard
 * Vector2, then succeeds at once; the agent itself is not moved.
 */
using System;
using GAF.Extras;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Name("Change Side")]
  [Description("Return a point behind the target")]
  [Category("BELTENIX - AI")]
  [AgentType(typeof (Enemy))]
  public class ChangeSide : ActionTask
  {
    public BBGameObject Target;
    public BBFloat MinRadius;
    public BBFloat MaxRadius;
    [BlackboardOnly]
    public BBVector2 SaveAs;

    protected override string info
    {
      get { return "Change Side " + (Target.isNull ? "Agent" : Target.ToString()); }
    }

    protected override void OnExecute()
    {
      Vector2 targetPosition = Target.isNull ? agent.transform.position : Target.value.transform.position;
      // If the target is to the right (dx > 0) the point goes further right; otherwise it goes
      // left. A zero offset, as when Target is unset, gives -1.
      float side = targetPosition.x - agent.transform.position.x > 0 ? 1f : -1;
      // Equal radii skip the random call and use MinRadius exactly.
      float length = MinRadius.value == MaxRadius.value ? MinRadius.value : UnityEngine.Random.Range(MinRadius, MaxRadius);
      // Y is 80% agent height plus 20% target height; e.g. agent y=5 and target y=0 give y=4.
      Vector2 newPoint = new Vector2(side * length + targetPosition.x, agent.transform.position.y * .8f + targetPosition.y * .2f);
      SaveAs.value = newPoint;
      EndAction(true);
    }
  }
}
