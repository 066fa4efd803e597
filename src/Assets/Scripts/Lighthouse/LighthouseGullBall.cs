/*
 * Animates a gull that swings around a pivot and tilts, and plays its Killed animation when a fast
 * ball that entered its trigger then hits something. NextFlap picks new random targets,
 * FixedUpdate eases the current values toward them, and LateUpdate writes them to the transforms.
 * Entering and leaving the trigger attach and detach the collision handler on the passing ball.
 */
using UnityEngine;

public class LighthouseGullBall : MonoBehaviour
{
    private Quaternion gullOrientationTarget;

    private Quaternion gullOrientation;

    private float parentEularYTarget;

    private float parentEularY;

    public float maxEularY;

    public float minEularY;

    public Transform pivotTransform;

    private bool killed;

    private Animator anim;

    private void Start()
    {
        anim = GetComponent<Animator>();
        gullOrientationTarget = (gullOrientation = Quaternion.identity);
        killed = false;
        parentEularY = (parentEularYTarget = 180f);
    }

    private void FixedUpdate()
    {
        // Each physics step closes 10% of the tilt gap and 6% of the yaw gap; e.g. yaw 180 toward
        // a target of 210 moves to 181.8.
        gullOrientation = Quaternion.Lerp(gullOrientation, gullOrientationTarget, 0.1f);
        parentEularY = Mathf.Lerp(parentEularY, parentEularYTarget, 0.06f);
    }

    private void LateUpdate()
    {
        base.transform.rotation = gullOrientation;
        pivotTransform.eulerAngles = Vector3.up * parentEularY;
    }

    public void NextFlap()
    {
        parentEularYTarget += Random.Range(-30f, 30f);
        // The random walk of up to 30 degrees a flap is held inside the min/max yaw range; e.g.
        // 180 + 25 with max 200 becomes 200.
        parentEularYTarget = Mathf.Clamp(parentEularYTarget, minEularY, maxEularY);
        gullOrientationTarget = Quaternion.Euler(0f, 0f, Random.Range(-45f, 45f));
    }

    private void BallHitWall(Collision col)
    {
        if (!killed)
        {
            killed = true;
            anim.Play("Killed");
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (killed)
        {
            return;
        }
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (ballPersonFromCollider != null && ballPersonFromCollider.isFastEnoughToKnockOver(60f))
        {
            // Only balls faster than 60 get the handler, and it fires on that ball's next
            // collision, not on entering this trigger.
            ballPersonFromCollider.OnDelegateCollisionEnter += BallHitWall;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (ballPersonFromCollider != null)
        {
            ballPersonFromCollider.OnDelegateCollisionEnter -= BallHitWall;
        }
    }
}
