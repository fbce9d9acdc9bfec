using UnityEngine;

namespace BELTENIX.Driving
{
	/// <summary>
	/// Enemy car on the driving grid. It attacks only while its navigator is aligned and its
	/// DrivingAttackRequirements, if any, hold; once dead it leaves the grid and falls back.
	/// </summary>
	[RequireComponent(typeof(DrivingGridNavigator))]
	public class DrivingEnemy : Enemy
	{
		protected DrivingGridNavigator drivingGridNavigator;
		private DrivingAttackRequirements attackRequirements;
		private FollowRoad followRoad;

		protected override void Awake()
		{
			drivingGridNavigator = GetComponent<DrivingGridNavigator>();
			attackRequirements = GetComponent<DrivingAttackRequirements>();
			followRoad = GetComponent<FollowRoad>();
			drivingGridNavigator.EnteredDrivingGrid += OnEnteredDrivingGrid;

			base.Awake();
		}

		protected override void OnDestroy()
		{
			drivingGridNavigator.EnteredDrivingGrid -= OnEnteredDrivingGrid;

			base.OnDestroy();
		}

		/// <summary>
		/// PoolManager message: a reused car takes its place on the grid again.
		/// </summary>
		protected virtual void OnSpawned()
		{
			drivingGridNavigator.enabled = true;
			PauseStack.Instance.AddPausable(drivingGridNavigator);
			if (followRoad != null)
				followRoad.ResetFallBack();
		}

		protected virtual void OnEnteredDrivingGrid()
		{
		}

		public override bool CanAttack()
		{
			return base.CanAttack()
				&& drivingGridNavigator.IsInDrivingGrid
				&& drivingGridNavigator.CanAttack()
				&& (attackRequirements == null || attackRequirements.Check());
		}

		/// <summary>
		/// Disabling the navigator frees the wreck's cell at once instead of after the despawn
		/// delay; out of the pause stack, a resume does not turn it back on.
		/// </summary>
		protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
		{
			drivingGridNavigator.enabled = false;
			PauseStack.Instance.RemovePausable(drivingGridNavigator);
			if (followRoad != null)
				followRoad.FallBack(true);

			base.OnKilled(damageType, spawnDeathSpawns);
		}
	}
}
