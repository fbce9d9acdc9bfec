/*
 * Passes while a 2D collider overlaps a transform's position. The position is mapped through
 * SceneUtil.PositionInSpace relative to the collider and back to world space before OverlapPoint
 * tests it.
 */
using BELTENIX;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
	[Category("BELTENIX - Comics")]
	[Description("Returns success as soon as the specified collider contains the specified point.")]
	[Name("Contains Point")]
	public class ContainsPoint : ConditionTask
	{
		public Collider2D Collider;
		public Transform Point;

		protected override string info
		{
			get { return "Contains Point"; }
		}

		protected override bool OnCheck()
		{
			var position = (Vector2)Collider.transform.TransformPoint(SceneUtil.PositionInSpace(Point, Collider.transform));
			return Collider.OverlapPoint(position);
		}
	}
}
