/*
 * Pushes a non skier ball back once it has gone past the finish line in z. Start hides its shadow
 * and looks up the scene object named FinishLine, which Update reads every frame. Update knocks
 * the ball over and applies backward forces, but only while no freeze, poly following or ball
 * action is active. Every notification returns false except coming to rest.
 */
using UnityEngine;
using Rugs;

// ai behaviour for non skier
public class BallBehaviourNonSkier : BallBehaviour
{
    // internal
    private Vector3 tv;
    private float acceleration;

    // end of game

    private Transform FinishLine;

    private bool onCourse = false;

    private float friction = 0.99f, targetFriction = 0.99f;
    private float velocityMutliplier = 5;
    //overrides
    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        tv = Vector3.zero;
        // Update keeps running while frozen; the movement branch checks freeze itself.
        runUpdateDuringFreeze = true;
    }

    public override void Start()
    {
        // shouldnt need shadows
        ballPerson.shadow.GetComponent<SpriteRenderer>().enabled = false;
        // find finish line
        FinishLine = GameObject.Find("FinishLine").transform;
    }



    public override bool Update()
    {
        // The 10 offset makes distToGoal negative once the ball is within 10 units before the
        // line, e.g. line z=100 and ball z=95 give -5.
        float distToGoal = FinishLine.position.z - ballPerson.GetZ()-10;
        onCourse = (distToGoal < 0);

        // move to target
        if (FinishLine.position.z < ballPerson.GetZ() && !ballPerson.freeze && !ballPerson.polyFollower.active && !ballPerson.ballActions.active)
        {
            // knock over
            if (ballPerson.isStanding())
                ballPerson.KnockOver();


            // direction
            if (ballPerson.rb.velocity.z > 0)
                ballPerson.rb.AddForce(Vector3.back * 150);
            else
            {
                // slow down if close
                if (distToGoal > -20)
                    ballPerson.rb.velocity *= 0.9f;
              
                ballPerson.rb.AddForce(Vector3.back * 80);
            }
        }

        return false;
    }

    public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector) => false;


    public override bool notify8BallActive(BallPerson _ballPerson) => false;


    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2) => false;


    public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion) => false;


    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector) => false;


    public override bool notifyBallComingToRest(BallPerson _ballPerson) => true;


    public override bool notifyBallFallingInPocket(BallPerson _ballPerson) => false;

}
