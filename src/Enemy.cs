/*
 * Adds calm, aggro and spawning states in front of the inherited state machine, a steering stack
 * with two replaceable handles, and damage and kill bookkeeping. Damage that carries no hero
 * attack type is scaled up before it reaches the base Hurt. Any positive result updates the HUD
 * enemy health bar. The NodeCanvas graph owner is disabled in Awake and then switched on or off
 * each frame by CanUpdateAI. Remove raises OnDeath and then drops all its subscribers.
 */
using NodeCanvas;
using UnityEngine;
using UnityEngine.Serialization;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using BELTENIX.Saves;
using BELTENIX.Steering;

public class Enemy : Entity, ISpawnable
{
	public const int ENEMY_DAMAGE_MULTIPLIER = 10;

	public enum SteeringSlots
	{
		Approach,
		Avoid,
		Count
	}

	public event SpawnableEvent OnDeath;

	/// <summary>
	/// Forwards the interface property to the inherited DropMask.
	/// </summary>
	DropMask ISpawnable.DropMask { get { return DropMask; } set { DropMask = value; } }

	[FormerlySerializedAs("EntityInfo")]
	[FormerlySerializedAs("NpcInfo")]
	public EntityInfo EnemyInfo;
	public float AggroRadius = 5f;
	public AnimationClip CalmAnimation;
	public AnimationClip AggroAnimation;
	public bool StartAggressive;
	/// <summary>
	/// Sized by the Count member, so each SteeringSlots value indexes one handle. SetupSteering
	/// replaces every entry with a fresh handle.
	/// </summary>
	public SteeringBehaviourHandle[] SteeringBehaviourSlots = new SteeringBehaviourHandle[(int)SteeringSlots.Count];
	public int BattleWeight;

	protected CalmState State_Calm;
	protected SpawningState State_Spawning;
	protected AnimationState State_Aggro;
	private GraphOwner graphOwner;

	public ITokenHolder TokenHolder { get; set; }

	protected virtual void OnDataChanged() { }

	protected override void Awake()
	{
		graphOwner = GetComponent<GraphOwner>();
		graphOwner.enabled = false;

		base.Awake();
	}

	public void Taunt()
	{
		PostSoundEventWithPrefix(STATE_KEY_TAUNT);
	}

	public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
	{
		return base.CanBeHurt(damageType, heroAttackType)
			&& !damageType.HasFlag(DamageType.NoFriendlyFire);
	}

	public override int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce = 0, bool forceHurt = false, bool spawnDeathSpawns = true)
	{
		int damageHurt = base.Hurt(attacker, ApplyEnemyDamageMultiplier(damage, heroAttackType), damageType, impactSound, heroAttackType, knockbackForce, forceHurt, spawnDeathSpawns);

		// Health bar
		if (damageHurt > 0)
		{
			Gameplay.Instance.Hud.EnemyHealthBar.UpdateTarget(this, damageHurt);
		}


		if (damageHurt > 0 && IsDead())
		{
			// A single kill adds to both counters when the attack type carries Thrown together
			// with one of these melee flags.
			if (heroAttackType.HasFlag(Hero.AttackType.PowerFist)
				|| heroAttackType.HasFlag(Hero.AttackType.BattleCry)
				|| heroAttackType.HasFlag(Hero.AttackType.SpiritStrike))
			{
				++Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.RegularKills];
			}
			if (heroAttackType.HasFlag(Hero.AttackType.Thrown))
			{
				++Gameplay.Instance.Hero.HeroProfile.Statistics[Statistic.ComradeAbilityKills];
			}
		}

		return damageHurt;
	}

	protected override void OnKilled(DamageType damageType, bool spawnDeathSpawns = true)
	{
		base.OnKilled(damageType, spawnDeathSpawns);

		Audio.PostEvent("KO_Taunt", Gameplay.Instance.Hero.gameObject);
	}

	protected override void SetupStates()
	{
		base.SetupStates();

		State_Calm = new CalmState(this);
		State_Aggro = new AnimationState(this, AggroAnimation);
		State_Spawning = new SpawningState(this);

		State_Calm.Transition = State_Calm_OnDone;
		State_Aggro.Transition = GoTo_State_Idle;
		State_Spawning.Transition = StartStateMachine;
	}

	protected override void SetupSteering()
	{
		base.SetupSteering();

		if (Steering == null)
			return;

		for (int i = 0; i < SteeringBehaviourSlots.Length; ++i)
		{
			SteeringBehaviourSlots[i] = new SteeringBehaviourHandle();
		}

		// The order of the AddBehaviour calls sets the stack: the navigation-mesh behaviour, then
		// facing the hero, avoidance at 0.1, the Approach slot, avoidance at 0.4, and finally the
		// Avoid slot.
		PrioritySteering steering = new PrioritySteering();
		steering.AddBehaviour(new StayInNavigationMesh());
		steering.AddBehaviour(new LookAtHero());
		steering.AddBehaviour(new AvoidAgents(0.1f));
		steering.AddBehaviour(SteeringBehaviourSlots[(int)SteeringSlots.Approach]);
		steering.AddBehaviour(new AvoidAgents(0.4f));
		steering.AddBehaviour(SteeringBehaviourSlots[(int)SteeringSlots.Avoid]);
		Steering.Behaviour = steering;
	}

	protected override void StartStateMachine()
	{
		// A fresh spawn that has a spawn clip plays it first. Spawned is cleared here so that when
		// State_Spawning transitions back into this method, the second call takes the aggressive
		// or calm branch.
		if (Spawned && SpawnAnimation != null)
		{
			Spawned = false;
			TrySetState(State_Spawning);
		}
		else if (StartAggressive)
		{
			base.StartStateMachine();
		}
		else
		{
			TrySetState(State_Calm);
		}
	}

	protected override void Update()
	{
		base.Update();

		graphOwner.enabled = CanUpdateAI();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (Steering != null && Steering.Behaviour != null)
		{
			// While the enemy can't move, its world collider sits on the no-collide layer.
			// oldWorldCollideLayer puts it back once movement is allowed again.
			WorldCollider.gameObject.layer = CanMove() ? oldWorldCollideLayer : NO_COLLIDE_LAYER;
		}
	}

	protected override void Remove()
	{
		OnDeath?.Invoke();
		// Each spawn subscribes its battle anew, so a pooled enemy's listeners end with this life.
		OnDeath = null;

		base.Remove();
	}

	private void State_Calm_OnDone()
	{
		TrySetState(State_Aggro);
	}

	private int ApplyEnemyDamageMultiplier(int damage, Hero.AttackType heroAttackType)
	{
		// Example: a damage of 3 with AttackType.None becomes 30, while any hero attack type
		// passes the damage through unchanged.
		return heroAttackType == Hero.AttackType.None
			? ENEMY_DAMAGE_MULTIPLIER * damage
			: damage;
	}
}
