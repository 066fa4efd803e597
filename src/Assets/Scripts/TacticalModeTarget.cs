/*
 * Each instance is one node in a tree of planned shots, holding a ball, a child reached by hitting
 * another ball, a bounce child, a parent and a depth. The getters recompute flat unit directions
 * toward those children.
 */
using System;
using UnityEngine;

[System.Serializable]
public class TacticalModeTarget
{

    public BallPerson currentBall;
    public BallPerson collidedWithBall;
    public GameObject bounceMarker;

    public Vector3 directionVector;
    public Vector3 bounceDirectionVector;
    public float speed;
    public TacticalModeTarget targetBallNext;
    public TacticalModeTarget bounceNext;
    public TacticalModeTarget parent;
    public bool isBounce = true;
    public bool bounceChosen;//used simply for the UI arrows.
    public bool targetChosen;
    public int depth;

    public Vector3 GetTargetDirectionVector() {
        if (targetBallNext != null) {
            directionVector = targetBallNext.currentBall.rb.transform.position - currentBall.rb.transform.position;
            // Zeroing height before normalizing keeps aim horizontal: offset (3,2,4) becomes
            // (3,0,4), then (0.6,0,0.8).
            directionVector.y = 0;
            directionVector.Normalize();
        }
        // With no target child, the previously stored value is returned unchanged.
        return directionVector;
    }
    public Vector3 GetBounceDirectionVector() {
        if (bounceNext != null) {
            bounceDirectionVector = bounceNext.currentBall.rb.transform.position - currentBall.rb.transform.position;
            bounceDirectionVector.y = 0;
            bounceDirectionVector.Normalize();
        }
        return bounceDirectionVector;
    }
}
