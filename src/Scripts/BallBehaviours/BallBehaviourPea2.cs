/*
 * Runs a pea character that gathers with other peas into pods and chases hats. Each pod is a
 * leader plus at most two followers pinned on top of it. Awake adds every instance to the static
 * peas registry and OnDestroy removes it. Start rebuilds the static list of peapod hats, and both
 * lists feed the per-frame searches. Each Update either keeps a riding pea consistent with its
 * leader, or makes a free pea go after a hat first and then the nearest pea with room. AddToPod
 * links leader and follower both ways, NotifyArrivedOnPod settles a follower once its pin
 * completes, and RemoveFromPod undoes the links; hits and pocketing break pods apart.
 */
using System.Collections.Generic;
using Rugs;
using UnityEngine;

public class BallBehaviourPea2 : BallBehaviour
{
    /// <summary>
    /// Shared by all peas: every active BallHat of type PEAPOD found when Start last ran;
    /// GetClosestBestHat scans it.
    /// </summary>
    private static List<BallHat> peaHats;

    /// <summary>
    /// Followers riding on this pea while it leads; AddToPod appends, RemoveFromPod removes, and
    /// its count is checked against MaxPodSize before anyone joins.
    /// </summary>
    public List<BallBehaviourPea2> podFriends;
    /// <summary>
    /// The leader this pea is pinned to; inPod is simply this being non-null.
    /// </summary>
    public BallBehaviourPea2 parentPea;
    /// <summary>
    /// Registry position taken at Awake; when two free peas without followers or peapod meet, only
    /// the one with the larger index acts, so the pair is formed from one side.
    /// </summary>
    private int peaIndex;
    private bool isPodLeader;
    private Vector3 pinOffset;

    /// <summary>
    /// Elastic easer, dampening 0.8, starting 7 units up; NotifyArrivedOnPod resets its current
    /// value to the real pin offset and zeroes its velocity.
    /// </summary>
    private RugsElasticEaserVector3 pinEase;
    /// <summary>
    /// Followers per leader, so a pod holds at most three peas.
    /// </summary>
    private const int MaxPodSize = 2;

    /// <summary>
    /// Followers whose forceIsOnTableTrue is set, recomputed by UpdatePodFriendSettledCount; a
    /// change refreshes the peapod hat's animation counts.
    /// </summary>
    public int podFriendSettledCount;
    private int lastPodFriendSettledCount;
    /// <summary>
    /// Seconds since this pea last took a follower; AddToPod refuses under 1 unless forced, and
    /// Update only walks toward a distant pea after 3.
    /// </summary>
    private float timeSinceNewPodFriendAdded;
    /// <summary>
    /// Seconds since this pea last joined a pod; AddToPod refuses it under 1 unless forced, and
    /// Update only checks pod consistency after 1.
    /// </summary>
    public float timeSinceAddedToPod;
    /// <summary>
    /// Time.time at Start; within the first second, hits are ignored and the join sound is muted.
    /// </summary>
    private float StartedAt;

    /// <summary>
    /// Static registry of all live peas, created lazily by the first Awake.
    /// </summary>
    public static List<BallBehaviourPea2> peas = null;


    /// <summary>
    /// Pose chosen by AddToPod for a follower: Hide when the leader wears a peapod, otherwise
    /// Sitting.
    /// </summary>
    public int currentInPlaceAnimHash;
    /// <summary>
    /// Compared squared: a free pea joins another when the flat squared distance is under 256,
    /// otherwise it may walk toward it.
    /// </summary>
    private float jumpToDistance = 16;

    /// <summary>
    /// Set when this pea launches itself at a hat wearer; notifyBallHit then knocks over whatever
    /// it strikes, and notifyBallComingToRest clears it.
    /// </summary>
    private bool charging;

    internal MeshRenderer myBodyMeshRenderer;

    private bool inPod
    {
        get { return parentPea != null; }
    }

    public BallBehaviourPea2()
    {

    }

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        runUpdateDuringFreeze = true;

        if (peas == null)
        {
            peas = new List<BallBehaviourPea2>();
        }

        // The index is taken before adding, so the first pea gets 0, the second 1, and so on.
        peaIndex = peas.Count;
        peas.Add(this);

        podFriends = new List<BallBehaviourPea2>();

        isPodLeader = false;

        pinEase = new RugsElasticEaserVector3();
        pinEase.dampening = 0.8f;

        // The chained assignment starts pinOffset and the easer's current and target all at 7
        // units up; pinOffset is what AddToPod pins followers at.
        pinOffset = pinEase.current = pinEase.target = Vector3.up * 7;
        myBodyMeshRenderer = ballPerson.ballBody.GetComponent<MeshRenderer>();
    }

    public override void Start()
    {
        StartedAt = Time.time;

        if (peaHats == null)
        {
            peaHats = new List<BallHat>();
        }
        // The list is rebuilt on every Start, so hats found by an earlier pea are replaced with a
        // fresh scan.
        peaHats = new List<BallHat>();
        var foundPeaHats = Object.FindObjectsOfType<BallHat>();

        foreach (var peaHat in foundPeaHats)
        {
            // Only peapod hats are kept, and the Contains check stops the same hat from being
            // listed twice.
            if (peaHat.HatType == BallHat.HatTypes.PEAPOD && !peaHats.Contains(peaHat))
            {
                peaHats.Add(peaHat);
            }
        }

        ballPerson.autoAvoidHoles = ballPerson.autoAvoidWalls = true;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        peas.Remove(this);
    }

    /// <summary>
    /// Index 0 hides this pea; index n hides podFriends[n - 1], so followers are 1-based. For
    /// example, index 2 with two friends hides podFriends[1], while index 2 with one friend does
    /// nothing because 1 &lt; 2.
    /// </summary>
    public void HidePeaInPodPosition(int index)
    {
        if (index == 0)
        {
            myBodyMeshRenderer.enabled = false;
            ballPerson.canWearHats = false;
            ballPerson.playAnimation(KEY.Hide, 0);
        }
        else
        {
            if (podFriends.Count >= index)
            {
                podFriends[index - 1].myBodyMeshRenderer.enabled = false;
                podFriends[index - 1].ballPerson.canWearHats = false;
                podFriends[index - 1].ballPerson.playAnimation(KEY.Hide, 0);
                if (podFriends[index - 1].ballPerson.hat != null)
                {
                    podFriends[index - 1].ballPerson.hat.RemoveHat();
                }
            }
        }
    }

    /// <summary>
    /// Returns false on every path.
    /// </summary>
    public override bool Update()
    {
        if (inPod)
        {
            // A follower that has been knocked down leaves the pod at once and returns early, so
            // its timers do not advance this frame.
            if (!ballPerson.isStanding())
            {
                RemoveFromPod(this);
                return false;
            }

            if (timeSinceAddedToPod > 1 && parentPea != null)
            {
                // The body stays visible unless the leader wears a peapod hat that is fully on.
                myBodyMeshRenderer.enabled = parentPea.ballPerson.hat == null || parentPea.ballPerson.hat.HatType != BallHat.HatTypes.PEAPOD || !parentPea.ballPerson.hat.hatFullyOn;

                // Leave if the leader no longer lists this pea or the leader itself rides in
                // another pod.
                if (!parentPea.podFriends.Contains(this) || parentPea.inPod)
                {
                    parentPea.RemoveFromPod(this);
                }
                else
                {
                    if (parentPea.parentPea != null)
                    {
                        var pp = parentPea.parentPea;
                        parentPea.RemoveFromPod(this);
                        pp.AddToPod(this, doJump: false, force: true);
                    }
                }
            }


            // A follower wearing a peapod hands it up, so the hat ends up on the pod's leader.
            if (parentPea != null && ballPerson.hat != null && ballPerson.hat.HatType == BallHat.HatTypes.PEAPOD)
            {
                PassHatTo(parentPea.ballPerson);
            }
        }
        else
        {
            // A free pea with room for more followers.
            if (podFriends.Count < MaxPodSize)
            {
                // Drop any leftover pin and leave the hiding or sitting pose via RollEnd.
                if (ballPerson.HasPin())
                {
                    ballPerson.RemovePin();
                    if (ballPerson.currentAnimatorClipHashName == KEY.Hide || ballPerson.currentAnimatorClipHashName == KEY.Sitting)
                    {
                        ballPerson.playAnimation(KEY.RollEnd, 0);
                    }
                }

                myBodyMeshRenderer.enabled = ballPerson.hat == null || ballPerson.hat.HatType != BallHat.HatTypes.PEAPOD || !ballPerson.hat.hatFullyOn;


                // Hats take priority; pod seeking runs only when MaybeLookForHat took no action.
                if (!MaybeLookForHat())
                {
                    float distSqr = 0f;

                    BallBehaviourPea2 other = GetClosestPeaWithRoom(ref distSqr);

                    // The two pod sizes combined must stay under MaxPodSize: other with 1 follower
                    // and this with 0 passes (1 < 2), but 1 and 1 is rejected. The other pea must
                    // also be on the table.
                    if (other != null && other.podFriends.Count + podFriends.Count < MaxPodSize && other.ballPerson.isOnTable())
                    {
                        if (distSqr < jumpToDistance * jumpToDistance)
                        {
                            // If the other pea already leads or wears a peapod, this pea joins it;
                            // otherwise the higher-index pea takes the lower-index one as its
                            // follower.
                            if (other.podFriends.Count > 0 || (other.ballPerson.hat != null && other.ballPerson.hat.HatType == BallHat.HatTypes.PEAPOD))
                            {
                                other.AddToPod(this);
                            }
                            else
                            {
                                if (other.peaIndex < peaIndex)
                                {
                                    AddToPod(other);
                                }
                            }
                        }
                        else
                        {
                            // Out of jump range, it walks toward the other pea, but only once 3
                            // seconds have passed since this pea last gained a follower.
                            if (timeSinceNewPodFriendAdded > 3)
                            {
                                ballPerson.SetWalkTowards(other.ballPerson.GetPosition(), 28, 0.033333335f, false);
                            }
                        }
                    }
                }
            }
            else
            {
                if (ballPerson.HasPin())
                {
                    ballPerson.RemovePin();
                }

                // A full leader makes sure it is standing, leaves hide/sit poses and becomes
                // aimable again.
                if (!ballPerson.isStanding())
                {
                    ballPerson.MakeBallStand(true);
                }

                if(ballPerson.currentAnimatorClipHashName == KEY.Hide || ballPerson.currentAnimatorClipHashName == KEY.Sitting)
                {
                    ballPerson.playAnimation(KEY.RollEnd, 0);
                }
                ballPerson.ignoreWhenAiming = false;

                if (!MaybeLookForHat())
                {
                    // Within 20 units (400 squared) of the nearest white ball, the full pod walks
                    // toward it.
                    if (ballPerson.currentDistanceSqToNearestWhiteBall < 20f * 20f && ballPerson.nearestWhiteBall != null)
                    {
                        ballPerson.SetWalkTowards(ballPerson.nearestWhiteBall.GetPosition(), 19, 0.5f);
                    }
                }

                myBodyMeshRenderer.enabled = ballPerson.hat == null || ballPerson.hat.HatType != BallHat.HatTypes.PEAPOD || !ballPerson.hat.hatFullyOn;
            }
        }

        timeSinceNewPodFriendAdded += Time.deltaTime;
        timeSinceAddedToPod += Time.deltaTime;

        // Hats may be worn only while the body is visible.
        ballPerson.canWearHats = myBodyMeshRenderer.enabled;
        return false;
    }

    /// <summary>
    /// Returns true when it issued a hat action this frame, and only acts while this pea wears no
    /// hat. A hat worn by a non-pea is walked to if farther than 22 units (484 squared); otherwise
    /// this pea charges it from standing: it is knocked over and launched at 120 along the flat
    /// direction. An unworn hat is walked to; a hat worn by a pea returns false so pod seeking can
    /// run.
    /// </summary>
    private bool MaybeLookForHat()
    {
        if (ballPerson.hat == null)
        {
            var ch = GetClosestBestHat();

            if (ch == null)
            {
                return false;
            }

            if (ch.wearer != null && ch.wearer.ballPersonType != BallPerson.BallPersonType.Pea)
            {
                // Horizontal offset only; y is zeroed before measuring.
                tv = ch.wearer.GetPosition() - ballPerson.GetPosition();
                tv.y = 0;
                if (tv.sqrMagnitude > 22 * 22)
                {
                    ballPerson.SetWalkTowards(ch.wearer.GetPosition(), 34, 0.05f);
                }
                else
                {
                    if (ballPerson.isStanding())
                    {
                        charging = true;
                        ballPerson.HoldRollForXSeconds(0.2f);
                        ballPerson.KnockOver();
                        ballPerson.rb.velocity = tv.normalized * 120;
                    }
                }
                return true;
            }
            if (ch.wearer == null)
            {
                ballPerson.SetWalkTowards(ch.transform, 12);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks peaHats in order, skipping inactive hats, and returns one pick. d holds the squared
    /// flat distance of the current pick, and x holds the follower count of a pea-worn pick minus
    /// one. Pea-worn hats are considered only when this pea is not full, and are skipped when their
    /// wearer's pod is full. Unworn hats replace the pick only when x is below 1 and they are
    /// closer.
    /// </summary>
    private BallHat GetClosestBestHat()
    {
        BallHat closestCrownOrCloestPea = null;
        int x = -1;
        float d = 1000000; //some big number

        bool atMax = podFriends.Count == MaxPodSize;

        for (int i = 0; i < peaHats.Count; i++)
        {
            BallHat ch = peaHats[i];

            if (!ch.isActiveAndEnabled)
            {
                continue;
            }

            tv = ch.transform.position - ballPerson.GetPosition();
            tv.y = 0;

            var dNow = tv.sqrMagnitude;

            bool isCrown = false;

            if (ch.wearer != null)
            {
                if (ch.wearer.ballPersonType == BallPerson.BallPersonType.Pea)
                {
                    //we're looking for a Pea with room for a 2 pod(at the moment)
                    if (!atMax)
                    {
                        if (dNow < d || x < MaxPodSize)
                        {
                            var podLeader = ch.wearer.GetBehaviourByType<BallBehaviourPea2>();
                            if (podLeader.podFriends.Count == MaxPodSize)
                            {
                                continue;
                            }
                            if (podLeader.podFriends.Count > x - 1 || (podLeader.podFriends.Count >= x - 1 && dNow < d))
                            {
                                x = podLeader.podFriends.Count - 1;
                                d = dNow;
                                closestCrownOrCloestPea = ch;
                            }
                        }
                    }
                }
                else
                {
                    if (dNow < d || x < 1)
                    {
                        d = dNow;
                        closestCrownOrCloestPea = ch;
                        isCrown = true;
                    }
                }
            }
            else
            {
                if (ch.wearer == null && !isCrown)
                {
                    if ((x < 1 && dNow < d))
                    {
                        d = dNow;
                        closestCrownOrCloestPea = ch;
                    }
                }
            }
        }

        return closestCrownOrCloestPea;
    }

    /// <summary>
    /// This pea becomes the leader of pea. Unless force is set, it refuses when pea joined a pod
    /// within the last second, this pea gained a follower within the last second, or pea is not
    /// standing on the table.
    /// </summary>
    public void AddToPod(BallBehaviourPea2 pea, bool doJump = true, bool force = false)
    {
        if (!force)
        {
            if (pea.timeSinceAddedToPod < 1 || timeSinceNewPodFriendAdded < 1 || !pea.ballPerson.isStanding() || !pea.ballPerson.isOnTable())
            {
                return;
            }
        }

        pea.timeSinceAddedToPod = 0f;
        timeSinceNewPodFriendAdded = 0f;
        var tempPea = this;

        // With one follower already, the newcomer lands on that follower's hat container and
        // stacks on top of it; collisions with it are also ignored.
        if (podFriends.Count == 1)
        {
            tempPea = podFriends[0];
            Physics.IgnoreCollision(tempPea.ballPerson.sphere.sphereCollider, pea.ballPerson.sphere.sphereCollider, true);
        }

        Physics.IgnoreCollision(ballPerson.sphere.sphereCollider, pea.ballPerson.sphere.sphereCollider, true);

        // Links are recorded in both directions before any movement, so a follower counts as in
        // the pod while still jumping.
        podFriends.Add(pea);

        pea.parentPea = this;
        isPodLeader = true;

        // Set immediately, so UpdatePodFriendSettledCount counts this follower from now on.
        pea.ballPerson.forceIsOnTableTrue = true;
        pea.ballPerson.ignoreWhenAiming = true;


        if (pea.ballPerson.hat != null)
        {
            pea.ballPerson.hat.RemoveHat();
        }

        // The jump targets 12 units above the landing pea's hat container and waits 0.7 seconds.
        if (doJump)
        {
            pea.myBodyMeshRenderer.enabled = true;
            pea.ballPerson.ballActions.JumpTo(pea.ballPerson, tempPea.ballPerson.hatContainer.transform.position + Vector3.up * 12, 1, false, true).Wait(0.7f);
            ballPerson.PlaySound("GREENHOUSE2_PEA_JUMP_TO_POD");
        }

        // The follower is pinned at pinOffset from the landing pea's hat container, and
        // NotifyArrivedOnPod is called back on the follower's ballPerson.
        pea.ballPerson.ballActions.PinTo(pea.ballPerson, tempPea.ballPerson.hatContainer.transform, pinOffset).CallFunction(pea.ballPerson, pea.NotifyArrivedOnPod);


        if (ballPerson.hat != null && ballPerson.hat.HatType == BallHat.HatTypes.PEAPOD)
        {
            pea.currentInPlaceAnimHash = KEY.Hide;
        }
        else
        {
            pea.currentInPlaceAnimHash = KEY.Sitting;
        }

        UpdateHat();
    }

    private void PassHatTo(BallPerson ball)
    {
        var hat = ballPerson.hat;

        if (hat != null && hat.HatType == BallHat.HatTypes.PEAPOD)
        {
            ballPerson.StartCoroutine(hatPassCoroutine(hat, ball));
        }
    }

    /// <summary>
    /// The hat is moved onto ball and kept on while ball rolls, polling every 0.2 seconds until
    /// ball stands or is over a hole; then keepOnForRoll is cleared.
    /// </summary>
    private System.Collections.IEnumerator hatPassCoroutine(BallHat hat, BallPerson ball)
    {
        if (hat != null && hat.HatType == BallHat.HatTypes.PEAPOD)
        {
            hat.keepOnForRoll = true;
            hat.RemoveHat();
            hat.PutHatOnBall(ball);

            while (!ball.isStanding() && !ball.isOverHole())
            {
                yield return new WaitForSeconds(0.2f);
            }

            hat.keepOnForRoll = false;

            UpdateHat();
        }
    }

    /// <summary>
    /// Called either by a leader on a follower or by a pea on itself. When pea leads, its first
    /// follower becomes free and inherits the second follower, if any. The hat passes to that
    /// follower when this pea wears a peapod. Then pea is unlinked from every leader that lists it.
    /// </summary>
    public void RemoveFromPod(BallBehaviourPea2 pea)
    {
        pea.ballPerson.ShowShadow();

        if (pea.isPodLeader)
        {
            BallBehaviourPea2 tempPea;

            tempPea = pea.podFriends[0];

            if (pea.podFriends.Count > 0)
            {
                if (pea.podFriends.Count == MaxPodSize)
                {
                    tempPea.podFriends.Clear();
                    tempPea.podFriends.Add(pea.podFriends[1]);
                    pea.podFriends[1].parentPea = tempPea;
                    tempPea.isPodLeader = true;
                }

                if (ballPerson.hat != null && ballPerson.hat.HatType == BallHat.HatTypes.PEAPOD)
                {
                    PassHatTo(tempPea.ballPerson);
                }

                tempPea.ballPerson.RemovePin();
                tempPea.ballPerson.forceIsOnTableTrue = false;
                tempPea.ballPerson.ignoreWhenAiming = false;
                tempPea.parentPea = null;
                tempPea.UpdatePodFriendSettledCount();
                pea.isPodLeader = false;
                pea.podFriends.Clear();
            }

        }

        pea.parentPea = null;
        pea.ballPerson.RemovePin();
        pea.ballPerson.forceIsOnTableTrue = false;
        pea.ballPerson.ignoreWhenAiming = false;

        for (int i = 0; i < peas.Count; i++)
        {
            BallBehaviourPea2 tempPea;
            tempPea = peas[i];

            if (tempPea.podFriends.Contains(pea))
            {
                tempPea.podFriends.Remove(pea);
                if (tempPea.podFriends.Count > 0)
                {
                    // The remaining first follower may collide with the removed pea again but
                    // keeps ignoring its own leader.
                    Physics.IgnoreCollision(tempPea.podFriends[0].ballPerson.sphere.sphereCollider, pea.ballPerson.sphere.sphereCollider, false);
                    Physics.IgnoreCollision(tempPea.podFriends[0].ballPerson.sphere.sphereCollider, tempPea.ballPerson.sphere.sphereCollider, true);
                }

                Physics.IgnoreCollision(tempPea.ballPerson.sphere.sphereCollider, pea.ballPerson.sphere.sphereCollider, false);


                if (tempPea.podFriends.Count == 0)
                {
                    tempPea.isPodLeader = false;
                }
            }
        }


        if (podFriends.Count == 0)
        {
            isPodLeader = false;
        }
        // The caller's body is shown again whichever pea was removed.
        myBodyMeshRenderer.enabled = true;

        UpdatePodFriendSettledCount();
        UpdateHat();

    }


    public void UpdateHat()
    {
    }

    /// <summary>
    /// Runs when the pin completes. If the follower landed more than 10 units (100 squared) from
    /// its leader on the flat plane, it leaves the pod and clears its queued actions.
    /// </summary>
    public void NotifyArrivedOnPod(BallPerson bp)
    {
        if (parentPea != null && RugsUtilities.Vector3XZSqrDistance(bp.GetPosition(), parentPea.ballPerson.GetPosition()) > 100)
        {
            parentPea.RemoveFromPod(this);
            ballPerson.ballActions.Clear();
            return;
        }

        // Peas that pod up in the first second after Start join silently.
        if (Time.time - StartedAt > 1)
        {
            ballPerson.PlaySound("GREENHOUSE2_PEA_JOINS_POD");
        }

        ballPerson.HideShadow();
        ballPerson.MakeBallStand();
        ballPerson.forceIsOnTableTrue = true;

        // The easer restarts from the real pin offset with no velocity, so it does not jump.
        pinEase.current = ballPerson.pinToTransformOffset;
        pinEase.velocity = Vector3.zero;


        if (parentPea != null)
        {
            parentPea.UpdatePodFriendSettledCount();
        }
        else
        {
            UpdatePodFriendSettledCount();
        }
    }

    /// <summary>
    /// Counts followers with forceIsOnTableTrue and refreshes the BallHatPeapod animation only when
    /// the count changed and this pea wears a peapod.
    /// </summary>
    private void UpdatePodFriendSettledCount()
    {
        lastPodFriendSettledCount = podFriendSettledCount;
        podFriendSettledCount = 0;

        for (int i = 0; i < podFriends.Count; i++)
        {
            if (podFriends[i].ballPerson.forceIsOnTableTrue)
            {
                podFriendSettledCount++;
            }
        }

        if (lastPodFriendSettledCount != podFriendSettledCount && ballPerson.hat != null && ballPerson.hat.HatType == BallHat.HatTypes.PEAPOD)
        {
            BallHatPeapod bhp = ballPerson.hat.GetComponent<BallHatPeapod>();

            if (bhp != null)
            {
                bhp.UpdateAnimationCounts();
            }
        }
    }

    /// <summary>
    /// distSqr starts at 1000000; if no pea qualifies, this returns null and distSqr stays 1000000.
    /// Inactive peas, this pea, full leaders and peas already riding in a pod are skipped, and
    /// distance is measured on the flat plane.
    /// </summary>
    public BallBehaviourPea2 GetClosestPeaWithRoom(ref float distSqr)
    {
        BallBehaviourPea2 closestPea = null;

        BallBehaviourPea2 tempPea = null;

        distSqr = 1000000;


        for (int i = 0; i < peas.Count; i++)
        {
            tempPea = peas[i];

            if (!tempPea.ballPerson.gameObject.activeSelf || tempPea == this || tempPea.podFriends.Count >= MaxPodSize || tempPea.inPod)
            {
                continue;
            }
            float testDist = RugsUtilities.Vector3XZSqrDistance(tempPea.ballPerson.GetPosition(), ballPerson.GetPosition());
            if (testDist < distSqr)
            {
                distSqr = testDist;
                closestPea = tempPea;
            }
        }
        return closestPea;
    }


    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        return false;
    }


    /// <summary>
    /// Hits in the first second are ignored, and only hits where this pea is the first ball are
    /// handled; the method returns false in every case.
    /// </summary>
    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        if (Time.time - StartedAt < 1)
        {
            return false;
        }
        if (_ballPerson == ballPerson)
        {
            if (charging)
            {
                // A charge knocks the struck ball over and ends the charge.
                _ballPerson2.HoldRollForXSeconds(0.1f);
                _ballPerson2.KnockOver();
                charging = false;
            }

            //ball wasn't moving or it was moving but slow
            if (_ballPerson2.isStanding() || _ballPerson2.freeze || !_ballPerson2.isFastEnoughToKnockOver(60))
            {
                return false;
            }

            // A leader breaks up its pod and plays the hit sound; a follower only plays the sound.
            if (podFriends.Count > 0)
            {
                RemoveFromPod(this);
                ballPerson.PlaySound("GREENHOUSE2_PEAPOD_HIT");
            }
            else if (inPod)
            {
                ballPerson.PlaySound("GREENHOUSE2_PEAPOD_HIT");
            }
        }

        return false;
    }


    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }




    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        if (_ballPerson == ballPerson)
        {
            charging = false;
        }
        // The only notification here that returns true.
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {

        if (_ballPerson == ballPerson)
        {
            // A leader falling into a pocket breaks up its pod first.
            if (podFriends.Count > 0)
            {
                RemoveFromPod(this);
                ballPerson.PlaySound("GREENHOUSE2_PEAPOD_HIT");
            }
        }
        return false;
    }
}
