/*
 * Starts its linked Battle when struck and shows that battle's state through animation. It watches
 * its own Battle and every other Battle in the world object index. A change in its own Battle
 * reruns UpdateState, while an activation elsewhere disables the totem until every such battle
 * ends. When its Battle is defeated, a paused camera sequence pans to the totem, plays the
 * deactivation animation and pans back. Animation triggers then grant the reward item and spawn
 * the reward prefabs.
 */
using UnityEngine;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Items;
using BELTENIX.Saves;
using BELTENIX.Quests;
using BELTENIX.World;

using System.Collections.Generic;

using DG.Tweening;

public class BattleTotem : MonoBehaviour, IAttackable, IDamageable
{
	const string ANIMATION_KEY_INACTIVE = "Inactive";
	const string ANIMATION_KEY_ACTIVATING = "Activating";
	const string ANIMATION_KEY_DEACTIVATING = "Deactivating";
	const string ANIMATION_KEY_DEFEATED = "Defeated";
	const string ANIMATION_KEY_DISABLED = "Disabled";
	
	public Battle Battle;
	public Animator Animator;
	
	public Collider2D WorldCollider;
	
	public List<GameObject> Rewards;
	
	public float PrePanDuration = 0.5f;
	public float PanDuration = 1.0f;
	public float HoldBeforeDropDuration = 1.0f;
	public float HoldAfterDropDuration = 3.0f;
	public float PanOffsetY = 1.0f;
	
	// Fields.
	
	bool isDefeated;
	
	/// <summary>
	/// Cleared while any other battle is active.
	/// </summary>
	bool isAvailable = true;
	
	/// <summary>
	/// Count of other battles now in the Activated state.
	/// </summary>
	int activeBattleCount;
	
	// Unity methods.
	
	void Start()
	{
		AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
		animationTriggerHandler.OnPostSoundEvent += OnPostSoundEvent;
		animationTriggerHandler.OnTrigger += OnTrigger;

		// Without a Persistable child the totem counts as already defeated and only shows the
		// Defeated animation.
		isDefeated = GetComponentInChildren<Persistable>() == null;
		
		if (Battle != null)
		{
			Battle.OnStateChanged += Battle_OnStateChanged;
		}
		
		// OnDestroy unhooks these same handlers.
		foreach (GameObject worldObject in WorldCustomizer.Instance.WorldObjectIndex.Values)
		{
			if (worldObject != null)
			{
				Battle battle = worldObject.GetComponent<Battle>();
				
				if (battle != null && battle != Battle)
				{
					battle.OnStateChanged += OtherBattle_OnStateChanged;
				}
			}
		}
		
		UpdateState();
	}
	
	void OnDestroy()
	{
		if (Battle != null)
		{
			Battle.OnStateChanged -= Battle_OnStateChanged;
		}
		
		if (WorldCustomizer.Instance != null)
		{
			foreach (GameObject worldObject in WorldCustomizer.Instance.WorldObjectIndex.Values)
			{
				if (worldObject != null)
				{
					Battle battle = worldObject.GetComponent<Battle>();
					
					if (battle != null && battle != Battle)
					{
						battle.OnStateChanged -= OtherBattle_OnStateChanged;
					}
				}
			}
		}
	}
	
	// Methods.
	
	public bool IsValidTarget(DamageType damageType)
	{
		// Targetable only when not defeated and not disabled by another battle, and only while its
		// own Battle exists and is not yet activated.
		return !isDefeated && isAvailable && Battle != null && Battle.State == DefeatableState.NotActivated;
	}
	
	#region IAttackable
	
	public AutoTargetDamageKey AutoTargetDamageKey
	{
		get
		{
			return global::AutoTargetDamageKey.Prop;
		}
	}
	
	public bool CanBeHurt(DamageType damageType, Hero.AttackType heroAttackType)
	{
		return IsValidTarget(damageType);
	}
	
	#endregion
	
	#region IAttackable-IDamageable
	
	public int Hurt(GameObject attacker, int damage, DamageType damageType, ImpactSound impactSound, Hero.AttackType heroAttackType = Hero.AttackType.None, float knockbackForce=0, bool forceHurt = false, bool spawnDeathSpawns = true)
	{
		// A valid hit only asks the Battle to begin; the totem never reports damage.
		if (CanBeHurt(damageType, heroAttackType))
		{
			if (Battle != null)
			{
				Battle.TryBeginBattle();
			}
		}
		
		return 0;
	}
	
	#endregion
	
	#region Misc Functions
	
	/// <summary>
	/// A defeated totem or a missing Battle shows Defeated, and a disabled totem shows Disabled.
	/// Otherwise the Battle state picks Inactive, Activating with arena music, or the defeat
	/// sequence.
	/// </summary>
	void UpdateState()
	{
		if (!isDefeated && Battle != null)
		{
			if (isAvailable)
			{
				switch (Battle.State)
				{
					case DefeatableState.NotActivated:
					{
						Animator.Play(ANIMATION_KEY_INACTIVE);
						break;
					}
					case DefeatableState.Activated:
					{
                        Audio.PostEvent("Music_Battle_Arena");
						Animator.Play(ANIMATION_KEY_ACTIVATING);
						break;
					}
					case DefeatableState.Defeated:
					{
						OnTotemDefeated();
						break;
					}
				}
			}
			else
			{
				Animator.Play(ANIMATION_KEY_DISABLED);
			}
		}
		else
		{
			Animator.Play(ANIMATION_KEY_DEFEATED);
		}
	}
	
	/// <summary>
	/// The cutscene runs under the Comic pause flag with a temporary camera target. With the
	/// default durations it takes 0.5 + 1 + 1 + 3 + 1 = 6.5 seconds. After that the camera returns
	/// to gameplay, isDefeated is set and the pause resumes.
	/// </summary>
	void OnTotemDefeated()
	{
		PauseStack.Instance.Pause(PauseFlags.Comic);
		
		GameObject cameraTarget = new GameObject();
		cameraTarget.transform.position = Gameplay.Instance.Hero.transform.position;
		
		Gameplay.Instance.CameraController.Target = cameraTarget.transform;
		Gameplay.Instance.CameraController.Mode = CameraMode.FollowTarget;

        Audio.PostEvent("Music_Battle_Arena_Stop");
        Sequence sequence = DOTween.Sequence();
		
		sequence.AppendInterval(PrePanDuration);
		// The pan target is the totem position minus the camera's TargetOffset, raised by
		// PanOffsetY.
		sequence.Append(cameraTarget.transform.DOMove(transform.position - Gameplay.Instance.CameraController.TargetOffset.XY0() + new Vector3(0, PanOffsetY, 0), PanDuration));
		sequence.AppendInterval(HoldBeforeDropDuration);
		sequence.AppendCallback(() => Animator.Play(ANIMATION_KEY_DEACTIVATING));
		sequence.AppendInterval(HoldAfterDropDuration);
		// Uses the hero position read while the sequence is built, not when this step plays.
		sequence.Append(cameraTarget.transform.DOMove(Gameplay.Instance.Hero.transform.position, PanDuration));
		sequence.OnComplete(() =>
		{
			Gameplay.Instance.CameraController.Mode = CameraMode.Gameplay;
			Gameplay.Instance.CameraController.Target = null;
			Destroy(cameraTarget.gameObject);
			
			isDefeated = true;
			
			PauseStack.Instance.Resume();
		});
	}

	void Battle_OnStateChanged(DefeatableState oldState, DefeatableState newState)
	{
		UpdateState();
	}
	
	void OtherBattle_OnStateChanged(DefeatableState oldState, DefeatableState newState)
	{
		// Example: two other battles activate, so the count goes 0→1, which disables the totem,
		// then 1→2. As they end it goes 2→1, then 1→0, which re-enables the totem.
		if (newState == DefeatableState.Activated)
		{
			if (activeBattleCount == 0)
			{
				DisableTotem();
			}
			
			activeBattleCount++;
		}
		else if (oldState == DefeatableState.Activated)
		{
			activeBattleCount--;
			
			if (activeBattleCount == 0)
			{
				EnableTotem();
			}
		}
	}
	
	void DisableTotem()
	{
		isAvailable = false;
		
		UpdateState();
	}
	
	void EnableTotem()
	{
		isAvailable = true;
		
		UpdateState();
	}

	private void OnPostSoundEvent(string key)
	{
		Audio.PostEvent(key, gameObject);
	}
	
	void OnTrigger(string key)
	{
		// Adds one of the Persistable node's item to the hero inventory, then spawns each non-null
		// reward prefab at the totem.
		if (key == "SpawnReward")
		{
            Gameplay.Instance.Hero.HeroProfile.Inventory[GetComponentInChildren<Persistable>().Node.Data]++;

			foreach (GameObject reward in Rewards)
			{
				if (reward != null)
				{
					Instantiate(reward, transform.position, Quaternion.identity);
				}
			}
		}
		else if (key == "DisableWorldCollision")
		{
			if (WorldCollider != null)
			{
				WorldCollider.enabled = false;
			}
		}
	}
	
	#endregion

	#region IAttackable

	Transform IAttackable.transform { get { return transform; } }
	GameObject IAttackable.gameObject { get { return gameObject; } }
	
	#endregion
}
