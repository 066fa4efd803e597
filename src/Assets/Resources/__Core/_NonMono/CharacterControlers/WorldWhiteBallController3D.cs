/*
 * Moves the player ball around the world map. FixedUpdate reads input and turns it into a
 * fixed-speed step. It casts ahead for obstacles and down for the floor, then moves the rigidbody.
 * While a rail ride is set, LateUpdate moves the ball along a RugsPoly and FixedUpdate only
 * records the position. A tracked transform can also take over movement. Start picks the starting
 * placement from GameController's scene state. Tower path walking is handed to
 * MapTowerWalkManager, and tower-door triggers set overTowerDoor so that pushing up loads a tower
 * room. A static instance is set in Awake and cleared in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using Rugs;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

public class WorldWhiteBallController3D : MonoBehaviour
{
    /// <summary>
    /// Runs before Start, which relies on towerWalkManager, characterObject and screenTransition
    /// being set here.
    /// </summary>
    private void Awake()
    {
        menuButtonStillDownFromMenuOpen = false;
        instance = this;
        timeSinceFollowPoly = 2f;
        towerWalkManager = new MapTowerWalkManager(this, snapToPathMarkers, towerTransform);
        overTowerDoor = -1;
        characterObject = base.transform.Find("player").gameObject;
        screenTransition = characterObject.transform.Find("hole").gameObject;
        audioSource = base.gameObject.AddComponent<AudioSource>();
        audioSource2 = base.gameObject.AddComponent<AudioSource>();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Starts a rail ride. A negative direction starts at the far end (1) and travels toward 0; a
    /// positive one starts at 0. Control stays locked until UpdateRailRide reaches an end.
    /// </summary>
    public void SetFollowPoly(RugsPoly _poly, float _direction, float _speed = 0.25f, float sinSpeedExtra = 0f)
    {
        this.followPoly = _poly;
        anim.Play("Roll");
        this.railTravelDirection = _direction;
        this.railTravelSpeed = _speed;
        this.railTravelSinExtra = sinSpeedExtra;
        if (this.railTravelDirection < 0f)
        {
            this.currentRailPosition = 1f;
        }
        else
        {
            this.currentRailPosition = 0f;
        }
        this.disableControl = true;
        this.controlsManagedExternaly = true;
    }

    private void Start()
    {
        // The "hole" overlay shrinks from full size to nothing while spinning one full turn over 2
        // seconds.
        if (!instantStart)
        {
            screenTransition.transform.localScale = Vector3.one;
            iTween.ScaleTo(this.screenTransition, Vector3.zero, 2f);
            iTween.RotateBy(this.screenTransition, Vector3.forward * 360f, 2f);
        }
        this.disableControl = false;
        towerWalkManager.Start();
        recommendedZoomLevel = 1f;
        levelMarkers = (MarkerTemp[])FindObjectsOfType(typeof(MarkerTemp));
        if (Camera.main != null)
        {
            mapCamera = Camera.main.gameObject.GetComponent<MapCameraController1>();
        }
        levelTransitionActive = false;
        startSpriteOffset = characterObject.transform.localPosition;
        anim = characterObject.GetComponent<Animator>();
        sr = characterObject.GetComponent<SpriteRenderer>();
        GlobalStuff.controller1 = InControl.InputManager.ActiveDevice;
        inputDevice = GlobalStuff.controller1;
        rb = base.GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        sphereCollider = GetComponent<SphereCollider>();

        GameObject stunt = GameObject.Find("WhiteBallStuntMan");
        if(stunt != null) 
        {
            stuntBall = stunt.GetComponent<MapStuntWhiteBall>();
        } 

        // The branches are checked in order. A pending final rail wins and its flag is cleared, so
        // it triggers only once. Next comes a return from a scene through a named exit point, then
        // a last played marker, and otherwise the ball just idles.
        if (GameController.Instance.onTheFinalRail){
            GameController.Instance.onTheFinalRail = false;
            GameObject finalRail = GameObject.Find("FinalRailTrigger");
            if(finalRail != null) {
                FinalRailMarker FRM = finalRail.GetComponent<FinalRailMarker>();
                FRM.TriggerRail();
            }
        }
        else if(GameController.Instance.PreviousScene == GameController.SceneTypes.Scene && 
                GameController.Instance.CurrentScene == GameController.SceneTypes.Map && 
                GameController.Instance.sceneExitPointMapTriggerName != string.Empty) {
            base.transform.position = GameController.GetMapStartPosition(base.transform.position);

            if (mapCamera != null)
            {
                mapCamera.JumpToPlayer(7.5f, 32f);
            }
            anim.Play("idle");
        }
        else if(LevelMarker.lastPlayedMarker != null) {
            SetStartMarker();
        }
        else {
            anim.Play("idle");
        }
        if (hideAtStart) {
            this.sr.enabled = false;
        }
        this.extraFloorDistance = 0f;
        walkingRotation = characterObject.transform.localEulerAngles;

        player = PoolPanicPlayerManager.Instance.GetPlayer(0);

        // The door exit sequence needs both the door flag and a valid room index; the flag is
        // cleared so it runs once.
        if(GameController.Instance.towerRoomExitedFromDoor && GameController.Instance.lastTowerRoomIndex!=-1) {
            GameController.Instance.towerRoomExitedFromDoor = false;
            StartCoroutine(ExitFromTowerSequence());
        }
    }
    /// <summary>
    /// Locks control for about 1.3 seconds. During that time it joins the tower path one unit left
    /// of the door the player came out of and plays the exit animation.
    /// </summary>
    IEnumerator ExitFromTowerSequence(){
        disableControl = true;
        yield return new UnityEngine.WaitForSeconds(0.3f);
        towerWalkManager.JoinPath(MapTowerManager.instance.towerDoorTriggers[GameController.Instance.lastTowerRoomIndex].transform.position + Vector3.left, 0.25f);
        anim.Play("DoorExit");
        yield return new UnityEngine.WaitForSeconds(1f);
        disableControl = false;
    }

    /// <summary>
    /// Only a return from the menu moves the ball onto the last played marker.
    /// </summary>
    internal void SetStartMarker()
    {
        if (LevelMarker.lastPlayedMarker != null && GameController.Instance.PreviousScene == GameController.SceneTypes.Menu)
        {
            this.MoveToMarkerPositionAndWait(LevelMarker.lastPlayedMarker.transform.position);
        }
    }

    /// <summary>
    /// Places the ball on a marker, snaps the camera to it, hides the sprite and locks control.
    /// Nothing here re-enables control; that waits for a call to EnableControls.
    /// </summary>
    public void MoveToMarkerPositionAndWait(Vector3 position)
    {
        base.transform.position = position;
        if (mapCamera != null)
        {
            mapCamera.JumpToPlayer(7.5f, 32f);
        }
        instance.characterObject.GetComponent<SpriteRenderer>().enabled = false;
        if (GameController.Instance.completedLastLevel)
        {
            SFXController.Play("MAP_COMPLETED_LEVEL", audioSource);
        }
        if (anim != null)
        {
            if (GameController.Instance.kickedOutOfLastLevel)
            {
                this.anim.Play("kicked_out");
            } else if (instantStart) {
                this.anim.Play("idle");
            }
        }
        disableControl = true;
        if (this.sr != null)
        {
            this.sr.enabled = false;
        }
    }

    public void Show()
    {
        this.sr.enabled = true;
    }

    public void Hide()
    {
        this.sr.enabled = false;
    }

    /// <summary>
    /// Writes the rigidbody position directly, so the ball jumps there instead of moving through
    /// MovePosition.
    /// </summary>
    internal void setPosition(Vector3 position)
    {
        rb.position = position;
    }

    /// <summary>
    /// Advances the rail ride each frame. With nothing to follow, it only counts time since the
    /// last ride.
    /// </summary>
    private void UpdateRailRide()
    {
        if (this.followPoly == null)
        {
            this.timeSinceFollowPoly += Time.deltaTime;
            return;
        }
        this.timeSinceFollowPoly = 0f;
        // Base progress per frame. For example, speed 0.6, direction 1 and deltaTime 0.02 adds
        // 0.012.
        this.currentRailPosition += Time.deltaTime * this.railTravelSpeed * this.railTravelDirection;
        // sinFactor is 0 at both ends of the rail and 1 at the midpoint, so railTravelSinExtra
        // adds speed that peaks mid-rail. At position 0.5 with extra 1 and deltaTime 0.02, it adds
        // a further 0.02.
        float sinFactor = 0.5f - Mathf.Cos(this.currentRailPosition * this.railTravelDirection * Mathf.PI * 2f) * 0.5f;
        this.currentRailPosition += Time.deltaTime * sinFactor * this.railTravelSinExtra * this.railTravelDirection;
        // The sample is clamped to 0..1 because progress can overshoot an end within one frame.
        this.followPoly.GetPointOnPoly(ref this.tv, Mathf.Clamp(this.currentRailPosition, 0f, 1f));
        // The point is converted into the poly's local space and lowered by 0.2. The same value is
        // then written to the rigidbody and the transform so they agree this frame.
        this.tv = this.followPoly.transform.InverseTransformPoint(this.tv);
        this.tv.y = this.tv.y - 0.2f;
        this.rb.isKinematic = true;
        this.rb.MovePosition(this.tv);
        this.rb.position = this.tv;
        base.transform.position = this.tv;
        if (this.currentRailPosition >= 1f)
        {
            this.currentRailPosition = 1f;
        }
        else
        {
            if (this.currentRailPosition > 0f)
            {
                // Still strictly between the ends, so the ride continues.
                return;
            }
            this.currentRailPosition = 0f;
        }
        // At either end the ride finishes. Idle, control and physics are restored, the camera
        // zooms out and unlocks, and followPoly is cleared.
        this.anim.Play("idle");
        this.disableControl = false;
        this.controlsManagedExternaly = false;
        this.rb.isKinematic = false;
        MapCameraController1.Instance.ZoomOut();
        MapCameraController1.Instance.instantLock = false;
        this.followPoly = null;
    }

    /// <summary>
    /// Running after the other updates lets a tracked transform override wherever the ball was
    /// moved this frame.
    /// </summary>
    private void LateUpdate()
    {
        if(trackThis) {
            controlsManagedExternaly = true;
            rb.transform.position = trackThis.position + trackThisOffset;
        }

        this.UpdateRailRide();
    }

    private void FixedUpdate()
    {
        // During a rail ride, movement belongs to UpdateRailRide. Only the position is recorded,
        // so the tracking delta stays valid.
        if (this.followPoly != null)
        {
            this.positionLastFixedUpdate = base.transform.position;
            return;
        }
        // After the menu opens, this stays true while menu or cancel is held, so a single press
        // cannot reopen the menu. The rest of the step still runs.
        if (this.menuButtonStillDownFromMenuOpen)
        {
            this.menuButtonStillDownFromMenuOpen = (player.Input.GetMenu() || player.Input.GetCancel());
        }
        else if (player.Input.GetMenu() && !GameController.LoadingActive)
        {
            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InMapPause, player, false);
            buttonUpSinceLevelMarkerSelected = true;
            menuButtonStillDownFromMenuOpen = true;
            return;
        }
        if (this.regainControlInSeconds > 0f)
        {
            // Counts down and keeps control locked until the timer runs out.
            this.regainControlInSeconds -= Time.deltaTime;
            this.disableControl = (this.regainControlInSeconds > 0f);
        }
        if (mapCamera != null)
        {
            mapCamera.zoomLevel = recommendedZoomLevel;
        }
        // Movement is frozen while paused, during a level transition, or in the first second after
        // load unless instantStart is set. The position is still recorded.
        if (Time.timeScale == 0 || levelTransitionActive || (Time.timeSinceLevelLoad < 1f && !instantStart))
        {
            positionLastFixedUpdate = base.transform.position;
            return;
        }
        float walkX = player.Input.GetWalkX();
        float walkY = player.Input.GetWalkY();
        // Locked control only zeroes input; floor snapping below still runs.
        if (disableControl)
        {
            walkX = (walkY = 0f);
        }
        this.vel.x = walkX;
        this.vel.y = walkY;
        // Velocity comes from how far the tracked target moved since the last fixed update, scaled
        // by 1000. For example, a move of 0.001 in x gives vel.x 1 and an animation speed of 0.1.
        if(trackThis)
        {
            controlsManagedExternaly = true;
            this.tv = (trackThis.position + trackThisOffset - positionLastFixedUpdate);
            this.vel.x = this.tv.x;
            this.vel.y = this.tv.z;
            this.tv.x = 0f;
            this.tv.z = 0f;
            this.vel *= 1000f;
            this.travelDirection = PridedexUtils.getAngle(-this.vel.x, this.vel.y);
            this.speed = this.vel.magnitude * 0.1f;
            this.anim.SetFloat("speed", this.speed);
            this.updateFacingDir();
            rb.transform.position = trackThis.position + trackThisOffset;
        }
        // Entering a door needs an unlocked door under the ball, up input above 0.5, near-zero
        // sideways movement on the tower, and no load in progress. Control stays locked from then
        // on.
        if (this.overTowerDoor != -1 && walkY > 0.5f && Mathf.Abs(towerWalkManager.movingXValue) < 0.1f && !GameController.LoadingActive)
        {
            this.disableControl = true;
            this.vel = Vector2.zero;
            this.speed = 0f;
            walkX = (walkY = 0f);
            this.anim.Play("DoorEnter");
            SFXController.Play("TOWER_DOOR_ENTER_FROM_MAP", audioSource);

            GameController.LoadTowerRoom(this.overTowerDoor, 1f, true);
        }
        if (this.extraFloorDistanceQuick > 0f)
        {
            // The quick offset decays by 10 units per second and stops at 0.
            this.extraFloorDistanceQuick -= Time.deltaTime * 10f;
            if (this.extraFloorDistanceQuick < 0f)
            {
                this.extraFloorDistanceQuick = 0f;
            }
        }
        if (towerWalkManager.active)
        {
            // A false result means the tower manager handled this step. Near the start of the path
            // (under 3%), with little rightward input and leaving allowed, the ball drops off the
            // path. The return skips free walking.
            if (!towerWalkManager.Update())
            {
                positionLastFixedUpdate = base.transform.position;
                if (vel.x < 0.02f && towerWalkManager.CanLeaveTower() && towerWalkManager.pathToFollowSystem.currentPercent < 0.03f)
                {
                    towerWalkManager.LeavePath();
                    this.extraFloorDistance = 0f;
                }
                return;
            }
        }
        else
        {
            // Off the tower, the sprite eases its rotation back to the walking pose.
            characterObject.transform.localEulerAngles = Vector3.Lerp(characterObject.transform.localEulerAngles, walkingRotation, Time.deltaTime);
        }
        if (!this.levelTransitionActive)
        {
            this.canWalk = true;
            if (!this.controlsManagedExternaly)
            {
                this.travelDirection = PridedexUtils.getAngle(-this.vel.x, this.vel.y);
                this.speed = this.vel.magnitude;
                // The input magnitude is a dead zone, not a speed. For example, stick (0.3, 0.2)
                // has magnitude about 0.36 and stops the ball, while (0.5, 0) becomes a full-speed
                // unit vector.
                if (this.speed < 0.4f)
                {
                    this.speed = 0f;
                    this.vel = Vector2.zero;
                }
                else
                {
                    this.speed = 1f;
                    this.vel.Normalize();
                }
                if (this.overTowerDoor != -1)
                {
                    // This only halves the animator's speed value; the movement below uses vel,
                    // not speed.
                    this.speed *= 0.5f;
                }
                this.anim.SetFloat("speed", this.speed);
                this.updateFacingDir();
                this.movement = Vector3.zero;
                // With y_is_up, stick y moves along world z across the ground; otherwise it moves
                // along world y.
                if (this.y_is_up)
                {
                    this.movement.x = this.vel.x;
                    this.movement.z = this.vel.y;
                }
                else
                {
                    this.movement.x = this.vel.x;
                    this.movement.y = this.vel.y;
                }
                // Base travel is 5 units per second. With fast travel, jump multiplies it by 2.5
                // and Action3 by 4, or by 10 with both held.
                this.movement *= Time.deltaTime * 5f;
                if (GameController.Instance.allowFastMapTravel)
                {
                    if (player.Input.GetJump())
                    {
                        this.movement *= 2.5f;
                    }
                    if(inputDevice.Action3) { 
                        this.movement *= 4f;
                    }
                }
                if (mapCamera != null)
                {
                }
                float moveDistance = this.movement.magnitude;
                float originalMoveDistance = moveDistance;
                this.newPos = this.movement + rb.transform.position;
                this.centrePosition = transform.TransformPoint(sphereCollider.center);

                if (!RugsUtilities.FastApproximately(moveDistance, 0f, 1E-05f))
                {
                    // 1 shifted by 1 and then by 2 is 8, so the inverted mask leaves out only
                    // layer 3.
                    int ignoredLayers = 1;
                    ignoredLayers = ignoredLayers << 1 << 2;
                    int layerMask = ~ignoredLayers;
                    // The ray runs from the sphere centre along the step, reaching the step length
                    // plus the scaled radius. On a hit, movement and moveDistance are cut to the
                    // hit distance.
                    if (Physics.Raycast(this.centrePosition, this.movement, out this.hit, moveDistance + sphereCollider.radius * transform.localScale.x, layerMask, QueryTriggerInteraction.Ignore))
                    {
                        this.movement = this.movement / moveDistance * hit.distance;
                        moveDistance = this.hit.distance;
                    }
                }
                // The floor search uses a sphere at 90% of the scaled collider radius, cast down
                // on the 2048 mask. The floor height is 0.01 above the hit.
                if (Physics.SphereCast(this.centrePosition, (((this.sphereCollider.radius * transform.localScale.x) * 0.9f)), Vector3.down, out this.hit, 30000f, 2048))
                {
                    this.disFromFloor = 0.01f + this.hit.point.y;
                    // A thin ray straight down, 95% of the way to that floor, catches a nearer
                    // surface directly below, which the wider sphere may have missed.
                    if (Physics.Raycast(this.centrePosition, Vector3.down, out this.hit, Mathf.Abs(this.disFromFloor - this.centrePosition.y) * 0.95f, 2048))
                    {
                        this.disFromFloor = 0.01f + this.hit.point.y;
                    }

                    this.newPos.y = this.disFromFloor;
                } else if(Physics.SphereCast(Vector3.up * 100f + this.newPos, 0.4f, Vector3.down, out this.hit, 30000f, 2048)) {
                    this.disFromFloor = 0.01f;
                    this.newPos.y = this.hit.point.y + this.disFromFloor;
                }
                // Applied to the camera at the start of the next fixed update.
                this.recommendedZoomLevel = 1.5f;
                this.newPos.y += this.extraFloorDistance + this.extraFloorDistanceQuick;
                this.rb.MovePosition(this.newPos);
                this.scale = 0.5f + (12f - this.newPos.y) * 0.07f;
            }
            
            // Starting a level needs a selected marker that places the ball and at least one
            // second since load. buttonUpSinceLevelMarkerSelected stays true while select is held
            // and clears on release. A select that was already held, from the menu or from before
            // reaching the marker, must be released first.
            if (LevelMarker.selectedMarker != null && LevelMarker.selectedMarker.placeWhiteBall && Time.timeSinceLevelLoad > 1f)
            {
                if (this.buttonUpSinceLevelMarkerSelected) {
                    buttonUpSinceLevelMarkerSelected = player.Input.GetSelect();
                } else if(player.Input.GetSelect() && !disableControl && !GameController.LoadingActive) {
                    startLevelTransition();
                }
                else if(displayingAllTrophies) {
                    displayingAllTrophies = false;
                    LevelMarker.HideAllTrophies();
                }
            
            } else {
                
                // With no usable marker, holding select shows every trophy and releasing it hides
                // them again.
                buttonUpSinceLevelMarkerSelected = true;
                if(!displayingAllTrophies && player.Input.GetSelect()) {
                    displayingAllTrophies = true;
                    LevelMarker.ShowAllTrophies();
                }
                else if(displayingAllTrophies && !player.Input.GetSelect()) {
                    displayingAllTrophies = false;
                    LevelMarker.HideAllTrophies();
                }
            }
        }
        else
        {
        }
        this.positionLastFixedUpdate = base.transform.position;
    }

    private void OnCollisionEnter(Collision collision)
    {
    }

    /// <summary>
    /// MapTower triggers do nothing on entry; they are handled on exit. Stunt triggers pass their
    /// own name as the animation to play. Any rail component starts a forward ride at speed 0.6.
    /// </summary>
    public void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.CompareTag("MapTower")) {
                   
        } else if(other.gameObject.CompareTag("StuntTrigger")) {
            stuntBall.PlayAnim(other.gameObject.name);
        } else if(other.GetComponent<RugsPolyLineRail>() != null) {
            SetFollowPoly(other.GetComponent<RugsPolyLineRail>(), 1f, 0.6f, 0f);
        }
        else if(other.CompareTag("Exit") && other.name.Contains("TowerDoor")) {
            // "TowerDoor" is nine characters, so a trigger named "TowerDoor3" gives room 3.
            // int.Parse throws if the rest is not an integer.
            overTowerDoor = int.Parse(other.name.Substring(9));
            // A room that is not unlocked is treated as no door.
            if (!GameController.Instance.saveData.IsTowerRoomActive(overTowerDoor, PoolPanicSaveData.TowerRoomTypes.Unlocked))
            {
                overTowerDoor = -1;
            }
        }
    }

    public void PutWhiteBallStraightOnTowerTop()
    {
        // Only places the ball on top when it is not already on the tower path.
        if (!towerWalkManager.active)
        { 
            towerWalkManager.PlaceStraightOnTop();
        }
    }


    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("MapTower"))
        {
            // Leaving the tower trigger while moving right joins the path at the current position,
            // heading right. If the ball is already on the path, it leaves when the manager allows
            // it.
            if (!towerWalkManager.active)
            {
                if (vel.x > 0f)
                {
                    towerWalkManager.JoinPath(rb.transform.position, 0f);
                    towerWalkManager.movingXValue = 1f;
                }
            }
            else if (towerWalkManager.CanLeaveTower())
            {
                towerWalkManager.LeavePath();
                extraFloorDistance = 0f;
            }
        }
        else if (other.gameObject.CompareTag("CameraPin"))
        {
            if (mapCamera != null)
            {
                mapCamera.SetPinToDefault();
            }
        }
        else if (other.CompareTag("Exit") && other.name.StartsWith("TowerDoor"))
        {
            // Clears the door so the up input no longer enters it.
            overTowerDoor = -1;
        }
    }

    public void EnableControls()
    {
        disableControl = false;
    }

    public void startLevelTransition()
    {
        // The flag makes this run once. It also freezes movement in FixedUpdate while the marker's
        // transition and the white full-screen fade play.
        if (!levelTransitionActive)
        {
            levelTransitionActive = true;
            LevelMarker.selectedMarker.TriggerLevelTransition();
            VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 0.32f, 1f);
        }
    }

    public void setCharacterOffset(Vector3 offset)
    {
        // The offset is relative to the sprite position captured in Start, not added to the
        // current offset.
        characterObject.transform.localPosition = offset + startSpriteOffset;
    }

    /// <summary>
    /// Splits travelDirection into eight 45° sectors, with 0 centred on 0° and counting upward; for
    /// example, 100° gives 2. The exact values 112.5, 157.5, 202.5, 247.5 and 292.5 match no branch
    /// and keep the previous sector. The animator is only updated when the sector changes.
    /// </summary>
    public void updateFacingDir()
    {
        if (this.travelDirection < 22.5f || this.travelDirection > 337.5)
        {
            facingDir = 0;
        }
        else if (this.travelDirection >= 22.5f && this.travelDirection <= 67.5)
        {
            facingDir = 1;
        }
        else if (this.travelDirection > 67.5f && this.travelDirection < 112.5f)
        {
            facingDir = 2;
        }
        else if (this.travelDirection > 112.5f && this.travelDirection < 157.5f)
        {
            facingDir = 3;
        }
        else if (this.travelDirection > 157.5f && this.travelDirection < 202.5f)
        {
            facingDir = 4;
        }
        else if (this.travelDirection > 202.5f && this.travelDirection < 247.5)
        {
            facingDir = 5;
        }
        else if (this.travelDirection > 247.5f && this.travelDirection < 292.5f)
        {
            facingDir = 6;
        }
        else if (this.travelDirection > 292.5f)
        {
            facingDir = 7;
        }
        if (facingDir != lastFacingDir)
        {
            this.lastFacingDir = facingDir;
            this.anim.SetFloat("dir", (float)facingDir);
        }
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null while no ball exists.
    /// </summary>
    public static WorldWhiteBallController3D instance = null;

    [HideInInspector]
    public InputDevice inputDevice;

    [HideInInspector]
    public Vector2 vel;

    [HideInInspector]
    public Vector3 newPos;

    internal Vector3 movement;

    private float disFromFloor;

    private RaycastHit hit;

    private Vector3 centrePosition;
    
    private Vector3 startSpriteOffset;
    
    public bool y_is_up;

    [HideInInspector]
    public float speed;

    private float dir = 0f;

    [HideInInspector]
    public float travelDirection;

    [HideInInspector]
    public float extraFloorDistance;

    [HideInInspector]
    public float extraFloorDistanceQuick;

    [HideInInspector]
    public float extraSpeed;

    private int facingDir;

    private int lastFacingDir = 0;

    [HideInInspector]
    public Vector3 walkingRotation;

    public int levelIndex;

    /// <summary>
    /// Zeroes walking input without stopping floor snapping or the tower and rail updates.
    /// </summary>
    public bool disableControl;

    private GameObject screenTransition;

    [HideInInspector]
    public GameObject characterObject;

    private MapStuntWhiteBall stuntBall;

    public MapCameraController1 mapCamera;

    public bool levelTransitionActive;

    public bool instantStart;

    public bool canWalk;

    public SpriteRenderer sr;

    [HideInInspector]
    public Animator anim;

    private MarkerTemp[] levelMarkers;

    [HideInInspector]
    public Rigidbody rb;

    internal float recommendedZoomLevel;

    public Transform[] snapToPathMarkers;

    public Vector3[] snapToPathMarkerOffsets;

    public Transform towerTransform;

    private MapTowerWalkManager towerWalkManager;

    public Transform trackThis;

    public Vector3 trackThisOffset = Vector3.zero;

    private float scale = 1f;

    private Vector3 tv;

    private float railTravelDirection = 1f;

    internal float railTravelSpeed = 0.25f;

    private Vector3 positionLastFixedUpdate;

    internal int overTowerDoor = -1;

    public bool hideAtStart;

    private bool displayingAllTrophies;

    [HideInInspector]
    public float timeSinceFollowPoly = 2f;

    public bool controlsManagedExternaly;

    private RugsPoly followPoly;

    private float currentRailPosition;

    private float railTravelSinExtra;

    private float regainControlInSeconds;

    private float frameTime;

    internal new Collider collider;

    internal SphereCollider sphereCollider;

    internal PoolPanicPlayer player;

    private bool buttonUpSinceLevelMarkerSelected = false;

    internal AudioSource audioSource;

    internal AudioSource audioSource2;
    
    private bool menuButtonStillDownFromMenuOpen;
}
