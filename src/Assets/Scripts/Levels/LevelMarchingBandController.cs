/*
 * Sets the music pitch from how fast the player taps Action1, smoothing twice so the pitch drifts
 * rather than jumps.
 */
using UnityEngine;

public class LevelMarchingBandController : MonoBehaviour {

    public float currentBPM;
    float timeBetweenTapsAverage;
    float timeBetweenTapsAverageEased;

    float timeLastTap;
	// Use this for initialization
	void Start () {
        currentBPM = 1;
        timeBetweenTapsAverage = 1;
    }

    void FixedUpdate()
    {
        timeLastTap += Time.deltaTime;
        if (WhiteBallController.P1.inputDevice.Action1.WasPressed || timeLastTap > 2f)
        {
            // Maps the interval so faster taps give a bigger value: 0.5 s gives 1, 0.1 s gives
            // 1.3; a two-second silence counts as a tap.
            timeLastTap = 1f + (0.5f - timeLastTap) * 0.75f;
            timeBetweenTapsAverage = Mathf.Lerp(timeBetweenTapsAverage, timeLastTap, 0.1f);
            timeLastTap = 0;
        }
        timeBetweenTapsAverageEased = Mathf.Lerp(timeBetweenTapsAverageEased, timeBetweenTapsAverage, Time.deltaTime);
        MusicController.Instance.Source.pitch = timeBetweenTapsAverageEased * currentBPM;
    }
}
