/*
 * Demo camera that, once the session has started enough levels, runs a tracking transform along a
 * poly rail for the map camera to follow; otherwise it destroys its text canvas and stays idle.
 * The object deactivates itself in Awake, so Start and Update run only after something activates
 * it. After four seconds since level load the text fades in, and select or OK loads the main menu.
 */
using UnityEngine;
using Rugs;

public class DemoMapCamera : MonoBehaviour {
    public RugsPoly poly;

    public Transform trackTransform;

    public float railTravelSpeed;

    private float currentRailPosition = 0.0f;

    Vector3 tv;

    private bool followingPoly = false;

    private PoolPanicPlayer player;

    public GameObject canvasGameObject;
    public TMPro.TextMeshProUGUI canvasTextGameObject;
    private Color textStartColor;
    private Color textEndColor;
    
    public GameObject[] keepBelowMinLevels;

    public int levelsForCompletion = 5;

    // Use this for initialization
    void Awake() {
        gameObject.SetActive(false);
    }
    void Start() {
        followingPoly = GameController.Instance.sessionLevelsStarted >= levelsForCompletion;
        if (followingPoly) {
            textStartColor = canvasTextGameObject.color;
            textEndColor = textStartColor;
            // The fade runs from the text's colour at alpha 0 up to its original colour.
            textStartColor.a = 0;
            canvasTextGameObject.color = textStartColor;

            player = PoolPanicPlayerManager.Instance.GetPlayer(0);
        } else {
            Destroy(canvasGameObject);
        }
    }

    void UpdatePoly() {
        if (poly == null)
            return;

        // Player control of the world white ball is turned off on every frame the rail is
        // followed.
        WorldWhiteBallController3D.instance.disableControl = true;

        if (Time.timeSinceLevelLoad > 4.0f) {

           
            // The fade factor grows 0.3 per second past 4 s, so it is full at about 7.3 s.
            canvasTextGameObject.color = Color.Lerp(textStartColor, textEndColor, (Time.timeSinceLevelLoad - 4.0f) * 0.3f);

            if (player.Input.GetSelect() || player.Input.GetOKButton(false)) {
                GameController.LoadMainMenu(false);
            }
        }

        currentRailPosition += Time.deltaTime * railTravelSpeed;

        // The sample parameter is clamped to 0 to 1 even when the position runs past the end
        // before wrapping.
        poly.GetPointOnPoly(ref tv, Mathf.Clamp(currentRailPosition, 0.0f, 1.0f));

        // The sampled point goes through the poly's InverseTransformPoint before it is set as a
        // world position.
        tv = poly.transform.InverseTransformPoint(tv);

        trackTransform.position = tv ;

        // Past the end it wraps by one, e.g. 1.02 becomes 0.02. At 0 or below it clamps to 0 and
        // zooms the map camera out.
        if (currentRailPosition >= 1) {
            currentRailPosition--;
        }
        else if(currentRailPosition <= 0) {
            currentRailPosition = 0;
            MapCameraController1.Instance.ZoomOut();
            MapCameraController1.Instance.instantLock = false;
        }
    }

    // Update is called once per frame
    void Update() {
        if (!followingPoly)
            return;

        MapCameraController1.Instance.SetNewTarget(trackTransform.gameObject);

        UpdatePoly();
    }
}
