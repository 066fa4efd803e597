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
            float currwAngle = RugsUtilities.getAngleXZ(tv);
            float tagetAngle = currwAngle;

            switch (hat.HatType)
            {
                case BallHat.HatTypes.CHESS_BISHOP:
                    tagetAngle = Mathf.Round((currwAngle - 45) / 90) * 90 + 45;
                    break;
                case BallHat.HatTypes.CHESS_ROOK:
                case BallHat.HatTypes.CHESS_KNITE:
                case BallHat.HatTypes.CHESS_PAWN:
                    tagetAngle = Mathf.Round((currwAngle) / 90) * 90;
                    break; 
                case BallHat.HatTypes.CHESS_QUEEN:
                case BallHat.HatTypes.CHESS_KING:
                    tagetAngle = Mathf.Round((currwAngle) / 45) * 45;
                    break;  
            }

            float ffear = RugsUtilities.shortestDistanceBetweenAngles(tagetAngle, currwAngle);
            RugsUtilities.GetProjectedPoint2D(tv.x, tv.z, Mathf.Deg2Rad * ffear, ref tv);

            if(startedRolling == false)
            {
                startedRolling = true;
                float speed = hat.wearer.movementSinceLastUpdate.magnitude;
                hat.wearer.rb.transform.position -= hat.wearer.movementSinceLastUpdate;
                hat.wearer.rb.transform.position += hat.wearer.rb.velocity.normalized * speed;
            }

            hat.wearer.rb.velocity = tv;

            
        }
        else
        {
            startedRolling = false;
        }



    }


}
