/*
 * Gives global static access to a single animator that slides letterbox bars in or out. The static
 * calls do nothing while no instance exists.
 */
using UnityEngine;

public class LetterBoxController : MonoBehaviour 
{
	public static LetterBoxController Instance = null;
	Animator anim;

	void Awake()
	{
		// The most recently awakened instance wins, and OnDestroy clears the reference so the
		// static calls become no-ops.
		Instance = this;
		anim = GetComponent<Animator>();
	}
	// Use this for initialization
	void Start () {
	
	}

	void OnDestroy()
	{
		Instance = null;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public static void AddLetterBox()
	{
		if (Instance != null)
		{
			Instance.anim.Play("In");
		}
	}

	public static void RemoveLetterBox()
	{
		if (Instance != null)
		{
			Instance.anim.Play("Out");
		}
	}
}
