/*
 * Runs one level of the pool game as a scene-wide singleton. It caches ball prefabs, spawns and
 * registers balls, and tracks how many balls are used, active and potted. It forwards each ball's
 * spawn, start, pot, respawn and destroy moments to OnBallEvent subscribers. Every ball passes
 * through RegisterBallPerson, which hooks its pot callback to NotifyBallPotted or
 * NotifyWhiteBallPotted; those update the counters and call into the active LevelMode. Awake
 * publishes the static instance, and Start picks or creates the LevelMode and registers balls
 * already held by BallManager. ActivatePocket opens a flare pocket whose pot triggers the mode's
 * white-ball exit, and the black ball helpers toggle whether the black ball is in play.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Rugs;
using Debug = UnityEngine.Debug;
using Rugs.XNet;
using Rugs.XNet.Unity;
using Rugs.XNet.Unity.UI;

/// <summary>
/// Level controller.
/// Manages the balls on the table and level related functionality for example scoring.
/// </summary>
public class LevelController : MonoBehaviour
{
    private int triangleCount;
    public int currentLevel;
    /// <summary>
    /// Updated through BallManager.MarkBallOffInList on each pot and UnMarkBallOffInList on each
    /// resurrection; Start clears it to 0.
    /// </summary>
    public int ballsPottedData = 0;  // bit mask of untouched balls
    /// <summary>
    /// x and z limits used by clampVectorToTable and, at 75%, by GetRandomPositionOnTable: ±69.75
    /// on x and ±32.25 on z.
    /// </summary>
    public static float tableHW = 93f;
    public static float tableHH = 43f;
    /// <summary>
    /// Height given to spawn positions when a ball should drop onto the table rather than start on
    /// it.
    /// </summary>
    private static float dropY = 50f;
    public static float tableY = -6.37f;

    public AudioClip music;

    /// <summary>
    /// Counts non-white, non-black balls potted without respawn; NotifyBallResurrected takes one
    /// back when the returning ball has includeInPotCount set.
    /// </summary>
    internal int ballsPottedThisLevel = 0;
    internal bool endingLevel = false;
    /// <summary>
    /// Set by the ActivateBlackBall overloads and cleared by ResetBlackBallAndWorlHoles; after
    /// DeActivateBlackBall it follows whether the black ball still carries magic.
    /// </summary>
    internal bool blackBallActive = false;

    // ball initialisation data
    private struct BallInitData
    {
        public BallPerson.BallPersonType ballType;
        public Vector3 position;
        public int max;

        public BallInitData(BallPerson.BallPersonType _ballType, Vector3 _position, int _max=-1)
        {
            ballType = _ballType;
            position = _position;
            max = _max;
        }
    }

    public bool isBlackBallPotted = false;

    private int currentBallListIndex = 0;
    private float haventTouchedControllerFor = 0.0f;
    /// <summary>
    /// ballsUsed counts each non-player ball registered with addToCounts and is never lowered here;
    /// ballsActive rises at the same time, but NotifyBallPotted lowers it for each non-respawning
    /// coloured pot.
    /// </summary>
    private int ballsUsed = 0;
    private int ballsActive = 0;

    private List<int> levelBallLoopbackPoints;
    private List<int> levelBallDropCount;
    private List<float> levelBallTimer;

    public static LevelController instance;

    public bool BlackBallActive { get { return blackBallActive; } }

    public int BallsUsed { get { return ballsUsed; } }
    public int BallsActive { get { return ballsActive; } }

    /// <summary>
    /// Also the row width in the CompareMultiplayerIconNames sort score.
    /// </summary>
    private int powerBarBallCount = 11;

    public int PowerBarBallCount { get { return powerBarBallCount; } }

    private float timeInLevel = 0.0f;

    public float TimeInLevel { get { return timeInLevel; }}

    private TablePoly.TableHole currentFlarePocket;

    [HideInInspector]
    public PocketFlareController currentFlarePocketController;
    /// <summary>
    /// Optional scene object that ActivatePocket enables; its PocketFlareController is used only
    /// when no flare controller is set yet.
    /// </summary>
    public GameObject customLevelFlarePocketController;

    // To save garbage data, cache the actual ball prefabs so we dont have to reload them with resources.Load().
    [HideInInspector]
    public GameObject[] allTheBalls;

    /// <summary>
    /// Both sources are added in Start. audioSource plays the sound keyed by the scene name, and
    /// audioSourceNoneLooping carries the effects from PlaySound.
    /// </summary>
    [HideInInspector]
    internal AudioSource audioSource;
    internal AudioSource audioSourceNoneLooping;

    /// <summary>
    /// Does nothing while no LevelController exists, such as after OnDestroy clears instance; the
    /// two -1f arguments go to SFXController unchanged.
    /// </summary>
    internal static void PlaySound(string soundName)
    {
        if (instance != null)
        {
            SFXController.Play(soundName, instance.audioSourceNoneLooping, -1f, -1f);
        }
    }

    internal static void PlaySound(int hashName)
    {
        if (instance != null)
        {
            SFXController.Play(hashName, instance.audioSourceNoneLooping, -1f, -1f);
        }
    }

    /// <summary>
    /// The last pocket set by ActivatePocket or SetFlarePocket; ResetBlackBallAndWorlHoles does not
    /// clear it.
    /// </summary>
    public TablePoly.TableHole ActivePocket
    {
        get
        {
            return currentFlarePocket;
        }
    }
    
    /// <summary>
    /// Resolved in Start if left unassigned. NotifyBallPotted, NotifyBallResurrected and
    /// ResetBlackBallAndWorlHoles call it without a null check, so they rely on Start having run.
    /// </summary>
    public LevelMode Mode;
    /// <summary>
    /// When true, any real pocket completes a white ball's exit while a flare controller exists;
    /// allowNonePocketFinalPot does the same for a null pocket.
    /// </summary>
    public bool allowAnyPocketFinalPot = false;

    /// <summary>
    /// Set only by ResetBlackBallAndWorlHoles, which recreates the black ball; the activation
    /// methods use the static BallPerson.BlackBall instead.
    /// </summary>
    private BallPerson blackBall;
    public BallPerson BlackBall
    {
        get
        {
            return blackBall;
        }
    }

    internal bool whiteBallHasBeenPottedThisLevel = false;

    private DebugMenuItemToggle dmCheat;
    private DebugMenuItemSubmenu cheatsMenu;

    /// <summary>
    /// Raised with Spawn, Start, Pot, Respawn or Destroy; OnDestroy removes every subscriber.
    /// </summary>
    public event Action<BallEventType, BallPerson> OnBallEvent;

    /// <summary>
    /// Publishes instance before other objects' Start runs. The 40 empty slots let GetBallResource
    /// load prefabs lazily on first request.
    /// </summary>
    void Awake()
    {
        instance = this;
        endingLevel = false;
        isBlackBallPotted = false;
        whiteBallHasBeenPottedThisLevel = false;
        allTheBalls = new GameObject[40];
    }

    /// <summary>
    /// Fills the cache eagerly. GetBallResource indexes it by (int)BallPersonType, so each entry's
    /// position must match its enum value. Slot 0 is left null and would be loaded by name on
    /// demand.
    /// </summary>
    public void LoadAllTheBalls()
    {
        allTheBalls = new GameObject[40]
        {
            null,
            (GameObject)Resources.Load("_Prefabs/BallPersonRed", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonYellow", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonMuscle", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonPink", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonRoller", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonGoalie", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonScream", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonGhost", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonBlack", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonBallet", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonBear", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonFish", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonCritter", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonSkeleton", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonGrizzley", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonSuvivor", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonStone", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonWrestler", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonJawa", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonSpider", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonHorse", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonSnowman", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonChicken", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonPrisoner", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonLava", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonMushroom", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonElectro", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonKnight", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonRat", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonThief", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonPea", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonBandVolvo", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonBonus", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonNew14", typeof(GameObject)),
            (GameObject)Resources.Load("_Prefabs/BallPersonNew15", typeof(GameObject)),            
            (GameObject)Resources.Load("_Prefabs/BallPersonNew16", typeof(GameObject)),            
            (GameObject)Resources.Load("_Prefabs/BallPersonNew17", typeof(GameObject)),            
            (GameObject)Resources.Load("_Prefabs/BallPersonNew18", typeof(GameObject)),            
            (GameObject)Resources.Load("_Prefabs/BallPersonNew19", typeof(GameObject)),            
        };
    }

    // Get a ball resource by enum
    public GameObject GetBallResource(BallPerson.BallPersonType ballIndex)
    {
        // Enum values of 40 or more fall outside the array and throw IndexOutOfRangeException.
        GameObject ballPersonResource = allTheBalls[(int)ballIndex];

        if (ballPersonResource == null)
        {
            // On a cache miss the prefab path is built from the type's name and the result is
            // stored, so later calls skip Resources.Load. A failed load stores null and is retried
            // on the next call.
            ballPersonResource = (GameObject)Resources.Load("_Prefabs/BallPerson" + BallPerson.BallPersonTypeNames[(int)ballIndex], typeof(GameObject));
            allTheBalls[(int)ballIndex] = ballPersonResource;
        }

        return ballPersonResource;
    }

    /// <summary>
    /// Runs in this order: audio and scene type, then counter and list resets, the network level
    /// reset, registration of existing balls, and last the LevelMode lookup. Registering before
    /// Mode is set works because RegisterBallPerson reaches Mode only for balls given a
    /// resurrectSaveIndex, and AddExistingBall never passes one.
    /// </summary>
    void Start()
    {
        // Min and max distance of 500 keep the volume from falling off with distance inside that
        // range.
        audioSource = gameObject.AddComponent<AudioSource>();
        audioSource.minDistance = 500;
        audioSource.maxDistance = 500;

        audioSourceNoneLooping = gameObject.AddComponent<AudioSource>();
        audioSourceNoneLooping.minDistance = 500;
        audioSourceNoneLooping.maxDistance = 500;

        // The upper-cased active scene name is passed to SFXController as the sound key.
        SFXController.Play(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name.ToUpper(), audioSource);

        // Start with black ball inactive, this can be activated if addition balls are spawned
        blackBallActive = false;

        timeInLevel = 0.0f;
        ballsPottedThisLevel = 0;
        instance = this;

        // A TavernTrickShotController on the same object marks the scene as the tavern; otherwise
        // it is a normal level.
        if (gameObject.GetComponent<TavernTrickShotController>() != null)
        {
            GameController.Instance.CurrentScene = GameController.SceneTypes.Tavern;
        }
        else
        {
            GameController.Instance.CurrentScene = GameController.SceneTypes.Level;
        }

        currentLevel = 0;
        ballsPottedData = 0;

        levelBallDropCount = new List<int>();
        levelBallLoopbackPoints = new List<int>();
        levelBallTimer = new List<float>();
        triangleCount = -1;

        NetLobbyManager.GetInstance().ResetLevel(true);
        // Each ball already in BallManager's list is registered through AddExistingBall, so it is
        // counted but raises no Spawn event.
        for (int ballIndex = 0; ballIndex < BallManager.Instance.ballPersonList.Count; ++ballIndex)
        {
            BallPerson existingBall = BallManager.Instance.ballPersonList[ballIndex];
            instance.AddExistingBall(existingBall);
        }

        // Mode is tried in this order: the inspector value, LevelMode.instance, any LevelMode in
        // the scene, and finally a new StoryMode object placed under this object's parent. After
        // Start, Mode is never null.
        if (Mode == null)
        {
            Mode = LevelMode.instance;
        }

        if (Mode == null)
        {
            Mode = GameObject.FindObjectOfType<LevelMode>();
        }

        if (Mode == null)
        {
            // Create generic game object mode
            GameObject gameObject = new GameObject("StoryMode");
            gameObject.transform.parent = transform.parent;
            Mode = gameObject.AddComponent<StoryMode>();
        }
        PocketFlareController.ReadyReasources();

        AddCheat(
            "Pot all colour balls",
            CheatPotAllBallsColour
        );
        AddCheat(
            "Pot 2 colour balls",
            CheatPot2BallsColour
        );

        DebugMouseControlDisplay.Create();
    }

    /// <summary>
    /// Starts the potting sequence on each ball that is not white, black or frozen, walking
    /// BallManager's list from the last index down.
    /// </summary>
    internal void CheatPotAllBallsColour()
    {
        {
            int count = BallManager.GetBallCount();

            while (--count >= 0)
            {
                BallPerson ballPerson = BallManager.GetBall(count);

                if (ballPerson.ballPersonType == BallPerson.BallPersonType.White || ballPerson.ballPersonType == BallPerson.BallPersonType.Black || ballPerson.freeze)
                {
                    continue;
                }

                ballPerson.BallPottedStart();
            }
        }
    }

    /// <summary>
    /// Uses the same filter as CheatPotAllBallsColour but stops after the second ball. With
    /// eligible balls at indices 0 to 5, only 5 and 4 are potted.
    /// </summary>
    internal void CheatPot2BallsColour()
    {
        int totalPotted = 0;
        {
            int count = BallManager.GetBallCount();

            while (--count >= 0)
            {
                BallPerson ballPerson = BallManager.GetBall(count);

                if (ballPerson.ballPersonType == BallPerson.BallPersonType.White || ballPerson.ballPersonType == BallPerson.BallPersonType.Black || ballPerson.freeze)
                {
                    continue;
                }

                ballPerson.BallPottedStart();

                totalPotted++;
                if (totalPotted >= 2)
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removing each delegate one at a time empties OnBallEvent, so this destroyed component keeps
    /// no subscriber referenced. The static pocket resources are then reset and instance cleared,
    /// which turns PlaySound into a no-op.
    /// </summary>
    void OnDestroy()
    {
        if (OnBallEvent != null)
        {
            foreach (Delegate eventDelegateDeregister in OnBallEvent.GetInvocationList())
            {
                OnBallEvent -= eventDelegateDeregister as Action<BallEventType, BallPerson>;
            }
        }

        SockPocketJump.ResetResources();
        PocketFlareController.ResetResources();

        instance = null;
    }

    /// <summary>
    /// Rewinds only currentBallListIndex; counters, pockets and black ball state are untouched.
    /// Unity also calls a method named Reset in the editor when the component is added or reset.
    /// </summary>
    public void Reset()
    {
        currentBallListIndex = 0;        
    }
    public DebugMenuItemToggle AddCheat(string title, DebugMenuItemToggle.Toggle func)
    {
        return dmCheat;
    }

    /// <summary>
    /// Gets a random position on the table.
    /// </summary>
    /// <returns>The random position on table.</returns>
    public static Vector3 GetRandomPositionOnTable(bool inAir = false, System.Random rng = null)
    {
        // y stays 0 unless inAir lifts it to dropY (50).
        Vector3 newBallPosition;
        newBallPosition = new Vector3();

        if (inAir)
        {
            newBallPosition.y = LevelController.dropY;
        }

        // With an rng, x = NextDouble()*150-75, so 0.5 gives 0 and the range is [-75, 75); z =
        // NextDouble()*64.5-32.25, giving [-32.25, 32.25). Passing a seeded rng repeats the same
        // positions. Without one, UnityEngine.Random gives x within ±69.75 and z within ±32.25.
        if (rng != null)
        {
            newBallPosition.x = (float)rng.NextDouble() * 150f - 75f;
            newBallPosition.z = (float)rng.NextDouble() * LevelController.tableHH * 1.5f - LevelController.tableHH * 0.75f;
        }
        else
        {
            newBallPosition.x = UnityEngine.Random.Range(-LevelController.tableHW * 0.75f, LevelController.tableHW * 0.75f);
            newBallPosition.z = UnityEngine.Random.Range(-LevelController.tableHH * 0.75f, LevelController.tableHH * 0.75f);
        }

        return newBallPosition;
    }

    /// <summary>
    /// Instantiates the prefab at position. Offline play and the host add a NetworkObjID and run
    /// NetReset then NetInit; an online client skips that. The ball is then registered with default
    /// arguments, so it is counted and raises Spawn.
    /// </summary>
    public BallPerson CreateNewBall(Vector3 position, GameObject ballGameObj)
    {
        
        GameObject ballPersonObj = (GameObject)GameObject.Instantiate(ballGameObj, position, Quaternion.identity);
        BallPerson newBallPerson = ballPersonObj.GetComponent<BallPerson>();

        if (!(NetLobbyManager.GetInstance().IsOnline()) ||
            (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost())
            )
        {
            NetworkObjID newNetObj = ballPersonObj.AddComponent(typeof(NetworkObjID)) as NetworkObjID;
            newBallPerson.NetReset();
            newBallPerson.NetInit();
        }

        instance.RegisterBallPerson(newBallPerson);

        return newBallPerson;
    }

    /// <summary>
    /// Same as CreateNewBall, but picks one prefab at random from ballPersonResources. Integer
    /// Range(0, Length) excludes Length, so every index is valid, and an empty array throws.
    /// </summary>
    public BallPerson CreateNewRandomBall(Vector3 position, GameObject[] ballPersonResources)
    {
        GameObject ballPersonObj = (GameObject)GameObject.Instantiate(
            ballPersonResources[UnityEngine.Random.Range(0, ballPersonResources.Length)],
            position, Quaternion.identity
        );
        BallPerson newBallPerson = ballPersonObj.GetComponent<BallPerson>();

        if (!(NetLobbyManager.GetInstance().IsOnline()) ||
            (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost())
            )
        {
            NetworkObjID newNetObj = ballPersonObj.AddComponent(typeof(NetworkObjID)) as NetworkObjID;
            newBallPerson.NetReset();
            newBallPerson.NetInit();
        }

        instance.RegisterBallPerson(newBallPerson);
        

        return newBallPerson;
    }

    public Vector3 GetRandomEmptySpotOnTable(bool inAir = false, System.Random rng = null)
    {
        

        // Vector3.zero doubles as the "no point yet" marker, so a pick at the exact origin is
        // retried.
        Vector3 pos = Vector3.zero;
        BallPerson closestBall = null;
        int failTimer = 0;
        // Allows at most ten passes, since failTimer++ < 10 is checked with values 0 through 9.
        // Each pass rejects points off the table, over an obstacle, or near a ball. After ten
        // passes the last attempt is returned, which can be the origin or a spot near a ball.
        while ((closestBall != null || pos == Vector3.zero) && failTimer++ < 10)
        {
            // Without a TableManager, pos keeps its previous value, which on the first pass is the
            // origin.
            if (TableManager.instance != null)
            {
                pos = TableManager.instance.GetRandomPointOnTable(0f, rng);
            }

            if (TablePoints.instance != null && 
                (
                    !TablePoints.instance.IsPointOverTable(pos) ||
                    TablePoints.instance.IsPointOverObstacle(pos)
                )
            )
            {
                // Rejected points are drawn as red crosses in the Scene view for 5 seconds; the
                // returned point is later drawn in blue.
                Debug.DrawLine(pos + Vector3.left * 5f, pos + Vector3.right * 5f, Color.red, 5.0f);
                Debug.DrawLine(pos + Vector3.back * 5f, pos + Vector3.forward * 5f, Color.red, 5.0f);
                pos = Vector3.zero;
                continue;
            }

            // Height is applied only after the table check: dropY (50) for a falling spawn,
            // otherwise y = 6.
            if (inAir)
            {
                pos.y = LevelController.dropY;
            }
            else
            {
                pos.y = 6f;
            }

            // Any ball within 8 units makes closestBall non-null and forces another pass.
            // BallPersonType.Count is passed for both type arguments.
            closestBall = BallPerson.GetClosestBall(
                pos,
                8f,
                BallPerson.BallPersonType.Count,
                BallPerson.BallPersonType.Count,
                null,
                null
            );
        }

        Debug.DrawLine(pos + Vector3.left * 5f, pos + Vector3.right * 5f, Color.blue, 5.0f);
        Debug.DrawLine(pos + Vector3.back * 5f, pos + Vector3.forward * 5f, Color.blue, 5.0f);
        return pos;
    }

    /// <summary>
    /// Returns the table centre at drop height: (0, 50, 0).
    /// </summary>
    public Vector3 GetCentreSpotOnTable()
    {
        Vector3 pos = new Vector3(0f, LevelController.dropY, 0f);

        return pos;
    }


    public bool showMainCanvas = true;
    public Vector3 flareParticleStartForceAddition = Vector3.zero;

    /// <summary>
    /// While timeScale is 0 the level timer does not advance.
    /// </summary>
    void LateUpdate()
    {
        if (UnityEngine.Time.timeScale == 0)
        {
            return;
        }

        // Time spent in level
        timeInLevel += Time.deltaTime;
    }

    /// <summary>
    /// Creates the ball using a preset ball index.
    /// </summary>
    /// <returns>The ball.</returns>
    /// <param name="position"> </param>
    /// <param name="ballIndex">Ball index.</param>
    public BallPerson CreateBallSimple(Vector3 position, BallPerson.BallPersonType ballIndex, int resurrectSaveIndex = -1, bool addToCounts = true)
    {
        // Falls back to the Red prefab when the requested type fails to load. Unlike
        // CreateNewBall, no network component is added. resurrectSaveIndex and addToCounts go
        // straight to RegisterBallPerson, which always raises Spawn here.
        GameObject ballPersonResource = GetBallResource(ballIndex);
        if (ballPersonResource == null)
        {
            Debug.Log("CreateBallSimple Load resource failed on ball " + ballIndex);
            ballPersonResource = GetBallResource(BallPerson.BallPersonType.Red);
        }

        GameObject ballPersonObj = (GameObject)GameObject.Instantiate(ballPersonResource, position, Quaternion.identity);
        BallPerson newBallPerson = ballPersonObj.GetComponent<BallPerson>();
        RegisterBallPerson(newBallPerson, resurrectSaveIndex, true, addToCounts);
        return newBallPerson;
    }

    /// <summary>
    /// Per-type counts of registered non-player balls, indexed by (int)BallPersonType;
    /// NotifyBallPotted takes one back for each non-respawning pot.
    /// </summary>
    private int[] ballUseCount = new int[61];
    private int VSBallTypeCount = 23;
    public bool levelHasPowerUps = true;
    public bool allowNonePocketFinalPot = true;

    public void RegisterBallPerson(BallPerson newBall, int resurrectSaveIndex = -1, bool notifySpawned = true, bool addToCounts = true)
    {
        // The registered flag makes this idempotent: a second call for the same ball returns
        // early, so its delegates are not added twice and the counts do not rise again.
        if (newBall.registered)
        {
            return;
        }

        newBall.registered = true;

        // respawn survives only online, and only for balls with a whiteBallController; offline it
        // is cleared on every ball.
        if (NetLobbyManager.GetInstance().IsOnline())
        {
            if (newBall.whiteBallController == null)
            {
                newBall.respawn = false;
            }
        }
        else
        {
            newBall.respawn = false;
        }
        newBall.OnDestroyDelegate += OnDestoryHandler;
        newBall.OnStartDelegate += OnStartHandler;

        // Balls no longer respawn
        if (!newBall.playerControlled)
        {
            // Non-player balls count toward ballsUsed and ballsActive only with addToCounts, but
            // always toward ballUseCount, and always get NotifyBallPotted. Player-controlled balls
            // get NotifyWhiteBallPotted instead.
            if (addToCounts)
            {
                ballsUsed++;
                ballsActive++;
            }

            ballUseCount[(int)newBall.ballPersonType]++;
            newBall.notifyPottedHandler = NotifyBallPotted;
        }
        else
        {
            newBall.notifyPottedHandler = NotifyWhiteBallPotted;
        }

        // A save index marks a returning ball: it is stored on the ball, and NotifyBallResurrected
        // reverses the pot bookkeeping before Spawn fires.
        if (resurrectSaveIndex != -1)
        {
            newBall.saveIndex = resurrectSaveIndex;
            NotifyBallResurrected(newBall, addToCounts);
        }

        if (OnBallEvent != null && notifySpawned)
        {
            OnBallEvent(BallEventType.Spawn, newBall);
        }
    }

    /// <summary>
    /// Registers a ball that already exists in the scene, with no save index and no Spawn event.
    /// </summary>
    internal void AddExistingBall(BallPerson ballPerson)
    {
        RegisterBallPerson(ballPerson, -1, false);
    }

    /// <summary>
    /// Activates the black ball.
    /// </summary>
    /// <param name="applyEffectToBlackBall">If set to <c>true</c> apply effect to black ball.</param>
    public void ActivateBlackBall(bool applyEffectToBlackBall = false)
    {
        // The overloads differ only in the colour data passed to SetBallMagic. The flag is set
        // even when no black ball exists or applyEffectToBlackBall is false.
        blackBallActive = true;

        if (BallPerson.BlackBall != null && applyEffectToBlackBall)
        {
            BallPerson.BlackBall.SetBallMagic(false);
        }
    }

    public void ActivateBlackBall(Color color, bool applyEffectToBlackBall = false)
    {
        blackBallActive = true;

        if (BallPerson.BlackBall != null && applyEffectToBlackBall)
        {
            BallPerson.BlackBall.SetBallMagic(color,false);
        }
    }

    public void ActivateBlackBall(Color[] colors, bool applyEffectToBlackBall = false)
    {
        blackBallActive = true;

        if (BallPerson.BlackBall != null && applyEffectToBlackBall)
        {
            BallPerson.BlackBall.SetBallMagic(colors, false);
        }
    }

    public void DeActivateBlackBall(Color color)
    {
        // Removes one colour of magic. The ball stays active while any magic remains, because the
        // flag copies isMagic. Without a black ball nothing changes.
        if (BallPerson.BlackBall != null)
        {
            BallPerson.BlackBall.RemoveMagic(color);
            blackBallActive = BallPerson.BlackBall.isMagic;
        }
    }

    public TablePoly.TableHole ActivatePocket(
        TablePoly.TableHole _pocket,
        Vector3 fromPosition,
        WhiteBallController whiteBallResponsible, 
        bool mute = false,
        bool overlay = true
    )
    {
        // A null responsible ball defaults to player one's controller.
        if (whiteBallResponsible == null)
        {
            whiteBallResponsible = WhiteBallController.P1;
        }

        // With no pocket given, the one closest to fromPosition is used. Without a TableManager
        // the pocket stays null and no flare is created.
        if (_pocket == null && TableManager.instance != null)
        {
            _pocket = TableManager.instance.GetClosestPocket(fromPosition);
        }

        if (_pocket != null)
        {
            // The flare takes the responsible ball's particle colours. Adding that ball to
            // whiteBallList is what lets NotifyWhiteBallPotted treat a pot in this pocket as an
            // exit.
            currentFlarePocket = _pocket;

            // Create new pocket controller
            currentFlarePocketController = PocketFlareController.CreatePocketFlare(_pocket, whiteBallResponsible.particleColours, mute);

            // Assign groupers ball to respawn pocket
            currentFlarePocketController.whiteBallList.Add(whiteBallResponsible.ballPerson);
        }

        // The custom controller is always enabled, but becomes currentFlarePocketController only
        // when none is set, including one left from an earlier call.
        if (customLevelFlarePocketController != null)
        {
            customLevelFlarePocketController.SetActive(true);
            if (currentFlarePocketController == null)
            {
                currentFlarePocketController = customLevelFlarePocketController.GetComponent<PocketFlareController>();
                if (currentFlarePocketController != null)
                {
                    currentFlarePocketController.whiteBallList.Add(whiteBallResponsible.ballPerson);
                }
            }
        }

        // The overlay tweens to portalOpeningColor unless overlay is false;
        // ResetBlackBallAndWorlHoles later tweens it back to clear.
        if (VignetteController.instance != null && overlay)
        {
            VignetteController.instance.TweenToFullScreenOverlayColor(VignetteController.portalOpeningColor, 10.0f);
        }

        // Returns the pocket actually used: the given one, the closest one, or null.
        return _pocket;
    }

    // Notification of a non-white ball potted. Sets respawn flags and inits other events to fire.
    private void NotifyBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        // Only coloured balls reach Mode.OnBallPotted. ballsPottedThisLevel and ballsActive change
        // only when the ball won't respawn.
        if (ballPerson.ballPersonType != BallPerson.BallPersonType.Black &&
            ballPerson.ballPersonType != BallPerson.BallPersonType.White)
        {
            if (!ballPerson.respawn)
            {
                ballsPottedThisLevel++;
                ballsActive--;
            }
            // Trigger level mode ball potted event
            Mode.OnBallPotted(ballPerson, pocket);
        }

        // Every ball reaching this handler is marked off in ballsPottedData, whatever its type.
        ballsPottedData = BallManager.MarkBallOffInList(ballsPottedData, ballPerson);

        if (ballPerson.ballPersonType == BallPerson.BallPersonType.Black)
        {
            Mode.OnBlackBallPotted(ballPerson, pocket);
        }

        // ballUseCount drops only for a non-respawning pot, matching the increment in
        // RegisterBallPerson.
        if (!ballPerson.respawn)
        {
            ballUseCount[(int)ballPerson.ballPersonType]--;
        }

        if (OnBallEvent != null)
        {
            OnBallEvent(BallEventType.Pot, ballPerson);
        }
    }

    /// <summary>
    /// Reverses a pot. With addToCounts, ballsPottedThisLevel drops only for balls with
    /// includeInPotCount, and the mode is told. The ball is unmarked in ballsPottedData in every
    /// case. ballsActive is restored by RegisterBallPerson, not here.
    /// </summary>
    public void NotifyBallResurrected(BallPerson bp, bool addToCounts = true)
    {
        if (addToCounts)
        {
            if (bp.includeInPotCount)
            {
                ballsPottedThisLevel--;
            }

            // Trigger level mode ball potted event
            Mode.OnBallResurrected(bp);
        }

        ballsPottedData = BallManager.UnMarkBallOffInList(ballsPottedData, bp);
    }

    /// <summary>
    /// Puts a new black ball where the flare pocket is, destroys the flare object and tells the
    /// mode. Without a flare controller only the flags are cleared and blackBall stays null. In
    /// both cases the black ball is deactivated and the overlay fades to clear.
    /// </summary>
    public void ResetBlackBallAndWorlHoles()
    {
        LevelController.instance.isBlackBallPotted = false;
        blackBall = null;

        if (currentFlarePocketController != null)
        {
            // Created through CreateBallSimple, so the new black ball is registered, counted and
            // announced with Spawn.
            blackBall = CreateBallSimple(currentFlarePocketController.gameObject.transform.position, BallPerson.BallPersonType.Black);
            Destroy(currentFlarePocketController.gameObject);

            // Trigger level mode black ball potted event
            Mode.OnBlackBallRessurected();
        }

        blackBallActive = false;

        if (VignetteController.instance != null)
        {
            VignetteController.instance.TweenToFullScreenOverlayColor(Color.clear, 1.0f);
        }
    }

    private void NotifyWhiteBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket)
    {
        WhiteBallController whiteBallController = ballPerson.whiteBallController;
        Color ballColor = Color.white;
        ballColor = ballPerson.GetBallColour();

        // An exit needs a flare controller and one of three cases: the ball is in whiteBallList
        // and fell into the controller's current pocket; the pocket is null and
        // allowNonePocketFinalPot is set; or the pocket is real and allowAnyPocketFinalPot is set.
        if (currentFlarePocketController != null)
        {
            if (
                (
                    currentFlarePocketController.currentPocket != null && 
                    currentFlarePocketController.whiteBallList.Contains(ballPerson) && 
                    currentFlarePocketController.currentPocket == pocket
                ) ||
                ((pocket == null && allowNonePocketFinalPot) || (allowAnyPocketFinalPot && pocket != null))
            )
            {
                // An exit stops respawning, suppresses the callout, freezes the ball instead of
                // destroying it and starts the flare's suck. It then tells the mode and returns
                // without a Respawn event.
                ballPerson.respawn = false;
                ballPerson.allowPocketCallout = false;
                ballPerson.dontDestroyJustFreeze = true;
                currentFlarePocketController.setSuck();

                // Notify onWhiteBallExit
                if (Mode != null)
                {
                    Mode.OnWhiteBallExit(whiteBallController);
                }

                return;
            }
        }

        // For any other pot, the level is flagged and the mode decides what happens; with no mode
        // the ball simply respawns. Respawn is raised either way.
        whiteBallHasBeenPottedThisLevel = true;
        if (Mode == null)
        {
            ballPerson.respawn = true;
        }
        else
        {
            // Trigger level mode white ball potted event
            Mode.OnWhiteBallPotted(whiteBallController, pocket);
        }

        if (OnBallEvent != null)
        {
            OnBallEvent(BallEventType.Respawn, ballPerson);
        }
    }

    private int CompareTriangleIconNames(GameObject x, GameObject y)
    {
        // Orders objects by the integer from index 8 of their names. Suffixes 3 and 12 give 3 - 12
        // = -9, so 3 sorts first. Names without a number at that point make the parse throw.
        return (int.Parse(x.name.Substring(8))) - (int.Parse(y.name.Substring(8)));
    }

    private int CompareMultiplayerIconNames(GameObject x, GameObject y)
    {
        // Score is the digit at index 5 times powerBarBallCount plus the number from index 10.
        // With 11, digit 1 and suffix 3 score 14, after digit 0 with suffix 10, which scores 10.
        int xscore = int.Parse(x.name.Substring(5, 1)) * powerBarBallCount + int.Parse(x.name.Substring(10));
        int yscore = int.Parse(y.name.Substring(5, 1)) * powerBarBallCount + int.Parse(y.name.Substring(10));

        return xscore - yscore;
    }

    public static void clampVectorToTable(ref Vector3 pos)
    {
        // Clamps only x and z, to ±tableHW and ±tableHH; y is untouched.
        pos.x = Mathf.Clamp(pos.x, -tableHW, tableHW);
        pos.z = Mathf.Clamp(pos.z, -tableHH, tableHH);
    }

    public static void clampVectorToTable(ref Vector3 pos,BallPerson ballPerson)
    {
        // Pulls the limits in by 1.2 times the ball's radius: radius 5 gives x within ±87 and z
        // within ±37.
        float thw = tableHW - ballPerson.ballRadius*1.2f;
        float thh = tableHH - ballPerson.ballRadius*1.2f;
        pos.x = Mathf.Clamp(pos.x, -thw, thw);
        pos.z = Mathf.Clamp(pos.z, -thh, thh);
    }

    public void SetFlarePocket(TablePoly.TableHole pocket)
    {
        // Sets the pocket without creating a flare controller, unlike ActivatePocket.
        currentFlarePocket = pocket;
    }

    /// <summary>
    /// Hooked to each ball's start and destroy delegates in RegisterBallPerson, and rebroadcast as
    /// Start and Destroy events.
    /// </summary>
    void OnStartHandler(BallPerson ballPerson)
    {
        if (OnBallEvent != null)
        {
            OnBallEvent(BallEventType.Start, ballPerson);
        }
    }

    void OnDestoryHandler(BallPerson ballPerson)
    {
        if (OnBallEvent != null)
        {
            OnBallEvent(BallEventType.Destroy, ballPerson);
        }
    }
}
