using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OpenOverlay : MonoBehaviour
{

    public OverlayMenuBaseController.OverlayTypes overlayType;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(OpenTheMenu());
    }

    IEnumerator OpenTheMenu()
    {
        yield return new WaitForSecondsRealtime(2);
        OverlayMenuBaseController.OpenMenu(overlayType, PoolPanicPlayerManager.Instance.GetPlayer(0));
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
