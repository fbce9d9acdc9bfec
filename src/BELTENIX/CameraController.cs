using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// Moves the main camera: in Gameplay mode it keeps the hero inside the deadzone, in
	/// FollowTarget mode it sits at the target plus TargetOffset. Shakes are added on top.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraController : MonoBehaviour
	{
		public const float SHAKE_STRENGTH_DEFAULT = 0.1f;
		private const float SHAKE_DURATION_DEFAULT = 0.25f;

		/// <summary>
		/// Corners of the deadzone relative to the camera position.
		/// </summary>
		public Vector2 DeadzoneBottomLeft = new Vector2(-1f, -1f);
		public Vector2 DeadzoneTopRight = new Vector2(1f, 1f);

		public CameraMode Mode;
		public Transform Target;

		private float z;
		private float shakeStrength;
		private float shakeTimeLeft;
		private Vector2 shakeOffset;

		/// <summary>
		/// The camera's offset from a point held at the centre of the deadzone.
		/// </summary>
		public Vector2 TargetOffset
		{
			get { return -Vector2.Lerp(DeadzoneBottomLeft, DeadzoneTopRight, 0.5f); }
		}

		void Awake()
		{
			// Door exits place the camera in 2D, so the depth is kept from the start.
			z = transform.position.z;
		}

		/// <summary>
		/// A weaker or shorter shake does not cut a running one short.
		/// </summary>
		public void Shake(float strength = SHAKE_STRENGTH_DEFAULT, float duration = SHAKE_DURATION_DEFAULT)
		{
			shakeStrength = shakeTimeLeft > 0f ? Mathf.Max(shakeStrength, strength) : strength;
			shakeTimeLeft = Mathf.Max(shakeTimeLeft, duration);
		}

		void LateUpdate()
		{
			Vector2 position = (Vector2)transform.position - shakeOffset;

			if (Mode == CameraMode.Gameplay)
			{
				// The camera moves only as far as needed to bring the hero back to the deadzone edge.
				Vector2 hero = Gameplay.Instance.Hero.transform.position;
				Vector2 relative = hero - position;
				if (relative.x < DeadzoneBottomLeft.x) position.x = hero.x - DeadzoneBottomLeft.x;
				else if (relative.x > DeadzoneTopRight.x) position.x = hero.x - DeadzoneTopRight.x;
				if (relative.y < DeadzoneBottomLeft.y) position.y = hero.y - DeadzoneBottomLeft.y;
				else if (relative.y > DeadzoneTopRight.y) position.y = hero.y - DeadzoneTopRight.y;
			}
			else if (Target != null)
			{
				position = (Vector2)Target.position + TargetOffset;
			}

			shakeTimeLeft -= Time.deltaTime;
			shakeOffset = shakeTimeLeft > 0f ? Random.insideUnitCircle * shakeStrength : Vector2.zero;
			position += shakeOffset;
			transform.position = new Vector3(position.x, position.y, z);
		}
	}
}
