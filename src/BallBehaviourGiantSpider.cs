/*
 * Drives a giant spider body that walks on separately simulated leg balls. On a timer, it cycles
 * through leg slots. Each time, it pairs every live leg with its nearest slot in the layout for
 * the current leg count, then sends the leg paired with the current slot stepping toward it. Each
 * frame, the body's spring target is the average of the legs on the table, joined by the nearest
 * pocket after repeated hits without a pot. While the body is frozen, its rigidbody is placed at
 * the spring's current value. When the 8-ball becomes active, a coroutine kills the spider,
 * reveals the sack's children, detaches every leg and drops the body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Rugs;

public class BallBehaviourGiantSpider : BallBehaviour
{
    private float timeBetweenLegMoves = 0.8f;

    Vector3 centralPosition;

    private RugsElasticEaserVector3 elasticPositionEase;
    Vector3[,] legPositions;
    bool[] legsInPlace;
    int[] assignLegs;

    int currentLegPosition = 0;
    float timeUntilNextLegMove = 0f;

    /// <summary>
    /// Step interval in seconds, indexed by the live leg count: 8 legs give 0.8 s and 1 leg gives
    /// 1.5 s, so a crippled spider steps more slowly.
    /// </summary>
    float[] timesBetweenLegMoves = new float[]
    {
        1.6f,
        1.5f,
        1.4f,
        1.3f,
        1.2f,
        1.1f,
        1f,
        .9f,
        .8f,
        .8f
    };

    /// <summary>
    /// Scratch lists reused by AssignLegsToPositions to track legs and slots not yet paired.
    /// </summary>
    private List<int> tempLegIndex;
    private List<int> tempPositionsIndex;
    /// <summary>
    /// Maps a layout slot to the index of the leg paired with it, sized for eight, the most legs
    /// the layout table covers.
    /// </summary>
    private int[] assignedLegs;
    private Animator mandiblesAnim;
    private bool completed = false;
    private AudioSource aliveAudioSource;
    private GameObject spiderSack;

    /// <summary>
    /// True once more than 7 hits by other balls have happened since the last reset in
    /// notifyBallFallingInPocket; it adds the nearest pocket to the body's target.
    /// </summary>
    bool addClosestPocketToCentralPosition;
    int legHitWithoutPotCount = 0;

    public override void Awake(BallPerson _ballPerson)
    {
        base.Awake(_ballPerson);
        completed = false;
    }

    public override void Start()
    {
		tempLegIndex = new List<int>();
		tempPositionsIndex = new List<int>();
		
        assignedLegs = new int[8];
        elasticPositionEase = new RugsElasticEaserVector3();
        // Update has to keep running while the body is frozen, because that is when it writes the
        // spring position into the rigidbody.
        runUpdateDuringFreeze = true;
        ballPerson.CameraFocusStart(false);
        this.elasticPositionEase.dampening = 0.93f;
        this.elasticPositionEase.v1 = 0.04f;
        // The spring starts at rest on the body's current position, so the first frames do not
        // jolt it.
        this.elasticPositionEase.target = this.elasticPositionEase.current = ballPerson.GetPosition();
        mandiblesAnim = ballPerson.ballBody.GetComponentInChildren<Animator>();

        CreateLegPositions();
        // The loop gets its own source on the rigidbody object so DestroyTheBeast can stop it on
        // its own.
        aliveAudioSource = ballPerson.rb.gameObject.AddComponent<AudioSource>();
        SFXController.Play("GIANT_SPIDER_ALIVE_LOOP", aliveAudioSource, -1, -1, false);

        // May be null; DestroyTheBeast checks before using it.
        spiderSack = GameObject.Find("MiniSpiderSack");
    }

    private void CreateLegPositions()
    {
        // Row r holds the slot layout for r + 1 legs and each column is a slot; only the first r +
        // 1 columns of a row are set. Values are XZ offsets around the body, e.g. row 4 slot 0 is
        // (-15.45, 0, 8.4).
        legPositions = new Vector3[8, 8];

        // For 8 legs
        legPositions[7, 0] = new Vector3(-22f, 0, 15f);
        legPositions[7, 1] = new Vector3(-5f, 0, 28f);
        legPositions[7, 2] = new Vector3(15f, 0, 28f);
        legPositions[7, 3] = new Vector3(26f, 0, 15f);
        legPositions[7, 4] = new Vector3(26f, 0, -15f);
        legPositions[7, 5] = new Vector3(15f, 0, -28f);
        legPositions[7, 6] = new Vector3(-5f, 0, -28f);
        legPositions[7, 7] = new Vector3(-22f, 0, -15f);

        // For 7 legs
        legPositions[6, 0] = new Vector3(-22f, 0, 12f);
        legPositions[6, 1] = new Vector3(-2f, 0, 24f);
        legPositions[6, 2] = new Vector3(28f, 0, 0f);
        legPositions[6, 3] = new Vector3(20f, 0, 18f);
        legPositions[6, 4] = new Vector3(20f, 0, -18f);
        legPositions[6, 5] = new Vector3(-2f, 0, -24f);
        legPositions[6, 6] = new Vector3(-22f, 0, -12f);

        // For 6 legs
        legPositions[5, 0] = new Vector3(-26f, 0, 15f);
        legPositions[5, 1] = new Vector3(0f, 0, 28f);
        legPositions[5, 2] = new Vector3(26f, 0, 15f);
        legPositions[5, 3] = new Vector3(26f, 0, -15f);
        legPositions[5, 4] = new Vector3(0f, 0, -28f);
        legPositions[5, 5] = new Vector3(-26f, 0, -15f);

        // For 5 legs
        legPositions[4, 0] = new Vector3(-1.5f * 10.3f, 0, 0.7f * 12f);
        legPositions[4, 1] = new Vector3(2f * 10.3f, 0, 0f);
        legPositions[4, 2] = new Vector3(0.5f * 10.3f, 0, 1.05f * 12f);
        legPositions[4, 3] = new Vector3(1.02f * 10.3f, 0, -1.05f * 12f);
        legPositions[4, 4] = new Vector3(-1.5f * 10.3f, 0, -0.7f * 12f);

        // For 4 legs
        legPositions[3, 0] = new Vector3(-1.5f * 10.3f, 0, 1.05f * 12f);
        legPositions[3, 1] = new Vector3(1.5f * 10.3f, 0, 1.05f * 12f);
        legPositions[3, 2] = new Vector3(1.5f * 10.3f, 0, -1.05f * 12f);
        legPositions[3, 3] = new Vector3(-1.5f * 10.3f, 0, -1.05f * 12f);

        // For 3 legs
        legPositions[2, 0] = new Vector3(1.02f * 10.3f, 0, -1.05f * 12f);
        legPositions[2, 1] = new Vector3(0.5f * 10.3f, 0, 1.05f * 12f);
        legPositions[2, 2] = new Vector3(-1.5f * 10.3f, 0, -0.7f * 12f);

        // For 2 legs
        legPositions[1, 0] = new Vector3(-22, 0, 15);
        legPositions[1, 1] = new Vector3(-5, 0, 28);

        // For 1 leg
        legPositions[0, 0] = new Vector3(-22, 0, 15);
    }

    private void FillAvailableLegData()
    {
        for (int i = 0; i < BallBehaviourGiantSpiderLeg.legs.Count; i++)
        {
            legsInPlace[i] = false;

            for (int j = 0; j < BallBehaviourGiantSpiderLeg.legs.Count; j++)
            {
                if (RugsUtilities.IsWithinRadiusXZ(legPositions[BallBehaviourGiantSpiderLeg.legs.Count - 1, j], BallBehaviourGiantSpiderLeg.legs[i].ballPerson.GetPosition(), 30f))
                {
                    legsInPlace[i] = true;
                    break;
                }
            }
        }
    }

    private void AssignLegsToPositions()
    {
        // Now, each time a leg becomes available, diff it against all the available positions. End result we want is an array
        // that feed's into GetIdealPosition()
        tempLegIndex.Clear();
        tempPositionsIndex.Clear();

        // Every leg and every slot starts unpaired, with an identity mapping in assignedLegs.
        for (int i = 0; i < BallBehaviourGiantSpiderLeg.legs.Count; i++)
        {
            tempLegIndex.Add(i);
            tempPositionsIndex.Add(i);

            assignedLegs[i] = i;
        }

        // Greedy pairing: each round scans all remaining leg and slot combinations by XZ squared
        // distance, fixes the closest pair and removes both, so n legs take n rounds. For example,
        // if leg 3 is nearer to slot 0 than any other pair is to its slot, assignedLegs[0] = 3 is
        // set first and the rest pair among what is left.
        while (tempLegIndex.Count > 0)
        {
            float b = 100000000;
            int bestLegIndex = -1;
            int bestPosition = -1;

            for (int i = 0; i < tempLegIndex.Count; i++)
            {
                // Both lists shrink together, so the leg list's count also bounds the slot list.
                for (int j = 0; j < tempLegIndex.Count; j++)
                {
                    float d = RugsUtilities.Vector3XZSqrDistance(BallBehaviourGiantSpiderLeg.legs[tempLegIndex[i]].ballPerson.GetPosition(), legPositions[BallBehaviourGiantSpiderLeg.legs.Count - 1, tempPositionsIndex[j]] + GetLegOffset());
                    if (d < b)
                    {
                        b = d;
                        bestLegIndex = i;
                        bestPosition = j;
                    }
                }
            }

            if (bestLegIndex != -1)
            {
                assignedLegs[tempPositionsIndex[bestPosition]] = tempLegIndex[bestLegIndex];
                tempPositionsIndex.RemoveAt(bestPosition);
                tempLegIndex.RemoveAt(bestLegIndex);
            }
        }
    }

    /// <summary>
    /// Turns a slot offset into a world point by adding it to the body's position lowered by
    /// GetY().
    /// </summary>
    public Vector3 GetLegOffset()
    {
        return ballPerson.GetPosition() + Vector3.down * ballPerson.GetY();
    }

    public override bool Update()
    {
        if (!completed)
        {
            this.timeUntilNextLegMove -= Time.deltaTime;
            // The countdown runs every frame, but a step fires only when the timer has run out and
            // at least one leg remains, which also keeps the row index below from reaching -1.
            if (this.timeUntilNextLegMove <= 0f && BallBehaviourGiantSpiderLeg.legs.Count > 0)
            {
                this.timeUntilNextLegMove = this.timesBetweenLegMoves[BallBehaviourGiantSpiderLeg.legs.Count];
                // Slots are visited in turn, wrapping at the current leg count; pairing is redone
                // before each step because legs move and may have been lost.
                this.currentLegPosition++;
                if (this.currentLegPosition >= BallBehaviourGiantSpiderLeg.legs.Count)
                {
                    this.currentLegPosition = 0;
                }

                AssignLegsToPositions();

                int leg = assignedLegs[this.currentLegPosition];

                // Move the legs!
                if (leg < BallBehaviourGiantSpiderLeg.legs.Count && leg >= 0)
                {
                    // The step lasts 1.75 s with horizontal force 25 and vertical force 150, aimed
                    // at this slot in the layout for the current leg count.
                    BallBehaviourGiantSpiderLeg.legs[leg].MoveToPosition(this.legPositions[BallBehaviourGiantSpiderLeg.legs.Count - 1, this.currentLegPosition] + GetLegOffset(), 1.75f, 25f, 150f);
                }
            }

            // Always keep the body over the table, oort of
            this.centralPosition = Vector3.zero;
            // Only legs touching the table count as samples, so legs in the air do not pull the
            // body.
            int tt = 0;
            for (int k = 0; k < BallBehaviourGiantSpiderLeg.legs.Count; k++)
            {
                BallBehaviourGiantSpiderLeg spiderLeg = BallBehaviourGiantSpiderLeg.legs[k];
                if (spiderLeg.ballPerson.isOnTable())
                {
                    this.centralPosition += spiderLeg.ballPerson.GetPosition();
                    tt++;
                }
            }

            addClosestPocketToCentralPosition = legHitWithoutPotCount > 7;

            if (addClosestPocketToCentralPosition)
            {
                // The pocket is chosen relative to the current spring target and counts as one
                // more sample. For example, 3 grounded legs plus a pocket give the pocket a
                // quarter of the weight.
                TablePoly.TableHole closestPocket = TableManager.instance.GetClosestPocket(elasticPositionEase.target);
                if (closestPocket != null)
                {
                    centralPosition += closestPocket.GetGlobalPosition();
                    tt++;
                }
            }

            // With no samples the previous target is kept. Otherwise the average is held at the
            // body's height and clamped to the table area.
            if (tt > 0)
            {
                this.centralPosition /= (float)tt;
                this.centralPosition.y = ballPerson.GetY();
                this.centralPosition.z = Mathf.Clamp(this.centralPosition.z, -70f, 70f);
                this.centralPosition.x = Mathf.Clamp(this.centralPosition.x, -75f, 75f); // Table width compensation
                this.elasticPositionEase.target = this.centralPosition;
            }
        }

        // Apply to the position of the physics object
        if (ballPerson.freeze)
        {
            // As more legs break, make the centre of mass more unstable
            this.elasticPositionEase.v1 = 0.04f - (8 - BallBehaviourGiantSpiderLeg.legs.Count) / 8f * 0.03f;
            // Example: with 4 legs, v1 becomes 0.04 - 4/8 * 0.03 = 0.025 and dampening becomes
            // 0.93 - 4/60 ≈ 0.863; with all 8 legs they stay at 0.04 and 0.93.
            this.elasticPositionEase.dampening = 0.93f - (8 - BallBehaviourGiantSpiderLeg.legs.Count) / 60f;

            this.elasticPositionEase.Update();
            // The rigidbody follows the spring only while frozen; once DestroyTheBeast unfreezes
            // it, physics moves it instead.
            this.ballPerson.rb.transform.position = this.elasticPositionEase.current;
        }

        return false;
    }

    // Once all legs are destroyed, the spider slumps to the floor
    private IEnumerator DestroyTheBeast()
    {
        aliveAudioSource.Stop();
        ballPerson.PlaySound("GIANT_SPIDER_DYING");

        // Setting completed stops stepping, retargeting and pot reactions for the rest of the
        // sequence, which lasts about 3.5 s.
        completed = true;
        yield return new WaitForSeconds(1f);
        mandiblesAnim.Play("Boom");
        
        yield return new WaitForSeconds(1.4f);

        // The sack is moved to the mandibles and all its direct children are switched on there.
        if (spiderSack != null)
        {
            spiderSack.transform.position = mandiblesAnim.transform.position;
            foreach (Transform t in spiderSack.transform)
            {
                t.gameObject.SetActive(true);
            }
        }

        // Let the other legs flop
        yield return new WaitForSeconds(1f);
        BallBehaviourGiantSpiderLeg.DetatchAllLegs();

        yield return new WaitForSeconds(0.1f);
        // The body is released to physics and knocked over only after every leg has been detached.
        ballPerson.freeze = false;
        ballPerson.rb.isKinematic = false;
        ballPerson.RemovePin();
        ballPerson.KnockOver();
    }
    
    // --------------------------------- GANE NOTIFICATIONS

    public override bool notify8BallActive(BallPerson _ballPerson)
    {
        // The 8-ball becoming active is what starts the spider's death sequence.
        ballPerson.StartCoroutine(DestroyTheBeast());
        return false;
    }

    public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
    {
        // Counts hits reported for any ball other than the spider itself; the eighth such hit
        // without a reset starts the pull toward a pocket.
        if (_ballPerson != ballPerson)
        {
            legHitWithoutPotCount++;
        }
        
        return false;
    }

    public override bool notifyWhiteBallAimingAtBall(BallPerson _ballPerson, BallPerson _aimingAt, Vector3 targetVector)
    {
        return false;
    }

    public override bool notifyBallComingToRest(BallPerson _ballPerson)
    {
        return true;
    }

    public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
    {
        if (_ballPerson != ballPerson && !completed)
        {
            // Only pots of balls that are not player-controlled reset the hit count, but any other
            // ball potted before the death makes the spider angry.
            if (!_ballPerson.playerControlled)
            {
                legHitWithoutPotCount = 0;
            }
            
            mandiblesAnim.Play("Angry");
            ballPerson.PlaySound("GIANT_SPIDER_ANGRY_AT_LEG_POT");
        }
        return false;
    }
}
