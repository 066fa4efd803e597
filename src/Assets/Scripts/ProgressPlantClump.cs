/*
 * Lights one sprite for each completed level marker, one after another, so progress appears as a
 * short sequence. The coroutine waits 1 to 2 seconds, keeps waiting in steps of that same length
 * until the first sprite is visible to a camera, and pauses 1.5 seconds more. It then lights the
 * completed markers with 0.2 seconds between each.
 */
using UnityEngine;
using System.Collections;

public class ProgressPlantClump : MonoBehaviour {

    bool started;
	public LevelMarker[] levelMarkers;
	public SpriteRenderer[] sprites;
    public Sprite litSprite;
	void Start () {
        StartCoroutine( DisplayCompleted() );
	}
	
	// Update is called once per frame
	void Update () {

	}

    float waitFor;
    float waitForDefault;
    IEnumerator DisplayCompleted() {
        waitForDefault = 1f+Random.value;
        waitFor = waitForDefault;
        while ( waitFor > 0f ) {
            yield return null; waitFor -= Time.deltaTime;
        }
        while ( sprites[0].isVisible == false ) {
            waitFor = waitForDefault;
            while ( waitFor > 0f ) {
                yield return null; waitFor -= Time.deltaTime;
            }
        }

        waitFor = 1.5f;
        while ( waitFor > 0f ) {
            yield return null; waitFor -= Time.deltaTime;
        }
		// sprites must be at least as long as levelMarkers, because entries are matched by index.
		for (int i=0;i<levelMarkers.Length;i++)
		{
			if (levelMarkers[i] != null && levelMarkers[i].isComplete())
			{
				sprites[i].sprite = litSprite;
				waitFor = 0.2f;
				while ( waitFor > 0f ) {
					yield return null; waitFor -= Time.deltaTime;
				}
			}
		}

    }
}
