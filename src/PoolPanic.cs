/*
 * Sets up and drives the game's main loop. Awake resolves the music and SFX mixer groups and
 * creates each manager. Start checks controllers, begins loading save data and starts a coroutine
 * that picks the language once loading ends. Update and FixedUpdate fan out to the managers, and
 * scene loads are forwarded to four of them. OnExit and Quit both set the shared
 * RugsRoot.IsQuitting flag, after which both per-frame methods and both exit paths return at once.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;


namespace Rugs {
	public class PoolPanicGame : RugsGame {
	
	    /// <summary>
	    /// Backing field for Instance; stays null until Instance is first read, which is what
	    /// IsNull reports.
	    /// </summary>
	    static private PoolPanicGame instance = null;
		
		public enum GameStates {
			MainMenu,
			Game,
		}
		
		private enum Initialisation {
			Music,
			Complete,
		}
	
		private GameStates gameState;
	
		
		public MusicController musicController;
		public SFXController sfxController;
        public GameController gameController;
        public PoolPanicSaveManager saveManager;
        public BallManager ballManager;
        public RugsLoadManager loadManager;
		public CameraManager cameraManager;
		public PoolPanicPlayerManager playerManager;
		public PoolPanicAchievementManager achievementManager;
        public AudioMixerGroup mixerGroupSFX;
        public AudioMixerGroup mixerGroupMusic;

		
		
		public PoolPanicGame() {}
	
		public  GameStates GameState {
			get {
				return gameState;
			}
			set {
				gameState = value;
			}
		}
	
	    static public bool IsNull {
	        get {
	            return instance == null;
	        }
        }
	
		// instance of our controller
		static public PoolPanicGame Instance{
			// Creates the object with new on first read if none exists, so later reads return that
			// same object.
			get { 
				if(instance == null){
					instance = new PoolPanicGame();
				}
				return instance;
			}
		}
		
		public override void Awake() {
			// The first group matching each name is taken; if the mixer asset cannot be loaded,
			// both group fields keep their previous values.
			AudioMixer audioMixer = Resources.Load("_Audio/MasterMixer") as AudioMixer;
            if (audioMixer != null) {
                mixerGroupMusic = audioMixer.FindMatchingGroups("Music")[0];
                mixerGroupSFX = audioMixer.FindMatchingGroups("SFX")[0];
            }


            // Managers are created here, before Start, because Start and Update call playerManager
            // and saveManager directly; ballManager comes from its Instance property instead of an
            // Instantiate call.
            playerManager = PoolPanicPlayerManager.Instantiate();
            gameController = GameController.Instantiate();
            saveManager = PoolPanicSaveManager.Instantiate();
			musicController = MusicController.Instantiate();
			sfxController = SFXController.Instantiate();
            ballManager = BallManager.Instance;
            loadManager = RugsLoadManager.Instantiate();
            cameraManager = CameraManager.Instantiate();
            achievementManager = PoolPanicAchievementManager.Instantiate();
			

            gameState = GameStates.Game;

		}
		

		public override void Start () {
            playerManager.RecheckControllers();
            PoolPanicSaveManager.LoadSaveData();
  
			RugsGlobals.StartCoroutine(WaitForSaveDataLoadedAndSetLanguage());

		    // Passes the already active scene to the same handler used after scene loads, so the
		    // managers are set up for the starting scene too.
		    OnLevelFinishedLoading( SceneManager.GetActiveScene(), LoadSceneMode.Single);
		}

        private IEnumerator WaitForSaveDataLoadedAndSetLanguage() {
            
            // wait until file is loaded
			while (PoolPanicSaveManager.Instance.loadingActive) {
                yield return null;
            }
	
			// An empty saved language, or one that SetLanguageData rejects, falls back to the
			// system language.
			if (string.IsNullOrEmpty(GameController.Instance.saveData.language)) {
				PoolPanicLanguage.SetLanguageFromSystem();
			} else { 
				bool SetLanguageSuccessfull = PoolPanicLanguage.SetLanguageData(GameController.Instance.saveData.language);
				if (!SetLanguageSuccessfull) {
					PoolPanicLanguage.SetLanguageFromSystem();
				}
			}

            yield return null;
        }


        public override void Update() {
			if (RugsRoot.IsQuitting) { // want to avoid adding more events / UGS calls once quitting
				return;	
			}

            // These three managers update every frame whatever the game state; only the switch
            // below depends on it.
            saveManager.Update();
			loadManager.Update();

			playerManager.Update();

            // In MainMenu no case matches, so the game controller is not updated and the mute key
            // is ignored.
            switch (gameState) {
                case GameStates.Game:
		
					gameController.Update();
		
			        if (Input.GetKeyDown("m")) {
			            MusicController.ToggleMute();
		            }
			
                    break;
            }
		
		}
        
        public override void FixedUpdate() {
			if (RugsRoot.IsQuitting) { // want to avoid adding more events / UGS calls once quitting
				return;	
			}
			playerManager.FixedUpdate();
		}
		
		
	    public override void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
            base.OnLevelFinishedLoading(scene, mode);

		    // Each manager is null-checked so this runs safely with only some of them created.
		    if (gameController != null) {
		        gameController.OnLevelFinishedLoading( scene,  mode);
			}

			if (saveManager != null) {
	            saveManager.OnLevelFinishedLoading(scene, mode);
            }
			if (musicController != null) {
	            musicController.OnLevelFinishedLoading(scene, mode);
            }
            if (cameraManager != null) {
	            cameraManager.OnLevelFinishedLoading(scene, mode);
            }
        }
		
        public override void OnExit() {
			if (RugsRoot.IsQuitting) { // want to avoid adding more events / UGS calls once quitting
				return;	
			}

            // Set before base.OnExit so any Update, FixedUpdate or Quit reached during shutdown
            // returns early.
            RugsRoot.IsQuitting = true;
		    base.OnExit();

            ClosePoolPanic.QuickDeleteAll();
		}

        public override void Quit() {
            if (RugsRoot.IsQuitting) { // want to avoid adding more events / UGS calls once quitting
                return;
            }
            // Setting the flag here also makes a later OnExit return at once, so base.OnExit and
            // QuickDeleteAll are not run from that call.
            RugsRoot.IsQuitting = true;

            // Loads the ClosePoolPanic scene by name rather than exiting directly.
            SceneManager.LoadScene("ClosePoolPanic");
        }

	}
}
