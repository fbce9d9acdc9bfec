/*
 * Behaviour-tree action that tells a ComicMovable to show or hide itself, then succeeds
 * immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
    [Category("BELTENIX - Comics")]
    [Description("Show or Hide a given ComicMovable.")]
    [Name("Update Comic Movable")]
    public class UpdateComicMovable : ActionTask {


		public BELTENIX.UI.Comics.ComicMovable Movable;
        public enum Mode
        {
            Show,
            Hide,
        }
        public Mode EffectMode;


		protected override string info
		{
			// The label reads like a call, for example "Panel.Show()".
			get { return ( Movable != null ? Movable.name + "." : string.Empty ) + EffectMode.ToString() + "()"; }
		}

		protected override void OnExecute()
		{
            // Every mode other than Show, which here means Hide, falls to the default branch.
            switch(EffectMode)
            {
                case Mode.Show:
                    Movable.Show();
                    break;

                default:
                    Movable.Hide();
                    break;
            }
			EndAction(true);
		}
	}
}
