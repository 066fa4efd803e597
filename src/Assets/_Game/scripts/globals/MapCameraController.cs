/*
 * Runs an orthographic follow camera. Each physics step it measures the target's distance from a
 * pin point, maps it through a sine curve against the view's half-extents, and offsets the camera
 * from the target by that share. Position is then lerped toward the result and orthographic size
 * toward targetCameraSize. SetNewTarget, SetNewPin and SetPinToDefault change what FixedUpdate
 * reads on its next step.
 */
using UnityEngine;

public class MapCameraController : MonoBehaviour
{
	public GameObject player;
	public GameObject currentTarget;

	Vector3 currentPin;
	Camera cam;
	// The speed at which the camera moves to a new target
	public float cameraEaseSpeed;

// PRIVATE VARS - DO NOT ASSIGN
	Vector3 distance;
	Vector3 percentagesOfPin;
	Vector3 defaultPin;
	Vector3 percentagesOfTarget;
	Vector3 targetPosition;
	float camDistance = 70f;
	[HideInInspector]
	public float targetCameraSize;
	Vector3 extentsVector;
	public bool jumpToPlayerAtStart;

	// -------------------------------------------------------------------------------------------
	void Start()
	{
		// Default pin of bottom left, centered. Player always follows inside this pin
		defaultPin = Vector3.zero;
		defaultPin.y = 4f;

		currentPin = defaultPin;
		percentagesOfPin = Vector3.zero;
		percentagesOfTarget = Vector3.zero;
		cam = GetComponent<Camera>();

		extentsVector = Vector3.zero;
		extentsVector.y = cam.orthographicSize;
		// Half-width in world units, derived from the aspect ratio. For example, size 10 on a
		// 1920x1080 screen gives about 17.78.
		extentsVector.x = (cam.orthographicSize * Screen.width)/ Screen.height;
		currentTarget = player;

		if (jumpToPlayerAtStart)
			transform.position = player.transform.position + Vector3.back * camDistance;

		targetCameraSize = cam.orthographicSize;
	}



	public void JumpToPosition(Vector3 pos)
	{
		transform.position = pos + Vector3.back * camDistance;
	}

	void FixedUpdate()
	{

		distance = (currentTarget.transform.position - currentPin);

		// Establish how far we are relative to the pin
		percentagesOfPin.x = Mathf.Sin(Mathf.Clamp(distance.x / extentsVector.x, -1f, 1f) * (Mathf.PI * 0.5f)) * 0.5f;
		percentagesOfPin.y = Mathf.Sin(Mathf.Clamp(distance.y / extentsVector.y, -1f, 1f) * (Mathf.PI * 0.5f)) * 0.5f;

		// Use this to determine where the camera should go
		targetPosition = currentTarget.transform.position - Vector3.Scale(extentsVector, percentagesOfPin);
		targetPosition.z = -camDistance;
		// After the pin-based offset, fixed depth and constant X and Y shifts are applied.
		targetPosition.y += -50.0f;
		targetPosition.x += 20;
		// cameraEaseSpeed is a fraction of the remaining gap closed each physics step. For
		// example, 0.1 closes 10% per step, while 1 snaps to the target.
		transform.position = Vector3.Lerp(transform.position, targetPosition, cameraEaseSpeed);
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the size eases at a
		// rate tied to physics steps.
		cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetCameraSize, Time.deltaTime);
	}

	// -------------------------------------------------------------------------------------------
	public void SetNewTarget(GameObject newTarget)
	{
		// Passing null returns the camera to following the player.
		if (newTarget == null)
			currentTarget = player;
		else
			currentTarget = newTarget;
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
