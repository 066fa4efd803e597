/*
 * Carries a BallPerson along the child RugsPoly rail when it touches this object's trigger, and
 * animates the HouseCheeseHole at each end. StartFollowing picks the travel direction from
 * whichever rail end the ball is nearer, then either rejects the ball or knocks it over, attaches
 * it to the rail and subscribes to its follower's callbacks. While the ball rides the rail,
 * ArrivedAtPoint fires matching RailEvents. DoneFollowing plays the far hole's exit unless
 * PlayExit already did, unsubscribes, and starts a short cooldown. PopOntoOtherRail detaches the
 * ball and hands it to another rail as a forced start after a delay.
 */
using System;
using System.Collections;
using Rugs;
using UnityEngine;

public class CheeseRail : MonoBehaviour
{
    private RugsPoly rail;

    public float FollowSpeed = 1f;
    public RailEvent[] RailEvents;

    [HideInInspector]
    public BallPerson ballFollowing;
    /// <summary>
    /// Time.time when the last ride ended; OnTriggerEnter ignores balls until 0.5 s after it, so
    /// the ball just released at a rail end is not caught again at once.
    /// </summary>
    private float doneFollowingAt;

    public bool FallInExit;
    public bool FallInEntrance;

    public bool EntranceEnabled = true;
    public bool ExitEnabled = true;

    public HouseCheeseHole Entrance;
    public HouseCheeseHole Exit;

    /// <summary>
    /// +1 when the ball started nearer positions[0] (Entrance side), -1 when nearer the last point
    /// (Exit side); PlayExit and DoneFollowing read it to pick the far hole.
    /// </summary>
    private int travelDirection;
    /// <summary>
    /// Set by PlayExit so DoneFollowing does not replay the far hole's exit on the same ride.
    /// </summary>
    private bool exitPlayed;

    private Vector3 tv;

    private void Start()
    {
        FindComponents();
    }

    private void FindComponents()
    {
        rail = GetComponentInChildren<RugsPoly>();
    }

    private void Update()
    {
    }

    private void OnTriggerStay(Collider other)
    {
        // Forwarding Stay lets a ball already inside the trigger be picked up once the cooldown
        // ends or the rail becomes free.
        OnTriggerEnter(other);
    }

    private void OnTriggerEnter(Collider collider)
    {
        var bp = collider.GetBallPersonFromCollider();

        if (bp != null && !bp.polyFollower.active && ballFollowing == null && Time.time - doneFollowingAt > 0.5f)
        {
            StartFollowing(bp);
        }
    }

    public void StartFollowing(BallPerson ball, bool force = false)
    {
        // Rail positions are offsets added to the rail's world position. For example, a ball 2
        // units from the first point and 8 from the last gets travelDirection 1.
        var distanceToStart = Vector3.Distance(ball.GetPosition(), rail.positions[0] + rail.transform.position);
        var distanceToEnd = Vector3.Distance(ball.GetPosition(), rail.positions[rail.positions.Length - 1] + rail.transform.position);
        travelDirection = distanceToStart < distanceToEnd ? 1 : -1;

        // A forced start ignores the EntranceEnabled and ExitEnabled flags.
        if (!force)
        {
            if (travelDirection == 1 && !EntranceEnabled)
            {
                return;
            }

            if (travelDirection == -1 && !ExitEnabled)
            {
                return;
            }
        }

        HouseCheeseHole holeForTravel = null;
        if (travelDirection == 1 && Entrance != null)
        {
            holeForTravel = Entrance;
        }

        if (travelDirection == -1 && Exit != null)
        {
            holeForTravel = Exit;
        }

        var angleRatio = 0f;
        // The walk-angle test runs only for a ball standing, walking faster than 1, with a hole on
        // its side and more than 1 s since rolling and since its last state change; otherwise
        // angleRatio stays 0.
        if (ball.isStanding() && ball.currentWalkSpeed > 1f && holeForTravel != null && ball.timeSinceRoll > 1f && ball.timeInBallPersonState > 1f)
        {
            // Flat vector from the hole to the ball with x negated, normalized, then compared by
            // XZ dot product with the ball's walk direction.
            tv = ball.GetPosition() - holeForTravel.transform.position;
            tv.y = 0;
            tv.x = -tv.x;
            tv.Normalize();

            angleRatio = RugsUtilities.DotXZ(ball.CurrentWalkAngleVector, tv);
        }

        // Accepted when forced, when the fall-in flag for this side is set, when the ball is not
        // standing, or when angleRatio exceeds 0.25; a standing ball that failed the walk checks
        // is rejected.
        if (force || (travelDirection == 1 && FallInEntrance) || (travelDirection == -1 && FallInExit) || (!ball.isStanding() || angleRatio > 0.25f))
        {
            ball.KnockOver();

            Debug.Log("ball following " + ball.name);
            ballFollowing = ball;

            var poly = ball.AddBallToPoly(rail, FollowSpeed, travelDirection, 1.0f, true, false, true, 0f);
            // DoneFollowing later removes both handlers through ballFollowing.polyFollower.
            poly.onComplete += DoneFollowing;
            poly.OnDelegateArrivedAtPoint += ArrivedAtPoint;

            // Reset for each new ride, before the entry animation starts.
            exitPlayed = false;
            if (travelDirection == 1 && Entrance != null)
            {
                Entrance.DoEntry(this);
            }

            if (travelDirection == -1 && Exit != null)
            {
                Exit.DoEntry(this);
            }
        }
    }

    /// <summary>
    /// Plays the exit on the far hole: Exit when travelling +1, Entrance when -1. It marks the exit
    /// as played even if that hole is null.
    /// </summary>
    public void PlayExit()
    {
        if (travelDirection == 1 && Exit != null)
        {
            Exit.DoExit(this);
        }
        else if (travelDirection == -1 && Entrance != null)
        {
            Entrance.DoExit(this);
        }

        exitPlayed = true;
    }

    private void ArrivedAtPoint(Transform transform, RugsPoly poly, int index)
    {
        // Every RailEvent whose Index equals the point just reached fires, so several events can
        // share one index.
        for (var i = 0; i < RailEvents.Length; i++)
        {
            var re = RailEvents[i];
            if (re.Index == index)
            {
                Debug.Log("triggering rail event at index " + index);
                re.OnArrive.Invoke();
            }
        }
    }

    private void DoneFollowing(Transform transform, RugsPoly poly)
    {
        DoneFollowing();
    }

    private void DoneFollowing()
    {
        // Returns when no ball is riding, so repeated completion calls do nothing.
        if (ballFollowing == null)
        {
            return;
        }

        if (!exitPlayed)
        {
            if (travelDirection == 1 && Exit != null)
            {
                ballFollowing.FreezeAndRememberVelocity();
                Exit.DoExit(this);
            }

            if (travelDirection == -1 && Entrance != null)
            {
                ballFollowing.FreezeAndRememberVelocity();
                Entrance.DoExit(this);
            }
        }

        // Starts the 0.5 s cooldown checked in OnTriggerEnter.
        doneFollowingAt = Time.time;

        ballFollowing.polyFollower.onComplete -= DoneFollowing;
        ballFollowing.polyFollower.OnDelegateArrivedAtPoint -= ArrivedAtPoint;
        ballFollowing = null;
    }

    public void PopOntoOtherRailNow(CheeseRail other)
    {
        // The small delay makes the coroutine wait before the other rail starts, rather than
        // calling StartFollowing in the same call.
        PopOntoOtherRail(other, 0.01f);
    }

    public void PopOntoOtherRail(CheeseRail other, float delay = 0f)
    {
        if (ballFollowing == null)
        {
            return;
        }

        // Kept locally because DoneFollowing clears ballFollowing.
        var ball = ballFollowing;
        if (ball.polyFollower != null)
        {
            ball.polyFollower.RemoveFromPoly();
        }

        // Runs the normal finish, so the far hole's exit still plays if PlayExit has not.
        DoneFollowing();

        StartCoroutine(SetOnOtherRail(ball, other, delay));
    }

    private IEnumerator SetOnOtherRail(BallPerson ball, CheeseRail rail, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // Forced, so the other rail's enabled flags and fall-in tests are skipped and the ball is
        // always attached.
        rail.StartFollowing(ball, true);
    }

    /// <summary>
    /// Re-enables non-forced starts from the Exit side (travelDirection -1).
    /// </summary>
    public void EnableExit()
    {
        ExitEnabled = true;
    }

    /// <summary>
    /// Re-enables non-forced starts from the Entrance side (travelDirection 1).
    /// </summary>
    public void EnableEntrance()
    {
        EntranceEnabled = true;
    }
}
