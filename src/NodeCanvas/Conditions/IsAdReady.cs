/*
 * Condition that passes when the ad service reports an ad ready to play.
 */
using NodeCanvas.BehaviourTrees;
using BELTENIX;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
	[Name("Is Ad Ready")]
	[Category("FreeWheel")]
	[Description("Checks if an ad is ready to be displayed")]
	public class IsAdReady : ConditionTask 
	{
		protected override bool OnCheck()
		{
			return FreeWheel.IsReadyToPlayAds ();
		}
	}
}
