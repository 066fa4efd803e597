/*
 * Pause overlay used in endless mode, with items to continue, return to the tower, open story
 * settings, toggle freezing the background and quit to the main menu. Actions are routed by item
 * name through NotifySelected, and the item list is adjusted on open.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayMenuInEndlessStorySettings : OverlayMenuBaseController
{
    protected override void OnOpen()
    {
        // When the previous mode was not Story, the back_to_tower entry at index 1 is hidden and
        // removed, so later entries shift down one index; once it is gone, the name check at index
        // 1 stops this from repeating on later activations.
        if ( GameController.Instance.PreviousGameMode != GameController.GameModes.Story &&  menuItems[1].name == "back_to_tower" )
        {
            menuItems[1].text.enabled = false;
            menuItems.RemoveAt(1);
        }

        // Syncs the checkbox with the saved setting before base.OnOpen, so the state is correct
        // when the item is shown.
        OverlayMenuItems freeze = GetMenuItemByName("freeze_bg");
        if (freeze != null)
        {
            freeze.SetCheckboxValue(GameController.Instance.saveData.freezePanicModeBG);
        }

        base.OnOpen();
    }

    public override void Update ()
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
            case "back_to_tower":
                // Inside a level the level mode ends it; otherwise the game world is loaded
                // directly.
                if (LevelController.instance != null)
                {
                    LevelController.instance.Mode.EndLevel(false);
                }
                else
                {
                    GameController.LoadGameWorld(0.5f);
                }
                Close();
                break;
            case "settings":
                // Opens settings on top for the same player; this overlay stays in the stack,
                // minimised, and regains focus when settings closes.
                OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, playerWhoOpenedMe);
                break;
            case "freeze_bg":
                // Toggles the saved flag, then sets animator speed to 0 when frozen or 1 when not,
                // for every Animator under the main camera, refreshes the minimal UI and updates
                // the highlighted item's checkbox.
                GameController.Instance.saveData.freezePanicModeBG = !GameController.Instance.saveData.freezePanicModeBG;
                UnityEngine.Animator[] anims = Camera.main.GetComponentsInChildren<Animator>();
                if (anims != null)
                {
                    for (int i = 0; i < anims.Length; i++) { anims[i].speed = GameController.Instance.saveData.freezePanicModeBG ? 0 : 1; }
                }
                StoryModeCanvasController.instance.SetMinimalUI(GameController.Instance.saveData.IsLevelComplete(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel) || GameController.Instance.saveData.alwaysShowTrophyUI, !GameController.Instance.saveData.hideBallCountUI);
                menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.freezePanicModeBG);

                break;
            case "quit_to_menu":
                // The endless-mode instance is closed only when a LevelMode instance exists.
                if (LevelMode.instance != null)
                {
                    EndlessMode.EndlessMode.EndlessInstance.Close();
                }
                GameController.LoadMainMenu(false);
                Close();
                break;
        }
    }
    public OverlayMenuInEndlessStorySettings() { }
}
