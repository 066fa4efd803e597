/*
 * Counts collisions from balls moving fast enough to knock over (threshold 60); when hitsUntilDead
 * reaches zero it adds a Rigidbody so the frame falls under physics, switches it to
 * KEY.LAYER_IGNORE_BALL, and ignores every later hit.
 */
using UnityEngine;

public class DinerWindowFrame : MonoBehaviour {

	bool dead;
	public int hitsUntilDead = 3;

	// Use this for initialization
	void Start () {
		dead = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnCollisionEnter(Collision col){
		if(dead){
			return;
		}
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(ball != null && ball.isFastEnoughToKnockOver(60f)){
			hitsUntilDead--;
			if(hitsUntilDead <= 0){
				this.gameObject.AddComponent<Rigidbody>();
				this.gameObject.layer = KEY.LAYER_IGNORE_BALL;
				dead = true;
			}
		}
	}
}
