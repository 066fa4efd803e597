/*
 * Curves the path of a moving ball: while it is not standing, its horizontal velocity is rotated
 * by deltaTime × turnDirection radians each frame, about one radian per second, and vertical speed
 * is kept. Each white-ball hit reverses the turn, and coming to rest resets it to 1.
 */
using UnityEngine;

public class BallBehaviourPink : BallBehaviour
{
    Rigidbody rb;

    /// <summary>
    /// This buffer is reused each frame to build the rotated velocity.
    /// </summary>
    Vector3 velocityStore;

    float turnDirection;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);

        rb = ballPerson.rb;

        velocityStore = new Vector3();
        turnDirection = 1f;
    }

    public override bool Update()
    {
        if (!ballPerson.isStanding())
        {
            // A 2D rotation in x/z. With deltaTime 0.02 and velocity (10,0,0), the angle is 0.02
            // rad and the velocity becomes about (9.998,0,0.200).
            float angle = Time.deltaTime * turnDirection;

            velocityStore.x = (rb.velocity.x * Mathf.Cos(angle)) - (rb.velocity.z * Mathf.Sin(angle));
            velocityStore.z = (rb.velocity.x * Mathf.Sin(angle)) + (rb.velocity.z * Mathf.Cos(angle));
            velocityStore.y = rb.velocity.y;

            rb.velocity = velocityStore;
        }


        return false;
    }

    void dispose()
    {

    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            turnDirection = 1f;
        }

        return false;
    }

    public override bool notifyBallHitCushion( BallPerson _ballPerson, GameObject _cushion )
    {
        if( _ballPerson == ballPerson )
        {
        }

        return false;
    }

    public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
    {
        // The hit target arrives as a GameObject, so it is compared with this ball's gameObject.
        if (_ballPerson2 == ballPerson.gameObject)
        {
            turnDirection *= -1f;
        }

        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
