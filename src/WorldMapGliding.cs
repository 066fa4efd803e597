/*
 * Runs the glider intro on the world map. When enabled, it swaps in a glider animator, places the
 * player at a launch point at cruising height and points the map camera at a floor marker. Each
 * LateUpdate a state machine steps from gliding to parachute (on jump or hard fire), then landed
 * (near the floor or after six seconds), then releasing the camera. Along the way, camera
 * rotation, offset and zoom ease back to the values captured at enable. Walk input moves the
 * rigidbody over a floor height found by raycast. At the end it enables WorldWhiteBallController3D
 * on the same object and disables itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;

public class WorldMapGliding : MonoBehaviour
{
	/// <summary>
	/// Refreshed every LateUpdate from InControl's active device; its Action1 and Action3 buttons
	/// speed up movement.
	/// </summary>
	[HideInInspector]
	public InputDevice inputDevice;

    void OnDestroy()
    {
        instance = null;
    }

    private float vibrate1 = 0;
    private float vibrate2 = 0;
    private float vibrateHold = 0;
    private float vibrateEase = 0;

    public static WorldWhiteBallController3D instance = null;
    [HideInInspector]
    public Vector2 vel;

    [HideInInspector]
    public Vector3 newPos;
    Vector3 startSpriteOffset;

    /// <summary>
    /// When true, vertical stick input moves along world z; when false, it moves along world y.
    /// </summary>
    public bool y_is_up = false;
    [HideInInspector]
    public float speed = 0.0f;

    float dir = 0.0f;
    [HideInInspector]
    public float travelDirection;

    [HideInInspector]
    public float extraFloorDistance = 0.0f;
    /// <summary>
    /// LateUpdate makes this decay by 10 per second and clamps it at zero.
    /// </summary>
    [HideInInspector]
    public float extraFloorDistanceQuick = 0.0f;

    [HideInInspector]
    public float extraSpeed;

    int facingDir = 0;
    int lastFacingDir = 0;

    [HideInInspector]
    public Vector3 walkingRotation;

    [HideInInspector]
    public GameObject characterObject;

    /// <summary>
    /// States only move forward in declared order, and OnEnable resets the machine to Gliding.
    /// </summary>
    private enum GlidingStates { Gliding, ParachuteOpen, Landed, ReleasingCamera }

    public int levelIndex;
    public bool disableControl;

    public MapCameraController1 mapCamera;

    /// <summary>
    /// While gliding, crossing a max or min x/z bound moves the glider to the opposite side, inset
    /// by the buffer so it does not wrap straight back.
    /// </summary>
    public Vector3 wrapRoundMin;
    public Vector3 wrapRoundMax;
    public Vector3 wrapRoundBuffer;

    public bool instantStart=false;
    public bool canWalk = false;

    public SpriteRenderer sr;

    [HideInInspector]
    public Animator anim;

    [HideInInspector]
    public Rigidbody rb;

    /// <summary>
    /// Pushed to the camera zoom every LateUpdate. It starts at 1.5 and eases to 1.0 while the
    /// camera is released.
    /// </summary>
    internal float recommendedZoomLevel;

    void Awake()
    {
    }

    Vector3 tv;

    Vector3 landingPosition;

    public bool hideAtStart;

	/// <summary>
	/// When true, LateUpdate skips its movement block. A parachute then never reaches Landed,
	/// because that step lives inside the block.
	/// </summary>
	public bool controlsManagedExternaly;

    /// <summary>
    /// All glide state is reset here, so re-enabling the component starts a fresh glide.
    /// </summary>
    void OnEnable()
    {
        timeSinceDropped = 0;
        glidingStates = GlidingStates.Gliding;
        disableControl = false;
        recommendedZoomLevel = 1.5f;
        
        if (Camera.main != null)
        {
            mapCamera = Camera.main.gameObject.GetComponent<MapCameraController1>();
            // The camera rotation at enable is what the Landed and ReleasingCamera states restore.
            originalCameraRotation = mapCamera.gameObject.transform.localRotation;
        }
        targetCameraRotation = Quaternion.Euler(50.4f, 0, 0);
        // The parachute target rotation lies a quarter of the way from the original rotation
        // toward the 50.4-degree tilt used while gliding.
        midCameraRotation = Quaternion.Lerp(originalCameraRotation, targetCameraRotation, 0.25f);

        characterObject = transform.Find("player").gameObject;
        startSpriteOffset = characterObject.transform.localPosition;
        anim = characterObject.GetComponent<Animator>();
        sr = characterObject.GetComponent<SpriteRenderer>();

        sr.sortingOrder = 10;
        
        // The walking controller is kept so it can be restored once the glider has landed.
        oldAnimConroller = anim.runtimeAnimatorController;
        anim.runtimeAnimatorController = animConroller;

        GlobalStuff.controller1 = InputManager.ActiveDevice;
        inputDevice = GlobalStuff.controller1;
        rb = GetComponent<Rigidbody>();
        if (GameController.Instance.PreviousScene == GameController.SceneTypes.Scene && GameController.Instance.CurrentScene == GameController.SceneTypes.Map
            && GameController.Instance.sceneExitPointMapTriggerName != string.Empty)
        {
            transform.position = GameController.GetMapStartPosition(transform.position);
            if (mapCamera != null)
            {
                mapCamera.JumpToPlayer();
            }
            anim.Play("idle");
        }
        else
        {
            anim.Play("idle");
        }
        if (hideAtStart)
        {
            sr.enabled = false;
        }

        extraFloorDistance = 8;
        walkingRotation = characterObject.transform.localEulerAngles;


        player = PoolPanicPlayerManager.Instance.GetPlayer(0);

        // The floor marker is the camera's temporary target while gliding and is destroyed when
        // the parachute opens.
        floorMarker = GameObject.Instantiate(floorTargetResource);
        StartCoroutine(hammerTheCameraPointHome());

        // While the parachute is open, the camera offset eases toward this value.
        landingAdditionalOffset = Vector3.up * 10 + Vector3.back * 2.5f;
        // Whatever position was set above, the glide starts at the launch point, and that height
        // becomes the starting cruise height.
        transform.position = gliderLaunchPoint.position;
        flyingYHeight = transform.position.y;
        vel = Vector2.up;
        PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.FLY_GLIDER);

        // The drop-in points prefab is loaded only when no radius objects are registered, because
        // choosing a landing spot searches that list.
        if (ObjectWithRadius.ObjectsWithRadiusList == null || ObjectWithRadius.ObjectsWithRadiusList.Count == 0)
        {
            var go = Resources.Load<GameObject>("_Prefabs/Map/GliderDropInPoints");
            var gliderDropInPoints = GameObject.Instantiate(go);
        }

        // The audio source is reused on later enables, and it is destroyed when control passes on.
        if(audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        Rugs.SFXController.Play("TOWER_GLIDER_TAKEOFF", audioSource);
    }

    /// <summary>
    /// Reapplies the camera target, offset, bounds and extra zoom for ten frames in a row, one per
    /// frame.
    /// </summary>
    IEnumerator hammerTheCameraPointHome()
    {
        var i = 0;
        while (i < 10)
        {
            i++;
            mapCamera.tempTarget = floorMarker;
            mapCamera.additionalOffset2 = Vector3.up * 60 + Vector3.back * 30;
            mapCamera.applyBounds = true;
            mapCamera.ZoomInExtra();
            yield return null;
        }
    }

    internal void SetStartMarker()
    {
        if(LevelMarker.lastPlayedMarker != null && GameController.Instance.PreviousScene == GameController.SceneTypes.Scene)
        {
            MoveToMarkerPositionAndWait(LevelMarker.lastPlayedMarker.transform.position);
        }
    }

    /// <summary>
    /// Snaps the player and camera to the marker, hides the sprite and blocks control. It plays
    /// kicked_out after being kicked out, or idle only when instantStart is set.
    /// </summary>
    public void MoveToMarkerPositionAndWait(Vector3 position)
    {
        transform.position = position;
        if (mapCamera != null)
        {
            mapCamera.JumpToPlayer();
        }

        WorldWhiteBallController3D.instance.characterObject.GetComponent<SpriteRenderer>().enabled = false;

        if (GameController.Instance.kickedOutOfLastLevel)
        {
            anim.Play("kicked_out");
        }
        else if(instantStart)
        {
            anim.Play("idle");
        }
        disableControl = true;
        sr.enabled = false;
    }

    internal void setPosition(Vector3 position)
    {
        rb.position = position;
    }

    public Vector3 trackThisOffset = Vector3.zero;

    public float targetFallSpeed = 8;

    float scale = 1.0f;

    // Update is called once per frame
    void LateUpdate()
    {
        if (mapCamera != null)
        {
            mapCamera.zoomLevel = recommendedZoomLevel;
        }

        GlobalStuff.controller1 = InputManager.ActiveDevice;
        inputDevice = GlobalStuff.controller1;

		// Raw walk axes are read before the state switch; they are zeroed below when control is
		// disabled.
		float x2 = player.Input.GetWalkX();
		float y2 = player.Input.GetWalkY();

        switch (glidingStates)
        {
            case GlidingStates.Gliding:
                // Cruise height moves at 5 units per second, so going from 20 to 30 takes two
                // seconds.
                flyingYHeight = Mathf.MoveTowards(flyingYHeight, flyingYHeightTarget, Time.deltaTime * 5);
                mapCamera.transform.localRotation = Quaternion.RotateTowards(mapCamera.transform.localRotation, targetCameraRotation, Time.deltaTime * 50);
				if (player.Input.GetJump() || player.Input.GetFireHard())
                {
                    glidingStates = GlidingStates.ParachuteOpen;
                    anim.Play("ParachuteOpen");
                    disableControl = true;
                    mapCamera.applyBounds = false;
                    Destroy(floorMarker.gameObject);
                    // tv holds the glider's position flattened to y = 0 for obstacle lookups.
                    tv = transform.position;
                    tv.y = 0;
                    landingPosition = transform.position;
                    var object1 = ObjectWithRadius.GetNearestClippingObsticle(tv, 1);
                    // With no clipping obstacle nearby, the landing spot moves to 80% of the
                    // nearest obstacle's radius, on the glider's side of it. A glider beside an
                    // obstacle of radius 20 therefore lands 16 units from its centre.
                    if(object1 == null)
                    {
                        var object2 = ObjectWithRadius.GetNearestObsticle(tv);
                        if(object2 != null)
                        {
                            tv = tv - object2.transform.position;
                            tv.Normalize();
                            tv *= object2.radius * 0.8f;
                            tv += object2.transform.position;
                            landingPosition = tv;
                        }
                    }
                }
                else { 
                    // Example: with x bounds of -100 and 100 and a buffer of 10, passing 100
                    // places the glider at -90.
                    tv = transform.position;
                    if (tv.x > wrapRoundMax.x)
                    {
                        tv.x = wrapRoundMin.x + wrapRoundBuffer.x;
                        transform.position = tv;
                    }
                    else if(transform.position.x < wrapRoundMin.x)
                    {
                        tv.x = wrapRoundMax.x - wrapRoundBuffer.x;
                        transform.position = tv;
                    }
                    if (transform.position.z > wrapRoundMax.z)
                    {
                        tv.z = wrapRoundMin.z + wrapRoundBuffer.z;
                        transform.position = tv;
                    }
                    else if (transform.position.z < wrapRoundMin.z)
                    {
                        tv.z = wrapRoundMax.z - wrapRoundBuffer.z;
                        transform.position = tv;
                    }
                }
                break;
            case GlidingStates.Landed:
                // Landed eases the camera slowly; ReleasingCamera below finishes the job faster.
                mapCamera.transform.localRotation = Quaternion.Lerp(mapCamera.transform.localRotation, originalCameraRotation, Time.deltaTime * 0.6f);
                mapCamera.additionalOffset2 = Vector3.Lerp(mapCamera.additionalOffset2, Vector3.zero, Time.deltaTime*0.2f);
                vel = Vector2.zero;
                break;
            case GlidingStates.ParachuteOpen:
                mapCamera.transform.localRotation = Quaternion.Lerp(mapCamera.transform.localRotation, midCameraRotation, Time.deltaTime * 0.5f);
                vel = Vector2.zero;
                mapCamera.additionalOffset2 = Vector3.Lerp(mapCamera.additionalOffset2, landingAdditionalOffset, Time.deltaTime * 0.5f);
                break;
            case GlidingStates.ReleasingCamera:
                // This two-second countdown is set when Landed hands over.
                timeBeforeSwapToStandardMapHandler -= Time.deltaTime;
                if(timeBeforeSwapToStandardMapHandler < 0)
                {
                    mapCamera.transform.localRotation = originalCameraRotation;
                    recommendedZoomLevel = 1.0f;
                    mapCamera.additionalOffset2 = Vector3.zero;
                    if (mapCamera != null)
                    {
                        mapCamera.zoomLevel = recommendedZoomLevel;
                    }
                    // Hands movement over to the walking controller on this object, then stops
                    // this component.
                    gameObject.GetComponent<WorldWhiteBallController3D>().enabled = true;
                    this.enabled = false;
                    Destroy(audioSource);
                    audioSource = null;
                }
                else
                {
                    recommendedZoomLevel = Mathf.MoveTowards(recommendedZoomLevel, 1.0f, Time.deltaTime * 3);
                    if (mapCamera != null)
                    {
                        mapCamera.zoomLevel = recommendedZoomLevel;
                    }
                    mapCamera.additionalOffset2 = Vector3.Lerp(mapCamera.additionalOffset2, Vector3.zero, Time.deltaTime * 2.5f);
                    mapCamera.transform.localRotation = Quaternion.Lerp(mapCamera.transform.localRotation, originalCameraRotation, Time.deltaTime * 2.5f);
                }
                break;
        }

		if (disableControl)
		{
			x2 = 0;
			y2 = 0;
		}


		// Input only replaces vel when the walk vector is longer than 0.4 (0.16 squared). Smaller
		// input keeps the previous heading, so the glider keeps flying forward.
		if (player.Input.GetWalk().sqrMagnitude > 0.16f) {
			vel.x = x2;
			vel.y = y2;
		}

        if (extraFloorDistanceQuick > 0)
        {
            extraFloorDistanceQuick -= Time.deltaTime * 10;
            if (extraFloorDistanceQuick < 0)
            {
                extraFloorDistanceQuick = 0;
            }
        }

        characterObject.transform.eulerAngles = Vector3.Lerp(characterObject.transform.eulerAngles, walkingRotation, Time.deltaTime);

        canWalk = true;

        if(!controlsManagedExternaly)
        {
            travelDirection = PridedexUtils.getAngle(-vel.x, vel.y);
		    speed = vel.magnitude;

		    // Speed is either 0 or a fixed 4, and vel is normalized, so movement never depends on
		    // how far the stick is pushed.
		    if (speed < 0.4f) {
                speed = 0;
                vel = Vector2.zero;
		    } else {
				speed = 4f;
                vel.Normalize();
		    }
            anim.SetFloat("speed", speed);
            updateFacingDir();


            newPos = Vector3.zero;

            if (y_is_up) {
                newPos.x = vel.x;
                newPos.z = vel.y;
            } else {
                newPos.x = vel.x;
                newPos.y = vel.y;
            }
            // The base rate is 5 × 2 = 10 units per second. Action1 makes it 25, Action3 makes it
            // 40, and both together make it 100.
            newPos *= Time.deltaTime * 5;

            if ((bool)inputDevice.Action1)
		    {
			    newPos *= 2.5f;
		    }

            if ((bool)inputDevice.Action3)
		    {
			    newPos *= 4f;
		    }

            newPos *= 2;

            newPos += rb.transform.position;

            RaycastHit hit;
            float floor = 0.0f;


            // First tries the 2048 layer mask from one unit above; if that misses, it casts
            // against all layers from 100 units up. The floor sits 0.01 above the hit.
            if (Physics.Raycast(Vector3.up + newPos, Vector3.down, out hit, 30000f, 2048))
            {
                float extra2 = 0.01f;
                floor = hit.point.y + extra2;
            }
            else {
                if (Physics.Raycast(Vector3.up * 100 + newPos, Vector3.down, out hit, 30000f)) {
                    float extra2 = 0.01f;
                    floor = hit.point.y + extra2;
                }
            }

            if(glidingStates == GlidingStates.Gliding)
            {
                // The glider bobs ±1 unit around the cruise height, while the marker follows the
                // floor height at 20 units per second.
                newPos.y = flyingYHeight + Mathf.Sin(Time.timeSinceLevelLoad);
                rb.MovePosition(newPos);
                newPos.y = Mathf.MoveTowards(floorMarker.transform.position.y, floor, Time.deltaTime * 20);
                floorMarker.transform.position = newPos;
                timeSinceDropped = 0;
            }
            else if(glidingStates == GlidingStates.ParachuteOpen)
            {
                // Fall speed ramps toward targetFallSpeed at 2 per second. OnEnable does not reset
                // it.
                currentFallSpeed = Mathf.MoveTowards(currentFallSpeed, targetFallSpeed, Time.deltaTime*2);
                // The glider only descends once it is within 20 units of the landing spot
                // horizontally; it slides toward the spot at 20 units per second.
                if (Rugs.RugsUtilities.Vector3XZSqrDistance(newPos, landingPosition) < 20 * 20)
                {
                    newPos.y = Mathf.MoveTowards(rb.transform.position.y, floor, Time.deltaTime * currentFallSpeed);
                }
                newPos.x = Mathf.MoveTowards(rb.transform.position.x, landingPosition.x, Time.deltaTime * 20);
                newPos.z = Mathf.MoveTowards(rb.transform.position.z, landingPosition.z, Time.deltaTime * 20);

                timeSinceDropped += Time.deltaTime;

                // Sorting order 2 marks that the landing sound has played. It first plays within 8
                // units of the floor, so it is triggered once.
                if(Mathf.Abs(floor - newPos.y) < 8 && sr.sortingOrder !=2)
                {
                    sr.sortingOrder = 2;
                    audioSource.Stop();
                    Rugs.SFXController.Play("TOWER_GLIDER_LAND", audioSource);
                }

                // Landing completes on reaching the floor or after six seconds, whichever comes
                // first; the sound is played here if the 8-unit check was skipped.
                if (Mathf.Abs(floor - newPos.y) < 0.1f || timeSinceDropped > 6.0f)
                {
                    if (sr.sortingOrder != 2)
                    {
                        sr.sortingOrder = 2;
                        audioSource.Stop();
                        Rugs.SFXController.Play("TOWER_GLIDER_LAND", audioSource);
                    }

                    // The Landed state holds for one second before the animator is swapped back.
                    timeBeforeSwapToStandardMapHandler = 1.0f;
                    glidingStates = GlidingStates.Landed;
                    mapCamera.tempTarget = null;
                    mapCamera.ZoomOut();
                    anim.Play("ParachuteGround");
                }
                rb.MovePosition(newPos);
            }
            else if (glidingStates == GlidingStates.Landed)
            {
                newPos.y = floor;
                rb.MovePosition(newPos);
                timeBeforeSwapToStandardMapHandler -= Time.deltaTime;
                if(timeBeforeSwapToStandardMapHandler < 0)
                {
                    anim.runtimeAnimatorController = oldAnimConroller;
                    anim.Play("idle");
                    mapCamera.ZoomOut();
                    timeBeforeSwapToStandardMapHandler = 2.0f;
                    glidingStates = GlidingStates.ReleasingCamera;
                }
            }

            // A height of 12 gives scale 0.5, and each unit lower adds 0.07; at height 2 the scale
            // is 1.2.
            scale = 0.5f + (12-newPos.y) * 0.07f;
            var newScale = Vector3.zero;
            newScale.x = newScale.y = newScale.z = scale;
        }
    }

    float timeBeforeSwapToStandardMapHandler;
    
    public RuntimeAnimatorController animConroller;
    RuntimeAnimatorController oldAnimConroller ;

    public GameObject floorTargetResource;

    PoolPanicPlayer player;

    GameObject floorMarker;

    float flyingYHeight = 20f;
    public float flyingYHeightTarget = 20f;

    private Quaternion originalCameraRotation;
    private Quaternion targetCameraRotation;
    private Quaternion midCameraRotation;

    private Vector3 landingAdditionalOffset;

    public Transform gliderLaunchPoint;

    private AudioSource audioSource;

    public void setCharacterOffset(Vector3 offset)
    {
		characterObject.transform.localPosition = offset + startSpriteOffset;
    }

    /// <summary>
    /// Maps travelDirection to eight 45-degree sectors centred on multiples of 45, e.g. 100 degrees
    /// gives 2. Exact boundaries such as 112.5 match no branch and keep the previous facing.
    /// </summary>
    public void updateFacingDir() {
        if (travelDirection < 22.5f || travelDirection > 337.5f) {
            facingDir = 0;
        } else if (travelDirection >= 22.5f && travelDirection <= 67.5f) {
            facingDir = 1;
        } else if (travelDirection > 67.5f && travelDirection < 112.5f) {
            facingDir = 2;
        } else if (travelDirection > 112.5f && travelDirection < 157.5f) {
            facingDir = 3;
        } else if (travelDirection > 157.5f && travelDirection < 202.5f) {
            facingDir = 4;
        } else if (travelDirection > 202.5f && travelDirection < 247.5f) {
            facingDir = 5;
        } else if (travelDirection > 247.5f && travelDirection < 292.5f) {
            facingDir = 6;
        } else if (travelDirection > 292.5f) {
            facingDir = 7;
        }
        // The animator is only updated when the facing changes.
        if (facingDir != lastFacingDir) {
            lastFacingDir = facingDir;
            anim.SetFloat("dir", facingDir);
        }
    }

    private GlidingStates glidingStates;

    /// <summary>
    /// Counts time under the parachute; after six seconds the glider is forced to land.
    /// </summary>
    private float timeSinceDropped;

    private float currentFallSpeed;
}
