/*
 * Shop item panel that, after setup and after each purchase, checks whether the hero's inventory
 * already holds the transaction's rewards, then swaps the panel sprite and shows either the buy
 * button or the acquired marker.
 */
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
[RequireComponent(typeof(Transaction))]
[RequireComponent(typeof(Image))]
public class CollectibleShopItemPanel : ShopItemPanel
{
	public GameObject AcquiredPanel;
	public Sprite PanelSpritePurchased;
	public Sprite PanelSpriteDisabled;
	private Image panelImage;
	
	private void Awake()
	{
		Transaction = GetComponent<Transaction>();
		panelImage = GetComponent<Image>();
		UpdateState();
	}
	
	public override void BuyItem()
	{
		base.BuyItem();
		UpdateState();
	}
	
	private void UpdateState()
	{
		bool itemPurchased = 
			Gameplay.Instance.Hero.HeroProfile.Inventory.Contains(
				Transaction.Rewards);
		
		// When the item is neither owned nor blocked by CanBuy, the sprite is left as it was.
		if (itemPurchased)
		{
			panelImage.sprite = PanelSpritePurchased;
		}
		else if (!CanBuy())
		{
			panelImage.sprite = PanelSpriteDisabled;
		}

		BuyButton.gameObject.SetActive(!itemPurchased);
		AcquiredPanel.SetActive(itemPurchased);
	}
}
} // BELTENIX.UI
