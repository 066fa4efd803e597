/*
 * Carries one ball person at a time along a poly path that ping-pongs. FixedUpdate advances the
 * follower. A trigger hit fills the empty seat by pinning the person to attachTransform, and each
 * end of the path clears the seat and turns it round.
 */
using UnityEngine;

public class SkiTowSeat : MonoBehaviour
{
    private RugsPolyFollower polyFollower;
    public RugsPoly poly;

    public Transform attachTransform;
    public Vector3 attachOffset;

    private BallPerson passenger;

    // Use this for initialization
    void Start()
    {
        polyFollower = new RugsPolyFollower(transform);
        // A seat yawed past 179 degrees, such as 180, starts along the path with direction -1; any
        // other yaw uses 1.
        float dir = transform.localEulerAngles.y > 179 ? -1 : 1;
        polyFollower.AttachToPoly(poly, 350, dir, 1, true);

        polyFollower.onComplete = NotifyReachedEnd;
        polyFollower.pingPong = true;
    }

    void AddPassenger(BallPerson bp)
    {
        if (bp.freeze) { return; }   // in pot

        passenger = bp;
        passenger.SetPinToTransform(attachTransform, attachOffset);

        if (passenger.playerControlled)
        {
            LevelSkiRaceController.Instance.ResetFromSkiLift();
        }
        passenger.PlaySound("SKI_SETOFF_SKILIFT");
        BallBehaviourSki ski = passenger.GetBehaviourByType<BallBehaviourSki>();
        if (ski != null)
        {
            ski.isSkiing = true;
            ski.isWalkingToSkiLift = false;
        }
        passenger.ballActions.Clear(false);
        passenger.ClearWalkTarget();
    }

    void NotifyReachedEnd(Transform transform, RugsPoly poly)
    {
        passenger = null;
        // Clearing passenger lets OnTriggerEnter accept the next rider, and the extra 180 degrees
        // of yaw turns the transform handed back by the follower to face the other way.
        transform.localEulerAngles += Vector3.up * 180;
    }

    void FixedUpdate()
    {
        polyFollower.Update();
    }

    void OnTriggerEnter(Collider col)
    {
        if (passenger != null) return;

        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null && !bp.freeze && !bp.polyFollower.active)
        {
            AddPassenger(bp);
        }
    }
}
