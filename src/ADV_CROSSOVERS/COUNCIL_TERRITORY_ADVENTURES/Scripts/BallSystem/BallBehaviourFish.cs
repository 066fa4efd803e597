/*
 * Moves a fish ball in one of two modes. While autoSetInPond is on, Update keeps inPond equal to x
 * > 500 by calling SetIsInPond at each change. Out of the pond, the fish flops on the table with
 * timed hops. In the pond, it steers by a smoothed sum of pushes and pulls from the pond edge, the
 * attractor transforms and the other pond fish. The static fishBalls list, filled in Awake and
 * emptied in OnDestroy, lets every fish see the others for the separation step.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs;
using TMPro;

public class BallBehaviourFish : BallBehaviour
{


	private Rigidbody rb;
	public static List<BallBehaviourFish> fishBalls = null;

	private Vector3 velocityStore ;
	private float turnDirection;
	private float runSpeed;
	private bool inPond;
	private Vector3 force;
	private int smallJumpCount = 0;
	float jumpTimer = 0.0f;
	float jumpPhase = 0.0f;
	bool jumping = false;

	float runSpeedFluctiationSpeed = 1.0f;
	float runSpeedFluctiationAmount = 1.0f;

	/// <summary>
	/// This is the x of the point the pond fish are pulled toward; the matching z is 0.
	/// </summary>
	float pondPosition = 753.23f;
	public BallBehaviourFish()
	{

	}


	public bool autoSetInPond = true;
    float floorPositionY = -2.5f;
    public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		autoSetInPond = true;
		rb = ballPerson.rb;
		velocityStore = new Vector3();
		turnDirection = 1.0f;
		runSpeed = 17.0f;
		if (fishBalls == null)
		{
			fishBalls = new List<BallBehaviourFish>();
		}

		fishBalls.Add(this);
		// Update compares inPond against x > 500, so when autoSetInPond is on, the first Update
		// calls SetIsInPond if this starting value disagrees.
		inPond = rb.transform.position.x < 500;
		
		force = Vector3.zero;
	}

	public override void OnDestroy()
	{
		fishBalls.Remove(this);
	}

	public override void Start()
	{
		if (!inPond)
		{
			ballPerson.HoldRoll = false;
			ballPerson.ignoreFocus = true;
		}
	}

	/// <summary>
	/// Out of the pond, the fish is forced to roll, knocked over and held rolling with zero walk
	/// speed. In the pond, the roll is released and focus is ignored.
	/// </summary>
	public void SetIsInPond(bool val)
    {
		inPond = val;
		ballPerson.faceManager.forceRoll = !inPond;
		if(!inPond)
		{
			ballPerson.attemptKnockOver(0f,true);
			ballPerson.HoldRoll = true;
			ballPerson.currentWalkSpeed = 0f;
		}
        else
        {
			ballPerson.HoldRoll = false;
			ballPerson.ignoreFocus = true;
		}
    }

    public override bool Update()
	{
		// SetIsInPond runs only on a mismatch, so it fires once per crossing of x 500 rather than
		// every frame.
		if (inPond != rb.transform.position.x > 500 && autoSetInPond)
        {
			SetIsInPond(!inPond);
		}

		if (!inPond)
		{
			if (ballPerson.isOnTable())
			{
				if (jumping)
				{
					// jumpPhase grows by 3 per second, so the sine hop, up to 5 units high, lasts
					// about a third of a second.
					jumpPhase += Time.deltaTime * 3f;
					ballPerson.ExtraSpriteContainerOffsetTarget.y = Mathf.Sin(jumpPhase * Mathf.PI) * 5f;


					if (jumpPhase > 1f)
					{
						jumping = false;
						ballPerson.faceManager.extraMovementSinceLastUpdate = Vector3.zero;

					}
				}
				else
				{
					ballPerson.faceManager.extraMovementSinceLastUpdate = Vector3.zero;
				}
				jumpTimer -= Time.deltaTime;
				// smallJumpCount goes 1, 2, 3, giving three small sprite hops 1.25 s apart. On the
				// fourth count, an upward physics force is applied, the next hop is 1.2 s away,
				// and the count resets.
				if (jumpTimer < 0f)
				{
					smallJumpCount++;
					if (smallJumpCount > 3f)
					{

						ballPerson.PlaySound("BALL_BOUNCE_FISH_LARGE", true);
						jumpTimer = 1.2f;

						smallJumpCount = 0;

						rb.AddForce(0f,3000,0);
						ballPerson.faceManager.extraMovementSinceLastUpdate.x = Random.Range(-0.5f, 0.5f);
						ballPerson.faceManager.extraMovementSinceLastUpdate.z = Random.Range(-0.3f, 0.3f);

					}
					else
					{
						ballPerson.PlaySound("BALL_BOUNCE_FISH", true);
						jumping = true;
						jumpTimer = 1.25f;
						jumpPhase = 0.0f;

						ballPerson.faceManager.extraMovementSinceLastUpdate.x = Random.Range(-0.5f, 0.5f);
						ballPerson.faceManager.extraMovementSinceLastUpdate.z = Random.Range(-0.3f, 0.3f);
					}
				}


			}

		}
		else
		{
			if (ballPerson.isStanding())
			{
				ballPerson.lookInTravelDirection = true;
				ballPerson.currentWalkSpeed = 15f;
				Vector3 awayVector = Vector3.zero;
				Vector3 ballToCenter = Vector3.zero;
				// This factor swings between 0.5 and 1.5 over about 63 s and scales the squared
				// distances below. The 100-unit reach therefore ranges from about 82 units to
				// about 141 units.
				float timeVariation = 1 - Mathf.Sin(Time.timeSinceLevelLoad * 0.1f)*0.5f;
				// Above the floor, the closest point on the table cut-out is found relative to
				// pondInner. Within 50 units of it (dist is compared with 50 squared), the fish is
				// pushed away from it by up to 1000, fading to nothing at 50.
				if (rb.transform.position.y > floorPositionY && ForestPondLowerController.instance != null)
				{
                    float newX = 0;
					float newY = 0;
					float dist = RugsUtilities.getClosestPointOnVectorPoly(ref TableManager.instance.tablePoly.cutOutPositions, rb.transform.position.x - ForestPondLowerController.instance.pondInner.transform.position.x, rb.transform.position.z- ForestPondLowerController.instance.pondInner.transform.position.z, ref newX, ref newY);

					ballToCenter = rb.transform.position;
                    ballToCenter.y = 0;
					ballToCenter.x -= newX;
					ballToCenter.x -= pondPosition;
					ballToCenter.z -= newY;


					float circleProximity = 50f;
					if (dist < circleProximity* circleProximity)
					{
					float outsideProximityMod = 1 - (RugsUtilities.Vector3MagnitudeXZ(ballToCenter) / circleProximity);

					ballToCenter.Normalize();
					awayVector += ballToCenter * outsideProximityMod * 1000f;
					}
				}
				else if (rb.velocity.y < 10)
				{
					ballToCenter = rb.transform.position;
					if (ForestPondLowerController.instance !=null)
                    {
						ballToCenter = ballToCenter - ForestPondLowerController.instance.pondInner.transform.position;
					}
					
					awayVector -= ballToCenter*100f;
				}

				if (ForestPondLowerController.instance != null)
                {
					for (int i = 0; i < ForestPondLowerController.instance.attractToThese.Length; i++)
					{
						Transform attractTransform = ForestPondLowerController.instance.attractToThese[i];
						ballToCenter = rb.transform.position - attractTransform.position;
						if (ballToCenter.sqrMagnitude * timeVariation < 10000)
						{
							// At distance d, this adds (1 - d/100) * 600 toward the attractor. For
							// example, d = 50 gives a pull of 300.
							awayVector -= (ballToCenter.normalized - ballToCenter / 100f) * 600;
						}
					}
				}

				
				for (int i = 0; i < fishBalls.Count; i++)
				{
					BallBehaviourFish otherFish = fishBalls[i];
					if (otherFish != this && otherFish.inPond)
					{
						ballToCenter =  rb.transform.position - otherFish.ballPerson.rb.transform.position;
						if (ballToCenter.sqrMagnitude * timeVariation < (10000))
						{
							// At distance d, this adds (1 - d/50) * 1000 away from the other fish.
							// So d = 25 pushes away by 500, and d = 75 pulls closer by 500.
							awayVector += (ballToCenter.normalized - ballToCenter / 50f) * 1000f*(1-Mathf.Sin(Time.deltaTime*0.1f)*0.75f);
						}
					}
				}

				// A linear pull toward (pondPosition, 0) on XZ keeps the fish near the pond
				// centre.
				awayVector.x -= (rb.transform.position.x - pondPosition);
				awayVector.z -= rb.transform.position.z;

				// smoothed movement
				force *= 0.95f;
				// Because force decays by 0.95 each frame, a steady input a settles at 20a.
				force += awayVector;
				awayVector += rb.velocity * 0.95f;
                
				awayVector.y = rb.velocity.y;

				if (ballPerson.isStanding())
				{
					// The fish steers only when the smoothed force is longer than 10. The heading
					// is the XZ angle minus 90 degrees, in radians, and the speed is 17 plus or
					// minus 1 on a sine.
					if (force.sqrMagnitude > 100)
					{
						ballPerson.targetWalkAngle = (RugsUtilities.getAngleXZ(force) - 90f)*Mathf.Deg2Rad;
						ballPerson.currentWalkSpeed = runSpeed + Mathf.Sin(Time.timeSinceLevelLoad*runSpeedFluctiationSpeed) * runSpeedFluctiationAmount;
					}
				}
				else
				{
					ballPerson.currentWalkSpeed = 0;
					force = Vector3.zero;
				}
			}


		}

		return false;
	}

	void dispose()
	{

	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		// The knocked-off-feet sound plays only when this fish and the other ball are both down.
		if (_ballPerson == ballPerson && !ballPerson.isStanding() && !_ballPerson2.isStanding())
		{
			ballPerson.TriggerAudio(BallAudioManager.AudioEventType.BallKnockedOffFeet);
		}
		return false;
	}


	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == ballPerson)
		{
			turnDirection = 1.0f;
		}
		return false;
			
	}

	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		return false;
	}

	public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
	{
		if (_ballPerson2 == ballPerson.gameObject)
		{
			// A white-ball hit flips turnDirection, and notifyBallComingToRest sets it back to 1.
			turnDirection *= -1;
		}
		return false;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}
}
