using UnityEngine;

public class ShotPut : MonoBehaviour
{

    Rigidbody rb;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void OnCollisionEnter(Collision collision)
    {
        var ball = BallPersonHelpers.GetBallPersonFromCollision(collision);
        if (ball != null)
        {

            if(rb.velocity.sqrMagnitude > 20f * 20f)
            {
                ball.KnockOver();
                ball.PlaySound("BALL_HIT_BY_SHOTPUT", false);
            }
        }
    }
}
