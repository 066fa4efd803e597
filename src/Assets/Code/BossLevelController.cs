/*
 * Runs the boss level's start and finish. Start registers two cheats. If the player arrives back
 * via the final rail or from the credits table, it jumps straight to the completed layout.
 * Otherwise it removes railReturnsContainer and plays a drop sound after one second. FinishLevel
 * plays the outro once as a timed run of camera moves, ball release, pillar movement and the stair
 * drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs;

public class BossLevelController : MonoBehaviour {

    public static BossLevelController Instance = null;
    public ShowdownRailBallController railController;
    public Animator anim;
    public DeadBallBoss boss;
    public AudioClip completedMusicClip;
    public BubbleBoyBossDisplay bubblePillars;

    public GameObject bubbleBoyContainer;
    public GameObject railReturnsContainer;

    bool playedOutro = false;
    public CameraTrackWithOptionalValues cameraTracker;
    public Transform endingFocalPoint;

    public SpriteRenderer handSpriteRenderer;

    void Awake()
    {
        // Each Awake overwrites Instance and each OnDestroy sets it to null.
        Instance = this;
        playedOutro = false;
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    private void Start()
    {
        LevelController.instance.AddCheat("Complete Boss", CheatFinish);
        LevelController.instance.AddCheat("Cheat bubbles", CheatBubbles);

        if (GameController.Instance.onTheFinalRail || GameController.Instance.onReturnFromCreditsTable)
        {
            // Only the credits flag is cleared here; BossRailTrigger clears onTheFinalRail for its
            // main rail.
            GameController.Instance.onReturnFromCreditsTable = false;

            InstantComplete();
        }
        else
        {
            Destroy(railReturnsContainer);
            StartCoroutine(WaitForEnd());
        }
    }

    /// <summary>
    /// Smashes every BubbleBoyBossStart in the scene and sets DeadBallBoss.Cheated.
    /// </summary>
    private void CheatBubbles()
    {
        BubbleBoyBossStart[] all = FindObjectsOfType<BubbleBoyBossStart>();

        for (int i = 0; i < all.Length; i++)
        {
            all[i].Smash();
        }

        DeadBallBoss.Cheated = true;
    }

    /// <summary>
    /// Counts one second of frame time down by hand, then plays the drop-to-boss end sound.
    /// </summary>
    IEnumerator WaitForEnd()
    {
        float holdit = 1;

        while (holdit > 0)
        {
            yield return null;
            holdit -= Time.deltaTime;
        }
        SFXController.Play("LEVEL_UNDERGROUND_DROPTOBOSS_END", RugsGlobals.Instance.audioSource);
    }

    // Update is called once per frame
    void Update ()
    {
		
	}

    /// <summary>
    /// Puts the level straight into its finished state. Pillars 0 to 3 are set complete with Birth
    /// at normalized time 1, the stairs drop, the bubble boys are removed and every table hole is
    /// taken away.
    /// </summary>
    private void InstantComplete()
    {
        LevelController.instance.audioSource.Stop();
        MusicController.Instance.PlayClip(completedMusicClip);

        for (int i =0;i<4;i++)
            bubblePillars.SetComplete(i, 1);

        // Moves pillar 4 below startY by 0.6 of the rise; with startY 0 and a top of 10 it goes to
        // -6.
        bubblePillars.SetPercentComplete(-0.6f,4);

        anim.Play("DropStairs");
        Destroy(bubbleBoyContainer);

        handSpriteRenderer.sortingOrder = 0;

        // Always removes the first hole, so the loop ends only if RemoveMe takes that hole out of
        // the list.
        while (TableManager.instance.tablePoly.holes.Count > 0)
        {
            TableManager.instance.tablePoly.holes[0].RemoveMe();
        }
    }

    public void CheatFinish()
    {
        Destroy(boss.gameObject);
        StartCoroutine(CheatSequence());
    }

    /// <summary>
    /// The three-second wait is the last step, so nothing runs after it.
    /// </summary>
    public IEnumerator CheatSequence()
    {
        railController.EnterAllTheBalls();
        yield return new WaitForSeconds(3);
    }

    /// <summary>
    /// playedOutro makes this run only once. Timeline: at 0 s, music starts and the camera moves to
    /// the boss. At 3 s it moves to endingFocalPoint, and at 5 s the release sound plays and
    /// railController starts releasing balls on its own object. At 7 s pillar 4 moves. At 7.4 s the
    /// hand drops to sorting order 0, the exit sound plays and the stairs drop. At 10.4 s the
    /// camera follows the white ball again with aim walk back on.
    /// </summary>
    public IEnumerator FinishSequence()
    {
        if (playedOutro)
            yield break;

        playedOutro = true;

        MusicController.Instance.PlayClip(completedMusicClip);

        cameraTracker.trackThis = boss.transform;
        cameraTracker.disableAimWalk = cameraTracker.disableMinMax = true;
        float delay = 3;
        while (delay>0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        cameraTracker.trackThis = endingFocalPoint;
        cameraTracker.disableAimWalk = cameraTracker.disableMinMax = true;

        delay = 2;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        SFXController.Play("BOSS_COMPLETE_RELEASE_BALLS", LevelController.instance.audioSourceNoneLooping);

        railController.StartCoroutine(railController.ReleaseAllTheBalls());

        delay = 2;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        bubblePillars.SetPercentComplete(-0.6f, 4);

        cameraTracker.trackThis = endingFocalPoint;
        cameraTracker.disableAimWalk = cameraTracker.disableMinMax = true;

        delay = 0.4f;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        handSpriteRenderer.sortingOrder = 0;

        SFXController.Play("BOSS_COMPLETE_EXIT_OPEN", LevelController.instance.audioSourceNoneLooping);

        anim.Play("DropStairs");
        delay = 3;
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }

        cameraTracker.trackThis = BallPerson.WhiteBall1.sphere.transform;
        cameraTracker.disableAimWalk = false;
        cameraTracker.disableMinMax = true;
    }

    public void FinishLevel()
    {
        // Together with the guard inside FinishSequence, this means repeated calls start at most
        // one outro.
        if (!playedOutro)
            StartCoroutine(FinishSequence());
    }
}
