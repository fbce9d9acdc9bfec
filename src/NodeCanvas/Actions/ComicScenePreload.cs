/*
 * Graph action that asks the assigned Comic to preload the next scene, but only when it has a
 * NextDoorNode, then succeeds at once either way.
 */
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics")]
	[Description("Preload the next scene in the background")]
	[Name("Preload Next Scene")]
	public class ComicScenePreload : ActionTask
	{
		public Comic Comic;

		protected override void OnExecute()
		{
			if (Comic != null && Comic.NextDoorNode != null)
				Comic.OnComicScenePreload();

			EndAction(true);
		}
	}
}
