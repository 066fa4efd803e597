/*
 * Edits the rules for a local versus match: balls required, end-game condition, the two
 * walk-disabling toggles and hats. Each change is written straight into the static VSMode2
 * settings, so it outlives the overlay. OnOpen copies the VSMode2 values into fields and snaps the
 * ball count to the table. SetupDisplay then binds menu items by fixed index (0 balls, 1
 * no-walk-8ball, 2 no-walk-pocket, 3 hats, 4 end game) and draws them. NotifySelected dispatches
 * on the item name, cycling options wrap around their arrays, and "start" closes the overlay
 * before the lobby controller starts the match.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuInNetTableOptions : OverlayMenuBaseController
{



	/// <summary>
	/// Seconds between allowed selection changes; SelectionChanged reloads allowSelectionChange
	/// with it and Update counts that down by frame time.
	/// </summary>
	private static float SELECTION_DELAY = 0.3f;
	private float allowSelectionChange = OverlayMenuInNetTableOptions.SELECTION_DELAY;


	public Text roundsText;

	private int currentIndex;
	private bool levelSelectSelected;
	private int currentBallCount;
	private PoolPanicLanguage.Words currentEndGameMode;
	private int currentEndGameModeIndex;

	private OverlayMenuBaseController.OverlayMenuItems ballsRequiredMenuItem;
	private OverlayMenuBaseController.OverlayMenuItems endGameMenuItem;
	private OverlayMenuBaseController.OverlayMenuItems hatsMenuItem;

	/// <summary>
	/// Ordered from most to fewest balls, which SetBallsRequiredIndexFromValue depends on; index 2
	/// (five balls) holds until OnOpen reads the stored value.
	/// </summary>
	private int[] ballCounts = new int[] { 10, 7, 5, 3 };
	private int currentBallCountIndex = 2;
	/// <summary>
	/// The position in this array is cast to and from VSMode2.EndGameModes and also indexes
	/// endGameModeGameObjects, so all three must share the same order.
	/// </summary>
	private PoolPanicLanguage.Words[] endGameModes = new PoolPanicLanguage.Words[] { PoolPanicLanguage.Words.POCKET_8BALL, PoolPanicLanguage.Words.POCKET_SELF };


	internal bool disableWalkOn8Ball = true;
	private OverlayMenuBaseController.OverlayMenuItems disableWalkOn8BallMenuItem;

	internal bool disableWalkOnPocket = true;
	private OverlayMenuBaseController.OverlayMenuItems disableWalkOnPocketMenuItem;

	internal bool hats = true;
	public UIStoryModeBallCount ballCountDisplay;

	public RectTransform[] endGameModeGameObjects;

	private TextGenerator textGen;
	private StringBuilder stringBuilder;

	public GameObject hatsDisplayOn;
	public GameObject hatsDisplayOff;

	/// <summary>
	/// Only the first UpdateBallsRequiredText call measures the text and positions the ball
	/// counter; later calls just change the count.
	/// </summary>
	private bool firstRun = true;


	/// <summary>
	/// Takes player 0 as the opener and runs OnOpen here, so the options are loaded as soon as the
	/// component starts.
	/// </summary>
	private void Start()
	{
		this.playerWhoOpenedMe = PoolPanicPlayerManager.Instance.GetPlayer(0);
		this.OnOpen();
	}

	protected override void OnOpen()
	{
		this.hats = VSMode2.s_hats;
		this.disableWalkOn8Ball = VSMode2.s_disableWalkOn8Ball;
		this.disableWalkOnPocket = VSMode2.s_disableWalkOnPocket;
		this.currentEndGameModeIndex = (int)VSMode2.s_endGameMode;
		// Rounds the stored count down to a listed value, so a count that is not in the table
		// still maps to a valid index.
		this.SetBallsRequiredIndexFromValue(VSMode2.s_ballsRequired);

		this.SetupDisplay();
		// The initial highlight goes to index 5, the item after the five option rows at indexes 0
		// to 4.
		this.SelectMenuItem(menuItems[5].text.gameObject);
	}

	/// <summary>
	/// Returns on the first, and therefore largest, entry that does not exceed val. For val 6, 10
	/// and 7 fail and 5 passes, giving index 2. For val 12, the result is index 0. Values below 3,
	/// such as 0, match nothing and fall back to index 0, which is 10 balls.
	/// </summary>
	private void SetBallsRequiredIndexFromValue(int val)
	{
		for (int i = 0; i < ballCounts.Length; i++)
		{
			if (ballCounts[i] <= val)
			{
				currentBallCountIndex = i;
				return;
			}
		}

		currentBallCountIndex = 0;
	}

	public void SetupDisplay()
	{
		ballsRequiredMenuItem = menuItems[0];
		endGameMenuItem = menuItems[4];

		currentBallCount = ballCounts[currentBallCountIndex];
		currentEndGameMode = endGameModes[currentEndGameModeIndex];

		// Must come after endGameMenuItem is assigned above, because UpdateEndGameText writes
		// through that field. Both update calls also write the current values back to VSMode2, so
		// opening the menu normalises the stored settings.
		UpdateEndGameText();
		UpdateBallsRequiredText();
		disableWalkOn8BallMenuItem = menuItems[1];
		disableWalkOnPocketMenuItem = menuItems[2];
		hatsMenuItem = menuItems[3];
		disableWalkOn8BallMenuItem.SetCheckboxValue(disableWalkOn8Ball);
		disableWalkOnPocketMenuItem.SetCheckboxValue(disableWalkOnPocket);
		hatsMenuItem.SetCheckboxValue(hats);
		if (hats)
		{
			hatsDisplayOn.SetActive(true);
			hatsDisplayOff.SetActive(false);
		}
		else
		{
			hatsDisplayOn.SetActive(false);
			hatsDisplayOff.SetActive(true);
		}
	}

	/// <summary>
	/// Each toggle flips its field, mirrors it into VSMode2 and refreshes the checkbox on
	/// menuItems[currentMenuItemIndex], which is the item just chosen.
	/// </summary>
	public override void NotifySelected(string name)
	{
		base.NotifySelected(name);

		switch (name)
		{
			case "balls_required":
				NextBallsRequired();
				break;

			case "no_walk_8ball":
				disableWalkOn8Ball = !disableWalkOn8Ball;
				VSMode2.s_disableWalkOn8Ball = disableWalkOn8Ball;
				menuItems[currentMenuItemIndex].SetCheckboxValue(disableWalkOn8Ball);
				break;

			case "no_walk_pocket":
				disableWalkOnPocket = !disableWalkOnPocket;
				VSMode2.s_disableWalkOnPocket = disableWalkOnPocket;
				menuItems[currentMenuItemIndex].SetCheckboxValue(disableWalkOnPocket);
				break;

			case "hats":
				hats = !hats;
				VSMode2.s_hats = hats;
				menuItems[currentMenuItemIndex].SetCheckboxValue(hats);

				if (hats)
				{
					hatsDisplayOn.SetActive(true);
					hatsDisplayOff.SetActive(false);
				}
				else
				{
					hatsDisplayOn.SetActive(false);
					hatsDisplayOff.SetActive(true);
				}
				break;

			case "end_game":
				NextEndGame();
				break;

			case "start":
				// The overlay is closed before the match is started.
				Close();
                MultiplayerMenuLobbyLocal2Controller.StartMatch();
				break;
		}
	}

	/// <summary>
	/// True once the countdown has reached zero or gone below it; the countdown is never clamped,
	/// so it keeps falling while idle.
	/// </summary>
	protected bool IsSelectionChangeAllowed()
	{
		return allowSelectionChange <= 0f;
	}

	protected void SelectionChanged()
	{
		allowSelectionChange = SELECTION_DELAY;
	}

	private void Update()
	{
		allowSelectionChange -= Time.deltaTime;

		base.Update();

		PoolPanicPlayer player1 = PoolPanicPlayerManager.Instance.GetPlayer(0);
		if (player1 != null)
		{
			if (IsSelectionChangeAllowed() == true)
			{
			}
		}
	}

	/// <summary>
	/// After the base back handling, the local lobby screen is told it has been returned to.
	/// </summary>
	public override void NotifyBackPressed()
	{
		base.NotifyBackPressed();
		MultiplayerMenuLobbyLocal2Controller.ReturnedToScreen(true);
	}


	/// <summary>
	/// Wraps forward through the table; because the table is descending, each press lowers the
	/// count: 10, 7, 5, 3, then 10 again.
	/// </summary>
	private void NextBallsRequired()
	{
		currentBallCountIndex++;
		if (currentBallCountIndex >= ballCounts.Length)
			currentBallCountIndex = 0;
		currentBallCount = ballCounts[currentBallCountIndex];
		UpdateBallsRequiredText();
	}

	/// <summary>
	/// Reverse of NextBallsRequired, wrapping from 10 round to 3.
	/// </summary>
	private void PrevBallsRequired()
	{
		currentBallCountIndex--;
		if (currentBallCountIndex < 0)
			currentBallCountIndex = ballCounts.Length-1;
		currentBallCount = ballCounts[currentBallCountIndex];
		UpdateBallsRequiredText();
	}

	private void UpdateBallsRequiredText()
	{
		OverlayMenuInNetTableOptions.OverlayMenuItems menu = menuItems[0];

		if (stringBuilder == null)
		{
			stringBuilder = new System.Text.StringBuilder();
			textGen = new TextGenerator();
		}
		// Clears the shared builder so it can be reused without allocating a new one.
		stringBuilder.Length = 0;
        // The "00" format pads to two digits: 5 shows as "05" and 10 as "10".
        stringBuilder.Append( PoolPanicLanguage.GetText( PoolPanicLanguage.Words.BALLS_REQUIRED, false ) + "  < " + currentBallCount.ToString( "00" ) + " >" );
		menu.text.text = stringBuilder.ToString();

		if (firstRun == true)
		{
			//measure the text  
			TextGenerationSettings settings = menu.text.GetGenerationSettings(menu.text.rectTransform.rect.size);
			// A scale factor of 1 measures the width in unscaled layout units, matching the
			// anchoredPosition space it is added to.
			settings.scaleFactor = 1;
			// For example, a preferred width of 300 places the counter 275 units right of the
			// text's anchor; it is also raised 12 units.
			float nudgeX = textGen.GetPreferredWidth(stringBuilder.ToString(), settings) - 25;

			//position ball counter based on the text width
			ballCountDisplay.myRectTransform.anchoredPosition = menu.text.rectTransform.anchoredPosition + (Vector2.right * nudgeX) + (Vector2.up * 12);
			firstRun = false;
			ballCountDisplay.SetCount(currentBallCount, true);
		}
		else
		{
			ballCountDisplay.SetCount(currentBallCount, false);
		}


        // Runs on every refresh, including the one from SetupDisplay, so VSMode2 always holds a
        // value taken from ballCounts.
        VSMode2.s_ballsRequired = currentBallCount;
	}

	/// <summary>
	/// With two modes, each press simply alternates between them, wrapping index 1 back to 0.
	/// </summary>
	private void NextEndGame()
	{
		currentEndGameModeIndex++;
		if (currentEndGameModeIndex >= endGameModes.Length)
			currentEndGameModeIndex = 0;

		currentEndGameMode = endGameModes[currentEndGameModeIndex];
		UpdateEndGameText();
	}

	private void PrevEndGame()
	{
		currentEndGameModeIndex--;
		if (currentEndGameModeIndex < 0)
			currentEndGameModeIndex = endGameModes.Length-1;

		currentEndGameMode = endGameModes[currentEndGameModeIndex];
		UpdateEndGameText();
	}

	private void UpdateEndGameText()
	{
		// Hides every mode visual before showing only the one at currentEndGameModeIndex.
		for (int j = 0; j < endGameModeGameObjects.Length; j++)
		{
			endGameModeGameObjects[j].gameObject.SetActive(false);
		}

		if (stringBuilder == null)
		{
			stringBuilder = new System.Text.StringBuilder();
			textGen = new TextGenerator();
		}
		stringBuilder.Length = 0;
        stringBuilder.Append( PoolPanicLanguage.GetText( PoolPanicLanguage.Words.END_GAME, false ) + "  < " + PoolPanicLanguage.GetText(currentEndGameMode, false) + " >" );

		endGameModeGameObjects[currentEndGameModeIndex].gameObject.SetActive(true);
		endGameMenuItem.text.text = stringBuilder.ToString();
		// Stores the index itself as the enum value, relying on the shared order noted at
		// endGameModes.
		VSMode2.s_endGameMode = (VSMode2.EndGameModes)currentEndGameModeIndex;
	}

}
