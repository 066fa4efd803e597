/*
 * On start, loads sceneName through GameController with zero delay.
 */
using UnityEngine;

public class LoadALevelRightNowOrElse : MonoBehaviour
{
    public string sceneName;

    private void Start()
    {
        GameController.LoadScene(sceneName, 0f);
    }

    private void Update()
    {
    }
}
