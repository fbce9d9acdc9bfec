/*
 * Plays an alternate idle clip after a random number of completed idle loops, counted from
 * "DoneIdle" animation events. It also spawns an optional effect on "PlayEffect" events.
 */
using UnityEngine;
using Cirrus;
using BELTENIX;

[RequireComponent(typeof(AnimationTriggerHandler))]
[RequireComponent(typeof(Animator))]
public class AlternateIdleCounter : MonoBehaviour 
{
	public AnimationClip AlternateIdle;
	public int CountMin = 8;
	public int CountMax = 16;
	public bool DontPlayIfHeroNear;
	public float HeroNearRadius = 3.0f;
	public GameObject Effect;

	Animator animator;
	int count;
	int countTarget;

	void Awake()
	{
		animator = GetComponent<Animator>();

		var animTrigger = GetComponent<AnimationTriggerHandler>();
		animTrigger.OnTrigger += OnTrigger;

		ResetCounter(true);
	}

	void ResetCounter(bool initial = false)
	{
		// Unity's integer Random.Range excludes its max, so with the defaults the first count is
		// 0–7 and the target is 8–15. The random start keeps several instances from playing in
		// step.
		if (initial)
			count = Random.Range(0, CountMin);
		else
			count = 0;
		countTarget = Random.Range(CountMin, CountMax);
	}

	void TryPlayAlternateIdle()
	{
		if (DontPlayIfHeroNear)
		{
			var distance = (Gameplay.Instance.Hero.transform.position - transform.position).XY().magnitude;
			// Returning without a reset leaves count above the target, so the next DoneIdle tries
			// again.
			if (distance <= HeroNearRadius)
				return;
		}

		ResetCounter();
		animator.Play(AlternateIdle.name);
	}

	void OnTrigger(string key)
	{
		if (key == "DoneIdle")
		{
			count++;
			if (count > countTarget)
				TryPlayAlternateIdle();
		}
		else if (key == "PlayEffect" && Effect != null)
		{
			var effect = GameObject.Instantiate(Effect) as GameObject;
			effect.transform.position = new Vector3(transform.position.x,transform.position.y,0f);
			effect.transform.SetParent(transform);
		}
	}
}
