/*
 * Runs the mushroom ball as a state machine driven by the state property setter, with per-frame
 * movement in Update and transitions triggered by collisions and animation events. Every instance
 * registers in the static mushrooms list, which CreateMushroom searches for a pooled
 * AvailableForRespawn mushroom before building a new ball. Hitting another eligible mushroom makes
 * it consumed and turns this one into a bomb, which explodes into blobs and a hole on the table.
 * Several checks compare enum values by order, so the order of MushroomBallStates matters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rugs;
using Random = UnityEngine.Random;

// ai behaviour for mushroom
public class BallBehaviourMushroom : BallBehaviour
{
    /// <summary>
    /// Order is significant: "&lt;= Idle" means Growing, Birthing or Idle, and "&gt;
    /// TransformingIntoExplodeyBall" means ExplodeyBall, Explode or AvailableForRespawn.
    /// </summary>
    public enum MushroomBallStates
    {
        Growing, Birthing, Idle, BeingConsumed, Dying
        , TransformingIntoExplodeyBall, ExplodeyBall, Explode, AvailableForRespawn
    }
    private MushroomBallStates _state = MushroomBallStates.Idle;

    /// <summary>
    /// Number of blob sprites still shown; UseABlob hides children from the highest index down
    /// using this as the index.
    /// </summary>
    private int blobCount = 0;
    private Vector3 tv2;
    /// <summary>
    /// Objects tagged MushroomBombAvoid, shared by all mushrooms; Awake clears it so the next Start
    /// fetches it again.
    /// </summary>
    public static GameObject[] bombAvoid;
    public static List<BallBehaviourMushroom> mushrooms = null;

    private BallBehaviourMushroom eatenBy;
    /// <summary>
    /// Animator hash Update keeps replaying while it differs from the current clip; -1 means no
    /// forced animation.
    /// </summary>
    private int forceThisAnimation = -1;
    private int KEY_TRANSFORM, KEY_DIE, KEY_HIDE, KEY_BOMB, KEY_GROW_TO_BOMB, KEY_GROW, KEY_EXPLODE;

    // static method for adding a new mushroom to the table
    public static BallBehaviourMushroom CreateMushroom(Vector3 pos, MushroomBallStates startState = MushroomBallStates.Growing)
    {
        if (mushrooms != null)
        {
            BallBehaviourMushroom mush;
            for (int i = 0; i < mushrooms.Count; i++)
            {
                mush = mushrooms[i];
                if (mush.state == MushroomBallStates.AvailableForRespawn)
                {
                    mush.ballPerson.includeInPotCount = true;
                    mush.ballPerson.rb.position = pos;
                    mush.state = startState;
                    return mush;
                }
            }
        }
        BallPerson newBall = LevelController.instance.CreateBallSimple(pos, BallPerson.BallPersonType.Mushroom);
        BallBehaviourMushroom b = newBall.GetBehaviourByType<BallBehaviourMushroom>();
        b.state = startState;

        StoryMode.StartBallsCount++;
        return b;
    }

    /// <summary>
    /// Setting a new value runs the side effects for that state; setting the current value does
    /// nothing.
    /// </summary>
    private MushroomBallStates state
    {
        get => _state;
        set
        {
            if (_state == value)
                return;

            // Leaving AvailableForRespawn undoes the freeze, kinematic body and hiding that
            // pooling applied, before the new state's setup runs.
            if (_state == MushroomBallStates.AvailableForRespawn)
            {
                ballPerson.freeze = false;
                ballPerson.rb.isKinematic = false;
                ballPerson.Show(false);
            }

            _state = value;

            // Cleared so states without their own animation, such as Idle and AvailableForRespawn,
            // stop forcing the previous one.
            forceThisAnimation = -1;

            switch (_state)
            {
                case MushroomBallStates.Growing:
                    ballPerson.PlaySound("MUSHROOM_GROWING_FROM_BLOBS", false);
                    
                    ballPerson.MoveToLayer(KEY.LAYER_BALL);
                    SetAllBlobsVisibility(true);
                    forceThisAnimation = KEY_GROW;
                    ballPerson.ignoreWhenAiming = false;

                    // Refills the blob count to every child sprite, matching
                    // SetAllBlobsVisibility(true) above.
                    blobCount = ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount;

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.Birthing:
                    ballPerson.PlaySound("MUSHROOM_GROWING_FROM_BLOBS", false);

                    ballPerson.MoveToLayer(KEY.LAYER_BALL);
                    SetAllBlobsVisibility(true);
                    forceThisAnimation = KEY_TRANSFORM;
                    ballPerson.ignoreWhenAiming = false;

                    blobCount = ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount;

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.BeingConsumed:
                    forceThisAnimation = KEY_HIDE;
                    ballPerson.freeze = true;
                    SetAllBlobsVisibility(false);
                    ballPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
                    ballPerson.ignoreWhenAiming = true;
                    // Leaving the pot count before UpdateAllBallsData lets the story canvas see
                    // the ball as gone.
                    ballPerson.includeInPotCount = false;

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.Dying:
                    ballPerson.PlaySound("MUSHROOM_DYING", false);
                    
                    forceThisAnimation = KEY_DIE;
                    ballPerson.freeze = true;
                    ballPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
                    ballPerson.ignoreWhenAiming = true;
                    break;
                case MushroomBallStates.AvailableForRespawn:

                    SetAllBlobsVisibility(false);
                    ballPerson.freeze = true;
                    ballPerson.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
                    ballPerson.ignoreWhenAiming = true;
                    ballPerson.includeInPotCount = false;
                    ballPerson.Hide(false, true);

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.ExplodeyBall:

                    SetAllBlobsVisibility(true);
                    forceThisAnimation = KEY_BOMB;

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.Explode:

                    forceThisAnimation = KEY_EXPLODE;
                    ballPerson.PlaySound("MUSHROOM_BOMB_EXPLODING", false);
                    
                    CameraManager.instance.ApplyScreenShake(2);

                    // The vibration is skipped when there is no nearest white ball.
                    if(ballPerson.nearestWhiteBall!=null)
                    ballPerson.nearestWhiteBall.whiteBallController.Vibrate(0.5f, 0.5f);

                    ballPerson.includeInPotCount = false;

                    UpdateAllBallsData();
                    break;
                case MushroomBallStates.TransformingIntoExplodeyBall:

                    ballPerson.PlaySound("MUSHROOM_GROWING_INTO_BOMB", false);
                    
                    // Keeps 13.5% of the velocity, e.g. a speed of 20 drops to 2.7.
                    ballPerson.rb.velocity *= 0.135f;
                    ballPerson.MakeBallStand();
                    ballPerson.holdStanding = true;
                    ballPerson.lookInTravelDirection = false;
                    ballPerson.holdFacingAngle = true;
                    ballPerson.facingAngle = 0;
                    forceThisAnimation = KEY_GROW_TO_BOMB;

                    // ignore balls
                    ballPerson.MoveToLayer(KEY.LAYER_BALL_IGNORE_SPECIAL_ITEM);
                    break;
            }

            // Played here once; Update replays it whenever the animator shows another clip.
            if (forceThisAnimation != -1)
                ballPerson.playAnimation(forceThisAnimation);
        }
    }

    /// <summary>
    /// Only in story mode: tells the canvas whether no balls are left in the level.
    /// </summary>
    void UpdateAllBallsData()
    {
        if (StoryMode.StoryInstance != null)
        {
            int ballsLeft = StoryMode.StoryInstance.GetBallsLeftInLevel();
            StoryModeCanvasController.instance.NotifyAllBallsUpdated(ballsLeft == 0);
        }
    }

    //overrides
    public override void Awake(BallPerson _ballPerson)
    {
        // Set before base.Awake so the behaviour still updates while the ball is frozen, which
        // pooled and consumed mushrooms are.
        runUpdateDuringFreeze = true;
        base.Awake(_ballPerson);
        bombAvoid = null;

        if (mushrooms == null)
            mushrooms = new List<BallBehaviourMushroom>();
        mushrooms.Add(this);

        KEY_TRANSFORM = Animator.StringToHash("Transform");
        KEY_DIE = Animator.StringToHash("Die");
        KEY_HIDE = Animator.StringToHash("Hide");
        KEY_BOMB = Animator.StringToHash("Bomb");
        KEY_GROW_TO_BOMB = Animator.StringToHash("GrowToBomb");
        KEY_GROW = Animator.StringToHash("Grow");
        KEY_EXPLODE = Animator.StringToHash("Explode");

        // Written to the field, not the property, so no state side effects or animation run during
        // Awake.
        _state = MushroomBallStates.Idle;
    }

    public override void OnDestroy()
    {
        mushrooms.Remove(this);
    }

    /// <summary>
    /// A mushroom still Idle here becomes Birthing; one already given a state, such as Growing from
    /// CreateMushroom, keeps it.
    /// </summary>
    public override void Start()
    {
        if (bombAvoid == null)
            bombAvoid = GameObject.FindGameObjectsWithTag("MushroomBombAvoid");

        blobCount = ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount;

        if (state == MushroomBallStates.Idle)
            state = MushroomBallStates.Birthing;
    }

    public override bool Update()
    {
        // check to see if we have to repeatedly playanimation
        if (forceThisAnimation != -1 && ballPerson.currentAnimatorClipHashName != forceThisAnimation)
            ballPerson.playAnimation(forceThisAnimation);

        switch (_state)
        {
            case MushroomBallStates.Birthing:
                break;
            case MushroomBallStates.Idle:
                // Horizontal velocity keeps 95% each frame, e.g. x of 10 becomes 9.5, then 9.025;
                // vertical speed is untouched.
                tv = ballPerson.rb.velocity;
                tv.x *= 0.95f;
                tv.z *= 0.95f;
                ballPerson.rb.velocity = tv;

                // A standing mushroom with no blobs left dies.
                if (ballPerson.isStanding() && blobCount == 0)
                    state = MushroomBallStates.Dying;

                break;
            case MushroomBallStates.BeingConsumed:

                if(eatenBy != null)
                {
                    // Moves straight to the eater at up to 50 units per second, ignoring physics.
                    ballPerson.rb.transform.position = Vector3.MoveTowards(ballPerson.rb.transform.position, eatenBy.ballPerson.GetPosition(), 50*Time.deltaTime);

                    // Once the eater reaches ExplodeyBall or later, this mushroom goes back to the
                    // pool.
                    if (eatenBy.state > MushroomBallStates.TransformingIntoExplodeyBall)
                        state = MushroomBallStates.AvailableForRespawn;
                }

                break;
            case MushroomBallStates.Dying:

                tv = ballPerson.rb.velocity;
                tv.x *= 0.95f;
                tv.z *= 0.95f;
                ballPerson.rb.velocity = tv;

                break;
            case MushroomBallStates.TransformingIntoExplodeyBall:

                tv = ballPerson.rb.velocity;
                tv.x *= 0.95f;
                tv.z *= 0.95f;

                // Each avoid object within 15 units on the XZ plane pushes the bomb away, harder
                // when closer.
                for (int j = 0; j < bombAvoid.Length; j++)
                {
                    GameObject ball = bombAvoid[j];

                    if (RugsUtilities.Vector3XZSqrDistance(ballPerson.GetPosition(), ball.transform.position) < 15 * 15)
                    {
                        tv2 = ball.transform.position - ballPerson.GetPosition();
                        tv2.y = 0;

                        float m = tv2.magnitude;
                        tv2.Normalize();
                        m = 15 - m;
                        // tv2 points toward the object, so subtracting pushes away; at distance
                        // 10, m becomes 5 and the push is 10 units along that direction.
                        tv -= tv2 * (m * 2);
                    }
                }

                ballPerson.rb.velocity = tv;
                ballPerson.facingAngle = 0;
                break;
            case MushroomBallStates.ExplodeyBall:
            case MushroomBallStates.Explode:

                // Damping at 65% per frame continues until the ball is on the table, then the body
                // turns kinematic and this block stops running.
                if (!ballPerson.rb.isKinematic)
                {
                    tv = ballPerson.rb.velocity;
                    tv.x *= 0.65f;
                    tv.z *= 0.65f;
                    ballPerson.rb.velocity = tv;

                    if (ballPerson.isOnTable())
                        ballPerson.rb.isKinematic = true;
                }
                ballPerson.facingAngle = 0;

                break;
        }

        return false;
    }

    /// <summary>
    /// Enables or disables the SpriteRenderer on every child, without changing blobCount.
    /// </summary>
    public void SetAllBlobsVisibility(bool val)
    {
        for(int i = 0; i<ballPerson.faceManager.rotateChildrenIn3DSpace.transform.childCount;i++)
            ballPerson.faceManager.rotateChildrenIn3DSpace.transform.GetChild(i).GetComponent<SpriteRenderer>().enabled = val;
    }

    /// <summary>
    /// Spends the last visible blob: e.g. blobCount 2 hides child 1, spawns a loose blob at the
    /// ball and returns true; at 0 it returns false and does nothing.
    /// </summary>
    public bool UseABlob()
    {
        if (blobCount <= 0) return false;

        blobCount--;
        ballPerson.faceManager.rotateChildrenIn3DSpace.transform.GetChild(blobCount).GetComponent<SpriteRenderer>().enabled = false;

        MushroomBlob.CreateMushroomBlob(ballPerson.GetPosition());

        return blobCount > 0;
    }

    public void Consumed(BallBehaviourMushroom _eatenBy)
    {
        // eatenBy is set first because the BeingConsumed update needs it as its target.
        eatenBy = _eatenBy;
        state = MushroomBallStates.BeingConsumed;
    }

    public override bool notifyBallAnimationEvent(int animationID)
    {
        // Each known animation event ID switches state or blob visibility; any other ID is
        // ignored, and the method always returns false.
        if (animationID == 611701373)
        {
            // revert to idle
            state = MushroomBallStates.Idle;
        }
        else if (animationID == 34)
        {
            // kill
            state = MushroomBallStates.AvailableForRespawn;
        }
        else if (animationID == 808)
        {
            // explode
            state = MushroomBallStates.ExplodeyBall;
        }
        else if (animationID == 3103)
        {
            // final explosion
            Vector3 np;
            // Scatters 18 blobs over a sphere of radius 6 around the ball.
            for (int i = 0; i < 18; i++)
            {
                RugsUtilities.DistributeAroundASphere(18, i, ref tv);
                tv *= 6f;
                np = ballPerson.GetPosition() + tv;

                MushroomBlob.CreateMushroomBlob(np);
            }

            // The hole is placed at the ball's XZ position at height 0, with 9 passed as its size.
            tv = ballPerson.GetPosition();
            tv.y = 0f;

            TableManager.instance.MakeHoleHere(tv, 9f);

            SetAllBlobsVisibility(false);

            state = MushroomBallStates.AvailableForRespawn;

        }
        else if (animationID == 5138108)
        {
            // matron enter
            SetAllBlobsVisibility(false);
        }
        else if (animationID == 5608108)
        {
            // matron out
            SetAllBlobsVisibility(true);
        }


        return false;
    }


    public override bool notify8BallActive(BallPerson _ballPerson) => false;


    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        // Reacts only when this mushroom is the first ball of the hit and the other ball is not
        // standing.
        if (_ballPerson == ballPerson && !_ballPerson2.isStanding())
        {
            if (state == MushroomBallStates.ExplodeyBall)
                state = MushroomBallStates.Explode;
            else
            {
                // Both mushrooms must be in Growing, Birthing or Idle: the other is consumed and
                // this one starts turning into a bomb.
                if (_ballPerson2.ballPersonType == BallPerson.BallPersonType.Mushroom && state <= MushroomBallStates.Idle)
                {
                    BallBehaviourMushroom targetMushroom = _ballPerson2.GetBehaviourByType<BallBehaviourMushroom>();

                    if (targetMushroom != null && targetMushroom.state <= MushroomBallStates.Idle)
                    {
                        targetMushroom.Consumed(this);
                        state = MushroomBallStates.TransformingIntoExplodeyBall;
                    }
                }
                else
                {
                    // ball hit
                    ballPerson.PlaySound("MUSHROOM_LOSING_BLOBS", false);
                    
                }
            }

            // Two blobs are spent on every qualifying hit, including the one that sets off the
            // bomb or consumes another mushroom.
            UseABlob();
            UseABlob();
        }

        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        // Returns true here, unlike the other notification handlers in this class.
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
