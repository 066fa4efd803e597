/*
 * Plays a hit sound and pushes away any ball person that collides with this object.
 */
using Rugs;
using UnityEngine;

public class HeavyCollider : MonoBehaviour
{
	public string HitSound = "BALL_HIT_BY_WRECKING_BALL";

	void Start()
	{
	
	}
	
	void Update()
	{
	
	}

	void OnCollisionEnter(Collision col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

		if (bp != null)
		{
			Rugs.SFXController.Play(HitSound, bp.audioSource);
			// Force 3000 pushes outward from this object's centre, with a radius of 20.
			bp.rb.AddExplosionForce(3000, transform.position, 20);
		}
	}
}
