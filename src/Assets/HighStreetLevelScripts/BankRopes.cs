/*
 * Draws a sagging rope through a chain of anchor transforms with a LineRenderer. The rope is
 * rebuilt every frame, so moving anchors are followed. Update writes each anchor, then
 * smoothingCount interpolated points toward the next anchor.
 */
using UnityEngine;

public class BankRopes : MonoBehaviour 
{
    public Transform[] anchors;

    Vector3 tv;
    Vector3 dis;
    Vector3 disSmooth;

    Vector3 currentAnchor;

    LineRenderer lr;

    public float ropeLength = 13;
    float ropeDropFull;
    float ropeDropCurrent;

    float anchorY;

    public int smoothingCount = 5;

    float percent;

	// Use this for initialization
	void Start () 
    {
        lr = GetComponent<LineRenderer>();
        // Each anchor plus smoothingCount points per gap; for example, 3 anchors with 5 gives
        // 3*6-5 = 13.
        lr.positionCount = (anchors.Length * (smoothingCount + 1)) - smoothingCount;
	}
	
	// Update is called once per frame
	void Update () 
    {
        int rightCounter = 0;

        for (int a = 0; a < anchors.Length; a++)
        {
            currentAnchor = tv = anchors[a].position;
            anchorY = tv.y;

            lr.SetPosition(rightCounter, tv);
            rightCounter++;

            if (a < anchors.Length - 1)
            {
                dis = anchors[a + 1].position - tv;
                disSmooth = dis / (smoothingCount + 1);

                // Sag depth is the slack, which is the rope length minus the straight span.
                ropeDropFull = ropeLength - dis.magnitude;

                for (int b = 1; b <= smoothingCount; b++)
                {
                    percent = (((float)b) / ((float)(smoothingCount + 1)));

                    // The sine of percent times pi is zero at both anchors and 1 at midspan, so
                    // the middle point drops by the full slack.
                    ropeDropCurrent = ropeDropFull * Mathf.Sin(percent * Mathf.PI);

                    tv = currentAnchor;
                    tv += dis * percent;
                    // Points never go lower than one unit above the table.
                    tv.y = Mathf.Max(TableManager.instance.GetTableY() + 1, tv.y - ropeDropCurrent);
                    lr.SetPosition(rightCounter, tv);

                    rightCounter++;
                }
            }
        }
	}
}
