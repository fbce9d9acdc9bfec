/*
 * Condition that passes once a scrolled, zoomable map sits near a target offset and zoom. OnInit
 * caches the ScrollRect content and the first Zoomable under it, inactive ones included, so at
 * least one must exist. Each OnCheck compares both against strict tolerances. On a match it locks
 * the controls and swaps in the success background and text.
 */
using BELTENIX.UI;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.BehaviourTrees
{
	[Name("MapGame")]
	[Category("BELTENIX - Comics")]
	[Description("Map minigame which returns success once the ScrollRect is at the right position, and the child Zoomable is at the right zoom level.")]
	public class MapGame : ConditionTask
	{
		public ScrollRect ScrollRect;
		public BBVector2 TargetScrollRectPosition = Vector2.zero;
		public BBFloat PositionTolerance = 10.0f;

		public BBFloat TargetZoomableZoom = 1;
		public BBFloat ZoomTolerance = 0.025f;

		public Text RunningText;
		public Text SuccessText;
		public Sprite SuccessBackground;

		private RectTransform scrollRectContent;
		private Zoomable zoomable;

		protected override string OnInit()
		{
			scrollRectContent = ScrollRect.content;
			zoomable = ScrollRect.GetComponentsInChildren<Zoomable>(true)[0];

			return base.OnInit();
		}

		protected override bool OnCheck()
		{
			var posDiff = scrollRectContent.anchoredPosition - TargetScrollRectPosition;
			var zoomDiff = zoomable.CurrentZoom - TargetZoomableZoom;

			// With target (0, 0) and content at (6, 8), the distance is exactly 10, which is not
			// below the default tolerance of 10, so the check fails.
			if (posDiff.magnitude < PositionTolerance && Mathf.Abs(zoomDiff) < ZoomTolerance)
			{
				ScrollRect.enabled = false;
				zoomable.enabled = false;
				zoomable.GetComponent<Image>().sprite = SuccessBackground;
				RunningText.gameObject.SetActive(false);
				SuccessText.gameObject.SetActive(true);
				return true;
			}

			return false;
		}
	}
}
