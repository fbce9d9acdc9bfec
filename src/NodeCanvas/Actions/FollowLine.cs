/*
 * Moves an enemy along a RiderPath by aiming an approach steering, held in the enemy's first
 * steering slot, at the current point. Execute and each update call Move, which advances the index
 * on arrival; at an endpoint it may pause, reverses for BackAndForth, or wraps around.
 */
using BELTENIX.Steering;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions {

	///<summary>The enemy follows and executed a line</summary>
	[Category("BELTENIX - AI")]
	[Name("Follow Line")]
	[Task.AgentType(typeof(Enemy))]
	public class FollowLine : ActionTask {

		private const float APPROACH_THRESHOLD = .2f;

		private bool isGoingForward;

		public RiderPath path;

		private int pathIndex;

		private float pauseTimer;

		private ApproachLocationSteering steering = new ApproachLocationSteering();
		
		public SteeringBehaviourHandle Behaviour => ((Enemy)agent).SteeringBehaviourSlots[0];

		protected override string info => "Follow Line";

		protected override void OnExecute() {
			Behaviour.Target = steering;

			if (path == null) {
				EndAction(false);
				return;
			}

			isGoingForward = path.Type != RiderPath.MoveType.Backwards;
			Move();
		}

		protected override void OnUpdate() {

			// Move still runs while paused, updating the target while the slot is empty.
			if (pauseTimer > 0) {
				pauseTimer -= Time.deltaTime;
				if (pauseTimer <= 0)
					Resume();
			}

			Move();
		}

		protected override void OnStop() {
			// Clears the slot only if this task still owns it, leaving another task's steering in
			// place.
			if (Behaviour.Target == steering)
				Behaviour.Target = null;
		}
		

		private bool HasArrivedAtTarget() {
			return Vector2.Distance(path.Points[pathIndex], transform.position.XY()) < APPROACH_THRESHOLD;
		}

		private bool IsAtEndpoint() {
			return isGoingForward && pathIndex == path.Points.Length - 1 || !isGoingForward && pathIndex == 0;
		}

		private void Move() {
			if (HasArrivedAtTarget()) {
				if (IsAtEndpoint()) {
					Pause();
					
					// If we should turn around:
					if (path.Type == RiderPath.MoveType.BackAndForth)
						isGoingForward = !isGoingForward;
				}

				// Adding Length-1 then taking the modulo steps back one without going negative:
				// with 4 points, index 0 becomes 3.
				pathIndex += isGoingForward ? 1 : path.Points.Length-1;
				pathIndex %= path.Points.Length;
			}

			steering.TargetLocation = path.Points[pathIndex];
		}

		private void Pause() {
			// A zero or negative duration skips the pause, so steering stays active.
			if (path.PauseDuration > 0) {
				pauseTimer = path.PauseDuration;
				Behaviour.Target = null;
			}
		}

		private void Resume() {
			Behaviour.Target = steering;
		}
	}
}
