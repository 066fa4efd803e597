/*
 * Settings hub for story mode. OnOpen sets three checkboxes: the opening player's inverted aim,
 * music mute, and vibration, which is shown as the inverse of vibrationDisabled. It also shows
 * player 0's control scheme image. It hides its own background when more than one overlay is
 * listed, so a menu beneath it stays visible. NotifySelected either opens a sub-menu for the same
 * player or flips one setting and redraws that checkbox.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayMenuInStorySettings : OverlayMenuBaseController
{
    public Image controllerSpriteRenderer;
    public GameObject backgroundImage;

    protected override void OnOpen()
    {
		OverlayMenuBaseController.OverlayMenuItems invert = this.GetMenuItemByName("invert_p1_aim");
		if (invert != null)
		{
			// Inverted aiming is read from the player object that opened the menu, not from save
			// data.
			invert.SetCheckboxValue(playerWhoOpenedMe.invertedAiming);
		}

		OverlayMenuBaseController.OverlayMenuItems mute = this.GetMenuItemByName("mute_music");
		if (mute != null)
		{
			mute.SetCheckboxValue(MusicController.Instance.mute);
		}

		OverlayMenuBaseController.OverlayMenuItems vibration = this.GetMenuItemByName("vibration");
		if (vibration != null)
		{
			vibration.SetCheckboxValue(!GameController.Instance.saveData.vibrationDisabled);
		}
		if (controllerSpriteRenderer != null)
        {
            controllerSpriteRenderer.sprite = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeImage(0);
        }

        // A count above one means this overlay was stacked over another one, such as the story
        // pause menu.
        if (OverlayMenuBaseController.overlayList.Count > 1)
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
                Close();
                break;

            case "control":
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.ControlSettings, playerWhoOpenedMe);
                break;

            case "graphics":
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.GraphicsSettings, playerWhoOpenedMe);
                break;

            case "audio":
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.AudioSettings, playerWhoOpenedMe);
                break;

            case "invert_p1_aim":
                playerWhoOpenedMe.invertedAiming = !playerWhoOpenedMe.invertedAiming;
				menuItems[currentMenuItemIndex].SetCheckboxValue(playerWhoOpenedMe.invertedAiming);
			break;
			case "vibration":
				// Writes the save flag first, then pushes it to the player manager so rumble is
				// switched for all players, then shows the checkbox as "enabled".
				GameController.Instance.saveData.vibrationDisabled = !GameController.Instance.saveData.vibrationDisabled;
				PoolPanicPlayerManager.Instance.SetGlobalDisableVibration(GameController.Instance.saveData.vibrationDisabled);

				menuItems[currentMenuItemIndex].SetCheckboxValue(!GameController.Instance.saveData.vibrationDisabled);
				break;
            case "mute_music":
                // Toggles through MusicController and then reads the mute state back for the
                // checkbox, rather than flipping a local copy.
                MusicController.ToggleMute();
                menuItems[currentMenuItemIndex].SetCheckboxValue(MusicController.Instance.mute);
			break;

            case "language":
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.LanguageSettings, playerWhoOpenedMe);
                break;
        }
    }
}
