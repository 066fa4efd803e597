/*
 * Moves a ghost that hunts the nearest white ball person, slows down when LevelCandleController
 * reports the white ball in light, flees nearby flames and is pushed off lit candles. It reports
 * its situation to the Animator through the InRange, Nearby and Scared bools. Only Hunting and
 * ReturningToHidingPlace move the ghost in FixedUpdate; the default Spotting does nothing, and
 * Start switches to Hunting only when no hiding place is set. A catch takes two calls from
 * outside: NotifyTooLateForBall pins the nearest white ball and NotifyEatingBall finishes it.
 * FixedUpdate frees the ball if the second call has not come within five seconds.
 */
using UnityEngine;
using Rugs;

public class CandleGhost : MonoBehaviour
{
    public enum GhostStates
    {
        Spotting=0,
        Hunting=1,
        ReturningToHidingPlace=2
    }

    public float yOffset = 6f;

    private Animator anim;
    private bool inRange;
    public float range;
    private BallPerson killingThisBall;

    public float hidingPlaceMoveSpeed;
    public float maxMoveSpeed;
    public float minMoveSpeed;
    public float movementUndulationSpeed;

    public float nearbyDistance =18f;
    private bool nearby;

    GhostStates _state;
    /// <summary>
    /// Any state change first frees a held ball by restoring its control and physics. Hunting sets
    /// timeSinceEaten to 10 so that targeting begins on the next step; ReturningToHidingPlace
    /// zeroes it and replays the idle animation.
    /// </summary>
    public GhostStates state
    {
        get { return _state; }
        set {
            _state = value;
            if(killingThisBall != null)
            {
                killingThisBall.whiteBallController.disablePlayerControl = false;
                killingThisBall.rb.isKinematic = false;
                killingThisBall = null;
            }


            switch (_state)
            {
                case GhostStates.Hunting:
                    {
                        timeSinceEaten = 10f;
                        inRange = false;
                        anim.SetBool("InRange", inRange);
                    }
                    break;

                case GhostStates.ReturningToHidingPlace:
                    {
                        arrivedAtHidingPlace = false;
                        timeSinceEaten =0f;
                        inRange = false;
                        anim.SetBool("InRange", inRange);
                        anim.Play("Idle");
                    }
                    break;
            }
        }
    }

    private float timeSinceEaten;
    private float timeSinceNotifiedDead;
    public Transform hidingPlaceTransform;
    internal bool arrivedAtHidingPlace;

    private bool eatingProcess;

    private Vector3 velocity;

    bool scared;

    Vector3 tv;
    Vector3 tv2;

    private Vector3 scareDirection;
    private Vector3 pushAwayFromCandles;
    private float scareDistanceToUse;

    void Awake()
    {
        anim = GetComponent<Animator>();
    }

    void Start()
    {
        // This is above the one-second threshold in FixedUpdate, so hunting can begin at once.
        timeSinceEaten = 10f;
        arrivedAtHidingPlace = false;
        pushAwayFromCandles = Vector3.zero;

        if (this.hidingPlaceTransform == null)
        {
            state = GhostStates.Hunting;
        }
    }

    void FixedUpdate()
    {
        timeSinceNotifiedDead += Time.deltaTime;
        switch (state)
        {
            case GhostStates.Hunting:
                {
                    timeSinceEaten += Time.deltaTime;

                    // Targeting waits one second after an eat or a notification, and pauses while
                    // a catch is in progress.
                    if( timeSinceEaten > 1f && !eatingProcess)
                    { 
                        BallPerson targetBall = BallPerson.GetClosestBall(transform.position,1000f, BallPerson.BallPersonType.Count,
                            BallPerson.BallPersonType.White);
                        float sqrDist = targetBall == null ? 1000000f : RugsUtilities.Vector3SqrDistance(targetBall.positionStore, this.transform.position);
                        // Flips inRange only when it disagrees with the wanted value, which is
                        // true for a target within range while the white ball is not lit. With
                        // range 5 and a squared distance of 16 the condition is false, so a false
                        // inRange matches it and flips to true.
                        if (inRange == (targetBall == null || sqrDist > range * range || LevelCandleController.instance.whiteBallInLight))
                        {
                            inRange =! inRange;
                            anim.SetBool("InRange", inRange);
                        }
                        // Applies the same disagreement test to the Nearby bool, using
                        // nearbyDistance.
                        if (nearby == (targetBall == null || sqrDist > nearbyDistance * nearbyDistance))
                        {
                            nearby =! nearby;
                            anim.SetBool("Nearby", nearby);
                        }

                        if (targetBall != null)
                        {


                            tv = targetBall.GetPosition() + Vector3.up* yOffset;

                            // Aims yOffset above the ball, but never lower than yOffset plus the
                            // ball's radius above the table surface at that point.
                            tv.y = Mathf.Max(tv.y, TableManager.instance.GetTableYAtXZ(tv.x, tv.z) + yOffset + targetBall.ballRadius );

                            if(!targetBall.isOnTable() || targetBall.freeze)
                            {
                                {
                                    // While the ball is off the table or frozen, the goal is
                                    // mirrored through the world origin on X and Z, which sends
                                    // the ghost away from the ball.
                                    tv.x *= -1f;
                                    tv.z *= -1f;
                                }
                            }

                            float moveDist;
                            if (inRange)
                            {
                                moveDist = hidingPlaceMoveSpeed * Time.deltaTime;
                            }
                            else
                            {
                                // Speed oscillates between minMoveSpeed and maxMoveSpeed with a
                                // sine mapped to 0..1; with 2 and 6, a sine of zero gives 4.
                                moveDist = Mathf.Lerp(minMoveSpeed, maxMoveSpeed, Mathf.Sin(Time.timeSinceLevelLoad * movementUndulationSpeed) * 0.5f + 0.5f) * Time.deltaTime;
                            }

                            if(LevelCandleController.instance.whiteBallInLight)
                            {
                                moveDist *=0.3f;
                            }
                            {
                                // Counts down in seconds: for 0.2 s after touching a flame, the
                                // ghost keeps steering away from the stored direction at full
                                // speed, even once it is clear of the flame.
                                if(scareDistanceToUse>0f)
                                {
                                    scareDistanceToUse -= Time.deltaTime;
                                    velocity = Vector3.Lerp(velocity, -scareDirection.normalized, 0.1f);
                                    moveDist =  maxMoveSpeed * Time.deltaTime;

                                }
                                else if (LevelCandleController.instance.AmIWithinAFlame(transform.position, ref tv2,2f))
                                {
                                    if (!scared)
                                    {
                                        scared = true;
                                        anim.SetBool("Scared", scared);
                                    }
                                    // Flattened so that fleeing stays horizontal.
                                    tv2.y = 0f;
                                    scareDirection = tv2;
                                    scareDistanceToUse = 0.2f;
                                    velocity = Vector3.Lerp(velocity, -tv2.normalized, 0.1f);
                                    moveDist = maxMoveSpeed * Time.deltaTime;
                                    
                                }
                                else
                                {
                                    if (scared)
                                    {
                                        scared = false;
                                        anim.SetBool("Scared", scared);
                                    }

                                    tv -= transform.position;

                                    // Within one unit the raw offset is used, so the velocity
                                    // shrinks with the distance and the ghost eases onto the goal;
                                    // farther away it tends toward unit length.
                                    if (tv.sqrMagnitude < 1f)
                                    {
                                        velocity = Vector3.Lerp(velocity, tv, 0.1f);
                                    }
                                    else
                                    {
                                        velocity = Vector3.Lerp(velocity, tv.normalized, 0.1f);
                                    }
                                }
                                pushAwayFromCandles = Vector3.zero;
                                
                                {
                                    
                                    LevelCandleController.instance.PushAwayFromAllLitLights(transform.position, ref pushAwayFromCandles, velocity, 1f, 22f,1f);
                                }
                                // Caps the candle push at this step's length, so candles never
                                // move the ghost farther than its own step.
                                if (pushAwayFromCandles.sqrMagnitude > moveDist * moveDist)
                                {
                                    pushAwayFromCandles.Normalize();
                                    pushAwayFromCandles *= moveDist;
                                }
                                transform.position += (velocity * moveDist) + pushAwayFromCandles;
                            }
                        }
                    }
                    else 
                    {
                        if (inRange)
                        {
                            inRange = !inRange;
                            anim.SetBool("InRange", inRange);
                        }
                    }

                    // Runs even while targeting is paused above. After five seconds without
                    // NotifyEatingBall the pinned ball is released, and a timeSinceEaten of -2
                    // delays retargeting by three seconds.
                    if (eatingProcess && timeSinceNotifiedDead > 5f && killingThisBall!=null)
                    {
                        killingThisBall.whiteBallController.disablePlayerControl = false;
                        killingThisBall.rb.isKinematic = false;
                        eatingProcess = false;
                        killingThisBall = null;
                        inRange = false;
                        timeSinceEaten = -2f;
                    }
                }
                break;

            case GhostStates.ReturningToHidingPlace:
                {
                    tv = hidingPlaceTransform.position;
                    transform.position = Vector3.MoveTowards(transform.position, tv, hidingPlaceMoveSpeed * Time.deltaTime);
                    // Recomputed every step, so it turns false again if the ghost leaves range of
                    // the hiding place; range also serves as the arrival radius here.
                    arrivedAtHidingPlace = RugsUtilities.IsWithinRadius(tv, transform.position,range);
                }
                break;
        }
    }

    public void NotifyTooLateForBall()
    {
        // Both timers restart: the first starts the five-second release and the second keeps
        // targeting off. If no white ball is found, nothing is pinned; the release in FixedUpdate
        // needs a pinned ball, so in that case only NotifyEatingBall clears eatingProcess.
        timeSinceNotifiedDead = 0f;
        timeSinceEaten = 0f;
        BallPerson ballAsTarget = BallPerson.GetClosestBall(transform.position,1000f, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White);
        if(ballAsTarget != null)
        {
            killingThisBall = ballAsTarget;
            ballAsTarget.whiteBallController.disablePlayerControl = true;
            ballAsTarget.rb.isKinematic = true;
        }
       
        eatingProcess = true;
    }


    public void NotifyEatingBall()
    {
        timeSinceEaten = 0f;
        inRange = false;
        anim.SetBool("InRange", inRange);
        // Spawns the kill effect only when a ball was pinned. The ball keeps its disabled control
        // and kinematic body because only the reference is dropped, so a later state change cannot
        // restore it.
        if (killingThisBall != null)
        {
            WhiteBallKilledByGhost.Create(Quaternion.identity);
            killingThisBall = null;
        }

        eatingProcess = false;
    }
}
