/*
 * Fills an overlay from the static Quest when it is shown, including its title, goal, the giver
 * NPC's portrait and name, and up to one panel per promised reward. Whoever opens it must set
 * Quest and QuestModeStart first, because OnShow reads both. Start mode shows the accept and
 * decline buttons, and abort mode shows the abort group. The back button behaves like Decline.
 */
using System.Linq;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class QuestDetails : UIOverlay
    {
        /// <summary>
        /// Static, so it is shared by every instance; when it is null, OnShow leaves the previous
        /// contents in place.
        /// </summary>
        public static Quest Quest;

        /// <summary>
        /// True selects the start buttons and false selects the abort buttons.
        /// </summary>
        public static bool QuestModeStart;

        public LocalizeText Title;
        public LocalizeText Goal;
        public Image GiverPortrait;
        public LocalizeText GiverName;
        public ItemPanel[] RewardItemPanels;
        public RectTransform StartModeButtons;
        public RectTransform AbortModeButtons;
        public RectTransform AbortButton;

        /// <summary>
        /// Replaces the base close-on-back behaviour, so back also plays the cancel sound.
        /// </summary>
        protected override System.Action BackButtonAction
        {
            get
            {
                return Decline;
            }
        }

        public override void OnShow()
        {
            base.OnShow();
            Audio.PostEvent("Quest_Menu_Open");

            if (Quest != null)
            {
                QuestItem quest_item = Quest.GetComponent<QuestItem>();

                Title.Key = Quest.TitleKey;
                Goal.Key = Quest.GoalKey;
                // The portrait is resized to the sprite's native size, so portraits of different
                // sizes display unscaled.
                GiverPortrait.sprite = quest_item.ConcreteData.StartNpc.EntityInfo.Portrait;
                GiverPortrait.SetNativeSize();
                GiverName.Key = quest_item.ConcreteData.StartNpc.EntityInfo.NameKey.ToString();
                
                StartModeButtons.gameObject.SetActive(QuestModeStart);
                AbortModeButtons.gameObject.SetActive(!QuestModeStart);
                // Shown or hidden by the quest's AllowAbort, independent of QuestModeStart.
                AbortButton.gameObject.SetActive(Quest.AllowAbort);

                UpdateRewardPanels();
            }
        }

        /// <summary>
        /// Rewards go into panels in inventory key order, skipping items that have no GameObject or
        /// UIInfo, and stop when the panels run out; with 3 panels and 5 rewards, one lacking
        /// UIInfo, the first three displayable rewards are shown.
        /// </summary>
        private void UpdateRewardPanels()
        {
            int num_displayed = 0;
            foreach (ItemData item_data in Quest.PromisedRewardsInventory.Items.Select(kvp => kvp.Key))
            {
                if (num_displayed >= RewardItemPanels.Length)
                    break;

                var item_obj = item_data.GameObject;
                if (item_obj == null)
                    continue;

                var uiinfo = item_obj.GetComponent<UIInfo>();
                if (uiinfo == null)
                    continue;

                RewardItemPanels[num_displayed].gameObject.SetActive(true);
                RewardItemPanels[num_displayed].InventoryOverride = Quest.PromisedRewardsInventory;
                RewardItemPanels[num_displayed].ItemUIInfo = uiinfo;
                // The value passed comes from indexing the promised-rewards inventory by this
                // item.
                RewardItemPanels[num_displayed].UpdateDisplay(Quest.PromisedRewardsInventory[item_data]);
                ++num_displayed;
            }

            // Panels left over from a quest with more rewards are hidden
            for (; num_displayed < RewardItemPanels.Length; ++num_displayed)
            {
                RewardItemPanels[num_displayed].gameObject.SetActive(false);
            }
        }

        // The "Accept Quest" button calls this
        public void Accept()
        {
            Audio.PostEvent("Quest_Menu_Accept");
            // The overlay closes before the quest starts, and a null Quest only closes it.
            Close();

            if (Quest != null)
                Gameplay.Instance.Quests.StartQuest(Quest);
        }

        // The "Decline Quest" button calls this
        public void Decline()
        {
            Audio.PostEvent("Quest_Menu_Cancel");
            Close();
        }

        // The "Abort Quest" button calls this
        public void Abort()
        {
            Close();
            // Close pops this overlay, and this second Pop also removes the entry beneath it.
            BeltenixGame.Instance.UIStack.Pop();

            // Captured before the runtime ends, so the teleport check uses the quest being
            // aborted.
            var active_quest = QuestController.ActiveQuest;
            // The failure reason is set before End(false) so the end of the quest sees it.
            Gameplay.Instance.Quests.SetFailureStatus("Failure_Reason_Aborted");
            QuestController.ActiveQuestRuntime.End(false);
            if (active_quest.TeleportOnAbort)
            {
                Gameplay.Instance.Hero.ReturnToStart(false);
            }
        }
    }
}
