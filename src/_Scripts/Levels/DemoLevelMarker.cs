/*
 * In Awake the dummy takes the level marker's old position and the level marker moves to this
 * object's position.
 */
using UnityEngine;

public class DemoLevelMarker : MonoBehaviour
{
    public LevelMarker levelMarker;
    public Transform dummyLevelMarker;

    void Awake()
    {
        if (levelMarker != null)
        {
            dummyLevelMarker.position = levelMarker.transform.position;
            levelMarker.transform.position = transform.position;
        }
    }

    // Update is called once per frame
    void Update () {
		
	}
}
