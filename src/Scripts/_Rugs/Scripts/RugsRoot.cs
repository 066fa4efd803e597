/*
 * Unity component that acts as the program's root. In Awake it registers itself as RugsGlobals'
 * coroutine host, survives scene loads, adds the global AudioSource and reads command-line
 * switches. After Init hands it a RugsGame, it relays Unity's lifecycle callbacks to that game.
 * Init must run before Start, because Start and the scene-loaded handler call the game without a
 * null check.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rugs
{
    public class RugsRoot : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        internal static RugsRoot Instance;

        /// <summary>
        /// Static so that OnExit runs at most once per process, even if OnApplicationQuit is
        /// reached more than once.
        /// </summary>
        internal static bool IsQuitting = false; 
        internal RugsGame gameController;
        internal AudioSource globalAudioSource;
           
        public void Awake()
        {
            Instance = this;

            RugsGlobals.Instance.rootMonoBehaviour = this;
            DontDestroyOnLoad(this.gameObject);

            RugsGlobals.Instance.audioSource = this.gameObject.AddComponent<AudioSource>();

            string[] commandLineArgs = Environment.GetCommandLineArgs();

            string windowTitle = string.Empty;
            bool addWindowHelper = true;
            // The loop stops at whichever of the two switches comes first, so only that one takes
            // effect: "-runInBackground -disableWindowedAspectUpdate" turns on background running
            // but still adds WindowHelper.
            for (int i = 0; i < commandLineArgs.Length; i++)
            {
                if(commandLineArgs[i] == "-disableWindowedAspectUpdate")
                {
                    addWindowHelper = false;
                    break;
                }
                else if (commandLineArgs[i] == "-runInBackground")
                {
                    Application.runInBackground = true;
                    break;
                }
            }

            if (addWindowHelper)
            {
                this.gameObject.AddComponent<WindowHelper>();
            }
        }

        public void OnDestroy()
        {
		    Instance = null;
	
	    }
        public void Init(RugsGame _gameController)
        {
            this.gameController = _gameController;

            gameController.Awake();
        }

        public void Start()
        {
            SceneManager.sceneLoaded += this.OnLevelFinishedLoading;

            gameController.Start();
        }

        /// <summary>
        /// The null check lets frames run safely before Init has supplied a game.
        /// </summary>
        public void Update()
        {
            if (gameController != null)
            {
                gameController.Update();
            }

        }

        public void FixedUpdate()
        {
            if (gameController != null)
            {
                gameController.FixedUpdate();
            }
        }

        public void LateUpdate()
        {
            if (gameController != null)
            {
                gameController.LateUpdate();
            }
        }

        public void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
            gameController.OnLevelFinishedLoading(scene, mode);
        }

        private void OnApplicationQuit()
        {
            if(IsQuitting == false)
            {
                if (gameController != null)
                    gameController.OnExit();

                IsQuitting = true;
            }
        }
    }
}
