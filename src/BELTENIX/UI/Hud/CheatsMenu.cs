/*
 * Debug overlay that shows the current room and active quest, and sends its button presses to the
 * Cheats helpers. Toggle buttons re-read hero and cheat state after each change and turn yellow
 * when on. Actions that end the quest, kill the hero or move rooms clear the UI stack so the
 * overlays close.
 */
using BELTENIX.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class CheatsMenu : UIOverlay
    {
        public Text RoomLabel;
        public Text QuestLabel;
        public Image TurboButton;
        public Image GodModeButton;
        public Image MaxDamageButton;

        protected override void OnEnable()
        {
            base.OnEnable();

            RoomNode currentRoom = Gameplay.Instance.Navigator.CurrentRoom;
            // Shows "?" when the navigator has no current room, and "None" below when no quest is
            // active.
            RoomLabel.text = "Room: " + (currentRoom != null ? currentRoom.name : "?");
            Quest quest = QuestController.ActiveQuest;
            QuestLabel.text = "Quest: " + (quest != null ? Language.GetString(quest.TitleKey) : "None");

            // State is read on every enable, so toggles changed elsewhere show correctly when the
            // menu reopens.
            UpdateButtonStates();
        }

        private void UpdateButtonStates()
        {
            // Each flag is read from its live source on every call, and yellow marks a cheat that
            // is on.
            TurboButton.color = Cheats.HeroSpeedCheat ? Color.yellow : Color.white;
            GodModeButton.color = Gameplay.Instance.Hero.Health.Invincible ? Color.yellow : Color.white;
            MaxDamageButton.color = Gameplay.Instance.Hero.HasMaxDamage ? Color.yellow : Color.white;
        }

        public void ToggleGodMode()
        {
            Cheats.ToggleGodMode();
            UpdateButtonStates();
        }

        public void ToggleMaxDamage()
        {
            Cheats.ToggleMaxDamage();
            UpdateButtonStates();
        }

        public void FillSuper()
        {
            Cheats.FillSuper();
        }

        public void GiveCoins()
        {
            Cheats.GiveCoins(1000);
        }

        public void GiveSuperDiscs()
        {
            Cheats.GiveSuperDiscs(30);
        }

        public void ToggleTurbo()
        {
            Cheats.ToggleTurbo();
            UpdateButtonStates();
        }

        public void ResetData()
        {
            Cheats.ResetCurrentSaveProfile();
        }

        public void UnlockAllItems()
        {
            Cheats.UnlockAllItems();
        }

        public void CompleteQuest()
        {
            ClearUI();
            Cheats.CompleteQuest();
        }

        public void FailQuest()
        {
            ClearUI();
            Cheats.FailQuest();
        }

        public void Suicide()
        {
            ClearUI();
            Cheats.Suicide();
        }

        public void TeleportToBELTENIX()
        {
            ClearUI();
            Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, DoorGraph.Instance.StartNode);
        }

        public void DrivingShortcut()
        {
            // Completes the quest, clears enemies and loads the driving save before the UI is
            // cleared; the hero is then placed at the origin and sent through DendyTeleportDoor.
            Cheats.CompleteQuest();
            Cheats.KillAllEnemies();
            Cheats.LoadDrivingSaveFile();
            ClearUI();

            Gameplay.Instance.Hero.transform.position = UnityEngine.Vector2.zero;
            Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, DoorGraph.Instance.DendyTeleportDoor);
        }

        public void PushScene(string sceneName)
        {
            // Pushes the named scene with no callback, unlike comics, which pass one.
            BeltenixGame.Instance.UIStack.Push(sceneName, null, true, null);
        }

        private void ClearUI()
        {
            BeltenixGame.Instance.UIStack.Clear();
        }
    }
}
