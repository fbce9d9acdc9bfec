/*
 * Each frame, sets this object's local Y scale from the linked slidable's travel, mapping it onto
 * ScaleMin to ScaleMax.
 */
using ParadoxNotion.Design;
using UnityEngine;

namespace BELTENIX.UI.Comics
{
	public class UpdateScaleYFromSlidable : MonoBehaviour
	{
		public ComicSlidable Slidable;
		public float ScaleMin = 0.5f;
		public float ScaleMax = 2f;

		private void Update()
		{
			Vector3 scale = transform.localScale;
			// Lerp clamps t to 0..1. With the defaults, half travel gives 0.5 + 0.5 × 1.5 = 1.25.
			scale.y = Mathf.Lerp(ScaleMin, ScaleMax, Slidable.DistanceOffset / Slidable.DistanceMax);
			transform.localScale = scale;
		}
	}
}
