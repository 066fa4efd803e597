/*
 * Attaches a pie to a BallPerson, keeping that ball knocked over with its roll held while the pie
 * follows its hat. It releases the ball when a ball that is not standing hits it, or when the
 * player-controlled ball fires. Start reads the Animator and offset, then SetupBallPerson
 * subscribes to the ball's collision, potted and fire events. BreakOut and OnDestroy remove the
 * handlers. Once ballPerson is null, LateUpdate lets the pie drift upward and plays "Close" once.
 */
using UnityEngine;

using Rugs.XNet.Unity.UI;

public class CircusPieSplat : MonoBehaviour {

	public BallPerson ballPerson;
	internal Animator anim;
	internal bool hit;
	internal Vector3 offset;
	private bool destroyed;

	private void Start() {
		hit = false;
		anim = GetComponent<Animator>();
		// 2.5 units up and 1 unit toward negative Z from the hat container, re-applied every
		// LateUpdate so the pie stays in place while the ball moves.
		offset = (Vector3.up * 2.5f) + Vector3.back;
		SetupBallPerson();
	}

	private void OnBallCollisionEnter(Collision collision) {
		BallPerson existingBP = BallPersonHelpers.GetBallPersonFromCollision(collision);
		// A ball that is standing can touch the pie without effect; only a knocked-over one breaks
		// it out.
		if (existingBP != null) {
            if (!existingBP.isStanding()) {
			    BreakOut();
            }
        }
	}

	private void OnWhiteBallFire(BallPerson bp, float angle, float speed, bool backSpin = false) {
		BreakOut();
	}

	/// <summary>
	/// Clearing ballPerson last is what switches LateUpdate to its floating branch and makes repeat
	/// calls and OnDestroy do nothing. Setting playingExplode here stops LateUpdate from playing
	/// "Close" a second time.
	/// </summary>
	public void BreakOut() {
		if (ballPerson != null) {
			ballPerson.OnDelegateCollisionEnter -= OnBallCollisionEnter;
			hit = true;
			anim.Play("Close");
			playingExplode = true;
			ballPerson.HoldRollForXSeconds(0.1f);
			ballPerson.KnockOver();
			ballPerson.timeInBallPersonState = 0.1f;
			if (ballPerson.playerControlled) {
				ballPerson.whiteBallController.canAimRolling = false;
				ballPerson.whiteBallController.OnDelegateFire -= OnWhiteBallFire;
			}
			ballPerson.PlaySound("CIRCUS_PIE_ESCAPE_WHITE", false);
			ballPerson = null;
        }
	}

	public void ReadyForDeady() {
		destroyed = true;
		Destroy(this.gameObject);
	}

	public void NotifyBallPotted(BallPerson ballPerson, TablePoly.TableHole pocket = null) {
		// Skips work when ReadyForDeady or OnDestroy already ran. The assignment below clears only
		// the parameter, which shadows the field, so OnDestroy still finds the field and removes
		// every handler.
		if (destroyed) return;
		ballPerson = null;
		Destroy(this.gameObject);
	}

	private void OnDestroy() {
		destroyed = true;
		if (ballPerson != null) {			
			ballPerson.OnDelegateCollisionEnter -= OnBallCollisionEnter;
			ballPerson.notifyPottedHandler -= NotifyBallPotted;
			if (ballPerson.playerControlled) {
				ballPerson.whiteBallController.canAimRolling = false;
				ballPerson.whiteBallController.OnDelegateFire -= OnWhiteBallFire;
			}
			ballPerson = null;
		}
	}

	private void SetupBallPerson() {
		if (ballPerson != null) {
			ballPerson.KnockOver();
			ballPerson.HoldRoll = true;
			ballPerson.OnDelegateCollisionEnter += OnBallCollisionEnter;
			ballPerson.notifyPottedHandler += NotifyBallPotted;
			if (ballPerson.playerControlled) {
				ballPerson.whiteBallController.canAimRolling = true;
				ballPerson.whiteBallController.OnDelegateFire += OnWhiteBallFire;
			}
		}
	}

	private bool playingExplode;
	/// <summary>
	/// Runs after the ball has moved this frame and re-asserts HoldRoll each time, so nothing else
	/// can release the roll while the pie is on. A ball below Y -15 takes the pie with it. Once
	/// released, the pie rises 10 units per second.
	/// </summary>
	private void LateUpdate() { 
		if (ballPerson != null) {
			transform.position = ballPerson.hatContainer.transform.position + offset;
			ballPerson.HoldRoll = true;
			if (transform.position.y < -15) {
				Destroy(this.gameObject);
			}
		}
		else {
			transform.position += Vector3.up * Time.deltaTime * 10;
			if (!playingExplode) {
				hit = true;
				anim.Play("Close");
				playingExplode = true;
			}
		}
	}
}
