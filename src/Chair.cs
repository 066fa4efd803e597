using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class Chair : MonoBehaviour
{
    static public List<Chair> AllChairs;
    public BallPerson Occupant;
    public Transform Seat;

    private BallBehaviourDiner diner;

    // Used by accessories and collision system to properly deal with physical interactions
    private Animator animator;
    private Rigidbody body;
    public Transform View; // Used when seated to direct the view of the occupant

    // We want to force the hat on during roll so it doesn't fall when the chair gets nudged while filled
    private bool hatWasOnForRoll = false;

    // If the chair is knocked around while empty, and then we try to sit, there's a lot of jank.
    float timeSinceFilled = 2f;

    public float UnseatForceFactor = 10f;

    // Give a little something to kick for some time-based things after the ball ejects.
    public int Health = 2;
    public float MinHitInterval = 0.3f;

    // Have it do work on the way after hits
    public string SwitchToLayerOnHit;
    public Collider[] Bits;

	public string hitNoise = "STREETPARTY_STOOL_HIT";
		
    private float lastHitAt;

    static BallAction.FunctionCall mg;

    void Awake()
    {
        if (AllChairs == null) AllChairs = new List<Chair>();
        AllChairs.Add(this);

        // Runs before animator and body are fetched. The instant path of SitOn uses neither of
        // them.
        if (Occupant != null)
        {
            SitOn(Occupant, true);
        }
        animator = GetComponent<Animator>();
        body = GetComponent<Rigidbody>();
    }

    void OnDestroy()
    {
        AllChairs.Remove(this);
    }

    public void SitOn(BallPerson ball, bool instant = false)
    {
        // Refuses to seat anyone within 2 seconds of the last unseat. timeSinceFilled starts at 2,
        // so the first sit is allowed.
        if (timeSinceFilled < 2f)
        {
            return;
        }


        Occupant = ball;
        if (!instant)
        {
            // Queued actions are dropped before the walk, jump, pin and sit sequence. The state
            // becomes Sitting only when the sequence ends.
            ball.ballActions.Clear();
            ball.ballActions
                .WalkTo(ball, this.transform, 12, 18)
                .CallFunction(ball, bp => { }, 0, true) // Ensures animations have stopped running for the ball
                .JumpTo(ball, Seat.position)
                .PinTo(ball, Seat)
                .PlayAnimation(KEY.Sitting, 0)
                .CallFunction(ball, bp => 
                {
                    ReassureHat();
                    animator.Play("Wobble");
                    ball.ballPersonState = BallPerson.BallPersonState.StateSitting;
                });
        }
        else
        {
            ReassureHat();
            ball.SetPinToTransform(Seat);
            ball.ballPersonState = BallPerson.BallPersonState.StateSitting;
        }
        ball.lookAtThis = View;

        diner = ball.GetBehaviourByType<BallBehaviourDiner>();
        if (diner != null)
        {
            diner.Chair = this;
        }
    }

    private void ReassureHat()
    {
        if (Occupant.hat != null)
        {
            // Stores the hat's own setting so Unseat can restore it.
            hatWasOnForRoll = Occupant.hat.keepOnForRoll;
            Occupant.hat.keepOnForRoll = true;
        }
    }

    void Update()
    {
        timeSinceFilled += Time.deltaTime;
    }

    private void Unseat(Vector3 velocity)
    {
        body.isKinematic = false;
        gameObject.layer = KEY.LAYER_SPECIAL_ITEM;
        Occupant.freeze = false;
        Occupant.RemovePin();
        Occupant.KnockOver();
        // The collision's relative velocity times UnseatForceFactor. For example, 3 units/s at the
        // default 10 gives 30.
        Occupant.rb.velocity = velocity * UnseatForceFactor;
        Occupant.HoldRollForXSeconds(0.2f);

        Occupant.lookAtThis = null;

        if (Occupant.hat != null)
        {
            Occupant.hat.keepOnForRoll = hatWasOnForRoll;
        }

        Occupant = null;
        // Starts the 2 second cooldown that SitOn checks.
        timeSinceFilled = 0f;

        if (diner != null)
        {
            diner.Chair = null;
            diner = null;
        }
    }

    private void BreakApart()
    {
        for (int i = 0; i < Bits.Length; i++)
        {
            Collider col = Bits[i];
            // Each bit gets its own body, frozen against X and Y rotation and on a layer that
            // ignores balls. It is then detached so it outlives the Destroy below.
            Rigidbody rb = col.gameObject.AddComponent<Rigidbody>();
            rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            rb.gameObject.layer = KEY.LAYER_IGNORE_BALL;
            
            col.transform.parent = null;
        }

        Destroy(gameObject);
    }

    void OnCollisionEnter(Collision collision)
    {
        // Any collision later than MinHitInterval resets the timer, even one that involves no
        // ball.
        if (Time.time - lastHitAt < MinHitInterval)
        {
            return;
        }
        lastHitAt = Time.time;
        
        BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(collision);
        // Only a rolling ball that isn't the occupant counts as a hit.
        if (ball != null && ball != Occupant && !ball.isStanding())
        {
            animator.Play("Wobble");

            if (Occupant != null) 
            {
                Unseat(collision.relativeVelocity);
            }
			Rugs.SFXController.Play(hitNoise, ball.audioSource);
            Health -= 1;

            // With the default Health of 2, the second counted hit breaks the chair. Destroy waits
            // until the end of the frame, so the layer switch below still runs.
            if (Health <= 0)
            {
                BreakApart();
            }

            if (SwitchToLayerOnHit != null && SwitchToLayerOnHit.Length > 0)
            {
                gameObject.layer = LayerMask.NameToLayer(SwitchToLayerOnHit);
            }
        }
    }
}
