using UnityEngine;
using InControl;
using Rugs;

public class MiniMapSceneTrigger : MonoBehaviour
{
    #region Editor Vars
    public string MiniMapScene;
    public GameObject trackThis;
    private bool loadStarted;
    public GameController.SceneTypes loadType;
    public Animator revealAnim;
    private bool holdUntilReveal;
    private bool isRevealed;
    private bool revealing;
    public float maxDistance = 10f;
    public int cutOutIndex = -1;
    public float maxRevealDistance = 15f;
    public string entrySound = string.Empty;
    public MapFollower ifMapThisMapFollowerIsNear;
    public PoolPanicSaveData.MapBlockerNames setThisBlockerValue;
    public PoolPanicSaveData.MapBlockerStates toThisBlockerState;

    /// <summary>
    /// This specifies that the minimap should ONLY be loaded if the world ball comes in contact with the 
    /// sphere collider assigned to this minimap trigger object. Set this to true if you don't want the
    /// world ball to "accidentally" trigger a level load at some of the parts of the map level.
    /// </summary>
    public bool useTriggerInsteadOfRadius;

    /// <summary>
    /// This sets an access floor prompt persistently above the minimap trigger and processes an OK button
    /// press to begin the minimap level load
    /// </summary>
    public PoolPanicTMPButtonPrompt buttonPrompt;

    /// <summary>
    /// If true, the world ball and level camera snap to map center instead of the standard relative position
    /// that the world ball was in when it touched the trigger object
    /// </summary>
    public bool enterFromCentre;

    #endregion

    #region SFX vars
    #endregion

    #region Script Vars
    private bool waitForPress = false;
    private bool pollForButtonPress;
    /// <summary>
    /// Need to wait until an input release before processing action input per button prompt region
    /// </summary>
    private bool buttonWaitingForReleaseBeforeAction;
    #endregion

    #region Overriden Methods
    void Start()
    {
        revealing = false;
        if(cutOutIndex != -1)
        {
            // The reveal is held only when a cutout is set, it is not yet uncovered, and a reveal
            // animator exists. An already uncovered cutout hides the reveal object.
            holdUntilReveal = !(GameController.Instance.saveData.IsCutOutActive(cutOutIndex, PoolPanicSaveData.CutOutTypes.Uncovered) || (revealAnim == null));
            if(!holdUntilReveal && (revealAnim != null))
            {
                revealAnim.gameObject.SetActive(false);
            }
        }

        // Update compares squared distances, so these replace the field initializers.
        maxDistanceSq = maxDistance * maxDistance;

        maxRevealDistanceSq = maxRevealDistance * maxRevealDistance;

        if(buttonPrompt != null)
        {
            // Any assigned prompt switches entry from touching to pressing OK.
            waitForPress = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Only the world ball's own sphere collider counts, and only before loading has started.
        if(WorldWhiteBallController3D.instance != null && other == WorldWhiteBallController3D.instance.sphereCollider && loadStarted == false)
        {
            if(waitForPress == false)
                EnteredTriggerRegion();
            else
            {
                //enable button prompt display above this object
                StartButtonPrompt();
            }
        }
    }

    private void StartButtonPrompt()
    {
        // The flag makes Open and Close run once per change.
        if(!pollForButtonPress)
        {
            pollForButtonPress = true;
            buttonPrompt.Open();
        }
    }

    private void EndButtonPrompt()
    {
        if(pollForButtonPress)
        {
            pollForButtonPress = false;
            buttonPrompt.Close();
        }
    }

    void OnTriggerExit(Collider other)
    {
        if(WorldWhiteBallController3D.instance != null && other == WorldWhiteBallController3D.instance.sphereCollider && loadStarted == false)
        {
            if(waitForPress == true)
                EndButtonPrompt();
        }
    }

    private void EnteredTriggerRegion()
    {
        // The offset is measured before loadStarted blocks further entry and before the scene
        // changes. On the map only x and z are replaced, so y keeps its earlier value.
        Vector3 d = trackThis.transform.position - this.transform.position;
        loadStarted = true;
        if(GameController.Instance.CurrentScene == GameController.SceneTypes.Map)
        {
            SceneOffset.x = d.x;
            SceneOffset.z = d.z;
        }
        else
            SceneOffset = Vector3.zero;

        EnterFromCentre = enterFromCentre;

        // The blocker state is saved only while that follower is active and following.
        if(ifMapThisMapFollowerIsNear != null && ifMapThisMapFollowerIsNear.isActiveAndEnabled && ifMapThisMapFollowerIsNear.isFollowing == true)
        {
            GameController.Instance.saveData.RegisterMapBlockerState(setThisBlockerValue, toThisBlockerState);
        }

        if(!string.IsNullOrEmpty(entrySound))
        {
            SFXController.Play(entrySound, RugsGlobals.Instance.audioSource, -1f, -1f, false);
        }

        // Marking the scene before the load starts means the map checks in Update no longer apply.
        GameController.Instance.CurrentScene = GameController.SceneTypes.Scene;
        if(loadType == GameController.SceneTypes.Tavern)
        {
            GameController.LoadTavern(MiniMapScene, 0f);
        }
        else
        {
            RugsGlobals.StartCoroutine(RugsLoadManager.Instance.LoadSceneAsync(MiniMapScene, true, -1f));
        }
    }

    void Update()
    {
        if(GameController.Instance.CurrentScene == GameController.SceneTypes.Map)
        {
            if(WorldWhiteBallController3D.instance != null)
            {
                if(WorldWhiteBallController3D.instance.enabled == false)
                {
                    return;
                }
            }
        }

        if(pollForButtonPress)
        {
            // After an overlay closes, OK must first be seen released, so the press that closed
            // the overlay does not also enter.
            if(OverlayMenuBaseController.overlaysActive)
            {
                buttonWaitingForReleaseBeforeAction = true;
            }
            else if(buttonWaitingForReleaseBeforeAction)
            {
                buttonWaitingForReleaseBeforeAction = WorldWhiteBallController3D.instance.player.Input.GetOKButton(false);
            }
            else if(WorldWhiteBallController3D.instance.player.Input.GetOKButton(false) && GameController.LoadingActive == false)
            {
                EnteredTriggerRegion();
                // EndButtonPrompt still sees pollForButtonPress as true here, so the prompt is
                // closed.
                waitForPress = false;
                EndButtonPrompt();
                WorldWhiteBallController3D.instance.disableControl = true;
                MapCameraController1.Instance.ZoomIn();
            }
        }
        else
        {
            buttonWaitingForReleaseBeforeAction = false;
        }

        if(revealing)
        {
            // The cutout is saved as uncovered once the animator leaves the "Reveal" state.
            if(!revealAnim.GetCurrentAnimatorStateInfo(0).IsName("Reveal"))
            {
                revealing = false;
                // Register the cutout to stop it from playing the animation next time.
				GameController.Instance.saveData.RegisterCutOutActive(cutOutIndex, PoolPanicSaveData.CutOutTypes.Uncovered);
            }
        }
        else if(holdUntilReveal)
        {
            // While a reveal is pending or playing, radius entry is skipped.
            if(Rugs.RugsUtilities.Vector3SqrDistance(trackThis.transform.position, this.transform.position) < maxRevealDistanceSq)
            {
                revealAnim.Play("Reveal");
                revealing = true;
                holdUntilReveal = false;
            }
        }
        else if(loadStarted == false && useTriggerInsteadOfRadius == false && Rugs.RugsUtilities.Vector3SqrDistance(trackThis.transform.position, this.transform.position) < maxDistanceSq && Time.timeSinceLevelLoad > 1f)
        {
            if(waitForPress == true)
            {
                //enable button prompt display above this object once
                StartButtonPrompt();
            }
            else
                EnteredTriggerRegion();
        }
        //if a radius isn't being used as a basis for level entry, only enable the button prompt when the world ball sphere is touching the trigger sphere
        else if(pollForButtonPress && loadStarted == false && useTriggerInsteadOfRadius == false)
        {
            EndButtonPrompt();
        }
    }

    private float maxDistanceSq = 10f;

    private float maxRevealDistanceSq = 15f;
    #endregion

    #region Private Methods
    #endregion

    #region Generic Methods
    /// <summary>
    /// These are static, so they outlive this object across the scene load.
    /// </summary>
    public static Vector3 SceneOffset = Vector3.zero;
    public static bool EnterFromCentre = false;
    #endregion
}
