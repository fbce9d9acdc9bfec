using System;
using System.Linq;
using UnityEngine;

namespace BELTENIX.Saves
{
	/// <summary>
	/// The save slots and the game settings, kept in the player preferences. Loaded on first use,
	/// which must come after the item database is read. A null slot is an empty one.
	/// </summary>
	public class SaveSystem
	{
		public const int SAVE_PROFILE_COUNT = 3;
		/// <summary>
		/// The profile every new slot starts from: the hero's first hearts and health.
		/// </summary>
		public const string NEW_SAVE_PROFILE_PATH = "Prefabs/Items/SaveProfiles/NewGame";

		private const string GAME_SETTINGS_KEY = "GameSettings";
		private const string SAVE_PROFILE_KEY = "SaveProfile";

		private static SaveSystem instance;

		public event Action Changed;

		public GameSettings GameSettings { get; private set; }
		public SaveProfile[] SaveProfiles { get; private set; }
		public int CurrentSaveProfileIndex { get; set; }

		public static SaveSystem Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new SaveSystem();
					instance.Load();
				}
				return instance;
			}
		}

		private SaveSystem()
		{
			GameSettings = new GameSettings();
			SaveProfiles = new SaveProfile[SAVE_PROFILE_COUNT];
			CurrentSaveProfileIndex = -1;
		}

		public SaveProfile CurrentSaveProfile
		{
			get { return CurrentSaveProfileIndex >= 0 && CurrentSaveProfileIndex < SaveProfiles.Length ? SaveProfiles[CurrentSaveProfileIndex] : null; }
		}

		/// <summary>
		/// True until anything has been saved: the first launch.
		/// </summary>
		public bool IsEmpty()
		{
			return !PlayerPrefs.HasKey(GAME_SETTINGS_KEY) && SaveProfiles.All(profile => profile == null);
		}

		private void Load()
		{
			AdvancedPlayerPrefs.GetSaveData(GAME_SETTINGS_KEY, GameSettings);
			for (int i = 0; i < SaveProfiles.Length; i++)
			{
				var profile = new SaveProfile();
				if (AdvancedPlayerPrefs.GetSaveData(SAVE_PROFILE_KEY + i, profile))
					SaveProfiles[i] = profile;
			}
		}

		public void Save()
		{
			AdvancedPlayerPrefs.SetSaveData(GAME_SETTINGS_KEY, GameSettings);
			for (int i = 0; i < SaveProfiles.Length; i++)
			{
				if (SaveProfiles[i] != null)
					AdvancedPlayerPrefs.SetSaveData(SAVE_PROFILE_KEY + i, SaveProfiles[i]);
				else
					PlayerPrefs.DeleteKey(SAVE_PROFILE_KEY + i);
			}
			PlayerPrefs.Save();

			if (Changed != null)
				Changed();
		}

		/// <summary>
		/// Starts the slot from the new-game profile, unless it is in use and not to be
		/// overwritten. Neither saves nor changes the current slot.
		/// </summary>
		public void Create(int index, bool overwrite)
		{
			if (SaveProfiles[index] != null && !overwrite)
				return;

			var template = Resources.Load<SaveProfileContainer>(NEW_SAVE_PROFILE_PATH);
			if (template == null)
				Debug.LogError("No new save profile at " + NEW_SAVE_PROFILE_PATH);

			var profile = SaveProfiles[index] ?? new SaveProfile();
			profile.Assign(template != null ? template.Data : new SaveProfile());
			SaveProfiles[index] = profile;

			if (Changed != null)
				Changed();
		}

		public void Delete(int index)
		{
			SaveProfiles[index] = null;
			Save();
		}

		/// <summary>
		/// Copies a profile into the slot, in place when the slot is in use.
		/// </summary>
		public void Assign(int index, SaveProfile data)
		{
			if (index < 0 || index >= SaveProfiles.Length)
			{
				Debug.LogError("No save slot " + index + " to assign to.");
				return;
			}

			if (SaveProfiles[index] == null)
				SaveProfiles[index] = new SaveProfile();
			SaveProfiles[index].Assign(data);

			if (Changed != null)
				Changed();
		}
	}
}
