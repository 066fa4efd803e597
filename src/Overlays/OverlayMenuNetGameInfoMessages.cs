/*
 * Shows the static message in the "OptionMenuTxt0" child with input disabled; callers set message
 * before opening. Back is ignored, and Close loads the levelLoad scene, if one is set, and clears
 * it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OverlayMenuNetGameInfoMessage : OverlayMenuBaseController
{
    public static string message = "INFORMATION MESSAGE";
    public static string levelLoad = string.Empty;

    protected override void OnOpen()
    {
		Text message = transform.Find("OptionMenuTxt0").GetComponent<Text>();
        message.text = OverlayMenuNetGameInfoMessage.message;

		overlayIsInteractive = false;
    }

    /// <summary>
    /// Left empty so the back button cannot dismiss the message.
    /// </summary>
    public override void NotifyBackPressed()
    {
	}

    public override void Close(bool calledFromBatchClose = false)
    {
        base.Close(calledFromBatchClose);
        if (levelLoad.Length > 0)
        {
            SceneManager.LoadScene(levelLoad);
            levelLoad = string.Empty;
        }
    }
}
