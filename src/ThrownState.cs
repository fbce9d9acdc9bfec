/*
 * Carries an entity through a throw. PreEnter stores the thrower and throw settings; while active,
 * the entity moves horizontally at throwSpeed until throwDistance is covered, damaging others it
 * sweeps through with the air damage type. Height is shown by raising child shadow controllers on
 * a sine arc. On landing it spawns an impact effect, shakes the camera, stops, leaves the state
 * and takes the throw damage itself. The entity cannot be hurt in flight, and its steering is
 * disabled for the duration.
 */
using UnityEngine;
using System.Collections.Generic;
using BELTENIX;

public class ThrownState : EntityState<Entity>
{
    private GameObject thrower;
    private float throwDirection;
    private float throwDuration;
    private int throwDamage;
    private DamageType throwDamageType;
    private DamageType throwAirDamageType;
    private Hero.AttackType throwHeroAttackType;
    private float throwKnockbackForce;
    private float throwHeight;
    private float throwDistance;
    private float throwSpeed;

    private List<ShadowController> shadowControllers = new List<ShadowController>(1);
    /// <summary>
    /// Holds the entity and its thrower, which the sweep must not damage; it is rebuilt on each
    /// entry.
    /// </summary>
    private HashSet<GameObject> ignoreSet = new HashSet<GameObject>();

    public ThrownState(Entity entity) : base(entity) {}

    public void PreEnter(GameObject attacker, float direction, int damage, DamageType damageType, DamageType airDamageType, Hero.AttackType heroAttackType, float knockbackForce, float distance, float speed, float height) {
        thrower = attacker;
        throwDirection = direction;
        throwDamage = damage;
        throwDamageType = damageType;
        throwAirDamageType = airDamageType;
        throwHeroAttackType = heroAttackType;
        throwKnockbackForce = knockbackForce;
        throwHeight = height;
        throwDistance = distance;
        throwSpeed = speed;
        // Elapsed flight time restarts at zero for every throw.
        throwDuration = 0f;
    }

    public override bool CanBeHurt(DamageType damageType)
    {
        return false;
    }
    
    protected override void OnEnter()
    {
        base.OnEnter();
        Owner.PostSoundEventWithPrefix("Thrown");
        ignoreSet.Clear();
        ignoreSet.Add(Owner.gameObject);
        ignoreSet.Add(thrower);
        
        TryPlayAnimation(Owner.ThrownAnimation, false);
        
        if (Owner.Steering != null) {
        	Owner.Steering.enabled = false;
        }
    }
    
    protected override void OnExit() {
        base.OnExit();
        SetHeight(0f);
        
        if (Owner.Steering != null) {
        	Owner.Steering.enabled = true;
        }
    }
    
    protected override void OnUpdate() {
        base.OnUpdate();
        // Flight time is distance over speed: 6 units at 12 per second lasts 0.5 seconds.
        float totalTime = throwDistance / throwSpeed;
        throwDuration += Time.deltaTime;
        if (throwDuration >= totalTime)
        {
            SetHeight(0f);
            LandFromThrow(thrower);
        }
        else {
            // The sign of throwDirection picks left or right, and vertical velocity is held at
            // zero.
            Owner.rigidbody2D.velocity = new Vector2(throwDirection * throwSpeed, 0f);
            GameUtil.BoxcastDamageXY(thrower, Owner.DamageCollider.bounds, throwDamage, throwAirDamageType, ImpactSound.Metal, Hero.AttackType.Thrown, throwKnockbackForce, ignoreSet);
        }
    }

    protected override void OnLateUpdate()
    {
        base.OnLateUpdate();

        float totalTime = throwDistance / throwSpeed;
        if (throwDuration < totalTime) {
            float percent = throwDuration / totalTime;
            // Halfway through, sin of half pi gives the full throwHeight; height is zero at the
            // start and end.
            SetHeight(Mathf.Sin(percent * Mathf.PI) * throwHeight);
        }
    }
    
    private void LandFromThrow(GameObject attacker) {
        Vector3 throwLandPosition = Owner.DamageCollider.transform.position;
        throwLandPosition.z = 0f;
        Object.Instantiate(Resources.Load("Prefabs/Effects/ThrowImpactUnderlayEffect"), throwLandPosition, Quaternion.identity);
        
        Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);

        Owner.rigidbody2D.velocity = Vector2.zero;
        // Done precedes Hurt, so the landing damage is dealt once this state, which refuses all
        // hurt, is no longer active.
        Done();
        Owner.Hurt(thrower, throwDamage, throwDamageType, ImpactSound.Metal, throwHeroAttackType, 0f, true, true);
    }

    private void SetHeight(float height) {
        // Unity refills the reused list on each call instead of allocating a new array.
        Owner.GetComponentsInChildren<ShadowController>(shadowControllers);
        foreach (var shadowController in shadowControllers)
            shadowController.ShadowHeight = height;
    }
}
