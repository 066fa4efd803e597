/*
 * Runs a single football on the table. Each physics step it picks a nearby Red or Yellow ball
 * person and sends it walking to the ball, and when that walk reports arrival the walker kicks the
 * ball, either toward a team-mate or along its own facing. Collisions change the same state: a
 * freshly kicked ball knocks over ball people it strikes, a player-controlled ball person becomes
 * the dribbler the ball then trails, and a touching Red or Yellow ball is adopted as the current
 * ball. Potting events clear stored references, and on an online client the whole step is skipped.
 */
using Rugs;
using System.Collections.Generic;
using UnityEngine;

public class FootBallManager : MonoBehaviour
{
    // Singleton
    private static FootBallManager instance;
    /// <summary>
    /// Set in Awake, so the most recently awoken instance wins; OnDestroy clears it only if it
    /// still points at the destroyed object.
    /// </summary>
    public static FootBallManager Instance { get { return instance; } }

    // Variables
    private BallPerson currentBall;
    /// <summary>
    /// Passed to the closest-ball search along with the type arguments. Cleared when no candidate
    /// is found, when a Red or Yellow ball touches this one, or when fewer than four balls remain.
    /// </summary>
    private BallPerson lastBall;
    private bool waitingForBall;
    
    private Rigidbody rb;
    private Collider myCollider;

    /// <summary>
    /// Counts down while the current walk is valid; at zero the walk is flagged to cancel if the
    /// walker is knocked over. Starts at 2 and is reset to 4 for each new walker.
    /// </summary>
    private float timeBeforeCancelIfKnocked;
    /// <summary>
    /// A new walker is only chosen once this exceeds 1.5 seconds.
    /// </summary>
    private float timeSinceLastKick;

    private float tackleTimeBuildUp;

    /// <summary>
    /// Countdown for rebuilding the nearby-chaser list; it starts at zero, so the first chasing
    /// step builds the list at once, then every 2 seconds.
    /// </summary>
    private float timeToNearbyChaserListUpdate;
    private float timeToNearbyChaserMaxPeopleUpdate;

    public float maxBallSightDistance = 100f;

    public float PushAwayForce = 10f;

    public Transform RedGoal;
    public Transform YellowGoal;

    public bool nearbyBallsChase = false;
    public int maxNearbyBallsChasing = 5;
    /// <summary>
    /// Cap on how many listed nearby balls may be told to chase; rerolled in the range 1 to
    /// maxNearbyBallsChasing inclusive.
    /// </summary>
    private int currentMaxChaser = 2;

    private BallPerson dribbler;
    public float DribbleForwardDistance = 4f;
    public float BreakDribbleDistance = 20f;
    /// <summary>
    /// Fraction of the gap to the dribble point closed each physics step: 0 leaves the ball where
    /// it is, 1 snaps it to the point.
    /// </summary>
    [Range(0, 1f)]
    public float LerpingSpeed = 0.1f;

    // Get & Set
    public BallPerson Dribbler
    {
        get { return dribbler; }
        set
        {
            // Returning on an unchanged value also stops null-to-null from reaching the outgoing
            // dribbler's collider below.
            if (dribbler == value) return;
            // Collision with the dribbler's sphere is ignored while it dribbles, so the trailing
            // ball does not bump it; clearing restores collision with the outgoing dribbler.
            if (value == null)
                Physics.IgnoreCollision(myCollider, dribbler.sphere.sphereCollider, false);
            else
                Physics.IgnoreCollision(myCollider, value.sphere.sphereCollider, true);
            dribbler = value;
        }
    }

    //___
    // Functions

    private void Awake()
    {
        instance = this;
        closeBalls = new List<BallPerson>();
    }

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        myCollider = GetComponent<Collider>();
        currentBall = null;
        lastBall = null;
        // Initial grace before the cancel-if-knocked flag; each assigned walk replaces it with 4.
        timeBeforeCancelIfKnocked = 2f;
        // Only focused when focusCamera is set, but OnDestroy removes the focus item either way.
        if (focusCamera)
        {
            CameraManager.instance.AddFocusItem(this.gameObject);
        }
        // Lets a potted ball be dropped from currentBall and bullyBall.
        LevelController.instance.OnBallEvent += Instance_OnBallEvent;
    }

    private void Instance_OnBallEvent(BallEventType ballEvent, BallPerson bp)
    {
        // Only Pot events matter; every other ball event is ignored.
        if (ballEvent != BallEventType.Pot)
        {
            return;
        }
        if (bp == currentBall)
        {
            currentBall = null;
        }
        if (bp == bullyBall)
        {
            bullyBall = null;
        }
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
        CameraManager.instance.RemoveFocusItem(this.gameObject);
    }

    void FixedUpdate()
    {
        // Don't calculate anything online.
        if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsClient())
        {
            return;
        }
        // Seconds since a player-controlled kicker last kicked; knock-overs need this under 2.
        lastKickedByWhiteBall = lastKickedByWhiteBall + Time.deltaTime;
        // Goals are looked up from the first two pockets when unassigned; a table with one hole
        // uses it for both.
        if (RedGoal == null)
        {
            RedGoal = TableManager.instance.GetPocket(0).holeMarker.transform;
            if (TableManager.instance.tablePoly.holes.Count > 1)
            {
                YellowGoal = TableManager.instance.GetPocket(1).holeMarker.transform;
            }
            else
            {
                YellowGoal = RedGoal;
            }
        }
        timeSinceLastKick += Time.deltaTime;

        // If no ball currently focused
        if (currentBall == null)
        {
            if (timeSinceLastKick > 1.5f)
            {
                // Only looks for a walker while the ball moves slower than 15 units per second
                // (225 is 15 squared).
                if (rb.velocity.sqrMagnitude < 225f)
                {
                    // Get closest ball
                    BallPerson bestRed = BallPerson.GetClosestBall(rb.transform.position, maxBallSightDistance, BallPerson.BallPersonType.Goalie, BallPerson.BallPersonType.Red, WhiteBallController.P1.ballPerson, lastBall);
                    BallPerson bestY = BallPerson.GetClosestBall(rb.transform.position, maxBallSightDistance, BallPerson.BallPersonType.Goalie, BallPerson.BallPersonType.Yellow, WhiteBallController.P1.ballPerson, lastBall);
                    if (bestRed == null && bestY == null) {
                        currentBall = null;
                        lastBall = null;
                    }
                    else if (bestRed != null && bestY == null) {
                        currentBall = bestRed;
                    }
                    else if (bestRed == null && bestY != null) {
                        currentBall = bestY;
                    }
                    else if (PridedexUtils.Vector3XZSqrDistance(bestRed.rb.transform.position, this.transform.position) < PridedexUtils.Vector3XZSqrDistance(bestY.rb.transform.position, this.transform.position)) {
                        currentBall = bestRed;
                    }
                    else {
                        currentBall = bestY;
                    }
                    if (currentBall != null)
                    {
                        // A small walker (radius under 3) also sends the bully toward it.
                        if (currentBall.ballRadius < 3f && bullyBall != null)
                        {
                            // Order bully to target ball before they can be pocketted
                            bullyBall.ballActions.WalkTo(bullyBall, currentBall.rb.transform, 27f, 18, false, true);
                        }
                        if (currentBall.currentWalkTarget.active || !currentBall.isStanding() || currentBall.rb.mass > 1) //if it's already walking to a location or can't stand, don't walk towards it
                        {
                            currentBall = null;
                        }
                        else
                        {
                            // The walker is asked to come within 7 units; when it arrives,
                            // BallArrivedAtMe runs the kick. Recording lastBall and zeroing the
                            // kick timer stop an immediate re-pick.
                            currentBall.MoveToObject(this.gameObject, 7, PlayerSpeed, -1f, false, BallArrivedAtMe);
                            lastBall = currentBall;
                            timeBeforeCancelIfKnocked = 4f;
                            timeSinceLastKick = 0f;
                        }
                    }
                    else
                    {
                        tackleTimeBuildUp = 0f;
                    }
                }
            }
        }
        // Else if currently has a ball
        if (currentBall != null)
        {
            // Make sure it's still valid (not being pushed by tackle)
            if (currentBall.currentWalkTarget.active && currentBall.currentWalkTarget.TargetGameObject == this.gameObject)
            {
                // Cancel if knocked over once the timer runs out
                if (timeBeforeCancelIfKnocked > 0f)
                {
                    timeBeforeCancelIfKnocked -= Time.deltaTime;
                    // Fires once: the timer stays at or below zero until the next assignment.
                    if (timeBeforeCancelIfKnocked <= 0f)
                    {
                        currentBall.currentWalkTarget.cancelIfKnocked = true;
                    }
                }
            }
            else
            {
                // If not valid, clear currentBall
                currentBall = null;
            }
        }

        if (nearbyBallsChase)
        {
            if (timeToNearbyChaserMaxPeopleUpdate <= 0)
            {
                timeToNearbyChaserMaxPeopleUpdate = 5f;
                // Integer Random.Range excludes its upper bound, hence the +1: with a maximum of 5
                // the cap is 1 to 5.
                currentMaxChaser = UnityEngine.Random.Range(1, maxNearbyBallsChasing + 1);
            }

            if (timeToNearbyChaserListUpdate <= 0)
            {
                timeToNearbyChaserListUpdate = 2f;
                closeBalls = BallPerson.GetBallsWithinRadius(this.transform.position, 40f);
            }
            else
            {
                timeToNearbyChaserListUpdate -= Time.deltaTime;
            }

            // Chasers are only called while the ball is above height 0.
            if (transform.position.y > 0)
            {
                // Only the first amt list entries are considered, and skipped entries still use up
                // slots. With a cap of 3 and a list of 10, only indices 0 to 2 are checked; if one
                // is the current walker, at most two are ordered.
                int amt = Mathf.Min(currentMaxChaser, closeBalls.Count);
                for (int i = 0; i < amt; i++)
                {
                    BallPerson bp = closeBalls[i];
                    if (bp == currentBall || bp == null || bp.gameObject.activeInHierarchy == false || bp.playerControlled ||
                        bp.ballPersonType == BallPerson.BallPersonType.Black)
                        continue;
                    // Set walk towards
                    if (Rugs.RugsUtilities.IsWithinRadiusXZ(bp.GetPosition(), this.transform.position, 20f) == false)
                    {
                        bp.SetWalkTowards(this.transform, 18, 0.5f);
                    }
                }
            }
        }


        // Safety for if folks fall off the table
        if (rb.transform.position.y < -20)
        {
            // A ball that drops below -20 is moved to a random point on the table.
            rb.MovePosition(LevelController.GetRandomPositionOnTable());
        }

        // Add force if off table
        Vector3 TableChangeOffset = Quaternion.AngleAxis(Mathf.FloorToInt(UnityEngine.Random.Range(0, 4)) * 90, Vector3.up) * (Vector3.Scale(Vector3.forward, transform.localScale) * 2);
        if (!TableManager.instance.IsOverTablePoly(transform.position + TableChangeOffset))
        {
            rb.AddForce(TableChangeOffset * -PushAwayForce);
        }

        // Update dribbler
        if (Dribbler != null)
        {
            // The dribble point sits DribbleForwardDistance ahead of the dribbler at the ball's
            // own height.
            Vector3 pos = Dribbler.GetPosition() + Dribbler.FacingDirVector * DribbleForwardDistance;
            pos.y = transform.position.y;

            // If distance between them and white ball is more than max
            if (Vector3.Distance(transform.position, pos) > BreakDribbleDistance)
            {
                // Set dribbler to null
                Dribbler = null;
            }

            // Lerp to forward position of player
            transform.position *= 1f - LerpingSpeed;
            transform.position += pos * LerpingSpeed;
        }

        // Push down if too high up
        if ( transform.position.y > 1.5f )
        {
            // Downward force grows with height: at y 2 it is 60.
            rb.AddForce(Vector3.down * 30 * transform.position.y);
        }


        // A kick ends once speed falls below the threshold; Kick ignores new kicks until then.
        if (rb.velocity.magnitude < MinBeingKickedVelocityThreshold )
        {
            kicked = false;
        }
        // The horizontal velocity is kept so OnCollisionEnter measures the speed and direction
        // from before the impact.
        velocityLastUpdate = rb.velocity;
        velocityLastUpdate.y = 0;

        // With fewer than four balls left, the last walker may be picked again.
        if (BallManager.GetBallCount() < 4)
        {
            lastBall = null;
        }
    }

    private float kickedAt;
    public float MinKnockOverVelocity;
    /// <summary>
    /// The kicking ball person, spared by the knock-over and cleared on floor contact.
    /// </summary>
    BallPerson kicker;
    /// <summary>
    /// Sent after small walkers; cleared if potted.
    /// </summary>
    public BallPerson bullyBall;

    Vector3 tv;

    public void OnCollisionEnter(Collision collision)
    {
        // Searches parents so hits on a ball person's child colliders still count.
        BallPerson bp = collision.gameObject.GetComponentInParent<BallPerson>();
        if (bp)
        {
            // if just kicked, do knockdown on racks
            if (kicked && lastKickedByWhiteBall < 2)
            {
                // If moving fast
                float speed = velocityLastUpdate.magnitude;
                // Cosine between the direction of travel and the direction to the struck ball
                // person: 1 straight ahead, 0 at right angles. Above 0.1 means within about 84
                // degrees of the direction of travel.
                float dotFactor = Vector3.Dot((bp.GetPosition() - this.transform.position).normalized, velocityLastUpdate.normalized);
                if (dotFactor > 0.1f && speed > MinKnockOverVelocity)
                {
                    if (bp == kicker)
                    {
                        // Do nothing, they're mid kickflip?
                    }
                    else
                    {
                        bp.attemptKnockOver(100f, true);

                        // Force - Only on XZ Plane
                        tv = -collision.relativeVelocity * ImpactForceMultiplier;
                        tv.y = 0f;
                        bp.rb.AddForce(tv);
                    }
                }
            }
            else if (bp.playerControlled)
            {
                // Only reached when the knock-over branch was not taken, so a kicked ball hitting
                // the player does not start a dribble.
                Dribbler = bp;
            }
            else if (bp.ballPersonType == BallPerson.BallPersonType.Red ||
                    bp.ballPersonType == BallPerson.BallPersonType.Yellow)
            {
                // The touching ball replaces the current walker, whose walk is stopped. Since its
                // own walk to this ball is also stopped, the FixedUpdate validity check clears it
                // on the next step unless it is walking elsewhere, which clears it too.
                lastBall = null;
                if (currentBall && currentBall.currentWalkTarget.active)
                {
                    currentBall.currentWalkTarget.active = false;
                }
                currentBall = bp;
                if (currentBall.currentWalkTarget.active && currentBall.currentWalkTarget.TargetGameObject == this.gameObject)
                {
                    currentBall.currentWalkTarget.active = false;
                }
            }
        }
        // Touching the floor ends the kick and forgets the kicker.
        if (collision.transform.gameObject.layer == KEY.LAYER_FLOOR)
        {
            kicked = false;
            kicker = null;
        }
    }


    public bool focusCamera = true;

    /// <summary>
    /// Arrival callback from MoveToObject; kicks only if the walker is still the current ball and
    /// within 10 units on XZ.
    /// </summary>
    void BallArrivedAtMe(string name)
    {
        if (currentBall == null) return;

        if (Rugs.RugsUtilities.IsWithinRadiusXZ(currentBall.GetPosition(), this.transform.position, 10f) == false) return;
        // While a dribbler holds the ball, only about a quarter of arrivals kick.
        if (Dribbler != null && UnityEngine.Random.value > 0.25f) return;


        // Sends the bully to roll at a small walker within 50 units of it.
        if (currentBall.ballRadius < 3f && bullyBall != null && Rugs.RugsUtilities.IsWithinRadiusXZ(currentBall.GetPosition(), bullyBall.GetPosition(), 50f))
        {
            // Order bully to attack
            bullyBall.ballActions.WalkTo(bullyBall, currentBall.rb.transform, 28f, 26f, false, true).RollTowards(currentBall.rb.transform);
        }

        // Kick Ball


        // And change target for future

        BallPerson nextBall = BallPerson.GetBestBall(currentBall.GetPosition(), currentBall.rb.transform.position - this.transform.position, BallPerson.BallPersonType.Goalie, currentBall.ballPersonType, WhiteBallController.P1.ballPerson);
        // Half the time a found team-mate gets the pass, aimed from the walker toward it;
        // otherwise, or if none is found, the ball goes along the walker's facing. The walker is
        // released either way.
        if (nextBall && UnityEngine.Random.value > 0.5f)
        {
            Kick((nextBall.GetPosition() - currentBall.GetPosition()).normalized, currentBall);
            currentBall = null;
        }
        else
        {
            Kick(currentBall.FacingDirVector, currentBall);
            currentBall = null;
        }

    }

    public float MinBeingKickedVelocityThreshold = 10f;
    public float PlayerSpeed = 20;
    public float ImpactForceMultiplier = 10;

    private float lastKickedByWhiteBall = 10f;


    /// <summary>
    /// Ignored while a previous kick is still in progress.
    /// </summary>
    public void Kick(Vector3 direction, BallPerson kicker)
    {
        if (!kicked)
        {
            if (kicker.playerControlled)
            {
                lastKickedByWhiteBall = 0f;
            }
            kickedAt = Time.time;
            // A small upward lift is added: direction (1,0,0) with kickForce 2000 gives
            // (2000,400,0).
            rb.AddForce((direction + Vector3.up * 0.2f) * kickForce);
            kicked = true;
            kicker.PlaySound("PARK2_BALL_KICK");
            this.kicker = kicker;
        }
    }

    public float kickForce = 2000;

    List<BallPerson> closeBalls;

    Vector3 velocityLastUpdate;

    /// <summary>
    /// Set by Kick; cleared when speed drops below MinBeingKickedVelocityThreshold or on floor
    /// contact.
    /// </summary>
    bool kicked = false;
}
