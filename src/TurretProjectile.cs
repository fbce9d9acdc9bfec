/*
 * Implements a pooled projectile that explodes on trigger contact, on its first boxcast damage, or
 * after TimeOut seconds. It can either seek Gameplay.Instance.EnemyTarget within a cone or follow
 * a sine zigzag path. Explode halts it and either plays ExplodeAnim, despawning when the animation
 * sends Done, or despawns at once. Reflect resets it through Setup with the reflector as shooter,
 * aimed back at the previous shooter.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using BELTENIX;

[RequireComponent(typeof(CircleCollider2D))]
public class TurretProjectile : BaseProjectile
{
    public AnimationClip ExplodeAnim;
    public bool Seeking;
    public float TimeOut = 10f;
    public float SeekConeAngleDegrees = 180;
    public bool ZigZag;
    public float ZigzagFrequency = 1f;
    public float ZigzagAmplitude = 1f;

    private Vector2 initialPosition;
    private int damageDealt = 0;
    protected bool hasExploded = false;

    protected Collider2D collider;
    /// <summary>
    /// Holds the projectile and its shooter, so its own boxcasts skip them; Setup rebuilds it for
    /// each shot.
    /// </summary>
    protected HashSet<GameObject> ignoreSet = new HashSet<GameObject>();

    protected override void Awake()
    {
        base.Awake();

        collider = GetComponent<Collider2D>();
    }

    public override void Setup(GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType)
    {
        base.Setup(shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType);

        initialPosition = transform.position;
        ignoreSet.Clear();
        ignoreSet.Add(this.gameObject);
        ignoreSet.Add(shooter.gameObject);
        damageDealt = 0;
        hasExploded = false;
    }

    protected override void Update()
    {
        base.Update();
        if (CanExplode())
        {
            if (elapsed >= TimeOut)
            {
                TimedOut();
                return;
            }

            // Damage is attempted only until something is hit, and a nonzero result explodes the
            // projectile.
            if (damageDealt == 0)
            {
                damageDealt = GameUtil.BoxcastDamageXY(this.gameObject, collider.bounds, damage, damageType, impactSound, heroAttackType, knockbackForce, ignoreSet);
                if (damageDealt != 0)
                {
                    Explode();
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (Seeking)
        {
            Vector2 directionToTarget = (Gameplay.Instance.EnemyTarget.transform.position - transform.position).XY();

            // theta is half the cone angle in radians; for example, 180 gives pi/2, so steering
            // applies only while the target is under 90 degrees off the heading.
            float theta = (Mathf.Clamp(SeekConeAngleDegrees, 0f, 360f) * Mathf.PI) / 360f;
            Vector2 projectileVelocity = rigidbody2D.velocity;
            if ((Vector2.Dot(directionToTarget, projectileVelocity) / (directionToTarget.magnitude * projectileVelocity.magnitude)) > Mathf.Cos(theta))
            {
                // Adding the whole offset to the target and renormalising to Speed turns the
                // heading partway toward the target on each physics step.
                rigidbody2D.velocity = (projectileVelocity + directionToTarget).normalized * Speed;
            }
        }
        else if (ZigZag)
        {
            // Position is set directly from elapsed time along direction at Speed, plus a
            // perpendicular sine offset; an amplitude of 1 swings one unit to each side.
            Vector2 offset = direction.Perpendicular() * Mathf.Sin(elapsed * ZigzagFrequency) * ZigzagAmplitude;
            Vector2 movement = initialPosition + direction * Speed * elapsed;
            this.rigidbody2D.position = movement + offset;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (CanExplode())
        {
            Explode();
        }
    }

    public void Reflect(GameObject attacker)
    {
        // A reflector already in the ignore set, such as the current shooter, cannot reflect the
        // projectile.
        if (!ignoreSet.Contains(attacker))
        {
            // Setup resets the start position, ignore set, damage count and explosion flag, and
            // makes attacker the new shooter.
            Setup(attacker, (this.shooter.transform.position - transform.position).XY().normalized, damage, damageType, impactSound, knockbackForce, heroAttackType);
        }
    }

    protected virtual bool CanExplode()
    {
        return !hasExploded;
    }

    protected virtual void TimedOut()
    {
        Explode();
    }

    protected virtual void Explode()
    {
        hasExploded = true;
        rigidbody2D.velocity = Vector2.zero;

        if (ExplodeAnim != null)
        {
            // Handlers are attached only when the animation plays, and they are detached on Done.
            GetComponentInChildren<Animator>().Play(ExplodeAnim.name);
            AnimationTriggerHandler animEvents = GetComponentInChildren<AnimationTriggerHandler>();
            animEvents.OnTrigger += OnTrigger;
            animEvents.OnPostSoundEvent += OnPostSoundEvent;
        }
        else if (PathologicalGames.PoolManager.Pools[SpawnPoolName].IsSpawned(transform))
        {
            this.Remove();
        }
    }

    protected void Remove()
    {
        PathologicalGames.PoolManager.Pools[SpawnPoolName].Despawn(transform);
    }

    void OnTrigger(string key)
    {
        if (key == "Done")
        {
            if (PathologicalGames.PoolManager.Pools[SpawnPoolName].IsSpawned(transform))
            {
                AnimationTriggerHandler animEvents = GetComponentInChildren<AnimationTriggerHandler>();
                animEvents.OnTrigger -= OnTrigger;
                animEvents.OnPostSoundEvent -= OnPostSoundEvent;
                this.Remove();
            }
        }
    }

    void OnPostSoundEvent(string key)
    {
        Audio.PostEvent(key, this.gameObject);
    }
}
