using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Rugs;

/// <summary>
/// Lets players switch individual levels on or off with checkboxes. Opening the menu resets every
/// entry to enabled. Selecting an item toggles its entry and sprite. Back returns to the match
/// options menu.
/// </summary>
public class OverlayMenuInNetMatchOptionsLevels : OverlayMenuBaseController
{
	public MultiplayerMenuLevelData.LevelType[] levelTypes;
	/// <summary>
	/// Static, so the choices outlive this menu instance; null until the first OnOpen, and indexed
	/// in menuItems order.
	/// </summary>
	public static bool[] levelEnabled = null;

	protected override void OnOpen()
	{
		levelEnabled = new bool[menuItems.Count];
		for ( int i = 0; i < levelEnabled.Length; i++ )
		{
			levelEnabled[i] = true;
			SetCheckbox( i, levelEnabled[i] );
		}
	}

	public override void NotifySelected( string name )
	{
		for ( int i = 0; i < menuItems.Count; i++ )
		{
			// Only the first item whose name matches toggles; for an unknown name nothing changes,
			// and the base handler is not called.
			if ( menuItems[i].name.CompareTo( name ) == 0 )
			{
				base.NotifySelected( name );
				levelEnabled[i] = !levelEnabled[i];
				SetCheckbox( i, levelEnabled[i] );
				break;
			}
		}
	}

	public override void NotifyBackPressed()
	{
		base.NotifyBackPressed();
		OpenMenu( OverlayTypes.InNetMatchOptions, PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );
	}

	private void SetCheckbox( int index, bool enabled )
	{
		// The checkbox sprite mirrors the stored flag: the on sprite when enabled, the off sprite
		// otherwise.
		menuItems[index].checkbox.sprite = enabled ? menuItems[index].checkBoxOnSprite : menuItems[index].checkBoxOffSprite;
	}
}
