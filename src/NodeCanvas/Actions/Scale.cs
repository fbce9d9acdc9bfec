/*
 * Snaps a transform to a uniform ScaleInitial, discarding its earlier scale, and tweens it to
 * ScaleTarget over Length with the configured ease. With the defaults it grows from 0 to normal
 * size 1.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics/Advanced")]
	[Name("Scale")]
	[Description("Play a scale animation on the given graphic.")]
	public class Scale : DOTweenAction
	{
		protected override string info
		{
			get { return string.Format("Scale to {0}", ScaleTarget) + (Node != null ? " - " + Node.name : string.Empty); }
		}

		public Transform Node;
		public float ScaleInitial;
		public float ScaleTarget = 1.0f;

		protected override Tween PrepareTween()
		{
			Node.localScale = new Vector3(ScaleInitial, ScaleInitial, ScaleInitial);
			return Node.DOScale(new Vector3(ScaleTarget, ScaleTarget, ScaleTarget), Length).SetEase(Ease);
		}
	}
}
