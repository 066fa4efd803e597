/*
 * On Start, finds the parent overlay menu and clones the control-scheme display of the player who
 * opened it, or player 0 if none did. The clone is made at this transform's position and rotation
 * under the same parent, scaled to 1.15 times this transform's scale. Nothing is created without a
 * parent menu.
 */
using UnityEngine;

public class ControlSchemeDisplayLoader : MonoBehaviour {

    private OverlayMenuBaseController menu;
    private GameObject theLoadedResource;

    // Use this for initialization
    void Start () {
        menu = GetComponentInParent<OverlayMenuBaseController>();
        if (theLoadedResource != null) {
            Destroy(theLoadedResource);
        }
        if (menu != null) {
            GameObject controlSchemeGameObject = PoolPanicPlayerManager.Instance.GetPlayerControlSchemeGameObject(menu.playerWhoOpenedMe == null ? 0 : menu.playerWhoOpenedMe.playerIndex);
            if (controlSchemeGameObject != null) {
               theLoadedResource = Instantiate(controlSchemeGameObject, transform.position, transform.rotation, transform.parent);
               theLoadedResource.transform.localScale = transform.localScale * 1.15f;
            }
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
