/*
 * Drives a base, shoulder, elbow and hand so the hand reaches toward a tracked transform, by
 * default the first white ball's rigidbody. Each physics step, FixedUpdate turns the tracked
 * point, raised by trackerYOffset, into target joint angles, and UpdateFromTargets eases the
 * joints toward them. The root's rotation is reset to identity there and in LateUpdate, so only
 * the joints rotate. Clearing moving freezes the arm in place.
 */
using UnityEngine;

[SelectionBase]
public class ArmController : MonoBehaviour {

    public Transform baseTransform;
    public Transform shoulderTransform;
    public Transform elbowTransform;
    public Transform handTransform;

    public Transform trackThisTransform;

    float shoulderToElbowDistance;
    float elbowToHandDistance;
    float shoulderToHandDistance;

    float targetBaseRotationY;
    float targetShoulderRotationX;
    float targetElbowRotationX;

    float currentBaseRotationY;
    float currentShoulderRotationX;
    float currentElbowRotationX;

    Vector3 distanceToTargetVector;
    Vector3 clampedDistanceToTargetVector;
    Vector3 tv;

    public bool moving = true;

    public float binAngle = 20;
    public float trackerYOffset = 8;
    public float deltaMultiplier = 1;
    public float minY = 1;

    public bool AutoFocusCamera = true;

	// Use this for initialization
	void Start () 
    {
        moving = true;

        shoulderToElbowDistance = Vector3.Distance(shoulderTransform.position, elbowTransform.position);
        elbowToHandDistance = Vector3.Distance(elbowTransform.position, handTransform.position);
        // This is the reach with the arm fully straight; targets farther away are clamped to this
        // radius.
        shoulderToHandDistance = shoulderToElbowDistance + elbowToHandDistance;

        if (AutoFocusCamera)
        {
            CameraManager.instance.AddFocusItem(elbowTransform.gameObject, 0);
        }

        currentBaseRotationY = currentShoulderRotationX = currentElbowRotationX = 0;

        if (trackThisTransform == null)
            trackThisTransform = BallPerson.WhiteBall1.rb.transform;
    }
	
    private void FixedUpdate()
    {
        if (!moving)
            return;

        transform.rotation = Quaternion.identity;
        SetTargetRotationsBasedOnTargetPosition(trackThisTransform.position + Vector3.up * trackerYOffset);
        UpdateFromTargets();
    }

    void LateUpdate () 
    {
        if (!moving)
            return;

        transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// LerpAngle with t = deltaTime × deltaMultiplier closes a fixed fraction of the remaining
    /// angle each step, so the joints slow as they near their targets.
    /// </summary>
    void UpdateFromTargets()
    {
        tv = Vector3.zero;
        currentElbowRotationX = Mathf.LerpAngle(currentElbowRotationX, targetElbowRotationX, Time.deltaTime * deltaMultiplier);
        tv.x = currentElbowRotationX;
        elbowTransform.localEulerAngles = tv;

        currentShoulderRotationX = Mathf.LerpAngle(currentShoulderRotationX, targetShoulderRotationX, Time.deltaTime * deltaMultiplier);
        tv.x = currentShoulderRotationX;
        shoulderTransform.localEulerAngles = tv;

        // Cancels the summed shoulder and elbow pitch so the hand's pitch relative to the arm root
        // follows binAngle.
        tv.x = binAngle - (currentElbowRotationX + currentShoulderRotationX);
        handTransform.localEulerAngles = tv;

        tv = Vector3.zero;
        currentBaseRotationY = Mathf.LerpAngle(currentBaseRotationY, targetBaseRotationY, Time.deltaTime * deltaMultiplier);
        tv.y = currentBaseRotationY;
        baseTransform.localEulerAngles = tv;
    }

    void SetTargetRotationsBasedOnTargetPosition(Vector3 target)
    {
        target.y = Mathf.Max(minY, target.y);

        clampedDistanceToTargetVector = distanceToTargetVector = baseTransform.position - target;
        float mag = distanceToTargetVector.magnitude;
        // When the target is out of reach, the offset is shortened to full reach along the same
        // direction, so the arm straightens toward the target.
        if (mag > shoulderToHandDistance)
        {
            mag = shoulderToHandDistance;
            clampedDistanceToTargetVector = distanceToTargetVector.normalized * shoulderToHandDistance;
        }

        targetBaseRotationY = Rugs.RugsUtilities.getAngle(-clampedDistanceToTargetVector.x, clampedDistanceToTargetVector.z);
        Rugs.RugsUtilities.GetProjectedPoint2D(clampedDistanceToTargetVector.x, clampedDistanceToTargetVector.z, targetBaseRotationY * Mathf.Deg2Rad, ref clampedDistanceToTargetVector);

        // Solves the bend as an isosceles triangle with the upper-arm length on both sides: half
        // the reach over that length is the sine of the half-angle. Example: mag equal to
        // shoulderToElbowDistance gives asin(0.5) = 30°, so the elbow target is 180 − 60 = 120°
        // before fixAngle; the clamp keeps asin defined.
        float asinInput = Mathf.Clamp((mag * 0.50f) / shoulderToElbowDistance, -1, 1);
        float asinOutput = Mathf.Asin(asinInput) * Mathf.Rad2Deg;

        targetElbowRotationX = Rugs.RugsUtilities.fixAngle(180 - asinOutput * 2);

        targetShoulderRotationX = (asinOutput - 90f);
        targetShoulderRotationX -= Rugs.RugsUtilities.getAngle(clampedDistanceToTargetVector.z, clampedDistanceToTargetVector.y) + 90f;
        targetShoulderRotationX = Rugs.RugsUtilities.fixAngle(targetShoulderRotationX);
    }
}
