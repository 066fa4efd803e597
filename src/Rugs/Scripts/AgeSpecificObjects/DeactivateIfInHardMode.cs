/*
 * Disables its game object at start when the saved hard-mode flag differs from isActiveInHardMode,
 * so it shows only in the matching mode.
 */
using UnityEngine;

public class DeactivateIfInHardMode : MonoBehaviour
{
    public bool isActiveInHardMode;


    private void Start()
    {
        if((!GameController.Instance.saveData.hardMode && isActiveInHardMode) || (GameController.Instance.saveData.hardMode && !isActiveInHardMode))
        {
            this.gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
