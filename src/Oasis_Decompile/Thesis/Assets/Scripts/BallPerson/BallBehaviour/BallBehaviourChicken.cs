/*
 * Makes chicken balls hop, flock and flee. All chickens share a static registry, used to push
 * against each other. After being struck they are stunned and bounce off cushions, and from 10 s
 * after a hit they resume moving away from critters and nearby white balls. In a barn scene they
 * bob constantly, can fly when hit, and are pulled over the barn window toward a hole. Five
 * critter bumps kill a chicken and make the critter start eating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rugs;

public class BallBehaviourChicken : BallBehaviour
{
    public class BallAmbler
    {
        float minSpeed;
        float maxSpeed;

		Vector3 direction;
		Vector3 tv;

        bool pushAwayFromOtherBalls;
        bool avoidPockets;

        float turnSpeed, turnAmount;
    }

    /// <summary>
    /// Shared list of live chickens. The first Awake creates it and the last OnDestroy sets it to
    /// null.
    /// </summary>
    static List<BallBehaviourChicken> chickens = null;
    Vector3 direction;
	Vector3 velocity;
	Vector3 tv;

    /// <summary>
    /// Multiplies velocity on each cushion bounce. It moves 20% of the way back to 1 per bounce
    /// (1.1, 1.08, 1.064) and resets to 1.1 on the table.
    /// </summary>
    float bounceMultiplier = 1.1f;

    /// <summary>
    /// Starting at 10 makes a new chicken behave as if it had not been hit recently; each hit
    /// resets it to 0.
    /// </summary>
    float timeSinceHit = 10;

    bool attemptedFlap = false;
    bool overBarnWindow = false;
    /// <summary>
    /// Seconds of extra upward flapping force. attemptedFlap allows only one grant per hit.
    /// </summary>
    float flapStamina = 0;

	bool stunned = false;
    /// <summary>
    /// Set once per list creation from whether any object is tagged BarnWindow, and shared by all
    /// chickens.
    /// </summary>
    static bool isInBarn;

    /// <summary>
    /// The chicken dies when this counter reaches exactly zero, so extra bumps afterwards cannot
    /// trigger death again.
    /// </summary>
    int bumpsByCritterLeftBeforeDead = 5;

    bool dead = false;

    ParticleSystem featherParticles;


    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        if (chickens == null)
        {
            chickens = new List<BallBehaviourChicken>();
            isInBarn = GameObject.FindGameObjectWithTag("BarnWindow") != null;
        }
        chickens.Add(this);
        overBarnWindow = false;
    }

    public override void OnDestroy()
    {
        chickens.Remove(this);
        if (chickens.Count == 0)
        {
            // Clearing the list lets the next Awake recheck isInBarn for the new scene.
            chickens = null;
        }
    }

    public override void Start()
    {
        ballPerson.OnDelegateCollisionEnter += OnCollisionEnter;
        // Finds the feather particles by the child's name; Start must run before any cushion hit
        // or strike plays them.
        featherParticles = ballPerson.spriteContainer.transform.Find("featherParticleSystem").GetComponent<ParticleSystem>();
        ballPerson.autoAvoidWalls = true;
    }

    public void OnCollisionEnter(Collision col)
    {
        if (col.gameObject.CompareTag("Cushion"))
        {
            // Only within 7 s of being struck does a cushion hit give an upward kick, a speed
            // boost and feathers.
            if (timeSinceHit < 7)
            {
                ballPerson.rb.AddForce(Vector3.up * 1000);
                ballPerson.rb.velocity *= bounceMultiplier;
                bounceMultiplier = Mathf.Lerp(bounceMultiplier, 1, 0.2f);
                featherParticles.Play();

            }
        }
    }

    public override bool Update()
    {
        timeSinceHit += Time.deltaTime;

        if (dead)
        {
            //dead chickens don't move!
            ballPerson.HoldRoll = true;
            return false;
        }

        // Accumulates this frame's avoidance vector.
        velocity = Vector3.zero;

        // Avoidance runs all the time in the barn, otherwise only more than 10 s after a hit,
        // which is also when the stun face ends.
        if (isInBarn || timeSinceHit > 10)
        {
            if (stunned)
            {
                ballPerson.playFaceAnimation("Idle");
                stunned = false;
            }

            bool pushApart = false;
            bool avoidBall = false;


            // Each other chicken adds one GetPushForceRelativeToDist result and subtracts another
            // with different parameters. Any other chicken makes pushApart true, even when neither
            // call applies.
            for (int i = 0; i < chickens.Count; ++i)
            {
                BallBehaviourChicken curr = chickens[i];
                if (curr == this) continue;
                pushApart = true;
                if (Rugs.RugsUtilities.GetPushForceRelativeToDist(ballPerson.GetPosition(), curr.ballPerson.GetPosition(), ref tv, 80, 20, 0.30f))
                {
                    velocity += tv;
                }
                if (Rugs.RugsUtilities.GetPushForceRelativeToDist(ballPerson.GetPosition(), curr.ballPerson.GetPosition(), ref tv, 15, 60, 0.70f))
                {
                    velocity -= tv;
                }
            }

            BallPerson closestBallToMe = BallPerson.GetClosestBall(ballPerson, 40, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Critter);

            ballPerson.autoAvoidHoles = true;

            if (closestBallToMe != null)
            {
                Rugs.RugsUtilities.GetPushForceRelativeToDist(ballPerson.GetPosition(), closestBallToMe.GetPosition(), ref tv, 40, -200, 0.30f);
                velocity += tv;
                pushApart = true;
                // Hole avoidance is turned off within 15 units of the critter.
                ballPerson.autoAvoidHoles = !Rugs.RugsUtilities.IsWithinRadiusXZ(ballPerson.GetPosition(), closestBallToMe.GetPosition(), 15);
                avoidBall = true;
            }

            if (ballPerson.nearestWhiteBall != null)
            {
                // 225 is 15 squared, so a white ball within 15 units adds a push and also turns
                // hole avoidance off.
                if (ballPerson.currentDistanceSqToNearestWhiteBall < 225)
                {
                    Rugs.RugsUtilities.GetPushForceRelativeToDist(ballPerson.GetPosition(), ballPerson.nearestWhiteBall.GetPosition(), ref tv, 15, -180, 0.70f);
                    velocity += tv;
                    pushApart = true;
                    ballPerson.autoAvoidHoles = false;
                    avoidBall = true;
                }
            }

            if (pushApart)
            {
                // The accumulated vector sets the walk angle (plus 90 degrees, in radians). Speed
                // is clamped to 10 to 30 when avoiding a ball, otherwise 10 to 20, and the angle
                // holds for 1 s.
                ballPerson.targetWalkAngle = (Rugs.RugsUtilities.getAngleXZ(velocity) + 90) * Mathf.Deg2Rad;

                if (avoidBall)
                {
                    ballPerson.currentWalkSpeed = Mathf.Clamp(velocity.magnitude, 10, 30);
                }
                else
                {
                    ballPerson.currentWalkSpeed = Mathf.Clamp(velocity.magnitude, 10, 20);
                }
                ballPerson.walkAngleTimeOut = 1;
            }
        }

        if (isInBarn)
        {
            // Sin plus one ranges from 0 to 2, so the bobbing force swings between 0 and 40 in the
            // barn and between 0 and 20 outside once calm.
            ballPerson.rb.AddForce(Vector3.up * 20 * (Mathf.Sin(timeSinceHit * 10) + 1));
        }
        else
        {
            if (timeSinceHit > 10)
            {
                ballPerson.rb.AddForce(Vector3.up * 10 * (Mathf.Sin(timeSinceHit * 10) + 1));
            }
        }

        if (ballPerson.isOnTable())
        {
            bounceMultiplier = 1.1f;
        }
        else
        {
            // Off the table over the barn window, the chicken is pulled toward the hole
            // GetClosestHole returns for 60 and gets one 2 s flap. Elsewhere, a hole returned for
            // 18 pulls it in until it is over the hole.
            if (overBarnWindow)
            {
                GameObject pocket = BallPerson.GetClosestHole(ballPerson.GetPosition(), 60);
                if (pocket != null)
                {
                    if (!attemptedFlap)
                    {
                        attemptedFlap = true;
                        flapStamina = 2.0f;
                    }
                    tv = pocket.transform.position - ballPerson.GetPosition();
                    // Flattening y keeps the pull horizontal; the separate 40 upward term supplies
                    // the lift.
                    tv.y = 0;
                    ballPerson.rb.AddForce(tv.normalized * 200 + Vector3.up * 40);
                }
            }
            else
            {
                GameObject pocket = BallPerson.GetClosestHole(ballPerson.GetPosition(), 18);
                if (pocket != null)
                {
                    if (!ballPerson.isOverHole())
                    {
                        tv = pocket.transform.position - ballPerson.GetPosition();

                        ballPerson.rb.AddForce(tv.normalized * 200 + Vector3.up * 40);
                    }
                }
            }
        }

        if (flapStamina > 0)
        {
            // Flapping adds up to 100 upward per frame until the stamina runs out.
            ballPerson.rb.AddForce(Vector3.up * 50 * (Mathf.Sin(timeSinceHit * 10) + 1));
            flapStamina -= Time.deltaTime;
        }

        return false;
    }

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson)
        {
            // Each critter bump counts down; on death the chicken is knocked over and held, and
            // the hitting critter is switched to Eating.
            if (_ballPerson2.ballPersonType == BallPerson.BallPersonType.Critter)
            {
                bumpsByCritterLeftBeforeDead--;
                if (bumpsByCritterLeftBeforeDead == 0)
                {
                    dead = true;
                    ballPerson.KnockOver();
                    ballPerson.HoldRoll = true;
                    ballPerson.playFaceAnimation("Dead");

                    BallBehaviourCritter cb = _ballPerson2.GetBehaviourByType<BallBehaviourCritter>();
                    cb.SetState(BallBehaviourCritter.CritterStates.Eating);
                }
            }

            // A hit by a rolling ball that is on the table restarts the hit timer, and the 0.01 s
            // walk timeout lets the walk angle lapse almost at once. In the barn the chicken is
            // launched with collision control disabled until it lands; elsewhere it hops, stops
            // walking and shows the stun face unless dead.
            if (_ballPerson2.isOnTable() && !_ballPerson2.isStanding())
            {
                timeSinceHit = 0;
                attemptedFlap = false;
                featherParticles.Play();
                ballPerson.walkAngleTimeOut = 0.01f;
                if (isInBarn)
                {
                    //actually fly!
                    ballPerson.rb.AddForce(Vector3.up * 3500);
                    ballPerson.DisableCollisionControlUntilLand();
                }
                else
                {
                    ballPerson.rb.AddForce(Vector3.up * 1000);
                    ballPerson.currentWalkSpeed = 0;
                    stunned = true;
                    if (!dead)
                    {
                        ballPerson.playFaceAnimation("Stun");
                    }
                }
                ballPerson.smokeEmitter.Play();
            }
        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return true;
    }

    public override bool notifyTriggerEnter(BallPerson _ballPerson, Collider col)
    {
        if (_ballPerson == ballPerson && col.CompareTag("BarnWindow"))
        {
            // A black ball that is not magic never counts as over the window.
            if (ballPerson.ballPersonType != BallPerson.BallPersonType.Black || ballPerson.isMagic)
            {
                overBarnWindow = true;
            }
        }
        return false;
    }

    public override bool notifyTriggerExit(BallPerson _ballPerson, Collider col)
    {
        if (_ballPerson == ballPerson && col.CompareTag("BarnWindow"))
        {
            // Leaving the window on its far z side slows the chicken, forces it down and ends any
            // flapping.
            if (ballPerson.GetZ() > col.gameObject.transform.position.z)
            {
                ballPerson.rb.velocity *= 0.4f;
                ballPerson.rb.AddForce(Vector3.down * 2500);
                flapStamina = 0;
            }
            overBarnWindow = false;
        }
        return false;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
