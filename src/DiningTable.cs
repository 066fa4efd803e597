/*
 * Runs a breakable table whose food comes off in batches as it is hit. Awake sorts the food
 * highest first and sizes each batch as the food count divided by Health, rounded up, so the last
 * hit empties the table. A collision from a ball person who is not standing calls Damage, which
 * ignores hits closer together than MinDamageInterval. Each accepted hit lowers Health, plays a
 * wobble or collapse animation, and starts FlingFruit on the next batch.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum TableCollapseStyle { FallDown, Half, Flip, FallInHole };

public class DiningTable : MonoBehaviour {

	public TableCollapseStyle CollapseStyle;
	private Animator animator;
	public Rigidbody[] Food;
	public Transform FoodParent;
	public int Health = 3;
	public float FoodFlingForceFactor = 0.3f;
	private int OriginalHealth = 3;
	public float MinDamageInterval = 1.0f; // 1 second between damage being applied
	public int OpenHole = -1; // once the table's collapsed, then if this is > -1, open the table's hole to the corresponding hole.

	public bool IsCollapsed{
		get { return Health == 0; }
	}
	private float lastDamageAt;
	private int PortionsPerFlip;
	private int LastFlipIndex;

	public string audioTriggerDestroy;
	public string audioTriggerHit;
	private AudioSource audioSource;

	void Awake(){
		animator = GetComponent<Animator>();
		if(Food.Length == 0 && FoodParent != null){
			Food = FoodParent.GetComponentsInChildren<Rigidbody>();
		}
		// With 7 food and Health 3 this is 3, so the hits fling items 0-2, 3-5, then 6.
		PortionsPerFlip = Mathf.CeilToInt((float) Food.Length / (float) Health);
		// sort by y order
		float[] ys = new float[Food.Length];
		for(int i = 0; i < Food.Length; i++){
			Rigidbody r = Food[i];
			// Food stays kinematic, held in place, until FlingFruit releases its batch.
			r.isKinematic = true;
			r.gameObject.layer = KEY.LAYER_IGNORE_SELF;
			ys[i] = r.position.y;
		}
		// Sorts Food by the matching ys, lowest first; the reverse then puts the highest items
		// first, so the top food flies off first.
		System.Array.Sort(ys, Food);
		System.Array.Reverse(Food);
		audioSource = gameObject.AddComponent<AudioSource>();
		// Keeps the Health set in the Inspector after Awake has used it.
		OriginalHealth = Health;
	}

	void OnCollisionEnter(Collision collision) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollision(collision);
		if(bp != null && !bp.isStanding()){
			Damage(collision.relativeVelocity);
		}
	}

	void Damage(Vector3 dir){
		// Once Health reaches 0 the table is collapsed and further hits are ignored.
		if(Time.time - lastDamageAt > MinDamageInterval && Health > 0){
			lastDamageAt = Time.time;
			Health--;
			if(Health > 0){
				animator.Play("Wobble");
				if(!string.IsNullOrEmpty(audioTriggerHit)) Rugs.SFXController.Play(audioTriggerHit, audioSource);
			} else {
				if(!string.IsNullOrEmpty(audioTriggerDestroy)) Rugs.SFXController.Play(audioTriggerDestroy, audioSource);
				if(CollapseStyle == TableCollapseStyle.FallDown){
					animator.Play("Collapse");
				} else if (CollapseStyle == TableCollapseStyle.Half){
					animator.Play("HalfCollapse");
				} else if (CollapseStyle == TableCollapseStyle.Flip){
					animator.Play("Flip");
				} else if (CollapseStyle == TableCollapseStyle.FallInHole){
					animator.Play("CollapseIntoHole");
				}
				if(OpenHole >= 0){
					TableManager.instance.tablePoly.holes[OpenHole].targetSize = 7;
				}
			}
			StartCoroutine(FlingFruit(dir));
		}
	}

	IEnumerator FlingFruit(Vector3 direction){
		direction.Normalize();
		int NextFlipIndex = LastFlipIndex + PortionsPerFlip;
		int limit = Mathf.Min(NextFlipIndex, Food.Length);
		// If earlier batches have already passed the end of Food, limit is raised to LastFlipIndex
		// so the batch array has length zero, not a negative length.
		if(limit < LastFlipIndex) limit = LastFlipIndex;
		Rigidbody[] flungFood = new Rigidbody[limit - LastFlipIndex];
		int flung_i = 0;
		for(int i = LastFlipIndex; i < limit; i++){
			Rigidbody r = Food[i];
			r.isKinematic = false;
			r.AddForce(direction * FoodFlingForceFactor * Random.Range(1.0f, 1.5f), ForceMode.VelocityChange);
			flungFood[flung_i++] = r;
		}
		// Advances by a full batch even when fewer items were left, which can push the index past
		// Food.Length.
		LastFlipIndex = NextFlipIndex;
		yield return new WaitForSeconds(2.0f);
		for(int i = 0; i < flungFood.Length; i++){
			Rigidbody r = flungFood[i];
			// An item may have been destroyed or deactivated during the two-second wait, so it is
			// skipped.
			if(r == null || !r.gameObject.activeInHierarchy) continue;
			if(r.gameObject.CompareTag("Sphere")){
				r.gameObject.layer = KEY.LAYER_BALL;
			} else {
				r.gameObject.layer = KEY.LAYER_IGNORE_BALL;
			}
		}
	}
}
