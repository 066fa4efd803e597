/*
 * Colours a map marker from save data: green when the level is complete, yellow when visited, red
 * otherwise. Each FixedUpdate changes its alpha: markers whose map blocker has not been found
 * pulse smoothly, and all others flicker at random.
 */
using Rugs;
using UnityEngine;

public class TowerRoomLevelMarker : MonoBehaviour
{
    [SerializeField][HideInInspector] public int areaIndex;
    [SerializeField][HideInInspector] public int levelIndex;

    public PoolPanicSaveData.MapBlockerNames hasMapBlocker;

    SpriteRenderer sr;
    float a;
    Color color;

    bool complete;
    bool visited;
    bool survivor;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();

        complete = GameController.Instance.saveData.IsLevelComplete(areaIndex, levelIndex);

        // A completed level counts as visited without asking the save data.
        visited = complete;

        if (!visited)
        {
            visited = GameController.Instance.saveData.IsLevelVisited(areaIndex, levelIndex);
        }

        if (complete)
        {
            color = Color.green;
        }
        else if (visited)
        {
            color = Color.yellow;
        }
        else
        {
            color = Color.red;
        }

        // BLANK means no blocker; otherwise the marker pulses while its blocker is not in the
        // Found state.
        if (hasMapBlocker != PoolPanicSaveData.MapBlockerNames.BLANK && !GameController.Instance.saveData.IsMapBlockerAtState(hasMapBlocker, PoolPanicSaveData.MapBlockerStates.Found))
        {
            survivor = true;
        }
        else
        {
            survivor = false;
        }

        sr.color = color;
    }

	void FixedUpdate()
	{
        if (survivor)
        {
            // Alpha swings between 0.1 and 1.0 about 0.8 times a second.
            a = 0.55f + Mathf.Sin(Time.timeSinceLevelLoad * 5) * 0.45f;
        }
        else
        {
            // A new random alpha between 0.4 and 0.95 each tick gives the flicker.
            a = Random.Range(0.4f, 0.95f);
        }

        color.a = a;
        sr.color = color;
	}
}
