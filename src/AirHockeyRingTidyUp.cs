/*
 * Returns this ring toward the world height it had at Start, checked every LateUpdate.
 */
using UnityEngine;

public class AirHockeyRingTidyUp : MonoBehaviour {

    Vector3 tv;
    float targetIdeal;
    internal bool forceIdeal = false;

    // Use this for initialization
    void Start () {
        targetIdeal = transform.position.y;
        forceIdeal = false;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    private void LateUpdate()
    {
        // With forceIdeal set, local height moves toward that value at one unit per second in
        // either direction.
        if (forceIdeal)
        {
            tv = transform.localPosition;
            tv.y = Mathf.MoveTowards(tv.y, targetIdeal, Time.deltaTime);
            transform.localPosition = tv;
        }
        else
        {
            tv = transform.position;
            // Otherwise a ring below the target snaps up at once; above it, the ring sinks at half
            // a unit per second only while its local y is above -1.
            if (tv.y <= targetIdeal)
            {
                tv.y = targetIdeal;
                transform.position = tv;
            }
            else if (transform.localPosition.y > -1f)
            {
                tv.y = Mathf.MoveTowards(tv.y, targetIdeal, Time.deltaTime * 0.5f);
                transform.position = tv;
            }
        }
    }
}
