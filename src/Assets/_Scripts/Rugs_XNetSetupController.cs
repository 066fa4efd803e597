/*
 * Boots and drives the XNet Core from settings edited in the Unity inspector, and keeps one
 * persistent controller across scene loads. On Awake the first instance registers itself, builds
 * the init settings from the module switches, Steam values and hiscore board names, initialises
 * Core and subscribes to social invites, while later copies destroy their own GameObject. OnEnable
 * and Update forward to Core only while Core reports itself initialised, and the registered
 * instance shuts Core down when it is destroyed. GetInstance loads a default prefab from Resources
 * when no controller exists yet.
 */
using System;
using UnityEngine;
using System.Text;
using Rugs.XPlatform.PersistentData;

namespace Rugs.XNet.Unity
{
  /// <summary>
  /// Serializable so each entry can be edited as an array element in the inspector.
  /// </summary>
  [Serializable]
  public class CountryAgeRestriction
  {
    public string country;
    public int age;
  }

  [Serializable]
  public class Stat
  {
    public string name;
    public enum TypeValue { kInt, kFloat }
    public TypeValue type;
    public float curAmnt;
    public float incAmnt = 1.0f;
  };

  [DisallowMultipleComponent]
  [RequireComponent(typeof(GameObject))]
  public class XNetSetupController : MonoBehaviour
  {
    #region Public data

    [Header("Net Modules")] public bool enableMatchmaking;
    public bool enableTransport;
    public bool enableSocialInvite;
    public bool enableSocialRanking;
    public bool enableSocialAchievements;
    public bool enableCloudSave;

    [Header("Social settings")] public string[] hiscoreBoardNames;
    public string[] achievementNames;
    public Stat[] stats;

    [Header("STEAM settings")] public UInt32 steamAppID = 0;
    public bool steamBypassChecks = false;

    public bool resetTrophiesAndStats = false;

    [Header("PS4 settings")] public int ageRating;
    public bool cacheTrophyIcons = false;
    public bool doNotInitTrophies = false;
    public bool noAgeRestriction = false;
    public CountryAgeRestriction[] countryAgeRestriction;

    #endregion

    protected UI.DebugMenu debugMenu = null;

    private static XNetSetupController s_instance = null;
    /// <summary>
    /// Static, so it outlives this component; it records that Core was initialised once in the
    /// session and is set only after Init succeeds.
    /// </summary>
    private static bool s_initialized = false;

    public static bool HasInstance()
    {
      return s_instance != null;
    }

    /// <summary>
    /// Asks Core directly rather than reading s_initialized, so the result reflects Core's own
    /// state.
    /// </summary>
    public static bool IsInitialized()
    {
      return Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK;
    }

    public static XNetSetupController GetInstance()
    {
      if (s_instance == null)
      {
        Debug.LogWarning("Adding default XNetSetup because none found");

        // When the prefab carries this component, Unity runs its Awake during Instantiate, and
        // NotifyAwake sets s_instance before it is returned below.
        GameObject prefab = (GameObject)Resources.Load("_Prefabs/XNetSetup");

        GameObject gmi = Instantiate( prefab );
      }

      return s_instance;
    }

    public UI.DebugMenu GetDebugMenu()
    {
      return debugMenu;
    }

    public void AddToDebugLog(string text)
    {} // End of function AddToDebugLog

    public void AddGlobalDebugMenuItems()
    {} // End of function AddGlobalDebugMenuItems

    //
    // Unity event functions
    //
    protected void Awake()
    {
      NotifyAwake();
    }

    public void NotifyAwake()
    {

      // A second controller, such as one from a prefab in a later scene, destroys its whole
      // GameObject and skips initialisation.
      if (s_instance != null)
      {
        Destroy(this.gameObject);
        return;
      }

      s_instance = this;

      // Reached when the registered controller was destroyed, which clears s_instance, and a new
      // one awakes after Core has already been initialised, so Core is not initialised a second
      // time.
      if( s_initialized )
      {
        throw new Exception("Tried to Initialize twice in one session!");
      }
      
      // Keeps the controller, and with it Core's per-frame driving, alive across scene loads.
      DontDestroyOnLoad(gameObject);

      #region Initialize Net Maker
      {
        // Created before Core.Init, so GetDebugMenu returns a menu even when Init fails.
        debugMenu = new UI.DebugMenu();

        Core.InitSettings initSettings = new Core.InitSettings();

        initSettings.moduleMatchmaking = enableMatchmaking;
        initSettings.moduleTransport = enableTransport;
        initSettings.moduleSocialInvite = enableSocialInvite;
        initSettings.moduleSocialRanking = enableSocialRanking;

        initSettings.hiscoreBoardNames = hiscoreBoardNames;

        initSettings.moduleSocialAchievement = enableSocialAchievements;

        initSettings.moduleCloudSave = enableCloudSave;

        initSettings.appId = steamAppID;
        initSettings.bypassSteamCheck = steamBypassChecks;

        // On failure this returns before s_initialized is set, leaving this object registered with
        // Core uninitialised.
        if( Core.GetInstance().Init(initSettings) != Result.eReturnCode.kOK )
        {
          Debug.LogWarning("Failed to initialise XNet.Core!");
          return;
        }

        Rugs.XNet.Social.Invite socialInvite = Core.GetInstance().GetSocialInvite();
        
        // Subscribes only when Core has returned an invite module.
        if( socialInvite != null )
        {
          // Register allowing a remote party to invite us to a different Server
          socialInvite.OnInviteReceived += NetGameController_OnInviteReceived;
        }
      } // End of init
      #endregion

      s_initialized = true;
    } // End of function NotifyAwake

    /// <summary>
    /// Logs the outcome of a save-system event. Saves and loads report success or the failing code,
    /// and a successful load decodes the returned bytes as ASCII text. Corrupt-file and
    /// out-of-space events are logged as errors, and any other type is ignored.
    /// </summary>
    void SavegameInst_OnSaveEvent(PersistentDataBase.SaveType se, Result.eReturnCode code, byte[] data)
    {
      if( se == PersistentDataBase.SaveType.kSave )
      {
        if( code == Result.eReturnCode.kOK )
        {
          Result.LogOutput( Result.eLogType.kInfo, "TEST: Save game successful!", CoreBase.eModule.kAll);
        }
        else
        {
          Result.LogOutput(Result.eLogType.kError, "TEST: Save game failed!" + code.ToString(), CoreBase.eModule.kAll);
        }
      }
      else if( se == PersistentDataBase.SaveType.kLoad )
      {
        if( code == Result.eReturnCode.kOK )
        {
          Result.LogOutput(Result.eLogType.kInfo, "TEST: Load game complete: " + Encoding.ASCII.GetString(data), CoreBase.eModule.kAll);
        }
        else
        {
          Result.LogOutput(Result.eLogType.kError, "TEST: Load game failed!" + code.ToString(), CoreBase.eModule.kAll);
        }
      }
      else if( se == PersistentDataBase.SaveType.kCorruptFile )
      {
        Result.LogOutput(Result.eLogType.kError, "TEST: Load game failed CORRUPT FILE!" + code.ToString(), CoreBase.eModule.kAll);
      }
      else if( se == PersistentDataBase.SaveType.kErrorNotEnoughSpace )
      {
        Result.LogOutput(Result.eLogType.kError, "TEST: Save game failed! NOT ENOUGH SPACE!" + code.ToString(), CoreBase.eModule.kAll);
      }
    } // End of function SavegameInst_OnSaveEvent

    protected void OnEnable()
    {
      NotifyOnEnable();
    }

    public void NotifyOnEnable()
    {
      // OnEnable() is called BEFORE Awake(),
      // so the instance may need to be set here.
      if (s_instance == null)
      {
        s_instance = this;
      }

      // Core is told about the enable only once it reports being initialised, so an enable before
      // Init, or after a failed Init, is not forwarded.
      if (IsInitialized() == false)
      {
        return;
      }

      if (Core.GetInstance().NotifyOnEnable() != Result.eReturnCode.kOK)
      {
        Debug.LogWarning("Failed to call XNet.Core.NotifyOnEnable!");
      }
    } // End of function NotifyOnEnable

    protected void OnDestroy()
    {
      // Only the registered controller shuts Core down; duplicates destroyed in NotifyAwake return
      // here and leave Core running.
      if( s_instance != this ) { return; }

      // NotifyOnDestroy is sent before Shutdown; failures of either are only logged, and
      // s_instance is cleared in every case.
      if( s_instance != null )
      {
        // Shutdown XNet
        if (Core.GetInstance().NotifyOnDestroy() != Result.eReturnCode.kOK)
        {
          Debug.LogWarning("Failed to call XNet.Core.NotifyOnDestroy!");
        }

        if( Core.GetInstance().Shutdown() != Result.eReturnCode.kOK )
        {
          Debug.LogWarning("Failed to call XNet.Core.Shutdown!");
        }
      }

      s_instance = null;
    } // End of function OnDestroy

    protected void Update()
    {
      // Polls Core once per frame, and only while Core reports being initialised.
      if( IsInitialized() && ( Core.GetInstance().Update() != Result.eReturnCode.kOK ) )
      {
        Debug.LogWarning("Failed to call XNet.Core.Update!");
      }
    } // End of function Update

    protected void OnGUI()
    {}

    /// <summary>
    /// Accepts every received invite without prompting, passing an empty string as the second
    /// argument.
    /// </summary>
    void NetGameController_OnInviteReceived(Social.InviteData id)
    {
      // Just auto-accept invites...
      Core.GetInstance().GetSocialInvite().AcceptInvite(id, string.Empty);
    } // End of function NetGameController_OnInviteReceived
  } // End of XNetSetupController
} // End of namespace XNet.Unity
