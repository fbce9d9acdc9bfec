/*
 * Damages each IDamageable in the trigger on a timer: an optional hit on entry, then one hit per
 * SecondsPerTick spent inside, driven by the Timer that the Hazard base class adds frame time to.
 */
using UnityEngine;

namespace BELTENIX.Hazards {
	public class DamageOverTime : Hazard<IDamageable> {

		[BitMask(typeof(DamageType))]
		public DamageType DamageType;
		public ImpactSound ImpactSound;
		public float SecondsPerTick = 1f;
		public int Damage = 1;
		public bool DamageOnEnter = true;

		protected override void HazardStart(Entry entry) {
			if(DamageOnEnter) {
				DoEffect(entry.Interface);
			}
		}

		protected override void HazardTick(Entry entry) {
			// A long frame pays out every elapsed tick and keeps the rest: SecondsPerTick 1 and
			// Timer 2.3 give two hits and leave 0.3.
			while(entry.Timer >= SecondsPerTick) {
				DoEffect(entry.Interface);
				entry.Timer -= SecondsPerTick;
			}
		}
		protected override void HazardEnd(Entry entry) {}

		private void DoEffect (IDamageable damageable) {
			damageable.Hurt(gameObject, Damage, DamageType, ImpactSound, Hero.AttackType.None, 0, false, true);
		}

	}
}
