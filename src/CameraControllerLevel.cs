/*
 * Keeps a perspective camera framing everything the level marks as important. Each physics step
 * DeltaInputUpdate gathers, per priority level, the tracked objects and fading dying points into a
 * box, eases that box's corners, merges the levels into boundsCube and a bounding sphere, derives
 * a viewing distance from the field of view, and moves the camera along a normalized offset
 * through an elastic easer. Callers feed it through AddFocusItem, RemoveFocusItem and
 * SetSoloTarget; removed items become dying points that drift toward the focal point before
 * returning to a fixed pool. Awake must run before Start, which relies on the easers and lists
 * Awake creates.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class CameraControllerLevel : MonoBehaviour {
	
	public GameObject player;
	CameraModes cameraMode = CameraModes.focusList;

	public BoundingSphere soloTarget;

	/// <summary>
	/// Indexed by priority 0 to PRIORITY_COUNT-1; callers pass the priority straight in as this
	/// index, so only 0, 1 and 2 are in range.
	/// </summary>
	List<GameObject>[] focusList; // Vital Object the game things are most important like footballs
	Vector3 offset;
	Vector3 currentOffset;
	Vector3 offsetWithZoom;
	Vector3 extraOffset = new Vector3();
	Vector3 centerOfFocusList;
	Vector3 tv3, cameraRotation;
	float rotateY;
	[HideInInspector]   public	float zoom, extraZoom;
	float screenShakeAmount;
	Vector3 screenShakeAddon;
	public float targetZoom;	
	public Vector3 targetExtraOffset;	
	Vector3 tempPosition;
    const int PRIORITY_COUNT = 3;
	public Rect bounds;
	public Bounds boundsCube;
	public Bounds boundsCubePrev;
	/// <summary>
	/// Per-priority boxes, rebuilt every step from their eased min and max corners.
	/// </summary>
	public Bounds[] boundsCubes = new Bounds[PRIORITY_COUNT];
	public BoundingSphere boundsSphere;
	float boundsSphereRadiusEased;
	public Camera cam;
    public float minPointY = -8;
    public float maxPointY = 15;
    internal float minPointX = -10000;
    internal float maxPointX = 10000;
    internal float minPointZ = -10000;
    internal float maxPointZ = 10000;

    public float MinDist = 36f;
	public float MaxDist = 1000;

	public float elasticDampaning = .94f, elasticAcceleration = .5f;
	public float cameraCorrection = .13f;

	public bool doSortingFix = true; 

	float weightTowardsPlayer1 = 1f;

	/// <summary>
	/// Set in Awake, so the last camera to wake is the one reached through it.
	/// </summary>
	public static CameraControllerLevel instance;

	Vector3 AdditionalOffset = Vector3.zero;

	public Vector3 clampMin = new Vector3(-1000, -1000, -1000); // I know there's better ways to kepp the camera on the field, but this works really well
	/// <summary>
	/// These limit the elastic target only, so locked axes and shake can still place the camera
	/// outside them.
	/// </summary>
	public Vector3 clampMax = new Vector3(1000, 1000, 1000);

	RugsElasticEaserVector3 elasticEase;
	public float TIME_UNTIL_CAMERA_PANS_BACK = 8;
	/// <summary>
	/// Two easers per priority: index j*2 eases the level's min corner and j*2+1 its max corner.
	/// </summary>
	RugsElasticEaserVector3[] boundsEases;
	/// <summary>
	/// Dying points slide toward this point as they expire.
	/// </summary>
	Vector3 focalPoint;

	float FOVDefault = 0, FOVFocused = 0, currentFOV = 0; 

	Vector3 tv;

	public float[] easeDamps;
	public float[] easeAccelerations;
	public bool lockX, lockY, lockZ;
	public bool fixStartPosition;
	public float holdCameraForXSeconds;
	public bool enableOnlineSinglePlayerCamera;
	/// <summary>
	/// Captured in Awake; the lock flags pin the output to these coordinates.
	/// </summary>
	float startX, startY, startZ;

	void Awake () {
		
		instance = this;

		startX = transform.position.x;
		startY = transform.position.y;
		startZ = transform.position.z;

		extraOffset = new Vector3();
		cameraMode = CameraModes.focusList;
		focusList = new List<GameObject>[PRIORITY_COUNT];
		dyingPoints = new List<DyingPoints>[PRIORITY_COUNT];

		boundsCubes = new Bounds[PRIORITY_COUNT];
		
		// Pre-fills the pool with 200 reusable points so adding a dying point takes one from here
		// instead of allocating.
		inactiveDyingPoints = new List<DyingPoints>(DYING_POINT_STORE_COUNT);
		for (int i = 0; i < DYING_POINT_STORE_COUNT; i++) {
			inactiveDyingPoints.Add(new DyingPoints());
		}

		for (int i = 0; i < PRIORITY_COUNT; i++) {
			focusList[i] = new List<GameObject>();
			dyingPoints[i] = new List<DyingPoints>();
			boundsCubes[i] = new Bounds();
		}
		centerOfFocusList = new Vector3();

		boundsEases = new RugsElasticEaserVector3[PRIORITY_COUNT * 2];
		// 6 equals PRIORITY_COUNT * 2, one min and one max easer per level.
		for (int i = 0; i < 6; i++) {
			boundsEases[i] = new RugsElasticEaserVector3();
		}
		bounds = new Rect();

		// offset is still zero here, so normalizing leaves it zero; Start sets the real direction.
		offset.z = 0; 
		offset.Normalize();
		offsetWithZoom= offset;
		zoom = targetZoom =  1;
		cameraRotation = gameObject.transform.localEulerAngles;
		cameraRotation.x = 25.69f;
		rotateY = 0;
		extraZoom = .25f;

		elasticEase = new RugsElasticEaserVector3();


		// MinDist 49 replaces the inspector value unless fixStartPosition is set.
		if (!fixStartPosition) {
		MinDist = 49;
		}
		AdditionalOffset = Vector3.zero;

		boundsCubePrev = new Bounds();
	}

	void Start () {
		// These scale the inspector values, so the defaults .94 and .5 become about .808 and .75.
		elasticDampaning *= .86f;
		elasticAcceleration *= 1.5f;

		// Priority 0 gets the most dampening (.875, against .7 and .6); dampening and v1 are read
		// by each easer's Update.
		boundsEases[0].dampening = boundsEases[1].dampening = .875f;
		boundsEases[2].dampening = boundsEases[3].dampening = .7f;
		boundsEases[4].dampening = boundsEases[5].dampening = .6f;
		boundsEases[0].v1 = boundsEases[1].v1 = .02f;
		boundsEases[2].v1 = boundsEases[3].v1 = .025f;
		boundsEases[4].v1 = boundsEases[5].v1 = .005f;


		// Direction from the framed point to the camera: (0, 73.7, -151.3) normalizes to about (0,
		// .438, -.899), so the camera sits behind and above at a slope of roughly 26 degrees.
		offset.x = 0; 
		offset.y = 73.7f;
		offset.z = -151.3f;
		offset.Normalize();
		offsetWithZoom = offset;
		zoom = targetZoom = 1;
		cameraRotation = gameObject.transform.localEulerAngles;
		cameraRotation.x = 25.69f;
		rotateY = 0; 
		screenShakeAmount = 0;
		extraZoom = .1f; 
		cam = GetComponent<Camera>();

		if (doSortingFix) {
			// Hackety Hack
			cam.transparencySortAxis = Vector3.forward;
			cam.transparencySortMode = TransparencySortMode.CustomAxis;
		}

		// The focused FOV is 10% wider, so 60 becomes 66.
		currentFOV = FOVDefault = cam.fieldOfView;
		FOVFocused = FOVDefault * 1.1f;


		elasticEase.current = transform.position;
		// Starting all distance state at MinDist means the first steps zoom outward from the
		// closest distance.
		currentDistance = boundsSphereRadiusLastUsedInZoom = boundsSphereRadiusEased = MinDist;
		distanceFromLastMoveToBoundsSphere = offset * MinDist;
		lastMovePosition = transform.position;

		// With a fixed start, the camera is placed at once over player one's body, and every easer
		// collapses onto the first white ball so the first framing starts there rather than
		// sweeping in.
		if (fixStartPosition) {
			if (WhiteBallController.P1 != null) {
				WhiteBallController.P1.SetupCamera();
				currentOffset = WhiteBallController.P1.ballPerson.rb.transform.position;
				transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
			}

		for (int i = 0; i < PRIORITY_COUNT; i++) {
			boundsEases[i * 2].velocity = Vector3.zero;
			boundsEases[i * 2 + 1].velocity = Vector3.zero;
			boundsEases[i * 2].target =  boundsEases[i * 2].current = BallPerson.WhiteBall1.GetPosition();
			boundsEases[i * 2 + 1].target =  boundsEases[i * 2 + 1].current = BallPerson.WhiteBall1.GetPosition();
		}
		}
	}

    /// <summary>
    /// Restores Start's camera state mid-level. It clears every focus item and dying point and
    /// recenters on player one when present. It then collapses all six bound easers onto that
    /// position, or onto the previous currentOffset when player one is absent.
    /// </summary>
    public void Reset()
    {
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
        boundsSphereRadiusLastUsedInZoom = boundsSphereRadiusEased = MinDist;
        distanceFromLastMoveToBoundsSphere = offset * MinDist;
        lastMovePosition = transform.position;
        currentDistance = MinDist;
        extraZoom = 0.5f;
        cam = GetComponent<Camera>();

        RemoveAllFocusItems();
        ClearDyingPoints();

        if (WhiteBallController.P1 != null)
        {
            WhiteBallController.P1.SetupCamera();
            currentOffset = WhiteBallController.P1.ballPerson.rb.transform.position;
            transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
        }

        for (int i = 0; i < PRIORITY_COUNT * 2; i++)
        {
            boundsEases[i].velocity = Vector3.zero;
            boundsEases[i].target = boundsEases[i].current = currentOffset;
        }
    }

    public void FocusedFOV() {
		// Sets only the target; DeltaInputUpdate blends cam.fieldOfView 12% of the way toward it
		// each step.
		currentFOV = FOVFocused;
	}

	public void UnFocusedFOV() {
		currentFOV = FOVDefault;
	}

    void Update() {
		if (Time.timeScale != 1) {
		}
	}

	void FixedUpdate () {
        // Drives the framing at the fixed step, passing fixedDeltaTime as dt.
        DeltaInputUpdate(Time.fixedDeltaTime);
	}

    /// <summary>
    /// Runs the framing in order: build the bounds and sphere for the current mode, derive and ease
    /// the distance, move the followed point, build and clamp the elastic target, apply shake,
    /// locks and hold. dt scales the radius easing and shake decay, while several timers read
    /// Time.deltaTime.
    /// </summary>
    public void DeltaInputUpdate(float dt)
    {
		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, currentFOV, .12f);

		if (cameraMode == CameraModes.focusList) {
			// Online with the flag set, the local player's own person is framed instead of the
			// white ball.
			if (enableOnlineSinglePlayerCamera && GameController.Instance.GameMode == GameController.GameModes.Multiplayer) {
				NetGameModeController netGameController = NetGameController.GetInstance().GetNetGameModeController();
				// Find returns null when no person is local; the per-level seeding below then
				// falls back to the first focus item or dying point.
				List<BallPerson> localBallPeople = new List<BallPerson> (netGameController.ballPeople);
				BallPerson localBallPerson = localBallPeople.Find(x => x.IsLocal == true);

				if (localBallPerson != null) {
					// boundsCube is reset only when a local person exists; otherwise it keeps the
					// previous step's extent and is merged into again.
					boundsCube.SetMinMax(localBallPerson.GetPosition(), localBallPerson.positionStore);
					focalPoint = localBallPerson.GetPosition();
				}

				for (int j = 0; j < PRIORITY_COUNT; j++) {
					
					if (localBallPerson != null) {
						// Seeds each level with a flat 20 by 20 square around the person, so even
						// a lone target gets some width.
						boundsCubes[j].SetMinMax(localBallPerson.rb.position + Vector3.left * 10 + Vector3.back * 10, localBallPerson.rb.position + Vector3.right * 10 + Vector3.forward * 10);
					} else if (focusList[j].Count != 0) {
						boundsCubes[j].SetMinMax(focusList[j][0].transform.position, focusList[j][0].transform.position);
					} else if (dyingPoints[j].Count != 0) {
						boundsCubes[j].SetMinMax(dyingPoints[j][0].position, dyingPoints[j][0].position);
					}
					
					for (int i = 0; i < focusList[j].Count; i++) {
						Debug.DrawLine(focusList[j][i].transform.position, focusList[j][i].transform.position + Vector3.up, Color.yellow);
						boundsCubes[j].Encapsulate(focusList[j][i].transform.position);
					}

					// Iterates backward because finished points are removed and returned to the
					// pool during the loop.
					for (int i = dyingPoints[j].Count-1; i >=0; i--) {
						dyingPoints[j][i].Update(focalPoint);
						Debug.DrawLine(dyingPoints[j][i].position, dyingPoints[j][i].position + Vector3.up, Color.magenta);
						if (dyingPoints[j][i].done) {
							inactiveDyingPoints.Add(dyingPoints[j][i]);
							dyingPoints[j].RemoveAt(i);
						} else {
							boundsCubes[j].Encapsulate(dyingPoints[j][i].position);
						}
					} // End Already dying balls
					
					if (boundsCubes[j].min.y < 0) {
						// Raises min.y to 0 while max stays, so the framed box never reaches below
						// y = 0.
						boundsCubes[j].min = boundsCubes[j].min - Vector3.up * boundsCubes[j].min.y;
					}
					
					// A value under 1 marks an easer pair that was idle, so it is re-seeded before
					// easing. If both corners already lie in the framed area, they start there.
					// Otherwise both start at boundsCubePrev's center, and a single corner that
					// lies inside boundsCubePrev starts at its own spot.
					if (boundsEases[j * 2].percentOfApplication < 1) {
						boundsEases[j * 2].percentOfApplication = boundsEases[j * 2 + 1].percentOfApplication = 1;
						if (localBallPerson != null) {
							boundsEases[j * 2].current = localBallPerson.positionStore;
							boundsEases[j * 2 + 1].current = localBallPerson.positionStore;
						}
						if (boundsCubePrev.Contains(boundsCubes[j].min) && boundsCube.Contains(boundsCubes[j].max)) {
							boundsEases[j * 2].current = boundsCubes[j].min;
							boundsEases[j * 2 + 1].current = boundsCubes[j].max;
						} else {
							boundsEases[j * 2].current = boundsCubePrev.center;
							boundsEases[j * 2 + 1].current = boundsCubePrev.center;
							if (boundsCubePrev.Contains(boundsCubes[j].min)) {
								boundsEases[j * 2].current = boundsCubes[j].min;
							} else if (boundsCubePrev.Contains(boundsCubes[j].max)) {
								boundsEases[j * 2 + 1].current = boundsCubes[j].max;
							}
						}

					}
					boundsEases[j * 2].target = boundsCubes[j].min;
					boundsEases[j * 2 + 1].target = boundsCubes[j].max;
					boundsEases[j * 2].Update();
					boundsEases[j * 2 + 1].Update();
					// The level's box is rebuilt from the eased corners, so it trails the raw
					// points instead of jumping.
					boundsCubes[j].SetMinMax(boundsEases[j * 2].current, boundsEases[j * 2 + 1].current);
					boundsCube.Encapsulate(boundsCubes[j]);
				} // End Loop Each Priority Level
				
				boundsSphere.position = boundsCube.center;
				// The radius is half the box diagonal plus a 20 unit margin: a 30 by 0 by 40 box
				// gives 25 + 20 = 45.
				boundsSphere.radius = boundsCube.size.magnitude * .5f + 20; 
				
			} else {
				if (BallPerson.WhiteBall1 != null) {
					boundsCube.SetMinMax(BallPerson.WhiteBall1.positionStore, BallPerson.WhiteBall1.positionStore);
					focalPoint = BallPerson.WhiteBall1.positionStore;
					// Capping the focal height at 15 keeps high balls from dragging dying points
					// upward.
					if (focalPoint.y > 15) {
						focalPoint.y = 15f;
					}
				}
				for (int j = 0; j < PRIORITY_COUNT; j++) {
					
					if (focusList[j].Count == 0 && dyingPoints[j].Count == 0) {
						// An empty level fades out: percentOfApplication drops by deltaTime while
						// above .01, and its corners ease toward the clamped ball, so its box
						// shrinks onto the ball over about a second.
						if (boundsEases[j * 2].percentOfApplication > .01f) {
                            boundsEases[j * 2].percentOfApplication -= Time.deltaTime;
							boundsEases[j * 2 + 1].percentOfApplication = boundsEases[j * 2].percentOfApplication;
							boundsEases[j * 2].Update();
							boundsEases[j * 2 + 1].Update();
							boundsCubes[j].SetMinMax(boundsEases[j * 2].current, boundsEases[j * 2 + 1].current);
							
							// Targets set after this step's Update take effect on the next step.
							tv = BallPerson.WhiteBall1.positionStore;
							tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
							boundsEases[j * 2].target = tv;
							boundsEases[j * 2 + 1].target = tv;

							boundsCube.Encapsulate(boundsEases[j * 2].current);
							boundsCube.Encapsulate(boundsEases[j * 2 + 1].current);
						}	
					} else {
						if (BallPerson.WhiteBall1 != null) {
							tv = BallPerson.WhiteBall1.positionStore;
							tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
							tv.x = Mathf.Clamp(tv.x, minPointX, maxPointX);
							tv.z = Mathf.Clamp(tv.z, minPointZ, maxPointZ);
							// Each active level starts from a flat 20 by 20 square around the
							// clamped ball, so the ball is framed alongside the level's items.
							boundsCubes[j].SetMinMax(tv + Vector3.left * 10 + Vector3.back * 10, tv + Vector3.right * 10 + Vector3.forward * 10);
						} else if (focusList[j].Count != 0) {
							tv = focusList[j][0].transform.position;
							tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
							tv.x = Mathf.Clamp(tv.x, minPointX, maxPointX);
							tv.z = Mathf.Clamp(tv.z, minPointZ, maxPointZ);
							boundsCubes[j].SetMinMax(tv, tv);
						} else if (dyingPoints[j].Count != 0) {
							tv = dyingPoints[j][0].transform.position;
							tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
							tv.x = Mathf.Clamp(tv.x, minPointX, maxPointX);
							tv.z = Mathf.Clamp(tv.z, minPointZ, maxPointZ);
							boundsCubes[j].SetMinMax(tv, tv);
						}

						// Backward loop because inactive objects are dropped here without leaving
						// a dying point.
						for (int i = focusList[j].Count - 1; i >= 0; i--) {
							if (!focusList[j][i].activeInHierarchy) {
								RemoveFocusItem(focusList[j][i], false);
								continue;
							}
							tv = focusList[j][i].transform.position;
							// Clamping each point keeps a stray object from stretching the frame;
							// with the defaults a point at y 40 counts as y 15.
							tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
							tv.x = Mathf.Clamp(tv.x, minPointX, maxPointX);
							tv.z = Mathf.Clamp(tv.z, minPointZ, maxPointZ);
							boundsCubes[j].Encapsulate(tv);
						}

						for (int i = dyingPoints[j].Count-1; i >=0; i--) {
							dyingPoints[j][i].Update(focalPoint);
							if (dyingPoints[j][i].done) {
								inactiveDyingPoints.Add(dyingPoints[j][i]);
								dyingPoints[j].RemoveAt(i);
							} else {
								tv = dyingPoints[j][i].position;
								tv.y = Mathf.Clamp(tv.y, minPointY, maxPointY);
								tv.x = Mathf.Clamp(tv.x, minPointX, maxPointX);
								tv.z = Mathf.Clamp(tv.z, minPointZ, maxPointZ);
								boundsCubes[j].Encapsulate(tv);
							}
						} // End Already dying balls
						
						if (boundsCubes[j].min.y < 0) {
							boundsCubes[j].min = boundsCubes[j].min - Vector3.up * boundsCubes[j].min.y;
						}
						
						// Same re-seeding as the online branch, but an idle pair first starts from
						// the white ball.
						if (boundsEases[j * 2].percentOfApplication < 1) {
							boundsEases[j * 2].percentOfApplication = boundsEases[j * 2 + 1].percentOfApplication = 1;
							boundsEases[j * 2].current = BallPerson.WhiteBall1.GetPosition();
							boundsEases[j * 2 + 1].current = BallPerson.WhiteBall1.GetPosition();
							if (boundsCubePrev.Contains(boundsCubes[j].min) && boundsCube.Contains(boundsCubes[j].max)) {
								boundsEases[j * 2].current = boundsCubes[j].min;
								boundsEases[j * 2 + 1].current = boundsCubes[j].max;
							} else {
								boundsEases[j * 2].current = boundsCubePrev.center;
								boundsEases[j * 2 + 1].current = boundsCubePrev.center;
								if (boundsCubePrev.Contains(boundsCubes[j].min)) {
									boundsEases[j * 2].current = boundsCubes[j].min;
								} else if (boundsCubePrev.Contains(boundsCubes[j].max)) {
									boundsEases[j * 2 + 1].current = boundsCubes[j].max;
								}
							}

						}
						boundsEases[j * 2].target = boundsCubes[j].min;
						boundsEases[j * 2 + 1].target = boundsCubes[j].max;
						boundsEases[j * 2].Update();
						boundsEases[j * 2 + 1].Update();
						boundsCubes[j].SetMinMax(boundsEases[j * 2].current, boundsEases[j * 2 + 1].current);
						boundsCube.Encapsulate(boundsCubes[j]);
					}
				} // End Loop Each Priority Level
				
				boundsSphere.position = boundsCube.center;
				boundsSphere.radius = boundsCube.size.magnitude * .5f + 20; 

			} // End Check if online or single player

		} else if (cameraMode == CameraModes.soloPoint) {
			// The solo sphere replaces the computed bounds; focus lists and dying points are not
			// updated in this mode.
			boundsSphere = soloTarget;
		}

		float cameraViewRad = (cam.fieldOfView) * Mathf.Deg2Rad;
		// Converts the vertical FOV to horizontal: at 60 degrees and 16:9, tan 30° × 1.778 ≈
		// 1.026, so the horizontal FOV is about 91.5 degrees, or 1.597 rad.
		float cameraViewHorizontal = 2 * Mathf.Atan(Mathf.Tan(cameraViewRad / 2) * cam.aspect);
		float cameraViewHorizontalDeg = Mathf.Rad2Deg * cameraViewHorizontal;



		// The radius eases at dt × 4, about 8% of the gap per 0.02 step.
		boundsSphereRadiusEased = Mathf.Lerp(boundsSphereRadiusEased, boundsSphere.radius, dt * 4);
		// Treats radius over view angle in radians as the needed distance and takes the wider fit:
		// with r = 50 and the view above, 100 / 1.597 ≈ 62.6 beats 50 / 1.047 ≈ 47.8, giving 62.6.
		float newDist = Mathf.Max(boundsSphereRadiusEased * 2/cameraViewHorizontal, boundsSphereRadiusEased/ (cam.fieldOfView * Mathf.Deg2Rad));
		if (newDist < MinDist) { newDist = MinDist; }

		// Zooming out starts at once at 1% per step. Zooming in waits until
		// TIME_UNTIL_CAMERA_PANS_BACK seconds (8 by default) pass with no growth, then moves at
		// half that rate, so the view doesn't pump when targets briefly bunch up.
		if (newDist > currentDistance) {
			timeSinceDistanceExpanded = 0;
			currentDistance = Mathf.Lerp(currentDistance, newDist, .01f);
			boundsSphereRadiusLastUsedInZoom = boundsSphereRadiusEased;
		} else {
			timeSinceDistanceExpanded += Time.deltaTime;
			
			if (timeSinceDistanceExpanded > TIME_UNTIL_CAMERA_PANS_BACK) {
				currentDistance = Mathf.Lerp(currentDistance, newDist, 0.005f);
				boundsSphereRadiusLastUsedInZoom = boundsSphereRadiusEased;
			}
		}

	
		// lastMovePosition follows the sphere center with a dead zone: t = max(1, offsetI²) /
		// distance² × .4, clamped to 1, keeps it in place while close. With offsetI = 25 it holds
		// within about 15.8 units; 50 units away t = .1, so it moves 90% of the way to the center.
		distanceFromLastMoveToBoundsSphere = lastMovePosition - boundsSphere.position;
		float offsetI = Mathf.Max(boundsSphereRadiusLastUsedInZoom , 75) - boundsSphere.radius;
		float moveToFocus = Mathf.Max(1, offsetI * offsetI) / distanceFromLastMoveToBoundsSphere.sqrMagnitude;
		if (moveToFocus > 0) {
			lastMovePosition = Vector3.Lerp(boundsSphere.position, lastMovePosition, Mathf.Clamp01(moveToFocus * .4f));
		}

		// Lowers the target as distance grows past MinDist: at 100 against 49 with .13 correction,
		// y shifts by -6.63.
		AdditionalOffset.y = (MinDist - currentDistance) * cameraCorrection;

		// The target is the followed point plus the unit offset scaled by distance, clamped per
		// axis. The easer then moves toward it using the inspector's dampening and acceleration.
		elasticEase.target = lastMovePosition + offset * currentDistance + AdditionalOffset;
		elasticEase.target.x = Mathf.Min(clampMax.x, Mathf.Max(elasticEase.target.x, clampMin.x));
		elasticEase.target.y = Mathf.Min(clampMax.y, Mathf.Max(elasticEase.target.y, clampMin.y));
		elasticEase.target.z = Mathf.Min(clampMax.z, Mathf.Max(elasticEase.target.z, clampMin.z));
		elasticEase.dampening = elasticDampaning;
		elasticEase.v1 = elasticAcceleration;
		elasticEase.Update();

		if (screenShakeAmount > .01f) {
			// Shake decays by 3·dt of itself each step, 6% at a 0.02 step, so an amount of 1 falls
			// under .01 in about 75 steps (1.5 s) and is then zeroed.
			screenShakeAmount -= screenShakeAmount * dt * 3;
			if (screenShakeAmount > .01f) {
				screenShakeAddon.x = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
				screenShakeAddon.y = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
				screenShakeAddon.z = UnityEngine.Random.Range(-screenShakeAmount, screenShakeAmount);
			} else {
				screenShakeAddon = Vector3.zero;
				screenShakeAmount = 0;
			}	
		}


		tv = elasticEase.current;
		// Locks change only the output; the easer itself keeps moving on those axes.
		if (lockX ) {
			tv.x = startX;
		}
		if (lockY ) {
			tv.y = startY;
		}
		if (lockZ ) {
			tv.z = startZ;
		}
		
		// While holding, the easer is pinned to the camera's current position with zero velocity.
		// The step ends early, so boundsCubePrev is not updated and the camera resumes from where
		// it stood.
		if (holdCameraForXSeconds > 0) {
			holdCameraForXSeconds -= Time.deltaTime;
			elasticEase.current = transform.position;
			elasticEase.velocity = Vector3.zero;
			return;
		} else {
			transform.position = tv + screenShakeAddon;
		}

		// Kept for the next step's corner seeding.
		boundsCubePrev = boundsCube;
	}

	/// <summary>
	/// A sphere stores its world center and a radius scaled by lossyScale.x only (radius 2 at scale
	/// 3 gives 6). Null returns to the focus list, leaving three priority-0 dying points at the
	/// sphere's center and opposite corners. It also seeds the first easer pair on those corners,
	/// so the frame eases back from the sphere instead of jumping.
	/// </summary>
	public void SetSoloTarget(SphereCollider sphere)
	{
		if (sphere != null) {
			soloTarget.position = sphere.transform.TransformPoint(sphere.center);
			soloTarget.radius = sphere.radius * sphere.transform.lossyScale.x;
			cameraMode = CameraModes.soloPoint;
		} else {
			cameraMode = CameraModes.focusList;
			AddDyingPoint(soloTarget.position, 0);
			AddDyingPoint(soloTarget.position - Vector3.one * soloTarget.radius, 0);
			AddDyingPoint(soloTarget.position + Vector3.one * soloTarget.radius, 0);

			boundsEases[0].current = soloTarget.position - Vector3.one * soloTarget.radius;
			boundsEases[1].current = soloTarget.position + Vector3.one * soloTarget.radius;
		}
	}

	public void ApplyScreenShake(float amount) {
		// Replaces, rather than adds to, any shake already running.
		screenShakeAmount = amount;
	}

	public void SetTargetOffset(Vector3 _extraOffset) {
		targetExtraOffset = _extraOffset;
	}

	public void AddFocusItem (BallPerson focusOnThisSucker, int priority = 0) {
		// Tracks the person's rigidbody object, not the BallPerson's own object.
		AddFocusItem(focusOnThisSucker.rb.gameObject, priority);
	}

	public void AddFocusItem (GameObject focusOnThisSucker, int priority = 0) {
		// Does nothing when the object is already at this priority. Otherwise it is removed from
		// any other priority without a dying point, so each object sits in at most one list.
		if (focusList[priority].Contains(focusOnThisSucker)) return;
		RemoveFocusItem(focusOnThisSucker, false);
		focusList[priority].Add(focusOnThisSucker);
	}

	public void StampIntoLayer (int layer) {
	}

	#region Dying Points Support

	const int DYING_POINT_STORE_COUNT = 200;

	/// <summary>
	/// Pooled marker that keeps a released position in the frame while it slides toward the focal
	/// point and expires.
	/// </summary>
	class DyingPoints {
		public float deathSpeed;
		public float percentageOfDeath;
		public Vector3 position;
		public bool done;
		public Transform transform;

		public DyingPoints () {}

		/// <summary>
		/// Takes a snapshot of the transform's position; later steps move position toward the focal
		/// point, not with the transform.
		/// </summary>
		public void SetTarget(Transform _transform, float _deathSpeed) {
			deathSpeed = _deathSpeed;
			transform = _transform;
			position = transform.position;
			percentageOfDeath = 0;
			done = false;
		}

		public void SetTarget(Vector3 _position, float _deathSpeed) {
			deathSpeed = _deathSpeed;
			transform = null;
			position = _position;
			percentageOfDeath = 0;
			done = false;
		}

		/// <summary>
		/// Progress grows by deltaTime × deathSpeed and the point is done at .9, which takes 9
		/// seconds at speed .1. Each call lerps by the growing percentage, so the point starts
		/// slowly and speeds up toward the target.
		/// </summary>
		internal void Update(Vector3 _position) {
			percentageOfDeath += Time.deltaTime * deathSpeed;
			if (percentageOfDeath >= .90f) {
				done = true;
				percentageOfDeath = 1;
			}

			position = Vector3.Lerp(position, _position, percentageOfDeath);
		}
	}
	List<DyingPoints> inactiveDyingPoints;
	List<DyingPoints>[] dyingPoints;

	/// <summary>
	/// deathSpeed is .1, .2 or .3 for priority 0, 1 or 2, so lower indices linger longest. An
	/// existing point for the same transform is moved to the new priority and restarted instead of
	/// duplicated. Otherwise the last pooled point is taken, which needs the pool to hold one.
	/// </summary>
	DyingPoints AddDyingPoint (GameObject focusOnThisSucker, int priortity) {
		DyingPoints newPoint = null;
		float deathSpeed = .3f - (2 - priortity) * .1f;

		for (int j = 0; j < dyingPoints.Length; j++) {
			for (int i = 0; i < dyingPoints[j].Count; i++) {
				newPoint = dyingPoints[j][i];
				if (newPoint.transform == focusOnThisSucker.transform) {
					if (priortity != j) {
						dyingPoints[j].Remove(newPoint);
						dyingPoints[priortity].Add(newPoint);
					}
					
					newPoint.SetTarget(focusOnThisSucker.transform, deathSpeed);
					
					return newPoint;
				}
			}
		}
	
		// Taking from the end means RemoveAt shifts nothing.
		newPoint = inactiveDyingPoints[inactiveDyingPoints.Count-1];
		inactiveDyingPoints.RemoveAt(inactiveDyingPoints.Count-1);
		dyingPoints[priortity].Add(newPoint);
		
		newPoint.SetTarget(focusOnThisSucker.transform, deathSpeed);
		
		return newPoint;
	}

	/// <summary>
	/// Unlike the GameObject overload, this never looks for an existing point, so repeated calls
	/// add separate points.
	/// </summary>
	DyingPoints AddDyingPoint (Vector3 focusOnThisSucker, int priortity) {
		DyingPoints newPoint = null;
		float deathSpeed = .3f - (2 - priortity) * .1f;

		newPoint = inactiveDyingPoints[inactiveDyingPoints.Count-1];
		inactiveDyingPoints.RemoveAt(inactiveDyingPoints.Count-1);
		dyingPoints[priortity].Add(newPoint);
		
		newPoint.SetTarget(focusOnThisSucker, deathSpeed);
		
		return newPoint;
	}

	/// <summary>
	/// Returns every active point to the pool and drops its transform reference; the backward loop
	/// keeps RemoveAt from skipping entries.
	/// </summary>
	public void ClearDyingPoints() {
		for (int j = 0; j < dyingPoints.Length; j++) {
			for (int i = dyingPoints[j].Count-1; i >= 0; i--) {
				dyingPoints[j][i].transform = null;
				inactiveDyingPoints.Add(dyingPoints[j][i]);
				dyingPoints[j].RemoveAt(i);
			}
		}
	}
	#endregion

	/// <summary>
	/// currentDistance is the eased camera distance; timeSinceDistanceExpanded counts seconds since
	/// it last grew.
	/// </summary>
	float currentDistance = 0, timeSinceDistanceExpanded;
    Vector3 lastMovePosition;
	Vector3 distanceFromLastMoveToBoundsSphere;
    /// <summary>
    /// Radius recorded at the last zoom change; it widens or narrows the follow dead zone in
    /// DeltaInputUpdate.
    /// </summary>
    float boundsSphereRadiusLastUsedInZoom = 0;


    #region Vacuum of Ze Heavens

    /// <summary>
    /// Removes the object from every priority. When addToDyingList is true, each level it was found
    /// in gets a dying point at that level, so the frame lets go gradually.
    /// </summary>
    public void RemoveFocusItem (GameObject focusOnThisSucker, bool addToDyingList = true) {
        for (int i = 0; i < PRIORITY_COUNT; i++) {
            if (focusList[i].Remove(focusOnThisSucker)) {
                if (addToDyingList) {
                    AddDyingPoint(focusOnThisSucker, i);
                }
                continue;
            }
        }
    }

    /// <summary>
    /// Clears without leaving dying points, so tracked objects drop out of the framing at once.
    /// </summary>
    public void RemoveAllFocusItems() {
		for (int i = 0; i < PRIORITY_COUNT; i++) {
			focusList[i].Clear();
		}
	}
	#endregion

	#region Priority Supporting Enums
	public enum CameraModes { focusList, soloPoint }; // The camera can have different modes, ball is following a green or a hole camera so focus on them
	#endregion
}
