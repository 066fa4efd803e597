/*
 * Keeps a ball idle until the table is quiet, then walks it to a random InterestingBush, where it
 * rummages and scatters mushroom blobs around itself. Update advances a timer t that SetState
 * resets. The WalkTo arrival callback ArrivedAtBush switches walking to rummaging, and spawning
 * the blobs returns the ball to idle.
 */
using System;
using UnityEngine;
using Rugs;

public class BallBehaviourFunGuy : BallBehaviour
{
    private InterestingBush[] interestingBushes;
    private FunGuyState state;
    private float t = 0f;
	
	private float SporeCount = 8f;
	private float SporeEjectForce = 20f;
	private float SporeEjectDistance = 7f;
    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        state = FunGuyState.Idle;
        t = 0f;
    }

    public override void Start()
    {
        // Bushes are gathered only once here, so bushes created later are never chosen.
        interestingBushes = GameObject.FindObjectsOfType<InterestingBush>();
        ballPerson.autoAvoidHoles = true;
    }

    private void SetState(FunGuyState state)
    {
        this.state = state;
        t = 0f;
    }


    public override bool Update()
    {
        t += Time.deltaTime;
        if (state == FunGuyState.Idle)
        {
            int ballCount = BallManager.GetBallCount();
            if (MushroomBlob.mushroomBlobs != null)
            {
                // Every nine blobs count as one ball, by integer division. For example, 5 balls
                // and 27 blobs give 8, which is above the limit of 7, while 26 blobs give 7 and
                // allow a trip.
                ballCount += MushroomBlob.mushroomBlobs.Count / 9;
            }

            if (ballCount > 7 || BallPerson.BlackBall.isMagic)
            {
                // Holding t at zero keeps the ball idle for as long as the table is busy or the
                // black ball is magic.
                this.t = 0f;
            }

            if (t > 3f)
            {
                // The int overload of Random.Range excludes its maximum, so the index stays within
                // 0..Length-1.
                int bushIndex = Mathf.FloorToInt(UnityEngine.Random.Range(0, this.interestingBushes.Length));
                InterestingBush target = this.interestingBushes[bushIndex];
                // A bush within 6 units is skipped without resetting t, so another bush is rolled
                // on the next frame.
                if (Vector3.Distance(target.transform.position, ballPerson.GetPosition()) > 6f)
                {
                    ballPerson.WalkTo(target.transform.position, 12f, 4f, false, ArrivedAtBush);
                    SetState(FunGuyState.WalkingToPoint);
                }
            }
        }
        else if (state == FunGuyState.Rummaging)
        {
            if (t > 3f)
            {
                // Create a bunch of tiny mushrooms
                for (float i = 0; i < SporeCount; i++)
                {
                    RugsUtilities.DistributeAroundASphere(SporeCount, (int)i, ref tv);
                    // Each sphere point is flattened onto the ground before it is scaled by
                    // SporeEjectDistance, so the blobs spread out horizontally around the ball.
                    tv.y = 0f;
                    tv *= SporeEjectDistance;
                    MushroomBlob.CreateMushroomBlob(ballPerson.GetPosition() + tv);
                }
                SetState(FunGuyState.Idle);
            }
        }

        return false;
    }


    private void ArrivedAtBush(string message)
    {
        this.ballPerson.playAnimation("Rummage");
        SetState(FunGuyState.Rummaging);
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
