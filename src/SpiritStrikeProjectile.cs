/*
 * Drives a hero spirit projectile through a mode state machine. It spawns moving horizontally,
 * returns toward the shooter and circles at CircleRadius, then attacks randomly chosen hurtable
 * enemies using approach steering and boxcast damage. Each hit bounces it and starts a cooldown,
 * and it keeps returning until MaxHits or GraceDuration sends it to Finishing. Near the shooter it
 * shrinks, heals the hero and fills super per hit if still spawned, then despawns to the
 * HeroProjectiles pool; entering driving mode despawns it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using BELTENIX;
using BELTENIX.Steering;
using DG.Tweening;

[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(SteeringAgent))]
public partial class SpiritStrikeProjectile : BaseProjectile
{
    public enum Mode
    {
        None,
        Spawning,
        Returning,
        Circling,
        Attacking,
        Finishing
    }

    public int MaxHits = 5;
    public float CooldownDuration = 0.5f;
    public float GraceDuration = 3f;
    public float SpawnDuration = 0.25f;
    public int HealthPerHit = 1;
    public float SuperPerHit = 0.25f;
    public float BounceForce = 700f;
    public float BounceAngle = 15f;

    public float ReturnRadius = 1f;
    public float ShrinkDuration = 0.5f;
    public float CircleRadius = 1f;

    /// <summary>
    /// Current orbit angle around the shooter, in radians.
    /// </summary>
    private float circlingAngle = 0f;
    /// <summary>
    /// Radians per second that the orbit advances, computed in Awake.
    /// </summary>
    private float angleIncrement = 0f;

    public SpriteRenderer Sprite;

    public bool Level2 = false;

    /// <summary>
    /// Incremented in OnTargetHit and capped at MaxHits; it scales the heal and super reward.
    /// </summary>
    private int hits = 0;
    private bool coolingDown = false;

    private SteeringAgent steering = null;
    private Collider2D collider2d = null;
    private ApproachObjectSteering approachTargetSteering = new ApproachObjectSteering();

    private Mode spiritMode = Mode.None;
    public Mode SpiritMode
    {
        get
        {
            return spiritMode;
        }
        private set
        {
            // Side effects run only on a real change of mode, and every change also starts a
            // Cooldown.
            if (spiritMode != value)
            {
                switch (value)
                {
                    case Mode.Spawning:
                        steering.IsSteering = false;
                        break;
                    case Mode.Circling:
                        steering.IsSteering = false;
                        steering.SetFacingDirection(Vector2.right);
                        // Starts the orbit at the spirit's current angle around the shooter, so it
                        // does not jump.
                        circlingAngle = (transform.position - shooter.transform.position).XY().ToAngleRadians();
                        break;
                    case Mode.Attacking:
                        steering.IsSteering = true;
                        break;
                    case Mode.Returning:
                    case Mode.Finishing:
                        steering.IsSteering = true;
                        // Returning and Finishing reuse the same approach behaviour, retargeted at
                        // the shooter.
                        approachTargetSteering.Target = shooter.transform;
                        break;
                }

                StartCoroutine(Cooldown());              
                spiritMode = value;
            }
        }
    }
    protected override void Awake()
    {
        base.Awake();

        steering = GetComponent<SteeringAgent>();
        collider2d = GetComponent<Collider2D>();

        // Example: with MaxSpeed 5 and CircleRadius 1, the circumference is about 6.28, a
        // revolution takes about 1.26 seconds and angleIncrement is 5 radians per second.
        float circleCircumference = 2f * Mathf.PI * CircleRadius;
        float secondsPerRevolution = circleCircumference / steering.MaxSpeed;
        angleIncrement = 2f * Mathf.PI / secondsPerRevolution;

        // This single approach behaviour is retargeted between enemies and the shooter as the mode
        // changes.
        steering.Behaviour = approachTargetSteering;
        Gameplay.Instance.GameModeChanged += OnGameModeChanged;
    }

    public override string SpawnPoolName
    {
        get { return "HeroProjectiles"; }
    }

    public override void Setup(GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType)
    {
        base.Setup(shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType);

        // Per-shot state is reset because pooled instances are reused.
        hits = 0;
        coolingDown = false;
        SpiritMode = Mode.Spawning;
        gameObject.transform.localScale = Vector3.one;
        if (!Level2)
        {
            Sprite.SetAlpha(1f);
        }

        // Only the x of direction is used, and it is negated; for example, direction (1, 0) with
        // Speed 10 gives velocity (-10, 0).
        this.rigidbody2D.velocity = new Vector2(-direction.x * Speed, 0);
    }

    protected override void Update()
    {
        base.Update();

        // The enemy search runs every frame in these two modes, and any valid enemy switches the
        // spirit to Attacking.
        if (SpiritMode == Mode.Returning || SpiritMode == Mode.Circling)
        {
            TryGetTarget();
        }

        switch (SpiritMode)
        {
            case Mode.Spawning:
                if (elapsed > SpawnDuration)
                {
                    SpiritMode = Mode.Returning;
                }
                break;
            case Mode.Returning:
                if ((transform.position - shooter.transform.position).XY().magnitude <= CircleRadius)
                {
                    SpiritMode = Mode.Circling;
                }
                break;
            case Mode.Circling:
                if (elapsed > GraceDuration)
                {
                    SpiritMode = Mode.Finishing;
                }
                else
                {
                    // Example: angleIncrement 5 and a 0.02 second frame advance the angle by 0.1
                    // radians; z is kept, so the orbit stays in XY.
                    circlingAngle = MathUtil.WrapAngle(circlingAngle + (angleIncrement * Time.deltaTime));
                    Vector3 newPos = shooter.transform.position + new Vector3(Mathf.Cos(circlingAngle), Mathf.Sin(circlingAngle), 0) * CircleRadius;
                    newPos.z = transform.position.z;
                    transform.position = newPos;
                }
                break;
            case Mode.Attacking:
                // A destroyed target, or a dead Enemy on it, sends the spirit back to Returning.
                if (approachTargetSteering.Target == null)
                {
                    SpiritMode = Mode.Returning;
                    return;
                }
                Enemy enemy = approachTargetSteering.Target.GetComponentInChildren<Enemy>();
                if (enemy != null && enemy.IsDead())
                {
                    SpiritMode = Mode.Returning;
                    return;
                }

                // No damage is dealt while cooling down after a hit or a mode change.
                if (coolingDown)
                {
                    break;
                }

                // Damage is checked by boxcasting this collider's bounds, passing the shooter and
                // no ignore set.
                int damageDealt = GameUtil.BoxcastDamageXY(shooter, collider2d.bounds, damage, damageType, impactSound, heroAttackType, knockbackForce, null);

                if (damageDealt > 0)
                {
                    OnTargetHit();
                }
                break;
            case Mode.Finishing:
                // The return starts only once the spirit is within ReturnRadius of the shooter and
                // not cooling down.
                if ((transform.position - shooter.transform.position).XY().magnitude <= ReturnRadius && !coolingDown)
                {
                    OnReturnStart();
                }
                break;
        }
    }

    private void TryGetTarget()
    {       
        // Any Enemy that can be hurt by this damage type is valid; visible ones are preferred, and
        // one is picked at random.
        var validTargets = GameObject.FindObjectsOfType<Enemy>().Where(e => e.CanBeHurt(this.damageType, heroAttackType)).ToList();
        var validVisibleTargets = validTargets.Where(e => GameUtil.IsSeenByMainCamera(e.transform)).ToList();

        if (validTargets.Count() > 0)
        {
            //try to find visible target, otherwise hit invisible targets
            if (validVisibleTargets.Count() > 0)
            {
                approachTargetSteering.Target = validVisibleTargets[UnityEngine.Random.Range(0, validVisibleTargets.Count())].transform;
            }
            else
            {
                approachTargetSteering.Target = validTargets[UnityEngine.Random.Range(0, validTargets.Count())].transform;
            }

            SpiritMode = Mode.Attacking;
        }
    }

    void OnTargetHit()
    {
        Gameplay.Instance.CameraController.Shake(BELTENIX.CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);

        // Flip left/right.
        float angle = (rigidbody2D.velocity.ToAngleDegrees() + 180f) + (UnityEngine.Random.Range(0f, 1f) > 0.5f ? BounceAngle : -BounceAngle);
        Vector2 impulse = BounceForce * angle.ToDirectionFromDegrees();
        rigidbody2D.AddForce(impulse);

        StartCoroutine(Cooldown());
        // Example: with MaxHits 5, the fifth hit leaves hits at 5 and selects Finishing instead of
        // Returning.
        hits = Mathf.Clamp(hits + 1, 0, MaxHits);
        SpiritMode = hits < MaxHits ? Mode.Returning : Mode.Finishing;
    }

    /// <summary>
    /// Blocks damage and the final return for CooldownDuration seconds.
    /// </summary>
    IEnumerator Cooldown()
    {
        coolingDown = true;
        yield return new WaitForSeconds(CooldownDuration);
        coolingDown = false;
    }

    void OnReturnStart()
    {
        // None stops Finishing from calling this again; the spirit shrinks (and fades unless Level2)
        // into the hero, then OnReturnEnd gives the reward.
        SpiritMode = Mode.None;
        Audio.PostEvent(Level2 ? "KO_Spirit_Strike_Mk2_Stop" : "KO_Spirit_Strike_Stop", shooter);
        Sequence shrink = DOTween.Sequence();
        shrink.Insert(0f, transform.DOScale(Vector3.zero, ShrinkDuration));
        if (!Level2)
        {
            shrink.Insert(0f, Sprite.DOFade(0f, ShrinkDuration));
        }
        shrink.OnComplete(OnReturnEnd);
    }

    void OnReturnEnd()
    {
        // The spawned check keeps a spirit already despawned, such as by a game mode change, from
        // being rewarded or despawned twice.
        if (PathologicalGames.PoolManager.Pools[SpawnPoolName].IsSpawned(transform))
        {
            var hero = shooter.GetComponent<Hero>();
            // Example: 3 hits with HealthPerHit 1 and SuperPerHit 0.25 heal 3 and fill 0.75 of
            // super.
            hero.Health.Heal(hits * HealthPerHit);
            hero.Super.FillTanks(hits * SuperPerHit);
            PathologicalGames.PoolManager.Pools[SpawnPoolName].Despawn(transform);
        }
    }

    protected override void OnDestroy()
    {
        // Posts the stop event that matches Level2 on the shooter, but only while the shooter
        // still exists.
        if (shooter != null)
        {
            if(Level2 == true)
            {
                Audio.PostEvent("KO_Spirit_Strike_Mk2_Stop", shooter.gameObject);
            }
            else
            {
                Audio.PostEvent("KO_Spirit_Strike_Stop", shooter.gameObject);
            }
        }
        // Removes the handler that Awake added.
        Gameplay.Instance.GameModeChanged -= OnGameModeChanged;
        base.OnDestroy();
    }

    void OnGameModeChanged(GameMode gameMode)
    {
        // Entering driving mode despawns a spawned spirit without giving the reward.
        if (gameMode == GameMode.Driving && PathologicalGames.PoolManager.Pools[SpawnPoolName].IsSpawned(transform))
        {
            PathologicalGames.PoolManager.Pools[SpawnPoolName].Despawn(transform);
        }
    }
}
