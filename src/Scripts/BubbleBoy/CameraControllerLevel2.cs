/*
 * Moves a level camera so that a set of tracked objects stays in view. Tracked GameObjects sit in
 * three priority lists. When one is removed, a pooled "dying point" takes its place and slides
 * toward the white ball's position before it drops out, so the framing changes gradually. Each
 * physics step, DeltaInputUpdate eases the field of view and finds the leftmost and rightmost
 * tracked points, clamping their heights. It widens that span, intersects two view-edge lines
 * through its ends on the ground plane and places the camera at that X/Z, 40 units up, plus any
 * screen shake. Awake must run first, because it builds the lists and the pool of 200 dying points
 * that every other method indexes into.
 */
using UnityEngine;
using System.Collections.Generic;
using Rugs;

public class CameraControllerLevel2 : MonoBehaviour
{
    public GameObject player;

    public enum CameraModes
    {
        focusList,
        soloPoint
    };
    /// <summary>
    /// Chooses between the focus-list framing in DeltaInputUpdate and a single sphere target set by
    /// SetSoloTarget.
    /// </summary>
    CameraModes cameraMode;

    public BoundingSphere soloTarget;

    /// <summary>
    /// Three lists, one per priority index 0 to 2; the first entry of list 0 seeds the extreme
    /// points each step.
    /// </summary>
    List<GameObject>[] focusList;
    /// <summary>
    /// Recomputed from scratch every step, so they only hold the current frame's extremes.
    /// </summary>
    Vector3 mostLeftPoint, mostRightPoint, mostUpPoint, mostDownPoint;

    Vector3 cameraLineHorizontal, cameraLineVertical, cameraLineVertical2;

    Vector3 offset;
    Vector3 currentOffset;
    Vector3 offsetWithZoom;
    Vector3 extraOffset;
    Vector3 centerOfFocusList;
    Vector3 tv3;

    Vector3 cameraRotation;
    float rotateY;

    [HideInInspector]
    public float zoom;
    [HideInInspector]
    public float extraZoom;

    float screenShakeAmount;
    Vector3 screenShakeAddon;

    public float targetZoom;
    public Vector3 targetExtraOffset;

    /// <summary>
    /// Tracked heights are clamped to this range, so a very high or low object cannot stretch the
    /// framing.
    /// </summary>
    float minPointY = -8, maxPointY = 15;
    Vector3 tempPosition;

    public Camera cam;

    public float MinDist;

    public float MaxDist;

    public bool doSortingFix = true;

    /// <summary>
    /// Seconds the target distance must stay unexpanded before the camera starts easing back in.
    /// </summary>
    public float TIME_UNTIL_CAMERA_PANS_BACK = 8;

    float weightTowardsPlayer1;
    /// <summary>
    /// Last instance to run Awake; other code reaches the camera through this static.
    /// </summary>
    public static CameraControllerLevel2 instance;

    Vector3 AdditionalOffset;
    Vector3 focalPoint;
    float FOVDefault;
    float FOVFocused;
    float currentFOV;
    Vector3 tv;
    /// <summary>
    /// Sets up all the priority lists and the dying-point pool before any Start or external call
    /// can use them.
    /// </summary>
    void Awake()
    {
        const int PRIORITY_COUNT = 3;
        instance = this;
        //init vars
        startX = transform.position.x;
        extraOffset = new Vector3();
        cameraMode = CameraModes.focusList;
        focusList = new List<GameObject>[PRIORITY_COUNT];
        dyingPoints = new List<DyingPoints>[PRIORITY_COUNT];
        // Preallocates DYING_POINT_STORE_COUNT pooled entries; AddDyingPoint takes them from the
        // end of this list and finished points are added back.
        inactiveDyingPoints = new List<DyingPoints>(DYING_POINT_STORE_COUNT);
        for (int _i = 0; _i < DYING_POINT_STORE_COUNT; _i++)
        {
            inactiveDyingPoints.Add(new DyingPoints());
        }
        for (int _i = 0; _i < PRIORITY_COUNT; _i++)
        {
            focusList[_i] = new List<GameObject>();
            dyingPoints[_i] = new List<DyingPoints>();
        }
        centerOfFocusList = new Vector3();
        cameraLineHorizontal = Vector3.zero;
        offset.z = 0.0f;


        offset.Normalize();
        offsetWithZoom = offset;
        zoom = targetZoom = 1;
        cameraRotation = gameObject.transform.localEulerAngles;
        cameraRotation.x = 25.69f;
        rotateY = 0;

        extraZoom = 0.25f;
        // Without a fixed start position the minimum distance is forced to 49, replacing the
        // inspector value.
        if (!fixStartPosition)
            MinDist = 49;
        AdditionalOffset = Vector3.zero;
        CameraManager.instance.cameraType = CameraManager.CameraType.LevelCamera2;
    }

    // Use this for initialization
    void Start()
    {
        // Reassigned here as well as in Awake, in case another camera claimed the manager between
        // the two calls.
        CameraManager.instance.cameraType = CameraManager.CameraType.LevelCamera2;
        //init vars
        offset.x = 0;
        // Only the direction of (0, 73.7, -151.3) is kept after Normalize; the distance comes from
        // MinDist.
        offset.y = 73.7f;
        offset.z = -151.3f;
        offset.Normalize();
        offsetWithZoom = offset;
        zoom = targetZoom = 1;
        cameraRotation = gameObject.transform.localEulerAngles;
        cameraRotation.x = 25.69f;
        rotateY = 0;
        screenShakeAmount = 0;
        extraZoom = 0.1f;
        cam = GetComponent<Camera>();
        // Transparent objects are then sorted along the world forward axis instead of by distance
        // from the camera.
        if (doSortingFix)
        {
            cam.transparencySortAxis = Vector3.forward;
            cam.transparencySortMode = TransparencySortMode.CustomAxis;
        }
        currentFOV = FOVDefault = cam.fieldOfView;
        // Focused view is 10% wider, for example 60 degrees becomes 66; FocusedFOV and
        // UnFocusedFOV switch between the two and DeltaInputUpdate eases toward the chosen one.
        FOVFocused = FOVDefault * 1.1f;
        //setup distance from everything.

        distanceFromLastMoveToBoundsSphere = offset * MinDist;
        lastMovePosition = transform.position;
        // Snaps the camera onto the first player's rigidbody plus the offset, so the first frame
        // does not pan in from the scene position.
        if (fixStartPosition)
        {
            if (WhiteBallController.P1 != null)
            {
                WhiteBallController.P1.SetupCamera();
                currentOffset = WhiteBallController.P1.ballPerson.rb.transform.position;
                transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
            }
        }
    }

    Vector3 distanceFromLastMoveToBoundsSphere;
    Vector3 lastMovePosition;

    /// <summary>
    /// Returns the camera to its start state between rounds: resets offset, rotation, shake and
    /// distance, and drops every tracked object and dying point.
    /// </summary>
    public void Reset()
    {
        //init vars
        offset.x = 0;
        offset.y = 73.7f;
        offset.z = -151.3f;
        offset *= 1.1f;
        offset.Normalize();
        offsetWithZoom = offset;

        cameraRotation = gameObject.transform.localEulerAngles;
        cameraRotation.x = 25.69f;
        rotateY = 0;
        screenShakeAmount = 0;
        distanceFromLastMoveToBoundsSphere = offset * MinDist;
        lastMovePosition = transform.position;
        currentDistance = MinDist;
        extraZoom = 0.5f;
        cam = GetComponent<Camera>();
        // Cleared without creating dying points, so no old target keeps pulling the framing after
        // a reset.
        RemoveAllFocusItems();
        ClearDyingPoints();
        if (WhiteBallController.P1 != null)
        {
            WhiteBallController.P1.SetupCamera();
            currentOffset = WhiteBallController.P1.ballPerson.rb.transform.position;
            transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
        }
    }
    public void FocusedFOV()
    {
        currentFOV = FOVFocused;
    }
    public void UnFocusedFOV()
    {
        currentFOV = FOVDefault;

    }

    // Update is called once per frame
    void Update()
    {
        if (Time.timeScale != 1.0f)
        {

        }
    }

    /// <summary>
    /// Runs at the fixed physics rate, so the per-step lerp factors below are tied to
    /// fixedDeltaTime rather than frame rate.
    /// </summary>
    void FixedUpdate()
    {
        DeltaInputUpdate(Time.fixedDeltaTime);
    }

    public void DeltaInputUpdate(float dt)
    {
        // Moves 12% of the remaining gap per step, so a change to currentFOV settles over a few
        // dozen steps instead of snapping.
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, currentFOV, 0.12f);
        //find rotations
        float angleDegRad = (cam.fieldOfView * Mathf.Deg2Rad);
        float hFOVrad = 2.0f * Mathf.Atan(Mathf.Tan(angleDegRad / 2f) * cam.aspect);
        float hFOV = Mathf.Rad2Deg * hFOVrad;
        // The projected points are turned into direction lines and scaled by 1000 so they act as
        // long lines through each extreme point in the side tests.
        RugsUtilities.GetProjectedPoint2D(0, 1, (-cam.fieldOfView * Mathf.Deg2Rad * 0.9f), ref cameraLineHorizontal);
        cameraLineHorizontal.y = 0;
        cameraLineHorizontal *= 1000;
        RugsUtilities.GetProjectedPoint2D(0, 1, (cam.fieldOfView * Mathf.Deg2Rad * 0.25f), ref cameraLineVertical);
        RugsUtilities.GetProjectedPoint2D(0, 1, (cam.fieldOfView * Mathf.Deg2Rad * 0.9f), ref cameraLineVertical2);
        cameraLineVertical.y = cameraLineVertical.x;
        cameraLineVertical.x = 0;
        cameraLineVertical *= 1000;

        cameraLineVertical2.y = cameraLineVertical2.x;
        cameraLineVertical2.x = 0;
        cameraLineVertical2 *= 1000;

        //find left point
        if (cameraMode == CameraModes.focusList)
        {
            Vector3 currentPosition;

            // The focal point follows the first white ball and is capped at maxPointY; dying
            // points drift toward it.
            if (BallPerson.WhiteBall1 != null)
            {
                focalPoint = BallPerson.WhiteBall1.positionStore;
                if (focalPoint.y > maxPointY)
                    focalPoint.y = maxPointY;
            }
            // Every extreme starts at the same point, so with nothing tracked the span collapses
            // to the focal point or the first priority-0 object.
            mostUpPoint = mostDownPoint = mostLeftPoint = mostRightPoint = focusList[0].Count > 0 ? focusList[0][0].transform.position : focalPoint;
            for (int p = 0; p < dyingPoints.Length; p++)
                if (focusList[p].Count > 0 || dyingPoints[p].Count > 0)
                {
                    int iter = focusList[p].Count;
                    // Walks backwards so removing an inactive object inside the loop does not skip
                    // the next entry.
                    while (--iter >= 0)
                    {
                        if (!focusList[p][iter].activeInHierarchy)
                        {
                            RemoveFocusItem(focusList[p][iter], false);
                            continue;
                        }
                        currentPosition = focusList[p][iter].transform.position;
                        currentPosition.y = Mathf.Clamp(currentPosition.y, minPointY, maxPointY);
                        // A point outside the line through the current left extreme becomes the
                        // new left extreme; otherwise it is tested against the right extreme.
                        if (RugsUtilities.IsOnLeft(mostLeftPoint - cameraLineHorizontal, mostLeftPoint + cameraLineHorizontal, currentPosition))
                            mostLeftPoint = currentPosition;
                        else
                        if (!RugsUtilities.IsOnLeft(mostRightPoint - cameraLineHorizontal, mostRightPoint + cameraLineHorizontal, currentPosition))
                            mostRightPoint = currentPosition;

                        if (RugsUtilities.IsOnLeftVertical(mostUpPoint - cameraLineVertical, mostUpPoint + cameraLineVertical, currentPosition))
                            mostUpPoint = currentPosition;
                        else
                        if (!RugsUtilities.IsOnLeftVertical(mostDownPoint - cameraLineVertical2, mostDownPoint + cameraLineVertical2, currentPosition))
                            mostDownPoint = currentPosition;
                    }
                    // Dying points are stepped toward the focal point and only widen the
                    // left/right extremes, not the vertical ones.
                    int iter2 = dyingPoints[p].Count;
                    while (--iter2 >= 0)
                    {
                        dyingPoints[p][iter2].Update(focalPoint);
                        if (dyingPoints[p][iter2].done)
                        {
                            // Finished points go back to the pool before leaving the active list,
                            // so the pool count is restored.
                            inactiveDyingPoints.Add(dyingPoints[p][iter2]);
                            dyingPoints[p].RemoveAt(iter2);
                        }
                        else
                        {
                            currentPosition = dyingPoints[p][iter2].position;
                            currentPosition.y = Mathf.Clamp(currentPosition.y, minPointY, maxPointY);
                            if (RugsUtilities.IsOnLeft(mostLeftPoint - cameraLineHorizontal, mostLeftPoint + cameraLineHorizontal, currentPosition))
                                mostLeftPoint = currentPosition;
                            else
                            if (!RugsUtilities.IsOnLeft(mostRightPoint - cameraLineHorizontal, mostRightPoint + cameraLineHorizontal, currentPosition))
                                mostRightPoint = currentPosition;
                        }
                    }
                }
        }
        else
        {
            if (cameraMode == CameraModes.soloPoint)
            {
                
            }
        }

        float bestDistance = 0;



        if (bestDistance < MinDist)
            bestDistance = MinDist;
        // Growth eases in at 1% per step and restarts the pan-back timer.
        if (bestDistance > currentDistance)
        {
            timeSinceDistanceExpanded = 0;
            currentDistance = Mathf.Lerp(currentDistance, bestDistance, 0.01f);
        }
        else
        {
            // Called from FixedUpdate, where Time.deltaTime returns the fixed step, so this timer
            // counts physics time.
            timeSinceDistanceExpanded += Time.deltaTime;
            if (timeSinceDistanceExpanded > TIME_UNTIL_CAMERA_PANS_BACK)
                currentDistance = Mathf.Lerp(currentDistance, bestDistance, 0.005f);
        }
        if (screenShakeAmount > 0.01f)
        {
            // Decays by a factor of (1 - 3·dt) per step; with amount 1 and dt 0.02 it becomes 0.94
            // after one step.
            screenShakeAmount -= (screenShakeAmount * dt * 3);
            if (screenShakeAmount > 0.01f)
            {
                screenShakeAddon.x = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.y = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
                screenShakeAddon.z = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
            }
            else
            {
                screenShakeAddon = Vector3.zero;
                screenShakeAmount = 0;
            }
        }



        if (lockX)
        {
            tv.x = startX;
        }
        // Counting down returns before the position is set, so the camera holds still while FOV
        // and shake keep updating.
        if (holdCameraForXSeconds > 0)
        {
            holdCameraForXSeconds -= Time.deltaTime;
            return;
        }
        float X = 0, Z = 0, ratio = 0;

        // Pads the span by 10 units on each side so tracked objects are not placed right at the
        // screen edge.
        mostLeftPoint.x -= 10.0f;
        mostRightPoint.x += 10.0f;
        mostUpPoint.y += 10.0f;
        mostDownPoint.y -= 10.0f;
        mostUpPoint.x = 0;
        mostDownPoint.y = 0;
        // The x flip is undone two lines later; it only mirrors the left debug line, which
        // Debug.DrawLine shows only in the editor.
        cameraLineHorizontal.x *= -1;

        Debug.DrawLine(mostLeftPoint, mostLeftPoint + cameraLineHorizontal, Color.red);
        cameraLineHorizontal.x *= -1;

        Debug.DrawLine(mostRightPoint, mostRightPoint + cameraLineHorizontal, Color.red);

        Debug.DrawLine(mostUpPoint, mostUpPoint + cameraLineVertical, Color.red);

        Debug.DrawLine(mostDownPoint, mostDownPoint + cameraLineVertical2, Color.red);


        // Intersects a line through the padded left extreme with a mirrored line through the right
        // extreme in the X/Z plane; the crossing point becomes the camera's X and Z.
        RugsUtilities.get_line_intersection(mostLeftPoint.x, mostLeftPoint.z,
            mostLeftPoint.x + cameraLineHorizontal.x, mostLeftPoint.z - cameraLineHorizontal.z,
            mostRightPoint.x, mostRightPoint.z,
            mostRightPoint.x - cameraLineHorizontal.x, mostRightPoint.z - cameraLineHorizontal.z, ref X, ref Z, ref ratio);

        // With lockX the camera keeps the X it had in Awake and only moves in depth.
        tv.x = lockX ? startX : X;
        tv.y = 40;
        tv.z = Z;
        transform.position = (tv + screenShakeAddon);
    }

    /// <summary>
    /// A non-null sphere switches to solo mode, taking its world centre and a radius scaled by
    /// lossyScale.x. Null returns to the focus list.
    /// </summary>
    public void SetSoloTarget(SphereCollider sphere)
    {
        if (sphere != null)
        {
            soloTarget.position = sphere.transform.TransformPoint(sphere.center);
            soloTarget.radius = sphere.radius * sphere.transform.lossyScale.x;
            cameraMode = CameraModes.soloPoint;
        }
        else
        {
            cameraMode = CameraModes.focusList;
            // Leaves three priority-0 dying points, at the old centre and at the opposite corners
            // one radius along each axis, so the view eases away from the old target.
            AddDyingPoint(soloTarget.position, 0);

            AddDyingPoint(soloTarget.position - Vector3.one * soloTarget.radius, 0);
            AddDyingPoint(soloTarget.position + Vector3.one * soloTarget.radius, 0);
        }
    }

    /// <summary>
    /// Seconds during which DeltaInputUpdate skips positioning; it counts down to zero or below.
    /// </summary>
    public float holdCameraForXSeconds;

    public void ApplyScreenShake(float amount)
    {
        screenShakeAmount = amount;
    }

    public void SetTargetOffset(Vector3 _extraOffset)
    {
        targetExtraOffset = _extraOffset;
    }

    public void AddFocusItem(BallPerson focusOnThisSucker, int priority = 0)
    {
        AddFocusItem(focusOnThisSucker.rb.gameObject, priority);
    }
    /// <summary>
    /// Priority must be 0 to 2 or the array index throws. An object already in that list is
    /// ignored. One in another list is moved without leaving a dying point.
    /// </summary>
    public void AddFocusItem(GameObject focusOnThisSucker, int priority = 0)
    {
        if (focusList[priority].Contains(focusOnThisSucker))
            return;
        RemoveFocusItem(focusOnThisSucker, false);
        focusList[priority].Add(focusOnThisSucker);
    }

    public void StampIntoLayer(int layer)
    {
    }
    /// <summary>
    /// Size of the dying-point pool; with every entry in use, AddDyingPoint reads index -1 and
    /// throws.
    /// </summary>
    const int DYING_POINT_STORE_COUNT = 200;
    List<DyingPoints> inactiveDyingPoints;
    /// <summary>
    /// Pooled placeholder for an untracked object; it moves toward the focal point until it is
    /// marked done and returned to the pool.
    /// </summary>
    class DyingPoints
    {
        public float deathSpeed;
        public float percentageOfDeath;
        public Vector3 position;
        public bool done;
        public Transform transform;

        public void SetTarget(Transform _transform, float _deathSpeed)
        {
            deathSpeed = _deathSpeed;
            transform = _transform;
            position = transform.position;
            percentageOfDeath = 0;
            done = false;
        }
        public void SetTarget(Vector3 _position, float _deathSpeed)
        {
            deathSpeed = _deathSpeed;
            transform = null;
            position = _position;
            percentageOfDeath = 0;
            done = false;
        }

        /// <summary>
        /// Progress grows by deltaTime·deathSpeed and the point lerps by the progress each step, so
        /// it closes the gap faster over time. At 0.9 it snaps to fully done.
        /// </summary>
        internal void Update(Vector3 _position)
        {
            percentageOfDeath += Time.deltaTime * deathSpeed;
            if (percentageOfDeath >= 0.9f)
            {
                done = true;
                percentageOfDeath = 1;
            }
            position = Vector3.Lerp(position, _position, percentageOfDeath);
        }
    }
    List<DyingPoints>[] dyingPoints;

    /// <summary>
    /// If the same transform is already dying, it is moved to the new priority list and restarted
    /// instead of taking a second pool entry.
    /// </summary>
    private DyingPoints AddDyingPoint(GameObject focusOnThisSucker, int priortity)
    {
        DyingPoints dp = null;
        // Gives 0.1 for priority 0, 0.2 for 1 and 0.3 for 2; at 0.1 and dt 0.02, about 450 steps
        // pass before the point is done.
        float deathRate = 0.3f - ((2 - priortity) * 0.1f);
        for (int _i = 0; _i < dyingPoints.Length; _i++)
            for (int _j = 0; _j < dyingPoints[_i].Count; _j++)
            {
                dp = dyingPoints[_i][_j];
                if (dp.transform == focusOnThisSucker.transform)
                {
                    if (priortity != _i)
                    {
                        dyingPoints[_i].Remove(dp);
                        dyingPoints[priortity].Add(dp);
                    }
                    dp.SetTarget(focusOnThisSucker.transform, deathRate);
                    return dp;
                }
            }
        dp = inactiveDyingPoints[inactiveDyingPoints.Count - 1];
        inactiveDyingPoints.RemoveAt(inactiveDyingPoints.Count - 1);
        dyingPoints[priortity].Add(dp);
        dp.SetTarget(focusOnThisSucker.transform, deathRate);
        return dp;
    }
    /// <summary>
    /// Same as the GameObject overload, but it never checks for an existing point, so each call
    /// takes a fresh pool entry.
    /// </summary>
    private DyingPoints AddDyingPoint(Vector3 focusOnThisSucker, int priortity)
    {
        DyingPoints dp = null;
        float deathRate = 0.3f - ((2 - priortity) * 0.1f);

        dp = inactiveDyingPoints[inactiveDyingPoints.Count - 1];
        inactiveDyingPoints.RemoveAt(inactiveDyingPoints.Count - 1);
        dyingPoints[priortity].Add(dp);
        dp.SetTarget(focusOnThisSucker, deathRate);
        return dp;
    }

    public void ClearDyingPoints()
    {
        for (int _i = 0; _i < dyingPoints.Length; _i++)
        {
            int iter = dyingPoints[_i].Count;
            while (--iter >= 0)
            {
                // Drops the Transform reference so pooled entries do not keep destroyed objects
                // referenced.
                dyingPoints[_i][iter].transform = null;
                inactiveDyingPoints.Add(dyingPoints[_i][iter]);
                dyingPoints[_i].RemoveAt(iter);
            }
        }
    }

    /// <summary>
    /// Searches all three priority lists and, by default, replaces each removal with a dying point
    /// at that priority, so the camera eases rather than jumps.
    /// </summary>
    public void RemoveFocusItem(GameObject focusOnThisSucker, bool addToDyingList = true)
    {
        for (int _i = 0; _i < 3; _i++)
        {
            if (focusList[_i].Remove(focusOnThisSucker))
            {
                if (addToDyingList)
                    AddDyingPoint(focusOnThisSucker, _i);
            }
        }
    }

    /// <summary>
    /// Empties the lists directly, so no dying points are created.
    /// </summary>
    public void RemoveAllFocusItems()
    {
        for (int _i = 0; _i < 3; _i++)
        {
            focusList[_i].Clear();
        }
    }

    /// <summary>
    /// When set, DeltaInputUpdate pins the camera's X to startX.
    /// </summary>
    public bool lockX;

    public bool fixStartPosition;

    float startX;

    /// <summary>
    /// Eased toward the target distance, which is never below MinDist; it grows quickly and only
    /// shrinks after the pan-back delay.
    /// </summary>
    float currentDistance;
    float timeSinceDistanceExpanded;

    float boundsSphereRadiusLastUsedInZoom;

    public bool enableOnlineSinglePlayerCamera;
}
