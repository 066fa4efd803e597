/*
 * Turns a crane base about y toward one of the preset crainAngles, stepped by two bash buttons and
 * eased by an elastic easer, with an optional constant auto-spin added on top. Each physics step
 * also pins the rope to its anchor. Ball-person hits add to spinningSpeed, which decays by a
 * friction factor each step.
 */
using UnityEngine;
using Rugs;

public class DeforistationCrain : MonoBehaviour {
    public Transform spinningBaseTransform;

    public Transform ropeTransform;

    public Transform ropeAnchorTransform;

    public float spinningSpeed = 0.0f;

    public float autoSpinningSpeed = 0.0f;

    public float spinFrictionMultiplier = 0.98f;

    public float wheelSpeedMultiplier = 0.5f;

    public float snapToAngles = 45.0f;

    public Vector3 tv;

    public BallWheelRun wheelRun;

    public float[] crainAngles;

    public BashButton leftBasher;
    public BashButton rightBasher;

    int currentCrainAngleIndex = 0;

    private float settleTime = 0.0f;

    public RugsElasticEaserFloat rotationEaser;

    private float angleOffset = 0;

    // Use this for initialization
    void Start() {
        settleTime = 0;
        // Only leftBasher is checked, and both handlers are hooked when it is set.
        if (leftBasher != null) {
            leftBasher.delegateOnPress += OnBashBashed;
            rightBasher.delegateOnPress += OnBashBashed;
        }
    }

    /// <summary>
    /// The right button steps the index down and any other button steps it up. On wrap a full turn
    /// is added to or taken from the offset so the target keeps going the same way, e.g. angles
    /// {0,90,180,270} at index 3 wrap to index 0 with a target of 360.
    /// </summary>
    public void OnBashBashed(BashButton button, bool hard) {
        if (button == rightBasher) {
            currentCrainAngleIndex--;
            if (currentCrainAngleIndex < 0) {
                currentCrainAngleIndex = crainAngles.Length - 1;
                angleOffset -= 360;
            }
        }
        else {
            currentCrainAngleIndex++;
            if (currentCrainAngleIndex >= crainAngles.Length) {
                currentCrainAngleIndex = 0;
                angleOffset += 360;
            }
        }
        rotationEaser.target = crainAngles[currentCrainAngleIndex] + angleOffset;
    }

    // Update is called once per frame
    void FixedUpdate() {
        rotationEaser.Update();
        // Shifting both current and target keeps the easer's gap the same, so auto-spin does not
        // fight the easing.
        if (!Rugs.RugsUtilities.FastApproximately(autoSpinningSpeed, 0, 0.1f)) {
            rotationEaser.current += autoSpinningSpeed * Time.deltaTime;
            rotationEaser.target += autoSpinningSpeed * Time.deltaTime;
        }
        tv.y = rotationEaser.current;
        spinningBaseTransform.transform.eulerAngles = tv;

        if (ropeTransform != null)// may have died
        {
            ropeTransform.position = ropeAnchorTransform.position;
        }

        // Decays geometrically, e.g. 0.98 per step. Anything under 0.01, negative values included,
        // becomes 0.
        spinningSpeed *= spinFrictionMultiplier;

        if (spinningSpeed < 0.01f) {
            spinningSpeed = 0;
        }



    }

    private void OnCollisionEnter(Collision col) {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        if (bp != null) {
            // Each ball-person hit adds 0.4 times the collision impulse magnitude.
            spinningSpeed += col.impactForceSum.magnitude * 0.4f;
        }
    }
}
