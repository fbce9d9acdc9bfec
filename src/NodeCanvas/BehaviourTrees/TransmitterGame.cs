/*
 * Condition that passes once two slider-driven waves line up. The position wave's Y must be within
 * PositionTolerance of 0, and the scale wave's Y scale within ScaleTolerance of 1. On success it
 * freezes both waves at the exact target and shows the success text.
 */
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.BehaviourTrees 
{
    [Category("BELTENIX - Comics")]
	[Name("TransmitterGame")]
	[Description("Transmitter minigame which returns success once the give waves overlap (scale and position).")]
	public class TransmitterGame : ConditionTask
	{
		public UpdatePositionYFromSlidable PositionWave;
		public UpdateScaleYFromSlidable ScaleWave;
		public Text SuccessText;

        public BBFloat PositionTolerance = 5f;
        public BBFloat ScaleTolerance = 0.1f;

        protected override bool OnCheck()
        {
            // Both measures are distances from the target, 0 for position and 1 for scale. A Y of
            // 3 with a scale of 1.05 gives 3 and 0.05, which pass the defaults of 5 and 0.1.
            float currPosMeasure = Mathf.Abs(PositionWave.transform.localPosition.y);
			float currScaleMeasure = Mathf.Abs(ScaleWave.transform.localScale.y - 1f);

			// Check if they're within tolerance. And if so start the process of transmitting
			if (currPosMeasure < PositionTolerance.value && currScaleMeasure < ScaleTolerance.value) {
				// The per-frame updaters are disabled before snapping, so they cannot overwrite
				// the snapped values on the next frame.
				PositionWave.enabled = false;
				ScaleWave.enabled = false;
				PositionWave.transform.localPosition = new Vector3(PositionWave.transform.localPosition.x, 0f, PositionWave.transform.localPosition.z);
				ScaleWave.transform.localScale = new Vector3(ScaleWave.transform.localScale.x, 1f, ScaleWave.transform.localScale.z);
				SuccessText.gameObject.SetActive(true);
                // Once snapped to exactly 0 and 1, later checks keep returning true.
                return true;
			}

            return false;
        }
    }
}
