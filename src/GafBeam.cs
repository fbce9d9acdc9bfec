/*
 * Plays a beam's anticipation, loop and fade-out clips in turn, each timed by a countdown. Every
 * enable restarts from anticipation and posts the start sound. The loop lasts the parent
 * DamageBeam's Duration minus the other two clips, and the stop sound plays when the fade begins.
 */
using GAF.Core;
using UnityEngine;

[RequireComponent(typeof(GAFBakedAnimator))]
[RequireComponent(typeof(Animator))]
public class GafBeam : MonoBehaviour
{
	enum BeamState
	{
		Anticipating,
		Looping,
		FadingOut
	}

	public AnimationClip Anticipation;
	public AnimationClip Loop;
	public AnimationClip Fadeout;

	private Animator animator;
	private DamageBeam damageBeamParent;
	private BeamState beamState;
	private float timer;

	void Awake()
	{
		animator = GetComponent<Animator>();
		damageBeamParent = GetComponentInParent<DamageBeam>();
		timer = 0f;
	}

	void OnEnable()
	{
		Audio.PostEvent("Laser_Canon_Shoot_Start", gameObject);

		beamState = BeamState.Anticipating;
		timer = Anticipation.length;
		animator.Play(Anticipation.name);
	}

	void Update()
	{
		if (timer > 0f)
		{
			timer -= Time.deltaTime;
		}
		else
		{
			OnTimerDone();
		}
	}

	/// <summary>
	/// Once the beam is fading out, an expired timer changes nothing, so the repeated calls from
	/// Update have no effect.
	/// </summary>
	void OnTimerDone()
	{
		if (beamState == BeamState.Anticipating)
		{
			beamState = BeamState.Looping;
			// Example: a Duration of 3 with a 0.5 anticipation and a 0.5 fade-out gives a loop
			// timer of 2. A negative result ends the loop on the next frame.
			timer = damageBeamParent.Duration - Anticipation.length - Fadeout.length;
			animator.Play(Loop.name);
		}
		else if (beamState == BeamState.Looping)
		{
			Audio.PostEvent("Laser_Canon_Shoot_Stop", gameObject);
			beamState = BeamState.FadingOut;
			timer = Fadeout.length;
			animator.Play(Fadeout.name);
		}
	}
}
