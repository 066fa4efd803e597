/*
 * Pause overlay for multiplayer matches. On open it records four control flags for each connected
 * player's ball, disables them and fills a UI slot per connected player. Leaving through continue,
 * back, lobby or menu restores the recorded flags with CloseLocal. The static isShown flag reports
 * whether this pause is up.
 */
using EndlessMode;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuInNetGamePause : OverlayMenuBaseController
{
    public Image controllerSpriteRenderer;
    /// <summary>
    /// One entry per white ball by index, holding disablePlayerControl, canRun, disableFire and
    /// disableAim in that order; it is null for balls that were skipped.
    /// </summary>
    private bool[][] origPlayeSettings;
    public static bool isShown = false;

    public GameObject[] playerSlots;
    public GameObject[] playerSlotsContent;
    public OverlayMultiplayerPausePlayer[] playerSlotsOverlayMultiplayerPausePlayerContent;
    public GameObject playerSlotAsset;

    public OverlayMenuInNetGamePause()
    {

    }

    protected override void OnOpen()
    {
        // Copies WhiteBalls so that indices match between OnOpen and CloseLocal, and the connected
        // array is indexed the same way.
        List<BallPerson> balls = new List<BallPerson>(BallPerson.WhiteBalls);
        origPlayeSettings = new bool[balls.Count][];
        int j = 0;
        playerSlotsContent = new GameObject[balls.Count];
        playerSlotsOverlayMultiplayerPausePlayerContent = new OverlayMultiplayerPausePlayer[balls.Count];
        for (int i = 0; i < origPlayeSettings.Length; i++)
        {
            if (!MultiplayerMenuLobbyLocal2Controller.connected[i] ||
                    balls[i] == null) continue;
       
            WhiteBallController whiteBallController = balls[i].whiteBallController;

            origPlayeSettings[i] = new bool[4];

            // j counts only the players that were placed, so slots fill consecutive entries in
            // playerSlots even when indices are skipped; for example, with players 0 and 2
            // connected they use slots 0 and 1.
            playerSlotsContent[i] = Instantiate(playerSlotAsset, playerSlots[j].transform, false);
            playerSlotsOverlayMultiplayerPausePlayerContent[i] = playerSlotsContent[i].GetComponent<OverlayMultiplayerPausePlayer>();
            playerSlotsOverlayMultiplayerPausePlayerContent[i].player = whiteBallController.player;

            ++j;

            // Inactive balls get a slot, but their stored flags stay false and their controls are
            // left unchanged; CloseLocal also skips them.
            if (!balls[i].gameObject.activeSelf)
            {
                continue;
            }

            origPlayeSettings[i][0] = whiteBallController.disablePlayerControl;
            origPlayeSettings[i][1] = whiteBallController.canRun;
            origPlayeSettings[i][2] = whiteBallController.disableFire;
            origPlayeSettings[i][3] = whiteBallController.disableAim;

            whiteBallController.disablePlayerControl = true;
            whiteBallController.canRun = false;
            whiteBallController.disableFire = true;
            whiteBallController.disableAim = true;
        }

        isShown = true;

        base.OnOpen();
    }
    /// <summary>
    /// Empty override: it replaces the base keyboard and controller navigation, so this overlay
    /// does no per-frame input polling.
    /// </summary>
    public override void Update()
    {
    }
    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);
        switch (name)
        {
            case "continue":

                CloseLocal();

                Close();
                isShown = false;
                break;
            case "quit_to_lobby":

                // Closes every overlay, shows a loading message for player 0, and loads the online
                // lobby through the lobby manager or the local lobby scene directly, depending on
                // the lobby type.
                isShown = false;
                OverlayMenuBaseController.CloseAll();
                OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING, true);
                OverlayMenuNetGameInfoMessage.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0), true);

                if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
                {
                    NetLobbyManager.GetInstance().LoadLevelSync("level_Multiplayer_MenuLobby");
                }
                else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
                {
                    UnityEngine.SceneManagement.SceneManager.LoadScene("level_Multiplayer_MenuLobbyLocal2");
                }

                CloseLocal();
                Close();
                break;
            case "quit_to_menu":
       
                // For local lobbies, the local lobby state is reset before the game is left and
                // the main menu loads.
                isShown = false;
                OverlayMenuBaseController.CloseAll();

                   
                if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
                {
                    MultiplayerMenuLobbyLocal2Controller.Reset();
                }

                NetLobbyManager.GetInstance().LeaveGame();

                CloseLocal();
                GameController.LoadMainMenu(true);
                Close();
                break;
        }
    }
    /// <summary>
    /// The stored flags are restored before the base method closes the overlay.
    /// </summary>
    public override void NotifyBackPressed()
    {
        CloseLocal();
        base.NotifyBackPressed();
        isShown = false;
    }
    /// <summary>
    /// Restores the recorded control flags to each active ball that has a snapshot; null balls,
    /// inactive balls and balls without a snapshot are skipped.
    /// </summary>
    private void CloseLocal ()
    {
        List<BallPerson> balls = new List<BallPerson>(BallPerson.WhiteBalls);
        for (int i = 0; i < origPlayeSettings.Length; i++)
        {
            if (balls[i] == null ||
                (balls[i] != null && !balls[i].gameObject.activeSelf)) continue;
            
            BallPerson ballWhite = balls[i];
            if (ballWhite == null || origPlayeSettings[i] == null)
            {
                continue;
            }

            WhiteBallController whiteBallController = balls[i].whiteBallController;

            whiteBallController.disablePlayerControl = origPlayeSettings[i][0];
            whiteBallController.canRun = origPlayeSettings[i][1];
            whiteBallController.disableFire = origPlayeSettings[i][2];
            whiteBallController.disableAim = origPlayeSettings[i][3];
        }
    }
}
