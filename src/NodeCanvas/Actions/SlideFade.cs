/*
 * Slides a CanvasGroup along a direction while fading its alpha. PrepareTween activates the object
 * and computes start and end points as offsets from its current local position along Angle. It
 * snaps the object to the start and its alpha to AlphaInitial, then runs the move and the fade
 * together. When done, the object is destroyed, or deactivated if it faded to 0. SlideFadeIn and
 * SlideFadeOut only preset these values.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Slide-Fade")]
	[Description("Play a slide-fade animation on the given node.")]
	[Category("BELTENIX - Comics/Advanced")]
	public class SlideFade : DOTweenAction
	{
		protected override string info
		{
			get { return string.Format("Slide-Fade to {0}", AlphaTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public CanvasGroup CanvasGroup;
		public float DistanceInitial;
		public float DistanceTarget;
		public float Angle;
		public float AlphaInitial;
		public float AlphaTarget;

		protected override Tween PrepareTween()
		{
			CanvasGroup.gameObject.SetActive(true);

			// Angle is in degrees, with 0 pointing along local +X and 90 along local +Y.
			var radians = (Angle / 180.0f) * Mathf.PI;
			// The position is read as a Vector2 and written back as one, so its local Z becomes 0.
			Vector2 pos = CanvasGroup.transform.localPosition;
			Vector2 initial = pos + DistanceInitial * new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)).normalized;
			Vector2 target = pos + DistanceTarget * new Vector2(Mathf.Cos(radians), Mathf.Sin(radians)).normalized;
			CanvasGroup.transform.localPosition = initial;
			CanvasGroup.alpha = AlphaInitial;

			Sequence seq = DOTween.Sequence();
			seq.Append(CanvasGroup.transform.DOLocalMove(target, Length).SetEase(Ease));
			seq.Insert(0, DOTween.To(() => CanvasGroup.alpha, a => CanvasGroup.alpha = a,AlphaTarget, Length));
			return seq;
		}

		protected override void OnSequenceDone()
		{
			base.OnSequenceDone();

			if (DestroyOnDone)
				Destroy(CanvasGroup.gameObject);
			else if (AlphaTarget <= 0)
				CanvasGroup.gameObject.SetActive(false);
		}
	}

	[Name("Slide-Fade In")]
	[Category("BELTENIX - Comics")]
	[Description("Play a slide-fade-in animation on the given graphic.")]
	public class SlideFadeIn : SlideFade
	{
		protected override string info
		{
			get { return string.Format("Slide-Fade in to {0}", AlphaTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public SlideFadeIn() : base()
		{
			AlphaInitial = 0;
			AlphaTarget = 1;
			// Starts 100 units to the right of its resting place and slides back to it while
			// fading from 0 to 1.
			DistanceInitial = 100;
			DistanceTarget = 0;
			Angle = 0;

			Ease = Ease.OutSine;
		}
	}

	[Name("Slide-Fade Out")]
	[Category("BELTENIX - Comics")]
	[Description("Play a slide-fade-out animation on the given graphic.")]
	public class SlideFadeOut : SlideFade
	{
		protected override string info
		{
			get { return string.Format("Slide-Fade out to {0}", AlphaTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public SlideFadeOut() : base()
		{
			AlphaInitial = 1;
			AlphaTarget = 0;
			DistanceInitial = 0;
			// Slides 100 units to the right while fading out, then is destroyed because
			// DestroyOnDone is set.
			DistanceTarget = 100;
			Angle = 0;

			Ease = Ease.InSine;

			DestroyOnDone = true;
		}
	}
}
