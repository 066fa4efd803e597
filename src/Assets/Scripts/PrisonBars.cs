/*
 * Runs a cage holding one ball person. A standing ball that bumps the bars gets grabbed by the
 * arm, while a fallen ball moving fast enough breaks the cage. Until the cage breaks, the caged
 * ball walks toward the first white ball whenever that ball is within 30 units in XZ and more than
 * 3 units away in Z.
 */
using UnityEngine;

public class PrisonBars : MonoBehaviour {

    Animator anim;
    public BallPerson cagedBall;
    Vector3 tv;
    bool broken;

    void Start() {
        broken = false;
        anim = GetComponent<Animator>();
    }

    void FixedUpdate() {
        if ( broken == false && cagedBall != null && Rugs.RugsUtilities.IsWithinRadiusXZ( cagedBall.GetPosition(), BallPerson.WhiteBall1.GetPosition(), 30f ) ) {
            if ( Mathf.Abs( cagedBall.GetZ() - BallPerson.WhiteBall1.GetZ() ) > 3f ) {
                cagedBall.SetWalkTowards( BallPerson.WhiteBall1.GetPosition(), 28f, 0.5f, false );
            }
        }
    }

    public void SmashCage() {
        if ( broken ) return;
        if ( cagedBall != null ) {
            // Breaking the cage turns the caged ball's behaviours back on. The broken flag makes
            // repeated calls do nothing.
            cagedBall.disableBehaviours = false;
        }
        broken = true;
        anim.Play( "Break1" );
    }

	void OnCollisionEnter( Collision col ) {
        if ( broken ) return;
        BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision( col );
        if ( bp != null ) {
            if ( bp != cagedBall ) {
                if ( bp.isStanding() ) {
                    tv = col.contacts[0].point;
                    PrisonArmGrab.instance.StartGrab( tv, bp, this );
                    if ( cagedBall != null ) {
                        cagedBall.SetWalkTowards( bp.GetPosition(), 28f, 0.5f, false );
                    }
                }
                else if ( bp.isFastEnoughToKnockOver( 60f ) ) {
                    SmashCage();
                }
            }
        }
	}
}
