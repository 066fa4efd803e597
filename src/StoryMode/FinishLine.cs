/*
 * Plays every particle system found under this object whenever a collider that resolves to a ball
 * person enters its trigger; other colliders are ignored.
 */
using UnityEngine;

namespace EndlessMode
{
	public class FinishLine : MonoBehaviour
	{
		private ParticleSystem[] particles;

		private void Awake()
		{
			particles = GetComponentsInChildren<ParticleSystem>();
		}

		private void OnTriggerEnter(Collider collider)
		{
			BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(collider);
			if (ballPerson != null)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					ParticleSystem particle = particles[i];
					particle.Play();
				}
			}
		}
	}
}
