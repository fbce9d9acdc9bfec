using System.Collections.Generic;
using System.Linq;
using BELTENIX.Items;
using BELTENIX.World;
using UnityEngine;

namespace BELTENIX.Quests
{
    /// <summary>
    /// One per room. For each channel, the objects of the first condition met are turned on and
    /// those of its other conditions off, at room start and whenever the merged inventory changes.
    /// </summary>
    public class WorldCustomizer : MonoBehaviour
    {
        private static WorldCustomizer instance;

        public List<WorldCustomizationChannel> Channels = new List<WorldCustomizationChannel>();

        private Dictionary<Item, GameObject> worldObjectIndex;
        private readonly Dictionary<WorldCustomizationChannel, QuestCondition> chosenConditions = new Dictionary<WorldCustomizationChannel, QuestCondition>();

        /// <summary>
        /// Found on first use, so objects can read it in their Awake; null once the room is gone.
        /// </summary>
        public static WorldCustomizer Instance
        {
            get
            {
                if (instance == null)
                    instance = FindObjectOfType<WorldCustomizer>();
                return instance;
            }
        }

        /// <summary>
        /// The room's persistable objects by their world object, built on first use.
        /// </summary>
        public Dictionary<Item, GameObject> WorldObjectIndex
        {
            get
            {
                if (worldObjectIndex == null)
                {
                    worldObjectIndex = new Dictionary<Item, GameObject>();
                    foreach (var persistable in FindObjectsOfType<Persistable>())
                    {
                        if (persistable.Node != null)
                            worldObjectIndex[persistable.Node] = persistable.gameObject;
                    }
                }
                return worldObjectIndex;
            }
        }

        void Start()
        {
            Customize(true);
            Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
        }

        void OnDestroy()
        {
            // A room opened directly is unloaded by the Bootstrapper before any Gameplay exists.
            if (Gameplay.Instance != null)
                Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
        }

        private void OnInventoryChanged(Inventory inventory, ItemData item, int newAmount, InventoryChangedType type)
        {
            Customize(false);
        }

        private void Customize(bool initial)
        {
            foreach (var channel in Channels)
            {
                var chosen = channel.Conditions.FirstOrDefault(c => c.IsRequirementMet());
                // After the start a channel is switched again only when its choice changes.
                QuestCondition current;
                if (!initial && chosenConditions.TryGetValue(channel, out current) && current == chosen)
                    continue;
                chosenConditions[channel] = chosen;

                foreach (var condition in channel.Conditions.Where(c => c != chosen))
                {
                    foreach (var target in condition.Objects)
                        Switch(target, false, initial);
                }
                if (chosen != null)
                {
                    foreach (var target in chosen.Objects)
                        Switch(target, true, initial);
                }
            }
        }

        private static void Switch(GameObject target, bool on, bool initial)
        {
            // Removed persisted objects are skipped.
            if (target == null)
                return;

            var customizables = target.GetComponents<MonoBehaviour>().OfType<ICustomizable>().ToList();
            if (customizables.Count == 0)
                target.SetActive(on);
            foreach (var customizable in customizables)
            {
                if (on)
                    customizable.TurnOn(initial);
                else
                    customizable.TurnOff(initial);
            }
        }
    }
}
