/*
 * Tween actions that pop a CanvasGroup in or out by scaling it and fading its alpha together.
 * PopFade builds a sequence in which scale and alpha both start at ScaleInitial and run to
 * ScaleTarget, then destroys or hides the object when done. PopFadeIn and PopFadeOut only preset
 * the values, the ease and the destroy flag.
 */
using DG.Tweening;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics/Advanced")]
	[Description("Play a pop-fade animation on the given graphic.")]
	[Name("Pop-Fade")]
	public class PopFade : DOTweenAction
	{
		/// <summary>
		/// Passed to SetEase as amplitude or overshoot and as period, so they shape both elastic
		/// and back eases.
		/// </summary>
		protected const float ELASTIC_AMPLITUDE = 1.25f;
		protected const float ELASTIC_PERIOD = 0.2f;
		protected virtual float AlphaLength
		{
			get { return Length; }
		}

		protected override string info
		{
			get { return string.Format("Pop-Fade to {0}", ScaleTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public CanvasGroup CanvasGroup;
		public float ScaleInitial;
		public float ScaleTarget;

		protected override Tween PrepareTween()
		{
			CanvasGroup.gameObject.SetActive(true);

			CanvasGroup.transform.localScale = new Vector3(ScaleInitial, ScaleInitial, ScaleInitial);
			// Alpha reuses the scale values, so a pop from 0 to 1 also fades from fully
			// transparent to opaque.
			CanvasGroup.alpha = ScaleInitial;

			Sequence seq = DOTween.Sequence();
			seq.Append(CanvasGroup.transform.DOScale(new Vector3(ScaleTarget, ScaleTarget, ScaleTarget), Length).SetEase(Ease, ELASTIC_AMPLITUDE, ELASTIC_PERIOD));
			// Inserted at time 0 so the fade runs in parallel with the scale instead of after it.
			seq.Insert(0, DOTween.To(() => CanvasGroup.alpha, a => CanvasGroup.alpha = a, ScaleTarget, AlphaLength));
			return seq;
		}

		protected override void OnSequenceDone()
		{
			base.OnSequenceDone();

			if (DestroyOnDone)
				Destroy(CanvasGroup.gameObject);
			else if (ScaleTarget <= 0)
				CanvasGroup.gameObject.SetActive(false);
		}
	}

	[Name("Pop-Fade In")]
	[Category("BELTENIX - Comics")]
	[Description("Play a pop-fade-in animation on the given graphic.")]
	public class PopFadeIn : PopFade
	{
		/// <summary>
		/// A zero-length alpha tween makes the graphic opaque immediately while its scale still
		/// springs elastically from 0 to 1.
		/// </summary>
		protected override float AlphaLength
		{
			get { return 0; }
		}

		protected override string info
		{
			get { return string.Format("Pop-Fade in to {0}", ScaleTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public PopFadeIn() : base()
		{
			ScaleInitial = 0;
			ScaleTarget = 1;

			Ease = Ease.OutElastic;
		}
	}

	[Name("Pop-Fade Out")]
	[Description("Play a pop-fade-out animation on the given graphic.")]
	[Category("BELTENIX - Comics")]
	public class PopFadeOut : PopFade
	{
		protected override string info
		{
			get { return string.Format("Pop-Fade out to {0}", ScaleTarget) + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
		}

		public PopFadeOut() : base()
		{
			ScaleInitial = 1;
			ScaleTarget = 0;

			Ease = Ease.InBack;

			// After it shrinks to 0 and fades out, the graphic is destroyed rather than only
			// deactivated.
			DestroyOnDone = true;
		}
	}
}
