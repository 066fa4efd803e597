/*
 * Per-player panel in the multiplayer pause screen. Assigning the player wires that player to the
 * mini control-scheme loader and makes this the active menu. Start loads the player's small
 * control-scheme object and finds the parent pause menu, and Update reruns Start whenever the
 * player gains or loses an input device. Continue, the quit commands and back are passed on to the
 * parent pause menu, while the invert-aim toggle is handled here.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayMultiplayerPausePlayer : BlankMenuNavigator {

    PoolPanicPlayer _player;
    internal PoolPanicPlayer player
    {
        get
        {
            return _player;
        }
        set
        {
            // Setting the player also sets the opener and makes this the active menu, so
            // selections act for that player.
            _player = value;
            controlSchemeMiniLoader.player = value;
            playerWhoOpenedMe = value;
            SetAsActiveMenu();
        }
    }

    GameObject theLoadedResource;

    public override void Awake()
    {
        base.Awake();
    }

    public ControlSchemeMiniLoader controlSchemeMiniLoader;
    private OverlayMenuInNetGamePause parentMenu;

    /// <summary>
    /// True when the last Start saw no player, or a player without an input device; Update compares
    /// it with the current state to detect a change.
    /// </summary>
    bool wasBlank;

    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);
        switch (name)
        {
            case "continue":
                // parentMenu is found in Start; before that, or with no pause menu above this
                // panel, these commands do nothing.
                if (parentMenu != null)
                {
                    parentMenu.NotifySelected(name);
                }
                break;

            case "quit_to_lobby":
                if (parentMenu != null)
                {
                    parentMenu.NotifySelected(name);
                }
                break;

            case "quit_to_menu":
                if (parentMenu != null)
                {
                    parentMenu.NotifySelected(name);
                }
                
                break;

            case "invert_p1_aim":
                {
                    // Only the player's in-memory flag changes; this panel writes nothing to the
                    // save data.
                    player.invertedAiming = !player.invertedAiming;
                    menuItems[currentMenuItemIndex].SetCheckboxValue(player.invertedAiming);
                    break;
                }
        }
    }

    public override void NotifyBackPressed()
    {
        if (parentMenu != null)
        {
            parentMenu.NotifyBackPressed();
        }
    }
    public override void Update()
    {
        base.Update();
        if (player != null)
        {
            if (wasBlank && player.HasInputDevice() || wasBlank == false && !player.HasInputDevice())
            {
                Start();
            }
        }
    }

    public override void Start()
    {
        // Start can run again from Update, so the previously instantiated scheme object is
        // destroyed first to avoid duplicates.
        if (theLoadedResource != null)
        {
            Destroy(theLoadedResource);
        }

        if (player != null)
        {
            var schemePrefab = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeMiniGameObject(
               player == null ? 0 : player.playerIndex);
            if (schemePrefab != null)
            {
                // Instantiated as a child of this panel, keeping its local placement.
                theLoadedResource = Instantiate(schemePrefab, transform, false);
            }

            {
                var theItem = GetMenuItemByName("invert_p1_aim");
                if (theItem != null)
                    theItem.SetCheckboxValue(player.invertedAiming);
            }
            wasBlank = !player.HasInputDevice();
        }
        else
        {
            wasBlank = true;
        }

        parentMenu = GetComponentInParent<OverlayMenuInNetGamePause>();

    }


}
