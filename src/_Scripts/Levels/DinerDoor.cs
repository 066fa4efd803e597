/*
 * Plays swing sounds for a hinged door by watching whether its squared angular speed is over 1,
 * with 0.15 s between changes. When the joint breaks it plays one last sound and stops watching.
 * It adds two audio sources so the one-shot swing sound and the loop can overlap.
 */
using UnityEngine;
using Rugs;

public class DinerDoor : MonoBehaviour {
    private AudioSource audioSource;
    private AudioSource audioSourceLoops;
    private Rigidbody rb;
    private bool swinging;

    private bool broken;

    private float timeSinceLastChange;

    void Start() {
        rb = GetComponent<Rigidbody>();
        broken = false;
        swinging = false;
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSourceLoops = gameObject.AddComponent<AudioSource>();
    }

    void FixedUpdate() {
        if (broken) return;

        timeSinceLastChange += Time.deltaTime;

        // State flips only when it differs from the measured one and 0.15 s have passed, so jitter
        // across the threshold is ignored.
        if (swinging != (rb.angularVelocity.sqrMagnitude > 1.0f)) {
            if (timeSinceLastChange > 0.15f) {
                swinging = !swinging;
                timeSinceLastChange = 0;
                if (swinging) {
                    SFXController.Play("DINER_DOOR_SWING", audioSource);
                    SFXController.Play("DINER_DOOR_SWING_LOOP", audioSourceLoops, -1, -1, false);
                }
                else {
                    SFXController.Play("DINER_DOOR_SWING_END", audioSourceLoops);
                }
            }
        }
    }

    void OnJointBreak(float breakForce) {
        if (broken) return;
        broken = true;
        SFXController.Play("DINER_DOOR_OFF", audioSourceLoops, -1, -1, false);
        swinging = false;
    }
}
