/*
 * Runs the level section where the player goes into a wall and comes back out, tying door events,
 * vignette tints, rat behaviour and the black ball's scare sequence together. Awake subscribes the
 * handlers to both doors and the table trigger. Start seats the black ball. Each rat that returns
 * through doorFromWall reveals one more sofa rat. Once all sofa rats are showing, the player's
 * next exit starts Play8BallScare, which puts the black ball on the table. After that,
 * OnTableBumped lets a rolling player knock it off.
 */
using UnityEngine;
using System.Collections;

public class CheeseLevelController : MonoBehaviour
{
    public LevelDoor doorToWall;
    public LevelDoor doorFromWall;

    /// <summary>
    /// Captured in Start from the vignette controller so that leaving the wall can fade back to it.
    /// </summary>
    private Color defaultVignetteColor;
    public Color cheeseVignetteColor;

    public TriggerEvents TableTop;

    public BallPerson BlackBall;

    public float BlackBallDetableForce = 100f;

    /// <summary>
    /// Set only at the end of the scare sequence; until then table bumps are ignored.
    /// </summary>
    private bool blackBallScared;

    private AudioSource audioSource;




    private bool whiteBallShadow;

    public Animator[] sofaRats;
    /// <summary>
    /// Counts the sofa rats shown so far, which is also the index of the next one to show.
    /// </summary>
    private int activeSofaRats = 0;


    public GameObject telly;

    void Awake()
    {
        doorToWall.OnDeligateDoorEnterPlayer += OnDoorToWallEnterPlayer;
        doorFromWall.OnDeligateDoorEnterPlayer += OnDoorFromWallEnterPlayer;
        doorFromWall.OnDeligateDoorEnterAny += OnDoorFromWallEnterAny;
        doorToWall.OnDeligateDoorExitAny += OnDoorToWallExitAny;

        TableTop.OnTriggerEnterEvent += OnTableBumped;
        audioSource = GetComponent<AudioSource>();
    }

    void Start()
    {
        // The black ball starts frozen, seated and happy, facing the telly; the sofa rats stay
        // hidden until rats come back through the wall.
        BlackBall.freeze = true;
        BlackBall.playAnimation("Sitting");
        BlackBall.playFaceAnimation(KEY.Happy);

        defaultVignetteColor = VignetteController.instance.VignetteColor;

        BlackBall.lookAtThis = telly.transform;

        for (int i = 0; i < sofaRats.Length; i++)
        {
            sofaRats[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Set as the scare begins so that later player exits through doorFromWall cannot start it
    /// again.
    /// </summary>
    bool triggeredOutro = false;
    IEnumerator Play8BallScare()
    {
        triggeredOutro = true;

        Rugs.SFXController.Play("SUBURBIA_TINYHOUSE3_8BALL_PANIC_SCREAM", audioSource);
        yield return new WaitForSeconds(2f);

        // Turns the black ball toward the last sofa rat, the one whose arrival made the count
        // reach the array length.
        BlackBall.lookAtThis = sofaRats[sofaRats.Length - 1].transform;

        yield return new WaitForSeconds(1f);

        BlackBall.playFaceAnimation("Scream");

        yield return new WaitForSeconds(1f);

        BlackBall.holdStanding = true;
        BlackBall.MakeBallStand(true);
        BlackBall.playAnimation("RollEnd");

        yield return new WaitForSeconds(1f);

        BlackBall.holdStanding = false;
        // Queues an unfreeze, a 1.25 s jump to two units above the table top and a freeze; the
        // following wait matches the jump time, so activation happens after landing.
        BlackBall.ballActions.UnFreeze(BlackBall)
            .JumpTo(BlackBall, TableTop.transform.position + Vector3.up * 2, 1.25f, true, true)
            .Freeze(BlackBall);


        yield return new WaitForSeconds(1.25f);

        LevelController.instance.ActivateBlackBall(true);

        blackBallScared = true;

    }

    void OnTableBumped(Collider table, Collider other)
    {

        BallPerson otherBall = BallPersonHelpers.GetBallPersonFromCollider(other);
        // Only a rolling player ball, not a standing one, knocks the black ball off, and only
        // after the scare while it is still frozen on the table.
        if (otherBall != null && otherBall.playerControlled && !otherBall.isStanding() && blackBallScared && BlackBall.freeze)
        {
            BlackBall.ballActions.UnFreeze(BlackBall);
            BlackBall.KnockOver();
            // The impulse pushes backward and four times as hard upward: with the default 100 it
            // is (0, 400, -100).
            BlackBall.rb.AddForce(Vector3.back * BlackBallDetableForce + Vector3.up * BlackBallDetableForce * 4f, ForceMode.Impulse);
        }

    }
    void OnDoorFromWallEnterAny(BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor)
    {
        // A rat coming out through this door is destroyed and replaced by the next sofa rat,
        // animated at a random speed between 0.8 and 1.1.
        if (bp.ballPersonType == BallPerson.BallPersonType.Rat)
        {
            Destroy(bp.gameObject);
            sofaRats[activeSofaRats].gameObject.SetActive(true);
            sofaRats[activeSofaRats].SetFloat("Speed", Random.Range(0.8f, 1.1f));
            activeSofaRats++;
        }
    }

    void OnDoorToWallExitAny(BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor)
    {
        // Rats leaving through this door drop any queued actions, head for the table top and watch
        // the black ball.
        if (bp.ballPersonType == BallPerson.BallPersonType.Rat)
        {
            bp.ballActions.Clear()
                .WalkTo(bp, TableTop.transform, 12f, 18f, true, true);
            bp.lookAtThis = BlackBall.rb.transform;
        }
    }

    void OnDoorFromWallEnterPlayer(BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor)
    {
        // Alpha is zeroed first so the vignette fades in from transparent back to the default
        // colour over one second.
        Color newCol = defaultVignetteColor;
        newCol.a = 0;
        VignetteController.instance.VignetteColor = newCol;
        VignetteController.instance.TweenToVignetteColor(defaultVignetteColor, 1f);


        Rugs.SFXController.Play("MOUSE_HOLE_EXIT", audioSource);

        // The scare starts once every sofa rat is showing.
        if (!triggeredOutro && activeSofaRats >= sofaRats.Length){
            StartCoroutine(Play8BallScare());
        }


        // Active rats are frozen while the player is out of the wall and are unfrozen in
        // OnDoorToWallEnterPlayer when the player goes back in.
        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson ball = BallManager.GetBall(i);
            if (ball.ballPersonType == BallPerson.BallPersonType.Rat && ball.gameObject.activeSelf)
            {
                ball.freeze = true;
            }
        }
    }

    void OnDoorToWallEnterPlayer(BallPerson bp, LevelDoor enterDoor, LevelDoor exitDoor)
    {
        // Going into the wall snaps the screen to opaque black and fades it clear over two
        // seconds, while the vignette tints from transparent to cheeseVignetteColor.
        VignetteController.instance.SetFullScreenOverlayColor(new Color(0, 0, 0, 1));
        VignetteController.instance.TweenToFullScreenOverlayColor(new Color(0, 0, 0, 0), 2, 0);

        VignetteController.instance.VignetteColor = new Color(0, 0, 0, 0);
        VignetteController.instance.TweenToVignetteColor(cheeseVignetteColor, 1f);

        Rugs.SFXController.Play("MOUSE_HOLE_ENTER", audioSource);

        for (int i = 0; i < BallManager.GetBallCount(); i++)
        {
            BallPerson ball = BallManager.GetBall(i);
            if (ball.ballPersonType == BallPerson.BallPersonType.Rat && ball.gameObject.activeSelf)
            {
                ball.freeze = false;
            }
        }
    }


    void Update()
    {
        // The white ball's shadow shows only below a height of 10 and while the ball is not riding
        // an active poly follower.
        if (BallPerson.WhiteBall1.GetY() < 10f && !BallPerson.WhiteBall1.polyFollower.active)
        {
            BallPerson.WhiteBall1.ShowShadow();
        }
        else
        {
            BallPerson.WhiteBall1.HideShadow();
        }
    }


}
