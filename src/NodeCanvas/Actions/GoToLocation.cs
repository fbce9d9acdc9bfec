/*
 * Sends an enemy along a FollowPath to a GameObject's position or, if none is set, to a fixed
 * blackboard point. It uses the steering slot chosen by SteeringSlot, and the path's completion
 * callback ends the task.
 */
using GAF.Extras;
using BELTENIX.Steering;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Name("Go To Location")]
  [Category("BELTENIX - AI")]
  [AgentType(typeof (Enemy))]
  public class GoToLocation : ActionTask
  {
    public BBGameObject Location;
    public BBVector2 LocationPoint;
    /// <summary>
    /// Cast to int to index SteeringBehaviourSlots, so the enum's values must match the slot
    /// indices.
    /// </summary>
    public Enemy.SteeringSlots SteeringSlot;
    public BBFloat Radius = .1f;

    private FollowPath steering = new FollowPath();

    public SteeringBehaviourHandle Behaviour
    {
      get { return (agent as Enemy).SteeringBehaviourSlots[(int)SteeringSlot]; }
    }

    protected override string info
    {
      get { return "Go To Location " + (Location.isNull ? LocationPoint.ToString() : Location.ToString()); }
    }

    protected override void OnExecute()
    {
      Behaviour.Target = steering;
      steering.ArriveRadius = Radius;
      Follow();
    }

    protected override void OnUpdate()
    {
      // A fixed point cannot move, so the destination is refreshed only while following a
      // GameObject.
      if (!Location.isNull)
      {
        Follow();
      }
    }

    protected override void OnStop()
    {
      // Clear the slot only if this task's behaviour is still in it.
      if (Behaviour.Target == steering)
      {
        Behaviour.Target = null;
      }
    }

    private void Follow()
    {
      Vector2 point;
      if (!Location.isNull)
      {
        point = Location.value.transform.position.XY();
      }
      else
      {
        point = LocationPoint.value;
      }

      steering.SetDestination(agent.transform.position, point, Finished);
    }

    private void Finished(bool succeeded)
    {
      EndAction(succeeded);
    }
  }
}
