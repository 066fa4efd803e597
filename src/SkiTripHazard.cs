using UnityEngine;

public class SkiTripHazard : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider col)
    {
        // Any ball person touching the trigger is knocked over, with no further check.
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (bp != null)
        {
            bp.KnockOver();
        }
    }
}
