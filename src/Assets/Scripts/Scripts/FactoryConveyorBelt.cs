/*
 * Carries ball people and other rigidbodies along the belt's forward axis and scrolls its texture
 * to match. Trigger enter and exit keep the list of ball people that FixedUpdate pushes each step,
 * while other bodies are moved directly as long as they stay in the trigger. FlipStopStart runs a
 * coroutine that ramps Speed to zero and then to its negated value, which reverses every movement
 * because they all read direction from Speed's sign.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class FactoryConveyorBelt : MonoBehaviour 
{
	public float Speed = 5f;
	/// <summary>
	/// Taken from the z scale so the texture repeats once per unit of length when the belt is
	/// stretched.
	/// </summary>
	private float Sections = 1;
	private Material material;
	private List<BallPerson> ballPeople = new List<BallPerson>();
	public ParticleSystem SmokeParticles;
	private float originalSpeed;
	private bool isFlipping;
	private bool currentDirectionFlipped;
	private bool targetDirectionFlipped;
	private AudioSource audioSource;

	private Vector3 movementVelocity { get { return transform.rotation * Vector3.forward * Speed; }	}
	private Vector3 movementDirection { get { return transform.rotation * Vector3.forward * Mathf.Sign(Speed); }	}

	void Awake()
	{
		originalSpeed = Speed;
	}

	void Start () 
	{
		audioSource = gameObject.AddComponent<AudioSource>();
		OnValidate();
	}
	
	void OnValidate()
	{
		Sections = transform.localScale.z;

		if(Application.isPlaying)
		{
			MeshRenderer mr = GetComponent<MeshRenderer>();
			
			if(mr==null)
				return;

			material = mr.material;
			
			if(material!=null)
				material.mainTextureScale = new Vector2 (1, Sections);
		}
	}

	void FixedUpdate () 
	{
		float moveDist = Speed * Time.deltaTime;

		Vector2 offset = material.mainTextureOffset;
		// Offset advances a tenth of the distance moved, e.g. Speed 5 over a 0.02 s step moves 0.1
		// units and 0.01 texture units.
		material.mainTextureOffset = new Vector2 (offset.x, offset.y + moveDist / 10f);

		for (int i = 0; i < ballPeople.Count; i++) 
		{
			BallPerson bp = ballPeople[i];
			
			if(bp.isOnTable())
			{
				if(bp.isStanding())
				{
					Vector3 p = bp.GetPosition();
					p += movementVelocity * Time.deltaTime;
					bp.PlatformMoveTo(p);
				}
				else
				{
					float alignment = Vector3.Dot(bp.rb.velocity.normalized, movementDirection);

					// alignment is the cosine between the ball's motion and the belt; above -0.5
					// means within 120 degrees of the belt direction.
					if(alignment > -0.5)
					{
						if(bp.rb.velocity.magnitude>=Mathf.Abs(Speed))
						{
							// Balls already at belt speed are only turned toward it, by at most
							// Speed/4 degrees per step (1.25 for Speed 5), keeping their speed;
							// slower ones blend 10% toward belt velocity.
							float maxAngle = Mathf.Abs(Speed) * 0.25f;
							Quaternion q = Quaternion.RotateTowards(Quaternion.identity, Quaternion.FromToRotation(bp.rb.velocity, movementVelocity), maxAngle);
							bp.rb.velocity = q * bp.rb.velocity;
						}
						else
						{
							bp.rb.velocity = Vector3.Lerp(bp.rb.velocity, movementVelocity, 0.1f);
						}
					}
					else
					{
						bp.rb.velocity = Vector3.Lerp(bp.rb.velocity, movementVelocity, 0.1f);
					}

					if(!bp.playerControlled)
					{
						bp.HoldRollForXSeconds(0.1f);
					}
				}
			}
		}
	}

	void OnTriggerStay(Collider collider)
	{
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
		
		if (ball == null)
		{
			collider.attachedRigidbody.MovePosition(collider.attachedRigidbody.position 
				+ movementVelocity * (Time.deltaTime));
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
		
		if (ball != null)
		{
			ballPeople.Add(ball);
		}
	}

	void OnTriggerExit(Collider collider)
	{
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);
		
		if(ball!=null)
		{
			ballPeople.Remove(ball);

			if(ball.isStandingStill)
			{
				// Maps the belt's yaw in degrees to a walk angle in radians measured from x: a
				// belt facing +z (yaw 0) gives pi/2, so a still ball walks off the end in the
				// belt's direction.
				float walkAngle = Mathf.Deg2Rad * (90f - Quaternion.LookRotation(movementDirection).eulerAngles.y);
				ball.currentWalkAngle = walkAngle;
				ball.targetWalkAngle = walkAngle;
				ball.currentWalkSpeed = 20f;
				ball.walkAngleTimeOut = 0.5f;
			}
		}
	}

	public void FlipStopStart()
	{
		// While a flip runs, only the target is toggled; the coroutine loop compares it after each
		// full reversal.
		if (isFlipping) 
		{
			targetDirectionFlipped = !targetDirectionFlipped;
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
			SFXController.Play("FACTORY2_CONVEYERBELT_CHANGEDIRECTION", audioSource);
			// Recaptured each pass, so a second reversal starts from the already negated speed.
			originalSpeed = Speed;
			SmokeParticles.Play();
			
			// t falls by 4 per second from 2, so each ramp lasts half a second as the factor 1-t/2
			// goes from 0 to 1.
			float t = 2;
			
			while(t>0)
			{
				t -= Time.deltaTime * 4;
				
				Speed = Mathf.Lerp(originalSpeed, 0, 1-(t/2));
				
				yield return new WaitForEndOfFrame();
			}

			yield return new WaitForSeconds(0.1f);
			
			SmokeParticles.Play();
			
			t = 2;
			
			while(t>0)
			{
				t -= Time.deltaTime * 4;
				
				Speed = Mathf.Lerp(0, -originalSpeed, 1-(t/2));
				
				yield return new WaitForEndOfFrame();
			}	

			currentDirectionFlipped = !currentDirectionFlipped;
		}
		
		isFlipping = false;
	}
}
