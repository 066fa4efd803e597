/*
 * Moves the map's white ball along the tower's spiral of path markers and across its flat top, as
 * a plain helper object driven by a ball controller. Update reads input, sets path speed and run
 * sounds, and advances a RugsCurveAlongPath built from the marker transforms. It then either
 * places the ball on the curve or clamps it inside the top's rim. Two modes switch under a
 * one-second cooldown. OnPath follows the curve until the first flat marker is reached. OnTop lets
 * the ball roam and drops it back onto the path when it heads outward at a near edge marker.
 * JoinPath, PlaceStraightOnTop and LeavePath set the entry state and notify MapTowerManager.
 */
using System;
using Rugs;
using UnityEngine;


internal class MapTowerWalkManager  {
    #region Variables
    private WorldWhiteBallController3D mapBallController;
    /// <summary>
    /// OnPath follows the marker curve; OnTop clamps the ball to the flat top.
    /// </summary>
    private enum TowerModes : int { OnPath, OnTop};
    /// <summary>
    /// Set by JoinPath and PlaceStraightOnTop; cleared by the constructor, Start and LeavePath.
    /// </summary>
    public bool active;
    public Transform[] snapToPathMarkers;
    public Vector3[] snapToPathMarkerOffsets;
    public Transform towerTransform;
    /// <summary>
    /// Offset added to the curve position. It eases 20% per frame toward the controller's offset
    /// for the current point, and toward zero on top.
    /// </summary>
    private Vector3 currentOffset;
    private bool towerLowering;
    /// <summary>
    /// True while a run sound has started and its matching end sound has not yet played.
    /// </summary>
    private bool walkingOnTower;

    [HideInInspector]
    internal float movingXValue = -1;
    /// <summary>
    /// Starts at 0.5 on joining and eases toward 1 on the path, scaling the animation speed.
    /// </summary>
    private float speedMultiplier = 0.5f;
    internal RugsCurveAlongPath pathToFollowSystem ;
    /// <summary>
    /// Index of the first marker at the top's height, recomputed on every Update.
    /// </summary>
    private int firstFlatTowerIndex;
    private int previousFlatTowerIndex;
    private float maxDistToTowerCenter;
    /// <summary>
    /// Seconds since the last mode change. The towerMode setter resets it, and both mode switches
    /// wait until it passes 1.
    /// </summary>
    private float timeBetweenTowerPathTopSwitch = 0;
    /// <summary>
    /// Euler angles the character eases toward each frame; x is fixed at 10 by the constructor.
    /// </summary>
    private Vector3 towerRotation ;
    private float towerTopY;

    #endregion

    #region InitMethods
    /// <summary>
    /// Builds the curve from the marker transforms and stays inactive until JoinPath or
    /// PlaceStraightOnTop.
    /// </summary>
    public MapTowerWalkManager(WorldWhiteBallController3D _mapBallController, Transform[] _snapToPathMarkers, Transform _towerTransform) {
        snapToPathMarkers = _snapToPathMarkers;
        towerTransform = _towerTransform;
        mapBallController = _mapBallController;
        currentOffset = Vector3.zero;
        towerRotation = Vector3.zero;
        towerRotation.x = 10f;
        pathToFollowSystem = new RugsCurveAlongPath();

        pathToFollowSystem.SetPointsTran(ref snapToPathMarkers);
        active = false;
    }

    /// <summary>
    /// Any assignment restarts the switch cooldown, even when the mode is unchanged.
    /// </summary>
    private TowerModes towerMode { get { return _towerMode; }
        set {
            _towerMode = value;
            timeBetweenTowerPathTopSwitch = 0;
        }
    }
    private TowerModes _towerMode;

    #endregion

    #region Controls
    public void Start() {
        active = false;
    }

    /// <summary>
    /// Starts at the given point and fraction, heading up with movingXValue 1, with the speed boost
    /// cleared.
    /// </summary>
    public void JoinPath(int currentPoint = 0, float currentPercent = 0){
        movingXValue = 1;
        pathToFollowSystem.currentPoint = currentPoint;
        pathToFollowSystem.currentPercent = currentPercent;
        MapTowerManager.instance.NotifyWhiteBallOnTower();
        speedMultiplier = 0.5f;
        mapBallController.extraSpeed = 0f;
        active = true;
    }

    public void JoinPath(Vector3 startAtClosestPointToPosition, float percentOfPoint = 0.25f) {
        movingXValue = 1;
        // Searches every marker for the one nearest the position; the start fraction defaults to a
        // quarter of the way along it.
        pathToFollowSystem.currentPoint = pathToFollowSystem.GetClosestPathPoint(startAtClosestPointToPosition, 0, snapToPathMarkers.Length-1, false);
        pathToFollowSystem.currentPercent = percentOfPoint;
        MapTowerManager.instance.NotifyWhiteBallOnTower();
        speedMultiplier = 0.5f;
        mapBallController.extraSpeed = 0f;
        active = true;
    }

    public void LeavePath() {
        MapTowerManager.instance.NotifyWhiteBallLeftTower();
        mapBallController.extraSpeed = 0f;
        active = false;

        // The bottom-end sound only plays if a run sound was active.
        if(walkingOnTower) {
            walkingOnTower = false;
            SFXController.Play("TOWER_RUN_END_AT_BOTTOM", mapBallController.audioSource);
        }
    }

    /// <summary>
    /// Returns false while the ball follows the path or has just dropped onto it, and true while it
    /// is on the flat top.
    /// </summary>
    public bool Update() {
        mapBallController.characterObject.transform.localEulerAngles = Vector3.Lerp(mapBallController.characterObject.transform.localEulerAngles, towerRotation, Time.deltaTime);
        timeBetweenTowerPathTopSwitch += Time.deltaTime;

        // Speed is driven while the player walks or while the ball is away from a tower door
        // (overTowerDoor -1); otherwise the ball stops.
        if (mapBallController.player.Input.IsWalking() || mapBallController.overTowerDoor == -1) {
            if (!mapBallController.disableControl) {
                // At a door, input sets the direction and speed is ±1 plus extraSpeed. A 0.5 dead
                // zone stops the ball and ends any run sound.
                if (mapBallController.overTowerDoor != -1) {
                    if (mapBallController.player.Input.IsWalking())
                        movingXValue = mapBallController.player.Input.GetWalkX();

                    if (Mathf.Abs(movingXValue) < 0.5f) {
                        pathToFollowSystem.speed = movingXValue = 0f;
                        if (walkingOnTower) {
                            walkingOnTower = false;
                            SFXController.Play("TOWER_RUN_END_AT_DOOR", mapBallController.audioSource);
                        }
                    } else
                        pathToFollowSystem.speed = movingXValue > 0 ? 1f + mapBallController.extraSpeed : -1f - mapBallController.extraSpeed;
                    
                }
                else {
                    // Away from a door the ball keeps running at ±2 plus extraSpeed in the last
                    // direction, even without held input.
                    pathToFollowSystem.speed = movingXValue > 0 ? 2f + mapBallController.extraSpeed : -2f - mapBallController.extraSpeed;

                    if (Mathf.Abs(pathToFollowSystem.speed) < 0.2f && mapBallController.player.Input.IsWalking()) {
                        movingXValue = mapBallController.player.Input.GetWalkX();
                        mapBallController.extraSpeed = 0f;
                    }
                }
            } else
                pathToFollowSystem.speed = 0f;
        } else 
            pathToFollowSystem.speed = 0f;

        // Doubles speed when the ball is at z 0 or beyond; for example, 2 becomes 4.
        if (mapBallController.transform.position.z >= 0f)
            pathToFollowSystem.speed *= 2f;

        // A run sound starts above 0.5 speed on the path away from a door and ends below 0.25; the
        // gap stops the sounds flickering near one threshold.
        if (!walkingOnTower && mapBallController.overTowerDoor == -1 &&  Mathf.Abs(pathToFollowSystem.speed) > 0.5f && towerMode == TowerModes.OnPath) {
            walkingOnTower = true;
            if (pathToFollowSystem.speed >= 0)
                SFXController.Play("TOWER_RUN_UP_TOWER", mapBallController.audioSource);
            else
                SFXController.Play("TOWER_RUN_DOWN_TOWER", mapBallController.audioSource);
        } 
        else if (walkingOnTower && Mathf.Abs(pathToFollowSystem.speed) < 0.25f) {
            walkingOnTower = false;
            SFXController.Play("TOWER_RUN_END", mapBallController.audioSource);
        }

        mapBallController.speed = Mathf.Abs(pathToFollowSystem.speed);
        pathToFollowSystem.Update();


        // Finds the top each frame as the first inner marker no more than 0.01 below the last
        // marker's height. If none matches, it uses the second-to-last marker.
        firstFlatTowerIndex = snapToPathMarkers.Length - 2;
        towerTopY = snapToPathMarkers[snapToPathMarkers.Length-1].position.y;
        bool foundTopY = false;
        for (int i = 1; i < snapToPathMarkers.Length - 1; i++) {
            if (towerTopY - snapToPathMarkers[i].position.y < 0.01f) {
                SetTowerTop(i);
                foundTopY = true;
                break;
            }
        }
        if (!foundTopY)
            SetTowerTop(snapToPathMarkers.Length-2);

        // After the search, MapTowerManager's top height replaces the marker height for the rest
        // of Update.
        towerTopY = MapTowerManager.instance.topY;
        // Stored after SetTowerTop has compared against it, so the next frame compares against
        // this frame's index.
        previousFlatTowerIndex = firstFlatTowerIndex;



        tv = mapBallController.transform.position - towerTransform.position;
        tv.y = 0;


        if (towerMode == TowerModes.OnPath) {
            speedMultiplier = Mathf.Lerp(speedMultiplier, 1f, Time.deltaTime);
            mapBallController.anim.SetFloat("speed", mapBallController.speed * speedMultiplier);

            mapBallController.travelDirection = pathToFollowSystem.travelDirection;
            mapBallController.updateFacingDir();

            // Blending 20% per frame smooths the jump between per-marker offsets.
            currentOffset = Vector3.Lerp(currentOffset, mapBallController.snapToPathMarkerOffsets[pathToFollowSystem.currentPoint], 0.2f);
            tv = pathToFollowSystem.currentPosition + currentOffset;
            // extraFloorDistanceQuick is the lift set when dropping from the top, so the ball
            // starts level with the top.
            tv.y += mapBallController.extraFloorDistanceQuick;

            mapBallController.rb.MovePosition(tv);


            // extraSpeed builds by 0.75 per second while x velocity is below -0.2, capped at 6;
            // for example, 2 s gives 1.5. Any other velocity resets it to 0.
            if (mapBallController.vel.x < -0.2f) {
                mapBallController.extraSpeed += Time.deltaTime * 0.75f;
                if (mapBallController.extraSpeed > 6f)
                    mapBallController.extraSpeed = 6f;
            } else
                mapBallController.extraSpeed = 0f;


            // Switches to OnTop once the curve reaches the first flat marker or finishes a
            // segment, but only after the one-second cooldown.
            if (firstFlatTowerIndex != -1f)
                if (firstFlatTowerIndex <= pathToFollowSystem.currentPoint || pathToFollowSystem.currentPercent == 1f )
                    if (timeBetweenTowerPathTopSwitch > 1f){
                        mapBallController.extraSpeed = 0f; 
                        towerMode = TowerModes.OnTop;

                        if (walkingOnTower) {
                            walkingOnTower = false;
                            SFXController.Play("TOWER_RUN_END_ON_TOP", mapBallController.audioSource);
                        }
                    }

            return false;
        }

        if (towerMode == TowerModes.OnTop) {
            // Compares horizontal distances from the tower centre to the nearest top-edge marker
            // and to the ball; the ball is past the rim when its distance is the larger.
            distanceFromCenterToClosestEdge = closesetTowerFlatEdgePosition - towerTransform.position;
            DistanceFromCenterToPlayer = mapBallController.transform.position - towerTransform.position;
            distanceFromCenterToClosestEdge.y = DistanceFromCenterToPlayer.y = 0f;

            currentOffset = Vector3.Lerp(currentOffset, Vector3.zero, 0.2f);

            if (distanceFromCenterToClosestEdge.sqrMagnitude < DistanceFromCenterToPlayer.sqrMagnitude) {
                Vector3 top_tangent;
                int top_edgeIndex;
                // Nearest path marker among up to 16 markers below the first flat one.
                top_edgeIndex = pathToFollowSystem.GetClosestPathPoint(mapBallController.transform.position, Mathf.Max(0, firstFlatTowerIndex - 16), firstFlatTowerIndex, true);
                top_tangent = snapToPathMarkers[top_edgeIndex].position - mapBallController.transform.position;
                // A negative top_dot means the velocity points away from that marker.
                float top_dot = mapBallController.vel.x * top_tangent.x + mapBallController.vel.y * top_tangent.z;

                // Drops back to the path only if all of these hold: the marker is within 1 unit in
                // height, the ball moves away from it or is nearly still (speed under 0.2), and
                // the cooldown has passed.
                if (Mathf.Abs(top_tangent.y) < 1f ) {  
                    if (top_dot < 0f || mapBallController.vel.sqrMagnitude < 0.04f) {
                        if (timeBetweenTowerPathTopSwitch > 1f)  {                        
                           
                            pathToFollowSystem.currentPoint = top_edgeIndex;
                            // The lift equals the marker's height gap below the top.
                            mapBallController.extraFloorDistanceQuick = Mathf.Abs(snapToPathMarkers[top_edgeIndex].position.y - towerTopY);
                            tv = snapToPathMarkers[top_edgeIndex].position;
                            tv.y += mapBallController.extraFloorDistanceQuick;

                            mapBallController.rb.MovePosition(snapToPathMarkers[top_edgeIndex].position);
                            pathToFollowSystem.currentPercent = 0f;
                            towerMode = TowerModes.OnPath;
                            // movingXValue -1 sends the ball down the path toward point 0.
                            movingXValue = -1f;
                            return false;
                        }
                    }
                }

                // Otherwise the ball is pulled onto a circle at 99% of the edge distance, at the
                // top height; an edge 10 units out places it 9.9 units out.
                DistanceFromCenterToPlayer.Normalize();
                DistanceFromCenterToPlayer *= distanceFromCenterToClosestEdge.magnitude * 0.99f;
                DistanceFromCenterToPlayer += towerTransform.position;
                DistanceFromCenterToPlayer.y = towerTopY;

                mapBallController.rb.MovePosition(DistanceFromCenterToPlayer);
                // Also writes the transform directly, which applies at once, whereas MovePosition
                // applies at the next physics step.
                mapBallController.rb.transform.position = DistanceFromCenterToPlayer;
                mapBallController.extraFloorDistance = towerTopY - towerTransform.position.y;

                return true;
            }
            
            // Inside the rim, the curve's point tracks the nearest marker below the top, ready for
            // a later drop back.
            pathToFollowSystem.currentPoint = pathToFollowSystem.GetClosestPathPoint(mapBallController.transform.position,Mathf.Max(0,firstFlatTowerIndex-16), firstFlatTowerIndex, false);
            mapBallController.extraFloorDistance = towerTopY - towerTransform.position.y;

        }
        return true;
    }

    /// <summary>
    /// Enters OnTop mode directly without setting a curve point.
    /// </summary>
    public void PlaceStraightOnTop()
    {
        mapBallController.extraSpeed = 0f;
        MapTowerManager.instance.NotifyWhiteBallOnTower();
        speedMultiplier = 0.5f;
        mapBallController.extraSpeed = 0f;
        towerMode = TowerModes.OnTop;
        active = true;
    }
    #endregion
    #region Helper
    
    /// <summary>
    /// Records i as the first flat marker and refreshes the nearest top-edge marker among the 16
    /// markers from i onward.
    /// </summary>
    private void SetTowerTop(int i) {
        tv = snapToPathMarkers[Mathf.Min(snapToPathMarkers.Length - 1, i + 24)].position - towerTransform.position;
        tv.y = 0f;
        // Horizontal distance to marker i+24, capped at the last marker, plus 1.
        maxDistToTowerCenter = tv.magnitude + 1f;
        firstFlatTowerIndex = i;

        // Pulls the curve back to the first flat index when the top has not moved to a lower index
        // since the last frame and the ball is beyond it.
        if (firstFlatTowerIndex >= previousFlatTowerIndex && firstFlatTowerIndex < pathToFollowSystem.currentPoint)
            pathToFollowSystem.currentPoint = firstFlatTowerIndex;

        closesetTowerFlatEdgeIndex = pathToFollowSystem.GetClosestPathPoint(mapBallController.transform.position, firstFlatTowerIndex, Mathf.Min(firstFlatTowerIndex+16, snapToPathMarkers.Length-1), false);
        closesetTowerFlatEdgePosition = snapToPathMarkers[closesetTowerFlatEdgeIndex].position;
    }

    Vector3 distanceFromCenterToClosestEdge;
    Vector3 DistanceFromCenterToPlayer;
    Vector3 closesetTowerFlatEdgePosition;
    int closesetTowerFlatEdgeIndex;

   

    #endregion

    #region Helper methods
    internal bool CanLeaveTower() {
        // True only at point 0 while not heading up; a movingXValue below 0.9 covers stopped or
        // downward input.
        return pathToFollowSystem.currentPoint == 0 && movingXValue < 0.9f;
    }
    #endregion


    Vector3 tv;
} //MapTowerWalkManager
