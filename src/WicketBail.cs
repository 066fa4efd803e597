/*
 * Knocks a bail off two sticky wickets when either one is bumped. The first accepted bump
 * unsubscribes from both wickets and sets the bail wobbling while it is still kinematic. After 1.4
 * seconds physics is switched on and the bail is thrown toward where the white ball is heading.
 * Until the bail reaches the floor layer, or three seconds pass, any ball person it hits is
 * knocked over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class WicketBail : MonoBehaviour
{
    public StickyWicket wicket1;
    public StickyWicket wicket2;

    Rigidbody rb;
    Collider col;

    public RugsElasticEaserFloat Wobbler;

    /// <summary>
    /// This flag is static, so all bails share it: only one bail can react to a bump until the
    /// bumped bail's FixedUpdate clears it.
    /// </summary>
    static bool BailHitThisFrame;
    bool onWicket;

    Vector3 tv;

    bool landedOnFloor;

    Vector3 rotation;

    // Use this for initialization
    void Start()
    {
        rb = GetComponent<Rigidbody>();
        col = GetComponent<Collider>();
        onWicket = true;
        BailHitThisFrame = false;
        wicket1.OnBumpDelegate += Bumped;
        wicket2.OnBumpDelegate += Bumped;
        rotation = transform.eulerAngles;
    }

    void Bumped(StickyWicket wicket)
    {
        if(BailHitThisFrame || !onWicket)
        {
            return;
        }

        onWicket = false;
        BailHitThisFrame = true;
        Wobbler.velocity = 2;
        wicket1.OnBumpDelegate -= Bumped;
        wicket2.OnBumpDelegate -= Bumped;
        StartCoroutine(BumpOffSequence());
    }

    IEnumerator BumpOffSequence()
    {
        CameraManager.instance.AddFocusItem(gameObject);
        yield return new WaitForSeconds(1.4f);

        rb.isKinematic = false;
        col.enabled = true;

        // Aims at the white ball's position plus one second of its current velocity, measured from
        // the bail. The launch velocity is written into tv.
        RugsUtilities.GetForceNeededToArriveAtTarget(ref tv,
            2,
            BallPerson.WhiteBall1.GetPosition() + BallPerson.WhiteBall1.rb.velocity - transform.position,
            Physics.gravity.y);
        rb.velocity = tv;

        // After three seconds the bail counts as landed even without touching the floor, which
        // ends its ability to knock players over.
        yield return new WaitForSeconds(3);
        CameraManager.instance.RemoveFocusItem(gameObject);
        landedOnFloor = true;
    }

    void FixedUpdate()
    {
        // Wobbling only runs in the window after the bump and before physics is switched on.
        if (onWicket || !rb.isKinematic)
        {
            return;
        }

        BailHitThisFrame = false;

        Wobbler.Update();

        rotation.z = Wobbler.current;
        transform.eulerAngles = rotation;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (collision.other.gameObject.layer == KEY.LAYER_FLOOR)
        {
            landedOnFloor = true;
            return;
        }
        
        // Knock-overs happen only while the bail is still in flight.
        if(!landedOnFloor)
        {
            var bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
            if(bp != null)
            {
                bp.HoldRollForXSeconds(2);
                bp.KnockOver();
            }
        }
    }
}
