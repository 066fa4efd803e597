/*
 * Runs a physics car on a Unity Rigidbody. Each Update takes steering from one source in priority
 * order: an ICarControllerController, the seated driver's input device, self-driving toward
 * waypoints, or else a search for a ball person to send walking to the car. Steering rotates the
 * transform and swaps the wheels' sideways friction for drifting, and a forward force is nudged
 * toward a speed read from an acceleration curve. LateUpdate levels the car and rights it after it
 * has stayed tipped too long. SetDriver and RemoveDriver seat and eject riders, switching collider
 * layers and event subscriptions, while collisions and the front and body triggers decide when a
 * rider is thrown out or replaced.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarController : MonoBehaviour
{
    /// <summary>
    /// Registry of every live instance. The first Awake creates it and nothing resets it, and each
    /// instance adds itself in Awake and removes itself in OnDestroy.
    /// </summary>
    private static List<CarController> cars;
    public static List<CarController> Cars => cars;

    [Header("Speed and Acceleration")]
    public bool FixedForce;
    public float TopSpeed = 50;
    public float StartForce = 5000000;
    /// <summary>
    /// currentForce moves by this amount once per Update frame; the step is not scaled by
    /// Time.deltaTime.
    /// </summary>
    public float ForceDelta = 50000;
    public float MaxForce = 10000000;
    public float MinForce = -2000000;
    /// <summary>
    /// Seconds after seating over which AccelerationCurve is sampled; after that the curve is read
    /// at input 1.
    /// </summary>
    public float AccelerationDuration = 10f;
    /// <summary>
    /// The input runs from 0 to 1 and the output multiplies TopSpeed. For example, a curve value of
    /// 0.5 five seconds in, with a duration of 10, gives a target of 25.
    /// </summary>
    public AnimationCurve AccelerationCurve;

    [Header("Steering")]
    public float TurnSpeed = 150f;
    public float MaxSteerAngle = 105f;
    public bool AutoStraighten = true;
    public float AutoStraightenSpeed = 30f;
    /// <summary>
    /// In sticky mode input accumulates into steerAngle. The car then yaws by the sine of that
    /// angle and drives by its cosine, instead of rotating directly by the input.
    /// </summary>
    public bool StickySteering;

    [Header("Drifting")]
    public bool Drifting = true;
    /// <summary>
    /// Written into the drift friction copies on every DoSteering call, so changes made in the
    /// inspector take effect at once.
    /// </summary>
    public float BackDriftStiffness;
    public float FrontDriftStiffness;

    [Header("Colliders and Transforms")]
    public Transform Seat;
    /// <summary>
    /// Put on the Default layer while someone is seated and on IgnoreBall after RemoveDriver.
    /// </summary>
    public GameObject[] SwitchableColliders;
    public WheelCollider FL, FR, BL, BR;

    /// <summary>
    /// Moved every frame to a point 5 units ahead, turned by half the steer angle, and used as the
    /// driver's look target.
    /// </summary>
    public Transform CarForward;
    public Transform animatedMesh;
    public float Speed => currentSpeed;
    public Rigidbody Body => body;

    public CarSubTrigger FrontTrigger, BodyTrigger;

    [Header("Cue-ish behaviour")]
    public float CueBallMinVelocity = 10f;
    /// <summary>
    /// Multiplies a velocity to get the force used to eject a rider or to push a ball struck by the
    /// front.
    /// </summary>
    public float EjectBallForceMultiplier = 10f;
    public float RemoveDriverCueBallMinVelocity = 20f;

    [Header("Crashing")]
    public bool CanCrash = true;
    /// <summary>
    /// Impulse magnitude, from contact with a static or kinematic body, above which a driven car
    /// crashes and ejects its rider.
    /// </summary>
    public float MinCrashForce = 130000f;
    public float CrashVelocity = 10f;
    public float CrashBounceUpForce = 3000f;
    public float CrashBounceForwardForceMultiplier = 20f;
    /// <summary>
    /// Upper limit on the magnitude of ejection and push forces in RemoveDriver and HitABall.
    /// </summary>
    public float MaxEjectForce = 300f;
    public float BounceBackForceMultiplier = 10f;

    public float MinSpeedForDismountOther = 10f;
    public bool DriverCanBeRammedOut = true;
    /// <summary>
    /// When false, a driver of the White type is never displaced by balls rolling into the car.
    /// </summary>
    public bool OthersCanDismountPlayer;

    [Header("Levelling")]
    public AutoLevellingType AutoLevel;
    public float AutoLevelSpeed = 30f;
    /// <summary>
    /// Compared with the dot of the car's up and world up; a value of 0.3 means the car is tilted
    /// more than about 72 degrees.
    /// </summary>
    public float MinDotForUpright = 0.3f;
    public float RightingUpOffset = 4f;
    public float FlipTimeout = 1.5f;

    public bool Respawn = true;

    [Header("Self Driving")]
    public float LookAheadDistance = 40f;
    public bool AvoidHoles = true;
    public float MinWayPointDistance = 60f;
    public float WayPointArriveDistance = 12f;

    /// <summary>
    /// A ball person sent walking here by FindADriver. It is kept until its walk target ends, and
    /// while it is set no other candidate is searched for.
    /// </summary>
    BallPerson prospectiveDriver;
    /// <summary>
    /// Time.time at seating, from which DoAcceleration measures progress along the acceleration
    /// curve.
    /// </summary>
    private float startedAt;

    /// <summary>
    /// Drive force kept between frames, stepped toward the target speed and clamped to
    /// MinForce..MaxForce.
    /// </summary>
    private float currentForce;
    private float targetSpeed;
    private float currentSpeed;
    private float duration;
    private Rigidbody body;
    private BallPerson driver;

    private InControl.InputDevice inputDevice;
    /// <summary>
    /// Start copies these from BL and FL. WheelFrictionCurve is a struct, so the drift copies can
    /// have their stiffness changed without touching the normal curves that are restored when
    /// drifting stops.
    /// </summary>
    private WheelFrictionCurve BackDriftFriction, FrontDriftFriction, BackFriction, FrontFriction;

    /// <summary>
    /// Maps each ball person ejected from the car or hit by its front to the Time.time of that
    /// event.
    /// </summary>
    private Dictionary<BallPerson, float> recentlyCued;
    bool isGrounded;
    /// <summary>
    /// lastWayPoint is left out of the next waypoint search, so the car does not pick the point it
    /// just reached again.
    /// </summary>
    private CarWayPoint lastWayPoint = null, targetPoint = null;
    public bool IsGrounded => isGrounded;
    private bool Flipped;
    /// <summary>
    /// Seconds the car has spent tipped past MinDotForUpright without a break; it is reset once the
    /// car is upright or has been righted.
    /// </summary>
    private float FlippedTimer;

    private ICarControllerController controller;
    private Animator animator;

    /// <summary>
    /// Degrees. It accumulates only in sticky mode and is zeroed by StopCar and RemoveDriver.
    /// </summary>
    private float steerAngle;

    public bool HasDriver => driver != null;
    public BallPerson Driver => driver;

    private void Awake()
    {
        if (cars == null)
        {
            cars = new List<CarController>();
        }

        cars.Add(this);
    }
    private void OnDestroy()
    {
        cars.Remove(this);
    }
    /// <summary>
    /// Runs in the editor when inspector values change, so the fixed-force settings are applied
    /// before play.
    /// </summary>
    private void OnValidate()
    {
        if (FixedForce)
        {
            MaxForce = MinForce = StartForce;
            ForceDelta = 0;
        }
    }
    /// <summary>
    /// The animator stays disabled until PlayAnimation, so clips never fight the physics otherwise.
    /// </summary>
    void Start()
    {
        body = GetComponent<Rigidbody>();

        animator = GetComponent<Animator>();
        if (animator != null)
            animator.enabled = false;

        currentForce = StartForce;

        // The untouched curves are cached before drifting can replace them on the wheels.
        BackFriction = BL.sidewaysFriction;
        FrontFriction = FL.sidewaysFriction;
        BackDriftFriction = BL.sidewaysFriction;
        FrontDriftFriction = FL.sidewaysFriction;

        recentlyCued = new Dictionary<BallPerson, float>();

        steerAngle = 0f;

        FrontTrigger.CarHit += HitAnotherCar;
        FrontTrigger.BallPersonHit += HitABall;

        BodyTrigger.BallPersonHit += BallHitSide;
    }

    /// <summary>
    /// Only one input source runs per frame. A seated player fills inputDevice, while a seated
    /// non-player has no device and self-drives. An empty car with no controller searches for a
    /// driver.
    /// </summary>
    void Update()
    {
        float steerValue = 0f;
        bool driftValue = false;

        if (controller != null)
        {
            controller.GetInput(out steerValue, out driftValue);
        }
        else if (inputDevice != null)
        {
            GetInputFromInputDevice(out steerValue, out driftValue);
        }
        else if (driver != null)
        {
            DriveMyself(out steerValue, out driftValue);
        }
        else
        {
            FindADriver();
        }

        if (steerValue == 0)
        {
            Debug.DrawRay(transform.position, transform.forward * 10, Color.blue);
        }
        else
        {
            Debug.DrawRay(transform.position, transform.right * steerValue * 10, Color.blue);
        }

        // With sticky steering off, both factors stay 1, giving full force and plain rotation. At
        // steerAngle 30 the factors are 0.87 and 0.5. At 90 forward drive is zero, and past 90
        // (the default limit is 105) fC turns negative and pushes backward. The factors use the
        // angle from before this frame's straightening and steering.
        float fC = 1f, rC = 1f;
        if (StickySteering)
        {
            fC = Mathf.Cos(steerAngle * Mathf.Deg2Rad);
            rC = Mathf.Sin(steerAngle * Mathf.Deg2Rad);
            if (AutoStraighten)
            {
                float delta = AutoStraightenSpeed * Time.deltaTime;
                // Snapping to zero stops the angle from overshooting and flipping sign. For
                // example, with a speed of 30 and a frame of 0.02 s the step is 0.6, so an angle
                // of 0.4 becomes 0.
                if (Mathf.Abs(steerAngle) < delta)
                {
                    steerAngle = 0f;
                }
                else
                {
                    steerAngle -= Mathf.Sign(steerAngle) * delta;
                }
            }
        }
        DoSteering(steerValue, driftValue, rC);
        
        // Absolute forward component only, so reversing counts as positive speed and sideways
        // sliding is ignored.
        currentSpeed = Mathf.Abs(Vector3.Dot(body.velocity, transform.forward));

        // An empty car with no controller gets no drive force and coasts.
        if (driver != null || controller != null)
        {
            DoAcceleration(fC);
        }

        Debug.DrawRay(transform.position + Vector3.up, transform.rotation * Quaternion.AngleAxis(steerAngle, Vector3.up) * Vector3.forward * 20, Color.red);

        CarForward.transform.localPosition = Quaternion.AngleAxis(steerAngle * .5f, Vector3.up) * Vector3.forward * 5;

        if (driver != null)
        {
            driver.MakeBallSit();
        }

        // Falling below y = -5 ejects the rider with zero force, stops all motion and drops the
        // car 5 units above a random table point.
        if (transform.position.y < -5f && Respawn)
        {
            Vector3 newPosition = TableManager.instance.GetRandomPointOnTable();
            if (driver != null)
            {
                RemoveDriver(default(Vector3));
            }

            StopCar();
            transform.position = newPosition + Vector3.up * 5;
        }

        // Needs at least three of the four wheels touching; DoAcceleration reads the result on the
        // next frame.
        isGrounded = (BL.isGrounded ? 1 : 0) + (BR.isGrounded ? 1 : 0) + (FL.isGrounded ? 1 : 0) + (FR.isGrounded ? 1 : 0) > 2;
    }

    public void StopCar()
    {
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        steerAngle = 0f;
    }

    /// <summary>
    /// steerDelta is in degrees. With TurnSpeed 150, a 0.02 s frame and full input, it is 3
    /// degrees. In sticky mode the yaw depends only on rotationComponent, so the car keeps turning
    /// with no input while steerAngle is nonzero.
    /// </summary>
    void DoSteering(float steerInput, bool driftInput, float rotationComponent)
    {
        float steerDelta = TurnSpeed * Time.deltaTime * steerInput;
        Quaternion rotation = Quaternion.AngleAxis(steerDelta, Vector3.up);

        if (StickySteering)
        {
            steerAngle += steerDelta;
            steerAngle = Mathf.Clamp(steerAngle, -MaxSteerAngle, MaxSteerAngle);

            Quaternion rot2 = Quaternion.AngleAxis(TurnSpeed * Time.deltaTime * rotationComponent, Vector3.up);
            transform.rotation *= rot2;
        }
        else
        {
            transform.rotation *= rotation;
        }

        FrontDriftFriction.stiffness = FrontDriftStiffness;
        BackDriftFriction.stiffness = BackDriftStiffness;

        // Drifting needs both the input and the Drifting flag; otherwise every frame restores the
        // cached normal friction.
        if (driftInput && Drifting)
        {
            BL.sidewaysFriction = BackDriftFriction;
            BR.sidewaysFriction = BackDriftFriction;
            FL.sidewaysFriction = FrontDriftFriction;
            FR.sidewaysFriction = FrontDriftFriction;
        }
        else
        {
            BL.sidewaysFriction = BackFriction;
            BR.sidewaysFriction = BackFriction;
            FL.sidewaysFriction = FrontFriction;
            FR.sidewaysFriction = FrontFriction;
        }
    }

    /// <summary>
    /// A bang-bang loop: each grounded frame the force steps by ForceDelta toward whichever side of
    /// targetSpeed the car is on. For example, at speed 30 against a target of 40, the force rises
    /// from 5,000,000 to 5,050,000. While airborne the force neither changes nor applies.
    /// </summary>
    void DoAcceleration(float forwardComponent)
    {
        if (isGrounded)
        {
            // startedAt is set only in SetDriver, so a car driven by a controller alone measures
            // from its last seating, or from 0.
            duration = (Time.time - startedAt);

            targetSpeed = AccelerationCurve.Evaluate(Mathf.Clamp01(duration / AccelerationDuration)) * TopSpeed;
            if (currentSpeed > targetSpeed)
            {
                currentForce -= ForceDelta;
            }
            else if (currentSpeed < targetSpeed)
            {
                currentForce += ForceDelta;
            }
            currentForce = Mathf.Clamp(currentForce, MinForce, MaxForce);
            float scale = currentForce;

            // Only the first area that both contains the car and faces its way applies, because of
            // the break; its factor multiplies this frame's force without changing currentForce.
            var allBoosts = CarBoostArea.AllBoostAreas;
            if (allBoosts != null)
            {
                for (int i = 0; i < allBoosts.Count; i++)
                {
                    CarBoostArea boostArea = allBoosts[i];
                    if (boostArea.PointInside(transform.position) && boostArea.IsFacing(transform.position, transform.forward))
                    {
                        scale *= boostArea.ForceFactor;
                        Debug.DrawRay(transform.position, transform.forward * -10, Color.green);
                        break;
                    }
                }
            }

            // Scaled by forwardComponent, so sticky angles past 90 degrees push the car backward.
            body.AddForce(transform.forward * scale * Time.deltaTime * forwardComponent, ForceMode.Force);
        }
    }
    /// <summary>
    /// The target keeps only yaw, taken from the flattened forward. Soft turns toward it at
    /// AutoLevelSpeed degrees per second, Hard snaps to it, and Free skips levelling and flip
    /// recovery alike.
    /// </summary>
    void LateUpdate()
    {
        if (AutoLevel != AutoLevellingType.Free)
        {
            Vector3 direction = new Vector3(transform.forward.x, 0, transform.forward.z);
            Quaternion target = Quaternion.LookRotation(direction, Vector3.up);
            if (AutoLevel == AutoLevellingType.Soft)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, target, AutoLevelSpeed * Time.deltaTime);
            }
            else if (AutoLevel == AutoLevellingType.Hard)
            {
                transform.rotation = target;
            }

            float upDot = Vector3.Dot(transform.up, Vector3.up);
            if (upDot < MinDotForUpright)
            {
                FlippedTimer += Time.deltaTime;
                // After FlipTimeout seconds tipped without a break, the car snaps upright and is
                // lifted by RightingUpOffset so it does not sit inside the ground.
                if (FlippedTimer > FlipTimeout)
                {
                    transform.rotation = target;
                    transform.position += (Vector3.up) * RightingUpOffset;
                    FlippedTimer = 0;
                }
            }
            else
            {
                FlippedTimer = 0;
            }
        }
    }
    /// <summary>
    /// The left stick's horizontal value steers and the left trigger drifts.
    /// </summary>
    void GetInputFromInputDevice(out float steerInput, out bool driftInput)
    {
        steerInput = inputDevice.LeftStick.Value.x;
        driftInput = inputDevice.LeftTrigger.IsPressed;
    }
    /// <summary>
    /// angle is the bearing to the destination in radians, positive to the right. In sticky mode it
    /// is compared with the current steer angle inside a 0.3 rad dead zone. For example, with
    /// steerAngle 0 and a target 45 degrees right, angleBox is -0.785 and the input is +1.
    /// Mathf.Sign returns 1 for 0, so in the other mode a target dead ahead still gives full right
    /// input.
    /// </summary>
    void DriveMyself(out float steerValue, out bool driftValue)
    {
        driftValue = false;
        Vector3 destination = GetDestination();
        Vector3 relativePoint = transform.InverseTransformPoint(destination);
        float angle = Mathf.Atan2(relativePoint.x, relativePoint.z);
        float angleBox = steerAngle * Mathf.Deg2Rad - angle;
        if (StickySteering)
        {
            if (Mathf.Abs(angleBox) < 0.3f)
            {
                steerValue = 0;
            }
            else
            {
                steerValue = -Mathf.Sign(angleBox);
            }
        }
        else
        {
            steerValue = Mathf.Sign(angle);
        }
    }

    /// <summary>
    /// While the chosen walker is still walking, the method returns at once. Otherwise it picks the
    /// nearest ball person that is not frozen, not player-controlled, without an active walk target
    /// and not a bumper-car operator.
    /// </summary>
    void FindADriver()
    {
        if (prospectiveDriver != null)
        {
            if (prospectiveDriver.currentWalkTarget == null || prospectiveDriver.currentWalkTarget.arrivedAtTarget || !prospectiveDriver.currentWalkTarget.active)
            {
                prospectiveDriver.ClearWalkTarget();
                prospectiveDriver = null;
            }
            else
            {
                return;
            }
        }

        float closest = float.MaxValue;
        // This local shadows the field, so the search only sends the ball person walking; seating
        // happens later in OnTriggerEnter or BallHitSide when it reaches the car.
        BallPerson driver = null;
        for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++)
        {
            BallPerson bp = BallManager.Instance.ballPersonList[i];
            if (!bp.freeze && !bp.playerControlled)
            {
                if (bp.currentWalkTarget == null || !bp.currentWalkTarget.active || bp.currentWalkTarget.arrivedAtTarget)
                {
                    if (bp.GetBehaviourByType<BallBehaviourBumperCarOperator>() == null)
                    {
                        float m = (transform.position - bp.GetPosition()).magnitude;
                        if (m < closest)
                        {
                            closest = m;
                            driver = bp;
                        }
                    }
                }
            }
        }
        if (driver != null)
        {
            driver.WalkTo(transform, 12, 18, true);

            prospectiveDriver = driver;
        }
    }
    /// <summary>
    /// Keeps a target waypoint until the car is within WayPointArriveDistance. On the frame of
    /// arrival the destination stays straight ahead, and the next frame picks a new one. A newly
    /// picked waypoint is approached along its direction at LookAheadDistance, and later frames aim
    /// at its actual position.
    /// </summary>
    Vector3 GetDestination()
    {
        Vector3 destination = transform.position + transform.forward * LookAheadDistance;

        var allWayPoints = CarWayPoint.AllWayPoints;
        if (allWayPoints != null)
        {
            if (targetPoint != null)
            {
                if ((targetPoint.transform.position - transform.position).magnitude < WayPointArriveDistance)
                {
                    lastWayPoint = targetPoint;
                    targetPoint = null;
                }
                else
                {
                    destination = targetPoint.transform.position;
                }
            }
            else
            {
                // Starting at -1 means a waypoint more than one unit almost directly behind has a
                // dot below -1 and is never chosen. For example, a point 10 units straight back
                // gives -10.
                float forwardness = -1f;
                targetPoint = null;
                for (int i = 0; i < allWayPoints.Count; i++)
                {
                    CarWayPoint wayPoint = allWayPoints[i];
                    if (wayPoint == lastWayPoint)
                    {
                        continue;
                    }

                    Vector3 diff = wayPoint.transform.position - transform.position;
                    if (diff.magnitude < MinWayPointDistance)
                    {
                        float newForwardness = Vector3.Dot(diff, transform.forward);
                        if (newForwardness > forwardness)
                        {
                            forwardness = newForwardness;
                            targetPoint = wayPoint;
                        }
                    }
                }

                if (targetPoint != null)
                {
                    destination = transform.position + (targetPoint.transform.position - transform.position).normalized * LookAheadDistance;
                }
            }
        }
        // A fallback chain in which each step runs only if the previous point is off the table:
        // half the distance right, then left, then a quarter distance behind. The last point is
        // used even if it is also off the table.
        if (!TableManager.instance.IsOverTablePoly(destination, false))
        {
            destination = transform.position + transform.right * LookAheadDistance * .5f;
        }
        if (!TableManager.instance.IsOverTablePoly(destination, false))
        {
            destination = transform.position + transform.right * -LookAheadDistance * .5f; 
        }
        if (!TableManager.instance.IsOverTablePoly(destination, false))
        {
            destination = transform.position + transform.forward * -LookAheadDistance * .25f; 
        }

        //check for holes
        if (TableManager.instance.tablePoly.GoesOverHoles(transform.position, destination))
        {
            //if the target results in going over hole, try turning more sharply..
            destination = transform.position + (transform.right) * LookAheadDistance * .5f;
        }

        //check for avoids
        var allAvoids = CarAvoidPoint.AllAvoidPoints;
        // The first avoid area containing the destination pushes it outward from the area's centre
        // by LookAheadDistance times Radius over the distance. For example, radius 10, a distance
        // of 5 and look-ahead 40 give a push of 80 units.
        if (allAvoids != null)
        {
            for (int i = 0; i < allAvoids.Count; i++)
            {
                CarAvoidPoint avoidArea = allAvoids[i];
                if (avoidArea.PointInside(destination))
                {
                    Vector3 pointToDestination = destination - avoidArea.transform.position;
                    Debug.DrawRay(destination, pointToDestination, Color.magenta);
                    float original = pointToDestination.magnitude;
                    float newSize = avoidArea.Radius / pointToDestination.magnitude;

                    destination += pointToDestination.normalized * LookAheadDistance * newSize;
                    break;
                }
            }
        }
        Debug.DrawLine(transform.position, destination, Color.white);
        return destination;
    }

    /// <summary>
    /// Does not check for an existing driver, so callers eject first. Seating restarts the
    /// acceleration curve. Players bring their input device and a cue callback, while others get
    /// the collision callback used for being rammed out.
    /// </summary>
    public void SetDriver(BallPerson driver)
    {
        var existingDriver = driver.GetBehaviourByType<BallBehaviourBumperCarOperator>();

        if (existingDriver != null)
        {
            //a bumper car driver is here so we can't be driving this physcar..
            return;
        }

        this.driver = driver;
        startedAt = Time.time;
        if (driver.whiteBallController != null)
        {
            inputDevice = driver.whiteBallController.inputDevice;
            driver.whiteBallController.OnDelegateWhiteBallCueued += OnWhiteBallCueued;
        }
        driver.SetPinToTransform(Seat, Vector3.zero);
        driver.lookAtThis = CarForward;

        if (driver.whiteBallController != null)
        {
            driver.whiteBallController.endAiming();
            driver.whiteBallController.canAimRolling = true;
        }
        driver.MakeBallSit();

        if (!driver.whiteBallController)
        {
            driver.OnDelegateCollisionEnter += OnDriverCollisionEnter;
        }

        // Switching to Default lets the seated car's colliders collide with balls again;
        // RemoveDriver reverses this.
        int defaultLayerIndex = LayerMask.NameToLayer("Default");
        for (int i = 0; i < SwitchableColliders.Length; i++)
        {
            SwitchableColliders[i].gameObject.layer = defaultLayerIndex;
        }
    }

    /// <summary>
    /// Subscribed only for non-player drivers. A player ball that is rolling rather than standing
    /// and moves faster than MinSpeedForDismountOther ejects the driver with its own scaled
    /// velocity and takes the seat.
    /// </summary>
    void OnDriverCollisionEnter(Collision collision)
    {
        if (driver == null) return;

        BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (ballPersonFromCollision != null)
        {
            if (ballPersonFromCollision.playerControlled && !ballPersonFromCollision.isStanding())
            {
                if (ballPersonFromCollision.rb.velocity.magnitude > MinSpeedForDismountOther)
                {
                    if (driver.ballPersonType != BallPerson.BallPersonType.White || OthersCanDismountPlayer)
                    {
                        RemoveDriver(ballPersonFromCollision.rb.velocity * EjectBallForceMultiplier);
                        SetDriver(ballPersonFromCollision);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Cueing while seated ejects the player with zero force.
    /// </summary>
    void OnWhiteBallCueued(BallPerson whiteBall, BallPerson target, Vector3 firePower)
    {
        if (whiteBall == driver)
        {
            RemoveDriver();
        }
    }

    public void SetController(ICarControllerController controller)
    {
        this.controller = controller;
    }
    /// <summary>
    /// Clears only when the caller is the current controller, so one controller cannot remove
    /// another.
    /// </summary>
    public void ClearController(ICarControllerController controller)
    {
        if (this.controller == controller)
        {
            this.controller = null;
        }
    }

    /// <summary>
    /// A force above MaxEjectForce keeps its direction at that length; for example, 500 becomes
    /// 300. The default zero force skips the division. The pin is removed before the force is
    /// applied so the rider's body can move.
    /// </summary>
    public void RemoveDriver(Vector3 force = default(Vector3))
    {
        if (driver == null) return;

        float mag = force.magnitude;
        if (mag > MaxEjectForce)
        {
            force /= mag;
            force *= MaxEjectForce;
        }
        int ignoreBallLayerIndex = LayerMask.NameToLayer("IgnoreBall");
        for (int i = 0; i < SwitchableColliders.Length; i++)
        {
            SwitchableColliders[i].gameObject.layer = ignoreBallLayerIndex;
        }

        driver.RemovePin();
        driver.attemptKnockOver(100, true);

        driver.rb.AddForce(force);

        if (driver.whiteBallController != null)
        {
            driver.whiteBallController.canAimRolling = false;
        }
        else
        {
            driver.OnDelegateCollisionEnter -= OnDriverCollisionEnter;
        }

        recentlyCued[driver] = Time.time;
        inputDevice = null;
        driver = null;
        steerAngle = 0;
    }

    /// <summary>
    /// Any non-frozen ball person touching a trigger on an empty car is seated and the GetIn clip
    /// is played.
    /// </summary>
    void OnTriggerEnter(Collider collider)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (bp != null)
        {
            if (driver == null && !bp.freeze)
            {
                SetDriver(bp);
                PlayAnimation("GetIn");
            }
        }
    }

    /// <summary>
    /// Static or kinematic contacts either crash the car or bounce it. A crash needs a driver to
    /// have any effect, so a strong hit on an empty car does nothing here. Weaker hits push the car
    /// back horizontally by the impulse times BounceBackForceMultiplier.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        //ceiling, can't drive...bounceback/crash?
        if (collision.rigidbody == null || collision.rigidbody.isKinematic)
        {
            if (collision.impulse.magnitude > MinCrashForce && CanCrash)
            {
                if (driver != null)
                {
                    driver.HoldRollForXSeconds(1f);
                    // The eject force combines the negated contact normal scaled by
                    // CrashBounceForwardForceMultiplier with an upward CrashBounceUpForce, then is
                    // capped by RemoveDriver.
                    RemoveDriver(collision.contacts[0].normal * -CrashBounceForwardForceMultiplier + Vector3.up * CrashBounceUpForce);
                    PlayAnimation("Crash");
                }
            }
            else
            {

                Vector3 bumpPush = collision.contacts[0].normal * collision.impulse.magnitude;

                bumpPush.y = 0;
                bumpPush *= BounceBackForceMultiplier;

                body.AddForce(bumpPush, ForceMode.Impulse);
            }
        }

        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (bp != null)
        {
            // A touching ball person is moved along the contact normal by 1.1 times the contact's
            // separation.
            Vector3 pushDir = collision.contacts[0].normal * collision.contacts[0].separation * 1.1f;
            bp.rb.transform.position += pushDir;
        }
    }

    /// <summary>
    /// Raised by the front trigger. It uses this car's speed and threshold with the other car's
    /// DriverCanBeRammedOut flag, and does not require this car to have a driver.
    /// </summary>
    void HitAnotherCar(CarController car)
    {
        if (car.DriverCanBeRammedOut && car.driver != null)
        {
            if (body.velocity.magnitude > MinSpeedForDismountOther)
            {
                car.RemoveDriver(body.velocity * EjectBallForceMultiplier);
            }
        }
    }
    /// <summary>
    /// An empty car seats any non-frozen ball that hits its side. A driven car is taken over by a
    /// rolling ball faster than a fixed 20, unless a White driver is protected by
    /// OthersCanDismountPlayer.
    /// </summary>
    void BallHitSide(BallPerson ball)
    {
        if (driver == null && !ball.freeze)
        {
            SetDriver(ball);
        }
        if (driver != null && !ball.isStanding() && !ball.freeze)
        {
            if (ball.rb.velocity.magnitude > 20f)
            {
                if (driver.ballPersonType != BallPerson.BallPersonType.White || OthersCanDismountPlayer)
                {
                    RemoveDriver(ball.rb.velocity * EjectBallForceMultiplier);
                    SetDriver(ball);
                }
            }
        }
    }

    /// <summary>
    /// Only a driven car moving faster than CueBallMinVelocity knocks a ball over, pushing it with
    /// its own velocity times EjectBallForceMultiplier, capped at MaxEjectForce.
    /// </summary>
    void HitABall(BallPerson ball)
    {
        //front of the car
        if (driver != null)
        {
            if (body.velocity.magnitude > CueBallMinVelocity && !ball.freeze)
            {
                ball.attemptKnockOver(100, true);

                Vector3 push = body.velocity * EjectBallForceMultiplier;
                float mag = push.magnitude;
                if (mag > MaxEjectForce)
                {
                    push /= mag;
                    push *= MaxEjectForce;
                }
                ball.rb.AddForce(push);
                recentlyCued[ball] = Time.time;
            }
        }
    }

    /// <summary>
    /// The animator runs only while a clip plays; OnAnimationEnd disables it again.
    /// </summary>
    void PlayAnimation(string animationName)
    {
        if (animator != null)
        {
            animator.enabled = true;
            animator.Play(animationName);
        }
    }

    /// <summary>
    /// Folds the animated mesh's final local offset into the car transform before resetting the
    /// mesh, so the car stays where the clip left it. It then stops all motion, keeps only yaw and
    /// makes the body non-kinematic.
    /// </summary>
    void OnAnimationEnd()
    {
        if (animator != null)
        {
            animator.enabled = false;
        }

        transform.localRotation *= animatedMesh.transform.localRotation;
        transform.localPosition += animatedMesh.transform.localPosition;
        animatedMesh.transform.localPosition = Vector3.zero;
        animatedMesh.transform.localRotation = Quaternion.identity;
        
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;

        transform.rotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, Vector3.up), Vector3.up);

        body.isKinematic = false;
    }
}
