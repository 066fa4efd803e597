/*
 * Shows hats on hooks and has an arm carry dropped hats back to them. Start finds each hook's hat
 * (the nearest one if none is assigned), records its pose, subscribes to its on/off events and
 * lights hats never worn. The static hatsWaitingForPickup list is a shared queue: NotifyOff adds a
 * hook, while NotifyOn and a finished return remove it. Only the hook at index 0 drives the arm in
 * Update, first steering the hand to the hat and then carrying it home. Awake resets the shared
 * statics, and the first Start that finds MeFirst set schedules the collector-achievement check.
 */
using UnityEngine;
using Rugs;
using System;

public class HatHook : MonoBehaviour
{
    public BallHat myHat;
    static internal bool AllComplete, MeFirst;

    public ArmController armController;
    Vector3 startPosition;
    Quaternion startRotation;

    Vector3 dist;
    /// <summary>
    /// Shared by every hook. Arm work is strictly first come, first served.
    /// </summary>
    static public System.Collections.Generic.List<HatHook> hatsWaitingForPickup = null;
    Vector3 armOffset;
    bool freezeHat = true;
    bool isOff;
    bool inArm;

    public Transform releasedTracker;
    public SpriteRenderer offLight;

    private void Awake()
    {
        MeFirst = true;
        AllComplete = true;
        if (hatsWaitingForPickup == null)
            hatsWaitingForPickup = new System.Collections.Generic.List<HatHook>();
        hatsWaitingForPickup.Clear();
        inArm = false;
    }

    private void Start()
    {

        if (myHat == null)
            myHat = HatManager.GetNearestHatXZ(transform.position);

        // Local position is stored because the hat is snapped back with localPosition on arrival.
        startPosition = myHat.transform.localPosition;
        startRotation = myHat.transform.rotation;
        myHat.NotifyHatOff += NotifyOff;
        myHat.NotifyHatOn += NotifyOn;
        myHat.rb.isKinematic = true;
        freezeHat = true;
        // Never-worn hats count as off. They keep AllComplete false and can't be taken by touching
        // the hook.
        isOff = !GameController.Instance.saveData.HasHatBeenWorn(myHat.HatResourceHash);
        if (isOff)
            AllComplete = false;
        offLight.enabled = isOff;
        if (MeFirst)
        {
            MeFirst = false;
            StartCoroutine(CheckAllHatsAchievement());
        }
    }

    System.Collections.IEnumerator CheckAllHatsAchievement()
    {
        // The one-second delay lets every hook's Start run and clear AllComplete before it is
        // read.
        yield return new WaitForSeconds(1f);
        if (AllComplete)
        {
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.HAT_COLLECTOR);
        }
    }
    private void Update()
    {
        if (myHat == null)
        {
            // A hook whose hat is gone leaves the head of the queue so the next hook can use the
            // arm.
            if (hatsWaitingForPickup.Count > 0 && hatsWaitingForPickup[0] == this)
                hatsWaitingForPickup.Remove(this);
            return;
        }

        // While the hat is frozen, kinematic is set again every frame.
        if (freezeHat)
            myHat.rb.isKinematic = true;
        if (hatsWaitingForPickup.Count > 0 && hatsWaitingForPickup[0] == this)
        {
            
            if ( inArm )
            {
                armController.trackerYOffset = 4;
                myHat.transform.rotation = Quaternion.RotateTowards(myHat.transform.rotation, startRotation, 360 * Time.deltaTime);
                armController.trackThisTransform = transform;
                dist = armController.handTransform.position - transform.position;
                // The hat follows the hand at the offset recorded when it was grabbed.
                myHat.transform.position = armController.handTransform.position - armOffset;
                // 36 is 6 squared, so the hat counts as arrived within 6 units. The arm then moves
                // off to a point 20 up, 3 left and 5 back from the hook.
                if (dist.sqrMagnitude<36)
                {
                    myHat.transform.localPosition = startPosition;
                    myHat.transform.rotation = startRotation;
                    armController.trackThisTransform = releasedTracker;
                    releasedTracker.position = transform.position + Vector3.up*20 + Vector3.left*3 + Vector3.back*5;
                    hatsWaitingForPickup.Remove(this);
                }
            }
            else
            {
                armController.trackerYOffset = 0;
                armController.trackThisTransform = myHat.transform;
                dist = armController.handTransform.position - myHat.transform.position;
                // The hand grabs within 5.5 units (squared 30.25).
                if (dist.sqrMagnitude<5.5f*5.5f)
                {
                    armOffset = dist;
                    inArm = true;
                    myHat.rb.isKinematic = true;
                }
            }

            // dist is reused for the arm's own position. The arm only slides along x, at 40 units
            // per second, when its target is more than 20 units away in x.
            dist = armController.transform.position;
            float fx = Mathf.Abs(dist.x-armController.trackThisTransform.position.x); 
            if (fx>20)
            {
                dist.x = armController.trackThisTransform.position.x;
                armController.transform.position = Vector3.MoveTowards(armController.transform.position, dist, 40*Time.deltaTime);
            }

            
        }
    }

    public void NotifyOff()
    {
        freezeHat = false;
        inArm = false;
        // The Contains check stops repeated off events from queueing a hook twice.
        if (!hatsWaitingForPickup.Contains(this))
            hatsWaitingForPickup.Add(this);
    }
    public void NotifyOn()
    {
        freezeHat = true;
        inArm = false;
        hatsWaitingForPickup.Remove(this);
    }


    private void OnTriggerEnter(Collider other)
    {
        if (isOff || myHat == null)
            return;
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(other);
        if (bp != null)
        {
            // A ball touching the hook loses any other hat it wears and receives this one.
            if (bp.hat != null && bp.hat != myHat)
                bp.hat.RemoveHat();
            myHat.PutHatOnBall(bp,false);
        }
    }
}
