/*
 * While the hat's wearer is moving, snaps its velocity each frame to the nearest allowed chess
 * direction on the XZ plane: diagonals for the bishop, the four axes for rook, knight and pawn,
 * and all eight for queen and king. On the first frame of a roll, it also redoes that frame's
 * movement along the wearer's velocity direction.
 */
using UnityEngine;
using Rugs;

public class BallHatChess : MonoBehaviour {
    Vector3 tv;
    BallHat hat;
    bool startedRolling;
    
    void Start ()
    {
        startedRolling = false;
        hat = GetComponent<BallHat>();
    }

    void Update()
    {
        if (hat.wearer != null && hat.wearer.isStanding() == false)
        {
            tv = hat.wearer.rb.velocity;
            float currentAngle = RugsUtilities.getAngleXZ(tv);
            float targetAngle = currentAngle;

            switch (hat.HatType)
            {
                case BallHat.HatTypes.CHESS_BISHOP:
                    // The 45 offset picks the nearest diagonal: 100° gives round(55/90)=1, so
                    // 135°.
                    targetAngle = Mathf.Round((currentAngle - 45) / 90) * 90 + 45;
                    break;
                case BallHat.HatTypes.CHESS_ROOK:
                case BallHat.HatTypes.CHESS_KNITE:
                case BallHat.HatTypes.CHESS_PAWN:
                    targetAngle = Mathf.Round((currentAngle) / 90) * 90;
                    break; 
                case BallHat.HatTypes.CHESS_QUEEN:
                case BallHat.HatTypes.CHESS_KING:
                    // 100° gives round(2.22)=2, so 90°.
                    targetAngle = Mathf.Round((currentAngle) / 45) * 45;
                    break;  
            }

            float angleCorrection = RugsUtilities.shortestDistanceBetweenAngles(targetAngle, currentAngle);
            RugsUtilities.GetProjectedPoint2D(tv.x, tv.z, Mathf.Deg2Rad * angleCorrection, ref tv);

            if(startedRolling == false)
            {
                // The first-frame adjustment runs once per roll, until the wearer stands again.
                startedRolling = true;
                float speed = hat.wearer.movementSinceLastUpdate.magnitude;
                // The old step is undone first and then re-added with the same length, so the
                // distance covered is unchanged.
                hat.wearer.rb.transform.position -= hat.wearer.movementSinceLastUpdate;
                hat.wearer.rb.transform.position += hat.wearer.rb.velocity.normalized * speed;
            }

            hat.wearer.rb.velocity = tv;

            
        }
        else
        {
            // Clearing the flag lets the next roll run the first-frame adjustment again.
            startedRolling = false;
        }



    }


}
