/*
 * Pushes every ball person inside this object's trigger with a constant force each physics step.
 * Trigger enter and exit keep a list of overlapping balls, and FixedUpdate applies perFrameForce
 * to each one, dropping entries whose ball or rigidbody is gone or inactive.
 */
using System.Collections.Generic;
using UnityEngine;

public class AddForceToTriggeredBalls : MonoBehaviour 
{
    List<BallPerson> collidingBalls;

    public Vector3 perFrameForce= Vector3.zero;

    // Use this for initialization
    private void Awake () 
    {
        collidingBalls = new List<BallPerson>();
	}

    private void OnTriggerEnter(Collider collision)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collision);
        if (bp != null)
            collidingBalls.Add(bp);
    }

    private void OnTriggerExit(Collider collision)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collision);
        if (bp != null)
            collidingBalls.Remove(bp);
    }

    void FixedUpdate () 
    {
        // Iterates backwards so RemoveAt does not skip the entry after a removed one.
        for (int i = collidingBalls.Count - 1; i >= 0; i--)
        {
            if (collidingBalls[i] == null || collidingBalls[i].rb == null || !collidingBalls[i].rb.gameObject.activeInHierarchy)
            {
                collidingBalls.RemoveAt(i);
                continue;
            }
            collidingBalls[i].rb.AddForce(perFrameForce);
        }
    }
}
