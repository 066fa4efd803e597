/*
 * Slows an ArmController when a ball hits it, then lets it recover. A hit at knock-over speed sets
 * the arm's rate to hardHitMultiplier, plays a bash sound and wobbles the hand for
 * waitBeforeResume seconds; a slower hit sets slowHitMultiplier. Afterwards, Update moves
 * deltaMultiplier back to its Start value at 0.1 per second and eases binAngle to 0.
 */
using UnityEngine;

public class BigDiggerArmCollider : MonoBehaviour {

    public ArmController arm;

    public float origDeltaMultiplier;
    public float waitBeforeResume = 2;

    public float slowHitMultiplier = 0.5f;
    public float hardHitMultiplier = 0.25f;
    float currentWaitBeforeResume;

    AudioSource audioSource;

    // Use this for initialization
    void Start () {

        audioSource = gameObject.AddComponent<AudioSource>();

        origDeltaMultiplier = arm.deltaMultiplier;
	}

    // Update is called once per frame
    void Update()
    {

        if (currentWaitBeforeResume > 0)
        {
            currentWaitBeforeResume -= Time.deltaTime;
            // sin(t × 30) × 5 swings the hand angle within ±5° while the wait counts down.
            arm.binAngle = Mathf.Sin(currentWaitBeforeResume * 30) * 5;
            return;
        }

        if (!Rugs.RugsUtilities.FastApproximately(arm.deltaMultiplier, origDeltaMultiplier, 0.0001f))
        {
            arm.binAngle = Mathf.MoveTowards(arm.binAngle, 0, 10 * Time.deltaTime);
            arm.deltaMultiplier = Mathf.MoveTowards(arm.deltaMultiplier, origDeltaMultiplier, 0.1f * Time.deltaTime);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (bp != null)
        {
            if (bp.isFastEnoughToKnockOver(60))
            {
                arm.deltaMultiplier = hardHitMultiplier;
                currentWaitBeforeResume = waitBeforeResume;
                Rugs.SFXController.Play("SUBURBIA_BOILER_BASH", audioSource);
            }
            else
            {
                arm.deltaMultiplier = slowHitMultiplier;
            }
        }
    }
}
