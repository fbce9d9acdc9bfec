using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.World
{
    /// <summary>
    /// Marks a scene object whose state is kept as its item in an inventory. Once the item is held,
    /// the Persistable is removed at once, on room load or as soon as the item arrives, so
    /// GetComponentInChildren misses it in the same frame.
    /// </summary>
    public class Persistable : IndexableBase<Item>
    {
        public InventoryType InventoryType;

        void Awake()
        {
            if (Node != null && Gameplay.Instance.MergedInventory[Node.Data] > 0)
            {
                Remove();
                return;
            }
            Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
        }

        void OnDestroy()
        {
            Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
        }

        public void PersistToInventory()
        {
            if (Node != null)
                Gameplay.Instance.GetInventory(InventoryType)[Node.Data]++;
        }

        private void OnInventoryChanged(Inventory inventory, ItemData item, int newAmount, InventoryChangedType type)
        {
            if (Node != null && item == Node.Data && newAmount > 0)
                Remove();
        }

        private void Remove()
        {
            GameObject owner = gameObject;
            DestroyImmediate(this);
            // Gates and totems stay and read the missing Persistable as done; anything else (a
            // taken pickup, a won battle) goes with it.
            if (owner.GetComponent<IAttackable>() == null)
            {
                owner.SetActive(false);
                Destroy(owner);
            }
        }
    }
}
