using System;
using BELTENIX.Items;
using BELTENIX.UI.Hud;
using NodeCanvas;
using NodeCanvas.BehaviourTrees;
using UnityEngine;

namespace BELTENIX.Quests
{
    /// <summary>
    /// Runs the active quest's behaviour tree on its own object, whose Blackboard the quest tasks and
    /// the HUD timer share, and ends the quest when the tree finishes or End is called.
    /// </summary>
    public class QuestRuntime : MonoBehaviour, IPausable
    {
        public event Action<bool, Status> QuestEnded;

        private QuestController controller;
        private Quest quest;
        private BehaviourTreeOwner behaviourTreeOwner;
        private bool ended;

        public Inventory ObjectiveInventory
        {
            get { return controller.ObjectiveInventory; }
        }

        public PauseFlags PauseFlags
        {
            get { return PauseFlags.Quest; }
        }

        public void Run(QuestController questController, Quest activeQuest)
        {
            controller = questController;
            quest = activeQuest;

            behaviourTreeOwner = gameObject.AddComponent<BehaviourTreeOwner>();
            behaviourTreeOwner.blackboard = gameObject.AddComponent<Blackboard>();
            behaviourTreeOwner.BT = quest.GetComponent<BehaviourTree>();
            behaviourTreeOwner.runForever = false;
            // A pause disables the owner, which pauses the tree; enabling it again resumes the tree.
            behaviourTreeOwner.onEnable = GraphOwner.EnableAction.StartBehaviour;
            behaviourTreeOwner.onDisable = GraphOwner.DisableAction.PauseBehaviour;
            behaviourTreeOwner.StartBehaviour(OnTreeFinished);

            PauseStack.Instance.AddPausable(this);
        }

        /// <summary>
        /// Ends the quest from outside the tree (abort, hero death); the caller sets the failure
        /// status first.
        /// </summary>
        public void End(bool success)
        {
            End(success, Status.Resting);
        }

        private void OnTreeFinished(Status treeStatus)
        {
            if (ended)
                return;

            bool success = treeStatus == Status.Success;
            End(success, success ? Status.Success : Status.Failure);

            // Only a failed objective teleports here: abort and death send the hero back themselves.
            if (!success && quest.TeleportOnObjectiveFailure)
                Gameplay.Instance.Hero.ReturnToStart(false);
        }

        private void End(bool success, Status treeStatus)
        {
            if (ended)
                return;
            ended = true;

            PauseStack.Instance.RemovePausable(this);
            behaviourTreeOwner.StopBehaviour();

            if (success)
            {
                var heroInventory = Gameplay.Instance.Hero.HeroProfile.Inventory;
                heroInventory.Add(quest.PromisedRewardsInventory);
                heroInventory.Add(controller.KeepInventory);
                heroInventory[quest.GetComponent<Item>().Data]++;
            }

            if (quest.ShowEndUI)
            {
                if (success)
                    Gameplay.Instance.Hud.PlayTitleBar(TitleBarType.Complete);
                else
                    Gameplay.Instance.Hud.PlayTitleBarQuestFailed();
            }

            if (QuestEnded != null)
                QuestEnded(success, treeStatus);

            // ActiveQuest stays set until the end of this frame, so callers of End can still read
            // the quest's respawn door.
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            PauseStack.Instance.RemovePausable(this);
            if (controller != null)
                controller.Clear(this);
        }

        public void OnPause()
        {
            behaviourTreeOwner.enabled = false;
        }

        public void OnResume()
        {
            behaviourTreeOwner.enabled = true;
        }
    }
}
