/*
 * Controls a survivor ball among zombies. In its start state it heads for the nearest hiding place
 * and toward any zombie within 20 units. It joins the white ball once that ball is standing,
 * within 15 units and in direct line of sight. While helping, it re-evaluates every 0.4 seconds.
 * It stays with the white ball if that ball is in a safe place; otherwise it returns to hiding,
 * shields the white ball, or charges the nearest zombie. Hole and wall avoidance switch on and off
 * with the state clock.
 */
using UnityEngine;

public class BallBehaviourZombieSurvivorFollower : BallBehaviour
{
	private Rigidbody rb;
	private Vector3 velocityStore;
	private float turnDirection;
	private float timeInState, runCheckWhenZero;
    private GrizzleyStates state;
	public enum GrizzleyStates
	{
        Waiting, StartWhenWhiteBallNear, HelpingWhiteBall
    }

    private Vector3 tv;

    public BallBehaviourZombieSurvivorFollower()
	{

	}


	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		rb = ballPerson.rb;
		velocityStore = new Vector3();
		turnDirection = 1;
        state = GrizzleyStates.StartWhenWhiteBallNear;
    }

	// Update is called once per frame
	public override bool Update()
	{
		// Counts down in every state; the helping checks run only when it reaches zero, and they
		// reload it.
		runCheckWhenZero-= Time.deltaTime;
		switch (state)
		{
			case GrizzleyStates.StartWhenWhiteBallNear:
                ZombieHidingPlaceController closestHidingPlace = ZombieHidingPlaceController.GetClosestHidingPlace(ballPerson.positionStore, 70);
                if (closestHidingPlace != null)
                {
                    tv = closestHidingPlace.transform.position;
                    // The target sits 5 units past the hiding place in z, and beyond 8 units away
                    // it is pulled back by 0.8 of the distance, capped at 30. At d = 20 it ends 11
                    // units below the hiding place's z.
                    tv.z += 5;
                    float d = Vector3.Distance(tv, ballPerson.GetPosition());
                    if (d > 8)
                    {
                        tv.z -= Mathf.Min(30, d * 0.8f);
                        ballPerson.SetWalkTowards(tv, 40, 0.5f);
                    }
                }
                
                BallBehaviourZombie closestZombie = BallBehaviourZombie.GetClosestZombie(ballPerson.GetPosition(), 20);
                
                if (closestZombie != null)
                {
                    // Requested after the hiding-place walk in the same frame, so with a zombie
                    // within 20 units this is the last walk request.
                    ballPerson.SetWalkTowards(closestZombie.ballPerson.rb.transform, 40, 0.5f, true);
                }

                if (timeInState > 1 && BallPerson.WhiteBall1.isStanding() && ballPerson.currentDistanceSqToNearestWhiteBall < 225 && (ballPerson.HasDirectLineOfSightTo(BallPerson.WhiteBall1))  )
				{
					SetState(GrizzleyStates.HelpingWhiteBall);
					timeInState = 2;
				}
				break;
			case GrizzleyStates.HelpingWhiteBall:
                float catchDistanceSqd = 2500;

				if (!BallPerson.WhiteBall1.isStanding())
				{
                    // No break follows, so the throttled checks below may still run this frame.
                    SetState(GrizzleyStates.StartWhenWhiteBallNear);
                }


                if (runCheckWhenZero <= 0)
                {
                    runCheckWhenZero = 0.4f;

					if (BallBehaviourZombie.ballsInSafePlace != null && BallBehaviourZombie.ballsInSafePlace.Contains(BallPerson.WhiteBall1))
					{
						// Inside a safe place the follower stays within 10 units (100 squared)
						// instead of the default 50.
						catchDistanceSqd = 100;

						if (ballPerson.currentDistanceSqToNearestWhiteBall > catchDistanceSqd)
						{
							ballPerson.SetWalkTowards(BallPerson.WhiteBall1.rb.transform, 40, 0.5f);
						}


					}
					else
					{
						BallBehaviourZombie closestZombieDefense = BallBehaviourZombie.GetClosestZombie(ballPerson.GetPosition(), 20);

						if (closestZombieDefense != null)
						{
							// The search radius is half the distance to the white ball: at 40
							// units away it searches 20.
							closestHidingPlace = ZombieHidingPlaceController.GetClosestHidingPlace(ballPerson.GetPosition(), Mathf.Sqrt(ballPerson.currentDistanceSqToNearestWhiteBall) * 0.5f);


							if (ballPerson.currentDistanceSqToNearestWhiteBall < 2500 )
							{
								if (BallBehaviourZombie.ballsInSafePlace == null || !BallBehaviourZombie.ballsInSafePlace.Contains(BallPerson.WhiteBall1))
								{
									if (closestHidingPlace != null)
									{
										// Returning to the start state sends the follower back
										// toward the hiding place; break leaves the switch.
										SetState(GrizzleyStates.StartWhenWhiteBallNear);
										break;
									}
									else
									{

										BallPerson.BlackBall.playFaceAnimation("Scream");

										tv = BallPerson.WhiteBall1.GetPosition() - closestZombieDefense.ballPerson.GetPosition();
										// Aims 10 units past the white ball on the side away from
										// the zombie, and rechecks after 0.1 seconds instead of
										// 0.4.
										ballPerson.SetWalkTowards(BallPerson.WhiteBall1.GetPosition() + tv.normalized * 10, 40, 0.2f);
										runCheckWhenZero = 0.1f;

										break;
									}
								}
							}

							// Reached only when the white ball is at least 50 units away, since
							// both branches above break.
							ballPerson.SetWalkTowards(closestZombieDefense.ballPerson.rb.transform, 40, 0.5f, true);
						}
						else
						{
							// With no zombie within 20 units, the black ball's face returns to
							// idle and the follower closes to within 50 units of the white ball.
							BallPerson.BlackBall.playFaceAnimation(KEY.Idle, false);
							if (ballPerson.currentDistanceSqToNearestWhiteBall > catchDistanceSqd)
							{
								ballPerson.SetWalkTowards(BallPerson.WhiteBall1.rb.transform, 40, 1);
							}

						}
					}

					
                }
                break;
		}

        // Both avoidance flags are on while sin(timeInState) is positive, about 3.14 seconds on,
        // then 3.14 off.
        ballPerson.autoAvoidHoles = ballPerson.autoAvoidWalls = Mathf.Sin(timeInState) > 0;
     

		timeInState += Time.deltaTime;

        return false;
	}


	public void SetState(GrizzleyStates s)
	{
        switch (s)
        {
            case GrizzleyStates.HelpingWhiteBall:
                ballPerson.rb.isKinematic = false;
                break;
        }
		timeInState = 0;
		state = s;
    }

	public override bool notifyBallAnimationEvent(int animationID)
    {
        if (animationID == 1) SetState(GrizzleyStates.HelpingWhiteBall);
        return false;
    }

	private void dispose()
	{
		return;
	}


	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
        if (_ballPerson == ballPerson)
        {
            SetState(GrizzleyStates.HelpingWhiteBall);
        }
        return false;
	}


	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		if (_ballPerson == ballPerson)
		{
		}
        return false;
	}


	public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
	{
		if (_ballPerson2 == ballPerson.gameObject)
		{
			turnDirection *= -1;
		}
        return false;
	}


    

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
