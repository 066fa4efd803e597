/*
 * Turns a hat into a band leader's baton that steers a band and sets the music's pitch from the
 * tapping tempo. A player wearer taps by pressing or releasing any of five inputs; this pulls the
 * band container toward the hat and sends the black ball charging at the wearer. Any other wearer
 * walks to trackingPoint and taps by itself every 0.4 seconds while the band drifts back. With no
 * wearer, the black ball walks to the hat. Every tap goes through RegisterTap, whose averaged and
 * eased value sets the pitch through bandLevelController.
 */
using Rugs;
using UnityEngine;

public class HatBandLeader : MonoBehaviour
{
	public float currentBPM = 0;
	/// <summary>
	/// Smoothed tap value from RegisterTap. It starts at 1 and moves 10 percent toward each new
	/// tap.
	/// </summary>
	float timeBetweenTapsAverage = 0;

	/// <summary>
	/// Follows the average at 2 times deltaTime per step, and drives both the pitch and the band's
	/// movement speed.
	/// </summary>
	float timeBetweenTapsAverageEased = 0;

	/// <summary>
	/// Seconds since the last tap, counted up in FixedUpdate. RegisterTap briefly reuses it to hold
	/// the converted tap value.
	/// </summary>
	float timeLastTap = 0;
	bool battonUp = false;

	BallHat ballHat;
	Animator anim;

	bool withinRange = true;
	bool lastWithinRange = true;

	public Transform trackingPoint = null;

	public Transform bandPositionsContainer = null;
	Vector3 startBandPositionsPosition;

	Vector3 dist;

	Vector3 fireAtPosition;
	float countDownToFire = 0f;

	/// <summary>
	/// Ramps from 0 to 1 at 8 per second while a player wears the hat, so band movement eases in
	/// after each hat-on.
	/// </summary>
	float effectorMultiplier = 0f;

	float timeSinceWorn;

	RaycastHit rayHit;

	// After 6 whiteball presses, stop showing the key prompt
	int whiteBallPresses = 0;
	int whiteBallPressesToStopPrompt = 6;

	float timeSinceWithinRangeChange;

	public GameObject buttonPrompt = null;

	public LevelSuburbiaBand bandLevelController = null;

	AudioSource audioSource;

	// Use this for initialization
	void Start()
	{
		timeSinceWorn = 0;
		ballHat = GetComponent<BallHat>();
		ballHat.NotifyHatOn += OnHatOn;
		ballHat.NotifyHatOff += OnHatOff;

		anim = GetComponent<Animator>();

		timeBetweenTapsAverage = 1.0f;
		battonUp = false;

		if(bandPositionsContainer != null)
		{
			startBandPositionsPosition = bandPositionsContainer.position;
		}

		if(BallPerson.BlackBall != null)
		{
			BallPerson.BlackBall.autoAvoidHoles = true;
		}

		withinRange = true;

		if(buttonPrompt != null)
		{
			buttonPrompt.transform.localScale = Vector3.zero;
		}

		// Create custom audio source
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	/// <summary>
	/// Turns the elapsed time into 1 + (0.5 - elapsed) * 0.75. So 0.5 s gives 1, 0.1 s gives 1.3
	/// and 2.02 s gives about -0.14: quick taps raise the tempo and silence lowers it.
	/// </summary>
	void RegisterTap()
	{
		// Between .5 and 1.5 seconds 
		timeLastTap = 1 + (0.5f - timeLastTap) * 0.75f;
		timeBetweenTapsAverage = Mathf.Lerp(timeBetweenTapsAverage, timeLastTap, 0.1f);
		timeLastTap = 0;
	}

	void FixedUpdate()
	{
		timeLastTap += Time.deltaTime;

		if(ballHat.wearer != null)
		{
			timeSinceWorn = 0;

			if(ballHat.wearer.playerControlled && bandPositionsContainer != null)
			{
				effectorMultiplier = Mathf.MoveTowards(effectorMultiplier, 1, 8 * Time.deltaTime);

				withinRange = true;

				// Clip rapid changes in proximity
				if(withinRange != lastWithinRange)
				{
					// A change away from lastWithinRange must last more than 0.2 s before it is
					// accepted and its sound plays. Until then, withinRange is flipped back.
					timeSinceWithinRangeChange += Time.deltaTime;
					if(timeSinceWithinRangeChange > 0.2f)
					{
						lastWithinRange = withinRange;
						timeSinceWithinRangeChange = 0;
						if(withinRange)
						{
							SFXController.Play("BAND_LEADER_HAT_COME_IN_RANGE", ballHat.AudioSource, -1, -1, false);
						}
						else
						{
							SFXController.Play("BAND_LEADER_HAT_GONE_OUT_OF_RANGE", ballHat.AudioSource, -1, -1, false);
						}
					}
					else
					{
						withinRange = !withinRange;
					}
				}
				else
				{
					timeSinceWithinRangeChange = 0;
				}

				if(withinRange)
				{
					// Holding any of the five inputs counts as pressed. The baton toggles on every
					// change, so a press and a release are both taps, and only a raise plays the
					// talk animation and sound.
					if(battonUp != (WhiteBallController.P1.player.Input.GetJump() || WhiteBallController.P1.player.Input.GetFireHard() || WhiteBallController.P1.player.Input.GetFireSoft() || WhiteBallController.P1.player.Input.GetBreaking() || WhiteBallController.P1.player.Input.GetAiming()))
					{
						battonUp = !battonUp;
						anim.SetBool("BattonUp", battonUp);

						if(battonUp)
						{
							BallPerson.WhiteBall1.playFaceAnimation("TalkShort");
							ballHat.wearer.PlaySound("BRASS_BAND_BATON_RAISE_WHITEBALL");
						}

						RegisterTap();

						// Counts toggles, so one press and release adds two. The prompt shrinks
						// away exactly at the sixth.
						whiteBallPresses += 1;
						if(whiteBallPresses == whiteBallPressesToStopPrompt && buttonPrompt != null)
						{
							iTween.ScaleTo(buttonPrompt, Vector3.zero, 1); 
						}
					}
				}

				if(bandPositionsContainer != null)
				{
					// The band follows only when the eased tempo is above 0.5. Its speed is the
					// tempo times 16 times the ease-in factor, so a tempo of 1.0 gives 16 units
					// per second.
					if(timeBetweenTapsAverageEased > 0.5f && withinRange)
					{
						// The 16 is the range, could be made into a variable
						bandPositionsContainer.position = Vector3.MoveTowards(bandPositionsContainer.position, transform.position, timeBetweenTapsAverageEased * 16 * Time.deltaTime * effectorMultiplier);
					}
				}

				Update8BallHatRetreaval();
			}
			else
			{
				withinRange = true;

				if(ballHat.wearer != null && trackingPoint != null)
				{
					dist = trackingPoint.position - ballHat.wearer.GetPosition();
					// Walks the wearer back only once it is more than 4 units from trackingPoint.
					if(dist.sqrMagnitude > 16)
					{
						ballHat.wearer.SetWalkTowards(trackingPoint, 18, 0.05f);
					}
				}

				if(bandPositionsContainer != null)
				{
					bandPositionsContainer.position = Vector3.MoveTowards(bandPositionsContainer.position, 
						startBandPositionsPosition, 25 * Time.deltaTime * timeBetweenTapsAverageEased);
				}

				// Non-player wearers tap every 0.4 seconds, which holds the tempo just under
				// 1.075.
				if(timeLastTap > 0.4f)
				{
					battonUp = !battonUp;
					anim.SetBool("BattonUp", battonUp);

					ballHat.wearer.PlaySound("BRASS_BAND_BATON_RAISE_8BALL", true);
					RegisterTap();
				}
			}
		}
		else
		{
			if(BallPerson.BlackBall != null)
			{
				// The black ball walks to the unworn hat after 0.5 s, or 2 s when magic. If it is
				// down once the wait is over, the wait starts again.
				if((timeSinceWorn > 0.5f && !BallPerson.BlackBall.isMagic) || (timeSinceWorn > 2f && BallPerson.BlackBall.isMagic))
				{
					if(BallPerson.BlackBall.isStanding())
					{
						BallPerson.BlackBall.SetWalkTowards(transform.position, 28, 0.1f);	
					}
					else
					{
						timeSinceWorn = 0;
					}
				}
				else
				{
					timeSinceWorn += Time.deltaTime;
				}
			}
		}

		// After 2 s with no tap, a tap is registered anyway, which drags the average down.
		if(timeLastTap > 2.0f)
		{
			RegisterTap();
		}

		timeBetweenTapsAverageEased = Mathf.Lerp(timeBetweenTapsAverageEased, timeBetweenTapsAverage, Time.deltaTime * 2);
		if(bandLevelController != null)
		{
			bandLevelController.SetPitch(timeBetweenTapsAverageEased * currentBPM);
		}

		anim.SetBool("InRange", withinRange);
	}

	/// <summary>
	/// Runs on each player-worn step. When no band members remain, the black ball screams and
	/// nothing else happens. Otherwise it walks toward the wearer until it is within 29 units on
	/// the flat, then aims and counts down 0.3 s while the camera focuses on it.
	/// </summary>
	void Update8BallHatRetreaval()
	{
		if(BallPerson.BlackBall == null)
		{
			return;
		}

		if(bandLevelController != null)
		{
			if(bandLevelController.ActiveBandMemberCount() == 0)
			{
				if(BallPerson.BlackBall != null)
				{
					BallPerson.BlackBall.playFaceAnimation("Scream");
				}

				return;
			}
		}

		if(countDownToFire > 0)
		{
			countDownToFire -= Time.deltaTime;
			BallPerson.BlackBall.CameraFocusStart();

			if(countDownToFire <= 0)
			{
				dist = fireAtPosition - BallPerson.BlackBall.GetPosition();
				dist.y = 0;

				if(BallPerson.BlackBall.isStanding())
				{
					// Finally line checl
					if(Physics.SphereCast(BallPerson.BlackBall.GetPosition(), BallPerson.BlackBall.ballRadius, dist, out rayHit))
					{
						// If the sphere cast along the flat aim direction first hits a Hole, the
						// launch is called off.
						if(rayHit.collider != null)
						{
							if(rayHit.collider.gameObject.CompareTag("Hole"))
							{
								countDownToFire = 0;
								return;
							}
						}
					}

					// Otherwise the ball is knocked over and sent at 120 units per second toward
					// the position locked when the countdown began.
					BallPerson.BlackBall.HoldRollForXSeconds(0.2f);
					BallPerson.BlackBall.KnockOver();		
					BallPerson.BlackBall.rb.velocity = dist.normalized * 120;	
					BallPerson.BlackBall.PlaySound("BRASS_BAND_8BALL_ATTACK");
				}
			}
		}
		else
		{
			dist = ballHat.wearer.GetPosition() - BallPerson.BlackBall.GetPosition();
			dist.y = 0;

			// Compares the squared flat distance with 29 * 29 = 841, which avoids a square root.
			if(dist.sqrMagnitude > (29 * 29))
			{
				BallPerson.BlackBall.SetWalkTowards(ballHat.wearer.GetPosition(), 
					34, 0.05f);	
			}
			else if(BallPerson.BlackBall.isStanding())
			{
				fireAtPosition = ballHat.wearer.GetPosition();
				BallPerson.BlackBall.CameraFocusStart();
				countDownToFire = 0.3f;
			}
		}
	}

	void OnHatOn()
	{
		// OnHatOff unsubscribes through ballHat.wearer, so the wearer must still be set at that
		// point.
		ballHat.wearer.OnDelegateCollisionEnter += OnBallCollisionEnter;
		effectorMultiplier = 0;
		if(bandPositionsContainer != null)
		{
			// Dereferences bandLevelController, so it must be assigned whenever
			// bandPositionsContainer is.
			bandPositionsContainer.position = bandLevelController.GetBandCenter();
		}

		if(ballHat.wearer.playerControlled && whiteBallPresses < whiteBallPressesToStopPrompt && buttonPrompt != null)
		{
			iTween.ScaleTo(buttonPrompt, Vector3.one * 0.8f, 1); 
		}
	}

	void OnHatOff()
	{
		effectorMultiplier = 0;
		if(buttonPrompt != null)
		{
			iTween.ScaleTo(buttonPrompt, Vector3.zero, 1); 
		}	

		ballHat.wearer.OnDelegateCollisionEnter -= OnBallCollisionEnter;	
	}

	void OnBallCollisionEnter(Collision col)
	{
		BallPerson otherBallPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(otherBallPerson != null)
		{
			// A player wearer hit by a ball person fast enough to knock it over is knocked over
			// itself.
			if(otherBallPerson.isFastEnoughToKnockOver(60) && ballHat.wearer.playerControlled)
			{
				ballHat.wearer.HoldRollForXSeconds(0.2f);
				ballHat.wearer.KnockOver();
			}
		}
	}
}
