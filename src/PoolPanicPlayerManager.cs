/*
 * Keeps four player slots and decides which input source drives each: a shared blank input, the
 * shared mouse/keyboard input, or an InControl controller wrapper. Instantiate creates the
 * singleton and runs Awake, which loads cursor textures, fills every slot with the blank input and
 * starts a polling coroutine on the Rugs root MonoBehaviour. There are two modes, chosen by
 * requireButtonPressToAddPlayers through ResetPlayers. In automatic mode the coroutine switches
 * slot 0 between controller and mouse, and RecheckControllers maps devices to slots by index. In
 * join mode the externally driven Update fills and clears slots on button presses and raises
 * OnPlayerAdded and OnPlayerRemoved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InControl;
using TMPro;
using Rugs;

public class PoolPanicPlayerManager
{
	/// <summary>
	/// Cursor choices for SetCursor; none hides the cursor and clears the custom texture.
	/// </summary>
	public enum PPCursors
	{
		regular,
		hand,
		down,
		none
	}

	/// <summary>
	/// Number of slots; loops index playersList from 0 to this value directly, so the list must
	/// always hold exactly this many players.
	/// </summary>
	private const int MAX_PLAYER_COUNT = 4;

	/// <summary>
	/// Selects join mode (true) or automatic mode (false); only ResetPlayers changes it, and most
	/// methods return early depending on it.
	/// </summary>
	private bool requireButtonPressToAddPlayers = false;
	/// <summary>
	/// Can only change while join mode is on; see PreventPlayersBeingAdded.
	/// </summary>
	private bool m_preventNewPlayers = false;
	public bool preventNewPlayers {get {return m_preventNewPlayers;}}

	/// <summary>
	/// slotIndex is the player's position in playersList.
	/// </summary>
	public delegate void PlayerEvent(PoolPanicPlayer player, int slotIndex);
	public event PlayerEvent OnPlayerAdded;
	public event PlayerEvent OnPlayerRemoved;

	public delegate void SwitchControlHelperClosed(bool cancelled);
	public event SwitchControlHelperClosed OnSwitchControlHelperClosed;
	
	/// <summary>
	/// Refreshed each Update; while true, stick or mouse Y movement above 0.5 also counts as
	/// activity in the slot 0 polling.
	/// </summary>
	internal bool inMenu = true;

	/// <summary>
	/// Reusable buffer for CheckForRemovedPlayers, emptied at the end of each call.
	/// </summary>
	private List<PoolPanicPlayer> removeList = new List<PoolPanicPlayer>();


	private static PoolPanicPlayerManager instance;

	/// <summary>
	/// Throws instead of creating lazily, so Instantiate must run before any use.
	/// </summary>
	public static  PoolPanicPlayerManager Instance 
	{
		get
		{
			if (instance == null)
			{
				throw new System.Exception("PoolPanicPlayerManager instance referenced before Instatiated");
			}
			return instance;
		}
	}
	/// <summary>
	/// Slot 0 is the primary player; an empty slot is one whose input is of type
	/// PoolPanicInputBlank.
	/// </summary>
	private List<PoolPanicPlayer> playersList;

	/// <summary>
	/// One blank input object is shared by every empty slot.
	/// </summary>
	private PoolPanicInputBlank blankInput;
	/// <summary>
	/// One mouse/keyboard input object is shared; join mode lets only one slot hold a mouse input
	/// at a time.
	/// </summary>
	private PoolPanicInputMouse mouseInput;

	/// <summary>
	/// Index -1 keeps this player outside the four slots.
	/// </summary>
	public  PoolPanicPlayer blankPlayer;

	/// <summary>
	/// Grows by unscaled frame time in the polling loop; nothing in this class resets it.
	/// </summary>
	internal float timeSinceP1ControlSwap = 10;

	/// <summary>
	/// Creates the singleton and runs Awake once; a second call throws.
	/// </summary>
	public static  PoolPanicPlayerManager Instantiate()
	{
		if (instance == null)
		{
			instance = new PoolPanicPlayerManager();
			instance.Awake();
		}
		else
		{
			throw new System.Exception("PoolPanicPlayerManager was Instatiated twice");
		}
		return instance;
	}

	/// <summary>
	/// Turned on in Awake unless -disableActiveInputCheck is passed; when on, the coroutine owns
	/// slot 0, RecheckControllers skips it and ResetPlayers keeps it.
	/// </summary>
	internal bool useActivePlayerSystem = false;
	/// <summary>
	/// Set when slot 0 falls back to mouse/keyboard, cleared on controller activity.
	/// </summary>
	internal bool lockedToKeyboardUntilButtonPress = false;

	/// <summary>
	/// Reference comparison against slot 0.
	/// </summary>
	public bool IsPrimaryPlayer(PoolPanicPlayer p)
	{
		return playersList[0] == p;
	}


	// sprites
	private Texture2D cursorSprite;
	private Texture2D cursorSpriteHand;
	private Texture2D cursorSpriteDown;
	/// <summary>
	/// Hotspot passed to every Cursor.SetCursor call.
	/// </summary>
	private Vector2 cursorOffset = Vector2.one * 0.14f;

	public bool treatMouseAsStick = false;
	public float focusSensitivity = 1.0f;
	public int playerIndex = 0;

	internal bool showMouseOverlay = true;

	/// <summary>
	/// StartCoroutine runs the coroutine up to its first yield at once, before
	/// useActivePlayerSystem is set below, so slot 0 switching begins on the following frame.
	/// </summary>
	private void Awake()
	{

		cursorSprite = Resources.Load<Texture2D> ("_Images/Cursors/cursor"); 
		cursorSpriteHand = Resources.Load<Texture2D> ("_Images/Cursors/cursor_hand"); 
		cursorSpriteDown = Resources.Load<Texture2D> ("_Images/Cursors/cursor_down"); 


		// Builds the slots and the shared inputs only once.
		if (playersList == null)
		{
			blankInput = new PoolPanicInputBlank();
			mouseInput = new PoolPanicInputMouse();
			playersList = new List<PoolPanicPlayer>();
			for (int i = 0; i < MAX_PLAYER_COUNT; i++)
			{
				PoolPanicPlayer pp = new PoolPanicPlayer(i);
				pp.SetInput(blankInput);
				playersList.Add(pp);
			}

			blankPlayer = new PoolPanicPlayer(-1);
		}

		// This class is not a MonoBehaviour, so it borrows one to host the coroutine.
		RugsGlobals.Instance.rootMonoBehaviour.StartCoroutine(ControllerRecheckPoll());

		// Scans all arguments for the exact flag; its presence turns off the active-player system.
		string[] args = System.Environment.GetCommandLineArgs ();
		var failsafe = true;
		for (var i = 0; i < args.Length; ++i) {
			if (args[i] == "-disableActiveInputCheck") {
				failsafe = false;
				break;
			}
		}

		if (failsafe)
		{
			useActivePlayerSystem = true;
		}

		SetSinglePlayerMode ();
	}

	
	/// <summary>
	/// Custom cursors are drawn in software. The regular, hand and down cases never set
	/// Cursor.visible, so after none the cursor stays hidden until something else shows it.
	/// </summary>
	public void SetCursor(PPCursors myCursor)
	{
		switch (myCursor) 
		{
		case PPCursors.regular:
			Cursor.SetCursor (cursorSprite, cursorOffset, CursorMode.ForceSoftware);
			break;
		case PPCursors.hand:
			Cursor.SetCursor (cursorSpriteHand, cursorOffset, CursorMode.ForceSoftware);
			break;
		case PPCursors.down:
			Cursor.SetCursor (cursorSpriteDown, cursorOffset, CursorMode.ForceSoftware);
			break;
		case PPCursors.none:
			Cursor.visible = false;
			Cursor.SetCursor(null, cursorOffset, CursorMode.Auto);
			break;
		}
	}

	/// <summary>
	/// Endless loop: the inner loop runs once per frame for a window (1 second at first, then 0.5),
	/// and RecheckControllers runs between windows, so at 60 fps slot 0 is polled about 30 times
	/// per recheck.
	/// </summary>
	public IEnumerator ControllerRecheckPoll()
	{
		float timeBeforeNextCheck = 1f;
		while (true)
		{
			while  (timeBeforeNextCheck > 0f)
			{
				// p1 can flip between kbm + gamepad
				if (useActivePlayerSystem && !requireButtonPressToAddPlayers) {
					// Controller wins if slot 0 is empty, any button is down, or the stick Y
					// passes 0.5 in a menu; otherwise Space, a left click or mouse Y above 0.5 in
					// a menu switches slot 0 to mouseInput.
					bool switchedToController = false;
					if (InputManager.ActiveDevice != null) 
					{
						// got a button press or big joy movement?
						if (playersList [0].Input.GetType () == typeof(PoolPanicInputBlank) 
							|| InputManager.ActiveDevice.AnyButton 
							|| (inMenu && Mathf.Abs (InputManager.ActiveDevice.LeftStick.Y) > 0.5f)) {
							lockedToKeyboardUntilButtonPress = false;
							Cursor.visible = false;
							PoolPanicInputInControlController activeinput;
							// An existing controller wrapper is kept and rebound to the active
							// device instead of being replaced.
							if (playersList [0].Input.GetType () != typeof(PoolPanicInputInControlController)) {
								activeinput = new PoolPanicInputInControlController ();
							} else {
								activeinput = (PoolPanicInputInControlController)playersList [0].Input;
							}
							activeinput.SetIncontrolInputDevice (InputManager.ActiveDevice);
							playersList [0].SetInput (activeinput);
							switchedToController = true;
						}
					}

					// fall back to kbm controller if space or mouse button clicked
					if (!switchedToController && (UnityEngine.Input.GetKey (KeyCode.Space) 
						|| UnityEngine.Input.GetMouseButtonDown(0) 
						|| (inMenu && Mathf.Abs(UnityEngine.Input.GetAxis("Mouse Y")) > 0.5f))) 
					{
						lockedToKeyboardUntilButtonPress = true;
						playersList [0].SetInput (mouseInput);
					}
					}


					// Advances once per frame, regardless of which branch ran.
					timeSinceP1ControlSwap += Time.unscaledDeltaTime;
				// check timer countdown
					timeBeforeNextCheck -= Time.unscaledDeltaTime;
					yield return null;
			}

			// Later windows are half as long as the first.
			timeBeforeNextCheck = 0.5f;
			RecheckControllers();
		}
	}

	/// <summary>
	/// Static so callers need no instance; does nothing before Instantiate.
	/// </summary>
	static internal void SetGlobalInvertAim(bool invertAim)
	{
		if (instance == null)
		{
			return;
		}
		for (int i = 0; i < MAX_PLAYER_COUNT; i++)
		{
			if (instance.playersList[i] != null)
			{
				instance.playersList [i].invertedAiming = invertAim;
			}
		}
	}

	static internal void SetGlobalManualLockOn(bool _manualLockOn)
	{
		if (instance == null)
		{
			return;
		}
		for (int i = 0; i < MAX_PLAYER_COUNT; i++)
		{
			if (instance.playersList[i] != null)
			{
				instance.playersList [i].manualLockOn = _manualLockOn;
			}
		}
	}


	/// <summary>
	/// Only slots whose player reports an input device are changed.
	/// </summary>
	public void SetGlobalDisableVibration(bool disable)
	{
		
		for (int i = 0; i < MAX_PLAYER_COUNT; i++)
		{
			if (playersList[i].HasInputDevice())
			{
				playersList [i].Input.DisableVibrate (disable);
			}
		}
	}

	static internal void SetTreatMouseAsStick(bool _treatMouseAsStick)
	{
		if(Instance == null)
		{
			return;
		}
		Instance.treatMouseAsStick = _treatMouseAsStick;
	}


	/// <summary>
	/// Destroys the debug overlay when hiding it; re-creates it only when showing and a
	/// LevelController exists.
	/// </summary>
	static internal void SetShowMouseOverlay(bool _showMouseOverlay)
	{
		if (Instance == null) 
		{
			return;
		}
		Instance.showMouseOverlay = _showMouseOverlay;
		if (!_showMouseOverlay && DebugMouseControlDisplay.Instance != null) {
			UnityEngine.Object.Destroy (DebugMouseControlDisplay.Instance);
		} else if (_showMouseOverlay && DebugMouseControlDisplay.Instance == null && LevelController.instance != null) {
			DebugMouseControlDisplay.Create ();	
		}
	}

	public void SetSinglePlayerMode()
	{
	}

	public bool SetMultiPlayerMode(bool force)
	{
		return true;
	}

	/// <summary>
	/// With the active-player system, slot 0 keeps its player and input while slots 1–3 get new
	/// blank players; otherwise all four are replaced. Player objects held elsewhere stop matching
	/// the list.
	/// </summary>
	public void ResetPlayers(bool addPlayerOnButtonPress)
	{
		requireButtonPressToAddPlayers = addPlayerOnButtonPress;
		if (useActivePlayerSystem) {
			playersList.RemoveRange (1, MAX_PLAYER_COUNT - 1);
			for (int i = 1; i < MAX_PLAYER_COUNT; i++) {
				PoolPanicPlayer pp = new PoolPanicPlayer (i);
				pp.SetInput (blankInput);
				playersList.Add (pp);
			}
		} else {
			playersList.Clear ();
			for (int i = 0; i < MAX_PLAYER_COUNT; i++) {
				PoolPanicPlayer pp = new PoolPanicPlayer (i);
				pp.SetInput (blankInput);
				playersList.Add (pp);
			}
		}
	}

	/// <summary>
	/// Join mode only; sends a zero vibrate call, then empties the slot without raising
	/// OnPlayerRemoved. Returns false when ignored or out of range.
	/// </summary>
	public bool RemovePlayer(int index)
	{
		if (requireButtonPressToAddPlayers == false)
		{
			return false;
		}
		
		if (index < 0 || index >= MAX_PLAYER_COUNT)
		{
			return false;
		}
		PoolPanicPlayer pp = playersList[index];
		if (pp.Input != null )
		{
			pp.Input.Vibrate(0, 0, 0, 0.98f);
		}

		pp.SetInput(blankInput);

		return true;
	}



	static internal void SetGlobalMouseSensitivity(float _mouseSensitivity)
	{
		if (instance == null || instance.mouseInput == null)
		{
			return;
		}
		// Inverted mapping: 0.9 gives 5, 0.5 gives 5 + 0.4 × 5 = 7, and 0 gives 9.5.
		instance.mouseInput.mouseAimSensitivity = 5f + (0.9f-_mouseSensitivity) * 5f;
	}

	static internal void SetGlobalFocusSensitivity(float _focusSensitivity)
	{
		if (instance == null)
		{
			return;
		}
		// Shifted up by 0.5, so a setting of 0.5 yields 1.0.
		instance.focusSensitivity = _focusSensitivity + 0.5f;
	}

	/// <summary>
	/// Ignored outside join mode.
	/// </summary>
	public void PreventPlayersBeingAdded(bool preventAdditions)
	{
		if (requireButtonPressToAddPlayers == false)
		{
			return;
		}
		m_preventNewPlayers = preventAdditions; 
	}

	/// <summary>
	/// Join mode scan: the first attached device that no slot owns and that released a button while
	/// its OK button reads true is taken. If none is found, the shared mouse is tried when no slot
	/// holds a mouse input. The winner fills the first empty slot; with all slots full it is
	/// dropped.
	/// </summary>
	public void CheckForControllerButtonActivation() 
	{
		if (requireButtonPressToAddPlayers == false)
		{
			return;
		}
		if (m_preventNewPlayers)
		{
			return;
		}

		PoolPanicInput foundInputDevice = null;
		int foundInputIndex = 0;
		if (InputManager.Devices != null && InputManager.Devices.Count > 0)
		{
			for (int index = 0; index < InputManager.Devices.Count; index++)
			{ 
				if (foundInputDevice != null)
				{
					break;
				}
				InputDevice id = InputManager.Devices[index];
				if (id.IsAttached == false)
				{
					continue;
				}
				// Skips devices already bound to a slot's controller wrapper.
				if (playersList.Find(x=>   id.IsAttached && x.Input.GetType() == typeof(PoolPanicInputInControlController) && ((PoolPanicInputInControlController)x.Input).CompareDevice(id)) != null)
				{
					continue;
				}
				if (id.AnyButtonWasReleased == true)
				{ 
					// A new wrapper is built only to test the OK button and is kept only if it
					// passes.
					PoolPanicInputInControlController pitc = new PoolPanicInputInControlController();
					pitc.SetIncontrolInputDevice(id);
					if (pitc.GetOKButton(true))
					{
						foundInputIndex = index;
						foundInputDevice = pitc;
					}
				}				
			}
		}
		if (foundInputDevice == null)
		{
			if (mouseInput != null && playersList.Find(x=>  x.Input.GetType() == typeof(PoolPanicInputMouse)) == null
				&& mouseInput.GetOKButton(false))
			{
				foundInputDevice = mouseInput;
			}
		}

		if (foundInputDevice != null)
		{
			// A null or blank input marks the slot as free.
			for (int index = 0; index < playersList.Count; index++)
			{
				if (playersList[index].Input == null || playersList[index].Input.GetType() == typeof(PoolPanicInputBlank))
				{
					playersList[index].SetInput(foundInputDevice);
					if (OnPlayerAdded != null)
					{
						OnPlayerAdded(playersList[index], index);
					}
					break;
				}
			}
		}

		// Runs even when nothing joined, so slot 0 can still be filled.
		CheckAndAssignPlayerZero ();

	}

	/// <summary>
	/// Binds the first InControl device to slot 0 when slot 0 is empty and that device is attached
	/// and unowned; unlike CheckForControllerButtonActivation, no press is needed and no event is
	/// raised.
	/// </summary>
	public void CheckAndAssignPlayerZero()
	{

		if (playersList[0].Input != null && playersList[0].Input.GetType() != typeof(PoolPanicInputBlank)) 
		{
			return;
		} 

		if (InputManager.Devices == null || InputManager.Devices.Count == 0)
		{
			return;
		}

		// see if we have a controller activity
		InputDevice id = InputManager.Devices[0];
		if (id.IsAttached == false)
		{
			return;
		}
		if (playersList.Find(x=>   id.IsAttached && x.Input.GetType() == typeof(PoolPanicInputInControlController) && ((PoolPanicInputInControlController)x.Input).CompareDevice(id)) != null)
		{
			return;
		}

		PoolPanicInputInControlController controllerInput = new PoolPanicInputInControlController();
		controllerInput.SetIncontrolInputDevice(id);
		playersList[0].SetInput(controllerInput);

	}

	/// <summary>
	/// Collects first, then removes: controller slots whose device is detached, and mouse slots
	/// holding a mouse input other than the shared one.
	/// </summary>
	public void CheckForRemovedPlayers()
	{
		if (requireButtonPressToAddPlayers == false)
		{
			return;
		}

		for (int index = 0; index < playersList.Count; index++)
		{
			PoolPanicPlayer player = playersList[index];
			if (player.Input != null)
			{
				if (player.Input.GetType() == typeof(PoolPanicInputInControlController))
				{
					PoolPanicInputInControlController pic = (PoolPanicInputInControlController)player.Input;
					if (!pic.IsAttached())
					{
						removeList.Add(player);
					}
				} 
				else if (player.Input.GetType() == typeof(PoolPanicInputMouse))
				{
					PoolPanicInputMouse pic = (PoolPanicInputMouse)player.Input;
					if (pic != mouseInput)
					{
						removeList.Add(player);
					}
				}
			}
		}

		if (removeList.Count == 0)
		{
			return;
		}

		for (int index = 0; index < removeList.Count; index++)
		{
			// Re-finds each collected player by reference.
			int playerIndex = playersList.FindIndex(x=>   x == removeList[index]);
			if (playerIndex >= 0)
			{
				if (playersList[playerIndex].Input != null )
				{
					playersList[playerIndex].Input.Vibrate(0, 0, 0, 0.98f);
				} 
				if (OnPlayerRemoved != null)
				{
					// Raised before the slot is blanked, so handlers still see the old input.
					OnPlayerRemoved(playersList[playerIndex], playerIndex);
				}
				playersList[playerIndex].SetInput(blankInput);
			}
		}
		removeList.Clear();
	}

	/// <summary>
	/// Automatic mode only. Device i drives slot i; slot 0 falls back to mouse and other slots to
	/// blank. For example, with two devices and the active-player system off, slots 0 and 1 get
	/// devices 0 and 1 and slots 2 and 3 go blank.
	/// </summary>
	public void RecheckControllers()
	{
		if (playersList == null)
		{
			return;
		}

		if (requireButtonPressToAddPlayers)
		{
			return;
		}

		bool foundMouse = false;
		for (int playerIndex = 0; playerIndex < MAX_PLAYER_COUNT; playerIndex++)
		{
			PoolPanicInput newInput = null;

			// player 1 uses different methodology if useActivePlayerSystem
			if (playerIndex == 0 && useActivePlayerSystem == true) {
			} else {
				if (InputManager.Devices != null && InputManager.Devices.Count > playerIndex && playerIndex >= 0) {
					if (playerIndex == 0) {
						Cursor.visible = false;
					}

					// Reuses the slot's controller wrapper and rebinds it to the device at the
					// same index.
					if (playersList [playerIndex].Input.GetType () == typeof(PoolPanicInputInControlController)) {
						newInput = playersList [playerIndex].Input;
					} else {
						newInput = new PoolPanicInputInControlController ();
						foundMouse = true;
					}
					((PoolPanicInputInControlController)newInput).SetIncontrolInputDevice (InputManager.Devices [playerIndex]);
				} else if (playerIndex == 0) {
					newInput = mouseInput;
					foundMouse = true;
				} else {
					newInput = blankInput;
				}

				if (newInput != null) {
					playersList [playerIndex].SetInput (newInput);
				}
			}
		}
	}

	/// <summary>
	/// In join mode, when no slot holds a mouse input, the shared mouse input is flagged unattached
	/// and ticked here so its presses can still be read for joining.
	/// </summary>
	internal void FixedUpdate()
	{
		if (requireButtonPressToAddPlayers)
		{
			if (playersList.Find(x=> x.Input.GetType() == typeof(PoolPanicInputMouse)) == null)
			{ 
				mouseInput.isAttachedToPlayer = false;
				mouseInput.FixedUpdate();
			}
			else
			{
				mouseInput.isAttachedToPlayer = true;
			}
		}
		
		for (int playerIndex = 0; playerIndex < MAX_PLAYER_COUNT; playerIndex++)
		{
			playersList[playerIndex].FixedUpdate();
		}
	}

	internal void Update()
	{
		// Menu state is recomputed each frame from the game mode and the overlay controllers.
		inMenu = GameController.Instance.GameMode == GameController.GameModes.MainMenu || OverlayMenuBaseController.overlaysActiveAndInteractive;
		if (requireButtonPressToAddPlayers)
		{
	
			// Joins are checked before removals in each frame.
			CheckForControllerButtonActivation();
			CheckForRemovedPlayers();
			
		}
		
		for (int playerIndex = 0; playerIndex < MAX_PLAYER_COUNT; playerIndex++)
		{
			playersList[playerIndex].Update();
		}
	}




	/// <summary>
	/// Out-of-range indexes are ignored.
	/// </summary>
	private void SetPlayerInput(int _playerIndex, PoolPanicInput _input)
	{
		if (_playerIndex < 0 || _playerIndex >= MAX_PLAYER_COUNT)
		{
			return;
		}
		playersList[_playerIndex].SetInput(_input);
	}
	


	/// <summary>
	/// Returns the same sprite whatever the index.
	/// </summary>
	public Sprite GetPlayerControlSchemeImage(int _playerIndex) 
	{
		return Resources.Load<Sprite> ("_Images/Screens/options_overlay_bodge_clear");
	}

	
	/// <summary>
	/// Keyboard/mouse is checked first, then DS3 or XBox controller type; any other case, including
	/// an out-of-range index, falls through to the last path.
	/// </summary>
	public GameObject GetPlayerControlSchemeGameObject(int _playerIndex)
	{
		PoolPanicPlayer player = GetPlayer(_playerIndex);
		if (player != null)
		{
			if (player.Input.GetControlType() == ControlTypes.KEYBOARDMOUSE)
			{
				return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeKeyboard");
			} 
			else if (player.Input.GetType() ==  typeof(PoolPanicInputInControlController))
			{
				PoolPanicInputInControlController pic = (PoolPanicInputInControlController)player.Input;
				if (pic != null)
				{
					PoolPanicInputInControlController.CommonControllerTypes commonControllerType = pic.GetCommonControllerType();
					if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.DS3) 
					{
						return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeDS3");
					} 
					else if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.XBox) 
					{
						return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeXBox");
					}
				}
			}
		}
		return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeXbox");
	}

	/// <summary>
	/// Adds a blank-slot prefab check ahead of the same choices as
	/// GetPlayerControlSchemeGameObject.
	/// </summary>
	public GameObject GetPlayerControlSchemeMiniGameObject(int _playerIndex)
	{
		PoolPanicPlayer player = GetPlayer(_playerIndex);
		if (player != null && player.Input != null)
		{
			if (player!=null && player.Input!=null && player.Input.GetType()==typeof(PoolPanicInputBlank))
			{
				return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeMiniBlank");
			}

			if (player.Input.GetControlType() == ControlTypes.KEYBOARDMOUSE)
			{
				return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeMiniKeyboard");
			} 
			else if (player.Input.GetType() ==  typeof(PoolPanicInputInControlController))
			{
				PoolPanicInputInControlController pic = (PoolPanicInputInControlController)player.Input;
				if (pic != null)
				{
					PoolPanicInputInControlController.CommonControllerTypes commonControllerType = pic.GetCommonControllerType();
					if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.DS3) 
					{
						return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeMiniDS3");
					} 
					else if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.XBox) 
					{
						return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeMiniXBox");
					}
				}
			}
		}
		return Resources.Load<GameObject>("_Prefabs/Overlays/ControlSchemes/ControlSchemeMiniXbox");
	}

	/// <summary>
	/// DS3 controllers map to the PS4 prompt sheet; anything unmatched gets the XB1 sheet.
	/// </summary>
	public TMP_SpriteAsset GetPlayerControlSchemeTMPSheet(int _playerIndex)
	{
		PoolPanicPlayer player = GetPlayer(_playerIndex);
		if (player != null)
		{
			if (player.Input.GetControlType() == ControlTypes.KEYBOARDMOUSE)
			{
				return Resources.Load<TMP_SpriteAsset>("_Images/ControlSchemes/buttonPrompts_KBM");
			} 
			else if (player.Input.GetType() ==  typeof(PoolPanicInputInControlController))
			{
				PoolPanicInputInControlController pic = (PoolPanicInputInControlController)player.Input;
				if (pic != null)
				{
					PoolPanicInputInControlController.CommonControllerTypes commonControllerType = pic.GetCommonControllerType();
					if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.DS3) 
					{
						return Resources.Load<TMP_SpriteAsset>("_Images/ControlSchemes/buttonPrompts_PS4");
					} 
					else if (commonControllerType == PoolPanicInputInControlController.CommonControllerTypes.XBox) 
					{
						return Resources.Load<TMP_SpriteAsset>("_Images/ControlSchemes/buttonPrompts_XB1");
					}
				}
			}
		}
		return Resources.Load<TMP_SpriteAsset>("_Images/ControlSchemes/buttonPrompts_XB1");
	}



	/// <summary>
	/// Returns null for indexes outside 0–3.
	/// </summary>
	public PoolPanicPlayer GetPlayer(int _playerIndex)
	{
		if (_playerIndex < 0 || _playerIndex >= MAX_PLAYER_COUNT)
		{
			return null;
		}
		if (playersList == null)
		{
			Instantiate();
		}
		return playersList[_playerIndex];
	}



	public PoolPanicInput Input { get {return input;}}
	private PoolPanicInput input;
}
