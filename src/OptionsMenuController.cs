/*
 * Runs an options screen on its own Canvas, driven by InControl's active device and timed in
 * unscaled seconds so it still works while Time.timeScale is 0. Start finds the child texts,
 * checkboxes and cursor. It then picks a mode: if a GameObject named "Canvas" exists, the screen
 * returns to that canvas; otherwise it is an in-game pause screen with a Continue entry. Update
 * handles input only while this canvas is shown: left and right move the highlight, and Action1 or
 * Menu acts on it once per press. While hidden in pause mode, a Menu press opens the screen and
 * freezes time.
 */
using UnityEngine;
using UnityEngine.UI;


public class OptionsMenuController : MonoBehaviour {


	/// <summary>
	/// Enum order is the cursor order, and each value indexes menuText, so Back through Continue
	/// map to OptionMenuTxt0 through OptionMenuTxt4; Count marks the end of the cycle.
	/// </summary>
	private enum MainMenuOptions {
		Back,
		InvertAimP1,
		InvertAimP2,
		Mute,
		Continue,
		Count
	}

    /// <summary>
    /// onColor marks the highlighted entry; every other entry is painted offColor.
    /// </summary>
    private Color onColor = new Color(0.929f, 0.749f, 0.058f, 1f);
    private Color offColor = new Color(1f, 1f, 1f, 1f);


	Image ballCursorImage;

    Image checkBoxInvert1;
    Image checkBoxInvert2;
    Image checkBoxMute;
    Sprite checkBoxOn;
    Sprite checkBoxOff;

	GameObject ballCursor;
	RectTransform ballCursorRect;

	Canvas canvas;
    Canvas canvasMain;


	private Vector3 posEndless, posVs, posOptions;
	private Vector3[] posititions;
	private Text[] menuText = new Text[5];

    /// <summary>
    /// Seconds since the screen opened or the highlight last moved; confirm presses are ignored
    /// until this exceeds 1.
    /// </summary>
    private float timeInScreen = 0;
    /// <summary>
    /// Countdown before a held stick or D-pad may move the highlight again.
    /// </summary>
    private float timeBeforeNextControl = 0;
    /// <summary>
    /// Latch that makes one held confirm press act only once.
    /// </summary>
    private bool Action1PressAlreadyActive = false;

    private bool LevelCanAccessOptionsMenu = false;

    public bool hasContinueButton = false;
    /// <summary>
    /// Seconds D-pad up has been held without a break.
    /// </summary>
    float heldUpFor = 0;
    private MainMenuOptions currentOption = MainMenuOptions.Back;

    int levelName = 2;

    private void Start() {
        // A scene object called "Canvas" means this screen returns to it; without one, it acts as
        // a pause menu with Continue.
        GameObject gObj = GameObject.Find("Canvas");
        if (gObj)
        {
            canvasMain = gObj.GetComponent<Canvas>();
            hasContinueButton = false;
        }
        else
        {
            canvasMain = null;
            hasContinueButton = true;
        }

		canvas = this.GetComponent<Canvas>();
		canvas.enabled = false;
		
		timeInScreen = 0;	
		posEndless = new Vector3(43f, -146f, 0f);
		posVs = new Vector3(25f, -228f, 0f);
		posOptions = new Vector3(-21f, -385f, 0f);
        
		ballCursor = transform.Find("BallCursor").gameObject;
		ballCursorImage = ballCursor.GetComponent<Image>();
		ballCursorRect = ballCursor.GetComponent<RectTransform>();
		ballCursorRect.localPosition = posEndless;
		
		ballCursorImage.enabled = false;

        checkBoxInvert1 = transform.Find("checkBoxInvert1").GetComponent<Image>();
        checkBoxInvert2 = transform.Find("checkBoxInvert2").GetComponent<Image>();
        checkBoxMute = transform.Find("checkBoxMute").GetComponent<Image>();

        Action1PressAlreadyActive = false;

        checkBoxOn = Resources.Load<Sprite>("_Images/Screens/options_tick");
        checkBoxOff = Resources.Load<Sprite>("_Images/Screens/options_tick_off");
        
		levelName = 2;



        timeBeforeNextControl = 0;


        // Array slots follow the MainMenuOptions values, which is what gotoMenuOption relies on
        // when it indexes by the enum.
        menuText[0] = transform.Find("OptionMenuTxt0").GetComponent<Text>();
        menuText[1] = transform.Find("OptionMenuTxt1").GetComponent<Text>();
        menuText[2] = transform.Find("OptionMenuTxt2").GetComponent<Text>();
        menuText[3] = transform.Find("OptionMenuTxt3").GetComponent<Text>();
        menuText[4] = transform.Find("OptionMenuTxt4").GetComponent<Text>();
        
        LevelCanAccessOptionsMenu = false;


        if (hasContinueButton)
        {
            gotoMenuOption(MainMenuOptions.Continue);
        }
        else
        {
            gotoMenuOption(MainMenuOptions.Back);
        }

        heldUpFor = 0;

        // Start the tick sprites in step with the current settings.
        setCheckBox(ref checkBoxInvert1, GlobalStuff.InvertAimingP1);
        setCheckBox(ref checkBoxInvert2, GlobalStuff.InvertAimingP2);
        setCheckBox(ref checkBoxMute, MusicController.Mute);
    }




    private void setCheckBox(ref Image checkBox, bool value)
    {
        checkBox.sprite = (value) ? checkBoxOn : checkBoxOff;
    }

    private void nextMenuOption () {
        // Steps forward with wraparound: from Mute (3) the next value is Continue (4), which
        // becomes Back when there is no Continue button; from Continue the next value, Count, also
        // wraps to Back.
        MainMenuOptions nextOption = (MainMenuOptions)((int)currentOption + 1);
        
        if (nextOption == MainMenuOptions.Count || (!hasContinueButton && nextOption == MainMenuOptions.Continue)) nextOption = MainMenuOptions.Back;
            
        gotoMenuOption(nextOption);
 	}


	private void prevMenuOption () {
        MainMenuOptions prevOption;
        // From Back, wraps to the last entry available in this mode.
        if ((int)currentOption == 0)
        {
            if (hasContinueButton)
            {
                prevOption = MainMenuOptions.Continue;
            }
            else
            {
                prevOption = MainMenuOptions.Mute;
            }
        }
        else
        {
            prevOption = (MainMenuOptions)((int)currentOption - 1);
        }


        gotoMenuOption(prevOption);
    }

    private void gotoMenuOption (MainMenuOptions _currentOption) 
    {


        // Un-highlights the old entry, highlights the new one and starts a half-second repeat
        // delay.
        if (currentOption != MainMenuOptions.Count)
        {
            menuText[(int)currentOption].color = offColor;
        }

        currentOption = _currentOption;

        menuText[(int)currentOption].color = onColor;

        timeBeforeNextControl = 0.5f;
    }



    void Update () {

    if(canvas.enabled == true)
    {
        // Holding D-pad up for more than 6 unscaled seconds quits the game.
        if (InControl.InputManager.ActiveDevice.DPadUp)
        {
            heldUpFor += Time.unscaledDeltaTime;
            if (heldUpFor > 6f)
            {
                Rugs.PoolPanicGame.Instance.Quit();
            }
        }
        else
        {
            heldUpFor = 0;
        }

        if (timeBeforeNextControl > 0)
        {
            timeBeforeNextControl -= Time.unscaledDeltaTime;
        }

        // Stick values beyond ±0.2 count as a press.
        if (InControl.InputManager.ActiveDevice.LeftStickX.Value > 0.2f || InControl.InputManager.ActiveDevice.DPadRight)
        {
            if (timeBeforeNextControl <= 0)
            {
                nextMenuOption();
                // Setting this to 1 lets a confirm press work on the very next frame, since any
                // further delta pushes it past 1.
                timeInScreen = 1;
            }
        }
        else if (InControl.InputManager.ActiveDevice.LeftStickX.Value < -0.2f || InControl.InputManager.ActiveDevice.DPadLeft)
        {
            if (timeBeforeNextControl <= 0)
            {
                prevMenuOption();
                timeInScreen = 1;
            }
        }
        else
        {
            // With no direction held, the delay clears so a fresh tap moves at once.
            timeBeforeNextControl = 0;
        }

        timeInScreen += Time.unscaledDeltaTime;


        if (timeInScreen > 1)
        {
            if (InControl.InputManager.ActiveDevice.Action1 || InControl.InputManager.ActiveDevice.MenuWasPressed)
            {
                if (!Action1PressAlreadyActive)
                {
                    Action1PressAlreadyActive = true;

                    switch (currentOption)
                    {
                        case MainMenuOptions.InvertAimP1:
                            GlobalStuff.InvertAimingP1 = !GlobalStuff.InvertAimingP1;
                            setCheckBox(ref checkBoxInvert1, GlobalStuff.InvertAimingP1);
                            break;
                        case MainMenuOptions.InvertAimP2:
                            GlobalStuff.InvertAimingP2 = !GlobalStuff.InvertAimingP2;
                            setCheckBox(ref checkBoxInvert2, GlobalStuff.InvertAimingP2);
                            break;
                        case MainMenuOptions.Mute:
                            GameController.Instance.saveData.mute = !GameController.Instance.saveData.mute;
                            setCheckBox(ref checkBoxMute, MusicController.Mute);
                            break;
                        case MainMenuOptions.Back:
                            // In pause mode, restores normal time and loads scene index 1;
                            // otherwise hands control back to the main canvas.
                            if (canvasMain == null)
                            {
                                Time.timeScale = 1.0f;
                                Application.LoadLevel(1);
                            }
                            else
                            {
                                canvasMain.enabled = true;
                                canvas.enabled = false;
                            }
                            break;
                        // Hides the menu and resumes time.
                        case MainMenuOptions.Continue:
                            canvas.enabled = false;
                            Time.timeScale = 1;
                            break;
					}
                }
            }
            else
            {
                // The latch clears only after the one-second guard has passed.
                Action1PressAlreadyActive = false;
            }
        }
    }
    else // !canvas.enabled
    {
        // Open options menu
        if (canvasMain == null && hasContinueButton && InControl.InputManager.ActiveDevice.MenuWasPressed)
        {
            // Resetting the timer keeps the same Menu press from also confirming the highlighted
            // entry.
            timeInScreen = 0f;
            canvas.enabled = true;
            Time.timeScale = 0;
        }
    }
}
}
