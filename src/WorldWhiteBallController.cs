/*
 * Walks the map character with the left stick of the active input device and pans the main camera
 * with it. The static instance is set in Awake and cleared in OnDestroy. Start places the walker
 * at the start marker of the last played level and, unless instantStart is set, opens the "hole"
 * transition sprite by shrinking and spinning it over two seconds. Update ignores input while time
 * is paused, during a level transition, or in the first second after load, and it stops vibration
 * then. Pressing Action1 while MapBlackBallController.currentLevelMarker is set calls
 * startLevelTransition, which closes the hole, zooms the camera in and asks GameController to load
 * that level.
 */
using UnityEngine;
using InControl;

public class WorldWhiteBallController : MonoBehaviour
{
    /// <summary>
    /// Null whenever no walker is alive, because OnDestroy clears it.
    /// </summary>
    public static WorldWhiteBallController instance = null;

    private InputDevice inputDevice;

    /// <summary>
    /// vibrate1 and vibrate2 are motor strengths, vibrateHold is the seconds before decay begins,
    /// and vibrateEase is the factor applied each frame during decay.
    /// </summary>
    private float vibrate1, vibrate2, vibrateHold, vibrateEase;
    private Vector2 vel;
    private Vector3 newPos;
    /// <summary>
    /// Chooses the movement plane: stick Y drives world Z when true and world Y otherwise.
    /// </summary>
    public bool y_is_up;
    private float speed;
    private float dir;
    private float travelDirection;
    private int facingDir, lastFacingDir;
    public int levelIndex;
    private float scale = 1.0f;

    private GameObject screenTransition;
    private GameObject characterObject;
    private MapStuntWhiteBall stuntBall;

    private MapCameraController mapCamera;

    public bool levelTransitionActive;
    public bool instantStart;

    public bool canWalk;

    private SpriteRenderer sr;

    private Animator anim;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    // Use this for initialization
    void Start()
    {
        mapCamera = Camera.main.gameObject.GetComponent<MapCameraController>();

        levelTransitionActive = false;

        vibrate1 = vibrate2 = vibrateHold = 0;
        vibrateEase = 0.9f;

        // The object needs a child named "player" that has its own child "hole". If either is
        // missing, Find returns null and the .gameObject access throws.
        characterObject = transform.Find("player").gameObject;

        anim = characterObject.GetComponent<Animator>();

        GlobalStuff.controller1 = InputManager.ActiveDevice;
        inputDevice = GlobalStuff.controller1;

        screenTransition = characterObject.transform.Find("hole").gameObject;
        if(!instantStart)
        {
            screenTransition.transform.localScale = Vector3.one;
            iTween.ScaleTo(screenTransition, Vector3.zero, 2f);
            iTween.RotateBy(screenTransition, Vector3.forward * 360f, 2f);
        }

        GameObject stuntBallObject = GameObject.Find("WhiteBallStuntMan");
        if(stuntBallObject != null)
        {
            stuntBall = stuntBallObject.GetComponent<MapStuntWhiteBall>();
        }

        // The path is built from the level number; for example, LastPlayedLevel 3 gives
        // "StartMarkers/MarkerLevel3". If no marker is found, the scene position is kept.
        GameObject firstMarker = GameObject.Find("StartMarkers/MarkerLevel" + GameController.Instance.LastPlayedLevel.ToString());

        if(firstMarker)
        {
            transform.position = firstMarker.transform.position;

            mapCamera.JumpToPosition(transform.position);
        }

        // When the player was kicked out, "kicked_out" plays instead of "idle", even with
        // instantStart.
        if(GameController.Instance.kickedOutOfLastLevel)
        {
            anim.Play("kicked_out");
        }
        else if(instantStart)
        {
            anim.Play("idle");
        }

        sr = characterObject.GetComponent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The device is read again every frame, so switching controllers takes effect at once.
        GlobalStuff.controller1 = InputManager.ActiveDevice;
        inputDevice = GlobalStuff.controller1;

        // Vibration is only set to zero when it is running, so Vibrate is not called every blocked
        // frame.
        if(Time.timeScale == 0 || levelTransitionActive || (Time.timeSinceLevelLoad < 1 && !instantStart))
        {
            if(vibrate1 != 0)
            {
                vibrate1 = 0;
                vibrate2 = 0;
                inputDevice.Vibrate(vibrate1, vibrate2);
            }

            return;
        }

        if(!levelTransitionActive)
        {
            canWalk = true;

            float h = inputDevice.LeftStickX;
            float v = inputDevice.LeftStickY;

            vel.x = h;
            vel.y = v;

            travelDirection = PridedexUtils.getAngle(-vel.x, vel.y);

            speed = vel.magnitude;

            // This is a dead zone with all-or-nothing speed. Stick (0.3, 0.2) has a magnitude of
            // 0.36 and stops the walker. Stick (0.5, 0.5) has a magnitude of 0.71, so it becomes
            // speed 1 with vel (0.707, 0.707).
            if(speed < 0.4f)
            {
                speed = 0;
                vel = Vector2.zero;
            }
            else
            {
                speed = 1.0f;
                vel.Normalize();
            }

            anim.SetFloat("speed", speed);

            updateFacingDir();

            newPos = Vector3.zero;

            if(y_is_up)
            {
                // Horizontal motion is 1.5 times faster than vertical on both planes.
                newPos.x = vel.x * 1.5f;
                newPos.z = vel.y;
            }
            else
            {
                newPos.x = vel.x * 1.5f;
                newPos.y = vel.y;
            }

            // With the stick fully right at 60 fps, x moves 1.5 × 1.6 / 60 = 0.04 units per frame.
            newPos *= Time.deltaTime * 1.6f;

            transform.position += newPos;

            // Translate uses the camera's local space, and the camera follows at 45% of the
            // walker's step.
            Camera.main.gameObject.transform.Translate(newPos * 0.45f);

            // The scale grows as y falls; for example, y = 2 gives 0.5 + 10 × 0.07 = 1.2.
            scale = 0.5f + (12f - transform.position.y) * 0.07f;

            Vector3 localScale = Vector3.zero;

            localScale.x = localScale.y = localScale.z = scale;

            // Running vibration is held for vibrateHold seconds and then multiplied by 0.9 each
            // frame. Below 0.02 both motors are set to zero, so the decay ends.
            if(vibrate1 != 0)
            {
                if(vibrateHold > 0)
                {
                    vibrateHold -= Time.deltaTime;
                }
                else
                {
                    vibrate1 *= vibrateEase;
                    vibrate2 *= vibrateEase;
                }
                if(vibrate1 < 0.02f)
                {
                    vibrate1 = 0;
                    vibrate2 = 0;
                }
                inputDevice.Vibrate(vibrate1, vibrate2);
            }

            // Did we hit a level and are allowed to enter it?
            if(inputDevice.Action1 && MapBlackBallController.currentLevelMarker != null)
            {
                startLevelTransition();
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// A "CameraPin" trigger pins the camera to its position until exit. A "StuntTrigger" plays the
    /// stunt animation named after the trigger object.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D other)
    {
        if(other.gameObject.CompareTag("CameraPin"))
        {
            mapCamera.SetNewPin(other.gameObject.transform.position);
        }

        else if(other.gameObject.CompareTag("StuntTrigger"))
        {
            stuntBall.PlayAnim(other.gameObject.name);
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if(other.gameObject.CompareTag("CameraPin"))
        {
            mapCamera.SetPinToDefault();
        }
    }

    public void startLevelTransition()
    {
        // The flag makes repeat calls do nothing, and it also blocks Update from handling further
        // input.
        if(!levelTransitionActive)
        {
            levelTransitionActive = true;
            MapBlackBallController.currentLevelMarker.TriggerOpenLevelSound();

            iTween.ScaleTo(screenTransition, Vector3.one, 2f);
            iTween.RotateBy(screenTransition, Vector3.forward * 360f, 2f);

            // A very high sorting order draws the closing hole above the other sprites.
            screenTransition.GetComponent<SpriteRenderer>().sortingOrder = 5190;

            // The marker gets the character's sorting order for its own layer order.
            MapBlackBallController.currentLevelMarker.SetNewOrderInLayer(characterObject.GetComponent<SpriteRenderer>().sortingOrder);

            mapCamera.SetNewPin(transform.position);
            // Halves the target camera size and moves the camera to a point 4 units back along -Z
            // over six seconds.
            mapCamera.targetCameraSize *= 0.5f;
            iTween.MoveTo(Camera.main.gameObject, transform.position - Vector3.forward * 4f, 6f);

            VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 0.5f, 1f);
            GameController.LoadGameLevel(GameController.Instance.LastPlayedArea, MapBlackBallController.currentLevelMarker.levelIndex, 2f);
        }
    }

    public void setCharacterOffset(Vector3 offset)
    {
        characterObject.transform.localPosition = offset;
    }

    void updateFacingDir()
    {
        // Splits the angle into eight 45° sectors: 0 is centred on 0°, 2 on 90°, 4 on 180° and 6
        // on 270°. For example, 100° gives 2.
        if(travelDirection < 22.5f || travelDirection > 337.5)
        {
            facingDir = 0;
        }
        else if(travelDirection >= 22.5f && travelDirection <= 67.5)
        {
            facingDir = 1;
        }
        else if(travelDirection > 67.5f && travelDirection < 112.5f)
        {
            facingDir = 2;
        }
        else if(travelDirection > 112.5f && travelDirection < 157.5f)
        {
            facingDir = 3;
        }
        else if(travelDirection > 157.5f && travelDirection < 202.5f)
        {
            facingDir = 4;
        }
        else if(travelDirection > 202.5f && travelDirection < 247.5)
        {
            facingDir = 5;
        }
        else if(travelDirection > 247.5f && travelDirection < 292.5f)
        {
            facingDir = 6;
        }
        else if(travelDirection > 292.5f)
        {
            facingDir = 7;
        }

        // The Animator "dir" value is written only when the sector changes.
        if(facingDir != lastFacingDir)
        {
            lastFacingDir = facingDir;
            anim.SetFloat("dir", facingDir);
        }
    }
}
