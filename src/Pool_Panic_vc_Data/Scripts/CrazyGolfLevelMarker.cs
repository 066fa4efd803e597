/*
 * Map marker that launches the crazy golf course. On Start it checks the golf shots from the last
 * round. If they qualify, it records the marker as complete, and a complete marker plays the hole
 * particles and hides the pole. A ball entering the trigger becomes the occupant and sets the
 * Occupied animator flag. While the marker is occupied, LateUpdate lifts the occupant's sprite
 * with the platform, and a jump press calls Fire. Fire pins the ball to tracker, plays the fire
 * animations and starts an async load of the first golf level. From then on firing locks the
 * trigger handlers, and LateUpdate copies tracker's scale onto the occupant's sprite.
 */
using UnityEngine;

public class CrazyGolfLevelMarker : MonoBehaviour
{
  private Animator anim;
  private bool whiteBallOver = false;
  private bool firing = false;
  private BallPerson occupant;
  public int playerCount = 1;

  public Transform platform;
  public Transform tracker;
  public Transform booth;
  private Animator boothAnim;

  private ParticleSystem holeParticles;

  public MiniMapSceneController miniMapSceneController;

  private AudioSource audioSource;

  void Start()
  {
    anim = GetComponent<Animator>();
    boothAnim = booth.GetComponent<Animator>();

    holeParticles = GetComponentInChildren<ParticleSystem>();

    whiteBallOver = false;
    audioSource = GetComponent<AudioSource>();
    if (WasLevelCompleted())
    {
      GameController.Instance.saveData.RegisterMapBlockerState(PoolPanicSaveData.MapBlockerNames.CRAZY_GOLF_LM, PoolPanicSaveData.MapBlockerStates.Complete);
      GameController.Instance.saveData.SimpleComplete(9, 5);
    }

    if (GameController.Instance.saveData.IsMapBlockerAtState(PoolPanicSaveData.MapBlockerNames.CRAZY_GOLF_LM, PoolPanicSaveData.MapBlockerStates.Complete))
    {
      holeParticles.Play();
      Transform pole = transform.Find("MarkerTop/Pole");
      if (pole != null)
      {
        pole.gameObject.SetActive(false);
      }
    }
  }

  private bool WasLevelCompleted()
  {
    // Needs a last played level of at least 8 and recorded shots; it then sums player 0's shots
    // over holes 0 to lastPlayedLevel-1.
    int lastPlayedLevel = GameController.Instance.LastPlayedLevel;
    if (lastPlayedLevel < 8 || StoryGolfMode.playerShots == null)
    {
      return false;
    }

    int totalPlayerShots = 0;
    for (int i = 0; i < lastPlayedLevel; ++i)
    {
      totalPlayerShots += StoryGolfMode.playerShots[0, i];
    }

    // Strictly under 27 earns the par achievement, while exactly 27 still counts as complete: a
    // total of 27 returns true without the achievement, and 26 gets both.
    if (totalPlayerShots < 27)
    {
      PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.SCORE_PAR_CRAZY_GOLF);
    }

    return totalPlayerShots <= 27;
  }

  void Update()
  {
  }

  void LateUpdate()
  {
    if (whiteBallOver && !firing)
    {
      // The offset is the platform's height above the marker, so the sprite rides up and down with
      // it.
      occupant.SetExtraSpriteContainerOffset(Vector3.up * (platform.position.y - transform.position.y));

      if (occupant.whiteBallController.player.Input.GetJump())
      {
        Fire();
      }
    }
    if (firing)
    {
      occupant.spriteContainer.transform.localScale = tracker.localScale;
    }
  }

  private void Fire()
  {
    if (firing)
    {
      return;
    }

    Rugs.SFXController.Play("CRAZY_GOLF_START_LAUNCH", audioSource);

    // Turned off before the level load starts.
    miniMapSceneController.enabled = false;

    firing = true;
    anim.Play("Fire");
    boothAnim.Play("Fire");

    occupant.SetExtraSpriteContainerOffset(Vector3.zero);
    occupant.SetPinToTransform(tracker, Vector3.zero);
    occupant.whiteBallController.canJump = false;
    GamePropertiesLevel levelData = GameProperties.Instance.GetLevelDataByHash(Animator.StringToHash("level_crazygolf_golf1"));
    if (levelData != null)
    {
      // Golf is set to one player here regardless of this marker's playerCount field.
      StoryGolfMode.playerCount = 1;
      GameController.LoadGameLevelAsync(levelData.areaIndex, levelData.levelIndex, false);
    }
  }

  private void FireAnimationFinished()
  {
    // Second half of the load begun in Fire: this lets GameController finish the async level load.
    GameController.LoadGameLevelAsyncReadyForFinalising();
  }

  void OnTriggerEnter(Collider other)
  {
    if (firing)
    {
      return;
    }

    BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(other);
    if (ball != null)
    {
      // Any ball, not just the white one, becomes the occupant, and a later entry replaces an
      // earlier one.
      occupant = ball;
      occupant.lookAtThis = booth;
      whiteBallOver = true;
      anim.SetBool("Occupied", true);
      Rugs.SFXController.Play("CRAZY_GOLF_POP_UP", audioSource);

      boothAnim.Play("Talk");
    }
  }

  void OnTriggerExit(Collider other)
  {
    if (firing)
    {
      return;
    }

    BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(other);
    if (ball != null)
    {
      // Only the current occupant leaving clears the state, so another ball exiting changes
      // nothing.
      if (occupant == ball)
      {
        occupant.SetExtraSpriteContainerOffset(Vector3.zero);
        occupant.lookAtThis = null;
        occupant = null;
        whiteBallOver = false;
        anim.SetBool("Occupied", false);

        boothAnim.Play("Idle");
      }
    }
  }
}
