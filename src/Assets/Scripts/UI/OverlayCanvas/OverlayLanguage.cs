/*
 * Drives a language picker overlay whose checkbox items are named after languages. Opening it
 * syncs the checkboxes with the current language. Picking any item other than "back" ticks only
 * the matching checkbox. If the language changed, it also loads that language's text, refreshes
 * translated labels, stores the choice in save data and requests a save.
 */
using UnityEngine;
using UnityEngine.UI;

public class OverlayLanguage : OverlayMenuBaseController
{
	public Image controllerSpriteRenderer;
	public GameObject backgroundImage;

	private string currentLanguage = string.Empty;

	#region Overrdes
	protected override void OnOpen()
	{
		// Set controller sprite to slot 'P1'
		if(controllerSpriteRenderer != null)
			controllerSpriteRenderer.sprite = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeImage(0);

		// Hide background image (if other menu's are on top)
		// All somewhat assumptions, but hey it'll do for now!
		if (OverlayMenuBaseController.overlayList.Count > 1)
			backgroundImage.SetActive(false);

		currentLanguage = PoolPanicLanguage.currentLanguage;
		
		SetCurrentLanguage( currentLanguage );
		
		Rugs.SFXController.Play("MENU_BUTTON_DROP_1", audioSource);
	}
	#endregion

	private void SetCurrentLanguage( string lang )
	{
		for ( int i = 0; i < menuItems.Count; ++i )
		{
			if ( menuItems[i].IsCheckBox() )
			{
				menuItems[i].SetCheckboxValue( menuItems[i].name == lang );
			}
		}
		// On open the passed language equals currentLanguage, so only the checkboxes update; the
		// reload and save happen only for a new choice.
		if (lang != currentLanguage)
		{
			currentLanguage = lang;
			PoolPanicLanguage.SetLanguageData( currentLanguage );
			menuItems[ 0 ].text.text = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MENU_BACK);
			TranslateThisPlease.RefreshAll();

			GameController.Instance.saveData.language = currentLanguage;
			PoolPanicSaveManager.NotifyGoodTimeToSave( true );
		}
	}



	public override void Update()
	{
		base.Update();
	}

	#region Callbacks
	public override void NotifySelected(string name)
	{
		base.NotifySelected(name);

		switch (name)
		{
			case "back":
				Close(false);
				break;
			default:
				SetCurrentLanguage(name);
				break;
		}

	}
	#endregion
}
