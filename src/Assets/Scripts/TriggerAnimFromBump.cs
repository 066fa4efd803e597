using UnityEngine;

public class TriggerAnimFromBump : MonoBehaviour {
	private Animator anim;
	public bool rollingOnly;
	// Use this for initialization
	void Start () {
		anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnCollisionEnter(Collision col) {
		BallPerson bp = col.GetBallPersonFromCollision();
		if (bp!=null) {
			if (rollingOnly == false || (rollingOnly==true && bp.isFastEnoughToKnockOver(60f))) {
				anim.SetTrigger("Bump");
			}
		}
	}
}
