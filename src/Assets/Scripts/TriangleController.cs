/*
 * A kinematic block that, when hit, slides one distancePerHit along one of three directions 120
 * degrees apart. Two kinds of hit move it: a player ball that is not standing, or another sliding
 * triangle entering its trigger. HandleCollision then either bumps the StickyWicket locking that
 * side or sets a new travel target. FixedUpdate moves the block toward the target and marks
 * arrival within 7 units. Collisions with anything that is not a ball person send a sliding block
 * back to its origin through BounceBack.
 */
using UnityEngine;
using Rugs;

public class TriangleController : MonoBehaviour {
	private float speed = 40f;
	private float timeSincePlayerCollision;
	public float distancePerHit = 50f;
	private Vector3 velocityToApply;
	private Rigidbody rb;
	private Vector3 tv;
	private Vector3 tv2;
	private float startY;
	private float rotationOffset;
	public Transform ballContainer;
	private Vector3 travelTarget;
	private Vector3 travelOrigin;
	private Vector3 lastVelocity;

	private bool travelingOut = false;
	private bool arrivedAtTarget;
	TriangleController hitBy;
	public StickyWicket[] directionLocks;
	private int currentAngleIndex;
	private AudioSource audioSource;

	// Use this for initialization
	void Start () {
		audioSource = gameObject.AddComponent<AudioSource>();
		// There is one slot per direction index 0–2, filled by SetLock. A non-null slot blocks
		// sliding that way.
		directionLocks = new StickyWicket[3];
		for (int i = 0; i < 3; i++) {
			directionLocks[i] = null;
		}
		lastVelocity = Vector3.zero;
		rb = GetComponent<Rigidbody>();
		rb.isKinematic = true;
		// This starts at 1 so the first collision is not swallowed by the 0.1 s cooldown in
		// OnCollisionEnter.
		timeSincePlayerCollision = 1f;
		startY = transform.position.y;
		rotationOffset = transform.eulerAngles.y;

		if (ballContainer != null)
		for (int i = 0; i < ballContainer.childCount; i++) {
			Transform c = ballContainer.GetChild(i);
			// Each child of ballContainer pins the closest ball within 6 units, if one exists.
			BallPerson b = BallPerson.GetClosestBall(c.position, 6f);
			if (b!=null) {
				b.SetPinToTransform(c);
			}
		}
		travelOrigin = travelTarget = transform.position;
	}

	void FixedUpdate() {
		tv = travelTarget - transform.position;
		
		rb.MovePosition(Vector3.MoveTowards(transform.position, travelTarget, speed*Time.deltaTime));

		// 49 is 7 squared, so arrival means within 7 units. arrivedAtTarget stays true afterwards,
		// so this block runs every step, damping velocity to 12% and clearing hitBy, until
		// HandleCollision or BounceBack clears the flag.
		if (tv.sqrMagnitude <= 49f || arrivedAtTarget==true) {// must be tuned to keep the angle-attachments working nicely
			hitBy = null;
			travelingOut = false;
			arrivedAtTarget = true;
			rb.velocity *= 0.12f;
			travelOrigin = travelTarget;
		}
	}

	void LateUpdate() {
	}

	// Update is called once per frame
	void Update () {
		timeSincePlayerCollision+=Time.deltaTime;

		lastVelocity = rb.velocity;
	}

	private void BounceBack() {
		
		// This only acts while sliding out. It reverses toward the origin recorded when the slide
		// began.
		if (travelingOut) {
			arrivedAtTarget = false;
			travelingOut = false;
			travelTarget = travelOrigin;
		}
	}

	private void OnCollisionEnter(Collision col) {
		// Collisions within 0.1 s of the last hit are ignored.
		if (timeSincePlayerCollision < 0.1f)
			return;
		
		BallPerson b = col.GetBallPersonFromCollision();

		if (b != null) {
			// The push direction runs from the ball to the triangle, so the block slides away from
			// the ball.
			if (b.playerControlled && arrivedAtTarget==true) {
				if (b.isStanding()==false) {
					hitBy = null;
					timeSincePlayerCollision = 0f;
					HandleCollision(transform.position - b.GetPosition());
				}
			} else {
				// This branch covers non-player balls and a player ball hitting a moving block.
				// Within 0.8 s of a hit it tries to knock the ball over. Later, a ball whose
				// stored y is above 12 is pulled toward the block's centre with force 700.
				if (timeSincePlayerCollision < 0.8f) {
					b.attemptKnockOver(1f);
				}else{
					if (b.positionStore.y > 12f) {
						tv = transform.position - b.positionStore;
						tv.Normalize();
						b.rb.AddForce(tv * 700f);
					}
				}
			}
		} else {
			BounceBack();
		}
	}

	void OnTriggerEnter(Collider other) {
		if (arrivedAtTarget==true)
			return;
		
		if (other.CompareTag("Vehicle")) {
			TriangleController bouncer = other.gameObject.GetComponentInParent<TriangleController>();
			// A sliding triangle hands its push to a resting one. hitBy stops the same pair from
			// triggering twice on one slide. If the resting one is locked on that side, this one
			// goes back to its origin.
			if (bouncer!=null && hitBy!=bouncer && bouncer.arrivedAtTarget == true) {
				hitBy = bouncer;
				bool didBounce = bouncer.HandleCollision(bouncer.transform.position - transform.position);
				if (didBounce == false) {
					BounceBack();
				}
			}
		}
	}

	public void SetLock(StickyWicket stickyWicket, bool val) {
		float deg = RugsUtilities.getAngleXZ(stickyWicket.transform.position - transform.position);
		deg -= rotationOffset;

		// The angle is taken relative to the block's own yaw and rounded to the nearest 120-degree
		// sector. For example, 130 gives round(1.08) = 1, so index 1, and -100 gives round(-0.83)
		// = -1, so (−1+3)%3 = 2.
		currentAngleIndex = (Mathf.RoundToInt(deg / 120f) + 3) % 3;
		if (val)
			directionLocks[currentAngleIndex] = stickyWicket;
		else
			directionLocks[currentAngleIndex] = null;
	}

	private bool CanMoveInDirection(Vector3 theDirection)
	{
		float deg = RugsUtilities.getAngleXZ(theDirection);
		currentAngleIndex = (Mathf.RoundToInt(deg / 120f) + 3) % 3;

		return directionLocks[currentAngleIndex] != null;
	}

	private bool HandleCollision(Vector3 theVelocity) {
		float deg = RugsUtilities.getAngleXZ(theVelocity);
		deg -= rotationOffset;

		currentAngleIndex = (Mathf.RoundToInt(deg / 120f) + 3) % 3;
		// A locked side does not move. It bumps the wicket instead and returns false, which lets
		// OnTriggerEnter bounce the other triangle back.
		if (directionLocks[currentAngleIndex]!=null) {
			directionLocks[currentAngleIndex].Bump();
			SFXController.Play("JCB_BACK_HIT", audioSource);
			return false;
		} else {
			// The angle is snapped to the sector centre, so slides always follow one of the three
			// axes. rotationOffset is then added back to get a world angle.
			deg = (float)currentAngleIndex * 120f;

			travelingOut = true;
			timeSincePlayerCollision = 0f;
			velocityToApply = theVelocity;
			deg += rotationOffset;

			tv = Vector3.zero;


			RugsUtilities.GetProjectedPoint2D(0, -1f, Mathf.Deg2Rad * deg, ref tv);
			// The applied velocity keeps the incoming vector's magnitude, scaled along the
			// projected direction in tv.
			velocityToApply = tv * velocityToApply.magnitude;


			arrivedAtTarget = false;
			tv2 = travelTarget;
			// The new target is one distancePerHit from the old origin along tv. The previous
			// target becomes the origin that BounceBack returns to.
			travelTarget = travelOrigin + tv*distancePerHit;
			travelOrigin = tv2;

			rb.velocity = velocityToApply;
			lastVelocity = velocityToApply;
			return true;
			
		}
	
	}
}
