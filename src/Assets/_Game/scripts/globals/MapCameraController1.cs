/*
 * Runs a perspective map camera, reachable through the static Instance. Each LateUpdate builds a
 * target from currentTarget plus zoomLevel-scaled extents, a public extra offset and an eased
 * point-of-interest offset, then optionally clamps X and Z. A start and stop distance decide
 * whether to follow, and a speed shaped by distance drives the move. holdTracking freezes movement
 * and eases only the field of view. ZoomIn, ZoomInExtra and ZoomOut set the eased field of view,
 * and zooming also suppresses the point-of-interest offset.
 */
using UnityEngine;

public class MapCameraController1 : MonoBehaviour
{
	public GameObject player;
	public GameObject currentTarget;
	public GameObject pointOfInterest;

	public GameObject tempTarget;

	Vector3 currentPin;
	internal Camera cam;
	// The speed at which the camera moves to a new target
	public float cameraEaseSpeed;

	float targetFieldOfView;
	float targetFieldOfViewEased;
	float currentCameraEaseSpeed;
	bool zooming;
	bool _instantLock;
	bool disablePointsOfInterest;

	Vector3 additionalOffset = Vector3.zero;
	public Vector3 additionalOffset2 = Vector3.zero;
	Vector3 instantLockOffset = Vector3.zero;
	Vector3 additionalOffsetPointOfInterest = Vector3.zero;

	/// <summary>
	/// Assigned in Awake and cleared in OnDestroy; LevelMarker reaches the camera through it.
	/// </summary>
	public static MapCameraController1 Instance = null;

	public float defaultPointOfInterestDistanceMultiplier = 0.6f;

	float pointOfInterestDistanceMultiplier = 0.6f;

	public float defaultPointOfInterestBreakOutDistance = 25f;

	/// <summary>
	/// Starts at 15 but is replaced in Start by the default, and later by SetFocalPointTarget.
	/// </summary>
	float pointOfInterestBreakOutDistance = 15f;


	// PRIVATE VARS - DO NOT ASSIGN
	Vector3 distance;
	Vector3 percentagesOfPin;
	Vector3 defaultPin;
	Vector3 percentagesOfTarget;
	Vector3 targetPosition;
	Vector3 distanceToPointOfInterest;
	float camDistance = 70f;
	public float defaultFieldOfView = 15.5f;
	public float zoomedFieldOfView = 9f;
	/// <summary>
	/// Counts down only while the point-of-interest branch is skipped, at most 0.05 per frame. So
	/// at least 55 frames pass before a point of interest can take effect, even after long frames.
	/// </summary>
	float waitForPointOfInterestToActivate = 2.75f;
	public float distanceBeforeZoomActive = 12f;

	float distanceMultiplier = 1f;
	float cameraLerpMultiplier = 1f;

	public float targetCameraSize;

	public Vector3 extentsVector;
	public float cameraTrackActivationDistance = 5f;
	public float cameraTrackMinDistance = 0.1f;
	public bool jumpToPlayerAtStart;

	public float zoomLevel;
	internal bool instantLock
	{
		get
		{
			return _instantLock;
		}
		// The setter records the current gap between the camera and its computed target, so
		// locking does not make the camera jump. LateUpdate then shrinks that gap at 1 unit per
		// second. currentTarget must be set first.
		set
		{
			_instantLock = value;
			instantLockOffset = transform.position - (extentsVector * zoomLevel + currentTarget.transform.position + additionalOffset2 + additionalOffsetPointOfInterest);
		}
	}

	WorldWhiteBallController3D playerController;

	public bool holdTracking;
	public Vector3 maxPosition;
	public Vector3 minPosition;
	public Vector3 maxPointOfInterestTravel;
	/// <summary>
	/// Records whether the camera is currently following, so that it starts and stops moving at
	/// different distances.
	/// </summary>
	bool tracking = true;
	internal bool applyBounds;



	// -------------------------------------------------------------------------------------------
	void Awake()
	{
		Instance = this;

		cam = GetComponent<Camera>();

		// Base offset from the target, multiplied by zoomLevel to place the camera.
		extentsVector = new Vector3(0f, 24.53f, -37f);

		// The player object must carry WorldWhiteBallController3D; JumpToPlayer reads its
		// recommendedZoomLevel.
		playerController = player.GetComponent<WorldWhiteBallController3D>();
	}

	// -------------------------------------------------------------------------------------------
	void OnDestroy()
	{
		Instance = null;
	}

	// -------------------------------------------------------------------------------------------
	void Start()
	{
		pointOfInterestDistanceMultiplier = defaultPointOfInterestDistanceMultiplier;
		pointOfInterestBreakOutDistance   = defaultPointOfInterestBreakOutDistance;
		

		// The colour correction effect is turned off unless the save is in hard mode.
		if (GameController.Instance.saveData.hardMode == false)
		{
			UnityStandardAssets.ImageEffects.ColorCorrectionCurves comp = GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>();
			if (comp) comp.enabled = false;
		}

		targetFieldOfViewEased = defaultFieldOfView;

		if (tempTarget != null)
		{
			// A temporary target starts the camera offset by the gap between that object and the
			// player.
			additionalOffset = tempTarget.transform.position - player.transform.position;

			targetPosition = extentsVector + player.transform.position + additionalOffset;

			transform.position = targetPosition;
		}

		if (GameController.Instance.PreviousScene == GameController.SceneTypes.Scene)
		{
			// Arriving from a Scene starts narrow; LateUpdate then widens the view toward the
			// eased target at 20 degrees per second.
			cam.fieldOfView = 6f;
		}

			GameController.Instance.CurrentScene = GameController.SceneTypes.Map;


			
				SetNewTarget(null);
	}

	// -------------------------------------------------------------------------------------------
	public void JumpToPosition(Vector3 pos)
	{
		transform.position = pos + Vector3.back * camDistance;
	}

	// -------------------------------------------------------------------------------------------
	public void JumpToPlayer(float extraYOffset = 7.5f, float newFOV = 15.5f)
	{
		// Snaps the field of view, zoom and position with no easing, and sets the targets to match
		// so LateUpdate does not pull them back.
		cam.fieldOfView = newFOV;
		targetFieldOfView = targetFieldOfViewEased = newFOV;
		zoomLevel = playerController.recommendedZoomLevel;

		transform.position = targetPosition = (extentsVector * zoomLevel) + player.transform.position + (Vector3.up * extraYOffset);
	}

	// -------------------------------------------------------------------------------------------
	public void DisablePointsOfInterest(bool val = true)
	{
		disablePointsOfInterest = val;
	}

	// -------------------------------------------------------------------------------------------
	void LateUpdate()
	{
		if (holdTracking == true)
		{
			// While held, position is left alone and only the field of view moves toward 15.5. The
			// ease speed is reset so that following resumes slowly.
			cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, 15.5f, Time.deltaTime * 30f);
			currentCameraEaseSpeed = 0.01f;
			return;
		}



		targetFieldOfView = 15.5f;


		if (!zooming && !disablePointsOfInterest && pointOfInterest != null && waitForPointOfInterestToActivate <= 0f)
		{
			distanceToPointOfInterest = pointOfInterest.transform.position - currentTarget.transform.position;
			// Height is dropped, so only ground-plane distance counts toward the breakout test and
			// the offset.
			distanceToPointOfInterest.y = 0f;

			if (distanceToPointOfInterest.sqrMagnitude <= pointOfInterestBreakOutDistance * pointOfInterestBreakOutDistance)
			{
				distanceToPointOfInterest *= pointOfInterestDistanceMultiplier;

				// Clamping one axis divides the other by the same ratio so the direction is kept.
				// For example, with maxTravel.x 4, (8,0,6) gives a ratio of 2, which becomes
				// (4,0,3).
				if (Mathf.Abs(distanceToPointOfInterest.x) > maxPointOfInterestTravel.x)
				{
					float percentage = Mathf.Abs(distanceToPointOfInterest.x) / maxPointOfInterestTravel.x;

					distanceToPointOfInterest.x = maxPointOfInterestTravel.x * Mathf.Sign(distanceToPointOfInterest.x);

					distanceToPointOfInterest.z /= percentage;
				}


				if (Mathf.Abs(distanceToPointOfInterest.z) > maxPointOfInterestTravel.z)
				{
					float percentage = Mathf.Abs(distanceToPointOfInterest.z) / maxPointOfInterestTravel.z;

					distanceToPointOfInterest.z = maxPointOfInterestTravel.z * Mathf.Sign(distanceToPointOfInterest.z);

					distanceToPointOfInterest.x /= percentage;
				}

				// The offset moves toward the point of interest at 10 units per second and returns
				// to zero at twice that rate.
				additionalOffsetPointOfInterest = Vector3.MoveTowards(additionalOffsetPointOfInterest, distanceToPointOfInterest, 10f * Time.deltaTime);
			}
			else
			{
				additionalOffsetPointOfInterest = Vector3.MoveTowards(additionalOffsetPointOfInterest, Vector3.zero, 20f * Time.deltaTime);	
			}
		}
		else
		{
			waitForPointOfInterestToActivate -= Mathf.Min(Time.deltaTime, 0.05f);
			// The countdown keeps running below zero here while zooming or when no point of
			// interest is set.
			additionalOffsetPointOfInterest = Vector3.MoveTowards(additionalOffsetPointOfInterest, Vector3.zero, 20f * Time.deltaTime);
		}

		targetPosition = (extentsVector * zoomLevel) + currentTarget.transform.position + additionalOffset2 + additionalOffsetPointOfInterest;

		// Only X and Z are bounded; height is never clamped.
		if (applyBounds)
		{
			if (targetPosition.x > maxPosition.x)
			{
				targetPosition.x = maxPosition.x;
			}
			else if (targetPosition.x < minPosition.x)
			{
				targetPosition.x = minPosition.x;
			}

			if (targetPosition.z > maxPosition.z)
			{
				targetPosition.z = maxPosition.z;
			}
			else if (targetPosition.z < minPosition.z)
			{
				targetPosition.z = minPosition.z;
			}
		}

		distance = transform.position - targetPosition;

		// Once following, the camera keeps moving while the squared distance exceeds
		// cameraTrackMinDistance itself. When idle, it restarts only beyond
		// cameraTrackActivationDistance, which is squared. With defaults, it starts past 5 units
		// and stops within about 0.32 units. instantLock forces following.
		if (instantLock || (tracking && distance.sqrMagnitude > cameraTrackMinDistance ||
		                    !tracking && distance.sqrMagnitude > cameraTrackActivationDistance * cameraTrackActivationDistance))
		{
			tracking = true;
			float distance_magnitude = distance.magnitude;

			float slowStart = 5f;
			float slowRadius = 12f;
			float easeMultiplier = 0.75f;
			float startEaseSpeed = 10f;

			// Between 2.5 and 5 units, the input becomes sin((d/5 - 0.5)π)·5, so 5 stays at 5 and
			// 3.75 becomes about 3.54. Below 2.5 it is zero, so the speed decays to zero and
			// movement stops.
			if (distance_magnitude < slowStart)
			{
				//ease out
				if (distance_magnitude > slowStart * 0.5f)
				{
					distance_magnitude /= slowStart;

					distance_magnitude -= 0.5f;

					distance_magnitude = Mathf.Sin(distance_magnitude * Mathf.PI);
					distance_magnitude *= slowStart;
				}
				else
				{
					distance_magnitude = 0f;
				}
			}
			else
				if (distance_magnitude > slowRadius)
			{
				//ease in

				startEaseSpeed += distance_magnitude - slowRadius;
				// Past 12 units the multiplier grows with the excess. For example, d = 20 gives
				// 0.75 + 8 = 8.75, so far targets are caught up quickly.
				easeMultiplier += distance_magnitude - slowRadius;
			}

			distance_magnitude *= distanceMultiplier;


			// The speed itself changes at no more than 30 units per second, so acceleration stays
			// smooth even when the goal jumps.
			currentCameraEaseSpeed = Mathf.MoveTowards(currentCameraEaseSpeed,
				distance_magnitude * easeMultiplier,
				Time.deltaTime * 30f);

			if (instantLock)
			{
				// Under instantLock the camera follows the target exactly, apart from the recorded
				// gap shrinking toward zero.
				transform.position = targetPosition + instantLockOffset;
				instantLockOffset = Vector3.MoveTowards(instantLockOffset, Vector3.zero, 1f * Time.deltaTime);
			}
			else
			{
				if (currentCameraEaseSpeed > 0.01f)
				{
					transform.position = Vector3.MoveTowards(transform.position,
						targetPosition,
						currentCameraEaseSpeed * Time.deltaTime);
				}
			}
		}
		else
		{
			currentCameraEaseSpeed = 0.01f;
			tracking = false;
		}


		cam.fieldOfView = Mathf.MoveTowards(cam.fieldOfView, targetFieldOfViewEased , Time.deltaTime *20);



		// This takes effect on the next frame and is never below 2. At the default field of view
		// it is 2, and at 9 against a default of 15.5 it is 1 + 6.5 = 7.5.
		distanceMultiplier = 1f + Mathf.Max(1f, (defaultFieldOfView - cam.fieldOfView));
	}

	// -------------------------------------------------------------------------------------------
	public void ZoomIn()
	{
		targetFieldOfViewEased = zoomedFieldOfView;
		currentCameraEaseSpeed = 100f;
		zooming = true;
	}

	// -------------------------------------------------------------------------------------------
	public void ZoomInExtra()
	{
		// Zooms past the normal zoom; for example, 9 becomes 7.2.
		targetFieldOfViewEased = zoomedFieldOfView * 0.8f;
		currentCameraEaseSpeed = 100f;
		zooming = true;
	}

	// -------------------------------------------------------------------------------------------
	public void ZoomOut()
	{
		targetFieldOfViewEased = defaultFieldOfView;
		// Clearing zooming lets the point-of-interest offset apply again on the next frame,
		// provided its countdown has run out.
		zooming = false;	
	}

	// -------------------------------------------------------------------------------------------
	void FixedUpdate()
	{

	}

	// -------------------------------------------------------------------------------------------
	public void SetNewTarget(GameObject newTarget)
	{
		if (newTarget == null)
			currentTarget = player;
		else
			currentTarget = newTarget;
	}

	// -------------------------------------------------------------------------------------------
	public void SetFocalPointTarget(GameObject newTarget, float _maxDistance = -1f, float _pointOfInterestDistanceMultiplier = -1f)
	{
		// -1 means "use the default". So SetFocalPointTarget(obj) restores the default breakout
		// distance and multiplier, and a null object clears the point of interest.
		if (_pointOfInterestDistanceMultiplier == -1f)
		{
			_pointOfInterestDistanceMultiplier = defaultPointOfInterestDistanceMultiplier;
		}

		pointOfInterestDistanceMultiplier = _pointOfInterestDistanceMultiplier;

		if (_maxDistance == -1f)
		{
			
			_maxDistance = defaultPointOfInterestBreakOutDistance;
		}

		pointOfInterestBreakOutDistance = _maxDistance;
		
		pointOfInterest = newTarget;
	}

	// -------------------------------------------------------------------------------------------
	public void SetPinToDefault()
	{
		currentPin = defaultPin;
	}

	// -------------------------------------------------------------------------------------------
	public void SetNewPin(Vector3 pin)
	{
		currentPin = pin;
	}
}
