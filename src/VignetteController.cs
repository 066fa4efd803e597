/*
 * Manages two full-screen UI images, a vignette and an overlay, whose colours are tweened with
 * iTween. Each tween runs on an image's GameObject but sends its values back to this component
 * through OnVignetteColorUpdated and OnFadeOutColorUpdated, which apply the colour. The flash
 * methods record both current colours, start a tween and arm a hold timer. Update counts the timer
 * down and then tweens both images back to the recorded colours over 2 seconds. One static
 * instance is exposed for other code.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class VignetteController : MonoBehaviour
{
	private Image vignetteImage;
	private Image fadeoutImage;

	public static Color portalOpeningColor = new Color(1f, 0.713f, 0f, 0.3f);
	public Color targetColorFadeOut;
	public Color targetColorVignette;

    public static VignetteController instance;

	private bool fadeFromWhiteOnStart = false;
	public bool fadeVignetteOnStart = false;

	/// <summary>
	/// Colours to restore after a flash. The tween methods also overwrite them with the colour
	/// current when each tween starts.
	/// </summary>
	Color lastVignetteColor, lastFGColor; 
	Color badColor, goodColor;
	/// <summary>
	/// Seconds left before a flash is undone; 0 means no flash is pending. Every flash method is
	/// ignored unless this is exactly 0.
	/// </summary>
	float returnToClearInXSeconds;


    Canvas myCanvas;

	public Color BadColor { get { return badColor; } }
	public Color GoodColor { get { return goodColor; } }

	public Color VignetteColor
	{
		get { return vignetteImage.color; }
		set { vignetteImage.color = value; }
	}

	public Color OverlayColor
	{
		get { return fadeoutImage.color; }
		set {
			// Stops any running overlay tween first, otherwise its next update would overwrite the
			// assigned colour.
			iTween.Stop (fadeoutImage.gameObject);
			fadeoutImage.color = value;
		}
	}

	/// <summary>
	/// True while a flash hold is counting down or while any iTween entry targets either image, so
	/// callers can wait for vignette and overlay effects to finish.
	/// </summary>
	public bool IsActive
	{
		get {
			if (returnToClearInXSeconds > 0f) {
				return true;
			}
			for (int i = 0; i < iTween.tweens.Count; i++) {
				Hashtable tween = iTween.tweens[i];
				if (tween["target"] == (object)vignetteImage.gameObject || tween["target"] == (object)fadeoutImage.gameObject) {
					return true;
				}
			}
			return false;
		}
	}


	void Awake()
	{
		instance = this;

		vignetteImage = transform.Find ("VignetteImage").GetComponent<Image>();
		fadeoutImage = transform.Find ("FadeOutImage").GetComponent<Image>();

		badColor = new Color (0.6f, 0.0f, 0.0f, 1f);
		goodColor = new Color (0.26f, 0.26f, 0.0f, 1f);
	}

	void Start()
	{
        myCanvas = GetComponent<Canvas>();
        if (myCanvas != null)
        {
            // Sorting order -2 draws this canvas beneath canvases with a higher order in the same
            // sorting layer.
            myCanvas.sortingOrder = -2;
        }


		returnToClearInXSeconds = 0;

		if (fadeFromWhiteOnStart) {
			fadeoutImage.color = Color.white;
			TweenToFullScreenOverlayColor (Color.clear, 2.0f);
		}

		if (fadeVignetteOnStart) {
			vignetteImage.color = Color.clear;
			TweenToVignetteColor(targetColorVignette, 2.0f);
		}

		// Stretches both images to fill their parent with zero margins.
		vignetteImage.rectTransform.anchorMax = Vector2.one;
		vignetteImage.rectTransform.anchorMin = Vector2.zero;
		vignetteImage.rectTransform.offsetMax = Vector2.zero;
		vignetteImage.rectTransform.offsetMin = Vector2.zero;

		fadeoutImage.rectTransform.anchorMax = Vector2.one;
		fadeoutImage.rectTransform.anchorMin = Vector2.zero;
		fadeoutImage.rectTransform.offsetMax = Vector2.zero;
		fadeoutImage.rectTransform.offsetMin = Vector2.zero;
	}

    void OnDestroy()
    {
        instance = null;
    }

    void Update()
	{
		if (returnToClearInXSeconds > 0f) {
			// Uses Time.deltaTime, so the hold scales with time scale and does not advance while
			// it is 0.
			returnToClearInXSeconds -= Time.deltaTime;
			if(returnToClearInXSeconds <= 0f) {
				TweenToFullScreenOverlayColor(lastFGColor, 2.0f);
				TweenToVignetteColor(lastVignetteColor, 2.0f);
				returnToClearInXSeconds = 0;
			}
		}
	}

	/// <summary>
	/// FlashVignette(red, 0.3, 1) tweens the vignette to red over 0.3 seconds, holds for about 1
	/// second, then lets Update return both images to their earlier colours over 2 seconds. A hold
	/// of 0 leaves the timer at 0, so nothing is restored automatically.
	/// </summary>
	public void FlashVignette(Color color, float seconds, float hold)
	{
		if(returnToClearInXSeconds == 0) {
			lastFGColor = fadeoutImage.color;
			lastVignetteColor = vignetteImage.color;
			TweenToVignetteColor (color, seconds);
			returnToClearInXSeconds = hold;
		}
	}

	public void FlashVignetteBad(float seconds, float hold)
	{
		if(returnToClearInXSeconds == 0) {
			lastFGColor = fadeoutImage.color;
			lastVignetteColor = vignetteImage.color;
			TweenToVignetteColor (badColor, seconds);
			returnToClearInXSeconds = hold;
		}
	}

	public void FlashVignetteGood(float seconds, float hold)
	{
		if(returnToClearInXSeconds == 0) {
			lastFGColor = fadeoutImage.color;
			lastVignetteColor = vignetteImage.color;
			TweenToVignetteColor (goodColor, seconds);
			returnToClearInXSeconds = hold;
		}
	}

	public void FlashToFullScreenOverlayColor(Color color, float duration, float hold)
	{
		if(returnToClearInXSeconds == 0) {
			lastFGColor = fadeoutImage.color;
			lastVignetteColor = vignetteImage.color;
			TweenToFullScreenOverlayColor (color, duration);
			returnToClearInXSeconds = hold;
		}
	}

	public void SetFullScreenOverlayColor(Color color)
	{
		iTween.Stop (fadeoutImage.gameObject);
		fadeoutImage.color = color;
	}

	public void TweenToFullScreenOverlayColor(Color color, float seconds, float delay = 0f)
	{
		if (fadeoutImage == null) {
			return;
		}

		lastFGColor = fadeoutImage.color;

		Hashtable hash = new Hashtable ();
		hash.Add ("from", fadeoutImage.color);
		hash.Add ("to", color);
		hash.Add ("time", seconds);
		hash.Add ("onupdatetarget", gameObject);
		hash.Add ("onupdate", "OnFadeOutColorUpdated");
        hash.Add("delay", delay);
        // Stopping first keeps one colour tween per image, so a new target replaces an older tween
        // instead of competing with it.
        iTween.Stop (fadeoutImage.gameObject);
		iTween.ValueTo (fadeoutImage.gameObject, hash);
	}

	public void TweenToVignetteColor(Color color, float seconds)
	{
		lastVignetteColor = vignetteImage.color;

		Hashtable hash = new Hashtable ();
		hash.Add ("from", vignetteImage.color);
		hash.Add ("to", color);
		hash.Add ("time", seconds);
		hash.Add ("onupdatetarget", gameObject);
		hash.Add ("onupdate", "OnVignetteColorUpdated");

		iTween.Stop (vignetteImage.gameObject);
		iTween.ValueTo (vignetteImage.gameObject, hash);
	}

	/// <summary>
	/// Receives each interpolated colour from the ValueTo tween through the onupdate message sent
	/// to this GameObject.
	/// </summary>
	public void OnVignetteColorUpdated(Color color)
	{
		vignetteImage.color = color;
	}

	public void OnFadeOutColorUpdated(Color color)
	{
        fadeoutImage.color = color;
	}
}
