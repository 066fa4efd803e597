/*
 * Moves and rotates a face transform on a ball person, which sits three parents up, to fake either
 * a rolling sphere or a face turning toward the ball's facing angle. In FixedUpdate, a rolling
 * state or forceRoll turns movement since the last update into a spin about z and a vertical
 * offset that is passed to ClampWrap. Otherwise the face eases toward the facing angle, with
 * optional tilt. Sprites under rotateChildrenIn3DSpace are turned toward world forward, and their
 * x scale or flipX follows which side of the container centre they lie on, to fake depth.
 * startRolling and EaseRollAngleBackToForwards let callers reset or relax the roll state.
 */
using Rugs;
using UnityEngine;

public class FaceManager : MonoBehaviour
{
    /// <summary>
    /// Face offset in normalised units, set from the ball's facing angle divided by 210 and added
    /// directly to the local x position.
    /// </summary>
    public float facingAngle;

    /// <summary>
    /// Clamped to 0 to 90 degrees; it moves the face by tilt/450 down in z and up in y, so 90 gives
    /// 0.2.
    /// </summary>
    public float faceTilt;

    public bool debug;

    private Vector3 restPosition;

    private Vector3 lookPosition;

    private Vector3 hatPosition;

    /// <summary>
    /// Used as a scratch vector, both for the hat's Euler angles and for child sprite scales.
    /// </summary>
    private Vector3 hatRotation;

    public Vector3 startPosition;

    public Vector3 vOne;

    public Vector3 vForward;

    public Vector3 vRight;

    private Quaternion tempQuarternion;

    private Quaternion lastChildRotationQuaternion;

    /// <summary>
    /// Roll spin in radians about local z.
    /// </summary>
    private float pulseAngle;

    private float rollStartX;

    public float rollStartY;

    public GameObject hat;

    public GameObject hatResource;

    public BallPerson ballPerson;

    public GameObject rotateChildrenIn3DSpace;

    /// <summary>
    /// Cached once in Start and not refreshed if children change later.
    /// </summary>
    private SpriteRenderer[] rotateChildrenSpriteRenderers;

    public bool forceRoll;

    private Quaternion faceRotation;

    /// <summary>
    /// When true, sides are shown by easing the x scale between positive and negative; when false,
    /// flipX is used.
    /// </summary>
    public bool scaleFlipRotatables = true;

    /// <summary>
    /// The first child sprite's starting x scale, used for all three axes of the scale vector
    /// before x is overridden; it stays -1 if there are no children.
    /// </summary>
    private float rotatablesScale = -1f;

    /// <summary>
    /// Added to the ball's own movement in the roll maths.
    /// </summary>
    public Vector3 extraMovementSinceLastUpdate = Vector3.zero;

    private void Awake()
    {
        this.facingAngle = 0f;
        this.faceTilt = 0f;
        this.faceRotation = Quaternion.identity;
        // Requires the face to be exactly three levels below the BallPerson; a shallower hierarchy
        // throws.
        this.ballPerson = base.transform.parent.parent.parent.GetComponent<BallPerson>();
        this.startPosition = (this.restPosition = base.transform.localPosition);
    }

    private void Start()
    {
        this.vRight = Vector3.right;
        this.vForward = Vector3.forward;
        this.vOne = Vector3.one;
        if (this.rotateChildrenIn3DSpace != null)
        {
            this.rotateChildrenSpriteRenderers = this.rotateChildrenIn3DSpace.GetComponentsInChildren<SpriteRenderer>();
            if (this.rotateChildrenSpriteRenderers.Length > 0)
            {
                this.rotatablesScale = this.rotateChildrenSpriteRenderers[0].transform.localScale.x;
            }
        }
        this.tempQuarternion = default(Quaternion);
        base.transform.localPosition = this.startPosition;
    }

    public void startRolling()
    {
        // The local z is stored in rollStartY, and the spin resets to zero.
        this.rollStartX = base.transform.localPosition.x;
        this.rollStartY = base.transform.localPosition.z;
        this.pulseAngle = 0f;
    }

    public void EaseRollAngleBackToForwards(float ease = 0.98f)
    {
        // Each call scales by ease, so at 0.98 about 35 calls halve the values (0.98^35 ≈ 0.49);
        // the Lerp with t 0.98 brings lookPosition nearly to rest in a single call.
        this.pulseAngle *= ease;
        this.rollStartY *= ease;
        this.facingAngle *= ease;
        this.lookPosition = Vector3.Lerp(this.lookPosition, this.restPosition, ease);
    }

    private void FixedUpdate()
    {
        if (this.ballPerson.ballPersonState == BallPerson.BallPersonState.StateRolling || this.forceRoll)
        {
            // Spin change is distance over diameter in radians, with the sign reversed: a radius
            // 0.5 ball that moves 0.5 along x turns by -0.5 rad, applied as degrees using 57.29578
            // degrees per radian.
            this.pulseAngle -= (this.extraMovementSinceLastUpdate.x + this.ballPerson.movementSinceLastUpdate.x) / (this.ballPerson.ballRadius * 2f);
            base.transform.localRotation = Quaternion.Euler(0f, 0f, this.pulseAngle * 57.29578f);
            // Forward movement over the diameter accumulates into the vertical face offset, which
            // is passed to ClampWrap with bounds -1 and 1.
            this.rollStartY += (this.extraMovementSinceLastUpdate.z + this.ballPerson.movementSinceLastUpdate.z) / (this.ballPerson.ballRadius * 2f);
            this.lookPosition.y = this.rollStartY;
            this.lookPosition.y = RugsUtilities.ClampWrap(-1f, 1f, this.lookPosition.y);
            base.transform.localPosition = this.lookPosition;
            if (this.rotateChildrenIn3DSpace != null)
            {
                // Maps the offset range of -1 to 1 onto -180 to 180 degrees about the right axis,
                // combined with the spin about forward.
                this.tempQuarternion = Quaternion.AngleAxis(this.lookPosition.y * 180f, this.vRight) * Quaternion.AngleAxis(this.pulseAngle * 57.29578f, this.vForward);
                this.rotateChildrenIn3DSpace.transform.localRotation = this.tempQuarternion;
                // The rotation that, in the container's local space, points along world forward,
                // so every sprite is then turned that way.
                this.tempQuarternion = Quaternion.LookRotation(this.rotateChildrenIn3DSpace.transform.InverseTransformDirection(this.vForward));
                this.hatRotation = Vector3.zero;
                float centerX = this.rotateChildrenIn3DSpace.transform.position.x;
                int i = this.rotateChildrenSpriteRenderers.Length;
                while (--i >= 0)
                {
                    SpriteRenderer spriteRenderer = this.rotateChildrenSpriteRenderers[i];
                    spriteRenderer.transform.localRotation = this.tempQuarternion;
                    if (this.scaleFlipRotatables)
                    {
                        this.hatRotation = this.vOne * this.rotatablesScale;
                        // The target is the sprite's x distance from the container centre, clamped
                        // to ±1 and pushed out to at least ±0.8: 0.3 becomes 0.8, -0.1 becomes
                        // -0.8 and 0 becomes 0.8.
                        float targetScale = Mathf.Clamp(spriteRenderer.transform.position.x - centerX, -1f, 1f);
                        if (targetScale < 0.8f && targetScale > -0.8f)
                        {
                            targetScale = ((targetScale < 0f) ? -0.8f : 0.8f);
                        }
                        float scaleDifference = targetScale - spriteRenderer.transform.localScale.x;
                        // Skips changes of 0.04 or less; otherwise it lerps from the current scale
                        // toward the target at a rate of deltaTime × 20.
                        if (scaleDifference > 0.04f || scaleDifference < -0.04f)
                        {
                            this.hatRotation.x = Mathf.Lerp(targetScale - scaleDifference, targetScale, Time.deltaTime * 20f);
                            spriteRenderer.transform.localScale = this.hatRotation;
                        }
                    }
                    else
                    {
                        spriteRenderer.flipX = (spriteRenderer.transform.position.x < centerX);
                    }
                }
            }
        }
        else
        {
            // NaN is treated as 0, and angles over 180 wrap negative: 270 becomes -90, giving a
            // target of -90/210 ≈ -0.43.
            float ballFacingAngle = ballPerson.facingAngle;
            if (float.IsNaN(ballFacingAngle))
            {
                ballFacingAngle = 0f;
            }
            if (ballFacingAngle > 180f)
            {
                ballFacingAngle -= 360f;
            }
            float angleDifference = facingAngle - ballFacingAngle / 210f;
            // A gap over 1.2 snaps at once; smaller gaps close by 25% each step.
            if (Mathf.Abs(angleDifference) > 1.2f)
            {
                facingAngle =  ballFacingAngle / 210f;
            }
            else
            {
                facingAngle -= angleDifference * 0.25f;
            }
            lookPosition = restPosition;
            // Lifts the face as it turns: facingAngle 0 adds 0, 0.5 adds 0.125 and 1 adds 0.25.
            lookPosition.y += (0.5f - Mathf.Cos(Mathf.Abs(facingAngle) * Mathf.PI) * 0.5f) * 0.25f;
            lookPosition.x += facingAngle;
            faceTilt = Mathf.Clamp(faceTilt, 0f, 90f);
            lookPosition.z -= faceTilt / 450f;
            lookPosition.y += faceTilt / 450f;
            tempQuarternion = Quaternion.AngleAxis(faceTilt, vRight);
            base.transform.localPosition = lookPosition;
            // The leftover rotation shrinks by scaling its Euler angles by 0.9 each step, and the
            // tilt is reapplied on top.
            faceRotation.eulerAngles *= 0.9f;
            base.transform.localRotation = faceRotation * tempQuarternion;
            // Takes the tilt back out so the stored rotation holds only the leftover part for the
            // next decay step.
            faceRotation = base.transform.localRotation * Quaternion.Inverse(tempQuarternion);
            if (hat != null)
            {
                hatRotation = hat.transform.localEulerAngles;
                hatRotation.y = -ballFacingAngle;
                hat.transform.localEulerAngles = hatRotation;
            }
            if (rotateChildrenIn3DSpace != null)
            {
                hatRotation = Vector3.zero;
                hatRotation.y = -ballFacingAngle;
                rotateChildrenIn3DSpace.transform.localEulerAngles = hatRotation;
                // Child rotations are recomputed only when the container has turned more than 1
                // degree since the last recomputation.
                bool childRotationChanged = Quaternion.Angle(lastChildRotationQuaternion, rotateChildrenIn3DSpace.transform.localRotation) > 1f;
                if (childRotationChanged)
                {
                    hatRotation = Vector3.zero;
                    tempQuarternion = Quaternion.LookRotation(rotateChildrenIn3DSpace.transform.InverseTransformDirection(vForward));
                    float childCenterX = rotateChildrenIn3DSpace.transform.position.x;
                    int j = rotateChildrenSpriteRenderers.Length;
                    float childScaleDifference;
                    while (--j >= 0)
                    {
                        SpriteRenderer childSpriteRenderer = rotateChildrenSpriteRenderers[j];
                        childSpriteRenderer.transform.localRotation = tempQuarternion;
                        if (scaleFlipRotatables)
                        {
                            hatRotation = vOne * rotatablesScale;
                            float childTargetScale = Mathf.Clamp(childSpriteRenderer.transform.position.x - childCenterX, -1f, 1f);
                            // In this mode the minimum scale magnitude is 0.99 and the easing rate
                            // is 10, against 0.8 and 20 while rolling.
                            if (childTargetScale < 0.99f && childTargetScale > -0.99f)
                            {
                                childTargetScale = ((childTargetScale < 0f) ? -0.99f : 0.99f);
                            }
                            childScaleDifference = childTargetScale - childSpriteRenderer.transform.localScale.x;
                            if (childScaleDifference > 0.04f || childScaleDifference < -0.04f)
                            {
                                hatRotation.x = Mathf.Lerp(childTargetScale - childScaleDifference, childTargetScale, Time.deltaTime * 10f);
                                childSpriteRenderer.transform.localScale = hatRotation;
                            }
                        }
                        else
                        {
                            childSpriteRenderer.flipX = (childSpriteRenderer.transform.position.x < childCenterX);
                        }
                    }
                    // Recorded only when the rotation was recomputed, so slow turns build up until
                    // they pass 1 degree.
                    lastChildRotationQuaternion = rotateChildrenIn3DSpace.transform.localRotation;
                }
                else
                {
                    // Rotation is left as it is here, but the scale keeps easing toward its
                    // target.
                    hatRotation = Vector3.zero;
                    float stillCenterX = rotateChildrenIn3DSpace.transform.position.x;
                    int k = rotateChildrenSpriteRenderers.Length;
                    float stillScaleDifference;
                    while (--k >= 0)
                    {
                        SpriteRenderer stillSpriteRenderer = rotateChildrenSpriteRenderers[k];
                        if (scaleFlipRotatables)
                        {
                            hatRotation = vOne * rotatablesScale;
                            float stillTargetScale = Mathf.Clamp(stillSpriteRenderer.transform.position.x - stillCenterX, -1f, 1f);
                            if (stillTargetScale < 0.99f && stillTargetScale > -0.99f)
                            {
                                stillTargetScale = ((stillTargetScale < 0f) ? -0.99f : 0.99f);
                            }
                            stillScaleDifference = stillTargetScale - stillSpriteRenderer.transform.localScale.x;
                            if (stillScaleDifference > 0.04f || stillScaleDifference < -0.04f)
                            {
                                hatRotation.x = Mathf.Lerp(stillTargetScale - stillScaleDifference, stillTargetScale, Time.deltaTime * 10f);
                                stillSpriteRenderer.transform.localScale = hatRotation;
                            }
                        }
                    }
                }
            }
        }
    }
}
