/*
 * A boss with warp punch, gravity blast, power punch, teleport, summon and a timed vulnerable
 * phase. Each is registered by key in StatesByKey and returns to idle when finished. State entry,
 * exit and attack events post prefixed sound events, and a Shake animation trigger shakes the
 * camera. Punches without the Super flag spawn a shield effect on the boss, while the hurt
 * decision itself stays with the base class.
 */
using UnityEngine;
using BELTENIX;

public class BossBoxMax : Enemy
{
	// Constants.
	
	public const string STATE_KEY_WARP_PUNCH = "WarpPunch";
	public const string STATE_KEY_GRAVITY_BLAST = "GravityBlast";
	public const string STATE_KEY_POWER_PUNCH = "PowerPunch";
	public const string STATE_KEY_TELEPORT = "Teleport";
	public const string STATE_KEY_VULNERABLE = "Vulnerable";

    public const string STATE_KEY_SUMMON = "Summon";

	// Public members.
	
	public MeleeAttackData WarpPunchAttackData;
	public MeleeAttackData GravityBlastAttackData;
	public ProjectileAttackData PowerPunchAttackData;
	
	public AnimationClip TeleportOutAnimation;
	public AnimationClip TeleportInAnimation;

    public float TeleportDelay = 0.25f;
    
    public AnimationClip SummonAnimation;
	
	public AnimationClip VulnerableAnimation;
	public float VulnerableDuration = 4.0f;
	
	public GameObject SuperShieldEffectPrefab;
	
	// Public properties.
	
	public Transform TeleportTarget { get; set; }
	
	// Fields.
	
	protected MeleeAttackState State_WarpPunch;
	protected MeleeAttackState State_GravityBlast;
	protected ProjectileAttackState State_PowerPunch;
	protected TeleportState State_Teleport;
    protected AnimationState State_Summon;
	protected AnimationState State_Vulnerable;
	
    #region MonoBehaviour

    protected override void SetupComponents()
    {
        base.SetupComponents();

        AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
        animationTriggerHandler.OnTrigger += OnTrigger;
    }

    protected override void SetupStates()
	{
		base.SetupStates();
		
		State_WarpPunch = new MeleeAttackState(this, WarpPunchAttackData);
		State_GravityBlast = new MeleeAttackState(this, GravityBlastAttackData);
		State_PowerPunch = new ProjectileAttackState(this, PowerPunchAttackData);
		State_Teleport = new TeleportState(this, TeleportOutAnimation, TeleportDelay, TeleportInAnimation);
        // Summon lasts exactly one play of its clip, since its duration is the clip's length.
        State_Summon = new AnimationState(this, SummonAnimation, SummonAnimation.length);
		// Vulnerable holds for VulnerableDuration, 4 seconds by default, rather than for the
		// clip's length.
		State_Vulnerable = new AnimationState(this, VulnerableAnimation, VulnerableDuration);

		State_Idle.OnEntered += () => { PostSoundEventWithPrefix(STATE_KEY_TAUNT); };
		
		State_WarpPunch.Transition = GoTo_State_Idle;
		State_GravityBlast.Transition = GoTo_State_Idle;
		State_PowerPunch.Transition = GoTo_State_Idle;
		State_Teleport.Transition = GoTo_State_Idle;
		
		State_PowerPunch.OnAttack +=State_PowerPunch_OnAttack;
		
		State_Summon.OnEntered += State_Summon_OnEntered;
		State_Summon.Transition = GoTo_State_Idle;
		
		State_Vulnerable.OnEntered += State_Vulnerable_OnEntered;
		State_Vulnerable.OnExited += State_Vulnerable_OnExited;
		State_Vulnerable.Transition = GoTo_State_Idle;
		
		StatesByKey.Add(STATE_KEY_WARP_PUNCH, State_WarpPunch);
		StatesByKey.Add(STATE_KEY_GRAVITY_BLAST, State_GravityBlast);
		StatesByKey.Add(STATE_KEY_POWER_PUNCH, State_PowerPunch);
		StatesByKey.Add(STATE_KEY_TELEPORT, State_Teleport);
        StatesByKey.Add(STATE_KEY_SUMMON, State_Summon);
		StatesByKey.Add(STATE_KEY_VULNERABLE, State_Vulnerable);
	}

	protected override void Start()
	{
		base.Start();

		Audio.PlayMusic("Music_Final_Boss");
	}
	
	#endregion
	
	public override bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
	{
		// The shield shows for attacks that have the Punch flag but not the Super flag: Punch
		// alone triggers it, while Punch combined with Super does not. It is only visual, and
		// whether damage lands is still decided by base.CanBeHurt.
		if ((heroAttackType & Hero.AttackType.Super) == Hero.AttackType.None && (heroAttackType & Hero.AttackType.Punch) != Hero.AttackType.None)
		{
			PlaySuperShieldEffect();
		}

		return base.CanBeHurt(damageType, heroAttackType);
	}

	void State_Summon_OnEntered()
	{
		PostSoundEventWithPrefix("Spawn_Turret");
	}

	void State_PowerPunch_OnAttack()
	{
		PostSoundEventWithPrefix("Beam_Start");
	}

	void State_Vulnerable_OnEntered()
	{
		PostSoundEventWithPrefix("Stunned_Start");
	}

	void State_Vulnerable_OnExited()
	{
		PostSoundEventWithPrefix("Stunned_Stop");
	}
	
	void PlaySuperShieldEffect()
	{
		// Instantiated without a position, so the sprite child's world position is still the
		// offset laid out in the prefab.
		GameObject effect = Instantiate<GameObject>(SuperShieldEffectPrefab);
		SpriteRenderer spriteRenderer = effect.GetComponentInChildren<SpriteRenderer>();
		Vector3 shieldPosition = spriteRenderer.transform.position;

		// Facing right mirrors both the offset and the effect's X scale. Example: a sprite offset
		// of (0.5, 1) becomes (-0.5, 1), which is then added to the boss position.
		if (IsFacingRight())
		{
			shieldPosition.x *= -1;
			
			Vector3 shieldScale = effect.transform.localScale;
			shieldScale.x *= -1;
			effect.transform.localScale = shieldScale;
		}

		Vector3 worldPosition = transform.position + shieldPosition;
		// Z is forced to 0 whatever the boss's z.
		worldPosition.z = 0;
		effect.transform.position = worldPosition;

		// Parented after positioning. SetParent keeps the world position by default, and the
		// effect then moves with the boss.
		effect.transform.SetParent(this.transform);
		PostSoundEventWithPrefix("Hit_Invincible");
	}

	private void OnTrigger(string key)
    {
		if (key == "Shake")
        {
            Gameplay.Instance.CameraController.Shake();
        }
    }
}
