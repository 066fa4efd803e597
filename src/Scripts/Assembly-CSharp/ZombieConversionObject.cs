/*
 * Plays the effect of a dead ball turning into a zombie, then swaps in the zombie.
 * ConvertBallToZombie spawns the transition prefab, sets its ball and optional listener, and
 * notifies the listener. LateUpdate first follows the dead ball while lowering the sprite's
 * _Cutoff. Offline or on the host, this runs until the value hits 0.02, when
 * ConvertDeadBallToZombieBall creates the zombie. After that it reuses the cutoff value, restarted
 * at 3, to drive the new zombie's face rollStartY. When that reaches 0, it deactivates itself in
 * multiplayer or destroys itself otherwise.
 */
using System;
using UnityEngine;

public class ZombieConversionObject : MonoBehaviour
{
	public BallPerson deadBall;

	private BallPerson newZombie;

	private Vector3 offset;

	private Material mat;

	private SpriteRenderer sr;

	private float cutOffValue;

	private float speed;

	private bool spawnedNewBall;

	private IZombieNotifications iZombieNotifyConverted;

	public static void ConvertBallToZombie(BallPerson ballPerson, IZombieNotifications notify = null)
	{
		GameObject prefab = Resources.Load("_Prefabs/City/Zombies/Zombie_Transition") as GameObject;
		GameObject transitionObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
		ZombieConversionObject conversion = transitionObject.GetComponent<ZombieConversionObject>();
		conversion.deadBall = ballPerson;
		conversion.iZombieNotifyConverted = notify;
		if (notify != null)
		{
			notify.Zombie_OnConvertionToZombieStarted(ballPerson);
		}
	}

	private void Start()
	{
		// A small pull toward the camera plus a per-type height offset, added to the dead ball's
		// body position each frame.
		this.offset = Vector3.back * 0.02f;
		BallPerson.BallPersonType ballPersonType = this.deadBall.ballPersonType;
		if (ballPersonType != BallPerson.BallPersonType.White)
		{
			if (ballPersonType != BallPerson.BallPersonType.Ballet)
			{
				if (ballPersonType != BallPerson.BallPersonType.Goalie)
				{
					base.transform.localScale = Vector3.one * 2.864483f;
				}
				else
				{
					base.transform.localScale = Vector3.one * 2.864483f;
					this.offset.y += -1.4f;
				}
			}
			else
			{
				base.transform.localScale = Vector3.one * 3.2f;
				this.offset.y += 1.5f;
			}
		}
		else
		{
			base.transform.localScale = Vector3.one * 3.126297f;
			this.offset.y += 0.66f;
		}
		this.cutOffValue = 1f;
		this.speed = 0f;
		this.sr = base.GetComponent<SpriteRenderer>();
		this.sr.material.SetFloat("_Cutoff", this.cutOffValue);
	}

	public float CutOffValue
	{
		get
		{
			return this.cutOffValue;
		}
		set
		{
			this.cutOffValue = value;
		}
	}

	private void LateUpdate()
	{
		if (this.spawnedNewBall)
		{
			// speed ranges from -0.5 to 1.5, so the value can briefly rise, but it averages 0.5
			// per second. From 3 that takes about 6 seconds to reach 0.
			this.speed = Mathf.Sin(Time.timeSinceLevelLoad * 10f) + 0.5f;
			this.cutOffValue -= Time.deltaTime * this.speed;
			if (this.cutOffValue < 0f)
			{
				this.cutOffValue = 0f;
				if (this.newZombie != null)
				{
					this.newZombie.faceManager.rollStartY = 0f;
				}
				if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
				{
					base.gameObject.SetActive(false);
				}
				else
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
			else if (this.newZombie != null)
			{
				this.newZombie.faceManager.rollStartY = this.cutOffValue;
			}
		}
		else if (this.deadBall != null)
		{
			// Clients in an online game never advance the effect or trigger the conversion here.
			NetLobbyManager lobby = NetLobbyManager.GetInstance();
			bool isOnlineHost = lobby.IsOnline() && lobby.IsHost();
			if (!lobby.IsOnline() || isOnlineHost)
			{
				this.speed = Mathf.Sin(Time.timeSinceLevelLoad * 10f) + 0.5f;
				// At 0.4 times the average speed of 0.5, the cutoff falls about 0.2 per second, so
				// going from 1 to 0.02 takes about 5 seconds.
				this.cutOffValue -= Time.deltaTime * this.speed * 0.4f;
				base.transform.position = this.deadBall.ballBody.transform.position + this.offset;
				base.transform.rotation = this.deadBall.ballBody.transform.rotation;
				this.cutOffValue = Mathf.Clamp(this.cutOffValue, 0.02f, 1f);
				this.sr.material.SetFloat("_Cutoff", this.cutOffValue);
				if (this.cutOffValue <= 0.02f)
				{
					this.ConvertDeadBallToZombieBall();
				}
			}
		}
	}

	public void ConvertDeadBallToZombieBall()
	{
		if (this.deadBall == null)
		{
			Debug.LogWarning("Trying to convert a NULL dead ball to a zombie!");
			return;
		}
		// Position, velocity and tracker settings are read first because the dead ball may be
		// destroyed below.
		Vector3 position = this.deadBall.GetPosition();
		Vector3 velocity = this.deadBall.rb.velocity;
		if (this.deadBall.playerControlled && ZombieLevelController.instance != null)
		{
			ZombieLevelController.instance.UsePieces(true);
		}
		bool hadSpecialTracker = this.deadBall.AddSpecialItemBallTracker;
		float trackerScale = this.deadBall.specialTrackerRelativeScale;
		string trackerLayer = this.deadBall.layerToUseForBallTracker;
		if (this.iZombieNotifyConverted != null)
		{
			this.iZombieNotifyConverted.Zombie_OnConvertedToZombie(this.deadBall);
		}
		bool isMultiplayer = GameController.Instance.GameMode == GameController.GameModes.Multiplayer;
		// In multiplayer or for black and white balls, the old ball is treated as potted and the
		// zombie gets save index -1. Other balls are destroyed, and their save index moves to the
		// zombie.
		if (isMultiplayer || this.deadBall.isBlackOrWhite())
		{
			this.deadBall.BallPottedStart(isMultiplayer);
			this.newZombie = BallBehaviourZombie.CreateNewZombie(position, -1);
		}
		else
		{
			int saveIndex = this.deadBall.saveIndex;
			UnityEngine.Object.Destroy(this.deadBall.gameObject);
			this.deadBall = null;
			this.newZombie = BallBehaviourZombie.CreateNewZombie(position, saveIndex);
		}
		if (hadSpecialTracker)
		{
			this.newZombie.AddSpecialItemBallTracker = true;
			this.newZombie.specialTrackerRelativeScale = trackerScale;
			this.newZombie.layerToUseForBallTracker = trackerLayer;
			this.newZombie.SetupSpecialTracker();
		}
		this.newZombie.respawn = false;
		this.newZombie.startState = BallPerson.BallPersonState.StateRolling;
		this.newZombie.HoldRollForXSeconds(2f);
		this.newZombie.faceManager.facingAngle = 180f;
		this.newZombie.faceManager.startPosition = this.newZombie.faceManager.transform.localPosition = Vector3.up * 3f;
		this.newZombie.movementSinceLastUpdate = Vector3.forward * 3f;
		this.newZombie.facingAngle = 180f;
		this.newZombie.targetFacingAngle = 180f;
		this.newZombie.rb.velocity = velocity;
		this.spawnedNewBall = true;
		this.speed = 0f;
		// Restarts the countdown for the face-roll phase in LateUpdate and hides the transition
		// sprite.
		this.cutOffValue = 3f;
		this.sr.enabled = false;
	}
}
