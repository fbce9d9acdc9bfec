/*
 * Fires projectiles from a PoolManager spawn pool when the animation sends a ShootProjectile
 * trigger. Each shot aims from the owner's projectile source at the enemy target, or along
 * DirectionOverride, and is clamped to AngleLimit from the facing direction. Shots can fan into
 * SpreadCount projectiles and repeat BurstCount times, BurstShotDelay apart, through the state
 * timer. After the last shot the timer is stretched to cover the rest of the current animation
 * before base timer handling resumes.
 */
using PathologicalGames;
using UnityEngine;
using BELTENIX;

public class ProjectileAttackState<EntityType,DataType> : AttackState<EntityType,DataType>
	where EntityType : Entity
	where DataType : ProjectileAttackData {

	protected SpawnPool spawnPool;
	private int shotsFired;
	private Vector2? initialDirection;

	public ProjectileAttackState(EntityType owner, DataType attackData)
		: base(owner, attackData) {

		PreloadProjectiles();
	}

	protected void PreloadProjectiles() {
		if (spawnPool != null)
			return;

		if (AttackData.Projectile != null) {
			// Pools are looked up by the projectile's SpawnPoolName, so states using the same
			// projectile share one pool.
			if (!PoolManager.Pools.TryGetValue(AttackData.Projectile.SpawnPoolName, out spawnPool))
				spawnPool = PoolManager.Pools.Create(AttackData.Projectile.SpawnPoolName);
			PrefabPool projectilePool = new PrefabPool(AttackData.Projectile.transform);
			projectilePool.preloadAmount = 1;
			spawnPool.CreatePrefabPool(projectilePool);
			AttackData.Projectile.Preload(spawnPool);
		}
	}

	protected override void OnTimerDone() {
		// While attacking with shots remaining, timer expiry fires the next shot instead of ending
		// the attack.
		if (state == State.Attacking && shotsFired < AttackData.BurstCount) {
			Shoot();
		}
		else {
			base.OnTimerDone();
		}
	}

	public override void OnAnimationTrigger(string key) {
		switch (key) {
		case "ShootProjectile":
			BeginShooting();
			break;
		default:
			base.OnAnimationTrigger(key);
			break;
		}
	}

	protected virtual void BeginShooting() {
		initialDirection = null;
		shotsFired = 0;
		Shoot();
	}

	private void Shoot() {
		Vector2 direction = (Gameplay.Instance.EnemyTarget.transform.position.XY() - Owner.transform.TransformPoint(AttackData.ProjectileSource).XY());

		if (AttackData.DirectionOverride != Vector2.zero) {
			direction = AttackData.DirectionOverride;
		}

		var forward = new Vector2(Owner.IsFacingRight() ? 1f : -1f, 0f);
		var angle = Vector2.Angle(forward, direction);

		if (angle > AttackData.AngleLimit) {
			Vector2 limitVector = MathExtensions.ToDirectionFromDegrees(AttackData.AngleLimit);

			// Beyond the limit, the aim becomes the limit direction mirrored to the facing side
			// and to the aim's vertical sign, without normalizing.
			direction = new Vector2(forward.x < 0f ? -limitVector.x : limitVector.x, direction.y < 0f ? -limitVector.y : limitVector.y);
		}
		else {
			direction.Normalize();
		}

		if (!initialDirection.HasValue)
			initialDirection = direction;
		// With FixedBurstDirection, later shots in the burst reuse the first shot's direction.
		if (AttackData.FixedBurstDirection)
			direction = initialDirection.Value;

		if (AttackData.SpreadCount > 1) {
			// Example: 30 degrees over 3 projectiles gives a 10-degree step starting 10 degrees
			// below the aim, so shots fly at -10, 0 and +10 degrees.
			float totalAngle = AttackData.SpreadAngleDegrees / 360f * 2f * Mathf.PI;
			float stepAngle = totalAngle / AttackData.SpreadCount;
			angle = direction.ToAngleRadians() - stepAngle * (AttackData.SpreadCount - 1) / 2f;
			for (int i = 0; i < AttackData.SpreadCount; i++) {
				ShootProjectile(angle.ToDirectionFromRadians());
				angle += stepAngle;
			}
		}
		else {
			ShootProjectile(direction);
		}

		++shotsFired;
		if (shotsFired < AttackData.BurstCount) {
			stateTimer = AttackData.BurstShotDelay;
		}
		else {
			// Time left in the layer 0 animation: normalizedTime 0.6 of a 1.5-second clip leaves
			// 0.6 seconds; with none left, recovery starts immediately.
			var currentState = Owner.Animator.GetCurrentAnimatorStateInfo(0);
			stateTimer = Mathf.Max(stateTimer, (1f - currentState.normalizedTime) * currentState.length);
			if (stateTimer <= 0f) {
				Recover();
			}
		}
	}

	protected virtual void ShootProjectile(Vector2 direction) {
		if (!string.IsNullOrEmpty(AttackData.ShootSoundKey))
			Owner.PostSoundEventWithPrefix(AttackData.ShootSoundKey);
		BaseProjectile projectile = spawnPool.Spawn(AttackData.Projectile.transform, Owner.transform.TransformPoint(AttackData.ProjectileSource), Quaternion.identity).GetComponent<BaseProjectile>();
		projectile.Setup(Owner.gameObject, direction, Damage, AttackData.DamageType, AttackData.ImpactSound, AttackData.KnockbackForce, Hero.AttackType.None);
	}
}
