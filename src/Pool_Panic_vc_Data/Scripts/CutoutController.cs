/*
 * Runs a photo cutout spot. The camera zooms in while a ball is in cameraMoveInTrigger, and a ball
 * in photoTriggerArea starts a 3-2-1 countdown on countDownCanvas. When the countdown reports go,
 * NotifyGo flashes the screen white, records the cutout as photographed in the save data and
 * grants PHOTOS_AMATEUR. With triggerWithButton set, entry instead waits for a Select press from
 * player one, at least a second after the last photo. Start also sets disableAutoListeners on
 * player one and turns off the AudioListener on the white ball's sphere.
 */
using UnityEngine;
using System.Collections;

public class CutoutController : MonoBehaviour {
  public ColliderWithDelegates photoTriggerArea;
  public ColliderWithDelegates cameraMoveInTrigger;

  public new Camera camera;
  public float zoomInCamera;
  public float zoomOutCamera = 30;
  public float zoomCameraSpeed;
  public float zoomInCameraSpeed;

  public CountDown321Canvas countDownCanvas;

  public int cutOutIndex;

  private bool inCameraZone;
  private bool inCameraCountDown;
  private bool pictureTaken;
  private bool triggerWithButton;

  private float timeLastPictureTaken;

  // Use this for initialization
  void Start () {
    // Whatever field of view the camera has at start becomes the zoomed-in target.
    zoomInCamera = camera.fieldOfView;
    photoTriggerArea.OnTriggerEnterDelegate += PhotoTriggerEnter;
    photoTriggerArea.OnTriggerExitDelegate += PhotoTriggerEnter;
    cameraMoveInTrigger.OnTriggerEnterDelegate += CameraTriggerEnter;
    cameraMoveInTrigger.OnTriggerExitDelegate += CameraTriggerExit;

    countDownCanvas.NotifyGo += NotifyGo;
    inCameraCountDown = false;
    pictureTaken = false;
    triggerWithButton = false;
    WhiteBallController.P1.disableAutoListeners = true;

    AudioListener audioListener = BallPerson.WhiteBall1.sphere.GetComponent<AudioListener>();
    if (audioListener != null)
    {
      audioListener.enabled = false;
    }
  }

  void Update()
  {
    if(inCameraZone)
    {
      // A frame-rate scaled lerp eases toward the target without ever reaching it exactly.
      camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, zoomInCamera, Time.deltaTime * zoomInCameraSpeed);
    }
    else
    {
      camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, zoomOutCamera, Time.deltaTime * zoomCameraSpeed);
    }

    if(triggerWithButton)
    {
      // The one-second gap after timeLastPictureTaken stops a single press from firing twice.
      if(inCameraCountDown && WhiteBallController.P1.player.Input.GetSelect() && Time.time - timeLastPictureTaken > 1f)
      {
        NotifyGo();
      }
    }

  }

  void ShowButtonPrompt()
  {

  }

  void HideButtonPrompt()
  {

  }

  void PhotoTriggerEnter(Collider col)
  {
    // Once pictureTaken is set, no further countdown starts.
    if (pictureTaken)
    {
      return;
    }

    if(BallPersonHelpers.GetBallPersonFromCollider(col) == null)
    {
      return;
    }

    // White ball entered - start count down
    if (!inCameraCountDown)
    {
      inCameraCountDown = true;
      if (triggerWithButton)
      {
        ShowButtonPrompt();
      }
      else
      {
        // Marked as taken when the countdown starts, so re-entering the area cannot start a second
        // countdown.
        pictureTaken = true;
        BallPerson.WhiteBall1.PlaySound("MAP_CARNIVALCUTOUT_COUNTDOWN_CAMERA");
        countDownCanvas.StartCountDown();
      }
    }
  }

  void PhotoTriggerExit(Collider col)
  {
    if (BallPersonHelpers.GetBallPersonFromCollider(col) == null)
    {
      return;
    }

    // White ball left - stop count down
    if (triggerWithButton)
    {
      if (inCameraCountDown)
      {
        inCameraCountDown = false;
        HideButtonPrompt();
      }
    }
  }

  void CameraTriggerEnter(Collider col)
  {
    if (BallPersonHelpers.GetBallPersonFromCollider(col) == null)
    {
      return;
    }

    inCameraZone = true;
  }

  void CameraTriggerExit(Collider col)
  {
    if (BallPersonHelpers.GetBallPersonFromCollider(col) == null)
    {
      return;
    }

    inCameraZone = false;

  }

  void StartTriggerPhoto()
  {
    StartCoroutine(TakeAPhotoSequence());
  }

  // 321-Go 
  void NotifyGo()
  {
    pictureTaken = true;
    HideButtonPrompt();
    timeLastPictureTaken = Time.time;
    Color overlay = Color.white;
    // A white flash at about 77% opacity (197/255).
    overlay.a = 197f / 255f;
    VignetteController.instance.FlashToFullScreenOverlayColor(overlay, 0.1f, 0.5f);
    inCameraCountDown = false;
    GameController.Instance.saveData.RegisterCutOutActive(cutOutIndex, PoolPanicSaveData.CutOutTypes.PhotoTaken);
    PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.PHOTOS_AMATEUR);
  }

  IEnumerator TakeAPhotoSequence()
  {
    yield return new WaitForSeconds(1);
  }

}
