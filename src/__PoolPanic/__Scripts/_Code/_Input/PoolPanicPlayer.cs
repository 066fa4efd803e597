/*
 * Binds a player index to one PoolPanicInput, forwarding Update and FixedUpdate to it. The player
 * starts on a PoolPanicInputBlank until SetInput supplies a real input. The lock-on and
 * inverted-aim setters also push their values onto the current input.
 */
using UnityEngine;
using InControl;

public class PoolPanicPlayer
{
	public int playerIndex;
	PoolPanicInput input;
	public bool manualLockOn { get { return _manualLockOn; } set { _manualLockOn = value; if(input!=null)input.manualLockOn = value; } } bool _manualLockOn = false;
	public bool invertedAiming { get { return _invertedAiming; } set { _invertedAiming = value; if (input != null) input.aimInverted = value; } } bool _invertedAiming = false;

	public PoolPanicPlayer(int _playerIndex)
	{
		playerIndex = _playerIndex;
		input = new PoolPanicInputBlank();
	}

	public bool HasInputDevice()
	{
		return input != null && input.GetType() != typeof(PoolPanicInputBlank);
	}

	public void SetInput(PoolPanicInput _input)
	{
		// This is a reference check, so passing the current input again skips activation,
		// reapplying settings and resetting the player-one swap timer.
		if (input != _input)
		{
			if (input != null)
				input.DeActivate();

			input = _input;
			input.Activate(playerIndex);

			if (HasInputDevice())
			{
				input.DisableVibrate(GameController.Instance.saveData.vibrationDisabled);
				input.aimInverted = invertedAiming;
			}

			if (playerIndex == 0)
			{
				PoolPanicPlayerManager.Instance.timeSinceP1ControlSwap = 0f;
			}
		}
	}

	public PoolPanicInput Input { get { return input; } }

	public void FixedUpdate()
	{
		input.FixedUpdate();
	}

	public void Update()
	{
		input.Update();
	}


}
