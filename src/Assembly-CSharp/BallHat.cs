/*
 * A pickup hat that attaches itself to a nearby BallPerson, follows that ball's hatContainer while
 * worn, and drops off as a spinning physics object when removed. Awake registers the hat in
 * HatManager.hats, caches its components and picks pin offsets and rotation flags by HatType.
 * Start either attaches to a preset wearer or leaves the hat loose. FixedUpdate respawns hats that
 * fell below the table and auto-picks up the closest eligible ball. PutHatOnBall and RemoveHat
 * keep hat.wearer and wearer.hat in step and toggle collision ignoring, kinematic state, the
 * animator bool and the notify delegates; LateUpdate then eases the worn hat into place or lets it
 * go when its wearer stops standing.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class BallHat : MonoBehaviour
{
	[HideInInspector]
	public Animator anim;
	/// <summary>
	/// If set before Start, Start clears it and attaches through PutHatOnBall so the full put-on
	/// path runs.
	/// </summary>
	public BallPerson wearer;
	Transform pinPoint;
	/// <summary>
	/// Serves both as the lerp factor in LateUpdate and as put-on progress: it restarts at 0.1 on
	/// each put-on (1 when instant) and grows to 1.
	/// </summary>
	float easeSpeed = 0.1f;

	[HideInInspector]
	public Rigidbody rb;

    public Collider myCollider;
	/// <summary>
	/// Every collider in this object and its children, gathered at the end of Awake; each ignores
	/// the wearer's sphere collider while the hat is worn.
	/// </summary>
	Collider[] colliderList;
	public bool autoPickup = true;
	/// <summary>
	/// When true, only hatless balls qualify, both in the closest-ball search and in
	/// CheckCanWearHat.
	/// </summary>
	public bool ignoreIfAlreadyWearingAHat = true;
	/// <summary>
	/// When set, LateUpdate rotates this transform instead of the hat root and resets its
	/// children's rotations.
	/// </summary>
	Transform applyRotationToThisInstead;
    /// <summary>
    /// Forced to identity rotation at the end of every LateUpdate, whether or not the hat is worn.
    /// </summary>
    internal Transform zeroThisRotationTransform;

	/// <summary>
	/// pinOffsetRotation and pinOffsetPosition are applied in the hatContainer's frame;
	/// nonRotationalOffsetPosition is a world-space shift added without rotation.
	/// </summary>
	Quaternion pinOffsetRotation;
	Quaternion UpRotation;
    Vector3 pinOffsetPosition;
	/// <summary>
	/// Reset to zero in Awake before the HatType switch, so any inspector value is replaced.
	/// </summary>
	public Vector3 nonRotationalOffsetPosition;
	/// <summary>
	/// When the wearer stops standing: keepOnForRoll keeps the hat following; returnToBallAfterRoll
	/// makes it physical but keeps the wearer so it is pulled back once the ball stands again.
	/// </summary>
	public bool returnToBallAfterRoll = false, keepOnForRoll = false;
	public bool respawnIfFall = false, whiteBallCanPickUpRolling = false;

	/// <summary>
	/// flipSprites starts true and only the cases that set it false turn it off; manageRotation is
	/// set true in Awake and cleared by many cases.
	/// </summary>
	bool flipSprites = true, manageRotation;
	float flipTargetExtraX = 0f;
	/// <summary>
	/// Lets a hat put on a rolling ball stay on until that ball first stands; after that a later
	/// roll drops it.
	/// </summary>
	bool hatWasPutOnWhileRolling = false;
	public string HatResourceName = string.Empty;
	/// <summary>
	/// Stays 0 when HatResourceName is empty; recorded in save data when the player ball wears the
	/// hat in Story mode.
	/// </summary>
	internal int HatResourceHash;
	public HatTypes HatType;

	/// <summary>
	/// Invoked on put-on, when the ease completes, and on removal respectively; each is
	/// null-checked.
	/// </summary>
	public FunctionCall NotifyHatOn, NotifyHatOnFully, NotifyHatOff;
	[HideInInspector]
	public bool hatFullyOn;

    public AudioSource AudioSource {  get { return audioSource; } }
	AudioSource audioSource;

	public enum HatTypes { SKOUTS, FISHING, SURVIVOR_TREE, GRIZZLEY, IT,
		SPONGE, PHONE, STALACTITE, THRONE, PLATE, AIR_HOCKEY, CHESS_KING,
		CHESS_QUEEN, CHESS_BISHOP, CHESS_ROOK, CHESS_KNITE, CHESS_PAWN, WATERING_CAN,
		PEAPOD, BULB_SCREW, TROPHY, PISTOL, COWBOY_GUN_HAT, WRESTLER_ARMS, BANKER,
		MINER,
		DIGGER,
		PRISON_TRUNCEON,
		BAND_LEADER,
		SPRITE,
		HARD,
		KNIGHT,
		RAT,
		THIEF1, THIEF2, THIEF3, KEYTAR,
		HOLE_HAT, CANDLE,
		CIRCUS_PIE,
		NONE
	};

	/// <summary>
	/// How far below the table height the hat may fall before FixedUpdate respawns it.
	/// </summary>
	internal float maxBelowFloorBeforeRespawn = 8f;

	public void Awake()
	{
		if (HatResourceName!=string.Empty)
			HatResourceHash = Animator.StringToHash(HatResourceName);

		additionalBallPersonCheckOffset = Vector3.zero;

		rb = GetComponent<Rigidbody>();
		if (myCollider==null)
			myCollider = GetComponent<Collider>();

		audioSource = GetComponent<AudioSource>();

		// The shared list is created on demand; every hat adds itself here and removes itself in
		// OnDestroy.
		if (HatManager.hats == null)
			HatManager.Reset();
		
		manageRotation = true;

		HatManager.hats.Add(this);
		nonRotationalOffsetPosition = Vector3.zero;

		anim = GetComponent<Animator>();
		if (anim != null)
		{
			// hasHatOnParam guards every SetBool so animators without this parameter are never
			// touched.
			hatOnHash = Animator.StringToHash("HatOn");
			hasHatOnParam = anim.AnimatorHasParameter(hatOnHash);
		}

		// Lifts the pickup search point so it sits 6.3 units above the collider's lowest point;
		// e.g. a pivot 1 unit above the bounds' bottom gives an offset of 5.3 up.
		if (myCollider!=null)
			additionalBallPersonCheckOffset = Vector3.up * (6.3f - (transform.position.y - myCollider.bounds.min.y));

		// NONE has no case and keeps the values set above; UpRotation is the start of the rotation
		// blend in LateUpdate.
		switch (HatType)
		{
			// This and the next two cases pin the hat 5 up and 1 back in the container's frame and
			// leave manageRotation true so the root turns with the ball.
			case HatTypes.FISHING:
				pinOffsetRotation = Quaternion.Euler(-72.5f, -177.56f, 3.07f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
			break;
			case HatTypes.SKOUTS:
				pinOffsetRotation = Quaternion.Euler(-72.5f, -177.56f, 3.07f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
				break;
			case HatTypes.IT:
				pinOffsetRotation = Quaternion.Euler(-72.5f, -177.56f, 3.07f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
				break;
			case HatTypes.SURVIVOR_TREE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0f);
				nonRotationalOffsetPosition.z = -4;
				nonRotationalOffsetPosition.y = 1.5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				break;
			// GetChild(0) requires the hat to have a child; keepOnForRoll keeps this hat on while
			// the ball rolls.
			case HatTypes.GRIZZLEY:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 4;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				applyRotationToThisInstead = transform.GetChild(0);
				keepOnForRoll = true;
				break;
			case HatTypes.SPONGE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 4;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				applyRotationToThisInstead = transform.GetChild(0);
				keepOnForRoll = true;
				break;
			// flipTargetExtraX biases the child-side test used to pick each sprite's facing in
			// LateUpdate.
			case HatTypes.PHONE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 3.5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				applyRotationToThisInstead = transform.GetChild(0);
				flipSprites = true;
				flipTargetExtraX = 1.5f;
				break;
			case HatTypes.STALACTITE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = -2;
				nonRotationalOffsetPosition.y = 4.52f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				break;
			case HatTypes.THRONE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = -1;
				nonRotationalOffsetPosition.y = 5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				break;
			// keepCollidersActive leaves the main collider enabled while worn.
			case HatTypes.PLATE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = -1;
				nonRotationalOffsetPosition.y = 4.5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = true;
				break;
			case HatTypes.AIR_HOCKEY:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = -2.5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = true;
				break;
			// All chess pieces share one offset.
			case HatTypes.CHESS_KING:
			case HatTypes.CHESS_QUEEN:
			case HatTypes.CHESS_BISHOP:
			case HatTypes.CHESS_ROOK:
			case HatTypes.CHESS_KNITE:
			case HatTypes.CHESS_PAWN:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 2.25f;
				nonRotationalOffsetPosition.y = 6.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.WATERING_CAN:
				pinOffsetRotation = Quaternion.Euler(-72.5f, -177.56f, 3.07f);
				pinOffsetPosition = new Vector3(0f, -1, 0);
				UpRotation = Quaternion.Euler(Vector3.up);
				nonRotationalOffsetPosition.z = 0f;
				nonRotationalOffsetPosition.y = 5f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.PEAPOD:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 5.6f, 0);
				UpRotation = Quaternion.Euler(Vector3.up);
				nonRotationalOffsetPosition.z = 0f;
				nonRotationalOffsetPosition.y = 0;
				nonRotationalOffsetPosition.x = 0;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.BULB_SCREW:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 4f, 0);
				nonRotationalOffsetPosition.z = 0f;
				nonRotationalOffsetPosition.y = 0;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepOnForRoll = true;
				break;
			case HatTypes.TROPHY:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 6.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.PISTOL:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(-1f, 0f, 0);
				nonRotationalOffsetPosition.z = -0.1f;
				nonRotationalOffsetPosition.y = 4;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.COWBOY_GUN_HAT:
				pinOffsetRotation = Quaternion.Euler(0f, 0f, 0f);
				pinOffsetPosition = new Vector3(0, 4f, 0f);
				UpRotation = Quaternion.Euler(Vector3.up);
				break;
			case HatTypes.WRESTLER_ARMS:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0f, 0f, 0f);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 4;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				applyRotationToThisInstead = transform.GetChild(0);
				keepOnForRoll = true;
				flipSprites = true;
				break;
			case HatTypes.BANKER:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 6.12f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				applyRotationToThisInstead = transform.GetChild(0);
				break;
			case HatTypes.MINER:
				pinOffsetRotation = Quaternion.Euler(-16.7f, -0.56f, 3.07f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
				break;
			case HatTypes.DIGGER:
				pinOffsetRotation = Quaternion.Euler(8f, -179.56f, 5.59f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
				// Find only searches direct children and gives null when absent; LateUpdate skips
				// a null transform.
				zeroThisRotationTransform = transform.Find("Arm");
				break;
			case HatTypes.PRISON_TRUNCEON:
				pinOffsetRotation = Quaternion.Euler(-72.5f, -177.56f, 3.07f);
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
				zeroThisRotationTransform = transform.Find("Arm");
				break;
			case HatTypes.BAND_LEADER:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 3.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.SPRITE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 3.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.HARD:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 3.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.KNIGHT:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 5f, -1);
				UpRotation = Quaternion.Euler(Vector3.up);
                zeroThisRotationTransform = transform.Find("feather");
                break;
			case HatTypes.RAT:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 6f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = true;
				break;
			case HatTypes.THIEF1:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 5.12f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				break;
			case HatTypes.THIEF2:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0;
				nonRotationalOffsetPosition.y = 6.12f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				break;
			case HatTypes.THIEF3:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = -1;
				nonRotationalOffsetPosition.y = 5.12f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				break;
			case HatTypes.KEYTAR:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0f;
				// Height scales with the hat's world scale; e.g. lossyScale.x of 2 gives 12.24.
				nonRotationalOffsetPosition.y = 6.12f * transform.lossyScale.x;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				break;
			case HatTypes.HOLE_HAT:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0f;
				nonRotationalOffsetPosition.y = 6f * transform.lossyScale.x;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				flipSprites = false;
				manageRotation = false;
				break;
			case HatTypes.CANDLE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = -0f;
				nonRotationalOffsetPosition.y = 6.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
			case HatTypes.CIRCUS_PIE:
				pinOffsetRotation = Quaternion.identity;
				pinOffsetPosition = new Vector3(0, 0f, 0);
				nonRotationalOffsetPosition.z = 0f;
				nonRotationalOffsetPosition.y = 3.7f;
				UpRotation = Quaternion.Euler(Vector3.up);
				manageRotation = false;
				keepCollidersActive = false;
				break;
		}

		// Gathered after the switch, and includes myCollider when it lives on this object or a
		// child.
		colliderList = GetComponentsInChildren<Collider>();
	}

	public void Start()
	{
		if (wearer != null)
		{
			// wearer is cleared first because PutHatOnBall returns at once when asked to attach to
			// its current wearer.
			BallPerson w = wearer;
			wearer = null;
			PutHatOnBall(w, false);
		}
		else
		{
			// A loose hat gets physics, except THRONE and AIR_HOCKEY, whose rigidbody keeps its
			// kinematic setting.
			myCollider.enabled = true;
			if (HatType != HatTypes.THRONE && HatType != HatTypes.AIR_HOCKEY)
				rb.isKinematic = false;
		}

		// Gives a default drag of 0.3 only when none was set.
		if (rb != null && rb.drag == 0)
			rb.drag = 0.3f;
	}

	public void OnDestroy()
	{
		if (HatManager.hats != null)
			HatManager.hats.Remove(this);
	}

	/// <summary>
	/// Returns true when attached or already on this ball, false when the ball has no hatContainer;
	/// a hat worn by another ball is removed first.
	/// </summary>
	public bool PutHatOnBall (BallPerson ballPerson, bool instant = false)
	{
		hatFullyOn = false;
		if (wearer != null)
		{
			if (wearer == ballPerson)
				return true;

			RemoveHat();
		}

		if (wearer == null && ballPerson.hatContainer != null)
		{
			// The ball's current hat is dropped; its RemoveHat clears ballPerson.hat.
			if (ballPerson.hat != null)
                ballPerson.hat.RemoveHat();

            // Stops the hat colliders from pushing against the wearer's sphere while attached.
            if (colliderList != null && colliderList.Length > 0)
			{
				for (int i = 0; i < colliderList.Length; i++)
				{
					Physics.IgnoreCollision(colliderList[i], ballPerson.sphere.sphereCollider);
				}
			}
			easeSpeed = 0.1f;
			// Instant skips the ease: LateUpdate snaps the hat into place and NotifyHatOnFully is
			// not invoked because the increment branch never runs.
			if (instant)
			{
				easeSpeed = 1f;
				hatFullyOn = true;
			}

			wearer = ballPerson;
            ballPerson.hat = this;

			if (!keepCollidersActive)
				myCollider.enabled = false;

			rb.isKinematic = true;

            // The player ball jumps on pickup; in Story mode the hat's hash is recorded as worn.
            if (wearer == BallPerson.WhiteBall1)
            {
                BallPerson.WhiteBall1.whiteBallController.Jump();
                if (GameController.Instance.GameMode == GameController.GameModes.Story)
                    GameController.Instance.saveData.RegisterHatWorn(HatResourceHash);
            }

            if (NotifyHatOn != null)
				NotifyHatOn();

			PlayHatOnSFX();

            if (anim != null && hasHatOnParam)
			{
				anim.SetBool(hatOnHash, true);
			}

			// Marks a hat taken while the ball rolls so LateUpdate does not drop it straight away.
			hatWasPutOnWhileRolling = !wearer.isStanding();
			return true;
        }
		else
		{
			return false;
		}
		
	}

	bool hasHatOnParam;
	int hatOnHash;

	public void RemoveHat()
	{
		if (wearer != null)
		{
			hatFullyOn = false;

			// Time and ball are kept so CheckCanWearHat can refuse the same ball for two seconds.
			hatRemovedAt = Time.time;

			if (NotifyHatOff != null)
				NotifyHatOff();

			if (anim!=null && hasHatOnParam)
			{
				anim.SetBool(hatOnHash, false);
			}

			PlayHatOffSFX();
			hatRemovedFrom = wearer;

			if (colliderList != null && colliderList.Length > 0)
			{
				for (int i = 0; i < colliderList.Length; i++)
				{
					// Restores collisions between the hat and the former wearer's sphere.
					Physics.IgnoreCollision(colliderList[i], wearer.sphere.sphereCollider, false);
				}
			}
			
			wearer.hat = null;
			wearer = null;

			myCollider.enabled = true;
			rb.isKinematic = false;

			// Random spin of up to 30 on each axis as the hat falls free.
			rb.AddTorque(Random.Range(-30f, 30f), Random.Range(-30f, 30f), Random.Range(-30f, 30f));
		}
	}

	void PlayHatOffSFX()
	{
	}

	void PlayHatOnSFX()
	{
		// Only TROPHY plays a put-on sound.
		switch (HatType)
		{
			case HatTypes.TROPHY:
                SFXController.Play("RACE_TROPHY_HAT_ON", audioSource);
				break;
		}
	}
	float hatRemovedAt = 0f;
	BallPerson hatRemovedFrom = null;

	public bool CheckCanWearHat(BallPerson ballPerson)
	{
		// E.g. removed from ball B at t=10: B is refused until t=12, while other balls may take it
		// at once.
		if (Time.time - hatRemovedAt < 2f && hatRemovedFrom == ballPerson)
			return false;

		// Balls playing the Hide clip are refused.
		if (ballPerson.canWearHats && ballPerson.currentAnimatorClipHashName == KEY.Hide)
			return false;

		// The middle clause means a ball must be hatless only when ignoreIfAlreadyWearingAHat is
		// true.
		return ballPerson.canWearHats
			&& ((ignoreIfAlreadyWearingAHat && ballPerson.hat == null) || !ignoreIfAlreadyWearingAHat)
			&& ballPerson.isActiveAndEnabled;
    }

    Vector3 additionalBallPersonCheckOffset;

    public void FixedUpdate()
	{
		positionStore = transform.position;

        // E.g. table at y 0: below y -8 the hat is moved to the nearest table point at absolute
        // height 20, its velocities are zeroed and it leaves its wearer.
        if (respawnIfFall && positionStore.y < (TableManager.instance.GetTableY() - maxBelowFloorBeforeRespawn))
        {
            tv = TableManager.instance.GetNearestPointOnTable(positionStore);
            tv.y = 20;
            positionStore = tv;
            transform.position = tv;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
			if (wearer!=null)
				RemoveHat();
        }

        // Searches within radius 8 of the offset point; the ball must be standing, or player
        // controlled when whiteBallCanPickUpRolling is set.
        if (wearer == null && autoPickup)
        {
            BallPerson w = BallPerson.GetClosestBallThatCanWearHats(positionStore + additionalBallPersonCheckOffset, 8f, ignoreIfAlreadyWearingAHat);

            if (w != null)
			{
				if (w.isStanding() || (whiteBallCanPickUpRolling && w.playerControlled))
				{
					if (CheckCanWearHat(w))
					{
						PutHatOnBall(w);
					}
				}
			}
        }

	}

	Vector3 positionStore;

	internal Vector3 tv;
	bool keepCollidersActive;

	/// <summary>
	/// Runs after movement so the hat follows the ball's final position for the frame.
	/// </summary>
	public virtual void LateUpdate()
	{
		if (wearer != null)
		{
			// Clearing the flag once the ball stands means a later roll drops the hat.
			if (hatWasPutOnWhileRolling && wearer.isStanding())
				hatWasPutOnWhileRolling = false;

			// The hat stays attached in the first 0.25 s of the level, while standing, with
			// keepOnForRoll, or after a pickup made while rolling.
			if (Time.timeSinceLevelLoad< 0.25f || wearer.isStanding() || keepOnForRoll || hatWasPutOnWhileRolling)
			{
                // Re-attaches a hat that returnToBallAfterRoll had turned physical.
                if (!rb.isKinematic)
				{
                    if (!keepCollidersActive)
                        myCollider.enabled = false;
                    
                    rb.isKinematic = true;
                }

				if (easeSpeed < 1f)
				{
					// Grows 1.5 per second; from 0.1 it reaches 0.99 after about 0.59 s, then
					// snaps to 1 and fires NotifyHatOnFully once.
					easeSpeed += Time.deltaTime * 1.5f;

					if (easeSpeed >= 0.99f)
					{
						easeSpeed = 1f;
						hatFullyOn = true;
						if (NotifyHatOnFully != null)
							NotifyHatOnFully();
					}
				}

				// The pin offset is scaled by 1.5 - 0.5 × easeSpeed, so 1.45× at 0.1 and 1× at 1;
				// the hat settles inward, and at easeSpeed 1 it sits exactly on target.
				tv = nonRotationalOffsetPosition + wearer.hatContainer.transform.position + wearer.hatContainer.transform.rotation * (pinOffsetPosition * (1.5f - easeSpeed * 0.5f));
                Vector3 p = Vector3.Lerp(transform.position, tv, easeSpeed);
                transform.position = p;

				if (applyRotationToThisInstead)
				{
					// The inner factor easeSpeed × 1.8 reaches 1 once easeSpeed passes about 0.56,
					// and the outer blend starts from the root's rotation.
					applyRotationToThisInstead.rotation = Quaternion.Lerp(transform.rotation,  Quaternion.Lerp(UpRotation, wearer.hatContainer.transform.rotation * pinOffsetRotation, easeSpeed * 1.8f) , easeSpeed);
										
					for (int i = applyRotationToThisInstead.childCount-1;i>=0;i--)
					{
						Transform child = applyRotationToThisInstead.GetChild(i);
						if (flipSprites)
						{
							// The clamp then push-out makes the target always ±1; e.g. for PHONE a
							// child at -1 gives 0.5 and faces 1, while -2 gives -0.5 and faces -1.
							float x = Mathf.Clamp(child.transform.position.x - applyRotationToThisInstead.transform.position.x + flipTargetExtraX, -1f, 1f);

							if (Mathf.Abs(x) < 1)
								x = (x >= 0) ? 1f : -1f;

							tv = Vector3.one;
							// Scale x eases toward the target at 10 × deltaTime; y and z are
							// forced to 1.
							tv.x = Mathf.Lerp(child.transform.localScale.x, x, Time.deltaTime * 10f);
							child.transform.localScale = tv;
						}
						// Children keep world-aligned rotation regardless of the parent's tilt.
						child.transform.rotation = Quaternion.identity;
					}
				}
				else if (manageRotation)
				{
					transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Lerp(UpRotation, wearer.hatContainer.transform.rotation * pinOffsetRotation, easeSpeed * 1.8f), easeSpeed);
				}
				else { }
			}
            else
            {
                if (returnToBallAfterRoll)
                {
                    // The isKinematic check makes the hat go physical and spin only once per roll,
                    // while the wearer is kept.
                    if (rb.isKinematic)
                    {
                        myCollider.enabled = true;
                        rb.isKinematic = false;
                        rb.AddTorque(Random.Range(-30f, 30f), Random.Range(-30f, 30f), Random.Range(-30f, 30f));
                    }
                }
                else
                {
                    RemoveHat();
                }
            }
        }

        // Applied even when the hat is not worn.
        if (zeroThisRotationTransform != null)
            zeroThisRotationTransform.rotation = Quaternion.identity;
	}

    /// <summary>
    /// Signature of the NotifyHatOn, NotifyHatOnFully and NotifyHatOff callbacks.
    /// </summary>
    public delegate void FunctionCall();
}
