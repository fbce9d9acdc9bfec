/*
 * Lets an object drop behind the road. While fallBack is set it moves along world X at velocity;
 * FallBack sets that to minus the grid's ScrollSpeed, either at once or by a tween over
 * AccelerationTime, and ResetFallBack stops it.
 */
using UnityEngine;
using DG.Tweening;
using BELTENIX.Driving;

public class FollowRoad : MonoBehaviour
{
	public float AccelerationTime = 5f;

	private bool fallBack;
	private float velocity;

	private void Awake()
	{
		ResetFallBack();
	}

	private void Update()
	{
		if(fallBack)
		{
			var position = transform.position;
			position.x += velocity * Time.deltaTime;
			transform.position = position;
		}
	}

	public void ResetFallBack()
	{
		// Killing the tween keeps an unfinished acceleration from changing velocity after the
		// reset.
		DOTween.Kill(gameObject);
		fallBack = false;
		velocity = 0f;
	}

	public void FallBack(bool accelerateGradually = false)
	{
		fallBack = true;
		if(accelerateGradually)
		{
			DOTween.Kill(gameObject);
			DOTween.To(() => velocity, (v) => velocity = v, -DrivingTarget.Instance.ScrollSpeed, AccelerationTime).SetId(gameObject);
		}
		else
		{
			velocity = -DrivingTarget.Instance.ScrollSpeed;
		}
	}
}
