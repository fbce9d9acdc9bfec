/*
 * Makes a driving projectile that descends in a straight line from InitialHeight at DescentRate
 * and explodes when its shadow height reaches zero. Its collider stays off for the first 0.5s
 * after Setup.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class QuantumProjectile : DrivingProjectile
{
	private ShadowController shadowController;
	public float InitialHeight = 2.4f; 
	/// <summary>
	/// For example, 2.4 / 0.5 means the projectile reaches the ground 4.8s after Setup.
	/// </summary>
	public float DescentRate = 0.5f; 
	
	protected override void Awake()
	{
		base.Awake ();
		shadowController = GetComponentInChildren<ShadowController>();
	}
	
	public override void Setup(GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType)
	{
		base.Setup(shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType);
		shadowController.ShadowHeight = InitialHeight;
		// The coroutine restarts on each Setup, so every reuse gets the same delay before it can
		// collide.
		StartCoroutine(DelayCollision());
	}
	
	protected void OnSpawned()
	{
		// Runs on pool spawn, so the collider is already off before Setup starts the delay.
		collider.enabled = false;
	}
	
	protected override void Update()
	{
		base.Update ();
		if (!hasExploded)
		{
			shadowController.ShadowHeight -= DescentRate * Time.deltaTime;
			if (shadowController.ShadowHeight <= 0f)
			{
				Explode();
			}
		}
	}

	IEnumerator DelayCollision()
	{
		collider.enabled = false;
		yield return new WaitForSeconds(0.5f);
		collider.enabled= true;
	}
}
