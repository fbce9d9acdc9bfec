/*
 * Drives one combat character. It owns a set of state objects and a single current state, forwards
 * Unity's Update, LateUpdate and animation-event callbacks to that state, and changes state only
 * through TrySetState, which checks the current state's abort rule and the target's entry rule.
 * Hurt is the main damage entry: it routes a hit into a block, a kill, knockback, knockdown or
 * flinch, and keeps counters for repeated attack types and recent hits. Grabs and throws hand the
 * entity to the grabbed and thrown states, and pausing freezes its velocity and its Unity
 * callbacks. Awake builds components and states before Start enters idle, and death spawns are
 * registered at Awake and instantiated after death.
 */
using DG.Tweening;
using BELTENIX;
using BELTENIX.Depth;
using BELTENIX.Items.Drops;
using BELTENIX.Quests;
using BELTENIX.Saves;
using BELTENIX.Steering;
using NodeCanvas;
using PathologicalGames;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Rigidbody2D))]
public abstract class Entity : MonoBehaviour, IPausable, IAttackable, IDamageable, IThrowable
{
    /// <summary>
    /// Prefix of the per-entity death-spawn pool; a new Guid is appended, so every entity gets a
    /// distinct pool name.
    /// </summary>
    public const string DEATH_SPAWN_POOL_PREFIX = "DeathSpawn";
    /// <summary>
    /// Keys under which SetupStates registers states for lookup by SetState; the taunt key also
    /// serves as a sound key in Grab.
    /// </summary>
    public const string STATE_KEY_KNOCKED_DOWN = "KnockedDown";
    public const string STATE_KEY_TAUNT = "Taunt";
    public const string STATE_KEY_IDLE = "Idle";
    /// <summary>
    /// Seconds that Remove waits before despawning or destroying the object.
    /// </summary>
    public const float DESTROY_DELAY = 10f;

    // Components.
    public Animator Animator;
    public Collider2D DamageCollider;
    public Collider2D WorldCollider;
    public SteeringAgent Steering { get; private set; }

    // Animations.
    public AnimationClip SpawnAnimation;
    public AnimationClip IdleAnimation;
    public AnimationClip RunAnimation;
    public AnimationClip FlinchAnimation;
    public AnimationClip BlockAnimation;
    public AnimationClip CounterAnimation;
    public AnimationClip KnockedDownAnimation;
    public AnimationClip GetUpAnimation;
    public AnimationClip GrabbedAnimation;
    public AnimationClip ThrownAnimation;
    public AnimationClip ThrowKnockedDownAnimation;
    public AnimationClip DeathAnimation;
    public AnimationClip ThrowDeathAnimation;
    public AnimationClip TauntAnimation;

    /// <summary>
    /// Gates only the turn toward the attacker in Hurt; whether a flinch plays depends on
    /// IsInterruptedByDamage and FlinchOnlyInIdle.
    /// </summary>
    public bool TurnOnFlinch = true;
    public bool IsInterruptedByDamage;
    public bool FlinchOnlyInIdle;
    public float KnockedDownDuration = 1f;
    public bool CanBeKnockedBack;
    public bool CanBeKnockedDown;
    public bool CanBeThrowKnockedDown;
    public bool CanBeThrown = true;

    /// <summary>
    /// Attack types in this mask are blocked on every hit, whatever the repeat counter says.
    /// </summary>
    [BitMask(typeof(Hero.AttackType))]
    public Hero.AttackType BlockedDamage;
    /// <summary>
    /// Zero or less turns off blocking by repetition; see the counter kept in Hurt.
    /// </summary>
    public int AttackBlockThreshold;
    /// <summary>
    /// Compared against the decaying hit counter; zero or less turns off hit-count knockdown.
    /// </summary>
    public float HitKnockdownThreshold;
    /// <summary>
    /// Floor for block knockback: Hurt passes max(this, incoming force), so with 400 and an
    /// incoming 250 the push is 400.
    /// </summary>
    public float BlockKnockbackForceMinimum = 400;
    public bool TurnOnBlock = true;
    public float BlockDuration = 0.5f;
    /// <summary>
    /// When set, CanBeHurt refuses any attack whose type lacks the Super flag.
    /// </summary>
    public bool OnlySuperDamage;

    public float TauntDuration = .75f;
    public DropMask DropMask;
    public Vector2 DropOffset = Vector2.zero;
    /// <summary>
    /// 死亡生成物列表。
    /// </summary>
    public GameObject[] DeathSpawn;
    /// <summary>
    /// Number of death spawns created; each is a random pick from the non-null prefabs in
    /// DeathSpawn, so picks can repeat.
    /// </summary>
    public int DeathSpawnCount = 1;
    public string DeathSpawnSoundKey;
    /// <summary>
    /// 死亡生成物生成延迟。
    /// </summary>
    public float DeathSpawnDelay;
    /// <summary>
    /// 死亡生成物预加载列表。
    /// </summary>
    List<GameObject> DeathSpawnPreloads;
    /// <summary>
    /// Holds the death-spawn pool name from Awake until Setup replaces it with the name passed in;
    /// Remove reads whatever it holds at that point.
    /// </summary>
    string spawnPoolName;
    SpawnPool spawnPool;

    public string SoundPrefix;
    public string QuestKey = "Entity";
    public bool IsBehaviourTreeEnabled = true;

    #region Public Events

    /// <summary>
    /// Raised with the incoming damage at the start of every Hurt call, before any check, so it
    /// also fires for hits that are refused or blocked.
    /// </summary>
    public event DamageEventHandler OnHit;
    public event System.Action Killed;
    public event System.Action<GameObject> DeathSpawned;

    public void PostSoundEventWithPrefix(string key)
    {
        // Event names are built as prefix, underscore and key; a prefix "Grunt" with key "Hurt"
        // gives "Grunt_Hurt".
        Audio.PostEvent(this.SoundPrefix + "_" + key, gameObject);
    }

    #endregion
    #region Public Properties

    public Health Health { get; private set; }
    public PauseFlags PauseFlags
    {
        get { return PauseFlags.Entities; }
    }
    public bool Spawned { get; set; }
    #endregion
    #region Public Methods

    /// <summary>
    /// An unknown key returns false and leaves the current state untouched.
    /// </summary>
    public virtual bool SetState(string key)
    {
        IEntityState state;
        if (StatesByKey.TryGetValue(key, out state))
        {
            return TrySetState(state);
        }
        return false;
    }
    /// <summary>
    /// Base damage comes straight from the attack data; subclasses may scale it, and
    /// AttackState.Damage reads it through this method.
    /// </summary>
    public virtual int GetAttackDamage(AttackData attack)
    {
        return attack.Damage;
    }

    /// <summary>
    /// 本体的生命值是否小于0.
    /// </summary>
    /// <returns></returns>
    public bool IsDead()
    {
        return Health.IsDead();
    }

    /// <summary>
    /// 是否是可伤害的.
    /// </summary>
    /// <returns></returns>
    public virtual bool IsValidTarget(DamageType damageType)
    {
        // Dead entities are excluded, and so are states that do not opt in, since the base state
        // returns false.
        return !IsDead() && currentState.IsValidTarget(damageType);
    }
    public virtual bool CanAttack()
    {
        return currentState.CanAttack();
    }

    #endregion
    #region IAttackable

    public AutoTargetDamageKey AutoTargetDamageKey
    {
        get { return DamagePriority; }
    }
    public AutoTargetDamageKey DamagePriority = AutoTargetDamageKey.Enemy;
    public virtual bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
    {
        // For the last term: with OnlySuperDamage set, a type lacking Super masks to None, so the
        // hit is refused.
        return IsValidTarget(damageType)                              // We don't want to hurt things that are dead.
            && State.CanBeHurt(damageType)                            // The current state might disable being attacked.
            && !IsInvincible                                          // We might be invincible.
            && !(OnlySuperDamage && (heroAttackType & Hero.AttackType.Super) == Hero.AttackType.None); // Only super attacks can hurt.
    }
    public bool CanBlock(Hero.AttackType heroAttackType)
    {
        // Trace with a threshold of 3 and four punches in a row: Hurt checks blocking before
        // counting, so the count is 0, 1 and 2 on the first three hits and they land; on the
        // fourth it is 3 and the type matches, so it is blocked. A different type resets the count
        // to 1.
        return State.CanBlock()                                               // The current state might disable being able to block.
            && ((heroAttackType & BlockedDamage) != Hero.AttackType.None      // We can block if this is one of the attack types we are constantly blocking.
            || (AttackBlockThreshold > 0                                      // We can block if we are only blocking after a certain threshold,
            && attackBlockCount >= AttackBlockThreshold                       // and we've been attacked exactly our threshold number of times with
            && lastHeroAttackType == heroAttackType));                        // this type of attack.
    }

    #endregion
    #region Protected Properties

    protected virtual bool CanUpdateAI()
    {
        // AI runs only when it is enabled on the entity and the current state allows it.
        return IsBehaviourTreeEnabled && currentState.CanUpdateAI();
    }
    public virtual bool CanMove()
    {
        return currentState.CanMove()                                         // The current state might disable movement.
            && !isGrabbed;                                                    // While being thrown you cannot move.
    }

    #endregion
    #region Protected Methods

    protected virtual void OnDestroy()
    {
        // Unregisters from the pause stack and clears the gameplay enemy target if it points here,
        // so neither keeps a reference to a destroyed entity.
        PauseStack.Instance.RemovePausable(this);
        if(Gameplay.Instance != null && Gameplay.Instance.EnemyTarget == this)
        {
            Gameplay.Instance.EnemyTarget = null;
        }
        // The death spawn pool is this entity's own, so it goes with it.
        if (spawnPool != null)
            PoolManager.Pools.Destroy(spawnPool.poolName);
    }

    protected void OnDamageTaken(Hero.AttackType heroAttackType)
    {
        // Adds one unit per damaging hit; Update subtracts elapsed seconds, so the value tracks
        // recent hits and is compared with HitKnockdownThreshold.
        hitKnockdownTimer++;      // We should knockback this entity, instead.
    }
    /// <summary>
    /// Returns the damage that Health actually applied, and zero when the hit is refused or
    /// blocked. Order: raise OnHit, check hurtability, block or apply damage, update the repeat
    /// counter, then either die or react with knockback and then knockdown or flinch.
    /// </summary>
    public virtual int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
    {
        int hurt = 0;
        if (OnHit != null)
            OnHit(damage);
        // forceHurt skips only CanBeHurt; blocking is still checked below.
        if (CanBeHurt(damageType, heroAttackType) || forceHurt)
        {
            if(impactSound != ImpactSound.None)
            {
                PostSoundEventWithPrefix("Impact_From_" + impactSound.ToString());
            }

            // We need to block this attack.
            bool blockedAttack = CanBlock(heroAttackType);
            if (blockedAttack == false)
            {
                // Kill this entity if it was a slam at the right time.

                if ((heroAttackType & Hero.AttackType.Slam) != Hero.AttackType.None && ReferenceEquals(currentState, State_KnockedDown))
                {
                    hurt = Health.Hurt(int.MaxValue);

                    // Needs Gameplay.Instance and its hero to be present.
                    Statistics statistics = Gameplay.Instance.Hero.HeroProfile.Statistics;
                    statistics[Statistic.HaveANiceCrit]++;
                }
                else
                {
                    hurt = Health.Hurt(damage);
                }
                if (hurt > 0)
                {
                    // Only survivors get the hurt sound; a killing hit skips it.
                    if (!Health.IsDead())
                    {
                        PostSoundEventWithPrefix("Hurt");
                    }

                    // Play hurt shader.
                    if (shaderLayerIndex >= 0)
                        Animator.Play("Damage", shaderLayerIndex, 0);

                    // Play superAttack effect
                    if ((heroAttackType & Hero.AttackType.PowerFist) != Hero.AttackType.None ||
                        (heroAttackType & Hero.AttackType.BattleCry) != Hero.AttackType.None ||
                        (heroAttackType & Hero.AttackType.SpiritStrike) != Hero.AttackType.None)
                    {
                        // Loads and spawns the explosion prefab from Resources on every such hit.
                        Object.Instantiate(Resources.Load("Prefabs/Entities/SuperExplosion"), transform.position, Quaternion.identity);
                    }

                    // Notify someone that we got hurt.
                    OnDamageTaken(heroAttackType);
                }
            }
            else
            {
                // We need to block the attack instead of taking damage.
                Block(attacker, Mathf.Max(BlockKnockbackForceMinimum, knockbackForce), true);
            }

            // Let the combat system know what type of attack we last endured.
            if (heroAttackType == lastHeroAttackType)
                attackBlockCount++;
            else
            {
                // A new attack type restarts the repeat count at 1 and becomes the type that
                // CanBlock compares against.
                attackBlockCount = 1;
                lastHeroAttackType = heroAttackType;
            }

            // Check if this entity is dead.
            if (Health.IsDead())
            {
                OnKilled(damageType, spawnDeathSpawns);
            }
            else if (!blockedAttack)
            {
                DOTween.Complete(this); // Clear any transitions that play during state changes.
                // Throw damage always leads to knockdown below and also suppresses the turn toward
                // the attacker.
                bool throwDamage = (damageType & DamageType.Throw) != DamageType.None;
                TryKnockback(attacker, damageType, knockbackForce, false);
                if (!throwDamage && IsInterruptedByDamage && TurnOnFlinch && Steering != null)
                {
                    Steering.LookAt(attacker.transform.position.XY());
                }

                // We need to check for knockdown pretty early.
                if ((HitKnockdownThreshold > 0 && hitKnockdownTimer > HitKnockdownThreshold)
                    || ((damageType & DamageType.Knockdown) != DamageType.None && CanBeKnockedDown)
                    || ((damageType & DamageType.ThrowAirImpact) != DamageType.None && CanBeThrowKnockedDown)
                    || throwDamage || ReferenceEquals(State, State_KnockedDown))
                {
                    // Knockdown triggers on enough recent hits, on a knockdown or air-impact flag
                    // the entity accepts, on any throw damage, or on any hit while already knocked
                    // down; the hit counter then resets to 0. Example: with a threshold of 2,
                    // three hits within half a second leave about 3 − 0.5 = 2.5, which is above 2.
                    State_KnockedDown.PreEnter(throwDamage);
                    TrySetState(State_KnockedDown);
                    hitKnockdownTimer = 0;
                }
                else if ((damageType & DamageType.NoFlinch) == DamageType.None && IsInterruptedByDamage)
                {
                    // With FlinchOnlyInIdle set, hits taken in any state other than idle cause no
                    // flinch.
                    if (!FlinchOnlyInIdle || ReferenceEquals(State, State_Idle))
                    {
                        TrySetState(State_Flinch);
                    }
                }
            }
        }

        return hurt;
    }
    /// <summary>
    /// Works only on living entities: it deals full max health through Hurt with forceHurt, so
    /// CanBeHurt is bypassed. Returns 0 when already dead.
    /// </summary>
    public int Kill(GameObject attacker, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool spawnDeathSpawns = true)
    {
        if (!IsDead())
            return Hurt(attacker, Health.MaxValue, damageType, impactSound, heroAttackType, knockbackForce, true, spawnDeathSpawns);
        return 0;
    }
    protected virtual void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
    {
        // Dying is prepared with the throw flag first, Killed listeners run next, and only then is
        // the dying state requested, so listeners still see the previous state.
        State_Dying.PreEnter((damageType & DamageType.Throw) != DamageType.None);
        if(spawnDeathSpawns && DeathSpawnPreloads != null)
        {
            // Runs only if PreloadDeathSpawns created the list at Awake.
            StartCoroutine(CreateDeathSpawns());
        }

        if (Killed != null)
            Killed();

        TrySetState(State_Dying);
    }

    private IEnumerator CreateDeathSpawns()
    {
        // Spawns appear DeathSpawnDelay seconds after death, at this entity's position at that
        // moment.
        yield return new WaitForSeconds(DeathSpawnDelay);

        // Null entries are skipped; if none remain, or the count is not positive, nothing spawns
        // and no sound plays.
        GameObject[] validDeathSpawns = DeathSpawn.Where(s => s != null).ToArray();
        if (validDeathSpawns.Length > 0 && DeathSpawnCount > 0)
        {
            for (int i = 0; i < DeathSpawnCount; ++i)
            {
                var deathSpawnPrefab = validDeathSpawns[Random.Range(0, validDeathSpawns.Length)];
                var position = transform.position;
                // Uses the entity's x and y with the prefab's own z.
                position.z = deathSpawnPrefab.transform.position.z;
                GameObject deathSpawn = (GameObject)GameObject.Instantiate(deathSpawnPrefab, position, Quaternion.identity);
                PrepareDeathSpawn(deathSpawn);
                if (DeathSpawned != null)
                    DeathSpawned(deathSpawn);
            }
            // Plays one sound for the whole batch.
            if(!string.IsNullOrEmpty(DeathSpawnSoundKey))
            {
                Audio.PostEvent(DeathSpawnSoundKey, gameObject);
            }
        }
    }

    /// <summary>
    /// 预加载死亡生成物.
    /// </summary>
    private void PreloadDeathSpawns()
    {
        // Runs once per entity: it is skipped when a pool already exists, the count is not
        // positive, or the list is empty.
        if (spawnPool != null || DeathSpawnCount <= 0 || DeathSpawn.Length == 0)
            return;

        DeathSpawnPreloads = new List<GameObject>();

        spawnPoolName = DEATH_SPAWN_POOL_PREFIX + System.Guid.NewGuid();
        if (!PoolManager.Pools.TryGetValue(spawnPoolName, out spawnPool))
            spawnPool = PoolManager.Pools.Create(spawnPoolName);

        GameObject[] validDeathSpawns = DeathSpawn.Where(s => s != null).ToArray();
        if (validDeathSpawns.Length > 0 && DeathSpawnCount > 0)
        {
            for (int i = 0; i < DeathSpawnCount; ++i)
            {
                GameObject deathSpawn = validDeathSpawns[Random.Range(0, validDeathSpawns.Length)];
                DeathSpawnPreloads.Add(deathSpawn);
                // Each count entry registers a prefab pool that preloads one instance of the
                // chosen prefab.
                PrefabPool prefabPool = new PrefabPool(deathSpawn.transform);
                prefabPool.preloadAmount = 1;
                spawnPool.CreatePrefabPool(prefabPool);
            }
        }
    }
    protected virtual void PrepareDeathSpawn(GameObject gameObject)
    {
        // The default preparation only mirrors facing; subclasses can add more.
        MatchFlipX(gameObject);
    }
    protected void MatchFlipX(GameObject gameObject)
    {
        var scale = gameObject.transform.localScale;
        // Example: an entity scale.x of -1 and a prefab scale.x of 1.5 give -1.5, so the spawn
        // faces the same way and keeps its own size.
        scale.x *= Mathf.Sign(transform.localScale.x);
        gameObject.transform.localScale = scale;
    }

    #endregion
    #region IThrowable

    public AutoTargetThrowKey AutoTargetThrowKey
    {
        get { return ThrowPriority; }
    }
    public AutoTargetThrowKey ThrowPriority = AutoTargetThrowKey.Enemy;
    public bool CheckCanBeThrown()
    {
        return CanBeThrown;
    }
    public void PreGrab()
    {
        // Marks the entity as held, which makes CanMove false, and stops any drift.
        isGrabbed = true;
        rigidbody2D.velocity = Vector2.zero;
    }
    public virtual bool Grab(GameObject attacker)
    {
        // A blocked throw knocks the entity back at the minimum block force and refuses the grab.
        if (CanBlock(Hero.AttackType.Throw))
        {
            Block(attacker, BlockKnockbackForceMinimum, true);
            return false;
        }
        else if (ReferenceEquals(State, State_KnockedDown))
        {
            // The enemy is in a knocked down state and we must force them upwards and grab them.
            Vector3 nextPosition = transform.position;
            // Moves forward by the world collider's local x offset in the facing direction; the
            // move and the turn wait one frame in DelayTeleport.
            nextPosition.x += Mathf.Sign(transform.localScale.x) * this.WorldCollider.transform.localPosition.x;
            StartCoroutine(DelayTeleport(nextPosition, attacker.transform.position));
        }
        else if (CanBeThrown)
        {
            LookAt(attacker.transform.position);
        }
        else
        {
            // An entity that cannot be thrown plays its taunt sound, and the grabbed state then
            // refuses it.
            PostSoundEventWithPrefix(STATE_KEY_TAUNT);
        }

        // Every branch except the block ends here, so the grab still needs the current state to
        // allow an abort and the grabbed state to allow entry.
        return TrySetState(State_Grabbed);
    }

    private IEnumerator DelayTeleport(Vector3 nextPosition, Vector3 attackerPosition)
    {
        // Waits one frame before moving and turning.
        yield return null;
        transform.position = nextPosition;
        LookAt(attackerPosition);
    }
    protected virtual void Block(GameObject attacker, float knockbackForce, bool forceKnockback)
    {
        if (TurnOnBlock)
        {
            // Turns toward the hero's position, and only when TurnOnBlock is set.
            LookAt(Gameplay.Instance.Hero.transform.position.XY());
        }
        // The block state lasts at least BlockDuration, as set up in SetupStates, and then returns
        // to idle.
        TrySetState(State_Block);
        // Passes force as true, so the push happens even without a knockback flag on the damage.
        TryKnockback(attacker, DamageType.None, knockbackForce, forceKnockback);
    }
    public void Throw(GameObject attacker, float direction, int damage, DamageType damageType, DamageType airDamageType, Hero.AttackType heroAttackType, float knockbackForce, float distance, float speed, float height)
    {
        isGrabbed = false;
        // Keeps a throw already in flight from being restarted.
        if (!ReferenceEquals(State, State_Thrown))
        {
            State_Thrown.PreEnter(attacker, direction, damage, damageType, airDamageType, heroAttackType, knockbackForce, distance, speed, height);
            TrySetState(State_Thrown);
        }
    }

    public void ThrowAbort()
    {
        isGrabbed = false;
        // Only a grabbed entity falls back to idle; any other state is left as it is.
        if (ReferenceEquals(State, State_Grabbed))
        {
            TrySetState(State_Idle);
        }
    }
    public void LookAt(Vector2 location)
    {
        // A target at the entity's own position leaves facing unchanged.
        if (!location.Equals(transform.position.XY()))
        {
            SetFacingDirection(location - transform.position.XY());
        }
    }
    public bool IsFacingRight()
    {
        return transform.localScale.x > 0;
    }
    public void SetFacingDirection(Vector2 direction)
    {
        // A zero x component keeps the current facing. Example: scale.x of -2 with direction (3,
        // 1) gives scale.x of 2.
        if (direction.x != 0)
        {
            Vector3 scale = transform.localScale;
            float sign = Mathf.Sign(scale.x);
            if (direction.x > 0)
            {
                sign = 1;
            }
            else if (direction.x < 0)
            {
                sign = -1;
            }
            scale.x = Mathf.Abs(scale.x) * sign;
            transform.localScale = scale;
        }
    }

    #endregion
    #region Pausing

    Vector2 pausedVelocity;
    public virtual void OnPause()
    {
        // Saves the velocity and disables the component, which stops Update, FixedUpdate and
        // LateUpdate, so state timers freeze until OnResume.
        pausedVelocity = this.rigidbody2D.velocity;
        this.rigidbody2D.velocity = Vector2.zero;
        this.State.OnPause();
        this.enabled = false;
    }
    public virtual void OnResume()
    {
        this.rigidbody2D.velocity = pausedVelocity;
        this.State.OnResume();
        this.enabled = true;
    }

    #endregion
    #region Private State Machine

    protected bool TrySetState(IEntityState state)
    {
        // The current state must be finished or abortable; Done marks a state finished, which is
        // how its Transition callback gets through.
        if (!State.IsDone() && !State.CanAbort())
        {
            return false;
        }
        else
        {
            if (state.CanEnter())
            {
                // Requesting the state that is already current returns true, but the setter
                // restarts it only if it can re-enter.
                State = state;
                return true;
            }
            return false;
        }
    }
    public IEntityState State
    {
        get
        {
            return currentState;
        }
        private set
        {
            // Exit on the old state always runs before Enter on the new one; the initial Empty
            // state does no exit work.
            if (!ReferenceEquals(currentState, value) || currentState.CanReEnter())
            {
                currentState.Exit();
                currentState = value;
                currentState.Enter();
            }
        }
    }

    #endregion

    /// <summary>
    /// Filled by SetupStates; a duplicate key makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, IEntityState> StatesByKey = new Dictionary<string, IEntityState>();

    // Cached components.
    public Rigidbody2D rigidbody2D;

    // States.
    protected IdleState State_Idle;
    protected ThrownState State_Thrown;
    protected DyingState State_Dying;
    protected AnimationState State_Flinch;
    protected AnimationState State_Block;
    protected KnockedDownState State_KnockedDown;
    protected GrabbedState State_Grabbed;
    protected AnimationState State_Taunt;

    // Combat stuff.
    private Hero.AttackType lastHeroAttackType = Hero.AttackType.None;
    /// <summary>
    /// Counts consecutive hits of lastHeroAttackType and is compared with AttackBlockThreshold.
    /// </summary>
    protected int attackBlockCount;
    private float hitKnockdownTimer;

    /// <summary>
    /// Set to -1 when the animator has no layer named "Shader Layer"; Hurt then skips the damage
    /// flash.
    /// </summary>
    protected int shaderLayerIndex; //shader layer index on animator
    // Grabbed stuff.
    private bool isGrabbed;
    /// <summary>
    /// Set by Remove to stop state updates, and cleared by Setup when the object is reused.
    /// </summary>
    private bool isRemoving;
    protected int oldWorldCollideLayer;
    protected int NO_COLLIDE_LAYER;

    // Field to take into account while looking to determine if we have an invincibility counter
    public int InvincibleCounter
    {
        get
        {
            return this.invincibleCounter;
        }
        // Clamped at zero, so setting -1 stores 0 and extra decrements cannot push it negative.
        protected set
        {
            this.invincibleCounter = Mathf.Max(0, value);
        }
    }
    private int invincibleCounter;


    public bool Invincible;

    // State checks.
    public bool IsInvincible
    {
        get
        {
            // Either the flag or a positive counter grants invincibility.
            return Invincible || InvincibleCounter > 0;
        }
    }

    // Null/empty state object to check against.
    private IEntityState currentState = EntityState<Entity>.Empty;

    #region Monobehaviours

    /// <summary>
    /// The order matters: components, then states, then steering. The Animator must exist by the
    /// layer search, which reads it without a null check.
    /// </summary>
    protected virtual void Awake()
    {
        if (this.Animator == null)
            this.Animator = GetComponent<Animator>();
        SetupComponents();
        SetupStates();
        SetupSteering();

        shaderLayerIndex = -1;
        for (int i = 0; i < Animator.layerCount; ++i)
        {
            if (Animator.GetLayerName(i) == "Shader Layer")
            {
                shaderLayerIndex = i;
                break;
            }
        }

        PreloadDeathSpawns();
        // Registered here and removed again in OnDestroy.
        PauseStack.Instance.AddPausable(this);
    }
    protected virtual void SetupComponents()
    {
        this.rigidbody2D = GetComponent<Rigidbody2D>();
        // A default depth component is added only when neither depth component exists; its anchor
        // y is pinned to 0 and children follow it.
        if (gameObject.GetComponent<DepthSkewer>() == null && gameObject.GetComponent<DepthInfo>() == null)
        {
            DepthInfo depthInfo = gameObject.AddComponent<DepthInfo>();
            depthInfo.ResetAnchor();
            depthInfo.RelativeAnchor = new Vector2(depthInfo.RelativeAnchor.x, 0);
            depthInfo.ChildrenFollow = true;
        }

        this.Health = GetComponent<Health>();
        this.Health.ResetToFull();

        // Add callbacks to the animation component's animation event triggers.
        AnimationTriggerHandler handler = GetComponentInChildren<AnimationTriggerHandler>();
        // A child AnimationTriggerHandler is required, or this line throws; animation events then
        // reach the current state and the prefixed sound path.
        handler.OnTrigger += OnTrigger;
        handler.OnPostSoundEvent += OnPostSoundEvent;

        Steering = GetComponent<SteeringAgent>();

        Blackboard blackboard = GetComponent<Blackboard>();
        if (blackboard != null)
        {
            blackboard.SetDataValue("WorldCollider", WorldCollider);
            blackboard.SetDataValue("DamageCollider", DamageCollider);
            if (Gameplay.Instance != null)
            {
                // Hack because the tests don't have the behaviour setup.
                blackboard.SetDataValue("Hero", Gameplay.Instance.Hero.gameObject);
            }
        }

        // NameToLayer returns -1 when no layer has this name; the world collider's layer at setup
        // is recorded next to it.
        NO_COLLIDE_LAYER = LayerMask.NameToLayer("Thrown");
        oldWorldCollideLayer = WorldCollider.gameObject.layer;
    }
    protected virtual void SetupStates()
    {
        State_Idle = new IdleState(this);
        State_Thrown = new ThrownState(this);
        State_Dying = new DyingState(this);
        // A flinch duration of 0 leaves the timer at the clip length, while block and taunt last
        // at least their configured durations: a 0.3 s block clip with BlockDuration 0.5 keeps the
        // block for 0.5 s. Flinch and taunt allow AI updates; block does not.
        State_Flinch = new AnimationState(this, FlinchAnimation, 0, true);
        State_Block = new AnimationState(this, BlockAnimation, BlockDuration, false);
        State_KnockedDown = new KnockedDownState(this);
        State_Grabbed = new GrabbedState(this);
        State_Taunt = new AnimationState(this, TauntAnimation, TauntDuration, true);

        // Setup the callbacks.
        State_KnockedDown.Transition = GoTo_State_Idle;
        // Every timed state returns to idle when Done fires, while dying removes the entity.
        State_Dying.Transition = State_Dying_OnDone;
        State_Flinch.Transition = GoTo_State_Idle;
        State_Block.Transition = GoTo_State_Idle;
        State_Taunt.Transition = GoTo_State_Idle;
        State_Dying.Mode = DyingState.DyingMode.Disappear;
        StatesByKey.Add(STATE_KEY_KNOCKED_DOWN, State_KnockedDown);
        StatesByKey.Add(STATE_KEY_TAUNT, State_Taunt);
        StatesByKey.Add(STATE_KEY_IDLE, State_Idle);
    }
    protected virtual void SetupSteering()
    {

    }
    protected virtual void Start()
    {
        // Starts only if no state has been entered yet, so an earlier state choice is kept.
        if (ReferenceEquals(State, EntityState<Entity>.Empty))
        {
            StartStateMachine();
        }
    }
    protected virtual void StartStateMachine()
    {
        TrySetState(State_Idle);
    }
    protected virtual void Update()
    {
        if (!isRemoving)
        {
            // State updates stop once removal begins, but the hit counter keeps decaying; it may
            // dip just below zero and then stops there.
            currentState.Update();
        }

        // decay the hitKnockdownTimer
        if (hitKnockdownTimer > 0)
            hitKnockdownTimer -= Time.deltaTime;
    }
    protected virtual void FixedUpdate()
    {
        if (Steering != null)
        {
            // Steering is switched on or off every physics step from CanMove, so grabs and
            // movement-blocking states halt it.
            Steering.IsSteering = CanMove();
        }
    }
    protected virtual void LateUpdate()
    {
        currentState.LateUpdate();
    }

    #endregion
    #region Framework Callbacks

    /// <summary>
    /// Prepares a pooled entity for reuse: it returns to idle if the machine has started, and
    /// restores the shadow, health, sprites and world collider.
    /// </summary>
    public virtual void Setup(string spawnPoolName)
    {
        isRemoving = false;
        this.spawnPoolName = spawnPoolName;
        if (!ReferenceEquals(State, EntityState<Entity>.Empty))
            GoTo_State_Idle();

        // Reenable shadow.
        Shadow shadow = GetComponentInChildren<Shadow>();
        if (shadow != null)
        {
            shadow.gameObject.SetActive(true);
        }

        // Fill our health up.
        this.Health.ResetToFull();

        // Re-enable the sprite renderers.
        foreach (var spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.enabled = true;
        }

        // Re-enable the world collider.
        WorldCollider.enabled = true;
    }
    protected virtual void Remove()
    {
        isRemoving = true;
        
        // Reports the destruction to quests before the object goes away.
        Gameplay.Instance.Quests.NotifyProgress(this,QuestEventType.Destroy,QuestKey);
        // An entity spawned from the named pool goes back to it after the delay; anything else is
        // destroyed after the same delay.
        if (!string.IsNullOrEmpty(spawnPoolName) && PoolManager.Pools[spawnPoolName].IsSpawned(this.transform))
        {
            PoolManager.Pools[spawnPoolName].Despawn(this.transform, DESTROY_DELAY);
        }
        else
        {
            Destroy(this.gameObject, DESTROY_DELAY);
        }
    }
    protected virtual void Revive()
    {
        this.Health.ResetToFull();
    }

    /// <summary>
    /// 一键设置各状态默认返回Idle状态.
    /// </summary>
    protected void GoTo_State_Idle()
    {
        TrySetState(State_Idle);
    }
    protected void TryKnockback(GameObject attacker, DamageType damageType, float knockbackForce, bool force)
    {
        // Knockback needs a Knockback flag on an entity that accepts it, unless it is forced.
        if (((damageType & DamageType.Knockback) != DamageType.None && CanBeKnockedBack) || force)
        {
            // The push points from the attacker to this entity in the XY plane.
            Knockback((transform.position - attacker.transform.position).XY(), knockbackForce);
        }
    }
    private void Knockback(Vector2 direction, float force)
    {
        // A zero vector stays zero when normalized, so coincident positions give no push.
        rigidbody2D.AddForce(direction.normalized * force);
    }

    #endregion
    #region Animations/Animation Triggers

    private void OnTrigger(string key)
    {
        // Animation event keys go only to the current state.
        currentState.OnAnimationTrigger(key);
    }
    private void OnPostSoundEvent(string key)
    {
        PostSoundEventWithPrefix(key);
    }

    #endregion
    #region State Callbacks

    protected virtual void State_Dying_OnDone()
    {
        Remove();
    }

    #endregion

    Transform IAttackable.transform
    {
        get { return this.transform; }
    }

    GameObject IAttackable.gameObject
    {
        get { return this.gameObject; }
    }
}
