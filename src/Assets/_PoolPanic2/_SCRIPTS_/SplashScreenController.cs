/*
 * Holds a splash scene for holdTime seconds, optionally showing the save warning canvas partway
 * through, and then loads the next scene exactly once. Desktop devices load nextSceneIfPC when it
 * is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rugs;

public class SplashScreenController : MonoBehaviour
{
    public float holdTime = 3.0f;
    public bool flashSaveWarning;
    bool loadedNextScene;

    public string nextSceneName = string.Empty;
    public string nextSceneIfPC = string.Empty;
    public float showSaveWarningTime = 3.0f;
    bool shownSaveWarning;

    // Start is called before the first frame update
    void Start()
    {  
        loadedNextScene = false;

        if (flashSaveWarning)
        {

        }


        GameController.Instance.GameMode = GameController.GameModes.MainMenu;
    }

    // Update is called once per frame
    void Update()
    {
        if (loadedNextScene)
            return;

        holdTime -= Time.deltaTime;

        if (flashSaveWarning)
        {  
            // The canvas shows once the remaining time drops below showSaveWarningTime and hides
            // in the final second. Clearing flashSaveWarning stops further toggling.
            if (!shownSaveWarning && holdTime < showSaveWarningTime)
            {
                shownSaveWarning = true;
                SaveGameCanvas.Instance.Show();
            }
            else if (shownSaveWarning && flashSaveWarning && holdTime < 1)
            {
                SaveGameCanvas.Instance.Hide();
                flashSaveWarning = false;
            }
        }

        if (holdTime <= 0)
        {
            // Set before loading, so later frames return early instead of loading again.
            loadedNextScene = true;

            if (string.IsNullOrEmpty(nextSceneIfPC) || SystemInfo.deviceType != DeviceType.Desktop)
            {
                SceneManager.LoadScene(nextSceneName);
            }
            else
            {
                SceneManager.LoadScene(nextSceneIfPC);
            }
        }
    }
}
