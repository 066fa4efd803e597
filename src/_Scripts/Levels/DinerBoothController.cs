/*
 * Ball people that hit the booth while not standing and under 10 in their state time get an upward
 * push and a sideways push of 60 times the booth's x position to the left, e.g. x=2 gives -120 on
 * x, skipped when x speed is already 80 or more.
 */
using UnityEngine;

public class DinerBoothController : MonoBehaviour
{
    public float bounceUpForce = 2000;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(col);

        if(bp != null && !bp.isStanding() && bp.timeInBallPersonState < 10)
        {
            if (Mathf.Abs(bp.rb.velocity.x) < 80)
            {
                bp.rb.AddForce(Vector3.up * bounceUpForce + Vector3.left*transform.position.x*60);
            }
        }
    }
}
