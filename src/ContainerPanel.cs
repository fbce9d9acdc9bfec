using BELTENIX;
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

public class ContainerPanel : MonoBehaviour
{
    /// <summary>
    /// Different sprites to display filled portions of the container.
    /// </summary>
    public Sprite[] Portions;

    /// <summary>
    /// To input the ID of the item registered in the inventory
    /// </summary>
    [ItemIDAttribute(typeof(SimpleItem))]
    public UnityGuid ContainerPieceListenerID;
    public Image ContainerPanelFill;

    private void Awake()
    {
        BELTENIX.Gameplay.Instance.MergedInventory.Changed += this.OnInventoryChanged;
        // Sets the initial fill from the current count, since Changed reports only later changes.
        this.UpdateContainerFill(BELTENIX.Gameplay.Instance.MergedInventory[ContainerPieceListenerID]);
    }

    private void OnDestroy()
    {
        BELTENIX.Gameplay.Instance.MergedInventory.Changed -= this.OnInventoryChanged;
    }

    private void OnInventoryChanged(Inventory inventory, ItemData key, int newAmount, InventoryChangedType type)
    {
        // Only changes to the configured piece item redraw the gauge.
        if (key.ItemID == ContainerPieceListenerID)
        {
            this.UpdateContainerFill(newAmount);
        }
    }

    private void UpdateContainerFill(int portions)
    {
        // Don't draw anything if we don't own a container piece, in debug that means portion 0
        this.ContainerPanelFill.enabled = portions != 0;

        if (portions > 0)
        {
            // A count of 1 shows Portions[0], and counts past the array show the last sprite. With
            // 3 sprites, a count of 5 gives index 2. SetNativeSize follows because the sprites may
            // differ in size.
            this.ContainerPanelFill.sprite = Portions[Mathf.Clamp(portions - 1, 0, Portions.Length - 1)];
            this.ContainerPanelFill.SetNativeSize();
        }
    }
}
