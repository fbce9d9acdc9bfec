/*
 * Waits for quest progress. The action subscribes when it starts, succeeds on the first event
 * whose type and key both match the configured ones, and drops the handler in OnStop.
 */
namespace NodeCanvas.Actions {
    using BELTENIX;
    using BELTENIX.Quests;
    using NodeCanvas.Framework;

    [Category("BELTENIX - Quests")]
    [Description("Waits until a specific quest event occurs.")]
    [Name("Quest Event Listener")]
    public class QuestEventListener : ActionTask
    {
        public QuestEventType QuestEventType;
        public string Key;

        protected override string info {
            get { return string.Format("{0} {1}", QuestEventType, Key); }
        }

        protected override void OnExecute()
        {
            Gameplay.Instance.Quests.OnProgress += Quests_OnProgress;
        }

        protected override void OnStop()
        {
            Gameplay.Instance.Quests.OnProgress -= Quests_OnProgress;
        }

        private void Quests_OnProgress(object sender, QuestProgressEventArgs eventArgs)
        {
            // Events with a null argument or another type or key are ignored, and the action keeps
            // running. The key comparison is exact and case-sensitive.
            if (eventArgs != null 
                && eventArgs.QuestType == QuestEventType
                && eventArgs.Key == Key)
            {
                EndAction(true);
            }
        }
    }
}
