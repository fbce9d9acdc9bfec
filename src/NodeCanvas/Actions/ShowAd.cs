/*
 * Plays a ready ad as a NodeCanvas action and ends the task by how the show finished. While the ad
 * runs, audio channels enabled in game settings are muted, pause-on-resume is blocked and, unless
 * FromShop is set, all gameplay is paused. Static ad callbacks are subscribed at awake and reach
 * this task only while it is running. A show lasting over one second counts as watched and
 * succeeds; shorter shows and errors take the shared failure path, which undoes the same mute and
 * pause.
 */
namespace NodeCanvas.Actions
{
    using NodeCanvas.Framework;
    using ParadoxNotion.Design;
    using UnityEngine;

    [Category("FreeWheel")]
    [Name("Show Ad")]
    [Description("Display a requested ad.")]
	public class ShowAd : ActionTask
	{
		public bool FromShop;
		/// <summary>
		/// Times the show from ShowAds to the end callback, so a show that ends at once is not
		/// counted as watched.
		/// </summary>
		private System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

		protected override void OnAwake()
		{
			base.OnAwake();

			// The events are static, so every ShowAd instance receives every callback, hence the
			// isRunning checks in the handlers.
			FreeWheelAdCallback.AdShowEnded += FreeWheelAdCallback_AdShowEnded;
			FreeWheelAdCallback.AdError += FreeWheelAdCallback_AdError;
		}

		protected void OnDestroy()
		{
			FreeWheelAdCallback.AdShowEnded -= FreeWheelAdCallback_AdShowEnded;
			FreeWheelAdCallback.AdError -= FreeWheelAdCallback_AdError;
		}

		protected override void OnExecute()
		{
			if (FreeWheel.IsReadyToPlayAds())
			{
				this.MuteAllSound();

				BELTENIX.Gameplay.Instance.BlockPauseOnResume = true;
                // The FromShop check is repeated in both ending paths so each Pause gets exactly
                // one Resume.
                if (!FromShop)
                {
                    BELTENIX.PauseStack.Instance.Pause(BELTENIX.PauseFlags.All);
                }
				FreeWheel.ShowAds();

				this.stopwatch.Reset();
				this.stopwatch.Start();
			}
			else
			{
				// With no ad ready the task fails without touching audio or pause state.
				EndAction(false);
			}
		}		

		private void FreeWheelAdCallback_AdShowEnded()
		{
			// Only a running show answers: AdError also fires for RequestAd's requests.
			if (!isRunning)
				return;
			this.stopwatch.Stop();

			// For example, 1500 ms counts the view and succeeds; 800 ms goes to OnAdError and
			// fails.
			if (this.stopwatch.ElapsedMilliseconds > 1000)
			{
				++BELTENIX.Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.TimesWatchedVideos];
				BELTENIX.Gameplay.Instance.BlockPauseOnResume = false;
                if (!FromShop)
                {
                    BELTENIX.PauseStack.Instance.Resume();
                }
				this.RestoreAllSound();
				EndAction(true);
			}
			else
			{
				OnAdError();
			}
		}

		private void FreeWheelAdCallback_AdError()
		{
			if (!isRunning)
				return;
			OnAdError();
		}
		
		private void OnAdError()
		{
			BELTENIX.Gameplay.Instance.BlockPauseOnResume = false;
            if (!FromShop)
            {
                BELTENIX.PauseStack.Instance.Resume();
            }
			this.RestoreAllSound();
			EndAction(false);
		}

		private void MuteAllSound()
		{
			// Only channels enabled in settings are muted; RestoreAllSound checks the same
			// settings before unmuting.
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayMusic)
			{
				Audio.PostEvent("Mute_Music");
			}
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlaySound)
			{
				Audio.PostEvent("Mute_Sound");
			}
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayVoices)
			{
				Audio.PostEvent("Mute_Voices");
			}
		}

		private void RestoreAllSound()
		{
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayMusic)
			{
				Audio.PostEvent("Unmute_Music");
			}
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlaySound)
			{
				Audio.PostEvent("Unmute_Sound");
			}
			if (BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayVoices)
			{
				Audio.PostEvent("Unmute_Voices");
			}
		}
	}
}
