/*
 * Shows one end-of-level result icon during the sky-dive scene and, for a good result, throws a
 * trophy toward it. Start decides win for the chosen TrophyType from StoryMode or GameController
 * data, fills the icon text or timer and preloads the matching sound. Update counts waitForRelease
 * down and grows the icon in. On release it asks SkyDiveController for a happy or sad spit and
 * subscribes OnWin or OnLose to OnReadyForSpit; each handler unsubscribes itself. After release,
 * the icon flies away once the controller stops its particles for the end.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

public class SkyDiveTrophySpawner : MonoBehaviour
{
    public enum TrophyType
    {
        Time,
        Shots,
        Potted,
        Fouls,
    }
    public SkyDiveFriend trophy;

    public float waitForRelease = 4;

    private Image timerSwipeObj;

    public TrophyType trophyType;

    private AudioSource audioSource;
    private Animator anim;

    private bool win;
    private bool intro;
    private bool outro;

    private Vector3 tv;
    private Vector3 targetScale;

    // Use this for initialization
    void Awake()
    {
        // The trophy stays hidden until SpawnTrophy turns it on.
        trophy.gameObject.SetActive(false);
    }

    void Start()
    {
        // Area 0, level 0 shows no result icon at all.
        if ((GameController.Instance.LastPlayedArea == 0) && (GameController.Instance.LastPlayedLevel == 0))
        {
            gameObject.SetActive(false);
            return;
        }

        audioSource = gameObject.AddComponent<AudioSource>();

        targetScale = transform.localScale;
        // The icon is held at zero scale until the intro in Update grows it back to the scale set
        // in the scene.
        transform.localScale = Vector3.zero;
        anim = GetComponentInChildren<Animator>();
        // Every listed trophy type overwrites this random value below; Time does so through
        // NotifyTimeUpdated.
        win = Random.value > 0.4f;
        outro = false;
        intro = false;
        tv = Vector3.zero;
        switch (trophyType)
        {
            case TrophyType.Time:
                NotifyTimeUpdated(StoryMode.LastTimePercent);
                if (win) Rugs.SFXController.RequestLoad("PROGRESS_ICON_CLOCK_GOOD");
                else Rugs.SFXController.RequestLoad("PROGRESS_ICON_CLOCK_BAD");
                break;
            case TrophyType.Fouls:
                win = !StoryMode.sFouled;
                if (win) Rugs.SFXController.RequestLoad("PROGRESS_ICON_RESPAWNS_GOOD");
                else Rugs.SFXController.RequestLoad("PROGRESS_ICON_RESPAWNS_BAD");
                break;
            case TrophyType.Shots:
                // This is a win when shots taken do not exceed the shot total: 7 of 8 wins, 9 of 8
                // loses.
                win = StoryMode.LastShotsTotal - StoryMode.LastShotsTaken >= 0;
                SetText(StoryMode.LastShotsTaken.ToString());
                if (win) Rugs.SFXController.RequestLoad("PROGRESS_ICON_CUES_GOOD");
                else Rugs.SFXController.RequestLoad("PROGRESS_ICON_CUES_BAD");
                break;
            case TrophyType.Potted:
                int pottedCount = StoryMode.StartBallsCount - StoryMode.LastBallsLeft;
                win = GameController.Instance.currentAllPottedTrophy != LevelSaveData.TrophyState.None;
                // Both counts gain one. For example, 5 start balls with 2 left shows 4⁄6, written
                // with the fraction slash character.
                SetText((pottedCount + 1) + "⁄" + (StoryMode.StartBallsCount + 1));
                if (win) Rugs.SFXController.RequestLoad("PROGRESS_ICON_BALLS_GOOD");
                else Rugs.SFXController.RequestLoad("PROGRESS_ICON_BALLS_BAD");
                break;
        }
    }

    public void SetText(string text)
    {
        Transform tf = transform.Find("Image/TextMeshPro Text");
        if (tf != null) tf.GetComponent<TextMeshProUGUI>().text = text;
    }

    public void NotifyTimeUpdated(float percent)
    {
        // percent is split into thirds. t is the medal color index of the current third (3 at 0,
        // down to 0 at full), n is t+1 capped at 3, and f is how much of the current third
        // remains. For 0.5: t = 3 - ceil(1.5) = 1, n = 2 and f = 1 - 0.1667*3 = 0.5, so the swipe
        // is half filled and the hand sits at -180 degrees around z.
        percent = Mathf.Clamp01(percent);
        win = percent > 0.0001f;
        float f = 1 - (percent % (1.0f / 3.0f)) * 3;

        int t = 3 - (Mathf.CeilToInt(percent * 3));
        int n = (t == 3) ? (t) : (t + 1);

        Image im = transform.Find("Image/Timer").GetComponent<Image>();
        timerSwipeObj = im.transform.Find("TimerNextColorSwipe").GetComponent<Image>();
        Transform hand = im.transform.Find("TimerHand");
        im.color = GlobalStuff.medalColors[t];
        timerSwipeObj.color = GlobalStuff.medalColors[n];
        timerSwipeObj.fillAmount = f;
        hand.localEulerAngles = Vector3.back * f * 360;

        // trophy medal colors -----------
        SpriteRenderer sr = trophy.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            // The trophy takes the same medal color as the timer face.
            sr.color = GlobalStuff.medalColors[t];
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (waitForRelease > 0)
        {
            waitForRelease -= Time.deltaTime;
            if (!intro)
            {
                // The intro starts 0.8 s before release, or at once when the diver reaches the
                // crash area; the intro flag keeps it from running twice.
                if (waitForRelease < 0.8f || SkyDiveController.instance.arrivedInCrashArea)
                {
                    intro = true;
                    // Starting from a tenth of its target scale, the icon grows over 0.8 s after a
                    // 0.2 s delay while flying in from the controller's position.
                    transform.localScale = targetScale * 0.1f;
                    iTween.ScaleTo(gameObject, iTween.Hash("x", targetScale.x, "y", targetScale.y, "z", targetScale.z, "time", 0.8f, "delay", 0.2f, "easeType", iTween.EaseType.easeOutCirc));
                    iTween.MoveFrom(gameObject, iTween.Hash("x", SkyDiveController.instance.transform.position.x, "y", SkyDiveController.instance.transform.position.y, "z", SkyDiveController.instance.transform.position.z, "time", 0.8f, "easeType", iTween.EaseType.easeInQuad));
                    switch (trophyType)
                    {
                        case TrophyType.Time:
                            Rugs.SFXController.Play("PROGRESS_ICONS_APPEAR", audioSource);
                            break;
                        case TrophyType.Shots:
                            break;
                        case TrophyType.Potted:
                            break;
                        case TrophyType.Fouls:
                            break;
                    }
                }
            }
            if (waitForRelease <= 0 || SkyDiveController.instance.arrivedInCrashArea)
            {
                // Setting -1 keeps this branch from running again, so the spit is requested and
                // the handler subscribed only once. An early crash-area arrival runs the intro and
                // the release in the same frame.
                waitForRelease = -1;
                if (win)
                {
                    SkyDiveController.instance.TriggerSpit();
                    SkyDiveController.instance.OnReadyForSpit += OnWin;
                }
                else
                {
                    SkyDiveController.instance.TriggerSadSpit();
                    SkyDiveController.instance.OnReadyForSpit += OnLose;
                }
            }
        }
        else if (!outro && SkyDiveController.instance.stoppingParticlesForFinalEnd)
        {
            outro = true;
            // Moves the icon to five times its current offset from the controller, over 3 s; the
            // outro flag makes this happen only once.
            iTween.MoveTo(gameObject, transform.position + (transform.position - SkyDiveController.instance.transform.position) * 4, 3);
        }
    }


    public void OnLose()
    {
        // Unsubscribing first keeps the handler from firing on later spits.
        SkyDiveController.instance.OnReadyForSpit -= OnLose;

        anim.Play("Lose");
        switch (trophyType)
        {
            case TrophyType.Time:
                Rugs.SFXController.Play("PROGRESS_ICON_CLOCK_BAD", audioSource);
                break;
            case TrophyType.Fouls:
                Rugs.SFXController.Play("PROGRESS_ICON_RESPAWNS_BAD", audioSource);
                break;
            case TrophyType.Shots:
                Rugs.SFXController.Play("PROGRESS_ICON_CUES_BAD", audioSource);
                break;
            case TrophyType.Potted:
                Rugs.SFXController.Play("PROGRESS_ICON_BALLS_BAD", audioSource);
                break;
        }
    }

    public void OnWin()
    {
        SkyDiveController.instance.OnReadyForSpit -= OnWin;
        // Only the Time type sets timerSwipeObj, so the other types skip this step.
        if (timerSwipeObj != null) timerSwipeObj.fillAmount = 0;
        StartCoroutine(SpawnTrophy());
    }

    IEnumerator SpawnTrophy()
    {
        trophy.gameObject.SetActive(true);
        trophy.waitForCollide = false;
        // The trophy starts 5 units above the controller. It is launched with a velocity equal to
        // its offset to this icon plus 10 upward, and five times that vector is added as force.
        tv = SkyDiveController.instance.transform.position + Vector3.up * 5;
        trophy.transform.position = tv;
        tv = transform.position - tv;
        tv.y += 10;
        trophy.body.velocity = tv;
        trophy.body.AddForce(tv * 5);
        float delay = 0.2f;
        // Waits about 0.2 s, frame by frame, before the win animation and sound.
        while (delay > 0)
        {
            yield return null;
            delay -= Time.deltaTime;
        }
        anim.Play("Win");
        switch (trophyType)
        {
            case TrophyType.Time:
                Rugs.SFXController.Play("PROGRESS_ICON_CLOCK_GOOD", audioSource);
                break;
            case TrophyType.Fouls:
                Rugs.SFXController.Play("PROGRESS_ICON_RESPAWNS_GOOD", audioSource);
                break;
            case TrophyType.Shots:
                Rugs.SFXController.Play("PROGRESS_ICON_CUES_GOOD", audioSource);
                break;
            case TrophyType.Potted:
                Rugs.SFXController.Play("PROGRESS_ICON_BALLS_GOOD", audioSource);
                break;
        }
    }
}
