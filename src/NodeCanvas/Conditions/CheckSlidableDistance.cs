/*
 * Passes when a slidable has moved at least Threshold of its maximum distance: an offset of 30 out
 * of 40 gives 0.75 and meets the default. The label truncates the percentage, so 0.755 shows as
 * 75%.
 */
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
	[Description("Returns success if the slidable is past the threshold.")]
	[Name("Check Slidable Distance")]
	[Category("BELTENIX - Comics")]
	public class CheckSlidableDistance : ConditionTask
	{
		public ComicSlidable Slidable;
		[SliderField(0, 1)]
		public BBFloat Threshold = 0.75f;

		protected override string info
		{
			get { return "Slidable Distance > " + (int)(Threshold * 100.0f) + "%"; }
		}

		protected override bool OnCheck()
		{
			return Slidable.DistanceOffset / Slidable.DistanceMax >= Threshold;
		}
	}
}
