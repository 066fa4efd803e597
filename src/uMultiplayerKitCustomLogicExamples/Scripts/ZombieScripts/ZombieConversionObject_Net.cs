/*
 * Plays a dissolve on a sprite laid over a dead ball, then turns that ball into a zombie.
 * ConvertBallToZombie spawns the overlay under the ball's body, and LateUpdate lowers the material
 * cutoff. When the cutoff reaches 0.02, ConvertDeadBallToZombieBall resets the ball for a new roll
 * and hides the sprite. A second countdown from 3 then feeds the face manager's rollStartY and
 * adds the Zombie behaviour at zero. Only the host advances either countdown.
 */
using UnityEngine;

public class ZombieConversionObject_Net : MonoBehaviour
{
	public BallPerson deadBall;

	Vector3 offset;

	Material mat;
	SpriteRenderer sr;

	float cutOffValue;

	float speed;

	bool spawnedNewBall;


	public static void ConvertBallToZombie(BallPerson ballPerson)
	{
		//start zombie conversion

		GameObject body = ballPerson.transform.Find("BallSprites/BallHead/BallBody").gameObject;

		GameObject resource = (GameObject)Resources.Load("_Prefabs/City/Zombies/Zombie_Transition_Net");
		GameObject obj = Instantiate(resource, Vector3.zero, Quaternion.identity, body.transform);
		ZombieConversionObject_Net zco = obj.GetComponent<ZombieConversionObject_Net>();
		zco.deadBall = ballPerson;
		ballPerson.NotifyBecomingZombie(zco);

	}

	void Start()
	{
		offset = new Vector3(0, 0, -0.02f);
		if (deadBall.ballPersonType == BallPerson.BallPersonType.White)
		{
			// White balls get a larger overlay that is raised by 0.12.
			transform.localScale = Vector3.one * 0.5f;
			offset.y += 0.12f;
		}
		else
		{
			transform.localScale = Vector3.one * 0.28f;
		}

		cutOffValue = 1;
		speed = 0;

		sr = GetComponent<SpriteRenderer>();
		sr.material.SetFloat("_Cutoff", cutOffValue);
	}

	public float CutOffValue
	{
		get
		{
			return cutOffValue;
		}
		set
		{
			cutOffValue = value;
		}
	}

	void LateUpdate()
	{
		NetLobbyManager nlm = NetLobbyManager.GetInstance();

		if (spawnedNewBall)
		{
			if (cutOffValue > 0)
			{
				if (nlm.IsHost())
				{
					// Speed swings between -0.5 and 1.5, so the value can briefly climb. The
					// below-zero branch runs only once, because the value is set to 0 and the
					// outer check fails on later frames.
					speed = Mathf.Sin(Time.timeSinceLevelLoad * 10) + 0.5f;
					cutOffValue -= Time.deltaTime * speed;
				}

				if (cutOffValue < 0)
				{
					cutOffValue = 0;
					deadBall.faceManager.rollStartY = 0;

					deadBall.AddBehaviourByType(BallBehaviour.BehaviourNames.Zombie);
					deadBall.NotifySwapToZombieBall();
				}
				else 
				{
					deadBall.faceManager.rollStartY = cutOffValue;
				}
			}
		}
		else
		{
			if(deadBall != null)
			{
				if (nlm.IsHost())
				{
					speed = Mathf.Sin(Time.timeSinceLevelLoad * 10) + 0.5f;
					// Other peers apply whatever cutOffValue holds, which the public CutOffValue
					// setter can change.
					cutOffValue -= Time.deltaTime * speed * 0.4f;
				}
				transform.localPosition = offset;
				transform.rotation = deadBall.ballBody.transform.rotation;

				cutOffValue = Mathf.Clamp(cutOffValue, 0.02f, 1);
				sr.material.SetFloat("_Cutoff", cutOffValue);

				if (cutOffValue <= 0.02f)
				{
					cutOffValue = 0.02f;
					ConvertDeadBallToZombieBall();
				}
			}
		}
	}

	public void ConvertDeadBallToZombieBall()
	{
		if( deadBall == null)
		{
			Debug.LogWarning("Trying to convert a NULL dead ball to a zombie!");
			return;
		}
		Vector3 pos = deadBall.GetPosition();

		if (deadBall.playerControlled && ZombieLevelController.instance != null)
		{
			ZombieLevelController.instance.UsePieces(true);
		}

		deadBall.respawn = false;

		deadBall.startState = BallPerson.BallPersonState.StateRolling;
		deadBall.HoldRollForXSeconds(2);

		deadBall.faceManager.facingAngle = 180;
		deadBall.faceManager.startPosition = Vector3.up * 3;

		deadBall.movementSinceLastUpdate = Vector3.forward * 3;
		deadBall.facingAngle = 180;
		deadBall.targetFacingAngle = 180;


		spawnedNewBall = true;

		speed = 0;

		// Starting at 3 makes the second LateUpdate phase count rollStartY down from 3 to 0 before
		// the Zombie behaviour is added.
		cutOffValue = 3;

		sr.enabled = false;
	}

}
