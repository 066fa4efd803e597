/*
 * Resets game items through GameController on start, then marks loading finished.
 */
using UnityEngine;

public class ResetGameItems : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		GameController.ResetGameItems();
		isFinishedLoading = true;
	}

	static public bool isFinishedLoading = false;
}
