/*
 * Runs a local multiplayer lobby where up to four slots join, pick hats and mark themselves ready,
 * then hands off to the match-options overlay. Lobby state lives in static arrays indexed by slot
 * (connected, ready, colour, hat, wins, trophies), so it persists across scene loads and can be
 * read and written by other screens through the static accessors. Input reaches the lobby through
 * NotifyMenuSelectionChanged and through player-manager join and leave events; both paths go
 * through OKPressed and CancelPressed. Those methods only set flags such as refreshGUI, and Update
 * turns the flags into visual changes once per frame. When every connected slot is ready,
 * ShowOptions stores per-player visuals and opens the options overlay; PrepareMatch and StartMatch
 * then configure and launch the chosen mode.
 */
using System;
using Rugs;
using Rugs.XNet;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component for the lobby screen; most of its state is static, so one live instance is tracked in
/// the instance field for the static Reset to reach its displays.
/// </summary>
public class MultiplayerMenuLobbyLocal2Controller : MenuOptionsController
{
	public static void DEBUG_hookupPlayers(NetGameModeController ngmc, int maxplayers = 4)
	{
	}

	/// <summary>
	/// Takes over as the live instance, clears game items and ready flags, and sets scene and mode.
	/// Any open overlay is closed unless it is the net-game results overlay, so results stay
	/// visible when returning here after a match. ReturnedToScreen(false) clears the launch and
	/// quit flags without swallowing the next input. Setting triggerHelperClosed makes the first
	/// Update connect slot 0 and do the initial GUI pass. Joins are allowed again, and the join and
	/// leave events are subscribed; OnDestroy or Quit removes those subscriptions.
	/// </summary>
	public void Start()
	{
		MultiplayerMenuLobbyLocal2Controller.instance = this;
		GameController.ResetGameItems();
		GameController.Instance.CurrentScene = GameController.SceneTypes.Menu;
		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
		OverlayMenuBaseController currentOpenOverlay = OverlayMenuBaseController.GetCurrentOpenOverlay();
		for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.ready.Length; i++)
		{
			MultiplayerMenuLobbyLocal2Controller.ready[i] = false;
		}
		if (currentOpenOverlay == null || currentOpenOverlay.overlayType != OverlayMenuBaseController.OverlayTypes.InNetGameResults)
		{
			OverlayMenuBaseController.CloseAll();
		}
		base.Start();
		// The header icon shows table mode only for kTable; every other game mode gets the party
		// icon.
		if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
		{
			this.modeHeaderIcon.sprite = this.vsTableModeIcon;
		}
		else
		{
			this.modeHeaderIcon.sprite = this.vsPartyModeIcon;
		}
		base.gameObject.AddComponent<NetGameLobbyController>();
		// Each lobby entry starts from the puzzle round count; PrepareMatch changes it for table
		// mode.
		MultiplayerMenuLevelData.roundCount = MultiplayerMenuLobbyLocal2Controller.PUZZLE_ROUND_COUNT;
		MultiplayerMenuLobbyLocal2Controller.ReturnedToScreen(false);
		MultiplayerMenuLobbyLocal2Controller.triggerHelperClosed = true;
		PoolPanicPlayerManager.Instance.PreventPlayersBeingAdded(false);
		PoolPanicPlayerManager.Instance.OnPlayerAdded += this.PoolPanicPlayerManager_OnPlayerAdded;
		PoolPanicPlayerManager.Instance.OnPlayerRemoved += this.PoolPanicPlayerManager_OnPlayerRemoved;
	}

	/// <summary>
	/// A player joining a slot acts like an OK press in that slot: a disconnected slot becomes
	/// connected but not ready.
	/// </summary>
	private void PoolPanicPlayerManager_OnPlayerAdded(PoolPanicPlayer player, int slotIndex)
	{
		this.OKPressed(MenuOptionsController.MenuSelectionType.kOK, slotIndex, false);
	}

	/// <summary>
	/// A player leaving acts like a non-primary cancel, so it clears ready or disconnects the slot
	/// but never opens the quit prompt.
	/// </summary>
	private void PoolPanicPlayerManager_OnPlayerRemoved(PoolPanicPlayer player, int slotIndex)
	{
		this.CancelPressed(MenuOptionsController.MenuSelectionType.kCancel, slotIndex, false);
	}

	public void OnDestroy()
	{
		PoolPanicPlayerManager.Instance.OnPlayerAdded -= this.PoolPanicPlayerManager_OnPlayerAdded;
		PoolPanicPlayerManager.Instance.OnPlayerRemoved -= this.PoolPanicPlayerManager_OnPlayerRemoved;
	}

	/// <summary>
	/// Ignores indices outside 0 to 3. Unlike the other static setters it also raises refreshGUI,
	/// so the next Update redraws the slots.
	/// </summary>
	public static void SetPlayerOptions(int index, MultiplayerMenuLevelData.LevelType gt, int colour, int hat)
	{
		if (index < 0 || index >= MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers())
		{
			return;
		}
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
		MultiplayerMenuLobbyLocal2Controller.gameTypes[index] = gt;
		MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index] = colour;
		MultiplayerMenuLobbyLocal2Controller.playerHatIndex[index] = hat;
	}

	private void ConnectPlayer(int playerIndex)
	{
		MultiplayerMenuLobbyLocal2Controller.connected[playerIndex] = true;
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
	}

	/// <summary>
	/// Besides clearing the flag, removes the player from the player manager so that slot can be
	/// joined again.
	/// </summary>
	private void DisconnectPlayer(int playerIndex)
	{
		MultiplayerMenuLobbyLocal2Controller.connected[playerIndex] = false;
		PoolPanicPlayerManager.Instance.RemovePlayer(playerIndex);
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
	}

	/// <summary>
	/// Clears all lobby progress: connection, trophies, ready flags, and each slot's hat back to
	/// its own index (slot 2 gets hat 2). Controller displays are reset only when a lobby instance
	/// exists. Wins, scores and colours are left unchanged.
	/// </summary>
	public static void Reset()
	{
		if (MultiplayerMenuLobbyLocal2Controller.instance != null)
		{
			for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.instance.playerJoyConDisplay.Length; i++)
			{
				if (MultiplayerMenuLobbyLocal2Controller.instance.playerJoyConDisplay[i] != null)
				{
					MultiplayerMenuLobbyLocal2Controller.instance.playerJoyConDisplay[i].UpdateAfterControllerChange(true);
				}
			}
		}
		for (int j = 0; j < MultiplayerMenuLobbyLocal2Controller.connected.Length; j++)
		{
			MultiplayerMenuLobbyLocal2Controller.connected[j] = false;
		}
		for (int k = 0; k < MultiplayerMenuLobbyLocal2Controller.playerTrophies.Length; k++)
		{
			MultiplayerMenuLobbyLocal2Controller.playerTrophies[k] = 0;
		}
		for (int l = 0; l < 4; l++)
		{
			MultiplayerMenuLobbyLocal2Controller.playerHatIndex[l] = l;
		}
		for (int m = 0; m < MultiplayerMenuLobbyLocal2Controller.ready.Length; m++)
		{
			MultiplayerMenuLobbyLocal2Controller.ready[m] = false;
		}
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
	}

	/// <summary>
	/// First press in a disconnected slot only connects it. Later presses mark it ready, then check
	/// whether every connected slot is ready; disconnected slots are ignored by that check. For
	/// example, with slots 0 and 2 connected and ready and slots 1 and 3 empty, allReady stays true
	/// and ShowOptions is called. ShowOptions still needs at least two active players.
	/// </summary>
	private void OKPressed(MenuOptionsController.MenuSelectionType t, int playerIndex, bool primary)
	{
		if (!MultiplayerMenuLobbyLocal2Controller.connected[playerIndex])
		{
			MultiplayerMenuLobbyLocal2Controller.ready[playerIndex] = false;
			this.ConnectPlayer(playerIndex);
		}
		else
		{
			if (!MultiplayerMenuLobbyLocal2Controller.ready[playerIndex])
			{
				MultiplayerMenuLobbyLocal2Controller.ready[playerIndex] = true;
				MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
			}
			bool allReady = true;
			for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); i++)
			{
				if (MultiplayerMenuLobbyLocal2Controller.connected[i] && !MultiplayerMenuLobbyLocal2Controller.ready[i])
				{
					allReady = false;
				}
			}
			if (allReady)
			{
				this.ShowOptions();
			}
		}
	}

	/// <summary>
	/// Cancel steps back one level. A ready slot becomes unready. Otherwise the primary player gets
	/// a leave-lobby prompt, and any other connected slot is disconnected. Because the primary
	/// check comes first, the primary player is never disconnected by cancel.
	/// </summary>
	private void CancelPressed(MenuOptionsController.MenuSelectionType t, int playerIndex, bool primary)
	{
		if (MultiplayerMenuLobbyLocal2Controller.ready[playerIndex])
		{
			MultiplayerMenuLobbyLocal2Controller.ready[playerIndex] = false;
			MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
		}
		else if (primary)
		{
			// showingQuit blocks NotifyMenuSelectionChanged, and Update only re-enables menu input
			// once it is cleared. The prompt's OK and Cancel handlers (Quit and CancelQuit) end
			// this state.
			MultiplayerMenuLobbyLocal2Controller.showingQuit = true;
			this.disableMenuInput = true;
			OverlayMenuOKCANCELPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.Multiplayer_AREYOUSURELEAVELOBBY, false);
			OverlayMenuOKCANCELPromptMessage overlayMenuOKCANCELPromptMessage = (OverlayMenuOKCANCELPromptMessage)OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.OKCancelPromt, PoolPanicPlayerManager.Instance.GetPlayer(playerIndex), false);
			if (overlayMenuOKCANCELPromptMessage != null)
			{
				overlayMenuOKCANCELPromptMessage.OnOK += this.Quit;
				overlayMenuOKCANCELPromptMessage.OnCancel += this.CancelQuit;
			}
		}
		else if (MultiplayerMenuLobbyLocal2Controller.connected[playerIndex])
		{
			this.DisconnectPlayer(playerIndex);
		}
	}

	/// <summary>
	/// Input is dropped entirely after launch or while the quit prompt is open. One notification is
	/// also swallowed after delayInputAFrame is set, so the press that closed an overlay does not
	/// act again here.
	/// </summary>
	protected override void NotifyMenuSelectionChanged(MenuOptionsController.MenuSelectionType t, int playerIndex, bool primary)
	{
		if (MultiplayerMenuLobbyLocal2Controller.hasLaunched || MultiplayerMenuLobbyLocal2Controller.showingQuit)
		{
			return;
		}
		if (MultiplayerMenuLobbyLocal2Controller.delayInputAFrame)
		{
			MultiplayerMenuLobbyLocal2Controller.delayInputAFrame = false;
			return;
		}
		if (t == MenuOptionsController.MenuSelectionType.kOK)
		{
			this.OKPressed(t, playerIndex, primary);
		}
		else if (t == MenuOptionsController.MenuSelectionType.kCancel)
		{
			this.CancelPressed(t, playerIndex, primary);
		}
		else if (t == MenuOptionsController.MenuSelectionType.kInvite)
		{
			if (primary)
			{
				// Invites are sent only when the primary player presses and this machine is the
				// lobby host.
				if (NetLobbyManager.GetInstance().IsHost())
				{
					Core.GetInstance().GetSocialInvite().InviteFriends(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuInvite_INVITEFRIENDS, true), MultiplayerMenuSlotsController.GetNumInviteSlots());
				}
			}
		}
		else if (t == MenuOptionsController.MenuSelectionType.kUp)
		{
			// Changing hat always clears ready, so the player must confirm again. Up decrements
			// and wraps below 0 to the last unlocked hat; with no trophies that is index 5.
			MultiplayerMenuLobbyLocal2Controller.ready[playerIndex] = false;
			MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex]--;
			if (MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex] < 0)
			{
				MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex] = MultiplayerMenuLobbyLocal2Controller.GetMaxHatForPlayer(playerIndex, 9) - 1;
			}
		}
		else if (t == MenuOptionsController.MenuSelectionType.kDown)
		{
			// Down increments and wraps to 0 once it reaches the unlocked count, so with one
			// trophy the hats cycle 0 to 6.
			MultiplayerMenuLobbyLocal2Controller.ready[playerIndex] = false;
			MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex]++;
			if (MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex] >= MultiplayerMenuLobbyLocal2Controller.GetMaxHatForPlayer(playerIndex, 9))
			{
				MultiplayerMenuLobbyLocal2Controller.playerHatIndex[playerIndex] = 0;
			}
		}
		// Every handled or ignored selection type reaches this line, so any input that gets past
		// the early returns triggers a redraw.
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
	}

	/// <summary>
	/// The last three hats in the list unlock one per trophy. With the default size of 9: 0
	/// trophies gives 6 hats, 2 trophies gives 8, and 5 trophies is capped at 9.
	/// </summary>
	public static int GetMaxHatForPlayer(int p, int hatListSize = 9)
	{
		int trophyHats = 3;
		return hatListSize - trophyHats + Math.Min(MultiplayerMenuLobbyLocal2Controller.playerTrophies[p], trophyHats);
	}

	/// <summary>
	/// Leaves the prompt without acting. delayInputAFrame drops the next selection so the cancel
	/// press does not also act on the lobby.
	/// </summary>
	public void CancelQuit()
	{
		MultiplayerMenuLobbyLocal2Controller.delayInputAFrame = true;
		MultiplayerMenuLobbyLocal2Controller.showingQuit = false;
		this.disableMenuInput = false;
	}

	/// <summary>
	/// Stops further joins, unsubscribes from player events before the scene changes, clears lobby
	/// state through Reset, then loads the game-type menu scene.
	/// </summary>
	public void Quit()
	{
		this.disableMenuInput = false;
		PoolPanicPlayerManager.Instance.PreventPlayersBeingAdded(true);
		PoolPanicPlayerManager.Instance.OnPlayerAdded -= this.PoolPanicPlayerManager_OnPlayerAdded;
		PoolPanicPlayerManager.Instance.OnPlayerRemoved -= this.PoolPanicPlayerManager_OnPlayerRemoved;
		MultiplayerMenuLobbyLocal2Controller.Reset();
		GameController.LoadSceneAsync("level_Multiplayer_MenuGameType", true, true);
	}

	/// <summary>
	/// Per-frame driver. It re-enables input when idle, does the one-time initial setup, drops
	/// slots whose controller is gone, and handles the hold-to-clear wins icon. It then redraws if
	/// flagged, updates the start prompt, and refreshes controller displays whose connection state
	/// changed.
	/// </summary>
	private void Update()
	{
		if (!MultiplayerMenuLobbyLocal2Controller.hasLaunched && !MultiplayerMenuLobbyLocal2Controller.showingQuit)
		{
			this.disableMenuInput = false;
		}
		// Runs once after Start: slot 0 is connected automatically, the GUI does its initial pass
		// (trophy animation and trimming), and every controller display is set to match its slot.
		if (MultiplayerMenuLobbyLocal2Controller.triggerHelperClosed)
		{
			MultiplayerMenuLobbyLocal2Controller.triggerHelperClosed = false;
			this.ConnectPlayer(0);
			this.UpdateGUI(true);
			for (int i = 0; i < this.playerJoyConDisplay.Length; i++)
			{
				if (MultiplayerMenuLobbyLocal2Controller.connected[i])
				{
					this.playerJoyConDisplay[i].UpdateAfterControllerChange(false);
				}
				else
				{
					this.playerJoyConDisplay[i].UpdateAfterControllerChange(true);
				}
			}
		}
		// Starts at slot 1, so slot 0 is never dropped for losing its input device.
		for (int j = 1; j < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); j++)
		{
			PoolPanicPlayer player = PoolPanicGame.Instance.playerManager.GetPlayer(j);
			if (!player.HasInputDevice() && MultiplayerMenuLobbyLocal2Controller.connected[j])
			{
				this.DisconnectPlayer(j);
			}
		}
		// For slots with wins, holding the third button fills the bin icon at a third per second,
		// so it takes about three seconds. A full icon clears that slot's wins and trophies and
		// hides its trophies. Releasing early drains the icon at 4 per second. Slots without wins,
		// or disconnected slots, keep the icon empty.
		for (int k = 0; k < MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers(); k++)
		{
			PoolPanicPlayer player2 = PoolPanicGame.Instance.playerManager.GetPlayer(k);
			if (MultiplayerMenuLobbyLocal2Controller.playerWins[k] > 0 && MultiplayerMenuLobbyLocal2Controller.connected[k])
			{
				if (player2.Input.GetThirdButton())
				{
					this.playerGUIComponents[k].binIconImage.fillAmount += Time.deltaTime * 0.3333f;
					if (this.playerGUIComponents[k].binIconImage.fillAmount >= 1f)
					{
						this.playerGUIComponents[k].binIconImage.fillAmount = 0f;
						MultiplayerMenuLobbyLocal2Controller.playerWins[k] = 0;
						MultiplayerMenuLobbyLocal2Controller.playerTrophies[k] = 0;
						this.playerGUIComponents[k].trophyContainer.gameObject.SetActive(false);
						MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
					}
				}
				else if (this.playerGUIComponents[k].binIconImage.fillAmount > 0f)
				{
					this.playerGUIComponents[k].binIconImage.fillAmount -= Time.deltaTime * 4f;
				}
			}
			else
			{
				this.playerGUIComponents[k].binIconImage.fillAmount = 0f;
			}
		}
		if (MultiplayerMenuLobbyLocal2Controller.refreshGUI)
		{
			MultiplayerMenuLobbyLocal2Controller.refreshGUI = false;
			this.UpdateGUI(false);
		}
		this.UpdateStartMatchGUI();
		// lastConnected is compared with connected so a controller display is refreshed only on
		// the frame its slot's connection actually changes, not every frame.
		for (int l = 0; l < this.playerJoyConDisplay.Length; l++)
		{
			if (MultiplayerMenuLobbyLocal2Controller.connected[l] != MultiplayerMenuLobbyLocal2Controller.lastConnected[l])
			{
				MultiplayerMenuLobbyLocal2Controller.lastConnected[l] = MultiplayerMenuLobbyLocal2Controller.connected[l];
				if (MultiplayerMenuLobbyLocal2Controller.connected[l])
				{
					this.playerJoyConDisplay[l].UpdateAfterControllerChange(false);
				}
				else
				{
					this.playerJoyConDisplay[l].UpdateAfterControllerChange(true);
				}
			}
		}
		base.Update();
	}

	/// <summary>
	/// The start prompt flashes only while slot 0 is connected and at least two slots are active.
	/// The timer toggles visibility each time it runs out and adds 0.5 s, so the text blinks on and
	/// off every half second.
	/// </summary>
	private void UpdateStartMatchGUI()
	{
		if (MultiplayerMenuLobbyLocal2Controller.hasLaunched)
		{
			return;
		}
		if (MultiplayerMenuLobbyLocal2Controller.IsPrimaryPlayerActive() && MultiplayerMenuLobbyLocal2Controller.GetActivePlayers() > 1)
		{
			this.startMatchText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuLobby_STARTMATCH, true);
			this.startMatchFlashTimer -= Time.deltaTime;
			if (this.startMatchFlashTimer <= 0f)
			{
				this.startMatchText.enabled = !this.startMatchText.enabled;
				this.startMatchFlashTimer += 0.5f;
			}
		}
		else
		{
			this.startMatchText.enabled = false;
		}
	}

	/// <summary>
	/// Redraws every slot from the static arrays. Disconnected slots get a background at alpha 0.25
	/// and fully transparent foreground elements; connected slots are fully opaque. The
	/// initialUpdate pass also plays and trims trophies and should only run once per lobby entry,
	/// because it consumes playerWonMatch.
	/// </summary>
	private void UpdateGUI(bool initialUpdate = false)
	{
		for (int i = 0; i < this.playerGUIComponents.Length; i++)
		{
			int colourIndex = MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[i];
			MultiplayerMenuLobbyLocal2Controller.PlayerGUIComponents playerGUIComponents = this.playerGUIComponents[i];
			float backgroundAlpha = (!MultiplayerMenuLobbyLocal2Controller.connected[i]) ? 0.25f : 1f;
			float foregroundAlpha = (!MultiplayerMenuLobbyLocal2Controller.connected[i]) ? 0f : 1f;
			if (initialUpdate)
			{
				int trophyCount = MultiplayerMenuLobbyLocal2Controller.playerTrophies[i];
				// A pending match win becomes a trophy once here, and the flag is cleared. The
				// trophy at index count-1, clamped to the last child, drops in from 1500 units
				// above after a 2 second delay, bouncing over 2 seconds.
				if (MultiplayerMenuLobbyLocal2Controller.playerWonMatch[i])
				{
					MultiplayerMenuLobbyLocal2Controller.playerWonMatch[i] = false;
					MultiplayerMenuLobbyLocal2Controller.playerTrophies[i]++;
					trophyCount++;
					GameObject newTrophy = playerGUIComponents.trophyContainer.GetChild(Math.Min(trophyCount - 1, playerGUIComponents.trophyContainer.childCount - 1)).gameObject;
					if (newTrophy != null)
					{
						iTween.MoveFrom(newTrophy, iTween.Hash(new object[]
						{
							"x",
							newTrophy.transform.position.x,
							"y",
							newTrophy.transform.position.y + 1500f,
							"z",
							newTrophy.transform.position.z,
							"time",
							2f,
							"delay",
							2f,
							"easeType",
							iTween.EaseType.easeOutBounce
						}));
					}
				}
				// Hides trophy objects beyond the count. For example, with 3 children and 1
				// trophy, children 2 and 1 are hidden and child 0 stays visible.
				if (trophyCount < playerGUIComponents.trophyContainer.childCount)
				{
					int childIndex = playerGUIComponents.trophyContainer.childCount;
					while (--childIndex >= trophyCount)
					{
						playerGUIComponents.trophyContainer.GetChild(childIndex).gameObject.SetActive(false);
					}
				}
			}
			playerGUIComponents.teamColBG.color = this.SetAlpha(playerGUIComponents.teamColBG.color, backgroundAlpha);
			if (playerGUIComponents.pressStartText != null && playerGUIComponents.pressStartText.gameObject != null)
			{
				playerGUIComponents.pressStartText.gameObject.SetActive(!MultiplayerMenuLobbyLocal2Controller.connected[i]);
			}
			if (playerGUIComponents.continueImage != null && playerGUIComponents.continueImage.gameObject != null)
			{
				playerGUIComponents.continueImage.gameObject.SetActive(false);
			}
			playerGUIComponents.playerNameText.color = this.SetAlpha(playerGUIComponents.playerNameText.color, foregroundAlpha);
			playerGUIComponents.scoreValueText.color = this.SetAlpha(playerGUIComponents.scoreValueText.color, foregroundAlpha);
			playerGUIComponents.scoreText.color = this.SetAlpha(playerGUIComponents.scoreText.color, foregroundAlpha);
			playerGUIComponents.arrowLeft.color = this.SetAlpha(playerGUIComponents.arrowLeft.color, foregroundAlpha);
			playerGUIComponents.arrowRight.color = this.SetAlpha(playerGUIComponents.arrowLeft.color, foregroundAlpha);
			playerGUIComponents.arrowUp.color = this.SetAlpha(playerGUIComponents.arrowLeft.color, foregroundAlpha);
			playerGUIComponents.arrowDown.color = this.SetAlpha(playerGUIComponents.arrowLeft.color, foregroundAlpha);
			playerGUIComponents.hat.color = this.SetAlpha(playerGUIComponents.hat.color, foregroundAlpha);
			playerGUIComponents.teamColBG.sprite = this.teamTextures.teamTextures[colourIndex].teamColorBg;
			if (playerGUIComponents.pressStartText != null && playerGUIComponents.pressStartText.gameObject != null)
			{
				playerGUIComponents.pressStartText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_PRESSBUTTONTOJOIN, true);
			}
			playerGUIComponents.playerNameText.text = PoolPanicLanguage.GetText(this.teamTextures.teamTextures[colourIndex].teamName, false);
			playerGUIComponents.scoreText.text = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuSlotLocalType_WINS, true);
			playerGUIComponents.scoreValueText.text = MultiplayerMenuLobbyLocal2Controller.playerTrophies[i].ToString();
			// The hat sprite comes from the slot's team colour set, using the slot's hat index.
			// The index must be below that set's hatTextures length.
			playerGUIComponents.hat.sprite = this.teamTextures.teamTextures[colourIndex].hatTextures[MultiplayerMenuLobbyLocal2Controller.playerHatIndex[i]];
			Vector2 size = new Vector2(this.teamTextures.teamTextures[colourIndex].hatTextures[MultiplayerMenuLobbyLocal2Controller.playerHatIndex[i]].rect.width, this.teamTextures.teamTextures[colourIndex].hatTextures[MultiplayerMenuLobbyLocal2Controller.playerHatIndex[i]].rect.height);
			if (playerGUIComponents.hat.rectTransform != null)
			{
				playerGUIComponents.hat.rectTransform.sizeDelta = size;
			}
			// Converts the sprite's pixel pivot into the 0 to 1 pivot a RectTransform expects. For
			// example, a 100 by 50 size at 1 pixel per unit with a sprite pivot of (50, 0) gives a
			// pivot of (0.5, 0).
			Vector2 sizeInPixels = playerGUIComponents.hat.rectTransform.sizeDelta;
			sizeInPixels *= playerGUIComponents.hat.pixelsPerUnit;
			Vector2 pivot = playerGUIComponents.hat.sprite.pivot;
			Vector2 normalisedPivot = new Vector2(pivot.x / sizeInPixels.x, pivot.y / sizeInPixels.y);
			playerGUIComponents.hat.rectTransform.pivot = normalisedPivot;
			playerGUIComponents.highlight.enabled = MultiplayerMenuLobbyLocal2Controller.connected[i];
			// The ball character is toggled only when its active state differs. When it appears,
			// its body, legs and face layers start at random points so connected players do not
			// animate in step.
			if (playerGUIComponents.ballBody.activeSelf != MultiplayerMenuLobbyLocal2Controller.connected[i])
			{
				playerGUIComponents.ballBody.SetActive(MultiplayerMenuLobbyLocal2Controller.connected[i]);
				if (MultiplayerMenuLobbyLocal2Controller.connected[i])
				{
					Animator ballAnimator = playerGUIComponents.ballBody.GetComponent<Animator>();
					if (ballAnimator != null)
					{
						ballAnimator.Play("MultiplayerMenuBallPerson", 0, UnityEngine.Random.value);
						ballAnimator.Play("MultiplayerMenuBallPersonLegs", 1, UnityEngine.Random.value);
						ballAnimator.Play("MultiplayerMenuBallPersonFace", 2, UnityEngine.Random.value);
					}
				}
			}
			if (MultiplayerMenuLobbyLocal2Controller.connected[i])
			{
				playerGUIComponents.readyIconImage.sprite = ((!MultiplayerMenuLobbyLocal2Controller.ready[i]) ? this.ReadyBadSprite : this.ReadyGoodSprite);
			}
			else
			{
				playerGUIComponents.readyIconImage.sprite = this.ReadyDisconnectedSprite;
			}
			// After launch, ShowOptions has hidden the arrows, so redraws leave them hidden.
			if (!MultiplayerMenuLobbyLocal2Controller.hasLaunched)
			{
				this.ShowArrow(playerGUIComponents, MultiplayerMenuLobbyLocal2Controller.connected[i]);
			}
		}
	}

	/// <summary>
	/// Only the up and down arrows are ever shown, matching the hat cycling in
	/// NotifyMenuSelectionChanged; left and right stay disabled.
	/// </summary>
	private void ShowArrow(MultiplayerMenuLobbyLocal2Controller.PlayerGUIComponents pgc, bool show)
	{
		pgc.arrowLeft.enabled = false;
		pgc.arrowRight.enabled = false;
		pgc.arrowUp.enabled = show;
		pgc.arrowDown.enabled = show;
	}

	private Color SetAlpha(Color c, float a)
	{
		c.a = a;
		return c;
	}

	public static bool IsPrimaryPlayerActive()
	{
		return MultiplayerMenuLobbyLocal2Controller.connected[0];
	}

	public static bool IsPlayerActive(int index)
	{
		return MultiplayerMenuLobbyLocal2Controller.connected[index];
	}

	/// <summary>
	/// Starts from the maximum and subtracts one per disconnected slot among slots 0 to 3. For
	/// example, connected {true, false, true, false} gives 4 - 0 - 1 - 0 - 1 = 2.
	/// </summary>
	public static int GetActivePlayers()
	{
		return MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers() - ((!MultiplayerMenuLobbyLocal2Controller.connected[0]) ? 1 : 0) - ((!MultiplayerMenuLobbyLocal2Controller.connected[1]) ? 1 : 0) - ((!MultiplayerMenuLobbyLocal2Controller.connected[2]) ? 1 : 0) - ((!MultiplayerMenuLobbyLocal2Controller.connected[3]) ? 1 : 0);
	}

	public static int GetMaxPlayers()
	{
		return 4;
	}

	/// <summary>
	/// Captures each slot's current team colour, hat, hat offset, backgrounds, cue texture,
	/// spotlight and localised team name into arrays, then hands them to MultiplayerMenuLevelData
	/// in one call. This is done for every GUI slot, including unconnected ones.
	/// </summary>
	public void StorePlayerSettings()
	{
		Color[] teamColours = new Color[this.playerGUIComponents.Length];
		Sprite[] playerHats = new Sprite[this.playerGUIComponents.Length];
		Vector3[] hatOffsets = new Vector3[this.playerGUIComponents.Length];
		Sprite[] teamBGs = new Sprite[this.playerGUIComponents.Length];
		Sprite[] teamBars = new Sprite[this.playerGUIComponents.Length];
		Texture[] cueTextures = new Texture[this.playerGUIComponents.Length];
		Sprite[] teamSpotlights = new Sprite[this.playerGUIComponents.Length];
		string[] playerNames = new string[this.playerGUIComponents.Length];
		for (int i = 0; i < this.playerGUIComponents.Length; i++)
		{
			teamColours[i] = this.GetPlayerColour(i);
			playerHats[i] = this.GetPlayerHatSprite(i);
			hatOffsets[i] = this.GetPlayerHatOffset(i);
			teamBGs[i] = this.GetPlayerTeamBG(i);
			teamBars[i] = this.GetPlayerTeamBar(i);
			cueTextures[i] = this.GetPlayerCueTexture(i);
			teamSpotlights[i] = this.GetPlayerTeamSpotLight(i);
			playerNames[i] = PoolPanicLanguage.GetText(this.GetPlayerName(i), false);
		}
		MultiplayerMenuLevelData.StorePlayerSettings(teamColours, playerHats, hatOffsets, teamBGs, teamBars, cueTextures, teamSpotlights, playerNames);
	}

	/// <summary>
	/// Sets the level type and round count for the current mode and prepares random level progress.
	/// Random mode uses the puzzle count (5) and table mode the table count (1); any other mode
	/// leaves everything unchanged.
	/// </summary>
	public static void PrepareMatch()
	{
		if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
		{
			MultiplayerMenuLevelData.gameType = MultiplayerMenuLevelData.LevelType.kRandom;
			MultiplayerMenuLevelData.roundCount = MultiplayerMenuLobbyLocal2Controller.PUZZLE_ROUND_COUNT;
			NetRandomLevelProgress.PrepareForMatch();
		}
		else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
		{
			MultiplayerMenuLevelData.gameType = MultiplayerMenuLevelData.LevelType.kTable2;
			MultiplayerMenuLevelData.roundCount = MultiplayerMenuLobbyLocal2Controller.TABLE_ROUND_COUNT;
			NetRandomLevelProgress.PrepareForMatch();
		}
	}

	/// <summary>
	/// Shows a loading overlay owned by player 0, then starts the match. Random mode goes through
	/// NetRandomLevelProgress and table mode through NetLevelProgress. Other modes only show the
	/// overlay.
	/// </summary>
	public static void StartMatch()
	{
		OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING, true);
		OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
		if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
		{
			MultiplayerMenuLevelData.gameType = MultiplayerMenuLevelData.LevelType.kRandom;
			NetRandomLevelProgress.StartRandomMatch();
		}
		else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
		{
			MultiplayerMenuLevelData.gameType = MultiplayerMenuLevelData.LevelType.kTable2;
			NetLevelProgress.StartMatch();
		}
	}

	/// <summary>
	/// Needs at least two active players and no launch already in progress. hasLaunched then blocks
	/// lobby input until ReturnedToScreen clears it. Settings are stored before the overlay opens,
	/// so the match uses the choices made at this moment.
	/// </summary>
	private void ShowOptions()
	{
		if (MultiplayerMenuLobbyLocal2Controller.GetActivePlayers() > 1 && !MultiplayerMenuLobbyLocal2Controller.hasLaunched)
		{
			MultiplayerMenuLobbyLocal2Controller.hasLaunched = true;
			this.disableMenuInput = true;
			this.StorePlayerSettings();
			for (int i = 0; i < this.playerGUIComponents.Length; i++)
			{
				this.ShowArrow(this.playerGUIComponents[i], false);
			}
			this.startMatchText.enabled = false;
			if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
			{
				OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetMatchOptions, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
			}
			else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
			{
				OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InNetMatchTableOptions, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
			}
		}
	}

	/// <summary>
	/// Called on entering or coming back to the lobby. All slots go back to not ready, and the
	/// launch and quit flags are cleared so input is accepted again. Connections, hats and trophies
	/// are kept.
	/// </summary>
	public static void ReturnedToScreen(bool delayInput = true)
	{
		if (delayInput)
		{
			MultiplayerMenuLobbyLocal2Controller.delayInputAFrame = true;
		}
		for (int i = 0; i < MultiplayerMenuLobbyLocal2Controller.ready.Length; i++)
		{
			MultiplayerMenuLobbyLocal2Controller.ready[i] = false;
		}
		MultiplayerMenuLobbyLocal2Controller.hasLaunched = false;
		MultiplayerMenuLobbyLocal2Controller.showingQuit = false;
		MultiplayerMenuLobbyLocal2Controller.refreshGUI = true;
	}

	/// <summary>
	/// Each of these getters looks up the slot's colour index in teamTextures, so they require a
	/// valid slot index and a matching entry in the team texture list.
	/// </summary>
	public Sprite GetPlayerTeamSpotLight(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamSpotlightSprite;
	}

	public Sprite GetPlayerTeamBG(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamColorBg;
	}

	public Texture GetPlayerCueTexture(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamCueTexture;
	}

	public PoolPanicLanguage.Words GetPlayerName(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamName;
	}

	public Sprite GetPlayerTeamBar(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamColorBar;
	}

	public Color GetPlayerColour(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].teamColor;
	}

	/// <summary>
	/// Uses both the slot's colour index and its hat index, so the chosen hat must exist in that
	/// colour's hatTextures.
	/// </summary>
	public Sprite GetPlayerHatSprite(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].hatTextures[MultiplayerMenuLobbyLocal2Controller.playerHatIndex[index]];
	}

	public Vector3 GetPlayerHatOffset(int index)
	{
		return this.teamTextures.teamTextures[MultiplayerMenuLobbyLocal2Controller.playerColoursIndex[index]].hatOffsets[MultiplayerMenuLobbyLocal2Controller.playerHatIndex[index]];
	}

	/// <summary>
	/// These static accessors do no range checks; an index outside 0 to 3 throws.
	/// </summary>
	public static void SetPlayerRoundScore(int index, int score)
	{
		MultiplayerMenuLobbyLocal2Controller.roundScores[index] = score;
	}

	public static int GetPlayerRoundScore(int index)
	{
		return MultiplayerMenuLobbyLocal2Controller.roundScores[index];
	}

	public static void SetPlayerScore(int index, int score)
	{
		MultiplayerMenuLobbyLocal2Controller.playerScores[index] = score;
	}

	public static int GetPlayerScore(int index)
	{
		return MultiplayerMenuLobbyLocal2Controller.playerScores[index];
	}

	public static void SetPlayerWins(int index, int wins)
	{
		MultiplayerMenuLobbyLocal2Controller.playerWins[index] = wins;
	}

	public static int GetPlayerWins(int index)
	{
		return MultiplayerMenuLobbyLocal2Controller.playerWins[index];
	}

	public static void SetPlayerWonMatch(int index, bool win)
	{
		MultiplayerMenuLobbyLocal2Controller.playerWonMatch[index] = win;
	}

	private static MultiplayerMenuLobbyLocal2Controller instance = null;

	/// <summary>
	/// Round count used for random (puzzle) matches and as the default on lobby entry.
	/// </summary>
	private static int PUZZLE_ROUND_COUNT = 5;

	/// <summary>
	/// Round count used for table matches.
	/// </summary>
	private static int TABLE_ROUND_COUNT = 1;

	[HideInInspector]
	public static bool[] connected = new bool[4];

	/// <summary>
	/// Connection state last pushed to the controller displays; Update compares it with connected
	/// to detect changes.
	/// </summary>
	public static bool[] lastConnected = new bool[4];

	/// <summary>
	/// Per-slot ready flag. It is cleared whenever a slot connects, changes hat, cancels, or the
	/// lobby is re-entered.
	/// </summary>
	internal static bool[] ready = new bool[4];

	[HideInInspector]
	public static int[] playerColoursIndex = new int[]
	{
		0,
		1,
		2,
		3
	};

	[HideInInspector]
	public static int[] playerHatIndex = new int[]
	{
		0,
		1,
		2,
		3
	};

	private static int[] playerScores = new int[4];

	/// <summary>
	/// A nonzero value enables the hold-to-clear bin icon for that slot.
	/// </summary>
	private static int[] playerWins = new int[4];

	/// <summary>
	/// Trophies shown as the slot's win count; they also unlock up to three extra hats.
	/// </summary>
	private static int[] playerTrophies = new int[4];

	/// <summary>
	/// Set from outside after a match; the next initial GUI pass turns it into one trophy and
	/// clears it.
	/// </summary>
	private static bool[] playerWonMatch = new bool[4];

	private static int[] roundScores = new int[4];

	[HideInInspector]
	public static MultiplayerMenuLevelData.LevelType[] gameTypes = new MultiplayerMenuLevelData.LevelType[]
	{
		MultiplayerMenuLevelData.LevelType.kAny,
		MultiplayerMenuLevelData.LevelType.kAny,
		MultiplayerMenuLevelData.LevelType.kAny,
		MultiplayerMenuLevelData.LevelType.kAny
	};

	/// <summary>
	/// When true, the next selection notification is discarded and the flag is reset.
	/// </summary>
	private static bool delayInputAFrame = false;

	/// <summary>
	/// True from ShowOptions until ReturnedToScreen; while set, lobby input is ignored and arrows
	/// and start text stay hidden.
	/// </summary>
	private static bool hasLaunched = false;

	/// <summary>
	/// True while the leave-lobby prompt is open; blocks input and keeps menu input disabled.
	/// </summary>
	private static bool showingQuit = false;

	/// <summary>
	/// Dirty flag set by input handlers and read by Update, which redraws at most once per frame.
	/// </summary>
	private static bool refreshGUI = false;

	/// <summary>
	/// One-shot flag set in Start and consumed by the first Update to do the initial connect and
	/// GUI pass.
	/// </summary>
	private static bool triggerHelperClosed = false;

	/// <summary>
	/// Per-team sprites, colours, names, cue textures and hat lists, indexed by playerColoursIndex.
	/// </summary>
	public MultiplayerTeamTextures teamTextures;

	/// <summary>
	/// One entry per slot; UpdateGUI and StorePlayerSettings iterate its length, while the static
	/// arrays hold four entries.
	/// </summary>
	public MultiplayerMenuLobbyLocal2Controller.PlayerGUIComponents[] playerGUIComponents;

	public MultiplayerMenuSwitchSingleJoyConDisplay[] playerJoyConDisplay;

	/// <summary>
	/// Countdown for the start prompt blink, in seconds.
	/// </summary>
	private float startMatchFlashTimer = 0.5f;

	public Text startMatchText;

	public Sprite ReadyGoodSprite;

	public Sprite ReadyBadSprite;

	public Sprite ReadyDisconnectedSprite;

	public Sprite vsTableModeIcon;

	public Sprite vsPartyModeIcon;

	public Image modeHeaderIcon;

	[Serializable]
	public class PlayerGUIComponents
	{
		public GameObject ballBody;

		public Image highlight;

		public Image teamColBG;

		public Image teamColBar;

		public Image hat;

		public Image arrowLeft;

		public Image arrowRight;

		public Image arrowUp;

		public Image arrowDown;

		public Text pressStartText;

		public Image continueImage;

		public Text playerNameText;

		public Text teamText;

		public Text teamValueText;

		public Text scoreText;

		public Text scoreValueText;

		public Transform trophyContainer;

		public Image readyIconImage;

		/// <summary>
		/// Fill amount shows progress of the hold-to-clear-wins action.
		/// </summary>
		public Image binIconImage;
	}
}
