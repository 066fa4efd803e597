/*
 * Base Unity component for multiplayer game modes. On Start it registers itself with the
 * NetGameController, passes that controller the level's ball people sorted by unique ball index,
 * and loads the flying-score prefab; OnDestroy unregisters it. Subclasses override the virtual
 * event hooks and call InitForLocal or InitForOnline to size the per-player score, name and win
 * arrays. Flying coins pass through a queue and a pool: SpawnFlyingCoin adds to a per-slot count,
 * UpdateFlyingCoins releases coins from that count, and arriving coins return to the pool through
 * DeactivateFlyingScore.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Unity;
using Rugs.XNet.Unity.UI;

public abstract class NetGameModeController 
: MonoBehaviour
, IFlyingScoreHandler
{
	[Header("Online Settings")]
	public BallPerson[] ballPeople;

    public enum DebugMenuStage
    {
        kPre,
        kMid,
        kPost,
    }

	protected int[] actualScores;
	protected int[] playerScores;
    protected string[] playerNames;
    protected bool[] playerWins;

	/// <summary>
	/// Pending coin count for each of four fixed player slots, so every playerIndex or whoIndex
	/// used with the coin methods must be 0 to 3.
	/// </summary>
	private int[] spawnFlyingCoins = new int[4];
    private Vector3[] forcedFlyingCoinSpawnPositions = new Vector3[4];
    /// <summary>
    /// Static, so these corners are computed from the screen size when the class is first used. For
    /// a 1920x1080 screen, the first entry is (349.1, 945), near the top-left corner in screen
    /// space with y pointing up.
    /// </summary>
    private static Vector3[] endPositions = new Vector3[]
    {
        new Vector3(Screen.width/5.5f, Screen.height-Screen.height/8f),
        new Vector3(Screen.width-Screen.width/5.5f, Screen.height-Screen.height/8f),
        new Vector3(Screen.width/5.5f, Screen.height/8f),
        new Vector3(Screen.width-Screen.width/5.5f, Screen.height/8f),
    };
    /// <summary>
    /// Most recent coin spawned for each slot; later increments merge into it while it still
    /// accepts additions.
    /// </summary>
    private FlyingScore[] latestCoinsInFlight = new FlyingScore[4];
    private FlyingScore flyingCoinPrefab;
    /// <summary>
    /// Set by the positional SpawnFlyingCoin overload and cleared only in Start, so after one
    /// forced spawn every slot uses its stored position.
    /// </summary>
    private bool useForcedFlyingCoinSpawnPositions;
    public List<FlyingScore> activeFlyingScores;
    public List<FlyingScore> inactiveFlyingScores;

    #region NetGameModeController Virtual Methods

    /// <summary>
    /// Registration happens before the coin lists are created, so the coin methods cannot run on
    /// this object until Start has finished.
    /// </summary>
    public void Start() {
        useForcedFlyingCoinSpawnPositions = false;

		GameController.Instance.GameMode = GameController.GameModes.Multiplayer;
        NetGameController netGameController = NetGameController.GetInstance(); 
        if(netGameController != null) {
            netGameController.SetNetGameModeController(this);

            if(ballPeople != null) {
                // Sorting by unique index gives the NetGameController the balls in a stable order,
                // not in inspector order.
                netGameController.UpdatePlayerBallsForLevel(ballPeople.OrderBy(x=> x.GetUniqueBallObjIndex()).ToArray());
            }
        }

        activeFlyingScores = new List<FlyingScore>();
        inactiveFlyingScores = new List<FlyingScore>();
        flyingCoinPrefab = Resources.Load<FlyingScore>("_Prefabs/Multiplayer/FlyingScore");
	}

    public void OnDestroy() {
        NetGameController netGameController = NetGameController.GetInstance(); 
        if(netGameController != null) {
            netGameController.SetNetGameModeController(null);
        }
    }

    /// <summary>
    /// Adds each active local slot as a player, using its slot number as whoIndex. The arrays are
    /// sized to the maximum player count, not the active count, so array indices match slot
    /// numbers. Returns the number of active players.
    /// </summary>
    protected virtual int InitForLocal() {
        int maxPlayers = MultiplayerMenuLobbyLocal2Controller.GetMaxPlayers();
        for (int i = 0; i < maxPlayers; ++i) {
            if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i)) {
                NetGameController.GetInstance().AddNewPlayer(MultiplayerMenuLevelData.sPlayerName[i], true, null, (ushort)i);
            }
        }
        actualScores = new int[maxPlayers];
        playerScores = new int[maxPlayers];
        playerNames = new string[maxPlayers];
        playerWins = new bool[maxPlayers];
        for (int i = 0; i < maxPlayers; ++i) {
            playerNames[i] = MultiplayerMenuLevelData.sPlayerName[i];
        }

        return MultiplayerMenuLobbyLocal2Controller.GetActivePlayers();
    }

    /// <summary>
    /// Debug options may add test players before the lobby is read. The arrays are sized to the
    /// lobby's player count and filled in lobby order.
    /// </summary>
    protected virtual int InitForOnline() {
        if(NetLobbyManager.GetInstance().debugOptions.testLocally) {
            NetGameController.GetInstance().AddNewPlayer("Tester", true, null, 0);
            NetGameController.GetInstance().AddNewPlayer("Tester2", false, null, 1);
        }
        else if(!NetLobbyManager.GetInstance().debugOptions.testLocally && NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
            NetGameController.GetInstance().AddNewPlayer("Tester2", false, null, 1);
        }

        List<Player> players = Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers();
        actualScores = new int[players.Count];
        playerScores = new int[players.Count];
        playerNames = new string[players.Count];
        playerWins = new bool[players.Count];
        for (int i = 0; i < playerNames.Length; ++i) {
            playerNames[i] = players[i].GetName();
        }

        return players.Count;
    }

    #endregion

    #region NetGameModeController Events
    public virtual bool OnLobbyFound(List<Lobby> lobbies) { return false; }
	public virtual void OnLobbyEnter() {}
    public virtual void OnLobbyUpdate() {}
	public virtual void OnLobbyExit() {}
    public virtual void OnLobbyError() {}
	public virtual void OnAddNewPlayer(bool local, Player p) {}
	public virtual void OnAssignWhoIndex(Player p, ushort whoIndex) {}
	public virtual void OnRemovePlayer(Player player) {}
	public virtual bool OnHandleMessageRcvd(ushort pktSequence, NetMessage msg) { return false; }
	public virtual void OnBuildSendPackets() {}
	/// <summary>
	/// Only kPre does anything. It adds one read-only string item for each BallPerson found in the
	/// scene. The lambda captures the per-iteration local, so each item reports live network
	/// prediction data for its own ball. The local array hides the ballPeople field.
	/// </summary>
	public virtual void OnAddDebugOptions(DebugMenuStage stage) { 
        switch(stage) {
            case DebugMenuStage.kPre: {
                DebugMenu debugMenu = XNetSetupController.GetInstance().GetDebugMenu();

                BallPerson[] ballPeople = (BallPerson[])FindObjectsOfType(typeof(BallPerson));
                if(ballPeople != null) {
                    for(int i=0; i<ballPeople.Length; i++) {
                        BallPerson ballPerson = ballPeople[i];
                        DebugMenuItemString dmisBallPerson = new DebugMenuItemString(debugMenu.GetRootMenu());
                        dmisBallPerson.name = "Ball "+i+": "+ballPerson.ballPersonType;
                        dmisBallPerson.getter = () => { 
                            return "Net Vel: "+ballPerson.GetNetPredictVelocity()+"\t netPredictPos: "+ballPerson.netPredictPos+"\t netLastKnownPos: "+ballPerson.netLastKnownPos+"\t State: "+ballPerson.ballPersonState; 
                        };
                    }
                }
            }
            break;
        }
    }

	/// <summary>
	/// By default a potted white ball only flags its ball person to respawn.
	/// </summary>
	public virtual void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket) {
		ball.ballPerson.respawn = true;
	}
	public virtual void EndLevel(bool success) {}
    public virtual void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket) {}
    public virtual void OnBallResurrected(BallPerson ball) {} 
    public virtual void OnBlackBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket) {}
    public virtual void AddLife(WhiteBallController ball) {}
    /// <summary>
    /// By default a life is always taken successfully.
    /// </summary>
    public virtual bool TakeLife(WhiteBallController ball) { return true; }
    public virtual void OnWhiteBallExit(WhiteBallController ball) {}

    #endregion
	
    #region NetGameModeController Flying Coins

    /// <summary>
    /// Queues coins without touching the forced-position flag or the stored position.
    /// </summary>
    protected void SpawnFlyingCoin(int playerIndex, int amountIncrease = 1)
    {
        spawnFlyingCoins[playerIndex] += amountIncrease;
    }
    protected void SpawnFlyingCoin(int playerIndex, Vector3 spawnPosition, int amountIncrease = 1)
    {
        spawnFlyingCoins[playerIndex] += amountIncrease;
        useForcedFlyingCoinSpawnPositions = true;
        forcedFlyingCoinSpawnPositions[playerIndex] = spawnPosition;
    }

    /// <summary>
    /// Each call releases at most one pending coin for each slot. A slot with 3 pending coins needs
    /// three calls to empty. If the slot's latest coin can still be added to, the increment merges
    /// into it and no object is spawned. With a null canvas nothing happens and the counts stay
    /// queued.
    /// </summary>
    protected void UpdateFlyingCoins(GameObject canvas)
    {
        if (canvas != null)
        {
            for (int i = 0; i < spawnFlyingCoins.Length; i++)
            {
                if (spawnFlyingCoins[i] > 0)
                {
                    spawnFlyingCoins[i]--;

                    FlyingScore FlyingScore = null;
                    if (latestCoinsInFlight[i] != null)
                    {
                        if (latestCoinsInFlight[i].CanBeAddedTo())
                        {
                            latestCoinsInFlight[i].Add();
                        }
                        else
                        {
                            FlyingScore = GetNewFlyingCoin();
                        }
                    }
                    else
                    {
                        FlyingScore = GetNewFlyingCoin();
                    }

                    if (FlyingScore != null)
                    {
                        FlyingScore.transform.SetParent(canvas.transform, false);

                        // The player is found by matching whoIndex to the slot. If no player
                        // matches, the new coin goes straight back to the pool.
                        NetGameController.OnlineUserData userData = NetGameController.GetInstance().GetPlayerList().Find(x => x.whoIndex == i);
                        if (userData != null)
                        {
                            latestCoinsInFlight[i] = FlyingScore;
                            FlyingScore.Init(userData.ballPerson, endPositions[i], this);

                            // The override is applied after Init, so it replaces whatever start
                            // position Init set.
                            if (useForcedFlyingCoinSpawnPositions)
                            {
                                FlyingScore.SetStartPosition(forcedFlyingCoinSpawnPositions[i]);
                            }
                        }
                        else
                        {
                            DeactivateFlyingScore(FlyingScore);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the coin into the pool, resets it and hides it. It also clears any slot that still
    /// points to it, so a later spawn does not call Add on a pooled coin.
    /// </summary>
    public void DeactivateFlyingScore(FlyingScore newCoin)
    {
        activeFlyingScores.Remove(newCoin);
        inactiveFlyingScores.Add(newCoin);
        newCoin.Reset();
        newCoin.gameObject.SetActive(false);

        for (int i = 0; i < latestCoinsInFlight.Length; i++)
        {
            if (latestCoinsInFlight[i] == newCoin)
            {
                latestCoinsInFlight[i] = null;
            }
        }
    }

    /// <summary>
    /// Takes the last pooled coin if one exists, otherwise instantiates the prefab at the origin.
    /// Either way the coin is tracked as active and is parented to the canvas by the caller.
    /// </summary>
    public FlyingScore GetNewFlyingCoin()
    {
        FlyingScore newCoin;

        if (inactiveFlyingScores.Count > 0)
        {
            newCoin = inactiveFlyingScores[inactiveFlyingScores.Count - 1];
            activeFlyingScores.Add(newCoin);
            inactiveFlyingScores.RemoveAt(inactiveFlyingScores.Count - 1);
        }
        else
        {
            newCoin = Instantiate(flyingCoinPrefab, Vector3.zero, Quaternion.identity);
            activeFlyingScores.Add(newCoin);
        }

        return newCoin;
    }

    /// <summary>
    /// The base version ignores the amount and ball person and only returns the coin to the pool.
    /// </summary>
    public virtual void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
    {
        DeactivateFlyingScore(fs);
    }

    #endregion
}
