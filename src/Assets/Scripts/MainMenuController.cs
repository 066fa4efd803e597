/*
 * Drives the main menu: one entry of MenuItems is highlighted at a time, and the highlight moves
 * with the first player's menu up/down input or with mouse hover. OK or a click acts on the
 * highlighted entry. Start builds the per-entry enabled flags, greys out Endless until panic mode
 * is unlocked in the save data, and wires pointer events onto each enabled entry. Choosing a mode
 * calls StartTransition, which sets waitingForTransitionAnimation so that Update and the pointer
 * handlers ignore input, then starts the load and the scene animation;
 * OnTransitionAnimationComplete finishes the load. MenuItems must follow the MainMenuOptions
 * order, because entries are found by casting the option to an index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;




public class MainMenuController : MonoBehaviour
{
    internal static MainMenuController Instance = null;

    private Image ballCursorImage = null;
    private GameObject ballCursor = null;
    private RectTransform ballCursorRect = null;
    private Canvas canvas = null;
    private Canvas canvasOptions = null;
    private Vector3 posEndless;
    private Vector3 posVs;
    private Vector3 posOptions;
    private float timeInScreen = 0;
    /// <summary>
    /// Seconds left before a held up/down input may move the highlight again; set to 0.5 on every
    /// move and to 0 whenever no direction is held.
    /// </summary>
    private float timeBeforeNextControl = 0;

    [Tooltip("Text for Game version number")]
    public Text versionText;

    public Text commitText;
    /// <summary>
    /// Starts at 1 because entry 0 of versionLines is the version itself; the commit text cycles
    /// through the entries after it.
    /// </summary>
    int commitIndex = 1;

    private bool openedSettings;

    // //
    // Types
    // //

    private enum MainMenuOptions
    {
        Story,
        Endless,
        Vs,
        Options,
        Exit,

        Count
    }

    // //
    // Members
    // //

    [Tooltip("A GameObject representing the position of the ball cursor")]
    public RectTransform[] PositionObjects;
    Vector3[] posititions;

    //this is the currently selected option
    private MainMenuOptions currentOption = 0;

    [Tooltip("Text Objects for Start Game, High Scores...")]
    public TMPro.TextMeshProUGUI[] MenuItems;
    /// <summary>
    /// Parallel to MenuItems: false marks an entry that is drawn in disabledColor, gets no pointer
    /// handlers and is skipped by up/down navigation.
    /// </summary>
    bool[] MenuItemsActive;
    public Color pressedColor;
    public Color selectedColor;
    public Color deselectedColor;
    public Color disabledColor;

    //the version number exported to this object 
    private TextAsset versionTextAsset;
    //the above stripped to a string
    string versionString;
    //the split version number (first line is the version string)
    string[] versionLines;
   
    // This represents whether the main menu is currently transitioning.
    // Transition being the camera zooming in, as if the player is flying into the map which the left hand side represents.
    // This is required, because we can't set the transition flag when starting the transition,
    // since we need the first frame of the transition to complete before unloading the menu items.
    private bool waitingForTransitionAnimation = false;

    // This represents whether the player is trying to move to story mode
    // Or move to the normal level list screen.
    internal bool resetScores;

    public MainMenuScene mainMenuScene;

    // //
    // Members
    // //
    int levelName;
    /// <summary>
    /// Taken from MenuItems.Length, so navigation wraps at the number of entries placed in the
    /// Inspector rather than at MainMenuOptions.Count.
    /// </summary>
    int maxMenuItem;


    PoolPanicPlayer player;

    /// <summary>
    /// Added in Awake, so every menu sound in this class plays through this object's own source.
    /// </summary>
    AudioSource audioSource;

    // //
    // Methods
    // //
    void Awake()
    {
        Instance = this;

        audioSource = gameObject.AddComponent<AudioSource>();
    }

    void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {

        GameController.Instance.ResetFromMainMenu();

        canvas = GetComponent<Canvas>();
        canvasOptions = null;
        
        timeInScreen = 0;
        
        posEndless = new Vector3(43, -146, 0);
        posVs = new Vector3(25, -228, 0);
        posOptions = new Vector3(-21, -385, 0);
        ballCursor = transform.Find("BallCursor").gameObject;
        ballCursorImage = ballCursor.GetComponent<Image>();
        ballCursorRect = ballCursor.GetComponent<RectTransform>();
        ballCursorRect.localPosition = posEndless;
        levelName = 2;

        timeBeforeNextControl = 0f;

        // Every entry starts enabled; the save data is checked afterwards and may disable Endless.
        maxMenuItem = MenuItems.Length;
        MenuItemsActive = new bool[maxMenuItem];
        for (int i = 0; i < maxMenuItem; i++)
            MenuItemsActive[i] = true;

        // currentOption already starts at Story (0); this call also colours it, plays the
        // selection sound and starts the 0.5 second input delay.
        gotoMenuOption(MainMenuOptions.Story);

        UpdateVersionText();

        // The version text is filled in and then hidden; its value still reaches the log through
        // UpdateVersionText.
        versionText.enabled = false;
        commitText.enabled = false;

        //if panic mode not unlocked
        if (GameController.Instance.saveData.panicModeActivated == false)
            MenuItemsActive[(int)MainMenuOptions.Endless] = false;
        

        // Disabled entries only get the grey colour and no EventTrigger, so the mouse can neither
        // hover-select nor click them.
        for (int i = 0; i < maxMenuItem; i++)
        {
            if (MenuItemsActive[i] == false)
            {
                MenuItems[i].color = disabledColor;
            }
            else
            {
                // currentObject is declared inside the loop body, so each lambda captures its own
                // entry rather than the last one in the loop.
                GameObject currentObject = MenuItems[i].gameObject;
                EventTrigger trigger = currentObject.AddComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerDown;
                entry.callback.AddListener((myObject) => { OnMouseDownMenu(currentObject); });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerUp;
                entry.callback.AddListener((myObject) => { OnMouseUpMenu(currentObject); });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                entry.callback.AddListener((myObject) => { OnMouseEnterMenu(currentObject); });
                trigger.triggers.Add(entry);

                entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerExit;
                entry.callback.AddListener((myObject) => { OnMouseExitMenu(currentObject); });
                trigger.triggers.Add(entry);


            }
        }

        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);
        // Update polls only player 0's input.
        player = PoolPanicPlayerManager.Instance.GetPlayer(0);

        PoolPanicPlayerManager.Instance.SetSinglePlayerMode();

        Rugs.SFXController.Play("MAIN_MENU_LOGO_AT_START_UP", audioSource, -1, -1, false);
    }

    private void UpdateVersionText()
    {
        versionTextAsset = Resources.Load("VersionNumber") as TextAsset;
        if (versionTextAsset != null)
        {
            versionString = versionTextAsset.text;
            // Splits on both Windows and Unix line endings; with StringSplitOptions.None empty
            // lines are kept, so a trailing newline yields an empty last entry.
            versionLines = versionString.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.None);

            //the first line is the version
            if (versionLines.Length > 1)
            {
                versionText.text = "VERSION : " + versionLines[0];
                Debug.Log(versionText.text);
            }
        }
    }


    IEnumerator UpdateCommitText()
    {
        WaitForSeconds wait = new WaitForSeconds(3f);
        while (true)
        {

            // Shows one entry every 3 seconds and skips entry 0: with 4 entries the sequence is 1,
            // 2, 3, 1 and so on; versionLines must already hold at least two entries.
            commitText.text = versionLines[commitIndex];
            commitIndex++;
            if (commitIndex >= versionLines.Length)
                commitIndex = 1;
            yield return wait;
        }
    }

    /// <summary>
    /// Maps a hovered or clicked GameObject back to its MenuItems index; an object not found in the
    /// array leaves the selection unchanged.
    /// </summary>
    void SetMenuOptionFromGameObject(GameObject menuItemGameObject)
    {
        // Use index lookup.
        for (int i = 0; i < maxMenuItem; i++)
        {
            if(MenuItems[i].gameObject == menuItemGameObject)
            {
                SetMenuOptionByIndex(i);
                return;
            }
        }
    }

    void SetMenuOptionByIndex(int index)
    {
        // While Endless is locked it keeps its disabled colour; any other previous entry is reset
        // to deselectedColor before the new one is highlighted.
        if (currentOption != MainMenuOptions.Endless || GameController.Instance.saveData.panicModeActivated)
            MenuItems[(int)currentOption].color = deselectedColor;
        gotoMenuOption((MainMenuOptions)index);
    }



    /// <summary>
    /// Moves down with wrap-around and recurses past disabled entries: from Story with Endless
    /// locked, it steps to Endless, finds it disabled and recurses on to Vs. Needs at least one
    /// enabled entry to stop.
    /// </summary>
    void nextMenuOption()
    {
        if (MenuItemsActive[(int)currentOption] == true)
            MenuItems[(int)currentOption].color = deselectedColor;
        currentOption++;
        if ((int)currentOption == maxMenuItem)
            currentOption = (MainMenuOptions)0;

        if (MenuItemsActive[(int)currentOption] == false)
            nextMenuOption();
        else 
            gotoMenuOption(currentOption);
    }
    /// <summary>
    /// Moves up: stepping up from index 0 wraps to maxMenuItem - 1, and disabled entries are
    /// skipped by recursing in the same way.
    /// </summary>
    void prevMenuOption()
    {
        if (MenuItemsActive[(int)currentOption] == true)
            MenuItems[(int)currentOption].color = deselectedColor;
        if (currentOption == (MainMenuOptions)0)
            currentOption = (MainMenuOptions)(maxMenuItem - 1);
        else
            currentOption--;

        if (MenuItemsActive[(int)currentOption] == false)
            prevMenuOption();
        else 
            gotoMenuOption(currentOption);
    }

    void UpdatePositions()
    {
        List<Vector3> vector3s = new List<Vector3>();
        for (int i = 0; i < PositionObjects.Length; i++)
        {
            RectTransform current = PositionObjects[i];
            vector3s.Add(current.position);
        }
        posititions = vector3s.ToArray();
    }


    /// <summary>
    /// Only colours the new entry; callers reset the previous entry's colour first. The 0.5 second
    /// delay stops a held direction from skipping several entries in one press.
    /// </summary>
    void gotoMenuOption(MainMenuOptions _currentOption)
    {
        currentOption = _currentOption;
        MenuItems[(int)currentOption].color = selectedColor;
        Rugs.SFXController.Play("MENU_BUTTON_DROP_4", audioSource, -1, -1, false);

        timeBeforeNextControl = 0.5f;
    }

    void Update()
    {

        // While the canvas is hidden, an overlay is open or a transition is pending, all input is
        // ignored and timeInScreen goes back to 0.
        if (canvas.enabled == false || OverlayMenuBaseController.overlaysActive == true || waitingForTransitionAnimation == true)
        {
            timeInScreen = 0;
            return;
        }
        // Set when Options opened the settings overlay; on the first active frame after the
        // overlay closes, the entry loses the pressed colour that Click gave it and is highlighted
        // again.
        if (openedSettings)
        {
            openedSettings = false;
            gotoMenuOption(currentOption);
        }
        if (timeBeforeNextControl > 0)
            timeBeforeNextControl -= Time.deltaTime;

        if (player.Input.GetMenuUp())
        {
            if (timeBeforeNextControl <= 0)
                prevMenuOption();
        }
        else if (player.Input.GetMenuDown())
        {
            if (timeBeforeNextControl <= 0)
                nextMenuOption();
        }
        else
            timeBeforeNextControl = 0;

        timeInScreen += Time.deltaTime;
        // If OK is not held, the one-second wait is skipped at once. If OK is already held when
        // the menu becomes active, for example straight after an overlay closes, it only counts
        // after being held a full second or released and pressed again.
        if (timeInScreen < 1f && !player.Input.GetOKButton(false))
            timeInScreen = 1.1f; //allow quick selection with keyboard

        if (timeInScreen > 1 && PoolPanicPlayerManager.Instance.timeSinceP1ControlSwap > 0.5f)
        {
            if (player.Input.GetOKButton(false))
            {
                // Holding the left trigger past half-way while pressing OK toggles music mute, and
                // the click still goes ahead.
                if (InControl.InputManager.ActiveDevice.LeftTrigger > 0.5f)
                {
                    MusicController.ToggleMute();
                }
                Click();
            }
        }   
    }

    /// <summary>
    /// Reached from the OK input in Update and from OnMouseDownMenu; it shows the pressed colour
    /// and then acts on currentOption.
    /// </summary>
    public void Click()
    {
        MenuItems[(int)currentOption].color = pressedColor;
        Rugs.SFXController.Play("MENU_BUTTON_DROP_2", audioSource, -1, -1, false);

        switch (currentOption)
        {
            case MainMenuOptions.Story:
                Debug.Log("Pressed action button on story mode");
                // With no level completed yet, Story transitions straight away; otherwise the
                // sky-diving view and the StartStoryMode overlay open instead of a transition
                // here.
                if (GameController.Instance.saveData.levelCompleteCount == 0)
                {
                    Rugs.SFXController.Play("MAIN_MENU_CHOOSE_STORY_MODE", audioSource, -1, -1, false);
                    resetScores = false;
                    StartTransition();
                }
                else
                {
                    Rugs.SFXController.Play("MAIN_MENU_JUMP_OFF_WORLD", audioSource, -1, -1, false);
                    resetScores = false;
                    mainMenuScene.OpenSkyDiving();
                    OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.StartStoryMode, null, false);
                }
                break;
            case MainMenuOptions.Endless:
                StartTransition();
                Rugs.SFXController.Play("MAIN_MENU_CHOOSE_STORY_MODE", audioSource, -1, -1, false);
                break;
            case MainMenuOptions.Vs:
                StartTransition();
                Rugs.SFXController.Play("MAIN_MENU_CHOOSE_STORY_MODE", audioSource, -1, -1, false);
                break;
            case MainMenuOptions.Options:
                // This flag makes Update highlight the entry again once the overlay has closed.
                openedSettings = true;
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, null, false);
                break;
            case MainMenuOptions.Exit:
                
                Rugs.PoolPanicGame.Instance.Quit();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Only Story has anything to undo: the sky-diving view that Click opened.
    /// </summary>
    public void CancelTransition()
    {
        switch (currentOption)
        {
            case MainMenuOptions.Story:
                Rugs.SFXController.Play("MAIN_MENU_BACK_TO_MAIN_MENU", audioSource, -1, -1, false);
                mainMenuScene.CloseSkyDiving();
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Raising the flag first locks menu input; the mode's load is started, then the scene
    /// animation, and OnTransitionAnimationComplete finalises the load.
    /// </summary>
    public void StartTransition()
    {
        waitingForTransitionAnimation = true;
        switch (currentOption)
        {
            case MainMenuOptions.Story:
                // Click sets resetScores to false on both Story paths, so progress is reset here
                // only if other code set it to true before this call.
                if (resetScores)
                {
                    GameController.Instance.ResetProgress();
                    GameController.Instance.saveData.dirty = true;
                }


                GameController.Instance.CurrentScene = GameController.SceneTypes.Level;

                GameController.LoadStoryModeAsync();
                break;
            case MainMenuOptions.Endless:
                GameController.LoadEndlessModeAsync(1f, false);
                break;
            case MainMenuOptions.Vs:
                GameController.LoadMultiplayerMode();
                break;
            case MainMenuOptions.Options:
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, null, false);
                break;
            case MainMenuOptions.Exit:

                Rugs.PoolPanicGame.Instance.Quit();
                break;
            default:
                break;
        }
        mainMenuScene.StartTransition();
    }

    public void OnTransitionAnimationComplete()
    {
        // Note: Order is important here. We want to stay in the disabled state for the first frame of the animation which then disable the menu items.
        // Hence setting this to false delayed slightly. So we get one frame of the transition animation, and then the full screen transition.
        waitingForTransitionAnimation = false;

        // For the modes that load, the flag is raised again straight away so input stays locked
        // while finalising; Options and Exit leave it cleared.
        switch (currentOption)
        {
            case MainMenuOptions.Story:
                waitingForTransitionAnimation = true;
                // The same flag chooses the finaliser: a level load when progress was reset,
                // otherwise the world load.
                if (resetScores)
                {
                    GameController.LoadGameLevelAsyncReadyForFinalising();
                }
                else
                {
                    GameController.LoadGameWorldAsyncReadyForFinalising();
                }
                break;
            case MainMenuOptions.Endless:
                waitingForTransitionAnimation = true;
                GameController.LoadEndlessAsyncReadyForFinalising();
                break;
            case MainMenuOptions.Vs:
                waitingForTransitionAnimation = true;
                GameController.LoadMultiplayerMode();
                break;
            case MainMenuOptions.Options:
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, null, false);
                break;
            case MainMenuOptions.Exit:
                Rugs.PoolPanicGame.Instance.Quit();
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Uses the same lock check as Update. Hover selects an entry only for a keyboard-and-mouse
    /// player; with any other control type the pointer is ignored.
    /// </summary>
    public void OnMouseEnterMenu(GameObject  menuItem)
    {
        if (canvas.enabled == false || OverlayMenuBaseController.overlaysActive == true || waitingForTransitionAnimation == true)
        {
            timeInScreen = 0;
            return;
        }
        if (player != null && player.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE)
        {
            return;
        }
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.hand);
        SetMenuOptionFromGameObject( menuItem);
    }

    public void OnMouseExitMenu(GameObject menuItem)
    {
        if (canvas.enabled == false || OverlayMenuBaseController.overlaysActive == true || waitingForTransitionAnimation == true)
        {
            timeInScreen = 0;
            return;
        }
        if (player != null && player.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE)
        {
            return;
        }
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);
    }

    /// <summary>
    /// No control-type check here, so a click works whatever device player 0 uses; it selects the
    /// entry under the pointer and then runs Click on it.
    /// </summary>
    public void OnMouseDownMenu(GameObject menuItem)
    {
        if (canvas.enabled == false || OverlayMenuBaseController.overlaysActive == true || waitingForTransitionAnimation == true)
        {
            timeInScreen = 0;
            return;
        }
        SetMenuOptionFromGameObject(menuItem);
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.down);

        Click();
    }

    public void OnMouseUpMenu(GameObject  menuItem)
    {
    }
}
