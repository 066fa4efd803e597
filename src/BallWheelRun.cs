/*
 * Spins a wheel around its local Z at an eased speed driven by the player ball standing in this
 * trigger. The target is forcedSpeed when non-zero, otherwise the player's horizontal control
 * input times -motionToRotationMultiplier, otherwise zero. The elastic easer smooths this target,
 * and its current value is added as degrees per second.
 */
using UnityEngine;
using Rugs;

public class BallWheelRun : MonoBehaviour {

    public Transform wheelTransform;
    public float motionToRotationMultiplier;

    WhiteBallController whiteBall;

    Vector3 tv;

    float targetSpeed;
    public RugsElasticEaserFloat easer;

    public float forcedSpeed = 0;

    // Use this for initialization
    void Start () {

        easer.current = easer.target = 0;
    }
	
    void FixedUpdate()
    {
        if (!Mathf.Approximately(forcedSpeed, 0))
        {
            easer.target = forcedSpeed;
        }
        else if (whiteBall != null)
        {
            easer.target = (whiteBall.currentControlVector.x) * -motionToRotationMultiplier;
        }
        else
        {
            easer.target = 0;
        }

        easer.Update();

        if (!Mathf.Approximately(easer.current, 0))
        {
            tv = wheelTransform.localEulerAngles;
            tv.z += easer.current * Time.deltaTime;
            wheelTransform.localEulerAngles = tv;
        }
    }

    void OnTriggerEnter(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null)
        {
            if (bp.playerControlled)
                whiteBall = bp.whiteBallController;
        }
    }

    void OnTriggerExit(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null)
        {
            // Clears the tracked controller only if the leaving ball is the one being tracked, so
            // another player's exit does not stop the wheel.
            if (bp.playerControlled && whiteBall == bp.whiteBallController)
                whiteBall = null;
        }
    }
}
