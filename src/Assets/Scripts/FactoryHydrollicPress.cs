/*
 * Hydraulic press whose Animator Powered bool follows powered, with an out or in sound on each
 * change. While firing, which StartFiring and EndFiring switch, any ball touching the child
 * collider or entering a trigger is knocked over and launched along the press's local x axis at
 * forceAmount. Child collision enter and stay both route to OnCollisionEnter, so a ball resting
 * against the press is pushed every physics step while firing.
 */
using UnityEngine;

public class FactoryHydrollicPress : MonoBehaviour {

	public float forceAmount = 1000;
	bool firing = false;
	Vector3 tv;
	Animator anim;
	bool _powered = false;
	ColliderWithDelegates colDel;
	AudioSource audioSource;

	public bool powered{
		get {
			return _powered;
		}
		set {
			_powered = value;
			anim.SetBool("Powered", _powered);
			if(_powered){
				Rugs.SFXController.Play("FACTORY_PISTONS_OUT", audioSource);
			}
			else{
				Rugs.SFXController.Play("FACTORY_PISTONS_IN", audioSource);
			}
		}
	}

	public void Toggle(){
		powered = !powered;
	}
	void Start () {
		firing = false;
		_powered = false;
		anim = GetComponent<Animator>();
		// The push direction is computed once in Start, so rotating the press later does not
		// change it; by default it is 1000 along local x.
		tv = Vector3.right * forceAmount;
		tv = this.transform.rotation * tv;
		colDel = GetComponentInChildren<ColliderWithDelegates>();
		colDel.OnCollisionEnterDelegate += OnCollisionEnter;
		colDel.OnCollisionStayDelegate += OnCollisionEnter;
		audioSource = this.gameObject.AddComponent<AudioSource>();
	}

	// Update is called once per frame
	void Update () {
	
	}

	public void StartFiring(){
		firing = true;
	}
	public void EndFiring(){
		firing = false;
	}

	void OnCollisionEnter(Collision col){
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(!firing){
			return;
		}
		if(ball != null){
			ball.KnockOver();
			ball.HoldRollForXSeconds(0.2f);
			ball.rb.velocity = tv;
			ball.rb.AddForce(tv * 60);
			if(ball != null){
				// Puts the ball two radii out from the first contact point, along the line from
				// contact to ball centre, so it clears the press surface.
				Vector3 offset = ball.GetPosition() - col.contacts[0].point;
				offset = offset.normalized * ball.ballRadius * 2;
				ball.rb.transform.position = offset + col.contacts[0].point;
			}
		}

		
	}

	void OnTriggerEnter(Collider collider){
		if(!firing){
			return;
		}
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollider(collider);

		if(ball != null){
			ball.KnockOver();
			ball.rb.velocity = tv;
			ball.rb.AddForce(tv * 60);
		}

		
	}
}
