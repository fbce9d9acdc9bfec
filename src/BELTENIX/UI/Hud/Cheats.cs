using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Saves;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// Debug cheats behind the CheatsMenu buttons. They act on the current hero and save slot.
    /// </summary>
    public static class Cheats
    {
        public const float TURBO_SPEED_MULTIPLIER = 2;
        public const string DRIVING_SAVE_PROFILE_PATH = "Prefabs/Items/SaveProfiles/Driving";

        public static bool HeroSpeedCheat { get; private set; }

        public static void ToggleGodMode()
        {
            Health health = Gameplay.Instance.Hero.Health;
            health.Invincible = !health.Invincible;
        }

        public static void ToggleMaxDamage()
        {
            Hero hero = Gameplay.Instance.Hero;
            hero.HasMaxDamage = !hero.HasMaxDamage;
        }

        public static void ToggleTurbo()
        {
            HeroSpeedCheat = !HeroSpeedCheat;
            // Multiplied and divided back, like the Slow hazard, so other speed changes survive.
            var steering = Gameplay.Instance.Hero.Steering;
            steering.MaxSpeed = HeroSpeedCheat ? steering.MaxSpeed * TURBO_SPEED_MULTIPLIER : steering.MaxSpeed / TURBO_SPEED_MULTIPLIER;
        }

        public static void FillSuper()
        {
            Super super = Gameplay.Instance.Hero.Super;
            super.FillTanks(super.TankCount);
        }

        /// <summary>
        /// Coins are the wallet item; the hero inventory caps them at the wallet size.
        /// </summary>
        public static void GiveCoins(int amount)
        {
            Inventory inventory = Gameplay.Instance.Hero.HeroProfile.Inventory;
            foreach (WalletItemData wallet in ItemDatabase.Instance.GetItemsOfType<WalletItemData>())
            {
                inventory[wallet] += amount;
            }
        }

        /// <summary>
        /// Super discs are the super consumable.
        /// </summary>
        public static void GiveSuperDiscs(int amount)
        {
            Hero hero = Gameplay.Instance.Hero;
            hero.HeroProfile.Inventory[hero.SuperConsumableItemID] += amount;
        }

        /// <summary>
        /// Gives every hero move and damage boost at its maximum amount.
        /// </summary>
        public static void UnlockAllItems()
        {
            Inventory inventory = Gameplay.Instance.Hero.HeroProfile.Inventory;
            foreach (HeroMoveItemData move in ItemDatabase.Instance.GetItemsOfType<HeroMoveItemData>())
            {
                inventory[move] = move.GetMaxAmount(inventory);
            }
            foreach (HeroDamageBoostItemData boost in ItemDatabase.Instance.GetItemsOfType<HeroDamageBoostItemData>())
            {
                inventory[boost] = boost.GetMaxAmount(inventory);
            }
        }

        public static void ResetCurrentSaveProfile()
        {
            SaveSystem.Instance.Create(SaveSystem.Instance.CurrentSaveProfileIndex, true);
            SaveSystem.Instance.Save();
        }

        /// <summary>
        /// Overwrites the current slot with the driving test profile, as the save select screen does.
        /// </summary>
        public static void LoadDrivingSaveFile()
        {
            var profile = Resources.Load<SaveProfileContainer>(DRIVING_SAVE_PROFILE_PATH);
            if (profile == null)
            {
                Debug.LogError("No driving save profile at " + DRIVING_SAVE_PROFILE_PATH);
                return;
            }
            SaveSystem.Instance.Assign(SaveSystem.Instance.CurrentSaveProfileIndex, profile.Data);
            SaveSystem.Instance.Save();
        }

        public static void CompleteQuest()
        {
            if (QuestController.ActiveQuestRuntime != null)
            {
                QuestController.ActiveQuestRuntime.End(true);
            }
        }

        public static void FailQuest()
        {
            if (QuestController.ActiveQuestRuntime != null)
            {
                QuestController.ActiveQuestRuntime.End(false);
            }
        }

        public static void Suicide()
        {
            Hero hero = Gameplay.Instance.Hero;
            hero.Kill(hero.gameObject, DamageType.None, ImpactSound.None);
        }

        /// <summary>
        /// Death spawns are skipped, so no new enemies appear.
        /// </summary>
        public static void KillAllEnemies()
        {
            foreach (Enemy enemy in Object.FindObjectsOfType<Enemy>())
            {
                enemy.Kill(Gameplay.Instance.Hero.gameObject, DamageType.None, ImpactSound.None, spawnDeathSpawns: false);
            }
        }
    }
}
