/*
 * Gives each ball a skating setup and tracks a velocity from the events it is notified of.
 * Non-player balls get skates, the player ball gets a slip-and-slide control adjuster, and the
 * first Start fills a shared static list of ice patch polygons. Hits, cushion contacts and cue
 * strokes update the stored velocity, while Update only clears isOnIce each frame.
 */
using Rugs;
using UnityEngine;

public class BallBehaviourIceSkater : BallBehaviour
{

    /// <summary>
    /// Static and filled lazily, so only the first Start to run scans the scene for objects tagged
    /// "IcePatch". An entry is null for any tagged object lacking a RugsPolyFilled component.
    /// </summary>
    public static RugsPolyFilled[] IceLists = null;
    bool hasSkates;


    public bool isOnIce;

    bool wasOnIce;

    Vector3 velocity;

    float mainMultiplier;


    WhiteBallControlAdjusterSlipAndSlide controlAdjuster;




    public BallBehaviourIceSkater()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        if (IceLists == null)
        {
            GameObject[] ss = GameObject.FindGameObjectsWithTag("IcePatch");

            IceLists = new RugsPolyFilled[ss.Length];

            for (int i = 0; i < ss.Length; i++)
            {
                IceLists[i] = ss[i].GetComponent<RugsPolyFilled>();
            }
        }

        hasSkates = !ballPerson.playerControlled;

        
        if(ballPerson.playerControlled)
        controlAdjuster = new WhiteBallControlAdjusterSlipAndSlide();
    }

    public override bool Update()
    {
        isOnIce = false;

        return false;
    }




    


    #region Notifications
    public override bool notify8BallActive(BallPerson _ballPerson)
    {

        
        return false;
    }
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {

        if (_ballPerson == ballPerson)
        {
            // If the other ball was moving faster, this ball's current rigidbody velocity is taken
            // outright. Otherwise the stored velocity moves 40% toward it: (10,0,0) blended with
            // (0,0,10) gives (6,0,4).
            if (_ballPerson2.velocityLastUpdate.sqrMagnitude > ballPerson.velocityLastUpdate.sqrMagnitude)
            {
                velocity = _ballPerson.rb.velocity;

            }
            else
            {
                velocity = Vector3.Lerp(velocity, _ballPerson.rb.velocity,.4f);
            }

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
    public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        if (_ballPerson == ballPerson)
        {
            velocity = ballPerson.rb.velocity;
            
        }

        return false;
    }

    public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        
        if (_ballPerson == ballPerson )
        {
            // normalized times magnitude is targetVector itself, so this stores targetVector / 60;
            // a magnitude of 120 gives 2.
            velocity = (targetVector.normalized * targetVector.magnitude * 1f / 60f);
        }

        return false;
    }
    #endregion
}
