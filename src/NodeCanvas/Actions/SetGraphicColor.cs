/*
 * Behaviour-tree action that assigns NewColor to a UI Graphic and succeeds immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
	[Description("Sets a new color on the given Graphic.")]
    [Name("Set Graphic Color")]
    public class SetGraphicColor : ActionTask {

		public Graphic TargetGraphic;
        public Color NewColor;

		protected override string info
		{
			// The editor label reads like a call, for example "Title.SetColor(RGBA(...))", and
			// omits the name when no Graphic is set.
			get { return ( TargetGraphic != null ? TargetGraphic.name + "." : string.Empty ) + "SetColor(" + NewColor.ToString() + ")"; }
		}

		protected override void OnExecute()
		{
            TargetGraphic.color = NewColor;
            EndAction(true);
		}
	}
}
