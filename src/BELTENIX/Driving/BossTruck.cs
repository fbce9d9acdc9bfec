using System.Collections;
using UnityEngine;

namespace BELTENIX.Driving
{
	/// <summary>
	/// Boss truck: it attacks only once SpawnAttackDelay has passed after it reached the grid, and
	/// its wreck blinks out after its TruckObstacle smashes something.
	/// </summary>
	public class BossTruck : Truck
	{
		public float SpawnAttackDelay = 1f;

		private bool spawnAttackReady;
		private Renderer[] flashedRenderers = new Renderer[0];

		public bool FlashingOut { get; private set; }

		protected override void OnSpawned()
		{
			base.OnSpawned();

			spawnAttackReady = false;
			FlashingOut = false;
			foreach (var r in flashedRenderers)
			{
				r.enabled = true;
			}
		}

		protected override void OnEnteredDrivingGrid()
		{
			StartCoroutine(DelaySpawnAttack());
		}

		public override bool CanAttack()
		{
			return base.CanAttack() && spawnAttackReady;
		}

		protected IEnumerator DelaySpawnAttack()
		{
			spawnAttackReady = false;
			yield return new WaitForSeconds(SpawnAttackDelay);
			spawnAttackReady = true;
		}

		/// <summary>
		/// Blinks like DyingState's flash for FADE_TIME, then hides the wreck. FlashingOut stops
		/// any further smashes.
		/// </summary>
		public void FlashOut()
		{
			FlashingOut = true;
			StartCoroutine(Blink());
		}

		private IEnumerator Blink()
		{
			flashedRenderers = System.Array.FindAll(GetComponentsInChildren<Renderer>(), r => r.enabled);
			for (float timer = DyingState.FADE_TIME; timer > 0; timer -= Time.deltaTime)
			{
				foreach (var r in flashedRenderers)
				{
					r.enabled = timer % DyingState.BLINK_INTERVAL > 0.05f;
				}
				yield return null;
			}
			foreach (var r in flashedRenderers)
			{
				r.enabled = false;
			}
		}
	}
}
