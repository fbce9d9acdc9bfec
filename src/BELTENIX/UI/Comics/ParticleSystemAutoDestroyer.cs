/*
 * Destroys its GameObject once the attached ParticleSystem is no longer alive; without a
 * ParticleSystem it stays.
 */
using UnityEngine;

namespace BELTENIX.UI.Comics
{
	public class ParticleSystemAutoDestroyer : MonoBehaviour
	{
		ParticleSystem ps;

		void Awake()
		{
			ps = GetComponent<ParticleSystem>();
		}

		void Update()
		{
			if (ps != null && !ps.IsAlive())
			{
				Destroy(gameObject);
			}
		}
	}
}
