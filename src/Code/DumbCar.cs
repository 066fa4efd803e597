/*
 * Knocks a BallPerson over when a moving car collides with it, but only if that ball is inside the
 * car's front trigger.
 */
using System.Collections.Generic;
using UnityEngine;

public class DumbCar : MonoBehaviour
{
    public bool isMoving;
    public float BumpForce = 20;

    /// <summary>
    /// List entries can repeat, and each trigger exit removes only one of them. A ball that entered
    /// through two colliders stays listed until both have exited.
    /// </summary>
    List<BallPerson> ballsInFront = new List<BallPerson>();

    void OnCollisionEnter(Collision collision)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(collision);

        if (ball != null && isMoving && ballsInFront.Contains(ball))
        {
            ball.attemptKnockOver(500, true);
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);

        if (ball != null)
        {
            ballsInFront.Add(ball);
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);

        if (ball != null)
        {
            ballsInFront.Remove(ball);
        }
    }
}
