/*
 * Each frame, sets this object's local Y position from how far the linked slidable has moved,
 * mapping its travel onto PositionYMin to PositionYMax.
 */
using ParadoxNotion.Design;
using UnityEngine;

namespace BELTENIX.UI.Comics
{
	public class UpdatePositionYFromSlidable : MonoBehaviour
	{
		public ComicSlidable Slidable;
		public float PositionYMin = -100f;
		public float PositionYMax = 150f;

		private void Update()
		{
			Vector3 position = transform.localPosition;
			// The ratio DistanceOffset / DistanceMax is Lerp's t, and Lerp clamps it to 0..1. With
			// the defaults, an offset of 5 of 10 gives -100 + 0.5 × 250 = 25.
			position.y = Mathf.Lerp(PositionYMin, PositionYMax, Slidable.DistanceOffset / Slidable.DistanceMax);
			transform.localPosition = position;
		}
	}
}
