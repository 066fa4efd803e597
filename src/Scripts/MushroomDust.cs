/*
 * Keeps a dust particle hovering near where it started: below floatHeight it is pushed up, and it
 * is always pulled back toward its original position. A standing player ball pushes it along the
 * ball's velocity, and a rolling one lifts it.
 */
using UnityEngine;

public class MushroomDust : MonoBehaviour
{
    Rigidbody body;
    Vector3 originalPosition;

    public float BallAttractionForce = 10;
    public float DodgeUpForce = 10;
    public float floatAidForce = 7;
    public float floatHeight = 6;

    private void Awake()
    {
        body = GetComponent<Rigidbody>();
        originalPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if(body.transform.position.y < floatHeight) {
            body.AddForce(Vector3.up * floatAidForce);
        }

        Vector3 vToPos = (originalPosition - transform.position).normalized;
        // BallAttractionForce sets both the return pull and the ball push, so changing it affects
        // both.
        body.AddForce(vToPos * BallAttractionForce);
    }

    private void OnTriggerStay(Collider collider)
    {
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(collider);
        if (bp != null)
        {
            if (bp.playerControlled)
            {
                if (bp.isStanding())
                {
                    Vector3 pointDirection = bp.rb.velocity.normalized;
                    body.AddForce(pointDirection * BallAttractionForce);
                    Debug.DrawRay(body.position, pointDirection * 5);
                }
                else
                {
                    body.AddForce(Vector3.up * DodgeUpForce);
                }
            }
        }
    }
}
