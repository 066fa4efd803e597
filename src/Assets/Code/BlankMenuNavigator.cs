/*
 * Drives a vertical list of text menu items from both the opening player's inputs and the mouse.
 * Awake attaches pointer triggers to each item's text object, and SetAsActiveMenu highlights the
 * current item. Each frame, Update polls the input controller to move the highlight with
 * wrap-around and to report selections and back presses. Both the input path and pointer presses
 * end in NotifySelected with the item's name, which subclasses override along with
 * NotifyBackPressed. currentMenuItemIndex tracks which item carries highlightColour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BlankMenuNavigator : MonoBehaviour
{
    /// <summary>
    /// Each item is matched by its name when selected and by its text's GameObject for pointer
    /// events. The list must be filled before Awake, because the triggers are attached there.
    /// </summary>
    public List<OverlayMenuBaseController.OverlayMenuItems> menuItems;

    /// <summary>
    /// Index of the highlighted item; it starts at 0 and wraps in both directions.
    /// </summary>
    protected int currentMenuItemIndex;
    public Color unhighlightColour = Color.magenta;
    public Color highlightColour = Color.green;
    public Color selectColour = Color.blue;
    Canvas canvas;
    public PoolPanicPlayer playerWhoOpenedMe;
    OverlayMenuBaseController.OverlayInputController myInputs;
    static int SortingOrder = 2;
    /// <summary>
    /// Set on activation and cleared by Update once the left mouse button is no longer held. While
    /// it is set, OnMouseDownMenu ignores presses, so a press already down when the menu became
    /// active cannot select an item.
    /// </summary>
    bool waitForMouseEvents;
    bool isActive = true;

    /// <summary>
    /// Linear scan that returns the first item whose name matches, or null when none does.
    /// </summary>
    protected OverlayMenuBaseController.OverlayMenuItems GetMenuItemByName(string _name)
    {
        for (int i = 0; i < menuItems.Count; i++)
        {
            if (menuItems[i].name == _name)
            {
                return menuItems[i];
            }
        }
        return null;
    }

    public virtual void Awake()
    {
        currentMenuItemIndex = 0;
        myInputs = new OverlayMenuBaseController.OverlayInputController();
        canvas = GetComponent<Canvas>();
        AddMouseEvents();
    }

    public void SetAsActiveMenu()
    {
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);

        waitForMouseEvents = true;

        if (menuItems.Count > 0)
            menuItems[currentMenuItemIndex].text.color = highlightColour;

        myInputs.ResetButtons();
    }

    /// <summary>
    /// Because currentObject is declared inside the loop, each lambda captures its own item, so
    /// each trigger reports its own text object rather than the last one in the list. Pointer up
    /// goes to an empty handler.
    /// </summary>
    void AddMouseEvents()
    {
        for (int i = 0; i < menuItems.Count; i++)
        {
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

    protected virtual void OnOpen()
    {
    }


    // Use this for initialization
    public virtual void Start()
    {
        // Takes one input reading before the first Update runs.
        myInputs.Update(playerWhoOpenedMe);
    }

    public virtual void NotifySelected(string name)
    {

    }

    public virtual void NotifyBackPressed()
    {
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if (isActive == false)
            return;

        if (waitForMouseEvents)
        {
            waitForMouseEvents = Input.GetMouseButton(0);
        }

        myInputs.Update(playerWhoOpenedMe);

        // Down, up and cancel act only on the frame a button goes from released to pressed, so
        // holding one acts once. Apply has no previous-state check and calls NotifySelected on
        // every frame it reads as down.
        if (myInputs.DownButtonDown && !myInputs.DownButtonDownPrevious)
        {
            NextMenuItem();
        }

        if (myInputs.UpButtonDown && !myInputs.UpButtonDownPrevious)
        {
            PreviousMenuItem();
        }

        if (myInputs.ApplyButtonDown && menuItems.Count > 0 && currentMenuItemIndex < menuItems.Count)
        {
            NotifySelected(menuItems[currentMenuItemIndex].name);
        }

        if (myInputs.CancelButtonDown && !myInputs.CancelButtonDownPrevious)
        {
            NotifyBackPressed();
        }
    }

    /// <summary>
    /// Example with three items: index 2 becomes 3, which reaches Count and wraps to 0, and the old
    /// item is set to unhighlightColour first. With an empty list it only logs.
    /// </summary>
    void NextMenuItem()
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = unhighlightColour;

            currentMenuItemIndex += 1;

            if (currentMenuItemIndex >= menuItems.Count)
                currentMenuItemIndex = 0;

            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = highlightColour;
        }

        Debug.Log("NextMenuItem " + currentMenuItemIndex);
    }

    /// <summary>
    /// Index 0 drops to -1 and wraps to Count - 1, the last item.
    /// </summary>
    void PreviousMenuItem()
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = unhighlightColour;

            currentMenuItemIndex -= 1;
            if (currentMenuItemIndex < 0)
                currentMenuItemIndex = menuItems.Count - 1;

            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = highlightColour;
        }
    }

    /// <summary>
    /// Moves the highlight to the item whose text object is itemGameObject. If none matches, the
    /// index is unchanged and the same item is highlighted again.
    /// </summary>
    internal void SelectMenuItem(GameObject itemGameObject)
    {
        if (menuItems.Count > 0)
        {
            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = unhighlightColour;

            for (int i = 0; i < menuItems.Count; i++)
            {
                GameObject currentObject = menuItems[i].text.gameObject;
                if (currentObject == itemGameObject)
                {
                    currentMenuItemIndex = i;
                    break;
                }
            }

            if (currentMenuItemIndex < 0)
                currentMenuItemIndex = menuItems.Count - 1;

            if (currentMenuItemIndex < menuItems.Count)
                menuItems[currentMenuItemIndex].text.color = highlightColour;
        }
    }

    /// <summary>
    /// Hover moves the highlight only when no opener is set or the opener uses keyboard and mouse;
    /// it also switches to the hand cursor.
    /// </summary>
    public void OnMouseEnterMenu(GameObject menuItem)
    {
        if (isActive == false)
            return;

        if (playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE)
            return;

        SelectMenuItem(menuItem);
        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.hand);
    }

    /// <summary>
    /// Restores the regular cursor under the same control-type rule; unlike enter and down, it does
    /// not check isActive.
    /// </summary>
    public void OnMouseExitMenu(GameObject menuItem)
    {
        if (playerWhoOpenedMe != null && playerWhoOpenedMe.Input.GetControlType() != ControlTypes.KEYBOARDMOUSE)
            return;

        PoolPanicPlayerManager.Instance.SetCursor(PoolPanicPlayerManager.PPCursors.regular);
    }

    /// <summary>
    /// Selects by matching the pressed object rather than by the highlighted index, and ignores
    /// presses while waitForMouseEvents is set.
    /// </summary>
    public void OnMouseDownMenu(GameObject menuItem)
    {
        if (isActive == false)
            return;

        if (waitForMouseEvents)
            return;

        for (int i = 0; i < menuItems.Count; i++)
        {
            GameObject currentObject = menuItems[i].text.gameObject;
            if (currentObject == menuItem)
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
