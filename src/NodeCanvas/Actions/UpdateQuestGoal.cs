/*
 * Optionally flags the HUD pause button with a notification, stores a new quest goal one-liner key
 * when one is given, and succeeds.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using BELTENIX;

namespace NodeCanvas.Actions
{
	[Name("Update Quest Goal")]
	[Description("Update the quest goal one-liner.")]
	[Category("BELTENIX - Quests")]
	public class UpdateQuestGoal : ActionTask 
	{
		public BBString NewQuestGoalKey;
		public BBBool FlagPauseButton = true;

		protected override string info {
			get { return "Update Quest Goal" + (NewQuestGoalKey.value != null ? " - " + NewQuestGoalKey.value : string.Empty); }
		}

		protected override void OnExecute () {
			if ( FlagPauseButton ) {
				Gameplay.Instance.Hud.PauseButton.SetNotification();
			}
			if ( NewQuestGoalKey.value != null ) {
				// Only a null key leaves the goal unchanged; an empty string is still stored.
				Gameplay.Instance.Quests.GoalOneLinerKey = NewQuestGoalKey;
			}
			EndAction( true );
		}
	}
}
