/*
 * Runs a game of tag among balls, with two static collections shared by every instance: Its, a
 * packed array of at most MaxItCount current Its, and TigPlayers, every registered ball. Each
 * frame the first registered ball refills empty It slots with random picks. An It stands still for
 * five seconds and then chases the nearest non-It, while the other balls flee the nearest It,
 * steer off table edges and keep spacing from other runners. A hit from an It that has held the
 * role over three seconds passes the role to the struck ball. Black balls stay out until
 * notify8BallActive releases them, and white balls are never steered here.
 */
using System.Collections.Generic;
using System.Linq;
using Rugs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class BallBehaviourTig : BallBehaviour {

    Rigidbody rb;
    BallPerson runTo;
    Vector3 travelDir;

    /// <summary>
    /// Slots 0 to CurrentItCount-1 hold the current Its; RemoveIt keeps them packed, so every slot
    /// after them is null.
    /// </summary>
    static BallBehaviourTig[] Its;
    static List<BallBehaviourTig> TigPlayers;
    static int MaxItCount = 2;
    static int CurrentItCount = 0;
    private bool iAmIt = false;

    float timeAsIt = 0;

    /// <summary>
    /// Set to 5 by StartIt and eased toward 1 only while this ball chases; the flee branch scales
    /// its own push by this value, which is not eased there.
    /// </summary>
    float currentItRepelStrength = 1.0f;
    float normalItRepelStrength = 1f;
    float startItRepelStrength = 5f;
    float itSpeed;

    float timeOnThisOne = 0;

    /// <summary>
    /// Awake randomizes the rate and amount to 0.2–4 per ball, so each ball's speed swings around
    /// 25 at its own pace.
    /// </summary>
    float runSpeed = 25f,
          runSpeedFluctiationSpeed = 1,
          runSpeedFluctiationAmount = 1;

    public bool waitForBlackBallActive;

    public BallBehaviourTig()
    {

    }

    Vector3 force;
    public override void Awake(BallPerson _ballPerson)
    {
        ballPerson = _ballPerson;


        // The first instance creates the shared Its array and TigPlayers list; later instances
        // only add themselves.
        if (Its == null)
        {
            Its = new BallBehaviourTig[MaxItCount];
            CurrentItCount = 0;
            TigPlayers = new List<BallBehaviourTig>();
        }
        TigPlayers.Add(this);

        iAmIt = false;

        rb = ballPerson.rb;


        runSpeedFluctiationSpeed = Random.Range(0.2f, 4f);
        runSpeedFluctiationAmount = Random.Range(0.2f, 4f);
        force = Vector3.zero;

        // Black balls sit out of the game until notify8BallActive clears this flag.
        if(ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            waitForBlackBallActive = true;
        }
    }

    BallBehaviourTig ignoreThisOne;

    BallBehaviourTig thisOne;

    public override void Start()
    {
        base.Start();
        // A ball already wearing any hat in HatManager.hats starts the game as It.
        for(int i = 0; i < HatManager.hats.Count; i++)
        {
            if(HatManager.hats[i].wearer == ballPerson)
            {
                SetIt(this);
            }
        }

        // The tracker collider for the player is turned on only while the player wears an IT hat;
        // see FindFreeHatAndPutItOn and EndIt.
        if(ballPerson.playerControlled && ballPerson.AddSpecialItemBallTracker)
        {
            ballPerson.specialTrackerSphereCollider.enabled = false;
        }
    }
    
    public override  bool Update()
    {
        // Nothing happens for the first three seconds of the level or while a black ball waits.
        if (waitForBlackBallActive || Time.timeSinceLevelLoad < 3)
            return false;
        // Only TigPlayers[0] refills, so slots are topped up once per frame. With two empty slots,
        // two picks that exclude white are tried first; if a slot is still empty, one more pick
        // may choose a white ball.
        if (CurrentItCount < MaxItCount && TigPlayers[0] == this)
        {
            for (int i = CurrentItCount; i < MaxItCount; i++)
            {
                AssignNewRandomIt(true);
            }

            if (CurrentItCount < MaxItCount)
            {
                AssignNewRandomIt(false);
            }
        }

        if (ballPerson.ballPersonType == BallPerson.BallPersonType.White)
            return false;

        bool testForSpeed = false;
        bool chasingNonIt = false;
        // Chasing needs more than two players; otherwise an It falls through to the flee logic
        // below.
        if (iAmIt && TigPlayers.Count > 2)
        {
            // a magic black ball keeps fleeing even while it is It
            if (ballPerson.ballPersonType != BallPerson.BallPersonType.Black || !ballPerson.isMagic)
            {
                chasingNonIt = true;

                timeAsIt += Time.deltaTime;
                // An It stands still for five seconds, then its speed eases from 10 toward 27. At
                // 60 fps the lerp factor is about 0.0017, so the first frame moves it from 10 to
                // about 10.03.
                if (timeAsIt < 5)
                {
                    ballPerson.currentWalkSpeed = 0;
                }
                else
                {
                    itSpeed = Mathf.Lerp(itSpeed, 27, Time.deltaTime * 0.1f);
                    ballPerson.currentWalkSpeed = itSpeed;

                }

                BallBehaviourTig nearestNonIt = GetClosesetNonIt();
                if (nearestNonIt != null)
                {
                    ballPerson.lookInTravelDirection = true;
                    // The vector runs from the target to this ball; adding 90 here instead of
                    // subtracting 90 as the flee branch does turns it by 180 degrees, so the walk
                    // heads toward the target.
                    ballPerson.targetWalkAngle = (RugsUtilities.getAngleXZ(ballPerson.positionLastUpdate - nearestNonIt.ballPerson.positionLastUpdate) + 90) * Mathf.Deg2Rad;
                }
                else
                {
                    ballPerson.lookInTravelDirection = false;
                }

                currentItRepelStrength = Mathf.Lerp(currentItRepelStrength, normalItRepelStrength, Time.deltaTime * 0.1f);
            }
        }

        // Non-Its flee, and so does an It when there are too few players or when it is a magic
        // black ball.
        if (!chasingNonIt)
        {
            BallBehaviourTig newClosestIt = GetClosesetIt();
            Vector3 targetVec = Vector3.zero;
            Vector3 distance = Vector3.zero;
            float testDistMultiPlyer = 1;

            if (newClosestIt != null)
            {
                ballPerson.lookInTravelDirection = true;
                distance = newClosestIt.ballPerson.positionLastUpdate - ballPerson.positionLastUpdate;
                // The push is scaled and the player check made only when the helper reports true.
                if (RugsUtilities.GetPushForceRelativeToDist(ballPerson.positionLastUpdate, newClosestIt.ballPerson.positionLastUpdate, ref targetVec, 80, 40, 0.1f))
                {
                    targetVec *= currentItRepelStrength;
                    testForSpeed = newClosestIt.ballPerson.playerControlled;
                    // A magic ball fleeing a player-controlled It is also pulled toward the
                    // nearest pocket, with weight 32 times the repel strength.
                    if (ballPerson.isMagic && testForSpeed)
                    {
                        TablePoly.TableHole th = TableManager.instance.GetClosestPocket(ballPerson.positionLastUpdate);
                        if (th != null)
                        {
                            targetVec += (th.GetGlobalPosition() -  ballPerson.positionLastUpdate).normalized * currentItRepelStrength * 32;

                        }
                    }
                }


                // When an It is within 35 units, the multiplier shrinks with squared distance; an
                // It 17.5 away gives 306.25 / 1225 = 0.25.
                if (distance.sqrMagnitude < 35 * 35)
                {
                    testDistMultiPlyer = distance.sqrMagnitude / (35 * 35);
                }

            }
            else
            {
                ballPerson.lookInTravelDirection = false;
            }

            //stay away from edge when fleeing
            Vector3 testJoint = TableManager.instance.GetClostesteEdgePoint(ballPerson.positionLastUpdate);
            // Within 50 units of the nearest edge point, a push away from the edge fades linearly;
            // at 10 units the falloff is 0.8, a push of 240 along the unit direction.
            distance = ballPerson.positionLastUpdate - testJoint;
            float animateIfCloserThan = 50;
            if (distance.sqrMagnitude < animateIfCloserThan * animateIfCloserThan)
            {
                float falloffProgress = 1 - (distance.magnitude / animateIfCloserThan);
                distance.Normalize();
                targetVec += distance * falloffProgress * 300;
            }


            // Spacing against other non-Its, with squared distances scaled by the It multiplier.
            // Runners beyond 35 pull this ball weakly toward them; those within 20 push it away
            // with weight 0.1 × (4 − 3m), which is 1 with no close It and 3.25 at m = 0.25, so
            // runners spread apart harder as an It closes in.
            for (int i = 0; i < TigPlayers.Count; i++)
            {
                BallBehaviourTig nonIt = TigPlayers[i];
                if (nonIt != this)
                {
                    if (!nonIt.iAmIt)
                    {
                        distance = ballPerson.positionLastUpdate - nonIt.ballPerson.positionLastUpdate;
                        if (distance.sqrMagnitude * testDistMultiPlyer>  35 * 35)
                        {
                            targetVec -= distance * 0.001f * testDistMultiPlyer;
                        }
                        else if(distance.sqrMagnitude * testDistMultiPlyer <  20 * 20)
                        {
                            targetVec += distance * 0.1f * (4- testDistMultiPlyer * 3);

                        }
                    }
                }
            }


            // force decays 5% per frame before this frame's steer is added, so the heading smooths
            // over several frames instead of jumping.
            force *= 0.95f;
            force += targetVec;
            targetVec += rb.velocity * 0.95f;
            targetVec.y = rb.velocity.y;

            if (ballPerson.isStanding())
            {
                // The ball walks only when the accumulated force is longer than 10 units (squared
                // 100).
                if (force.sqrMagnitude > 100f)
                {
                    ballPerson.targetWalkAngle = (RugsUtilities.getAngleXZ(force) - 90) * Mathf.Deg2Rad;
                    ballPerson.currentWalkSpeed = runSpeed + Mathf.Sin(Time.timeSinceLevelLoad * runSpeedFluctiationSpeed) * runSpeedFluctiationAmount;
                    // Hole avoidance is dropped when fleeing a player-controlled It, so the magic
                    // pocket pull above is not cancelled.
                    if (!testForSpeed)
                    {
                        ballPerson.PushWalkDirectionAwayFromHoles(15);
                    }
                }
                else
                {
                    ballPerson.currentWalkSpeed = 0;
                }
            }
            else
            {
                ballPerson.currentWalkSpeed = 0;
                force = Vector3.zero;
            }
        }


        // A knocked-over ball moving slower than 40 units per second has its rigidbody mass set to
        // 1.
        if (!ballPerson.isStanding())
        {
            if (ballPerson.rb.velocity.sqrMagnitude < 40 * 40)
            {
                ballPerson.rb.mass = 1;
            }
        }



        return ballPerson.ballPersonType == BallPerson.BallPersonType.Black;
    }

  

    /// <summary>
    /// Skips itself, Its, fallen balls and waiting black balls, and compares squared distances. The
    /// 1,000,000 start means a ball more than 1000 units away is never chosen.
    /// </summary>
    BallBehaviourTig GetClosesetNonIt()
    {
        BallBehaviourTig closestBall = null;        
        float closestDist = 1000000;

        int TigsCount = TigPlayers.Count;

        while (--TigsCount >= 0)
        {
            BallBehaviourTig currentBall = TigPlayers[TigsCount];
            BallPerson person = currentBall.ballPerson;

            if (currentBall == this ||  currentBall.iAmIt || !person.isStanding() || currentBall.waitForBlackBallActive)
                continue;

            float dist = Vector3.SqrMagnitude(person.positionLastUpdate - ballPerson.positionLastUpdate);

            if (closestDist == -1 || dist < closestDist)
            {
                closestDist = dist;
                closestBall = currentBall;
            }
        }
        return closestBall;
    }

    /// <summary>
    /// Scans only the filled slots of Its, skipping itself, with the same 1000-unit limit.
    /// </summary>
    BallBehaviourTig GetClosesetIt()
    {
        BallBehaviourTig closestBall = null;        
        float closestDist = 1000000;

        int ItCounter = CurrentItCount;
        while (--ItCounter >= 0)
        {            
            BallBehaviourTig currentBall = Its[ItCounter];
            if (currentBall == this)
                continue;

            BallPerson person = currentBall.ballPerson;
            float dist = Vector3.SqrMagnitude(person.positionLastUpdate - ballPerson.positionLastUpdate);

            if (closestDist == -1 || dist < closestDist)
            {
                closestDist = dist;
                closestBall = currentBall;
            }

        }
        return closestBall;
    }

    void ArrivedAtWalkTarget(string name)
    {
    }

    /// <summary>
    /// The ball leaves both the It slots and the player list, so the refill in Update can never
    /// pick it again.
    /// </summary>
    public override void OnDestroy()
    { 
        RemoveIt(this);
        TigPlayers.Remove(this);
        
    }

    /// <summary>
    /// Clears the matching slot, ends that ball's It role and shifts later entries down one place;
    /// for example, removing A from [A, B] leaves [B, null] with the count at 1. If the ball is not
    /// an It, nothing changes.
    /// </summary>
    private static void RemoveIt(BallBehaviourTig it)
    {
        for (int i = 0; i < Its.Length; i++)
        {
            if (Its[i] == it)
            {
                Its[i] = null;
                it.EndIt();
                for (int j = i + 1; j < Its.Length; j++)
                {
                    // i serves as the write index, trailing j by one as the entries shift down.
                    Its[i] = Its[j];
                    i++;
                }
                Its[Its.Length - 1] = null;

                CurrentItCount--;
                return;
            }
        }
    }



    /// <summary>
    /// Removes whatever hat the ball wears, not only an IT hat.
    /// </summary>
    public void EndIt()
    {
        if (ballPerson.hat != null)
        {
            ballPerson.hat.RemoveHat();
        }
        iAmIt = false;
        if (ballPerson.playerControlled && ballPerson.AddSpecialItemBallTracker)
        {
            ballPerson.specialTrackerSphereCollider.enabled = false;
        }
        ballPerson.CameraFocusEnd(false);
        timeAsIt = 0;
    }

    public void StartIt(int itIndex = 0)
    {
        currentItRepelStrength = startItRepelStrength;
        iAmIt = true;
        timeAsIt = 0;
        itSpeed = 10;
        ballPerson.CameraFocusStart(false);
        FindFreeHatAndPutItOn(ballPerson);
    }

    /// <summary>
    /// An IT hat already worn is kept; any other hat is removed, and the first IT hat with no
    /// wearer is put on. If none is free, the ball is left without a hat.
    /// </summary>
    public void FindFreeHatAndPutItOn(BallPerson bp)
    {
        if (bp.hat != null)
        {

            if (bp.hat.HatType == BallHat.HatTypes.IT)
            {
                return;
            }

            bp.hat.RemoveHat();
        }


        for (int i = 0; i < HatManager.hats.Count; i++)
        {
            if (HatManager.hats[i].HatType == BallHat.HatTypes.IT && HatManager.hats[i].wearer == null)
            {
                HatManager.hats[i].PutHatOnBall(bp);
                HatManager.hats[i].anim.Play("HatSwapped");
                if (bp.playerControlled && bp.AddSpecialItemBallTracker)
                {
                    bp.specialTrackerSphereCollider.enabled = true;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Up to six random picks are made (tries runs from 5 to 0), and picks may repeat. If all six
    /// are rejected, TigPlayers is scanned from the end. White balls (when ignoreWhite is set),
    /// waiting black balls and current Its are rejected, and the method returns silently if no ball
    /// qualifies.
    /// </summary>
    static void AssignNewRandomIt(bool ignoreWhite)
    {
        BallBehaviourTig randomBall = null;
        if (TigPlayers.Count == 0 || (ignoreWhite && TigPlayers.Count < 2) || CurrentItCount >= MaxItCount)
            return;

        //Start by trying to assign randomly 5 times, if it fails on all 5, assign to ANYONE that is free
        int tries = 5;
        int arrayIterator = TigPlayers.Count;
        while (randomBall == null)
        {
            if (tries >= 0)
            {
                tries--;
                randomBall = TigPlayers[Random.Range(0, TigPlayers.Count)];
            }
            else
            {
                arrayIterator--;
                if (arrayIterator < 0)
                {
                    //Tried all array items and none were valid
                    return;
                }
                else
                {
                    randomBall = TigPlayers[arrayIterator];
                }
            }

            if ((ignoreWhite && randomBall.ballPerson.ballPersonType == BallPerson.BallPersonType.White) || randomBall.waitForBlackBallActive || System.Array.IndexOf(BallBehaviourTig.Its, randomBall) != -1)
            {
                randomBall = null;
            }
        }

        if(randomBall != null)
            SetIt(randomBall);
    }

    /// <summary>
    /// Appends to the next free slot; a null ball or full slots are only logged.
    /// </summary>
    static void SetIt(BallBehaviourTig newIt)
    {
        if(newIt == null)
        {
            Debug.Log("The new It Is Null");
            return;
        }

        if (CurrentItCount >= MaxItCount)
        {
            Debug.Log("This It's are full but I'm trying to add more");
            return;
        }

        Its[CurrentItCount] = newIt;
        newIt.StartIt(CurrentItCount);
        if (newIt.ballPerson.playerControlled)
        {
            newIt.ballPerson.playFaceAnimation(KEY.Happy, true);
        }
        CurrentItCount++;

    }

    /// <summary>
    /// The new It takes the old one's slot, so CurrentItCount is unchanged. EndIt runs first, so
    /// the old It's hat is removed before StartIt looks for a free IT hat.
    /// </summary>
    static void SwapIts(BallBehaviourTig oldIt, BallBehaviourTig newIt)
    {
        for (int i = 0; i < CurrentItCount; i++)
        {
            if (Its[i] == oldIt)
            {
                Its[i] = newIt;
                oldIt.EndIt();
                oldIt.timeAsIt = 0;
                newIt.StartIt(i);
            }
        }
    }

    private static BallBehaviourTig GetTigBehaviourFromBall(BallPerson _ballPerson)
    {
        for (int i = 0; i < TigPlayers.Count; i++)
        {
            if (TigPlayers[i].ballPerson == _ballPerson)
            {
                return TigPlayers[i];
            }
        }
        return null;
    }
    /// <summary>
    /// Only an It that has held the role over three seconds can tag. holdStanding is briefly
    /// cleared so the knock-over can apply, then set again, and the struck ball rolls for two
    /// seconds as it takes the role.
    /// </summary>
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson == ballPerson && iAmIt == true && timeAsIt > 3 )
        {
            BallBehaviourTig collider = GetTigBehaviourFromBall(_ballPerson2);
            if(collider != null && !collider.iAmIt && !collider.waitForBlackBallActive)
            {
                //Tag the other guy
                _ballPerson2.holdStanding = false;
                _ballPerson2.attemptKnockOver(10);
                _ballPerson2.HoldRollForXSeconds(2);
                _ballPerson2.holdStanding = true;
                SwapIts(this, collider);
            }
        }
        return false;
    }

    /// <summary>
    /// When this ball is the one aiming, aiming is ended and disabled. The DeadCue object, if
    /// present, is moved to the ball at table height and plays its animation, and only then does
    /// the ball make a sad face.
    /// </summary>
    public override bool notifyWhiteBallAiming(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            ballPerson.whiteBallController.endAiming();
            ballPerson.whiteBallController.disableAim = true;
            GameObject deadCue = GameObject.Find("DeadCue");

            if(deadCue != null)
            {
                Vector3 newPos = ballPerson.GetPosition();
                newPos.y = 0;
                deadCue.transform.position = newPos;

                deadCue.GetComponentInChildren<Animator>().Play("CueDeath",0,0);

                ballPerson.playFaceAnimation(KEY.Sad, true);
            }


        }
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall( BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return false;
    }
    /// <summary>
    /// Releases a waiting black ball into the game.
    /// </summary>
    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        if(_ballPerson == ballPerson)
        {
            waitForBlackBallActive = false;
        }
        return false;
    }
    /// <summary>
    /// A pocketed ball gives up its It slot but stays in TigPlayers; the first player's Update
    /// refills the freed slot.
    /// </summary>
    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            RemoveIt(this);
        }
        return false;
    }

}
