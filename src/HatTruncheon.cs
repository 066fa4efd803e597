/*
 * Drives a hat-mounted truncheon that swings at the nearest white ball. FixedUpdate walks the
 * wearer toward that ball until it is within 17 units, then moves a three-state machine whose
 * truncheonAngle easer feeds the arm's binAngle each tick. A trigger callback on the truncheon
 * collider turns a hit early in a swing into a knockdown or a lost sock. The state setter and the
 * trigger share timeInState, timeSinceLastBlow and blowCount.
 */
using UnityEngine;
using Rugs;

public class HatTruncheon : MonoBehaviour
{
	private ArmController arm;

	private BallHat hat;

	public RugsElasticEaserFloat truncheonAngle;

	public Collider truncheonCollider;

	private Vector3 tv;

	private float timeInState = 0;

    /// <summary>
    /// Starts above 3 so the first hit always knocks the target over.
    /// </summary>
    private float timeSinceLastBlow = 4.0f;
	private int blowCount = 0;

	enum TruncheonStates
	{
		swing,
		raising,
		idle,
	}

	private TruncheonStates _truncheonState;

	void Start()
	{
		hat = GetComponent<BallHat>();

		arm = GetComponentInChildren<ArmController>();

		arm.AutoFocusCamera = false;

		_truncheonState = TruncheonStates.raising;

		if (truncheonCollider != null)
		{
			truncheonCollider.GetComponent<ColliderWithDelegates>().OnTriggerEnterDelegate += TruncheonTriggerEnter;
		}

	}

	TruncheonStates truncheonState
	{
		get
		{
			return _truncheonState;
		}

		set
		{
			// Any state change restarts timeInState, which every state timer and the hit window
			// depend on.
			_truncheonState = value;

			timeInState = 0;
			switch (_truncheonState)
			{

				case TruncheonStates.swing:

					truncheonAngle.target = -25;
					break;
			}
		}
	}

	void FixedUpdate()
	{
		timeSinceLastBlow += Time.deltaTime;

		bool hitBall = false;

        if (hat.wearer != null && hat.wearer.nearestWhiteBall != null)
		{
			if (!hat.wearer.isStanding())
			{
				if (truncheonState == TruncheonStates.swing)
				{
					truncheonState = TruncheonStates.raising;
				}
				// While the wearer is down, this runs every tick, so raising never reaches its
				// swing thresholds until they stand.
				timeInState = 0;
            }
            

			tv = hat.wearer.GetPosition() - hat.wearer.nearestWhiteBall.GetPosition();

			// Compares squared lengths to avoid a square root; 17 units is the striking range.
			if (tv.sqrMagnitude > 17 * 17)
			{
				float f = 12;
				if (hat.wearer.nearestWhiteBall.freeze)
				{
					f = 18;
				}

				hat.wearer.SetWalkTowards(hat.wearer.nearestWhiteBall.rb.transform, f, .1f);
			}
			else if (blowCount < 2)
			{
				hitBall = true;
			}

		}

		timeInState += Time.deltaTime;

		// Seven seconds in one state clears the blow limit, so two blows are allowed again.
		if (timeInState > 7 )
		{
			blowCount = 0;
		}

		switch (_truncheonState)
		{
			case TruncheonStates.swing:
				
				if (timeInState > 2)
				{
					truncheonState = TruncheonStates.raising;
				}
				arm.trackerYOffset = Mathf.MoveTowards(arm.trackerYOffset, 3, 20);

				break;
			case TruncheonStates.raising:

				// Raising swings after 8 seconds, or after 1.5 seconds when a ball is in range.
				if (timeInState > 8 || ((hitBall && timeInState > 1.5f)))
				{
					truncheonState = TruncheonStates.swing;
				}

				// Each tick moves the target 1% of the way toward -200, easing the truncheon back.
				truncheonAngle.target = Mathf.Lerp(truncheonAngle.target, -200, .01f);
				arm.trackerYOffset = Mathf.Lerp(arm.trackerYOffset, 16, .15f);


				break;
			case TruncheonStates.idle:

				truncheonAngle.target = Mathf.Sin(Time.timeSinceLevelLoad) * 50;

				break;
		}
		

		

		truncheonAngle.Update();
		// The easer must update before its current value is copied to the arm.
		arm.binAngle = truncheonAngle.current;
	}

	void TruncheonTriggerEnter(Collider col)
	{
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
		if (bp != null)
		{
			// Only the first second of a swing counts, and the state change right after makes it
			// count once.
			if (truncheonState == TruncheonStates.swing && timeInState <1)
			{
				blowCount++;
				truncheonState = TruncheonStates.raising;
				// A standing target, or three seconds since the last blow, gets knocked over;
				// otherwise a player-controlled target hit after 0.5 seconds drops a sock.
				if (bp.isStanding() || timeSinceLastBlow > 3)
				{
					bp.HoldRollForXSeconds(3);
					bp.KnockOver();
				}
                else if (timeSinceLastBlow > 0.5f && bp.playerControlled)
                {
                    bp.whiteBallController.LoseSock();
                    SockCollectable.CreateSock(bp.GetPosition(), bp.rb.velocity);
                }
                timeSinceLastBlow = 0f;
			}
		}
	}

}
