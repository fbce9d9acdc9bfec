/*
 * Moves a bullet that boxcasts its collider bounds every frame until it deals damage or reaches
 * TimeOut, and then plays ExplodeAnim. Touching a trigger also makes it explode. The animation's
 * "Done" trigger destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

[ RequireComponent( typeof( CircleCollider2D ) ) ]
public class SimpleProjectile : BaseProjectile
{
	public float TimeOut = 10f;

	public AnimationClip ExplodeAnim;

	protected HashSet<GameObject> ignoreSet = new HashSet<GameObject>();

	private bool damageDealt;

	public override void Setup( GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType )
	{
		base.Setup( shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType );
		ignoreSet.Clear();
		// The bullet never damages itself or its shooter.
		ignoreSet.Add( base.gameObject );
		ignoreSet.Add( shooter.gameObject );
		damageDealt = false;
	}

	protected override void Update()
	{
		base.Update();
		if( elapsed >= TimeOut && damageDealt == false )
		{
			// A timed-out bullet explodes once and deals no more damage.
			damageDealt = true;
			Explode();
		}
		if( damageDealt == false )
		{
			// Boxcast runs every frame until something takes damage or the bullet times out, then
			// stops, so damage is dealt once.
			damageDealt = GameUtil.BoxcastDamageXY( base.gameObject, GetComponent<Collider2D>().bounds, damage, damageType, impactSound, Hero.AttackType.None, knockbackForce, ignoreSet ) > 0;
			if( damageDealt == true )
			{
				Explode();
			}
		}
	}

	private void OnTriggerEnter2D( Collider2D other )
	{
		Explode();
	}

	protected virtual void Explode()
	{
		rigidbody2D.velocity = Vector2.zero;
		GetComponentInChildren<AnimationTriggerHandler>().OnTrigger += OnTrigger;
		// Plays the clip by name. The clip's "Done" trigger reaches OnTrigger, which calls Remove.
		GetComponentInChildren<Animator>().Play( ExplodeAnim.name );
	}

	private void Remove()
	{
		// Destroys the object outright instead of returning it to a pool.
		Destroy( base.gameObject );
	}

	private void OnTrigger( string key )
	{
		if( key == "Done" )
		{
			Remove();
		}
	}
}
