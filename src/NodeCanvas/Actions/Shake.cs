/*
 * Shakes a transform's position for Length seconds with DOTween. The default strength of 0.1 on X
 * and Y and 0 on Z keeps the shake flat in the plane.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Shake")]
	[Category("BELTENIX - Comics/Advanced")]
	[Description("Play a shake animation on the given node.")]
	public class Shake : DOTweenAction
	{
		protected override string info
		{
			get { return "Shake" + (Node != null ? " - " + Node.name : string.Empty); }
		}

		public Transform Node;
		public BBVector ShakeStrength = new Vector3(0.1f, 0.1f, 0.0f);

		protected override Tween PrepareTween()
		{
			return Node.DOShakePosition(Length, ShakeStrength);
		}
	}
}
