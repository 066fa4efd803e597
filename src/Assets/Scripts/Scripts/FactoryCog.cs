/*
 * Spins a cog and carries nearby ball people with it. FlipStopStart can reverse it with a timed
 * slow-down. FixedUpdate moves each ball person and turns the cog by the same Speed-based step, so
 * Speed's sign sets the direction. The coroutine ramps Speed through zero to its negation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

[SelectionBase]
public class FactoryCog : MonoBehaviour 
{
	public float Speed = 5F;
	public float Size = 20F;
	private float SizeSquared;
	public SpriteRenderer CogSprite;
	private bool isFlipping;
	private bool currentDirectionFlipped;
	private bool targetDirectionFlipped;
	private float originalSpeed;
	public ParticleSystem SmokeParticles;
	public SphereCollider SphereCollider;
	private AudioSource audioSource;

	void OnValidate()
	{
		// Makes the sprite's world width twice Size. For example, a 256-pixel sprite at 100 pixels
		// per unit is 2.56 units wide, so Size 20 gives a scale of 40/2.56 = 15.625.
		CogSprite.transform.localScale = Vector3.one * (1f / (CogSprite.sprite.rect.width / 
			CogSprite.sprite.pixelsPerUnit)) * (Size * 2) ;

		if(SphereCollider !=null)
		{
			SphereCollider.radius = Size;
		}
	}

	void Start () 
	{
		audioSource = gameObject.AddComponent<AudioSource>();
	}
	

	void FixedUpdate () 
	{
		float moveDist = Speed * Time.deltaTime;
		this.SizeSquared = this.Size * this.Size;
		for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++) 
		{
			BallPerson item = BallManager.Instance.ballPersonList [i];
			// Only ball people within Size on the XZ plane are moved.
			if (RugsUtilities.Vector3XZSqrDistance (item.positionStore, this.transform.position) < this.SizeSquared && item.isOnTable () && !item.isOverHole ()) 
			{
				Vector3 pos = item.GetPosition ();
				Vector3 displace = item.GetPosition () - this.transform.position;
				RugsUtilities.GetProjectedPoint2D (displace.x, displace.z, -moveDist, ref displace);
				displace += this.transform.position;
				displace.y = item.GetY ();
				item.PlatformMoveTo(displace);
			}
		}
		// moveDist is in radians, and 57.29578 converts it to degrees.
		this.transform.localRotation *= Quaternion.AngleAxis (moveDist * 57.29578f, Vector3.up);
	}

	public void FlipStopStart()
	{
		// Two presses leave target false once current becomes true, so the loop reverses again and
		// ends in the first direction.
		if (this.isFlipping) 
		{
			this.targetDirectionFlipped = !this.targetDirectionFlipped;
		} 
		else 
		{
			StartCoroutine(FlipStopStartCoroutine());
		}
	}
	
	IEnumerator FlipStopStartCoroutine()
	{
		isFlipping = true;
		
		targetDirectionFlipped = !targetDirectionFlipped;
		
		while(targetDirectionFlipped != currentDirectionFlipped)
		{
			SFXController.Play("FACTORY _MACHINERY_CHANGE_DIRECTION", audioSource);
			originalSpeed = Speed;
			SmokeParticles.Play();
			
			float t = 2;
			
			while(t>0)
			{
				t -= Time.deltaTime;
				
				// Mathf.Lerp clamps, so Speed still ends at exactly 0.
				Speed = Mathf.Lerp(originalSpeed, 0, 1-(t/2));
				
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(1);
			
			SmokeParticles.Play();
			
			t = 2;
			
			while(t>0)
			{
				t -= Time.deltaTime;
				
				Speed = Mathf.Lerp(0, -originalSpeed, 1-(t/2));
				
				yield return new WaitForEndOfFrame();
			}	
			
			currentDirectionFlipped = !currentDirectionFlipped;
		}
		
		isFlipping = false;
	}
}
