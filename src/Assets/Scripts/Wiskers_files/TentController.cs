/*
 * Runs a bouncy tent that reacts when a ball person hits it hard. Each frame the scale of
 * easeThisTransform is copied from an elastic Vector3 easer, so knocking the easer's current value
 * away from its target makes the tent wobble. A hard hit either rolls the ball through the tent,
 * if it comes in near one marker and roughly along the front-to-back axis, or squashes the tent.
 * Squashes while open count toward a collapse. Awake must run before Start because SetOpen uses
 * the mesh collider. The static list holds every live tent.
 */
using System;
using Rugs;
using System.Collections.Generic;
using UnityEngine;

public class TentController : MonoBehaviour
{

    /// <summary>
    /// Created by the first Awake, added to by each tent, and emptied again as tents are destroyed.
    /// </summary>
    public static List<TentController> tents = null;

    public float bumpD=0.8f;
    public float bumpA=.1f;

    //these markers will manully face the same direction as the tent when in game
    public Transform frontMarker;
    public Transform backMarker;
    /// <summary>
    /// Unit vector pointing from frontMarker to backMarker, computed once in Start; the markers are
    /// not re-read after that.
    /// </summary>
    Vector3 unitDistanceBetweenMarkers;
    Vector3 tv;

    internal MeshCollider meshCollider;


    RugsElasticEaserVector3 scaleElastic;

    Vector3 newEaseBash;

    public SpriteRenderer doorSpriteRenerer;

    public Vector3 affectedAxisMin;
    public Vector3 affectedAxisMax;

    public Transform easeThisTransform;

    int bumpCount = 0;
    /// <summary>
    /// After this many squashing hits while open, the tent collapses.
    /// </summary>
    int bumpCountForCollapse = 3;

    bool opened = true;

    bool dead = false;

    AudioSource audioSource;
    private void Awake()
    {
        if (tents == null)
        {
            tents = new List<TentController>();
        }
        tents.Add(this);

        meshCollider = GetComponent<MeshCollider>();
    }

    void Start()
    {

        audioSource = gameObject.AddComponent<AudioSource>();
        unitDistanceBetweenMarkers = backMarker.position - frontMarker.position;
        unitDistanceBetweenMarkers.Normalize();

        scaleElastic = new RugsElasticEaserVector3();

        if (easeThisTransform == null)
        {
            easeThisTransform = transform;
        }
        // Current and target start equal, so the tent rests at its authored scale until a hit
        // disturbs it.
        scaleElastic.current = scaleElastic.target = easeThisTransform.localScale;
        SetOpen(opened);
    }
    private void OnDestroy()
    {
        tents.Remove(this);
    }

    public void SetOpen(bool val)
    {
        opened = val;
        if (doorSpriteRenerer != null)
        {
            doorSpriteRenerer.enabled = !opened;
        }
        // A closed tent shows its door sprite and uses a convex collider; an open tent hides the
        // door and keeps the non-convex mesh.
        meshCollider.convex = !opened;

    }

    // Update is called once per frame
    void Update()
    {
        // While alive, bumpD and bumpA are re-applied every frame so inspector edits take effect
        // at once; after collapse the softer collapse values set in OnCollisionEnter are kept.
        if (!dead)
        {
            scaleElastic.dampening = bumpD;
            scaleElastic.v1 = bumpA;
        }
        scaleElastic.Update();

        easeThisTransform.localScale = scaleElastic.current;
    }

    public void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null)
        {
            // Only hits with relative speed above 50 count; comparing squared values avoids a
            // square root.
            if (col.relativeVelocity.sqrMagnitude > 50 * 50)
            {
                bool doRollOver = false;
                float dist1 = RugsUtilities.Vector3XZSqrDistance(bp.rb.transform.position, frontMarker.position);
                float dist2 = RugsUtilities.Vector3XZSqrDistance(bp.rb.transform.position, backMarker.position);


                float dot = Vector3.Dot(col.relativeVelocity.normalized, unitDistanceBetweenMarkers);

                float cpx = 0;
                float cpz = 0;

                float velocityOffset = 0;

                // 100 is a squared XZ distance, so the ball must be within 10 units of a marker.
                // The dot product must also exceed 0.65 in magnitude, about 49 degrees off the
                // axis, with the sign matching that end.
                if ((dist1 < 100 && dot > 0.65f) || (dist2 < 100 && dot < -0.65f))
                {
                    velocityOffset = dot > 0 ? 0.65f : -0.65f;
                    doRollOver = true;
                }


                if (doRollOver)
                {
                    // The helper writes the closest point on the front-back line into cpx and cpz.
                    // The ball is moved there, keeping its height, so it travels straight down the
                    // tent's middle.
                    RugsUtilities.getDistanceSquaredBetweenLineAndPoint(frontMarker.position.x, frontMarker.position.z, backMarker.position.x, backMarker.position.z, bp.GetX(), bp.GetZ(), ref cpx, ref cpz);
                    tv = bp.GetPosition();
                    tv.x = cpx;
                    tv.z = cpz;
                    bp.rb.MovePosition(tv);

                    // Example: relative speed 60 with dot 0.8 gives velocityOffset 0.65, so the
                    // ball leaves at 39 units per second along the front-to-back axis. A negative
                    // dot sends it the other way.
                    bp.rb.velocity = unitDistanceBetweenMarkers * col.relativeVelocity.magnitude * velocityOffset;

                    scaleElastic.current.y = (scaleElastic.target.y * 1.3f);
                    scaleElastic.current.z = (scaleElastic.target.z * 0.9f);

                }
                else
                {
                    SFXController.Play("SCOUTCAMP_TENT_HIT", audioSource);


                    newEaseBash = scaleElastic.target;
                    // Each axis of the target scale is multiplied by its own random factor between
                    // affectedAxisMin and affectedAxisMax. The result becomes the current scale,
                    // and the easer springs back from it.
                    newEaseBash.x *= UnityEngine.Random.Range(affectedAxisMin.x, affectedAxisMax.x);
                    newEaseBash.y *= UnityEngine.Random.Range(affectedAxisMin.y, affectedAxisMax.y);
                    newEaseBash.z *= UnityEngine.Random.Range(affectedAxisMin.z, affectedAxisMax.z);
                    
                    scaleElastic.current = newEaseBash;


                    if (opened)
                    {
                        bumpCount++;
                        if (bumpCount >= bumpCountForCollapse)
                        {
                            // Collapse disables collisions and retargets the scale to a flattened,
                            // taller shape, 7% depth and 1.6x height, with new easing values that
                            // Update no longer overwrites because dead is set.
                            meshCollider.enabled = false;
                            scaleElastic.target.z *= 0.07f;
                            scaleElastic.target.y *= 1.6f;

                            scaleElastic.dampening = 0.66f;
                            scaleElastic.v1 = 0.025f;

                            dead = true;
                            SFXController.Play("SCOUTCAMP_TENT_COLLAPSE", audioSource);

                        }
                    }
                }



            }
        }
    }

}
