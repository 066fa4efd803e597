/*
 * Sends any ball person entering this trigger onto the assigned RugsPoly at the configured speed,
 * falling back to this object's own RugsPoly when none is assigned.
 */
using UnityEngine;
using Rugs;

public class AttachToPolyWhenTriggerHit : MonoBehaviour {

    public RugsPoly poly;
    public float speed = 30;

    // Use this for initialization
    void Start () {

        if (poly == null)
        {
            poly = GetComponent<RugsPoly>();
        }
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnTriggerEnter(Collider col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null)
            bp.AddBallToPoly(poly, speed, 1, 1, true, false, true, 3);
    }
}
