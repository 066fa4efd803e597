/*
 * Makes this body stop blocking ball people once they touch it too long or bump it too often.
 * Sustained contact with one tracked collider drains maxContactTime, and bumps spaced more than
 * half a second apart drain maxCollisions. When either runs out, the object moves to a layer that
 * ignores balls and turns on triggerObject, whose trigger-enter events then push this rigidbody.
 */
using UnityEngine;

public class MoveLayerAfterTooMuchContact : MonoBehaviour
{
	Collider ballCollider;
	public float maxContactTime = 6;
	/// <summary>
	/// Reset to zero on each ball-person contact and on exit, so it measures the gap between
	/// touches.
	/// </summary>
	float timeSinceLastBump;
	public int maxCollisions = 3;
	public GameObject triggerObject;
	Rigidbody rb;

	/// <summary>
	/// Once set, OnCollisionEnter returns early and no more bumps are counted.
	/// </summary>
	bool done;

	// Use this for initialization
	void Start ()
	{
		rb = GetComponent<Rigidbody> ();
		done = false;
	}
	
	void FixedUpdate ()
	{
		timeSinceLastBump += Time.deltaTime;
	}

	void OnCollisionStay (Collision collision)
	{
		if (ballCollider == collision.collider) {
			// maxContactTime is a budget that is used up, so the public value falls over play.
			maxContactTime -= Time.fixedDeltaTime;
			if (maxContactTime < 0) {
				Complete ();
			}
		}
	}

	void Complete ()
	{
		done = true;
		ballCollider = null;
		gameObject.layer = KEY.LAYER_IGNORE_BALL;
		if (triggerObject != null) {
			triggerObject.SetActive (true);
			ColliderWithDelegates t = triggerObject.GetComponent<ColliderWithDelegates> ();
			if (t == null) {
				t = triggerObject.gameObject.AddComponent<ColliderWithDelegates> ();
			}
			// Trigger events on the other object call back here, even though this body's own layer
			// now ignores balls.
			t.OnTriggerEnterDelegate += OnDelegateTriggerEnter;
		}
	}

	void OnDelegateTriggerEnter (Collider col)
	{
		BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollider (col);
		if (ballPerson != null) {
			// Scales the ball person's last velocity by 60 and applies it at their position, so
			// the body gets shoved.
			rb.AddForceAtPosition (ballPerson.velocityLastUpdate * 60, ballPerson.GetPosition ());
		}
	}

	void OnCollisionEnter (Collision collision)
	{
		if (done) {
			return;
		}
		BallPerson ballPerson = BallPersonHelpers.GetBallPersonFromCollision (collision);
		if (ballPerson != null) {
			ballCollider = collision.collider;
			maxContactTime -= Time.fixedDeltaTime;
            // Touches within 0.5 s of the last contact count as one bump. With maxCollisions 3,
            // the fourth spaced bump takes it to -1 and completes.
            if (timeSinceLastBump > .5f)
            {
                maxCollisions--;
                if (maxCollisions < 0)
                {
                    Complete();
                }
            }
			timeSinceLastBump = 0;
		}
	}

	void OnCollisionExit (Collision collision)
	{
		if (ballCollider == collision.collider) {
			timeSinceLastBump = 0;
			ballCollider = null;
		}
	}
}
