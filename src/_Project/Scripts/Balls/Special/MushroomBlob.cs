/*
 * Simulates a floating clump of spore blobs on the table that drifts, merges with nearby clumps
 * and finally bursts into a mushroom ball. Each live instance joins the static mushroomBlobs list
 * in Awake and leaves it in OnDestroy, and FixedUpdate walks that list to attract, repel and merge
 * blobs in the XZ plane. Merging moves child transforms one at a time from a smaller clump to a
 * larger one, and UpdateBlobTargetPositions recomputes where each child should sit. Once nine
 * children have gathered, the clump shakes for three seconds, knocks over a nearby ball and spawns
 * a growing mushroom.
 */
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class MushroomBlob : MonoBehaviour {

    /// <summary>
    /// Shared registry of every blob between its Awake and its OnDestroy. The first Awake creates
    /// it.
    /// </summary>
    internal static List<MushroomBlob> mushroomBlobs = null;
    /// <summary>
    /// Planar velocity in units per second. Forces add to it on each FixedUpdate, and
    /// props.VelocityDecreaseFactor decays it.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    /// <summary>
    /// Scratch vectors reused across calls. tv also receives results from the RugsUtilities
    /// helpers.
    /// </summary>
    private Vector3 distance;
    private Vector3 tv;
    public Color color;
    /// <summary>
    /// Seconds during which startingForce keeps being added. With the defaults, 3 seconds of
    /// forward*10 per second adds 30 units/s of forward velocity before decay.
    /// </summary>
    public float applyForceForXSeconds = 3f;
    public Vector3 startingForce = Vector3.forward * 10f;
    public BlobProperties props;

    /// <summary>
    /// Scales the joining and blob-to-blob push forces. It starts at 0 and rises by 0.5 per second,
    /// so a new blob reaches full force after 2 seconds.
    /// </summary>
    private float multiplier;
    private float shapeYRotation;
    private MushroomSporeReseptorShape chosenShape;
    /// <summary>
    /// Local offsets that the children move toward. The nine slots match the nine children that
    /// make a clump complete.
    /// </summary>
    private Vector3[] targetPositions;
    private static GameObject resource;
    private bool complete;
    /// <summary>
    /// Seconds spent shaking after completion. At 3 the mushroom spawns.
    /// </summary>
    private float countDownToMushroomSpawn;
    private float timeSinceCreated;
    /// <summary>
    /// Rises while a player ball is in range and decays after it leaves. Above 4 it switches on
    /// nearBallBehaviourActive.
    /// </summary>
    private float timeNearWhiteBall;
    private bool nearBallBehaviourActive;
    BallPerson closestBall;
    /// <summary>
    /// Scales the internal spacing. It oscillates during the completion shake and is otherwise 1.
    /// </summary>
    private float localSpacingMultiplier = 1f;

    AudioSource audioSource;

    /// <summary>
    /// Loads the prefab once into the static resource and instantiates a new blob at pos. The new
    /// blob's Awake and Start then register and position it.
    /// </summary>
    public static void CreateMushroomBlob(Vector3 pos)
    {
        if (resource == null)
        {
            resource = (GameObject)Resources.Load("_Prefabs/Hills/MushroomBlob");
        }
        GameObject gB = (GameObject)Instantiate(resource, pos, Quaternion.identity);
    }


    void Awake()
    {
        // Makes sure resource is loaded whichever way this blob was created.
        if (resource == null)
        {
            resource = (GameObject)Resources.Load("_Prefabs/Hills/MushroomBlob");
        }
        chosenShape = null;
        if (mushroomBlobs == null)
        {
            mushroomBlobs = new List<MushroomBlob>();
        }
        // Awake runs before any FixedUpdate, so other blobs see this one in their loops from its
        // first physics step.
        mushroomBlobs.Add(this);
        tv = Vector3.zero;
        velocity = Vector3.zero;

        targetPositions = new Vector3[9];
        for (int i = 0; i < targetPositions.Length; i++)
        {
            targetPositions[i] = Vector3.zero;
        }
        countDownToMushroomSpawn = 0f;
        complete = false;
        timeSinceCreated = 0f;

        // Each blob gets its own AudioSource, so its spawn, join and burst sounds play through a
        // source on this object.
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    void OnDestroy()
    {
        mushroomBlobs.Remove(this);
    }


    // Use this for initialization
    void Start()
    {
        timeSinceCreated = 0f;
        tv = this.transform.position;
        // Places the blob 2.5 units above the table top. FixedUpdate keeps velocity.y at zero, so
        // this height holds.
        tv.y = TableManager.instance.GetTableY() + 2.5f;
        this.transform.position = tv;

        // Blobs that exist within the first second of the level spawn silently.
        if (Time.timeSinceLevelLoad > 1f)
        {
            Rugs.SFXController.Play("MUSHROOM_BLOB_SPAWNED", audioSource, -1, -1, false);
        }
        localSpacingMultiplier = 1f;
    }



    private void AddBlobAsChild(Transform blob)
    {
        blob.SetParent(this.transform, true);
        // Completion depends on child count alone. The ninth child sets complete, which stops
        // further joins and starts the countdown in FixedUpdate.
        complete = this.transform.childCount >= 9;

        if (complete)
        {
            Rugs.SFXController.Play("MUSHROOM_BLOB_JOINED_NOW_COMPLETE", audioSource, -1, -1, false);
        }
        else
        {
            Rugs.SFXController.Play("MUSHROOM_BLOB_JOINED", audioSource, -1, -1, false);
        }
    }

    void UpdateBlobTargetPositions()
    {
        // One child sits at the centre and two children sit half a unit to either side. Three or
        // more are spread by DistributeAroundASphere and scaled by blobInternalSpacing times
        // localSpacingMultiplier.
        if (transform.childCount == 1)
        {
            targetPositions[0] = Vector3.zero;
            return;
        }

        if (transform.childCount == 2)
        {
            targetPositions[0] = Vector3.left * 0.5f;
            targetPositions[1] = Vector3.right * 0.5f;
            return;
        }

        // Slot i belongs to child i, and FixedUpdate's final loop reads it by the same index.
        for (int i = 0; i < transform.childCount; i++)
        {
            RugsUtilities.DistributeAroundASphere(transform.childCount, i, ref tv);
            tv *= props.blobInternalSpacing * localSpacingMultiplier;
            targetPositions[i] = tv;
        }
    }

    void FixedUpdate()
    {
        if (complete)
        {
            //convulse
            countDownToMushroomSpawn += Time.deltaTime;
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so 3f means three seconds
            // after completion.
            if (countDownToMushroomSpawn >= 3f)
            {

                //knock over nearbyball
                BallPerson pb = BallPerson.GetClosestBall(transform.position, 20f, BallPerson.BallPersonType.Count, BallPerson.BallPersonType.Count);
                if (pb != null)
                {
                    pb.KnockOver();
                    // The explosion centre is 17 units below the blob, so the ball is thrown
                    // upward and outward with a force of 4500 over a radius of 900.
                    pb.rb.AddExplosionForce(1500f * 3f, transform.position + Vector3.down * 17f, 300f * 3f);

                    if (pb.playerControlled)
                    {
                        pb.whiteBallController.Vibrate(0.7f, 0.5f);
                    }
                }

                Rugs.SFXController.Play("MUSHROOM_BLOBS_EXPLODING_INTO_MUSHROOM_BALL", audioSource, -1, -1, false);
                BallBehaviourMushroom.CreateMushroom(transform.position, BallBehaviourMushroom.MushroomBallStates.Growing);
                // The return skips the rest of this step for a blob that is being removed.
                Destroy(this.gameObject);
                return;
            }
            else
            {
                // Spacing swings between 0.25 and 1.75 at 20 radians per second, which makes the
                // clump pulse. The spin speed grows with the elapsed countdown.
                localSpacingMultiplier = 1f + Mathf.Sin(countDownToMushroomSpawn * 20f) * 0.75f;
                this.UpdateBlobTargetPositions();
                this.shapeYRotation += countDownToMushroomSpawn * Time.deltaTime * 500f;
            }
        }


        timeSinceCreated += Time.deltaTime;
        // Squared limits let the loops compare sqrMagnitude without taking square roots.
        float sqrMaxDistance = props.maxDistance * props.maxDistance;
        float sqrShroomBallMaxDist = props.ballMaxDistance * props.ballMaxDistance;
        velocity *= props.VelocityDecreaseFactor;

        float joinDistance = props.blobJoinDistance * props.blobJoinDistance;
        // Walks the shared list backward. Each other blob within maxDistance pulls this one toward
        // it and pushes it away when close.
        int i = mushroomBlobs.Count;
        MushroomBlob other;
        while (--i >= 0)
        {
            other = mushroomBlobs[i];
            if (other == this)
            {
                continue;
            }
            //move
            distance = this.transform.position - other.transform.position;
            distance.y = 0;
            // When two blobs share an XZ spot, this one takes a fixed left direction and the other
            // shifts one unit right, so the direction used below is not a zero vector.
            if (Mathf.Approximately(distance.sqrMagnitude, 0f))
            {
                distance = Vector3.left;
                other.transform.position += Vector3.right;
            }

            if (distance.sqrMagnitude > sqrMaxDistance)
            {
                continue;
            }

            // A merge needs both blobs older than 5 seconds, neither complete, this one holding at
            // least as many children, and an XZ distance under blobJoinDistance. Only one child
            // moves per pair per step: with 4 and 3 children, the larger clump gains one child on
            // each FixedUpdate until the other is empty.
            if (this.timeSinceCreated > 5f && other.timeSinceCreated > 5f &&
                !complete && !other.complete &&
                other.transform.childCount <= this.transform.childCount &&
                distance.sqrMagnitude < joinDistance)
            {
                // A blob that is already empty is destroyed instead of giving up a child.
                if (other.transform.childCount == 0)
                {
                    Destroy(other);
                    continue;
                }

                this.AddBlobAsChild(other.transform.GetChild(0));
                this.UpdateBlobTargetPositions();

                if (other.transform.childCount == 0)
                {
                    Destroy(other);
                    continue;
                }
            }

            // A constant pull toward every blob in range, scaled by multiplier so that new blobs
            // ease in.
            velocity -= distance.normalized * props.JoiningForce * multiplier;

            // Push-apart passes a smaller final argument while the near-ball behaviour is active.
            // Only the XZ part of the push is added.
            if (nearBallBehaviourActive)
            {
                if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, other.transform.position, ref tv,
                    props.pushAppartDistance,
                    props.pushAppartForce * multiplier,
                    0.05f))
                {
                    tv.y = 0;
                    velocity += tv;
                }
            }
            else
            {
                if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, other.transform.position, ref tv,
                    props.pushAppartDistance,
                    props.pushAppartForce * multiplier,
                    0.15f))
                {
                    tv.y = 0;
                    velocity += tv;
                }
            }
        }

        // multiplier ramps up by 0.5 per second and is clamped at 1. Starting from 0, it reaches
        // 0.5 after one second.
        if (multiplier < 1f)
        {
            multiplier += Time.deltaTime * 0.5f;
            if (multiplier >= 1f)
            {
                multiplier = 1f;
            }
        }



        // Each ball within ballMaxDistance pulls the blob toward it and pushes it off when close.
        // A fallen ball pushes ten times harder.
        bool nearBall = false;
        //balls push
        for (int bCount = 0; bCount < BallManager.GetBallCount(); bCount++)
        {
            BallPerson b = BallManager.GetBall(bCount);

            distance = this.transform.position - b.GetPosition();
            distance.y = 0;
            if (distance.sqrMagnitude > sqrShroomBallMaxDist)
            {
                continue;
            }

            velocity -= distance.normalized * props.JoiningForce;
            float pushForce = props.pushAppartBallForce;
            if (!b.isStanding())
            {
                pushForce *= 10f;
            }

            // Player-controlled balls also set closestBall when within 20 units, and they drive
            // the near-ball timer.
            if (b.playerControlled)
            {
                if (distance.sqrMagnitude < (20f * 20f))
                {
                    closestBall = b;
                }

                nearBall = true;
                if (nearBallBehaviourActive)
                {
                    // When the behaviour is active, the blob is drawn toward the player ball in
                    // proportion to distance and to time nearby, capped at 20. Its repulsion uses
                    // two ball radii as the distance and four times the force.
                    velocity -= distance * Time.deltaTime * Mathf.Min(20f, timeNearWhiteBall) * 0.25f;
                    if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, b.GetPosition(), ref tv,
                        b.ballRadius * 2f,
                        pushForce * 4f,
                        0.5f))
                    {
                        tv.y = 0;
                        velocity += tv;
                    }
                }
                else
                {
                    if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, b.GetPosition(), ref tv,
                        props.pushAppartBallDistance,
                        pushForce,
                        0.3f))
                    {
                        tv.y = 0;
                        velocity += tv;
                    }
                }
            }
            else
            {
                if (RugsUtilities.GetPushForceRelativeToDist(this.transform.position, b.GetPosition(), ref tv,
                    props.pushAppartBallDistance,
                    pushForce,
                    0.3f))
                {
                    tv.y = 0;
                    velocity += tv;
                }
            }
        }

        // Near a player ball, the timer grows, and past 4 seconds the near-ball behaviour turns on
        // and stays on. Away from it, the timer is capped at 4 and falls by 1 per second; once it
        // is negative, closestBall is cleared and the behaviour ends. After 7 seconds nearby,
        // leaving drops the timer from 4 to below 0 in just over 4 seconds.
        if (nearBall)
        {
            timeNearWhiteBall += Time.deltaTime;
            nearBallBehaviourActive = nearBallBehaviourActive || timeNearWhiteBall > 4f;
        }
        else if (timeNearWhiteBall >= 0)
        {
            timeNearWhiteBall = Mathf.Min(timeNearWhiteBall, 4f) - Time.deltaTime * 1f;
        }
        else
        {
            closestBall = null;
            nearBallBehaviourActive = false;
        }


        // Within 6 units of a table edge, a spring pushes back by 0.01 per unit of overshoot each
        // step. At x = maxXBound - 2 the overshoot is 4, so velocity.x drops by 0.04.
        if (this.transform.position.x > TableManager.instance.maxXBound - 6f)
        {
            velocity.x -= (this.transform.position.x - TableManager.instance.maxXBound + 6f) * 0.01f;
        }
        else if (this.transform.position.x < TableManager.instance.minXBound + 6f)
        {
            velocity.x -= (this.transform.position.x - TableManager.instance.minXBound - 6f) * 0.01f;
        }

        if (this.transform.position.z > TableManager.instance.maxZBound - 6f)
        {
            velocity.z -= (this.transform.position.z - TableManager.instance.maxZBound + 6f) * 0.01f;
        }
        else if (this.transform.position.z < TableManager.instance.minZBound + 6f)
        {
            velocity.z -= (this.transform.position.z - TableManager.instance.minZBound - 6f) * 0.01f;
        }

        //starting force
        if (applyForceForXSeconds > 0f)
        {
            applyForceForXSeconds -= Time.deltaTime;
            velocity += startingForce * Time.deltaTime;
        }


        // Sideways speed also spins the clump. The y velocity is cleared so the blob stays at the
        // height set in Start.
        shapeYRotation += velocity.x * Time.deltaTime * 10f;
        velocity.y = 0;


        this.transform.position += velocity * Time.deltaTime;
        // Tilts around the back axis by 10 degrees per unit of x speed, plus the accumulated yaw.
        this.transform.eulerAngles = Vector3.back * velocity.x * 10f + Vector3.up * shapeYRotation;



        // Children glide toward their slots at blobInternalLerpSpeed instead of jumping. Their
        // world rotation is reset, so they do not inherit the clump's tilt.
        for (int c = 0; c < this.transform.childCount; c++)
        {
            //when merging blobtargetpositions are messed up, so...
            Transform childTransform = this.transform.GetChild(c);
            childTransform.transform.localPosition = Vector3.MoveTowards(childTransform.transform.localPosition, targetPositions[c], props.blobInternalLerpSpeed * Time.deltaTime);
            childTransform.transform.rotation = Quaternion.identity;
        }
    }
}
