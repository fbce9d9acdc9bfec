/*
 * A boss with punch, dash and slam attacks, each registered by key and each returning to idle.
 * Dying is extended: entering it starts the explosions overlay, and its transition moves into a
 * dying-move state. Only that state's completion reaches State_Dying_OnDone. Each physics step
 * feeds the boss's speed to an audio parameter, and a Shake animation trigger shakes the camera.
 */
using UnityEngine;
using BELTENIX;
using BELTENIX.Steering;

public class BossDarrell : Enemy
{
	// Constants.
	
	public const string STATE_KEY_PUNCH = "Punch";
	public const string STATE_KEY_DASH = "Dash";
	public const string STATE_KEY_SLAM = "Slam";
	
	// Public members.
	
	public MeleeAttackData PunchAttackData;
	public MeleeAttackData SlamAttackData;
	public DashAttackData DashAttackData;
	
	public AnimationClip DashAnimation;
	public AnimationClip DashRecoveryAnimation;
	
	public AnimationClip SlamAnticipationAnimation;
	public AnimationClip SlamRiseAnimation;
	public AnimationClip SlamFallAnimation;
	public AnimationClip SlamVulnerableAnimation;
	public AnimationClip SlamRecoveryAnimation;
	public AnimationClip DyingMoveAnimation;
	
	public float SlamRiseDuration = 1.0f;
	public float SlamRiseHeight = 75.0f;
	
	public float SlamVulnerableDuration = 2.0f;
	
	public GameObject Body;

	// Fields.
	
	protected MeleeAttackState State_Punch;

	protected MeleeAttackState State_DashAnticipation;
	protected DashAttackState State_Dash_Attack;

	protected BossDarrellSlamState State_Slam;

	protected BossDarrellDyingMoveState State_DyingMove;
	
	ExplosionsOverlay explosionsOverlay;
	
	protected override void SetupComponents()
	{
		base.SetupComponents();
		
		explosionsOverlay = GetComponentInChildren<ExplosionsOverlay>();

        AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
        animationTriggerHandler.OnTrigger += OnTrigger;
    }

	protected override void SetupStates()
	{
		base.SetupStates();
		
		State_Punch = new MeleeAttackState(this, PunchAttackData);
		
		State_Dash_Attack = new DashAttackState(this, DashAttackData);

		State_Slam = new BossDarrellSlamState(this);

		State_DyingMove = new BossDarrellDyingMoveState(this);
		
		State_Idle.OnEntered += () => { PostSoundEventWithPrefix(STATE_KEY_TAUNT); };
        State_Punch.Transition = GoTo_State_Idle;
        State_Dash_Attack.Transition = GoTo_State_Idle;
        State_Slam.Transition = GoTo_State_Idle;
        State_Dying.OnEntered += () => { explosionsOverlay.Begin(); };
		// This assignment replaces any Dying transition set by the base. State_Dying_OnDone
		// therefore runs after the dying move instead of straight after Dying.
		State_Dying.Transition = () => { TrySetState(State_DyingMove); };
		State_DyingMove.Transition = State_Dying_OnDone;
		
		StatesByKey.Add(STATE_KEY_PUNCH, State_Punch);
		StatesByKey.Add(STATE_KEY_DASH, State_Dash_Attack);
		StatesByKey.Add(STATE_KEY_SLAM, State_Slam);
	}

	protected override void Start()
	{
		base.Start();

		Audio.PlayMusic("Music_Darrell");
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		
		// Speed as a percentage of the SteeringAgent's MaxSpeed, clamped to 0..100. For example, a
		// speed of 3 with a MaxSpeed of 6 gives 50, and any speed at or above MaxSpeed gives 100.
		float strength = Mathf.Clamp(rigidbody2D.velocity.magnitude / GetComponent<SteeringAgent>().MaxSpeed * 100.0f, 0.0f, 100.0f);
		Audio.SetRTPC("Darrel_Movement_Intensity", strength);
	}

    private void OnTrigger(string key)
    {
        if (key == "Shake")
        {
            Gameplay.Instance.CameraController.Shake();
        }
    }
}
