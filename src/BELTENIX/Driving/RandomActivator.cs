/*
 * Shows its GameObject with chance ShowProbability and hides it otherwise, once on Start and again
 * each time a looping piece rerolls it.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	[DisallowMultipleComponent]
	public class RandomActivator : MonoBehaviour
	{
		public float ShowProbability = .5f;

		void Start ()
		{
			RandomlyActivate();
		}

		public void RandomlyActivate()
		{
			// Random.value lies in 0 to 1 inclusive, so a probability of 1 always shows the
			// object.
			if (Random.value <= ShowProbability)
			{
				gameObject.SetActive(true);

				// Some entities like those dynamically created need to call setup
				Entity entity = GetComponent<Entity>();
				if (entity != null)
				{
					entity.Setup(string.Empty);
				}
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	}
}
