/*
 * Implements a destructible prop. When killed it removes its navigation obstacles; a non-explosive
 * prop dies at once, while an explosive one explodes immediately when killed by a throw and
 * otherwise plays an explode attack state whose completion calls Explode. Being thrown makes the
 * body non-kinematic and moves its world collider to a no-collide layer, and both are restored on
 * exit. Movable props slide away from the attacker on each hit through a DOTween sequence. Each
 * destruction adds one to the hero's CarsDestroyed statistic.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using BELTENIX;
using BELTENIX.Saves;

public class Prop : Entity
{
    public const string ATTACK_KEY_EXPLODE = "Explode";

    public bool Explosive = false;
    public bool Movable = false;
    public float KnockbackDistance = 1f;
    public float KnockbackTime = 0.3f;
    public MeleeAttackData ExplodeAttackData;
    public DamageType IgnoredDamage = DamageType.Acid;

    protected MeleeAttackState State_Explode;
    private List<PolyNavObstacle> obstacles;
    // The killing hit's damage type and death spawn flag, kept for Explode.
    private DamageType killedDamageType;
    private bool killedSpawnDeathSpawns = true;

    protected override void SetupComponents()
    {
        base.SetupComponents();

        // Cached once so the thrown handlers can toggle the obstacles and OnKilled can destroy
        // them.
        obstacles = new List<PolyNavObstacle>(GetComponentsInChildren<PolyNavObstacle>());

        AnimationTriggerHandler animEvents = GetComponentInChildren<AnimationTriggerHandler>();
        animEvents.OnTrigger += OnTrigger;
    }

    protected override void SetupStates()
    {
        base.SetupStates();

        State_Explode = new MeleeAttackState(this, ExplodeAttackData);
        State_Explode.Transition = State_Explode_OnDone;

        State_Dying.Mode = DyingState.DyingMode.Flash;

        State_Thrown.OnEntered += State_Thrown_OnEntered;
        State_Thrown.OnExited += State_Thrown_OnExited;

        StatesByKey.Add(ATTACK_KEY_EXPLODE, State_Explode);
    }

    void State_Explode_OnDone()
    {
        Explode();
    }

    void State_Thrown_OnEntered()
    {
        rigidbody2D.isKinematic = false;
        WorldCollider.gameObject.layer = NO_COLLIDE_LAYER;
        foreach (PolyNavObstacle obstacle in obstacles)
        {
            obstacle.enabled = false;
        }
    }

    void State_Thrown_OnExited()
    {
        rigidbody2D.isKinematic = true;

        // Obstacles are not re-enabled for a dead prop, because OnKilled destroys them.
        if (!IsDead())
        {
            foreach (PolyNavObstacle obstacle in obstacles)
            {
                obstacle.enabled = true;
            }
        }
        WorldCollider.gameObject.layer = oldWorldCollideLayer;
    }

    public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
    {
        // IgnoredDamage is a bit mask: any shared bit, such as the default Acid, makes the prop
        // immune to that hit.
        if ((damageType & IgnoredDamage) != 0)
        {
            return false;
        }
        
        return base.CanBeHurt(damageType, heroAttackType);
    }

    protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
    {
        foreach (PolyNavObstacle obstacle in obstacles)
        {
            Destroy(obstacle);
        }

        if (!Explosive)
        {
            PostSoundEventWithPrefix("Destroyed");
            Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.CarsDestroyed] += 1;
            base.OnKilled(damageType, spawnDeathSpawns);
        }
        else
        {
            // Stored because Explode may run later, from the explode state's transition, and must
            // pass these same values to base.OnKilled.
            killedDamageType = damageType;
            killedSpawnDeathSpawns = spawnDeathSpawns;
            // A kill by a throw skips the explode animation; any other kill plays State_Explode
            // first.
            if ((damageType & DamageType.Throw) != 0)
            {
                Explode();
            }
            else
            {
                TrySetState(State_Explode);
            }
        }
    }

    void Explode()
    {
        Shadow shadow = GetComponentInChildren<Shadow>();
        if (shadow != null)
        {
            shadow.gameObject.SetActive(false);
        }

        PostSoundEventWithPrefix("Destroyed");
        Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.CarsDestroyed] += 1;
        base.OnKilled(killedDamageType, killedSpawnDeathSpawns);
    }

    void OnTrigger(string key)
    {
        // Every animation trigger is forwarded to the explode state; a Shake key also shakes the
        // camera for 0.25 seconds.
        State_Explode.OnAnimationTrigger(key);

        if (key == "Shake")
        {
            Gameplay.Instance.CameraController.Shake(BELTENIX.CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
        }
    }

    public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
    {
        int amount = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);

        if (Movable)
        {
            // Killing tweens with this id first keeps a previous knockback from fighting the new
            // one.
            DOTween.Kill(this);
            Sequence sequence = DOTween.Sequence().SetId(this);
            // Example: an attacker two units to the left with KnockbackDistance 1 moves the prop
            // one unit right over KnockbackTime.
            Vector3 offset = (transform.position - attacker.transform.position).normalized * KnockbackDistance;
            sequence.Append(transform.DOLocalMove(transform.localPosition + offset, KnockbackTime).SetEase(Ease.OutQuad));
            sequence.Play();
        }

        return amount;
    }
}
