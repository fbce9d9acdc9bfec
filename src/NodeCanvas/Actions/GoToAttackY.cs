/*
 * Moves an enemy vertically to line up with the current enemy target's y while keeping its own x,
 * and turns it to face the target. It succeeds once the vertical gap is within Radius and fails if
 * the target becomes invalid.
 */
using GAF.Extras;
using BELTENIX;
using BELTENIX.Steering;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Category("BELTENIX - AI")]
  [Name("Go To Attack Y")]
  [AgentType(typeof (Enemy))]
  public class GoToAttackY : ActionTask
  {
    public BBFloat Radius = .5f;

    private FollowPath steering = new FollowPath();

    public SteeringBehaviourHandle Behaviour
    {
      get { return (agent as Enemy).SteeringBehaviourSlots[0]; }
    }

    public Entity CharacterAgent
    {
      get { return agent.GetComponent<Entity>(); }
    }

    protected override string info
    {
      get { return "Go To Attack Y"; }
    }

    protected override void OnExecute()
    {
      Behaviour.Target = steering;
      FollowY();
    }

    protected override void OnUpdate()
    {
      FollowY();
    }

    protected override void OnStop()
    {
      if (Behaviour.Target == steering)
      {
        Behaviour.Target = null;
      }
    }

    private void FollowY()
    {
      Entity target = Gameplay.Instance.EnemyTarget;
      if (target.IsValidTarget(DamageType.None))
      {
        var targetLocation = target.transform.position;
        float delta = targetLocation.y - agent.transform.position.y;
        Vector2 destination = agent.transform.position;
        destination.y += delta;
        // No completion callback is passed, so arrival is judged only by the delta check below, on
        // execute and on every update.
        steering.SetDestination(agent.transform.position, destination);
        CharacterAgent.Steering.LookAt(targetLocation.XY());

        // E.g. agent y=1.2 and target y=1.5 give a delta of 0.3, which is within the default 0.5,
        // so the task ends at once.
        if (Mathf.Abs(delta) <= Radius)
        {
          EndAction(true);
        }
      }
      else
      {
        EndAction(false);
      }
    }
  }
}
