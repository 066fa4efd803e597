/*
 * Nudges a chain of ball-to-ball hits so each follows the path the aim display predicted.
 * SetupFromAimDisplay records, for each predicted hit, the firing ball, the struck ball, their
 * expected positions and the predicted outgoing direction. CheckCollision is called on each
 * collision. If the pair matches the current record, the struck ball's velocity is redirected and
 * the next record becomes current; a mismatch clears all records.
 */
using UnityEngine;

public class ShotReboundCorrection {

	internal int MAX_ITEMS = 4;

	/// <summary>
	/// One predicted hit; the setters snapshot each ball's position when assigned, so later checks
	/// measure how far it has moved.
	/// </summary>
	private class ShotReboundCorrectionItem{
		private BallPerson _bpFired;
		private BallPerson _bpHit;
		internal Vector3 normalisedDirectionVector;
		internal Vector3 ballHitStartPosition;
		internal Vector3 ballFiredStartPosition;

		internal BallPerson bpFired{
			get{return _bpFired;}
			set{
				_bpFired = value;
				if (_bpFired != null) ballFiredStartPosition = _bpFired.GetPosition();
			}
		}
		
		internal BallPerson bpHit{
			get{return _bpHit;}
			set{
				_bpHit = value;
				if (_bpHit != null) ballHitStartPosition = _bpHit.GetPosition();
			}
		}

		public bool CheckStartPositions(float maxDiscrepency = 0.5f)
		{
			return Rugs.RugsUtilities.IsWithinRadiusXZ(ballHitStartPosition, bpHit.GetPosition(), maxDiscrepency) && Rugs.RugsUtilities.IsWithinRadiusXZ(ballFiredStartPosition, bpFired.GetPosition(), maxDiscrepency);
		}

		/// <summary>
		/// Velocity is not normalised, so this compares speed times cosine against minDot: speed 2
		/// at 60° gives 1 and passes, speed 0.8 at 60° gives 0.4 and fails.
		/// </summary>
		public bool CheckVelocityDot(float minDot = 0.5f)
		{
			return Vector3.Dot(normalisedDirectionVector, bpHit.rb.velocity) > minDot;
		}

		public void Apply()
		{
			// Keeps the speed and replaces the direction: velocity (3,0,4) with direction (1,0,0)
			// becomes (5,0,0).
			bpHit.rb.velocity = this.normalisedDirectionVector * bpHit.rb.velocity.magnitude;
		}

	}

	ShotReboundCorrectionItem[] items;
	internal int currentIndex;
	internal int currentCount;
	/// <summary>
	/// Set by SetupFromAimDisplay; Cancel does not reset it.
	/// </summary>
	private bool active;

	public ShotReboundCorrection()
	{
		items = new ShotReboundCorrectionItem[MAX_ITEMS];
		for (int i = 0; i < MAX_ITEMS; i++) // pre create for performance
			items[i] = new ShotReboundCorrectionItem();
	}

	public void Cancel()
	{
		for (int i = 0; i < MAX_ITEMS; i++)
		{
			ShotReboundCorrectionItem sc = items[i];
			sc.bpFired = null;
			sc.bpHit = null;
		}
		currentCount = 0;
		currentIndex = 0;
	}

	void Next()
	{
		currentIndex++;
		if (currentIndex >= currentCount)//stop being persistent if old...
		{
			Cancel();
		}
	}

	public bool CheckCollision(BallPerson bp1, BallPerson bp2)
	{
		// Returns false without touching state when inactive or when either ball has already
		// triggered its collision sound.
		if (!active || bp1.otherBallAlreadyTriggeredSound || bp2.otherBallAlreadyTriggeredSound) // already triggered a noise? 
			return false;
		
		// Check the preferred relationship.
		if (currentIndex < 0 || currentIndex >= MAX_ITEMS) Cancel();
		ShotReboundCorrectionItem sc = items[currentIndex];
		
		// Orders the pair so bp1 is the expected firer; if neither ball is the firer, a collision
		// involving the expected struck ball breaks the chain.
		if (bp1 == sc.bpFired) {}// all good
		else if (bp2 == sc.bpFired) {
			var temp = bp1;bp1 = bp2;bp2 = temp;//sort order if needed to flip
		}
		else {
			if (bp1 == sc.bpHit || bp2 == sc.bpHit) Cancel(); // screwed up the matching- reset the whole thing.
			return false;
		}
		
		if(bp2 != sc.bpHit) {Cancel();return false;} // non matching ball will screw up the pairing, so we wipe the slate clean!
		
		//now we can see what to do...
		if (sc.CheckVelocityDot() && sc.CheckStartPositions(8f))
		{
			sc.Apply();
			Next();
			return true;
		}
		else
		{
			Cancel();
			return false;
		}
	}

	internal void SetupFromAimDisplay(AimDisplay aimDisplay, BallPerson parent)
	{
		Cancel();
		
		var predictedBallPath = aimDisplay.aimSpriteManagers[0];
		var bp = predictedBallPath.ballTarget;
		if (bp == null) return;

		var startPos = predictedBallPath.GetEndPoint();
		currentIndex = 0;
		bool maxCollisions = false;
		active = true;
		for (int i = 1 ; i < aimDisplay.aimSpriteManagers.Length; i++)
		{
			predictedBallPath = aimDisplay.aimSpriteManagers[i];
			
			var item = items[currentIndex];
			item.bpFired = parent;
			// Replaces the setter's snapshot with the end of the previous predicted path, where
			// the firer is expected to be at impact.
			item.ballFiredStartPosition = startPos;
			item.bpHit = bp;
			item.normalisedDirectionVector = predictedBallPath.direction.normalized;

			// The record is written before this check, so one more record is filled after the path
			// that ended the chain.
			if (maxCollisions) break;
			
			parent = bp;
			bp = predictedBallPath.ballTarget;
			startPos = predictedBallPath.GetEndPoint();
			currentIndex++;

			// The chain continues only while the path just taken is visible and hits a ball.
			if (predictedBallPath.visible && predictedBallPath.ballTarget != null) {}
			else maxCollisions = true;
		}
		// The index rewinds so CheckCollision starts at the first predicted hit; Next clears
		// everything once the index reaches currentCount.
		currentCount = currentIndex + 1;
		currentIndex = 0;

	}
}
