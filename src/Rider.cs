/*
 * Implements a rider enemy that posts engine and movement audio events, driven by its velocity
 * each frame. On death it spawns two tread objects from a shared pool and flings them apart; these
 * treads are preloaded in Awake into the pool named by RiderTread.TREAD_POOL_NAME. A roll dash
 * attack returns the rider to idle when done. Kills caused by the hero count toward
 * EnemiesDefeated, and death-spawned entities start knocked down with a fraction of their maximum
 * health.
 */
using DG.Tweening;
using PathologicalGames;
using UnityEngine;
using BELTENIX;

using Random = UnityEngine.Random;


public class Rider : Enemy
{
    public const string ATTACK_KEY_ROLL = "Roll";

    public float MinTreadImpulseForce;
    public float MaxTreadImpulseForce;
    public RiderTread BackTread;
    public RiderTread FrontTread;

    public DashAttackData RollAttackData;
    protected DashAttackState State_Roll;

    private SpawnPool riderSpawnPool;

    //Tread audio
    private DirectionType oldDirectionType;
    private bool wasMoving;
    /// <summary>
    /// This is compared with the squared speed, so the threshold speed is about 0.32 units per
    /// second.
    /// </summary>
    private const float MOVING_SPEED_THRESHOLD_SQUARED = 0.1f;

    public float ThugSpawnInitialHealth = 0.5f;

    protected override void Awake()
    {
        base.Awake();

        PreloadDeathSpawn();
        Audio.PostEvent("Rider_Engine_Loop_Start", this.gameObject);
    }

    protected override void Update()
    {
        base.Update();
        UpdateAudio();
    }

    private void UpdateAudio()
    {
        var velocity = rigidbody2D.velocity;

        var newDirection = velocity.ToDirectionType();
        var moving = velocity.sqrMagnitude > MOVING_SPEED_THRESHOLD_SQUARED;

        if (moving)
        {
            // A direction-change event fires when the rider starts moving, or when the direction
            // type differs from the last one sent.
            if (!wasMoving || oldDirectionType != newDirection)
            {
                Audio.PostEvent("Rider_Move_Change_Direction", this.gameObject);
                oldDirectionType = newDirection;
            }
        }

        // Start and stop events fire only on transitions, not every frame.
        if (wasMoving != moving)
        {
            Audio.PostEvent(moving ? "Rider_Move_Start" : "Rider_Move_Stop", this.gameObject);
            wasMoving = moving;
        }
    }

    protected override void SetupStates()
    {
        base.SetupStates();

        State_Roll = new DashAttackState(this, RollAttackData);
        State_Roll.Transition = GoTo_State_Idle;

        StatesByKey.Add(ATTACK_KEY_ROLL, State_Roll);
    }

    public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
    {
        int amount = base.Hurt(attacker, damage, damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);

        // Counts only hits that dealt damage, left the rider dead and came from a hero attack.
        if (amount > 0 && IsDead() && heroAttackType != Hero.AttackType.None)
        {
            Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.EnemiesDefeated] += 1;
        }

        return amount;
    }

    protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
    {
        base.OnKilled(damageType, spawnDeathSpawns);

        //Play rider destroy sound
        Audio.PostEvent("Rider_Destroyed", this.gameObject);
        var backTread = riderSpawnPool.Spawn(BackTread.transform, transform.position, Quaternion.identity).gameObject.GetComponent<RiderTread>();
        var frontTread = riderSpawnPool.Spawn(FrontTread.transform, transform.position, Quaternion.identity).gameObject.GetComponent<RiderTread>();

        // Both treads keep the rider's horizontal velocity but get opposite vertical parts before
        // scaling; for example, x 2 and force 3 give (6, 3) for the back tread and (6, -3) for the
        // front.
        backTread.rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, 1f) * Random.Range(MinTreadImpulseForce, MaxTreadImpulseForce);
        frontTread.rigidbody2D.velocity = new Vector2(rigidbody2D.velocity.x, -1f) * Random.Range(MinTreadImpulseForce, MaxTreadImpulseForce);
        MatchFlipX(backTread.gameObject);
        MatchFlipX(frontTread.gameObject);
    }

    private void PreloadDeathSpawn()
    {
        // Skips setup when this rider already holds the pool.
        if (riderSpawnPool != null)
        {
            return;
        }

        // Reuses the pool if it already exists; otherwise creates it.
        if (!PoolManager.Pools.TryGetValue(RiderTread.TREAD_POOL_NAME, out riderSpawnPool))
        {
            riderSpawnPool = PoolManager.Pools.Create(RiderTread.TREAD_POOL_NAME);
        }

        // One instance of each tread prefab is preloaded.
        PrefabPool pool = new PrefabPool(BackTread.transform);
        pool.preloadAmount = 1;
        riderSpawnPool.CreatePrefabPool(pool);

        pool = new PrefabPool(FrontTread.transform);
        pool.preloadAmount = 1;
        riderSpawnPool.CreatePrefabPool(pool);
    }

    protected override void PrepareDeathSpawn(GameObject gameObject)
    {
        base.PrepareDeathSpawn(gameObject);

        Entity entity = gameObject.GetComponent<Entity>();
        if (entity != null)
        {
            // Example: MaxValue 10 and ThugSpawnInitialHealth 0.5 set health to 5; the int cast
            // drops any fraction.
            entity.SetState(STATE_KEY_KNOCKED_DOWN);
            Health health = entity.GetComponent<Health>();
            health.Set((int)(health.MaxValue * ThugSpawnInitialHealth));
        }
    }
}
