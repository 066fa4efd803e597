/*
 * Manages a hole that holds at most one non-black, non-white ball person at a time. Trigger
 * callbacks choose the occupant, with a newer entrant displacing the old one. Update pulls the
 * occupant toward the centre and sinks its sprite. After the occupant stays within 4 units in XZ
 * for about a second, it is counted as settled in the static ballsInCenterCount shared by every
 * hole. When the bulb holder reports PowerOnWith8Ball, the occupant is pinned at the centre and
 * trigger enter and exit are ignored.
 */
using UnityEngine;
using Rugs;

public class LightHouseBatteryHole : MonoBehaviour
{
    /// <summary>
    /// Backing field for the occupant; it is written only through the property below, so the
    /// previous occupant always gets reset.
    /// </summary>
    BallPerson _filledWithThisPerson;
    /// <summary>
    /// Settling radius, compared squared in Update: 4 units gives 16.
    /// </summary>
    float innerHoleRadius = 4;
    float distance, percentageOfInHole;
    /// <summary>
    /// Seconds the occupant must stay inside the radius before it counts as settled; reset to 1
    /// when it leaves the radius or a new ball enters.
    /// </summary>
    float timeBeforeSettle = 1;

    bool ballInCenter;
    /// <summary>
    /// Static, so all holes add to one total; each hole's Start sets it back to 0, and decrements
    /// are clamped at 0.
    /// </summary>
    public static int ballsInCenterCount = 0;

    /// <summary>
    /// Refreshed each Update while occupied; while true, the occupant is pinned and trigger enter
    /// and exit return early.
    /// </summary>
    bool lockInBall;

    BallPerson filledWithThisPerson
    {
        get { return _filledWithThisPerson; }

        set
        {
            // Assigning the same person does nothing. A change releases the old occupant's roll
            // hold, rolling aim and electrified state, and clears ballInCenter without touching
            // the shared count.
            if (_filledWithThisPerson != value)
            {
                if (_filledWithThisPerson != null)
                {
                    _filledWithThisPerson.HoldRoll = false;
                    if (_filledWithThisPerson.playerControlled)
                    {
                        _filledWithThisPerson.whiteBallController.canAimRolling = false;
                    }

                    if (_filledWithThisPerson.ballPersonType == BallPerson.BallPersonType.Electro)
                    {
                        _filledWithThisPerson.animator.SetBool("Electrified", false);
                    }
                }
                _filledWithThisPerson = value;
                ballInCenter = false;
            }
        }
    }


    // Use this for initialization
    void Start()
    {
        filledWithThisPerson = null;
        ballInCenter = false;
        ballsInCenterCount = 0;
        lockInBall = false;
    }
    
    // Update is called once per frame
    void Update()
    {
        if (filledWithThisPerson != null)
        {
            lockInBall = LightHouseBulbHolder.instance.GetState() == LightHouseBulbHolder.BulbHolderStates.PowerOnWith8Ball;

            distance = RugsUtilities.Vector3XZSqrDistance((filledWithThisPerson.rb.transform.position), transform.position);

            // Compares squared distances, so no square root is taken while the ball is outside the
            // radius.
            if (distance < innerHoleRadius * innerHoleRadius)
            {
                distance = Mathf.Sqrt(distance);
                // Depth fraction: 1 at the centre and 0 at the rim; for example, 2 units away
                // gives 1 - 2/4 = 0.5.
                percentageOfInHole = 1f - (distance / innerHoleRadius);
                
                //Knock the ball over unless the player is aiming with it
                if (!filledWithThisPerson.playerControlled || !filledWithThisPerson.whiteBallController.aiming)
                {
                    filledWithThisPerson.attemptKnockOver(100f, true);
                }

                filledWithThisPerson.HoldRoll = true;
                if (!ballInCenter)
                {
                    // Counts down by frame time, so settling takes about a second of continuous
                    // presence inside the radius.
                    if (timeBeforeSettle > 0)
                    {
                        timeBeforeSettle -= Time.deltaTime;
                    }
                    else
                    {
                        // Only non-black, non-white balls add to the shared count; a
                        // player-controlled occupant also gains rolling aim, and an electro one
                        // lights up.
                        if (filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.Black && filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.White)
                        {

                            ++ballsInCenterCount;
                            
                        }
                        if (filledWithThisPerson.playerControlled)
                        {
                            filledWithThisPerson.whiteBallController.canAimRolling = true;
                        }
                        else if (filledWithThisPerson.ballPersonType == BallPerson.BallPersonType.Electro)
                        {
                            filledWithThisPerson.animator.SetBool("Electrified", true);
                        }
                        ballInCenter = true;
                    }
                }
                filledWithThisPerson.faceManager.EaseRollAngleBackToForwards(0.96f);
            }
            else
            {
                // Leaving the radius restarts the settle timer and undoes what settling granted,
                // decrementing the shared count if this ball had been counted.
                timeBeforeSettle = 1;

                if (ballInCenter)
                {
                    if (filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.Black && filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.White)
                    {
                        --ballsInCenterCount;
                        if(ballsInCenterCount < 0)
                        {
                            ballsInCenterCount = 0;
                        }
                    }
                    if (filledWithThisPerson.playerControlled)
                    {
                        filledWithThisPerson.whiteBallController.canAimRolling = false;
                    }
                    if (filledWithThisPerson.ballPersonType == BallPerson.BallPersonType.Electro)
                    {
                        filledWithThisPerson.animator.SetBool("Electrified", false);
                    }
                }

                ballInCenter = false;


                filledWithThisPerson.HoldRoll = false;
                percentageOfInHole = 0;
            }


            if (lockInBall)
            {
                // While pinned, the velocity is zeroed and the body is placed at the hole centre,
                // raised by its radius, every frame.
                filledWithThisPerson.rb.velocity = Vector3.zero;
                filledWithThisPerson.rb.position = transform.position + Vector3.up * filledWithThisPerson.ballRadius;
            }
            else
            {
                //Slow the ball down and pull it towards the center of the hole.
                filledWithThisPerson.rb.velocity *= 0.985f;
                // Faces the centre so that the relative forward force below pushes toward it; the
                // force grows with the stored distance value.
                filledWithThisPerson.rb.transform.LookAt(transform.position + Vector3.up * filledWithThisPerson.ballRadius);
                filledWithThisPerson.rb.AddRelativeForce(0, 0, Mathf.Sqrt(distance) * 30);
            }
            // Sinks the extra sprites by up to one unit as the ball nears the centre, and by zero
            // outside the radius.
            filledWithThisPerson.SetExtraSpriteContainerOffset(Vector3.down * percentageOfInHole);
        }
    }

    /// <summary>
    /// Picks up a ball that is already inside the trigger when the hole is empty, such as one left
    /// in after the occupant exits.
    /// </summary>
    void OnTriggerStay(Collider col)
    {
        if (filledWithThisPerson == null)
        {
            BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
            if (bp != null)
            {
                OnTriggerEnter(col);
            }
        }
    }

    /// <summary>
    /// A new ball replaces any current occupant and takes the old one out of the shared count if it
    /// had settled. The entrant's velocity is halved and the settle timer restarts.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (lockInBall)
        {
            return;
        }
        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (ballPerson == filledWithThisPerson || ballPerson == null || ballPerson.isBlackOrWhite())
        {
            return;
        }
        if (filledWithThisPerson != null)
        {
            if (ballInCenter && filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.Black && filledWithThisPerson.ballPersonType != BallPerson.BallPersonType.White)
            {
                --ballsInCenterCount;
                if (ballsInCenterCount < 0)
                {
                    ballsInCenterCount = 0;
                }
            }
            ballInCenter = false;

            if (filledWithThisPerson.ballPersonType == BallPerson.BallPersonType.Electro)
            {
                filledWithThisPerson.animator.SetBool("Electrified", false);
            }
        }

        timeBeforeSettle = 1;
        filledWithThisPerson = ballPerson;
        filledWithThisPerson.rb.velocity *= 0.5f;
    }

    /// <summary>
    /// Clears the occupant only if it is the ball leaving, but resets the sprite offset, roll hold
    /// and rolling aim for any non-black, non-white ball that exits.
    /// </summary>
    void OnTriggerExit(Collider col)
    {
        if (lockInBall)
        {
            return;
        }

        BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (filledWithThisPerson == ballPerson)
        {
            filledWithThisPerson = null;
        }
        if (ballPerson != null && !ballPerson.isBlackOrWhite())
        {
            ballPerson.ExtraSpriteContainerOffsetTarget = Vector3.zero;
            ballPerson.HoldRoll = false;
            if (ballPerson.playerControlled)
            {
                ballPerson.whiteBallController.canAimRolling = false;
            }
        }
    }

}
