/*
 * Holds per-collision result fields for a ball and keeps one static list of hats shared by all
 * callers. Reset must run before GetNearestHatXZ, which walks that list.
 */
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using Rugs;

public class BallCollisionData
{
    public BallPerson _otherBall;
    public GameObject otherObject;
    public Rigidbody otherRb;
    public float otherRadius;
    public AimableItemController otherAimObject;//also returns cushions
    public bool collided;
    public bool isOnLeft;
    public Vector3 bounceDirection;
    public Vector3 ClosestPointToCenter;
    public Vector3 collisionPoint;
    public float distanceFromCenter;
    public float distanceFromOrigin;
    public float bounceAngle;
    public float collisionStraightPercent;
}


public class HatManager
{
    public static List<BallHat> hats;
    public HatManager()
    {
    }

    /// <summary>
    /// Creates the list on first call and empties it on later calls, so the same list object is
    /// reused.
    /// </summary>
    public static void Reset()
    {
        if (hats == null)
        {
            hats = new List<BallHat>();
        }
        else
        {
            hats.Clear();
        }
    }

    public void Update()
    {
    }

    internal static BallHat GetNearestHatXZ(Vector3 position)
    {
        BallHat foundHat = null;
        // Distances are squared and XZ-only, so height is ignored. A hat 1000 units or more away
        // (squared 1,000,000) is never chosen, and null is returned, as with an empty list.
        float closest = 1000000;
        for(int i=0;i<hats.Count;i++)
        {
            var hat = hats[i];
            float dist = RugsUtilities.Vector3XZSqrDistance(position, hat.transform.position);
            // Strict less-than keeps the earliest hat when distances tie.
            if(dist < closest)
            {
                closest = dist;
                foundHat = hat;
            }
        }
        return foundHat;
    }
}
