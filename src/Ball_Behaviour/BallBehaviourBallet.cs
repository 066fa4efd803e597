/*
 * Drives a ballerina ball that jumps onto other non-white balls, rides them and hops off again.
 * Each frame, Update either holds her above the ball she has mounted and pushes that ball along,
 * or, when she stands on the table, counts down to jumping at a nearby ball or walking toward a
 * farther one. The collision, rest and pocket callbacks decide when she mounts or leaves a ball.
 * The host makes the jump decisions and sends her state every packet build, and clients copy that
 * state in NetHandleMsg. Level events clear any stored reference to a ball that is destroyed or
 * potted.
 */
using System;
using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Utility;
public class BallBehaviourBallet : BallBehaviour
{
    Rigidbody rb;
    GameObject chalkSpot;
    float maxJumpThreashold = 4; // jumpThreshold is the number of jumps we can make before we stop trying to jump.

    BallPerson currentTarget;
    public BallPerson pinnedToTarget;
    BallPerson nextTarget;
    BallPerson lastPinnedTarget;
    /// <summary>
    /// Static, so one jump counter is shared by every ballerina and reset whenever any of them
    /// wakes. JumpToBall adds 1 per jump, and it falls by one per second while she is not mounted.
    /// Jumps are allowed only below maxJumpThreashold, so a fifth jump waits until the count
    /// decays.
    /// </summary>
    static float jumpThreashold = 0;

    float countDownToJump;
    float countDownToFindNextBall;
    /// <summary>
    /// Height above the mounted ball's centre. After landing it becomes twice that ball's radius
    /// plus 5%. It is also reused, times 10, as the upward bail-out velocity.
    /// </summary>
    Vector3 offset;
    /// <summary>
    /// Horizontal push applied to the mounted ball, and the walking heading when on the table. Its
    /// magnitude starts at 70 and is scaled back to 70 whenever it is recomputed.
    /// </summary>
    Vector3 walkDirection;
    float turnDirection;
    float timeInCurrentBallance;

    float timeSinceJumpFromWhite = 0; // If we jump from the white ball, the other person just chose a target, we don't want to immediately jump away again.
    float timeSinceAwake = 0;
    int KEY_BALLET_JUMP;
    BalletBallStateMessage.State lastNetState;

    public override void Awake(BallPerson _ballPerson)
    {
        jumpThreashold = 0;
        // Both countdowns are in seconds. A fresh ballerina waits 5 s before her first jump or
        // walk decision, and 5 s before she picks a next ball while riding.
        countDownToJump = 5;
        countDownToFindNextBall = 5;
        base.Awake(_ballPerson);
        rb = ballPerson.rb;
        offset = new Vector3(0, ballPerson.ballRadius, 0);
        chalkSpot = GameObject.FindGameObjectWithTag("ChalkSpot");
        walkDirection = new Vector3(70, 0, 0);
        turnDirection = 0;
        lastPinnedTarget = null;
        pinnedToTarget = null;
        nextTarget = null;
        timeInCurrentBallance = 0;

        // Within 0.3 of the floor height she counts as standing, so she starts balancing. Anything
        // higher means she spawned in the air and is treated as mid-jump.
        if (ballPerson.rb.position.y <= BallPerson.sphereFloorPos + 0.3f)
        {
            ballPerson.animator.Play("ballet_ballance");
        }
        else
        {
            ballPerson.ballPersonState = BallPerson.BallPersonState.StateJump;
            ballPerson.animator.Play("ballet_jump");
        }
        timeSinceAwake = 0;
    }

    public override void Start()
    {
        // Hashed once so Update can compare it against currentAnimatorClipHashName each frame
        // instead of comparing clip names.
        KEY_BALLET_JUMP = Animator.StringToHash("ballet_jump");

        // Subscribed here and removed in OnDestroy, so the level never calls back into a destroyed
        // ballerina.
        LevelController.instance.OnBallEvent += NotifyLevelControllerBallEvents;
        ballPerson.autoAvoidObstacles = true;
        ballPerson.autoAvoidWalls = true;
        ballPerson.autoAvoidHoles = true;
    }

    public override void OnDestroy()
    {
        //When ballerina gets destroyed, stop listening to level event notifications. Verys useful.
        if (LevelController.instance != null)
        {
            LevelController.instance.OnBallEvent -= NotifyLevelControllerBallEvents;
        }
    }

    /// <summary>
    /// Clears every stored ball reference that matches a destroyed or potted ball, so later frames
    /// never steer toward or stand on it.
    /// </summary>
    public void NotifyLevelControllerBallEvents(BallEventType myEvent, BallPerson myBall)
    {
        //Handle ourself if we get a destroyed notificatioon
        if (myEvent == BallEventType.Destroy || myEvent == BallEventType.Pot)
        {
            if (myBall == pinnedToTarget)
            {
                pinnedToTarget = null;
            }
            if (myBall == lastPinnedTarget)
            {
                lastPinnedTarget = null;
            }
            if (myBall == nextTarget)
            {
                nextTarget = null;
            }
        }
    }

    public override bool Update()
    {
        // Cool-down set to 5 s when the white ball is aimed at her. It counts down to zero here.
        if (timeSinceJumpFromWhite > 0)
        {
            timeSinceJumpFromWhite -= Time.deltaTime;
        }
        timeSinceAwake += Time.deltaTime;

        //If we're sitting ontop of a ball, keep them there like a fucking bitch.
        if (pinnedToTarget != null)
        {
            // Both balls ignore focus while she rides. Her own velocity is zeroed and the mounted
            // ball loses its horizontal velocity, so MovePosition below fully controls her
            // position.
            ballPerson.ignoreFocus = true;
            pinnedToTarget.ignoreFocus = true;
            ballPerson.targetFacingAngle = ballPerson.travelDirection = 0;
            tv = ballPerson.rb.velocity;
            tv.x = tv.z = 0;
            ballPerson.rb.velocity = Vector3.zero;
            tv = pinnedToTarget.rb.velocity;
            tv.x = tv.z = 0;
            pinnedToTarget.rb.velocity = tv;
            timeInCurrentBallance += Time.deltaTime;


            // A squared speed over 400 means the mounted ball moves faster than 20 units per
            // second. A frozen ball is abandoned after 5 s of balancing. Either way she is
            // launched upward and stops riding.
            if (pinnedToTarget.rb.velocity.sqrMagnitude > 400 || (pinnedToTarget.freeze && timeInCurrentBallance > 5))
            {
                if (pinnedToTarget.freeze) // if we hit a frozen ball, push forward a bit more.
                {
                    // With a radius of 2, offset is (0, 4.1, 0), so the launch velocity is (-10,
                    // 41, 0). The extra sideways part moves her clear of a frozen ball that would
                    // not carry her off.
                    ballPerson.rb.velocity = (Vector3.left + offset) * 10;
                }
                else
                {
                    ballPerson.rb.velocity = offset * 10;
                }
                pinnedToTarget = null;
            }
            else
            {
                countDownToFindNextBall -= Time.deltaTime;
                // Snaps her onto the top of the ball every frame. The roll holds keep both balls
                // rolling, so the ride looks balanced rather than sliding.
                ballPerson.rb.MovePosition(pinnedToTarget.rb.transform.position + offset);
                pinnedToTarget.HoldRollForXSeconds(1f);//always roll ball if the thing is standing on it. BALANCE!
                ballPerson.HoldRollForXSeconds(2f);
                if (countDownToFindNextBall <= 0)
                {
                    // Every 6 s she looks again for a next ball within the 80 search argument,
                    // passing her previous and current mounts.
                    nextTarget = BallPerson.GetClosestBall(ballPerson, 80, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, lastPinnedTarget, pinnedToTarget, false);
                    countDownToFindNextBall = 6;
                }
                else if (nextTarget && nextTarget.isOverHole())
                {
                    nextTarget = BallPerson.GetClosestBall(ballPerson, 80, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, nextTarget, pinnedToTarget, false);
                    countDownToFindNextBall = 9;
                }
                //Apply forward force
                if (nextTarget)
                {
                    // Steers the mounted ball: the flat direction from her toward the next ball,
                    // scaled to 70, is applied as a force to the ball under her.
                    walkDirection = nextTarget.rb.transform.position - ballPerson.rb.transform.position;
                    walkDirection.y = 0;
                    walkDirection.Normalize();
                    walkDirection *= 70;
                    pinnedToTarget.rb.AddForce(walkDirection);
                }
                else
                {
                    pinnedToTarget.rb.AddForce(walkDirection);
                    // With no next ball the push keeps its last heading, which is slowly adjusted.
                    // The angle argument sin(t*0.1)*deltaTime changes sign about every 31 s, so
                    // the drift reverses over a cycle of roughly 63 s.
                    PridedexUtils.GetProjectedPoint2D(walkDirection.x, walkDirection.z, Mathf.Sin(Time.time * 0.1f) * Time.deltaTime, ref walkDirection);
                }
            }
        }
        else // not on a ball, slowly tick down the jump threashold.
        {
            jumpThreashold -= Time.deltaTime;
            if (jumpThreashold < 0)
                jumpThreashold = 0;
        }

        // The standing branch only runs when she is not mid-jump, so a jump already in progress is
        // never interrupted by a new decision.
        if (ballPerson.isStanding() && ballPerson.ballPersonState != BallPerson.BallPersonState.StateJump)
        {
            // Landing on the table while the jump clip is still showing switches her back to the
            // balance clip.
            if (ballPerson.isOnTable() && ballPerson.currentAnimatorClipHashName == KEY_BALLET_JUMP)
            {
                ballPerson.playAnimation("ballet_ballance", 0);
            }
            if (!ballPerson.currentWalkTarget.active && ballPerson.isOnTable())
            {
                if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateWalking)
                {
                    ballPerson.ballPersonState = BallPerson.BallPersonState.StateIdle;
                }
                // Wandering on her own starts only after 4 s awake, aiming 100 headings ahead at
                // speed 12.
                if (timeSinceAwake > 4)
                {
                    PridedexUtils.GetProjectedPoint2D(walkDirection.x, walkDirection.z, Mathf.Sin(Time.time * 0.1f) * Time.deltaTime, ref walkDirection);
                    ballPerson.SetWalkTowards(ballPerson.GetPosition() + walkDirection * 100, 12, 1.0f);
                }
            }
            // Only the host or an offline game runs the jump decision, unless the debug feedback
            // loop is on. Clients get jumps from NetHandleMsg instead.
            if (!NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
            {
                if (countDownToJump > 0)
                {
                    countDownToJump -= Time.deltaTime;
                    if (countDownToJump <= 0)
                    {
                        // The first search uses a 20 search argument and, if under the jump limit,
                        // jumps with a 1.6 s flight. Otherwise a 150 search picks a standing ball
                        // to walk to.
                        currentTarget = BallPerson.GetClosestBall(ballPerson, 20, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, lastPinnedTarget, null, false);
                        if (currentTarget && (jumpThreashold < maxJumpThreashold))
                        {
                            JumpToBall(currentTarget, 1.6f);
                        } // Ahaha, Jump threshold, limits how many times he jumps per minute.
                        else
                        {
                            //Walk to closest ball then, bud.
                            currentTarget = BallPerson.GetClosestBall(ballPerson, 150, BallPerson.BallPersonType.White, BallPerson.BallPersonType.Count, lastPinnedTarget, null, false);
                            if (currentTarget && currentTarget.isStanding())
                            {
                                ballPerson.tempWalkTarget.setTarget(currentTarget.rb.gameObject);
                                ballPerson.tempWalkTarget.speed = 12;
                                ballPerson.tempWalkTarget.minDist = 18;
                                // On arrival the notifier sets the countdown to 0.01 s, so the
                                // next standing frame triggers a new jump decision almost at once.
                                ballPerson.tempWalkTarget.notifier = ArrivedAtWalkTarget;
                                ballPerson.requestChangeToCurrentWalkTarget(ballPerson.tempWalkTarget);
                            }
                        }
                        // Resets the 5 s countdown whether she jumped, walked or found nothing.
                        countDownToJump = 5;
                    }
                }
            }
        }
        else if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateJump)//if he's jumping, let him idle if he lands, so he can start idling again.
        {
            // Once the jump clip is over 90% played and she is on the table, not on a ball and not
            // mounted, she returns to idle.
            if (ballPerson.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9f)
            {
                if (ballPerson.isOnTable() && !ballPerson.IsOnBall)
                {
                    if (pinnedToTarget == null)
                    {
                        ballPerson.ballPersonState = BallPerson.BallPersonState.StateIdle;
                        ballPerson.attemptKnockOver(10, true);
                        ballPerson.ignoreFocus = true;
                    }
                }
            }
        }


        return false;
    }


    void ArrivedAtWalkTarget(string name)
    {
        countDownToJump = 0.01f;
    }

    /// <summary>
    /// Counts the jump, plays its clip and sound, then sets her velocity directly. With a target,
    /// the velocity is computed from the displacement, the flight time and gravity. Without one,
    /// she goes straight up at 50. Clearing both targets means a jump always ends any ride.
    /// </summary>
    void JumpToBall(BallPerson otherBallPerson, float jumpTime = 1.2f)
    {
        jumpThreashold++;
        ballPerson.animator.Play("ballet_jump");
        ballPerson.PlaySound("BALL_EXCITED_BALLET");
        ballPerson.ignoreFocus = true;
        Vector3 jumpVec = Vector3.zero;
        // Lifts a ballerina stuck at floor height to 0.21 above it, just outside the 0.2 stuck
        // band, before launching.
        if (ballPerson.rb.position.y <= BallPerson.sphereFloorPos + 0.2f)// we got stuck somehow on the floor, don't stunt in the floor.
        {
            jumpVec = ballPerson.rb.position;
            jumpVec.y = BallPerson.sphereFloorPos + 0.21f;
            ballPerson.rb.position = jumpVec;
            jumpVec = Vector3.zero;
        }
        if (otherBallPerson != null)
        {
            PridedexUtils.getForceNeededToArriveAtTarget(ref jumpVec, jumpTime, otherBallPerson.rb.transform.position - ballPerson.rb.transform.position, Physics.gravity.y);
        }
        else
        {
            jumpVec = Vector3.up * 50;
        }
        ballPerson.ballPersonState = BallPerson.BallPersonState.StateJump;
        ballPerson.rb.velocity = jumpVec;
        nextTarget = null;
        pinnedToTarget = null;
    }

    //When two balls hit, happens instantly
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        //One of the balls has hit me while jumping, we're not nested on a ball, and it's not the white ball.
        if (_ballPerson == ballPerson && ballPerson.ballPersonState == BallPerson.BallPersonState.StateJump && pinnedToTarget == null && _ballPerson2.ballPersonType != BallPerson.BallPersonType.White)
        {
            nextTarget = null;
            timeInCurrentBallance = 0;
            // Non-player knock-overs are turned off until she comes to rest, where
            // notifyBallComingToRest turns them back on.
            ballPerson.canNonPlayerKnockOver = false;
            pinnedToTarget = _ballPerson2;
            pinnedToTarget.attemptKnockOver(1, true);
            pinnedToTarget.ignoreFocus = true;
            pinnedToTarget.HoldRollForXSeconds(2f);
            offset.y = pinnedToTarget.ballRadius * 2.05f;
            ballPerson.animator.Play("ballet_ballance");
        }
        else if (_ballPerson == pinnedToTarget && _ballPerson2 != ballPerson)
        {
            //Didnt me who hit it, dont care. But take him? maybe if hes out of control.
            if ((timeInCurrentBallance > 3 && _ballPerson2.ballPersonType != BallPerson.BallPersonType.White) && _ballPerson2.rb.velocity.sqrMagnitude < 100)
            {
                lastPinnedTarget = pinnedToTarget;
                pinnedToTarget = null;
                walkDirection = _ballPerson2.rb.transform.position - _ballPerson.rb.transform.position;
                walkDirection.y = 0;
                walkDirection.Normalize();
                walkDirection *= 70;
                JumpToBall(_ballPerson2, 0.9f);
                //Jump to that dude.
                return false;
            }
            // A moving hitter whose two squared speeds sum over 150, or any moving white ball,
            // throws her straight up off the ball.
            if (!_ballPerson2.isStanding() && ((_ballPerson2.velocityLastUpdate.sqrMagnitude + _ballPerson2.rb.velocity.sqrMagnitude > 150) || _ballPerson2.ballPersonType == BallPerson.BallPersonType.White))
            {
                lastPinnedTarget = pinnedToTarget;
                pinnedToTarget = null;
                ballPerson.rb.velocity = offset * 10;
                ballPerson.ballPersonState = BallPerson.BallPersonState.StateJump;
                ballPerson.animator.Play("ballet_jump");
                return false;
            }
            // Smaller bumps after the first 0.2 s of a ride reverse the push direction.
            if (timeInCurrentBallance > 0.2f)
            {
                walkDirection = -walkDirection;
            }
        }
        return false;
    }

    public override void NetBuildPkts()
    {
        if (NetLobbyManager.GetInstance().IsHost())
        {
            BalletBallStateMessage msg = MemoryPoolManager.Alloc<BalletBallStateMessage>(ballPerson);
            // A ride is sent as jumping on, with the mounted ball's id. Idle is sent as on-ball,
            // and any other state as off. The base packets are built on hosts and clients alike.
            if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateJump && pinnedToTarget != null)
            {
                msg.state = BalletBallStateMessage.State.kJumpingOn;
                msg.ballId = pinnedToTarget.NetGetId();
            }
            else if (ballPerson.ballPersonState == BallPerson.BallPersonState.StateIdle)
            {
                msg.state = BalletBallStateMessage.State.kOnBall;
            }
            else
            {
                msg.state = BalletBallStateMessage.State.kOff;
            }
            // priority of this message should be higher than the orientation
            // messages so that this one gets send immediately
            NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
        }
        base.NetBuildPkts();
    }
    public override bool NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
        if (NetLobbyManager.GetInstance().IsClient() && msg is BalletBallStateMessage)
        {
            BalletBallStateMessage myMessage = (BalletBallStateMessage)msg;
            if (myMessage.ballId != 65535)
            {
                var ball = NetLobbyManager.GetInstance().FindRegisteredNetObject(myMessage.ballId);
                if (ball != null)
                {
                    BallPerson bb = (BallPerson)ball;
                    // Clients mount only a different ball, and only while not mid-jump. A ball id
                    // that cannot be found makes her jump straight up instead.
                    if (bb != pinnedToTarget && ballPerson.ballPersonState != BallPerson.BallPersonState.StateJump && myMessage.state == BalletBallStateMessage.State.kJumpingOn)
                    {
                        pinnedToTarget = bb;
                        ballPerson.animator.Play("ballet_ballance");
                    }
                }
                else // make himnjump instead.
                {
                    currentTarget = null;
                    JumpToBall(null, 1.5f);
                }
            }
            if (myMessage.state == BalletBallStateMessage.State.kOnBall)// just goooooo
            {
                ballPerson.animator.Play("ballet_ballance");
            }
            else if (myMessage.state == BalletBallStateMessage.State.kOff && lastNetState != BalletBallStateMessage.State.kOff)// in the air, not on a target? so either just leave him alone, or make him jump.
            {
                JumpToBall(null, 1.5f);//just take a random jump. just for fun/.
            }
            lastNetState = myMessage.state;
        }
        return true;
    }

    /// <summary>
    /// When the white ball is aimed at her while she stands on the table, she cancels her walk and
    /// hops straight up. The 5 s cool-down starts here. Clients skip this unless the feedback loop
    /// is on.
    /// </summary>
    public override bool notifyWhiteBallCueued(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            return false;
        }
        if (_aimingAt == ballPerson)
        {
            if (ballPerson.isStanding() && ballPerson.isOnTable())
            {
                ballPerson.currentWalkTarget.active = false;
                JumpToBall(null, 1.5f);// just jump off, just for fun/
                ballPerson.HoldRollForXSeconds(2f);//dont let me be bumped
                timeSinceJumpFromWhite = 5;
                if ((NetLobbyManager.GetInstance().IsOnline()) && NetLobbyManager.GetInstance().IsHost())
                {
                    _ballPerson.NetGetId();
                    _aimingAt.NetGetId();
                }
            }
        }
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            return true;
        }
        // Coming to rest ends any ride, remembers the ridden ball as her last mount, and waits a
        // random 7 to 10 s before the next jump decision.
        if (_ballPerson == ballPerson)
        {
            ballPerson.canNonPlayerKnockOver = true;
            if (pinnedToTarget)
            {
                lastPinnedTarget = pinnedToTarget;
                pinnedToTarget = null;
            }
            countDownToJump = UnityEngine.Random.Range(7f, 10f);
            ballPerson.animator.Play("ballet_ballance");
        }
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            return false;
        }
        // If her mounted ball drops into a pocket, she is launched upward off it with the same
        // offset times 10 velocity used for other bail-outs.
        if (_ballPerson == pinnedToTarget)
        {
            pinnedToTarget = null;
            ballPerson.rb.velocity = offset * 10;
            ballPerson.ballPersonState = BallPerson.BallPersonState.StateJump;
            ballPerson.animator.Play("ballet_jump");
        }
        if (_ballPerson.ballPersonType == BallPerson.BallPersonType.White && timeSinceJumpFromWhite > 0)
        {
            //That ball just hit the white ball, don't hit it back.
        }
        return false;
    }
}
