/*
 * Drives a ball person down a ski slope. While skiing, it steers toward the player's control
 * vector, or for AI toward the next gate or the hut; it builds speed from the heading and writes
 * the result straight into the rigidbody velocity. When the ball leaves its feet, it switches to a
 * timed roll that accumulates velocity, then stands the ball up and resumes skiing in that
 * direction. Every mode change goes through the isSkiing setter, which shows or hides the skis,
 * trails, particles and shadow. A separate finish-line check knocks over balls whose z drops below
 * it and lets them ski again once they are well above it; non-White balls that stop skiing queue a
 * walk to the hut.
 */
using System;
using UnityEngine;

public class BallBehaviourSki : BallBehaviour
{

	/// <summary>
	/// Signed speed along currentRotation, clamped to ±MAX_SPEED and scaled by velocityMutliplier
	/// when written to the rigidbody.
	/// </summary>
	private float currentSpeed;
	/// <summary>
	/// Heading in degrees that currentRotation eases toward each table update.
	/// </summary>
	private float targetRotation;
	/// <summary>
	/// Heading in degrees; on the table it is wrapped to -180..180 by DeltaAngle.
	/// </summary>
	private float currentRotation;
	/// <summary>
	/// Set by notifyWhiteBallCueued and consumed once, when the next roll starts, to pick the
	/// longer roll time.
	/// </summary>
	private bool wasCued;
	/// <summary>
	/// Counts down during a roll; at zero or below, MakeBallStand(true) is called every update
	/// until the ball stands.
	/// </summary>
	private float timeUntilRollEnds;

    /// <summary>
    /// Scratch vector reused for the gate direction, the container scale and the projected
    /// velocity, so its value only holds within one branch.
    /// </summary>
    private Vector3 tv = Vector3.zero;

    private float MAX_SPEED = 90;
    /// <summary>
    /// Fraction of the remaining angle closed by LerpAngle on each Update.
    /// </summary>
    private float turnSpeed = .1f;

    /// <summary>
    /// Running sum of recent velocity during a roll; its direction becomes the heading when skiing
    /// resumes.
    /// </summary>
    private Vector3 storedVelocity;

    /// <summary>
    /// True from the moment the ball leaves its feet while skiing until it stands again or the
    /// finish-line check cancels it.
    /// </summary>
    private bool autoReturnToSkiingAfterRoll;

    /// <summary>
    /// Roll length after an ordinary knock; notifyBallHit raises it to 1000 once the ball is hit by
    /// a player-controlled ball.
    /// </summary>
    private float whenSkiingRollForXSeconds = .75f;
    private float whenSkiingRollForXSecondsIfCued = 1.5f;

    /// <summary>
    /// Multiplies currentSpeed each table update and eases back toward targetFriction at a rate of
    /// deltaTime; after a roll or a poly follow it starts at .94, giving a stronger brake that
    /// fades.
    /// </summary>
    private float friction = .99f;
	private float targetFriction = .99f;
	/// <summary>
	/// Converts currentSpeed to rigidbody velocity: a speed of 90 gives 450.
	/// </summary>
	private float velocityMutliplier = 5;

    /// <summary>
    /// Set whenever the trails are pushed 130 units back, so the next update skips snapping them to
    /// zero once.
    /// </summary>
    private bool doNotResetTrailOffsetThisUpdate;

    private bool walkToSkiLift;

    private bool _isSkiing = true;

    /// <summary>
    /// The setter returns early on an unchanged value, so the show and hide work below runs only on
    /// a real transition.
    /// </summary>
    public bool isSkiing
    {
        get
        {
            return _isSkiing;
        }
        set
        {
            if (_isSkiing == value)
            {
                return;
            }
            _isSkiing = value;
            if (_isSkiing)
            {
                // Cleared so the next roll accumulates velocity from zero.
                storedVelocity = Vector3.zero;
                ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = false;
                container.transform.localScale = Vector3.one;
                for (int i = 0; i < trails.Length; i++)
                {
                    // Reattached to the parents recorded in Start, so the trails follow the skis
                    // again.
                    trails[i].transform.SetParent(trailParents[i]);
                }
                if(ps != null)
                {
                    ps.Play();
                }
            }
            else
            {
                ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = true;
                for (int i = 0; i < trails.Length; i++)
                {
                    // Detached from the ski hierarchy so they stay in world space while the skis
                    // are hidden.
                    trails[i].transform.SetParent(null);
                }

                if (ps != null)
                {
                    ps.Stop();
                }
                // Scaling the container to zero hides the skis without deactivating any object.
                container.transform.localScale = Vector3.zero;
                ballPerson.ExtraSpriteContainerOffsetTarget = Vector3.zero;
            }
        }
    }

	/// <summary>
	/// Eased toward (|heading| - 90) / 90: a heading of 180 gives 1, 135 gives 0.5, 90 gives 0 and
	/// 0 gives -1.
	/// </summary>
	private float acceleration;
	/// <summary>
	/// Feeds the sine that bobs the ski container's height.
	/// </summary>
	private float distanceTravelled;
	private float finishLineZ;

	private Transform container;
	private GameObject skiObject;
	private GameObject skiObjectResource;
	private Transform lookAtThis;
	private Transform FinishLine;
	private TrailRenderer[] trails;
	private Transform[] trailParents;
	private RugsPoly hutPoly;

	
	public override void Awake(BallPerson _ballPerson)
	{
		// Sets the backing field directly, so none of the setter's work on skis, trails and shadow
		// runs before Start has created them.
		_isSkiing = true;
		base.Awake(_ballPerson);
		tv = Vector3.zero;
		distanceTravelled = 0;
		// Lets Update keep posing the skis while the ball is frozen.
		runUpdateDuringFreeze = true;
		timeUntilRollEnds = whenSkiingRollForXSeconds;

        // Only Black balls give up the walk to the lift for good when hit while walking.
        stopSkiingIfKnocked = ballPerson.ballPersonType == BallPerson.BallPersonType.Black;

        walkToSkiLift = (ballPerson.ballPersonType != BallPerson.BallPersonType.White);
    }

    private SkiGate lastGate;
    /// <summary>
    /// A random sideways offset of -7..7 chosen once per gate, so an AI ball's aim point varies
    /// between gates but stays fixed while it approaches one.
    /// </summary>
    private Vector3 gateOffset;
    private ParticleSystem ps;
    private Color legColor;
    private bool stopSkiingIfKnocked;
    /// <summary>
    /// True while the queued hut walk from WalkToSkiLift is in progress; cleared in notifyBallHit.
    /// </summary>
    internal bool isWalkingToSkiLift;

    /// <summary>
    /// Needs scene objects named FinishLine and Hut; the Hut must carry a RugsPoly, whose first
    /// three points form the walking route.
    /// </summary>
    public override void Start()
	{
		storedVelocity = Vector3.zero;

        ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = false;

		skiObjectResource = Resources.Load<GameObject> ("_Prefabs/Snow/Skis");
		skiObject = GameObject.Instantiate (skiObjectResource);

        // The ball colour darkened 7.5% toward black, applied to the second material slot of both
        // ski legs.
        legColor = Color.Lerp(ballPerson.GetBallColour(), Color.black, 0.075f);
        var leg1 = skiObject.transform.Find("SkisSubContainer/SkiLeg");
        var leg2 = skiObject.transform.Find("SkisSubContainer/SkiLeg (1)");
        leg1.GetComponent<MeshRenderer>().materials[1].color = legColor;
        leg2.GetComponent<MeshRenderer>().materials[1].color = legColor;

        // First child of the skis; scaled to hide or show them and to bob them up and down.
        container = skiObject.transform.GetChild (0);
		skiObject.transform.localScale = Vector3.one;
		skiObject.transform.SetParent (ballPerson.spriteContainer.transform);
		skiObject.transform.localPosition = Vector3.down * .5f;

		trails = skiObject.GetComponentsInChildren<TrailRenderer> ();
		trailParents = new Transform[trails.Length];
		for (int i = 0; i < trails.Length; i++)
		{
			trails [i].sortingOrder = -5;
			// Original parents are recorded so the isSkiing setter can reattach trails after
			// detaching them.
			trailParents [i] = trails [i].transform.parent;
			trails [i].Clear ();
		}
		lookAtThis = container.Find ("FocalPoint");

		FinishLine = GameObject.Find ("FinishLine").transform;
		finishLineZ = FinishLine.position.z;
		hutPoly = GameObject.Find ("Hut").GetComponent<RugsPoly> ();

        ps = skiObject.GetComponentInChildren<ParticleSystem>();
    }

    public override bool Update()
	{
        // The roll is over once the ball stands: skiing resumes facing the accumulated roll
        // direction, with full acceleration and the stronger .94 brake.
        if (autoReturnToSkiingAfterRoll && ballPerson.isStanding())
        {
            autoReturnToSkiingAfterRoll = false;
            currentRotation = Rugs.RugsUtilities.getAngleXZ(storedVelocity);
            isSkiing = true;
            acceleration = 1;
            friction = .94f;
            targetRotation = currentRotation;
        }
        else if (autoReturnToSkiingAfterRoll)
        {
            // Decay by 0.8 plus the latest velocity: a steady velocity v converges to v / (1 -
            // 0.8) = 5v, so only the direction of the sum matters.
            storedVelocity *= .8f;
            storedVelocity += ballPerson.velocityLastUpdate;
            currentRotation = Rugs.RugsUtilities.getAngleXZ(storedVelocity);
            // Speed drifts 1.25% per update toward 10, so skiing restarts at a modest pace.
            currentSpeed = Mathf.Lerp(currentSpeed, 10, .0125f);
            timeUntilRollEnds -= Time.deltaTime;
            if (timeUntilRollEnds <= 0)
            {
                ballPerson.MakeBallStand(true);
            }
        }


        if (isSkiing)
		{
            // Leaving its feet while skiing starts a roll: 1.5 s if the ball was just cued,
            // otherwise whenSkiingRollForXSeconds.
            if (!ballPerson.isStanding())
            {
                if (wasCued)
                {
                    timeUntilRollEnds = whenSkiingRollForXSecondsIfCued;
                    wasCued = false;
                }
                else
                {
                    timeUntilRollEnds = whenSkiingRollForXSeconds;
                }
                autoReturnToSkiingAfterRoll = true;

                for (int i = 0; i < trails.Length; i++)
                {
                    // Trails are pushed 130 units back before the setter detaches them; the flag
                    // stops the next skiing update from snapping them back.
                    trails[i].transform.localPosition = Vector3.back * 130;
                }

                doNotResetTrailOffsetThisUpdate = true;
                isSkiing = false;

                // Returning here skips the finish-line check for this update.
                return false;
            }
            if (ballPerson.playerControlled)
			{
				// Dead zone: a squared magnitude of 0.04 is a stick length of 0.2, and below it
				// the last heading is kept.
				if (ballPerson.whiteBallController.currentControlVector.sqrMagnitude > 0.04f)
				{
					targetRotation = Rugs.RugsUtilities.getAngle (ballPerson.whiteBallController.currentControlVector);
				}
			}
			else
			{
                SkiGate targetGate = SkiGate.GetNextGateByZ(ballPerson.positionStore.z - 5);
                if (targetGate != null)
                {
                    if (lastGate != targetGate)
                    {
                        lastGate = targetGate;
                        gateOffset = Vector3.left * (UnityEngine.Random.Range(-7f, 7f));
                    }

                    tv = targetGate.transform.position - ballPerson.positionStore + gateOffset;
                    targetRotation = Rugs.RugsUtilities.getAngleXZ(tv);
                }
                else
                {
                    lastGate = null;
                    // With no gate returned, the AI heads for a point 10 units to the right of the
                    // hut's first corner.
                    tv = hutPoly.GetGlobalPoint(0) + Vector3.right * 10 - ballPerson.positionStore;
                    targetRotation = Rugs.RugsUtilities.getAngleXZ(tv);
                }
            }
			// While frozen or on a poly path, the skis hold a fixed pose: heading 180 at speed 30,
			// or the path's direction at speed -10 with full acceleration and the .94 brake.
			if (ballPerson.freeze || ballPerson.polyFollower.active)
			{
				currentRotation = 180;
				currentSpeed = 30;
				if (ballPerson.polyFollower.active)
				{
					currentRotation = ballPerson.polyFollower.GetTravelDirectionValue();
					currentSpeed = -10;
					acceleration = 1;
					friction = .94f;
				}
				targetRotation = currentRotation;
				ballPerson.travelDirection = currentRotation * Mathf.Deg2Rad;
				container.localScale = tv = Vector3.one;
				// tv is (1,1,1) here, so the sprite offset is exactly 1.5 units up.
				ballPerson.ExtraSpriteContainerOffset = ballPerson.ExtraSpriteContainerOffsetTarget = Vector3.up * tv.y * 1.5f;
                if (doNotResetTrailOffsetThisUpdate)
                {
                    doNotResetTrailOffsetThisUpdate = false;
                }
                else
                {
                    for (int i = 0; i < trails.Length; i++)
                    {
                        trails[i].transform.localPosition = Vector3.zero;
                    }
                }
            }
			else if (ballPerson.isOnTable())
			{
				currentSpeed *= friction;
				friction = Mathf.Lerp(friction, targetFriction, Time.deltaTime);

				currentRotation = Mathf.LerpAngle(currentRotation, targetRotation, turnSpeed);
                // Wrapping to -180..180 keeps Abs on the next line within 0..180.
                currentRotation = Mathf.DeltaAngle(0, currentRotation);

                acceleration = Mathf.Lerp(acceleration, (Mathf.Abs(currentRotation) - 90) / 90, 0.2f);
                // With acceleration at 1, speed grows by 17 per second until the ±90 clamp.
                currentSpeed = Mathf.Clamp(currentSpeed + (acceleration * Time.deltaTime * 17f), -MAX_SPEED, MAX_SPEED);
				distanceTravelled += currentSpeed * Time.deltaTime;
				tv = Vector3.one;
				// Height scale is 1 - 0.1·sin(distance·0.5), so it ranges from 0.9 to 1.1, and the
				// sprite offset follows it at 1.5 times.
				tv.y -= Mathf.Sin(distanceTravelled * 0.5f) * 0.1f;
				ballPerson.ExtraSpriteContainerOffset = ballPerson.ExtraSpriteContainerOffsetTarget = Vector3.up * tv.y * 1.5f;
				container.localScale = tv;
				// Fills tv from speed × velocityMutliplier along the heading in radians; y is then
				// overwritten with the rigidbody's own vertical velocity, so gravity still acts.
				Rugs.RugsUtilities.GetProjectedPoint2D(0,
					currentSpeed * velocityMutliplier, 
					currentRotation * Mathf.Deg2Rad, ref tv);
                tv.y = ballPerson.rb.velocity.y;
				ballPerson.rb.velocity = tv;
				ballPerson.travelDirection = currentRotation * Mathf.Deg2Rad;

                if (doNotResetTrailOffsetThisUpdate)
                {
                    doNotResetTrailOffsetThisUpdate = false;
                }
                else
                {
                    for (int i = 0; i < trails.Length; i++)
                    {
                        trails[i].transform.localPosition = Vector3.zero;
                    }
                }
            }
			else
			{
                // Off the table, the trails are parked behind, and the velocity is damped 1% per
                // update only while below 80 units/s (6400 = 80²).
                doNotResetTrailOffsetThisUpdate = true;
                for (int i = 0; i < trails.Length; i++)
                {
                    trails[i].transform.localPosition = Vector3.back * 130;
                }
                if (ballPerson.rb.velocity.sqrMagnitude < 6400)
                {
                    ballPerson.rb.velocity *= 0.99f;
                }
            }


			// Turns the skis about the vertical axis to match the heading.
			skiObject.transform.eulerAngles = Vector3.down * currentRotation;

			// The Ski animation is played only when it is not already current, so it is not
			// restarted each frame.
			if (ballPerson.currentAnimatorClipHashName != KEY.Ski)
			{
                ballPerson.playAnimation (KEY.Ski);
			}
			ballPerson.lookAtThis = lookAtThis;
		}
		else if(autoReturnToSkiingAfterRoll)
        {
            // During a roll the ball is pushed toward -z: with 150 while it still moves toward +z,
            // otherwise with 30.
            if(ballPerson.rb.velocity.z > 0)
            {
                ballPerson.rb.AddForce(Vector3.back * 150);
            }
            else
            {
                ballPerson.rb.AddForce(Vector3.back * 30);
            }
        }
        else if (!ballPerson.ballActions.active && walkToSkiLift)
        {
            WalkToSkiLift(true);
        }

        // handle falling behind finish line & catching up
        if (finishLineZ > ballPerson.positionStore.z && !ballPerson.freeze && !ballPerson.polyFollower.active)
		{
            autoReturnToSkiingAfterRoll = false;
            if (isSkiing)
            {
                isSkiing = false;
                if (ballPerson.isStanding())
                {
                    ballPerson.KnockOver();
                    ballPerson.rb.velocity *= .25f;
                }
            }
		}
		else if (finishLineZ < ballPerson.positionStore.z && !ballPerson.freeze && !ballPerson.polyFollower.active && !isSkiing)
		{
			if (ballPerson.isStanding())
			{
				if (finishLineZ < ballPerson.positionStore.z - 60)
				{
					isSkiing = true;
				}
				else if (finishLineZ < ballPerson.positionStore.z - 40)
				{
					ballPerson.HoldRollForXSeconds(0.1f);
					ballPerson.KnockOver();
				}
				else
				{
					ballPerson.rb.AddForce(Vector3.back * 150);
				}
			}
            else if (autoReturnToSkiingAfterRoll && timeUntilRollEnds <= 100)
            {
                if(ballPerson.rb.velocity.sqrMagnitude > 6400 && !ballPerson.playerControlled)
			    {
			    	ballPerson.rb.velocity *= .97f;
			    }
            }
            else
            {
                ballPerson.rb.AddForce(Vector3.back * 150);
                if (ballPerson.rb.velocity.sqrMagnitude > 6400)
                {
                    ballPerson.rb.velocity *= .98f;
                }
            }
		}

		return false;
	}

    /// <summary>
    /// Clears any queued actions, optionally waits 3 s, then walks to hut points 0, 1 and 2 in
    /// order and waits 2 s.
    /// </summary>
    private void WalkToSkiLift(bool waitBefore)
    {
        if(!walkToSkiLift)
        {
            return;
        }
        ballPerson.ballActions.Clear(false);
        if (waitBefore)
        {
            ballPerson.ballActions.Wait(3);
        }

        isWalkingToSkiLift = true;
        ballPerson.ballActions
            .WalkTo(ballPerson, hutPoly.GetGlobalPoint(0), 15, 3, false)
            .WalkTo(ballPerson, hutPoly.GetGlobalPoint(1), 18, 3, false)
            .WalkTo(ballPerson, hutPoly.GetGlobalPoint(2), 15, 2, false)
            .Wait(2);
    }

    /// <summary>
    /// Records a cue only for this behaviour's own ball.
    /// </summary>
    public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		if (_ballPerson == ballPerson)
		{
			wasCued = true;
		}
		return false;
	}
	public override bool notify8BallActive(BallPerson _ballPerson)
	{
		return false;
	}
	/// <summary>
	/// Hit while walking: a Black ball abandons the walk for good; others roll for 1 s and queue
	/// the walk again without waiting.
	/// </summary>
	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson == ballPerson)
		{
            if (isWalkingToSkiLift)
            {
                if (stopSkiingIfKnocked)
                {
                    walkToSkiLift = false;
                    isWalkingToSkiLift = false;
                    if (ballPerson.ballActions.active)
                    {
                        ballPerson.ballActions.Clear(false);
                    }
                    ballPerson.lookAtThis = null;
                    ballPerson.ClearWalkTarget();
                }
                else
                {
                    isWalkingToSkiLift = false;
                    ballPerson.HoldRollForXSeconds(1);
                    WalkToSkiLift(false);
                }
            }
            else
            {
                // An AI ball hit by a player-controlled ball is held for 4 s, and every later roll
                // lasts 1000 s.
                if (!ballPerson.playerControlled && _ballPerson2.playerControlled)
                {
                    ballPerson.HoldRollForXSeconds(4);
                    whenSkiingRollForXSeconds = 1000;
                    ballPerson.KnockOver();
                }
            }
		}
		return false;
	}

	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		// Bounces the skiing speed back with a 10% loss: 40 becomes -36.
		currentSpeed *= -0.9f;

        if(isWalkingToSkiLift)
        {
            WalkToSkiLift(false);
        }

		return false;
	}
	public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
	{
		return false;
	}
	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		return true;
	}
	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}
}
