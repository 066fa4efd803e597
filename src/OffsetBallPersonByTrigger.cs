/*
 * Pushes ball persons tagged Sphere outward to the edge of a horizontal circle around this trigger
 * on every frame they are inside it. The circle's radius comes from a capsule or sphere collider
 * if one exists, and from the Inspector value otherwise.
 */
using UnityEngine;

public class OffsetBallPersonByTrigger : MonoBehaviour {

	Vector3 offset;
	Vector3 dis;
	CapsuleCollider capsuleCol;
	SphereCollider sphereCol;
	public float radius = 4;

	// Use this for initialization
	void Start () {
		capsuleCol = GetComponent<CapsuleCollider>();
		if(capsuleCol != null) radius = capsuleCol.radius;
		else {
			sphereCol = GetComponent<SphereCollider>();
			if(sphereCol != null) radius = sphereCol.radius;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OffsetPlayer(Collider other){
		if(other.gameObject.CompareTag("Sphere")){
			BallPerson bp = other.gameObject.GetComponentInParent<BallPerson>();
			if(bp != null){
				dis = bp.GetPosition() - transform.position;
				// Zeroing y keeps the push horizontal.
				dis.y = 0;
				// Turns dis into the push needed to reach the edge: with radius 4, ball radius 1
				// and the ball 3 units away, the target is 5 and the push is 2.
				dis = (dis.normalized * (radius + bp.ballRadius)) - dis;
				// In that example disLerp is 2/5 = 0.4, so the angle passed on is π/2 × 0.6; a
				// deeper ball gives a smaller angle.
				float disLerp = dis.magnitude / (radius + bp.ballRadius); 
				Vector2 rdisp = Vector2.zero;
				Rugs.RugsUtilities.GetProjectedPoint2D(dis.x, dis.z, (Mathf.PI/2) * (1 - disLerp), ref rdisp);
				dis.x = rdisp.x;
				dis.z = rdisp.y;
				bp.rb.position = bp.GetPosition() + dis;
			}
		}
	}

	void OnTriggerStay(Collider other) {
		OffsetPlayer(other);
	}

	void OnTriggerEnter(Collider other) {
		OffsetPlayer(other);
	}

	void OnTriggerExit(Collider other) {
		if(other.gameObject.CompareTag("Sphere")){
			BallPerson bp = other.gameObject.GetComponentInParent<BallPerson>();
			if(bp != null){
				// Clears the ball person's sprite container offset once it leaves.
				bp.SetExtraSpriteContainerOffset(Vector3.zero);
			}
		}
	}
}
