/*
 * Makes a companion body trail the Friend object during the dive. It nudges its vertical speed
 * toward Friend's height plus trackingOffset, and keeps its horizontal gap between MinDistance and
 * MaxDistance. When SkyDiveController clears its diving flag, it instead accelerates horizontally
 * away from Friend every frame, even while waiting. While waitForCollide is set, tracking pauses
 * until a collision clears it.
 */
using UnityEngine;

public class SkyDiveFriend : MonoBehaviour 
{

	public GameObject Friend;
		internal Rigidbody body;
	Vector3 towards;

    public bool waitForCollide;

    Vector3 friendPosition;


        public float VelocityChangeFactor = 1.0f;
		public float InitialFallSpeed = 20f;
		public float MaxDistance = 15f;
		public float MinDistance = 5f;
		public Vector3 trackingOffset = Vector3.zero;
		public float MoveSpeed = 10.0f;



		protected virtual void Awake (){
			body = GetComponentInChildren<Rigidbody>();
			body.velocity = Vector3.down * InitialFallSpeed;
		}

		void Update (){

        friendPosition = Friend.transform.position;

			if (!SkyDiveController.IamDoingSomeFuntimeDivings) {
					towards = (body.position - friendPosition); 
					towards.y = 0;
					body.velocity += towards.normalized * Time.deltaTime * MoveSpeed*3;
					return;
			}

			//no point placating when we're about to exit
			if (waitForCollide)
					return;

        
        if (friendPosition.y + trackingOffset.y > body.position.y)
            {
                //go up
                body.velocity += Vector3.up * Time.deltaTime * VelocityChangeFactor;
            }
            else
            {
                //go down
                body.velocity += Vector3.down * Time.deltaTime * VelocityChangeFactor * 0.5f;
            }



            towards = (friendPosition - body.position) - trackingOffset; 
			towards.y = 0;

			// Between MinDistance and MaxDistance no horizontal push is applied. Backing off uses
			// twice the approach rate.
			if (towards.magnitude > MaxDistance) {
				body.velocity += towards.normalized * Time.deltaTime * MoveSpeed; 
			} else if (towards.magnitude < MinDistance) {
				body.velocity -= towards.normalized * Time.deltaTime * MoveSpeed * 2.0f; 
			}

		}

    void OnCollisionEnter( Collision collisionInfo )
    {
        if (waitForCollide)
        {
            waitForCollide = false;
        }
    }
}
