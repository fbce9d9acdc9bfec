/*
 * Graph action that asks the assigned Comic to unload its background scene when a NextDoorNode is
 * set; it succeeds at once either way.
 */
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
	[Name("Scene Unload")]
	[Category("BELTENIX - Comics")]
	[Description("Unload the background scene")]
	public class ComicSceneUnload : ActionTask
	{
		public Comic Comic;

		protected override void OnExecute()
		{
			if (Comic != null && Comic.NextDoorNode != null)
				Comic.OnComicSceneUnload();

			EndAction(true);
		}
	}
}
