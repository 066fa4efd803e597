/*
 * On start, resets game items and asynchronously reloads the last played area and level.
 */
using UnityEngine;

public class RestartLevel : MonoBehaviour
{
	
	void Start()
	{
		GameController.ResetGameItems();
		GameController.LoadGameLevelAsync(GameController.Instance.LastPlayedArea, GameController.Instance.LastPlayedLevel, true);
	}
	
	void Update()
	{
	}
}
