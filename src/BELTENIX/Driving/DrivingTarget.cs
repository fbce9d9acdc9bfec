/*
 * Defines the grid of LaneCount lanes by SlotCount slots that cars occupy, scrolls it along world
 * X each frame, and relays looping-section changes. Awake derives lane height and slot width from
 * Min and Max, so cell (0,0) sits at Min and the last cell at Max. Navigators record themselves in
 * the occupants table and query it before moving. IsBlocked separately checks physics colliders.
 * The static Instance is set in Awake and cleared in OnDestroy.
 */
using System;
using UnityEngine;

namespace BELTENIX.Driving
{

	public class DrivingTarget : MonoBehaviour, IPausable
	{
		public const int LaneCount = 5;
		public const int SlotCount = 4;

		public const int PlayerSlot = 0;
		public const int BoostSlot = 1;
		public const int EnemySlot = 3;

		private static DrivingTarget _instance;
		public Vector2 Max = new Vector2(10, 4);
		public Vector2 Min = new Vector2(-10, -4);
		public float CameraSize = 7.5f;
		public float ScrollSpeed = 10f;

		private DrivingGridNavigator[,] occupants = new DrivingGridNavigator[LaneCount, SlotCount];

		public float LaneHeight { get; private set; }
		public float SlotWidth { get; private set; }
		public static DrivingTarget Instance { get { return _instance; } }
		public LoopingSectionPiece CurrentLoopingSectionPiece { get; private set; }
		public PauseFlags PauseFlags { get { return PauseFlags.Quest; } }

		public event Action<LoopingSectionPiece> LoopingSectionPieceChanged;

		private void Awake()
		{
			_instance = this;
			var height = Max.y - Min.y;
			// With the default Min and Max, a height of 8 over 4 gaps gives a LaneHeight of 2, and
			// a width of 20 over 3 gaps gives a SlotWidth of about 6.67.
			LaneHeight = height / (LaneCount - 1);

			var width = Max.x - Min.x;
			SlotWidth = width / (SlotCount - 1);

			var sections = GetComponentsInChildren<LoopingSection>();
			foreach(var section in sections)
			{
				section.LoopingSectionPieceChanged += OnLoopingSectionPieceChanged;
			}

			PauseStack.Instance.AddPausable(this);
		}

		private void Update()
		{
			var position = transform.position;
			// Children such as parented cars ride along; FollowRoad reuses ScrollSpeed with the
			// opposite sign.
			position.x += ScrollSpeed * Time.deltaTime;
			transform.position = position;
		}

		private void OnDestroy()
		{
			_instance = null;
			PathologicalGames.SpawnPool pool;
			// Besides the singleton and pause registration, the DrivingProjectiles pool is torn
			// down if it exists.
			if(PathologicalGames.PoolManager.Pools.TryGetValue("DrivingProjectiles", out pool))
			{
				PathologicalGames.PoolManager.Pools.Destroy("DrivingProjectiles");
			}

			PauseStack.Instance.RemovePausable(this);
		}

		private void OnDrawGizmos()
		{
			var color = Gizmos.color;
			Gizmos.DrawIcon(Max, "GreenDot.png");
			Gizmos.DrawIcon(Min, "RedDot.png");
			Gizmos.color = color;
		}

		private void OnLoopingSectionPieceChanged(LoopingSectionPiece piece)
		{
			CurrentLoopingSectionPiece = piece;
			if(LoopingSectionPieceChanged != null)
			{
				LoopingSectionPieceChanged(piece);
			}
		}


		public int GetLane(float y, Space space = Space.Self)
		{
			switch(space)
			{
				case Space.World:
					return GetLane(y - transform.position.y, Space.Self);
				default:
					// The local y is rounded to the nearest lane; with the defaults, y = 0.6 gives
					// 4.6 / 2 = 2.3, which is lane 2.
					return MathExtensions.Clamp(((y - Min.y) / LaneHeight).Round(), 0, LaneCount - 1);
			}
		}

		public int GetSlot(float x, Space space = Space.Self)
		{
			switch(space)
			{
				case Space.World:
					return GetSlot(x - transform.position.x, Space.Self);
				default:
					// The local x is floored, so each slot runs from its grid point up to the next
					// one; x = 0 gives 10 / 6.67 = 1.5, which is slot 1.
					return MathExtensions.Clamp(((x - Min.x) / SlotWidth).Floor(), 0, SlotCount - 1);
			}
		}

		public Vector2 GetGridPoint(int lane, int slot)
		{
			var x = Min.x + (slot * SlotWidth);
			var y = Min.y + (lane * LaneHeight);
			return new Vector2(x, y);
		}

		public DrivingGridNavigator GetOccupant(int lane, int slot)
		{
			return occupants[Mathf.Clamp(lane, 0, LaneCount - 1), slot];
		}

		public void SetOccupant(int lane, int slot, DrivingGridNavigator occupant)
		{
			// The error is only logged; the new occupant still replaces the old one.
			if(occupants[lane, slot] != null)
			{
				Debug.LogError("Driving grid position already occupied.");
			}
			occupants[lane, slot] = occupant;
		}

		public void ClearOccupant(int lane, int slot)
		{
			occupants[lane, slot] = null;
		}

		public void ClearAllOccupants()
		{
			occupants = new DrivingGridNavigator[LaneCount, SlotCount];
		}

		public bool IsBlocked(int lane, int slot, int mask)
		{
			// The box is centred on the cell's world-space grid point and is one cell in size; any
			// collider in the mask overlapping it counts.
			var area = new Bounds(GetGridPoint(lane, slot) + (Vector2)transform.position, new Vector2(SlotWidth, LaneHeight));
			return !Physics2D.OverlapAreaAll(area.min, area.max, mask).IsEmpty();
		}

		public void OnPause()
		{
			enabled = false;
		}

		public void OnResume()
		{
			enabled = true;
		}
	}
}
