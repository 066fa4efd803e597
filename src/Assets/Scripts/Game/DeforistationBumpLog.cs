/*
 * Tracks one ball person resting on top of the log. A second ball landing on top blasts the
 * resting one away. A fast ball striking the side launches the resting one upward with the camera
 * following it. Any other collision plays a thud.
 */
using UnityEngine;
using Rugs;

public class DeforistationBumpLog : MonoBehaviour {
	
	private BallPerson ballOnTop = null;
	private Collider myCollider;
	private AudioSource audioSource;
		
	void Start () {
		myCollider = GetComponent<Collider>();
		audioSource = gameObject.AddComponent<AudioSource>();
	}
	
	void Update () {
		
	}
	
	void OnCollisionEnter(Collision col){
		
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(ballPerson != null) {
			
			// A hit counts as on top when the contact point is within 5 units below the collider's
			// highest point.
			if(col.contacts[0].point.y + 5f >= myCollider.bounds.max.y) {
				if(ballOnTop == null) {
					
					ballOnTop = ballPerson;
					ballOnTop.CameraFocusEnd();
					
				} else {
					
					ballOnTop.rb.AddExplosionForce(2000f, ballPerson.GetPosition(), 20f);
					SFXController.Play("BIG_STUMP_BUMP_BALL_KNOCK_OFF", audioSource);
					
				}
			} else if(ballOnTop != null) {
				
                if(ballPerson.isFastEnoughToKnockOver(60f)) {
     
					ballOnTop.DisableCollisionControlUntilLand();
					ballOnTop.rb.AddForce(Vector3.up * 2000f);
					ballOnTop.CameraFocusStart();
					
                    SFXController.Play("BIG_STUMP_BUMP_BALL_JUMP", audioSource);
					
                }
            }
		} else {
			
			SFXController.Play("BIG_STUMP_BUMP_NO_BALL", audioSource);
			
		}
	}
	
	void OnCollisionExit(Collision col) {
		
		var ballPerson = BallPersonHelpers.GetBallPersonFromCollision(col);
		// Only the tracked ball leaving clears the slot.
		if(ballPerson == ballOnTop) {
			ballOnTop = null;
		}
	}
}
