/*
 * Pause overlay for the map, with items to continue, toggle two saved UI visibility settings, open
 * story settings and quit to the main menu. On open, the checkboxes are synced from save data and
 * player 0's control-scheme image is shown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuInMapPause : OverlayMenuBaseController
{
    public Image controllerSpriteRenderer;

    protected override void OnOpen()
    {
        // The ball-count checkbox shows the inverse of hideBallCountUI, so checked means visible.
        OverlayMenuItems advUI = GetMenuItemByName("advanced_storymode_ui");
        if (advUI != null)
        {
            advUI.SetCheckboxValue(GameController.Instance.saveData.alwaysShowTrophyUI);
        }

        advUI = GetMenuItemByName("show_ballcount_ui");
        if (advUI != null)
        {
            advUI.SetCheckboxValue(!GameController.Instance.saveData.hideBallCountUI);
        }

        if (controllerSpriteRenderer != null)
        {
            controllerSpriteRenderer.sprite = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeImage(0);
        }
        base.OnOpen();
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
            case "continue":
                Close();
                break;
            // After each toggle, SetMinimalUI is called again with its first argument true when
            // the last level is complete or the trophy UI is always shown, and its second true
            // when ball counts are visible.
            case "advanced_storymode_ui":

                GameController.Instance.saveData.alwaysShowTrophyUI = !GameController.Instance.saveData.alwaysShowTrophyUI;
                StoryModeCanvasController.instance.SetMinimalUI(GameController.Instance.saveData.IsLevelComplete(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel) || GameController.Instance.saveData.alwaysShowTrophyUI, !GameController.Instance.saveData.hideBallCountUI);
                menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.alwaysShowTrophyUI);

                break;
            case "show_ballcount_ui":

                GameController.Instance.saveData.hideBallCountUI = !GameController.Instance.saveData.hideBallCountUI;
                StoryModeCanvasController.instance.SetMinimalUI(GameController.Instance.saveData.IsLevelComplete(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel) || GameController.Instance.saveData.alwaysShowTrophyUI, !GameController.Instance.saveData.hideBallCountUI);
                menuItems[currentMenuItemIndex].SetCheckboxValue(!GameController.Instance.saveData.hideBallCountUI);

                break;
            case "settings":
                // Settings opens on top for the same player and returns focus to this overlay when
                // it closes.
                OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, playerWhoOpenedMe);
                break;
            case "quit_to_menu":
                GameController.LoadMainMenu(false);
                Close();
                break;
        }
    }
}
