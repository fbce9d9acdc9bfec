using System;
using UnityEngine;

namespace BELTENIX.Interactables
{
	/// <summary>
	/// Raises this object's trigger messages as events, so another component can listen to a
	/// child trigger.
	/// </summary>
	public class Collider2DEventForwarder : MonoBehaviour
	{
		public event Action<Collider2D> TriggerEntered;
		public event Action<Collider2D> TriggerExited;

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (TriggerEntered != null)
				TriggerEntered(other);
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (TriggerExited != null)
				TriggerExited(other);
		}
	}
}
