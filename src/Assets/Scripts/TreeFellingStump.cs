/*
 * Fells a tree once. A collision on this object, or one relayed through a ColliderWithDelegates on
 * the tree's rigidbody, can call KnockOver. KnockOver makes that rigidbody non-kinematic, pushes
 * it with a set force, hides a mesh, and plays a sound and any child particle system.
 */
using UnityEngine;
using Rugs;

public class TreeFellingStump : MonoBehaviour {
    public Rigidbody activateThisRigidBody;

    private ColliderWithDelegates colWithDel;
    public MeshRenderer disableThisMeshRenderer;
    public Vector3 applyThisForce;

    private ParticleSystem ps;
    private bool felled;
    private AudioSource audioSource;

    // Use this for initialization
    void Start () {
        felled = false;
        colWithDel = activateThisRigidBody.GetComponent<ColliderWithDelegates>();
        if (colWithDel != null) {
            // Relays collisions from the tree's own collider to the same handler. KnockOver
            // removes this subscription again.
            colWithDel.OnCollisionEnterDelegate += OnCollisionEnter;
        }

        ps = GetComponentInChildren<ParticleSystem>();
        // The AudioSource is added at runtime so SFXController has a source on this object to play
        // through.
        audioSource = gameObject.AddComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    private void KnockOver() {
        if (colWithDel != null) {
            colWithDel.OnCollisionEnterDelegate -= OnCollisionEnter;
        }

        // felled blocks any later collision on this object, which still gets OnCollisionEnter
        // directly after the delegate is removed.
        felled = true;

        activateThisRigidBody.isKinematic = false;
        activateThisRigidBody.AddForce(applyThisForce);
        disableThisMeshRenderer.enabled = false;
        SFXController.Play("BUMP_KNOCKED_TREE_OVER", audioSource);

        if (ps != null) {
            ps.Play();
        }
    }

    private void OnCollisionEnter(Collision col) {
        if (felled) {
            return;
        }
        BallPerson fromCol = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (fromCol != null) {
            // A ball person fells the tree only if it passes the speed check with 60. Any other
            // rigidbody, except the tree's own, fells it at any speed.
            if (fromCol.isFastEnoughToKnockOver(60f)) {
                KnockOver();
            }
        } else {
            if (col.rigidbody != null && col.rigidbody != activateThisRigidBody) {
                KnockOver();
            }
        }
    }
}
