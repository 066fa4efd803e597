/*
 * A single popup that sets an Animator "Count" value and "Show" flag and places itself one unit
 * above the calling object. instance is assigned in Start and cleared on destroy, so it is null
 * before Start runs.
 */
using UnityEngine;

public class TriangleRating : MonoBehaviour {
	private Animator anim;
	public static TriangleRating instance;

	public void Open(int count, GameObject calledFrom)
	{
		anim.SetFloat("Count", count);
		anim.SetBool("Show", true);
		transform.position = calledFrom.transform.position + Vector3.up;
	}

	public void Close()
	{
		anim.SetBool("Show", false);
	}

	// Use this for initialization
	void Start () {
		instance = this;
		anim = GetComponent<Animator>();
	}

	void OnDestroy()
	{
		instance = null;
	}

	// Update is called once per frame
	void Update () {
		
	}
}
