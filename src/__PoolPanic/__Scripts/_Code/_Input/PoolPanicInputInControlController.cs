/*
 * Adapts one InControl InputDevice to the game's PoolPanicInput actions, with the d-pad taking
 * over from the left stick for walking and menu moves. SetIncontrolInputDevice must run before
 * Update, FixedUpdate or most getters, because they read device without a null check. FixedUpdate
 * caches the right stick for the aim getters, and Update eases any rumble started through Vibrate.
 * Menu moves and the OK and Cancel reads share lastPressTime, which turns held inputs into single
 * presses or timed repeats.
 */
using System;
using UnityEngine;
using InControl;

public class PoolPanicInputInControlController : PoolPanicInput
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
	/// One entry per ButtonType, indexed by the enum's int value. ResetPressTime writes 0 on
	/// release, and any value under 0.1 counts as not yet pressed.
	/// </summary>
	float[] lastPressTime = new float[Enum.GetNames(typeof(ButtonType)).Length];
	const float REPEAT_DELAY = 0.3f;

	InputDevice device;
	public bool manualLockOn { get { return _manualLockOn; } set { _manualLockOn = value; } } bool _manualLockOn = false;
	public bool leftHandMode { get { return _leftHandMode; } set { _leftHandMode = value; } } bool _leftHandMode = false;

	float vibrate1 = 0.2f;
	float vibrate2 = 0.2f;
	float vibrateHold = 0.2f;
	float vibrateEase = 0.97f;

	float sixAxisStartAimOffset, sixAxisCurrentAimOffset;
	Quaternion sixAxisStartAim, sixAxisCurrentAim, sixAxisDifference;
	bool allowSixAxis = false;
	bool sixAxisStartAimSet = false;
	int sixAxisDebugIndex = 0;

	bool disableVibrate;

	float aimThreshold = 0.2f;
	/// <summary>
	/// Squared dead zone (0.04), compared with sqrMagnitude so that a stick magnitude above 0.2
	/// counts without taking a square root.
	/// </summary>
	float aimThresholdSq = 0.2f * 0.2f;

	Vector2 dpad;
	bool _aimInverted = false;

	Vector2 aimValue;



	internal enum CommonControllerTypes
	{
		XBox,
		DS3,
		Switch
	}

	/// <summary>
	/// A style whose name contains "xbox" maps to XBox and any other style maps to DS3, so Switch
	/// is never returned here. With no device it falls back to XBox.
	/// </summary>
	internal CommonControllerTypes GetCommonControllerType()
	{
		if (device != null)
		{
			return device.DeviceStyle.ToString().ToLowerInvariant().IndexOf("xbox") != -1 ? CommonControllerTypes.XBox : CommonControllerTypes.DS3;
		}
		else
		{
			return CommonControllerTypes.XBox;
		}
	}

	public bool CompareDevice(InputDevice d)
	{
		if (device == null || d == null)
			return false;
		return d.Equals(device);
	}

	public bool IsAttached()
	{
		return device.IsAttached;
	}

	public bool aimInverted { get { return _aimInverted; } set { _aimInverted = value; } }


	/// <summary>
	/// While either motor value is non-zero, this first counts down vibrateHold in unscaled time
	/// and then scales both values by vibrateEase and resends them each frame. Example:
	/// Vibrate(0.5, 0.5, 0.2, 0.9) holds for 0.2 s and then sends 0.45. That resend passes ease
	/// 0.98, so later frames decay by 0.98.
	/// </summary>
	void UpdateVibration()
	{
		if(vibrate1 != 0 || vibrate2 != 0)
		{
			if(vibrateHold > 0)
			{
				vibrateHold -= Time.unscaledDeltaTime;
				return;
			}

			vibrate1 = vibrate1* vibrateEase;
			vibrate2 = vibrate2 * vibrateEase;
			if(vibrate1 < 0.02f && vibrate2 < 0.2f)
			{
				vibrate1 = 0;
				vibrate2 = 0;
			}

			Vibrate(vibrate1, vibrate2, 0, 0.98f);
		}
	}

	public void Activate(int _playerIndex)
	{
		return;
	}

	public void DeActivate()
	{
		return;
	}


	public void Update()
	{
		UpdateVibration();
	}

	public void FixedUpdate()
	{
		// Sampled at the physics rate, so the aim getters return the stick as it was at the last
		// FixedUpdate.
		aimValue = device.RightStick;
	}


	public void ResetAim()
	{
		sixAxisStartAimSet = false;

	}
	public void StartAim()
	{

	}

	public void SetIncontrolInputDevice(InputDevice _device)
	{
		device = _device;
	}



	public Vector2 GetAim()
	{
		if(aimInverted)
			return -aimValue;
		return aimValue;
	}
	public bool GetAiming()
	{
		return aimValue.sqrMagnitude > aimThresholdSq;
	}
	public float GetAimX()
	{
		if(aimInverted)
			return -aimValue.x;
		return aimValue.x;
	}
	public float GetAimY()
	{
		if(aimInverted)
			return -aimValue.y;
		return aimValue.y;
	}

	public bool GetBreaking()
	{
		// Uses the same trigger as GetLockOn, and never reports braking while manualLockOn is set.
		return device.LeftTrigger.IsPressed && !manualLockOn;
	}
	public bool GetFireHard()
	{
		return device.RightTrigger.IsPressed;
	}
	public bool GetFireSoft()
	{
		return device.RightBumper.IsPressed;
	}
	public bool GetThirdButton()
	{
		return device.Action3;
	}
	public bool IsWalking()
	{
		return device.LeftStick.Value.sqrMagnitude > aimThresholdSq || device.DPadUp || device.DPadDown || device.DPadLeft || device.DPadRight;
	}
	/// <summary>
	/// Any held d-pad direction overrides the stick, and each axis becomes -1, 0 or 1. Opposite
	/// directions cancel, so Right+Left+Up gives (0, 1).
	/// </summary>
	public Vector2 GetWalk()
	{
		if (device.DPadUp || device.DPadDown || device.DPadLeft || device.DPadRight)
		{
			dpad = Vector2.zero;
			dpad.x = (device.DPadRight ? 1.0f : 0) - (device.DPadLeft ? 1.0f : 0);
			dpad.y = (device.DPadUp? 1.0f : 0) - (device.DPadDown? 1.0f : 0);
			return dpad;
		}
		return device.LeftStick.Value;
		
	}
	public float GetWalkX()
	{
		if (device.DPadLeft || device.DPadRight)
			return (device.DPadRight ? 1.0f : 0) - (device.DPadLeft ? 1.0f : 0);
		return device.LeftStick.X;
	}
	public float GetWalkY()
	{
		if (device.DPadUp || device.DPadDown)
			return (device.DPadUp ? 1.0f : 0) - (device.DPadDown ? 1.0f : 0);
		return device.LeftStick.Y;

	}
	public bool GetJump()
	{
		return device.Action1;
	}
	public bool GetLockOn()
	{
		return device.LeftTrigger.IsPressed;
	}
	public bool GetLockOnCancel()
	{
		return device.LeftBumper.IsPressed;
	}
	public bool GetDebugLevelSelect()
	{
		return device.Action4.WasReleased;
	}

	public bool GetCheat1()
	{
		return device.LeftBumper && device.RightBumper && device.DPadLeft;
	}
	public bool GetCheat2()
	{
		return device.LeftBumper && device.RightBumper && device.DPadRight;
	}
	public bool GetCheatWin()
	{
		return device.DPadUp;
	}
	public bool GetCheatLose()
	{
		return device.DPadDown;
	}



	public bool GetMenu()
	{
		return device.Command;
	}
	public bool GetSelect()
	{
		return device.Action1;
	}
	public bool GetCancel()
	{
		return device.Action2;
	}



	public bool GetUp()
	{
		return device.DPadUp;
	

	}
	public bool GetDown()
	{
		return device.DPadDown;


	}
	public bool GetLeft()
	{
		return device.DPadLeft;

	}
	public bool GetRight()
	{
		return device.DPadRight;

	}

	private bool DoesTimeAllowPress(ButtonType bt)
	{
		return (Time.time - lastPressTime[(int)bt]) >= REPEAT_DELAY;

	}
	private bool DoesTimeAllowPressNoRepeat(ButtonType bt)
	{
		return (lastPressTime[(int)bt]) < 0.1f;

	}
	/// <summary>
	/// The first press of a hold stores Time.time + 0.75 and later repeats store Time.time.
	/// Example: for a hold starting at t = 10, 10.75 is stored, the next repeat fires at 11.05, and
	/// after that one fires every 0.3 s.
	/// </summary>
	private void SetPressToCurrTime(ButtonType bt)
	{
		if (lastPressTime[(int)bt] < 0.1f)
			lastPressTime[(int)bt] = Time.time + 0.75f;
		else
			lastPressTime[(int)bt] = Time.time;
	}

	private void ResetPressTime(ButtonType bt)
	{
		lastPressTime[(int)bt] = 0f;
	}


	/// <summary>
	/// With released set, this returns true only on the frame Action1 is let go. Otherwise it
	/// returns true once per hold, because the stored time stays at 0.1 or above until a call made
	/// while the button is up resets it.
	/// </summary>
	public bool GetOKButton(bool released = false)
	{
		if (released)
		{
			if(device.Action1.WasReleased)
			{
				ResetPressTime(ButtonType.kOk);
				return true;
			}
			return false;
		}
		

		if (!device.Action1)
			ResetPressTime(ButtonType.kOk);

		if(device.Action1)
		{
			if (DoesTimeAllowPressNoRepeat(ButtonType.kOk))
			{
				SetPressToCurrTime(ButtonType.kOk);
				return device.Action1;
			}
			return false;
		}

		return device.Action1.WasPressed;
	}

	/// <summary>
	/// Same scheme as GetOKButton, using Action2 and the kCancel slot.
	/// </summary>
	public bool GetCancelButton(bool released = false)
	{
		if (released)
		{
			if (device.Action2.WasReleased)
			{
				ResetPressTime(ButtonType.kCancel);
				return true;
			}
			return false;
		}


		if (!device.Action2.IsPressed)
			ResetPressTime(ButtonType.kCancel);

		if (device.Action2.IsPressed)
		{
			if (DoesTimeAllowPressNoRepeat(ButtonType.kCancel))
			{
				SetPressToCurrTime(ButtonType.kCancel);
				return device.Action2.IsPressed;
			}
			return false;
		}

		return device.Action2.WasPressed;
	}

	/// <summary>
	/// Reads GetWalkY, so the d-pad or the stick past 0.2 both count. A fresh push fires at once.
	/// GetMenuDown, GetMenuLeft and GetMenuRight work the same way with their own slot and sign.
	/// </summary>
	public bool GetMenuUp()
	{
		bool heldDown = GetWalkY() > 0.2f;
		if (!heldDown)
			ResetPressTime(ButtonType.kUp);

		if(heldDown && DoesTimeAllowPress(ButtonType.kUp))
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

	public Vector2 GetLeftStick()
	{
		return device.LeftStick.Value;
	}
	public Vector2 GetRightStick()
	{
		return device.RightStick.Value;
	}
	

	public bool AllowFocus()
	{
		return true;
	}
	public bool AllowFocusMultiplier()
	{
		return true;
	}

	/// <summary>
	/// Values are capped at 0.99 before they are sent. The hold and ease are stored so
	/// UpdateVibration can time the decay.
	/// </summary>
	public void Vibrate(float v1, float v2, float hold, float ease = 0.98f)
	{
		if (disableVibrate)
			return;

		vibrate1 = Mathf.Min(v1, 0.99f);
		vibrate2 = Mathf.Min(v2, 0.99f);

		device.Vibrate(vibrate1, vibrate2);

		vibrateHold = hold;
		vibrateEase = ease;
	}

	public void VibrateSpecial(PPVibrateHD v)
	{

	}

	public void DisableVibrate(bool disable)
	{
		// Zero rumble is sent before the flag is set, because Vibrate returns early once
		// disableVibrate is true. This stops a running rumble at the moment vibration is disabled.
		if (!disableVibrate && disable)
		{
			Vibrate(0, 0, 0, 0.98f);
		}
		disableVibrate = disable;
	}

	/// <summary>
	/// Every prompt uses the generic pad image with a letter drawn over it. Only OK and Cancel get
	/// a letter, and other buttons leave text unset.
	/// </summary>
	public PoolPanicInputButtonPromptData GetButtonSprite(PPButtonNames button)
	{
		PoolPanicInputButtonPromptData ret = new PoolPanicInputButtonPromptData();

		ret.resourceName = "_Images/ControlSchemes/GenericJoyPad/prompt_button";
		ret.textOverlay = true;

		switch (button)
		{
			case PPButtonNames.OK:
				switch(GetCommonControllerType())
				{
					case CommonControllerTypes.DS3:
						ret.text = "X";
						break;
					case CommonControllerTypes.XBox:
					case CommonControllerTypes.Switch:
						ret.text = "A";
						break;
				}
				break;
			case PPButtonNames.Cancel:
				switch (GetCommonControllerType())
				{
					case CommonControllerTypes.DS3:
						ret.text = "O";
						break;
					case CommonControllerTypes.XBox:
						ret.text = "B";
						break;
					case CommonControllerTypes.Switch:
						ret.text = "B";
						break;

				}
				break;
		}
		ret.frameOffsets = new Vector3[2] {new Vector3(0, 0, 0), Vector3.down * 0.6f };

		return ret;
	}

	public ControlTypes GetControlType()
	{
		return ControlTypes.JOYPAD;
	}
}
