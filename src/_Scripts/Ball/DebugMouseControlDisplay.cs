/*
 * Shows an on-screen aiming overlay, a stretched bar and a mouse icon, over the aim origin of the
 * first player in slots 0 to 3 whose input is mouse input. Create spawns the prefab under the
 * vignette object, and the static Instance set in Awake and cleared in OnDestroy stops a second
 * copy. Start caches the two Images and the icon's starting sprite, then forces a hide. Each
 * LateUpdate moves the overlay root to the aim origin in viewport space, sizes and turns the bar
 * by the mouse offset, and swaps or mirrors the icon.
 */
using Rugs;
using UnityEngine;
using UnityEngine.UI;

public class DebugMouseControlDisplay : MonoBehaviour {
    public static DebugMouseControlDisplay Instance = null;

    RectTransform rectTransform = null;
    RectTransform baseRectTransform = null;
    public RectTransform stretchyImage = null;
    public RectTransform stretchyImageContainer = null;
    public RectTransform mouseImage = null;

    Image stretchyImageImage;
    Image mouseImageImage;

    /// <summary>
    /// Scratch vector reused in LateUpdate, first as the bar's scale, then as euler angles, then as
    /// the icon's scale.
    /// </summary>
    Vector3 tv = Vector3.one;

    public Sprite happySprite;
    /// <summary>
    /// Taken from the icon Image's own sprite in Start, so the prefab's sprite is the default.
    /// </summary>
    Sprite sadSprite;

    /// <summary>
    /// Bar x scale is the mouse offset length times this, e.g. length 2 gives 1.4.
    /// </summary>
    float stretchImageScaleMultiplier = 0.7f;

    bool visible = false;

    public static void Create() {
        // Spawns only when a vignette exists, no overlay is alive yet and the player manager's
        // overlay flag is on.
        if (VignetteController.instance != null && Instance == null && PoolPanicPlayerManager.Instance.showMouseOverlay) {
            var prefab = Resources.Load<GameObject>("_Prefabs/MouseControlView");
            if (prefab != null)
                Instantiate(prefab, VignetteController.instance.transform);
        }

    }

    void Awake() {
        Instance = this;
    }
    void OnDestroy() {
        Instance = null;
    }

    void Start() {
        rectTransform = transform.GetChild(0).GetComponent<RectTransform>();
        baseRectTransform = GetComponent<RectTransform>();

        stretchyImageImage = stretchyImage.gameObject.GetComponent<Image>();
        mouseImageImage = mouseImage.gameObject.GetComponent<Image>();

        sadSprite = mouseImageImage.sprite;
        tv = new Vector3(1, 1, 1);
        visible = true;// start showing, so that it can do the first time switch off effect
        Hide();
    }

    /// <summary>
    /// Show and Hide track visible, so the Images are enabled or disabled only when the state
    /// really changes.
    /// </summary>
    void Show() {
        if (visible)
            return;// already showing
        visible = true;
        stretchyImageImage.enabled = true; ;
        mouseImageImage.enabled = true; ;
    }
    void Hide() {
        if (!visible)
            return;// already hiding
        visible = false;
        stretchyImageImage.enabled = false; ;
        mouseImageImage.enabled = false; ;
    }



    void LateUpdate() {
        for (int i = 0; i < 4; i++) {
            var player = PoolPanicPlayerManager.Instance.GetPlayer(i);
            // Exact type match, so a subclass of PoolPanicInputMouse is treated as not mouse. A
            // non-mouse slot hides and the loop goes on, so a mouse player in a later slot can
            // show it again in the same frame.
            if (player.Input.GetType() == typeof(PoolPanicInputMouse)) {
                var inputMouse = (PoolPanicInputMouse)player.Input;

                if (inputMouse != null) {
                    // WhiteBalls is indexed by the same slot number as the player.
                    var bp = BallPerson.WhiteBalls[i];
                    if (bp == null || bp.whiteBallController == null) {
                        Hide();
                        return;
                    }

                    if (bp.whiteBallController.aiming) {
                        Vector3 worldPos = bp.whiteBallController.AimDisplay.aimSpriteManagers[0].GetOrigin();
                        // Viewport coordinates run 0 to 1, matching anchor space, so setting both
                        // anchors to them pins the root over the aim origin.
                        Vector2 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
                        baseRectTransform.anchorMin = viewportPos;
                        baseRectTransform.anchorMax = viewportPos;
                        Show();
                    }
                    else {
                        Hide();
                        return;
                    }


                    var mag = inputMouse.currentMousePosition.magnitude;
                    // The happy sprite shows past 95% of the maximum, e.g. maximum 2 gives a
                    // threshold of 1.9.
                    if (mag > inputMouse.maximumAimDistance * 0.95f) {
                        mouseImageImage.sprite = happySprite;
                    }
                    else {
                        mouseImageImage.sprite = sadSprite;
                    }


                    // The first child is offset by 50 UI units per unit of mouse offset.
                    rectTransform.anchoredPosition = inputMouse.currentMousePosition * 50.0f;
                    tv.y = tv.z = 1;
                    tv.x = mag * stretchImageScaleMultiplier;
                    stretchyImage.localScale = tv;

                    tv.y = tv.x = 0;
                    // The container's z rotation is the getAngle result minus 90 degrees.
                    tv.z = RugsUtilities.getAngle(inputMouse.currentMousePosition) - 90;

                    stretchyImageContainer.localEulerAngles = tv;

                    // Past a quarter turn either way, the icon is turned half a turn and mirrored
                    // on x, e.g. 120 becomes -60 with x scale -1. Its y scale is 1.6 in both
                    // branches.
                    if (tv.z > 90 || tv.z < -90) {
                        tv.z -= 180;
                        mouseImage.localEulerAngles = tv;
                        tv = Vector3.one;
                        tv.y = 1.6f;
                        tv.x = -1;
                        mouseImage.localScale = tv;
                    }
                    else {
                        mouseImage.localEulerAngles = tv;
                        tv = Vector3.one;
                        tv.y = 1.6f;
                        mouseImage.localScale = tv;
                    }

                    // The icon sits 20 units out along the mouse direction plus 150 times the
                    // fraction of maximum distance, e.g. 170 at full reach.
                    mouseImage.anchoredPosition = inputMouse.currentMousePosition.normalized * 20 + (inputMouse.currentMousePosition / inputMouse.maximumAimDistance) * 150;
                }
                else {
                    Hide();
                }
                break;// we only need to do this once
            }
            else {
                Hide();
            }
        }
    }
}
