/*
 * Runs a tavern trick-shot level: the player gets numberOfShots shots, each represented by a rack
 * cue that follows the player's cue while aiming and is released into physics once the shot is
 * counted. The level is won when the black ball turns magic, and lost when all shots are used and
 * a countdown runs out, which opens the retry menu. Each shot's aim line is recorded in a static
 * list that survives scene loads, so retrying the same level draws the previous attempt's lines in
 * chalk. Start must finish, and StartDelegateShiz must pass its first physics step, before
 * FixedUpdate reads the player's cue transform.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TavernTrickShotController : MonoBehaviour
{
    public StoryMode myStoryMode;

    private bool completed = false;
    private bool waitingForSettle = false;
    private bool closeCueNextFrame = false;

    public bool canWalk = true;
    public bool canAim = true;

    /// <summary>
    /// Shots allowed; the FixedUpdate shot handling also uses it as the count of cues indexed in
    /// cueRackCues.
    /// </summary>
    public int numberOfShots = 1;
    /// <summary>
    /// Seconds left once all shots are used; it drains faster when every ball is standing.
    /// </summary>
    public float countDownToLevelEnd = 10;
    public float allStandingTimeMultiplier = 2;

    /// <summary>
    /// A struct stored in an array, so its methods are called through the array element and change
    /// the stored copy.
    /// </summary>
    [System.Serializable]
    public struct CueRackCue
    {
        public GameObject gameObject;
        public GameObject latchGameObject;
        public Rigidbody rb;
        Vector3 rackPosition;
        Quaternion rackRotation;
        Vector3 rackScale;

        private void Awake()
        {
            if (LevelController.instance != null)
            {
                LevelController.instance.showMainCanvas = false;
            }
        }

        public void Start()
        {
            rackPosition = gameObject.transform.position;
            rackRotation = gameObject.transform.rotation;
            rackScale = gameObject.transform.localScale;

            // The latch is looked up by path under the cue's parent; when it is missing, Lock and
            // Unlock do nothing.
            Transform latchTransform = gameObject.transform.parent.Find("tavern_cue_holder/tavern_cue_holder_lock");

            if (latchTransform != null)
            {
                latchGameObject = latchTransform.gameObject;
            }
            else
            {
                latchGameObject = null;
            }
        }

        public void Unlock()
        {
            if (latchGameObject != null)
            {
                iTween.RotateTo(latchGameObject, Vector3.back * 23, 1);
            }
        }

        public void Lock()
        {
            if (latchGameObject != null)
            {
                iTween.RotateTo(latchGameObject, Vector3.forward * 90, 1);
            }
        }

        /// <summary>
        /// Lerps back by the given fraction toward the rack pose, raised by the current XZ distance
        /// from the rack, so the cue arcs over as it returns and lands as that distance reaches
        /// zero.
        /// </summary>
        public void ReturnToRack(float speed)
        {
            float h = Rugs.RugsUtilities.Vector3XZSqrDistance(gameObject.transform.position, rackPosition);
            h = Mathf.Sqrt(h);
            gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, rackPosition + (Vector3.up * h), speed);
            gameObject.transform.localScale = Vector3.Lerp(gameObject.transform.localScale, rackScale, speed);
            gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, rackRotation, speed);
        }

        public void TrackPlayerCue(Transform mainCueTransform, float speed)
        {
            float h = Rugs.RugsUtilities.Vector3XZSqrDistance(gameObject.transform.position, mainCueTransform.position);
            h = Mathf.Sqrt(h);

            // A speed of exactly 1 snaps the cue, rigidbody included, onto the player's cue at
            // five times its scale; any other speed lerps toward it with the same distance-based
            // lift as ReturnToRack.
            if (speed == 1)
            {
                h = 0;
                gameObject.transform.position = mainCueTransform.position + (Vector3.up * h);
                rb.position = mainCueTransform.position + (Vector3.up * h);
                gameObject.transform.localScale = mainCueTransform.localScale * 5;
                gameObject.transform.rotation = mainCueTransform.rotation;
            }
            else
            {
                gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, mainCueTransform.position + (Vector3.up * h), speed);
                gameObject.transform.localScale = Vector3.Lerp(gameObject.transform.localScale, mainCueTransform.localScale * 5, speed);
                gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, mainCueTransform.rotation, speed);
            }
        }

    }

    public CueRackCue[] cueRackCues;
    private int currentCueRackCueIndex = 0;
    private bool allCuesUsed = false;

    /// <summary>
    /// Static, so it still holds the previous scene's build index when the next scene's Start runs
    /// DrawChalkLines.
    /// </summary>
    private static int lastTavernLevelIndex = -1;
    private float trackCueMultiplier = 1;

    Transform playerCueTran;

    public Animator competitor;
    public TMP_Text competitorSpeach;

    internal TMP_Text ballCountBlackBoard;
    internal TMP_Text ballCountDunk;


    public string ballName = string.Empty;

    /// <summary>
    /// Static, so the recorded points outlive the scene; entries are read in pairs, each pair
    /// making one chalk line.
    /// </summary>
    public static List<Vector3> tavernLevelPointLog;

    public Animator dunkAnimator;

    public GameObject tavernChalkResource;
    RugsPolyFlatLine[] chalkLines;


    private void Start()
    {
        GameController.Instance.CurrentScene = GameController.SceneTypes.Tavern;

        if (tavernLevelPointLog == null)
        {
            tavernLevelPointLog = new List<Vector3>();
        }

        for (int i = 0; i < cueRackCues.Length; i++)
        {
            cueRackCues[i].Start();
        }

        CompetitorSayShotsLeft(numberOfShots);
        // Must run before lastTavernLevelIndex is overwritten below, because it compares that
        // stored index against the active scene's to decide whether this is a retry of the same
        // level.
        DrawChalkLines();
        lastTavernLevelIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
        StartCoroutine(StartDelegateShiz());

        LevelController.instance.OnBallEvent += OnBallEvent;

        // Assumes the level's mode is a StoryMode; the cast throws otherwise.
        myStoryMode = (StoryMode)LevelController.instance.Mode;
        ballCountBlackBoard = GameObject.Find("TavernLevelSceneBasics/forest_tavern_scoreboard2/NumberNeededText").GetComponent<TextMeshPro>();
        ballCountDunk = GameObject.Find("TavernLevelSceneBasics/tavern_dunk_ladder/CountDownText").GetComponent<TextMeshPro>();

        ballCountDunk.text   = myStoryMode.ballsPottedToActivateBlackBall.ToString();
        ballCountBlackBoard.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();
    }

    private void OnBallEvent(BallEventType ballEvent, BallPerson ballPerson)
    {
        if (ballEvent == BallEventType.Pot)
        {
            if (ballPerson.ballPersonType != BallPerson.BallPersonType.White)
            {
                ballCountDunk.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();
            }
        }
    }

    private void UpdateScoreDisplays()
    {
        ballCountDunk.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();
        ballCountBlackBoard.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();
    }

    /// <summary>
    /// Waits one physics step before touching the player's controller, then after a further second
    /// unlocks the first rack cue's latch.
    /// </summary>
    IEnumerator StartDelegateShiz()
    {
        yield return new WaitForFixedUpdate();

        WhiteBallController.P1.canRun = false;

        ballCountDunk.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();
        ballCountBlackBoard.text = myStoryMode.ballsPottedToActivateBlackBall.ToString();

        playerCueTran = WhiteBallController.P1.cueObj.transform.GetChild(0);

        WhiteBallController.P1.OnDelegateWhiteBallCueued += WhiteShotTaken;
        WhiteBallController.P1.canRun = false;
        WhiteBallController.P1.disableAim = !canAim;

        yield return new WaitForSeconds(1);
        cueRackCues[currentCueRackCueIndex].Unlock();
    }

    /// <summary>
    /// Logs the shot as start position and first rebound, plus the second aim segment when it is
    /// visible, giving 2 or 4 points per shot.
    /// </summary>
    public void WhiteShotTaken(BallPerson whiteBall, BallPerson target, Vector3 firePower)
    {
        tavernLevelPointLog.Add(whiteBall.GetPosition());
        tavernLevelPointLog.Add(whiteBall.whiteBallController.AimDisplay.firstReboundPosition);

        if (whiteBall.whiteBallController.AimDisplay.aimSpriteManagers[1].isVisible())
        {
            tavernLevelPointLog.Add(whiteBall.whiteBallController.AimDisplay.aimSpriteManagers[1].GetStartPoint());
            tavernLevelPointLog.Add(whiteBall.whiteBallController.AimDisplay.aimSpriteManagers[1].GetEndPoint());
        }

        cueRackCues[currentCueRackCueIndex].Lock();
    }

    void DrawChalkLines()
    {
        if (lastTavernLevelIndex == UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex && tavernLevelPointLog.Count > 0 && tavernChalkResource != null)
        {
            // Integer division makes one line per point pair, so an odd trailing point is dropped.
            // Each line runs from start to end with a midpoint between them, all flattened to the
            // end point's height.
            chalkLines = new RugsPolyFlatLine[tavernLevelPointLog.Count / 2];

            for (int i = 0; i < chalkLines.Length; i++)
            {
                GameObject chalk = GameObject.Instantiate(tavernChalkResource);
                chalk.transform.position = Vector3.zero;
                RugsPolyFlatLine chalkLine = chalk.GetComponent<RugsPolyFlatLine>();
                chalkLines[i] = chalkLine;

                Vector3 start = tavernLevelPointLog[i * 2];
                Vector3 end = tavernLevelPointLog[(i * 2) + 1];

                start.y = end.y;
                Vector3 middle = start + ((end - start) * 0.5f);
                middle.y = start.y;

                chalkLine.MovePointTo(start, 0);
                chalkLine.MovePointTo(middle, 1);
                chalkLine.MovePointTo(end, 2);

                chalk.transform.GetChild(0).position = start;
                chalk.transform.GetChild(1).position = end;
            }
        }

        // The log is cleared every time, so only the attempt just before a retry is ever drawn.
        tavernLevelPointLog.Clear();
    }

    private void OnDestroy()
    {
    }

    private void FixedUpdate()
    {
        if (completed)
        {
            return;
        }

        // Win condition: the magic black ball hands control back, makes the player jump, plays the
        // dunk and makes the competitor cry. The completed flag stops all later updates.
        if (!completed && BallPerson.BlackBall.isMagic == true)
        {
            completed = true;
            canWalk = true;
            WhiteBallController.P1.canRun = true;
            WhiteBallController.P1.Jump();

            if (dunkAnimator != null)
            {
                dunkAnimator.Play("Dunk");
            }

            CompetitorSayCry();
        }

        // A counted shot is handled over two physics steps. The first snaps the current cue onto
        // the player's cue; the second releases its rigidbody, moves the index to the shot count
        // and updates the competitor's speech. With 3 shots, after the first shot the index goes
        // from 0 to 1 and the competitor says 2.
        if (!allCuesUsed && canAim && WhiteBallController.P1.ShotsTaken != currentCueRackCueIndex)
        {
            cueRackCues[currentCueRackCueIndex].TrackPlayerCue(playerCueTran, 1);

            if (closeCueNextFrame)
            {
                cueRackCues[currentCueRackCueIndex].rb.isKinematic = false;
                currentCueRackCueIndex = WhiteBallController.P1.ShotsTaken;
                CompetitorSayShotsLeft(numberOfShots - currentCueRackCueIndex);

                // After the last shot aiming and running are disabled and the settle countdown
                // starts.
                if (WhiteBallController.P1.ShotsTaken >= numberOfShots)
                {
                    allCuesUsed = true;

                    WhiteBallController.P1.disableAim = true;
                    canAim = false;
                    WhiteBallController.P1.canRun = false;
                    waitingForSettle = true;
                }

                closeCueNextFrame = false;
            }
            else
            {
                closeCueNextFrame = true;
            }


        }

        if (!allCuesUsed)
        {
            if (WhiteBallController.P1.aiming)
            {
                // The follow fraction per step is deltaTime times a multiplier that grows by 3 per
                // second up to 10, so the cue catches up faster the longer the player aims; it
                // resets to 2 when aiming stops.
                cueRackCues[currentCueRackCueIndex].TrackPlayerCue(playerCueTran, Time.deltaTime * trackCueMultiplier);
                trackCueMultiplier += Time.deltaTime * 3;

                if (trackCueMultiplier > 10)
                {
                    trackCueMultiplier = 10;
                }
            }
            else
            {
                trackCueMultiplier = 2;
                cueRackCues[currentCueRackCueIndex].ReturnToRack(Time.deltaTime * 3);
            }
        }

        if (waitingForSettle && !completed)
        {
            bool gameSettled = true;

            // No time passes while a pocket flare is flying or the white ball is not standing.
            // Otherwise the countdown drains at normal speed, plus allStandingTimeMultiplier more
            // when every ball stands: with the defaults, 1 + 2 = 3 times real time, so 10 seconds
            // last about 3.3.
            if (PocketFlareFlyToBlackBall.InstanceCount > 0 || !BallPerson.WhiteBall1.isStanding())
            {
                gameSettled = false;
            }
            else
            {
                foreach (BallPerson ballPerson in BallManager.Instance.ballPersonList)
                {
                    if (!ballPerson.isStanding())
                    {
                        gameSettled = false;
                        break;
                    }
                }

                countDownToLevelEnd -= Time.deltaTime;
            }

            if (gameSettled)
            {
                countDownToLevelEnd -= Time.deltaTime * allStandingTimeMultiplier;
            }

            // The coroutine sets completed straight away, so it starts only once.
            if (countDownToLevelEnd < 0)
            {
                StartCoroutine(LoseSequence());
            }
        }
    }

    void CompetitorSayShotsLeft(int shotsLeft)
    {
        if (competitor == null)
        {
            return;
        }

        competitor.Play("Speak");
        competitorSpeach.text = shotsLeft.ToString();
    }

    void CompetitorSayLaugh()
    {
        if (competitor == null)
        {
            return;
        }

        competitor.Play("Laugh");
        BallPerson.WhiteBall1.playFaceAnimation("ScaredStuck");

        if (!string.IsNullOrEmpty(ballName))
        {
            BallPerson.WhiteBall1.PlaySound("TAVERN_LEVEL_LOSE_LAUGH_" + ballName);
        }
    }

    void CompetitorSayCry()
    {
        if (competitor == null)
        {
            return;
        }

        competitor.Play("Cry");
        BallPerson.WhiteBall1.playFaceAnimation("Happy");

        if (!string.IsNullOrEmpty(ballName))
        {
            BallPerson.WhiteBall1.PlaySound("TAVERN_LEVEL_WIN_CRY_" + ballName);
        }
    }

    /// <summary>
    /// Stops the hard-mode ghost if present, the competitor laughs, and after 2 seconds the retry
    /// menu opens unless a scene load is already under way.
    /// </summary>
    IEnumerator LoseSequence()
    {
        completed = true;

        if (HardModeGhost.Instance != null)
        {
            HardModeGhost.Instance.StopGhost();
        }

        CompetitorSayLaugh();

        yield return new WaitForSeconds(2);

        if (!GameController.LoadingActive)
        {
            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.TavernRetry);
        }
    }
}
