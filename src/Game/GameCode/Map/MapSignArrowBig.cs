/*
 * Shows on a sign how many of its level markers and other markers are not yet complete.
 */
using UnityEngine;
using TMPro;
public class MapSignArrowBig : MonoBehaviour
{
    public TextMeshPro text;
    public LevelMarker[] levelMarkers;
    public ComponentWithLevelAndArea[] otherMakers;
    bool doneCount;


    // Use this for initialization
    void Start()
    {
        doneCount = false;
    }

    public void UpdateDisplay()
    {
        // The count runs once, so later calls keep the first number even if completion changes.
        // Null entries are skipped and not counted.
        if (doneCount)
            return;
        doneCount = true;
        int incomplete = 0;
        for (int i = 0; i < levelMarkers.Length; ++i)
        {
            if (levelMarkers[i] != null && !levelMarkers[i].isComplete())
                ++incomplete;
        }
        for (int i = 0; i < otherMakers.Length; ++i)
        {
            if (otherMakers[i] != null && !otherMakers[i].isComplete())
                ++incomplete;
        }
        text.text = incomplete.ToString();
    }
}
