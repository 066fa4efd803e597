/*
 * Runs a swamp creature as a state machine stepped in FixedUpdate: each step runs the behaviour of
 * the current state, then looks at the nearest ball sunk in deep swamp to start following or
 * eating it. ChangeState is the one place that resets the state timer and plays the entry
 * animation, sound and collision layer. Movement goes through GoTowards, which steers a smoothed
 * velocity and pushes away from the edge of the first deep swamp polygon. Stump hits and
 * collisions with the player's ball add transitions, and the swallow, peek-end and death-end
 * methods finish sequences those states begin.
 */
using UnityEngine;
using System.Collections;
using Rugs;
using System;

public class Christopher : MonoBehaviour {
    public enum ChristopherStates {
        Retreat,
        Following,
        Lurking,
        Eating,
        Eaten,
        EatingStone,
        Dead,
        Investigating,
        Wandering,
        Peeking,
        PlayerControlled,
        Idle
    }

    /// <summary>
    /// Serialized so a starting state can be set in the inspector; Start re-enters it with force so
    /// its entry effects run.
    /// </summary>
    [SerializeField]
    private ChristopherStates State;

    [Range(0,1)]
    public float TurnSpeed = 0.1f;
    public float TopSpeed = 4;
    public float EatingDuration = 10;
    public float DistanceToEat = 4;
    public float MouthSize = 7;
    public float MinIdleTime = 10;
    public float StruggleDuration = 10;
    public float FollowDistance = 30;
    public float LurkDistance = 10;
    public int Health = 3;
    public float MinDistanceToTarget = 18;
    public float MinDistanceToTransformTarget = 18;
    public float WanderRange = 40;
    public float WanderSpeed = 1;
    public float IdleDuration = 3;
    public float SpitDistance = 20;
    public float ThrowWhiteAwayForce = 100;
    public float MinDistForPeek = 100;
    
    /// <summary>
    /// Within this distance of the deep swamp edge, measured along the heading, GoTowards starts
    /// pushing the velocity back.
    /// </summary>
    public float minDistanceToPoly = 30;
    public float polyPushAwayForce = 0.3f;
    float timeSincePolyCollide = 2;

    /// <summary>
    /// Only Wandering and Idle can be broken off by a nearby ball or a stump hit.
    /// </summary>
    private ChristopherStates[] InterruptibleStates = new ChristopherStates[] {
        ChristopherStates.Wandering,
        ChristopherStates.Idle
    };

    /// <summary>
    /// In these states a ball within DistanceToEat is grabbed at the end of each FixedUpdate.
    /// </summary>
    private ChristopherStates[] HungryStates = new ChristopherStates[] {
        ChristopherStates.Following,
        ChristopherStates.Wandering,
        ChristopherStates.Investigating,
        ChristopherStates.Idle
    };

    /// <summary>
    /// Only in these states do collisions with non-ball objects shove the creature out of them.
    /// </summary>
    private ChristopherStates[] MovingStates = new ChristopherStates[] {
        ChristopherStates.Following,
        ChristopherStates.Investigating,
        ChristopherStates.Lurking,
        ChristopherStates.PlayerControlled,
        ChristopherStates.Wandering
    };

    /// <summary>
    /// These states restart the ripple effect whenever it stops playing.
    /// </summary>
    private ChristopherStates[] RipplyStates = new ChristopherStates[] {
        ChristopherStates.Eating,
        ChristopherStates.Peeking,
        ChristopherStates.EatingStone
    };

    private Vector3 velocity;
    public BallPerson BlackBall;
    public Transform VictimPin;
    public Transform BlackBallPosition;
    public ParticleSystem RockParticles;
    public ParticleSystem RippleEffect;
    private Animator animator;
    private ParticleSystem particles;
    private new Rigidbody rigidbody;
    private SphereCollider collider;

    /// <summary>
    /// State entered when DonePeeking runs; Idle until DoPeekAt sets it.
    /// </summary>
    ChristopherStates afterPeekState = ChristopherStates.Idle;
    private float timeInState;
    private BallPerson edibleBall;

    public bool TransformToBlackBallOnDeath;
    private Vector3 wanderTarget;
    private BallInSwamp followedBall;
    GameObject peekFocus;

    public BallPerson.BallPersonType[] IgnoreBallTypes;
    public BallPerson.BallPersonType[] ExclusiveBallTypes;

    AudioSource audioSource;

    void Awake() {
        animator = GetComponent<Animator>();
        // Needs a child named "Ripples" holding a ParticleSystem, or Awake throws.
        particles = transform.Find("Ripples").GetComponent<ParticleSystem>();
        rigidbody = GetComponent<Rigidbody>();
        this.collider = GetComponentInChildren<SphereCollider>();
        // Starting the wander target at the spawn point makes the first Wandering step arrive at
        // once and pick a real target.
        wanderTarget = transform.position;
        audioSource = GetComponent<AudioSource>();
    }

    void Start() {
        SwampController.Instance.OnStumpHit += OnStumpHit;
        // Forced so the entry effects run even though State already holds this value.
        ChangeState(State, true);
    }

    void FixedUpdate() {
        // Reset to zero by ChangeState; every timed transition below compares against it.
        timeInState += Time.deltaTime;

        timeSincePolyCollide += Time.deltaTime;

        // Retreat lasts MinIdleTime seconds, 10 by default, then the creature wanders again.
        if (State == ChristopherStates.Retreat && timeInState > MinIdleTime) {
            ChangeState(ChristopherStates.Wandering);
        }

        if (State == ChristopherStates.Following) {
            // The shallow-swamp lookup is skipped when the creature is already in deep swamp,
            // since inSwamp only matters when inDeep is false.
            bool inDeep = SwampController.Instance.InAnyDeepSwamp(transform.position);
            bool inSwamp = true;

            if (!inDeep) {
                inSwamp = SwampController.Instance.InAnySwamp(transform.position);
            }

            if (!inDeep && inSwamp) {
                // retreat to the depths
                ChangeState(ChristopherStates.Wandering);
            }

            float closestDistance = 0;
            // The distance returned here is squared and unused; the check below uses the plain
            // distance returned by GoTowards after moving.
            followedBall = GetClosestBallInSwamp(ref closestDistance);

            if (followedBall == null) {
                ChangeState(ChristopherStates.Wandering);
            } else {
                // Go towards ball
                float distanceToFollowPoint = GoTowards(followedBall.ball.GetPosition());
                if (distanceToFollowPoint > FollowDistance) {
                    ChangeState(ChristopherStates.Wandering);
                } else if (distanceToFollowPoint < MinDistanceToTarget) {
                    ChangeState(ChristopherStates.Wandering);
                }
            }
        }

        if (State == ChristopherStates.Investigating) {
            // Heads for the stump last reported hit and stops investigating once within
            // MinDistanceToTransformTarget, 18 by default.
            float distance = GoTowards(SwampController.Instance.LastStumpHit.transform.position);

            if (distance < MinDistanceToTransformTarget) {
                ChangeState(ChristopherStates.Wandering);
            }
        }

        if (State == ChristopherStates.Eating || State == ChristopherStates.EatingStone) {
            // Each step moves the caught ball 10% of the way to VictimPin; once within 1 unit it
            // is pinned there, and HasPin stops further pulling.
            if (edibleBall != null && !edibleBall.HasPin()) {
                edibleBall.rb.position = Vector3.Lerp(edibleBall.rb.position, VictimPin.position, 0.1f);

                if (Vector3.Distance(edibleBall.GetPosition(), VictimPin.position) < 1) {
                    edibleBall.SetPinToTransform(VictimPin, Vector3.zero);
                }
            }
        }

        if (State == ChristopherStates.Eaten && timeInState > EatingDuration) {
            // A black ball kills the creature only while the level has its black ball active; any
            // other meal ends in Retreat.
            if (edibleBall.ballPersonType == BallPerson.BallPersonType.Black && LevelController.instance.BlackBallActive) {
                ChangeState(ChristopherStates.Dead);
            } else {
                ChangeState(ChristopherStates.Retreat);
            }
        }

        if (State == ChristopherStates.EatingStone && timeInState > StruggleDuration) {
            ChangeState(ChristopherStates.Retreat);
            edibleBall.freeze = false;
            // With SpitDistance 20 the offset is (0, 20, -20), so the stone is thrown up and
            // toward negative z, landing over 1 second before returning to the ball layer.
            Vector3 offset = new Vector3(0, 1, -1) * SpitDistance;

            edibleBall.ballActions.JumpTo(edibleBall, edibleBall.GetPosition() + offset, 1f).MoveToLayer(edibleBall, KEY.LAYER_BALL);
        }

        if (State == ChristopherStates.Lurking) {
            // Lurking only moves while the player's aim display is pointing at a non-ball whose
            // parent carries a TreeStump; otherwise the creature holds its position.
            if (WhiteBallController.P1.AimDisplay != null && WhiteBallController.P1.AimDisplay.AimingAtNonBall != null) {
                TreeStump stump = WhiteBallController.P1.AimDisplay.AimingAtNonBall.transform.parent.GetComponent<TreeStump>();
                if (stump != null) {
                    Vector3 directionFromStumpToWhite = (stump.transform.position - WhiteBallController.P1.ballPerson.GetPosition()).normalized;

                    // The target lies LurkDistance short of the stump along the line from the
                    // white ball, so on the side facing the white ball.
                    Vector3 targetPosition = stump.transform.position - directionFromStumpToWhite * LurkDistance;

                    GoTowards(targetPosition);
                }
            }
        }

        if (State == ChristopherStates.Wandering) {
            float dist = GoTowards(wanderTarget);

            // Arrival is within MinDistanceToTarget; the creature then picks a new target and
            // rests in Idle.
            if (dist < MinDistanceToTarget) {
                // Ok we've arrived at our position, so lets pick a new one
                int tries = 3;
                bool foundPoint = false;
                float range = WanderRange;

                Vector3 targetPosition;

                do {
                    // Up to three random horizontal points are tried at halving ranges, 40, 20 and
                    // 10 with the defaults; a point counts only if the creature's whole radius
                    // fits inside deep swamp there.
                    targetPosition = transform.position + UnityEngine.Random.onUnitSphere * range;
                    targetPosition.y = 0;

                    if (SwampController.Instance.InAnyDeepSwamp(targetPosition, this.collider.radius)) {
                        foundPoint = true;
                    }

                    range *= 0.5f;
                    tries--;
                } while (tries > 0 && !foundPoint);

                // If all tries fail the old target is kept, so the next wander heads back to a
                // point already reached.
                if (foundPoint) {
                    wanderTarget = targetPosition;
                    Debug.DrawLine(transform.position, wanderTarget, Color.magenta, 2);
                }

                ChangeState(ChristopherStates.Idle);
            }
        }

        if (State == ChristopherStates.Idle) {
            // Idle lasts IdleDuration seconds, 3 by default, before wandering again.
            if (timeInState > IdleDuration) {
                ChangeState(ChristopherStates.Wandering);
            }
        }

        if (State == ChristopherStates.PlayerControlled) {
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                animator.Play("Idle");
            }

            // Each held arrow key moves the target 20 units along its axis; opposite keys cancel
            // and two keys give a diagonal.
            Vector3 target = transform.position;
            if (Input.GetKey(KeyCode.UpArrow)) {
                target += Vector3.forward * 20;
            }

            if (Input.GetKey(KeyCode.DownArrow)) {
                target += Vector3.back * 20;
            }

            if (Input.GetKey(KeyCode.LeftArrow)) {
                target += Vector3.left * 20;
            }

            if (Input.GetKey(KeyCode.RightArrow)) {
                target += Vector3.right * 20;
            }

            GoTowards(target);
        }

        float closeDistanceSq = 0;
        BallInSwamp closestBall = GetClosestBallInSwamp(ref closeDistanceSq);

        if (closestBall != null) {
            // Distances here are squared, so the defaults compare against 900 for following and
            // 10000 for peeking; a far ball not under player control is peeked at before
            // following.
            if (Array.IndexOf(InterruptibleStates, State) >= 0 && closeDistanceSq < FollowDistance * FollowDistance) {
                followedBall = closestBall;

                if (closeDistanceSq > MinDistForPeek * MinDistForPeek && !closestBall.ball.playerControlled) {
                    DoPeekAt(followedBall.ball.gameObject, ChristopherStates.Following);
                } else {
                    ChangeState(ChristopherStates.Following);
                }

            }

            // Runs after the follow check, so a ball that just turned Wandering or Idle into
            // Following can be eaten in the same step.
            if (Array.IndexOf(HungryStates, State) >= 0) {
                TryEatBall(closestBall);
            }
        }

        if (Array.IndexOf(RipplyStates, State) >= 0 && !RippleEffect.isPlaying) {
            RippleEffect.Play();
        }
    }

    private void TryEatBall(BallInSwamp ballInSwamp) {
        if (ballInSwamp == null) {
            return;
        }

        Vector3 position = ballInSwamp.GetPosition();
        // Distance is measured in the XZ plane only; with DistanceToEat 4 the ball must be within
        // a squared distance of 16.
        float distanceSq = Rugs.RugsUtilities.DistanceSqr(transform.position.x, transform.position.z, position.x, position.z);

        if (distanceSq < DistanceToEat * DistanceToEat) {
            edibleBall = ballInSwamp.ball;
            // Frozen and moved to a floor-only layer so the ball can be dragged to VictimPin by
            // the Eating step.
            edibleBall.freeze = true;
            edibleBall.MoveToLayer(KEY.LAYER_FLOOR_ONLY);

            if (edibleBall.ballPersonType == BallPerson.BallPersonType.Stone) {
                ChangeState(ChristopherStates.EatingStone);
            } else {
                ChangeState(ChristopherStates.Eating);
            }
        }
    }

    private BallInSwamp GetClosestBallInSwamp(ref float closeDistanceSq) {
        // Starts at float.MaxValue so the first qualifying ball always wins; with no qualifying
        // ball the result is null and the distance stays at MaxValue.
        closeDistanceSq = float.MaxValue;

        BallInSwamp closestBall = null;

        for (int i = 0; i < SwampController.Instance.BallsInSwamp.Length; i++) {
            BallInSwamp ballInSwamp = SwampController.Instance.BallsInSwamp[i];
            if (ballInSwamp == null || ballInSwamp.ball == null) {
                continue;
            }

            // A non-empty exclusive list admits only the listed types; a non-empty ignore list
            // then drops its types.
            if (ExclusiveBallTypes.Length > 0 && Array.IndexOf(ExclusiveBallTypes, ballInSwamp.ball.ballPersonType) < 0) {
                continue;
            }

            if (IgnoreBallTypes.Length > 0 && Array.IndexOf(IgnoreBallTypes, ballInSwamp.ball.ballPersonType) >= 0) {
                continue;
            }

            // Only balls sunk in deep swamp are candidates, compared by squared XZ distance.
            if (ballInSwamp != null && ballInSwamp.SwampState == BallInSwamp.SwampStates.InDeep) {
                float sqrDist = Rugs.RugsUtilities.DistanceSqr(transform.position.x, transform.position.z, ballInSwamp.ball.GetPosition().x, ballInSwamp.ball.GetPosition().z);

                if (sqrDist < closeDistanceSq) {
                    closeDistanceSq = sqrDist;
                    closestBall = ballInSwamp;
                }
            }
        }

        return closestBall;
    }

    private float GoTowards(Vector3 position) {
        // Wandering moves at WanderSpeed; every other state uses TopSpeed.
        float targetSpeed = TopSpeed;

        if (State == ChristopherStates.Wandering) {
            targetSpeed = WanderSpeed;
        }

        Vector3 direction = (position - transform.position).normalized * targetSpeed;

        // Moves the velocity TurnSpeed of the way toward the desired one each step, 10% by
        // default, so turns are gradual.
        velocity = Vector3.Lerp(velocity, direction, TurnSpeed);
        velocity.y = 0;

        // Edge avoidance runs only while the creature is inside the first deep swamp polygon.
        if (Rugs.RugsUtilities.IsPointInsidePoly2D(ref SwampController.Instance.DeepSwamps[0].positions, 
            transform.position.x, transform.position.z)) {
            float fromX = 0;
            float fromZ = 0;

            float toX = 0;
            float toZ = 0;

            float collX = 0;
            float collZ = 0;

            fromX = transform.position.x;
            fromZ = transform.position.z;

            // Casts a segment 100 velocity-lengths ahead to find where the heading meets the
            // polygon edge.
            toX = fromX + velocity.x * 100;
            toZ = fromZ + velocity.z * 100;

            float thresholdDistance = minDistanceToPoly;

            float closestSqdDist = 
            Rugs.RugsUtilities.getClosestLineIntercectionVectorPoly(ref SwampController.Instance.DeepSwamps[0].positions, 
            fromX, fromZ, toX, toZ, ref collX, ref collZ, thresholdDistance * thresholdDistance);

            // The lower bound avoids dividing by a near-zero distance when the creature sits on
            // the edge.
            if (closestSqdDist < thresholdDistance * thresholdDistance && closestSqdDist > 0.00001f) {
                float closestDist = Mathf.Sqrt(closestSqdDist);

                fromX = (collX - transform.position.x) / closestDist;
                fromZ = (collZ - transform.position.z) / closestDist;

                // closestDist minus threshold is negative inside the zone, so this pushes away
                // from the hit point; at 10 units with defaults it is -20 × 0.3 = -6 along that
                // direction.
                velocity.x += fromX * (closestDist - thresholdDistance) * polyPushAwayForce;
                velocity.z += fromZ * (closestDist - thresholdDistance) * polyPushAwayForce;

                // Also pulls the velocity toward the world origin by threshold × force, 9 with
                // defaults.
                velocity.x -= transform.position.normalized.x * (thresholdDistance) * polyPushAwayForce;
                velocity.z -= transform.position.normalized.z * (thresholdDistance) * polyPushAwayForce;
            
                if (timeSincePolyCollide > 1) {
                    timeSincePolyCollide = 0;
                }
            }
        }

        transform.position += velocity * Time.deltaTime;
        Debug.DrawRay(transform.position, velocity, Color.white);

        // Returns the horizontal distance to the target measured after this step's move.
        float distance = Rugs.RugsUtilities.DistanceSqr(transform.position.x, transform.position.z, position.x, position.z);
        return Mathf.Sqrt(distance);
    }

    private void ChangeState(ChristopherStates state, bool force = false) {
        // Re-entering the current state is ignored unless forced, so entry sounds and animations
        // do not restart every step.
        if (state != State || force) {
            timeInState = 0;
            State = state;

            if (state == ChristopherStates.Retreat) {
                // The Retreat animation is skipped when the animator is already in Idle.
                if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                    animator.Play("Retreat");
                }

                if (edibleBall != null) {
                    edibleBall.Show(false);
                }

                // States with ball collision enabled are Peeking, Eating and EatingStone; Retreat,
                // Following, Investigating, Wandering and Idle disable it, and the remaining
                // states leave the layer unchanged.
                DisableBallCollision();
            } else if (state == ChristopherStates.Following) {
                particles.Play();
                animator.Play("Idle");
                DisableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_MOVE", audioSource);
            } else if (state == ChristopherStates.Peeking) {
                animator.Play("Peek");
                EnableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_PEEK", audioSource);
            } else if (state == ChristopherStates.Investigating) {
                animator.Play("Idle");
                DisableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_MOVE", audioSource);
            } else if (state == ChristopherStates.Eating) {
                animator.Play("Eat");
                EnableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_EAT", audioSource);

            } else if (state == ChristopherStates.EatingStone) {
                animator.Play("EatStruggle");
                // The stone is hidden while being chewed; Retreat later calls Show on it when it
                // is spat out.
                edibleBall.Hide(false, true);

                EnableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_CHEW_ROCK", audioSource);
            } else if (state == ChristopherStates.Dead) {
                if (TransformToBlackBallOnDeath) {
                    animator.Play("DeathTransform");
                    Rugs.SFXController.Play("SWAMP_MONSTER_TRANSFORM", audioSource);
                } else {
                    animator.Play("Death");
                    Rugs.SFXController.Play("SWAMP_MONSTER_DIE", audioSource);
                }
            } else if (state == ChristopherStates.Wandering) {
                animator.Play("Idle");
                DisableBallCollision();
                Rugs.SFXController.Play("SWAMP_MONSTER_MOVE", audioSource);
            } else if (state == ChristopherStates.Idle) {
                animator.Play("Idle");
                DisableBallCollision();
            }
        }
    }

    private void DisableBallCollision() {
        gameObject.layer = KEY.LAYER_IGNORE_BALL;
    }

    private void EnableBallCollision() {
        gameObject.layer = KEY.LAYER_DEFAULT;
    }

    private IEnumerator AppearBlackBallIn3Seconds() {
        // Counts down 3 seconds of frame time before showing the black ball and deactivating the
        // creature.
        float t = 3;

        while (t > 0) {
            t -= Time.deltaTime;
            yield return null;
        }

        BlackBall.gameObject.SetActive(true);

        this.gameObject.SetActive(false);
    }

    void DoSwallowBall() {
        // Releases the ball from the pin and drops it to y = -10 with its collider back on, out of
        // play below the surface.
        edibleBall.MoveToLayer(KEY.LAYER_BALL);
        edibleBall.RemovePin();

        Vector3 newBallPosition = edibleBall.rb.position;
        newBallPosition.y = -10;
        edibleBall.rb.position = newBallPosition;
        edibleBall.rb.GetComponent<Collider>().enabled = true;

        // Takes the eaten ball off camera focus and keeps it from regaining focus.
        edibleBall.CameraFocusEnd(true);
        edibleBall.ignoreFocus = true;
        edibleBall.disableAutoFocusControl = true;

        DisableBallCollision();

        // Entering Eaten starts the EatingDuration timer that picks between Dead and Retreat.
        ChangeState(ChristopherStates.Eaten);
        Rugs.SFXController.Play("SWAMP_MONSTER_SWALLOW", audioSource);
    }

    void DonePeeking() {
        // Returns to the state stored by DoPeekAt and drops the camera focus added there.
        ChangeState(afterPeekState);

        CameraManager.instance.RemoveFocusItem(peekFocus, true);
    }

    void WillSubmerge() {
        Rugs.SFXController.Play("SWAMP_MONSTER_SUBMERGE", audioSource);
    }

    void OnCollisionEnter(Collision collision) {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollision(collision);

        // Can only hurt the player ball that isn't standing up
        if (State == ChristopherStates.EatingStone && ballPerson != null && ballPerson.playerControlled && !ballPerson.isStanding()) {
            Health--;

            DoSwallowBall();

            // Knocks the player's ball back against the collision's relative velocity with a fixed
            // upward component of 1, as an impulse scaled by ThrowWhiteAwayForce.
            Vector3 knockBack = collision.relativeVelocity.normalized * -1;
            knockBack.y = 1;
            ballPerson.rb.AddForce(knockBack * ThrowWhiteAwayForce, ForceMode.Impulse);
            CameraManager.instance.ApplyScreenShake(0.5f);

            // Dead set here replaces the Eaten state DoSwallowBall just entered.
            if (Health <= 0) {
                ChangeState(ChristopherStates.Dead);
            } else {
                animator.Play("Hurt");
            }
            RockParticles.Play();
        }

        // Non-ball colliders push the creature out only while it is in a moving state.
        if (ballPerson == null && Array.IndexOf(MovingStates, State) >= 0) {
            PushBack(collision);
        }
    }

    void OnCollisionStay(Collision collision) {
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollision(collision);

        if (ballPerson == null && Array.IndexOf(MovingStates, State) >= 0) {
            PushBack(collision);
        }
    }

    void PushBack(Collision collision) {
        Vector3 contacts = Vector3.zero;

        for (int i = 0; i < collision.contacts.Length; i++) {
            ContactPoint contactPoint = collision.contacts[i];

            // Adds each contact normal scaled by its negated separation, then flattens the sum to
            // XZ before moving the creature.
            contacts -= contactPoint.normal * contactPoint.separation;
        }

        contacts.y = 0;
        transform.position += contacts;

        Debug.DrawRay(transform.position, contacts, Color.red, 1);
    }

    void NotifyDeathOver() {
        // Unity defers the destroy to the end of the frame, so the code below still runs.
        GameObject.Destroy(this.gameObject);

        if (TransformToBlackBallOnDeath && BlackBall != null) {
            LevelController.instance.AddExistingBall(BlackBall);
            BlackBall.gameObject.transform.position = BlackBallPosition.position;
            BlackBall.gameObject.SetActive(true);

            Vector3 blackBallPos = BlackBallPosition.position;

            float tablePolyX = 0;
            float tablePolyZ = 0;

            // Finds the nearest point on the deep swamp edge, then the black ball jumps 20 units
            // past it, away from BlackBallPosition.
            Rugs.RugsUtilities.getClosestPointOnVectorPoly(ref SwampController.Instance.DeepSwamps[0].positions,
                BlackBallPosition.position.x, BlackBallPosition.position.z, ref tablePolyX, ref tablePolyZ);

            blackBallPos.x = tablePolyX;
            blackBallPos.z = tablePolyZ;
            blackBallPos.y = 0;

            Vector3 exitDelta = blackBallPos - BlackBallPosition.position;
            exitDelta.y = 0;

            blackBallPos += exitDelta.normalized * 20;

            LevelController.instance.ActivateBlackBall(true);
            SwampController.Instance.AddBallToSwamp(BlackBall);

            BlackBall.ControlPhysics = false;
            BlackBall.KnockOver();
            // The black ball is cleared of queued actions, frozen briefly, waits 0.2 seconds, then
            // jumps to the exit point over 2 seconds.
            BlackBall.ballActions
                .Clear(false)
                .Freeze(BlackBall, 0)
                .Wait(0.2f)
                .UnFreeze(BlackBall, 0)
                .JumpTo(BlackBall, blackBallPos, 2f);
        } else if (!TransformToBlackBallOnDeath) {
            // Without the transform option the creature leaves a table hole where it died,
            // activated as a pocket for player one.
            TablePoly.TableHole hole = TableManager.instance.MakeHoleHere(transform.position);

            LevelController.instance.ActivatePocket(hole, transform.position, WhiteBallController.P1, false);
        }
    }

    void DoPeekAt(GameObject gameObject, ChristopherStates nextState) {
        // Stored so DonePeeking knows which state to enter after the peek.
        afterPeekState = nextState;
        ChangeState(ChristopherStates.Peeking);
        CameraManager.instance.AddFocusItem(gameObject);
        peekFocus = gameObject;
    }

    void OnStumpHit(TreeStump stump) {
        float dist = Vector3.Distance(stump.transform.position, this.transform.position);

        // Stump hits only matter while Wandering or Idle and when the stump is in deep swamp; a
        // far stump triggers a peek at the creature itself with screen shake before investigating.
        if (Array.IndexOf(InterruptibleStates, State) >= 0 && SwampController.Instance.InAnyDeepSwamp(stump.transform.position)) {
            if (dist > MinDistForPeek) {
                DoPeekAt(this.gameObject, ChristopherStates.Investigating);
                CameraManager.instance.ApplyScreenShake(1);
            } else {
                ChangeState(ChristopherStates.Investigating);
            }
        }
    }
}
