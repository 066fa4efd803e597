/*
 * Story start menu. "continue" starts the main-menu transition, "quit_to_menu" and back cancel it,
 * and "new" asks for confirmation through the OK/Cancel prompt. The OnOK subscription is kept in
 * OKCancelPrompt and removed in StartNewGame or on the next OnOpen, so the handler does not stay
 * attached to an old prompt.
 */
using UnityEngine;

public class OverlayMenuStartStoryMode : OverlayMenuBaseController
{
	OverlayMenuOKCANCELPromptMessage OKCancelPrompt;

	void Start()
	{

	}

	void Update()
	{
		base.Update();
	}

	protected override void OnOpen()
	{
		base.OnOpen();
		if (OKCancelPrompt != null)
		{
			OKCancelPrompt.OnOK -= StartNewGame;
			OKCancelPrompt = null;
		}

		// Restores normal time scale whenever this menu opens.
		Time.timeScale = 1.0f;
	}

	public override void NotifySelected(string name)
	{
		base.NotifySelected(name);

		switch (name)
		{
			case "continue":
				MainMenuController.Instance.StartTransition();
				Close();
				break;

			case "new":
				OverlayMenuOKCANCELPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.StoryNewGame_STARTINGNEWGAMEOVERWRITEPROGRESS, false);
				// The prompt reads its static message when opened, so the text is set just before
				// this call.
				OKCancelPrompt = (OverlayMenuOKCANCELPromptMessage)OverlayMenuBaseController.OpenMenu(OverlayTypes.OKCancelPromt, playerWhoOpenedMe);
				if (OKCancelPrompt != null)
				{
					OKCancelPrompt.OnOK += StartNewGame;
				}

				break;

			case "quit_to_menu":
				MainMenuController.Instance.CancelTransition();
				Close();
				break;
		}
	}

	void StartNewGame()
	{
		if (OKCancelPrompt != null)
		{
			OKCancelPrompt.OnOK -= StartNewGame;
			OKCancelPrompt = null;
		}

		// Setting resetScores before the transition is what makes this a new game rather than a
		// continue.
		MainMenuController.Instance.resetScores = true;
		MainMenuController.Instance.StartTransition();
		Close();
		Time.timeScale = 1.0f;
	}

	public override void NotifyBackPressed()
	{
		MainMenuController.Instance.CancelTransition();
		Close();
		Time.timeScale = 1.0f;
	}
}
