/*
 * Holds a small icon-slot record and the intro screen controller. The record starts with its icon
 * hidden, no ball person and index 0. IntroScreenManager waits one second on screen and then
 * reacts to an Action1 or Command press. If the static nextScreen is Story, it resets progress and
 * activates the first loaded level; any other value loads scene index 3.
 */
using UnityEngine;
using UnityEngine.UI;

using Rugs;

class IconPlaceLevelController
{
    public BallPerson ballPerson;
    public Image icon;
    public bool active;
    public int index;

    public IconPlaceLevelController(Image _icon)
    {
        icon = _icon;
        // A null icon is accepted; only a non-null icon is hidden.
        if(icon != null)
        icon.enabled = false;
        ballPerson = null;
        active = false;
        index = 0;

    }

}





public class IntroScreenManager : MonoBehaviour
{
    public enum NextScreen { Story, Vs, P2Win, Thanks }
    public static NextScreen nextScreen = NextScreen.Story;
    float timeInScreen;
    // Use this for initialization
    void Start()
    {
        timeInScreen = 0;
        Image image = GetComponent<Image>();
        switch (nextScreen)
        {
            case NextScreen.Story:
                break;
            case NextScreen.Vs:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        timeInScreen += Time.deltaTime;
        // Presses made within the first second on screen are ignored.
        if (timeInScreen > 1f)
        {
            if (InControl.InputManager.ActiveDevice.Action1.IsPressed || InControl.InputManager.ActiveDevice.Command.IsPressed)
            {
                if (nextScreen == NextScreen.Story)
                {
                    GameController.Instance.ResetProgress();
                    GameController.ActivateLoadedGameLevel(0,0);
                }
                else
                    UnityEngine.SceneManagement.SceneManager.LoadScene(3);
            }
        }
    }
}
