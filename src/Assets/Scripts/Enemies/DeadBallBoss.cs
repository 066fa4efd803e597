/*
 * Runs a boss made of a cluster of dead balls held by a ghost, as a state machine: the
 * monsterState setter performs one-time entry actions, and FixedUpdate applies per-step forces and
 * timed transitions. After an intro coroutine pulls the balls in, each round the boss goes prone
 * and is knocked. It then spits out up to four balls of the current set and turns to heavy stone
 * while the ghost hunts, before calling the ghost back to suck the survivors in. Pot events count
 * down ballsOut; an emptied set leads to laying a bubble-boy egg, and potting that advances
 * currentSet until five sets end the fight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;
using System.Linq;

public class DeadBallBoss : MonoBehaviour
{
	/// <summary>
	/// Sizes targetPositions, so the returning and grouped balls together can number at most 50 for
	/// the layout.
	/// </summary>
	private int MAX_CHILDREN = 50;

	//STATIC
	internal static bool Cheated = false;

	float ballSpawnCount = 3;

	/// <summary>
	/// Smoothed toward a target based on the child count in each FixedUpdate; the sphere collider
	/// radius is this plus 3.
	/// </summary>
	public float currentRadius = 30;
	public float ballLerpSpeed = 10;

	public float throbSpeed = 1;
	public float throbSpread = 0.1f;
	public float throbMagnitude = 1;

	public Transform ballChildContainer;
	/// <summary>
	/// Seconds spent in Stone before the ghost is called back.
	/// </summary>
	public float timeUntilCallBack = 10;
	Vector3[] targetPositions;

	int bubbleBoyCount;
	/// <summary>
	/// Index into ballSets, ballSetTotal, ballSetPotted and bubbleBoyDeadBalls; it advances by one
	/// per potted bubble boy, and 5 ends the fight.
	/// </summary>
	int currentSet = 0;


	public Color stoneColour;
	public Color proneColour;

	enum BunchingMode
	{
		Regular,
		Throbbing,
	}

	enum MonsterState
	{
		Idle,
		Prone,
		SendingOutBalls,
		ChangingToStone,
		Stone,
		CallingMonsterBack,
		MosterReturned,
		MoveToLayEgg,
		LayEgg,
		Dying,
		Dead
	}

	public SphereCollider cameraFocus;
	public CameraTrackWithOptionalValues cameraTrackWithOptionalValues;

	private float timeInState;

	Vector3 tv;
	Vector3 positionStartedProne;

	SphereCollider sphereCollider;
	Rigidbody rb;
	/// <summary>
	/// Balls flying toward the blob; each becomes a child once within 3 units of its target.
	/// </summary>
	List<EndBossDeadBall> returningToEndBossDeadBalls;
	/// <summary>
	/// Balls parented under ballChildContainer and placed by local position.
	/// </summary>
	List<EndBossDeadBall> childDeadBalls;
	/// <summary>
	/// Six lists: indices 0 to 4 hold the regular sets filled by DeadBallStartJoin, and index 5
	/// starts with the bubble boys.
	/// </summary>
	List<List<EndBossDeadBall>> ballSets;
	/// <summary>
	/// Largest size each set has reached, used as the denominator for its pillar progress.
	/// </summary>
	int[] ballSetTotal;
	int[] ballSetPotted;

	/// <summary>
	/// Balls released this round that are not yet potted; when a pot brings it to zero, the ghost
	/// is called back.
	/// </summary>
	int ballsOut;

	public EndBossDeadBall[] bubbleBoyDeadBalls;

	List<EndBossDeadBall> ballsToAddAtStart;
	/// <summary>
	/// Balls released from the blob; when the ghost returns, those not dead rejoin.
	/// </summary>
	List<EndBossDeadBall> resurectedBalls;

	public ParticleSystem particleSystem;

	public EndBossDeadBall[] debugListOfDeadBalls;
	public BossGhost ghost;

	public BubbleBoyBossDisplay bubbleBoyPillars;

	private BunchingMode bunchingMode;

	private MonsterState _monsterState;

	bool onGround;
	bool playingIntro;

	AudioSource audioSource;

	/// <summary>
	/// Assigning runs the entry actions for the new state even when it equals the current one, but
	/// timeInState resets only on a real change; some entries assign again, chaining straight into
	/// MoveToLayEgg.
	/// </summary>
	private MonsterState monsterState
	{
		get
		{
			return _monsterState;
		}
		set
		{
			if (_monsterState != value)
			{
				timeInState = 0;
			}

			_monsterState = value;

			switch (_monsterState)
			{
				case MonsterState.Idle:
					bunchingMode = BunchingMode.Throbbing;
					ghost.state = BossGhost.GhostStates.ReturningToHidingPlace;
					ghost.anim.Play("Hurt", 1);
					ghost.anim.Play("Hurt", 1);
					//check to see if this set is to ball yet
					if(ballSets[currentSet].Count == 0)
					{
						// With no balls left in the current set, the round goes straight to moving
						// into position to lay the set's bubble boy.
						monsterState = MonsterState.MoveToLayEgg;
					}
					break;
				case MonsterState.Prone:

					// Stored so FixedUpdate can tell how far the boss has been pushed since
					// becoming prone.
					positionStartedProne = transform.position;

					bunchingMode = BunchingMode.Throbbing;
					ghost.state = BossGhost.GhostStates.ReturningToHidingPlace;

					ghost.anim.Play("Hurt", 1);
					ghost.anim.Play("Ready", 0);

					for (int i = childDeadBalls.Count; --i >= 0;)
					{

						childDeadBalls[i].targetColor = proneColour;
					}


					break;
				case MonsterState.SendingOutBalls:
					ghost.anim.Play("Idle", 1);
					ghost.anim.Play("Idle", 0);
					break;
				case MonsterState.ChangingToStone:
					ballsOut = 0;
					// Up to four passes, each taking the head of the current set: dead balls or
					// ones without a ballPerson are dropped, and the others are released and
					// counted in ballsOut.
					for (int i = 0; i < 4; i++)
					{
						if (ballSets[currentSet].Count == 0)
						{
							break;
						}
						var ball = ballSets[currentSet][0];
						if (ball.dead || ball.ballPerson == null)
						{
							ballSets[currentSet].Remove(ball);
						}
						else
						{
							ResurectBall(ballSets[currentSet][0]);
							ballsOut++;
						}
					}

					// If nothing could be released, the set is treated as exhausted and the stone
					// phase is skipped.
					if (ballsOut <= 0)
					{
						monsterState = MonsterState.MoveToLayEgg;
						return;
					}

					Rugs.SFXController.Play("BOSS_BALL_SPIT_OUT_BALLS", audioSource, -1, -1, false);

					particleSystem.Stop();


					bunchingMode = BunchingMode.Regular;

					for (int i = childDeadBalls.Count; --i >= 0;)
					{
						childDeadBalls[i].targetColor = stoneColour;
					}

					// Cleared so the Stone phase keeps pushing down until the next floor
					// collision.
					onGround = false;

					break;
				case MonsterState.Stone:

					Rugs.SFXController.Play("BOSS_BALL_GHOST_START_CHASE", audioSource, -1, -1, false);
					// Heavy and undamped, so the downward force in FixedUpdate drives it to the
					// floor and bumps hardly move it.
					rb.velocity = Vector3.zero;
					rb.mass = 1000;
					rb.drag = 0;

					onGround = false;


					ghost.state = BossGhost.GhostStates.Hunting;

					break;
				case MonsterState.CallingMonsterBack:
					ghost.state = BossGhost.GhostStates.ReturningToHidingPlace;
					break;
				case MonsterState.MosterReturned:

					Rugs.SFXController.Play("BOSS_BALL_GHOST_RETURN", audioSource, -1, -1, false);
					// ballsOut of zero means every released ball was potted, so there is nothing
					// to suck back.
					if (ballsOut == 0)
					{
						ghost.anim.Play("Hurt", 1);
					}
					else
					{
						ghost.anim.Play("Suck", 1);
						Rugs.SFXController.Play("BOSS_BALL_SUCKING", audioSource, -1, -1, false);
					}


					//suck em back in
					for (int i = resurectedBalls.Count; --i >= 0;)
					{
						// Balls in the dead state stay out, but the list is cleared either way.
						if (resurectedBalls[i].state != EndBossDeadBall.States.dead)
						{
							DeadBallStartJoin(resurectedBalls[i]);
						}
					}
					resurectedBalls.Clear();

					particleSystem.Play();

					for (int i = childDeadBalls.Count; --i >= 0;)
					{
						childDeadBalls[i].targetColor = Color.white;
					}

					// Restores the light body used outside the stone phase.
					rb.mass = 1;
					rb.drag = 0;

					break;
				case MonsterState.MoveToLayEgg:

					ghost.anim.Play("LayEgg", 1);

					break;
				case MonsterState.LayEgg:

					Rugs.SFXController.Play("BOSS_BALL_BIRTHING", LevelController.instance.audioSourceNoneLooping, -1, -1, false);

					audioSource.Stop();

					// Releases bubbleBoyDeadBalls[currentSet]; potting it reaches
					// OnBubbleBoyPotted through OnBallEvent.
					ResurectBubbleBall();

					break;
				case MonsterState.Dying:

					Rugs.SFXController.Play("BOSS_BALL_DYING_AND_EXPLODING", LevelController.instance.audioSourceNoneLooping, -1, -1, false);

					ghost.anim.Play("Hurt", 1);
					ghost.state = BossGhost.GhostStates.Dead;

					break;
				case MonsterState.Dead:

					LevelController.instance.audioSource.Stop();

					audioSource.Stop();

					// Each call removes the head of childDeadBalls, which is what ends this loop.
					while (childDeadBalls.Count > 0)
					{
						FireOutAllBallsToTheirDeathsHaHaHaTheIdiots(childDeadBalls[0]);
					}
					ghost.anim.Play("Hurt", 1);
					particleSystem.Stop();
					break;

				default:
					break;
			}
		}
	}

	// Use this for initialization
	void Start()
	{
		// Boss loops play on this added source; LayEgg and Dead stop it while level audio plays on
		// separately.
		audioSource = gameObject.AddComponent<AudioSource>();


		currentSet = 0;

		ballSets = new List<List<EndBossDeadBall>>();
		childDeadBalls = new List<EndBossDeadBall>();

		// Every EndBossDeadBall under the container at load; all are hidden below and revealed one
		// by one as the intro joins them.
		ballsToAddAtStart = new List<EndBossDeadBall>(ballChildContainer.GetComponentsInChildren<EndBossDeadBall>());

		ballSetTotal = new int[6];
		ballSetPotted = new int[6];

		// Five lists are created here, and the bubble-boy list is appended as index 5.
		for (int i = 0; i < 5; i++)
		{
			ballSetPotted[i] = 0;
			ballSetTotal[i] = 0;
			List<EndBossDeadBall> ballSet = new List<EndBossDeadBall>();

			ballSets.Add(ballSet);
		}

		//separately add the bubble boys

		ballSets.Add(new List<EndBossDeadBall>(bubbleBoyDeadBalls));

		//hide all until the right time
		for (int i = 0; i < ballsToAddAtStart.Count; i++)
		{
			ballsToAddAtStart[i].gameObject.SetActive(false);
		}

		resurectedBalls = new List<EndBossDeadBall>();

		rb = GetComponent<Rigidbody>();
		returningToEndBossDeadBalls = new List<EndBossDeadBall>();
		sphereCollider = GetComponent<SphereCollider>();
		targetPositions = new Vector3[MAX_CHILDREN];
		bunchingMode = BunchingMode.Throbbing;

		if (ghost != null)
		{
			ghost.state = BossGhost.GhostStates.ReturningToHidingPlace;
		}


		// playingIntro stays true until this coroutine ends, which keeps Idle from moving on to
		// Prone.
		StartCoroutine(TempAddBallsFromFloor());

		LevelController.instance.OnBallEvent += OnBallEvent;
	}

	private void OnBallEvent(BallEventType ballEvent, BallPerson bp)
	{
		// Only pots of non-white balls count.
		if(ballEvent != BallEventType.Pot || bp.ballPersonType == BallPerson.BallPersonType.White)
		{
			return;
		}

		// Stone-type balls are the bubble boys released by LayEgg.
		if(bp.ballPersonType == BallPerson.BallPersonType.Stone)
		{
			OnBubbleBoyPotted();
		}
		else
		{
			ballSetPotted[currentSet]++;

			// Example: with 8 balls recorded for the set and 3 potted, the pillar gets 3/8 =
			// 0.375.
			bubbleBoyPillars.SetPercentComplete((float)ballSetPotted[currentSet] / ballSetTotal[currentSet], currentSet);

			ballsOut--;
			if(ballsOut <= 0)
			{
				monsterState = MonsterState.CallingMonsterBack;
			}
		}
	}

	private void OnBubbleBoyPotted()
	{
		bubbleBoyPillars.SetComplete(currentSet);

		currentSet++;
		
		Rugs.SFXController.Play("BOSS_BALL_BIRTHED_BALL_POTTED", LevelController.instance.audioSourceNoneLooping, -1, -1, false);

		// currentSet reaching 5 means every regular set is done, so the boss dies instead of
		// starting a new round.
		if (currentSet < 5)
		{
			Rugs.SFXController.Play("BOSS_BALL_SICKLOOP", audioSource, -1, -1, false);
			monsterState = MonsterState.Idle;
		}
		else
		{
			monsterState = MonsterState.Dying;
		}
	}

	private void FixedUpdate()
	{
		// Time.deltaTime inside FixedUpdate gives the fixed step, so timeInState counts seconds.
		timeInState += Time.deltaTime;

		switch (_monsterState)
		{
			case MonsterState.Idle:
				if (timeInState > 1 && !playingIntro)
				{
					monsterState = MonsterState.Prone;
				}
				break;
            case MonsterState.Prone:
                // Pushing the prone boss far enough also releases the balls, like a direct hit;
                // the squared distance is compared with 225, i.e. 15 units.
                if (RugsUtilities.Vector3XZSqrDistance(positionStartedProne, transform.position) > 15*15)
                {
                    monsterState = MonsterState.SendingOutBalls;
                }

                break;
            case MonsterState.SendingOutBalls:
                // After 0.25 s, the ChangingToStone block below also runs each step; after 1 s,
                // the state switches to it with its entry actions.
                if (timeInState > 1)
                {
                    monsterState = MonsterState.ChangingToStone;
                }

                if (timeInState > 0.25f)
                {
                    goto case MonsterState.ChangingToStone;
                }

                break;
            case MonsterState.LayEgg:

                // Spring toward world point (0, 35, 0), with velocity damped by 0.8 each step; at
                // (10, 5, 0) the force is (-500, 1500, 0). The same block drives MoveToLayEgg,
                // ChangingToStone, Dying and Dead.
                tv = -transform.position;
                tv.y = 35 - transform.position.y;
                tv *= 50;
                rb.velocity *= 0.8f;
                rb.AddForce(tv);
                break;
            case MonsterState.MoveToLayEgg:

                tv = -transform.position;
                tv.y = 35 - transform.position.y;
                tv *= 50;
                rb.velocity *= 0.8f;
                rb.AddForce(tv);

                if(timeInState > 1.5f)
                {
                    monsterState = MonsterState.LayEgg;
                }

                break;
            case MonsterState.ChangingToStone:

                //fly in
                tv = -transform.position;
                tv.y = 35 - transform.position.y;
                tv *= 50;
                rb.velocity *= 0.8f;
                rb.AddForce(tv);

                if (timeInState > 1.5f)
                {
                    monsterState = MonsterState.Stone;
                }

                break;
            case MonsterState.Stone:

                if (!onGround)
                {
                    // Forced down until OnCollisionEnter sees the floor and sets onGround.
                    rb.AddForce(Vector3.down * 200000);
                }

                rb.angularVelocity *= 0.5f;

                if (timeInState > timeUntilCallBack)
                {
                    monsterState = MonsterState.CallingMonsterBack;
                }

                break;
            case MonsterState.CallingMonsterBack:

                // Waits at least 2 s and for the ghost to report it reached its hiding place.
                if (timeInState > 2 && ghost.arrivedAtHidingPlace)
                {
                    monsterState = MonsterState.MosterReturned;
                }

                break;
            case MonsterState.MosterReturned:

                // Moves on once every released ball was potted or after 2 s of sucking.
                if (ballsOut == 0 || timeInState > 2)
                {
                    Rugs.SFXController.Play("BOSS_BALL_SUCKING_END", audioSource, -1, -1, false);
                    monsterState = MonsterState.Idle;
                }

                break;
            case MonsterState.Dying:
                tv = -transform.position;
                tv.y = 35 - transform.position.y;
                tv *= 50;
                rb.velocity *= 0.8f;
                rb.AddForce(tv);

                if (timeInState > 3)
                {
                    monsterState = MonsterState.Dead;
                }
                break;
            case MonsterState.Dead:
                tv = -transform.position;
                tv.y = 35 - transform.position.y;
                tv *= 50;
                rb.velocity *= 0.8f;
                rb.AddForce(tv);

                // Called on every fixed step while in Dead.
                BossLevelController.Instance.FinishLevel();

                break;
            default:
				break;
		}

		if (monsterState == MonsterState.Stone)
		{
			// Stone packs tighter: 20 children give a target of 0.182 * 20 = 3.64.
			currentRadius = Mathf.Lerp(currentRadius, 0.182f * childDeadBalls.Count, 5 * Time.deltaTime);
		}
		else
		{
			// Otherwise, 20 children give max(1, 5 - 10) + 5.04 = 6.04, and 4 children give 3 +
			// 1.008 = 4.008.
			currentRadius = Mathf.Lerp(currentRadius, Mathf.Max(1, 5 - childDeadBalls.Count * 0.5f) + 0.252f * childDeadBalls.Count, Time.deltaTime);
		}
		sphereCollider.radius = currentRadius + 3;

		// Woken each step so the body stays simulated while the state machine drives it.
		if (rb.IsSleeping())
		{
			rb.WakeUp();
		}

		UpdateBlobTargetPositions();
	}

	IEnumerator TempAddBallsFromFloor()
	{
		playingIntro = true;

		// Heavy and damped while the balls are pulled in; restored to mass 1 and no drag at the
		// end.
		rb.mass = 1000;
		rb.drag = 0.4f;

		ghost.anim.Play("Suck", 1);
		Rugs.SFXController.Play("BOSS_BALL_SUCKING_INTRO", audioSource, -1, -1, false);

		if (!Cheated)
			yield return new WaitForSeconds(1);

		cameraTrackWithOptionalValues.trackThis = cameraFocus.transform;
		cameraTrackWithOptionalValues.disableAimWalk = true;
		CameraManager.instance.SetSoloTarget(cameraFocus);


		float waitForNextOne = 2.05f;

		waitForNextOne = 1.25f;

		if(Cheated)
		{
			waitForNextOne = 0.1f;
		}

		float delay = waitForNextOne;

		bubbleBoyCount = bubbleBoyDeadBalls.Length;

		// Bubble boys join one at a time, with gaps starting at 1.25 s and shrinking 0.1 s per
		// ball (1.25, 1.15, 1.05 and so on).
		for (int i = 0; i < bubbleBoyDeadBalls.Length; i++)
		{
			DeadBallStartJoin(bubbleBoyDeadBalls[i]);
			delay = waitForNextOne;

			while (delay > 0)
			{
				yield return null;
				delay -= Time.deltaTime;
			}

			ghost.anim.Play("Suck", 1);
			waitForNextOne -= 0.1f;
		}

		// The first four container balls follow, with gaps continuing from that value and
		// shrinking 0.5 s each; a gap at or below zero joins the next ball without waiting a
		// frame. The container must hold at least four balls.
		for (int i = 0; i < 4; i++)
		{
			DeadBallStartJoin(ballsToAddAtStart[i]);

			delay = waitForNextOne;

			while (delay > 0)
			{
				yield return null;
				delay -= Time.deltaTime;
			}

			waitForNextOne -= 0.5f;
		}

		// Camera goes back to following the first white ball.
		cameraTrackWithOptionalValues.disableAimWalk = false;
		cameraTrackWithOptionalValues.trackThis = BallPerson.WhiteBall1.sphere.transform;
		CameraManager.instance.SetSoloTarget(null);

		// The remaining balls join quickly, with gaps of 0.05, 0.065 and 0.08 s, growing 15 ms
		// each time.
		waitForNextOne = 0.05f;

		for (int i = 4; i < ballsToAddAtStart.Count; i++)
		{
			DeadBallStartJoin(ballsToAddAtStart[i]);

			delay = waitForNextOne;

			while (delay > 0)
			{
				yield return null;
				delay -= Time.deltaTime;
			}

			waitForNextOne += 15 / 1000f;
		}

		if (!Cheated)
		{
			delay = 3;
			while (delay > 0)
			{
				yield return null;
				delay -= Time.deltaTime;
			}
		}

		rb.mass = 1;
		rb.drag = 0;


		// Lets Idle move on to Prone.
		playingIntro = false;

		ghost.anim.Play("Happy", 1);
		Rugs.SFXController.Play("BOSS_BALL_SICKLOOP", audioSource, -1, -1, false);
	}

	private void OnCollisionEnter(Collision collision)
	{
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollision(collision);

		// Only a ball person that is not standing counts as a hit, and only Prone reacts to it by
		// releasing balls.
		if (ballPerson != null && !ballPerson.isStanding())
		{
			switch (monsterState)
			{
				case MonsterState.Prone:

					Rugs.SFXController.Play("BOSS_BALL_HIT_ONE", ballPerson.audioSource, -1, -1, false);
					monsterState = MonsterState.SendingOutBalls;

					break;
				case MonsterState.SendingOutBalls:
					break;
				case MonsterState.ChangingToStone:
					break;
				case MonsterState.Stone:
					break;
				case MonsterState.CallingMonsterBack:
					break;
				case MonsterState.MosterReturned:
					break;
				default:
					break;
			}
		}
		else if (collision.gameObject.layer == KEY.LAYER_FLOOR && !onGround)
		{
			if (monsterState == MonsterState.Stone)
			{
				Rugs.SFXController.Play("BOSS_BALL_SLAM_TO_GROUND", LevelController.instance.audioSourceNoneLooping, -1, -1, false);

				rb.drag = 1;
				rb.velocity *= 0.1f;

				CameraManager.instance.ApplyScreenShake(3);
				WhiteBallController.P1.Vibrate(0.6f, 0.3f, 0.1f, 0.98f);

				WhiteBallController.P1.ballPerson.KnockOver();
				WhiteBallController.P1.ballPerson.HoldRollForXSeconds(0.1f);

				// Throws the first white ball away from the boss centre.
				BallPerson.WhiteBall1.rb.AddExplosionForce(1600, transform.position, 80);
			}
			onGround = true;
		}
	}

	void ResurectBubbleBall()
	{
		// Indexed by currentSet, so there must be a bubble boy for each set that reaches LayEgg.
		var ball = bubbleBoyDeadBalls[currentSet];

		ResurectBall(ball);
		Rugs.SFXController.Play("BALL_SPIRIT_LOOP_0", ball.ballPerson.audioSource, -1, -1, false);
	}

	void ResurectBall(EndBossDeadBall deadBall)
	{
		// Taken out of the blob and out of its set, then kept in resurectedBalls until the ghost
		// returns.
		childDeadBalls.Remove(deadBall);
		if (deadBall.setIndex != -1)
			ballSets[deadBall.setIndex].Remove(deadBall);

		resurectedBalls.Add(deadBall);
		deadBall.transform.SetParent(null);
		deadBall.state = EndBossDeadBall.States.transforming;
		deadBall.rb.velocity = Vector3.zero;

		// The explosion uses an upward modifier of 200, so the ball is also lifted.
		deadBall.rb.AddExplosionForce(1000, transform.position, 1000, 200);
	}

	void FireOutAllBallsToTheirDeathsHaHaHaTheIdiots(EndBossDeadBall deadBall)
	{
		childDeadBalls.Remove(deadBall);
		if (deadBall.setIndex != -1)
			ballSets[deadBall.setIndex].Remove(deadBall);

		resurectedBalls.Add(deadBall);
		deadBall.transform.SetParent(null);
		// Same detach as ResurectBall, but the state is fireToDeath, velocity is not zeroed and
		// there is no upward lift.
		deadBall.state = EndBossDeadBall.States.fireToDeath;
		deadBall.rb.AddExplosionForce(1000, transform.position, 1000);

	}






	void DeadBallStartJoin(EndBossDeadBall deadBall)
	{
		// Each ball is recorded in its set once; the total keeps the largest size ever reached, so
		// balls removed later do not shrink the progress denominator.
		if(deadBall.setIndex != -1 && !ballSets[deadBall.setIndex].Contains(deadBall))
		{
			ballSets[deadBall.setIndex].Add(deadBall);
			ballSetTotal[deadBall.setIndex] = System.Math.Max(ballSetTotal[deadBall.setIndex], ballSets[deadBall.setIndex].Count);

		}

		resurectedBalls.Remove(deadBall);
		// UpdateBlobTargetPositions pulls returning balls in and parents each one when it arrives.
		returningToEndBossDeadBalls.Add(deadBall);
		deadBall.gameObject.SetActive(true);
		var extra = deadBall.GetComponent<CrowdSeparatorAdditionalItem>();
		if (extra != null)
		{
			extra.crowdSeparatorItem.repelForceMultiplier = 1;
			extra.crowdSeparatorItem.radius = 5;
		}


		deadBall.targetColor = Color.white;
		deadBall.targetColor.a = 255;
		deadBall.transform.SetParent(null);
		deadBall.state = EndBossDeadBall.States.grouped;

	}

	/// <summary>
	/// Snuck into the array, be carefull
	/// </summary>

	void DeadBallJoined(int index)
	{

		// Called from the layout loop with a returning index; it changes both lists while that
		// loop is still running.
		EndBossDeadBall deadBall = returningToEndBossDeadBalls[index];
		returningToEndBossDeadBalls.RemoveAt(index);

		deadBall.transform.SetParent(ballChildContainer);

		childDeadBalls.Add(deadBall);
	}

	void UpdateBlobTargetPositions()
	{
		// With one or two children, only fixed targets are set and no ball is moved this step.
		if (ballChildContainer.childCount == 1)
		{
			targetPositions[0] = Vector3.zero;
			return;
		}
		else if (ballChildContainer.childCount == 2)
		{
			targetPositions[0] = Vector3.left * 0.5f;
			targetPositions[1] = Vector3.right * 0.5f;
			return;
		}

		// Slots below childDeadBalls.Count are grouped children, and the rest map to returning
		// balls.
		int ballCount = returningToEndBossDeadBalls.Count + childDeadBalls.Count;

		for (int i = ballCount; --i >= 0;)
		{
			RugsUtilities.DistributeAroundASphere(ballCount, i, ref tv);

			switch (bunchingMode)
			{
				case BunchingMode.Throbbing:
					// The radius swings by up to throbMagnitude over time, with each slot's phase
					// offset by throbSpread.
					tv *= currentRadius + throbMagnitude * Mathf.Sin(i * throbSpread + Time.timeSinceLevelLoad * throbSpeed);
					break;
				case BunchingMode.Regular:
					tv *= currentRadius;
					break;
				default:
					break;
			}

			targetPositions[i] = tv;

			if (i < childDeadBalls.Count)
			{
				Transform mDeadBall = childDeadBalls[i].transform;
				// Children move in the container's local space, at most ballLerpSpeed per second.
				mDeadBall.localPosition = Vector3.MoveTowards(mDeadBall.localPosition, targetPositions[i], ballLerpSpeed * Time.deltaTime);
			}
			else
			{
				int j = i - childDeadBalls.Count;
				EndBossDeadBall mDeadBall = returningToEndBossDeadBalls[j];

				// Returning balls aim at targetPositions[j] converted to world space by the boss
				// transform, at their own lerp speed.
				tv = transform.TransformPoint(targetPositions[j]);
				mDeadBall.transform.position = Vector3.MoveTowards(mDeadBall.transform.position, tv, mDeadBall.ballLerpSpeed * Time.deltaTime);

				// Within 3 units, the ball joins; the child count grows by one, so the split
				// between children and returning balls shifts for the lower slots still to be
				// visited.
				if (Vector3.Distance(tv, mDeadBall.transform.position) < 3)
				{
					DeadBallJoined(j);
				}
			}
		}
	}
}
