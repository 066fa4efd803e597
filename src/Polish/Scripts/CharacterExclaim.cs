/*
 * Keeps a single speech-bubble instance. Exclaim arms it with text and a target, then the animator
 * calls NotifyFromAnimRepositionAndSetText, which applies them.
 */
using UnityEngine;

public class CharacterExclaim : MonoBehaviour {

	public static CharacterExclaim instance = null;
	Animator anim;
	string nextText;
	GameObject targetObject;
	TextMesh textMesh;
	GameObject background;

	void Start () {
		if (instance != null)
			Destroy(instance);

		anim = GetComponent<Animator>();
		instance = this;
		textMesh = GetComponentInChildren<TextMesh>();
		background = transform.Find("CallOutSprite").gameObject;
	}
	
	void Update () {
	
	}

	public static void Exclaim(string text, GameObject obj)
	{
		// Does nothing until Start has registered an instance.
		if (instance == null) return;

		instance.anim.SetTrigger("ready");
		instance.nextText = text;
		instance.targetObject = obj;
	}

	public void NotifyFromAnimRepositionAndSetText()
	{
		textMesh.text = nextText;
		// Bubble scale grows with text length, so 10 characters give a scale of 4.7.
		background.transform.localScale = Vector3.one * nextText.Length * 0.47f;
		transform.position = targetObject.transform.position + Vector3.up * 9 + Vector3.right * 6f;
	}

}
