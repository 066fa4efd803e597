/*
 * Graphics overlay with a windowed toggle and a resolution dropdown. The dropdown is filled once
 * from the screen's resolutions, and its change handler applies the chosen one. The windowed
 * toggle either leaves full screen or runs a coroutine that returns to full screen and then
 * reapplies the dropdown choice. While the dropdown's child count says its list is open, Update
 * and NotifySelected skip normal menu navigation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OverlayGraphicsSettings : OverlayMenuBaseController
{
    public Image controllerSpriteRenderer;
    public GameObject backgroundImage;
    public Dropdown resolutionDropDown;
    bool addedResolutionListeners = false;
    private List<Resolution> availableResolutions;

    protected override void OnOpen()
    {
        {
            var theItem = GetMenuItemByName("windowed");
            if (theItem != null)
                theItem.SetCheckboxValue(!Screen.fullScreen);
        }

        if (overlayList.Count > 1)
        {
            backgroundImage.SetActive(false);
        }

        // Options and the listener are added only on the first open; OnDestroy undoes both and
        // clears the flag.
        if (addedResolutionListeners == false)
        {
            addedResolutionListeners = true;
            resolutionDropDown.ClearOptions();
            availableResolutions = new List<Resolution>();
            //remove too small resoltions (them may confuse people)
            List<string> options = new List<string>();
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                var res = Screen.resolutions[i];
                // Both sides must exceed the limit: 800×600 is kept, while 640×480 and 1024×480
                // are dropped.
                if (res.width > 640 && res.height > 480)
                {
                    availableResolutions.Add(res);
                    // availableResolutions and the options are filled in the same order, so a
                    // dropdown index maps straight to a list entry.
                    options.Add(res.ToString());
                }
            }


            resolutionDropDown.AddOptions(options);
            resolutionDropDown.onValueChanged.AddListener((int i) =>
            {
                DropdownValueChanged(resolutionDropDown);
            });
        }
        // IndexOf yields −1 when the current resolution is not in the filtered list.
        resolutionDropDown.value = availableResolutions.IndexOf(Screen.currentResolution);
    }

    void OnDestroy()
    {
        if (addedResolutionListeners)
        {
            resolutionDropDown.ClearOptions();
            resolutionDropDown.onValueChanged.RemoveAllListeners();
        }
        addedResolutionListeners = false;
    }

    void DropdownValueChanged(Dropdown change, bool force = false)
    {
        // && binds before ||, so this reads (full screen and timeSinceOpened over 0.25) or force;
        // a change made before that time passes is ignored unless forced.
        if (Screen.fullScreen && timeSinceOpened > 0.25f || force)
        {
            Resolution res = availableResolutions[change.value];
            Screen.SetResolution(res.width, res.height, true, res.refreshRate);
        }
    }

    IEnumerator SwapToFullScreenAndChangeResolution()
    {

        // Waits until full screen has taken effect, plus one more frame, before forcing the
        // selected resolution, since the handler otherwise applies it only in full screen.
        Screen.fullScreen = true;
        yield return null;

        while (Screen.fullScreen == false)
        {
            yield return null;
        }

        yield return null;
        DropdownValueChanged(resolutionDropDown, true);
    }

    public override void Update()
    {
        // Fewer than four children is treated as the dropdown list being closed; only then is the
        // UI selection cleared and base navigation run.
        if (resolutionDropDown.transform.childCount < 4)
        {
            EventSystem.current.SetSelectedGameObject(null);
            base.Update();
        }
    }


    public override void NotifySelected(string name)
    {
        if (resolutionDropDown.transform.childCount > 3)
        {
            return;
        }

        base.NotifySelected(name);

        switch (name)
        {
            case "back":
                {
                    // Back closes only once more than a second has passed since player one's
                    // controls were swapped.
                    if (PoolPanicPlayerManager.Instance.timeSinceP1ControlSwap > 1.0f)
                    {
                        Close();
                    }
                }
                break;

            case "resolution":
                {
                    resolutionDropDown.Show();
                    resolutionDropDown.Select();
                    break;
                }

            case "windowed":
                {
                    // Holds the current full-screen state; the checkbox is set to it because
                    // toggling makes that state the new windowed value.
                    var windowedNow = Screen.fullScreen;
                    menuItems[currentMenuItemIndex].SetCheckboxValue(windowedNow);
                    if (windowedNow == false)
                    {
                        StartCoroutine(SwapToFullScreenAndChangeResolution());
                    }
                    else
                    {
                        Screen.fullScreen = false;
                    }
                    break;
                }

        }

    }

}
