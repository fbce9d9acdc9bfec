/*
 * Tests a single quest requirement, either the active quest's item ID or an inventory count
 * against ItemOrQuestID, or always true for Else, with Invert flipping the result. Unity does not
 * serialize the Objects set, so its contents pass through objectList before saving and after
 * loading.
 */
using BELTENIX.Items;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BELTENIX.Quests
{
    [System.Serializable]
    public class QuestCondition : ISerializationCallbackReceiver
    {
        public enum ConditionType
        {
            CurrentQuestIs,
            InventoryContains,
            Else,
        }

        public ConditionType Requirement;
        public bool Invert;
        public HashSet<GameObject> Objects = new HashSet<GameObject>();
        public UnityGuid ItemOrQuestID;

        [SerializeField]
        private List<GameObject> objectList;



        public bool IsRequirementMet()
        {
            var result = false;
            switch (Requirement)
            {
                case ConditionType.CurrentQuestIs:
                    // The active quest is compared by the item ID on its Item component.
                    if (QuestController.ActiveQuest != null)
                    {
                        result = QuestController.ActiveQuest.GetComponent<Item>().Data.ItemID == ItemOrQuestID;
                    }
                    else // quest must be complete because no quest is running, so "is item" only matches if item ID is empty
                    {
                        // With no quest running, only a condition with no valid ID counts as
                        // matching.
                        result = !ItemOrQuestID.IsValid();
                    }
                    break;
                case ConditionType.InventoryContains:
                    // An unset ID never counts as being held.
                    if (ItemOrQuestID.IsValid() == false)
                    {
                        result = false;
                    }
                    else if (Gameplay.Instance == null)
                    {
                        if (Saves.SaveSystem.Instance.SaveProfiles[0] == null)
                        {
                            Debug.LogError("Need a valid savefile in slot 1.");
                            result = false;
                        }
                        else
                        {
                            result = Saves.SaveSystem.Instance.SaveProfiles[0].HeroProfile.Inventory[ItemOrQuestID] > 0;
                        }
                    }
                    else
                    {
                        // An item is held when its merged count is above zero.
                        result = Gameplay.Instance.MergedInventory[ItemOrQuestID] > 0;
                    }
                    break;
                case ConditionType.Else:
                default:
                    result = true;
                    break;
            }
            // Invert applies to every type, so an inverted Else is always false.
            return Invert ? !result : result;
        }

        public void OnAfterDeserialize()
        {
            Objects.Clear();
            foreach (var go in objectList)
            {
                Objects.Add(go);
            }
            // The list is dropped once the set is rebuilt, and OnBeforeSerialize refills it from
            // the set.
            objectList = null;
        }

        public void OnBeforeSerialize()
        {
            objectList = Objects.ToList();
        }
    }
}
