using UnityEngine;

namespace BELTENIX.Driving
{
	/// <summary>
	/// Breakable road obstacle, such as a dropped mine: a car that runs into it takes Damage as a
	/// driving obstacle hit, and the prop breaks.
	/// </summary>
	public class DrivingProp : Prop
	{
		public int Damage = 1;
		public ImpactSound ImpactSound;

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (IsDead())
				return;

			Entity entity = collider.GetComponentInParent<Entity>();
			if (entity == null || entity == this)
				return;

			entity.Hurt(gameObject, Damage, DamageType.DrivingObstacle, ImpactSound);
			Kill(gameObject, DamageType.None, ImpactSound.None);
		}
	}
}
