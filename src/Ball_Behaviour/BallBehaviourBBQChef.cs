/*
 * Keeps a ball person working at the forest BBQ. Start walks them to a fixed offset from the BBQ
 * controller, and the arrival callback plays the stand pose and sets stoodNearBBQ. Update clears
 * that flag when the person is away or not standing, sends them back after 7 idle seconds away,
 * tries a stamp every 8 seconds, and kicks or shakes the BBQ while the muscle behaviour reports
 * smoking. Start needs a BallBehaviourMuscle on the same person.
 */
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;
public class BallBehaviourBBQChef : BallBehaviour
{
    BallBehaviourMuscle muscleBall;
    /// <summary>
    /// Added to the BBQ controller's position to get the spot the chef walks to and is measured
    /// against.
    /// </summary>
    public Vector3 offsetFromBBQ;
    float countDownToStamp;
    bool stoodNearBBQ;
    int bbqstandKey;
    float timeBetweenStamps = 8; // Stomp for his BBQ
    float timeAwayFromBBQ = 0;

    public override void Awake(BallPerson _ballPerson)
    {
        offsetFromBBQ = new Vector3(5.79f, 0, -3.40f);
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        // With no BBQ controller the behaviour turns itself off and skips setup.
        if (ForestBBQController.instance == null)
        {
            Enabled = false;
            return;
        }
        countDownToStamp = 0;
        // The person must carry a BallBehaviourMuscle; if none is found, the next line fails.
        muscleBall = (BallBehaviourMuscle)ballPerson.GetBehaviourByType(typeof(BallBehaviourMuscle));
        muscleBall.holdState = true;
        muscleBall.holdMuscleStateUntilHit = false;
        bbqstandKey = Animator.StringToHash("BBQ_Stand");
        ballPerson.playAnimation(bbqstandKey);
        ballPerson.ballActions.WalkTo(ballPerson, ForestBBQController.instance.transform.position + offsetFromBBQ, 14).CallFunction(ballPerson, NotifyArrivedAtBBQ);
    }

    public override bool Update()
    {
        // A squared XZ distance over 36 means more than 6 units from the spot, ignoring height.
        if (Rugs.RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), ForestBBQController.instance.transform.position + offsetFromBBQ) > 36)
        {
            stoodNearBBQ = false;
            timeAwayFromBBQ += Time.deltaTime;
            // An active walk resets the timer, so the 7-second wait counts only time spent away
            // and not walking.
            if (ballPerson.currentWalkTarget.active)
            {
                timeAwayFromBBQ = 0;
            }
            else if (timeAwayFromBBQ > 7 && ballPerson.isStanding() && !ballPerson.currentWalkTarget.active)
            {
                ballPerson.ballActions.WalkTo(ballPerson, ForestBBQController.instance.transform.position + offsetFromBBQ, 14).CallFunction(ballPerson, NotifyArrivedAtBBQ);
                timeAwayFromBBQ = 0;
            }
        }
        // The countdown resets every 8 seconds whether or not the stamp plays, so a missed chance
        // waits a full period.
        countDownToStamp += Time.deltaTime;
        if (countDownToStamp >= timeBetweenStamps)
        {
            if (ForestBBQController.instance != null && ForestBBQController.instance.readyForKick && muscleBall.MuscleState == BallBehaviourMuscle.MuscleStates.Idle && ballPerson.isStanding() && stoodNearBBQ)
            {
                ballPerson.playAnimation("Stamp");
            }
            countDownToStamp = 0;
        }
        muscleBall.holdState = muscleBall.MuscleState == BallBehaviourMuscle.MuscleStates.Idle;
        if (!ballPerson.isStanding())
        {
            //cancel stooddownnow flag.
            stoodNearBBQ = false;
        }
        // Once near the BBQ and below speed 1, the plain standing clip is swapped for the BBQ
        // stand pose.
        if (stoodNearBBQ && ballPerson.currentAnimatorClipHashName == KEY.Standing && ballPerson.speed < 1)
        {
            ballPerson.playAnimation(bbqstandKey);
        }
        // This runs every frame the condition holds: a kick when the BBQ is ready, otherwise a
        // shake.
        if (muscleBall.timeSmoking >= 0.05 && stoodNearBBQ)
        {
            if(ForestBBQController.instance.readyForKick)
            {
                ForestBBQController.instance.Kick();
            }
            else
            {
                ForestBBQController.instance.Shake();
            }
        }
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        //One of the balls has hit me!
        if (_ballPerson == ballPerson)
        {
        }
        return false;
    }

    public override bool notifyWhiteBallAiming(BallPerson _ballPerson)
    {

        return false;
    }
    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    /// <summary>
    /// Passed as the arrival callback by Start, Update and notifyBallComingToRest, and the only
    /// place stoodNearBBQ becomes true.
    /// </summary>
    public void NotifyArrivedAtBBQ(BallPerson bp)
    {
        ballPerson.playAnimation(bbqstandKey);
        stoodNearBBQ = true;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson && ForestBBQController.instance != null )
        {
            // A new walk is sent only when none is in progress, so coming to rest does not restart
            // an existing walk.
            if(ballPerson.currentWalkTarget == null || !ballPerson.currentWalkTarget.active)
            {
                ballPerson.ballActions.WalkTo(ballPerson, ForestBBQController.instance.transform.position + offsetFromBBQ, 14).CallFunction(ballPerson, NotifyArrivedAtBBQ);
            }
        }
        return false;
    }

    public override bool notifyBallAnimationEvent(int animationID)
    {
        // Kicks without checking readyForKick, unlike the smoking path in Update.
        if (animationID == 880 && ForestBBQController.instance != null)// could do sound event but just do kick here.
        {
            ForestBBQController.instance.Kick();
        }
        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
        }
        return false;
    }
}
