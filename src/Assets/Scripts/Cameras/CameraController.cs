/*
 * Keeps a follow camera framing a set of objects on the ground plane, or a single override object
 * or point. Each step it builds a rectangle around the player and the registered focus objects,
 * eases toward that rectangle's centre and zooms out so the rectangle fits. The final position is
 * the sum of four parts: the smoothed centre, a zoom-scaled base offset, a smoothed extra offset
 * and a decaying random shake. FixedUpdate drives the step, and Update also drives it with
 * unscaled time whenever the time scale is not 1. Other code reaches it through the static
 * instance to change the focus list, the extra offset and the shake.
 */
using System.Collections.Generic;
using InControl;
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public GameObject player;
	private Vector3 offset;
	private Vector3 currentOffset;
	private Vector3 offsetWithZoom;
	private Vector3 extraOffset;
	private Vector3 centerOfFocusList;
	private Vector3 cameraRotation;
	private float rotateY;

	[HideInInspector]
	public float zoom;

	[HideInInspector]
	public float extraZoom;

	private float screenShakeAmount;

	private Vector3 screenShakeAddon;

	private List<GameObject> focusList = new List<GameObject>();

	public float targetZoom;

	public Vector3 targetExtraOffset;

	private Vector3 tempPosition;

	public Rect bounds;

	public Camera camera;

	public GameObject superFocusObject;

	public Vector3 superFocusVector;

	private float weightTowardsPlayer1;

	public static CameraController instance;

	private void Awake()
	{
		instance = this;
		extraOffset = default(Vector3);
		centerOfFocusList = default(Vector3);
		focusList.Clear();
		bounds = default(Rect);
		offset = base.transform.position - player.transform.position;
		offset.z = 0f;
		offsetWithZoom = offset;
		zoom = (targetZoom = 1f);
		cameraRotation = base.gameObject.transform.localEulerAngles;
		// The pitch is fixed at 25.69 degrees, and every later rotation write reuses this vector.
		cameraRotation.x = 25.69f;
		rotateY = 0f;
		extraZoom = 0.25f;
		superFocusObject = null;
	}

	private void Start()
	{
		offset = base.transform.position - player.transform.position;
		offset.x = 0f;
		// The derived offset is replaced by a fixed height and distance scaled by 1.1 * 0.8 =
		// 0.88, giving (0, 64.856, -133.144).
		offset.y = 73.7f;
		offset.z = -151.3f;
		offset *= 1.1f;
		offset *= 0.8f;
		offsetWithZoom = offset;
		zoom = (targetZoom = 1f);
		cameraRotation = base.gameObject.transform.localEulerAngles;
		cameraRotation.x = 25.69f;
		rotateY = 0f;
		screenShakeAmount = 0f;
		extraZoom = 0.1f;
		camera = GetComponent<Camera>();
	}

	public void Reset()
	{
		// Reset scales only by 1.1, giving (0, 81.07, -166.43), and snaps straight to P1 instead
		// of easing there.
		offset = base.transform.position - player.transform.position;
		offset.x = 0f;
		offset.y = 73.7f;
		offset.z = -151.3f;
		offset *= 1.1f;
		offsetWithZoom = offset;
		cameraRotation = base.gameObject.transform.localEulerAngles;
		cameraRotation.x = 25.69f;
		rotateY = 0f;
		screenShakeAmount = 0f;
		extraZoom = 0.5f;
		camera = GetComponent<Camera>();
		if (WhiteBallController.P1 != null)
		{
			currentOffset = WhiteBallController.P1.ballPerson.rb.transform.position;
			base.transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
		}
	}

	private void Update()
	{
		// Unscaled time keeps the camera easing at real speed while the game is slowed or paused.
		if (Time.timeScale != 1f)
		{
			DeltaInputUpdate(Time.unscaledDeltaTime);
		}
	}

	private void FixedUpdate()
	{
		DeltaInputUpdate(Time.fixedDeltaTime);
	}

	private void DeltaInputUpdate(float dt)
	{
		if (superFocusObject == null && superFocusVector == Vector3.zero)
		{
			// The Rect's y axis holds world z. Seeding it at the player's position keeps the
			// player inside the box.
			bounds.xMin = (bounds.xMax = player.transform.position.x);
			bounds.yMin = (bounds.yMax = player.transform.position.z);
			centerOfFocusList = Vector3.zero;
			for (int i = 0; i < focusList.Count; i++)
			{
				tempPosition = focusList[i].transform.position;
				if (bounds.xMin > tempPosition.x)
				{
					bounds.xMin = tempPosition.x;
				}
				else if (bounds.xMax < tempPosition.x)
				{
					bounds.xMax = tempPosition.x;
				}
				if (bounds.yMin > tempPosition.z)
				{
					bounds.yMin = tempPosition.z;
				}
				else if (bounds.yMax < tempPosition.z)
				{
					bounds.yMax = tempPosition.z;
				}
			}
		}
		else if (superFocusObject != null)
		{
			bounds.xMin = (bounds.xMax = superFocusObject.transform.position.x);
			bounds.yMin = (bounds.yMax = superFocusObject.transform.position.z);
			targetExtraOffset = Vector3.zero;
		}
		else
		{
			bounds.xMin = (bounds.xMax = superFocusVector.x);
			bounds.yMin = (bounds.yMax = superFocusVector.z);
		}
		centerOfFocusList.x = bounds.center.x;
		centerOfFocusList.z = bounds.center.y;
		extraOffset = Vector3.Lerp(extraOffset, targetExtraOffset, 0.2f);
		// The zoom target is the largest of width/50, depth/62 and 1. For example, a spread 100
		// wide and 31 deep gives max(2, 0.5, 1) = 2.
		targetZoom = Mathf.Max(bounds.width / 50f, Mathf.Max(bounds.height / 62f, 1f));
		// Zooming in eases at rate 1.5, while zooming out is faster at 2.85.
		if (zoom > targetZoom)
		{
			zoom = Mathf.Lerp(zoom, targetZoom, dt * 1.5f);
		}
		else
		{
			zoom = Mathf.Lerp(zoom, targetZoom, dt * 2.85f);
		}
		// While Action4 is held, the camera jumps straight to the 2.2 maximum.
		if (InputManager.ActiveDevice.Action4)
		{
			targetZoom = 2.2f;
			zoom = targetZoom;
		}
		// Above zoom 2, the weight decays toward 0. The centre then drifts toward the player
		// position scaled by that weight, which tends toward the world origin, at a fixed 0.075
		// per step.
		if (zoom > 2f)
		{
			if (zoom > 2.2f)
			{
				zoom = 2.2f;
			}
			weightTowardsPlayer1 = Mathf.Lerp(weightTowardsPlayer1, 0f, dt * 4.5f);
			currentOffset = Vector3.Lerp(currentOffset, Vector3.Lerp(Vector3.zero, player.transform.position, weightTowardsPlayer1), 0.075f);
		}
		else
		{
			// Below zoom 2, the weight tends toward 0.2, pulling the focus centre's x about 20% of
			// the way toward the player.
			weightTowardsPlayer1 = Mathf.Lerp(weightTowardsPlayer1, 0.2f, dt * 4.5f);
			centerOfFocusList.x = Mathf.Lerp(centerOfFocusList.x, player.transform.position.x, weightTowardsPlayer1);
			currentOffset = Vector3.Lerp(currentOffset, centerOfFocusList, dt * 1.04f);
		}
		offsetWithZoom = offset;
		// The height and distance scale with zoom, but x is restored unscaled. extraZoom starts
		// below 1 and eases up, so the camera pulls out at the start.
		offsetWithZoom *= zoom * extraZoom;
		offsetWithZoom.x = offset.x;
		extraZoom = Mathf.Lerp(extraZoom, 1f, dt * 0.33f);
		if (screenShakeAmount > 0.01f)
		{
			// Shake shrinks by a fraction of 3*dt each step and is cleared to zero once it falls
			// below 0.01.
			screenShakeAmount -= screenShakeAmount * dt * 3f;
			if (screenShakeAmount > 0.01f)
			{
				screenShakeAddon.x = Random.Range(0f - screenShakeAmount, screenShakeAmount);
				screenShakeAddon.y = Random.Range(0f - screenShakeAmount, screenShakeAmount);
				screenShakeAddon.z = Random.Range(0f - screenShakeAmount, screenShakeAmount);
			}
			else
			{
				screenShakeAddon = Vector3.zero;
				screenShakeAmount = 0f;
			}
		}
		base.transform.position = currentOffset + offsetWithZoom + extraOffset + screenShakeAddon;
		if (WhiteBallController.P1 != null)
		{
			// Yaw follows P1's x times 0.025, with the easing rate capped at 0.05.
			rotateY += (WhiteBallController.P1.ballPerson.rb.transform.position.x * 0.025f - rotateY) * Mathf.Min(0.05f, dt);
			cameraRotation.y = rotateY;
			base.transform.localEulerAngles = cameraRotation;
		}
	}

	public void ApplyScreenShake(float amount)
	{
		// A new shake replaces the remaining amount rather than adding to it.
		screenShakeAmount = amount;
	}

	public void SetTargetOffset(Vector3 _extraOffset)
	{
		targetExtraOffset = _extraOffset;
	}

	public void AddFocusItem(BallPerson focusOnThisSucker)
	{
		AddFocusItem(focusOnThisSucker.rb.gameObject);
	}

	public void AddFocusItem(GameObject focusOnThisSucker)
	{
		// The check keeps duplicates out, so each object counts once in the bounds.
		if (!focusList.Contains(focusOnThisSucker))
		{
			focusList.Add(focusOnThisSucker);
		}
	}
	public void RemoveFocusItem(GameObject focusOnThisSucker)
	{
		// Removing an object that is not in the list does nothing.
		focusList.Remove(focusOnThisSucker);
	}

	public void RemoveAllFocusItems()
	{
		focusList.Clear();
	}
}
