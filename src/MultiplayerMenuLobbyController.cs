/*
 * Drives a four-slot multiplayer lobby screen. Each frame it polls the lobby manager for which
 * slots are joined, and when that or a player's options change it redraws every slot's team
 * colour, hat, name and win count. Menu input from the local player cycles their hat, opens friend
 * invites (host only), leaves the lobby, or, for a host with at least two players, copies the
 * chosen visuals into MultiplayerMenuLevelData and starts a table or random match. Scores, wins
 * and trophies live in static arrays that outlast the screen. The host marks them dirty on change,
 * BuildInLevelMessages sends one LobbyPlayerScore per slot, and OnHandleInLevelMsgsRcvd applies
 * the ones it receives.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Rugs;
using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs.XNet.Matchmaking;

/// <summary>
/// MultiplayerMenuLobbyController holds everything together from the main screen selection for matchmaking whether it's
/// localsplit, unlimited or lan matches.
/// </summary>
public class MultiplayerMenuLobbyController : MenuOptionsController
{
    /// <summary>
    /// One entry per team colour, picked by a playerColoursIndex value; hatTextures and hatOffsets
    /// are parallel arrays, both indexed by playerHatIndex.
    /// </summary>
    [Serializable]
    public class TeamTextures
    {
        public PoolPanicLanguage.Words teamName;    // Team Name.
        public Color teamColor;                     // General team colour.
        public Sprite teamColorBg;                  // Lit BG color.
        public Sprite teamColorBar;                 // Desaturated BG color (unlit)
        public Sprite teamSpotlightSprite;          // Spotlight for team colours.
        public Sprite[] hatTextures;                // Hat texture setup
        public Vector3[] hatOffsets;                // Hat offsets
        public Texture teamCueTexture;              // Cue texture for use. Not a sprite for ease of use ingame
    }

    /// <summary>
    /// Widgets for one on-screen slot; the slot index also indexes the four-element static arrays,
    /// so entries beyond four have no data behind them.
    /// </summary>
    [Serializable]
    public class PlayerGUIComponents
    {
        public GameObject ballBody;
        public Image highlight;
        public Image teamColBG;
        public Image teamColBar;
        public Image hat;
        public Image arrowLeft, arrowRight, arrowUp, arrowDown;
        public Text playerNameText;
        public Text teamText;
        public Text teamValueText;
        public Text scoreText;
        public Text scoreValueText;
    }

    /// <summary>
    /// Chosen by StartMatch from MultiplayerMenuLevelData.gameMode.
    /// </summary>
    public enum MatchMode
    {
        kNormal = 0,
        kRandom
    }

    public TeamTextures[] teamTextures;
    public PlayerGUIComponents[] playerGUIComponents;
    
    [HideInInspector]
    public static MatchMode matchmode = MatchMode.kNormal;
    /// <summary>
    /// Copied into MultiplayerMenuLevelData.roundCount on Start.
    /// </summary>
    private int FIXED_ROUND_COUNT = 5;

    /// <summary>
    /// Maps each slot to a teamTextures index; the default gives every slot its own team, and
    /// ValidateGUIData resets out-of-range values to 0.
    /// </summary>
    [HideInInspector]
    public static int[] playerColoursIndex = { 0, 1, 2, 3 };
    /// <summary>
    /// Index into the hatTextures of the slot's team; wrapped by the up/down handlers and reset to
    /// 0 by ValidateGUIData when out of range.
    /// </summary>
    [HideInInspector]
    public static int[] playerHatIndex = { 0, 1, 2, 3 };

    /// <summary>
    /// Static so the values survive scene loads between the lobby and levels; all are sized for
    /// four slots.
    /// </summary>
    private static int[] playerScores = new int[4];
    private static int[] playerWins = new int[4];
    private static int[] playerTrophies = new int[4];
    private static bool[] playerWonMatch = new bool[4];
    private static int[] roundScores = new int[4];

    /// <summary>
    /// Written only through SetPlayerOptions.
    /// </summary>
    [HideInInspector]
    public static MultiplayerMenuLevelData.LevelType[] gameTypes = { MultiplayerMenuLevelData.LevelType.kAny, MultiplayerMenuLevelData.LevelType.kAny, MultiplayerMenuLevelData.LevelType.kAny, MultiplayerMenuLevelData.LevelType.kAny };
    /// <summary>
    /// Rebuilt every Update from whether each slot's connection state is kJoined.
    /// </summary>
    [HideInInspector]
    public bool[] connected = new bool[4];
    [HideInInspector]
    public string[] names = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };
    [HideInInspector]
    public bool manuallyQuit;
    
    /// <summary>
    /// Dirty flag: set when a score or win count changes, cleared when BuildInLevelMessages sends
    /// them.
    /// </summary>
    private static bool sendScoresToClients = false;
    /// <summary>
    /// Stops a second OK press from launching the match twice.
    /// </summary>
    private bool hasLaunched;
    
    /// <summary>
    /// Static so the static SetPlayerOptions can request a redraw; Update consumes it.
    /// </summary>
    private static bool refreshGUI = false;

    /// <summary>
    /// Overlays close before base setup, and the round count is fixed before the first draw.
    /// </summary>
    public void Start()
    {
        OverlayMenuBaseController.CloseAll();

        base.Start();

        gameObject.AddComponent<NetGameLobbyController>();

        MultiplayerMenuLevelData.roundCount = FIXED_ROUND_COUNT;
        
        UpdateGUI();
    }
    
    /// <summary>
    /// Out-of-range slots are ignored; the colour and hat values are not checked here, but
    /// ValidateGUIData clamps them on the next redraw.
    /// </summary>
    public static void SetPlayerOptions(int index, MultiplayerMenuLevelData.LevelType gt, int colour, int hat)
    {
        if (index < 0 || index >= 4)
            return;
        
        refreshGUI = true;
        gameTypes[index] = gt;
        playerColoursIndex[index] = colour;
        playerHatIndex[index] = hat;
    }

    protected override void NotifyMenuSelectionChanged(MenuSelectionType t, int playerIndex, bool primary)
    {
        // Non-primary selections are dropped entirely, so they never trigger a redraw.
        if (!primary)
            return;
            
        // Slot index of this machine's player; hat changes apply only to it.
        int local = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();
        
        if (t == MenuSelectionType.kOK)
        {
            StartMatch();
        }
        else if (t == MenuSelectionType.kCancel)
        {
            Quit();
        }
        else if (t == MenuSelectionType.kInvite)
        {
            // Only the host sends invites, sized by the free invite slots.
            if (NetLobbyManager.GetInstance().IsHost())
            {
                Core.GetInstance().GetSocialInvite().InviteFriends(PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuInvite_INVITEFRIENDS, true), MultiplayerMenuSlotsController.GetNumInviteSlots());
            }
        }
        else if (t == MenuSelectionType.kUp)
        {
            // Wraps downward: with four hats, index 0 goes to -1 and then to 3.
            playerHatIndex[local]--;
            
            if (playerHatIndex[local] < 0)
            {
                playerHatIndex[local] = teamTextures[local].hatTextures.Length - 1;
            }
        }
        else if (t == MenuSelectionType.kDown)
        {
            playerHatIndex[local]++;

            if (playerHatIndex[local] >= teamTextures[local].hatTextures.Length)
            {
                playerHatIndex[local] = 0;
            }
        }

        // Runs after every primary selection, including OK and Cancel.
        UpdateGUI();
    }

    private void Quit()
    {
        // Set before leaving, whether or not Leave succeeds.
        manuallyQuit = true;

        Lobby lobby = Core.GetInstance().GetMatchmaking().GetCurrentLobby();

        if (lobby != null)
        {
            // The overlay appears only when Leave reports failure; the message and level name are
            // set first so the overlay can read them.
            if (Result.IsFailure(Core.GetInstance().GetMatchmaking().Leave(lobby)))
            {
                OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LEAVING, true);
                OverlayMenuNetGameInfoMessage.levelLoad = "level_Multiplayer_MenuSlots";

                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
            }
        }
    }

    /// <summary>
    /// Polls every slot's connection state and redraws only when some slot changed or a redraw was
    /// requested.
    /// </summary>
    private void Update()
    {
        for (int i = 0; i < connected.Length; i++)
        {
            bool last = connected[i];

            connected[i] = NetLobbyManager.GetInstance().GetConnectManagerConnectionState(i) == NetConnectionManager.ConnectionState.kJoined;

            if (last != connected[i])
                refreshGUI = true;
        }

        if (refreshGUI)
        {
            refreshGUI = false;
            UpdateGUI();
        }

        // The base update runs after this frame's connection changes are applied.
        base.Update();
    }

    /// <summary>
    /// Validates names and indexes first, so every array lookup below stays in range.
    /// </summary>
    private void UpdateGUI()
    {
        ValidateGUIData();
            
        int local = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();

        for (int i = 0; i < playerGUIComponents.Length; i++)
        {
            int gameColour = playerColoursIndex[i];
            PlayerGUIComponents c = playerGUIComponents[i];

            // Slots without a joined player are drawn at quarter opacity.
            float alpha = connected[i] ? 1.0f : 0.25f;

            // Alpha visible.
            c.teamColBG.color = SetAlpha(c.teamColBG.color, alpha);
            c.teamColBar.color = SetAlpha(c.teamColBar.color, alpha);
            c.playerNameText.color = SetAlpha(c.playerNameText.color, alpha);
            c.teamValueText.color = SetAlpha(c.teamValueText.color, alpha);
            c.scoreValueText.color = SetAlpha(c.scoreValueText.color, alpha);
            c.teamText.color = SetAlpha(c.teamText.color, alpha);
            c.scoreText.color = SetAlpha(c.scoreText.color, alpha);
            c.hat.color = SetAlpha(c.hat.color, alpha);

            // Fixed GUI.
            c.teamColBG.sprite = teamTextures[gameColour].teamColorBg;
            c.teamColBar.sprite = teamTextures[gameColour].teamColorBar;

            // GUI
            c.playerNameText.text = names[i];
            c.teamValueText.text = PoolPanicLanguage.GetText(teamTextures[gameColour].teamName, true);
            // Wins are zero-padded to six digits, e.g. 12 shows as "000012".
            c.scoreValueText.text = playerWins[i].ToString("000000");
            c.hat.sprite = teamTextures[gameColour].hatTextures[playerHatIndex[i]];

            // Hat needs forcing to a certain size to maintain hat proportion.
            Vector2 newSize = new Vector2(teamTextures[gameColour].hatTextures[playerHatIndex[i]].rect.width, teamTextures[gameColour].hatTextures[playerHatIndex[i]].rect.height);
            c.hat.rectTransform.sizeDelta = newSize;

            // Only the local slot gets the highlight and the hat arrows.
            c.highlight.enabled = (i == local);
            c.ballBody.SetActive(connected[i]);

            ShowArrow(c, i == local);
        }
    }

    /// <summary>
    /// Hacked method to show and hide the arrows with respect to the local player and rather than array index.
    /// </summary>
    private void ShowArrow(PlayerGUIComponents pgc, bool show)
    {
        // Left and right arrows are always hidden; up and down match the hat-cycling inputs.
        pgc.arrowLeft.enabled = false;
        pgc.arrowRight.enabled = false;
        pgc.arrowUp.enabled = show;
        pgc.arrowDown.enabled = show;        
    }

    /// <summary>
    /// Updates the consistently loaded GUI local player data.
    /// </summary>
    private void ValidateGUIData()
    {
        for (int i = 0; i < names.Length; ++i)
        {
            // A null player means the slot is empty, and its name is blanked.
            Rugs.XNet.Matchmaking.Player player = NetLobbyManager.GetInstance().GetConnectManagerPlayerFromIndex((ushort)i);

            if (player != null)
            {
                names[i] = player.GetName();

                // Long names are cut to 14 characters plus "...", e.g. a 20-character name becomes
                // 17 characters.
                if (names[i].Length > 14)
                {
                    names[i] = names[i].Substring(0, 14) + "...";
                }
            }
            else
            {
                names[i] = string.Empty;
            }
        }

        for (int i = 0; i < playerColoursIndex.Length; ++i)
        {
            // The colour is checked before the hat because the hat check indexes teamTextures by
            // that colour.
            if (playerColoursIndex[i] < 0 || playerColoursIndex[i] >= teamTextures.Length)
            {
                playerColoursIndex[i] = 0;
            }

            if (playerHatIndex[i] < 0 || playerHatIndex[i] >= teamTextures[playerColoursIndex[i]].hatTextures.Length)
            {
                playerHatIndex[i] = 0;
            }
        }
    }

    /// <summary>
    /// Color is a struct, so the changed copy must be returned and assigned back.
    /// </summary>
    private Color SetAlpha(Color c, float a)
    {
        c.a = a;
        return c;
    }

    /// <summary>
    /// Takes a snapshot of each slot's resolved team colour, hat, sprites and cue texture, and
    /// hands it to MultiplayerMenuLevelData so the match level can use it.
    /// </summary>
    public void StorePlayerSettings()
    {
        Color[] store = new Color[playerGUIComponents.Length];
        Sprite[] storeHatSprites = new Sprite[playerGUIComponents.Length];
        Vector3[] storeHatOffsets = new Vector3[playerGUIComponents.Length];
        Sprite[] storeTeamBG = new Sprite[playerGUIComponents.Length];
        Sprite[] storeTeamBar = new Sprite[playerGUIComponents.Length];
        Texture[] storeCueTexture = new Texture[playerGUIComponents.Length];
        Sprite[] storePlayerTeamSpotLight = new Sprite[playerGUIComponents.Length];
        
        for (int i = 0; i < playerGUIComponents.Length; i++)
        {
            store[i] = GetPlayerColour(i);
            storeHatSprites[i] = GetPlayerHatSprite(i);
            storeHatOffsets[i] = GetPlayerHatOffset(i);
            storeTeamBG[i] = GetPlayerTeamBG(i);
            storeTeamBar[i] = GetPlayerTeamBar(i);
            storeCueTexture[i] = GetPlayerCueTexture(i);
            storePlayerTeamSpotLight[i] = GetPlayerTeamSpotLight(i);
        }
        
        // The last argument is a fresh array of four null names.
        MultiplayerMenuLevelData.StorePlayerSettings(store, storeHatSprites, storeHatOffsets, storeTeamBG, storeTeamBar, storeCueTexture, storePlayerTeamSpotLight, new string[4]);
    }

    private void StartMatch()
    {
        NetLobbyManager manager = NetLobbyManager.GetInstance();
    
        // Clients, and a host alone in the lobby, do nothing on OK.
        if (manager.IsHost() && manager.GetNumPlayers() >= 2)
        {
            if (hasLaunched == true)
                return;
                
            // Set before any launch work so that re-entry during loading returns early.
            hasLaunched= true;

            StorePlayerSettings();

            for (int i = 0; i < playerGUIComponents.Length; i++)
            {
                ShowArrow(playerGUIComponents[i], false);
            }
            
            OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING, true);

            OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);

            // Picks the match runner from the menu's game mode; a mode that is neither random nor
            // table starts neither runner, but the lobby below is still closed.
            if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom)
            {
                matchmode = MatchMode.kRandom;
                NetRandomLevelProgress.PrepareForMatch();
                NetRandomLevelProgress.StartRandomMatch();
            }
            else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable)
            {
                matchmode = MatchMode.kNormal;
                NetLevelProgress.StartMatch();                
            }

            // Stops new players from joining once the match starts.
            Core.GetInstance().GetMatchmaking().SetLobbyJoinable(false);
        }
    }

    /// <summary>
    /// These getters resolve a slot through its colour index, and the hat getters also go through
    /// its hat index, so they expect validated indexes.
    /// </summary>
    public Sprite GetPlayerTeamBG(int index)
    {
        return teamTextures[playerColoursIndex[index]].teamColorBg;
    }

    public Sprite GetPlayerTeamBar(int index)
    {
        return teamTextures[playerColoursIndex[index]].teamColorBar;
    }

    public Sprite GetPlayerTeamSpotLight(int index)
    {
        return teamTextures[playerColoursIndex[index]].teamSpotlightSprite;
    }
    
    public Texture GetPlayerCueTexture(int index)
    {
        return teamTextures[playerColoursIndex[index]].teamCueTexture;
    }

    public Color GetPlayerColour(int index)
    {
        return teamTextures[playerColoursIndex[index]].teamColor;
    }

    public Sprite GetPlayerHatSprite(int index)
    {
        return this.teamTextures[playerColoursIndex[index]].hatTextures[playerHatIndex[index]];
    }

    public Vector3 GetPlayerHatOffset(int index)
    {
        return this.teamTextures[playerColoursIndex[index]].hatOffsets[playerHatIndex[index]];
    }
    
    /// <summary>
    /// Round scores never set the dirty flag, so they are not sent to clients.
    /// </summary>
    public static void SetPlayerRoundScore(int index, int score)
    {
        if (roundScores[index] == score)
            return;
            
        roundScores[index] = score;
    }
    
    public static int GetPlayerRoundScore(int index)
    {
        return roundScores[index];
    }

    /// <summary>
    /// Setting an equal value leaves the dirty flag alone, so unchanged scores cause no traffic.
    /// </summary>
    public static void SetPlayerScore(int index, int score)
    {
        if (playerScores[index] == score)
            return;

        playerScores[index] = score;
        sendScoresToClients = true;
    }
    
    public static int GetPlayerScore(int index)
    {
        return playerScores[index];
    }

    public static void SetPlayerWins(int index, int wins)
    {
        if (playerWins[index] == wins)
            return;

        playerWins[index] = wins;
        sendScoresToClients = true;
    }

    public static int GetPlayerWins(int index)
    {
        return playerWins[index];
    }

    /// <summary>
    /// Stored locally only; no message carries it.
    /// </summary>
    public static void SetPlayerWonMatch(int index, bool win)
    {
        playerWonMatch[index] = win;
    }

    /// <summary>
    /// Sends nothing unless online, hosting and dirty; the flag is cleared first, then one
    /// high-priority message is queued per slot, four in all.
    /// </summary>
    public static void BuildInLevelMessages()
    {
        NetLobbyManager manager = NetLobbyManager.GetInstance();
        
        if (!manager.IsOnline() || !manager.IsHost() || !sendScoresToClients)
            return;
            
        sendScoresToClients = false;
            
        // Scores
        for (int i = 0; i < playerScores.Length; ++i)
        {
            LobbyPlayerScore playerScore = MemoryPoolManager.Alloc<LobbyPlayerScore>(ushort.MaxValue);
            playerScore.index = i;
            playerScore.score = GetPlayerScore(i);
            playerScore.wins = GetPlayerWins(i);
            playerScore.trophies = playerTrophies[i];
            NetLobbyManager.GetInstance().AddPriorityMessage(playerScore, PacketPriority.Priority.kVeryHigh);
        }
    }
    
    /// <summary>
    /// Returns true when the message is a LobbyPlayerScore, even if its index is out of range and
    /// it is ignored; any other message returns false. Values applied on a client also set the
    /// dirty flag, but a client never sends in BuildInLevelMessages.
    /// </summary>
    public static bool OnHandleInLevelMsgsRcvd(ushort pktSequence, NetMessage msg)
    {
        if (msg is LobbyPlayerScore)
        {
            LobbyPlayerScore lps = (LobbyPlayerScore)msg;

            if (lps.index < 0 || lps.index >= playerScores.Length)
                return true;

            SetPlayerScore(lps.index, lps.score);
            SetPlayerWins(lps.index, lps.wins);
            playerTrophies[lps.index] = lps.trophies;
            
            return true;
        }

        return false;
    }
};
