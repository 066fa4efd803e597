/*
 * A base behaviour that turns each frame's menu input from up to four players into
 * MenuSelectionType events. Update calls UpdateMenus, which polls each existing player and calls
 * the virtual NotifyMenuSelectionChanged once for each pressed input. The base body of that method
 * is empty, so nothing happens unless a derived class overrides it. A derived class can set
 * disableMenuInput to pause polling.
 */
using UnityEngine;
using Rugs;


public class MenuOptionsController : MonoBehaviour
{

    protected bool disableMenuInput = false;
    // Use this for initialization
    public void Start()
    {

    }

    void UpdateMenus()
    {
        if (disableMenuInput == true)
            return;

        // Player indices 0 to 3 are checked and null slots are skipped; only index 0 is flagged as
        // primary.
        for (int playerIndex = 0; playerIndex < 4; playerIndex++)
        {
            PoolPanicPlayer player = PoolPanicPlayerManager.Instance.GetPlayer(playerIndex);
            if (player != null)
            {
                bool isPrimary = (playerIndex == 0);
                // Each input is tested on its own, so one frame can raise several events, for
                // example OK and Up together, in the order OK, Cancel, Up, Down, Right, Left.
                if (player.Input.GetOKButton(false))
                {
                    NotifyMenuSelectionChanged(MenuSelectionType.kOK, playerIndex, isPrimary);
                }

                if (player.Input.GetCancelButton(false))
                {
                    NotifyMenuSelectionChanged(MenuSelectionType.kCancel, playerIndex, isPrimary);
                }

                if (player.Input.GetMenuUp())
                {
                    
                    NotifyMenuSelectionChanged(MenuSelectionType.kUp, playerIndex, isPrimary);
                }
           
                if (player.Input.GetMenuDown())
                {
                 
                    NotifyMenuSelectionChanged(MenuSelectionType.kDown, playerIndex, isPrimary);
                }

                if (player.Input.GetMenuRight())
                {
                    NotifyMenuSelectionChanged(MenuSelectionType.kRight, playerIndex, isPrimary);
                }
                if (player.Input.GetMenuLeft())
                {
                    NotifyMenuSelectionChanged(MenuSelectionType.kLeft, playerIndex, isPrimary);
                }
            }

        }
    }

    public enum MenuSelectionType
    {
        kLeft,
        kRight,
        kUp,
        kDown,
        kOK,
        kCancel,
        /// <summary>
        /// UpdateMenus never raises kInvite.
        /// </summary>
        kInvite
    };

    protected virtual void NotifyMenuSelectionChanged(MenuSelectionType t, int playerIndex, bool primary)
    {

    }


    // Update is called once per frame
    public void Update()
    {
        UpdateMenus();
    }
}
