/*
 * Steers a fast-moving ball person that enters this trigger onto the straight path between a front
 * and a back marker. It then sends the ball out along that path. Awake caches the mesh collider.
 * Start adds an audio source and stores the unit direction between the markers. OnTriggerEnter
 * uses that direction both to judge the approach angle and to set the new velocity.
 */
using UnityEngine;
using Rugs;

public class BankCounterHole : MonoBehaviour {

    public float bumpD = 0.8f;
    public float bumpA = 0.1f;

    public Transform frontMarker;
    public Transform backMarker;

    Vector3 unitDistanceBetweenMarkers;

    Vector3 tv;
    internal MeshCollider meshCollider;
    RugsElasticEaserVector3 scaleElastic;

    Vector3 newEaseBash;

    bool opened = true;
    public SpriteRenderer doorSpriteRenerer;

    public Vector3 affectedAxisMin;
    public Vector3 affectedAxisMax;
    public Transform easeThisTransform;

    bool dead;

    AudioSource audioSource;

    void Awake()
    {
        meshCollider = GetComponent<MeshCollider>();
    }

    // Use this for initialization
    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();

        // Unit direction from the front marker to the back marker, cached once, so moving the
        // markers after Start does not change it.
        unitDistanceBetweenMarkers = backMarker.position - frontMarker.position;
        unitDistanceBetweenMarkers.Normalize();
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnTriggerEnter(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null)
        {
            // Only bodies faster than 50 units per second are affected, since 50 squared is 2500;
            // a ball moving at 40 passes untouched.
            if (bp.rb.velocity.sqrMagnitude > 2500)
            {
                bool liteHit = false;

                float closestFrontD = RugsUtilities.Vector3XZSqrDistance(bp.rb.transform.position, frontMarker.position);
                float closestBackD = RugsUtilities.Vector3XZSqrDistance(bp.rb.transform.position, backMarker.position);

                float dot = Vector3.Dot(bp.rb.velocity.normalized, unitDistanceBetweenMarkers);

                float dx = 0;
                float dz = 0;

                float newVariationMultiplier = 0;

                // The ball must be within 10 units on the XZ plane (squared distance under 100) of
                // one marker and heading toward the other, at most about 63 degrees off the axis
                // (dot above 0.45).
                if ((closestFrontD < 100 && dot > 0.45f) || (closestBackD < 100 && dot < -0.45f))
                {
                    newVariationMultiplier = dot > 0 ? 0.95f : -0.95f;
                    liteHit = true;
                }

                if (liteHit)
                {
                    // The helper writes x and z into dx and dz, and these replace the ball's
                    // position while its height is kept.
                    RugsUtilities.getDistanceSquaredBetweenLineAndPoint(frontMarker.position.x, frontMarker.position.z, backMarker.position.x, backMarker.position.z, bp.GetX(), bp.GetZ(), ref dx, ref dz);

                    tv = bp.GetPosition();
                    tv.x = dx;
                    tv.z = dz;
                    bp.rb.MovePosition(tv);

                    // Speed is scaled to 95 percent and redirected along the axis, with the sign
                    // of dot picking the direction; a ball at 60 heading toward the back leaves at
                    // 57.
                    bp.rb.velocity = unitDistanceBetweenMarkers * bp.rb.velocity.magnitude * newVariationMultiplier;
                }
            }
        }
    }
}
