/*
 * Overlays a spider-web wrap on a ball character and drives how nearby spiders bind it. Each
 * instance joins a shared static list in Awake, and Start hooks the ball's destroy, collision and,
 * for player-controlled balls, cue-fire events. FixedUpdate counts standing spiders in XZ range
 * and grows wrapAmount until the ball goes prone; a prone ball is kept knocked over, and a player
 * ball is pushed toward the nearest hole. Cue shots and fast hits from fallen balls unwrap it, and
 * LateUpdate clamps wrapAmount, scrubs the wrap animation with it and follows the ball body.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rugs;

public class SpiderWrapController : MonoBehaviour {

    public BallPerson ballPerson;

    private Vector3 offset;

    private Material mat;
    private SpriteRenderer sr;
    private float cutOffValue;
    private float wrapAmount;

    private float speed;

    private Animator anim;
    /// <summary>
    /// Animator state hash shared by all instances and computed once; -1 marks it as not yet
    /// computed.
    /// </summary>
    private static int ANIM_SPIDER_WRAP = -1;
    

    /// <summary>
    /// Registry of live wraps: filled in Awake, emptied in OnDestroy and scanned by
    /// GetClosestAvailableVictim.
    /// </summary>
    internal static List<SpiderWrapController> spiderWraps;

    private ParticleSystem ps;

    /// <summary>
    /// Rate per second for each nearby standing spider, scaled by Time.deltaTime, so one spider
    /// takes 5 seconds to go from 0 to 1 (0.2 * 5) and two spiders take 2.5.
    /// </summary>
    private float wrapAmountPerUpdatePerSpider = 0.2f;

    /// <summary>
    /// Amount taken off per unwrap, times smackMultiplier; from a full wrap of 1, two default
    /// removals give 0.48 and then -0.04.
    /// </summary>
    private float wrapAmountWhiteBallFireRemove = 0.52f;

    private bool isProne;

    /// <summary>
    /// Set by SetBallProne and cleared by the next FixedUpdate, so the spider follow request lasts
    /// a single step.
    /// </summary>
    private bool newlyProne;

    /// <summary>
    /// Countdown in seconds that disables the player's aim while positive; RemoveFromWrap sets it
    /// to 1.
    /// </summary>
    private float timeBeforeNextAimActive;

    private Vector3 tv;

    /// <summary>
    /// Compared squared (64) against Vector3XZSqrDistance, so height difference is ignored.
    /// </summary>
    private float minDistanceToWraping = 8f;


    /// <summary>
    /// Starts above the 2-second cooldown in AddToBallWrap so wrapping can begin at once.
    /// </summary>
    public float timeSinceLastProne = 10;

    /// <summary>
    /// Only tracked for player balls; GetClosestAvailableVictim skips wraps whose ball has been off
    /// the table for more than 2 seconds.
    /// </summary>
    private float timeSinceOnFloor;

    /// <summary>
    /// Loads the bright or jungle prefab from Resources and binds the ball; the event hooks are
    /// made in Start, which Unity runs later, so assigning ballPerson after Instantiate is in time.
    /// </summary>
    public static SpiderWrapController AddSpiderOverlayToBall(BallPerson bp, bool bright = true){

        GameObject g;
        if (bright){
            g = (GameObject) Resources.Load("_Prefabs/InsideCave/SpiderWrap");
        } else {
            g = (GameObject) Resources.Load("_Prefabs/InsideCave/SpiderWrapJungle");
        }

        var wrapObject = GameObject.Instantiate(g);
        
        

        var wrap = wrapObject.GetComponent<SpiderWrapController>();
        wrap.ballPerson = bp;
        return wrap;
    }

    void Awake(){

        timeSinceLastProne = 10f;

        ps = GetComponent<ParticleSystem>();
        anim = GetComponent<Animator>();
        // The first instance creates the shared list.
        if (spiderWraps == null){
            spiderWraps = new List<SpiderWrapController>();
        }
        spiderWraps.Add(this);

        if (ANIM_SPIDER_WRAP == -1){
            ANIM_SPIDER_WRAP = Animator.StringToHash ("SpiderWrap");
        }

    }
    
    /// <summary>
    /// Unsubscribes only if the ball reference survives; FixedUpdate and OnBallDestroy null it when
    /// the ball is gone.
    /// </summary>
    void OnDestroy(){
        spiderWraps.Remove(this);

        if (ballPerson != null){
            ballPerson.OnDestroyDelegate -= OnBallDestroy;
            ballPerson.OnDelegateCollisionEnter -= OnBallCollisionEnter;
            if (ballPerson.playerControlled){
                ballPerson.whiteBallController.OnDelegateWhiteBallCueued -= OnWhiteBallFired;
            }
        }
        
        

    }

    // Use this for initialization
    void Start () {

        // Non-white balls get the overlay lowered by 0.66 and slightly shrunk.
        offset = Vector3.back * 0.02f;
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.White){
            transform.localScale = Vector3.one;
        } else {
            offset.y -= 0.66f;
            transform.localScale = Vector3.one * 0.91625434f;
        }
        cutOffValue =1f;
        speed = 0f;
        if (ballPerson.playerControlled){
            ballPerson.whiteBallController.OnDelegateWhiteBallCueued += OnWhiteBallFired;
        }
        ballPerson.OnDestroyDelegate += OnBallDestroy;
        ballPerson.OnDelegateCollisionEnter += OnBallCollisionEnter;
	}
	
	void FixedUpdate () {

        // A missing or disabled ball unhooks the events and destroys this overlay.
        if (ballPerson == null || ballPerson.isActiveAndEnabled == false){
            if (ballPerson != null){
                ballPerson.OnDestroyDelegate -= OnBallDestroy;
                ballPerson.OnDelegateCollisionEnter -= OnBallCollisionEnter;
                if (ballPerson.playerControlled){
                    ballPerson.whiteBallController.OnDelegateWhiteBallCueued -= OnWhiteBallFired;
                }
            }
            ballPerson = null;
            GameObject.Destroy(gameObject);
            return;
        }

        // Takes the one-step prone flag and clears it so it fires only once.
        bool newlyProneToBallUpdate = timeSinceLastProne > 0.01f && newlyProne;
        newlyProne = false;

        float minDistanceToWrapingSqr = minDistanceToWraping * minDistanceToWraping;

        int count = 0;

        for (int i = 0; i < BallBehaviourSpider.GetSpiderCount(); i++){

            var spider = BallBehaviourSpider.GetSpider(i);
            // Every standing spider in range adds one wrap increment, but only while this ball is
            // standing on the table; count includes all of them either way.
            if (spider.ballPerson.isStanding() && (RugsUtilities.Vector3XZSqrDistance(spider.ballPerson.GetPosition(), ballPerson.GetPosition()) <  minDistanceToWrapingSqr))
            {
                if (ballPerson.isOnTable()&& ballPerson.isStanding()){
                    AddToBallWrap();
                }
                count ++;

                // Only the first four nearby spiders are told to follow, and only on the step a
                // player ball has just gone prone.
                if (count < 5 && newlyProneToBallUpdate && ballPerson.playerControlled){
                    spider.followProneBalls = true;
                }
            }
        }


        // Damps a fallen wrapped ball each step: at wrapAmount 0.5 velocity is scaled by 0.8.
        if (!ballPerson.isStanding() && wrapAmount > 0.1f){
            ballPerson.rb.velocity *= (1 - wrapAmount * 0.4f);
        }

        // Keeps a prone ball down by retrying the knock-over whenever it stands.
        if (isProne && ballPerson.isStanding()){
            ballPerson.attemptKnockOver(1f);
        }

        if (count > 0){
            if (ballPerson.playerControlled){

                if (isProne && ballPerson.isOnTable()){
                    var closestHole = BallPerson.GetClosestHole(ballPerson.GetPosition(), 100f);
                    if (closestHole != null){

                        // Horizontal direction to the nearest hole within 100, set to speed 20,
                        // with vertical velocity kept so falling still works.
                        tv = closestHole.transform.position - ballPerson.GetPosition();
                        tv.y = 0;
                        tv.Normalize();

                        tv *= 20;
                        tv.y = ballPerson.rb.velocity.y;

                        ballPerson.rb.velocity = tv;
                    }
                }


            } else if (!isProne && ballPerson.isStanding()){
                // A standing, unwrapped non-player ball near a spider is held still.
                ballPerson.rb.velocity = Vector3.zero;
            }

        } 


        if (ballPerson.playerControlled){

            // With no spider near, the aim lock is cleared at once; otherwise it counts down from
            // the 1 set by RemoveFromWrap.
            if (count == 0){
                timeBeforeNextAimActive = 0f;
            }
            timeBeforeNextAimActive -= Time.deltaTime;
            ballPerson.whiteBallController.disableAim = timeBeforeNextAimActive > 0;

            // Walk speed falls linearly with the wrap: a full wrap halves it.
            ballPerson.whiteBallController.walkSpeedMultiplier = 1 - wrapAmount * 0.5f;

            if (!ballPerson.isOnTable()){
                timeSinceOnFloor += Time.deltaTime;
            } else {
                timeSinceOnFloor = 0f;
            }
        }


        timeSinceLastProne += Time.deltaTime;

        // Being over a hole ends the prone state, releasing HoldRoll and zeroing the wrap.
        if (ballPerson.isOverHole() && isProne){
            EndBallProne();
        }
        
	}

    /// <summary>
    /// Picks the nearest wrap by squared XZ distance, skipping prone non-white balls and balls off
    /// the table for more than 2 seconds; returns null if none is within 100 units (sqrt of 10000).
    /// </summary>
    public static SpiderWrapController GetClosestAvailableVictim(BallPerson bp){

        float minDist = 10000f;
        SpiderWrapController closestAvailableSpider = null;

        for (int i = 0; i < spiderWraps.Count; i++){

            var wrap = spiderWraps[i];

            if (wrap.isProne && wrap.ballPerson.ballPersonType != BallPerson.BallPersonType.White){
                continue;
            }

            if (wrap.timeSinceOnFloor > 2f){
                continue;
            }

            var d = RugsUtilities.Vector3XZSqrDistance(bp.GetPosition(), wrap.ballPerson.GetPosition());

            if (d < minDist){
                minDist = d;
                closestAvailableSpider = wrap;
            }
        }

        return closestAvailableSpider;

    }

    /// <summary>
    /// Holds the roll, knocks the ball over, lets the player aim while rolling and disables horse
    /// riders; EndBallProne undoes each of these.
    /// </summary>
    private void SetBallProne(){

        newlyProne = true;
        isProne = true;

        ballPerson.HoldRoll = true;

        ballPerson.attemptKnockOver(1f);

        if (ballPerson.playerControlled){
            ballPerson.whiteBallController.canAimRolling = true;
        }

        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Horse){
            ballPerson.GetBehaviourByType<BallBehaviourHorse>().disableRiders = true;
        }


    }

    private void EndBallProne(){
        isProne = false;

        ballPerson.HoldRoll = false;
        newlyProne = false;


        wrapAmount = 0f;

        if (ballPerson.playerControlled){
            ballPerson.whiteBallController.canAimRolling = false;
        }

        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Horse){
            ballPerson.GetBehaviourByType<BallBehaviourHorse>().disableRiders = false;
        }

        

    }

    private void AddToBallWrap(){

        // Cooldown: no wrapping within 2 seconds of the last prone time.
        if (timeSinceLastProne < 2f){
            return;
        }

        wrapAmount += wrapAmountPerUpdatePerSpider * Time.deltaTime;

        if (!isProne){
            // Thresholds apply only while not prone: 0.7 plays the scared face, 1 makes the ball
            // prone.
            if (wrapAmount >= 1f){
                SetBallProne();

            } else if (wrapAmount >= 0.7f){
                ballPerson.playFaceAnimation(KEY.Scared, false);
            }

        }

    }

    void OnWhiteBallFired(BallPerson whiteBall, BallPerson target, Vector3 firePower){
        RemoveFromWrap();
    }

    public void RemoveFromWrap(float smackMultiplier = 1){

        if (wrapAmount < 0f) {
            return;
        }

        // Particles and a one-second aim lock happen only for a wrap above 0.1.
        if (wrapAmount > 0.1){
            ps.Play();
            timeBeforeNextAimActive = 1f;
        }

        wrapAmount -= wrapAmountWhiteBallFireRemove * smackMultiplier;

        // Prone ends once the removal takes the wrap to zero or below.
        if (isProne && wrapAmount <= 0){
            EndBallProne();
        }
    }

    void OnBallCollisionEnter(Collision col){

        BallPerson otherBall = BallPersonHelpers.GetBallPersonFromCollision(col);

        if (otherBall == null || otherBall.isStanding()){
            return;
        }

        // Only fallen balls faster than 20 units per second (400 squared) unwrap, and spiders
        // hitting a horse never do.
        if (otherBall.rb.velocity.sqrMagnitude > 400f){
            if (ballPerson.ballPersonType == BallPerson.BallPersonType.Horse && otherBall.ballPersonType == BallPerson.BallPersonType.Spider){
                return;
            }
            RemoveFromWrap();
        }

    }

    void LateUpdate(){
        if (ballPerson == null){
            return;
        }
        // Several spiders can push the wrap past 1, so it is clamped to the animation's 0 to 1
        // normalized time.
        wrapAmount = Mathf.Clamp(wrapAmount, 0f, 1f);
        
        anim.Play (ANIM_SPIDER_WRAP, 0, wrapAmount);

        transform.position = ballPerson.ballBody.transform.position + offset;
        transform.rotation = ballPerson.ballBody.transform.rotation;
    }

    /// <summary>
    /// OnDestroy then sees a null ball and skips unsubscribing.
    /// </summary>
    void OnBallDestroy(BallPerson bp){
        ballPerson = null;
        GameObject.Destroy(gameObject);
    }
}
