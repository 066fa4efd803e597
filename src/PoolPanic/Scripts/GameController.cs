/*
 * Holds the game's session state as a plain singleton class, not a component, and drives scene
 * changes between menus, levels, the map, taverns, tower rooms and endless mode. Instantiate
 * creates it once, and Awake seeds empty save data; SetSaveData later swaps in loaded progress and
 * pushes stored settings to the player and music systems. The load methods record the target
 * level, the game mode and the scene type, then load at once, wait in a coroutine, or start an
 * async load. An async load keeps its scene name in tempLoadFile so a later ReadyForFinalising
 * call can activate it. Entering the map, or finishing a delayed load, asks the save manager to
 * save whenever saveData is dirty, and SetLevelComplete turns a level's results into trophy states
 * in the save data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rugs;
using UnityEngine.SceneManagement;

public class GameController {

	public enum SceneTypes {
		Level,
		Map,
		Scene,
		Tavern,
		TowerRoom,
		Menu,
		TutorialCrazyGolf
	}

	public enum GameModes {
		MainMenu,
		Story,
		Endless,
		Multiplayer
	}

	/// <summary>
	/// Offset added to the matching exit trigger's position in GetMapStartPosition when play
	/// returns from a Scene to the Map.
	/// </summary>
	public Vector3 sceneExitPoint;
	/// <summary>
	/// Must equal the name of an object tagged "Exit" on the map for GetMapStartPosition to use it;
	/// it is cleared after a final-rail start.
	/// </summary>
	public string sceneExitPointMapTriggerName;
	/// <summary>
	/// Created empty in Awake, so it is not null once Instantiate has run.
	/// </summary>
	public Dictionary<string, Vector3> mapFollowersFollowingOnSceneEntry;
	/// <summary>
	/// An empty value makes LoadGameWorld and LoadGameWorldAsync go to the main map even when
	/// coming from a tavern.
	/// </summary>
	public string tavernFileName = string.Empty;
	public int lastTowerRoomIndex = 0;

	/// <summary>
	/// Name of the scene most recently started asynchronously; the ReadyForFinalising methods
	/// activate whatever name this holds when they run.
	/// </summary>
	internal string tempLoadFile;
	/// <summary>
	/// Indexed directly by the door index in LoadTowerRoom, so valid doors are 0 to 4.
	/// </summary>
	private string[] towerRooms = { "TowerRoomPanic", "TowerRoomHats", "TowerRoomGallery", "TowerRoomHard", "TowerRoomGlider" };
	/// <summary>
	/// -1 means no networked level has been entered yet.
	/// </summary>
	private int lastNetLevelEntered = -1;

	public bool kickedOutOfLastLevel = false;
	public float percentOfGameComplete;
	/// <summary>
	/// Bit n is set when ball n was potted; it is read by WasBallPottedThisGo.
	/// </summary>
	public int ballsJustPottedFlags;

	public GameProperties gameProperties;
	public PoolPanicSaveData saveData;
	public int lives = 3;
	public bool towerRoomExitedFromDoor = false;
	/// <summary>
	/// The four new* states are filled through ref parameters by saveData.CompleteLevel in
	/// SetLevelComplete.
	/// </summary>
	public LevelSaveData.TrophyState newShotsTakenTrophy;
	public LevelSaveData.TrophyState newAllPottedTrophy;
	public LevelSaveData.TrophyState newTimeTrophy;
	public LevelSaveData.TrophyState newNoFoul;
	/// <summary>
	/// Trophy states earned on the latest successful SetLevelComplete call, before they are merged
	/// into the save.
	/// </summary>
	internal LevelSaveData.TrophyState currentShotsTakenTrophy;
	internal LevelSaveData.TrophyState currentAllPottedTrophy;
	internal LevelSaveData.TrophyState currentTimeTrophy;
	internal LevelSaveData.TrophyState currentNoFoulTrophy;
	public int lastShotsTaken;

	internal int sessionLevelsStarted = 0;
	public GamePropertiesLevel currentLevelOpened;
	public bool towerRoomEnteredThroughDoor;
	public bool onTheFinalRail;
	public bool onReturnFromCreditsTable;
	internal bool allowFastMapTravel;
	internal PoolPanicSaveData.MapBlockerNames mapBlockerFoundFromPotLastLevel;

	/// <summary>
	/// The scene starts as Menu, so the first change to any other scene type records Menu as the
	/// previous scene.
	/// </summary>
	private SceneTypes _currentScene = SceneTypes.Menu;
	
	/// <summary>
	/// Only a real change updates the previous scene, so assigning the same value twice keeps the
	/// older history. Moving onto the Map saves if the data is dirty.
	/// </summary>
	public SceneTypes CurrentScene {
		get { return _currentScene; }
		set {
			if (_currentScene != value) {
				_prevScene = _currentScene;
				_currentScene = value;

				if (_currentScene == SceneTypes.Map) {
					CheckForSaveChangesAndStartCountDown();
				}
			}
		}
	}



	private SceneTypes _prevScene = SceneTypes.Menu;
	
	public SceneTypes PreviousScene {
		get { return _prevScene; }
	}

	/// <summary>
	/// Changes go through the GameMode setter, which keeps the mode being replaced in
	/// _prevGameMode.
	/// </summary>
	private GameModes gameMode = GameModes.Story;
	private GameModes _prevGameMode = GameModes.Story;
	
	public GameModes GameMode {
		get { return gameMode; }
		set {
			if (gameMode != value) {
				_prevGameMode = gameMode;
				gameMode = value;
			}
		}
	}
	
	public GameModes PreviousGameMode {
		get { return _prevGameMode; }
	}

	/// <summary>
	/// Lets callers test for the singleton without the exception that the Instance getter throws.
	/// </summary>
	public static bool HasInstance() {
		return (instance != null);
	}

	/// <summary>
	/// Throws instead of returning null, so code that may run before Instantiate should check
	/// HasInstance first.
	/// </summary>
	public static GameController Instance {
		get {
			if (instance == null) {
				throw new System.Exception("GameController instance referenced before Instatiated");
			}
			return instance;
		}
	}


	private static GameController instance = null;

	/// <summary>
	/// Meant to be called exactly once; a second call throws rather than replacing the existing
	/// state.
	/// </summary>
	public static GameController Instantiate() {
		if (instance == null) {
			instance = new GameController();
			instance.Awake();
		} else {
			throw new System.Exception("GameController was Instatiated twice");
		}
		return instance;
	}

	/// <summary>
	/// True while the Rugs load manager exists and reports a load in progress.
	/// </summary>
	public static bool LoadingActive {
		get {
			if(Instance == null) {
				return false;
			}
			return Rugs.RugsLoadManager.Instance != null && Rugs.RugsLoadManager.Instance.IsBusy();
		}
	}
	
	/// <summary>
	/// Stored in saveData, so the flag follows whatever save object SetSaveData installs.
	/// </summary>
	public bool completedLastLevel {
		get { return saveData.completedLastLevel; }
		set { saveData.completedLastLevel = value; }
	}
	
	public int LastPlayedLevel {
		get { return saveData.LastLevelEntered; }
	}
	
	public int LastPlayedArea {
		get { return saveData.LastAreaEntered; }
	}
	
	/// <summary>
	/// Kept on the controller rather than in saveData, so it resets to -1 with each new instance.
	/// </summary>
	public int LastNetPlayedLevel {
		get { return lastNetLevelEntered; }
		set { lastNetLevelEntered = value; }
	}

	// Use this for initialization
	public void Awake () {
		// Fresh defaults let the controller work before any saved game is loaded. Setting instance
		// here also covers a direct call to Awake.
		saveData = new PoolPanicSaveData();
		gameProperties = new GameProperties();
		mapFollowersFollowingOnSceneEntry = new Dictionary<string, Vector3>();
		instance = this;
	}

	public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
	}

	/// <summary>
	/// Replaces the whole save object and then copies its stored options into the player manager
	/// and music controller, so those systems match the loaded settings.
	/// </summary>
	public void SetSaveData(PoolPanicSaveData _saveData) {
		saveData = _saveData;
		PoolPanicPlayerManager.Instance.SetGlobalDisableVibration(saveData.vibrationDisabled);
		PoolPanicPlayerManager.SetGlobalInvertAim(saveData.invertAim);
		PoolPanicPlayerManager.Instance.GetPlayer(0).invertedAiming = saveData.invertAim;
		PoolPanicPlayerManager.SetTreatMouseAsStick(saveData.treatMouseAsStick);
		PoolPanicPlayerManager.SetShowMouseOverlay(saveData.showMouseOverlay);

		MusicController.Mute = saveData.mute;
		saveData.musicVolume = saveData.musicVolume;
		saveData.sfxVolume = saveData.sfxVolume;

		// When the crazy golf map blocker is already Complete, level 5 of area 9 is marked
		// complete too if the save does not have it yet.
		if(saveData.IsMapBlockerAtState(PoolPanicSaveData.MapBlockerNames.CRAZY_GOLF_LM, PoolPanicSaveData.MapBlockerStates.Complete)) {
			if(!saveData.IsLevelComplete(9, 5)) {
				saveData.SimpleComplete(9, 5, true);
			}
		}
	}

	// Update is called once per frame
	public void Update () {
		
	}
	
	/// <summary>
	/// Clears sound, hat and ball state before a new scene is loaded, so objects from the previous
	/// level do not carry over.
	/// </summary>
	public static void ResetGameItems() {
		SFXController.Reset();
		HatManager.Reset();
		BallBehaviour.ResetAll();
		BallManager.Reset();
		BallManager.Instance.ballPersonList.Clear();
		HatManager.Reset();
	}
	
	/// <summary>
	/// Same as ResetGameItems except that SFXController is left untouched.
	/// </summary>
	public static void ResetBallPeople() {
		HatManager.Reset();
		BallBehaviour.ResetAll();
		BallManager.Reset();
		BallManager.Instance.ballPersonList.Clear();
		HatManager.Reset();
		
	}

	/// <summary>
	/// Marks the data dirty so the next save check writes the cleared progress, and forgets any map
	/// blocker found in the last level.
	/// </summary>
	internal void ResetProgress() {
		saveData.Reset();
		saveData.dirty = true;
		sessionLevelsStarted = 0;
		mapBlockerFoundFromPotLastLevel = PoolPanicSaveData.MapBlockerNames.BLANK;
	}

	/// <summary>
	/// -1 means no tower room has been chosen since returning to the menu.
	/// </summary>
	internal void ResetFromMainMenu() {
		onTheFinalRail = false;
		onReturnFromCreditsTable = false;
		tavernFileName = string.Empty;
		lastTowerRoomIndex = -1;
		towerRoomEnteredThroughDoor = false;

		_prevScene = SceneTypes.Level; // makes it spawn at position 0
		// The backing fields are set directly, so the CurrentScene setter's history update and
		// save check are skipped.
		_currentScene = SceneTypes.Menu;
		GameMode = GameModes.MainMenu;

	}
	
	/// <summary>
	/// The end screen choice is set first, so the scene at build index 4 can read it when it loads.
	/// </summary>
	public static void DisplayThanks()
	{
		EndScreenManager.endScreen = EndScreenManager.EndScreens.Thanks;
		SceneManager.LoadScene(4);

	}
	
	/// <summary>
	/// Levels completed minus points already spent; for example, 12 completed and 9 used gives 3 to
	/// spend.
	/// </summary>
	public int GetPrayPointsToSpend () {
		return Instance.saveData.levelCompleteCount - Instance.saveData.levelCompletePointsUsed;
	}
	
	/// <summary>
	/// Share of the tower bought so far. With levelCount 40 and percentCompleteForTower 0.75 the
	/// tower costs 30 points, so 12 points used gives 0.4.
	/// </summary>
	public float GetPercentOfTowerComplete() {
		return ((float)saveData.levelCompletePointsUsed) / (gameProperties.levelCount * gameProperties.percentCompleteForTower);
	}
	
	/// <summary>
	/// The share one spent point adds; with the same 40 and 0.75 that is 1/30.
	/// </summary>
	public float GetPercentOfTowerPerLevel() {
		return 1.0f / (gameProperties.levelCount * gameProperties.percentCompleteForTower);
	}
	
	/// <summary>
	/// Points still needed to open the end, rounded up and clamped at 0. Using the numbers above,
	/// ceil(30) - 12 = 18.
	/// </summary>
	public int GetLevelsLeftInGameToOpenEnd() {
		int result =  Mathf.CeilToInt(gameProperties.levelCount * gameProperties.percentCompleteForTower) - saveData.levelCompletePointsUsed;
		if(result < 0) return 0;
		return result;
	}
		
		
	/// <summary>
	/// Like GetLevelsLeftInGameToOpenEnd, but it counts against every level rather than the tower
	/// share; 40 levels with 12 points used gives 28.
	/// </summary>
	public int GetLevelsLeftInGame() {
		int result =  Mathf.CeilToInt(((float)(gameProperties.levelCount))) - saveData.levelCompletePointsUsed;
		if(result < 0) return 0;
		return result;
	}
	
	/// <summary>
	/// Returns the result of saveData.CompleteLevel, or false when the level failed or no last
	/// level was recorded.
	/// </summary>
	public static bool SetLevelComplete(bool success, int starRating=0, int _ballPottedFlags=0, int _shotsTaken = 0, int _ballsLeft = 0, bool fouled = false) {
		// A success only counts when SetLastLevelEntered has stored a real area and level; -1 in
		// either means nothing is recorded.
		if(instance.LastPlayedLevel != -1 && instance.LastPlayedArea != -1 && success == true) {
			
			instance.lastShotsTaken = _shotsTaken;

			GamePropertiesLevel level = GameProperties.Instance.GetLevelData(instance.LastPlayedArea, instance.LastPlayedLevel);
			instance.currentLevelOpened = level;

			instance.currentShotsTakenTrophy = LevelSaveData.TrophyState.None;
			instance.currentAllPottedTrophy = LevelSaveData.TrophyState.None;
			// The star rating is cast straight to a trophy state, so its numbers must match the
			// TrophyState values.
			instance.currentTimeTrophy = (LevelSaveData.TrophyState)starRating;
			instance.currentNoFoulTrophy = LevelSaveData.TrophyState.None;

			if (level != null) {
				// A trophyShots value of -1 turns this trophy off. With trophyShots 5, taking 5
				// shots earns Gold and taking 6 earns None.
				if (level.trophyShots > -1 && _shotsTaken <= level.trophyShots) {
					instance.currentShotsTakenTrophy = LevelSaveData.TrophyState.Gold;
				}

				// Gold only when no balls are left on the table.
				if (_ballsLeft == 0) {
					instance.currentAllPottedTrophy = LevelSaveData.TrophyState.Gold;
				}

				if(!fouled) {
					instance.currentNoFoulTrophy = LevelSaveData.TrophyState.Gold;
				}
			}

			Instance.ballsJustPottedFlags = _ballPottedFlags;
			instance.kickedOutOfLastLevel = false;
			// If the level data is missing, only the time trophy can be non-None, and the level is
			// not counted toward the story total.
			bool s = instance.saveData.CompleteLevel(instance.LastPlayedArea, instance.LastPlayedLevel,
			                                         instance.currentTimeTrophy, instance.currentShotsTakenTrophy, instance.currentAllPottedTrophy, instance.currentNoFoulTrophy,
			                                         ref instance.newTimeTrophy, ref instance.newShotsTakenTrophy, ref instance.newAllPottedTrophy, ref instance.newNoFoul,
			                                         level != null && level.includeInStoryLevelCount);

			// Checked after the save is updated, so the level just completed already counts toward
			// the total.
			if(instance.GetLevelsLeftInGame() <= 0) {
				if(!instance.saveData.IsAchievmentAchieved((int)PoolPanicAchievementManager.PPAchievements.ALL_LEVELS_COMPLETE)) {
					PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.ALL_LEVELS_COMPLETE);
				}
			}

			return s;
		} else {
			// A failure marks the player as kicked out. A success with no recorded level changes
			// nothing and returns false.
			if(success == false) {
				instance.kickedOutOfLastLevel = true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// A save with no completed levels starts at the first level (area 0, level 0); any progress
	/// goes to the world map or tavern instead.
	/// </summary>
	internal static void LoadStoryMode() {
		if(Instance.saveData.levelCompleteCount > 0)
			LoadGameWorld();
		else
			LoadGameLevel(0, 0);
	}
	
	internal static void LoadStoryModeAsync() {
		if(Instance.saveData.levelCompleteCount > 0)
			LoadGameWorldAsync();
		else
			LoadGameLevelAsync(0, 0);
	}

	public static void LoadBonusRound() {
		SceneManager.LoadScene("SuccessBackToMap");
	}

	public static void LoadBonusRoundAsync() {
		LoadSceneAsync("SuccessBackToMap", false, false);
	}

	/// <summary>
	/// Matches "level_" anywhere in the lower-cased scene name, so endless levels named
	/// "level_endless_..." count as well.
	/// </summary>
	public static bool IsInStoryModeLevel() {
		return SceneManager.GetActiveScene().name.ToLower().IndexOf("level_") != -1;
	}

	/// <summary>
	/// Requires both the scene name and a live endless mode instance.
	/// </summary>
	public static bool IsInEndlessModeLevel() {
		return SceneManager.GetActiveScene().name.ToLower().IndexOf("level_endless_") != -1 && EndlessMode.EndlessMode.EndlessInstance != null;
	}

	/// <summary>
	/// Returns the position passed in unless one of the two map-entry cases below replaces it.
	/// </summary>
	public static Vector3 GetMapStartPosition(Vector3 newStartPosition) {
		// The final rail takes priority. Its flag and the trigger name are cleared, so the rail
		// start is used only once.
		if (instance.onTheFinalRail == true && instance._currentScene == SceneTypes.Map) {
			GameObject railTrigger = GameObject.Find("FinalRailTrigger");
			if (railTrigger != null) {
				newStartPosition = railTrigger.transform.position;
			}
			instance.onTheFinalRail = false;
			instance.sceneExitPointMapTriggerName = string.Empty;

		} else if (instance._currentScene == SceneTypes.Map && instance._prevScene == SceneTypes.Scene) {
			// Every matching trigger is visited, so if several share the name, the last one found
			// decides the position.
			GameObject[] responceTriggers = GameObject.FindGameObjectsWithTag("Exit");
			for(int i = 0; i < responceTriggers.Length; ++i) {
				if(responceTriggers[i].name == instance.sceneExitPointMapTriggerName) {
					newStartPosition = responceTriggers[i].transform.position;
					newStartPosition += instance.sceneExitPoint;

					// if its a rugs poly move the startpoint to the closest point on the line
					RugsPoly poly = responceTriggers[i].GetComponent<RugsPoly>();
					// For a poly trigger, the offset point is converted to the trigger's local
					// space and then replaced by the nearest vertex of the poly in world space; a
					// negative index keeps the offset point.
					if (poly != null) {
						int closestIndex = Rugs.RugsUtilities.getClosestPointIndexOnVectorPoly(ref poly.positions, responceTriggers[i].transform.InverseTransformPoint(newStartPosition));
						if (closestIndex >= 0) {
							newStartPosition = poly.GetGlobalPoint(closestIndex);
						}
					}
				}
			}
		}
		return newStartPosition;
	}

	/// <summary>
	/// Records the level before the load starts, so a later SetLevelComplete knows which level to
	/// credit.
	/// </summary>
	public static void LoadGameLevelAsync(int area, int level, bool activateOnLoad = false) {
		instance.kickedOutOfLastLevel = false;
		instance.completedLastLevel = false;
		instance.saveData.SetLastLevelEntered(area, level); // store last played for updating the saved progress later
		instance.mapBlockerFoundFromPotLastLevel = PoolPanicSaveData.MapBlockerNames.BLANK;
		string b = GameProperties.Instance.GetLevelFilename(area, level);
		// The mode comes from the level's file name: any name containing the lower-case
		// "level_multiplayer" switches to Multiplayer, and every other name switches to Story.
		if (b.IndexOf("level_multiplayer") > -1) {
			instance.GameMode = GameModes.Multiplayer;
		} else {
			instance.GameMode = GameModes.Story;
		}

		// Setting Level here moves the previous scene to whatever was showing before this load.
		instance.CurrentScene = SceneTypes.Level;
		instance.tempLoadFile = GameProperties.Instance.GetLevelFilename(area, level); // this is the level we load, we save it to a temp var just in case, we may want to notify
		// but more than this the async call to load the _settings general results in this function being called multiple times
		// we need to know its already loading!
		Rugs.RugsGlobals.StartCoroutine(RugsLoadManager.Instance.LoadSceneAsync(instance.tempLoadFile, activateOnLoad));
	}

	/// <summary>
	/// Activates the scene kept in tempLoadFile, so it pairs with an earlier LoadGameLevelAsync
	/// that was called with activateOnLoad false.
	/// </summary>
	public static void LoadGameLevelAsyncReadyForFinalising() {
		RugsLoadManager.Instance.ActivateNowIfLoaded(instance.tempLoadFile, true);
	}

	/// <summary>
	/// A delay of exactly 0 loads at once; any other value waits in LoadGameLevelDelay, which also
	/// resets the game items before loading.
	/// </summary>
	public static void LoadGameLevel(int area, int level, float delay=0) {
		instance.kickedOutOfLastLevel = false;
		instance.completedLastLevel = false;
		instance.saveData.SetLastLevelEntered(area, level); // store last played for updating the saved progress later
		instance.mapBlockerFoundFromPotLastLevel = PoolPanicSaveData.MapBlockerNames.BLANK;
		string b = GameProperties.Instance.GetLevelFilename(area, level);
		if (b.IndexOf("level_multiplayer") > -1) {
			instance.GameMode = GameModes.Multiplayer;
		} else {
			instance.GameMode = GameModes.Story;
		}

		instance.CurrentScene = SceneTypes.Level;
		if (delay == 0) {
			ResetGameItems();
			SceneManager.LoadScene(GameProperties.Instance.GetLevelFilename(area, level));
		} else {
			Rugs.RugsGlobals.StartCoroutine(instance.LoadGameLevelDelay(area, level, delay));
		}
	}

	/// <summary>
	/// The tavern name is stored so a later LoadGameWorld can return to this tavern instead of the
	/// main map.
	/// </summary>
	public static void LoadTavern(string name, float delay=0) {
		instance.completedLastLevel = false;
		instance.tavernFileName = name;
		instance.CurrentScene = GameController.SceneTypes.Tavern;
		instance.GameMode = GameModes.Story;
		Rugs.RugsGlobals.StartCoroutine(instance.LoadSceneDelay(name, delay));
	}
	
	/// <summary>
	/// doorIndex picks the scene from towerRooms and is also remembered in lastTowerRoomIndex;
	/// values outside 0 to 4 throw.
	/// </summary>
	public static void LoadTowerRoom(int doorIndex, float delay =0, bool enterThroughDoor = true) {
		instance.GameMode = GameModes.Story;
		instance.completedLastLevel = false;
		instance.lastTowerRoomIndex = doorIndex;
		instance.towerRoomExitedFromDoor = false;
		instance.towerRoomEnteredThroughDoor = enterThroughDoor;
		instance.CurrentScene = GameController.SceneTypes.TowerRoom;
		Rugs.RugsGlobals.StartCoroutine(instance.LoadSceneDelay(instance.towerRooms[doorIndex], delay));
	}

	/// <summary>
	/// Loads the menu asynchronously and activates it on load; the scene fields are left as they
	/// are.
	/// </summary>
	internal static void LoadMainMenu(bool resetPlayers = false) {
		if (resetPlayers) {
			PoolPanicPlayerManager.Instance.ResetPlayers(false);
		}

		instance.GameMode = GameModes.MainMenu;
		Rugs.RugsGlobals.StartCoroutine(Rugs.RugsLoadManager.Instance.LoadSceneAsync("MainMenu", true));
	}


	// we want to preload the next scene, so we can use it quickly after transitions as most are near instananeous!
	public static void StartLoadGameLevel(int area, int level) {
		// Only the last-level record and the background load are set here; the game mode and scene
		// type are not changed.
		instance.saveData.SetLastLevelEntered(area, level); // store last played for updating the saved progress later
		Rugs.RugsGlobals.StartCoroutine(Rugs.RugsLoadManager.Instance.LoadSceneAsync(GameProperties.Instance.GetLevelFilename(area, level)));
	}

	// we want to preload the next scene, so we can use it quickly after transitions as most are near instananeous!
	public static void ActivateLoadedGameLevel(int area, int level) {
		// Must receive the same area and level as StartLoadGameLevel so the file names match and
		// the preloaded scene is the one activated.
		instance.saveData.SetLastLevelEntered(area, level); // store last played for updating the saved progress later
		Rugs.RugsLoadManager.Instance.ActivateNowIfLoaded(GameProperties.Instance.GetLevelFilename(area, level), true);
	}

	public static void StartPreloadOfMapAtlases() {
		Resources.LoadAsync<GameObject>("_Prefabs/Map/MapAtlasBitsToPreloadAsync");
	}


	/// <summary>
	/// clearLastLevelCompletedValue false keeps completedLastLevel, which LoadBonusRoundAsync
	/// relies on.
	/// </summary>
	public static void LoadSceneAsync(string name, bool activateOnLoad = false, bool clearLastLevelCompletedValue = true) {
		if(clearLastLevelCompletedValue) {
			instance.completedLastLevel = false;
		}

		instance.tempLoadFile = name;
		Rugs.RugsGlobals.StartCoroutine(Rugs.RugsLoadManager.Instance.LoadSceneAsync(name, activateOnLoad));
	}

	/// <summary>
	/// A delay of exactly 0 loads synchronously; otherwise LoadSceneDelay starts an async load and
	/// activates it after the wait.
	/// </summary>
	public static void LoadScene(string name, float delay=0) {
		instance.completedLastLevel = false;
		if (delay == 0) {
			SceneManager.LoadScene(name);
		} else {
			Rugs.RugsGlobals.StartCoroutine(instance.LoadSceneDelay(name, delay));
		}
	}

	public static void LoadEndlessMode(float delay=0)	{
		if(delay == 0)	{
			if(!Instance.saveData.panicModeActivated) {	// we want to save the first time we acces the mode as this controls material of nets, hiding our map, etc so an app kill on first visit could cause an undesirable blank map
				Instance.saveData.panicModeActivated = true;
				PoolPanicSaveManager.NotifyGoodTimeToSave();
			}
			Instance.GameMode = GameModes.Endless;
			ResetGameItems();
			LoadSceneAsync("level_endless_default1", true, true);
		} else {
			// The coroutine runs the same steps as the branch above after the wait, so the
			// first-visit save also happens later.
			Rugs.RugsGlobals.StartCoroutine(LoadEndlessModeDelay(delay));
		}
	}

	public static IEnumerator LoadEndlessModeDelay(float delay) {
		yield return new WaitForSeconds(delay);
		if(!Instance.saveData.panicModeActivated) {	// we want to save the first time we acces the mode as this controls material of nets, hiding our map, etc so an app kill on first visit could cause an undesirable blank map
			Instance.saveData.panicModeActivated = true;
			PoolPanicSaveManager.NotifyGoodTimeToSave();
		}
		Instance.GameMode = GameModes.Endless;
		ResetGameItems();
		LoadSceneAsync("level_endless_default1", true, true);
	}

	/// <summary>
	/// Delays of 0.001 seconds or less are passed on as -1 to the load manager.
	/// </summary>
	public static void LoadEndlessModeAsync(float delay = 0, bool activateOnLoad = false) {
		instance.tempLoadFile = "level_endless_default1";
		if(!Instance.saveData.panicModeActivated) {	// we want to save the first time we acces the mode as this controls material of nets, hiding our map, etc so an app kill on first visit could cause an undesirable blank map
			Instance.saveData.panicModeActivated = true;
			PoolPanicSaveManager.NotifyGoodTimeToSave();
		}
		Instance.GameMode = GameModes.Endless;
		ResetGameItems();
		Rugs.RugsGlobals.StartCoroutine(RugsLoadManager.Instance.LoadSceneAsync(instance.tempLoadFile, activateOnLoad, delay > 0.001f ? delay : -1));
	}

	/// <summary>
	/// Falls back to the endless scene name when nothing was stored, so it can still activate the
	/// endless level.
	/// </summary>
	public static void LoadEndlessAsyncReadyForFinalising() {
		if(string.IsNullOrEmpty(instance.tempLoadFile)) {
			instance.tempLoadFile = "level_endless_default1";
		}
		RugsLoadManager.Instance.ActivateNowIfLoaded(instance.tempLoadFile, true);
	}
	
	public IEnumerator LoadGameLevelDelay(int area, int level, float delay) {
		yield return new WaitForSeconds(delay);
		ResetGameItems();
		SceneManager.LoadScene(GameProperties.Instance.GetLevelFilename(area, level));
	}

	/// <summary>
	/// The scene starts loading before the wait, so the delay overlaps the loading time.
	/// Afterwards, whatever tempLoadFile holds is activated and then saved if dirty.
	/// </summary>
	public IEnumerator LoadSceneDelay(string name, float delay) {
		ResetGameItems();
		// Sets tempLoadFile to this name, which the finalising call below depends on.
		LoadSceneAsync(name, false, true);
		yield return new WaitForSeconds(delay);
		LoadGameWorldAsyncReadyForFinalising();
		CheckForSaveChangesAndStartCountDown();
	}
	
	/// <summary>
	/// Resets items before moving to the versus game-type menu scene.
	/// </summary>
	public static void LoadMultiplayerMode() {
		Instance.GameMode = GameModes.Multiplayer;
		ResetGameItems();
		LoadVsModeMainMenu();
	}
	
	public static void LoadVsModeMainMenu() {
		SceneManager.LoadScene("level_Multiplayer_MenuGameType");
	}

	/// <summary>
	/// Flags any running level as ending before the scene changes.
	/// </summary>
	public static void LoadGameWorld(float delay = 0) {
		if(LevelController.instance != null) {
			LevelController.instance.endingLevel = true;
		}

		string sceneToLoad = GlobalStuff.MAIN_MAP;
		// Returning to a tavern needs the current or previous scene to be Tavern and a stored
		// tavern name; otherwise the main map is chosen and the name is cleared.
		if (instance.CurrentScene == GameController.SceneTypes.Tavern || instance.PreviousScene == GameController.SceneTypes.Tavern) {
			if (!string.IsNullOrEmpty(instance.tavernFileName)) {
				sceneToLoad = instance.tavernFileName;
				instance.CurrentScene = GameController.SceneTypes.Tavern;
			} else {
				instance.tavernFileName = string.Empty;
				instance.CurrentScene = GameController.SceneTypes.Map;
			}
		} else {
			instance.tavernFileName = string.Empty;
			instance.CurrentScene = GameController.SceneTypes.Map;
		}

		// With no delay the load is synchronous, and the save check runs straight after the load
		// call.
		if(delay == 0f) {
			ResetGameItems();
			SceneManager.LoadScene(sceneToLoad);
			CheckForSaveChangesAndStartCountDown();
		} else {
			Rugs.RugsGlobals.StartCoroutine(instance.LoadSceneDelay(sceneToLoad, delay));
		}
	}

	/// <summary>
	/// forceMap skips the tavern check and always loads the main map.
	/// </summary>
	public static void LoadGameWorldAsync(bool forceMap = false) {
		if (LevelController.instance != null) {
			LevelController.instance.endingLevel = true;
		}

		instance.tempLoadFile = GlobalStuff.MAIN_MAP;
		if (forceMap == false) {
			if (instance.CurrentScene == GameController.SceneTypes.Tavern || instance.PreviousScene == GameController.SceneTypes.Tavern) {
				if (instance.tavernFileName != string.Empty) {
					instance.tempLoadFile = instance.tavernFileName;
					instance.CurrentScene = GameController.SceneTypes.Tavern;
				} else {
					instance.tavernFileName = string.Empty;
					instance.CurrentScene = GameController.SceneTypes.Map;
				}
			} else {
				instance.tavernFileName = string.Empty;
				instance.CurrentScene = GameController.SceneTypes.Map;
			}
		} else {
			instance.tavernFileName = string.Empty;
			instance.CurrentScene = GameController.SceneTypes.Map;
		}

		Rugs.RugsGlobals.StartCoroutine(Rugs.RugsLoadManager.Instance.LoadSceneAsync(instance.tempLoadFile));
	}

	public static void LoadGameWorldAsyncReadyForFinalising() {
		if(string.IsNullOrEmpty(instance.tempLoadFile)) {
			instance.tempLoadFile = GlobalStuff.MAIN_MAP;
		}
		Rugs.RugsLoadManager.Instance.ActivateNowIfLoaded(instance.tempLoadFile, true);
	}

	/// <summary>
	/// Saves only when something has marked the data dirty, so calling it often costs nothing when
	/// nothing changed.
	/// </summary>
	public static void CheckForSaveChangesAndStartCountDown() {
		if (instance.saveData.dirty == true) {
			PoolPanicSaveManager.NotifyGoodTimeToSave();
		}
	}

	/// <summary>
	/// Levels are found by the hash of the lower-cased file name; a name with no matching level
	/// data is ignored.
	/// </summary>
	public static void LoadLevelFromFileName(string fileName, float delay = 0f) {
		int hashString = Animator.StringToHash(fileName.ToLower());
		GamePropertiesLevel level = GameProperties.Instance.GetLevelDataByHash(hashString);
		if (level != null) {
			// A delay close to 0 starts an async load that activates itself, and any other delay
			// uses the timed LoadGameLevel path.
			if(Rugs.RugsUtilities.FastApproximately(delay, 0f)) {
				LoadGameLevelAsync(level.areaIndex, level.levelIndex, true);
			} else {
				LoadGameLevel(level.areaIndex, level.levelIndex, delay);
			}
		}
	}

	/// <summary>
	/// Lets a level scene opened directly record itself as the last entered level, looked up by the
	/// same hash as LoadLevelFromFileName.
	/// </summary>
	internal void SetupLevelFromFileName() {
		int hashString = Animator.StringToHash(SceneManager.GetActiveScene().name.ToLower());
		GamePropertiesLevel level = GameProperties.Instance.GetLevelDataByHash(hashString);
		if (level != null) {
			saveData.SetLastLevelEntered(level.areaIndex, level.levelIndex);
			if(SceneManager.GetActiveScene().name.ToLower().IndexOf("tavern") != -1) {
				CurrentScene = GameController.SceneTypes.Tavern;
			} else {
				// Setting Map first makes the Level assignment a real change, so the previous
				// scene becomes Map, and it also runs the dirty-save check if the scene was not
				// already Map.
				CurrentScene = GameController.SceneTypes.Map; // to get the animation to trigger
				CurrentScene = GameController.SceneTypes.Level;
			}
		}
	}

	/// <summary>
	/// index must be 0 to 31. For example, flags 0b1010 report balls 1 and 3 as potted.
	/// </summary>
	public static bool WasBallPottedThisGo(int index) {
		return (Instance.ballsJustPottedFlags & (1 << index)) != 0;
	}
	
	/// <summary>
	/// Uses the area of the last played level.
	/// </summary>
	public static bool IsLevelComplete(int level) {
		return instance.saveData.IsLevelComplete(instance.LastPlayedArea, level);
	}
	
	public static bool IsLevelComplete(int area, int level) {
		return instance.saveData.IsLevelComplete(area, level);
	}
	
	public static bool WasLevelJustCompleted(int level) {
		return instance.saveData.WasLevelJustCompleted(instance.LastPlayedArea, level);
	}
	
	/// <summary>
	/// The parameters come in the order level then area, the reverse of the area-first overloads.
	/// </summary>
	public static bool WasLevelJustCompleted(int level, int area) {
		return instance.saveData.WasLevelJustCompleted(area, level);
	}
	
	public static LevelSaveData.TrophyState GetStarRating(int level) {
		return instance.saveData.GetStarRating(instance.LastPlayedArea, level);
	}
	
	public static LevelSaveData.TrophyState GetStarRating(int area, int level) {
		return instance.saveData.GetStarRating(area, level);
	}



}
