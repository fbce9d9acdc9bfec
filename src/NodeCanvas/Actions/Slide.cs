/*
 * Moves a transform to another transform's position, with an OutSine ease by default.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Slide")]
	[Description("Play a slide animation on the given node.")]
	public class Slide : DOTweenAction
	{
		protected override string info
		{
			get { return "Slide" + (Node != null ? " - " + Node.name : string.Empty); }
		}

		public Transform Node;
		public Transform Target;

		public Slide()
			: base()
		{
			Ease = Ease.OutSine;
		}

		protected override Tween PrepareTween()
		{
			Vector3 target;
			// DOLocalMove works in parent space, so Target's world position is converted into it;
			// for a root node, world space is used directly. Target is read only once, when the
			// tween is built.
			if (Node.parent != null)
				target = Node.parent.InverseTransformPoint(Target.position);
			else
				target = Target.position;
			
			return Node.DOLocalMove(target, Length).SetEase(Ease);
		}
	}
}
