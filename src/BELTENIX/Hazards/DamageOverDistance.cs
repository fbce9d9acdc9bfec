/*
 * Damages each IDamageable in the trigger by how far it moves: an optional hit on entry, then one
 * hit for every DistancePerTick units it travels while inside, using the Distance that the Hazard
 * base class adds up each frame.
 */
using UnityEngine;

namespace BELTENIX.Hazards {
	public class DamageOverDistance : Hazard<IDamageable> {

		[BitMask(typeof(DamageType))]
		public DamageType DamageType;
		public ImpactSound ImpactSound;
		public float DistancePerTick = 1f;
		public int Damage = 1;
		public bool DamageOnEnter = true;

		protected override void HazardStart(Entry entry) {
			if(DamageOnEnter) {
				DoEffect(entry.Interface);
			}
		}

		protected override void HazardTick(Entry entry) {
			// Leftover distance carries over: with DistancePerTick 1, a 2.5-unit move gives two
			// hits and keeps 0.5. DistancePerTick must be above zero for this loop to end.
			while(entry.Distance >= DistancePerTick) {
				DoEffect(entry.Interface);
				entry.Distance -= DistancePerTick;
			}
		}
		protected override void HazardEnd(Entry entry) {}

		private void DoEffect (IDamageable damageable) {
			damageable.Hurt(gameObject, Damage, DamageType, ImpactSound, Hero.AttackType.None, 0, false, true);
		}

	}
}
