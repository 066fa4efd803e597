/*
 * Lets a ball that starts within 6 units of a tent (36 is the squared XZ distance) claim the first
 * such tent, staying frozen inside with collisions against the tent mesh ignored and the tent
 * closed. Update follows the forest flag pole: raising it sends the ball out through the nearer
 * tent marker to the pole, and lowering it walks the ball back to the tent.
 */
using UnityEngine;

public class BallBehaviourTentDweller : BallBehaviour
{
    private TentController myTent;

    private Vector3 tv;
    private bool inTent;

    public override void Awake(BallPerson _ballPerson)
    {
        runUpdateDuringFreeze = true;
        base.Awake(_ballPerson);
        
    }

    public override void Start()
    {
        for(int i = 0; i < TentController.tents.Count; i++)
        {
            // Distance is measured in the XZ plane only, and the loop stops at the first tent that
            // matches.
            if (Rugs.RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), TentController.tents[i].transform.position) < 36)
            {
                myTent = TentController.tents[i];
                ballPerson.freeze = true;
                // Ignoring the tent mesh lets the sphere sit inside the tent.
                Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, myTent.meshCollider);
                myTent.SetOpen(false);
                ArrivedInTent(ballPerson);

                break;
            }
        }
    }

    private void ArrivedInTent(BallPerson bp)
    {
        inTent = true;
    }

    /// <summary>
    /// Holds the flag state that triggers the next action, which is the opposite of the last state
    /// handled.
    /// </summary>
    private bool notedFlagPoleValue;
    public void LeaveTentAndGoTo(Transform t)
    {
        ballPerson.freeze = false;
        // Moves the ball back to the ordinary ball layer.
        ballPerson.MoveToLayer(KEY.LAYER_BALL);
        notedFlagPoleValue = true;
        inTent = false;
        myTent.SetOpen(true);
        // Restores collision with the tent mesh now that the ball is outside.
        Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, myTent.meshCollider, false);

        // Picks whichever of the tent's front and back markers is nearer the destination, ignoring
        // height.
        Transform topOrBottom = Rugs.RugsUtilities.GetClosestTransformIgnoreY(myTent.frontMarker, myTent.backMarker, t);

        ballPerson.ballActions.Clear(false)
        .WalkTo(ballPerson, topOrBottom, 24, 4, false)
        .WalkTo(ballPerson, t, 24, 18, false);
    }

    public void ReturnToTent()
    {
        notedFlagPoleValue = false;
        Transform topOrBottom = Rugs.RugsUtilities.GetClosestTransformIgnoreY(myTent.frontMarker, myTent.backMarker, ballPerson.rb.transform);
        ballPerson.ballActions.Clear(false)
        .WalkTo(ballPerson, topOrBottom, 24, 2, false)
        .WalkTo(ballPerson, myTent.transform, 10, 2, false);
    }

    public override bool Update()
    {
        // On a match, the ball acts and then flips the value: starting at false with the flag
        // lowered, ReturnToTent runs once and the value becomes true; raising the flag then runs
        // LeaveTentAndGoTo and the value becomes false.
        if (ForestFlagPole.instance != null && notedFlagPoleValue == ForestFlagPole.instance.raised)
        {
            if (notedFlagPoleValue)
            {
                LeaveTentAndGoTo(ForestFlagPole.instance.gameObject.transform);
            }
            else
            {
                ReturnToTent();
            }
            
            notedFlagPoleValue = !notedFlagPoleValue;
        }
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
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
	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		if (_ballPerson == ballPerson)
		{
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
