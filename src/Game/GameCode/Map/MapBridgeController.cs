/*
 * Plays the bridge's drop animation when a Player-tagged collider enters its trigger, and keeps a
 * saved flag so that later loads start in the dropped idle pose.
 */
using UnityEngine;

public class MapBridgeController : MonoBehaviour
{
    public Animator anim;
    // Use this for initialization
    void Start()
    {
        if (GameController.Instance.saveData.bridgeDropped)
            anim.Play("DroppedIdle");
    }
	
    // Update is called once per frame
    void Update()
    {
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;
        if (!GameController.Instance.saveData.bridgeDropped)
            GameController.Instance.saveData.bridgeDropped = true;
        // Drop plays on every Player entry, not only the first.
        anim.Play("Drop");
        Rugs.SFXController.Play("MAP_BRIDGE_FLAP_DOWN", WorldWhiteBallController3D.instance.audioSource, -1, -1, false);
    }
}
