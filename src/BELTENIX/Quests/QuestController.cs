using System;
using System.Collections.Generic;
using BELTENIX.Items;
using BELTENIX.World;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BELTENIX.Quests
{
    /// <summary>
    /// Starts quests and holds what the HUD, NPCs and quest tasks share while one runs. Gameplay owns
    /// the instance; the active quest and its runtime are static, null while no quest runs.
    /// </summary>
    public class QuestController
    {
        public static Quest ActiveQuest { get; private set; }

        public static QuestRuntime ActiveQuestRuntime { get; private set; }

        public static IEnumerable<QuestItemData> Quests
        {
            get { return ItemDatabase.Instance.GetItemsOfType<QuestItemData>(); }
        }

        public event EventHandler<QuestProgressEventArgs> OnProgress;

        /// <summary>
        /// The objective amounts the HUD shows (Gameplay.QuestTargetInventory). One object for the whole
        /// game, emptied when a quest ends.
        /// </summary>
        public readonly Inventory ObjectiveInventory = new Inventory();

        /// <summary>
        /// Items gained during the quest (InventoryType.QuestKeep), moved to the hero profile only on
        /// success.
        /// </summary>
        public readonly Inventory KeepInventory = new Inventory();

        public WorldNpc TurnInNpc { get; set; }

        public List<WorldNpc> EventNpcs = new List<WorldNpc>();

        public string GoalOneLinerKey { get; set; }

        /// <summary>
        /// The failure reason the failed banner shows; set before ending the quest.
        /// </summary>
        public string StatusKey { get; private set; }

        public void StartQuest(Quest quest)
        {
            if (ActiveQuest != null)
                return;

            ActiveQuest = quest;
            StatusKey = null;

            var runtimeObject = new GameObject("QuestRuntime");
            runtimeObject.transform.SetParent(Gameplay.Instance.transform, false);
            ActiveQuestRuntime = runtimeObject.AddComponent<QuestRuntime>();
            ActiveQuestRuntime.Run(this, quest);

            UpdateOverheadSymbols();
        }

        public void NotifyProgress(object sender, QuestEventType type, string key)
        {
            if (OnProgress != null)
                OnProgress(sender, new QuestProgressEventArgs(type, key));
        }

        public void SetFailureStatus(string key)
        {
            StatusKey = key;
        }

        /// <summary>
        /// Called by the runtime as it goes away, at the end of the frame the quest ended in.
        /// </summary>
        internal void Clear(QuestRuntime runtime)
        {
            if (!ReferenceEquals(ActiveQuestRuntime, runtime))
                return;

            ActiveQuest = null;
            ActiveQuestRuntime = null;
            ObjectiveInventory.Clear();
            KeepInventory.Clear();
            TurnInNpc = null;
            EventNpcs.Clear();
            GoalOneLinerKey = null;

            UpdateOverheadSymbols();
        }

        public static void UpdateOverheadSymbols()
        {
            foreach (var questGiver in Object.FindObjectsOfType<QuestGiver>())
                questGiver.UpdateOverheadSymbol();
        }
    }
}
