/*
 * Tracks one ball inside its trigger. Each frame it damps that ball's velocity, pulls it toward
 * the hole centre and sinks its sprites. Within the inner radius the ball is knocked over and held
 * rolling. The static ballsInCenterCount is shared by all holes; it rises or falls once each time
 * a tracked ball crosses the inner radius, and each hole's Start resets it.
 */
using UnityEngine;
using Rugs;

public class GeyzerHoleSmall : MonoBehaviour {

    BallPerson filledWithThisPerson;
    float distance;
    float percentageOfInHole;
    float innerHoleRadius = 4;
    
    bool ballInCenter;
    public static int ballsInCenterCount = 0;
    // Start is called before the first frame update
    void Start() {
        filledWithThisPerson = null;
        ballInCenter = false;
        ballsInCenterCount = 0;
    }

    // Update is called once per frame
    void Update() {
        if(filledWithThisPerson != null) {
            distance = filledWithThisPerson.rb.transform.position.Vector3XZSqrDistance(transform.position);
            // The squared distance is compared with the squared radius. Inside, percentageOfInHole
            // runs from 1 at the centre to 0 at the edge: 1 unit out gives 0.75 and a sprite drop
            // of about 0.94.
            if(distance < innerHoleRadius * innerHoleRadius) {
                distance = Mathf.Sqrt(distance);
                percentageOfInHole = (1 - (distance / innerHoleRadius));
                if(!filledWithThisPerson.playerControlled || !filledWithThisPerson.whiteBallController.aiming) {
                    filledWithThisPerson.attemptKnockOver(100, true);
                }
                filledWithThisPerson.HoldRoll = true;
                
                if(!ballInCenter) {
                    ballsInCenterCount++;
                    if(filledWithThisPerson.playerControlled) {
                        filledWithThisPerson.whiteBallController.canAimRolling = true;
                    }
                }

                ballInCenter = true;
                
            } else {
                if(ballInCenter) {
                    ballsInCenterCount--;
                    if(filledWithThisPerson.playerControlled) {
                        filledWithThisPerson.whiteBallController.canAimRolling = false;
                    }
                }
                ballInCenter = false;
                filledWithThisPerson.HoldRoll = false;
                percentageOfInHole = 0;
            }
            filledWithThisPerson.rb.velocity *= 0.985f;
            filledWithThisPerson.rb.transform.LookAt(transform.position + Vector3.up * filledWithThisPerson.ballRadius);
            // Outside the inner radius distance is still squared, so the pull is the plain
            // distance times 30 (9 units out gives 270). Inside, the pull is the square root of
            // the true distance times 30.
            filledWithThisPerson.rb.AddRelativeForce(0, 0, Mathf.Sqrt(distance) * 30);
            filledWithThisPerson.SetExtraSpriteContainerOffset(Vector3.down * percentageOfInHole * 1.25f);
        }
    }

    private void OnTriggerEnter(Collider col) {
        BallPerson person = BallPersonHelpers.GetBallPersonFromCollider(col);
        if(person == null) {
            return;
        }
        // A new entrant replaces any ball already tracked.
        filledWithThisPerson = person;
        filledWithThisPerson.rb.velocity *= 0.5f;
    }

    private void OnTriggerExit(Collider col) {
        BallPerson person = BallPersonHelpers.GetBallPersonFromCollider(col);
        if(filledWithThisPerson == person) {
            filledWithThisPerson = null;
        } else if(person != null) {
            person.HoldRoll = false;
        }
    }
}
