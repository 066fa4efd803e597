/*
 * While its hat has no wearer, lures an idle ball person to it. After a 3 second start delay it
 * takes a candidate from BallPerson.GetClosestNonFrozenWithHat. It keeps the candidate only if it
 * stands still on the table, has a hat container and is in clear sight, then makes it walk toward
 * the hat at twice its default speed each frame.
 */
using UnityEngine;

public class HatBallPersonAttractor : MonoBehaviour
{
	BallHat hat;

	float waitForNextCheck = 3;

	float rayCheckWait = 0f;

	BallPerson mine = null;

	Vector3 positionOne;

	public BallPerson.BallPersonType onlyFromBallType = BallPerson.BallPersonType.Count;

	// Use this for initialization
	void Start()
	{
		hat = GetComponent<BallHat>();
	}

	// Update is called once per frame
	void Update()
	{
		if(hat.wearer == null)
		{
			if(waitForNextCheck > 0)
			{
				waitForNextCheck -= Time.deltaTime;
			}
			else
			{
				if(mine == null)
				{
					mine = BallPerson.GetClosestNonFrozenWithHat(transform.position, 1000, false, BallPerson.BallPersonType.White, onlyFromBallType);
					if(mine != null)
					{
						if(mine.currentWalkSpeed > 0 || !mine.isStanding() || mine.freeze || !mine.isOnTable() || mine.disableBehaviours || mine.hatContainer == null)
						{
							mine = null;
						}
						else
						{
							// Ray to ensure we can see it
							positionOne = mine.GetPosition() - transform.position;

							// The ray stops 1.5 radii short of the candidate's centre, so the
							// candidate's own surface, one radius out, is not taken as a blocker.
							if(Physics.Raycast(transform.position, mine.GetPosition() - transform.position, positionOne.magnitude - (mine.ballRadius * 1.5f)))
							{
								mine = null;
							}
						}
					}
				}

				if(mine != null)
				{
					mine.SetWalkTowards(transform, mine.defaultWalkSpeed * 2, 0.2f);
					mine.PushWalkDirectionAwayFromHoles(10);

					bool interupted = false;
					rayCheckWait += Time.deltaTime;
					if(rayCheckWait > 1.0f)
					{
						rayCheckWait = 0;

						// Ray to ensure we can see it, periodic check
						positionOne = mine.GetPosition() - transform.position;
						interupted = Physics.Raycast(transform.position, mine.GetPosition() - transform.position, positionOne.magnitude - (mine.ballRadius * 1.5f));
					}

					// Drops the target once it has a hat, falls, is over a hole or loses sight.
					// Sight is rechecked only once a second.
					if(mine.hat != null || !mine.isStanding() || mine.isOverHole() || interupted)
					{
						mine = null;
					}
				}
				else
				{
					// With no target, it searches again after 1 second.
					waitForNextCheck = 1;
				}
			}
		}
	}
}
