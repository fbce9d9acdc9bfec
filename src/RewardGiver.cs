/*
 * An NPC that gives the hero the first available reward when spoken to, and shows a bobbing
 * exclamation mark above itself while any reward is available. Awake creates the mark. Start
 * subscribes to merged inventory changes and starts the bobbing tween, and each change re-checks
 * availability through GetNextReward.
 */
using UnityEngine;
using DG.Tweening;
using BELTENIX;
using BELTENIX.Items;

public class RewardGiver : Npc
{
	const float OVERHEAD_SYMBOL_OFFSET_Y = 2.5f;

	public Reward[] Rewards;

	tk2dSprite rewardAvailableSymbol;

	/// <summary>
	/// See <see cref="Npc.OnHeroInteractionInternal(Hero)"/>.
	/// </summary>
	protected override void OnHeroInteractionInternal(Hero hero)
	{
		Audio.PostEvent(SoundPrefix + "_Talk", gameObject);
		
		var reward = GetNextReward(hero);
		if (reward != null)
		{
			reward.GrantReward(hero);
			// Gameplay stays paused, except for animations, until the RewardDetails screen's close
			// callback resumes it.
			PauseStack.Instance.Pause(PauseFlags.AllExceptAnimations);

			BeltenixGame.Instance.UIStack.Push("RewardDetails", o =>
			{
				PauseStack.Instance.Resume();
			}, true, null);
		}

		base.OnHeroInteractionInternal(hero);
	}
 
	public void UpdateOverheadSymbol()
	{
		var nextReward = GetNextReward(BELTENIX.Gameplay.Instance.Hero);
		rewardAvailableSymbol.gameObject.SetActive((nextReward != null));
	}

	/// <summary>
	/// See <see cref="Npc.Awake"/>.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		// This must exist before Start, which reads it in UpdateOverheadSymbol and in the tween.
		rewardAvailableSymbol = Instantiate(Resources.Load<tk2dSprite>("Prefabs/Effects/Exclamation"), Vector3.zero, Quaternion.identity) as tk2dSprite;
		rewardAvailableSymbol.transform.SetParent(transform, true);
		rewardAvailableSymbol.transform.localPosition = new Vector3(0, OVERHEAD_SYMBOL_OFFSET_Y, 0);
	}

	void Start()
	{
		Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
		UpdateOverheadSymbol();

		var sequence = DG.Tweening.DOTween.Sequence();
		// Bobs 0.1 units down and back over 1.4 s around the world height captured here, looping
		// forever (-1).
		sequence
			.Append(rewardAvailableSymbol.transform.DOMoveY(rewardAvailableSymbol.transform.position.y - 0.1f, 0.7f))
			.Append(rewardAvailableSymbol.transform.DOMoveY(rewardAvailableSymbol.transform.position.y, 0.7f))
			.SetLoops(-1);
	}

	void OnDestroy()
	{
		Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
	}

	void OnInventoryChanged(BELTENIX.Items.Inventory inventory, BELTENIX.Items.ItemData item, int newAmount, BELTENIX.Items.InventoryChangedType type)
	{
		UpdateOverheadSymbol();
	}

	Reward GetNextReward(Hero hero)
	{
		// Array order sets priority: the first reward whose IsAvailable passes wins, and an empty
		// array or no match gives null.
		for (var i = 0; i < Rewards.Length; ++i)
		{
			if (Rewards[i].IsAvailable(hero))
				return Rewards[i];
		}
		return null;
	}
}
