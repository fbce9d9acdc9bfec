using BELTENIX;
using BELTENIX.Items;
using BELTENIX.UI;
using UnityEngine;

/// <summary>
/// Opens a shop overlay with this object's name key and items; the game stays paused, except
/// animations, until the shop closes.
/// </summary>
public class ShopOpener : MonoBehaviour
{
    public string ShopSceneName = "Shop";
    public string ShopNameKey;
    public bool ShowAdPanel;
    public Transaction[] ItemsForSale;

    public void OpenShop()
    {
        // The shop reads these in its Awake, so they are set before the push.
        Shop.ShopNameKey = ShopNameKey;
        Shop.ShowAdPanel = ShowAdPanel;
        Shop.ItemsForSale = ItemsForSale;

        PauseStack.Instance.Pause(PauseFlags.AllExceptAnimations);
        BeltenixGame.Instance.UIStack.Push(ShopSceneName, o =>
        {
            PauseStack.Instance.Resume();
        }, true);
    }
}
