/*
 * Drives the score HUD for two players: each player's remaining-ball count text, a pair of pulsing
 * highlight images behind it, and up to two power-up icons per player. Start looks up the child
 * images by name and sets the initial state, so it must run before Update or SetDisplayNumber
 * touch them. SetDisplayNumber only sets targets, timers and throb colours, and Update animates
 * toward them every frame. One sine value per frame drives the highlight size and the colour throb
 * for both players, so the two sides pulse in step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultiplayerCanvasController : MonoBehaviour
{
	public Text ballCountP1;
	public Text ballCountP2;
	Image blackBallP1Highlight;
	Image blackBallP1Highlight2;
	Image blackBallP2Highlight;
	Image blackBallP2Highlight2;
	Image powerupP1_1;
	Image powerupP1_2;
	Image powerupP2_1;
	Image powerupP2_2;

	/// <summary>
	/// When true, Update blends that player's count text between black and the matching
	/// throbToColour on every frame.
	/// </summary>
	bool throbColourP1 = false;
	bool throbColourP2 = false;
	Color throbToColourP1;
	Color throbToColourP2;
	Color throbToColour0;
	Color throbToColour1;
	Color throbToColour2;

	/// <summary>
	/// Width per player eases from current toward target in Update; 15 is the resting size and 150
	/// the expanded size.
	/// </summary>
	float targetBlackBallP1HighlighWidth = 15;
	float currentBlackBallP1HighlighWidth = 15;
	float targetBlackBallP2HighlighWidth = 15;
	float currentBlackBallP2HighlighWidth = 15;
	float blackBallHighlighOnWidth = 150;
	float blackBallHighlighOffWidth = 15;
	Vector2 blackBallHighlighSize = new Vector2();
	/// <summary>
	/// Seconds elapsed in the one-second number flare; -1 means no flare is running.
	/// </summary>
	float flareBlackBallNumberP1 = -1;
	float flareBlackBallNumberP2 = -1;
	int defaultFontSize = 28;

	public enum FlourishStyle
	{
		NONE,
		SMALL,
		FINAL
	}

	/// <summary>
	/// Restarts the flare for the player and picks the throb colour from the score: 0 throbs toward
	/// throbToColour0, 1 toward red, 2 toward half red, and 3 or more stops throbbing and leaves
	/// the text black. A score of 0 grows the highlight toward 150 and keeps it there. Any other
	/// score snaps it to 150 and lets it shrink back to 15. Any player value other than 1 updates
	/// player 2.
	/// </summary>
	public void SetDisplayNumber(int player, int score, FlourishStyle style)
	{
		if (player == 1)
		{
			flareBlackBallNumberP1 = 0;
			if (score == 0)
			{
				targetBlackBallP1HighlighWidth = blackBallHighlighOnWidth;
				throbToColourP1 = throbToColour0;
				throbColourP1 = true;
			}
			else
			{
				if (score == 1)
				{
					throbColourP1 = true;
					throbToColourP1 = throbToColour1;
				}
				else if (score == 2)
				{
					throbColourP1 = true;
					throbToColourP1 = throbToColour2;
				}
				else
				{
					throbColourP1 = false;
					ballCountP1.color = Color.black;
				}
				currentBlackBallP1HighlighWidth = blackBallHighlighOnWidth;
				targetBlackBallP1HighlighWidth = blackBallHighlighOffWidth;
			}
			ballCountP1.text = score.ToString();
		}
		else
		{
			flareBlackBallNumberP2 = 0;
			if (score == 0)
			{
				targetBlackBallP2HighlighWidth = blackBallHighlighOnWidth;
				throbToColourP2 = throbToColour0;
				throbColourP2 = true;
			}
			else
			{
				if (score == 1)
				{
					throbColourP2 = true;
					throbToColourP2 = throbToColour1;
				}
				else if (score == 2)
				{
					throbColourP2 = true;
					throbToColourP2 = throbToColour2;
				}
				else
				{
					throbColourP2 = false;
					ballCountP2.color = Color.black;
				}
				currentBlackBallP2HighlighWidth = blackBallHighlighOnWidth;
				targetBlackBallP2HighlighWidth = blackBallHighlighOffWidth;
			}
			ballCountP2.text = score.ToString();
		}
	}

	// Start is called before the first frame update
	void Start()
    {
		blackBallP1Highlight = transform.Find("BlackBallHighlight").GetComponent<Image>();
		blackBallP1Highlight2 = transform.Find("BlackBallHighlight2").GetComponent<Image>();
		blackBallP2Highlight = transform.Find("BlackBallHighlightP2").GetComponent<Image>();
		blackBallP2Highlight2 = transform.Find("BlackBallHighlight2P2").GetComponent<Image>();

		// Both axes use the same value, so the highlights stay square; all four start at 15.
		blackBallHighlighSize.x = blackBallHighlighSize.y = currentBlackBallP1HighlighWidth;
		blackBallP1Highlight.rectTransform.sizeDelta = blackBallHighlighSize;
		blackBallP1Highlight2.rectTransform.sizeDelta = blackBallHighlighSize;
		blackBallP2Highlight.rectTransform.sizeDelta = blackBallHighlighSize;
		blackBallP2Highlight2.rectTransform.sizeDelta = blackBallHighlighSize;

		powerupP1_1 = transform.Find("IconP1PowerUp1").GetComponent<Image>();
		powerupP1_2 = transform.Find("IconP1PowerUp2").GetComponent<Image>();
		powerupP2_1 = transform.Find("IconP2PowerUp1").GetComponent<Image>();
		powerupP2_2 = transform.Find("IconP2PowerUp2").GetComponent<Image>();
		// Icons stay hidden until UpdatePowerUpIcons reports power-ups.
		powerupP2_2.enabled = powerupP2_1.enabled = powerupP1_2.enabled = powerupP1_1.enabled = false;

		throbToColour0 = PocketFlareFlyToBlackBall.defaultColor;
		throbToColour1 = Color.red;
		// Halfway between red and black, used for a score of 2.
		throbToColour2 = Color.Lerp(Color.red, Color.black, 0.5f);

		// Clears any flare or throb that SetDisplayNumber may have started before Start ran.
		flareBlackBallNumberP1 = -1;
		flareBlackBallNumberP2 = -1;
		throbColourP1 = false;
		throbColourP2 = false;
	}

	// Update is called once per frame
	void Update()
    {
		// p1
		currentBlackBallP1HighlighWidth = Mathf.Lerp(currentBlackBallP1HighlighWidth, targetBlackBallP1HighlighWidth, Time.deltaTime * 2);
		// Maps the sine to a 0..1 range that repeats about every 2.1 seconds, since the period is
		// 2π/3.
		float blackBallHighlighSinScale = Mathf.Sin(Time.timeSinceLevelLoad * 3) * 0.5f + 0.5f;
		// Outer scale ranges from 0.75 to 1, and the inner image gets (1 - outer) * 3, which
		// ranges from 0.75 to 0, so the two images pulse in opposite phase. At width 150 the outer
		// image swings between 112.5 and 150 while the inner one swings between 112.5 and 0.
		float outerScalingComponent = 0.75f + blackBallHighlighSinScale * 0.25f;

		blackBallHighlighSize.x = blackBallHighlighSize.y = currentBlackBallP1HighlighWidth * outerScalingComponent;
		blackBallP1Highlight.rectTransform.sizeDelta = blackBallHighlighSize;
		blackBallHighlighSize.x = blackBallHighlighSize.y = currentBlackBallP1HighlighWidth * (1f - outerScalingComponent) * 3f;
		blackBallP1Highlight2.rectTransform.sizeDelta = blackBallHighlighSize;

		// p2
		currentBlackBallP2HighlighWidth = Mathf.Lerp(currentBlackBallP2HighlighWidth, targetBlackBallP2HighlighWidth, Time.deltaTime * 2);

		blackBallHighlighSize.x = blackBallHighlighSize.y = currentBlackBallP2HighlighWidth * outerScalingComponent;
		blackBallP2Highlight.rectTransform.sizeDelta = blackBallHighlighSize;
		blackBallHighlighSize.x = blackBallHighlighSize.y = currentBlackBallP2HighlighWidth * (1f - outerScalingComponent) * 3f;
		blackBallP2Highlight2.rectTransform.sizeDelta = blackBallHighlighSize;

		// The throb colour is set before the flare block, so during a flare the flare colour below
		// overwrites it for that frame.
		if (throbColourP1)
		{
			ballCountP1.color = Color.Lerp(Color.black, throbToColourP1, blackBallHighlighSinScale);
		}

		if (throbColourP2)
		{
			ballCountP2.color = Color.Lerp(Color.black, throbToColourP2, blackBallHighlighSinScale);
		}

		if (flareBlackBallNumberP1 != -1)
		{
			flareBlackBallNumberP1 += Time.deltaTime;
			// For the first second the text fades from red to black and the font shrinks from 98
			// to 28. At t = 0.5 the size is 28 + 35 = 63.
			if (flareBlackBallNumberP1 <= 1)
			{
				ballCountP1.color = Color.Lerp(throbToColour1, Color.black, flareBlackBallNumberP1);
				ballCountP1.fontSize = Mathf.RoundToInt(defaultFontSize + 70f * (1f - flareBlackBallNumberP1));
			}
			else
			{
				// Once the flare ends, the font returns to 28 and the timer goes back to the
				// inactive -1.
				ballCountP1.fontSize = defaultFontSize;
				flareBlackBallNumberP1 = -1;
			}
		}

		if (flareBlackBallNumberP2 != -1)
		{
			flareBlackBallNumberP2 += Time.deltaTime;
			if (flareBlackBallNumberP2 <= 1)
			{
				ballCountP2.color = Color.Lerp(throbToColour1, Color.black, flareBlackBallNumberP2);
				ballCountP2.fontSize = Mathf.RoundToInt(defaultFontSize + 70f * (1f - flareBlackBallNumberP2));
			}
			else
			{
				ballCountP2.fontSize = defaultFontSize;
				flareBlackBallNumberP2 = -1;
			}
		}
	}

	/// <summary>
	/// Returns the world position of the count text; any index other than 1 yields player 2's.
	/// </summary>
	public Vector3 GetBlackBallPosition(int playerIndex)
	{
		if (playerIndex == 1)
		{
			return ballCountP1.gameObject.transform.position;
		}
		return ballCountP2.gameObject.transform.position;
	}

	/// <summary>
	/// Shows the first icon when a player holds at least one power-up and the second when they hold
	/// at least two. Player 2's icons are left unchanged when there is no P2.
	/// </summary>
	public void UpdatePowerUpIcons()
	{
		powerupP1_1.enabled = WhiteBallController.P1.powerUps.Count > 0;
		powerupP1_2.enabled = WhiteBallController.P1.powerUps.Count > 1;
		if (WhiteBallController.P2 != null)
		{
			powerupP2_1.enabled = WhiteBallController.P2.powerUps.Count > 0;
			powerupP2_2.enabled = WhiteBallController.P2.powerUps.Count > 1;
		}
	}
}
