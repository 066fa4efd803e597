/*
 * On wake, if Rugs.PoolPanicGame reports null, spawns the network setup prefab and additively
 * loads the GlobalManagers scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalManagerLoader : MonoBehaviour
{
    public static bool AlreadyLoaded = false;

    void Awake()
    {
        if (Rugs.PoolPanicGame.IsNull)
        {
            GameObject cObj = Resources.Load<GameObject>("_Prefabs/XNetSetup");
            
            GameObject g =  GameObject.Instantiate(cObj);
            // Skipped when GlobalManagers is itself the active scene.
            if(SceneManager.GetActiveScene().name != "GlobalManagers")
            SceneManager.LoadScene("GlobalManagers", LoadSceneMode.Additive);
        }
    }
}
