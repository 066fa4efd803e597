/*
 * Settings overlay for control options. On open it copies the current values from the opening
 * player and the save data into checkboxes. On selection it toggles the chosen value and updates
 * the pressed checkbox. The sensitivity entries set the shared target on
 * OverlaySettingsCheapSlider and open that slider overlay, which reads the target when it opens.
 * When this overlay sits on top of others, its own background is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayControlSettings : OverlayMenuBaseController {

    public Image controllerSpriteRenderer;

    public GameObject backgroundImage;

    protected override void OnOpen()
    {
        {
            var theItem = GetMenuItemByName("invert_p1_aim");
            if (theItem != null)
                theItem.SetCheckboxValue(playerWhoOpenedMe.invertedAiming);
        }
        {
            var theItem = GetMenuItemByName("manual_lockon");
            if (theItem != null)
                theItem.SetCheckboxValue(GameController.Instance.saveData.manualLockOn);
        }
        {
            var theItem = GetMenuItemByName("vibration");
            if (theItem != null)
                theItem.SetCheckboxValue(!GameController.Instance.saveData.vibrationDisabled);
        }
        {
            var theItem = GetMenuItemByName("show_mouse_overlay");
            if (theItem != null)
                theItem.SetCheckboxValue(GameController.Instance.saveData.showMouseOverlay);
        }
        {
            var theItem = GetMenuItemByName("mouse_as_stick");
            if (theItem != null)
                theItem.SetCheckboxValue(GameController.Instance.saveData.treatMouseAsStick);
        }
        if (controllerSpriteRenderer != null)
        {
            // Always shows the control scheme image for player index 0, whoever opened the
            // overlay.
            controllerSpriteRenderer.sprite = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeImage(0);
        }

        // More than one overlay open means this one is stacked over another, so its background is
        // turned off.
        if (overlayList.Count > 1)
        {
            backgroundImage.SetActive(false);
        }
    }

    public override void Update()
    {
        base.Update();
    }


    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);

        switch (name)
        {
            case "back":
                {
                    Close();
                }
                break;

            case "invert_p1_aim":
                {
                    // Toggles the opener's own setting; only player index 0 writes it to the save
                    // data, so other players' choices are not saved.
                    playerWhoOpenedMe.invertedAiming = !playerWhoOpenedMe.invertedAiming;
                    if (playerWhoOpenedMe.playerIndex == 0)
                    {
                        GameController.Instance.saveData.invertAim = playerWhoOpenedMe.invertedAiming;
                    }
                    // currentMenuItemIndex is the item just selected, so the checkbox updated is
                    // the one that was pressed.
                    menuItems[currentMenuItemIndex].SetCheckboxValue(playerWhoOpenedMe.invertedAiming);
                    break;
                }

            case "vibration":
                {
                    // The save flag and the player manager's global setting are kept in step, and
                    // the checkbox again shows the inverse.
                    GameController.Instance.saveData.vibrationDisabled = !GameController.Instance.saveData.vibrationDisabled;
                    PoolPanicPlayerManager.Instance.SetGlobalDisableVibration(GameController.Instance.saveData.vibrationDisabled);
                    menuItems[currentMenuItemIndex].SetCheckboxValue(!GameController.Instance.saveData.vibrationDisabled);
                    break;
                }

            case "manual_lockon":
                {
                    GameController.Instance.saveData.manualLockOn = !GameController.Instance.saveData.manualLockOn;
                    menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.manualLockOn);
                    break;
                }
            case "focus_sensitivity":
                {
                    // appliesTo is static and must be set before OpenMenu, because the slider
                    // reads it in its OnOpen to decide which value to load and save.
                    OverlaySettingsCheapSlider.appliesTo = OverlaySettingsCheapSlider.AppliesTo.Focus;
                    OpenMenu(OverlayTypes.AudioSettingsCheapSlider, playerWhoOpenedMe);
                    myInputs.CancelButtonDownPrevious = true;
                    break;
                }
            case "show_mouse_overlay":
                {
                    GameController.Instance.saveData.showMouseOverlay = !GameController.Instance.saveData.showMouseOverlay;
                    menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.showMouseOverlay);
                    break;
                }

            case "mouse_as_stick":
                {
                    GameController.Instance.saveData.treatMouseAsStick = !GameController.Instance.saveData.treatMouseAsStick;
                    menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.treatMouseAsStick);
                    break;
                }
            case "mouse_sensitivity":
                {
                    // Same pattern as focus sensitivity: the target is set before the slider
                    // overlay opens, and cancel is marked as already down.
                    OverlaySettingsCheapSlider.appliesTo = OverlaySettingsCheapSlider.AppliesTo.Mouse;
                    OpenMenu(OverlayTypes.AudioSettingsCheapSlider, playerWhoOpenedMe);
                    myInputs.CancelButtonDownPrevious = true;
                    break;
                }
        }

    }

}
