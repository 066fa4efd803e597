/*
 * Keeps a ball near the white ball. After more than a second in its start state, it switches to
 * helping once the nearest white ball is within 15 units (squared distance 225). Helping makes its
 * rigidbody non-kinematic and walks it toward WhiteBall1 whenever the nearest white ball is over
 * 25 units away (625). Coming to rest or animation event 1 also forces the helping state.
 */
using UnityEngine;

public class BallBehaviourWhiteBallFollower : BallBehaviour
{
	private Rigidbody rb;
	private Vector3 velocityStore;
	private float turnDirection;
	private float timeInState;

    private GrizzleyStates state;
	public enum GrizzleyStates
	{
        Waiting, StartWhenWhiteBallNear, HelpingWhiteBall
    }


	public BallBehaviourWhiteBallFollower()
	{

	}


	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		rb = ballPerson.rb;
		velocityStore = new Vector3();
		turnDirection = 1;
        state = GrizzleyStates.StartWhenWhiteBallNear;
    }

	// Update is called once per frame
	public override bool Update()
	{
		switch (state)
		{
			case GrizzleyStates.StartWhenWhiteBallNear:
				if (timeInState > 1 && ballPerson.currentDistanceSqToNearestWhiteBall < 225 )
				{
					SetState(GrizzleyStates.HelpingWhiteBall);
					// Overrides the 0 set by SetState so the edge and hole pushes below start
					// active, since sin(2) is about 0.91.
					timeInState = 2;
				}
				break;
			case GrizzleyStates.HelpingWhiteBall:
                if (ballPerson.currentDistanceSqToNearestWhiteBall > 625)
                {
                    ballPerson.SetWalkTowards(BallPerson.WhiteBall1.rb.transform, 40, 0.5f);
                }
                
                break;
		}

        // Pushes run while sin(timeInState) is positive, so they alternate roughly 3.14 seconds on
        // and 3.14 seconds off.
        if (Mathf.Sin(timeInState) > 0)
        {
            ballPerson.PushWalkDirectionAwayFromEdges(20);
            ballPerson.PushWalkDirectionAwayFromHoles(20);
        }

		timeInState += Time.deltaTime;
        return false;
	}


	public void SetState(GrizzleyStates s)
	{
        switch (s)
        {
            case GrizzleyStates.HelpingWhiteBall:
                ballPerson.rb.isKinematic = false;
                break;
        }
		// Each state change restarts the clock that drives both the start delay and the avoidance
		// cycle.
		timeInState = 0;
		state = s;
    }


    public override bool notifyBallAnimationEvent(int animationID)
    {
        if (animationID == 1) SetState(GrizzleyStates.HelpingWhiteBall);
        return false;
    }

	private void dispose()
	{
		return;
	}


	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
        if (_ballPerson == ballPerson)
        {
            SetState(GrizzleyStates.HelpingWhiteBall);
        }
        return false;
	}


	public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
	{
		if (_ballPerson == ballPerson)
		{
		}
        return false;
	}


	public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
	{
		if (_ballPerson2 == ballPerson.gameObject)
		{
			turnDirection *= -1;
		}
        return false;
	}


    

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
