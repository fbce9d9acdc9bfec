using UnityEngine;
using UnityEngine.Serialization;
using BELTENIX.Items;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
	// This is a base class for in-game panels that show items in the HUD.
	[RequireComponent(typeof(RectTransform))]
	public class ItemPanel : MonoBehaviour 
	{
		// The ItemUIInfo this item panel represents
		public UIInfo ItemUIInfo;

		// If this is true, hide the item icon and "0" label if the current item amount is zero
		[FormerlySerializedAs("HideIconIfMissing")]
		public bool HideIfMissing;

		// Object references
		public Image Icon;
		public Text AmountLabel;
		public ItemInfoPanel ItemInfoPanel;
		public bool SetNativeSize = true;	// Prop overrides should turn this off

		// Select this as the default info panel item (updates depending on last touch location)
		public bool AutoStartInfoPanel;
		public bool ForceShowAmount = false;

		// Label colors for normal and maxed amounts.
		public Color LabelColorNormal = Color.white;
		public Color LabelColorMaxed = Color.yellow;

		/// <summary>
		/// Last amount shown, reused to redraw the label when only the wallet maximum changes.
		/// </summary>
		private int oldAmount;
		private int oldMaxAmount;
		private IReadOnlyInventory inventoryOverride;
		private Toggle toggle;

		// Optional inventory to observe instead of the in-game merged inventory
		public IReadOnlyInventory InventoryOverride
		{
			get { return inventoryOverride; }
			set {
				// The old inventory must be unsubscribed before the field changes, because
				// InventoryListener reads the field and would otherwise return the new inventory.
				if(inventoryOverride != value)
				{
					// Unsubscribe from the old inventory to avoid memory leaks
					InventoryListener.Changed -= OnInventoryChanged;
					
					inventoryOverride = value;

					// Subscribe to the new inventory
					InventoryListener.Changed += OnInventoryChanged;
				}
			}
		}

		// The inventory override when set, otherwise the in-game merged inventory.
		protected IReadOnlyInventory InventoryListener
		{
			// Gameplay.Instance must exist whenever no override is set, since every read goes
			// through here.
			get { return InventoryOverride ?? Gameplay.Instance.MergedInventory; }
		}

		// Helper properties to get our various components
		protected Item Item { get { return ItemUIInfo != null ? ItemUIInfo.GetComponent<Item>() : null; } } 
		protected WalletItem WalletItem { get { return ItemUIInfo != null ? ItemUIInfo.GetComponent<WalletItem>() : null; } } 

		void Awake()
		{
			toggle = GetComponent<Toggle>();
			
			if(toggle != null)
			{
				toggle.onValueChanged.AddListener(OnToggleChanged);
			}
			
			// Hide the amount label until the first display update
			if(AmountLabel != null)
			{
				// The label stays hidden until UpdateDisplay decides whether it should show.
				AmountLabel.enabled = false;
			}
		}
		
		protected virtual void Start()
		{
			// Subscribe to inventory changes (once: an override set before Start has subscribed already)
			InventoryListener.Changed -= OnInventoryChanged;
			InventoryListener.Changed += OnInventoryChanged;

			// Update displays
			if(Item != null)
			{
				UpdateDisplay(InventoryListener[Item.Data]);

				// Apply the UI ASAP if we're supposed to
				if(AutoStartInfoPanel)
				{
					UpdateInfoPanel();
				}
			}
			if(WalletItem != null)
			{
				// Records the starting maximum so a later change can be detected in
				// OnInventoryChanged.
				oldMaxAmount = WalletItem.Data.GetMaxAmount(InventoryListener);
			}

		}

		protected virtual void OnDestroy()
		{
			// The inventory outlives the panel
			InventoryListener.Changed -= OnInventoryChanged;
		}

		private void OnInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
		{
			if (WalletItem != null) {
				// A wallet's maximum can change with no change to its own amount, so any inventory
				// change triggers a redraw with the last amount shown.
				int maxAmount = (WalletItem.Data.GetMaxAmount (InventoryListener));
				if (oldMaxAmount != maxAmount) {
					UpdateDisplay (oldAmount);
					oldMaxAmount = maxAmount;
				}
			}

			// Only changes to this panel's own item update the amount, which assumes key is never
			// null.
			if(Item != null && key.ItemID == Item.Data.ItemID) 
			{ 
				UpdateDisplay(amount);
			}
		}

		public virtual void UpdateDisplay(int amount)
		{
			if(AmountLabel != null) 
			{
				// Hide the label under certain circumstances
				// we don't want to hide it if there's no itemUIInfo, because it's a visible wallet item
				// and it may just be bound to a prop.
				if( (HideIfMissing && this.ItemUIInfo != null && !this.ItemUIInfo.ShowQuantity) || (ItemUIInfo == null && !ForceShowAmount) )
				{
					AmountLabel.enabled = false;
				}
				else
				{
					AmountLabel.enabled = true;
					AmountLabel.text = GetLabelString(amount);
					oldAmount = amount;
					//if at max wallet amount, change color
					if (WalletItem != null && WalletItem.Data.GetMaxAmount(InventoryListener) <= InventoryListener[WalletItem.Data]) {
						AmountLabel.color = LabelColorMaxed;
					} else {
						AmountLabel.color = LabelColorNormal;
					}
				}
			}
			
			if(Icon != null)
			{
				// Only show the icon if the player is carrying one
				if(amount > 0)
				{
					Icon.enabled = true;
					Icon.sprite = ItemUIInfo.Icon;
					if (SetNativeSize) {
						Icon.SetNativeSize ();
					}
				}
				else if(HideIfMissing)
				{
					Icon.enabled = false;
				}
			}
		}
				
		// Play the sound and update the info panel when selected
		public void OnToggleChanged(bool value)
		{
			if(value)
			{
				// Player pressed the item
				PlaySound();
				UpdateInfoPanel();
			}
		}

		// Play Sounds associated with this item.
		public void PlaySound()
		{
			// Play HUD item selected sound
			if(ItemInfoPanel != null)
			{
				// Item must not be null here, since its Data is read without a check.
				if(InventoryListener[Item.Data] <=0 && HideIfMissing)
				{
					Audio.PostEvent("Pause_Menu_Select_Slot_Empty");
				}
				else
				{
					Audio.PostEvent("Pause_Menu_Select_Slot_General");

					// Play item specific sounds if there are any
					if(!string.IsNullOrEmpty(ItemUIInfo.SoundKey)) 
					{
						// Don't say the "red item" name unless we've gotten it
						ContainerPanel cp = GetComponent<ContainerPanel>();
						if(cp != null)
						{
							// For a container panel, the item sound only plays once at least one
							// container piece is held.
							int itemCount = Gameplay.Instance.MergedInventory[cp.ContainerPieceListenerID];
							if(itemCount > 0)
							{
								Audio.PostEvent("Pause_Menu_Select_Slot_" + ItemUIInfo.SoundKey);
							}
						}
						else
						{
							Audio.PostEvent("Pause_Menu_Select_Slot_" + ItemUIInfo.SoundKey);
						}
					}
				}
			}
		}

		// Update the info panel according to current settings
		public void UpdateInfoPanel()
		{
			if (ItemInfoPanel != null)
			{
				// An empty slot with HideIfMissing shows blank info rather than describing an item
				// the player lacks.
				if(InventoryListener[Item.Data] <=0 && HideIfMissing)
				{
					ItemInfoPanel.UpdateInfo(null);
				}
				else
				{
					ItemInfoPanel.UpdateInfo(ItemUIInfo);
				}
			}
		}

		// For changing what the label shows
		protected virtual string GetLabelString(int amount)
		{
			return amount.ToString();
		}
	}
}
