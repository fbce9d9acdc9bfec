/*
 * Moves an enemy along a path to a spot from which its named melee attack can hit the current
 * enemy target, using a FollowPath in steering slot 0. Every update looks up the attack state
 * again, checks the target again and resets the destination. The path's completion callback ends
 * the task with its success flag.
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
  [Name("Go To Attack Location")]
  [Category("BELTENIX - AI")]
  [AgentType(typeof (Enemy))]
  public class GoToAttackLocation : ActionTask
  {
    /// <summary>
    /// Key into the entity's StatesByKey; the state found must implement IMeleeAttackState or the
    /// task fails.
    /// </summary>
    public string AttackKey = "Punch";
    public float ArriveRadius = .1f;

    private FollowPath steering = new FollowPath();

    public SteeringBehaviourHandle Behaviour
    {
      get { return (agent as Enemy).SteeringBehaviourSlots[0]; }
    }

    public Entity EntityAgent
    {
      get { return agent.GetComponent<Entity>(); }
    }

    protected override string info
    {
      get { return "Go To Attack Location"; }
    }

    protected override void OnExecute()
    {
      Behaviour.Target = steering;
      steering.ArriveRadius = ArriveRadius;
      Follow();
    }

    protected override void OnUpdate()
    {
      Follow();
    }

    protected override void OnStop()
    {
      // Leave the slot alone if another task has taken it since.
      if (Behaviour.Target == steering)
      {
        Behaviour.Target = null;
      }
    }

    private void Follow()
    {
      Entity target = Gameplay.Instance.EnemyTarget;
      IEntityState state;
      if (!EntityAgent.StatesByKey.TryGetValue(AttackKey, out state))
      {
        Debug.LogWarning("Not a valid entity state.");
        EndAction(false);
        return;
      }

      IMeleeAttackState attack = state as IMeleeAttackState;

      if (attack == null)
      {
        Debug.LogWarning("Not a valid attack state.");
        EndAction(false);
        return;
      }

      // Target validity is checked against the attack's own damage type, not against
      // DamageType.None.
      if (target.IsValidTarget(attack.DamageType))
      {
        Vector2 validAttackLocation = attack.GetAttackTargetLocation();
        steering.SetDestination(agent.transform.position, validAttackLocation, Finished);
      }
      else
      {
        EndAction(false);
        return;
      }
    }

    /// <summary>
    /// Passed to SetDestination as the completion callback; it forwards the path's result as the
    /// task result.
    /// </summary>
    private void Finished(bool succeeded)
    {
      EndAction(succeeded);
    }
  }
}
