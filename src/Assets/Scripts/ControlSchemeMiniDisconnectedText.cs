/*
 * On Start, sets the text's sprite sheet to player 0's control scheme and shows the localized
 * reconnect prompt, so any sprite tags in that prompt draw from that sheet.
 */
using UnityEngine;

using TMPro;

public class ControlSchemeMiniDisconnectedText : MonoBehaviour {

    private TextMeshProUGUI textMeshProText;

    // Use this for initialization
    void Start () {
        textMeshProText = GetComponent<TextMeshProUGUI>();
        textMeshProText.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(0);
        string miniText = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MENU_CONTROLLER_RECONNECT_AND_PRESS, false);
        textMeshProText.text = miniText;
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
