/*
 * Simulates one spider leg as its own physics ball and draws it as a line whose points 1 and 2 are
 * the knee and the end joined to the black ball, which carries the spider body. Every leg
 * registers in a shared static list that the body reads for its leg count, leg positions and step
 * orders. MoveToPosition starts a timed push toward a target; Update then damps the leg back down
 * onto the table. A leg that falls below the table or is detached leaves the list, stops stepping
 * and curls up.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourGiantSpiderLeg : BallBehaviour
{
    /// <summary>
    /// Shared registry of attached legs; the first leg's Awake creates it, and the body's leg count
    /// comes from it.
    /// </summary>
    public static List<BallBehaviourGiantSpiderLeg> legs = null;

    public bool isAttached = true;

    public RugsPolyLine legLine;
    private BallBehaviourGiantSpider spiderBody;

    private float legTopLength = 4f;
    private float legBottomLength = 4f;
    /// <summary>
    /// Reach allowed before the leg pulls back toward the body; it starts at 4 + 4 = 8.
    /// </summary>
    private float legMaxLength;

    private Vector3 tv;
    private Vector3 tv2;
    private Vector3 kneePosition;
    private Quaternion quart;

    private Vector3 moveTowardsThisPosition;
    /// <summary>
    /// Seconds of active pushing left; while positive, the leg is lifting toward
    /// moveTowardsThisPosition.
    /// </summary>
    private float movementTime = 0f;
    private float movementSpeedH;
    private float movementSpeedV;
    /// <summary>
    /// Set while a step is under way and cleared when the foot lands on the table.
    /// </summary>
    private bool placingFootBackDown = false;

    private ParticleSystem legJuiceParticles;

    public override void Awake(BallPerson _ballPerson)
    {
        if (legs == null)
        {
            legs = new List<BallBehaviourGiantSpiderLeg>();
        }

        isAttached = true;
        legs.Add(this);
        base.Awake(_ballPerson);
        legMaxLength = this.legTopLength + this.legBottomLength;
        this.movementTime = 0f;
        this.placingFootBackDown = false;
    }

    public override void OnDestroy()
    {
        legs.Remove(this);
    }

    public override void Start()
    {
        this.legLine = ballPerson.spriteContainer.GetComponent<RugsPolyLine>();
        this.spiderBody = BallPerson.BlackBall.GetBehaviourByType<BallBehaviourGiantSpider>();
        this.legJuiceParticles = ballPerson.spriteContainer.transform.Find("spiderJuiceParticleSystem").GetComponent<ParticleSystem>();
        // Unparented, so the particles keep the world position they are given each frame,
        // independent of the leg's transform.
        legJuiceParticles.transform.SetParent(null);
    }

    public static void DetatchAllLegs()
    {
        if (legs == null)
        {
            return;
        }
        // Goes backwards because DetatchLeg removes each leg from the list it is walking.
        int i = legs.Count;

        while ((i = i - 1) >= 0)
        {
            legs[i].DetatchLeg(true);
        }
    }

    public void DetatchLeg(bool fromDetatchAll = false)
    {
        // Repeat calls do nothing. Once the leg is removed from legs, the body no longer counts,
        // pairs or steps it.
        if (!isAttached)
        {
            return;
        }

        if (!fromDetatchAll)
        {
            ballPerson.PlaySound("GIANT_SPIDER_LEG_DETATCHED");
        }

        legJuiceParticles.Play();
        isAttached = false;
        legs.Remove(this);
    }

    public override bool Update()
    {
        if (this.movementTime > 0f)
        {
            this.tv = this.moveTowardsThisPosition - ballPerson.GetPosition();
            this.tv.y = 0f;
            // Stop the leg from bobbing too wildly
            float multiplier = 1 - Mathf.Abs(ballPerson.GetY() / 40);

            ballPerson.rb.AddForce(this.tv.normalized * this.movementSpeedH + Vector3.up * this.movementSpeedV * multiplier);
            this.movementTime -= Time.deltaTime;
            this.placingFootBackDown = true;

            ballPerson.DisableCollisionControlUntilLand();
        }
        else if (this.placingFootBackDown)
        {
            // After the push, horizontal velocity loses 20% each frame. On the table, vertical
            // speed is cut to 25% and the step ends; otherwise the leg is pressed down at three
            // times the lift force.
            this.tv = ballPerson.rb.velocity;
            this.tv.x = this.tv.x * 0.8f;
            this.tv.z = this.tv.z * 0.8f;
            if (ballPerson.isOnTable())
            {
                this.tv.y = this.tv.y * 0.25f;
                ballPerson.rb.velocity = this.tv;
                this.placingFootBackDown = false;
                ballPerson.PlaySound("GIANT_SPIDER_LEG_LANDED");
            }
            else
            {
                ballPerson.rb.velocity = this.tv;
                ballPerson.rb.AddForce(Vector3.down * this.movementSpeedV * 3f);
            }
        }

        // Dropping below the table detaches the leg, with its sound and particles.
        if (ballPerson.GetY() < -3f)
        {
            this.DetatchLeg();
        }
        if (this.isAttached)
        {
            // tv is the body's position in the leg sprite's local space; point 2 of the line
            // follows it, and the juice particles sit at that joint.
            this.tv = ballPerson.spriteContainer.transform.InverseTransformPoint(BallPerson.BlackBall.GetPosition());
            this.legLine.MovePointTo(this.tv, 2);
            this.legJuiceParticles.transform.position = ballPerson.spriteContainer.transform.TransformPoint(this.tv);
        }
        else
        {
            // A detached leg is kept out of stepping. Its body end eases 20% per frame toward a
            // point above and behind, and its segments shrink 2% per frame, so it curls up.
            this.movementTime = -200f;
            this.placingFootBackDown = false;
            this.tv = this.legLine.positions[2];
            this.tv = Vector3.Lerp(this.tv, Vector3.up * this.legMaxLength + Vector3.back, 0.2f);
            this.legLine.MovePointTo(this.tv, 2);
            this.legJuiceParticles.transform.position = ballPerson.spriteContainer.transform.TransformPoint(this.tv);
            if (this.legMaxLength > 1.5f)
            {
                this.legMaxLength = this.legMaxLength * 0.98f;
            }
            this.legTopLength *= 0.98f;
            this.legBottomLength *= 0.98f;
        }

        float m = this.tv.magnitude;
        // Example: with reach 8 and distance 12, overstretch is 0.5, so velocity drops by 12% and
        // a force of 100 pulls the leg toward the body.
        if (this.isAttached && m > this.legMaxLength)
        {
            float overstretch = (m - this.legMaxLength) / this.legMaxLength;
            this.tv2 = this.tv * overstretch;
            ballPerson.rb.velocity *= 0.88f;
            ballPerson.rb.AddForce(this.tv.normalized * 200f * overstretch);
            m = this.legTopLength + this.legBottomLength;
        }

        float y = Mathf.Cos((this.tv.sqrMagnitude + this.legTopLength * this.legTopLength + this.legBottomLength * this.legBottomLength) / (2f * m * this.legTopLength));
        // The knee sits above the midpoint at the height of a triangle whose equal sides are the
        // top segment, never below 1. For example, segment 4 and span 6 give sqrt(16 - 9) ≈ 2.65,
        // and a span of 8 or more falls back to 1.
        float kneeHeightSqr = this.legTopLength * this.legTopLength - (this.tv * 0.5f).sqrMagnitude;
        float kneeHeight = 1f;
        if (kneeHeightSqr > 0f)
        {
            kneeHeight = Mathf.Max(1f, Mathf.Sqrt(kneeHeightSqr));
        }
        this.kneePosition = this.tv * 0.5f + Vector3.up * kneeHeight;
        this.legLine.MovePointTo(this.kneePosition, 1);
        return false;
    }

    /// <summary>
    /// Starts a step: Update pushes toward position at speedH horizontally and speedV upward for
    /// duration seconds, then lands the foot.
    /// </summary>
    internal void MoveToPosition(Vector3 position, float duration, float speedH, float speedV)
    {
        ballPerson.DisableCollisionControlUntilLand();
        this.movementTime = duration;
        this.moveTowardsThisPosition = position;
        this.movementSpeedH = speedH;
        this.movementSpeedV = speedV;
        ballPerson.PlaySound("GIANT_SPIDER_LEG_LIFTING");
    }
}
