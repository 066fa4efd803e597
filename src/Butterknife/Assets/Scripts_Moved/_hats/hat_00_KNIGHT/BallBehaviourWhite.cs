/*
 * Drives the player's white ball's reactions to game events through controller rumble and face
 * animations. Awake caches the WhiteBallController from the same object, and Start subscribes
 * TriggerEnter to the ball's trigger events. The notify overrides then react when this ball is
 * pocketed, when another ball this player affected is pocketed, when aiming at a nearby ball, and
 * on a smash.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class BallBehaviourWhite: BallBehaviour
{
    WhiteBallController whiteBallController;
    public BallBehaviourWhite()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        // Awake must run before Start and the notify methods, since they all use this cached
        // controller.
        whiteBallController = _ballPerson.GetComponent<WhiteBallController>();
    }
    public override void Start()
    {
        ballPerson.OnDelegateTriggerEnter += TriggerEnter;
    }

    public override bool Update()
    {
        return false;
    }

    public override void OnDestroy()
    {
        
    }
    void TriggerEnter(Collider col)
    {
        if(col.CompareTag("JumpTrigger"))
        {
            whiteBallController.Jump();
        }

    }
    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return true;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt,  Vector3 targetVector)
    {
        if (_ballPerson == ballPerson && _aimingAt != null)
        {
            // Compares squared horizontal distance with 25 squared to avoid a square root, so a
            // target within 25 units gives a 35% chance of talking per call.
            if((PridedexUtils.Vector3XZSqrDistance(_aimingAt.rb.transform.position, _ballPerson.rb.transform.position) < (25f*25f)) && UnityEngine.Random.value < 0.35f)
            {
                _ballPerson.playFaceAnimation(KEY.Talk, false);
            }
        }
        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if(_ballPerson == ballPerson)
        {
            whiteBallController.Vibrate(1, 0, 0.1f, 0.6f);
            ballPerson.playFaceAnimation(KEY.Sad, true);
        }
        else if(_ballPerson.affectedByPlayerIndex == whiteBallController.PlayerIndex)
        {
            // A pocketed non-magic black ball that this player affected makes the face sad, and
            // any other ball they affected makes it happy.
            if(_ballPerson.ballPersonType == BallPerson.BallPersonType.Black && !(_ballPerson.isMagic))
            {
                ballPerson.playFaceAnimation(KEY.Sad, true);
            }
            else
            {
                ballPerson.playFaceAnimation(KEY.Happy, true);
            }
        }
        return false;
    }

    public override bool notifyMuscleBallSmash(BallPerson _ballPerson)
    {

        whiteBallController.Vibrate(0.5f, 0.2f, 0.1f, 0.2f);
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        // Any exception from the controller is discarded, so the base collision handling below
        // still runs.
        try{ 
        ballPerson.whiteBallController.NotifyBallsCollided(_ballPerson, _ballPerson2);
        }
        catch 
        {}
        return base.notifyBallHit(_ballPerson, _ballPerson2);
    }
}
