/*
 * Drives the story-mode HUD canvas, which holds a ball counter, a tray of trophy icons, a timer
 * dial and a lives animator. Awake sets one static instance and finds the child objects by path,
 * so those names must exist before any Notify or Update call. Start subscribes to scene loads and
 * runs the handler at once for the current scene. In a story level that asks for the main canvas,
 * the handler re-enables the canvas and resets the per-level icons from saved data. Gameplay code
 * then pushes state in through the public Notify and Update methods.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;


public class StoryModeCanvasController : MonoBehaviour
{

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so callers find null before Awake and after the
    /// canvas is destroyed.
    /// </summary>
    public static StoryModeCanvasController instance;

	public Color colourGood;
	public Color colourBad;
    public BallCounterUI BlackBall;

    public UIStoryModeBallCount storyModeBallCount;
    private Transform storyModeBallCountTargetAnchor;
    private Vector3 storyModeBallCountStartPosition;
    private bool storyModeBallCountOnScreen;

    private Transform trophiesContainer;
    private Transform trophiesTargetAnchor;
    private Vector3 trophiesContainerStartPosition;
    private bool trophiesContainerOnScreen;


    //Trophies
    Image foulTrophyImage;
    Image foulTrophyBlobImage;

    Image allBallTrophyImage;
    Image allBallTrophyBlobImage;

    Image ShotTrophyImage;
    Image ShotTrophyBlobImage;

    Image timeTrophyBlobImage;

    private int shotTrophyAmount = -1;
    /// <summary>
    /// Holds the shot target set by SetShotTrophyNumbers; -1 means the level has no shot trophy,
    /// and it stays -1 until that call.
    /// </summary>
    private int currentShotsLeft = -1;

    private TMP_Text ShotTrophyText;

    Animator anim;

    internal Canvas canvas;

    void Awake()
    {
        instance = this;

        canvas = GetComponent<Canvas>();
        
        // The ball count starts on screen and the trophies off screen. SetMinimalUI moves an
        // element only when the requested state differs from these flags.
        storyModeBallCountOnScreen = true;
        trophiesContainerOnScreen = false;

        storyModeBallCountTargetAnchor = transform.Find("UIBallCountDisplayAnchor");
        trophiesContainer = transform.Find("TrophiesAnchor/Trophies");
        trophiesTargetAnchor = transform.Find("TrophiesAnchor");

        // Transform.Find returns null for a missing child, so renaming any of these objects makes
        // the chained GetComponent throw a NullReferenceException here.
        timerSwipeObj = trophiesContainer.Find("Timer").Find("TimerNextColorSwipe").GetComponent<Image>();
        timerSheenObj = trophiesContainer.Find("Timer").Find("TimerSheen").GetComponent<Image>();
        timerBGObj = trophiesContainer.Find("Timer").GetComponent<Image>();
        timerHandTran = trophiesContainer.Find("Timer").Find("TimerHand").GetComponent<RectTransform>();

        ShotTrophyText = trophiesContainer.Find("ShotsTrophyBase/ShotsTrophyText").GetComponent<TMP_Text>();
        ShotTrophyImage = trophiesContainer.Find("ShotsTrophyBase/ShotsTrophy").GetComponent<Image>();

        foulTrophyImage = trophiesContainer.Find("FoulsTrophyBase/FoulsTrophy").GetComponent<Image>();
        allBallTrophyImage = trophiesContainer.Find("AllBallsTrophyBase/AllBallsTrophy").GetComponent<Image>();

        foulTrophyBlobImage = trophiesContainer.Find("AchievedBlobFoul").GetComponent<Image>();
        allBallTrophyBlobImage = trophiesContainer.Find("AchievedBlobAll").GetComponent<Image>();
        ShotTrophyBlobImage = trophiesContainer.Find("AchievedBlobShots").GetComponent<Image>();
        timeTrophyBlobImage = trophiesContainer.Find("AchievedBlobTime").GetComponent<Image>();
        
        storyModeBallCountStartPosition = storyModeBallCount.transform.position;
        trophiesContainerStartPosition = trophiesContainer.transform.position;
        // Pushes the trophy tray 150 units up so it starts hidden, which matches
        // trophiesContainerOnScreen being false.
        trophiesContainer.transform.position += Vector3.up * 150.0f;
        UpdateShotCount(0);

        anim = GetComponent<Animator>();
    }

	void Start()
	{
        anim = GetComponent<Animator>();

        // sceneLoaded fires only for later loads, so the handler is also called directly for the
        // scene already active. OnDestroy removes the subscription.
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
        OnLevelFinishedLoading(SceneManager.GetActiveScene(), LoadSceneMode.Single);
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
        instance = null;
    }

    void Update()
	{
        
	}

    /// <summary>
    /// Restores per-level HUD state: black ball not potted, and the black-ball icon active only if
    /// the current black ball is magic. The foul icon goes to the good colour and the all-balls
    /// icon to the bad colour until notified otherwise. Previous-best trophy markers are then
    /// loaded from save data.
    /// </summary>
    void Reset()
    {
        storyModeBallCount.SetBlackBallPotted(false);
        storyModeBallCount.SetBlackBallActive(BallPerson.BlackBall != null ? BallPerson.BlackBall.isMagic : false);
        NotifyFoulUpdated(false);
        NotifyAllBallsUpdated(false);
        UpdatePreviousTrophyInfo();
    }

    /// <summary>
    /// Shows a coloured marker for each trophy already earned on the last played area and level.
    /// Outside story mode, or when no saved record exists, the markers keep their current state.
    /// </summary>
    public void UpdatePreviousTrophyInfo()
    {
        if (StoryMode.StoryInstance == null)
        {
            return;
        }
        LevelSaveData prevLevelSaveData = GameController.Instance.saveData.GetLevelData(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel);
        if (prevLevelSaveData != null)
        {
            allBallTrophyBlobImage.enabled = (prevLevelSaveData.trophyAllBalls != LevelSaveData.TrophyState.None);
            // The colour index runs opposite to the enum value: a state that casts to 1 uses
            // medalColors[2], and one that casts to 3 uses medalColors[0].
            allBallTrophyBlobImage.color = GlobalStuff.medalColors[3-(int)prevLevelSaveData.trophyAllBalls];
            
            foulTrophyBlobImage.enabled = (prevLevelSaveData.trophyNoFoul != LevelSaveData.TrophyState.None);
            foulTrophyBlobImage.color = GlobalStuff.medalColors[3-(int)prevLevelSaveData.trophyNoFoul];

            ShotTrophyBlobImage.enabled = (prevLevelSaveData.trophyShotsTaken != LevelSaveData.TrophyState.None);
            ShotTrophyBlobImage.color = GlobalStuff.medalColors[3-(int)prevLevelSaveData.trophyShotsTaken];

            timeTrophyBlobImage.enabled = (prevLevelSaveData.trophyTime != LevelSaveData.TrophyState.None);
            timeTrophyBlobImage.color = GlobalStuff.medalColors[3-(int)prevLevelSaveData.trophyTime];
        }
    }
	
    /// <summary>
    /// A value of -1 hides the shot trophy. Any other value becomes the target, and the closing
    /// UpdateShotCount(0) call shows and colours it, rewriting the text with the same number.
    /// </summary>
    public void SetShotTrophyNumbers(int shots){
        currentShotsLeft = shots;
        if (shots == -1)
        {
            ShotTrophyText.enabled = false;
            ShotTrophyImage.enabled = false;
        }
        else
        {
	        ShotTrophyImage.enabled = true;
            ShotTrophyText.enabled = true;
		    ShotTrophyText.text = shots.ToString();
        }
        UpdateShotCount(0);
	}

	/// <summary>
	/// Shows how many shots remain against the target. With a target of 5 and 7 shots taken the
	/// text reads -2 in colourBad; with 3 taken it reads 2 in colourGood.
	/// </summary>
	public void UpdateShotCount(int shotCount)
	{
        shotCount = currentShotsLeft - shotCount;
        if(shotCount < 0)
        {
            ShotTrophyText.color = colourBad;
            ShotTrophyImage.color = colourBad;
        }
        else
        {
            ShotTrophyText.color = colourGood;
            ShotTrophyImage.color = colourGood;
        }
        ShotTrophyText.text = shotCount.ToString();
	}

    /// <summary>
    /// Slides the trophy tray and the ball counter on or off screen. A hidden element sits 150
    /// units above its local origin, and a shown one sits at the origin.
    /// </summary>
    public void SetMinimalUI(bool showTrophies, bool showBallCount)
    {
        // Within the first half second of a level the travel time is -1, which makes
        // MoveThisToHere snap instead of tween, so elements placed during load do not visibly
        // slide.
        float travelTime = Time.timeSinceLevelLoad > 0.5f ? 0.5f : -1;

        if(storyModeBallCountOnScreen != showBallCount)
        {
            storyModeBallCountOnScreen = showBallCount;
            if (showBallCount)
            {
                MoveThisToHere(storyModeBallCount.gameObject, Vector3.zero, travelTime);
            }
            else
            {
                MoveThisToHere(storyModeBallCount.gameObject, Vector3.up * 150.0f, travelTime);
            }
        }

        if(trophiesContainerOnScreen != showTrophies)
        {
            trophiesContainerOnScreen = showTrophies;
            if (showTrophies)
            {
                MoveThisToHere(trophiesContainer.gameObject, Vector3.zero, travelTime);
            }
            else
            {
                MoveThisToHere(trophiesContainer.gameObject, Vector3.up * 150.0f, travelTime);
            }
        }
    }

    /// <summary>
    /// A negative time sets the local position directly. Otherwise iTween moves the object in local
    /// space over that many seconds and ignores time scale, so the move still runs at timeScale 0.
    /// </summary>
    private void MoveThisToHere(GameObject gObj, Vector3 newPosition, float time)
    {
        if(time < 0)
        {
            gObj.transform.localPosition = newPosition;
            return;
        }
        iTween.MoveTo(gObj, iTween.Hash("position", newPosition, "islocal", true, "time", time, "ignoretimescale", true));
    }

	/// <summary>
	/// Passing true turns the foul trophy to colourBad, and false restores colourGood.
	/// </summary>
	public void NotifyFoulUpdated(bool val)
	{
        if (val)
        {
            foulTrophyImage.color = colourBad;
        }
        else
        {
            foulTrophyImage.color = colourGood;
        }
	}

	/// <summary>
	/// Unlike NotifyFoulUpdated, true here selects colourGood and false selects colourBad.
	/// </summary>
	public void NotifyAllBallsUpdated(bool val)
	{
        if (val)
        {
            allBallTrophyImage.color = colourGood;
        }
        else
        {
            allBallTrophyImage.color = colourBad;
        }
    }

    public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        
        // The canvas shows only in story-mode levels whose LevelController asks for the main
        // canvas. Reset runs before enabling, so icons left from the previous level are never
        // displayed.
        if (GameController.IsInStoryModeLevel() && LevelController.instance != null && LevelController.instance.showMainCanvas)
        {
            
            Reset();
            canvas.enabled = true;
        }
        else
        {
            
            canvas.enabled = false;
        }
    }

    //Timer Stuff

    Image timerSwipeObj, timerSheenObj, timerBGObj;
    RectTransform timerHandTran;
    /// <summary>
    /// Splits percent into three equal bands, each with a background medal colour and a swipe fill
    /// for progress through the band. At 0.5 the fill is 1 - (0.5 % 1/3) * 3 = 0.5, the colour
    /// index is 3 - ceil(1.5) = 1, the swipe index is 2 and the hand sits at -180 degrees about z.
    /// At 0 the index is 3 and the swipe reuses 3, because there is no index 4.
    /// </summary>
    public void NotifyTimeUpdated(float percent)
    {
        float percentInThird = 1 - (percent % (1.0f/3.0f)) * 3;
        int color = 3-(int)Mathf.Ceil(percent*3);
        int switchCol = color == 3 ? color : color+1;
        timerBGObj.color = GlobalStuff.medalColors[color];
        timerSwipeObj.color = GlobalStuff.medalColors[switchCol];
        timerSwipeObj.fillAmount = percentInThird;

        timerHandTran.eulerAngles = Vector3.back * percentInThird * 360.0f;
    }

	//Life Anim stuff
	public void NotifyInitialLivesSet()
	{
		if(StoryMode.StoryInstance == null)
		{
			return;
		}
		
		// Jumps layer 1 to the end (normalized time 1) of the state named for the current life
		// count, so the sock display appears at once without playing through. Infinite lives play
		// the "infinite" state instead.
		if(StoryMode.StoryInstance.infiniteSock == false) {
			anim.SetInteger("SockCount", StoryMode.StoryInstance.LivesRemaining);
			anim.Play("sock_" + StoryMode.StoryInstance.LivesRemaining.ToString(),  1, 1.0f);
		} else {
			anim.Play("infinite", 1);
		}
	}
	
	public void NotifyBlackBallCountUpdated()
	{
		if(StoryMode.StoryInstance != null)
		{
			// Negative counts clamp to zero, so -3 shows 0.
			int ballsLeftUntilMagicBall = Mathf.Max(0,StoryMode.StoryInstance.ballsPottedToActivateBlackBall);
			storyModeBallCount.SetCount(ballsLeftUntilMagicBall, false);
		}
	}
	
	public void NotifyBlackBallActive(bool isActive)
	{
		storyModeBallCount.SetBlackBallActive(isActive);
	}
	
	public void NotifyBlackBallPotted(bool isActive)
	{
		storyModeBallCount.SetBlackBallPotted(isActive);
	}
	
	//Life Display function
	public void NotifyLivesChanged()
	{
		// The coroutine runs on this MonoBehaviour, so it ends early if the GameObject is
		// deactivated or destroyed during the wait.
		StartCoroutine(UpdateLifeDisplay());
	}
	
	/// <summary>
	/// Waits before updating the animator: 1 second when lives are zero or more, and 0.1 second
	/// below zero. With -1 lives the count reaches the animator after 0.1 second.
	/// StoryMode.StoryInstance is read without a null check, so it must exist when this runs.
	/// </summary>
	public IEnumerator UpdateLifeDisplay()
	{
		if(StoryMode.StoryInstance.LivesRemaining >= 0)
		{
			yield return new WaitForSeconds(1.0f);
		}
		else
		{
			yield return new WaitForSeconds(0.1f);
		}
		if(StoryMode.StoryInstance.LivesRemaining > -2)	//	Only if not infinite
			anim.SetInteger("SockCount", StoryMode.StoryInstance.LivesRemaining);
	}
	
	public void NotifyLifeDisplayUpdated()
	{
	}

    public void UpdatePowerUpIcons()
    {

    }
}
