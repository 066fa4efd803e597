/*
 * Maps physics contacts back to their owning ball person, returning null instead of failing when
 * the object is not a Sphere-tagged ball.
 */
using UnityEngine;

internal static class BallPersonHelpers
{
    /// <summary>
    /// Requires both the Sphere tag and a BallPersonSphere component, then returns the owner
    /// reference that component stored in its Awake.
    /// </summary>
    public static BallPerson GetBallPersonFromCollider(this Collider other)
    {
        if (other.gameObject.CompareTag("Sphere"))
        {
            BallPersonSphere sphere = other.gameObject.GetComponent<BallPersonSphere>();
            if (sphere != null)
            {
                return sphere.ballPerson;
            }
        }
        return null;
    }
    public static BallPerson GetBallPersonFromCollision(this Collision other)
    {
        if (other.gameObject.CompareTag("Sphere"))
        {
            BallPersonSphere sphere = other.gameObject.GetComponent<BallPersonSphere>();
            if (sphere != null)
            {
                return sphere.ballPerson;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike the two extensions above, this searches up the parents for the ball person, and also
    /// accepts objects whose tracker follows a Sphere-tagged object.
    /// </summary>
    public static BallPerson GetBallPersonFromCollisionIncludeTrackers(Collision other)
    {
        if (other.gameObject.CompareTag("Sphere"))
        {
            return other.gameObject.GetComponentInParent<BallPerson>();
        }
        // This fallback runs only when the hit object itself lacks the Sphere tag.
        TrackTransform tt = other.gameObject.GetComponent<TrackTransform>();
        if (tt != null && tt.trackThis.CompareTag("Sphere"))
        {
            return tt.trackThis.GetComponentInParent<BallPerson>();
        }
        return null;
    }
}
