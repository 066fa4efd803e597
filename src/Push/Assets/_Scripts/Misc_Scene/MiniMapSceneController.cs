/*
 * Runs a small scene entered from the map. It frames the camera by previous scene, places the
 * tracked ball, and returns to the map once the ball wanders far enough. Awake configures the pan
 * controller. Start plays an optional ambient sound, marks the current scene and calls
 * PlaceWhiteBall. Update measures the ball's horizontal distance from this object and starts an
 * async world load at maxDistance. On the frames after that it stores the exit data and finalises
 * the load.
 */
using System;
using UnityEngine;
using Rugs;

public class MiniMapSceneController : MonoBehaviour {


    public GameObject trackObject;
    public Rigidbody rb;

    /// <summary>
    /// Pairs a previous scene type with the spot the ball starts from after coming from it.
    /// </summary>
    [Serializable]
    public struct WhiteBallPositionsAndPreviousSceneTypes {
        public GameController.SceneTypes lastScene;
        public Transform position;
    }
    public WhiteBallPositionsAndPreviousSceneTypes[] positionsByPreviousScene;
    public RugsPoly entryPoints;

    public float maxDistance = 20f;
    public string mapTriggerName = string.Empty;
    public Vector3 entryPointsOffset = Vector3.zero;
    /// <summary>
    /// Set once the async load starts; every Update after that writes the exit data and calls the
    /// finalise step.
    /// </summary>
    private bool loadStarted;
    

    //Async Load gubbins
    private AsyncOperation loadStatus;
    public CameraPanController camPanCon;


    public string atmosSound;
    private AudioSource audioSource;
	
    void Awake() {
        camPanCon.extraOffset = Vector3.zero;
        if (GameController.Instance.PreviousScene == GameController.SceneTypes.Tavern) {
            camPanCon.initialZoom = 0.6f;
        } else if (GameController.Instance.PreviousScene == GameController.SceneTypes.Map) {
            // Arriving from the map offsets the camera by twice the trigger's scene offset; a
            // non-zero offset later selects entry-point placement.
            camPanCon.extraOffset = MiniMapSceneTrigger.SceneOffset*2;
        }
        rb = trackObject.GetComponent<Rigidbody>();
    }

    void Start() {
        if( ! string.IsNullOrEmpty(atmosSound)){
            audioSource = gameObject.AddComponent<AudioSource>();
            SFXController.Play(atmosSound, audioSource);
        }

        GameController.Instance.CurrentScene =  GameController.SceneTypes.Scene;
        PlaceWhiteBall();
    }

    private void PlaceWhiteBall() {
        Vector3 tv;
        // Centre entry takes precedence and is used up once: the flag is cleared and the ball goes
        // to the origin at its current height.
        if (MiniMapSceneTrigger.EnterFromCentre) {          
            MiniMapSceneTrigger.EnterFromCentre = false;
            tv = Vector3.zero;
            tv.y = rb.transform.position.y;
            rb.MovePosition(tv);
            return;
        } else if( positionsByPreviousScene != null){
            // The first entry matching the previous scene wins.
            for (int i = 0; i < positionsByPreviousScene.Length; i++) {
                if (positionsByPreviousScene[i].lastScene == GameController.Instance.PreviousScene) {
                    rb.MovePosition(positionsByPreviousScene[i].position.position);
                    return;
                }
            }
        }

        // Fallback places the ball 1.5 times the camera offset from this object. When entry points
        // exist, that spot is shifted by entryPointsOffset and snapped to the nearest entry point
        // in x and z. The ball keeps its height.
        if (camPanCon.extraOffset != Vector3.zero) {
            tv = transform.position + camPanCon.extraOffset * 1.5f;
            if (entryPoints != null) {
                tv += entryPointsOffset;
                
                int points = RugsUtilities.getClosestPointIndexOnVectorPolyPointOnly(ref entryPoints.positions, tv.x, tv.z);
                tv = entryPoints.positions[points];
            }
            tv.y = rb.transform.position.y;
            rb.MovePosition(tv);
        }
    }


    void Update() {
        Vector3 v3T = trackObject.transform.position - transform.position;
        v3T.y = 0;

        if (loadStarted) {
            // The exit point is 30% of the ball's horizontal offset; for example, 20 units out
            // records 6.
            GameController.Instance.sceneExitPoint = v3T * 0.3f;
            GameController.Instance.sceneExitPointMapTriggerName = mapTriggerName;
            GameController.LoadGameWorldAsyncReadyForFinalising();
            GameController.Instance.CurrentScene = GameController.SceneTypes.Map;
        } else if (v3T.sqrMagnitude >= (maxDistance * maxDistance)) {
            GameController.LoadGameWorldAsync(true);
            loadStarted = true;           
        } 
    }

} //MiniMapSceneController
