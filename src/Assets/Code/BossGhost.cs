/*
 * Drives a ghost through a state property and FixedUpdate. While Hunting, after a five-second
 * cooldown since it last ate, it finds the closest white ball and keeps the animator's InRange and
 * Nearby flags in step with the squared distance. It then glides toward a point yOffset above that
 * ball, never below the table surface. NotifyTooLateForBall pins the nearest ball, and
 * NotifyEatingBall spawns the kill effect and releases it; any state change also releases a pinned
 * ball. ReturningToHidingPlace moves the ghost home.
 */
using UnityEngine;
using Rugs;

public class BossGhost : MonoBehaviour {

    public enum GhostStates { Spotting, Hunting, ReturningToHidingPlace, Dead }

    internal Animator anim;
    bool inRange;
    public float range;
    BallPerson killingThisBall;
    public float hidingPlaceMoveSpeed;
    public float maxMoveSpeed;
    public float minMoveSpeed;
    public float movementUndulationSpeed;
    bool nearby;
    float timeSinceEaten;
    public Transform hidingPlaceTransform;
    internal bool arrivedAtHidingPlace;
    /// <summary>
    /// Defaults to Spotting, the first enum value. FixedUpdate has no case for it, so the ghost
    /// stays still until something assigns a state.
    /// </summary>
    GhostStates _state;
    Vector3 tv;
    public float yOffset = 6f;
    public float nearbyDistance = 18f;

    public GhostStates state
    {
        get
        {
            return _state;
        }
        // Every assignment first hands a pinned ball back to physics and player control. Hunting
        // sets timeSinceEaten to 10, past the 5-second cooldown, so the hunt starts on the next
        // step.
        set
        {
            _state = value;

            if (killingThisBall != null)
            {
                killingThisBall.whiteBallController.disablePlayerControl = false;
                killingThisBall.rb.isKinematic = false;
                killingThisBall = null;
            }

            switch (_state)
            {
                case GhostStates.Hunting:
                    timeSinceEaten = 10;
                    inRange = false;
                    anim.SetBool("InRange", inRange);
                    break;
                case GhostStates.ReturningToHidingPlace:
                    arrivedAtHidingPlace = false;
                    timeSinceEaten = 0;
                    inRange = false;
                    anim.SetBool("InRange", inRange);
                    anim.Play("Idle");
                    break;
                case GhostStates.Dead:
                    arrivedAtHidingPlace = false;
                    timeSinceEaten = 0;
                    inRange = false;
                    anim.SetBool("InRange", inRange);
                    anim.Play("Dead");
                    break;
            }
        }
    }

    void Awake()
    {
        // Fetched here because the state setter uses anim and Start may assign a state.
        anim = GetComponent<Animator>();
    }

    void Start()
    {
        timeSinceEaten = 10;
        arrivedAtHidingPlace = false;

        // With no hiding place the ghost hunts from the start; otherwise it waits in Spotting.
        if (hidingPlaceTransform == null)
            state = GhostStates.Hunting;
    }

    void FixedUpdate()
    {
        switch (state)
        {
            case GhostStates.Hunting:
                // Inside FixedUpdate, Time.deltaTime is the fixed step, so this counts physics
                // time.
                timeSinceEaten += Time.deltaTime;

                if (timeSinceEaten > 5)
                {
                    BallPerson closestBall = BallPerson.GetClosestBall(transform.position, 1000, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White, null, null);
                    // Distances are compared squared against range and nearbyDistance squared,
                    // which avoids a square root. When no ball is found, both flags go false.
                    float sqrDistance = closestBall != null ? RugsUtilities.Vector3SqrDistance(closestBall.positionStore, transform.position) : 0;

                    bool shouldBeInRange = closestBall != null && sqrDistance <= range * range;
                    if (inRange != shouldBeInRange)
                    {
                        inRange = shouldBeInRange;
                        anim.SetBool("InRange", inRange);
                    }

                    bool shouldBeNearby = closestBall != null && sqrDistance <= nearbyDistance * nearbyDistance;
                    if (nearby != shouldBeNearby)
                    {
                        nearby = shouldBeNearby;
                        anim.SetBool("Nearby", nearby);
                    }

                    if (closestBall != null)
                    {
                        tv = closestBall.GetPosition() + Vector3.up * yOffset;
                        // Example: a ball at y 1 with yOffset 6 gives 7. With the table at y 3 and
                        // a ball radius of 0.5, the floor is 3 + 6 + 0.5 = 9.5, so the ghost aims
                        // at 9.5.
                        tv.y = Mathf.Max(tv.y, TableManager.instance.GetTableYAtXZ(tv.x, tv.z, 1000, false) + yOffset + closestBall.ballRadius);

                        if (inRange)
                        {
                            transform.position = Vector3.MoveTowards(transform.position, tv, hidingPlaceMoveSpeed * Time.deltaTime);
                        }
                        else
                        {
                            // The sine term is mapped from -1..1 to 0..1, so speed swings between
                            // minMoveSpeed and maxMoveSpeed at movementUndulationSpeed. Once in
                            // range, the ghost moves at hidingPlaceMoveSpeed instead.
                            float speed = Mathf.Lerp(minMoveSpeed, maxMoveSpeed, Mathf.Sin(Time.timeSinceLevelLoad * movementUndulationSpeed) * 0.5f + 0.5f);
                            transform.position = Vector3.MoveTowards(transform.position, tv, speed * Time.deltaTime);
                        }
                    }
                }
                else if (inRange)
                {
                    // During the cooldown, an InRange flag that is still set is cleared on the
                    // animator.
                    inRange = false;
                    anim.SetBool("InRange", inRange);
                }
                break;

            case GhostStates.ReturningToHidingPlace:
                tv = hidingPlaceTransform.position;
                transform.position = Vector3.MoveTowards(transform.position, tv, hidingPlaceMoveSpeed * Time.deltaTime);
                // Movement continues after arrival; arrivedAtHidingPlace only reports being within
                // range of the hiding place. Dead has no case, so the ghost stays where it is.
                arrivedAtHidingPlace = RugsUtilities.IsWithinRadius(tv, transform.position, range);
                break;
        }
    }

    /// <summary>
    /// Restarts the cooldown and freezes the closest ball by making it kinematic and disabling
    /// player control. The ball stays in killingThisBall until it is eaten or the state changes.
    /// </summary>
    public void NotifyTooLateForBall()
    {
        timeSinceEaten = 0;

        BallPerson closestBall = BallPerson.GetClosestBall(transform.position, 1000, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.White, null, null);
        if (closestBall != null)
        {
            killingThisBall = closestBall;
            closestBall.whiteBallController.disablePlayerControl = true;
            closestBall.rb.isKinematic = true;
        }
    }

    /// <summary>
    /// The kill effect is created only if a ball was pinned, which is then released.
    /// </summary>
    public void NotifyEatingBall()
    {
        timeSinceEaten = 0;
        inRange = false;
        anim.SetBool("InRange", inRange);

        if (killingThisBall != null)
        {
            WhiteBallKilledByGhost.Create(Quaternion.identity, true);
            killingThisBall.whiteBallController.disablePlayerControl = false;
            killingThisBall.rb.isKinematic = false;
            killingThisBall = null;
        }
    }
}
