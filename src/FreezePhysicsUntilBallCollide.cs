/*
 * Holds this body and the listed bodies kinematic until a ball person, trackers included, first
 * collides, then releases them all once. If changeToIgnoreBallAfter is set, a one-second countdown
 * then moves them to the IgnoreBall layer.
 */
using UnityEngine;

public class FreezePhysicsUntilBallCollide : MonoBehaviour {

	Rigidbody rb;
	int voidLayer;
	public Rigidbody[] freezeTheseAsWell;
	public bool dontFreezeSelf = false;
	bool done;
	public bool changeToIgnoreBallAfter = true;
	float countDown = 0;

	// Use this for initialization
	void Start () {
		done = false;
		countDown = 0;
		rb = GetComponent<Rigidbody>();
		if(!dontFreezeSelf && rb != null) rb.isKinematic = true;
		voidLayer = LayerMask.NameToLayer("IgnoreBall");
		if(freezeTheseAsWell != null){
			for(int i = 0; i < freezeTheseAsWell.Length; i++){
				freezeTheseAsWell[i].isKinematic = true;
			}
		}
	}

	void Update(){
		if(countDown > 0){
			countDown -= Time.deltaTime;
			if(countDown <= 0){
				// Reached when the countdown crosses zero, so the layer change happens once.
				gameObject.layer = voidLayer;
				if(freezeTheseAsWell != null){
					for(int i = 0; i < freezeTheseAsWell.Length; i++){
						freezeTheseAsWell[i].gameObject.layer = voidLayer;
					}
				}
			}
		}
	}

	public void OnCollisionEnter(Collision collision) {
		// done makes the release happen only once.
		if(done || !isActiveAndEnabled) return;
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollisionIncludeTrackers(collision);
		// Requiring countDown to be zero keeps a collision during the countdown from restarting
		// it.
		if(ball && countDown == 0){
			done = true;
			if(!dontFreezeSelf && rb != null) rb.isKinematic = false;
			if(freezeTheseAsWell != null){
				for(int i = 0; i < freezeTheseAsWell.Length; i++){
					freezeTheseAsWell[i].isKinematic = false;
				}
			}
			if(changeToIgnoreBallAfter){
				countDown = 1.0f;
			}
		}
	}
}
