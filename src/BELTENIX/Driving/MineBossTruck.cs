/*
 * Spawns mines from a boss truck. The Drop state plays the MineDrop clip under the Drop key, and
 * when the animation fires a trigger with that same key, one mine prefab appears at the truck's
 * position plus the 2D offset, with no rotation.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	public class MineBossTruck : BossTruck
	{
		public const string ATTACK_KEY_DROP = "Drop";

		public DrivingProp MinePrefab;
		public Vector2 MineSpawnOffset;
		public AnimationClip MineDrop;

		protected AnimationState State_Drop;

		protected override void Awake()
		{
			base.Awake();

			AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
			animationTriggerHandler.OnTrigger += OnTrigger;
		}

		protected override void SetupStates()
		{
			base.SetupStates();

			State_Drop = new AnimationState(this, MineDrop);
			State_Drop.Transition = GoTo_State_Idle;
			StatesByKey.Add(ATTACK_KEY_DROP, State_Drop);
		}

		private void OnTrigger(string key)
		{
			if (key == ATTACK_KEY_DROP)
			{
				Instantiate(MinePrefab, transform.position + MineSpawnOffset.XY0(), Quaternion.identity);
			}
		}
	}
}
