using System.Linq;
using UnityEngine;

namespace BELTENIX.Items.Pickups
{
    /// <summary>
    /// Base class for anything the player can pick up and put in their inventory.
    /// Also handles placing a prefab behind the hero at pickup (such as the item in their hand).
    /// </summary>
    /// <remarks>
    /// Removes itself and its cleanup object at pickup in all scenarios, so no persistent data is needed.
    /// </remarks>
    [RequireComponent(typeof(Collider2D))]
    public class Pickup : MonoBehaviour
    {
        private const float SPAWN_OFFSET_Y = .25f;

        public InventoryType InventoryType;
        public Inventory Inventory;
        public GameObject Cleanup;
        public string AudioKey;
        public ParticleSystem HeroEffect;

		/// <summary>
		/// Changes what happens when an investigation item is picked up while you don't have a dolly.
		/// </summary>
		public bool RequireDolly;

        protected void Reset()
        {
            // Reset runs in the editor when the component is added or reset. It makes this a
            // trigger on the hero trigger layer.
            GetComponent<Collider2D>().isTrigger = true;
            gameObject.layer = LayerMask.NameToLayer("HeroTrigger");
        }

        protected virtual void OnPickup(Transform pickerUpper)
        {
            // Show a "new item" notification if there are new items in the inventory
            // and we don't have more than 0 of them
            var newItemData = Inventory.Items.FirstOrDefault(kvp => kvp.Key is NewItemData).Key as NewItemData;
            // This runs before the Add below, so the count is from before the pickup. The notice
            // therefore shows only for the first copy, and only the first NewItemData in Inventory
            // is checked.
            if (newItemData != null && Gameplay.Instance.MergedInventory[newItemData] <= 0)
            {
				Gameplay.Instance.Hud.NewItemPanel.Show(newItemData.GetNewItemInfo());
            }
            Gameplay.Instance.GetInventory(InventoryType).Add(Inventory);
            if (string.IsNullOrEmpty(AudioKey) == false)
            {
                Audio.PostEvent(AudioKey, Cleanup.gameObject);
            }
            if (Cleanup.GetComponent<World.Persistable>() != null)
            {
                Cleanup.GetComponent<World.Persistable>().PersistToInventory();
            }
            if (HeroEffect != null)
            {
                var effect = Instantiate(HeroEffect);
                // Passing false keeps the prefab's local transform, so the effect is placed
                // relative to the picker and follows it.
                effect.transform.SetParent(pickerUpper, false);
            }
            // show pickup particle effect
            var fxPosition = transform.position;
            // The effect spawns slightly above the pickup, with z flattened to 0.
            fxPosition.y += SPAWN_OFFSET_Y;
            fxPosition.z = 0f;
            Instantiate(Resources.Load<ParticleSystem>("Prefabs/Effects/PickUpEffect"), fxPosition, Quaternion.identity);

            Destroy(Cleanup);
        }

		protected virtual bool CanPickup()
		{
			if(RequireDolly)
			{
				// check whether the dolly is following the hero
				var dolly = FindObjectOfType<global::FollowHeroPlatform>();
				// The dolly has to exist and be in the Following state. Any other state blocks the
				// pickup.
				var isFollowingHero = dolly != null && dolly.CurrentState == global::FollowHeroPlatform.State.Following;

				if(!isFollowingHero)
				{
					// This runs on every failed trigger entry.
					Gameplay.Instance.Hero.TryPlayDollyMissingDialogue(false);
				}

				return isFollowingHero;
			}
			// normal items can be picked up at any time
			return true;
		}

        void OnTriggerEnter2D(Collider2D other)
        {
            if (CanPickup())
            {
                OnPickup(other.transform);
            }
        }
    }
}
