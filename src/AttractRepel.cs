/*
 * Each physics step pulls or pushes rolling, on-table balls whose XZ distance from this object
 * lies between minRadius and catchRadius.
 */
using UnityEngine;

public class AttractRepel : MonoBehaviour {

    public bool pushNotPull;
    float distance;
    public float minRadius;
    public float catchRadius = 50;
    public float force = 100;
    public float friction = 0.975f;

    void Start()
    {
    }

    void FixedUpdate()
    {
        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson b = BallManager.GetBall(i);
            if (b.isStanding() || !b.isOnTable())
                continue;

            distance = Rugs.RugsUtilities.Vector3XZSqrDistance(b.GetPosition(), transform.position);

            if (distance < catchRadius * catchRadius && distance > minRadius*minRadius)
            {
                distance = Mathf.Sqrt(distance);

                float pushPullMultiplier;

                if (pushNotPull)
                    pushPullMultiplier = -1;
                else
                    pushPullMultiplier = (distance / (catchRadius)) * Mathf.Min(b.timeInBallPersonState * 0.5f, 1);

                b.rb.velocity *= friction;
                // Facing the ball toward this point makes the relative Z force act along the line
                // to it.
                b.rb.transform.LookAt(transform.position + Vector3.up * b.ballRadius);
                b.rb.AddRelativeForce(0, 0, force * pushPullMultiplier);
            }
        }
    }
}
