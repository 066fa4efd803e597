/*
 * Seagull that turns on its pivot in eased steps and can be knocked out once by a fast ball.
 * NextFlap picks a new clamped heading, FixedUpdate eases the current heading toward it, and
 * LateUpdate applies it to the pivot. A static count of gulls drives an achievement when the last
 * one is killed before the white ball is potted.
 */
using UnityEngine;

public class PierGull : MonoBehaviour
{
    Quaternion gullOrientationTarget;
    Quaternion gullOrientation;

    float parentEularYTarget;
    float parentEularY;
    public float maxEularY;
    public float minEularY;
    public Transform pivotTransform;
    bool killed;

    Animator anim;
    AudioSource audioSource;

    static int GullCount = 0;

    void Awake()
    {
        GullCount = 0;
    }

    void Start()
    {
        GullCount++;
        anim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        anim.speed = UnityEngine.Random.Range(0.9f, 1.2f);
        killed = false;

        parentEularY = parentEularYTarget = 0f;
    }

    void FixedUpdate()
    {
        // Moves 6% of the remaining gap each physics step, so the turn slows as it nears the
        // target.
        parentEularY = Mathf.Lerp(parentEularY, parentEularYTarget, 0.06f);
    }

    void LateUpdate()
    {
        // Sets the pivot's world rotation to 90° about x plus the eased yaw.
        pivotTransform.eulerAngles = Vector3.right * 90f + Vector3.up * parentEularY;
    }

    public void NextFlap()
    {
        // The target moves by up to 30° either way and is then clamped to the range from minEularY
        // to maxEularY.
        parentEularYTarget += Random.Range(-30.0f, 30.0f);
        parentEularYTarget = Mathf.Clamp(parentEularYTarget, minEularY, maxEularY);
    }

    void BallHitWall(Collision col)
    {
        if (killed)
        {
            return;
        }
        // Set first so later hits return early and the count drops only once per gull.
        killed = true;
        anim.Play("Killed");
        Rugs.SFXController.Play("SEAGULL_KILLED", audioSource);
        GullCount--;
        if(GullCount == 0 && LevelController.instance.whiteBallHasBeenPottedThisLevel == false)
        {
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.KILL_SEAGULLS);
        }
    }

    void OnCollisionEnter(Collision col)
    {
        if (killed)
        {
            return;
        }
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);
        // Only ball persons fast enough by the 60 threshold kill the gull.
        if (bp != null && bp.isFastEnoughToKnockOver(60f))
        {
            BallHitWall(col);
        }
    }




}
