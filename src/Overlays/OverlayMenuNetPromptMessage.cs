/*
 * One-button prompt showing the static message in its "OptionMenuTxt0" child. Back closes it only
 * when allowCloseOnBackButton is set. "ok" closes it, and a pending levelLoad then shows a loading
 * message and loads that scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuNetPromptMessage : OverlayMenuBaseController
{
    public static string message = "MESSAGE";
    public static string levelLoad = string.Empty;
	public static bool allowCloseOnBackButton = false;

	protected override void OnOpen()
    {
		Text message = transform.Find("OptionMenuTxt0").GetComponent<Text>();
        message.text = OverlayMenuNetPromptMessage.message;
    }

    public override void NotifyBackPressed()
    {
        if (allowCloseOnBackButton == true)
        {
            base.NotifyBackPressed();
		}
    }

    public override void NotifySelected(string name)
    {
        base.NotifySelected(name);

        switch (name)
        {
            case "ok":
                Close();
                if (levelLoad.Length > 0)
                {
					// The info overlay reads its static message in OnOpen, so the loading text
					// must be set before OpenMenu.
					OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_LOADING, true);
					OpenMenu(OverlayMenuBaseController.OverlayTypes.NetInfoMessage, Rugs.PoolPanicGame.Instance.playerManager.GetPlayer(0));
                    SceneManager.LoadScene(levelLoad);
                    // Cleared after use so a later prompt does not load the same scene again.
                    levelLoad = string.Empty;
                }
                break;
        }
    }
}
