/*
 * Drives one half of a nesting doll through a state machine. The two halves of a set pair up and
 * close together, and a closed doll can hold a smaller doll's pair or a standing ball. All
 * instances share a static registry that they scan to find the nearest free partner of the same
 * set and the nearest capturable target. SetState runs exit actions for the old state and entry
 * actions for the new one, and FixedUpdate runs the per-state behaviour. While closed, the right
 * half leads: it owns the combined collider, pulls its partner onto its position, and carries any
 * captured doll pair or ball. Ball hits, cue shots and timeouts reopen the doll, and a half that
 * falls below the floor goes to the Dead state.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

/// <summary>
/// A half counts as right-sided when its x scale is negative. Pairing needs one right half and one
/// left half of the same set.
/// </summary>
public class RussianDollHalf : MonoBehaviour
{

    /// <summary>
    /// Range for the vertical force of a random hop. SetState also resets the growing self-righting
    /// force to maxHopForce, so targeted hops start at 1200.
    /// </summary>
    float minHopForce = 900;
    float maxHopForce = 1200;
    /// <summary>
    /// Ceiling for the force that grows on each hop. On entering selfRighting the force starts at
    /// 0.65 × 3400 = 2210, then each hop moves it 10% of the remaining gap: 2329, 2436 and so on.
    /// </summary>
    float selfRightingForceMax = 3400;
    /// <summary>
    /// Ceiling for the torque multiplier used on self-righting hops. It resets to 1 and then grows
    /// 1.1, 1.19, and so on toward 2.
    /// </summary>
    float selfRightingRotationMax = 2;
    /// <summary>
    /// Pairing needs equal set values. Capture needs a lower set value. Start picks the child and
    /// ball offsets from set values 0, 1 and 2, and any other value leaves both offsets at zero.
    /// </summary>
    public int set = 0;
    /// <summary>
    /// Worked out once in Awake from the mirrored x scale and never changed afterwards.
    /// </summary>
    bool rightSide;
    /// <summary>
    /// Registry shared by every half. It is created by the first Awake and scanned by both Get...
    /// searches, and each instance removes itself in OnDestroy.
    /// </summary>
    static List<RussianDollHalf> dolls = null;

    /// <summary>
    /// Partner link. JoinToOtherHalf sets it on both halves, and RemoveOtherHalf clears it.
    /// </summary>
    public RussianDollHalf otherHalf;
    /// <summary>
    /// Recomputed every physics step within 1000 units, so it holds a candidate even when the
    /// halves are far apart.
    /// </summary>
    public RussianDollHalf closestPossibleOtherHalf = null;
    /// <summary>
    /// Captured smaller pair, as stored by AddChild. The positioning code reads both childLeft and
    /// childRight, so both must be set together.
    /// </summary>
    public RussianDollHalf childLeft = null;
    public RussianDollHalf childRight = null;
    public BallPerson childBall = null;
    /// <summary>
    /// Offset from this half's position where a captured doll pair is placed; set per set value in
    /// Start.
    /// </summary>
    Vector3 childOffset;
    /// <summary>
    /// Offset where a captured ball is held while the doll is closed.
    /// </summary>
    Vector3 childBallOffset;

    /// <summary>
    /// Reset to 0 by every state change. It gates joining (8 s), the joining timeout (3 s), opening
    /// (4 s) and capture (6 s).
    /// </summary>
    float timeInState;
    /// <summary>
    /// Counts down. The next hop or join check happens once it goes negative.
    /// </summary>
    float timeBeforeNextHop;
    /// <summary>
    /// Set to 1 s by hits and cue shots. While it is positive, the continuous upright torque in
    /// FixedUpdate is skipped.
    /// </summary>
    float disableSelfRightingForXSecond = 0;

    float selfRightingForceCurrent;
    float selfRightingRotationCurrent;

    /// <summary>
    /// Scratch vector shared by FixedUpdate, Hop and OnCollisionEnter. Its value is meaningless
    /// between calls.
    /// </summary>
    Vector3 tv = Vector3.zero;
    Vector3 tv2 = Vector3.zero;

    Rigidbody rb;
    public Collider col;
    /// <summary>
    /// Collider for the closed doll. Only the right half enables it; the halves' own colliders are
    /// turned off while joined.
    /// </summary>
    public Collider combinedCol;

    MeshRenderer meshRenderer;
    BallPerson walkTarget = null;

    /// <summary>
    /// Receives the squared XZ distance from GetClosestAvailablePartner. It stays at the squared
    /// search radius when no partner is found.
    /// </summary>
    float distanceSqToClosestPossibleHalf = 0;

    /// <summary>
    /// Seconds since the half left the child state. OnCollisionEnter will not split a doll until
    /// this passes 1 s.
    /// </summary>
    float timeSinceChild = 0;
    /// <summary>
    /// Set on entering the child state. Once it is set, the right half is made non-kinematic again
    /// after the 1 s delay.
    /// </summary>
    bool setKinematicAsChild = false;

    AudioSource audioSource;

    [HideInInspector]
    public Transform closestInRangeChild = null;
    /// <summary>
    /// Target that hops steer toward. It may be farther away than closestInRangeChild.
    /// </summary>
    public Transform closestPossibleChild = null;
    int whiteBallShotCount;

    RussianDollState dollState;

    /// <summary>
    /// Declaration order matters: OnCollisionEnter treats any state from together onward (together,
    /// controlledByOtherHalf, child, splittingToCatchBall, Dead) as closed.
    /// </summary>
    enum RussianDollState
    {
        splitByShot,
        selfRighting,
        hoppingRandom,
        hoppingToTarget,
        joiningToOther,
        joiningToOtherToTrapChild,
        togetherEmpty,
        together,
        controlledByOtherHalf,
        child,
        splittingToCatchBall,
        Dead
    }

    /// <summary>
    /// Ignores repeated requests for the current state. The new state is stored before the entry
    /// actions run, so recursive calls made through RemoveOtherHalf see the new state and stop at
    /// the early return.
    /// </summary>
    void SetState(RussianDollState _dollState)
    {
        if (dollState == _dollState)
        {
            return;
        }

        switch (dollState)
        {
            // Leaving the closed state restores this half's own collider. It also releases
            // captured contents, except when the doll is itself being nested, so inner dolls stay
            // packed.
            case RussianDollState.together:
                col.enabled = true;
                combinedCol.enabled = false;
                if (_dollState != RussianDollState.child)
                {
                    RemoveChild();
                }
                break;
            case RussianDollState.child:
                // Starts the 1 s grace period during which collisions do not split the doll.
                timeSinceChild = 0;
                break;
            default:
                break;
        }

        // Every transition restarts the hop force at 1200 and the self-righting torque multiplier
        // at 1.
        selfRightingForceCurrent = maxHopForce;
        selfRightingRotationCurrent = 1F;
        dollState = _dollState;

        switch (dollState)
        {
            case RussianDollState.selfRighting:
                // Detaches the partner, which also sends the partner into selfRighting.
                RemoveOtherHalf();
                rb.isKinematic = false;
                col.enabled = true;
                combinedCol.enabled = false;
                selfRightingForceCurrent = selfRightingForceMax * 0.65F;
                break;
            case RussianDollState.splitByShot:
                RemoveOtherHalf();
                // This half passes straight into selfRighting, so splitByShot is never a resting
                // state. The second RemoveOtherHalf inside that call finds no partner and does
                // nothing.
                SetState(RussianDollState.selfRighting);
                break;
            case RussianDollState.child:
                // A nested pair hides its own contents and becomes kinematic so the enclosing doll
                // can place it by position.
                setKinematicAsChild = true;
                timeSinceChild = 0;
                col.enabled = false;
                combinedCol.enabled = false;
                if (childRight != null)
                {
                    childRight.meshRenderer.enabled = false;
                }
                if (childLeft != null)
                {
                    childLeft.meshRenderer.enabled = false;
                }
                rb.isKinematic = true;
                break;
            case RussianDollState.together:
                // The right half holds the combined collider and the contents, and makes the left
                // half kinematic so the left half follows its position.
                if (rightSide)
                {
                    col.enabled = false;
                    combinedCol.enabled = true;
                    otherHalf.rb.isKinematic = true;

                    if (childBall != null)
                    {
                        AddBallAsChild(childBall);
                        childBall.pinToTransformOffset = childOffset;
                    }

                    if (childRight != null)
                    {
                        childRight.meshRenderer.enabled = false;
                    }
                    if (childLeft != null)
                    {
                        childLeft.meshRenderer.enabled = false;
                    }

                    // Unlocks the achievement when three levels are nested: this doll holds a pair
                    // whose right half holds a pair containing the player's ball.
                    if (childRight != null && childRight.childRight != null
                        && childRight.childRight.childBall != null
                        && childRight.childRight.childBall.playerControlled)
                    {
                        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.RUSSIAN_DOLL);
                    }

                }
                else
                {
                    // The left half becomes a passive shell. It passes its ball to the right half
                    // only if that half holds neither a ball nor a doll pair.
                    col.enabled = false;
                    combinedCol.enabled = false;
                    rb.isKinematic = true;

                    if (childBall != null && otherHalf.childBall == null)
                    {
                        if(otherHalf.childLeft == null)
                        {
                            otherHalf.AddBallAsChild(childBall);
                            childBall = null;
                        }
                    }

                }

                break;
            case RussianDollState.Dead:
                RemoveOtherHalf();
                RemoveChild();
                _dollState = RussianDollState.Dead;
                break;
            default:
                break;
        }

        timeInState = 0;
    }

    /// <summary>
    /// Every Awake registers its half before any Start runs, so the partner search in Start sees
    /// all halves in the scene.
    /// </summary>
    void Awake()
    {
        rightSide = transform.localScale.x < 0;
        meshRenderer = GetComponentInChildren<MeshRenderer>();
        dollState = RussianDollState.hoppingRandom;
        // The list is created once for all instances.
        if (dolls == null)
        {
            dolls = new List<RussianDollHalf>();
        }
        dolls.Add(this);
        rb = GetComponent<Rigidbody>();
        // The halves start apart, so only their own colliders are active.
        combinedCol.enabled = false;
    }

    void Start()
    {

        // Offsets differ per set because each doll size holds its contents at a different height.
        switch (set)
        {
            case 0:
                childOffset = Vector3.up * 3.3F;
                childBallOffset = Vector3.up * 2.2F + Vector3.back;
                break;
            case 1:
                childOffset = Vector3.up * -0.3F;
                childBallOffset = Vector3.up * 2.5F + Vector3.back;
                break;
            case 2:
                childOffset = Vector3.forward * 2 + Vector3.up * 0.1F;
                childBallOffset = Vector3.up * 3.0F + Vector3.back;
                break;
        }



        walkTarget = BallPerson.WhiteBall1;

        audioSource = GetComponent<AudioSource>();

        // A ball placed inside the doll in the scene starts hidden and cannot be targeted while
        // aiming.
        if (childBall != null)
        {
            childBall.sphere.gameObject.layer = KEY.LAYER_FLOOR_ONLY;
            childBall.playAnimation(KEY.Hide);
            childBall.ignoreWhenAiming = true;
        }

        if (childLeft != null)
        {
            if (!rightSide)
            {
                // Only logs the misplacement. Setup continues with whatever is assigned.
                Debug.Log("YOU HAVE SETUP CHILDREN IN THE LEFT HAND SIDE. SWAP IT TO THE RIGHT " + name);
            }

            // Pre-nested dolls pair with the nearest free opposite half of their set, searching
            // within 1000 units.
            closestPossibleOtherHalf = GetClosestAvailablePartner(ref distanceSqToClosestPossibleHalf, 1000F);

            if (closestPossibleOtherHalf != null)
            {
                {
                    RussianDollHalf newLeft = this;
                    if (!rightSide)
                    {
                        newLeft = closestPossibleOtherHalf;
                        closestPossibleOtherHalf = this;
                    }
                    // The child state can already be set here if an enclosing doll's Start ran
                    // first and nested this pair. In that case both halves stay nested instead of
                    // closing on their own.
                    if (dollState == RussianDollState.child)
                    {
                        JoinToOtherHalf(closestPossibleOtherHalf, null, false);

                        newLeft.SetState(RussianDollState.child);
                        closestPossibleOtherHalf.SetState(RussianDollState.child);
                    }
                    else
                    {
                        // A non-instant join followed by forced together states runs the together
                        // entry actions for both halves without the alignment phase.
                        JoinToOtherHalf(closestPossibleOtherHalf, null, false);

                        newLeft.SetState(RussianDollState.together);
                        closestPossibleOtherHalf.SetState(RussianDollState.together);
                    }
                    // Packs the assigned inner pair. This needs childRight to be set as well.
                    childLeft.SetState(RussianDollState.child);
                    childRight.SetState(RussianDollState.child);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Pins a newly captured ball with an automatic offset. The joining state then eases that
    /// offset toward childBallOffset.
    /// </summary>
    void AddBallAsChildBegin(BallPerson bp)
    {
        childBall = bp;
        childBall.SetPinToTransformAutoOffset(transform);
        childBall.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
        childBall.ignoreWhenAiming = true;
    }

    /// <summary>
    /// For the player's ball it subscribes to the cue event, so a shot taken from inside opens the
    /// doll. RemoveChild unsubscribes it.
    /// </summary>
    void AddBallAsChild(BallPerson bp)
    {
        if (bp.playerControlled)
        {
            bp.whiteBallController.OnDelegateWhiteBallCueued += NotifyWhiteBallCued;
            bp.whiteBallController.canAimRolling = true;
            bp.forceIsOnTableTrue = true;
        }
        childBall = bp;
        childBall.playAnimation(KEY.Hide);
        childBall.animator.SetFloat("Speed", 0);

        childBall.ignoreWhenAiming = true;

    }

    private void OnDestroy()
    {
        dolls.Remove(this);
    }

    /// <summary>
    /// Repeats the closed-doll positioning after the frame's other updates, so rendered poses
    /// match. The right half snaps its partner to its own position.
    /// </summary>
    void LateUpdate()
    {
        if (dollState == RussianDollState.together && rightSide)
        {
            otherHalf.transform.position = transform.position;

            // The old rotation is saved so both halves blend toward each other's previous value.
            // For example, 0° and 40° both end at 20°.
            Quaternion tempRot = rb.rotation;
            rb.rotation = Quaternion.Lerp(rb.rotation, otherHalf.rb.rotation, 0.5F);
            otherHalf.rb.rotation = Quaternion.Lerp(otherHalf.rb.rotation, tempRot, 0.5F);

            if (childLeft != null)
            {
                Transform childRightTrans = childRight.transform;
                Vector3 targetPos = transform.position + childOffset;
                childLeft.transform.position = targetPos;
                childRightTrans.position = targetPos;

                Transform childRightTrans2 = childRight.transform;
                Quaternion targetRot = transform.rotation;
                childLeft.transform.rotation = targetRot;
                childRightTrans2.rotation = targetRot;

                // If either nested half has left the child state, for example after being knocked,
                // the enclosing doll opens.
                if (childLeft.dollState != RussianDollState.child ||
                    childRight.dollState != RussianDollState.child)
                {
                    SetState(RussianDollState.splitByShot);
                }
            }

            if (childBall != null)
            {
                childBall.rb.transform.position = transform.position + childBallOffset;
                childBall.MakeBallStand(true);
                childBall.playAnimation(KEY.Hide);
                childBall.freeze = true;
                childBall.animator.SetFloat("Speed", 0.0F);
            }
        }
    }

    /// <summary>
    /// Physics-step state machine. Timers advance at the end, after the state logic.
    /// </summary>
    void FixedUpdate()
    {
        if (dollState == RussianDollState.Dead)
        {
            // dead.
            return;
        }

        // An up-vector y below 0.7 means a tilt of more than about 45°. This only forces
        // selfRighting for an unpaired half.
        if (transform.up.y < 0.7F)
        {
            if (otherHalf == null)
            {
                SetState(RussianDollState.selfRighting);
            }
        }

        closestPossibleOtherHalf = GetClosestAvailablePartner(ref distanceSqToClosestPossibleHalf, 1000);
        // The in-range radius scales with the doll: |x scale| 1 gives 17 units, and 2 gives 34.
        closestInRangeChild = GetClosestAvailableChild(17 * Mathf.Abs(transform.localScale.x));
        // A right half adopts the target its candidate partner picked, so both halves steer toward
        // the same child.
        if (rightSide && closestPossibleOtherHalf != null && closestPossibleOtherHalf.closestPossibleChild != null)
        {
            closestPossibleChild = closestPossibleOtherHalf.closestPossibleChild;
        }
        else if (closestInRangeChild == null)
        {
            closestPossibleChild = GetClosestAvailableChild(40F);
        }
        else
        {
            closestPossibleChild = closestInRangeChild;
        }

        if (disableSelfRightingForXSecond <= 0F)
        {
            // Torque that rolls the half back upright. An euler z of 350 gives DeltaAngle(0, −350)
            // = +10, which is scaled by 8 × |x scale|.
            tv = -transform.eulerAngles;
            tv.x = 0F;
            tv.y = 0F;
            tv.z = Mathf.DeltaAngle(0F, tv.z);
            rb.AddRelativeTorque(tv * 8 * Mathf.Abs(transform.localScale.x));
        }
        else
        {
            disableSelfRightingForXSecond -= Time.deltaTime;
        }

        switch (dollState)
        {
            case RussianDollState.selfRighting:

                // Keeps hopping while tilted. Once upright, it waits 2 s and starts hopping
                // randomly.
                if (timeBeforeNextHop < 0F)
                {
                    if (transform.up.y < 0.7F)
                    {
                        Hop();
                        break;
                    }
                    timeBeforeNextHop = 2F;
                    SetState(RussianDollState.hoppingRandom);
                }
                break;

            case RussianDollState.hoppingRandom:

                if (timeBeforeNextHop < 0F)
                {
                    // Joins only after more than 8 s in this state, with a partner within 15 units
                    // (225 = 15²) and nothing to capture.
                    if (closestPossibleOtherHalf != null &&
                        distanceSqToClosestPossibleHalf < 225F &&
                        timeInState > 8 &&
                        closestPossibleChild == null)
                    {
                        {
                            // Only the right half starts the join. The left half just skips
                            // hopping this step.
                            if (rightSide)
                            {
                                SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_JOINING", audioSource);
                                JoinToOtherHalf(closestPossibleOtherHalf, null, false);
                            }
                        }

                        break;
                    }
                    else
                    {
                        Hop();
                    }
                }
                break;

            case RussianDollState.joiningToOther:

                if (otherHalf == null)
                {
                    SetState(RussianDollState.hoppingRandom);
                    return;
                }

                // Builds (−dz, 0, dx): the separation turned a quarter turn in XZ. For example,
                // (1, 0, 0) becomes (0, 0, 1).
                tv = transform.position - otherHalf.transform.position;
                tv.y = tv.z;
                tv.z = tv.x;
                tv.x = -tv.y;
                tv.y = 0F;
                tv.Normalize();

                // The left half's separation is reversed, so negating it here gives both halves
                // the same facing.
                if (!rightSide)
                {
                    tv = -tv;
                }

                // Turns at most 360 degrees per second toward that facing.
                rb.rotation = Quaternion.RotateTowards(rb.rotation, Quaternion.LookRotation(tv), 360F * Time.deltaTime);

                if (childLeft != null)
                {

                    Transform left = childLeft.transform;
                    // Eases a carried pair halfway to its slot on each step.
                    Vector3 pos = Vector3.Lerp(childRight.transform.position, transform.position + childOffset, 0.5F);
                    childRight.transform.position = pos;
                    left.position = pos;

                    Transform right = childRight.transform;
                    Quaternion q = Quaternion.Lerp(childRight.transform.rotation, Quaternion.LookRotation(tv), 0.1F);
                    childLeft.transform.rotation = q;
                    right.rotation = q;
                }

                if (childBall != null)
                {
                    childBall.pinToTransformOffset = Vector3.Lerp(childBall.pinToTransformOffset, childBallOffset, 0.1F);
                    childBall.freeze = true;
                }

                // Once the facings are within 10°, it pulls with force 300 and snaps shut when the
                // squared XZ gap is below 2, about 1.41 units.
                if (Quaternion.Angle(rb.rotation, otherHalf.rb.rotation) < 10F)
                {
                    tv = otherHalf.transform.position - transform.position;
                    tv.y = 0F;
                    if (tv.sqrMagnitude < 2F)
                    {
                        rb.velocity = otherHalf.rb.velocity = Vector3.zero;
                        otherHalf.transform.position = transform.position;
                        otherHalf.SetState(RussianDollState.together);
                        SetState(RussianDollState.together);
                        SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_CLOSED", audioSource);
                    }
                    else
                    {
                        tv.Normalize();
                        rb.AddForce(tv * 300F);
                    }

                }
                // After 3 s the right half gives up. Setting together directly makes SetState run
                // that state's exit logic, releasing contents, before it splits.
                if (rightSide && timeInState > 3)
                {
                    dollState = RussianDollState.together;
                    SetState(RussianDollState.splitByShot);
                }
                break;

            case RussianDollState.together:
                // Same positioning as LateUpdate. It also keeps a held player ball aimable while
                // on the table.
                if (rightSide)
                {
                    otherHalf.transform.position = transform.position;
                    Quaternion tempRot2 = rb.rotation;
                    rb.rotation = Quaternion.Lerp(rb.rotation, otherHalf.rb.rotation, 0.5F);
                    otherHalf.rb.rotation = Quaternion.Lerp(otherHalf.rb.rotation, tempRot2, 0.5F);

                    if (childLeft != null)
                    {
                        Transform childRightTrans = childRight.transform;
                        Vector3 targetPos = transform.position + childOffset;
                        childLeft.transform.position = targetPos;
                        childRightTrans.position = targetPos;

                        Transform childRightTrans2 = childRight.transform;
                        Quaternion targetRot = transform.rotation;
                        childLeft.transform.rotation = targetRot;
                        childRightTrans2.rotation = targetRot;

                        if (childLeft.dollState != RussianDollState.child ||
                    childRight.dollState != RussianDollState.child)
                        {
                            SetState(RussianDollState.splitByShot);
                        }
                    }

                    if (childBall != null)
                    {
                        childBall.rb.transform.position = transform.position + childBallOffset;
                        childBall.MakeBallStand(true);
                        childBall.playAnimation(KEY.Hide);
                        childBall.freeze = true;
                        childBall.animator.SetFloat("Speed", 0.0F);
                        if (childBall.playerControlled)
                        {
                            childBall.whiteBallController.canAimRolling = true;
                            childBall.forceIsOnTableTrue = true;
                        }

                    }
                    // After 4 s closed with nothing inside and a target nearby, the doll opens to
                    // go and capture it.
                    if (timeInState > 4F)
                    {
                        if (closestPossibleChild != null)
                        {
                            if (childLeft == null)
                            {
                                if (childBall == null)
                                {
                                    RemoveOtherHalf();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Contents belong on the right half, so a left half holding a pair opens the
                    // doll.
                    if (childLeft != null)
                    {
                        SetState(RussianDollState.splitByShot);
                    }

                    if (childBall != null && otherHalf.childBall == null)
                    {
                        if (otherHalf.childLeft == null)
                        {
                            otherHalf.AddBallAsChild(childBall);
                            childBall = null;
                        }
                    }
                }
                break;
            case RussianDollState.child:
                // Held at 0 while nested. The 1 s kinematic release and the collision grace only
                // count once the half leaves the child state.
                timeSinceChild = 0;
                if (rightSide)
                {
                    if (childLeft != null)
                    {
                        // A nested right half carries its own inner pair by rigidbody position. If
                        // that pair leaves the child state, it is released.
                        childRight.rb.position = rb.position + childOffset;
                        childLeft.rb.position = rb.position + childOffset;

                        childRight.rb.rotation = rb.rotation;
                        childLeft.rb.rotation = rb.rotation;

                        if (childLeft.dollState != RussianDollState.child ||
                        childRight.dollState != RussianDollState.child)
                        {
                            RemoveChild();
                        }
                    }

                    if (childBall != null)
                    {
                        childBall.rb.transform.position = transform.position + childBallOffset;
                        childBall.MakeBallStand(true);
                        childBall.playAnimation(KEY.Hide);
                        childBall.freeze = true;
                        childBall.animator.SetFloat("Speed", 0.0F);

                    }
                }
                break;

            default:
                break;
        }

        //floor check
        if (transform.position.y < -10)
        {
            SetState(RussianDollState.Dead);
        }

        //tiny time delay before using kinematics. just makes it kind of skip a little.
        if (setKinematicAsChild && timeSinceChild > 1.0F)
        {
            if (rightSide)
            {
                setKinematicAsChild = false;
                rb.isKinematic = false;
            }
        }

        timeSinceChild += Time.deltaTime;
        // Drops below zero to trigger the next hop or join check.
        timeBeforeNextHop -= Time.deltaTime;
        timeInState += Time.deltaTime;
    }

    /// <summary>
    /// Links both halves symmetrically, first dropping a different existing partner. Instant
    /// joining passes through joiningToOther so the together entry actions run. Otherwise
    /// FixedUpdate finishes the alignment.
    /// </summary>
    void JoinToOtherHalf(RussianDollHalf _otherHalf, Transform _child = null, bool instant = false)
    {
        if (otherHalf != null && otherHalf != _otherHalf)
        {
            RemoveOtherHalf();
        }
        otherHalf = _otherHalf;
        _otherHalf.otherHalf = this;
        if (instant)
        {
            otherHalf.SetState(RussianDollState.joiningToOther);
            SetState(RussianDollState.joiningToOther);
            otherHalf.SetState(RussianDollState.together);
            SetState(RussianDollState.together);
        }
        else
        {
            otherHalf.SetState(RussianDollState.joiningToOther);
            SetState(RussianDollState.joiningToOther);
        }

        // Whichever half is on the right gets the combined collider. Collisions between the pair's
        // colliders are then ignored so the halves can overlap.
        if (rightSide)
        {
            col.enabled = false;
            combinedCol.enabled = true;
        }
        else
        {

            otherHalf.col.enabled = false;
            otherHalf.combinedCol.enabled = true;
        }
        Physics.IgnoreCollision(otherHalf.col, combinedCol);
        Physics.IgnoreCollision(col, otherHalf.combinedCol);
        Physics.IgnoreCollision(col, otherHalf.col);

        // An optional capture target. A Sphere-tagged transform is a ball, which is taken only if
        // not frozen. Anything else is read as a doll half. Either way the right half of the pair
        // stores it.
        if (_child != null)
        {
            if (_child.CompareTag("Sphere"))
            {
                childBall = _child.parent.GetComponent<BallPerson>();
                if (childBall != null && !childBall.freeze)
                {

                    if (rightSide)
                    {
                        AddBallAsChildBegin(childBall);
                    }
                    else
                    {
                        otherHalf.AddBallAsChildBegin(childBall);
                    }
                }
            }
            else
            {
                if (rightSide)
                {
                    AddChild(_child.GetComponent<RussianDollHalf>());
                }
                else
                {
                    otherHalf.AddChild(_child.GetComponent<RussianDollHalf>());
                }
            }
        }
    }

    /// <summary>
    /// Rejects a null target, an unpaired half or one already nested. Otherwise it stores both
    /// halves of the target pair by side and nests them.
    /// </summary>
    void AddChild(RussianDollHalf _child1)
    {
        if (_child1 == null)
        {
            return;
        }
        if (_child1.otherHalf == null)
        {
            return;
        }

        if (_child1.dollState == RussianDollState.child)
        {
            return;
        }

        if (_child1.rightSide)
        {
            childRight = _child1;
            childLeft = childRight.otherHalf;
        }
        else
        {
            childLeft = _child1;
            childRight = childLeft.otherHalf;
        }
        childRight.SetState(RussianDollState.child);
        childLeft.SetState(RussianDollState.child);

        return;
    }

    /// <summary>
    /// Restores the right half's own collider and re-enables collisions within the pair. The
    /// partner's switch to selfRighting calls back and puts this half into selfRighting too, and
    /// the early return in SetState ends the recursion.
    /// </summary>
    void RemoveOtherHalf()
    {
        if (otherHalf != null)
        {
            if (rightSide)
            {
                col.enabled = true;
                combinedCol.enabled = false;
            }
            else
            {

                otherHalf.col.enabled = true;
                otherHalf.combinedCol.enabled = false;
            }
            rb.isKinematic = false;

            Physics.IgnoreCollision(col, otherHalf.col, false);
            otherHalf.SetState(RussianDollState.selfRighting);
            otherHalf = null;

            if (childBall != null)
            {
                RemoveChild();
            }
        }
    }

    /// <summary>
    /// Releases a captured pair as a standalone closed doll using an instant join. A captured ball
    /// is unpinned, knocked over, made to roll and pushed up with force 1000.
    /// </summary>
    void RemoveChild()
    {
        if (childLeft != null)
        {
            childLeft.meshRenderer.enabled = true;
            childRight.meshRenderer.enabled = true;
            childLeft.JoinToOtherHalf(childRight, null, true);
            childLeft = null;
            childRight = null;
        }
        if (childBall != null)
        {
            childBall.freeze = false;
            childBall.MoveToLayer(KEY.LAYER_BALL);
            childBall.RemovePin();
            childBall.ignoreWhenAiming = false;
            childBall.attemptKnockOver(1, true);
            childBall.playAnimation(KEY.Roll);
            childBall.rb.AddForce(Vector3.up * 1000);

            if (childBall.playerControlled)
            {
                childBall.whiteBallController.canAimRolling = false;
                childBall.forceIsOnTableTrue = false;
                childBall.whiteBallController.OnDelegateWhiteBallCueued -= NotifyWhiteBallCued;
            }
            childBall = null;
        }
    }

    /// <summary>
    /// Linear scan for a free opposite half of the same set that is not dead, measured by XZ
    /// distance. With no match it returns null and closestDisSq stays at maxDistance², for example
    /// 1,000,000.
    /// </summary>
    RussianDollHalf GetClosestAvailablePartner(ref float closestDisSq, float maxDistance = 1000F)
    {
        closestDisSq = maxDistance * maxDistance;
        RussianDollHalf rd = null;
        for (int i = 0; i < dolls.Count; i++)
        {
            RussianDollHalf rd2 = dolls[i];
            if (rd2 == this || rd2.set != set || rd2.rightSide == rightSide || rd2.otherHalf != null ||
                rd2.dollState == RussianDollState.Dead)
            {
                continue;
            }

            float sqrDist = RugsUtilities.Vector3XZSqrDistance(transform.position, rd2.transform.position);

            if (sqrDist < closestDisSq)
            {
                closestDisSq = sqrDist;
                rd = rd2;
            }
        }
        return rd;
    }

    /// <summary>
    /// Candidates are right halves of closed dolls with a lower set value. After the scan, a
    /// standing, unfrozen ball found within the best doll distance, or within maxDistance if no
    /// doll matched, replaces the doll as the target.
    /// </summary>
    Transform GetClosestAvailableChild(float maxDistance = 50F)
    {
        float closestDisSq = maxDistance * maxDistance;
        Transform child = null;
        RussianDollHalf foundRD = null;
        for (int i = 0; i < dolls.Count; i++)
        {
            RussianDollHalf rd2 = dolls[i];
            if (rd2 == this || rd2.set >= set || rd2.dollState != RussianDollState.together || !rd2.rightSide)
            {
                continue;
            }

            float sqrDist = RugsUtilities.Vector3XZSqrDistance(transform.position, rd2.transform.position);

            if (sqrDist < closestDisSq)
            {
                closestDisSq = sqrDist;
                child = rd2.transform;
                foundRD = rd2;
            }
        }
        BallPerson ball = BallPerson.GetClosestNonFrozenBall(transform.position, Mathf.Sqrt(closestDisSq));
        if (ball != null && ball.isStanding() && !ball.freeze)
        {
            child = ball.rb.transform;
        }
        return child;
    }

    private void OnCollisionEnter(Collision col)
    {

        // A hit from a ball person that is not standing stops the upright torque for 1 s. It opens
        // a closed doll only after the 1 s grace since leaving the child state.
        BallPerson person = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (person != null && !person.isStanding())
        {
            disableSelfRightingForXSecond = 1;

            if (dollState >= RussianDollState.together && timeSinceChild > 1F)
            {
                SetState(RussianDollState.splitByShot);
                SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_KNOCKED_OPEN", audioSource);
            }
            else
            {
                SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_PIECE_KNOCKED", audioSource);
            }
        }

        // Captures when more than 6 s have passed in this state, the touched object is this half's
        // in-range target, the partner shares that target, and the partner is within 30 units in
        // XZ.
        if (timeInState > 6 && closestInRangeChild == col.transform && closestPossibleOtherHalf != null &&
            closestPossibleOtherHalf.closestInRangeChild == closestInRangeChild &&
        RugsUtilities.IsWithinRadiusXZ(closestPossibleOtherHalf.transform.position, transform.position, 30))
        {
            JoinToOtherHalf(closestPossibleOtherHalf, closestPossibleChild);
        }
        else if ((dollState == RussianDollState.joiningToOtherToTrapChild ||
            dollState == RussianDollState.joiningToOther) &&
            col.gameObject.CompareTag("RussianDoll") && otherHalf != null &&
            col.gameObject != otherHalf.gameObject)
        {

            // While the halves close in, another doll that bumps this half is pushed aside with
            // force 1000. The push follows the pair's axis, turned according to which side of it
            // the other doll lies on.
            Rigidbody otherDoll = col.gameObject.GetComponent<Rigidbody>();
            if (otherDoll != null)
            {
                tv = transform.position - otherHalf.transform.position;
                bool b = RugsUtilities.IsOnLeft(transform.position, transform.position + tv, otherDoll.transform.position);
                tv.Normalize();

                RugsUtilities.RotateVector390XZ(ref tv, !b);
                otherDoll.AddForce(tv * 1000F);
            }
        }
    }

    /// <summary>
    /// Called through the subscription made in AddBallAsChild. Cueing the held ball opens the doll
    /// and suppresses the upright torque for 1 s.
    /// </summary>
    public void NotifyWhiteBallCued(BallPerson whiteBall, BallPerson target, Vector3 firePower)
    {
        disableSelfRightingForXSecond = 1;
        SetState(RussianDollState.splitByShot);
        SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_KNOCKED_OPEN", audioSource);
    }

    /// <summary>
    /// Picks a hop by priority: self-righting, then toward a capture target, then toward a partner,
    /// then straight up. Each branch sets the wait before the next hop.
    /// </summary>
    void Hop()
    {
        float currHopForce = Random.Range(minHopForce, maxHopForce);

        tv = Vector3.zero;
        if (dollState == RussianDollState.selfRighting)
        {
            timeBeforeNextHop = Random.Range(1.6F, 2.3F);
            SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_HOP_RIGHTING", audioSource);
            currHopForce = selfRightingForceCurrent;
            // Each self-righting hop grows the force and the torque multiplier 10% toward their
            // ceilings.
            selfRightingForceCurrent = Mathf.Lerp(selfRightingForceCurrent, selfRightingForceMax, 0.1F);

            tv = -transform.eulerAngles;
            tv.x = 0F;
            tv.y = 0F;
            tv.z = Mathf.DeltaAngle(0F, tv.z);
            rb.AddRelativeTorque(tv * selfRightingRotationCurrent);
            selfRightingRotationCurrent = Mathf.Lerp(selfRightingRotationCurrent, selfRightingRotationMax, 0.1F);
        }
        else if (closestPossibleChild != null)
        {
            timeBeforeNextHop = Random.Range(0.8F, 1.3F);
            SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_HOP_REGULAR", audioSource);
            tv = transform.position - closestPossibleChild.position;
            // Yaw torque is proportional to the heading error toward the target. For example, a
            // 30° error gives torque 300.
            float torqueRot = Mathf.DeltaAngle(180F - transform.eulerAngles.y, RugsUtilities.getAngleXZ(tv) + 180F);
            tv = Vector3.zero;
            tv.y = torqueRot * 10F;
            rb.AddRelativeTorque(tv);

            tv = closestPossibleChild.position - transform.position;
            if (closestPossibleOtherHalf != null)
            {
                // The pull toward the partner is added before normalising, so it only bends the
                // direction; the push is always 700.
                tv += (closestPossibleOtherHalf.transform.position - transform.position) * 1.4F;
            }
            tv.y = 0F;
            tv.Normalize();
            tv *= 700F;

            // The vertical force comes from the growing self-righting force scaled by the doll's
            // size, not from the random range.
            currHopForce = selfRightingForceCurrent * Mathf.Abs(transform.localScale.x);
            selfRightingForceCurrent = Mathf.Lerp(selfRightingForceCurrent, selfRightingForceMax, 0.1F);
        }
        else if (closestPossibleOtherHalf != null)
        {
            timeBeforeNextHop = Random.Range(0.8F, 1.3F);
            SFXController.Play("RUSSIAN_DOLL_" + set.ToString() + "_HOP_REGULAR", audioSource);
            tv = transform.position - closestPossibleOtherHalf.transform.position;
            float torqueRot = Mathf.DeltaAngle(180F - transform.eulerAngles.y, RugsUtilities.getAngleXZ(tv) + 180F);
            tv = Vector3.zero;
            tv.y = torqueRot * 10F;
            rb.AddRelativeTorque(tv);

            tv = closestPossibleOtherHalf.transform.position - transform.position;
            tv.y = 0F;
            tv.Normalize();
            tv *= 700F;
            currHopForce = selfRightingForceCurrent * Mathf.Abs(transform.localScale.x);
            selfRightingForceCurrent = Mathf.Lerp(selfRightingForceCurrent, selfRightingForceMax, 0.1F);
        }
        else
        {
            // With no target, tv stays zero, so the hop is purely vertical at the random 900–1200
            // force.
            timeBeforeNextHop = Random.Range(0.8F, 1.3F);
        }
        rb.AddForce(Vector3.up * currHopForce + tv);
    }
}
