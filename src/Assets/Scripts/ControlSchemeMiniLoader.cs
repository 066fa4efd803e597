using UnityEngine;

using TMPro;

public class ControlSchemeMiniLoader : MonoBehaviour {

    internal PoolPanicPlayer player;

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        
    }
}
