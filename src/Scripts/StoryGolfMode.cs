/*
 * Runs a crazy-golf level as a story mode. On load it makes sure static score arrays exist for
 * nine holes and four player rows, hides balls beyond playerCount, colours legs in multiplayer,
 * and keeps firing disabled until ActivateBalls is called. When a white ball exits, EndLevel
 * writes each player's shots and elapsed time for the current hole and reports completion. A
 * two-second coroutine then loads the next hole, a start scene or a bonus round. The fields are
 * static, so the score sheet carries over between holes until ResetScoreSheet runs.
 */
using UnityEngine;
using System.Collections;
using Rugs;

public class StoryGolfMode : StoryMode
{

    public enum GolfModes
    {
        Unset,
        OneOff,
        Whole9
    }

    public static int playerCount = 1;

    /// <summary>
    /// Indexed by hole 0 to 8; in Whole9 mode EndLevel overwrites the current hole's entry with
    /// P1's shot count.
    /// </summary>
    public static int[] pars;
    public static float[] holeTimes;

    /// <summary>
    /// Indexed [player, hole] with four player rows and nine hole columns.
    /// </summary>
    public static int[,] playerShots;
    public static float[,] playerTimes;

    public static int currentHole;

    [HideInInspector]
    public float startTime;


    private static GolfModes golfMode;

    public int levelPar = 3;
    private int currentPar;

    private bool closedWaiting;

    public GiantGolfer giantGolfer;
    protected override void Awake()
    {
        base.Awake();

        // Allocation is keyed on pars alone, so later scene loads reuse the same arrays and
        // earlier holes' scores survive.
        if (pars == null)
        {
            holeTimes = new float[9];
            pars = new int[9];
            playerShots = new int[4, 9];
            playerTimes = new float[4, 9];
        }

        if (LevelController.instance != null)
        {
            LevelController.instance.showMainCanvas = false;
        }
    }
    
    public override void Start()
    {
        base.Start();

        bool blackBallActive = false;

        startTime = Time.timeSinceLevelLoad;

        golfMode = GolfModes.Whole9;
        // Pars are zeroed on every start except when arriving from the golf tutorial scene.
        if (GameController.Instance.PreviousScene != GameController.SceneTypes.TutorialCrazyGolf)
        {
            for (int i = 0; i < pars.Length; i++)
            {
                pars[i] = 0;
            }
            if (GameController.Instance.LastPlayedLevel == 0)
            {
                golfMode = GolfModes.Whole9;
            }
        }
        currentPar = 0;

        LevelController.instance.ActivatePocket(TableManager.instance.GetPocket(0), Vector3.zero, WhiteBallController.P1);

        CameraControllerLevel.instance.MinDist = 145;
        
        for (int i = 0; i < BallPerson.WhiteBalls.Length; i++)
        {
            if (BallPerson.WhiteBalls[i] != null)
            {
                BallPerson b = BallPerson.WhiteBalls[i];
                b.whiteBallController.canRun = false;

                if (blackBallActive)
                {
                    b.gameObject.SetActive(false);
                }

                // Balls at or beyond playerCount are hidden; with playerCount 2, indices 2 and 3
                // are deactivated. Active balls keep disableFire set until ActivateBalls clears
                // it.
                if (i >= playerCount)
                {
                    b.gameObject.SetActive(false);
                }
                else
                {
                    b.whiteBallController.disableFire = true;
                    // Leg colours are applied only in multiplayer, so a single player keeps the
                    // default look.
                    if (playerCount != 1)
                    {
                        switch (i)
                        {
                            case 0:
                                b.Legs.color = Color.blue;
                                break;
                            case 1:
                                b.Legs.color = Color.red;
                                break;
                            case 2:
                                b.Legs.color = Color.yellow;
                                break;
                            case 3:
                                b.Legs.color = Color.green;
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        StoryModeCanvasController.instance.NotifyBlackBallCountUpdated();

        StartCoroutine(SetupCanvas());
    }

    private IEnumerator SetupCanvas()
    {
        // The canvas notifications wait until the end of the frame instead of running inside
        // Start.
        yield return new WaitForEndOfFrame();

        StoryModeCanvasController.instance.NotifyBlackBallActive(true);
        StoryModeCanvasController.instance.NotifyBlackBallPotted(true);
    }

    new public void Update()
    {
        base.Update();
    }

    /// <summary>
    /// Clears the camera's solo target, then enables firing and vibrates the controller for each
    /// ball whose index is below playerCount.
    /// </summary>
    public void ActivateBalls()
    {
        CameraManager.instance.SetSoloTarget(null);
        for (int i = 0; i < BallPerson.WhiteBalls.Length; i++)
        {
            if (BallPerson.WhiteBalls[i] != null)
            {
                BallPerson b = BallPerson.WhiteBalls[i];

                if (i < playerCount)
                {
                    b.whiteBallController.disableFire = false;
                    b.whiteBallController.player.Input.Vibrate(0.7f, 0.8f, 0.1f, 0.3f);
                }
            }
        }
    }

    /// <summary>
    /// Sets every par to 3 and every hole time to 30 seconds, and zeroes shots and times in all
    /// player rows; it does nothing if Awake has never allocated pars.
    /// </summary>
    public static void ResetScoreSheet()
    {
        if (pars != null)
        {
            for (int i = 0; i < pars.Length; i++)
            {
                pars[i] = 3;
                if (holeTimes != null)
                {
                    holeTimes[i] = 30f;
                }

                if (playerShots != null && playerTimes != null)
                {
                    for (int j = 0; j < playerShots.GetLength(0); j++)
                    {
                        playerShots[j, i] = 0;
                        playerTimes[j, i] = 0;
                    }
                }
            }
        }
    }

    public override void EndLevel(bool success = true)
    {

        // A call made while a scene load is in progress records nothing and starts no coroutine.
        if (GameController.LoadingActive)
        {
            return;
        }
        // LastPlayedLevel selects the score column; finishing level 4 writes column 4 for each
        // player.
        currentHole = GameController.Instance.LastPlayedLevel;

        if (golfMode == GolfModes.Whole9)
        {
            for (int i = 0; i < playerCount; i++)
            {
                // A missing ball records 0 shots; time is seconds since startTime, which Start
                // set.
                playerShots[i, currentHole] = BallPerson.WhiteBalls[i] != null ? BallPerson.WhiteBalls[i].whiteBallController.ShotsTaken : 0;
                playerTimes[i, currentHole] = Time.timeSinceLevelLoad - startTime;
            }
            pars[GameController.Instance.LastPlayedLevel] = WhiteBallController.P1.ShotsTaken;
        }

        // The returned flag and success together pick the overlay: white only when success is true
        // and the flag is false, otherwise ColorBrightMuscle.
        bool alreadyComplete = GameController.SetLevelComplete(success, GetStarRating(LevelController.instance.TimeInLevel),
            LevelController.instance.ballsPottedData, WhiteBallController.P1.ShotsTaken,
            LevelController.instance.ballsPottedThisLevel);

        if (VignetteController.instance != null)
        {
            if (success && !alreadyComplete)
            {
                VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 1.0f);
            }
            else
            {
                VignetteController.instance.TweenToFullScreenOverlayColor(GlobalStuff.ColorBrightMuscle, 1.0f);
            }
        }

        StartCoroutine(LoadEndOfLevelBonus(success));
    }
    private IEnumerator LoadEndOfLevelBonus(bool levelSuccess)
    {
        if (!levelSuccess)
        {
            WhiteBallController.P1.ballPerson.playFaceAnimation(KEY.Sad, true);
        }
      
        // On failure P1 shows a sad face first, then after this second is knocked over and
        // launched upward before the second wait.
        yield return new WaitForSeconds(1.0f);

        if (!levelSuccess)
        {
            WhiteBallController.P1.ballPerson.attemptKnockOver(1.0f, true);
            WhiteBallController.P1.ballPerson.rb.velocity = Vector3.up * 500;
            WhiteBallController.P1.ballPerson.speed = 100;
        }
        yield return new WaitForSeconds(1.0f);

        if (golfMode == GolfModes.Whole9)
        {
            if (!levelSuccess)
            {
                // Failing a hole sends play back to CrazyGolfStart, whatever hole was reached.
                GameController.LoadSceneAsync("CrazyGolfStart", true, true);
            }
            else if (GameController.Instance.LastPlayedLevel < 8)
            {
                // Hole indices below 8 advance within the same area; finishing level 3 loads level
                // 4.
                GameController.LoadGameLevel(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel + 1);
            }
            else
            {
                // After the ninth hole (index 8), multiplayer returns to its own start scene and
                // single player to CrazyGolfStart.
                if (playerCount > 1)
                {
                    GameController.LoadSceneAsync("CrazyGolfMultiplayerStart", true, true);
                }
                else
                {
                    GameController.LoadSceneAsync("CrazyGolfStart", true, true);
                }
            }
            
        }
        else
        {
            // Outside Whole9 mode the bonus round loads instead of another hole.
            GameController.LoadBonusRound();
        }
    }

    public override void OnWhiteBallExit(WhiteBallController ball)
    {
        SFXController.Play("CRAZYGOLF_ROUND_FINISH", RugsGlobals.Instance.audioSource);
        // EndLevel runs with its default success of true, so a ball exit always counts as
        // finishing the hole.
        EndLevel();
    }
    
    private void OnDestroy()
    {
        LevelMode.instance = null;
    }

    
}
