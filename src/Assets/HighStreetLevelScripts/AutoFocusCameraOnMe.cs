using UnityEngine;

public class AutoFocusCameraOnMe : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {
        CameraManager.instance.AddFocusItem(gameObject, 1);
    }

    private void OnDestroy()
    {
        CameraManager.instance.RemoveFocusItem(gameObject, true);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
