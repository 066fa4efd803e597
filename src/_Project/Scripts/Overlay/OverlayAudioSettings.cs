/*
 * Audio options overlay built on OverlayMenuBaseController. It mirrors the music mute state in a
 * checkbox and opens a shared slider overlay for music or sound-effect volume.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayAudioSettings : OverlayMenuBaseController
{
    public Image controllerSpriteRenderer;

    public GameObject backgroundImage;

    protected override void OnOpen()
    {
        OverlayMenuItems mute_music_menuItem = GetMenuItemByName("mute_music");
        if (mute_music_menuItem != null)
        {
            mute_music_menuItem.SetCheckboxValue(MusicController.Instance.mute);
        }

        // With more than one overlay in the list, the background is hidden when this overlay opens
        // on top of another.
        if (overlayList.Count > 1)
        {
            if (backgroundImage != null)
            {
                backgroundImage.SetActive(false);
            }
        }
    }

    public override void NotifyBackPressed()
    {
        // Back is ignored unless this overlay is current, so a back press reaches only the
        // foremost overlay.
        if(!isCurrentOverlay)
        {
            return;
        }
        base.NotifyBackPressed();
    }

    // Update is called once per frame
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
            case "mute_music":
                MusicController.ToggleMute();
                // Refreshes the checkbox of the selected item, which is the mute entry that was
                // just chosen.
                menuItems[currentMenuItemIndex].SetCheckboxValue(MusicController.Instance.mute);
                break;
            case "music_volume":
                // The static appliesTo is set before OpenMenu, telling the shared slider overlay
                // which volume it changes. CancelButtonDownPrevious is then set on this overlay's
                // inputs.
                OverlaySettingsCheapSlider.appliesTo = OverlaySettingsCheapSlider.AppliesTo.Music;
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.AudioSettingsCheapSlider, playerWhoOpenedMe, false);
                myInputs.CancelButtonDownPrevious = true;
                break;
            case "sfx_volume":
                OverlaySettingsCheapSlider.appliesTo = OverlaySettingsCheapSlider.AppliesTo.SFX;
                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.AudioSettingsCheapSlider, playerWhoOpenedMe, false);
                myInputs.CancelButtonDownPrevious = true;
                break;
        }
    }
}
