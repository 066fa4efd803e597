/*
 * Catches balls that enter its trigger and holds them frozen along a RugsPolyLine rope, whose
 * middle point sags more as more balls are held. Start fills a pool of BallOnRope records, one per
 * ball plus two spare. These records move between the inactive list and the active list, which is
 * kept ordered by X. FixedUpdate eases the sag and places each ball along the line. When the count
 * reaches ballCountTrigger, or the cheat fires, PlayEnding lets the lion grab the rope and take
 * balls off one at a time from the middle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rugs.XNet.Unity.UI;
using Rugs;

public class CircusRope : MonoBehaviour {
	
	public Vector3 ballOffset = Vector3.up;

	private RugsPolyLine line;
	private List<BallPerson> ballList;
	private List<BallOnRope> ballRopeInactiveList;
	private List<BallOnRope> ballRopeActiveList;
	public int ballCountTrigger = 5;
	public RugsElasticEaserFloat elasticYCentre;

	/// <summary>
	/// startLerp climbs from 0 to 1 while a ball eases onto the rope. It also scales how much of
	/// the line that ball occupies, so newcomers push their neighbours apart gradually.
	/// </summary>
	private class BallOnRope {
		public float startLerp;
		public BallPerson bp;
    }

	private bool ropeMoving;
	private Vector3 tv;
	private Vector3 tv2;

	public Animator lionAnim;
	public Transform lionHandLink;
	private bool controlledByLion;
	private bool playingLionSequence = false;
	private float extraDroopValue;

	public Animator ladderAnim;
	public OnCollisionUnFreezeBall unFreezeBallOnLadder;

	private AudioSource audioSource;

	private void Awake() {
		playingLionSequence = false;

		line = GetComponent<RugsPolyLine>();
		ballList = new List<BallPerson>();
		audioSource = gameObject.AddComponent<AudioSource>();
		tv = Vector3.zero;
	}

	private void Start() {
		ropeMoving = false;
		elasticYCentre.current = elasticYCentre.target = 0;
		ballRopeInactiveList = new List<BallOnRope>();
		ballRopeActiveList = new List<BallOnRope>();
		// AddBallToLine takes the last inactive record without checking. A ball can be on the line
		// only once, so at most one record per ball is ever in use.
		for (int i = 0; i < BallManager.GetBallCount() + 2; i++) {
			ballRopeInactiveList.Add(new BallOnRope());
		}
		LevelController.instance.AddCheat("Start Lion Eating", runPlayEndingCoroutine);
    }

	public void runPlayEndingCoroutine() {
		if (!playingLionSequence) {
			StartCoroutine(PlayEnding());
        }
    }

	private IEnumerator PlayEnding() {
		// Set before the first wait, so that further triggers during the sequence do not start a
		// second coroutine.
		playingLionSequence = true;
		yield return new WaitForSeconds(1f);
		lionAnim.Play("GrabRope");
		ladderAnim.Play("Break");
		if (unFreezeBallOnLadder != null) {
			unFreezeBallOnLadder.KnockOff();
		}
		yield return new WaitForSeconds(0.2f);
		// Line points 0 and 2 are moved to fixed spots. Point 1 then follows the lion's hand,
		// because controlledByLion makes FixedUpdate copy the hand height.
		tv.Set(4.1f, -1.49f, 0);
		line.MovePointTo(tv, 0);
		tv.Set(66.3f, -0.66f, 0);
		line.MovePointTo(tv, 2);
		controlledByLion = true;
		yield return new WaitForSeconds(0.6f);
		while (ballRopeActiveList.Count > 0) {
			// Always takes the middle entry. For example, with 5 balls it takes index 2, then with
			// 4 balls index 2, then index 1, and so on, 1.2 seconds apart.
			int indexOffset = ballRopeActiveList.Count / 2;
			BallOnRope bolr = ballRopeActiveList[indexOffset];
			BallPerson bp = bolr.bp;
			RemoveFromLine(indexOffset);
			// RemoveFromLine has just put the ball on the ball layer and unfrozen it. This
			// overrides the layer to floor-only, and OnLandSetLayerTo restores the ball layer when
			// it lands.
			bp.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
			bp.CameraFocusEnd(true);
			bp.ignoreFocus = true;
			bp.OnLandSetLayerTo = KEY.LAYER_BALL;
			bp.PlaySound("CIRCUS_LION_SWALLOW", false);
			bp.ballActions.UnFreeze(bp, 0f).JumpTo(bp, Vector3.zero, 1f, false, true);
			yield return new WaitForSeconds(1.2f);
		}
		yield return new WaitForSeconds(0.6f);
		// After the sequence, any single ball landing on the rope restarts the ending. The extra 3
		// units of droop keep the rope lower than the ball count alone would make it.
		ballCountTrigger = 1;
		extraDroopValue = 3f;
		lionAnim.Play("Release");
		playingLionSequence = false;
		controlledByLion = false;
    }

	private bool BallRopeListContains(BallPerson bp) {
		for (int i = 0; i < ballRopeActiveList.Count; i++) {
			if (ballRopeActiveList[i].bp == bp) {
				return true;
            }
        }
		return false;
    }

	private int GetBallRopeListIndex(BallPerson bp) {
		for (int i = 0; i < ballRopeActiveList.Count; i++) {
			if (ballRopeActiveList[i].bp == bp) {
				return i;
			}
		}
		return -1;
	}

	public void AddBallToLine(BallPerson bp) {
		if (BallRopeListContains(bp)) return;
		int insertIndex = ballRopeActiveList.Count, count = ballRopeActiveList.Count;
		// Walks back from the end and stops at the first entry whose X is greater, so the list
		// stays in descending X order. For example, with Xs [9,5,2], a ball at 4 is inserted at
		// index 2, giving [9,5,4,2].
		while (--count >= 0) {
			if (ballRopeActiveList[count].bp.GetX() > bp.GetX()) break;
			insertIndex = count;
		}
		BallOnRope bolr = ballRopeInactiveList[ballRopeInactiveList.Count - 1];
		ballRopeInactiveList.RemoveAt(ballRopeInactiveList.Count - 1);
		bolr.bp = bp;
		bolr.startLerp = 0;
		ballRopeActiveList.Insert(insertIndex, bolr);
		bp.freeze = true;
		ropeMoving = true;
		// The player's ball keeps its layer and is kept on-table until it is cued. Other balls go
		// to the floor-only layer.
		if (bp.playerControlled) {
			bp.forceIsOnTableTrue = true;
			bp.whiteBallController.OnDelegateWhiteBallCueued += OnWhiteBallCued;
        } else { 
			bp.MoveToLayer(KEY.LAYER_FLOOR_ONLY);
        }
		SFXController.Play("CIRCUS_WIRE_LAND", audioSource, -1f, -1f, false);
		// runPlayEndingCoroutine ignores this while a sequence is already running.
		if (ballRopeActiveList.Count >= ballCountTrigger) {
			runPlayEndingCoroutine();
        }
    }

	/// <summary>
	/// Undoes what AddBallToLine set on the ball and returns the record to the pool for reuse.
	/// </summary>
	private void RemoveFromLine(int index) {
		BallOnRope bolr = ballRopeActiveList[index];
		ballRopeActiveList.RemoveAt(index);
		if (bolr.bp != null) {
			bolr.bp.MoveToLayer(KEY.LAYER_BALL);
			bolr.bp.forceIsOnTableTrue = false;
			bolr.bp.freeze = false;
			bolr.bp = null;
		}
		ballRopeInactiveList.Add(bolr);
	}

	private void RemoveFromLine(BallPerson bp) {
		int index = GetBallRopeListIndex(bp);
		if (index != -1) {
			RemoveFromLine(index);
		}
	}

	private void OnWhiteBallCued(BallPerson whiteBall, BallPerson target, Vector3 firePower) {
		// Unsubscribes itself, so only the first cue after landing removes the ball from the line.
		whiteBall.whiteBallController.OnDelegateWhiteBallCueued -= OnWhiteBallCued;
		RemoveFromLine(whiteBall);
    }

	private void OnTriggerEnter(Collider col) {
		BallPerson bp = BallPersonHelpers.GetBallPersonFromCollider(col);
		// Frozen balls are skipped, which includes every ball already held on the rope.
		if (bp != null && !bp.freeze) {
			AddBallToLine(bp);
		}
	}
	
	private void FixedUpdate() {
        if (ropeMoving) {
			
			if (controlledByLion) {
				elasticYCentre.current = lionHandLink.position.y - transform.position.y;
            } else { 
				// The target sag is -(count + extraDroop - 1) * 2. For example, 3 balls with no
				// extra droop give -4, and 1 ball after the ending gives -6.
				elasticYCentre.target = -(ballRopeActiveList.Count + extraDroopValue - 1) * 2f;
				elasticYCentre.Update();
            }
			tv = line.positions[1];
			tv.y = elasticYCentre.current;
			line.MovePointTo(tv, 1);

			float totalLength = line.GetTotalLength();
			float lenToUse = 6.5f / totalLength;
			float halved = ballList.Count * 0.5f;

			float totalOfActives = 0f;
			for (int b = ballRopeActiveList.Count - 1; b >= 0; b--) {
				BallOnRope bolr = ballRopeActiveList[b];
				BallPerson bp = bolr.bp;
				if (bp == null) continue;
				totalOfActives += lenToUse * bolr.startLerp;
			}

			float startPointX = totalOfActives * 0.5f;
			// Centres the group on 0.5. For example, three landed balls at 0.1 each total 0.3, so
			// placing starts at 0.35 and the balls sit at 0.35, 0.45 and 0.55.
			float lineStart = 0.5f - startPointX;

			float currentX = lineStart;
			// Iterates from the end of the descending list, so the ball with the lowest X is
			// placed first along the line.
			for (int b = ballRopeActiveList.Count - 1; b >= 0; b--) {
				BallOnRope bolr = ballRopeActiveList[b];
				BallPerson bp = bolr.bp;
				if (bp == null) continue;
				this.line.GetPointOnPoly(ref tv, currentX);
				currentX += lenToUse * bolr.startLerp;
				if (bolr.startLerp < 1) {
					// Reaches 1 after half a second, when the ball is made to stand. Until then,
					// its height is pulled 30% toward the rope each step, then lerped toward the
					// rope point by startLerp.
					bolr.startLerp += Time.deltaTime * 2;
					if (bolr.startLerp >= 1) {
						bolr.startLerp = 1;
						bolr.bp.MakeBallStand(true);
                    }
					tv2 = bp.GetPosition();
					tv2.y = Mathf.Lerp(tv2.y, tv.y + ballOffset.y, 0.3f);
					bp.rb.transform.position = Vector3.Lerp(tv2, tv + ballOffset, bolr.startLerp);
				} else {
					bp.rb.transform.position = tv + ballOffset;
				}
				if (bp.playerControlled && bp.whiteBallController.currentControlVector.y > 0.8f) {
					// Pushing up past 0.8 drops the player off the rope with a backward force.
					// Removing index b while counting down leaves the entries not yet visited in
					// place.
					RemoveFromLine(b);
					bp.rb.AddForce(Vector3.back * 800);
				}
			}
		}
    }
}
