/*
 * Runs the credits table. On start every ball is knocked over and held rolling, and the save flag
 * creditsReached is set. Each frame the overlay colour's hue cycles while the vignette alpha
 * flickers. After about fifty seconds a prompt panel appears. From then on, either pressing OK on
 * player one's input loads the main menu, or the white ball respawning from pocket index 0 loads
 * the final showdown level; startedLoad makes whichever happens first the only load.
 */
using UnityEngine;
using System.Collections;

public class CreditLevelController : MonoBehaviour
{
  private Color color;
  private Color overlayColor;
  private float h;
  private float s;
  private float v;
  private float a;
  public float overlayHSVSpeed = 1;
  private bool startedLoad = false;
  public GameObject overlayPrompts;
  public TMPro.TextMeshPro backToMenuText;
  public TMPro.TextMeshPro backToMapText;

  private bool addedPrompts = false;
  void Start()
  {
    // Alpha is kept apart because RGBToHSV drops it; Update rebuilds the colour from h, s and v
    // and puts this alpha back.
    a = VignetteController.instance.OverlayColor.a;
    Color.RGBToHSV(VignetteController.instance.OverlayColor, out h, out s, out v);
    for (int x = 0; x < BallManager.GetBallCount(); ++x)
    {
      BallPerson bp = BallManager.GetBall(x);
      bp.HoldRoll = true;
      bp.KnockOver();
      bp.disableRespawnSockAnimation = true;
      bp.allowPocketCallout = false;
    }
    // The coroutine applies the same ball settings again one frame later.
    StartCoroutine(reApplyBallSettings());

    LevelController.instance.OnBallEvent += OnBallEvent;
    GameController.Instance.saveData.creditsReached = true;

    overlayPrompts.SetActive(false);
  }

  void OnDestroy()
  {
    if (LevelController.instance != null)
    {
      LevelController.instance.OnBallEvent -= OnBallEvent;
    }
  }

  private void OnBallEvent(BallEventType ballEvent, BallPerson ball)
  {
    // Only a white ball's respawn counts, and only after the prompts have appeared and before any
    // load has begun.
    if (ballEvent == BallEventType.Respawn && ball.ballPersonType == BallPerson.BallPersonType.White && addedPrompts && !startedLoad)
    {
      if (ball.currentPocket != null)
      {
        if (TableManager.instance.GetPocketIndex(ball.currentPocket) == 0)
        {
          startedLoad = true;
          GameController.Instance.onReturnFromCreditsTable = true;
          ball.freeze = true;
          GameController.LoadLevelFromFileName("level_underground_finalShowdown");
        }
      }
    }
  }

  IEnumerator reApplyBallSettings()
  {
    yield return null;

    for (int x = 0; x < BallManager.GetBallCount(); ++x)
    {
      BallPerson bp = BallManager.GetBall(x);
      bp.HoldRoll = true;
      bp.KnockOver();
      bp.disableRespawnSockAnimation = true;
      bp.allowPocketCallout = false;
    }

    StoryModeCanvasController.instance.canvas.enabled = false;


    if (GameController.Instance.saveData.hardMode)
    {
      PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.GET_TO_CREDITS_HARD);
    }
    else
    {
      PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.GET_TO_CREDITS);
    }

    // Counts down roughly fifty seconds of frame time before showing the prompts; the loop ends
    // once the counter goes below zero.
    float waitForPrompts = 50f;
    while (waitForPrompts >= 0)
    {
      yield return null;
      waitForPrompts -= Time.deltaTime;
    }

    addedPrompts = true;
    overlayPrompts.SetActive(true);
    iTween.ScaleFrom(overlayPrompts, iTween.Hash("scale", Vector3.zero, "time", 1f, "easeType", iTween.EaseType.easeOutElastic));

    // The sprite sheet and the prompt texts are set one frame after the panel is enabled and its
    // scale tween starts.
    yield return null;
    backToMenuText.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(0);
    backToMenuText.text = "<sprite name=\"buttonPrompts_OK_0\"> " + PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MENU_BACK_TO_MENU);
    backToMapText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MENU_CONTINUE);
  }

  void Update()
  {
    color = VignetteController.instance.VignetteColor;
    // Each frame the alpha moves 20% of the way toward a random target between 80/255 and 110/255,
    // which gives a flicker.
    color.a = Mathf.Lerp(color.a, Random.Range(80 / 255f, 110 / 255f), 0.2f);
    VignetteController.instance.VignetteColor = color;

    // Hue wraps into [0,1). With overlayHSVSpeed 1, h 0.95 and a 0.1 s frame, the sum 1.05 % 1
    // gives 0.05, so the hue cycles once per second.
    h = (h + (Time.deltaTime * overlayHSVSpeed)) % 1;
    overlayColor = Color.HSVToRGB(h, s, v);
    overlayColor.a = a;
    VignetteController.instance.OverlayColor = overlayColor;

    // Setting startedLoad first stops both this branch and OnBallEvent from starting a second
    // load.
    if (addedPrompts && !startedLoad)
    {
      if (WhiteBallController.P1.player.Input.GetOKButton())
      {
        startedLoad = true;
        GameController.LoadMainMenu(false);
      }
    }
  }
}
