/*
 * Turns keyboard and mouse state into the game's input queries, with the mouse used for aiming and
 * firing. Each physics step, FixedUpdate accumulates mouse motion while the primary button is
 * held, clamps it to maximumAimDistance and reduces it to a unit aim direction. Releasing that
 * button raises a hard-fire signal for one step, unless the secondary button was held. Update and
 * FixedUpdate copy the menu state from PoolPanicPlayerManager, and the inMenu setter locks or
 * frees the cursor while attached to a player. Menu navigation methods gate repeats through
 * per-button timestamps, and gamepad-only features return fixed values or do nothing.
 */
using System;
using UnityEngine;

public class PoolPanicInputMouse : PoolPanicInput
{
	public enum ButtonType
	{
		kOk,
		kCancel,
		kUp,
		kDown,
		kLeft,
		kRight
	}
	/// <summary>
	/// One slot per ButtonType, indexed by casting the enum value; a value of 0 means the button is
	/// treated as released.
	/// </summary>
	float[] lastPressTime = new float[Enum.GetNames(typeof(ButtonType)).Length];
	const float REPEAT_DELAY = 0.3f;

	public bool manualLockOn { get { return _manualLockOn; } set { _manualLockOn = value; } } bool _manualLockOn = false;
	public bool leftHandMode { get { return _leftHandMode; } set { _leftHandMode = value; } } bool _leftHandMode = false;

	/// <summary>
	/// Upper bound for the accumulated mouse offset; aim is that offset divided by this value.
	/// </summary>
	public float maximumAimDistance = 2.0f;
	/// <summary>
	/// Raw mouse deltas are divided by this before being added to the offset, so larger values aim
	/// more slowly.
	/// </summary>
	public float mouseAimSensitivity = 5f;

	public bool inFocusMode;

	Vector2 midMousePosition;
	Vector2 distanceToMid;
	internal Vector2 currentMousePosition;
	int mouseFireButtonIndex = 0;

	/// <summary>
	/// True for the single FixedUpdate step in which the primary button was released without the
	/// secondary button.
	/// </summary>
	bool fireReleased;
	bool mouseFireWasDown;
	bool mouseFireIsDown;
	bool mouseSoftFireIsDown;
	int mouseSoftFireButtonIndex = 1;

	bool fireJustClicked;

	Vector3 tv;
	Vector2 aim;
	Vector2 walk;

	bool _aimInverted = false;

	bool _inMenu;
	internal bool isAttachedToPlayer;

	KeyCode KKwalkLeft = KeyCode.A;
	KeyCode KKwalkUp = KeyCode.W;
	KeyCode KKwalkRight = KeyCode.D;
	KeyCode KKwalkDown = KeyCode.S;

	KeyCode KKwalkLeft2 = KeyCode.LeftArrow;
	KeyCode KKwalkUp2 = KeyCode.UpArrow;
	KeyCode KKwalkRight2 = KeyCode.RightArrow;
	KeyCode KKwalkDown2 = KeyCode.DownArrow;

	KeyCode KKCancel = KeyCode.Escape;
	KeyCode KKApply = KeyCode.Space;
	KeyCode KKJump = KeyCode.Space;
	KeyCode KKMenu = KeyCode.P;
	KeyCode KKLevelSelect = KeyCode.L;
	KeyCode KKLockOn = KeyCode.LeftShift;
	KeyCode KKCancelAim = KeyCode.C;

	public PoolPanicInputMouse()
	{
		midMousePosition = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
		currentMousePosition = Vector2.zero;
		aim = Vector2.zero;
		walk = Vector2.zero;
	}

	public bool aimInverted { get { return _aimInverted; } set { _aimInverted = value; } }

	bool inMenu
	{
		get { return _inMenu; }
		set
		{
			// Acts only on a change, so assigning the same value every frame does not keep
			// resetting the cursor.
			if (_inMenu != value)
			{
				_inMenu = value;
				if (isAttachedToPlayer)
				{
					if(_inMenu)
						Cursor.lockState = CursorLockMode.None;
					else
					{
						Cursor.lockState = CursorLockMode.Locked;
						PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.none);
					}
					Cursor.visible = _inMenu;
				}
			}
		}
	}

	public void Activate(int _playerIndex)
	{
		isAttachedToPlayer = true;
		// Forces the backing field to the opposite of the manager's state, so the next assignment
		// always counts as a change and applies cursor lock and visibility at once.
		_inMenu = !PoolPanicPlayerManager.Instance.inMenu;
		inMenu = PoolPanicPlayerManager.Instance.inMenu;

		// The setter only picks a cursor when leaving the menu, so the regular cursor is set here.
		if (inMenu)
		{
			Cursor.visible = true;
			PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);
		}
	}

	public void DeActivate()
	{
		isAttachedToPlayer = false;
		Cursor.visible = false;
	}

	public void Update()
	{
		inMenu = PoolPanicPlayerManager.Instance.inMenu;
	}

	public void FixedUpdate()
	{
		inMenu = PoolPanicPlayerManager.Instance.inMenu;

		if (inMenu)
		{
			// While a menu is open, fire state and aim are cleared so no press or direction
			// carries over into play.
			mouseFireWasDown = false;
			mouseFireIsDown = false;
			aim = Vector2.zero;
			currentMousePosition = Vector2.zero;
			return;
		}
		
		// Keeps last step's button state so the press and release edges below can be detected.
		mouseFireWasDown = mouseFireIsDown;
		mouseFireIsDown = Input.GetMouseButton(mouseFireButtonIndex);

		fireReleased = false;
			// On the press edge the offset restarts from zero, and fireJustClicked marks that the
			// first movement still has to be snapped.
			if(mouseFireIsDown && !mouseFireWasDown)
			{
				aim = Vector2.zero;
				currentMousePosition = Vector2.zero;
				midMousePosition.x = Input.GetAxis("Mouse X");
				midMousePosition.y = Input.GetAxis("Mouse Y");
				fireJustClicked = true;
			}else if(!mouseFireIsDown && mouseFireWasDown)
			{
				// mouseSoftFireIsDown still holds the value from the previous step here, because
				// it is read only at the end of this method.
				fireReleased = !mouseSoftFireIsDown;
			}

		if (mouseFireIsDown)
		{
			fireReleased = false;

			if (inFocusMode)
			{
				// Example: a focusSensitivity of 0.5 gives a multiplier of 2.0, so with
				// sensitivity 5 deltas are divided by 10 instead of 5.
				float focusMultiplier = 2.5f - PoolPanicPlayerManager.Instance.focusSensitivity;
				currentMousePosition.x += Input.GetAxis("Mouse X") / (mouseAimSensitivity * focusMultiplier);
				currentMousePosition.y += Input.GetAxis("Mouse Y") / (mouseAimSensitivity * focusMultiplier);
			}
			else
			{
				currentMousePosition.x += Input.GetAxis("Mouse X") / mouseAimSensitivity;
				currentMousePosition.y += Input.GetAxis("Mouse Y") / mouseAimSensitivity;
			}

			if (Input.GetKey(KKCancelAim))
				currentMousePosition = Vector2.zero;

			// The first real movement after a click jumps to half the maximum distance in that
			// direction. With a maximum of 2 that is length 1, so aim is 0.5 and already past the
			// dead zone.
			if (fireJustClicked && currentMousePosition.sqrMagnitude > 0.001f)
			{
				currentMousePosition.Normalize();
				currentMousePosition *= maximumAimDistance * 0.5f;
				fireJustClicked = false;
			}

			// Clamps the length. Example: an offset of (3,4) with a maximum of 2 has length 5 and
			// becomes (1.2,1.6).
			if(currentMousePosition.sqrMagnitude > (maximumAimDistance * maximumAimDistance))
			{
				currentMousePosition.Normalize();
				currentMousePosition *= maximumAimDistance;
			}

			aim = currentMousePosition / maximumAimDistance;

			// Below a quarter of the maximum distance aim is zero; otherwise it is normalized, so
			// only the direction is kept.
			if (aim.sqrMagnitude < 0.25f * 0.25f)
				aim = Vector2.zero;
			else
			{
				aim.Normalize();
			}
		}
		else if(!fireReleased)
		{
			// Skipped on the release step, so the last direction is still available alongside
			// GetFireHard; it clears on the following step.
			aim = Vector2.zero;
		}
		mouseSoftFireIsDown = Input.GetMouseButton(mouseSoftFireButtonIndex);
	}

	public Vector2 GetAim()
	{
		if (aimInverted)
		{
			return -aim;
		}
		return aim;
	}

	public bool GetAiming()
	{
		// Aim is either zero or unit length, so this is true whenever any direction is set.
		return aim.sqrMagnitude > 0.2f * 0.2f;
	}

	public float GetAimX()
	{
		if (aimInverted)
		{
			return -aim.x;
		}
		return aim.x;
	}

	public float GetAimY()
	{
		if (aimInverted)
		{
			return -aim.y;
		}
		return aim.y;
	}


	public bool GetBreaking()
	{
		return false;
	}

	public bool GetFireHard()
	{
		return fireReleased;
	}

	public bool GetFireSoft()
	{
		// Soft fire needs both buttons held at once.
		return mouseSoftFireIsDown && mouseFireIsDown;
	}

	public bool IsWalking()
	{
		return GetWalk().sqrMagnitude > 0.2f * 0.2f;
	}

	public Vector2 GetWalk()
	{
		walk.x = GetWalkX();
		walk.y = GetWalkY();

		return walk;
	}

	public float GetWalkX()
	{
		// Pressing both opposing keys cancels to 0, so the result is always -1, 0 or 1.
		return (GetRight()?1:0) + (GetLeft() ? -1 : 0);
	}

	public float GetWalkY()
	{
		return (GetUp() ? 1 : 0) + (GetDown() ? -1 : 0);
	}


	public bool GetJump()
	{
		return Input.GetKey(KKJump);
	}

	public bool GetLockOn()
	{
		return Input.GetKey(KKLockOn);
	}

	public bool GetLockOnCancel()
	{
		return Input.GetMouseButton(2);
	}

	public bool GetCheat1()
	{
		return false;
	}
	public bool GetCheat2()
	{
		return false;
	}

	public bool GetCheatWin()
	{
		return false;
	}
	public bool GetCheatLose()
	{
		return false;
	}

	public bool GetSelect()
	{
		return Input.GetKey(KKApply);
	}

	public bool GetCancel()
	{
		return Input.GetKey(KKCancel);
	}

	public bool GetThirdButton()
	{
		return Input.GetKey(KeyCode.LeftShift);
	}

	public bool GetMenu()
	{
		// In a menu P acts as the menu key; during play Escape does.
		if(inMenu)
			return Input.GetKey(KKMenu);
		else
			return Input.GetKey(KKCancel);
	}

	public bool GetUp()
	{
		return Input.GetKey(KKwalkUp) || Input.GetKey(KKwalkUp2);

	}
	public bool GetDown()
	{
		return Input.GetKey(KKwalkDown) || Input.GetKey(KKwalkDown2);

	}
	public bool GetLeft()
	{
		return Input.GetKey(KKwalkLeft) || Input.GetKey(KKwalkLeft2);

	}
	public bool GetRight()
	{
		return Input.GetKey(KKwalkRight) || Input.GetKey(KKwalkRight2);
	}

	private bool DoesTimeAllowPress(ButtonType bt)
	{
		// The stored time can lie in the future (see SetPressToCurrTime), which lengthens the
		// first wait.
		return (Time.time - lastPressTime[(int)bt]) >= REPEAT_DELAY;

	}
	private bool DoesTimeAllowPressNoRepeat(ButtonType bt)
	{
		// True only while the slot is reset, so a held key registers once per hold.
		return (lastPressTime[(int)bt]) < 0.1f;

	}
	private void SetPressToCurrTime(ButtonType bt)
	{
		// The first press stores a time 0.75 s ahead, so the first repeat comes later than the
		// rest. Example: a press at t=10 stores 10.75, repeats at 11.05, then again at 11.35 and
		// every 0.3 s after that.
		if (lastPressTime[(int)bt] < 0.1f)
			lastPressTime[(int)bt] = Time.time + 0.75f;
		else
			lastPressTime[(int)bt] = Time.time;
	}

	private void ResetPressTime(ButtonType bt)
	{
		lastPressTime[(int)bt] = 0f;
	}


	public bool GetOKButton(bool released = false)
	{
		// With released set, the method reports only the key-up frame; otherwise it reports once
		// per hold, and letting go resets the slot.
		bool held = Input.GetKey(KKApply);
		bool releasedx = Input.GetKeyUp(KKApply);

		if (released)
		{
			if ( releasedx)
			{
				ResetPressTime(ButtonType.kOk);
				return true;
			}
			return false;
		}

		if (!held)
			ResetPressTime(ButtonType.kOk);

		if (held)
		{
			if (DoesTimeAllowPressNoRepeat(ButtonType.kOk))
			{
				SetPressToCurrTime(ButtonType.kOk);
				return held;
			}
			return false;
		}

		return held;
	}

	public bool GetCancelButton(bool released = false)
	{
		bool held = Input.GetKey(KKCancel);
		bool releasedx = Input.GetKeyUp(KKCancel);
		if (released)
		{
			if (releasedx)
			{
				ResetPressTime(ButtonType.kCancel);
				return true;
			}
			return false;
		}


		if (!held)
			ResetPressTime(ButtonType.kCancel);

		if (held)
		{
			if (DoesTimeAllowPressNoRepeat(ButtonType.kCancel))
			{
				SetPressToCurrTime(ButtonType.kCancel);
				return held;
			}
			return false;
		}

		return held;
	}

	public bool GetMenuUp()
	{
		// GetWalkY is only ever -1, 0 or 1, so this threshold simply means an up key is held.
		bool heldDown = GetWalkY() > 0.2f;
		if (!heldDown)
			ResetPressTime(ButtonType.kUp);

		if (heldDown && DoesTimeAllowPress(ButtonType.kUp))
		{
			SetPressToCurrTime(ButtonType.kUp);
			return heldDown;
		}
		return false;
	}
	public bool GetMenuDown()
	{
		bool heldDown = GetWalkY() < -0.2f;
		if (!heldDown)
			ResetPressTime(ButtonType.kDown);

		if (heldDown && DoesTimeAllowPress(ButtonType.kDown))
		{
			SetPressToCurrTime(ButtonType.kDown);
			return heldDown;
		}
		return false;
	}
	public bool GetMenuLeft()
	{
		bool heldDown = GetWalkX() < -0.2f;
		if (!heldDown)
			ResetPressTime(ButtonType.kLeft);

		if (heldDown && DoesTimeAllowPress(ButtonType.kLeft))
		{
			SetPressToCurrTime(ButtonType.kLeft);
			return heldDown;
		}
		return false;

	}
	public bool GetMenuRight()
	{
		bool heldDown = GetWalkX() > 0.2f;
		if (!heldDown)
			ResetPressTime(ButtonType.kRight);

		if (heldDown && DoesTimeAllowPress(ButtonType.kRight))
		{
			SetPressToCurrTime(ButtonType.kRight);
			return heldDown;
		}
		return false;

	}

	public bool GetScreenShot()
	{
		return false;
	}

	public bool GetDebugLevelSelect()
	{
		return Input.GetKeyUp(KKLevelSelect);
	}

	public Vector2 GetLeftStick()
	{
		return Vector2.zero;
	}
	public Vector2 GetRightStick()
	{
		return Vector2.zero;
	}
	

	public bool AllowFocus()
	{
		return true;
	}
	public bool AllowFocusMultiplier()
	{
		return false;
	}

	public void Vibrate(float v1, float v2, float hold, float ease = 0.98f)
	{

	}

	public void VibrateSpecial(PPVibrateHD v)
	{

	}

	public void DisableVibrate(bool disable)
	{

	}

	public void ResetAim()
	{

	}
	public void StartAim()
	{

	}

	public PoolPanicInputButtonPromptData GetButtonSprite(PPButtonNames button)
	{
		PoolPanicInputButtonPromptData ret = new PoolPanicInputButtonPromptData();

		switch (button)
		{
			// The OK prompt uses its own image; every other button uses a generic image with the
			// text "A" drawn over it.
			case PPButtonNames.OK:
				ret.resourceName = "_Images/ControlSchemes/GenericJoyPad/prompt_space";
				break;
			default:
				{
					ret.resourceName = "_Images/ControlSchemes/GenericJoyPad/prompt_button";
					ret.textOverlay = true;
				}
				break;
		}
		ret.text = "A";
		ret.frameOffsets = new Vector3[2] { new Vector3(0, 0, 0), Vector3.down * 0.6f };

		return ret;
	}

	public ControlTypes GetControlType()
	{
		return ControlTypes.KEYBOARDMOUSE;
	}
	internal void RotateAim(float r)
	{
		// Passes the offset and r to PridedexUtils.GetProjectedPoint2D, which writes its result
		// back into currentMousePosition by ref.
		PridedexUtils.GetProjectedPoint2D(currentMousePosition.x, currentMousePosition.y, r, ref currentMousePosition);
	}
	internal void SetAimFromNormalisedVectorApplyingMagnitude(Vector2 aimStickPositionEased)
	{
		// Keeps the current offset length but takes the direction from the given vector.
		currentMousePosition = aimStickPositionEased.normalized * currentMousePosition.magnitude;
	}
}
