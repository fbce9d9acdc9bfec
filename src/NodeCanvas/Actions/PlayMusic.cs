/*
 * Plays music for EventKey, or logs a warning when the key is null or empty, and succeeds either
 * way so the graph moves on.
 */
namespace NodeCanvas.Actions {
    using NodeCanvas.Conditions;
    using NodeCanvas.Framework;
    using UnityEngine;

    [Name("Play Music")]
    [Category("BELTENIX - Wwise")]
    [Description("Play music.")]
    public class PlayMusic: ActionTask
    {
        public string EventKey;

        protected override string info {
            get { return "Play Music" + (EventKey != null ? " - " + EventKey : string.Empty); }
        }

        protected override void OnExecute()
        {
            if (string.IsNullOrEmpty(EventKey))
            {
                Debug.LogWarning("Invalid sound event key.");
            }
            else
            {
                Audio.PlayMusic(EventKey);
            }
            EndAction(true);
        }
    }
}
