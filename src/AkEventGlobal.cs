/*
 * Posts the event on BeltenixGame's object instead of the given one.
 */
using UnityEngine;

public class AkEventGlobal : AkEvent 
{
	public override void HandleEvent(GameObject in_gameObject)
	{
		useOtherObject = true;

		base.HandleEvent(BELTENIX.BeltenixGame.Instance.gameObject);

		useOtherObject = false;
	}
}
