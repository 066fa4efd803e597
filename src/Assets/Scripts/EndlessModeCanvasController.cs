/*
 * Refreshes the endless-mode HUD every frame from the EndlessMode singleton: timer, remaining ball
 * count, black-ball state, bonus token, level title and lives display. The ball count and level
 * number are cached, so their widgets are redrawn only when the value changes. Two flags track the
 * black ball, so its indicators are switched only on a change of state. TimeBonus and FlashBigText
 * let other code push one-off effects through the static instance.
 */
using Rugs;
using UnityEngine;
using UnityEngine.UI;

public class EndlessModeCanvasController : MonoBehaviour
{
    public static EndlessModeCanvasController instance;
    public Text LevelTitleText;
    public CountdownTextTimer Timer;
    public BigFlashText FlashText;
    public SockLivesUI SockLives;
    public UIStoryModeBallCount endlessModeBallCount;
    public ComboMeterUI ComboMeter;
    bool blackBallReadyForPot;
    bool blackBallPotted;
    public Image BonusBallToken;


    /// <summary>
    /// Starting at -1 means the first Update sees a change for any count or level of zero or more,
    /// and draws both.
    /// </summary>
    int prevBallCount = -1;
    int lastLevel = -1;
    // Use this for initialization
    void Awake()
    {
        instance = this;
        lastLevel = -1;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    // Update is called once per frame
    void Update()
    {
        EndlessMode.EndlessMode endless = EndlessMode.EndlessMode.EndlessInstance;

        Timer.SetTime(endless.TimeRemaining);
        int numBalls = endless.BallsRemaining;
        if (numBalls != prevBallCount)
        {
            endlessModeBallCount.SetCount(numBalls, false);
            prevBallCount = numBalls;
            // The black ball is ready exactly when the count is 0, and the flag flips only when
            // that differs from its current value: a count going from 1 to 0 sets it and shows the
            // black ball, and going from 0 to 2 clears it.
            if (blackBallReadyForPot != (numBalls == 0))
            {
                blackBallReadyForPot = !blackBallReadyForPot;
                endlessModeBallCount.SetBlackBallActive(blackBallReadyForPot);
            }
        }

        if (blackBallReadyForPot && !blackBallPotted)
        {
            // A null black-ball reference is read as the ball having been potted; if a black ball
            // exists again later, the potted state is cleared.
            if (endless.blackBall == null)
            {
                blackBallPotted = true;
                endlessModeBallCount.SetBlackBallPotted(true);
            }
        }
        else if (blackBallPotted)
        {
            if (endless.blackBall != null)
            {
                blackBallPotted = false;
                endlessModeBallCount.SetBlackBallPotted(false);
            }
        }

        BonusBallToken.gameObject.SetActive(endless.BonusBallState == EndlessMode.EndlessMode.BonusBallStates.Potted);

        if (lastLevel != endless.LevelsPlayed)
        {
            lastLevel = endless.LevelsPlayed;
            LevelTitleText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Level, false) + " " + endless.LevelsPlayed;
        }

        // The lives display is shown only when potting the white ball costs a life.
        if (endless.Properties.actionOnWhitePot == EndlessMode.EndlessModeProperties.WhiteBallPotActions.LoseLife)
            SockLives.gameObject.SetActive(true);
        else
            SockLives.gameObject.SetActive(false);
    }

    public void TimeBonus(int time)
    {
        Timer.BonusTime(time);
    }

    public void FlashBigText(string text)
    {
        FlashText.FlashText(text);
    }
}
