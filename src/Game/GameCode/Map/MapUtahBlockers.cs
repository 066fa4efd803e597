/*
 * Hides one blocker for each completed marker, in array order.
 */
using UnityEngine;

public class MapUtahBlockers : MonoBehaviour
{
    public LevelMarker[] utahMarkers;
    public GameObject[] blockers;
    // Use this for initialization
    void Start()
    {
        int completeCount = 0;
        for (int i = 0; i < utahMarkers.Length; ++i)
        {
            if (utahMarkers[i].isComplete())
                ++completeCount;
        }
        // Only the count matters, not which markers: with 3 of 4 complete and 5 blockers, blockers
        // 0–2 are hidden.
        for (int i = 0; i < completeCount && i < blockers.Length; ++i)
        {
            blockers[i].SetActive(false);
        }


    }

    // Update is called once per frame
    void Update()
    {

    }
}
