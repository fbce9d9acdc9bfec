using UnityEngine;

namespace BELTENIX.Driving
{
	[RequireComponent(typeof(BoxCollider2D))]
	public class LaneChanger : MonoBehaviour
	{
		public enum ShuntDirectionType
		{
			Up,
			Down,
			Random
		}

		public ShuntDirectionType ShuntDirection
			;
		private int lane;

		void Start()
		{
			// The lane is taken once at Start, so the trigger never follows later movement of the
			// grid.
			lane = DrivingTarget.Instance.GetLane(transform.position.y, Space.World);
		}

		void Reset()
		{
			gameObject.layer = LayerMask.NameToLayer("CharacterTrigger");

			var col = GetComponent<BoxCollider2D>();
			if(col != null) { col.isTrigger = true; }
		}

		void OnTriggerStay2D(Collider2D other)
		{
			var navigator = other.GetComponentInParent<DrivingGridNavigator>();
			if(navigator == null) { return; }

			// Fires every frame of contact while the car is still in this lane. A car moving into
			// the lane (its cell changes at once) is sent back the way it came.
			if(navigator.Lane == lane)
			{
				var direction = DirectionType.Up;
				if(navigator.LaneMoveDirection == Vector2.up)
				{
					direction = DirectionType.Down;
				}
				else if(navigator.LaneMoveDirection == Vector2.down)
				{
					direction = DirectionType.Up;
				}
				else
				{

					switch(ShuntDirection)
					{
						case ShuntDirectionType.Up:
							direction = DirectionType.Up;
							break;
						case ShuntDirectionType.Down:
							direction = DirectionType.Down;
							break;
						case ShuntDirectionType.Random:
							direction = MathExtensions.RandomChance(0.5f) ? DirectionType.Up : DirectionType.Down;
							break;
					}
				}
				// When the move fails, the hero car gets a queued retry through TryMove.
				navigator.TryMove(direction);
			}
		}
	}
}
