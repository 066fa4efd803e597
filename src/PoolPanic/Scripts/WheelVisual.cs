/*
 * Each frame, moves the wheel mesh to the WheelCollider's world pose and checks the wheel's
 * sideways slip. When the slip is over the threshold, it plays smoke and lays skid marks from a
 * pool of trail renderers. wasSmoking holds last frame's state, so smoke and trails change only
 * when slipping starts or stops. smokeTime and prevSmokeTime decide whether a new skid reuses the
 * current trail.
 */
using UnityEngine;

public class WheelVisual : MonoBehaviour {

    /// <summary>
    /// Compared against the absolute sideways slip, so skids in either direction count.
    /// </summary>
    public float MinSlipForSmoke = 0.4f;

    WheelCollider wheelCollider;
    new ParticleSystem particleSystem;
    CarController car;
    public float Offset;
    float slip;
    bool isSmoking;
    TrailRenderer[] trails;
    int trail_i = 0;
    bool wasSmoking;
    MeshRenderer mesh;
    /// <summary>
    /// smokeTime counts seconds of the current skid, and prevSmokeTime keeps the length of the last
    /// finished one.
    /// </summary>
    float smokeTime, prevSmokeTime;

	// Use this for initialization
	void Start () {
        wheelCollider = GetComponent<WheelCollider>();

        particleSystem = GetComponentInChildren<ParticleSystem>();
        trails = GetComponentsInChildren<TrailRenderer>();
        mesh = GetComponentInChildren<MeshRenderer>();

        car = GetComponentInParent<CarController>();
        trail_i = 0;
        for(int i = 0; i < trails.Length; i++) {
            // Detached so finished skid marks stay in world space instead of following the car.
            trails[i].transform.parent = null;
        }

    }
	
	// Update is called once per frame
	void Update () {

        if(mesh != null) {
            Quaternion rot;
            Vector3 pos = new Vector3();
            wheelCollider.GetWorldPose(out pos, out rot);            
            mesh.transform.position = pos + Vector3.up * Offset;
            mesh.transform.rotation = rot;
        }

        // show smoke if wheels slip
        WheelHit hit;
        wheelCollider.GetGroundHit(out hit);
        slip = Mathf.Abs(hit.sidewaysSlip);
        if (slip > MinSlipForSmoke) {
            isSmoking = true;
        } else {
            isSmoking = false;
        }

        if (particleSystem != null && wasSmoking != isSmoking) {
            if (isSmoking) {
                particleSystem.Play();
            } else {
                particleSystem.Stop();
            }
        }

        // update skid trails
        if (trails.Length > 0) {
            if (wasSmoking != isSmoking) {
                if (isSmoking) {
                    // Example: a last skid of 0.05 s reuses the same trail, while one of 0.3 s
                    // with 3 trails moves the index from 2 to (2+1)%3 = 0.
                    if (prevSmokeTime > 0.1f) { // avoid skipping trails on single ground collisions
                        trail_i = (trail_i + 1) % trails.Length; // start new trail
                    }
                    // Cleared before reparenting so no streak is drawn from where the trail was
                    // left.
                    trails[trail_i].Clear();
                    trails[trail_i].transform.parent = transform;
                    trails[trail_i].transform.localPosition = Vector3.zero;
                } else {
                    trails[trail_i].transform.parent = null;
                }
            }
            if (isSmoking) {
                Vector3 v = trails[trail_i].transform.position;
                // Keeps the trail 0.1 above the contact point so it lies on the ground.
                v.y = hit.point.y + 0.1f;
                trails[trail_i].transform.position = v;
            }
        }

        if(wasSmoking != isSmoking && !isSmoking) {
            // Must run before smokeTime is reset below, or the finished skid's length is lost.
            prevSmokeTime = smokeTime;
        }

        if (isSmoking) {
            smokeTime += Time.deltaTime;
        } else {
            smokeTime = 0f;
        }

        wasSmoking = isSmoking;
	}
}
