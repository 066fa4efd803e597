/*
 * Runs a versus ball-potting mode for up to four players. A player's potted count rises when a
 * ball they last affected is potted, and reaching ballsPottedToActivateBlackBall puts them on the
 * black ball. Potting the black then puts them on the final pocket, and exiting sets the winner
 * and end screen. Most methods take 1-based player indices, but SetMultiplayerScore and the arrays
 * use 0-based ones. SpawnMoreBalls keeps the table stocked from two static weighted selectors and
 * adds hats. It runs on the first Update and after pots and resurrections. Game events are also
 * forwarded to each entry in iModeBridges.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VSMode2 : LevelMode
{
    /// <summary>
    /// Single-prefab entry for kBallSpawnList mode. The selector refills each entry's count to
    /// weight, then decrements it per draw, so weight is how often this prefab can be drawn before
    /// the bag refills.
    /// </summary>
    [System.Serializable]
    public class BallSpawnList : RandomWeightedDataSelector.WeightedDataSet
    {
        public GameObject ballPersonResource;
        public uint weight = 1;
        public uint GetWeight()
        {
            return weight;
        }

        public object GetData()
        {
            return ballPersonResource;
        }
    }

    [System.Serializable]
    public class BallGroupSpawnItem
    {
        public GameObject ballPersonResource;
        public BallHat defaultHat;
        public uint count = 1;
    }

    /// <summary>
    /// Entry for kBallGroupList mode. GetData returns the group itself, so a single draw spawns
    /// every item in groupItems count times.
    /// </summary>
    [System.Serializable]
    public class BallGroupSpawnList : RandomWeightedDataSelector.WeightedDataSet
    {
        public string name = "group name";
        public uint groupWeight = 1;
        public BallGroupSpawnItem[] groupItems;
        public uint GetWeight()
        {
            return groupWeight;
        }

        public object GetData()
        {
            return this;
        }
    }

    /// <summary>
    /// Only PotBlack changes behaviour in this class: it sets winner as soon as a player who is on
    /// the black ball pots it.
    /// </summary>
    public enum FinishMode
    {
        BallCountOnly,
        PotBlack,
        PotSelf
    }

    public enum EndGameModes
    {
        Pot8Ball,
        PotSelf
    }
    public enum SpawnType
    {
        kBallSpawnList,
        kBallGroupList
    }

    //PowerUpController
    UnityEngine.UI.Image powerupP1_1;
    UnityEngine.UI.Image powerupP1_2;
    UnityEngine.UI.Image powerupP2_1;
    UnityEngine.UI.Image powerupP2_2;
    public List<PowerUpController.PowerUpTypes> p1PowerUps;
    public List<PowerUpController.PowerUpTypes> p2PowerUps;

    public int playerCount = 2;

    private int pottedBallCountP1;
    private int pottedBallCountP2;
    /// <summary>
    /// Indexed by player index minus one and sized MAX_PLAYERS. SetMultiplayerScore caps it at
    /// ballsPottedToActivateBlackBall.
    /// </summary>
    public int[] pottedBallCount;
    /// <summary>
    /// Becomes true when that player's count equals the threshold. onFinalPocket becomes true when
    /// that player then pots the black ball. DeActivateBlackBallFromPlayer clears both.
    /// </summary>
    private bool[] onBlackBall;
    private bool[] onFinalPocket;

    public const int MAX_PLAYERS = 4; 

    public FinishMode finishMode = FinishMode.PotSelf;
    [HideInInspector]
    public int blackBallPottedByIndex = -1; // used when on 8Ball and need to place it back on rage quit

    private int livesP1;
    private int livesP2;
    /// <summary>
    /// Copied from s_ballsRequired in Start; GetBallsLeft counts down from it.
    /// </summary>
    public int ballsPottedToActivateBlackBall;

	bool spawnFirstBalls = true;

	public MultiplayerCanvasController multiplayerCanvasController;

    public bool[] updatedScore; // used by subclasses to update the score as the need arises - needed for non-local games to be able to track updates across the NET

    /// <summary>
    /// A 1-based player index once someone wins, -1 until then.
    /// </summary>
    internal int winner = -1;

    public bool disableWhiteRunWhenOnBlack = true;

    /// <summary>
    /// These statics are shared by every instance and outlive the scene. Start reads
    /// s_ballsRequired. The two walk flags decide canRun while a player is on the black ball or on
    /// the final pocket.
    /// </summary>
    public static int s_ballsRequired = 5;
    public static bool s_hats = true;
    public static bool s_disableWalkOn8Ball = true;
    public static bool s_disableWalkOnPocket = true;
    public static EndGameModes s_endGameMode = EndGameModes.PotSelf;

    public SpawnType randomSpawnType = SpawnType.kBallGroupList;

    private float timeBetweenBalls = 0.0f;
    protected float currentTimeBeforeNextBall = 0.0f;
    public VSMode2.BallSpawnList[] ballSpawnList;
    public VSMode2.BallGroupSpawnList[] ballGroupSpawnList;
    public float hatLikelinessPerBall = 0.5f;
    public float hatChanceGroupSpawnIncrement = 0.333f;
    /// <summary>
    /// Static so that the rising hat chance carries across rounds. Start resets it to
    /// initialHatChance only on the first round.
    /// </summary>
    static public float incHatChance = 0.25f;
    public float initialHatChance = 0.25f;
    public GameObject[] hatsList;
    public ModeBridge[] iModeBridges = null;

    /// <summary>
    /// Built only while null, so the selectors are filled once per run. Later instances reuse the
    /// spawn lists of the first instance that ran Start.
    /// </summary>
    private static RandomWeightedDataSelector randomBallPersonSelector = null;
    private static RandomWeightedDataSelector randomBallGroupSelector = null;

    #region Monobehaviours

    // Use this for initialization
    void Start()
    {
        // Start runs before the first Update, so the selectors exist when Update makes the first
        // SpawnMoreBalls call.
        winner = -1;

        updatedScore = new bool[playerCount];

        ballsPottedToActivateBlackBall = s_ballsRequired;

        if (multiplayerCanvasController != null) {
            multiplayerCanvasController.SetDisplayNumber(1, ballsPottedToActivateBlackBall, MultiplayerCanvasController.FlourishStyle.NONE);
            multiplayerCanvasController.SetDisplayNumber(2, ballsPottedToActivateBlackBall, MultiplayerCanvasController.FlourishStyle.NONE);
        }
        pottedBallCountP1 = 0;
        pottedBallCountP2 = 0;
        // The arrays are sized for MAX_PLAYERS whatever playerCount is, so indices 0 to 3 can
        // always be used with them.
        pottedBallCount = new int[MAX_PLAYERS];
        onBlackBall = new bool[MAX_PLAYERS];
        onFinalPocket = new bool[MAX_PLAYERS];
        for (int i = 0; i < MAX_PLAYERS; i++) {
            onBlackBall[i] = onFinalPocket[i] = false;
        }
        blackBallPottedByIndex = -1;

        if (randomBallPersonSelector == null)
        {
            randomBallPersonSelector = new RandomWeightedDataSelector();
            randomBallPersonSelector.Init(ballSpawnList);
        }

        if(randomBallGroupSelector == null)
        {
            randomBallGroupSelector = new RandomWeightedDataSelector();
            randomBallGroupSelector.Init(ballGroupSpawnList);
        }

        if(NetLevelProgress.IsFirstRound())
        {
            incHatChance = initialHatChance;
        }

        // Gives random hats to balls already in the scene, but stops at the first White ball
        // found. Only balls that come before it in FindObjectsOfType order can get a hat.
        BallPerson[] bps = GameObject.FindObjectsOfType<BallPerson>();
        for(int i=0;i<bps.Length;i++)
        {
            if(bps[i].ballPersonType == BallPerson.BallPersonType.White)
            {
                break;
            }

            RandomHatForBall(bps[i]);
        }
    }

    private void AddExistingBalls() {
		for (int i = 0; i < BallManager.Instance.ballPersonList.Count; i++) {
			if (BallManager.Instance.ballPersonList[i].whiteBallController == null) {
                LevelController.instance.AddExistingBall(BallManager.Instance.ballPersonList[i]);
            }
        }
    }
    public override void OnBlackBallRessurected()
    {
        if (iModeBridges != null)
        {
            for (int i = 0; i < iModeBridges.Length; i++)
            {
                iModeBridges[i].OnBlackBallRessurected();
            }
        }
    }

    
    public override void OnWhiteBallPotted(WhiteBallController ball, TablePoly.TableHole pocket) {
        // Shortens the spawn countdown to at most 2.2 seconds and keeps any shorter remaining
        // time.
        currentTimeBeforeNextBall = Mathf.Min(2.2f, currentTimeBeforeNextBall);
        SetWhiteBallPotted(ball);
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].OnWhiteBallPotted(ball, pocket);
            }
        }
        // Null means SpawnMoreBalls clears no ball's notify handler.
        SpawnMoreBalls(null);
    }

    /// <summary>
    /// Flags the white ball to respawn. If the player had potted anything, they lose the black ball
    /// or pocket they had earned and one point. Example with threshold 5: a count of 5 deactivates
    /// the black ball and drops to 4, while a count of 0 changes nothing.
    /// </summary>
    public void SetWhiteBallPotted(WhiteBallController ball){
        ball.ballPerson.respawn = true;
        int currentPotteCount = this.pottedBallCount[ball.playerIndex-1];
        if (currentPotteCount > 0)
        {
            // If this player had already potted the black, it goes back on the table and the holes
            // are reset.
            if (blackBallPottedByIndex == ball.playerIndex)
            {
                blackBallPottedByIndex = -1;
                LevelController.instance.ResetBlackBallAndWorlHoles();
            }
            if (currentPotteCount == this.ballsPottedToActivateBlackBall)
            {
                DeActivateBlackBallFromPlayer(ball.playerIndex);
                if (ball != null) ball.canRun = true;
            }

            if (this.pottedBallCount[ball.PlayerIndex - 1] > 0) this.AddToMultiplayerScore(ball.PlayerIndex, -1);
        }
    }

    public void ActivateBlackBallFromPlayer(int playerIndex)
    {
        // Does nothing when that player has no white ball.
        BallPerson bp = BallPerson.WhiteBalls[playerIndex - 1];
        if (bp != null)
        {
            onBlackBall[playerIndex - 1] = true;
            LevelController.instance.ActivateBlackBall(bp.whiteBallController.particleColours, true);
            if (bp != null) {
                // While s_disableWalkOn8Ball is set, the player's white ball cannot run while they
                // are on the black ball.
                bp.whiteBallController.canRun = !s_disableWalkOn8Ball;
                bp.PlaySound("EIGHTBALL_ACTIVATED");
            }
            if(iModeBridges != null)
            {
                for(int i=0;i<iModeBridges.Length;++i)
                {
                    iModeBridges[i].UpdateBlackBallActivate(bp, true);
                }
            }
        }
    }

    public void DeActivateBlackBallFromPlayer(int playerIndex)
    {
        BallPerson bp = BallPerson.WhiteBalls[playerIndex - 1];
        if (bp != null)
        {
            // Clears both the black-ball and final-pocket states and lets the white ball run
            // again.
            onFinalPocket[playerIndex - 1] = false;
            onBlackBall[playerIndex - 1] = false;
            LevelController.instance.DeActivateBlackBall(bp.whiteBallController.particleColours[0]);
            bp.whiteBallController.canRun = true;
            if (iModeBridges != null) {
                for (int i = 0; i < iModeBridges.Length; ++i) {
                    iModeBridges[i].UpdateBlackBallActivate(bp, false);
                }
            }
        }
    }

    public void Update()
    {
        // One-shot flag: the first frame fills the table, and later refills come from the potting
        // and resurrection handlers.
        if (spawnFirstBalls)
        {
            spawnFirstBalls = false;
            SpawnMoreBalls(null);
        }
    }

	public override void EndLevel(bool success) {
		if (VignetteController.instance != null) {
			if (success) {
				VignetteController.instance.TweenToFullScreenOverlayColor(Color.white, 1f);
			} else {
				VignetteController.instance.TweenToFullScreenOverlayColor(GlobalStuff.ColorBrightMuscle, 1f);
			}
		}
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].EndLevel(success);
            }
        }
		// The one-second wait in LoadLevelEnd matches the one-second overlay tween started above.
		StartCoroutine(LoadLevelEnd());
	}

	private IEnumerator LoadLevelEnd() {
		yield return new WaitForSeconds(1f);
        // Loads by build index, so the scene order in the build settings decides which scene
        // opens.
        UnityEngine.SceneManagement.SceneManager.LoadScene(4);
	}

    public int GetPottedBallCount(int playerIndex)
    {
        return pottedBallCount[playerIndex - 1];
    }

    public int GetBallsLeft(int playerIndex)
    {
        // Example: threshold 5 with 3 potted gives 2 left. Zero or less means the player has
        // reached the black ball.
        return ballsPottedToActivateBlackBall - pottedBallCount[playerIndex - 1];
    }

    public bool IsOnBlackBall(int playerIndex)
    {
        return onBlackBall[playerIndex - 1];
    }

    private bool IsOnFinalPocket(int playerIndex)
    {
        return onFinalPocket[playerIndex - 1];
    }
    public void Reset() {
        // Re-activates the black ball for each of the first playerCount players who have no balls
        // left, but only while a black ball exists. onBlackBall is not touched.
        if (LevelController.instance.BlackBall != null) {
            for (int i = 0; i < playerCount; i++) {
                if (GetBallsLeft(i+1) <= 0) {
                    LevelController.instance.ActivateBlackBall(BallPerson.WhiteBalls[i].GetBallColour(), true);
                }
            }
        }

        blackBallPottedByIndex = -1;
    }
    #endregion MonoBehaviours
    
    private EndScreenManager.EndScreens SetEndScreenForPlayerIndex(int playerIndex) {
        // Maps a 1-based player index to end-screen value index plus one, for example player 1 to
        // value 2.
        EndScreenManager.endScreen = (EndScreenManager.EndScreens)(playerIndex+1);
        return EndScreenManager.endScreen;
    }

    public void AddToMultiplayerScore(int playerIndex, int amount)
    {
        // Converts the 1-based index for SetMultiplayerScore, then marks the score as changed so
        // it can be synced.
        SetMultiplayerScore(playerIndex-1, pottedBallCount[playerIndex-1] + amount);
        updatedScore[playerIndex-1] = true;
    }

    public void SetMultiplayerScore(int playerIndex, int pottedCount) {
        // Takes a 0-based index. The count is capped at the threshold but not floored at zero,
        // which is why callers check that it is above zero before subtracting. Example with
        // threshold 5: 4 plus 1 gives 5, sets onBlackBall and shows 0 left; 5 plus 1 stays 5.
        pottedBallCount[playerIndex] = System.Math.Min(pottedCount, ballsPottedToActivateBlackBall);
        onBlackBall[playerIndex] = pottedBallCount[playerIndex] == ballsPottedToActivateBlackBall;

        if (multiplayerCanvasController != null) {
            multiplayerCanvasController.SetDisplayNumber(playerIndex + 1, GetBallsLeft(playerIndex + 1), MultiplayerCanvasController.FlourishStyle.SMALL);
        }
    }

    public override void OnBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        // Balls flagged to respawn score nothing; only the spawn and bridge calls below still run
        // for them.
        if (!ballPerson.respawn) {
            // 1-based. Zero or less means no player is credited and no flare is made. If the
            // credited player has no white ball, the flare uses plain white.
            int player = ballPerson.affectedByPlayerIndex;
            Color color = Color.white;
            BallPerson playerBallPerson = null;
            WhiteBallController playerWhite = null;
            if (player > 0) {
                playerBallPerson = BallPerson.WhiteBalls[player - 1];
            }
            Color[] allColors;
            if (playerBallPerson != null) {
                color = playerBallPerson.GetBallColour();
                playerWhite = playerBallPerson.whiteBallController;
                allColors = playerWhite.particleColours;
            } else {
                allColors = new Color[] { color };
            }

            color.a = 0.65f;
            ballPerson.generateDestroyedMessage = true;
            if (player > 0) {
                AddToMultiplayerScore(player, 1);

                // Checked after the score update, so the pot that reaches the threshold activates
                // the black ball at once. Later pots made while already on it call
                // ActivateBlackBallFromPlayer again.
                if (IsOnBlackBall(player)) {
                    ActivateBlackBallFromPlayer(player);
                }

                if (pocket != null) {
                    // The flare starts at the pocket when one is given, and at the ball's position
                    // otherwise.
                    PocketFlareFlyToBlackBall.Create(pocket.GetGlobalPositionUseAlternativeIfAvailable(), allColors, false);
                } else {
                    PocketFlareFlyToBlackBall.Create(ballPerson.GetPosition(), allColors, false);
                }
            }
        }
        // Runs for every potted ball, respawning or not, so the table is refilled before the
        // bridges hear of the pot.
        SpawnMoreBalls(ballPerson);
        if (iModeBridges != null)
        {
            for (int i = 0; i < iModeBridges.Length; i++)
            {
                iModeBridges[i].OnBallPotted(ballPerson, pocket);
            }
        }
    }
    
    private bool HatChanceCheck()
    {
        if(s_hats == true)
        {
            // Draws from 0 up to incHatChance capped at 1, and succeeds when the draw reaches 1
            // minus hatLikelinessPerBall. Example with the defaults: a cap of 0.25 never reaches
            // 0.5, so no hat is given. After one 0.333 increment the cap is 0.583, and about 0.083
            // of that range, roughly 14 percent, succeeds.
            float hatChance = Random.Range(0.0f, Mathf.Min(1.0f, incHatChance));
            if (hatChance >= 1.0f - hatLikelinessPerBall)
            {
                return true;
            }
        }
        return false;
    }

    private void SpawnMoreBalls(BallPerson ballPerson)
    {
        // Only an offline game or the online host spawns balls; other online clients do nothing
        // here.
        if (NetLobbyManager.GetInstance().IsOnline() == false)
        {
            int activePlayers = MultiplayerMenuLobbyLocal2Controller.GetActivePlayers();
            int balls = 0;
            // Counts active balls that are neither black nor white; a refill starts only below 5.
            for (int i = 0; i < BallManager.GetBallCount(); ++i) {
                BallPerson ball = BallManager.GetBall(i);
                if (ball.isActiveAndEnabled == true && ball.isBlackOrWhite() == false) {
                    ++balls;
                }
            }

            if (balls < 5)
            {
                if (ballPerson != null) ballPerson.notifyPottedHandler = null;

                if (randomSpawnType == SpawnType.kBallSpawnList)
                {
                    GameObject ballResource = (GameObject)randomBallPersonSelector.PickRandomData();
                    // Spawns until 10 balls are present or the selector returns null. Example:
                    // with 3 present, up to 7 new balls are added.
                    while (balls < 10 && ballResource != null)
                    {
                        ++balls;
                        BallPerson bp = LevelController.instance.CreateNewBall(LevelController.instance.GetRandomEmptySpotOnTable(), ballResource);
                        if(HatChanceCheck())
                        {
                            RandomHatForBall(bp);
                        }
                        ballResource = (GameObject)randomBallPersonSelector.PickRandomData();
                    }
                    // The hat chance rises once per refill, not once per ball.
                    incHatChance += hatChanceGroupSpawnIncrement;
                }
                else if(randomSpawnType == SpawnType.kBallGroupList)
                {
                    // Draws whole groups until at least 5 balls exist, so the last group can go
                    // past 5.
                    while (balls < 5)
                    {
                        BallGroupSpawnList rbg = (BallGroupSpawnList)randomBallGroupSelector.PickRandomData();
                        if (rbg != null)
                        {
                            for (int i = 0; i < rbg.groupItems.Length; ++i)
                            {
                                BallGroupSpawnItem bsi = rbg.groupItems[i];
                                for (int j = 0; j < bsi.count; ++j)
                                {
                                    ++balls;
                                    BallPerson bp = LevelController.instance.CreateNewBall(LevelController.instance.GetRandomEmptySpotOnTable(), bsi.ballPersonResource);
                                    if (bsi.defaultHat != null)
                                    {
                                        CreateHatForBall(bp, bsi.defaultHat);
                                    }
                                    else if (HatChanceCheck())
                                    {
                                        RandomHatForBall(bp);
                                    }
                                }
                            }
                            incHatChance += hatChanceGroupSpawnIncrement;
                        }
                        else
                        {
                            // A null draw still counts as a ball, so the loop always moves toward
                            // its limit.
                            ++balls;
                        }
                    }
                }
            }
        }
        else if(NetLobbyManager.GetInstance().IsOnline() == true && NetLobbyManager.GetInstance().IsHost() == true)
        {
            int activePlayer = Rugs.XNet.Core.GetInstance().GetMatchmaking().GetCurrentLobby().GetPlayers().Count;
            // Online, the count is LevelController.BallsActive minus the lobby's player count.
            int balls = LevelController.instance.BallsActive -activePlayer;
            if (balls < 5)
            {
                if (ballPerson != null) ballPerson.notifyPottedHandler = null;

                if (randomSpawnType == SpawnType.kBallSpawnList)
                {
                    GameObject ballResource = (GameObject)randomBallPersonSelector.PickRandomData();
                    while (balls < 10 && ballResource != null)
                    {
                        ++balls;
                        // GetRandomEmptySpotOnTable is called with false on the host path, unlike
                        // the offline path.
                        BallPerson bp = LevelController.instance.CreateNewBall(LevelController.instance.GetRandomEmptySpotOnTable(false), ballResource);
                        if (HatChanceCheck())
                        {
                            RandomHatForBall(bp);
                        }
                        ballResource = (GameObject)randomBallPersonSelector.PickRandomData();
                    }
                    incHatChance += hatChanceGroupSpawnIncrement;
                }
                else if (randomSpawnType == SpawnType.kBallGroupList)
                {
                    // Unlike the offline path, the host draws a single group per refill and does
                    // not count the balls it adds.
                    BallGroupSpawnList rbg = (BallGroupSpawnList)randomBallGroupSelector.PickRandomData();
                    if (rbg != null)
                    {
                        for (int i = 0; i < rbg.groupItems.Length; ++i)
                        {
                            BallGroupSpawnItem bsi = rbg.groupItems[i];
                            for (int j = 0; j < bsi.count; ++j)
                            {
                                BallPerson bp = LevelController.instance.CreateNewBall(LevelController.instance.GetRandomEmptySpotOnTable(false), bsi.ballPersonResource);
                                if (bsi.defaultHat != null)
                                {
                                    CreateHatForBall(bp, bsi.defaultHat);
                                }
                                else if (HatChanceCheck())
                                {
                                    RandomHatForBall(bp);
                                }
                            }
                        }
                    }
                    incHatChance += hatChanceGroupSpawnIncrement;
                }
            }
        }
    }

    private void RandomHatForBall(BallPerson bp)
    {
        // Never replaces an existing hat and skips balls that have no hat container.
        if (bp.hat != null || bp.hatContainer == null) return;

        // The int overload of Random.Range excludes its upper bound, so every index of hatsList
        // can be picked. An empty slot gives no hat.
        int hatRand = Random.Range(0, hatsList.Length);
        if(hatsList[hatRand] != null)
        {
            // The prefab named hat-hole is only given to Black balls. For any other ball the call
            // ends with no hat.
            if ((hatsList[hatRand]).name == "hat-hole")
            {
                if (bp.ballPersonType != BallPerson.BallPersonType.Black)
                {
                    return;
                }
            }

            GameObject newHat = Instantiate<GameObject>(hatsList[hatRand]);
            BallHat hat = newHat.gameObject.GetComponent<BallHat>();
            // Only miner hats stay on while the ball rolls.
            hat.keepOnForRoll = (hat.HatType == BallHat.HatTypes.MINER);

            if (hat.CheckCanWearHat(bp) == true)
            {
                // The hat is placed three units above the ball before PutHatOnBall.
                hat.transform.position = bp.GetPosition() + Vector3.up * 3.0f;
                hat.PutHatOnBall(bp);
            }
            else
            {
                // A hat the ball cannot wear is destroyed at once rather than left in the scene.
                Object.Destroy(newHat);
            }
        }
    }

    private void CreateHatForBall(BallPerson bp, BallHat bh)
    {
        // Preset hats from a group item skip the hat-container check that random hats make, and
        // they never stay on for a roll.
        if (bp.hat != null) return;

        GameObject newHat = Instantiate<GameObject>(bh.gameObject);
        BallHat hat = newHat.gameObject.GetComponent<BallHat>();
        hat.keepOnForRoll = false;

        if (hat.CheckCanWearHat(bp) == true)
        {
            hat.PutHatOnBall(bp);
        }
        else
        {
            Object.Destroy(newHat);
        }
    }

    public BallPerson CreateNewBallFromResourceName(string resourceName, Vector3 position)
    {
        // Returns null when no resource of that name loads.
        Object ballPersonPrefab = Resources.Load(resourceName);
        if (ballPersonPrefab == null) {
            return null;
        }

        GameObject gameObject = (GameObject)GameObject.Instantiate(ballPersonPrefab, position, Quaternion.identity);
        BallPerson ballPerson = gameObject.GetComponent<BallPerson>();

        // Offline or as host, the new ball gets a NetworkObjID and its net state set up. It is
        // registered with LevelController in every case.
        if (NetLobbyManager.GetInstance().IsOnline() == false ||
            (NetLobbyManager.GetInstance().IsOnline() == true && NetLobbyManager.GetInstance().IsHost()))
        {
            NetworkObjID netObjId = (NetworkObjID)gameObject.AddComponent(typeof(NetworkObjID));
            ballPerson.NetReset();
            ballPerson.NetInit();
        }

        LevelController.instance.RegisterBallPerson(ballPerson);
        return ballPerson;
    }

    public override void OnBallResurrected(BallPerson ball) {
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].OnBallResurrected(ball);
            }
        }
        // The bridges hear of the resurrection first, then the table is topped up.
        SpawnMoreBalls(null);
    }

    public override void OnBlackBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        // Only Black-type balls are handled. If the credited player is on the black ball, the
        // pocket activates for them and they move to the final pocket. Otherwise the black ball
        // respawns and the player may be penalised.
        int player = ballPerson.affectedByPlayerIndex;

        Color color = Color.white;
        BallPerson playerBallPerson = null;
        WhiteBallController playerWhite = null;
        if (player > 0) {
            playerBallPerson = BallPerson.WhiteBalls[player - 1];
        }
        if (playerBallPerson != null) {
            color = playerBallPerson.GetBallColour();
            playerWhite = playerBallPerson.whiteBallController;
        }
        color.a = 0.65f;
        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            //If player that occupied the black ball is in the list of players
            if (player > 0 && IsOnBlackBall(player) == true)
            {
                ballPerson.generateDestroyedMessage = true;
                ballPerson.respawn = false;
                LevelController.instance.ActivatePocket(pocket, ballPerson.GetPosition(), playerWhite);
                if(LevelController.instance.currentFlarePocketController != null && playerWhite != null)
                {
                    if(playerWhite.ballPerson.spotLightSpriteRenderer != null)
                    {
                        // Copies the player's spotlight sprite onto the flare pocket at a fixed
                        // offset, rotation and scale, then grows it in from zero over one second.
                        GameObject flare = Instantiate<GameObject>(playerWhite.ballPerson.spotLightSpriteRenderer.gameObject, LevelController.instance.currentFlarePocketController.transform, false);
                        flare.transform.localPosition = Vector3.up * 89.0f;
                        flare.transform.localEulerAngles = Vector3.back * 180.0f;
                        flare.transform.localScale = Vector3.one * 12.0f;
                        iTween.ScaleFrom(flare.gameObject, Vector3.zero, 1.0f);
                    }
                }
                // While s_disableWalkOnPocket is set, the white ball cannot run while on the final
                // pocket.
                playerWhite.canRun = !s_disableWalkOnPocket;
                onFinalPocket[player - 1] = true;
                blackBallPottedByIndex = player;
                color.a = 0.6f;
                LevelController.instance.currentFlarePocketController.CustomColor = color;
                color.a = 0.2f;
                if (VignetteController.instance != null) {
                    VignetteController.instance.TweenToFullScreenOverlayColor(color, 3.0f);
                }
                // In PotBlack mode this pot wins outright. In Pot8Ball end mode the exit is
                // triggered below, and that also sets winner.
                if (finishMode == FinishMode.PotBlack) {
                    winner = player;
                }
                if (iModeBridges != null) {
                    for (int i = 0; i < iModeBridges.Length; i++) {
                        if (playerWhite != null) {
                            iModeBridges[i].OnBlackBallPotted(playerWhite.ballPerson, pocket);
                        }
                    }
                }
                if (s_endGameMode == EndGameModes.Pot8Ball)
                {
                    this.OnWhiteBallExit(playerWhite);
                }
            }
            else
            {
                // The penalty applies only if the black ball had stood up since respawning and the
                // credited player has a white ball. In either case the black ball respawns.
                if (ballPerson.stoodUpSinceRespawn == true && playerBallPerson != null)
                {
                    ballPerson.respawn = true;
                    playerBallPerson.HoldRollForXSeconds(2.0f);
                    playerBallPerson.attemptKnockOver(0, true);
                    if (VignetteController.instance != null) {
                        VignetteController.instance.FlashVignetteBad(1.0f, 2.0f);
                    }
                    if (this.pottedBallCount[player - 1] > 0) AddToMultiplayerScore(player, -1);
                }
                else
                {
                    ballPerson.respawn = true;
                }
            }
        }
    }

    public override void AddLife(WhiteBallController ball) {
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].AddLife(ball);
            }
        }
    }

    public override bool TakeLife(WhiteBallController ball) {
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].TakeLife(ball);
            }
        }
        // Returns true whatever the bridges do with the life.
        return true;
    }

	public override void OnWhiteBallExit(WhiteBallController ball) {
        // Sets the winner and the end screen from the ball's 1-based player index before informing
        // the bridges.
        this.winner = ball.PlayerIndex;
		SetEndScreenForPlayerIndex(ball.PlayerIndex);
        if (iModeBridges != null) {
            for (int i = 0; i < iModeBridges.Length; i++) {
                iModeBridges[i].OnWhiteBallExit(ball);
            }
        }
	}
}
