/*
 * Fence post that falls over when a ball that isn't standing hits it fast enough, when anything
 * enters its trigger, or through a registered cheat. While updatePolyLine is set, FixedUpdate
 * moves point relatedPolyIndex of the poly line to the post's first child so the fence line
 * follows the animation. LineSettled stops that, and NotifyPostDestroyed forwards to
 * NotifyBrokenDelegate.
 */
using UnityEngine;
using System.Collections;

public class FarmBreakablePost : MonoBehaviour {

	Animator anim;
	public RugsPolyLine polyLine;
	public int relatedPolyIndex;
	bool updatePolyLine;

	Transform topTran;

	public delegate void PostNotifyFunction(FarmBreakablePost post);

	public PostNotifyFunction NotifyBrokenDelegate;

	public Collider fenceColliderForRemoval;
	AudioSource audioSource;

	// Use this for initialization
	void Start () {
		updatePolyLine = true;
		anim = GetComponent<Animator>();
		topTran = transform.GetChild(0);
		LevelController.instance.AddCheat("Knock fence down", Cheat);
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	public void Cheat(){
		StartCoroutine(Cheating());
	}

	/// <summary>
	/// Disables the fence collider and fires Knocked twice, one second apart.
	/// </summary>
	IEnumerator Cheating(){
		fenceColliderForRemoval.enabled = false;
		anim.SetTrigger("Knocked");
		updatePolyLine = true;
		yield return new WaitForSeconds(1f);
		anim.SetTrigger("Knocked");
		updatePolyLine = true;
	}

	void FixedUpdate () {
		if(updatePolyLine && polyLine != null){
			polyLine.MovePointTo(topTran.position, relatedPolyIndex);
		}
	}

	public void NotifyPostDestroyed(){
		if(NotifyBrokenDelegate != null){
			NotifyBrokenDelegate(this);
		}
	}

	public void LineSettled(){
		updatePolyLine = false;
	}

	void OnCollisionEnter(Collision col){
		BallPerson ball = BallPersonHelpers.GetBallPersonFromCollision(col);
		if(ball != null && !ball.isStanding()){
			if(ball.isFastEnoughToKnockOver(60)){
				anim.SetTrigger("Knocked");
				updatePolyLine = true;
			}
		}
	}

	void OnTriggerEnter(Collider col){
		anim.SetTrigger("Knocked");
		updatePolyLine = true;
		fenceColliderForRemoval.enabled = false;
	}

    public void PlaySound(string sound) {
        Rugs.SFXController.Play(sound, audioSource);
    }
}
