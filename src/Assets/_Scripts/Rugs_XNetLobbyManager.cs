using UnityEngine;
using Rugs.XNet;
using Rugs.XNet.Unity;


[DisallowMultipleComponent]
[RequireComponent(typeof(GameObject))]
public class XNetLobbyManager : MonoBehaviour
{
  //
  // Public configuration
  //
  [Header("Net Game Controller: Lobby Settings")]
  public NetLobbyManager.LobbyOptions lobbyOptions = new NetLobbyManager.LobbyOptions();

  [Header("Net Game Controller: Debug Options")]
  public NetLobbyManager.DebugOptions debugOptions = new NetLobbyManager.DebugOptions();

  //
  // Private data
  //
  private NetLobbyManager.LobbyOptions lastLobbyOptions = new NetLobbyManager.LobbyOptions();
  private NetLobbyManager.DebugOptions lastDebugOptions = new NetLobbyManager.DebugOptions();

  private static XNetLobbyManager instance = null;


  //
  // Constructor / Unity event functions
  //
  private XNetLobbyManager()
  {}

  public void Awake()
  {
    // This object *MUST* be called BEFORE
    // XNetSetup, otherwise it can do things
    // when the setup is not initialized, which
    // leads to undefined behavior.
    XNetSetupController setup = XNetSetupController.GetInstance();

    // This object must be child of the XNetSetup prefab:
    // which was created as root object
    if( setup.gameObject != this.gameObject )
    {
      Debug.Log("XNetLobbyManager Awake is getting called from a duplicate gameobject that will be removed. Skip it");
      this.enabled = false;
      return;
    }

    // Initialise instance (Singleton)
    if (XNetLobbyManager.instance != null)
    {
      // Redundant
      XNetLobbyManager.instance = null;
      return;
    }
    XNetLobbyManager.instance = this;

    // In an Awake() function so that it happens at the very
    // start of the system loading.
    // DontDestroyOnLoad(gameObject) - Children objects *TOO*
    DontDestroyOnLoad(gameObject);

    // Make sure we are in sync with the configurator...
    ApplySettings();

    // Lock up the data in the NetController
    NetLobbyManager nlm = NetLobbyManager.GetInstance();
    nlm.lobbyOptions.Lock(true);
    nlm.debugOptions.Lock(true);
  }

  public void NotifyOnEnable()
  {
    // Work around problem of initialisation order.
    if (XNetLobbyManager.instance == null)
    {
      XNetLobbyManager.instance = this;
    }
  }

  protected void OnDestroy()
  {
    if (XNetLobbyManager.instance != this) { return; }

    // Remove instance (Singleton)
    XNetLobbyManager.instance = null;
  }

  public void OnGUI()
  {
    NetLobbyManager nlm = NetLobbyManager.GetInstance();
    nlm.OnGUI();
  }

  public void Update()
  {
    ApplySettings();

    NetLobbyManager nlm = NetLobbyManager.GetInstance();
    nlm.Update();
  }

  //
  // Protected functions
  //

  /// <summary>
  /// Compares properties with variables and makes sure they are in sync...  Locks as needed..
  /// </summary>
  private void ApplySettings()
  {
    NetLobbyManager nlm = NetLobbyManager.GetInstance();
    // Rule 1: Our local config values have changed...?
    if (lobbyOptions.Compare(lastLobbyOptions))
    {
      nlm.lobbyOptions.Set(lobbyOptions);
      lastLobbyOptions.Set( lobbyOptions );
    }
    // Rule 2: The net game controller lock values, have changed...(Ie. in code presumably)
    if( nlm.lobbyOptions.Compare( lobbyOptions ) )
    {
      nlm.lobbyOptions.Get( ref lobbyOptions );
      lastLobbyOptions.Set( lobbyOptions );
    }

    // Rule 1: Our local config values have changed...?
    if( debugOptions.Compare( lastDebugOptions ) )
    {
      nlm.debugOptions.Set( debugOptions );
      lastDebugOptions.Set( debugOptions );
    }
    // Rule 2: The net game controller lock values, have changed...(Ie. in code presumably)
    if( nlm.debugOptions.Compare( debugOptions ) )
    {
      nlm.debugOptions.Get( ref debugOptions );
      lastDebugOptions.Set( debugOptions );
    }
  }
}
