/*
 * Settings overlay for music, sound effects, voice-overs and vibration. OnShow copies the saved
 * flags into the scene toggles and shows the version string. Each toggle handler then posts an
 * audio event, shows a localized "name - On/Off" message through the info text fader, writes the
 * flag to the game settings and saves. The language select screen and the achievements UI are
 * opened from here too.
 */
using UnityEngine;
using UnityEngine.UI;
using BELTENIX.Saves;
using BELTENIX.GameCenter;

namespace BELTENIX.UI.Hud
{
	// Toggles for music, sound, and vibration
	public class OptionsMenu : UIOverlay 
	{
		// Ref to toggles in scene
		public Toggle MusicToggle;
		public Toggle SoundEffectsToggle;
		public Toggle VoiceOverToggle;
		public Toggle VibrateToggle;
		public Text VersionLabel;
		public InfoTextFader InfoTextFader;
		private bool initializing = false;

		// Initialize with current values
		public override void OnShow ()
		{
			base.OnShow ();
			// Setting isOn raises the toggle's value-changed event when the value differs, so
			// while this flag is true any handler that runs returns at once instead of re-posting
			// audio, flashing a message and saving values that came from the save.
			initializing = true;
			MusicToggle.isOn = SaveSystem.Instance.GameSettings.PlayMusic;
			SoundEffectsToggle.isOn = SaveSystem.Instance.GameSettings.PlaySound;
			VoiceOverToggle.isOn = SaveSystem.Instance.GameSettings.PlayVoices;
			VibrateToggle.isOn = SaveSystem.Instance.GameSettings.Vibrate;
			// Cleared straight after the four assignments so that later changes made by the player
			// are handled.
			initializing = false;
			VersionLabel.text = Version.GetString ();
		}

		// Handle music toggle and save
		public void ToggleMusic(bool newValue)
		{
			if(initializing) return;
			Audio.PostEvent (newValue ? "Unmute_Music" : "Mute_Music");
			// Turning music on shows the localized Music label, " - ", then the localized On
			// label.
			this.InfoTextFader.UpdateString (Language.GetString ("UI.Option.Music") + " - " + (newValue ? Language.GetString ("UI.Option.On") : Language.GetString ("UI.Option.Off")));
			SaveSystem.Instance.GameSettings.PlayMusic = newValue;
			SaveSystem.Instance.Save();
		}

		// Handle sound toggle and save
		public void ToggleSoundEffects(bool newValue)
		{
			if(initializing) return;
			Audio.PostEvent (newValue ? "Unmute_Sound" : "Mute_Sound");
			this.InfoTextFader.UpdateString (Language.GetString ("UI.Option.SoundEffects") + " - " + (newValue ? Language.GetString ("UI.Option.On") : Language.GetString ("UI.Option.Off")));
			SaveSystem.Instance.GameSettings.PlaySound = newValue;
			SaveSystem.Instance.Save();
		}

		// Handle voice over toggle and save
		public void ToggleVoiceOvers(bool newValue)
		{
			if(initializing) return;
			Audio.PostEvent (newValue ? "Unmute_Voices" : "Mute_Voices");
			this.InfoTextFader.UpdateString (Language.GetString ("UI.Option.VoiceOvers") + " - " + (newValue ? Language.GetString ("UI.Option.On") : Language.GetString ("UI.Option.Off")));
			SaveSystem.Instance.GameSettings.PlayVoices = newValue;
			SaveSystem.Instance.Save();
		}

		// Handle vibration toggle.
		public void ToggleVibration(bool newValue)
		{
			if(initializing) return;
			Audio.PostEvent (newValue ? "Vibration_On" : "Vibration_Off");
			this.InfoTextFader.UpdateString (Language.GetString ("UI.Option.Vibration") + " - " + (newValue ? Language.GetString ("UI.Option.On") : Language.GetString ("UI.Option.Off")));
			SaveSystem.Instance.GameSettings.Vibrate = newValue;
			// Called on every change, whether vibration is turned on or off.
			BeltenixGame.Vibrate ();
			SaveSystem.Instance.Save();
		}

		// Handle launching the language select screen
		public void OpenLanguageSelectScreen()
		{
			BeltenixGame.Instance.UIStack.Push("LanguageSelect", null, true, null);
		}

		// Open game center UI from Play Games.
		public void OpenGameCenter ()
		{
			GameCenterUtil.TryShowAchievementsUI ();
		}
	}
}
