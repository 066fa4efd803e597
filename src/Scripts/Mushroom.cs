/*
 * Runs a floating mushroom whose physics body sits inside a child named "static". Update snaps
 * that child to the body each frame, and FixedUpdate keeps the body bobbing between height bands
 * or lifts it while it dodges. Collision and trigger callbacks, relayed through
 * ColliderWithDelegates, do several jobs: they merge mergeable mushrooms, growing one with LevelUp
 * and calling Kill on the other; they scatter spores when a rolling BallPerson hits; and they
 * apply attraction or repulsion forces. At size 5 the sprite is swapped for a spawned BallPerson
 * whose collisions route back here. Trigger callbacks set lookAtMe, and Update consumes it for
 * camera focus.
 */
using UnityEngine;

[SelectionBase]
public class Mushroom : MonoBehaviour {
	private const int MAX_STICK_SPORE_SIZE = 3;
	private const int BALL_PERSON_SIZE = 5;
	private const int MAX_SIZE = 6;
	/// <summary>
	/// Size grows only through LevelUp and returns to 1 in Reset.
	/// </summary>
	private int size = 1;

	public int Size {
		get {
			return size;
		}
	}

	private Animator animator;

	private ColliderWithDelegates mushroomDelegateCollider;
	private SpriteRenderer mushroomImage;
	private Rigidbody mushroomBody;
	private Transform staticMushroom;

	public float FloatHeight = 6;
	public float FloatAidForce = 70;
	public float MushroomAttractionForce = 2;
	public float BallAttractionForce = 20;
	public float DodgeUpVelocity = 130;
	public float DodgeUpHeight = 20;
	public float MaxFloatHeight = 20;
	public float MaxVerticalVelocity = 5;
	public float MaxGroundVelocity = 20;
	public float GravityForce = 1;

	public float IdealBobSpeed = 3;
	public float LerpSpeed = 0.1f;

	public float MassFactor = 0.25f;
	public float RotationFactor = 5;

	public float MovementAnimationSpeedFactor = 1;
	public float MovementAnimationSpeedOffset = 4;

	private float timeAlive;

	public BallPerson ballMushroomPrefab;
	private BallPerson ballMushroom;
	private Transform ballMushroomContainer;

	private SphereCollider mushroomNearbyTrigger;
	private SphereCollider mushroomCollider;

	/// <summary>
	/// Starting at -10 puts these timers outside any influence window at launch: Time.time - (-10)
	/// is at least 10, which exceeds the default duration of 2.
	/// </summary>
	private float whiteBallInfluenceAt = -10;
	private float otherBallAttractingAt = -10;
	public float whiteBallInfluenceDuration = 2;
	
	public float SporeEjectForce = 10;

	private bool lookAtMe;

	public GameObject shadow;

	private bool DodgeUp;

	private bool isGrowing;

    private bool dead;

	/// <summary>
	/// Starting at -10 keeps the 2-second LevelUp cooldown from blocking the first growth.
	/// </summary>
	private float levelledUpAt = -10;

	public float ShadowScale = 0.03f;

	private void Awake() {
		animator = GetComponent<Animator>();

		size = 1;
		timeAlive = 0;

		dead = false;

		// Needs a child "static" holding a ColliderWithDelegates with a Rigidbody and a
		// nearby-trigger SphereCollider, plus a first child of its own carrying the solid
		// SphereCollider.
		staticMushroom = transform.Find("static");
		mushroomDelegateCollider = staticMushroom.GetComponentInChildren<ColliderWithDelegates>();
		mushroomImage = staticMushroom.GetComponentInChildren<SpriteRenderer>();
		mushroomBody = mushroomDelegateCollider.GetComponent<Rigidbody>();
		mushroomNearbyTrigger = mushroomDelegateCollider.GetComponent<SphereCollider>();
		mushroomCollider = mushroomDelegateCollider.transform.GetChild(0).GetComponent<SphereCollider>();

		ballMushroomContainer = transform.Find("ball-person");

		mushroomDelegateCollider.OnCollisionEnterDelegate += OnMushroomCollisionEnter;
		mushroomDelegateCollider.OnTriggerStayDelegate += OnMushroomTriggerStay;
		mushroomDelegateCollider.OnTriggerEnterDelegate += OnMushroomTriggerEnter;

		SetMassAndDrag();
	}

	void Update() {
		// position mushroom
		staticMushroom.position = mushroomBody.position;
		mushroomBody.transform.localPosition = Vector3.zero;
		// Tilts the sprite by horizontal position: at x = 2 with RotationFactor 5, the angle is
		// -10 degrees.
		mushroomImage.transform.localRotation = Quaternion.AngleAxis(mushroomBody.position.x * -RotationFactor, Vector3.forward);

		// With the defaults, y = 6 gives speed 2, and anything at y = 7 or above caps at 3.
		animator.speed = Mathf.Clamp((mushroomBody.position.y - MovementAnimationSpeedOffset) * MovementAnimationSpeedFactor, -3, 3);

		timeAlive += Time.deltaTime;
		// Reset puts new spores on the floor-only layer; after 3 seconds they join the default
		// layer, the same age the merge check requires.
		if(timeAlive > 3) {
			mushroomBody.gameObject.layer = KEY.LAYER_DEFAULT;
			mushroomBody.transform.GetChild(0).gameObject.layer = KEY.LAYER_DEFAULT;
		}
		
		if(lookAtMe) {
			CameraManager.instance.AddFocusItem(mushroomBody.gameObject);
		} else {
			CameraManager.instance.RemoveFocusItem(mushroomBody.gameObject);
		}
		// Cleared every frame, so camera focus lasts only while trigger callbacks keep setting it.
		lookAtMe = false;
	}

	private void FixedUpdate() {
		// float
		Vector3 velocityVertical = Vector3.Scale(Vector3.up, mushroomBody.velocity);
		// Splits the velocity into its vertical part and its x/z part, so each can be shaped and
		// capped on its own.
		Vector3 velocityGround = Vector3.Scale(Vector3.right + Vector3.forward, mushroomBody.velocity);
		if(DodgeUp) {
			if(mushroomBody.position.y < DodgeUpHeight) {
				// A falling dodger is flipped upward first. With a vertical velocity of -4, it
				// becomes 4, and lerping by 0.1 toward 130 gives 16.6.
				if(velocityVertical.y < 0) {
					velocityVertical.y *= -1;
				}
				velocityVertical = Vector3.Lerp(velocityVertical, velocityVertical.normalized * DodgeUpVelocity, LerpSpeed);
				mushroomBody.velocity = velocityGround + velocityVertical;
			} else {
				// The dodge ends at DodgeUpHeight, which re-enables the solid collider that
				// OnMushroomTriggerEnter switched off.
				DodgeUp = false;
				mushroomCollider.gameObject.SetActive(true);
			}
		} else {
			if(mushroomBody.transform.position.y < FloatHeight) {
				// The upward force scales with size, matching the mass of 2^size.
				mushroomBody.AddForce(Vector3.up * FloatAidForce * size);
			} else if(mushroomBody.transform.position.y > MaxFloatHeight) {
				Vector3 v = (velocityVertical).normalized;
				// Above MaxFloatHeight, the vertical velocity is steered downward at
				// IdealBobSpeed.
				v.y = -Mathf.Abs(v.y);
				v = v.normalized * IdealBobSpeed;
				velocityVertical = Vector3.Lerp(velocityVertical, v, LerpSpeed);
			} else {
				// Between the bands, only the speed is eased toward IdealBobSpeed and the
				// direction is kept; at zero vertical speed, normalized gives zero, so the result
				// stays zero.
				velocityVertical = Vector3.Lerp(velocityVertical, velocityVertical.normalized * IdealBobSpeed, LerpSpeed);
			}
			if(velocityVertical.magnitude > MaxVerticalVelocity) velocityVertical = velocityVertical.normalized * MaxVerticalVelocity;
			if(velocityGround.magnitude > MaxGroundVelocity) velocityGround = velocityGround.normalized * MaxGroundVelocity;

			mushroomBody.velocity = velocityVertical + velocityGround;
		}
		
		// Extra gravity applies in every state, including during a dodge.
		mushroomBody.AddForce(Vector3.down * GravityForce);
	}

	private void Kill() {
		CameraManager.instance.RemoveFocusItem(mushroomBody.gameObject);
		gameObject.SetActive(false);
		// The dead flag blocks this mushroom from merging if its own collision callback runs after
		// it was absorbed.
		dead = true;
	}

	private void LateUpdate() {
		// The shadow is hidden in ball form.
		if(size == BALL_PERSON_SIZE) {
			shadow.SetActive(false);
		} else {
			shadow.SetActive(true);
		}
		Vector3 p = mushroomBody.transform.position;
		p.y = TableManager.instance.GetTableY() + 0.1f;
		// The shadow shrinks with height and grows with size: at y = 6 and size 2, the scale is 24
		// × 2 × 0.03 = 1.44.
		float sc = (30 - mushroomBody.transform.position.y) * size * ShadowScale;
		shadow.transform.localScale = new Vector3(sc, sc, sc);
		shadow.transform.position = p;
	}

	/// <summary>
	/// Turns a fresh clone from SpawnSpores back into a size-1 spore. Instantiate copies the
	/// parent's size and layers, so both are reset here.
	/// </summary>
	private void Reset() {
		size = 1;
		animator.SetInteger("Size", size);
		animator.SetTrigger("Reset");
		timeAlive = 0;
		mushroomBody.gameObject.layer = KEY.LAYER_FLOOR_ONLY;
		mushroomBody.transform.GetChild(0).gameObject.layer = KEY.LAYER_FLOOR_ONLY;

		SetMassAndDrag();

		// Destroys a ball that was copied into the clone's container.
		if (ballMushroomContainer.childCount == 1) {
			Transform childBall = ballMushroomContainer.GetChild(0);
			Destroy(childBall.gameObject);
		}

		staticMushroom.gameObject.SetActive(true);
	}

	private void SetMassAndDrag() {
		// Mass doubles per size step (size 1 gives 0.5, size 3 gives 2, size 5 gives 8), and drag
		// grows linearly.
		mushroomBody.mass = Mathf.Pow(2, size) * MassFactor;
		mushroomBody.drag = 0.2f * size;
	}

	private void LevelUp(Mushroom other = null) {
		// A 2-second cooldown between growths.
		if (Time.time - levelledUpAt < 2) {
			return;
		}
		if (other != null && other.size > size) {
			// Growing past a larger partner: a size-1 mushroom merging with a size-3 one becomes
			// size 4. Equal sizes simply add one.
			size = other.size + 1;
		} else {
			size++;
		}

		if(size == BALL_PERSON_SIZE) {
			// At ball size, a BallPerson is spawned at the body's position, and the static visual
			// is hidden.
			ballMushroom = Instantiate(ballMushroomPrefab);
			ballMushroom.transform.parent = ballMushroomContainer;
			ballMushroom.transform.position = this.mushroomBody.position;
			ballMushroom.rb.position = this.mushroomBody.position;
			ballMushroom.OnDelegateCollisionEnter += OnBallMushroomCollisionEnter;

			staticMushroom.gameObject.SetActive(false);
		} else {
			staticMushroom.gameObject.SetActive(true);

            if (ballMushroom != null) {
                // Growing out of ball form (5 to 6) moves the body to where the ball rolled and
                // hides the ball.
                mushroomBody.position = ballMushroom.rb.position;
                ballMushroom.gameObject.SetActive(false);
            }
            
			SetMassAndDrag();
			animator.SetInteger("Size", size);
			mushroomBody.velocity = Vector3.zero;
		}
		


		levelledUpAt = Time.time;
		// Stays set until DoneGrowth clears it; until then, OnMushroomCollisionEnter refuses any
		// merge.
		isGrowing = true;
	}

	private void SpawnSpores() {
		float spawns = 4.0f;

		// Detaches the ball during cloning so the four copies don't include it. It is re-parented
		// afterward.
		if (ballMushroom != null) ballMushroom.transform.parent = null;

		for(int i = 0; i < spawns; i++) {
			Mushroom newSpore = Instantiate(this);
			newSpore.Reset();

            Rigidbody rb = newSpore.GetComponentInChildren<Rigidbody>();
			// A random horizontal direction. Each spore is placed size units out along it, from
			// the ball at size 5 or from the body otherwise, and then given an impulse.
			Vector3 direction = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * Vector3.forward;

			if(size == BALL_PERSON_SIZE) {
				rb.position = ballMushroom.GetPosition() + direction * size;
			} else {
				rb.position = mushroomBody.transform.position + direction * size;
			}
			rb.AddForce(direction * SporeEjectForce, ForceMode.Impulse);
			
		}

		if (ballMushroom != null) ballMushroom.transform.parent = ballMushroomContainer;
	}
	

	void OnMushroomCollisionEnter(Collision collision) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
		if (bp != null) {
            // Only a rolling ball scatters spores. At MAX_SIZE, the hit also cuts a table hole and
            // removes this mushroom.
            if (!bp.isStanding()) {
                if (size > 1) {
                    SpawnSpores();
                }

                if (size == MAX_SIZE) {
                    TableManager.instance.MakeHoleHere(mushroomBody.position, 12, true, false);
                    this.gameObject.SetActive(false);
                }
            }
		}

		Mushroom m = collision.collider.GetComponentInParent<Mushroom>();
		if(m != null && MushroomsMergeable(m)) {
			// Both mushrooms must be older than 3 seconds. The survivor grows using the other's
			// size, and the other is killed.
			if(timeAlive > 3 && m.timeAlive > 3) {
				if(!animator.IsInTransition(0) && !isGrowing && !dead) {
					LevelUp(m);
					m.Kill();
				}
			}
		}

		
	}

	private void DoneGrowth() {
		isGrowing = false;
	}

	private bool MushroomsMergeable(Mushroom other) {
		// Sizes 1 to 3 mix freely, and larger ones need an equal partner: 2 and 3 merge, 3 and 4
		// don't, 4 and 4 do.
		return (other.size <= MAX_STICK_SPORE_SIZE && size <= MAX_STICK_SPORE_SIZE) || (other.size == this.size);
	}

	void OnMushroomTriggerEnter(Collider collider) {
		BallPersonHelpers.GetBallPersonFromCollider(collider);
		BallPerson bp = collider.GetComponentInParent<BallPerson>();
		if(bp != null) {
			if(!bp.isStanding()) {
				if (size < BALL_PERSON_SIZE) {
					DodgeUp = true;
					// Turns off the solid collider so the mushroom can rise past the ball until
					// FixedUpdate ends the dodge.
					mushroomCollider.gameObject.SetActive(false);
				}
			}
		}
	}

	void OnMushroomTriggerStay(Collider collider) {
		if(collider.CompareTag("Mushroom")) {
			
			Vector3 pointDirection = (collider.attachedRigidbody.position - mushroomBody.position).normalized;
			
			// Within 2 seconds of a standing player ball's push, the mushroom pulls toward
			// mergeable neighbours and calls AllowAttract on them so they pull back. Otherwise,
			// mushrooms push apart.
			if(Time.time - whiteBallInfluenceAt < whiteBallInfluenceDuration) {
				Mushroom m = collider.GetComponentInParent<Mushroom>();
				if (MushroomsMergeable(m)) {
					mushroomBody.AddForce(pointDirection * MushroomAttractionForce);
					Debug.DrawRay(mushroomBody.position, pointDirection * 5, Color.blue);
					m.AllowAttract();
					lookAtMe = true;
				}

			} else if(Time.time - otherBallAttractingAt < whiteBallInfluenceDuration) {
				Mushroom m = collider.GetComponentInParent<Mushroom>();
				if (MushroomsMergeable(m)) {
					mushroomBody.AddForce(pointDirection * MushroomAttractionForce);
					Debug.DrawRay(mushroomBody.position, pointDirection * 5, Color.blue);
					lookAtMe = true;
				}
			} else {
				mushroomBody.AddForce(-pointDirection * MushroomAttractionForce);
				Debug.DrawRay(mushroomBody.position, -pointDirection * 5, Color.red);
			}
		}
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
		if(bp != null) {
			if(bp.playerControlled) {
				if(bp.isStanding()) {
					Vector3 pointDirection = bp.rb.velocity.normalized;
					mushroomBody.AddForce(pointDirection * BallAttractionForce);
					Debug.DrawRay(mushroomBody.position, pointDirection * 5);

					// Opens this mushroom's 2-second attraction window.
					whiteBallInfluenceAt = Time.time;
				} else {
					// A rolling player ball lifts the mushroom the same way a dodge does, but
					// without flipping a downward velocity.
					if(mushroomBody.position.y < DodgeUpHeight) {
						Vector3 velocityVertical = Vector3.Scale(Vector3.up, mushroomBody.velocity);
						velocityVertical = Vector3.Lerp(velocityVertical, velocityVertical.normalized * DodgeUpVelocity, LerpSpeed);
						Vector3 velocityGround = Vector3.Scale(Vector3.right + Vector3.forward, mushroomBody.velocity);
						mushroomBody.velocity = velocityGround + velocityVertical;
					}
				}
			}
		}
	}

	private void AllowAttract() {
		otherBallAttractingAt = Time.time;
	}

	void OnBallMushroomCollisionEnter(Collision collision) {
		BallPerson bp = collision.gameObject.GetComponentInParent<BallPerson>();
		if(bp != null) {

			Mushroom m = bp.GetComponentInParent<Mushroom>();
			// In ball form, a mushroom-tagged ball of equal size is absorbed and levelled up to 6.
			// A rolling player ball scatters spores instead.
			if(collision.collider.CompareTag("Mushroom") && m != null && m.size == size) {
				LevelUp();
				bp.gameObject.SetActive(false);
			} else if (bp.playerControlled && !bp.isStanding()) {
				
				SpawnSpores();

			}
			
		}
	}
}
