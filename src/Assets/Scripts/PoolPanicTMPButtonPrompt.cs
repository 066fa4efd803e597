/*
 * Shows a text prompt that pops in with an elastic scale tween and shrinks away when closed. Awake
 * records the authored scale as the target and hides the object unless startOpen is set. OnEnable
 * reopens startOpen prompts each time the object is enabled.
 */
using UnityEngine;
using TMPro;

public class PoolPanicTMPButtonPrompt : MonoBehaviour
{
	// Set this if you don't want to call open to make it open
	public bool startOpen;
	
	// Internal
	bool open;
	Vector3 targetButtonPromptScale;
	
	// Public
	public TMP_Text textField;

	void Awake()
	{
		open = startOpen;
		targetButtonPromptScale = transform.localScale;
		if (!open)
		{
			gameObject.SetActive(false);
		}
	}
	
	
	void OnEnable()
	{
		if (startOpen)
		{
			open = false;
			Open ();
		}
	}
	
	public void Open()
	{
		if(open == false)
		{
			// The sprite sheet is fetched on every open, so inline button icons match player 0's
			// current control scheme.
			textField.spriteAsset = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeTMPSheet(0);
			
			open = true;
			gameObject.SetActive(open);

			// reset the scale
			gameObject.transform.localScale = targetButtonPromptScale;

			iTween.ScaleFrom (gameObject, 
				iTween.Hash(
				"scale", Vector3.zero,
				"easetype", "easeOutElastic",
				"time", 1.2f));

		}
	}
	
	public void Close()
	{
		if(open == true)
		{
			open = false;
			
			iTween.ScaleTo (gameObject, 
				iTween.Hash(
				"scale", Vector3.zero,
				"easetype", "easeInQuad",
				"time", 0.3f));	
		}
	}
}
