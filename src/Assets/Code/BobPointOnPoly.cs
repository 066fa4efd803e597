/*
 * Every updateFrameTime seconds, replaces the Y of point bobIndex on each poly with a sine wave of
 * amplitude bobAmount and applies it through MovePointTo. Each poly's phase is shifted by
 * bobTimeOffset times its array index.
 */
using UnityEngine;
using Rugs;

public class BobPointOnPoly : MonoBehaviour {

    public RugsPoly[] polys;
    public int bobIndex=2;
    public float bobAmount;
    public float bobTimeOffset=1;
    public float bobTimeMultiplier=2;
    public float updateFrameTime = 0.05f;
    Vector3 tv;
    float currentUpdateFrameTime;

    // Use this for initialization
    void Start ()
    {
        currentUpdateFrameTime = updateFrameTime;
    }
	
	// Update is called once per frame
	void Update ()
    {
        currentUpdateFrameTime -= Time.deltaTime;
        if (currentUpdateFrameTime > 0)
            return;

        // The countdown restarts at the full interval and drops any overshoot, so updates come at
        // most once per frame.
        currentUpdateFrameTime = updateFrameTime;

        for (int i=0;i<polys.Length;i++)
        {
            RugsPoly poly = polys[i];

            tv = poly.positions[bobIndex];
            // Example: with bobTimeOffset 1 and bobTimeMultiplier 2, poly 1 at time t gets sin((t
            // + 1) * 2) * bobAmount.
            tv.y = Mathf.Sin((Time.timeSinceLevelLoad + (bobTimeOffset*i))* bobTimeMultiplier) * bobAmount;
            poly.MovePointTo(tv, bobIndex);
        }
	}
}
