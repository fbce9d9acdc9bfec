/*
 * Swaps the coin image between three wallet sprites according to which wallet-requirement items
 * the hero's inventory contains, refreshing on every inventory change.
 */
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adjusts the coin icon based on game progression.
/// </summary>
[RequireComponent(typeof(Image))]
public class CoinIconSelector : MonoBehaviour
{
    public Sprite WalletIcon1;
    public Sprite WalletIcon2;
    public Sprite WalletIcon3;

    public Inventory WalletRequirement2;
    public Inventory WalletRequirement3;

    private Image image;

    private void Awake()
    {
        this.image = this.GetComponent<Image>();
        // The sprite is picked from the current inventory now, then again on each change.
        BELTENIX.Gameplay.Instance.Hero.HeroProfile.Inventory.Changed += this.OnHeroProfileInventoryChanged;
        // Null arguments work because the handler ignores its parameters and re-reads the hero's
        // inventory.
        this.OnHeroProfileInventoryChanged(null, null, 0, default(InventoryChangedType));
    }

    private void OnDestroy()
    {
        // Unsubscribes so the inventory keeps no handler for a destroyed object.
        BELTENIX.Gameplay.Instance.Hero.HeroProfile.Inventory.Changed -= this.OnHeroProfileInventoryChanged;
    }

    private void OnHeroProfileInventoryChanged(Inventory inventory, ItemData itemKey, int newAmount, InventoryChangedType type)
    {
        // The highest tier is tested first, so holding WalletRequirement3 shows WalletIcon3 even
        // if WalletRequirement2 is also held; holding neither falls back to WalletIcon1.
        if (BELTENIX.Gameplay.Instance.Hero.HeroProfile.Inventory.Contains(WalletRequirement3))
        {
            this.image.sprite = WalletIcon3;
        }
        else if (BELTENIX.Gameplay.Instance.Hero.HeroProfile.Inventory.Contains(WalletRequirement2))
        {
            this.image.sprite = WalletIcon2;
        }
        else
        {
            this.image.sprite = WalletIcon1;
        }
    }
}
