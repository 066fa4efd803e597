/*
 * Pause overlay used inside a story level. OnOpen sets two checkboxes from save data; the
 * ball-count box shows the inverse of hideBallCountUI. It also shows player 0's control scheme
 * image, runs the base OnOpen and fills in the trophy, levels-left and pray-point counters.
 * NotifySelected handles resuming, leaving to the map, restarting, the two UI toggles, opening
 * settings and quitting to the main menu. The UI toggles write save data and reapply the story
 * canvas layout immediately.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class OverlayMenuInStoryLevelPause : OverlayMenuBaseController
{

	public Image controllerSpriteRenderer;

	public TextMeshProUGUI levelsLeftCountText;
	public TextMeshProUGUI trophyCountText;
	public TextMeshProUGUI prayPointCountText;

	protected override void OnOpen()
	{
		// Every lookup by name is null-checked, so a layout without that item is skipped instead
		// of throwing.
		OverlayMenuBaseController.OverlayMenuItems advanced = this.GetMenuItemByName("advanced_storymode_ui");
		if (advanced != null)
		{
			advanced.SetCheckboxValue(GameController.Instance.saveData.alwaysShowTrophyUI);
		}

		OverlayMenuBaseController.OverlayMenuItems ballCounts = this.GetMenuItemByName("show_ballcount_ui");
		if (ballCounts != null)
		{
			ballCounts.SetCheckboxValue(!GameController.Instance.saveData.hideBallCountUI);
		}
		if (controllerSpriteRenderer != null)
		{
			controllerSpriteRenderer.sprite = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeImage(0);
		}

        base.OnOpen();

		if (GameController.Instance != null && GameController.Instance.saveData != null)
		{
			// The three counters are filled only when trophyCountText is assigned and the game
			// controller and its save data exist.
			if (trophyCountText != null)
			{
				trophyCountText.text = GameController.Instance.saveData.GetGoldCount().ToString();
                levelsLeftCountText.text = GameController.Instance.GetLevelsLeftInGame().ToString();
                prayPointCountText.text = GameController.Instance.GetPrayPointsToSpend().ToString();
            }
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
			case "continue":
				Close();
				return;

			case "back_to_map":
				// Ends the level through the active mode with false when a level controller
				// exists; otherwise it loads the game world directly with 0.5f.
				if (LevelController.instance != null)
				{
					LevelController.instance.Mode.EndLevel(false);
				}
				else
				{
					GameController.LoadGameWorld(0.5f);
				}
				Close();
				return;

			case "restart":
				// Without a story instance nothing happens and the pause overlay stays open.
				if (StoryMode.StoryInstance != null)
				{
					StoryMode.StoryInstance.Restart();
					Close();
				}
				return;

			case "advanced_storymode_ui":
				GameController.Instance.saveData.alwaysShowTrophyUI = !GameController.Instance.saveData.alwaysShowTrophyUI;
                // The first argument is true only when neither the previous nor the current scene
                // is the Tavern, the last played area and level are not both 0, and
                // alwaysShowTrophyUI is set. The second argument says whether the ball count is
                // shown. Both toggles pass the same pair, so the canvas stays in step with save
                // data.
                StoryModeCanvasController.instance.SetMinimalUI (GameController.Instance.PreviousScene != GameController.SceneTypes.Tavern && GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern && !(GameController.Instance.LastPlayedArea == 0 && GameController.Instance.LastPlayedLevel == 0) && GameController.Instance.saveData.alwaysShowTrophyUI, !GameController.Instance.saveData.hideBallCountUI);
                menuItems[currentMenuItemIndex].SetCheckboxValue(GameController.Instance.saveData.alwaysShowTrophyUI);
				break;

			case "show_ballcount_ui":
				GameController.Instance.saveData.hideBallCountUI = !GameController.Instance.saveData.hideBallCountUI;
                StoryModeCanvasController.instance.SetMinimalUI(GameController.Instance.PreviousScene != GameController.SceneTypes.Tavern && GameController.Instance.CurrentScene != GameController.SceneTypes.Tavern && !(GameController.Instance.LastPlayedArea == 0 && GameController.Instance.LastPlayedLevel == 0) && GameController.Instance.saveData.alwaysShowTrophyUI, !GameController.Instance.saveData.hideBallCountUI);
                menuItems[currentMenuItemIndex].SetCheckboxValue(!GameController.Instance.saveData.hideBallCountUI);
				break;

			case "settings":
				// Opens the settings overlay on top of this one without closing it, passing along
				// the same player.
				OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.InStorySettings, playerWhoOpenedMe);
				break;

			case "quit_to_menu":
				GameController.LoadMainMenu();
				Close();
				break;
		}
	}
}
