/*
 * Marks the game's current scene as the tavern when this object starts.
 */
using UnityEngine;

public class TavernController : MonoBehaviour
{
    public string MiniMapScene;

    void Start()
    {
        GameController.Instance.CurrentScene = GameController.SceneTypes.Tavern;
    }

    void Update()
    {

    }
}
