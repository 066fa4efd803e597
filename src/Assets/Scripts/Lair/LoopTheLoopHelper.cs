/*
 * Pushes ball people around a loop-the-loop surface while they touch it. On first contact a ball
 * gets a one-off push, made of part of its previous velocity plus a fixed force, and is added to a
 * list. Each physics step keeps pushing every listed ball that is not standing, until its
 * collision ends or it is destroyed or deactivated.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoopTheLoopHelper : MonoBehaviour
{
    public Vector3 perFrameForce;

    public float amountOfLastVelToAdd = 0.6f;

    private List<BallPerson> collidingBalls;

    private void Start()
    {
        collidingBalls = new List<BallPerson>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (ballPersonFromCollision != null)
        {
            ballPersonFromCollision.rb.AddForce(ballPersonFromCollision.velocityLastUpdate * amountOfLastVelToAdd);
            ballPersonFromCollision.rb.AddForce(perFrameForce);
            collidingBalls.Add(ballPersonFromCollision);
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        BallPerson ballPersonFromCollision = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (ballPersonFromCollision != null)
        {
            // Remove drops one entry per exit, so a ball that entered twice stays listed until it
            // has exited twice.
            collidingBalls.Remove(ballPersonFromCollision);
        }
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < collidingBalls.Count; i++)
        {
            BallPerson ballPerson = collidingBalls[i];
            if (ballPerson == null || ballPerson.rb == null || !ballPerson.rb.gameObject.activeInHierarchy)
            {
                // The post-decrement makes the loop re-check slot i, which now holds the next
                // element, so that element is not skipped.
                collidingBalls.RemoveAt(i--);
                continue;
            }
            if (!ballPerson.isStanding())
            {
                ballPerson.rb.AddForce(ballPerson.velocityLastUpdate * amountOfLastVelToAdd);
                // The fixed force is added only while the ball still climbs faster than 20 units
                // per second.
                if (ballPerson.rb.velocity.y > 20f)
                {
                    ballPerson.rb.AddForce(perFrameForce);
                }
            }
        }
    }
}
