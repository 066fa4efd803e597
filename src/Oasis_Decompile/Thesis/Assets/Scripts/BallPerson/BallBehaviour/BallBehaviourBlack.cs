/*
 * After the ball comes to rest, waits a random 7 to 10 s counted only while standing, then walks
 * back at default speed to the object tagged ChalkSpot, if one exists.
 */
using System;
using UnityEngine;

public class BallBehaviourBlack : BallBehaviour
{
    Rigidbody rb;
    GameObject chalkSpot;

    float countDownToWalkBack;

    public override void Awake(BallPerson _ballPerson)
    {
        countDownToWalkBack = 0;
        base.Awake(_ballPerson);
        rb = ballPerson.rb;
        chalkSpot = GameObject.FindGameObjectWithTag("ChalkSpot");
    }

    override public bool Update()
    {
        if (ballPerson.isStanding() && countDownToWalkBack > 0)
        {
            countDownToWalkBack -= Time.deltaTime;
            // The walk target is requested only on the frame the countdown crosses zero; with no
            // ChalkSpot the ball stays put.
            if (countDownToWalkBack <= 0 && chalkSpot != null)
            {
                ballPerson.tempWalkTarget.setTarget(chalkSpot);
                ballPerson.tempWalkTarget.speed = ballPerson.defaultWalkSpeed;
                ballPerson.tempWalkTarget.cancelIfKnocked = false;
                ballPerson.requestChangeToCurrentWalkTarget(ballPerson.tempWalkTarget);
            }
        }

        return false;
    }

    override public void OnDestroy()
    {

    }

    override public bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        //Chalk up
        countDownToWalkBack = UnityEngine.Random.Range(7.0f, 10.0f);
        return true;
    }

    override public bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }

}
