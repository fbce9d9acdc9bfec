/*
 * Makes a driving enemy change lane in a random direction and tries the opposite direction if the
 * first one is blocked. It fails if it cannot move at all. While it tries, objects on the "Props"
 * layer also count as obstacles.
 */
using GAF.Extras;
using BELTENIX.Driving;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
  [Category("BELTENIX - Driving AI")]
  [AgentType(typeof(DrivingEnemy))]
  [Name("Move Up or Down Randomly")]
  public class MoveUpDown : ActionTask
  {
    public DrivingEnemy Agent { get { return agent as DrivingEnemy; } }

    protected override string info { get { return "Move Up or Down Randomly"; } }

    protected override void OnExecute()
    {
      if (!Agent.CanMove())
      {
        EndAction(false);
        return;
      }

      DrivingGridNavigator navigator = Agent.GetComponent<DrivingGridNavigator>();
      DirectionType dir = MathExtensions.RandomChance(.50f) ? DirectionType.Up : DirectionType.Down;
      LayerMask originalMask = navigator.ObstacleMask;
      // The widened mask is temporary; both exit paths put back the original mask.
      navigator.ObstacleMask = navigator.ObstacleMask | LayerMask.GetMask("Props");

      if (!navigator.TryMove(dir))
      {
        if (!navigator.TryMove(dir == DirectionType.Up ? DirectionType.Down : DirectionType.Up))
        {
          navigator.ObstacleMask = originalMask;
          EndAction(false);
          return;
        }
      }

      navigator.ObstacleMask = originalMask;
      EndAction(true);
    }
  }
}
