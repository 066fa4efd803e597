using Rugs;
using UnityEngine;

public class BallBehaviourWrestler : BallBehaviour {

	internal BallWrestlerState State;
	private const float ChaseDistanceSq = 2500f, GrabDistanceSq = 49f;
	private Transform GrabTransform;

	private int CURRENT_THROW_ANIM;
	private int ANIM_SUPLEX;
	private int ANIM_SIDE_THROW;

	private BallPerson suplexVictim;
	public Rigidbody otherNoneBallPersonVictim;
	
	public bool disableBallStalking;
	public bool throwSidewaysAnyBallsInCloseRange;

	private float breathDuration;

	static bool whiteBallThreasholdHit = false;
	static float whiteBallThrowThreashold;
	public int maxNumberOfThrows = -1;

	
	static int InstanceCount;
	public BallBehaviourWrestler(){}

	public override void Awake(BallPerson _ballPerson)
    {
		disableBallStalking = false;
		throwSidewaysAnyBallsInCloseRange = false;
		whiteBallThreasholdHit = false;
		whiteBallThrowThreashold = 0; 
		base.Awake(_ballPerson);
		State = BallWrestlerState.Idle;
		GrabTransform =  ballPerson.transform.Find("Grabber").Find("Grab");
		runUpdateDuringFreeze = true;
	}

	Ray rayToThrowTarget = new Ray();
	RaycastHit rayCastHit;

	public override void Start()
	{
		ANIM_SUPLEX = Animator.StringToHash("Suplex");
		ANIM_SIDE_THROW = Animator.StringToHash("SideThrow");
		ballPerson.autoAvoidHoles = true;
		InstanceCount++;
	}

	public override void OnDestroy()
    {
        if (suplexVictim != null && !suplexVictim.isDestroyed) {
            suplexVictim.RemovePin();
            suplexVictim.HoldRoll = false;
            suplexVictim = null;
        }
		InstanceCount--;
		base.OnDestroy();
	}

	public override bool Update()
    {
		if(ballPerson.freeze)
		{
			if (suplexVictim != null)
			{
				FinishThrowDirty();
			}

			return false;
		}
	

		if(InstanceCount > 0 && whiteBallThrowThreashold > 0)
        {
			whiteBallThrowThreashold -= Time.deltaTime / InstanceCount;
			if(whiteBallThrowThreashold <= 0)
            {
				whiteBallThreasholdHit = false;
            }
		}

        if (State == BallWrestlerState.Idle) {
            if (maxNumberOfThrows == 0) {
                return false;
            }

            if (ballPerson.currentDistanceSqToNearestWhiteBall < ChaseDistanceSq && ballPerson.nearestWhiteBall != null && ballPerson.nearestWhiteBall.isStanding() && !disableBallStalking) {
#if DEBUG
					Debug.Log("%% Found White, Moving to ");
#endif
					ballPerson.PlaySound(WRESTLER_NOTICED_WHITEBALL);
                State = BallWrestlerState.Chasing;
                ballPerson.MoveToPoint(ballPerson.nearestWhiteBall.GetPosition(), 4.0f, 20f, -1f, true, GotToWhiteyPosition);
            } else if (throwSidewaysAnyBallsInCloseRange) {
                BallPerson otherBall = BallPerson.GetClosestNonFrozenBall(ballPerson.GetPosition(), 12f, BallPerson.BallPersonType.Wrestler);
                if (otherBall != null && otherBall.isStanding()) {
                    DoSideThrow(otherBall);
                }
            }
        } else if (State == BallWrestlerState.Chasing) {
	        if (ballPerson.nearestWhiteBall != null && !ballPerson.nearestWhiteBall.isStanding() || !ballPerson.currentWalkTarget.active) {
		        ballPerson.ClearWalkTarget();
		        State = BallWrestlerState.CatchingBreath;
	        }

            if (ballPerson.nearestWhiteBall != null && ballPerson.currentDistanceSqToNearestWhiteBall < GrabDistanceSq && ballPerson.isStanding())
            {
#if DEBUG
				Debug.Log("%%" + ballPerson.name + " Do the suplex!!");
#endif
				BallPerson person = ballPerson.nearestWhiteBall;
                if (!person.HasPin() && person.isStanding() && person.isOnTable()) { // target those on the table, not in pockets
                    DoSuplex(person);
                    ballPerson.ClearWalkTarget();
                    ballPerson.currentWalkSpeed = 0f;
                }
                else
                {
#if DEBUG
					Debug.Log("%%"+ ballPerson.name+  "Not the suplex!! to far away");
#endif
					State = BallWrestlerState.CatchingBreath;
                }
            }
        } else if (State == BallWrestlerState.CatchingBreath) {
            breathDuration -= Time.deltaTime;

            if (breathDuration < 0) {
                State = BallWrestlerState.Idle;
            }
        } else if (State == BallWrestlerState.Grabbed) {
			if (otherNoneBallPersonVictim != null) {
				otherNoneBallPersonVictim.transform.position = GrabTransform.position;
			} else if (suplexVictim != null){
				suplexVictim.HoldRoll = true;
			}

			if (ballPerson.currentAnimatorClipHashName != CURRENT_THROW_ANIM) {
                // bail out if we failed to play the animation for whatever reason
                FinishThrowDirty();
            }
        }
		
		return false;
	}

	private bool CheckThrowCollisions()
    {
		
		Vector3 tv = ballPerson.positionStore;
		tv.y = suplexVictim.rb.transform.position.y;

		rayToThrowTarget.origin = tv;
		tv = suplexVictim.rb.transform.position - tv;
		float distance = tv.magnitude;
		tv.Normalize();
		rayToThrowTarget.direction = tv;

		// Make the distances a bit more forgiving, as the wrestler may be overlapping with the victim slightly
		rayToThrowTarget.origin -= (rayToThrowTarget.direction*0.2f);
		distance += 0.2f;
		
		int radiusComparison = ~((1 << 13) | (1 << 10) | (1 << 4));
		if (Physics.SphereCast(rayToThrowTarget, ballPerson.ballRadius, out rayCastHit, distance, radiusComparison, QueryTriggerInteraction.Ignore)) {
			suplexVictim.rb.position = rayCastHit.point;
			return true;
		}
        return false;
	}

	private void FinishThrowDirty()
    {
        if (suplexVictim != null) {
            suplexVictim.ballActions.UnPin(suplexVictim).UnFreeze(suplexVictim);
			Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, suplexVictim.sphere.sphereCollider, false);
            suplexVictim.HoldRollForXSeconds(0.1f);
            suplexVictim = null;
        }

		if (otherNoneBallPersonVictim != null)
		{
			Collider otherNoneBallPersonVictimCollider = otherNoneBallPersonVictim.GetComponent<Collider>();
			Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, otherNoneBallPersonVictimCollider, false);
			otherNoneBallPersonVictim = null;
		}

        State = BallWrestlerState.CatchingBreath;
        breathDuration = 5;
        ballPerson.PlaySound(WRESTLER_THROW_ABORT);
	}

	private void SideThrowFinished()
	{
		if (suplexVictim != null) {
			suplexVictim.ballActions.UnPin(suplexVictim).UnFreeze(suplexVictim);
			Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, suplexVictim.sphere.sphereCollider, false);
			CheckThrowCollisions();
			suplexVictim.rb.AddForce(3000 * Vector3.left);
			suplexVictim.HoldRollForXSeconds(0.1f);
			suplexVictim.attemptKnockOver(100f);
			suplexVictim = null;
		}
		if (otherNoneBallPersonVictim != null)
		{
			Collider otherNoneBallPersonVictimCollider = otherNoneBallPersonVictim.GetComponent<Collider>();
			Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, otherNoneBallPersonVictimCollider, false);

			otherNoneBallPersonVictim.velocity = Vector3.zero;
			otherNoneBallPersonVictim.AddForce(1900 * Vector3.left * otherNoneBallPersonVictim.mass);
			otherNoneBallPersonVictim = null;
		}
		State = BallWrestlerState.CatchingBreath;
		breathDuration = 5;
        ballPerson.PlaySound(WRESTLER_SIDETHROW_END);
	}

    private void SuplexFinished()
	{
		if (suplexVictim == null)
		{
			return;
		}

        suplexVictim.ballActions.UnPin(suplexVictim).UnFreeze(suplexVictim);
		Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, suplexVictim.sphere.sphereCollider, false);
		CheckThrowCollisions();
        suplexVictim.rb.AddForce(3000 * Vector3.back);
		suplexVictim.HoldRollForXSeconds(0.1f);
        State = BallWrestlerState.CatchingBreath;
        breathDuration = 5; // can't go again for 5 seconds
        CameraManager.instance.ApplyScreenShake(2f);
        ballPerson.PlaySound(WRESTLER_SUPLEX_END_SLAM);
		suplexVictim = null;
	}

	private void DoSuplex(BallPerson victim)
	{
		if (victim.HasPin()) return; // already grabbed

		if (victim.playerControlled)
		{
			if (whiteBallThreasholdHit)
				return;

			whiteBallThrowThreashold += 8;
			if (whiteBallThrowThreashold > 20)
			{
				whiteBallThreasholdHit = true;
			}			
		}

		State = BallWrestlerState.Grabbed;
		Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, victim.sphere.sphereCollider, true);
		victim.ballActions.PinTo(victim, GrabTransform, Vector3.zero);
		victim.attemptKnockOver(100f);
		CURRENT_THROW_ANIM = ANIM_SUPLEX;
		ballPerson.playAnimation(CURRENT_THROW_ANIM); // for callback on finish
	    suplexVictim = victim;
		otherNoneBallPersonVictim = null;
		ballPerson.PlaySound(WRESTLER_SUPLEX_START);

		// Subtract down from max throws if it's not -1
		if(maxNumberOfThrows > 0)
        {
			maxNumberOfThrows--;
        }


	}

	const string WRESTLER_THROW_ABORT = "WRESTLER_THROW_ABORT";
	const string WRESTLER_SUPLEX_END_SLAM = "WRESTLER_SUPLEX_END_SLAM";
	const string WRESTLER_SUPLEX_START = "WRESTLER_SUPLEX_START";
	const string WRESTLER_SIDETHROW_END = "WRESTLER_SIDETHROW_END";
	const string WRESTLER_SIDETHROW_START = "WRESTLER_SIDETHROW_START";
	const string WRESTLER_NOTICED_WHITEBALL = "WRESTLER_NOTICED_WHITEBALL";

	public void DoSideThrow(BallPerson victim)
	{
		if (victim.HasPin()) return; // already grabbed

		if (victim.playerControlled)
        {
			if(whiteBallThreasholdHit)
				return;

			whiteBallThrowThreashold += 10;
			if (whiteBallThrowThreashold > 15)
			{
				whiteBallThreasholdHit = true;
			}
		}

		State = BallWrestlerState.Grabbed;
		Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, victim.sphere.sphereCollider, true);
		victim.ballActions.PinTo(victim, GrabTransform, Vector3.zero);
		victim.attemptKnockOver(100f);
		CURRENT_THROW_ANIM = ANIM_SIDE_THROW;
		ballPerson.playAnimation(CURRENT_THROW_ANIM); // for callback on finish
	    suplexVictim = victim;
		otherNoneBallPersonVictim = null;
		ballPerson.PlaySound(WRESTLER_SIDETHROW_START);

		// Subtract down from max throws if it's not -1
		if (maxNumberOfThrows > 0)
		{
			maxNumberOfThrows--;
		}
	}

	public void DoSideThrow(Rigidbody victim)
	{
		State = BallWrestlerState.Grabbed;
		Collider otherNoneBallPersonVictimCollider = victim.GetComponent<Collider>();
		Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, otherNoneBallPersonVictimCollider, true);
		CURRENT_THROW_ANIM = ANIM_SIDE_THROW;
		ballPerson.playAnimation(CURRENT_THROW_ANIM); // for callback on finish
		suplexVictim = null;
		otherNoneBallPersonVictim = victim;
		ballPerson.PlaySound(WRESTLER_SIDETHROW_START);

		// Subtract down from max throws if it's not -1
		if (maxNumberOfThrows > 0)
		{
			maxNumberOfThrows--;
		}
	}

	private void GotToWhiteyPosition(string message)
	{
		if (State == BallWrestlerState.Chasing) {
			breathDuration = 2;
			State = BallWrestlerState.CatchingBreath;
		}
	}

	public override bool notifyBallAnimationEvent(int animationID)
	{
		if (animationID == 33)
		{
			if (CURRENT_THROW_ANIM == ANIM_SUPLEX)
			{
				SuplexFinished();
			}
			else
			{
				SideThrowFinished();
			}
		}
		return false;
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == ballPerson || (State != BallWrestlerState.Idle && State != BallWrestlerState.CatchingBreath) || !ballPerson.isStanding() || maxNumberOfThrows == 0 || ballPerson.freeze || !ballPerson.sphere.sphereCollider.enabled) {
			return true; // don't react to own ball, only when idle, only when on the table...
		}

		if (RugsUtilities.IsWithinRadius(_ballPerson.GetPosition(), ballPerson.GetPosition(), 18f))
		{ // throw distance = 18
			DoSideThrow(_ballPerson);
		}

		return true;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}


}
