/*
 * Shows one of several end-screen images, picked by the static endScreen value, on this object's
 * UI Image. Once more than a second has passed, pressing Action1 or Command on the active
 * InControl device loads the scene at build index 1.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

public class EndScreenManager: MonoBehaviour
{
	public enum EndScreens
	{
		Lose,
		P1Win,
		P2Win,
		P3Win,
		P4Win,
		Thanks
	}
	/// <summary>
	/// Static and read only once in Start, so it must be set before this scene starts.
	/// </summary>
	public static EndScreens endScreen = 0;
    private float timeInScreen;

    // Use this for initialization
    void Start () {
        timeInScreen = 0;


		Image endScreenImage = GetComponent<Image>();

		switch (endScreen) {
			case EndScreens.Lose:
				endScreenImage.sprite = (Sprite)Resources.Load ("_Images/Screens/endless_gameover", typeof(Sprite));
				break;
			case EndScreens.P1Win:
				endScreenImage.sprite = (Sprite)Resources.Load ("_Images/Screens/multi_player1win", typeof(Sprite));
				break;
			case EndScreens.P2Win:
				endScreenImage.sprite = (Sprite)Resources.Load ("_Images/Screens/multi_player2win", typeof(Sprite));
				break;
			case EndScreens.Thanks:
				endScreenImage.sprite = (Sprite)Resources.Load ("_Images/Screens/thanx 4 play yo", typeof(Sprite));
				break;

		}
	}

	// Update is called once per frame
	void Update () {
        timeInScreen += Time.deltaTime;

        // The one-second delay keeps a button still held from the previous scene from skipping the
        // screen at once.
        if (timeInScreen > 1)
        {
            if (InputManager.ActiveDevice.Action1 == true || InputManager.ActiveDevice.Command == true)
            {
                Application.LoadLevel(1);
            }
        }
    }
	
}
