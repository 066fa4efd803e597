/*
 * Keeps balls inside a circle around the world origin on the XZ plane: each physics step, any
 * non-frozen ball beyond reboundRadius is pushed back with a force that grows with its overshoot.
 */
using UnityEngine;

public class LevelIceSkatingController : MonoBehaviour
{
    Vector3 tv;
    public float reboundRadius = 50;
    void Start()
    {
        
    }

    private void FixedUpdate()
    {
        int i = BallManager.Instance.ballPersonList.Count;
        while (--i >= 0)
        {
            BallPerson bp = BallManager.GetBall(i);
            if (bp.freeze)
                continue;

            tv = - bp.GetPosition();
            tv.y = 0;
            if (tv.sqrMagnitude > reboundRadius * reboundRadius)
            {
                float f = tv.magnitude - reboundRadius;
                tv.Normalize();
                // At radius 50, a ball 55 units out gets a force of 5 × 20 = 100 toward the
                // centre.
                tv *= f * 20;
                if (bp.isStanding())
                {
                    bp.rb.velocity *= .8f;
                    bp.rb.AddForce(tv * 3);
                    bp.SetWalkTowards(Vector3.zero, 28);
                }
                else
                {
                    bp.rb.AddForce(tv);
                    float dot = Rugs.RugsUtilities.DotXZ(bp.rb.velocity.normalized, bp.GetPosition().normalized);
                    // A dot above 0.5 means the ball is heading mostly outward, so its velocity is
                    // mirrored back; otherwise it is only damped.
                    if(dot > .5f)
                    {
                        bp.rb.velocity =  Vector3.Reflect(bp.rb.velocity , bp.GetPosition().normalized);
                    }
                    else
                    {
                        bp.rb.velocity *= 0.8f;
                    }
                }
            }
            
        }
    }
}
