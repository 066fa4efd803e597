/*
 * Runs a boss that throws bombs, or sometimes red balls, on a random timer and escalates each time
 * it is hurt. Update counts the timer down and fires the "ThrowBomb" animator trigger, while
 * ThrowBomb, NotifyBlackBallHurt and killed are public entry points called from outside this file.
 * Each hurt raises level and shortens the throw interval, and killed spawns a black ball and
 * destroys the boss.
 */
using UnityEngine;
using Rugs;

public class World1BossController : MonoBehaviour
{
    private Animator anim;

    public GameObject bombAsset;
    public GameObject bossCharacter;

    public static World1BossController instance;

    public Vector3 bombThrowOffset;
    CameraController camControl;

    float throwTimer;

    // Use this for initialization
    void Awake()
    {
        instance = this;
    }

    float defaultTimeBeforeThrowMin;
    float defaultTimeBeforeThrowMax;
    AudioSource audioSource;
    public AudioClip soundTableExplode;

    void Start()
    {
        audioSource = gameObject.AddComponent<AudioSource>();
        defaultTimeBeforeThrowMin = 3f;
        defaultTimeBeforeThrowMax = 7f;


        level = 0;
        throwTimer = 3f;
        bombThrowOffset = new Vector3(0, 33, 0);
        anim = GetComponent<Animator>();

        // Replaces any inspector-assigned bossCharacter with the child named "BossCharacter"; if
        // no such child exists, reading .gameObject throws.
        bossCharacter = transform.Find("BossCharacter").gameObject;
        CameraManager.instance.AddFocusItem(bossCharacter, 0);
    }

    // Update is called once per frame
    void Update()
    {
        throwTimer -= Time.deltaTime;
        if (throwTimer < 0f)
        {
            // The interval starts in 3..7 seconds, and each hurt lowers the upper bound by one (6,
            // then 5).
            throwTimer = Random.Range(defaultTimeBeforeThrowMin, defaultTimeBeforeThrowMax);
            anim.SetTrigger("ThrowBomb");

        }
    }

    public void NotifyOfBlast()
    {
        anim.SetTrigger("HitByBomb");
    }

    int level;


    public void NotifyBlackBallHurt()
    {
        BallPerson.WhiteBall1.playFaceAnimation(KEY.Happy);
        audioSource.PlayOneShot(soundTableExplode);
        anim.Play("hurt");
        level++;
        defaultTimeBeforeThrowMax -= 1;
        Debug.Log(level.ToString());
        // At level 3 both bounds become 0, so the timer resets to 0 and a throw is triggered on
        // every following frame; level 4 plays the death animation.
        if (level == 3)
        {
            defaultTimeBeforeThrowMax = defaultTimeBeforeThrowMin = 0;
        }
        else if (level == 4)
        {
            anim.Play("world_1_boss_dead");
        }
    }

    


    public void ThrowBomb()
    {
        GameObject bomb;
        float force = 1f;
        // About 95% of throws are bombs with force 1.7–2.2, and the rest are red balls with force
        // 5.
        if (Random.Range(0f, 1f) < 0.95f)
        {
            bomb = GameObject.Instantiate(bombAsset);
            bomb.transform.position = bossCharacter.transform.position + bombThrowOffset;
            //special cherry bomb mine mode
            if (level > 0 && Random.Range(0f, 1f) > 0.8f)
            {
                CherryBombController cb = bomb.GetComponent<CherryBombController>();
                if (cb)
                {
                    cb.mineMode = true;
                }
            }
            force = Random.Range(1.7f, 2.2f);
        }
        else
        {
            BallPerson bpRed = LevelController.instance.CreateBallSimple(bossCharacter.transform.position + bombThrowOffset, BallPerson.BallPersonType.Red);
            bomb = bpRed.rb.gameObject;
            force = 5;
        }

        Vector3 forceToApply = Vector3.forward;
        PridedexUtils.GetProjectedPoint2D(0, 3, Random.Range(0, Mathf.PI * 2), ref forceToApply);
        // The z part is damped to 40% and y is fixed at 1; a bomb with force 2 gets y = 1 * 8 * 2
        // = 16.
        forceToApply.z *= 0.4f;
        forceToApply.y = 1;
        forceToApply = forceToApply * 8 * force;

        bomb.GetComponent<Rigidbody>().velocity = forceToApply;

        // Adds a force of ten times the same vector on top of the velocity that was just set.
        bomb.GetComponent<Rigidbody>().AddForce(forceToApply * 10f);
    }


    public void killed()
    {
        CameraManager.instance.RemoveFocusItem(bossCharacter);

        Vector3 pos = transform.position;
        // Places the black ball 6 units above the table surface at the boss's x and z.
        pos.y = TableManager.instance.GetTableYAtXZ(pos.x, pos.z) + 6;
        BallPerson bp = LevelController.instance.CreateBallSimple(pos, BallPerson.BallPersonType.Black);
        LevelController.instance.ActivateBlackBall(true);

        Destroy(gameObject);
    }

    public void onDestroy()
    {
        instance = null;
        CameraManager.instance.RemoveFocusItem(gameObject);
    }
}
