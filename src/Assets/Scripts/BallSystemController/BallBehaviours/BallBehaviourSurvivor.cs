/*
 * Makes a hatless ball seek the nearest unworn SURVIVOR_TREE hat. Update counts down while
 * standing and calls GotoNearestHat, which queues a walk and restarts the countdown, and it
 * retargets when another ball takes the hat first. Once a hat is worn, it cancels any walk toward
 * a Hat-tagged object and plays excited audio cues.
 */
using UnityEngine;

public class BallBehaviourSurvivor : BallBehaviour
{
	private Rigidbody rb;
	private BallHat targetHat;
	/// <summary>
	/// Seconds until the next hat search while standing; GotoNearestHat resets it to 4.
	/// </summary>
	private float checkForHatCountDown = 3f;

	private float playAudioClueIn = 2.5f;

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		rb = ballPerson.rb;
		checkForHatCountDown = 1;
		targetHat = null;
	}

	public override bool Update()
	{
		if (ballPerson.hat != null)
		{
			playAudioClueIn -= Time.deltaTime;
			if (playAudioClueIn <= 0)
			{
				// The next cue comes after a random 7–15 s.
				playAudioClueIn = Random.Range(7f, 15f);
				ballPerson.TriggerAudio(BallAudioManager.AudioEventType.BallExcited);
			}
			targetHat = null;
			if (ballPerson.currentWalkTarget.active && ballPerson.currentWalkTarget.TargetGameObject != null && ballPerson.currentWalkTarget.TargetGameObject.CompareTag("Hat"))				{
				ballPerson.ballActions.Clear(false);
				ballPerson.ClearWalkTarget();
			}
			return false;
		}

		// Searches only when there is no target or the walk has stopped.
		if (targetHat == null || !ballPerson.currentWalkTarget.active)
		{
			if (ballPerson.isStanding())
			{
			checkForHatCountDown -= Time.deltaTime;
			if (checkForHatCountDown < 0)
			{
				GotoNearestHat();
			}
			}
		}
		else
		{

			// Another ball took the hat. If still walking to it, the ball retargets; otherwise it
			// forgets the target.
			if (ballPerson.hat == null && targetHat.wearer != null)
			{
				if (ballPerson.currentWalkTarget.active && ballPerson.currentWalkTarget.TargetGameObject == targetHat.gameObject)
				{
					ballPerson.ballActions.Clear(false);
					ballPerson.ClearWalkTarget();
					GotoNearestHat();
				}
				else
				{
					targetHat = null;
				}
			}
		}

		return false;
	}


	public override void OnDestroy()
	{
	}

	public void GotoNearestHat()
	{
		checkForHatCountDown = 4;
		targetHat = GetClosesetCamoHat();
		if (targetHat != null)
		{
			ballPerson.ballActions.WalkTo(ballPerson, targetHat.transform, 18, 3, false, true);
		}
	}

	public override bool notifyBallComingToRest(BallPerson _ballPerson)
	{
		// Coming to rest with no target and no walk schedules a search in 3 s; otherwise the ball
		// retargets at once.
		if (targetHat == null && !ballPerson.currentWalkTarget.active)
		{
			checkForHatCountDown = 3;
		}
		else
		{
			GotoNearestHat();
		}
		
		return true;
	}

	/// <summary>
	/// Nearest unworn SURVIVOR_TREE hat within maxDistance, or null when HatManager has no list.
	/// </summary>
	private BallHat GetClosesetCamoHat(float maxDistance = 1000f)
	{
		if (HatManager.hats == null)
		{
			return null;
		}
		BallHat closest = null;
		float closestDist = maxDistance * maxDistance;
		
		for (int i = HatManager.hats.Count; --i >= 0;)
		{
			BallHat h = HatManager.hats[i];
			if (h.wearer == null && h.HatType == BallHat.HatTypes.SURVIVOR_TREE)
			{
				float dist = Vector3.SqrMagnitude(h.transform.position - ballPerson.rb.transform.position);
				if (closestDist == -1 || dist < closestDist)
				{
					closestDist = dist;
					closest = h;
				}
			}
		}
		return closest;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
			return false;
	}
}
