/*
 * Lets the player-controlled ball kick instead of cue while FootBallManager marks it as the
 * dribbler. Each Update outside online client sessions hides the cue and blocks normal firing
 * while dribbling, and turns a fire press into a kick along the aim direction. Firing stays
 * blocked for half a second after dribbling stops.
 */
using UnityEngine;
using Steamworks;

public class BallBehaviourFootyball : BallBehaviour
{

    float timeSinceDribble;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        // Starting above the 0.5 second lockout lets the cue fire straight away, before any
        // dribble has happened.
        timeSinceDribble = 1f;
        if (!ballPerson.playerControlled)
        {
            Debug.LogWarning("BallBehaviourFootyball is only supposed to go on the white ball at the moment mate.");
        }
        
        ballPerson.whiteBallController.OnDelegateWhiteBallCueued += OnCueued;
    }

    void OnCueued(BallPerson whiteBall, BallPerson target, Vector3 firePower)
    {
    }

    public override bool Update()
    {
        // Online clients leave the cue flags and kicking untouched.
        if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsClient())
            return false;
        
        // If we are the dribbler
        if (FootBallManager.Instance.Dribbler == ballPerson)
        {
            // Block the cue
            ballPerson.whiteBallController.disableCueVisuals = true;
            ballPerson.whiteBallController.disableFire = true;

            // Handle firing
            if (ballPerson.whiteBallController.FirePressed)
            {
                // aimAngle is in radians. Converting it to degrees, subtracting 90 and rotating
                // about the down axis maps 0 to +X and π/2 to +Z. For example, aimAngle 0 gives
                // -90° about down, which turns forward (0,0,1) into (1,0,0).
                Vector3 forceDir = Quaternion.AngleAxis(ballPerson.whiteBallController.aimAngle * Mathf.Rad2Deg - 90, Vector3.down) * Vector3.forward;
                FootBallManager.Instance.Kick(forceDir, ballPerson);
            }

            // Resetting to 0 on every dribbling frame restarts the half-second fire lockout that
            // the else branch counts down once dribbling ends.
            timeSinceDribble = 0;
        }
        else
        {
            ballPerson.whiteBallController.disableCueVisuals = false;

            // If we have just stopped, disable fire
            if (timeSinceDribble < 0.5f)
            {
                ballPerson.whiteBallController.disableFire = true;
            }
            else
            {
                ballPerson.whiteBallController.disableFire = false;
            }

            timeSinceDribble += Time.deltaTime;
        }

        return false;
    }

    // --------------------------------- GANE NOTIFICATIONS

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (_aimingAt == ballPerson && ballPerson.isStanding())
        {
        }
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
