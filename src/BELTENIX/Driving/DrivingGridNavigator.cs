/*
 * Moves one car around the grid kept by DrivingTarget. The car claims a lane-and-slot cell there,
 * sets targetLocalPosition to that cell's grid point, and Update slides the transform toward it
 * each frame, adding a looping sideways drift. A lane change first pushes any car in the way in
 * the same direction, recursively, and then tweens Y with DOTween. A slot change only moves the
 * target and lets Update carry X. A failed lane change wobbles the car and, for the hero when
 * blocked, queues a retry that Update repeats for a short while; a shoved car ignores its own lane
 * inputs until ShoveCooldown elapses.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;

namespace BELTENIX.Driving
{
	public class DrivingGridNavigator : MonoBehaviour, IPausable
	{

		/// <summary>
		/// The drift swings driftOffsetX between +0.3 and -0.3 units, each leg taking a random 1–2
		/// s span, halved for the first and last legs.
		/// </summary>
		private const float SLOT_DRIFT_AMPLITUDE = 0.3f;
		private const float SLOT_DRIFT_TIME_MIN = 1f;
		private const float SLOT_DRIFT_TIME_MAX = 2f;

		/// <summary>
		/// The fraction of a shove's duration that passes before the car actually moves; a hero car
		/// holds its lane longer than an enemy.
		/// </summary>
		private const float SHOVE_DELAY_MULTIPLIER_HERO = 0.75f;
		private const float SHOVE_DELAY_MULTIPLIER_ENEMY = 0.55f;
		private const float SHOVE_TIME_MULTIPLIER = 0.75f;
		private const float SHOVE_AMPLITUDE = 3.25f;

		/// <summary>
		/// A failed lane change nudges the car 0.3 units toward the requested lane over a third of
		/// 0.24 s, then returns over the other two thirds.
		/// </summary>
		private const float LANE_CHANGE_FAIL_WOBBLE_AMPLITUDE = 0.3f;
		private const float LANE_CHANGE_FAIL_WOBBLE_TIME = 0.24f;

		/// <summary>
		/// Units per second on each axis: X limits Update's slide, and Y sets lane-change tween
		/// durations.
		/// </summary>
		public Vector2 Speed;
		public int StartingLane;
		public bool CanDrift;
		public float SpawnOffsetX;
		public float ShoveCooldown;
		public LayerMask ObstacleMask;
		public float LaneChangeQueueDuration = 0.25f;

		private bool wasShoved;
		public bool WasShoved { get { return wasShoved; } }

		public int StartingSlot;
		public int Lane { get; private set; }
		public int Slot { get; private set; }

		private bool isInDrivingGrid;
		private Vector2 targetLocalPosition;
		private float driftOffsetX;

		private DrivingTarget drivingTarget;
		private Entity entity;
		private bool isHeroCar;
		private bool isBossTruck;
		/// <summary>
		/// Holds +1 or -1 while the hero keeps retrying a blocked lane change each frame; 0 means
		/// nothing is queued.
		/// </summary>
		private int queuedLaneChange;

		public PauseFlags PauseFlags { get { return PauseFlags.Entities; } }

		public event Action<bool> ChangedLane;
		public event Action<int> Shoved;
		public event Action EnteredDrivingGrid;

		/// <summary>
		/// Whether the current position in the grid was set successfully.
		/// It fails when the target position is occupied.
		/// </summary>
		public bool TrySetGridPosition(int newLane, int newSlot, bool spawning = false)
		{
			if(drivingTarget.GetOccupant(newLane, newSlot) != null)
			{
				// An occupied cell leaves the car where it was; during a spawn it also marks the
				// car as off the grid, so Update keeps retrying the cell.
				if(spawning)
				{
					IsInDrivingGrid = false;
				}
				return false;
			}
			// The old cell is freed only if one was held. On first entry the setter raises
			// EnteredDrivingGrid before Lane and Slot take their new values.
			if(IsInDrivingGrid)
			{
				drivingTarget.ClearOccupant(Lane, Slot);
			}
			else { IsInDrivingGrid = true; }
			Lane = newLane;
			Slot = newSlot;
			drivingTarget.SetOccupant(Lane, Slot, this);
			// Only the target moves here; Update or a lane tween carries the transform there.
			targetLocalPosition = drivingTarget.GetGridPoint(Lane, Slot);

			return true;
		}
		public bool IsInDrivingGrid
		{
			get { return isInDrivingGrid; }
			private set
			{
				isInDrivingGrid = value;
				if(isInDrivingGrid && EnteredDrivingGrid != null)
				{
					EnteredDrivingGrid();
				}
			}
		}

		public Vector2 LaneMoveDirection
		{
			get
			{
				// Being within 0.01 units of the target lane counts as arrived, so the result is
				// zero; LaneChanger reads this to tell which way a car is crossing.
				if(MathExtensions.FuzzyEquals(targetLocalPosition.y, transform.localPosition.y, 0.01f)) { return Vector2.zero; }
				else if(targetLocalPosition.y > transform.localPosition.y) { return Vector2.up; }
				else if(targetLocalPosition.y < transform.localPosition.y) { return Vector2.down; }
				else { return Vector2.zero; }
			}
		}
		public bool IsMovingX { get { return !MathExtensions.FuzzyEquals(targetLocalPosition.x, transform.localPosition.x, 0.01f); } }
		public bool IsMovingY { get { return !MathExtensions.FuzzyEquals(targetLocalPosition.y, transform.localPosition.y, 0.01f); } }
		public bool IsMoving
		{
			get { return IsMovingX || IsMovingY; }
		}


		public bool IsTweeningY { get; private set; }


		private void Awake()
		{
			drivingTarget = DrivingTarget.Instance;
			entity = GetComponent<Entity>();

			var heroCar = GetComponent<HeroCar>();
			isHeroCar = heroCar != null;

			var bossTruck = GetComponent<BossTruck>();
			isBossTruck = bossTruck != null;

			if(CanDrift)
			{
				// SetId(this) keeps this loop apart from the lane tweens, which use transform as
				// their id, so DOTween.Kill(transform) never stops the drift. The random spans are
				// drawn once here, so every loop repeats the same timings.
				var driftSequence = DOTween.Sequence().SetLoops(-1).SetId(this);

				driftSequence.Append(DOTween.To(() => driftOffsetX, f => driftOffsetX = f, SLOT_DRIFT_AMPLITUDE, UnityEngine.Random.Range(SLOT_DRIFT_TIME_MIN, SLOT_DRIFT_TIME_MAX) / 2).SetEase(Ease.OutSine));
				driftSequence.Append(DOTween.To(() => driftOffsetX, f => driftOffsetX = f, -SLOT_DRIFT_AMPLITUDE, UnityEngine.Random.Range(SLOT_DRIFT_TIME_MIN, SLOT_DRIFT_TIME_MAX)).SetEase(Ease.InOutSine));
				driftSequence.Append(DOTween.To(() => driftOffsetX, f => driftOffsetX = f, 0, UnityEngine.Random.Range(SLOT_DRIFT_TIME_MIN, SLOT_DRIFT_TIME_MAX) / 2).SetEase(Ease.InSine));
			}

			PauseStack.Instance.AddPausable(this);
		}

		private void Update()
		{
			if(!IsInDrivingGrid)
			{
				// Until a cell is claimed, each frame retries the clamped starting cell, so a car
				// spawned onto a taken cell waits and takes it once it is freed.
				var newLane = UnityEngine.Mathf.Clamp(StartingLane, 0, DrivingTarget.LaneCount - 1);
				var newSlot = UnityEngine.Mathf.Clamp(StartingSlot, 0, DrivingTarget.SlotCount - 1);
				TrySetGridPosition(newLane, newSlot);

				if(isBossTruck) { Lane = newLane; }

				return;
			}

			// A successful retry clears the queue.
			if(queuedLaneChange != 0)
			{
				TryMoveLane(queuedLaneChange);
			}

			// While a tween drives Y, only X is moved here, so the two don't fight over the
			// position.
			if(IsTweeningY)
			{
				transform.localPosition = new Vector3(UnityEngine.Mathf.MoveTowards(transform.localPosition.x, targetLocalPosition.x + driftOffsetX, Speed.x * Time.deltaTime), transform.localPosition.y, transform.localPosition.z);
			}
			else
			{
				// Otherwise both axes approach the drifted target, each limited by its own Speed
				// component per second.
				transform.localPosition = MathExtensions.MoveTowards(transform.localPosition.XY(), targetLocalPosition + new Vector2(driftOffsetX, 0), Speed * Time.deltaTime).XYZ(transform.localPosition.z);
			}
		}

		private void OnDisable()
		{
			if(IsInDrivingGrid) { drivingTarget.ClearOccupant(Lane, Slot); }
		}
		private void OnDestroy()
		{
			PauseStack.Instance.RemovePausable(this);
			DOTween.Kill(this);
		}
		public virtual void OnPause()
		{
			enabled = false;
		}
		public virtual void OnResume()
		{
			enabled = true;
			// The pause freed the cell in OnDisable; a car still on the road takes it back.
			if(IsInDrivingGrid && gameObject.activeInHierarchy) { drivingTarget.SetOccupant(Lane, Slot, this); }
		}

		/// <summary>
		/// Use after setting StartingLane, StartingSlot, and position.
		/// </summary>
		public void Setup(bool spawning = false)
		{
			var newLane = UnityEngine.Mathf.Clamp(StartingLane, 0, DrivingTarget.LaneCount - 1);
			var newSlot = UnityEngine.Mathf.Clamp(StartingSlot, 0, DrivingTarget.SlotCount - 1);
			// A new life holds no cell yet; its old one was freed in OnDisable.
			if(spawning) { isInDrivingGrid = false; }
			TrySetGridPosition(newLane, newSlot, spawning);

			if(isBossTruck) { Lane = newLane; }

			//so the projectiles don't clip on the left, we're going to move the object to the left as much as possible.
			if(newSlot == 0)
			{
				// The car starts off its cell, and Update drives it in at Speed.x. With the
				// default grid (SlotWidth 6.67) and SpawnOffsetX 2, a slot-0 car starts 8.67 units
				// left of where it was placed.
				transform.localPosition = transform.localPosition.WithX(transform.localPosition.x - (DrivingTarget.Instance.SlotWidth + SpawnOffsetX));
			}

			else if(newSlot == 3)
			{
				// A slot-3 car instead starts two slot widths further right.
				transform.localPosition = transform.localPosition.WithX(transform.localPosition.x + (2 * DrivingTarget.Instance.SlotWidth));
			}

			if(!IsInDrivingGrid)
			{
				// When the cell was taken, the target becomes the current position, so the car
				// holds still until Update claims the cell.
				targetLocalPosition = transform.localPosition;
			}
		}

		/// <summary>
		/// Whether we can attack. 
		/// It's false if we were shoved, are not aligned to the lane, or are in the middle of moving lanes.
		/// </summary>
		public bool CanAttack()
		{
			// The tolerance equals the drift amplitude, so the sideways drift alone never stops
			// attacks.
			return !WasShoved && !IsTweeningY && MathExtensions.FuzzyEquals(transform.localPosition.x, targetLocalPosition.x, SLOT_DRIFT_AMPLITUDE);
		}

		public bool TryMove(DirectionType direction)
		{
			bool result = false;
			switch(direction)
			{
				// Only the two lane directions wobble on failure; slot moves fail without any
				// feedback.
				case DirectionType.Up:
					var laneChangeResult = TryMoveLane(1);
					result = laneChangeResult == LaneChangeResult.Success;

					if(!result)
					{
						TweenFailedLaneChange(1, laneChangeResult);
					}

					break;
				case DirectionType.Down:
					laneChangeResult = TryMoveLane(-1);
					result = laneChangeResult == LaneChangeResult.Success;

					if(!result)
					{
						TweenFailedLaneChange(-1, laneChangeResult);
					}

					break;
				case DirectionType.Right:
					result = TryMoveSlot(1);
					break;
				case DirectionType.Left:
					result = TryMoveSlot(-1);
					break;
			}
			return result;
		}

		private LaneChangeResult TryMoveLane(int diff, bool shoved = false)
		{
			// These checks apply only to cars that carry an Entity.
			if(entity != null)
			{
				if(!entity.CanMove() || entity.IsDead())
				{
					return LaneChangeResult.Failure;
				}
			}

			// A shove bypasses this check, so a car that is already shoved can be pushed again.
			if(WasShoved && !shoved)
			{
				return LaneChangeResult.Failure;
			}

			var newLane = Lane + diff;
			// Out-of-range lanes and the checks above give Failure, while obstacles and unmovable
			// occupants give Blocked; only Blocked lets the hero queue a retry.
			if(newLane < 0 || newLane >= DrivingTarget.LaneCount)
			{
				return LaneChangeResult.Failure;
			}
			if(drivingTarget.IsBlocked(newLane, Slot, ObstacleMask))
			{
				return LaneChangeResult.Blocked;
			}
			var occupant = drivingTarget.GetOccupant(newLane, Slot);
			if(occupant != null)
			{
				// The occupant is pushed one lane further as a shove, and this recurses. For
				// example, a car moving up from lane 1 pushes the cars in lanes 2 and 3 if lane 4
				// is free; otherwise none of them moves.
				if(occupant.TryMoveLane(diff, true) != LaneChangeResult.Success)
				{
					return LaneChangeResult.Blocked;
				}
			}
			// The occupant has already left, so this claim succeeds; it also sets the new target
			// before TweenLaneChange measures the distance.
			TrySetGridPosition(newLane, Slot);
			TweenLaneChange(diff, shoved);
			//see if we got shoved
			if(shoved)
			{
				// The shoved car then ignores its own lane changes for ShoveCooldown seconds.
				StartCoroutine(CooldownShove(ShoveCooldown));
			}

			if(ChangedLane != null)
			{
				ChangedLane(shoved);
			}
			queuedLaneChange = 0;
			return LaneChangeResult.Success;
		}

		private void TweenLaneChange(int direction, bool shoved = false)
		{
			IsTweeningY = true;

			// The distance runs from the current position to the new target. For example,
			// LaneHeight 2 with Speed.y 4 gives a duration of 0.5 s.
			var distance = (transform.localPosition.XY() - targetLocalPosition).magnitude;
			var duration = distance / Speed.y;

			// A shove during a move or wobble replaces it, so only one tween drives Y.
			DOTween.Kill(transform);
			var s = DOTween.Sequence().SetId(transform);

			//if we are getting hit
			if(shoved)
			{
				// With a duration of 0.5 s, a hero car gets the Shoved event and starts moving at
				// 0.375 s and bounces into the lane over 0.375 s; an enemy starts at 0.275 s.
				var shoveDelayMultiplier = isHeroCar ? SHOVE_DELAY_MULTIPLIER_HERO : SHOVE_DELAY_MULTIPLIER_ENEMY;
				var controlDelay = duration * shoveDelayMultiplier;
				s.InsertCallback(controlDelay, () =>
				{
					if(Shoved != null)
					{
						Shoved(direction);
					}
				});
				s.Insert(controlDelay, transform.DOLocalMoveY(targetLocalPosition.y, SHOVE_TIME_MULTIPLIER * duration).SetEase(Ease.OutElastic, SHOVE_AMPLITUDE));
			}
			else
			{
				s.Append(transform.DOLocalMoveY(targetLocalPosition.y, duration).SetEase(isHeroCar ? Ease.InOutCubic : Ease.InOutQuint));
			}

			s.OnComplete(() => IsTweeningY = false);
		}

		private void TweenFailedLaneChange(int direction, LaneChangeResult laneChangeResult)
		{
			// The wobble, and with it the hero's queued retry, is skipped while a lane move or
			// wobble is already running or the car is dead.
			if(IsTweeningY || (entity != null && entity.IsDead())) { return; }

			IsTweeningY = true;
			var s = DOTween.Sequence().SetId(transform);
			s.Append(transform.DOLocalMoveY(targetLocalPosition.y + (direction > 0 ? LANE_CHANGE_FAIL_WOBBLE_AMPLITUDE : -LANE_CHANGE_FAIL_WOBBLE_AMPLITUDE), LANE_CHANGE_FAIL_WOBBLE_TIME / 3).SetEase(Ease.OutQuad));
			s.Append(transform.DOLocalMoveY(targetLocalPosition.y, 2 * LANE_CHANGE_FAIL_WOBBLE_TIME / 3).SetEase(Ease.InOutSine));
			s.OnComplete(() => IsTweeningY = false);

			if(isHeroCar && laneChangeResult == LaneChangeResult.Blocked)
			{
				StartCoroutine(QueueLaneChange(direction));
			}
		}

		private IEnumerator QueueLaneChange(int direction)
		{
			queuedLaneChange = direction;
			// The retry window defaults to 0.25 s.
			yield return new WaitForSeconds(LaneChangeQueueDuration);
			queuedLaneChange = 0;
		}

		private IEnumerator CooldownShove(float duration)
		{
			wasShoved = true;

			yield return new WaitForSeconds(duration);

			wasShoved = false;
		}

		private bool TryMoveSlot(int diff)
		{
			var newSlot = Slot + diff;
			if(newSlot < 0 || newSlot >= DrivingTarget.SlotCount)
			{
				return false;
			}
			if(drivingTarget.IsBlocked(Lane, newSlot, ObstacleMask))
			{
				return false;
			}
			// The chain of cars ahead in the lane is pushed the same way, with no tween; Update
			// slides X at Speed.x.
			var occupant = drivingTarget.GetOccupant(Lane, newSlot);
			if(occupant != null)
			{
				if(!occupant.TryMoveSlot(diff))
				{
					return false;
				}
			}
			TrySetGridPosition(Lane, newSlot);
			// A slot move also drops any queued lane retry.
			queuedLaneChange = 0;
			return true;
		}

		private void TweenKill()
		{
			IsTweeningY = false;
		}

		#region Nested Types

		private enum LaneChangeResult
		{
			Failure,
			Blocked,
			Success
		}
		#endregion
	}
}
