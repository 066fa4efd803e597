/*
 * Sets an Animator bool from whether player one is aiming at this object's collider, with a delay
 * before each change.
 */
using UnityEngine;

public class SetAnimParamIfAimedAt : MonoBehaviour
{
    public string AnimPropertyName = "AimedAt";

    public float defaultTimeBeforeRelease = 3.0f;

    Animator anim;

    bool aimedAt;

    Collider myCollider;

    float currentCountdownToRelease;

    // Start is called before the first frame update
    void Start()
    {
        myCollider = GetComponent<Collider>();
        anim = GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        // The countdown falls only on frames where the two states differ, and it is not reset when
        // they agree again. It starts at 0, so the first change is immediate, and each flip rearms
        // it to defaultTimeBeforeRelease (3 s by default).
        if (aimedAt != (WhiteBallController.P1.aiming && WhiteBallController.P1.AimDisplay.collisionNonBall == myCollider))
        {
            if (currentCountdownToRelease > 0)
            {
                currentCountdownToRelease -= Time.deltaTime;
            }
            else
            {
                currentCountdownToRelease = defaultTimeBeforeRelease;

                aimedAt = !aimedAt;
                anim.SetBool(AnimPropertyName, aimedAt);
            }
        }
    }
}
