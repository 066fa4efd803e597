/*
 * Runs a church level where a triangle rises and falls on a chain, and an eight-ball character
 * works a floor switch to move it. Start lifts the triangle to its top and records each non-player
 * ball that is neither black nor spider as a TrianglePerson at its current spot. It then sends the
 * black ball to lower the triangle, and the first finished switch trip hands control and the
 * camera to the player. FixedUpdate moves the triangle by a 0–1 chain value steered by the
 * switch's toggle event and updates each resident's mood. It also decides when the black ball
 * should go raise or lower the triangle, and cancels trips that are no longer needed.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs;

public class LevelChurchController : MonoBehaviour 
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null whenever no instance is alive.
	/// </summary>
	internal static LevelChurchController Instance = null;

	/// <summary>
	/// 0 puts the triangle at startTriangleY and 1 at maxTriangleY; starting at 1 matches Start
	/// lifting it to the top.
	/// </summary>
	float currentTriangleChainValue = 1;
	public Transform triangle;
	float startTriangleY;
	public float maxTriangleY;
	
	
	public Transform pulpit;
	public Transform idol;
	float startIdolY;
	public float maxIdolY;
	/// <summary>
	/// Chain value change per second; at 0.01 a full sweep from 1 to 0 takes 100 seconds after the
	/// toggle delay.
	/// </summary>
	public float triangleWheelSpeedMultiplier = 0.01f;
	bool triangleActive= false;
	/// <summary>
	/// Set by OnTriggerEnter and OnTriggerExit, only for the first white ball's sphere collider.
	/// </summary>
	bool whiteBallInside = false;
	
	private Vector3 tv;
	
	float currentIdolChainValue = 0;
	
	/// <summary>
	/// True while the triangle's y is above 10; FixedUpdate flips it when the height crosses that
	/// line.
	/// </summary>
	bool triangleRaised = false;
	
	/// <summary>
	/// Seconds to wait after a switch toggle before the chain value moves; -1 lets it move on the
	/// next step.
	/// </summary>
	float delayUntilChange = 1;
	float blackBallWalkDirection = 360;
	
	public ParticleSystem confetti;
	
	/// <summary>
	/// Seconds since the black ball last started or reached a switch trip; FixedUpdate needs more
	/// than 5 before sending another.
	/// </summary>
	float timeLast8BallButtonPress = 10;

	public cameraControllerSimplePan cameraController;

	/// <summary>
	/// Guards the one-time hand-over from the opening sequence to the player in
	/// Notify8BallFinishedWheel.
	/// </summary>
	bool returnedCamera = false;
	
	public FloorSwitch floorSwitch;

	Vector3 floorSwitchOnPosition, floorSwitchOffPosition;

	Vector3 currentWalkToPosition;
	
	enum BlackBallState
	{
		Idle,
		WalkingToRaise,
		Raising,
		WalkingToLower,
		Lowering,
		WalkingToCoverHole,
		CoveringHole,
		AngryAtWindowWalk,
		AngryAtWindowStamp,
		AngryAtWindowAttack,

	}
	/// <summary>
	/// Bookkeeping for the black ball's current trip; the triangle itself follows the lowering
	/// flag, not this state.
	/// </summary>
	BlackBallState blackBallState = BlackBallState.Idle;	
	
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        Instance = null;
    }
    // Use this for initialization
    void Start () 
	{
		lowering = false;
		returnedCamera = false;

		triangleResidentsList = new List<TrianglePerson>();
		startIdolY = idol.position.y;
		startTriangleY = triangle.position.y;
		tv = triangle.position;
		tv.y = maxTriangleY;
		triangle.position = tv;

		
		triangleResidentsList = new List<TrianglePerson>();
		for (int i = 0; i < BallManager.GetBallCount(); i++)
		{
			BallPerson b = BallManager.GetBall(i);
			if (b!=null)
			{
				// Only non-player balls other than the black ball and spider become residents;
				// their current position is the spot they must return to.
				if (!b.playerControlled && b.ballPersonType != BallPerson.BallPersonType.Black && b.ballPersonType != BallPerson.BallPersonType.Spider)
				{
					TrianglePerson person = new TrianglePerson();
					person.bp = b;
					// Potting removes the resident from the list, so potted balls stop counting
					// toward everyoneInPosition.
					b.notifyPottedHandler += person.NotifyPotted;
					person.trianglePosition = b.GetPosition();
					person.churchController = this;
					triangleResidentsList.Add(person);
				}
			}
		}

		// Player control stays off until the first switch trip finishes.
		WhiteBallController.P1.disablePlayerControl = true;
		floorSwitchOnPosition = floorSwitch.transform.TransformPoint(floorSwitch.ColliderOn.center);
		floorSwitchOffPosition = floorSwitch.transform.TransformPoint(floorSwitch.ColliderOff.center);
		BlackBallAdjustTriangle(false);
		floorSwitch.OnDelegateSwitchToggled += ButtonPressed;
	}


	bool lowering = false;
	/// <summary>
	/// Toggle handler: on lowers and off raises, each after a one-second delay.
	/// </summary>
	void ButtonPressed(bool isOn)
	{
		lowering = isOn;
		delayUntilChange = 1;
	}

	/// <summary>
	/// Queues a trip: walk to a point 6 units along -z from the target collider centre, jump onto
	/// it, then after 1 s mark Raising or Lowering and after 2 more seconds go Idle. Raising
	/// targets the off collider and lowering the on collider. The triangle only moves when
	/// floorSwitch fires its toggle event into ButtonPressed.
	/// </summary>
	private void BlackBallAdjustTriangle(bool raise) 
	{
		if (raise)
		{
			blackBallState = BlackBallState.WalkingToRaise;
			currentWalkToPosition = floorSwitchOffPosition;
		} else
		{
			blackBallState = BlackBallState.WalkingToLower;

			currentWalkToPosition = floorSwitchOnPosition;
		}
		// Run to the button and push the button.
		timeLast8BallButtonPress = 0;
		BallPerson.BlackBall.ballActions.Clear(false)
			.WalkTo(BallPerson.BlackBall, (currentWalkToPosition + Vector3.back * 6), 26, 2)
			.PlaySFX(BallPerson.BlackBall, "CHURCH_VICAR_JUMP_ON_SWITCH")
			.JumpTo(BallPerson.BlackBall, currentWalkToPosition, 1.2f)
			.Wait(1).CallFunction(BallPerson.BlackBall, Notify8BallInWheel).Wait(2).CallFunction(BallPerson.BlackBall, Notify8BallFinishedWheel);
		// Appended after the switch steps, since Clear is not called again, so a lowering trip
		// ends with a sermon at the pulpit.
		if (!raise)
		{
			BallPerson.BlackBall.ballActions
				.WalkTo(BallPerson.BlackBall, pulpit.position, 20, 5)
				.PlaySFX(BallPerson.BlackBall, "CHURCH_VICAR_SERMON")
				.PlayFaceAnimation(Animator.StringToHash("TalkSingle"));
		}

	}
		
	void Notify8BallInWheel(BallPerson bp)
	{
		// Resets the timer again, so the 5-second gap also counts from reaching the switch.
		timeLast8BallButtonPress = 0;
		if (blackBallState == BlackBallState.WalkingToRaise)
		{
			// The 8Ball is at the button now, start raising
			blackBallState = BlackBallState.Raising;
		} else if (blackBallState == BlackBallState.WalkingToLower)
		{
			blackBallState = BlackBallState.Lowering;
		}
	}

    /// <summary>
    /// Clears the black ball's queue, walks to pos, has a tantrum, then rolls at the first white
    /// ball. While angry, FixedUpdate neither starts nor cancels switch trips, since those checks
    /// only match Idle, walking, Raising or Lowering.
    /// </summary>
    internal void NotifyWindowSmashed(Vector3 pos)
    {
        blackBallState = BlackBallState.AngryAtWindowWalk;
        BallPerson.BlackBall.ballActions
                        .Clear(false)
                        .PlaySFX(BallPerson.BlackBall, "CHURCH_NOTICED_WINDOW_SMASH")
                        .WalkTo(BallPerson.BlackBall, pos, 35, 32, true)
                        .PlaySFX(BallPerson.BlackBall, "CHURCH_WINDOW_SMASH_TANTRUM")
                        .PlayAnimation(Animator.StringToHash("Tantrum"))
                        .Wait(2.7f)
                        .LookAt(BallPerson.WhiteBall1)
                        .PlaySFX(BallPerson.BlackBall, "CHURCH_WINDOW_SMASH_REVENGE")
                        .PlayFaceAnimation(Animator.StringToHash("TalkSingle"))
						.Wait(2.5f)
						.RollTowards(BallPerson.WhiteBall1.rb.transform, 140 )
						.CallFunction(BallPerson.BlackBall, Notify8BallArrivedAtAngryWindow);
    }


	void Notify8BallArrivedAtAngryWindow(BallPerson bp)
	{
		blackBallState = BlackBallState.Idle;
	}

	/// <summary>
	/// Ends a switch trip, and is also called with null when FixedUpdate cancels one. The first
	/// call ends the opening: letterbox removed, control enabled, camera on the white ball, which
	/// walks 40 units along +z.
	/// </summary>
	void Notify8BallFinishedWheel(BallPerson bp)
	{
		if (!returnedCamera)
		{
			returnedCamera = true;
			LetterBoxController.RemoveLetterBox();
			WhiteBallController.P1.disablePlayerControl = false;
			cameraController.trackThis = WhiteBallController.P1.ballPerson.rb.transform;
			WhiteBallController.P1.ballPerson.WalkTo(WhiteBallController.P1.ballPerson.GetPosition() + Vector3.forward * 40, 30, 18, true);
		}
		blackBallState = BlackBallState.Idle;
		BallPerson.BlackBall.currentWalkSpeed = 0;
	}


	public class TrianglePerson
	{
		public BallPerson bp;
		public Vector3 trianglePosition;
		bool inPosition = false;
		bool crying = false;
		public LevelChurchController churchController;

		private Vector3 tv;

		public bool IsInPosition
		{
			get
			{
				return inPosition;
			}
		}
		public bool IsWalking
		{
			get
			{
				return bp.currentWalkSpeed > 0;
			}
		}
		

		
		// Called when the person is potted.
		public void NotifyPotted(BallPerson bp, TablePoly.TableHole pocket = null)
		{
			churchController.triangleResidentsList.Remove(this);
		}
		
		/// <summary>
		/// Within 3 units (squared distance under 9) counts as in position. Out of position with
		/// the triangle raised, or beyond 20 units (squared 400), the ball walks home once it has
		/// not rolled for over 3 seconds. Otherwise it looks at the black ball and queues one cry,
		/// re-armed only when it is home or the triangle rises.
		/// </summary>
		public void Update(bool triangleRaised)
		{
			
			tv = bp.GetPosition() - trianglePosition;
			inPosition = tv.sqrMagnitude < 9;
			if (inPosition || triangleRaised)
				crying = false;
			if (!inPosition)
			{
				if (triangleRaised || tv.sqrMagnitude > 400)
				{
					// This character has fallen in or is very far from their position and the triangle has raised.  Get them back to where they were
					if (bp.timeSinceRoll > 3)
					{
						bp.SetWalkTowards(trianglePosition, 18, 0.2f);
						bp.lookAtThis = null;
						bp.playFaceAnimation("Scared");
					}
				} else if (!triangleRaised)
				{
					bp.lookAtThis = BallPerson.BlackBall.rb.transform;
					bp.playFaceAnimation("Talk");
					if (!crying)
					{
						crying = true;
						bp.ballActions.Wait(2).LookAt(bp).PlayAnimation(bp, Animator.StringToHash("Cry"));
					}
				}
			} else
			{
				// In position and not falling, be happy
				bp.playFaceAnimation("Happy");
			}
		}
	}
	List<TrianglePerson> triangleResidentsList;
	
	void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime is the fixed step length.
		timeLast8BallButtonPress += Time.deltaTime;
		// With the white ball in the trigger while lowering and the chain value under 0.3, the
		// switch is forced off and raising begins with no delay.
		if (whiteBallInside)
		{
			if (lowering && currentTriangleChainValue < 0.3f )
			{
				floorSwitch.SetSwitchState(false);
				lowering = false;
				delayUntilChange = -1;
			}
		}

		if (delayUntilChange > 0)
		{
			delayUntilChange -= Time.deltaTime;
		} else
		{
			if (lowering)
			{
				currentTriangleChainValue -= triangleWheelSpeedMultiplier * Time.deltaTime;
			} else
			{
				
				currentTriangleChainValue += triangleWheelSpeedMultiplier * Time.deltaTime;
			}
		}
		
		// Clamped to 0–1; for example, 0.5 puts the triangle halfway between startTriangleY and
		// maxTriangleY.
		currentTriangleChainValue = Mathf.Clamp(currentTriangleChainValue, 0, 1);
		tv = triangle.position;
		tv.y = Mathf.Lerp(startTriangleY, maxTriangleY, currentTriangleChainValue);
		triangle.position = tv;


		// Confetti and joy play only when the triangle drops below y=10, and only residents in
		// position cheer, each with a 50/50 pick of Joy1 or Joy2.
		if (triangleRaised != (triangle.position.y > 10))
		{
			triangleRaised = !triangleRaised;
			if (!triangleRaised)
			{
				confetti.Play();
				for (int i = 0; i < triangleResidentsList.Count; i++)
				{
					TrianglePerson p = triangleResidentsList[i];
					if (p.IsInPosition)
					{
						if (UnityEngine.Random.value > 0.5)
							p.bp.ballActions.PlayAnimation(Animator.StringToHash("Joy1"));
						else
							p.bp.ballActions.PlayAnimation(Animator.StringToHash("Joy2"));
					}
				}
			}
		}

        // Triangle motion above still runs when the level is ending or a ball is missing; only
        // resident and black-ball logic stops.
        if (LevelController.instance.endingLevel || BallPerson.BlackBall == null || BallPerson.WhiteBall1 == null)
            return;
        bool inSwitch = false;
		
		// With no residents, everyoneInPosition stays true and everyoneIsWalking stays false.
		// everyoneIsWalking becomes true when at least one resident is out of position and
		// standing still.
		bool everyoneInPosition = true;
		bool everyoneIsWalking = false;
		for (int i = 0; i < triangleResidentsList.Count; i++)
		{
			TrianglePerson p = triangleResidentsList[i];
			p.Update(triangleRaised);
			everyoneInPosition &= p.IsInPosition;
			inSwitch |= !p.IsInPosition;
			everyoneIsWalking |= ((p.bp.currentWalkSpeed == 0) && !p.IsInPosition);
		}


		// The white ball within 8 units of the on switch blocks new trips; the black ball counts
		// as at the switch within 20 units of the on collider's transform.
		bool whiteBallNearButton = RugsUtilities.IsWithinRadiusXZ(BallPerson.WhiteBall1.GetPosition(), floorSwitchOnPosition, 8);
		bool eightBallNearButton = RugsUtilities.IsWithinRadiusXZ(BallPerson.BlackBall.GetPosition(), floorSwitch.ColliderOn.transform.position, 20);

		if (!whiteBallNearButton)
		{
			if (triangleRaised && everyoneInPosition)
			{
				// Lowers once the triangle is up and every resident is home, and raises when it is
				// down and some resident is stopped out of position.
				if ((blackBallState == BlackBallState.Idle || blackBallState == BlackBallState.WalkingToRaise) && timeLast8BallButtonPress > 5)
				{
					// Lower the triangle
					BlackBallAdjustTriangle(false);				
				}
			} else if (!triangleRaised && !everyoneInPosition && everyoneIsWalking)
			{
				if ((blackBallState == BlackBallState.Idle || blackBallState == BlackBallState.WalkingToLower) && timeLast8BallButtonPress > 5)
				{
					// Raise the Triangle!
					BlackBallAdjustTriangle(true);
				}
			}
		}

		// If 8 ball is not near the switch but it's lowering, stop
		if ((blackBallState == BlackBallState.WalkingToRaise && (everyoneInPosition || whiteBallNearButton)) ||
			(blackBallState == BlackBallState.WalkingToLower && (!everyoneInPosition || whiteBallNearButton)) ||
			((blackBallState==BlackBallState.Lowering || blackBallState==BlackBallState.Raising) && !eightBallNearButton))
		{
			BallPerson.BlackBall.currentWalkSpeed = 0;
			BallPerson.BlackBall.ballActions.Clear(false);
			Notify8BallFinishedWheel(null);
			blackBallState = BlackBallState.Idle;
		}

	}
    void OnTriggerEnter(Collider other)
    {
        if (other == BallPerson.WhiteBall1.sphere.sphereCollider)
            whiteBallInside = true;
    }
    void OnTriggerExit(Collider other)
    {
        if (other == BallPerson.WhiteBall1.sphere.sphereCollider)
            whiteBallInside = false;
    }
}
