/*
 * Drives a ball that stands on stacked bone legs. Bones are shared scene objects tagged "Bone",
 * pooled in the static bonesIdle list, taken out by AddBone and put back by RemoveBone. Each
 * Update frame positions the held bones under the ball and then picks one mode: hopping toward a
 * bone while rolling with no legs, waiting out a stun, playing a kick, or otherwise walking toward
 * a bone, a scare target or the white ball. Holding more than two bones keeps the ball standing
 * and lets it kick player-controlled balls it touches. Hits and falls cost bones through
 * RemoveBonesRow and RemoveAllBones. The static skeletons list tracks live instances, so the last
 * OnDestroy, or Reset, clears the shared pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class BallBehaviourSkeleton : BallBehaviour
{
    private Rigidbody rb;
    private Vector3 velocityStore;
    private float turnDirection;
    private float runSpeed = 17f;
    /// <summary>
    /// Number of leg rows, two bones per row rounded up: 5 bones give ceil(2.5) = 3.
    /// </summary>
    public int rowCount { get { return (int)Mathf.Ceil(currentBonesCount / 2f); } }
    private float runSpeedFluctiationSpeed = 1f;
    private float runSpeedFluctiationAmount = 1f;
    /// <summary>
    /// Scratch vector reused by Update and PlaceLegBones for forces and bone target positions.
    /// </summary>
    private Vector3 tv;
    private Quaternion tq;
    private int smallJumpCount;
    private float jumpTimer;
    private float jumpPhase;
    private float waitForKick;
    private float stunCountDown;
    private bool jumping;
    /// <summary>
    /// GetClosesetBone ignores bones whose world z is above this value.
    /// </summary>
    private float maxBoneZ = 129f;

    private bool destroying;
    /// <summary>
    /// Shared by all skeletons. The first Awake fills it, and it is cleared when the last skeleton
    /// is destroyed or on Reset.
    /// </summary>
    public static GameObject[] gameObjectsWithBonesTag = null;
    private GameObject[] bones;
    /// <summary>
    /// Per-slot blend factor for PlaceLegBones. It is reset to 0 when a bone is added, so the bone
    /// glides into place.
    /// </summary>
    private float[] boneEases;
    public int currentBonesCount = 0;
    /// <summary>
    /// Capacity of bones and boneEases. AddBone stores no bone beyond it.
    /// </summary>
    private int maxBones = 10;
    /// <summary>
    /// Delay between hops toward a bone while rolling. RemoveAllBones raises the current value to
    /// 5, and each hop eases it 25% back toward this 1-second target.
    /// </summary>
    private float targetTimeToWaitBetweenJumps = 1f;
    private float currentTimeToWaitBetweenJumps = 1f;
    /// <summary>
    /// Vertical spacing of stacked bones, also used for the sprite lift in UpdateExtraSpriteOffset.
    /// </summary>
    private const float boneHeight = 4.6f;
    private Transform placeholderBone1;
    private Transform placeholderBone2;
    private Quaternion normalBoneRotation;
    private Quaternion alternateBoneRotation;
    private Quaternion quarternion180Flip;
    private Animator anim;

    private Transform kickAimTarget;

    /// <summary>
    /// Bones not held by any skeleton; these are the candidates GetClosesetBone searches.
    /// </summary>
    public static List<GameObject> bonesIdle;

    private bool wasStanding;

    /// <summary>
    /// True when the bone count is even. It gates kicking and lengthens the pickup cooldown.
    /// </summary>
    private bool evenLegs = false;
    private bool playingKick = false;
    private bool kicked = false;
    private float kickTime = 0f;
    private float kickForce = 4500f;

    /// <summary>
    /// Drop and pickup timers gate AddBone (1 s), touch pickups (6 s) and bone seeking (2–5 s).
    /// </summary>
    private float timeSinceBoneDrop = 0f;
    private float timeSinceBonePickup = 0f;
    private float timeSinceJumpForBones = 0f;

    /// <summary>
    /// Ball just kicked. It is passed to the contact search until the kick ends or a stun starts.
    /// </summary>
    private BallPerson KickCollidedWith = null;
    private BallPerson scareTarget = null;
    /// <summary>
    /// Seconds spent on the current scare target; past 2.5 a new one is chosen.
    /// </summary>
    private float timeWithScareTarget = -10f;
    /// <summary>
    /// Ball in close contact (within two radii), tracked only while holding more than two bones.
    /// </summary>
    private BallPerson currentCollidingBP = null;

    private bool initialBoneCheck = false;

    /// <summary>
    /// Initialises state, registers in the shared skeletons list and subscribes to collisions, then
    /// adopts any child objects tagged Bone as starting legs.
    /// </summary>
    public override void Awake(BallPerson _ballPerson)
    {
        destroying = false;
        timeWithScareTarget = -10f;
        timeSinceBoneDrop = timeSinceBonePickup = 2f;
        bones = new GameObject[maxBones];
        boneEases = new float[maxBones];
        quarternion180Flip = Quaternion.Euler(0, 0, 180);
        base.Awake(_ballPerson);
        anim = ballPerson.animator;
        rb = ballPerson.rb;
        velocityStore = Vector3.zero;
        turnDirection = 1f;
        runSpeed = 17;

        // Only the first skeleton, or the first after a clear, searches the scene; later ones
        // reuse the pool.
        if (gameObjectsWithBonesTag == null || gameObjectsWithBonesTag.Length == 0)
        {
            gameObjectsWithBonesTag = GameObject.FindGameObjectsWithTag("Bone");
            bonesIdle = new List<GameObject>(gameObjectsWithBonesTag);
        }
        if (skeletons == null)
        {
            skeletons = new List<BallBehaviourSkeleton>();
        }
        skeletons.Add(this);
        ballPerson.OnDelegateCollisionEnter += new BallPerson.CollisionDelegate(OnCollisionEnter);

        wasStanding = true;

        placeholderBone1 = ballPerson.transform.Find("BallSprites/BallHead/rotationObjects/skeleton_bone (1)");
        placeholderBone2 = ballPerson.transform.Find("BallSprites/BallHead/rotationObjects/skeleton_bone (2)");

        // The placeholders only mark leg anchor points, so their meshes are hidden.
        MeshRenderer[] _meshrenderers = placeholderBone1.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer _cr in _meshrenderers)
        {
            _cr.enabled = false;
        }
        _meshrenderers = placeholderBone2.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer _cr in _meshrenderers)
        {
            _cr.enabled = false;
        }
        normalBoneRotation = Quaternion.Euler(0, 0, 180);
        alternateBoneRotation = Quaternion.Euler(0, 90, 0);

        evenLegs = true;
        // Walks the children backwards because SetParent(null) removes each bone from the child
        // list during the loop.
        int i = ballPerson.transform.childCount;
        while (--i >= 0)
        {
            Transform child = ballPerson.transform.GetChild(i);
            if (child.gameObject.CompareTag("Bone"))
            {
                // Set above the 1-second AddBone cooldown before each bone, because AddBone zeroes
                // it on success. It is zeroed again after the loop so the normal pickup cooldown
                // starts fresh.
                timeSinceBonePickup = 2f;
                child.SetParent(null);
                child.gameObject.layer = KEY.LAYER_IGNORE_RAYCAST;
                child.gameObject.SetActive(true);
                AddBone(child.gameObject);
            }
        }
        timeSinceBonePickup = 0;
    }

    static public List<BallBehaviourSkeleton> skeletons = null;

    public override bool Update()
    {
        ballPerson.ignoreFocus = true;
        if (!initialBoneCheck)
        {
            initialBoneCheck = true;
        }

        // Runs every frame, whatever the mode, so held bones keep following their anchors.
        PlaceLegBones();

        // Detects the standing/not-standing transition; falling over drops every bone.
        if (wasStanding != ballPerson.isStanding())
        {
            wasStanding = !wasStanding;
            if (!wasStanding)
            {
                RemoveAllBones();
            }
        }


        // A standing skeleton with no legs is forced to topple and roll.
        if (currentBonesCount == 0 && ballPerson.isStanding())
        {
            ballPerson.attemptKnockOver(1f, true);
            ballPerson.HoldRoll = true;
            RemoveScareTarget();
        }

        if (!ballPerson.isStanding() && currentBonesCount == 0)
        {

            GameObject closetsBone = GetClosesetBone();
            if (closetsBone)
            {

                // Hops only when nearly still: a squared speed of 16 means a speed under 4.
                if (ballPerson.rb.velocity.sqrMagnitude < 16)
                {
                    if (timeSinceJumpForBones > currentTimeToWaitBetweenJumps && ballPerson.isOnTable())
                    {
                        // Hop impulse is the unit direction to the bone plus 1 upward, scaled by
                        // 1100. A flat direction (1,0,0) becomes (1100,1100,0).
                        tv = (closetsBone.transform.position - ballPerson.rb.position);
                        tv.Normalize();
                        tv.y = tv.y + 1f;
                        tv *= 1100;
                        ballPerson.rb.AddForce(tv);
                        timeSinceJumpForBones = 0;
                        // Eases the wait toward the target after each hop: starting from 5 it
                        // becomes 4, then 3.25.
                        currentTimeToWaitBetweenJumps = Mathf.Lerp(currentTimeToWaitBetweenJumps, targetTimeToWaitBetweenJumps, .25f);

                        ballPerson.PlaySound("SKELETON_JUMP", false);
                    }
                    // The timer advances only while slow and with a bone available.
                    timeSinceJumpForBones += Time.deltaTime;
                }
            }
        }
        else if (stunCountDown > 0)
        {
            stunCountDown -= Time.deltaTime;
            ballPerson.currentWalkSpeed = 0.1f;
        }
        else if (playingKick)
        {
            ballPerson.currentWalkSpeed = 0.1f;
            // Turns slowly toward the hole during the wind-up.
            if (kickAimTarget != null)
            {
                ballPerson.SetWalkTowards(kickAimTarget, 0.1f, -1f, false);
            }

            kickTime += Time.deltaTime;
            // The hit lands once, 0.33 s into the kick.
            if (kickTime > .33f && !kicked)
            {
                kicked = true;

                if (currentCollidingBP != null)
                {
                    if (kickAimTarget != null)
                    {
                        currentCollidingBP.attemptKnockOver(0f, true);
                        // The force points from the kicked ball toward the hole. Because y is
                        // zeroed after normalising, a target above or below gives a horizontal
                        // push smaller than kickForce.
                        tv = kickAimTarget.transform.position - currentCollidingBP.rb.transform.position;
                        tv.Normalize();
                        tv.y = 0f;
                        tv *= kickForce;
                        currentCollidingBP.rb.AddForce(tv);
                        KickCollidedWith = currentCollidingBP;

                        // Each landed kick costs the skeleton its top bone.
                        RemoveBone();
                        currentCollidingBP = null;
                    }
                    else
                    {
                        currentCollidingBP.attemptKnockOver(0f, true);
                        // Without an aim target, the ball is pushed straight away from the
                        // skeleton.
                        tv = currentCollidingBP.rb.transform.position - ballPerson.GetPosition();
                        tv.Normalize();
                        tv.y = 0f;
                        tv *= kickForce;
                        currentCollidingBP.rb.AddForce(tv);
                        KickCollidedWith = currentCollidingBP;

                        RemoveBone();
                        currentCollidingBP = null;
                    }
                }
            }
            // The kick state ends after one second, and the kicked ball stops being passed to the
            // contact search.
            if (kickTime >= 1f)
            {
                playingKick = false;
                KickCollidedWith = null;
            }
        }
        else
        {
            GameObject closest = null;

            // Bone seeking waits 5 s after a pickup with even legs (2 s with odd legs), and 5 s
            // after any drop.
            if (timeSinceBonePickup > (evenLegs ? 5f : 2f) && timeSinceBoneDrop > 5f)
            {
                // An even-legged skeleton that picked up within the last 25 s looks only 30 units
                // away; otherwise it looks 75.
                closest = GetClosesetBone((evenLegs && timeSinceBonePickup < 25f) ? 30f : 75f);
                if (closest != null)
                {
                    if (!ballPerson.HasDirectLineOfSightTo(closest.transform))
                    {
                        closest = null;
                    }
                }
            }
            if (closest == null && ballPerson.nearestWhiteBall != null)
            {
                // With under three bones, or while the white ball is rolling, the skeleton chases
                // another ball to scare instead of the white ball.
                if (currentBonesCount < 3 || !ballPerson.nearestWhiteBall.isStanding())
                {
                    timeWithScareTarget += Time.deltaTime;
                    if (timeWithScareTarget > 2.5f || scareTarget == null)
                    {
                        FindNewScareTarget(ballPerson.nearestWhiteBall.isStanding());
                    }
                    if (scareTarget != null)
                    {
                        closest = scareTarget.rb.gameObject;
                    }


                    // A non-player target is steered off: its angle toward the skeleton is
                    // mirrored as π minus that angle, then kept away from edges and holes.
                    if (scareTarget != null && !scareTarget.playerControlled)
                    {
                        scareTarget.SetWalkTowards(ballPerson.rb.transform, 25f, 0.1f, false);
                        scareTarget.targetWalkAngle = Mathf.PI - scareTarget.targetWalkAngle;
                        scareTarget.PushWalkDirectionAwayFromEdges(20f, false);
                        scareTarget.PushWalkDirectionAwayFromHoles(15f, false);
                    }
                }
                else
                {
                    // With three or more bones and a standing white ball, it heads straight for
                    // the white ball.
                    RemoveScareTarget();
                    closest = ballPerson.nearestWhiteBall.rb.gameObject;
                }
            }
            else
            {
                RemoveScareTarget();
            }

            if (closest != null)
            {

                ballPerson.SetWalkTowards(closest.transform, 23f, -1f, false);
            }
        }
        timeSinceBoneDrop += Time.deltaTime;
        timeSinceBonePickup += Time.deltaTime;
        // Applied after every mode, so any walk direction set above is steered off edges and
        // holes.
        ballPerson.PushWalkDirectionAwayFromEdges(20f, false);
        ballPerson.PushWalkDirectionAwayFromHoles(15f, false);


        // More than two bones means a full stance: contact with other balls is tracked and
        // standing is held.
        if (currentBonesCount > 2)
        {
            // Closest ball within two radii; the ball just kicked is passed in as well.
            BallPerson closestStanding = BallPerson.GetClosestBall(ballPerson, ballPerson.ballRadius * 2, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count, KickCollidedWith);

            // Contact just ended. If the other ball was left lying down, the skeleton loses a row
            // and is stunned.
            if (currentCollidingBP != null && closestStanding == null)
            {
                if (!currentCollidingBP.isStanding())
                {
                    RemoveBonesRow();
                }
                currentCollidingBP = null;
            }
            if (closestStanding != null && currentCollidingBP == null)
            {
                currentCollidingBP = closestStanding;
                // Only a standing, player-controlled ball triggers a kick.
                if (currentCollidingBP.playerControlled && currentCollidingBP.isStanding())
                {
                    PlayKick();
                }
            }
            ballPerson.holdStanding = true;
        }
        else
        {

            ballPerson.holdStanding = false;
        }

        return false;
    }

    /// <summary>
    /// Releases the old target by zeroing its walk speed, then picks a ball within 80 units. The
    /// old target, and the white ball when it is disallowed, are passed in as well.
    /// </summary>
    private void FindNewScareTarget(bool allowWhiteBall = true)
    {
        timeWithScareTarget = 0f;
        if (scareTarget != null) { scareTarget.currentWalkSpeed = 0; }
        scareTarget = BallPerson.GetClosestBall(ballPerson, 80, BallPerson.BallPersonType.Skeleton, BallPerson.BallPersonType.Count, scareTarget, allowWhiteBall ? null : ballPerson.nearestWhiteBall);
    }

    private void RemoveScareTarget()
    {
        if (scareTarget != null) { scareTarget.currentWalkSpeed = 0; }
        scareTarget = null;
    }

    /// <summary>
    /// Bones 0 and 1 sit on the two placeholder anchors. After that, even indices stack on the
    /// first chain and odd ones on the second, each placed boneHeight up along the previous bone in
    /// its chain.
    /// </summary>
    private void PlaceLegBones()
    {
        GameObject prevBone = placeholderBone1.gameObject;
        GameObject prevBone2 = placeholderBone2.gameObject;

        int evenCounter = 0;
        for (int i = 0; i < currentBonesCount; i++)
        {
            GameObject _b = bones[i];
            if (i == 0)
            {
                tv = placeholderBone1.position;
                tq = placeholderBone1.rotation;

            }
            else if (i == 1)
            {
                tv = placeholderBone2.position;
                tq = placeholderBone2.rotation;
            }
            else if (i % 2 == 0)
            {
                evenCounter++;
                // The offset is divided by the previous bone's scale (when above 1) because
                // TransformPoint applies that scale. At scale 2 the local offset is 2.3, about 4.6
                // in world units.
                tv = prevBone.transform.TransformPoint(Vector3.up * boneHeight / Mathf.Max(1f, prevBone.transform.lossyScale.x));
                // The tilt blend toward the previous bone shrinks up the stack: 0.75 for indices
                // 2–3, 0.375 for 4–5, 0.25 for 6–7.
                tq = Quaternion.Lerp(normalBoneRotation, prevBone.transform.rotation, .75f / (evenCounter));
                prevBone = _b;
            }
            else
            {
                tv = prevBone2.transform.TransformPoint(Vector3.up * boneHeight / Mathf.Max(1f, prevBone2.transform.lossyScale.x));
                tq = Quaternion.Lerp(normalBoneRotation, prevBone2.transform.rotation, .75f / (evenCounter));
                prevBone2 = _b;
            }
            // Rows with an odd evenCounter (indices 2–3 and 6–7) get an extra 90° turn about y, so
            // rows alternate.
            if (evenCounter % 2 == 1)
            {
                tq = (alternateBoneRotation * tq);
            }

            // The ease climbs toward 1 each frame, so a new bone glides in and then tracks its
            // anchor tightly.
            boneEases[i] = Mathf.Lerp(boneEases[i], 1f, Time.deltaTime);
            _b.transform.position = Vector3.Lerp(_b.transform.position, tv, boneEases[i]);
            _b.transform.rotation = Quaternion.Lerp(_b.transform.rotation, tq, boneEases[i]);
        }
    }

    /// <summary>
    /// Starts a kick only with an even bone count and no kick running. It aims at the nearest hole
    /// when one exists; otherwise the previous aim target stays.
    /// </summary>
    private void PlayKick()
    {
        if (evenLegs && !playingKick)
        {
            playingKick = true;
            kickTime = 0f;
            kicked = false;

            GameObject closestHole = BallPerson.GetClosestHole(ballPerson.rb.transform.position);
            if (closestHole != null) { kickAimTarget = closestHole.transform; }


            ballPerson.playAnimation("Kick");
            ballPerson.PlaySound("SKELETON_KICK", false);
        }
    }

    public void AddBone(GameObject bone)
    {
        // Ignores a bone within 1 s of any pickup or drop.
        if (timeSinceBoneDrop < 1f || timeSinceBonePickup < 1f)
        {
            return;
        }
        ballPerson.PlaySound("SKELETON_BONE_COLLECT", false);
        // Only under maxBones is the bone taken from the pool, stored with ease 0, and made
        // kinematic with its collider off so PlaceLegBones moves it. The sound and HoldRoll
        // release happen even when full.
        if (currentBonesCount < maxBones)
        {
            timeSinceBonePickup = 0;
            bonesIdle.Remove(bone);
            bones[currentBonesCount] = bone;
            boneEases[currentBonesCount] = 0;
            currentBonesCount++;
            if (anim != null)
            {
                anim.SetFloat("BoneCount", (float)currentBonesCount);
            }
            bone.GetComponent<Collider>().enabled = false;
            bone.GetComponent<Rigidbody>().isKinematic = true;
        }
        UpdateExtraSpriteOffset();
        ballPerson.HoldRoll = false;
    }

    /// <summary>
    /// Pops the top bone. If it is active, it gets physics back with an upward push and random
    /// spin. The bone is then returned to the pool.
    /// </summary>
    public void RemoveBone()
    {
        if (currentBonesCount <= 0)
        {
            return;
        }
        timeSinceBoneDrop = 0;
        GameObject bone = bones[--currentBonesCount];
        bones[currentBonesCount] = null;
        if (bone != null && bone.activeInHierarchy)
        {
            Rigidbody _boneRB = bone.GetComponent<Rigidbody>();
            _boneRB.isKinematic = false;
            _boneRB.AddForce(Vector3.up * 500f);
            _boneRB.AddTorque(Random.Range(-100f, 100f), Random.Range(-100f, 100f), Random.Range(-100f, 100f));
            bone.GetComponent<Collider>().enabled = true;
        }
        bonesIdle.Add(bone);
        // While destroying, animator and sprite updates are skipped.
        if (!destroying)
        {
            if (currentBonesCount <= 0)
            {
                ballPerson.HoldRoll = true;
            }
            anim.SetFloat("BoneCount", (float)currentBonesCount);
            UpdateExtraSpriteOffset();
        }
    }

    /// <summary>
    /// Recomputes parity and lifts the sprites one boneHeight per full row above the first. (n−1)/2
    /// is integer division, so 5 bones give 2 × 4.6 = 9.2, and 1 or 2 bones give 0.
    /// </summary>
    private void UpdateExtraSpriteOffset()
    {
        evenLegs = currentBonesCount % 2 == 0;
        ballPerson.ExtraSpriteContainerOffsetTarget.y = Mathf.Floor(Mathf.Max(0, currentBonesCount - 1) / 2) * boneHeight;

        if (currentBonesCount > 2)
        {
            ballPerson.rb.gameObject.layer = KEY.LAYER_IGNORE_BALL;
        }
        else
        {
            ballPerson.rb.gameObject.layer = KEY.LAYER_BALL;
        }
    }

    /// <summary>
    /// Stuns for 1.3 s, cancels any kick and drops bones back to an even count.
    /// </summary>
    public void RemoveBonesRow()
    {
        ballPerson.playAnimation("Stun");
        stunCountDown = 1.3f;
        playingKick = false;
        KickCollidedWith = null;
        // With an even count, bonesToGo is n−1 and the inclusive loop from n runs twice; with an
        // odd count it is n and runs once. So 6 bones leave 4, 5 leave 4, and with 0 the single
        // call returns early.
        int bonesToGo = Mathf.Max(0, currentBonesCount - ((1 - currentBonesCount % 2)));
        if (currentBonesCount > 0)
        {
            ballPerson.PlaySound("SKELETON_BONE_REMOVE", false);
        }
        else
        {
            ballPerson.PlaySound("SKELETON_HIT_NO_LOSE_BONES", false);
        }
        for (int i = currentBonesCount; i >= bonesToGo; i--)
        {

            RemoveBone();
        }
    }

    public void RemoveAllBones()
    {
        if (currentBonesCount > 1)
        {
            ballPerson.PlaySound("SKELETON_BONE_REMOVE", false);
        }
        else
        {
            ballPerson.PlaySound("SKELETON_HIT_NO_LOSE_BONES", false);
        }
        if (currentBonesCount == 0)
        {
            return;
        }
        // Makes the next hop toward a bone wait 5 s.
        currentTimeToWaitBetweenJumps = 5;
        // The count is copied because RemoveBone decrements currentBonesCount.
        int count = currentBonesCount;
        while (count-- > 0)
        {
            RemoveBone();
        }
    }

    /// <summary>
    /// Sets destroying first so RemoveBone skips animator work. The last skeleton to go clears the
    /// shared pool, so a later Awake searches the scene again.
    /// </summary>
    public override void OnDestroy()
    {
        destroying = true;
        RemoveAllBones();
        if (skeletons != null)
        {
            skeletons.Remove(this);
            if (skeletons.Count == 0)
            {
                skeletons = null;
                bonesIdle.Clear();
                gameObjectsWithBonesTag = null;
                placeholderBone1 = null;
                placeholderBone2 = null;
            }
        }
    }

    /// <summary>
    /// Clears the shared statics without touching any instance.
    /// </summary>
    public static void Reset()
    {
        if (skeletons != null)
        {
            skeletons = null;
            bonesIdle.Clear();
            gameObjectsWithBonesTag = null;
        }
    }

    /// <summary>
    /// Returns null when full. Otherwise returns the pooled bone nearest the ball within
    /// maxDistance, comparing squared distances and skipping bones beyond maxBoneZ.
    /// </summary>
    private GameObject GetClosesetBone(float maxDistance = 1000f)
    {
        if (currentBonesCount >= maxBones)
        {
            return null; //  skeleton full
        }
        GameObject closest = null;
        float closestDist = maxDistance * maxDistance;

        for (int i = bonesIdle.Count; --i >= 0;)
        {
            GameObject b = bonesIdle[i];
            if (b.transform.position.z > (maxBoneZ))
            {
                continue;
            }
            float dist = Vector3.SqrMagnitude(b.transform.position - ballPerson.rb.transform.position);

            if (closestDist == -1f || dist < closestDist)
            {
                closestDist = dist;
                closest = b;
            }
        }
        return closest;
    }

    /// <summary>
    /// Reacts only when this standing, stance-holding skeleton is struck by a rolling ball at speed
    /// 20 or more (400 squared). It loses a row unless a bone dropped in the last second, and keeps
    /// a tenth of its velocity.
    /// </summary>
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (_ballPerson != ballPerson || !_ballPerson.isStanding() || !_ballPerson.holdStanding || _ballPerson2.isStanding())
        {
            return false;
        }
        if (_ballPerson2.rb.velocity.sqrMagnitude < 400f)
        {
            return false;
        }
        if (timeSinceBoneDrop > 1f)
        {
            RemoveBonesRow();
        }
        ballPerson.rb.velocity *= 0.1f;
        return false;
    }

    public void OnCollisionEnter(Collision collision)
    {

        // Touching a pooled bone collects it when moving under 50 (2500 squared) with no drop in
        // the last 6 s. This is how a rolling skeleton regains legs after its hops.
        if (collision.gameObject.CompareTag("Bone"))
        {
            if (ballPerson.rb.velocity.sqrMagnitude < 2500f && timeSinceBoneDrop > 6f)
            {
                AddBone(collision.gameObject);
            }
        }
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return false;
    }

    public override bool notifyBallHitCushion(BallPerson _ballPerson, GameObject _cushion)
    {
        return false;
    }

    public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
    {
        return false;
    }
    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        return false;
    }
}
