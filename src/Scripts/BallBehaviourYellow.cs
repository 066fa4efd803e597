/*
 * Makes a ball panic when a fast collision happens nearby. While scared, it walks in a circle for
 * 4.5 seconds and then stops. A hit between two other balls scares it within 45 units, if at least
 * one of them is knocked over. A white-ball hit scares it within 22.5 units. Being hit itself ends
 * the scare at once. Network clients skip Update unless the feedback-loop debug option is set.
 */
using UnityEngine;

public class BallBehaviourYellow : BallBehaviour
{

	Rigidbody rb;
	float direction = 1f;

	float scaredCounter;
	float timeUntilNotScared;
	float timeSinceLastScare;
	bool isScared;
	float currentAngle;

	float speed;

	public float scareDistance = 45f;

	float lastDir;

	public override void Awake(BallPerson _ballPerson)
	{
		base.Awake(_ballPerson);
		rb = ballPerson.rb;

		isScared = false;

		// Walk speed scales with world size: a scale of 2 gives a speed of 6.
		speed = 3 * ballPerson.transform.lossyScale.x;

		ballPerson.autoAvoidHoles = ballPerson.autoAvoidWalls = TablePoints.instance == null;
		ballPerson.autoAvoidObstacles = true;
	}

	public override bool Update()
	{
		if (NetLobbyManager.GetInstance().IsClient() && !NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
		{
			return true;
		}

		if (ballPerson.isStanding())
		{
			if (isScared)
			{
				timeUntilNotScared -= Time.deltaTime;

				if (timeUntilNotScared <= 0)
				{
					isScared = false;
					ballPerson.currentWalkSpeed = 0;
					ballPerson.canNonPlayerKnockOver = true;
				}
				else
				{
					if (!ballPerson.autoAvoidAdjustedDirectionThisUpdate)
					{
						ballPerson.currentWalkSpeed = speed;
						// Turns at one radian per second in the current direction, with the angle
						// wrapped back into the range 0 to 2π.
						ballPerson.targetWalkAngle += Time.deltaTime * direction;

						if (ballPerson.targetWalkAngle < 0)
						{
							ballPerson.targetWalkAngle += (Mathf.PI * 2);
						}
						else if (ballPerson.targetWalkAngle > (Mathf.PI * 2))
						{
							ballPerson.targetWalkAngle -= (Mathf.PI * 2);
						}

						lastDir = ballPerson.targetWalkAngle;
					}
					else
					{
						// When auto-avoidance changed the direction this update, direction is
						// re-derived by comparing the current angle against the last one this code
						// set.
						direction = Mathf.DeltaAngle(ballPerson.targetWalkAngle, lastDir) > 0 ? 1.0f : -1.0f;
					}
				}
			}
		}

		return false;
	}

	public override void OnDestroy()
	{
	}

	void scareYellow()
	{
		if (!ballPerson.isOnTable())
		{
			return;
		}
		
		// Audio plays only on the change into the scared state. Repeat scares just reset the
		// 4.5-second timer.
		if (!isScared)
		{
			ballPerson.TriggerAudio(BallAudioManager.AudioEventType.BallExcited);
		}
		
		isScared = true;

		timeSinceLastScare = 0;

		timeUntilNotScared = 4.5f;

		ballPerson.canNonPlayerKnockOver = false;
	}

	public override bool notifyBallHit(BallPerson _ballPerson, BallPerson _ballPerson2)
	{
		if (_ballPerson != ballPerson && _ballPerson2 != ballPerson)
		{
			if (!_ballPerson.isStanding() || !_ballPerson2.isStanding())
			{
				float distance = Vector3.Distance(_ballPerson.rb.transform.position, ballPerson.rb.transform.position);
				if (distance < scareDistance)
				{
					// A squared speed over 50 means the first ball is moving faster than about
					// 7.07 units per second.
					if (_ballPerson.rb.velocity.sqrMagnitude > 50)
					{
						scareYellow();
					}
				}
			}
		}
		else if (_ballPerson == ballPerson)
		{
			isScared = false;
			ballPerson.currentWalkSpeed = 0;
			ballPerson.canNonPlayerKnockOver = true;
		}

		return false;
	}

	public override bool notifyWhiteBallHit(BallPerson _ballPerson, GameObject _ballPerson2)
	{
		if (_ballPerson2 != ballPerson.gameObject)
		{
			float distance = Vector3.Distance(_ballPerson.rb.transform.position, ballPerson.rb.transform.position);
			if (distance < scareDistance * 0.5f)
			{
				if (_ballPerson.rb.velocity.sqrMagnitude > 50)
				{
					scareYellow();
				}
			}
		}
		else if (_ballPerson == ballPerson)
		{
			isScared = false;
			ballPerson.currentWalkSpeed = 0;
			ballPerson.canNonPlayerKnockOver = true;
		}

		return false;
	}

	public override bool notifyBallFallingInPocket(BallPerson _ballPerson)
	{
		return false;
	}

	public override void NetInit()
	{
	}

	public override void NetReset()
	{
	}

	public override bool NetHandleMsg(ushort pktSequence, Rugs.XNet.Utility.NetMessage msg)
	{
		return false;
	}

	public override void NetBuildPkts()
	{
	}
}
