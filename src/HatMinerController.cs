/*
 * Gives the ball wearing this hat a grappling hook, which it uses to climb out of a pocket after
 * being potted and to fish potted balls back out of nearby pockets. Two state machines work
 * together: a behaviour state and a hook state, whose property setters run entry actions once,
 * while FixedUpdate advances each by timers and positions and then redraws the rope. Being potted
 * arrives through the wearer's potted notification and starts the in-hole chain. Each failed climb
 * breaks off hook pieces, and once none are left the hat destroys itself. A static list of live
 * hats keeps two hats from fishing the same pocket.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rugs;

public class HatMinerController : MonoBehaviour
{

	/// <summary>
	/// Registry of live hats, created in the first Awake; each instance adds itself in Awake and
	/// removes itself in OnDestroy, and AreAnyOtherHatsUsingThisPocket scans it.
	/// </summary>
	public static List<HatMinerController> minerHats = null;

	private BallHat ballhat;
	private BallPerson bp;
	private BallPerson.BallPersonType ballPersonType;
	
	// The pocket we're currently using.
	internal TablePoly.TableHole pocket;

	public Rigidbody grapplingHook;
	public Collider grapplingHookCollider;


	public LineRenderer lineRenderer;
	public RugsElasticEaserVector3 ropeMidPointEaser;
	public ParticleSystem fireParticles;

	private Quaternion upright;

	/// <summary>
	/// Seconds since the last state assignment; the state setter zeroes it and FixedUpdate adds to
	/// it, while some states reset or clamp it themselves to repeat or hold a phase.
	/// </summary>
	private float timeInState = 0;
	/// <summary>
	/// Cycles from 0 to 1.5 s while hooking down to make the hook bob on the rim.
	/// </summary>
	private float throbTimer = 0;

	/// <summary>
	/// Zeroed by every ball hitting the hook; it gates the hooking-down transition (2 s) and hook
	/// breaking on reel-in (1 s).
	/// </summary>
	private float timeSinceHitByPlayer = 0;

	/// <summary>
	/// Number of hook pieces broken off so far; it indexes grappleMeshes and hookBits, lengthens
	/// the InHole wait and ends the hat when it reaches MAX_HOOKS_BROKEN.
	/// </summary>
	private int attemptsToGetOutOfHole = 0;
	private BallPerson justSavedBallPerson = null;

	private Vector3 tv;
	private Vector3 tv2;
	private Vector3[] lineRendererPositions;

	/// <summary>
	/// Captured in Start relative to the hat; the InHat entry and the throw-out restore the hook
	/// from it.
	/// </summary>
	private Vector3 grapplingHookStartLocalPosition;

	/// <summary>
	/// Indexed by the broken-piece count in AdvanceHookBreak, so it needs at least as many entries
	/// as hookBits.
	/// </summary>
	public Mesh[] grappleMeshes;
	public MeshFilter grappleMeshFilter;
	public MeshCollider grappleMeshCollider;

	private Quaternion grapplingHookStartLocalRotation;
	private MeshRenderer mainMesh;

	public GameObject[] hookBits;

	/// <summary>
	/// Set from hookBits.Length in Awake.
	/// </summary>
	private int MAX_HOOKS_BROKEN;

	/// <summary>
	/// Flight time in seconds handed to the launch calculation for both throws; in the throw-out
	/// state the hook also changes layer at half of it and reeling starts after all of it.
	/// </summary>
	public float throwInTime = 2;

	public float throwInDistanceFromHole = 22;
	/// <summary>
	/// Strength of the periodic tug toward the pocket during InHoleReelingIn.
	/// </summary>
	public float throwInTugPower = 1200;

	/// <summary>
	/// An idle hat fires only when the pocket is within this distance and walks toward it
	/// otherwise; while fishing it is also the leash radius around the pocket.
	/// </summary>
	private float fireTowardsHoleRange = 35;

	enum MinerGrapplingHookStates
	{
		InHat,
		OutOfHat,
		ReturningToHat,
	}
	private MinerGrapplingHookStates _hookState;
	/// <summary>
	/// Setter runs entry actions: InHat reparents to the hat as kinematic and restores the start
	/// pose, OutOfHat detaches and hands the hook to physics, ReturningToHat detaches but stays
	/// kinematic so FixedUpdate moves it by hand.
	/// </summary>
	private MinerGrapplingHookStates hookState
	{
		get { return _hookState; }

		set
		{

			_hookState = value;

			switch (_hookState)
			{
				case MinerGrapplingHookStates.InHat:

					grapplingHook.isKinematic = true;
					grapplingHook.transform.SetParent(ballhat.transform);
					grapplingHook.transform.localPosition = grapplingHookStartLocalPosition;
					grapplingHook.transform.localRotation = grapplingHookStartLocalRotation;


					break;

				case MinerGrapplingHookStates.OutOfHat:
					grapplingHook.transform.SetParent(null); grapplingHook.isKinematic = false;
					break;

				case MinerGrapplingHookStates.ReturningToHat:
					grapplingHook.isKinematic = true; grapplingHook.transform.SetParent(null);
					break;
			}

			


		}
	}

	/// <summary>
	/// Order matters: FixedUpdate tests state &gt;= FishingFireHook, so the fishing states must
	/// stay last.
	/// </summary>
	private enum MinerHatStates
	{
		// On a ball
		Idle,
		InHole,
		InHoleThrowingOut,
		InHoleReelingIn,
		InHoleHookingDown,
		InHoleClimbing,

		InHoleKnockedBackIn,
		InHoleKnockedBackInNoHoleAdvance,

		// Fish potted balls out of a nearby pocket
		FishingFireHook,
		FishingReelIn,
		FishingAbort,
	}
	private MinerHatStates _state;

	/// <summary>
	/// Setter runs each state's entry action, then zeroes timeInState; entry actions may set state
	/// again, so one assignment can chain, e.g. InHoleKnockedBackIn to
	/// InHoleKnockedBackInNoHoleAdvance to InHole.
	/// </summary>
	private MinerHatStates state
	{
		get { return _state; }

		set {
			_state = value;
			
			switch (_state)
			{
				case MinerHatStates.Idle:		
					
					break;

				case MinerHatStates.InHole:

					break;

				case MinerHatStates.InHoleThrowingOut:

					// Parks the hat 2 units under the pocket centre and launches the hook up and
					// out of it.
					if (pocket != null)
					{
						grapplingHookCollider.enabled = true;
						grapplingHook.transform.position = transform.TransformPoint(grapplingHookStartLocalPosition);
						grapplingHook.transform.rotation = grapplingHookStartLocalRotation;

						tv = pocket.GetGlobalPosition();
						tv.y -= 2;
						transform.position = tv;


						// Get direction away from center
						tv.y = 0;
						// Horizontal direction from the world origin to the pocket, scaled; e.g.
						// pocket at (30,_,40) with size 4 gives (0.6,0,0.8) * 18 = (10.8,0,14.4).
						tv = tv.normalized * (-pocket.currentSize + throwInDistanceFromHole);

						// A pocket with an eject direction instead gets a random direction from
						// it, reaching the eject distance plus the pocket size and lifted by 2.
						if (pocket.EjectDirection != null)
						{
							tv = pocket.EjectDirection.RandomDirection * (pocket.EjectDistance + pocket.currentSize);
							tv.y += 2;
						}

						// tv is both the target offset and the ref output here; the result is used
						// as the launch impulse below.
						RugsUtilities.GetForceNeededToArriveAtTarget(ref tv, throwInTime, tv, Physics.gravity.y);

						// The hook must become non-kinematic before AddForce, and its position and
						// velocities are reset first so motion from earlier states adds nothing.
						hookState = MinerGrapplingHookStates.OutOfHat;

						grapplingHook.transform.position = pocket.GetGlobalPosition() + Vector3.down * 2;
						grapplingHook.velocity = Vector3.zero;
						grapplingHook.angularVelocity = Vector3.zero;
						grapplingHook.AddForce(tv, ForceMode.Impulse);

					}

					break;

				case MinerHatStates.InHoleReelingIn:

					break;

				case MinerHatStates.InHoleHookingDown:

					grapplingHook.isKinematic = true;

					// With every piece already broken, no climb is tried; the knocked-back-in
					// chain then removes the hat.
					if (attemptsToGetOutOfHole >= MAX_HOOKS_BROKEN)
					{
						state = MinerHatStates.InHoleKnockedBackIn;
					}

					break;

				// Breaks up to two pieces; AdvanceHookBreak stops at the limit, so with 3 bits and
				// 2 broken only one more breaks.
				case MinerHatStates.InHoleKnockedBackIn:

					AdvanceHookBreak();
					AdvanceHookBreak();

					state = MinerHatStates.InHoleKnockedBackInNoHoleAdvance;

					break;

				case MinerHatStates.InHoleKnockedBackInNoHoleAdvance:

					// The hook drops back with physics and its collider off; above the table it is
					// given a velocity to reach the pocket in 0.5 s, below it loses 20% of its
					// speed.
					grapplingHook.isKinematic = false;
					grapplingHookCollider.enabled = false;
					if (grapplingHook.transform.position.y > 0)
					{
						// Throw to hole pocket
						RugsUtilities.GetForceNeededToArriveAtTarget(ref tv, 0.5f, pocket.GetGlobalPosition() - grapplingHook.transform.position, Physics.gravity.y);
						grapplingHook.velocity = tv;

					}
					else
					{
						grapplingHook.velocity *= 0.8f;
					}

					// Pieces left means another climb from InHole; otherwise the hat comes off and
					// is destroyed.
					if (attemptsToGetOutOfHole < MAX_HOOKS_BROKEN)
					{
						state = MinerHatStates.InHole;
					}
					else
					{
						// The wearer is taken before RemoveHat so it can still be checked
						// afterwards; a wearer kept frozen only because of this hat is destroyed
						// as well.
						BallPerson tempWearer = ballhat.wearer;
						ballhat.RemoveHat();
						if (tempWearer != null)
						{
							// If ball was frozen - the hat may get removed - and then destroy it.
							if (tempWearer.freeze && tempWearer.dontDestroyJustFreeze)
							{
								Destroy(tempWearer.gameObject);
							}
						}

						Destroy(gameObject);
						// Returning skips the timeInState reset on an object being destroyed.
						return;
					}

					break;

				case MinerHatStates.FishingFireHook:

					grapplingHookCollider.enabled = true;

					hookState = MinerGrapplingHookStates.OutOfHat;

					// Aims the hook at the pocket with throwInTime of flight; about one shot in
					// ten (Random.value > 0.9) is weakened to 70%.
					RugsUtilities.GetForceNeededToArriveAtTarget(ref tv, throwInTime, pocket.GetGlobalPosition() - grapplingHook.transform.position, Physics.gravity.y);

					grapplingHook.isKinematic = false;

					if (Random.value > 0.9f)
					{
						tv *= 0.7f;
					}
					grapplingHook.velocity = tv;


					// The wearer watches the hook until FishingReelIn ends or the hat comes off.
					ballhat.wearer.lookAtThis = grapplingHook.transform;

					fireParticles.Play();

					break;

				case MinerHatStates.FishingReelIn:

					// Fishes only a pocket holding logged balls that does not include the wearer's
					// own entry; the top entry is respawned, and the wearer is tipped over and
					// pushed horizontally toward the pocket with a force of 480.
					if (pocket != null && pocket.GetPotLogCount() > 0 && !pocket.potLogContains(bp.saveIndex))
					{
						TablePoly.TableHole.PotLog potlog = pocket.GetTopPotLogData();

						if (potlog != null)
						{
							bp.HoldRollForXSeconds(1);
							bp.attemptKnockOver(1, true);

							tv = pocket.GetGlobalPosition() - bp.GetPosition();
							tv.y = 0;
							tv.Normalize();
							bp.rb.AddForce(tv * 480);

							StartCoroutine(respawnDeadBall(potlog));
						}

						
					}

					break;
			}

			timeInState = 0;

			

		}



	}

	/// <summary>
	/// Swaps the hook's render and collision meshes to the next damaged variant, detaches and
	/// activates the matching loose bit, throws it upward with up to 20 units of random sideways
	/// push, then counts it; at the limit it does nothing.
	/// </summary>
	void AdvanceHookBreak()
	{
		if (attemptsToGetOutOfHole >= MAX_HOOKS_BROKEN)
		{
			return;
		}

		grappleMeshCollider.sharedMesh = grappleMeshes[attemptsToGetOutOfHole];
		grappleMeshFilter.sharedMesh = grappleMeshes[attemptsToGetOutOfHole];
		Rigidbody brokenBitRB = hookBits[attemptsToGetOutOfHole].GetComponent<Rigidbody>();
		brokenBitRB.transform.SetParent(null);
		brokenBitRB.gameObject.SetActive(true);
		brokenBitRB.AddForce(Vector3.up * 200 + Vector3.left * Random.Range(-20f, 20f) + Vector3.back * Random.Range(-20f, 20f));
		attemptsToGetOutOfHole++;
	}

	/// <summary>
	/// Coroutine: takes the entry out of the pocket log, creates the ball 20 units under the pocket
	/// with the logged type and id, and restores its add-on behaviours.
	/// </summary>
	IEnumerator respawnDeadBall(TablePoly.TableHole.PotLog potLog)
	{
		// Create the ball person.
		if (potLog != null)
		{
			pocket.removeFromPotLog(potLog.uniqueId);
			justSavedBallPerson = LevelController.instance.CreateBallSimple(pocket.GetGlobalPosition() + Vector3.down * 20, potLog.ballPersonType, potLog.uniqueId, true);
			justSavedBallPerson.addonBallBehaviours = potLog.addonBehaviours;
			justSavedBallPerson.AddAddonBehaviours();

			justSavedBallPerson.freeze = true;
			// The new ball stays frozen for one physics step before pocket handling and the
			// respawn at this pocket begin; the sock animation is off only around the DoRespawn
			// call.
			yield return new WaitForFixedUpdate();
			justSavedBallPerson.ignorePockets = false;
			justSavedBallPerson.currentPocket = pocket;

			justSavedBallPerson.freeze = false;

			justSavedBallPerson.disableRespawnSockAnimation = true;
			justSavedBallPerson.DoRespawn(0.75f);
			justSavedBallPerson.disableRespawnSockAnimation = false;

			// Ignore collision between the saved ball and the hook.
			Physics.IgnoreCollision(justSavedBallPerson.sphere.sphereCollider, grapplingHookCollider);
		}
	}

	/// <summary>
	/// Linear scan of the registry that skips this hat.
	/// </summary>
	bool AreAnyOtherHatsUsingThisPocket(TablePoly.TableHole _pocket)
	{
		for (int i = 0; i < minerHats.Count; i++)
		{
			HatMinerController otherHat = minerHats[i];
			if (otherHat != this && otherHat.pocket == _pocket)
			{
				return true;
			}
		}

		return false;

	}

	/// <summary>
	/// Registers the hat, hooks the hat-on and hat-off notifications and takes the hook's collider;
	/// hookBits must be assigned before this runs.
	/// </summary>
	void Awake()
	{
		if (minerHats == null)
		{
			minerHats = new List<HatMinerController>();
		}

		minerHats.Add(this);

		ballhat = GetComponent<BallHat>();
		ballhat.NotifyHatOn += OnHatOn;
		ballhat.NotifyHatOff += OnHatOff;

		upright = Quaternion.Euler(0, 0, 0);

		grapplingHookCollider = grapplingHook.GetComponent<Collider>();

		MAX_HOOKS_BROKEN = hookBits.Length;
	}

	void OnDestroy()
	{
		minerHats.Remove(this);

		pocket = null;
	}

	/// <summary>
	/// The hook's start pose is captured here, after Awake and before the first FixedUpdate, and
	/// the hook's collision delegate is subscribed.
	/// </summary>
	void Start()
	{
		lineRendererPositions = new Vector3[6];
		grapplingHookStartLocalPosition = grapplingHook.transform.localPosition;
		grapplingHookStartLocalRotation = grapplingHook.transform.localRotation;
		grapplingHook.GetComponent<ColliderWithDelegates>().OnCollisionEnterDelegate += OnGrapplingHookCollisionEnter;

		lineRenderer.positionCount = 6;

		mainMesh = GetComponent<MeshRenderer>();

	}

	/// <summary>
	/// Each physics step: timers, behaviour state, the fishing leash, hook state, then the rope;
	/// Time.deltaTime inside FixedUpdate is the fixed step.
	/// </summary>
	void FixedUpdate()
	{

		timeInState += Time.deltaTime;
		timeSinceHitByPlayer += Time.deltaTime;

		switch (state)
		{
			case MinerHatStates.Idle:

				if (bp != null)
				{
					// After 2 s standing, look for the nearest pocket with potted balls (search
					// argument 100) that no other hat claims and that does not hold the wearer's
					// own entry.
					if (timeInState > 2 && bp.isStanding())
					{
						TablePoly.TableHole pocketWithBalls = BallPerson.GetClosestHoleWithPottedBalls(bp.GetPosition(), 100);
						if (pocketWithBalls != null && !AreAnyOtherHatsUsingThisPocket(pocketWithBalls) && !pocketWithBalls.potLogContains(bp.saveIndex))
						{
							tv = pocketWithBalls.GetGlobalPosition() - bp.GetPosition();

							// Squared comparison: beyond 35 units (1225 squared) the wearer walks
							// toward the pocket, otherwise the hat claims it and fires.
							if (tv.sqrMagnitude > fireTowardsHoleRange * fireTowardsHoleRange)
							{
								bp.SetWalkTowards(pocketWithBalls.GetGlobalPosition(), 28, .125f);
							}
							else
							{
								pocket = pocketWithBalls;
								state = MinerHatStates.FishingFireHook;
							}

						}
					}
				}

				break;

			case MinerHatStates.InHole:

				// Wait grows with broken pieces: 1 s, then 3 s, then 5 s with two broken.
				if (timeInState > 1f + attemptsToGetOutOfHole * 2)
				{
					state = MinerHatStates.InHoleThrowingOut;
				}

				break;

			case MinerHatStates.InHoleThrowingOut:

				if (timeInState > throwInTime)
				{
					state = MinerHatStates.InHoleReelingIn;
				}
				else if (timeInState > throwInTime * .5f)
				{
					grapplingHook.gameObject.layer = KEY.LAYER_SPECIAL_ITEM;
				}

				break;

			case MinerHatStates.InHoleReelingIn:

				// Every 2 s the hook is tugged toward the pocket with a slight lift, and
				// timeInState is reset so the tug repeats.
				tv = pocket.GetGlobalPosition() - grapplingHook.position;

				
				if (timeInState > 2f)
				{
					grapplingHook.AddForceAtPosition((tv.normalized) * throwInTugPower + Vector3.up * 50, Vector3.zero);
					timeInState = 0;
				}

				// Inside the pocket radius, above -8 and with no ball hit for 2 s, the hook
				// catches the rim.
				if (tv.sqrMagnitude < pocket.currentSize * pocket.currentSize && timeSinceHitByPlayer > 2)
				{
					if (grapplingHook.transform.position.y > - 8)
					{
						state = MinerHatStates.InHoleHookingDown;
					}
					
				}

				// Below -20 the hook has fallen in, which sends the hat back in without breaking
				// pieces.
				if (grapplingHook.transform.position.y < -20)
				{
					grapplingHook.velocity = Vector3.zero;
					state = MinerHatStates.InHoleKnockedBackInNoHoleAdvance;
				}
				break;

			case MinerHatStates.InHoleHookingDown:

				// Turns the hook toward the pocket centre at up to 600 degrees per second and pins
				// it on the rim.
				tv = grapplingHook.position - pocket.GetGlobalPosition();
				upright = Quaternion.LookRotation(-tv.normalized);
				grapplingHook.rotation = Quaternion.RotateTowards(grapplingHook.rotation, upright, 600 * Time.deltaTime);

				tv.y = -1.5f;
				throbTimer += Time.deltaTime;

				float throb = 0;

				// Between 1.25 and 1.5 s the throb rises linearly from 0 to 0.5 before the cycle
				// restarts; e.g. throbTimer 1.4 gives 0.3.
				if (throbTimer > 1.25f)
				{
					throb = (throbTimer - 1.25f) * 2;
					if (throbTimer > 1.5f)
					{
						throbTimer = 0;
						throb = 0;
					}
				}
				// Position is the pocket centre plus the hook's direction, tilted down by y =
				// -1.5, at size - 0.5, raised by 1 plus the throb.
				grapplingHook.position = pocket.GetGlobalPosition() + (tv.normalized * (pocket.currentSize - .5f)) + Vector3.up * (1 + throb);
				// After 6 s on the rim the wearer is unfrozen, shown and respawned at this pocket,
				// the hat mesh reappears and the resurrection is reported.
				if (timeInState > 6)
				{
					if (bp != null)
					{
						bp.ignorePockets = false;
						bp.currentPocket = pocket;

						bp.freeze = false;
						bp.frozenFromPot = false;
						bp.Show(false);

						bp.disableRespawnSockAnimation = true;
						bp.DisableCollisionControlUntilLand();
						bp.DoRespawn(0.75f);
						bp.disableRespawnSockAnimation = false;

						mainMesh.enabled = true;
						LevelController.instance.NotifyBallResurrected(bp, true);

						state = MinerHatStates.InHoleClimbing;
					}

				}

				break;

			case MinerHatStates.InHoleClimbing:

				// One second of climbing, then the hat goes idle and the hook returns.
				if (timeInState > 1)
				{
					state = MinerHatStates.Idle;
					hookState = MinerGrapplingHookStates.ReturningToHat;
				}

				break;

			case MinerHatStates.FishingFireHook:

				if (bp == null)
				{
					hookState = MinerGrapplingHookStates.ReturningToHat;
					state = MinerHatStates.Idle;
					break;
				}

				// While the wearer is down the timer is held at 2, pausing the fishing timeouts
				// below.
				if (!bp.isStanding() && timeInState > 2)
				{
					timeInState = 2;
				}

				// Hook deep below the table after 4 s means it reached the pocket; after 8 s the
				// attempt is dropped.
				if (grapplingHook.transform.position.y < -19 && timeInState > 4)
				{
					state = MinerHatStates.FishingReelIn;
				}

				if (timeInState > 8)
				{
					hookState = MinerGrapplingHookStates.ReturningToHat;
					state = MinerHatStates.Idle;
				}

				break;

			case MinerHatStates.FishingReelIn:

				// The hook is pinned 1 unit above the fished ball until the ball is gone or 3 s
				// pass.
				if (justSavedBallPerson == null || timeInState > 3)
				{
					if (ballhat.wearer != null)
					{
						ballhat.wearer.lookAtThis = null;
					}

					hookState = MinerGrapplingHookStates.ReturningToHat;
					state = MinerHatStates.Idle;
				}
				else
				{
					grapplingHook.isKinematic = true;
					grapplingHook.transform.position = justSavedBallPerson.GetPosition() + Vector3.up * 1;
				}

				break;
		}

		if (pocket != null && bp != null)
		{
			// Leash while fishing: once the wearer is farther than the range from the pocket
			// horizontally, its velocity is redirected and it is pulled back onto the circle.
			if (state >= MinerHatStates.FishingFireHook)
			{
				// Discourage going to near the pocket you're grappling
				tv = bp.GetPosition() - pocket.GetGlobalPosition();
				tv.y = 0;
				float range = fireTowardsHoleRange;
				if (tv.sqrMagnitude > range * range)
				{
					float angle = Vector3.Dot(-tv.normalized, bp.rb.velocity.normalized);

					{
						float mag = tv.magnitude;
						tv = tv / mag;
						// Default bounce reflects the velocity across the outward direction; a
						// sideways part over 0.3 along the perpendicular (z, -x) instead turns it
						// along the circle at the same speed.
						tv2 = Vector3.Reflect(bp.rb.velocity, tv);


						// If their velocity is towards the center - do a slightly different bounce.

						Vector3 clockwise = tv;
						clockwise.x = tv.z;
						clockwise.z = -tv.x;

						angle = Vector3.Dot(clockwise, bp.rb.velocity.normalized);
						if (Mathf.Abs(angle) > 0.3f)
						{
							if (angle < 0)
							{
								clockwise *= -1;
							}

							tv2 = clockwise.normalized * bp.rb.velocity.magnitude;
							tv2.y = 0;
						}

						// The new velocity is used only above 60 units per second; slower wearers
						// are damped by 1% instead.
						if (tv2.sqrMagnitude > 60 * 60)
						{
							bp.rb.velocity = tv2;
						}
						else
						{
							bp.rb.velocity *= .99f;
						}

						// Move to radius max
						tv *= range;
						// Puts the wearer on the circle at its own height; e.g. pocket at the
						// origin and wearer at (40,_,0) moves it to (35,_,0), then a force along x
						// only pulls toward the point range units behind the pocket.
						tv += pocket.GetGlobalPosition();
						tv.y = bp.GetY();

						bp.rb.MovePosition(tv);

						tv = pocket.GetGlobalPosition() + (Vector3.back * range) - bp.GetPosition();
						tv.y = 0;
						tv.z = 0;

						bp.rb.AddForce(tv * 5);
					}

				}

				// Damps the wearer 2% each step while fishing.
				bp.rb.velocity *= .98f;

			}
			
		}

		
		switch (hookState)
		{
			case MinerGrapplingHookStates.InHat:
				break;

			case MinerGrapplingHookStates.OutOfHat:

				// A freely flying hook is held at depth -20, snapped under the pocket when there
				// is one.
				tv = grapplingHook.transform.position;
				if (tv.y < -20)
				{
					tv.y = -20;
					if (pocket != null)
					{
						tv = pocket.GetGlobalPosition();
						tv.y = -20; 
					}
					grapplingHook.transform.position = tv;
				}

				break;
			case MinerGrapplingHookStates.ReturningToHat:

				// The aim point sits above the hat by the horizontal distance, so the hook arcs
				// high when far; e.g. 10 units away aims 10 units up, moving at 50 units per
				// second.
				tv = ballhat.transform.position - grapplingHook.transform.position;
				tv.y = 0;
				tv.y = tv.magnitude;
				grapplingHook.transform.position = Vector3.MoveTowards(grapplingHook.transform.position, ballhat.transform.position + tv, 50 * Time.deltaTime);
				grapplingHook.transform.rotation = Quaternion.Lerp(grapplingHook.transform.rotation, ballhat.transform.rotation, .1f);

				tv = ballhat.transform.position - grapplingHook.transform.position;

				// Closer than about 1.73 units (square root of 3) it is back in the hat.
				if (tv.sqrMagnitude < 3)
				{
					hookState = MinerGrapplingHookStates.InHat;
				}
				break;
		}

		UpdateRopePositions();
	}

	void LateUpdate()
	{
		// Index 5 is the hook end.
		if (lineRenderer.enabled)
		{
			// Update ropes - after all other updates, animation updates.
			lineRenderer.SetPosition(5, grapplingHook.transform.position);
		}
	}


	/// <summary>
	/// Caches the wearer, stops its sphere and the hook colliding, subscribes to its potting and
	/// keeps it frozen rather than destroyed while the hat is on.
	/// </summary>
	void OnHatOn()
	{
		bp = ballhat.wearer;

		Physics.IgnoreCollision(bp.sphere.sphereCollider, grapplingHookCollider);

		ballPersonType = bp.ballPersonType;

		ballhat.wearer.notifyPottedHandler += OnBallPotted;

		bp.dontDestroyJustFreeze = true;

	}

	/// <summary>
	/// Undoes OnHatOn; bp is cleared last, which stops the idle and fishing logic.
	/// </summary>
	void OnHatOff()
	{
		if (ballhat.wearer != null && ballhat.wearer.lookAtThis == grapplingHook.transform)
		{
			ballhat.wearer.lookAtThis = null;
		}

		

		if (bp != null)
		{
			Physics.IgnoreCollision(bp.sphere.sphereCollider, grapplingHookCollider, false);
			ballhat.wearer.notifyPottedHandler -= OnBallPotted;

			bp.dontDestroyJustFreeze = false;
		}

		bp = null;

	}

	/// <summary>
	/// Builds six rope points: 0 at the hat, 1 at 0.8 up in the hat's local frame, 2 to 4 bending
	/// through an eased midpoint, and 5 at the hook; the line is hidden while the hook is in the
	/// hat.
	/// </summary>
	void UpdateRopePositions()
	{
		if (hookState == MinerGrapplingHookStates.InHat)
		{

			lineRenderer.enabled = false;
			return;
		}

		bool enablingRenderer = false;
		if (!lineRenderer.enabled)
		{
			enablingRenderer = true;
			lineRenderer.enabled = true;
		}



		Vector3 v1 = Vector3.zero;
		Vector3 v2 = Vector3.zero;

		bool directionForwards = false;

		bool isBelowTable = false;

		switch (state)
		{
			case MinerHatStates.InHoleThrowingOut:
			case MinerHatStates.InHoleReelingIn:
			case MinerHatStates.InHoleHookingDown:
			case MinerHatStates.InHoleClimbing:
			case MinerHatStates.InHoleKnockedBackIn:
			case MinerHatStates.InHoleKnockedBackInNoHoleAdvance:
				// In the in-hole states v1 is the hat and v2 the hook; otherwise they swap, so v1
				// is always the end that may sit inside the pocket.
				directionForwards = false;

				v2 = grapplingHook.position;
				v1 = transform.position;

				break;

			default:
				directionForwards = true;

				v2 = transform.position;
				v1 = grapplingHook.position;
				break;
		
		}

		if (grapplingHook.position.y < TableManager.instance.GetTableY() && transform.position.y < TableManager.instance.GetTableY())
		{
			isBelowTable = true;
		}

		// An end below the pocket while the other is not under the table is moved to the rim point
		// facing the other end, 0.5 up, so the rope bends over the rim.
		if (pocket != null && v1.y < pocket.GetY())
		{
			if (!isBelowTable)
			{
				tv = v2 - pocket.GetGlobalPosition();
				tv.y = 0;
				tv.Normalize();
				tv *= (pocket.currentSize - .5f);
				tv += pocket.GetGlobalPosition();
				tv.y += .5f;

				v1 = tv;
			}
		}

		Vector3 dir = v1 - v2;

		ropeMidPointEaser.target = v2 + (dir * .5f);
		// When the line was just turned on, the easer snaps to the target so the rope does not
		// swing in from an old position.
		if (enablingRenderer)
		{
			ropeMidPointEaser.velocity = Vector3.zero;
			ropeMidPointEaser.current = ropeMidPointEaser.target;
		}
		ropeMidPointEaser.Update();

		dir = v2 - ropeMidPointEaser.current;


		lineRendererPositions[0] = transform.position;
		lineRendererPositions[1] = transform.TransformPoint(Vector3.up * .8f);
		
		if (!isBelowTable)
		{
			ropeMidPointEaser.current.y = Mathf.Max(TableManager.instance.GetTableY() + .5f, ropeMidPointEaser.current.y);
		}
		lineRendererPositions[3] = ropeMidPointEaser.current;
		lineRendererPositions[5] = grapplingHook.position;
		if (directionForwards)
		{
			// Points 2 and 4 are the bend at 0.6 of the way from the midpoint toward v2 and the
			// rim-adjusted v1, swapped by direction; e.g. midpoint (0,1,0) and v2 (10,1,0) give
			// (6,1,0).
			lineRendererPositions[2] = ropeMidPointEaser.current + (dir * .6f);
			lineRendererPositions[4] = v1;
		}
		else
		{
			lineRendererPositions[2] = v1;
			lineRendererPositions[4] = ropeMidPointEaser.current + (dir * .6f);
		}
		lineRenderer.SetPositions(lineRendererPositions);
	}

	void OnBallPotted(BallPerson bp, TablePoly.TableHole _pocket = null)
	{
		// The wearer was potted: the hat turns kinematic, the pocket is recorded, wearer and hat
		// mesh are hidden, and the climb starts only when a pocket is known.
		ballhat.rb.isKinematic = true;
		pocket = _pocket;

		bp.Hide(false, false);
		mainMesh.enabled = false;

		if (_pocket != null)
		{
			state = MinerHatStates.InHole;
		}
	}

	void OnGrapplingHookCollisionEnter(Collision col)
	{
		// Any ball on the hook while it grips the rim or climbs knocks it back in; during reel-in
		// a hard enough hit more than 1 s after the last breaks two pieces; every hit restarts the
		// timer.
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

		if (bp != null)
		{
			if (state == MinerHatStates.InHoleHookingDown || state == MinerHatStates.InHoleClimbing)
			{
				state = MinerHatStates.InHoleKnockedBackIn;
			}
			else if (state == MinerHatStates.InHoleReelingIn && bp.isFastEnoughToKnockOver(60) && timeSinceHitByPlayer > 1)
			{
				AdvanceHookBreak();
				AdvanceHookBreak();
			}

			timeSinceHitByPlayer = 0;
		}





	}
}
