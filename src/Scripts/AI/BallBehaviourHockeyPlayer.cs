/*
 * Drives an air hockey ball person through a small tactic state machine. Start places both goal
 * centres on the z axis from myGoal, and each Update finds the closest puck and the closest puck
 * heading for this player's goal. A puck on target forces CoverGoal, otherwise the player chases
 * pucks on its own side and returns toward its goal when they are elsewhere. SetState runs
 * one-time entry actions, such as diving at the puck or toward the predicted goal impact, only
 * when the tactic actually changes.
 */
using UnityEngine;

public class BallBehaviourHockeyPlayer : BallBehaviour
{
    public int myGoal = 1;

    public enum Tactic
    {
        TakeShot, Amble, Chasing, CoverGoal
    }

    private float shotPower = 100f;
    private float fireAtMyGoalIfFurtherAwayThan = 40f;

    AirHockeyPuck onTargetPuck;
    AirHockeyPuck closestPuck;

    Vector3 otherGoalCenter;
    Vector3 myGoalCenter;

    float zDirectionToOtherGoal;

    float timeInState;
    Vector3 tv;
    /// <summary>
    /// Defaults to TakeShot, the first enum member, without its entry action; the TakeShot case in
    /// Update then moves a standing player to Chasing.
    /// </summary>
    Tactic tactic;
    /// <summary>
    /// Entry actions run only on a real change, since re-setting the current tactic returns at
    /// once; timeInState restarts at zero on each change.
    /// </summary>
    void SetState(Tactic _tactic) {
        if (tactic == _tactic) return;
        tactic = _tactic;

        timeInState = 0;

        switch (tactic)
        {
            case Tactic.Amble:
                // nothin to see here
                break;
            case Tactic.TakeShot:
                ballPerson.attemptKnockOver();
                // The dive launches the knocked-over ball at shotPower straight toward the closest
                // puck.
                tv = closestPuck.transform.position - ballPerson.GetPosition();
                tv.Normalize();
                tv *= shotPower;
                ballPerson.rb.velocity = (tv);

                break;
            case Tactic.Chasing:
                break;
            case Tactic.CoverGoal:
                // The dive fires only when the predicted goal impact is more than 40 units away in
                // XZ; nearer impacts are reached by walking in Update.
                if (Rugs.RugsUtilities.Vector3XZSqrDistance(onTargetPuck.goalCollisionGuess, ballPerson.GetPosition()) > fireAtMyGoalIfFurtherAwayThan * fireAtMyGoalIfFurtherAwayThan)
                {
                    ballPerson.attemptKnockOver();

                    tv = onTargetPuck.goalCollisionGuess - ballPerson.GetPosition();
                    tv.Normalize();
                    tv *= shotPower;
                    ballPerson.rb.velocity = (tv);
                    
                }
                break;
        }
    }


    public BallBehaviourHockeyPlayer()
    {
        
    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
    }

    public override void Start()
    {
        // With myGoal 1 the opponent's goal centre is (0, 0, -goalZ) and the opponent lies toward
        // negative z in zDirectionToOtherGoal's sign convention; myGoal 2 flips both, and
        // myGoalCenter always mirrors the other goal.
        otherGoalCenter = Vector3.back * AirHockeyPuck.goalZ;
        zDirectionToOtherGoal = 1;
        if (myGoal == 2)
        {

            otherGoalCenter.z *= -1;
            zDirectionToOtherGoal = -1;
        }

        myGoalCenter = otherGoalCenter * -1;
    }

    public override bool Update()
    {




        closestPuck = AirHockeyPuck.GetClosestPuck(ballPerson.GetPosition());
        onTargetPuck = AirHockeyPuck.GetClosestOnTargetPuck(myGoal, ballPerson.GetPosition());

        // Any on-target puck overrides the current tactic, including a shot in progress.
        if (onTargetPuck && tactic != Tactic.CoverGoal) SetState(Tactic.CoverGoal);

        switch (tactic)
        {
            case Tactic.CoverGoal:
                if (onTargetPuck == null)
                {
                    SetState(Tactic.Chasing);
                    break;
                }
                // get in position below the incoming puck
                ballPerson.SetWalkTowards(onTargetPuck.goalCollisionGuess, 42, 0.3f);

                break;
            case Tactic.Chasing:
                

                if (closestPuck.inThisSide == myGoal)
                {
                    ballPerson.SetWalkTowards(AirHockeyPuck.GetClosestPuck(ballPerson.GetPosition()).transform.position, 22, 0.3f);


                    // if the angle is right and we are standing behind the puck, attempt a shot
                    float t = Rugs.RugsUtilities.DotXZ((closestPuck.transform.position - ballPerson.GetPosition()), (otherGoalCenter - ballPerson.GetPosition()));

                    
                    if (t > 0.3f && Rugs.RugsUtilities.Vector3XZSqrDistance(closestPuck.transform.position, ballPerson.GetPosition()) < 20 * 20)
                    {
                        SetState(Tactic.TakeShot);
                    }
                    else
                    {
                        // A puck moving toward the opponent faster than 1 unit per second and
                        // already past the player triggers a dive back toward the player's own
                        // goal centre.
                        if (closestPuck.rb.velocity.z * zDirectionToOtherGoal > 1)
                        {
                            if ((closestPuck.transform.position.z - ballPerson.GetZ()) * zDirectionToOtherGoal > 1)
                            {
                                if (ballPerson.isStanding())
                                {
                                    ballPerson.attemptKnockOver();

                                    tv = myGoalCenter - ballPerson.GetPosition();
                                    tv.Normalize();
                                    tv *= shotPower;
                                    ballPerson.rb.velocity = (tv);
                                }
                            }
                        }
                        
                    }

                    

                }
                else if (Mathf.Abs(ballPerson.GetZ()) < AirHockeyPuck.goalZ*.8f)
                {
                    ballPerson.SetWalkTowards(myGoalCenter, 12, 1f);
                
                }
                break;
            case Tactic.TakeShot:

                // After 0.8 seconds of a shot the ball sets isBreaking, and it returns to Chasing
                // once standing again.
                ballPerson.isBreaking = timeInState > 0.8f;

                if (ballPerson.isStanding())
                {
                    SetState(Tactic.Chasing);
                }
                break;
        }

        
        timeInState += Time.deltaTime;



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
        // Unlike every other notification here, this one returns true.
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
    #endregion
}
