/*
 * Runs the farm level's chicken coop release. Breaking the fence post sends the critter walking to
 * the post and then to the start of the entry path, and it follows that path into the coop. When
 * the path completes, or when a critter is potted, StartTheEscape opens the coop. After 1.4
 * seconds Update releases one chicken from chickenContainer every timeBetweenChickens seconds.
 * After the last chicken, a critter that is still assigned is unfrozen and pushed out from the
 * same exit point.
 */
using UnityEngine;
using System.Collections;

public class LevelFarmController : MonoBehaviour
{
	public FarmBreakablePost fencePost;

	public BallPerson critterBall;
	public RugsPoly critterEntryPath;

	public Transform chickenContainer;

	public Transform coupExitPoint;
	public float timeBetweenChickens = 0.5f;

	/// <summary>
	/// This flag, the countdown and the index together hold the release state: Update counts down
	/// only while the flag is set, and ReleaseNextChicken advances the index and clears the flag at
	/// the end.
	/// </summary>
	private bool releasingChickens;
	/// <summary>
	/// Starts at zero, so the first chicken leaves on the first frame after release begins.
	/// </summary>
	private float timeBeforeNextChicken;
	private int currentChickenIndex;
	private bool chickenCoupQuickFinish;

	public Animator chickenCoupAnimator;

	// Use this for initialization
	void Start ()
	{
		fencePost.NotifyBrokenDelegate += NotifyCritterHasClearRoute;

		LevelController.instance.OnBallEvent += OnBallEvent;
	}

	void OnBallEvent (BallEventType arg1, BallPerson arg2)
	{
		if (arg1 == BallEventType.Pot)
		{
			if (arg2.ballPersonType == BallPerson.BallPersonType.Critter)
			{
				chickenCoupQuickFinish = true;
				// Clearing critterBall makes StartTheEscape and ReleaseNextChicken skip every
				// critter step for the ball that was potted.
				critterBall = null;
				StartCoroutine(StartTheEscape());
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (releasingChickens)
		{
			timeBeforeNextChicken -= Time.deltaTime;

			if (timeBeforeNextChicken <= 0)
			{
				// The timer is reset rather than added to, so one long frame releases only one
				// chicken; for example, with 0.5 s spacing a 1.2 s frame still releases a single
				// chicken.
				timeBeforeNextChicken = timeBetweenChickens;
				ReleaseNextChicken();
			}
		}
	}

	private void ReleaseNextChicken()
	{
		// Children are released in sibling order by index; an empty container just stops the
		// release.
		if (chickenContainer.childCount <= currentChickenIndex)
		{
			releasingChickens = false;
		}
		else
		{
			Transform next = chickenContainer.GetChild(currentChickenIndex);
			BallPerson nextBall = next.GetComponent<BallPerson>();
			nextBall.gameObject.SetActive(true);
			nextBall.rb.transform.position = coupExitPoint.position;
			nextBall.rb.AddForce(Vector3.back * 5000);

			currentChickenIndex++;

			// Checking again right after the increment ends the release on the same call as the
			// last chicken. For example, with 3 children the index reaches 3 after the third
			// chicken, and the critter is pushed out at once.
			if (chickenContainer.childCount <= currentChickenIndex)
			{
				releasingChickens = false;

				if (critterBall != null)
				{
					critterBall.freeze = false;
					critterBall.rb.transform.position = coupExitPoint.position;
					critterBall.rb.AddForce(Vector3.back * 1000);
				}
			}
		}
	}
	
	public void NotifyCritterHasClearRoute(FarmBreakablePost post)
	{
		if (critterBall != null)
		{
			// The two walks run in order, and NotifyCritterArrivedAtCoup runs only after both
			// finish; the walk targets fencePost rather than the post argument.
			critterBall.ballActions.
				WalkTo(critterBall, fencePost.transform.position, 24, 4, false, true).
				WalkTo(critterBall, critterEntryPath.GetGlobalPoint(0), 24, 4, false, true).
				CallFunction(critterBall, NotifyCritterArrivedAtCoup);
		}
	}

	public void NotifyCritterArrivedAtCoup(BallPerson bp)
	{
		bp.CameraFocusStart(false);
		bp.AddBallToPoly(critterEntryPath, 18, 1, 1, false, false, true, 3);
		// Reaching the end of critterEntryPath starts the escape through
		// NotifyCritterBallArrivedInCoup.
		bp.polyFollower.onComplete += NotifyCritterBallArrivedInCoup;
		bp.PlaySound("FARMYARD_CRITTER_BREAK_IN", false);
	}

	IEnumerator StartTheEscape()
	{
		if (critterBall != null)
		{
			// The critter stays frozen through the coop-open wait and the chicken release, until
			// ReleaseNextChicken unfreezes it after the last chicken.
			critterBall.freeze = true;
		}
		
		chickenCoupAnimator.Play("Open");
		
		yield return new WaitForSeconds(1.4f);
		
		releasingChickens = true;

		if (critterBall != null)
		{
			critterBall.CameraFocusEnd(false);
		}
	}
	
	public void NotifyCritterBallArrivedInCoup(Transform transform, RugsPoly poly)
	{
		StartCoroutine(StartTheEscape());
	}
}
