/*
 * Pauses the game with the chosen flags and may add one comic item to the quest-keep inventory, or
 * to the permanent one when there is none. It then pushes the comic UI with NextDoorNode as the
 * argument and stays running until the comic pops.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.UI;
using BELTENIX.Items.Pickups;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Play Comic")]
	[Description("Play a comic.")]
	[Category("BELTENIX - Quests")]
	public class PlayComic : ActionTask
	{
		public string ComicKey;
		[ItemID(typeof(Item))]
		public BELTENIX.UnityGuid ComicItemID;
		public DoorNode NextDoorNode;
		public PauseFlags PauseFlags = PauseFlags.Comic;


		protected override void OnExecute () {
			// Pause the game when we start, and unpause when the comic is done.
			PauseStack.Instance.Pause(PauseFlags);
			if ( ComicItemID.IsValid() ) {
				var inventory = Gameplay.Instance.GetInventory( InventoryType.QuestKeep );
				if ( inventory == null ) {
					inventory = Gameplay.Instance.GetInventory( InventoryType.Permanent );
				}

				inventory[ComicItemID]++;
			}

			BeltenixGame.Instance.UIStack.Push( ComicKey, o => OnComicPopped(o), callOnPop: true, pushArg: NextDoorNode );
		}

		void OnComicPopped ( object o ) {
			// Resumes the pause taken in OnExecute before the action reports success.
			PauseStack.Instance.Resume();

			EndAction(true);
		}
	}
}
