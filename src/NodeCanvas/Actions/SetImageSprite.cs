/*
 * Behaviour-tree action that swaps the sprite on a UI Image and can resize the Image to the
 * sprite's native size, then succeeds immediately.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
	[Description("Sets a new sprite on the given Image.")]
    [Name("Set Image Sprite")]
    public class SetImageSprite : ActionTask {

		public Image TargetImage;
        public Sprite NewSprite;

        public BBBool SetNativeSize = false;

		protected override string info
		{
			// The label drops the object name or the sprite name when either reference is unset.
			get { return ( TargetImage != null ? TargetImage.name + "." : string.Empty ) + "SetSprite" + ( NewSprite != null ? "(" + NewSprite.name + ")" : string.Empty ); }
		}

		protected override void OnExecute()
		{
            TargetImage.sprite = NewSprite;

            // This resize runs after the sprite is assigned, so the RectTransform takes the new
            // sprite's pixel dimensions rather than the old one's.
            if(SetNativeSize)
            {
                TargetImage.SetNativeSize();
            }

			EndAction(true);
		}
	}
}
