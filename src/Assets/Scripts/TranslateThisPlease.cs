/*
 * Looks up the text for the chosen word from PoolPanicLanguage, optionally upper-cases it, and
 * writes it into the text component on the same object. RefreshAll runs that again on every active
 * instance in the scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class TranslateThisPlease : MonoBehaviour {
	public PoolPanicLanguage.Words word;
	public bool forceUpperCase;
	public bool curlyBracketSearch;

	private string text;

	// Use this for initialization
	void Start () {
		UpdateWord();
	}

	public void UpdateWord()
	{
		text = PoolPanicLanguage.GetText(word);
		if (forceUpperCase)
			text = text.ToUpper();
		
		// The text component types are tried in a fixed order: TextMeshPro, Text, TextMesh, then
		// TextMeshProUGUI. Only the first one found gets the text, and if there is none the
		// looked-up string is dropped.
		TextMeshPro textMeshPro = GetComponent<TextMeshPro>();
		if (textMeshPro != null)
		{
			textMeshPro.text = text;
			return;
		}

		Text texta = GetComponent<Text>();
		if (texta != null)
		{
			texta.text = text;
			return;
		}

		TextMesh textMesha = GetComponent<TextMesh>();
		if (textMesha != null)
		{
			textMesha.text = text;
			return;
		}

		TextMeshProUGUI tmproUi = GetComponent<TextMeshProUGUI>();
		if (tmproUi != null)
		{
			tmproUi.text = text;
			return;
		}
	}

	public static void RefreshAll()
	{
		// FindObjectsOfType returns only active objects, so inactive ones keep their old text
		// until their own Start or UpdateWord runs.
		TranslateThisPlease[] all = GameObject.FindObjectsOfType<TranslateThisPlease>();
		if (all != null)
		for (int i = 0; i < all.Length; i++)
		{
			all[i].UpdateWord();
		}
	}

	// Update is called once per frame
	void Update () {
	
	}
}
