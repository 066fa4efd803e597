/*
 * Retry overlay for the tavern. It forces the time scale to 1 on every frame and sets the
 * advanced_storymode_ui checkbox from save data. "retry" reloads the active scene by name, and
 * "quit" ends the level with false.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class OverlayTavernRetry : OverlayMenuBaseController
{

	protected override void OnOpen()
	{
		OverlayMenuBaseController.OverlayMenuItems advanced = this.GetMenuItemByName("advanced_storymode_ui");
		if (advanced != null)
		{
			advanced.SetCheckboxValue(GameController.Instance.saveData.alwaysShowTrophyUI);
		}
	}

	public override void Update()
	{
		// Set on every frame rather than once, so time runs normally while this overlay is up.
		Time.timeScale = 1.0f;
		base.Update();
	}

	public override void NotifySelected(string name)
	{
		base.NotifySelected(name);

		switch (name)
		{
			case "retry":
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
				Close();
				return;

			case "quit":
				LevelMode.instance.EndLevel(false);
				Close();
				return;
		}
	}
}
