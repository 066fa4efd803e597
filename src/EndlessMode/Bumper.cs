/*
 * A bumper that lights up and bounces balls. When a ball person hits it, it starts a 0.5 s light
 * timer, pushes the ball away from the bumper's centre and suspends the pachinko bonus roll for
 * the same time. Update shows the lit colour while the timer runs and restores the starting colour
 * afterwards.
 */
using UnityEngine;

namespace EndlessMode
{
	public class Bumper : MonoBehaviour
	{
		private float lightTime;
		private Material material;
		private Color RegularColour;
		
		private void Start()
		{
			// Renderer.material gives this renderer its own material instance, so recolouring
			// affects only this bumper.
			material = GetComponent<MeshRenderer>().material;
			RegularColour = material.color;
		}

		private void Update()
		{
			if (lightTime > 0f)
			{
				lightTime -= Time.deltaTime;
				material.color = LitColour;
			}
			else
			{
				material.color = RegularColour;
			}
		}

		private void OnCollisionEnter(Collision collision)
		{
			BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(collision);
			if ( ballPersonFromCollision != null )
			{
				lightTime = LightDuration;
				
				Vector3 direction = (collision.collider.transform.position - base.transform.position).normalized;
				
				// VelocityChange adds 10 units of speed regardless of the ball's mass.
				ballPersonFromCollision.rb.AddForce(direction * BounceFactor, ForceMode.VelocityChange);
				PachinkoBonus.instance.SuspendRoll( LightDuration );
			}
		}

		private static Color LitColour = Color.yellow;

		private const float LightDuration = 0.5f;
		
		private const float BounceFactor = 10f;
	}
}
