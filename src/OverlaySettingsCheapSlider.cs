/*
 * Step slider overlay shared by the music, SFX, mouse and focus settings, chosen by the static
 * appliesTo that is set before opening. Saved values from 0 to 1 map to whole steps from 0 to 8.
 * Item 0 is not a step, and the items from item 1 onward run down from the top step. Choosing a
 * step writes step/8 back to the save data and closes the overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class OverlaySettingsCheapSlider : OverlayMenuBaseController
{
    public enum AppliesTo
    {
        Music,
        SFX,
        Mouse,
        Focus
    }


    public static AppliesTo appliesTo;

    public Image controllerSpriteRenderer;

    public GameObject backgroundImage;

    private int value;

    protected override void OnOpen()
    {
        value = 8;
        switch (appliesTo)
        {
            case AppliesTo.Music:
                // The stored 0–1 value becomes a step by multiplying by 8 and rounding: 0.53 gives
                // 4.24, which rounds to 4.
                value = Mathf.RoundToInt(GameController.Instance.saveData.musicVolume * 8);
                break;
            case AppliesTo.SFX:
                value = Mathf.RoundToInt(GameController.Instance.saveData.sfxVolume * 8);
                break;
            case AppliesTo.Mouse:
                {
                    value = Mathf.RoundToInt(GameController.Instance.saveData.mouseSensitivity * 8);

                    var c = 4;
                    for (var i = 1; i < menuItems.Count; i++)
                    {
                        // Relabels the step items for sensitivities: item 1 shows 4, item 2 shows
                        // 3, and so on, counting down by one.
                        menuItems[i].text.text = "                " + c;
                        c -= 1;
                    }
                }
                break;
            case AppliesTo.Focus:
                {
                    value = Mathf.RoundToInt(GameController.Instance.saveData.focusSensitivity * 8);
                    var c = 4;
                    for (var i = 1; i < menuItems.Count; i++)
                    {
                        menuItems[i].text.text = "                " + c;
                        c -= 1;
                    }
                }
                break;
        }


        // This also writes step/8 back, so opening snaps the saved setting to its step; 0.53 would
        // be saved as 0.5.
        SetCheckBoxToIndex(value);

        if (overlayList.Count > 1 && backgroundImage != null)
        {
            backgroundImage.SetActive(false);
        }
        
    }

    public override void Update()
    {
        base.Update();
    }

    public override void NotifyHighlighted()
    {
        if (currentMenuItemIndex > 0)
        {
            // Item 1 gives 8/8 = 1.0 and item 9 gives 0; the preview value is set before the base
            // call.
            int pressed = 9 - currentMenuItemIndex;
            highlightVolume = ((float)pressed / 8.0f);
        }

        base.NotifyHighlighted();


        audioSource.outputAudioMixerGroup = null;
    }

    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);

        // Step names start with 'v' and only the one character after it is read, so "v5" selects
        // step 5; every choice then goes back.
        if (name[0] == 'v')
        {
            int result = 8;
            int.TryParse(name.Substring(1, 1), out result);
            SetCheckBoxToIndex(result);
            NotifyBackPressed();
        }
        else
        {
            NotifyBackPressed();
        }

    }

    void SetCheckBoxToIndex(int volume)
    {
        // Step 8 maps to index 0, which is item 1; step 6 maps to index 2, which is item 3. Every
        // item after item 0 is cleared except that one.
        var trueIndex = 8 - volume;
        for (int i = 0; i < menuItems.Count - 1; i++)
        {
            menuItems[i + 1].SetCheckboxValue(i == trueIndex);
        }

        var floatVolume = volume / 8.0f;
        Debug.Log("volume index is " + volume + " _ floatVolume is " + floatVolume);
        switch (appliesTo)
        {
            case AppliesTo.Music:
                GameController.Instance.saveData.musicVolume = floatVolume;
                break;
            case AppliesTo.SFX:
                GameController.Instance.saveData.sfxVolume = floatVolume;
                break;
            case AppliesTo.Focus:
                GameController.Instance.saveData.focusSensitivity = (floatVolume);
                break;
            case AppliesTo.Mouse:
                GameController.Instance.saveData.mouseSensitivity = (floatVolume);
                break;
        }
    }

}
