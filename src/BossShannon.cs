/*
 * A boss with a saw dash, a beam projectile, a mines animation and a timed vulnerable phase, each
 * keyed in StatesByKey and returning to idle. It starts its own music on Start and plays victory
 * music once removed. It also posts prefixed sound events for taunts, the dash and the stunned
 * phase.
 */
using UnityEngine;

public class BossShannon : Enemy
{
	// Constants.
	
	public const string STATE_KEY_SAW = "Saw";
	public const string STATE_KEY_BEAM = "Beam";
	public const string STATE_KEY_MINES = "Mines";
	public const string STATE_KEY_VULNERABLE = "Vulnerable";
	
	// Public members.
	
	public DashAttackData SawAttackData;
	
	public AnimationClip MinesAnimation;

	public AnimationClip VulnerableAnimation;
	public float VulnerableDuration = 3.0f;
	
	public ProjectileAttackData BeamAttackData;
	
	// Fields.
	
	protected DashAttackState State_Saw;
	protected ProjectileAttackState State_Beam;
	protected AnimationState State_Mines;
	protected AnimationState State_Vulnerable;
	
	// Unity methods.
	
	protected override void SetupStates()
	{
		base.SetupStates();
		
		State_Saw = new DashAttackState(this, SawAttackData);
		
		State_Beam = new ProjectileAttackState(this, BeamAttackData);
		
		// Mines gets no explicit duration, unlike Vulnerable, which holds for VulnerableDuration
		// (3 seconds by default).
		State_Mines = new AnimationState(this, MinesAnimation);
		
		State_Vulnerable = new AnimationState(this, VulnerableAnimation, VulnerableDuration);

		State_Idle.OnEntered += () => { PostSoundEventWithPrefix(STATE_KEY_TAUNT); };

		State_Saw.Transition = GoTo_State_Idle;
		// The dash sound fires on the attack event, not on entering the state.
		State_Saw.OnAttack += State_Saw_OnAttack;

		State_Beam.Transition = GoTo_State_Idle;
		
		State_Mines.Transition = GoTo_State_Idle;
		
		State_Vulnerable.Transition = GoTo_State_Idle;
		State_Vulnerable.OnEntered += State_Vulnerable_OnEntered;
		State_Vulnerable.OnExited += State_Vulnerable_OnExited;
		
		StatesByKey.Add(STATE_KEY_SAW, State_Saw);
		StatesByKey.Add(STATE_KEY_BEAM, State_Beam);
		StatesByKey.Add(STATE_KEY_MINES, State_Mines);
		StatesByKey.Add(STATE_KEY_VULNERABLE, State_Vulnerable);
	}

	protected override void Start()
	{
		base.Start();

		Audio.PlayMusic("Music_Shannon");
	}

	protected override void Remove()
	{
		// Victory music is posted after the base removal has run.
		base.Remove ();

		Audio.PostEvent("Music_Boss_Victory");
	}

	void State_Saw_OnAttack()
	{
		PostSoundEventWithPrefix("Dash_Start");
	}

	void State_Vulnerable_OnEntered()
	{
		PostSoundEventWithPrefix("Stunned_Start");
	}

	void State_Vulnerable_OnExited()
	{
		PostSoundEventWithPrefix("Stunned_Stop");
	}
}
