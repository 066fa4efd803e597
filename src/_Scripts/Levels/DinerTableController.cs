/*
 * Bumps ball people that hit the table while rolling on the table: it plays an animation and a
 * sound, relaunches them at a fixed speed and pops them up. Start works out a flat unit direction
 * to a given steer transform plus offset, or else to the nearest pocket. A hit already heading
 * within about 60 degrees of it is snapped onto that direction.
 */
using UnityEngine;
using Rugs;

public class DinerTableController : MonoBehaviour {
    private AudioSource audioSource;
    private Animator anim;

    public Transform steerReboundsToThisTransform;
    public float bounceUpForce = 2000;

    public float reboundForce = 190;
    public Vector3 steerReboundsToThisTransformOffset = Vector3.zero;
    Vector3 velocityNormalized;
    Vector3 difToPocketNormalized;

    void Start() {
        audioSource = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();

        TablePoly.TableHole nearestHole = TableManager.instance.GetClosestPocket(transform.position);

        if (steerReboundsToThisTransform != null) {
            difToPocketNormalized = (steerReboundsToThisTransform.position + steerReboundsToThisTransformOffset) - transform.position;
            // y is zeroed before normalising so the direction stays horizontal.
            difToPocketNormalized.y = 0;
            difToPocketNormalized.Normalize();
        }
        else if (nearestHole != null) {
            difToPocketNormalized = nearestHole.GetGlobalPosition() - transform.position;
            difToPocketNormalized.y = 0;
            difToPocketNormalized.Normalize();
        }
        else {
            // A zero vector gives a dot product of 0, so no hit is ever steered.
            difToPocketNormalized = Vector3.zero;  //  dont bother, no reference point
        }
    }


    // Update is called once per frame
    void Update() {

    }

    void OnCollisionEnter(Collision col) {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

        if (bp != null && !bp.isStanding() && bp.isOnTable()) {
            if (anim != null) {
                anim.Play("Bump");
            }
            SFXController.Play("DINER_TABLE_BUMP", audioSource);
            velocityNormalized = bp.rb.velocity.normalized;

            // Both vectors are unit length, so a dot over 0.5 means under 60 degrees apart.
            if (Vector3.Dot(velocityNormalized, difToPocketNormalized) > 0.5f) {
                velocityNormalized = difToPocketNormalized;
            }
            // Outgoing speed is always reboundForce, e.g. 190, whatever the incoming speed.
            bp.rb.velocity = velocityNormalized * reboundForce;
            bp.rb.AddForce(Vector3.up * bounceUpForce);
        }
    }
}
