/*
 * OK/Cancel prompt showing the shared static message. A caller subscribes to OnOK or OnCancel, and
 * each is invoked, if set, before the overlay closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayMenuOKCANCELPromptMessage : OverlayMenuBaseController
{
	public static string message = "MESSAGE";

	public static bool allowCloseOnBackButton = false;

	public delegate void BlankNotifier();


	public OverlayMenuOKCANCELPromptMessage.BlankNotifier OnOK;
	public OverlayMenuOKCANCELPromptMessage.BlankNotifier OnCancel;



	protected override void OnOpen()
	{
		Text message = transform.Find("OptionMenuTxt0").GetComponent<Text>();
		message.text = OverlayMenuOKCANCELPromptMessage.message;
	}

	public override void NotifyBackPressed()
	{
		// Back counts as cancel: OnCancel fires before the base back handling.
		if (OnCancel != null)
		{
			OnCancel();
		}
		base.NotifyBackPressed();
	}

	public override void NotifySelected(string name)
	{
		base.NotifySelected(name);

		switch (name)
		{
			case "ok":
				if (OnOK != null)
				{
					OnOK();
				}
				Close();
				break;
			case "cancel":
				if (OnCancel != null)
				{
					OnCancel();
				}
				Close();
				break;
		}
	}
}
