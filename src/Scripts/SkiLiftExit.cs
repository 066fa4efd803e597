/*
 * Lets a frozen ball person get off at the lift exit: it plays a sound, releases the ball's pin
 * and puts the ball on this object's poly.
 */
using UnityEngine;

public class SkiLiftExit : MonoBehaviour
{
    RugsPoly poly;

    // Start is called before the first frame update
    void Start()
    {
        poly = GetComponent<RugsPoly>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnTriggerEnter(Collider col)
    {
        var ball = BallPersonHelpers.GetBallPersonFromCollider(col);
        if (ball != null)
        {
            if (ball.freeze == true)
            {
                ball.PlaySound("SKI_GETOFF_SKILIFT", true);
                ball.RemovePin();
                ball.AddBallToPoly(poly, 150, 1, 0.2f, false, true, true, 3);

                // Only a player-controlled ball tells the race controller that the lift ride is
                // over.
                if (ball.playerControlled == true)
                {
                    LevelSkiRaceController.Instance.FinishedSkiLift();
                }
            }
        }
    }
}
