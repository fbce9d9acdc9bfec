/*
 * Tweens a transform's Z rotation to TargetAngle over Length. RotateMode.Fast takes the short way
 * round, so going from 350 to 10 degrees turns +20 rather than −340.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics/Advanced")]
	[Name("Rotate")]
	[Description("Rotate the given graphic.")]
	public class Rotate : DOTweenAction
	{
		protected override string info
		{
			get { return string.Format("Rotate to {0}", TargetAngle) + (Node != null ? " - " + Node.name : string.Empty); }
		}

		public Transform Node;
		public float TargetAngle;

		protected override Tween PrepareTween()
		{
			return Node.DORotate(new Vector3(0, 0, TargetAngle), Length, RotateMode.Fast).SetEase(Ease);
		}
	}
}
