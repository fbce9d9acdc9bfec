/*
 * Asks the UI stack to load the comic under ComicKey ahead of use, then ends without waiting.
 */
using NodeCanvas.Framework;
using BELTENIX;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Quests")]
	[Name("Preload Comic")]
	[Description("Preload a comic.")]
	public class PreloadComic : ActionTask 
	{
		public string ComicKey;

		protected override void OnExecute () {
			BeltenixGame.Instance.UIStack.Load( ComicKey );
			EndAction( true );
		}
	}
}
