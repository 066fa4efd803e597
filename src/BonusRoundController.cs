/*
 * Runs the bonus round: it loads the table and ball layout prefabs, counts balls that land in the
 * good or bad bin, and animates each counted ball along a UI rail. As a good-bin ball passes each
 * trigger point on its rail, one digit of the running score is revealed. When the player reaches
 * the crash area the UI slides open, and the outro starts once every rail ball and round ball has
 * settled or 25 seconds have passed since the level loaded. BallOnUIRail holds the per-ball rail
 * progress, and it decrements activeRailBalls through the static instance when it finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BonusRoundController : MonoBehaviour 
{
    int startingScore = 0;
    bool outroTriggered = false;

    public float ballRadiusAsPercentageOfRail;
    List<BallOnUIRail> ballsOnRails;
    List<BonusRoundBall> bonusBalls;
    public float[] UIScoreUpdateGoodTriggers;
    public float[] UIScoreUpdateBadTriggers;


    public RugsPoly goodPoly;
    public RugsPoly badPoly;

    public GameObject goodBallContainer;
    public GameObject badBallContainer;
    public float goodRailSpeed = 0.5f;
    public float badRailSpeed = 0.25f;

	public GameObject uiBallNewResource;
	public GameObject uiBallUsedResource;
    private int goodBallsCount;
    private int newScore;
    public TextMesh[] displayDigits;

    public Sprite ball_potted_unused;
    public Sprite ball_potted_used;
    public Sprite ball_unpotted_unused;
    public Sprite ball_unpotted_used;

    public Sprite[] bumperSpritesByState;
    public Color[] bumperColorsByState;

    GameObject ballContainer;
    public int bonusTableNumber = 1;

    public Transform UITransform;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; BallOnUIRail relies on it to report finished balls.
    /// </summary>
    public static BonusRoundController instance = null;

    /// <summary>
    /// The UI sits this far below the camera; FixedUpdate eases the current value toward the target
    /// that OpenUI and CloseUI set.
    /// </summary>
    float currentUIYOffsetY;
    float targetUIYOffsetY;
    Vector3 UIPosition;

    void Awake()
    {
        instance = this;
        bonusBalls = new List<BonusRoundBall>();
    }

    void OnDestroy()
    {
        bonusBalls.Clear();
        instance = null;
    }

	void Start () 
    {
        goodBallsCount = 0;
        ballsOnRails = new List<BallOnUIRail>();

        // An empty good rail aborts setup completely, leaving the table, balls and UIPosition
        // unset.
        float goodLength = goodPoly.GetTotalLength();
        if(goodLength == 0)
        {
            return;
        }

        // Each display slot holds one decimal digit, with slot 0 as the ones digit.
        for (int i = 0; i < 4; i++)
        {
            displayDigits[i].text = GetDigitFromScore(startingScore, i);
        }

        SetupTable();
        SetupBalls();
        SetupBallsStart();

        UIPosition = UITransform.position;
	}

    void SetupTable()
    {
        // The table prefab is chosen by number, so bonusTableNumber 2 loads BonusTable2; if it is
        // missing, no table is created and no error is raised.
        GameObject prefab = Resources.Load<GameObject>("_Prefabs/Bonus/BonusTable" + bonusTableNumber.ToString());
        if (prefab != null)
        {
            GameObject go = Instantiate<GameObject>(prefab, transform, false);
            go.name = "BonusTable";
        }
    }

    public void SetupBalls()
    {
        int bonusSavedBallState = 0; // practice mode balls
        // With no balls in the current level the round runs in tutorial mode with 15 balls. The
        // 255 mask sets bits 0 to 7, so balls 0 to 7 start as used and balls 8 to 14 do not. Balls
        // 0 and 3 are flagged as just potted.
        int ballCount = BallManager.Instance.ballsCurrentLevel;
        if (ballCount == 0) // tutorial mode balls
        {
            ballCount = 15;
            bonusSavedBallState = 255;
            GameController.Instance.ballsJustPottedFlags = (1 << 0) | (1 << 3);
        }
        GameObject prefab = Resources.Load<GameObject>("_Prefabs/Bonus/BallLayouts/Balls" + ballCount.ToString());
        // Falls back to the 15-ball layout when no prefab matches the ball count.
        if (prefab == null)
        {
            ballCount = 15;
            prefab = Resources.Load<GameObject>("_Prefabs/Bonus/BallLayouts/Balls" + ballCount.ToString());
        }
        
        ballContainer = Instantiate<GameObject>(prefab, transform, false);
        ballContainer.name = "BallContainer";

        // Every child of the layout becomes a round ball whose index i also selects its save
        // colour and its bit in the used mask.
        for (int i = 0; i < ballContainer.transform.childCount; i++)
        {
            BonusRoundBall ball = ballContainer.transform.GetChild(i).gameObject.AddComponent<BonusRoundBall>();
            ball.gameObject.name = "ball" + i.ToString();
            bonusBalls.Add(ball);
            bool potted = GameController.WasBallPottedThisGo(i);
            bool used =  (bonusSavedBallState & (1 << i)) != 0;
            Sprite ballSprite;
            if (potted)
            {
                ballSprite = used ? ball_potted_used : ball_potted_unused;
            }
            else
            {
                ballSprite = used ? ball_unpotted_used : ball_unpotted_unused;
            }
            ball.Setup(i, BallManager.Instance.ballColorsBySaveIndex[i], potted, used, ballSprite);
        }
    }

    public void SetupBallsStart()
    {
    }

    /// <summary>
    /// Only types that come before Peg in enum order (Points, Wall, Bin) are applied, and only for
    /// a non-negative group.
    /// </summary>
    public void SetBumperDataByGroup(int index, BonusEdgeBumper.BonusBumperTypes bumperType)
    {
        if(bumperType < BonusEdgeBumper.BonusBumperTypes.Peg && index >= 0)
        {
            BonusEdgeBumper.SetBumperTypeByGroupIndex(bumperType, index);
        }
    }

    /// <summary>
    /// The ball is counted as active on a rail until its BallOnUIRail finishes. Each good ball
    /// stops one radius earlier than the previous one so they stack: with a radius of 0.1, the
    /// third ball stops at 0.8.
    /// </summary>
    public void NotifyBallInGoodBin(Color ballColor, bool alreadyUsed, bool potted)
    {
        activeRailBalls++;


        GameObject go = Instantiate<GameObject>(uiBallNewResource);

        go.transform.SetParent(goodBallContainer.transform);
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sprite = potted ? (alreadyUsed ? ball_potted_used : ball_potted_unused) : (alreadyUsed ? ball_unpotted_used : ball_unpotted_unused);
            sr.color = ballColor;
        }
        BallOnUIRail bor = new BallOnUIRail(go, 1.0f - (goodBallsCount * ballRadiusAsPercentageOfRail), goodRailSpeed, goodPoly, UIScoreUpdateGoodTriggers);
        ballsOnRails.Add(bor);
        goodBallsCount++;

        bor.alreadyUsed = alreadyUsed;
        bor.potted = potted;
        // Only potted balls that were not yet used raise the score; the ball keeps the score value
        // it produced so its digits can be shown as it travels.
        if (!alreadyUsed && potted)
        {
            newScore++;
            bor.index = newScore;
        }
    }

    /// <summary>
    /// Strips lower digits and isolates the requested decimal place. For score 123 and digit 1: the
    /// first pass leaves 3, the second subtracts it to get 120 with a remainder of 20 by 100, and
    /// dividing by 10 gives 2.
    /// </summary>
    public string GetDigitFromScore(int score, int digit)
    {
        int toShift = 1;
        int remains = 0;
        for(int i = 0; i <= digit; ++i)
        {
            toShift *= 10;
            score -= remains;
            remains = score % toShift;
        }
        remains /= (toShift / 10);
        return remains.ToString();
    }

    /// <summary>
    /// Bad-bin balls all run to the end of the bad rail, do not stack, and never change the score.
    /// </summary>
    public void NotifyBallInBadBin(Color ballColor, bool alreadyUsed, bool potted)
    {
        activeRailBalls++;

        GameObject go = Instantiate<GameObject>(uiBallNewResource);

        go.transform.SetParent(badBallContainer.transform);
        SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
        if (sr != null)
        {
            sr.sprite = potted ? (alreadyUsed ? ball_potted_used : ball_potted_unused) : (alreadyUsed ? ball_unpotted_used : ball_unpotted_unused);
            sr.color = ballColor;
        }

        BallOnUIRail bor = new BallOnUIRail(go, 1.0f, badRailSpeed, badPoly, UIScoreUpdateBadTriggers);
        bor.goodBin = false;
        ballsOnRails.Add(bor);
    }

    public void OpenUI()
    {
        targetUIYOffsetY = -125;
    }

    public void CloseUI()
    {
        targetUIYOffsetY = -225;
    }

	void FixedUpdate () 
    {
        // Eases the UI toward its target offset and keeps it pinned relative to the camera's
        // height.
        currentUIYOffsetY = Mathf.Lerp(currentUIYOffsetY, targetUIYOffsetY, Time.deltaTime * 5.0f);
        UIPosition.y = Camera.main.transform.position.y + currentUIYOffsetY;
        UITransform.position = UIPosition;

        for (int i = 0; i < ballsOnRails.Count; ++i)
        {
            BallOnUIRail bor = ballsOnRails[i];
            int tRet = bor.UpdateAndReturnTriggerIndex();

            // Balls are added in arrival order and all start at 0, so stopping here holds later
            // balls back until this one has moved one radius along the rail. This keeps them from
            // overlapping at the rail start.
            if (bor.travelPercent < ballRadiusAsPercentageOfRail)
            {
                break;
            }

            // Trigger index k reveals digit k of the score this ball produced; triggers beyond the
            // four display slots are ignored.
            if (tRet != -1 && bor.goodBin)
            {
                if (bor.alreadyUsed == false && bor.potted == true)
                {
                    if(tRet < 4)
                    {
                        displayDigits[tRet].text = GetDigitFromScore(bor.index, tRet);
                    }
                }
            }
        }

        if(inCrashArea)
        {
            // Outro starts once nothing is still moving, or after a 25-second cap counted from
            // level load.
            if ((activeRailBalls <= 0 && BonusRoundBall.BallsActive <= 0) || Time.timeSinceLevelLoad > 25.0f)
            {
                TriggerOutro();
            }
        }
    }

    internal void NotifyHitFloor(GameObject player)
    {
        foreach(BonusRoundBall brb in bonusBalls)
        {
            brb.NotifyPlayerCrashed(player);
        }

        // After the crash, waits four seconds and then opens any remaining wall edges as bins.
        StartCoroutine(CheckIfAllBallsAreUsed(4.0f));
    }

    bool inCrashArea = false;

    internal void NotifyInCrashArea()
    {
        OpenUI();
        inCrashArea = true;
        CameraControllerSimpleY.instance.targetYOffset = 130;

        foreach (BonusRoundBall brb in bonusBalls)
        {
            brb.NotifyPlayerInCrashArea();
        }
    }

    public int currentRingRow = 0;
    public int activeRailBalls = 0;

    IEnumerator CheckIfAllBallsAreUsed(float wait)
    {
        yield return new WaitForSeconds(wait);

        // Only when some balls have still not reached a rail are all Wall bumpers turned into Bin,
        // giving the remaining balls a way out.
        if (BonusRoundBall.BallsNotOnRail > 0)
        {
            for (int i = 0; i < BonusEdgeBumper.BonusBumperList.Count; ++i)
            {
                BonusEdgeBumper beb = BonusEdgeBumper.BonusBumperList[i];
                if(beb.bumperType == BonusEdgeBumper.BonusBumperTypes.Wall)
                {
                    beb.SetType(BonusEdgeBumper.BonusBumperTypes.Bin);
                }
            }
        }
    }

    public SkyDiveController diver;
    public float PlayerY = 0.0f;
    public void TriggerOutro()
    {
        // The flag makes repeat calls from FixedUpdate do nothing after the first.
        if (outroTriggered == false)
        {
            iTween.ScaleTo(this.gameObject, Vector3.zero, 2.0f);
            iTween.MoveTo(this.gameObject, this.gameObject.transform.position + Vector3.down * 200.0f, 2.0f);

            // The diver keeps its height but is moved to x and z zero, over two seconds, the same
            // duration as the shrink, colour tween and world load.
            Vector3 dest = diver.transform.position;
            dest.x = dest.z = 0;

            iTween.MoveTo(diver.gameObject, dest, 2.0f);
            Camera.main.GetComponent<CameraBGColorController>().TweenToColor(GlobalStuff.ColorBrightMuscle, 2.0f);
            GameController.LoadGameWorld(2.0f);
            CameraControllerSimpleY.instance.targetYOffset = 75;
            outroTriggered = true;
        }
    }
}

/// <summary>
/// Moves one UI ball along a poly rail by percentage and reports, one per step, each trigger
/// percentage it passes.
/// </summary>
class BallOnUIRail
{
    public GameObject gameObject;
    public float travelPercent = 0.0f;
    public float maxTravelPercent = 1.0f;
    public RugsPoly rail;
    public int currentTrigger = 0;
    public float[] percentageTriggers;
    public bool done = false;
    public bool alreadyUsed;

    public float speed = 1.0f;
    public bool potted;
    bool triggersDone = false;

    Vector3 tv = Vector3.zero;

    public int index;

    public bool goodBin = true;

    public BallOnUIRail(GameObject _gameObject, float _maxTravelPercent, float _speed, RugsPoly _rail, float[] _triggers)
    {
        gameObject = _gameObject;
        maxTravelPercent = _maxTravelPercent;
        speed = _speed;
        rail = _rail;
        percentageTriggers = _triggers;
        // With no triggers, the ball counts as finished as soon as it reaches its maximum.
        if(percentageTriggers == null || percentageTriggers.Length == 0)
        {
            triggersDone = true;
        }
        done = false;
        travelPercent = 0.0f;
        tv = Vector3.zero;
        gameObject.transform.localPosition = rail.positions[0];
    }

    public int UpdateAndReturnTriggerIndex()
    {
        int ret = -1;
        if (!done)
        {
            travelPercent += Time.deltaTime * speed;

            if (!triggersDone)
            {
                // At most one trigger fires per call, so a ball that passes several in one step
                // reports them on later steps in order.
                if (travelPercent >= percentageTriggers[currentTrigger])
                {
                    ret = currentTrigger;
                    ++currentTrigger;
                    if (currentTrigger >= percentageTriggers.Length)
                    {
                        triggersDone = true;
                    }
                }
            }
            // The ball is clamped at its maximum, but it becomes done only after every trigger has
            // fired; activeRailBalls is then decremented once, because done stops further updates.
            if (travelPercent >= maxTravelPercent)
            {
                travelPercent = maxTravelPercent;
                done = triggersDone;
                if(done)
                {
                    BonusRoundController.instance.activeRailBalls--;
                }
            }

            rail.GetPointOnPoly(ref tv, travelPercent);
            gameObject.transform.localPosition = tv;
        }
        return ret;
    }
}
