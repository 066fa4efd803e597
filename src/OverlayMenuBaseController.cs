/*
 * Runs a stack of pause and settings overlays. Each overlay is a prefab loaded by its enum name
 * and kept in a shared static list, where the last entry is the active one. Activating an overlay
 * minimises the previous one, raises its canvas above the others and resets its input edge
 * tracking. Closing an overlay removes it and hands control back to the new top entry. When the
 * list becomes empty, time scale is restored and the all-closed callback fires. Each frame the
 * active overlay reads its opener's input and moves a highlight through its menu items, while
 * mouse events on each item's text feed the same highlight and select paths.
 */
using EndlessMode;
using Rugs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuBaseController : MonoBehaviour
{
    /// <summary>
    /// Backing field for the overlay stack, created on first access through overlayList, with the
    /// oldest overlay at index 0.
    /// </summary>
    private static List<OverlayMenuBaseController> _overlayList;

    internal static List<OverlayMenuBaseController> overlayList
    {
        get
        {
            if (_overlayList == null) { _overlayList = new List<OverlayMenuBaseController>(); }
            return _overlayList;
        }
    }

    /// <summary>
    /// Shared counter for canvas sorting order: each activation takes the current value and
    /// increments it, so the newest overlay draws on top; it is set to 3 once every overlay has
    /// closed.
    /// </summary>
    static int SortingOrder = 2;

    /// <summary>
    /// The overlay most recently registered as active, exposed through GetCurrentOpenOverlay and
    /// used by CloseCurrent and overlaysActiveAndInteractive.
    /// </summary>
    private static OverlayMenuBaseController currentOpenOverlay;
    private static OverlayMenuBaseController currentOverlay;

    /// <summary>
    /// If an overlay of this type is already in the list, it is returned as it is, without being
    /// reactivated or given a new opener. Otherwise the prefab named after the enum value is loaded
    /// from Resources and instantiated, which runs its Awake, and then activated; if there is no
    /// prefab, null is returned.
    /// </summary>
    public static OverlayMenuBaseController OpenMenu ( OverlayMenuBaseController.OverlayTypes overlayType, PoolPanicPlayer _playerWhoOpenedMe = null, bool closeCurrent = false )
    {
        if ( closeCurrent ) { CloseAll(); }
        OverlayMenuBaseController overlayMenu = GetMenuFromType( overlayType );
        if ( overlayMenu != null )
        {
            return overlayMenu;
        }
        GameObject myOverlay = Resources.Load<GameObject>( "_Prefabs/overlays/" + overlayType.ToString() );
        if ( !myOverlay )
        {
            return null;
        }
        myOverlay = Instantiate( myOverlay );
        overlayMenu = myOverlay.GetComponent<OverlayMenuBaseController>();
        if (_playerWhoOpenedMe == null)
        {
            // With no opener given, player 0 owns the overlay's input.
            _playerWhoOpenedMe = PoolPanicPlayerManager.Instance.GetPlayer(0);
        }
        currentOpenOverlay = overlayMenu;
        overlayMenu.playerWhoOpenedMe = _playerWhoOpenedMe;
        overlayMenu.SetAsActiveMenu();
        return overlayMenu;
    }

    public static OverlayMenuBaseController GetCurrentOpenOverlay()
    {
        return currentOpenOverlay;
    }
    /// <summary>
    /// Reads the backing field directly so the check does not create the list.
    /// </summary>
    public static bool overlaysActive
    {
        get
        {
            return _overlayList != null && _overlayList.Count > 0;
        }
    }
    public static bool overlaysActiveAndInteractive
    {
        get
        {
            if (_overlayList == null || _overlayList.Count == 0) { return false; }
            return currentOpenOverlay != null && currentOpenOverlay.overlayIsInteractive;
        }
    }

    /// <summary>
    /// Close can promote the next overlay through SetLeaderActiveOrCloseOverlays, and that
    /// re-registers it as currentOpenOverlay, so the reference is cleared only if nothing replaced
    /// the closing overlay.
    /// </summary>
    public static void CloseCurrent ()
    {
        if (currentOpenOverlay != null)
        {
            OverlayMenuBaseController closingOverlay = currentOpenOverlay;
            currentOpenOverlay.Close();
            if (currentOpenOverlay == closingOverlay)
            {
                currentOpenOverlay = null;
            }
        }
    }

    /// <summary>
    /// Walks from the top of the stack down, because each Close removes its own entry and shrinks
    /// the list.
    /// </summary>
    public static void CloseAll ()
    {
        int i = OverlayMenuBaseController.overlayList.Count;
        while ( --i >= 0 )
        {
            if (OverlayMenuBaseController.overlayList[i] != null ) { OverlayMenuBaseController.overlayList [i].Close(); }
        }
    }

    public static bool IsOpen(OverlayMenuBaseController.OverlayTypes overlayType)
    {
        int i = OverlayMenuBaseController.overlayList.Count;
        while (--i >= 0)
        {
            if (OverlayMenuBaseController.overlayList[i] != null && OverlayMenuBaseController.overlayList[i].overlayType == overlayType) { return true; }
        }
        return false;
    }

    /// <summary>
    /// Returns the first match from oldest to newest; unlike IsOpen, it does not skip null entries.
    /// </summary>
    public static OverlayMenuBaseController GetMenuFromType ( OverlayMenuBaseController.OverlayTypes overlayType )
    {
        for (int i = 0; i < overlayList.Count; i++)
        {
            if ( overlayList[i].overlayType == overlayType  )
            {
                return overlayList[i];
            }
        }
        return null;
    }

    public enum OverlayTypes
    {
        InStoryLevelPause,
        InMapPause,
        InGameSettings,
        InStorySettings,
        ControllerDisconnected,
        StartStoryMode,
        TavernRetry,
        InNetGamePause,
        InNetGamePauseClient,
        NetInfoMessage,
        NetPromptMessage,
        InNetGameResults,
        InNetGameRandomResults,
        InEndlessFromStoryPause,
        InNetMatchOptions,
        InNetMatchOptionsLevels,
        InNetMatchTableOptions,
        OKCancelPromt,
        LanguageSettings,
        ScreenSettings,
        GraphicsSettings,
        AudioSettings,
        AudioSettingsCheapSlider,
        ControlSettings
    }

    public delegate void OverlayDelegate();

    public static OverlayDelegate OnOverlayOpened;
    public static OverlayDelegate OnOverlayClosing;
    public static OverlayDelegate OnOverlaysAllClosed;

    public OverlayTypes overlayType;
    public bool isCurrentOverlay;

    /// <summary>
    /// One navigable entry, with its Text used both for colouring and as the mouse target; an item
    /// counts as a checkbox only when checkbox is set.
    /// </summary>
    [System.Serializable]
    public class OverlayMenuItems
    {
        public Text text;
        public Image checkbox;
        public Sprite checkBoxOnSprite;
        public Sprite checkBoxOffSprite;
        public string name;
        internal OverlayMenuBaseController myOverlay;
        internal bool checkboxValue;

        public bool IsCheckBox() { return checkbox != null; }
        public void Highlight() { text.color = myOverlay.highlightColour; }
        public void UnHighlight() { text.color = myOverlay.unhighlightColour; }
        public void Select() { text.color = myOverlay.selectColour; }
        /// <summary>
        /// Stores the value and swaps the checkbox sprite to match, so callers pass the new state
        /// after toggling the saved setting.
        /// </summary>
        public void SetCheckboxValue(bool val)
        {
            checkboxValue = val;
            if (val) { checkbox.sprite = checkBoxOnSprite; } else { checkbox.sprite = checkBoxOffSprite; }
        }
       
    }

    public List<OverlayMenuItems> menuItems;
    /// <summary>
    /// Linear search by item name; returns the first match, or null when no item has that name.
    /// </summary>
    protected OverlayMenuBaseController.OverlayMenuItems GetMenuItemByName ( string _name )
    {
        for (int i = 0; i < menuItems.Count; i++ )
        {
             if ( menuItems[i].name == _name )
            {
                return menuItems[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Index of the highlighted item; NextMenuItem and PreviousMenuItem wrap it around the list.
    /// </summary>
    protected int currentMenuItemIndex;

    public Color unhighlightColour;
    public Color highlightColour;
    public Color selectColour;

    /// <summary>
    /// Turns polled menu buttons into press edges with auto-repeat. Every Previous flag starts
    /// true, so a button that is already held when an overlay opens does not count as a new press.
    /// </summary>
    public class OverlayInputController
    {
        public bool ApplyButtonDown, CancelButtonDown, UpButtonDown, DownButtonDown;
        public bool ApplyButtonDownPrevious = true, CancelButtonDownPrevious = true, UpButtonDownPrevious = true, DownButtonDownPrevious = true;
        public float UpButtonDownTime, DownButtonDownTime;
        public float stepThroughTime = 1;

        /// <summary>
        /// Marks every button as held both now and last frame, so nothing reads as a fresh press
        /// until the button is released and pressed again.
        /// </summary>
        public void ResetButtons ()
        {
            ApplyButtonDown = ApplyButtonDownPrevious = true;
            CancelButtonDown = CancelButtonDownPrevious = true;
            UpButtonDown = UpButtonDownPrevious = true;
            DownButtonDown = DownButtonDownPrevious = true;
        }

        public void Update(PoolPanicPlayer player)
        {
            // Copies the last frame's state before polling, so callers can detect a press as Down
            // && !DownPrevious.
            ApplyButtonDownPrevious = ApplyButtonDown;
            CancelButtonDownPrevious = CancelButtonDown;
            UpButtonDownPrevious = UpButtonDown;
            DownButtonDownPrevious = DownButtonDown;

            // For player 0, OK is ignored until more than 0.5 s after the last P1 control swap.
            ApplyButtonDown = player.Input.GetOKButton(false) && (player.playerIndex != 0 || PoolPanicPlayerManager.Instance.timeSinceP1ControlSwap > 0.5f);
            CancelButtonDown = player.Input.GetCancel();
            UpButtonDown = player.Input.GetMenuUp();
            DownButtonDown = player.Input.GetMenuDown();
            

            if (UpButtonDown != UpButtonDownPrevious)
            {
                UpButtonDownTime = 0;
            }
            if (DownButtonDown != DownButtonDownPrevious)
            {
                DownButtonDownTime = 0;
            }


            // Auto-repeat: holding a direction for longer than stepThroughTime restarts its timer
            // and clears Previous, which forges a new edge. With stepThroughTime 1, a hold of
            // about 1.05 s gives one extra step, and the count then restarts. Unscaled time is
            // used because Start sets timeScale to 0.
            if ( UpButtonDown )
            {
                UpButtonDownTime += Time.unscaledDeltaTime;

                if ( UpButtonDownTime > stepThroughTime )
                {
                    UpButtonDownTime = 0; UpButtonDownPrevious = false;
                }
            }
            if ( DownButtonDown )
            {
                DownButtonDownTime += Time.unscaledDeltaTime;
                if ( DownButtonDownTime > stepThroughTime)
                {
                    DownButtonDownTime = 0; DownButtonDownPrevious = false;
                }
            }            
        }
    }
    protected OverlayInputController myInputs;

    /// <summary>
    /// While true, mouse-down on items is ignored; Update clears it once the left button is up, so
    /// the click that opened or refocused the overlay cannot select an item.
    /// </summary>
    private bool waitForMouseEvents = false;

    private Canvas canvas;

    public PoolPanicPlayer playerWhoOpenedMe;

    internal AudioSource audioSource;

    /// <summary>
    /// Read by overlaysActiveAndInteractive for the current overlay; it is true by default.
    /// </summary>
    internal bool overlayIsInteractive = true;

    protected float timeSinceOpened;

    protected float highlightVolume = 1;
    /// <summary>
    /// Runs during Instantiate, before OpenMenu sets the opener and activates the overlay. It links
    /// each item back to this overlay for colours, adds a private AudioSource for menu sounds and
    /// attaches pointer triggers to the item texts.
    /// </summary>
    public void Awake()
    {
        for (int i = 0; i < menuItems.Count; i++)
        {
            menuItems[i].myOverlay = this;
        }
        currentMenuItemIndex = 0;
        myInputs = new OverlayInputController();
        canvas = GetComponent<Canvas>();

        audioSource = gameObject.AddComponent<AudioSource>();

        AddMouseEvents();
    }

    /// <summary>
    /// With calledFromBatchClose true, the closing callback and the promotion of the next overlay
    /// are skipped; otherwise the new top overlay is activated, or the all-closed cleanup runs. The
    /// GameObject is destroyed at the end.
    /// </summary>
    public virtual void Close(bool calledFromBatchClose = false)
    {
        isCurrentOverlay = false;

        if ( currentOverlay == null) { currentOverlay = null; }
        if (overlayList.Contains(this)) { OverlayMenuBaseController.overlayList.RemoveAt( overlayList.IndexOf(this)); }

        if (!calledFromBatchClose)
        {
            if (OnOverlayClosing != null) { OnOverlayClosing(); }
            SetLeaderActiveOrCloseOverlays();
        }
      
        Destroy(gameObject);
    }
    /// <summary>
    /// Called when another overlay becomes active: this one stops reading input and again waits for
    /// the mouse button to be released.
    /// </summary>
    public void Minimise ()
    {
        waitForMouseEvents = true;
        isCurrentOverlay = false;
    }
    /// <summary>
    /// Activates the topmost remaining overlay. When none remain, it unpauses time, resets the
    /// sorting counter, notifies the save manager and raises OnOverlaysAllClosed.
    /// </summary>
    public static void SetLeaderActiveOrCloseOverlays ()
    {
        if (overlayList.Count > 0)
        {
            overlayList[overlayList.Count - 1].SetAsActiveMenu();
        }
        else
        {
            Time.timeScale = 1f;
            SortingOrder = 3;
            PoolPanicSaveManager.NotifyGoodTimeToSave(false);
            if (OnOverlaysAllClosed != null) { OnOverlaysAllClosed(); }
        }
    }
    /// <summary>
    /// Makes this the focused overlay and minimises the previously focused one. It registers the
    /// overlay in the stack, which closes any overlays above it, puts its canvas on top, runs
    /// OnOpen and the opened callback, and re-highlights the stored item. Inputs are reset and
    /// stepThroughTime is set back to 1, since Update sets it to 0 while unfocused.
    /// </summary>
    public void SetAsActiveMenu ()
    {
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);

        if (currentOverlay != null && currentOverlay != this)
        {
            currentOverlay.Minimise();
        }

        waitForMouseEvents = true;
        RegisterThisOverlayWithTheList();
        isCurrentOverlay = true;
        

        if (canvas != null) { canvas.sortingOrder = SortingOrder; SortingOrder++ ; }
        timeSinceOpened = 0;

        OnOpen();
        if (OnOverlayOpened != null) { OnOverlayOpened(); }

        if (menuItems.Count > currentMenuItemIndex)
        {
            menuItems[currentMenuItemIndex].Highlight();
        }

        myInputs.ResetButtons();
        myInputs.stepThroughTime = 1;
    }
    private void AddMouseEvents()
    {

        for (int i = 0; i < menuItems.Count; i++)
        {
            // Declared inside the loop so each listener captures its own item object; every item
            // must have a text.
            GameObject currentObject = menuItems[i].text.gameObject;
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

    /// <summary>
    /// Subclasses override this to sync item state before calling the base version. It is called on
    /// every activation, including when focus returns from an overlay that was opened on top, and
    /// it creates an EventSystem from Resources if the scene has none, so the pointer triggers
    /// work.
    /// </summary>
    protected virtual void OnOpen ()
    {
        timeSinceOpened = 0;
        if (EventSystem.current == null)
        {
            GameObject eventSystem = Resources.Load<GameObject>("_Prefabs/EventSystem");
            if (eventSystem != null)
            {
                Instantiate(eventSystem);
            }
        }

        SFXController.Play("MENU_BUTTON_DROP_1", audioSource);
    }

    /// <summary>
    /// If this overlay is already in the list, every overlay above it is closed from the top down,
    /// so that it becomes the top; for example, reactivating A in [A, B, C] closes C, then B.
    /// Otherwise it is appended.
    /// </summary>
    private void RegisterThisOverlayWithTheList()
    {

        if (overlayList.Contains(this))
        {
            int indexOf = overlayList.IndexOf(this);
            if (indexOf < overlayList.Count - 1)
            {
                int i = overlayList.Count;
                while (--i > indexOf)
                {
                    overlayList[i].Close(false);
                }
            }
        }
        else
        {
            OverlayMenuBaseController.overlayList.Add(this);
        }
        currentOverlay = this;
        currentOpenOverlay = this;
    }
    /// <summary>
    /// Runs after the activation done in OpenMenu. Time is paused unless the game is online and in
    /// Multiplayer mode, and one input poll seeds the previous-button state.
    /// </summary>
    private void Start()
    {
        if (!NetLobbyManager.GetInstance().IsOnline() || GameController.Instance.GameMode != GameController.GameModes.Multiplayer)
        {
            Time.timeScale = 0;
        }
        
        myInputs.Update(playerWhoOpenedMe);
        
    }


    public virtual void NotifyHighlighted ()
    {
        SFXController.Play("MENU_BUTTON_DROP_4", audioSource, highlightVolume);
    }
    public virtual void NotifySelected (string name)
    {
        SFXController.Play("MENU_BUTTON_DROP_2", audioSource);
    }
    public virtual void NotifyBackPressed ()
    {
        SFXController.Play("MENU_BUTTON_DROP_1", audioSource);
        Close();
    }
    /// <summary>
    /// An unfocused overlay keeps its buttons in the held state and skips all input, so no stale
    /// edges fire when it regains focus.
    /// </summary>
    public virtual void Update ()
    {
        if (!isCurrentOverlay)
        {
            myInputs.ResetButtons();
            myInputs.stepThroughTime = 0;
            return;
        }
        timeSinceOpened += Time.unscaledDeltaTime;
        if (waitForMouseEvents)
        {
            waitForMouseEvents = Input.GetMouseButton(0);
        }

        myInputs.Update(playerWhoOpenedMe);
        
        if (myInputs.DownButtonDown && !myInputs.DownButtonDownPrevious)
        {
            NextMenuItem();
        }
        if (myInputs.UpButtonDown && !myInputs.UpButtonDownPrevious)
        {
            PreviousMenuItem();
        }
        // Apply is checked without comparing to the previous frame, so NotifySelected is called on
        // every frame in which ApplyButtonDown is true.
        if (myInputs.ApplyButtonDown)
        {
            if (menuItems.Count > 0 && currentMenuItemIndex < menuItems.Count)
            {
                NotifySelected(menuItems[currentMenuItemIndex].name);
            }
        }
        if (myInputs.CancelButtonDown && !myInputs.CancelButtonDownPrevious)
        {
            NotifyBackPressed();
        }
    }
    /// <summary>
    /// Wraps from the last item to the first; with 3 items, index 2 becomes 3 and then 0. The
    /// highlight sound plays on every step.
    /// </summary>
    private void NextMenuItem()
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count ) { menuItems[currentMenuItemIndex].UnHighlight(); }
            currentMenuItemIndex++;
            if (currentMenuItemIndex >= menuItems.Count)
            {
                currentMenuItemIndex = 0;
            }
            if (currentMenuItemIndex < menuItems.Count) { menuItems[currentMenuItemIndex].Highlight(); }
            NotifyHighlighted();
        }
    }
    private void PreviousMenuItem()
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count ) { menuItems[currentMenuItemIndex].UnHighlight(); }
            currentMenuItemIndex--;
            if (currentMenuItemIndex < 0)
            {
                currentMenuItemIndex = menuItems.Count - 1;
            }
            if (currentMenuItemIndex < menuItems.Count) { menuItems[currentMenuItemIndex].Highlight(); }
            NotifyHighlighted();
        }
    }
    /// <summary>
    /// Moves the highlight to the item whose text object is the one given; if none matches, the
    /// index stays as it was and that item is highlighted again.
    /// </summary>
    internal void SelectMenuItem(GameObject itemGameObject)
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count) { menuItems[currentMenuItemIndex].UnHighlight(); }
            for (int i = 0; i < menuItems.Count; i++)
            {
                if ( menuItems[i].text.gameObject == itemGameObject)
                {
                    currentMenuItemIndex = i;
                    break;
                }
            }

            if (currentMenuItemIndex < 0)
            {
                currentMenuItemIndex = menuItems.Count - 1;
            }
            if (currentMenuItemIndex < menuItems.Count) { menuItems[currentMenuItemIndex].Highlight(); }
            NotifyHighlighted();
        }
    }

    /// <summary>
    /// Hover only changes the highlight on the focused overlay, and only for a keyboard-and-mouse
    /// opener or when there is no opener.
    /// </summary>
    public void OnMouseEnterMenu (GameObject menuItem)
    {
        if (!isCurrentOverlay) { return; }
        if ( playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE) { return; }
        SelectMenuItem(menuItem);
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.hand);
    }
    public void OnMouseExitMenu (GameObject menuItem)
    {
        if (playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE) { return; }
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);
    }
    /// <summary>
    /// Selects by the clicked item's name, not by the highlighted index, and only once
    /// waitForMouseEvents has cleared.
    /// </summary>
    public void OnMouseDownMenu(GameObject menuItem)
    {
        if (!isCurrentOverlay || waitForMouseEvents) { return; }
        for (int i = 0; i < menuItems.Count; i++)
        {
            if (menuItems[i].text.gameObject == menuItem)
            {
                NotifySelected(menuItems[i].name);
                return;
            }
        }
    }

    public void OnMouseUpMenu(GameObject menuItem)
    {

    }
}
