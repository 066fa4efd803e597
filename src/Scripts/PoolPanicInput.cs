/*
 * Abstracts one player's controls: aiming, walking, firing, lock-on, menu navigation, vibration
 * and button-prompt art. PoolPanicInputButtonPromptData describes how a prompt sprite is drawn.
 * PoolPanicInputActions is an InControl action set. PoolPanicInputBlank implements the interface
 * with neutral results, so a player can hold an input with no device behind it.
 */
using InControl;
using UnityEngine;

public interface PoolPanicInput
{
	bool aimInverted { get; set; }
	bool manualLockOn { get; set; }

	void Activate(int _playerIndex);
	void DeActivate();
	void FixedUpdate();
	void Update();

	Vector2 GetAim();
	float GetAimX();
	float GetAimY();
	bool GetAiming();
	bool GetBreaking();
	bool GetFireHard();
	bool GetFireSoft();
	bool GetThirdButton();
	bool IsWalking();
	Vector2 GetWalk();
	float GetWalkX();
	float GetWalkY();
	bool GetJump();
	bool GetLockOn();
	bool GetLockOnCancel();
	bool GetCheat1();
	bool GetCheat2();
	bool GetSelect();
	bool GetCancel();
	bool GetMenu();
	bool GetMenuUp();
	bool GetMenuDown();
	bool GetMenuLeft();
	bool GetMenuRight();
	bool GetUp();
	/// <summary>
	/// released defaults to false for both button queries.
	/// </summary>
	bool GetOKButton(bool released = false);
	bool GetCancelButton(bool released = false);

	bool AllowFocus();
	bool AllowFocusMultiplier();

	/// <summary>
	/// ease defaults to 0.98f when callers pass only the two strengths and hold.
	/// </summary>
	void Vibrate(float v1, float v2, float hold, float ease = 0.98f);
	void VibrateSpecial(PPVibrateHD v);
	void DisableVibrate(bool disable);

	PoolPanicInputButtonPromptData GetButtonSprite(PPButtonNames button);
	ControlTypes GetControlType();

	void ResetAim();
	void StartAim();
}

/// <summary>
/// frameCount defaults to 2 frames and fontSize to 36; frameOffsets holds one offset per frame and
/// text is drawn over the sprite when textOverlay is set.
/// </summary>
public class PoolPanicInputButtonPromptData
{
	public string resourceName;
	public bool textOverlay;
	public Vector3[] frameOffsets;
	public int frameCount = 2;
	public float fontSize = 36f;
	public string text = string.Empty;
}

public class PoolPanicInputActions : PlayerActionSet
{
	public PlayerAction Left;
	public PlayerAction Right;
	public PlayerAction Up;
	public PlayerAction Down;
	public PlayerAction Jump;
	public PlayerTwoAxisAction Move;
	public PlayerTwoAxisAction Aim;

	/// <summary>
	/// Creates the four direction actions and Jump, with the quoted strings as their InControl
	/// action names.
	/// </summary>
	public PoolPanicInputActions()
	{
		Left = CreatePlayerAction("Move Left");
		Up = CreatePlayerAction("Move Up");
		Right = CreatePlayerAction("Move Right");
		Down = CreatePlayerAction("Move Down");
		Jump = CreatePlayerAction("Jump");
	}
}

/// <summary>
/// Every bool query returns false, every float 0 and every vector Vector2.zero. AllowFocus and
/// AllowFocusMultiplier return true, and the setup and vibration methods do nothing. The three
/// properties only store values. Members outside the interface, such as GetCheatWin or
/// GetLeftStick, are reachable only through this concrete type.
/// </summary>
public class PoolPanicInputBlank : PoolPanicInput
{
	private InputDevice device;

	private bool _aimInverted;
	private bool _manualLockOn;
	private bool _leftHandMode;

	public PoolPanicInputBlank()
	{
	}

	public bool aimInverted
	{
		get
		{
			return _aimInverted;
		}
		set
		{
			_aimInverted = value;
		}
	}

	public bool manualLockOn
	{
		get
		{
			return _manualLockOn;
		}
		set
		{
			_manualLockOn = value;
		}
	}

	public bool leftHandMode
	{
		get
		{
			return _leftHandMode;
		}
		set
		{
			_leftHandMode = value;
		}
	}

	public void Activate(int _playerIndex)
	{

	}

	public void DeActivate()
	{

	}

	public void FixedUpdate()
	{

	}

	public void Update()
	{

	}

	public Vector2 GetAim()
	{
		return Vector2.zero;
	}

	public float GetAimX()
	{
		return 0f;
	}

	public float GetAimY()
	{
		return 0f;
	}

	public bool GetAiming()
	{
		return false;
	}

	public bool GetBreaking()
	{
		return false;
	}

	public bool GetFireHard()
	{
		return false;
	}

	public bool GetFireSoft()
	{
		return false;
	}

	public bool GetThirdButton()
	{
		return false;
	}

	public bool IsWalking()
	{
		return false;
	}

	public Vector2 GetWalk()
	{
		return Vector2.zero;
	}

	public float GetWalkX()
	{
		return 0f;
	}

	public float GetWalkY()
	{
		return 0f;
	}

	public bool GetJump()
	{
		return false;
	}

	public bool GetLockOn()
	{
		return false;
	}

	public bool GetLockOnCancel()
	{
		return false;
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
		return false;
	}

	public bool GetCancel()
	{
		return false;
	}

	public bool GetMenu()
	{
		return false;
	}

	public bool GetMenuUp()
	{
		return false;
	}

	public bool GetMenuDown()
	{
		return false;
	}

	public bool GetMenuLeft()
	{
		return false;
	}

	public bool GetMenuRight()
	{
		return false;
	}

	public bool GetScreenShot()
	{
		return false;
	}

	public bool GetUp()
	{
		return false;
	}

	public bool GetDown()
	{
		return false;
	}

	public bool GetLeft()
	{
		return false;
	}

	public bool GetRight()
	{
		return false;
	}

	public bool GetOKButton(bool released = false)
	{
		return false;
	}

	public bool GetCancelButton(bool released = false)
	{
		return false;
	}

	public bool GetDebugLevelSelect()
	{
		return false;
	}

	public Vector2 GetLeftStick()
	{
		return Vector2.zero;
	}

	public Vector2 GetRightStick()
	{
		return Vector2.zero;
	}

	/// <summary>
	/// Returns true here, so focus is not blocked by a blank input.
	/// </summary>
	public bool AllowFocus()
	{
		return true;
	}

	public bool AllowFocusMultiplier()
	{
		return true;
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

	public PoolPanicInputButtonPromptData GetButtonSprite(PPButtonNames button)
	{
		// Builds a new object on each call and returns the same generic pad button labelled "A"
		// whatever button is asked for. It has two frame offsets, at rest and 0.6 units down,
		// matching the default frameCount of 2.
		return new PoolPanicInputButtonPromptData() { resourceName = "_Images/ControlSchemes/GenericJoyPad/prompt_button", textOverlay = true, text = "A", frameOffsets = new Vector3[]{
			Vector3.zero,
			Vector3.down * 0.6f
		}};
	}

	public ControlTypes GetControlType()
	{
		// Reports a joypad, so a blank input is treated as a gamepad when prompts are chosen.
		return ControlTypes.JOYPAD;
	}

	public void ResetAim()
	{
	}

	public void StartAim()
	{
	}
}
