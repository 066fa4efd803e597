/*
 * Catches a ball person that enters its trigger, holds it at a point beside the barrel, and fires
 * it away from the cannon's centre. A player occupant aims with the stick, which charges power and
 * draws a preview line through the apex and landing point of the shot. Offline, other occupants
 * fire on their own after a delay. Online, only the host accepts entries. Flags set by Update and
 * the trigger are turned into entering, firing and exiting messages by NetBuildPkts, and
 * NetHandleMsg replays them on the receiving side.
 */
using System;
using Rugs.XNet.Utility;
using UnityEngine;

public class Cannon : MonoBehaviour, INetMessageHandler
{
	private BallPerson occupant;

	public float firePower = 40f;

	/// <summary>
	/// Shot strength from 0 to 1. It is reset to 0 on entry and forced to 1 for automatic or
	/// network-caused fires.
	/// </summary>
	private float power = 1f;

	private Vector3 tv;

	private Vector2 tv2;

	private Vector3 tv3;

	public float timeUntilAutoFire = 2f;

	private Vector3 highestPointOfArch;

	private Vector3 landingPoint;

	private Vector3 fireVelocity;

	/// <summary>
	/// Counts up while the cannon is empty and is reset by Fire. AddToCannon accepts a new occupant
	/// only after more than one second.
	/// </summary>
	private float timeSinceFired;

	private float timeInCannon;

	public RugsPolyLine powerLine;

	/// <summary>
	/// This flag and the next two are set when an event happens and cleared by NetBuildPkts once
	/// the matching message is queued.
	/// </summary>
	private bool ballEnteringMessage;

	private bool ballFiringMessage;

	private bool ballExitingMessage;

	/// <summary>
	/// Kept after Fire clears occupant, so firing and exiting messages can still name the ball.
	/// </summary>
	private BallPerson lastOccupant;

	/// <summary>
	/// ushort.MaxValue marks the cannon as not registered with the lobby.
	/// </summary>
	private ushort netObjectId = ushort.MaxValue;

	/// <summary>
	/// Highest packet sequence applied for each non-interactive state, one slot per enum name.
	/// Position updates with a lower sequence are ignored.
	/// </summary>
	private ushort[] lastPktSequence;

	private void Start()
	{
		lastPktSequence = new ushort[Enum.GetNames(typeof(BallPersonNonInteractiveMessage.NonInteractiveState)).Length];
		powerLine.lineRenderer.enabled = false;
	}

	private void Update()
	{
		bool isHostOrOffline = !NetLobbyManager.GetInstance().IsOnline() || (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost());
		if (!(occupant != null))
		{
			timeSinceFired += Time.deltaTime;
		}
		else
		{
			// Until the entry action chain ends in Freeze, the cannon leaves the occupant alone.
			if (!occupant.freeze)
			{
				return;
			}
			// Pins the occupant 2.85 units along the cannon's local left every frame.
			occupant.rb.transform.position = base.transform.TransformPoint(Vector3.left * 2.85f);
			occupant.rb.angularVelocity = Vector3.zero;
			if (occupant.playerControlled)
			{
				tv2 = occupant.whiteBallController.player.Input.GetAim();
				// Clamping the stick to unit length makes its magnitude the target power, in the
				// range 0..1.
				if (tv2.sqrMagnitude >= 1f)
				{
					tv2.Normalize();
				}
				// Power eases toward the stick magnitude, and the preview line shows only above
				// 0.4.
				power = Mathf.Lerp(power, tv2.magnitude, Time.deltaTime * 5f);
				powerLine.lineRenderer.enabled = power > 0.4f;
				UpdateFireVelocity();
				highestPointOfArch = GetTopOfTrajectoryArc(fireVelocity, Physics.gravity.y, occupant.GetPosition());
				powerLine.MovePointTo(powerLine.transform.InverseTransformPoint(highestPointOfArch), 1);
				// With the table below the apex, both arguments are negative, so their ratio is
				// positive. For example, an apex 10 above the table with gravity -9.81 gives
				// sqrt(20/9.81), about 1.43 s.
				float d = GetTimeToDropToFloor(TableManager.instance.GetTableY() - highestPointOfArch.y, Physics.gravity.y);
				landingPoint = highestPointOfArch + fireVelocity * d;
				// The vertical part added on the line above is replaced by the table height, so
				// only the horizontal travel from the apex counts.
				landingPoint.y = TableManager.instance.GetTableY();
				powerLine.MovePointTo(powerLine.transform.InverseTransformPoint(landingPoint), 2);
				if (occupant.whiteBallController.player.Input.GetFireHard())
				{
					lastOccupant = occupant;
					Fire();
					ballFiringMessage = true;
				}
			}
			else if (!NetLobbyManager.GetInstance().IsOnline())
			{
				// Offline, a non-player occupant fires at full power after timeUntilAutoFire
				// seconds in the cannon.
				power = 1f;
				timeInCannon += Time.deltaTime;
				if (timeInCannon >= timeUntilAutoFire)
				{
					Fire();
					ballFiringMessage = true;
				}
			}
		}
	}

	/// <summary>
	/// net is true when the fire comes from a received message, in which case fireVelocity has
	/// already been set from that message. On the host, and for network fires, the action chain
	/// ends in NetFinishedFiring so an exiting message follows.
	/// </summary>
	private void Fire(bool net = false)
	{
		if (occupant != null)
		{
			if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost())
			{
				// The ball stays on the floor-only layer for 0.2 s after unfreezing, then returns
				// to the ball layer.
				occupant.ballActions.UnFreeze(occupant).Wait(0.2f).MoveToLayer(occupant, KEY.LAYER_BALL)
					.CallFunction(occupant, NetFinishedFiring);
			}
			else if (!net)
			{
				occupant.ballActions.UnFreeze(occupant).Wait(0.2f).MoveToLayer(occupant, KEY.LAYER_BALL);
			}
			else
			{
				occupant.ballActions.UnFreeze(occupant).Wait(0.2f).MoveToLayer(occupant, KEY.LAYER_BALL)
					.CallFunction(occupant, NetFinishedFiring);
			}
			occupant.rb.angularVelocity = Vector3.zero;
			if (!net)
			{
				UpdateFireVelocity();
			}
			occupant.KnockOver();
			occupant.HoldRollForXSeconds(0.1f);
			occupant.rb.velocity = fireVelocity;
			occupant.DisableCollisionControlUntilLand();
			if (occupant.playerControlled)
			{
				occupant.whiteBallController.disableAim = false;
			}
			occupant.PlaySound("FIRE_CATAPULT");
			// Clearing occupant ends the hold in Update and starts the timeSinceFired cooldown.
			occupant = null;
		}
		timeSinceFired = 0f;
		powerLine.lineRenderer.enabled = false;
	}

	/// <summary>
	/// The direction runs from the cannon's centre out through the occupant and is scaled by power
	/// × firePower × 2. With power 1 and firePower 40, the launch speed is 80.
	/// </summary>
	private void UpdateFireVelocity()
	{
		if (occupant != null)
		{
			fireVelocity = occupant.GetPosition();
			fireVelocity -= base.transform.position;
			fireVelocity.Normalize();
			fireVelocity *= power * firePower;
			fireVelocity *= 2f;
		}
	}

	private Vector3 GetTopOfTrajectoryArc(Vector3 force, float gravityY, Vector3 startPosition)
	{
		// The time to the apex is -vy/g. For example, vy 20 and g -10 give 2 s and a rise of 40 -
		// 20 = 20. The horizontal offset is the horizontal velocity times 2.
		float timeToTop = (0f - force.y) / gravityY;
		float y = force.y * timeToTop + 0.5f * gravityY * (timeToTop * timeToTop);
		force *= timeToTop;
		force.y = y;
		return startPosition + force;
	}

	private float GetTimeToDropToFloor(float distance, float gravity)
	{
		return Mathf.Sqrt(2f * distance / gravity);
	}

	private Vector3 GetLandingPosition(Vector3 force, Vector3 startPositon, float floorY, float gravityY)
	{
		float distanceToFall = floorY - startPositon.y;
		float timeToLand = (0f - force.y) - Mathf.Sqrt(force.y * force.y + 2f * gravityY * distanceToFall) * gravityY;
		Debug.Log("distanceToFall " + distanceToFall + " force.y " + force.y + " gravityY " + gravityY + " _ " + timeToLand);
		Vector3 result = startPositon + force * timeToLand;
		result.y = floorY;
		return result;
	}

	/// <summary>
	/// Moves the ball to the floor-only layer, jumps it to the hold point and freezes it. Power
	/// starts at 0, so a player must push the stick to charge, and their aim is disabled until the
	/// shot.
	/// </summary>
	private void AddToCannon(BallPerson bp)
	{
		if (bp != null && timeSinceFired > 1.0)
		{
			power = 0f;
			timeInCannon = 0f;
			occupant = bp;
			occupant.KnockOver();
			occupant.HoldRoll = true;
			occupant.ballActions.MoveToLayer(occupant, KEY.LAYER_FLOOR_ONLY).JumpTo(occupant, base.transform.TransformPoint(Vector3.left * 2.85f)).Freeze(occupant);
			occupant.PlaySound("SUBURBIA_BOILER_BASH");
			if (occupant.playerControlled)
			{
				occupant.whiteBallController.disableAim = true;
			}
		}
	}

	private void OnTriggerEnter(Collider col)
	{
		bool isOnline = NetLobbyManager.GetInstance().IsOnline();
		bool isHostOrOffline = !isOnline || (isOnline && NetLobbyManager.GetInstance().IsHost());
		if (!isHostOrOffline)
		{
			return;
		}
		if (occupant != null)
		{
			// Online, a second ball entering an occupied cannon fires the current occupant at full
			// power.
			if (isOnline)
			{
				power = 1f;
				Fire();
				ballFiringMessage = true;
			}
			return;
		}
		BallPerson ballPersonFromCollider = BallPersonHelpers.GetBallPersonFromCollider(col);
		AddToCannon(ballPersonFromCollider);
		if (isOnline)
		{
			ballEnteringMessage = true;
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		// The host fires a remote player's ball at full power when anything collides with the
		// cannon.
		if (NetLobbyManager.GetInstance().IsOnline() && NetLobbyManager.GetInstance().IsHost() && occupant != null && !occupant.IsLocal)
		{
			power = 1f;
			Fire();
			ballFiringMessage = true;
		}
	}

	public ushort NetGetId()
	{
		return netObjectId;
	}

	public void NetReset()
	{
		if (netObjectId != ushort.MaxValue)
		{
			NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
			netObjectId = ushort.MaxValue;
		}
	}

	public void NetInit()
	{
		if (netObjectId != ushort.MaxValue)
		{
			NetReset();
		}
		netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
	}

	public void NetInitWithID(ushort uniqueNetId)
	{
		NetLobbyManager.GetInstance().RegisterNetObjectWithID(this, uniqueNetId);
		netObjectId = uniqueNetId;
	}

	public void NetUpdate()
	{
	}

	/// <summary>
	/// Clients handle entering, during and exiting messages. The host handles only during messages,
	/// which a client sends when its own player fires.
	/// </summary>
	public void NetHandleMsg(ushort pktSequence, NetMessage msg)
	{
		if (NetLobbyManager.GetInstance().IsClient())
		{
			if (msg is BallPersonCanonNonInteractiveMessage)
			{
				BallPersonCanonNonInteractiveMessage ballPersonCanonNonInteractiveMessage = (BallPersonCanonNonInteractiveMessage)msg;
				if (ballPersonCanonNonInteractiveMessage.state == BallPersonNonInteractiveMessage.NonInteractiveState.kEntering)
				{
					BallPerson ballPerson = (BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(ballPersonCanonNonInteractiveMessage.ballId);
					if (ballPerson != null)
					{
						ballPerson.NetNonInteractive = true;
						if (occupant == null)
						{
							// Pushes the cooldown past one second so AddToCannon accepts the ball
							// whenever this client last fired.
							timeSinceFired = 1.1f;
							AddToCannon(ballPerson);
						}
					}
				}
				else if (ballPersonCanonNonInteractiveMessage.state == BallPersonNonInteractiveMessage.NonInteractiveState.kDuring)
				{
					if (occupant != null)
					{
						// Uses the sender's velocity so both sides launch the same shot.
						fireVelocity = ballPersonCanonNonInteractiveMessage.fireVelocity;
						Fire(true);
					}
					// The position is applied only when this sequence is not lower than the last
					// one applied for this state.
					if (pktSequence >= lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state])
					{
						lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state] = pktSequence;
						BallPerson ballPerson = (BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(ballPersonCanonNonInteractiveMessage.ballId);
						if (ballPerson != null)
						{
							ballPerson.rb.position = new Vector3(ballPersonCanonNonInteractiveMessage.x, ballPersonCanonNonInteractiveMessage.y, ballPersonCanonNonInteractiveMessage.z);
						}
					}
				}
				else if (ballPersonCanonNonInteractiveMessage.state == BallPersonNonInteractiveMessage.NonInteractiveState.kExiting)
				{
					if (occupant != null)
					{
						Fire(true);
					}
					BallPerson ballPerson = (BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(ballPersonCanonNonInteractiveMessage.ballId);
					if (ballPerson != null)
					{
						ballPerson.NetNonInteractive = false;
						if (pktSequence >= lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state])
						{
							lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state] = pktSequence;
							ballPerson.rb.position = new Vector3(ballPersonCanonNonInteractiveMessage.x, ballPersonCanonNonInteractiveMessage.y, ballPersonCanonNonInteractiveMessage.z);
						}
						if (lastOccupant != null)
						{
							lastOccupant.whiteBallController.disableAim = false;
						}
					}
				}
			}
		}
		else if (NetLobbyManager.GetInstance().IsHost() && msg is BallPersonCanonNonInteractiveMessage)
		{
			BallPersonCanonNonInteractiveMessage ballPersonCanonNonInteractiveMessage = (BallPersonCanonNonInteractiveMessage)msg;
			if (ballPersonCanonNonInteractiveMessage.state == BallPersonNonInteractiveMessage.NonInteractiveState.kDuring)
			{
				if (occupant != null)
				{
					fireVelocity = ballPersonCanonNonInteractiveMessage.fireVelocity;
					Fire(true);
				}
				if (pktSequence >= lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state])
				{
					lastPktSequence[(int)ballPersonCanonNonInteractiveMessage.state] = pktSequence;
					BallPerson ballPerson = (BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(ballPersonCanonNonInteractiveMessage.ballId);
					if (ballPerson != null)
					{
						ballPerson.rb.position = new Vector3(ballPersonCanonNonInteractiveMessage.x, ballPersonCanonNonInteractiveMessage.y, ballPersonCanonNonInteractiveMessage.z);
					}
				}
			}
		}
	}

	public void NetBuildPkts()
	{
		// Only the host sends entering messages. Firing and exiting are handled as either/or in
		// one call, so an exit flagged in the same frame is sent on the next call.
		if (NetLobbyManager.GetInstance().IsHost() && ballEnteringMessage && occupant != null)
		{
			ballEnteringMessage = false;
			lastOccupant = occupant;
			BallPersonCanonNonInteractiveMessage ballPersonCanonNonInteractiveMessage = MemoryPoolManager.Alloc<BallPersonCanonNonInteractiveMessage>(this);
			ballPersonCanonNonInteractiveMessage.ballId = occupant.NetGetId();
			ballPersonCanonNonInteractiveMessage.state = BallPersonNonInteractiveMessage.NonInteractiveState.kEntering;
			NetLobbyManager.GetInstance().AddPriorityMessage(ballPersonCanonNonInteractiveMessage, PacketPriority.Priority.kVeryHigh);
		}
		if (ballFiringMessage && lastOccupant != null)
		{
			ballFiringMessage = false;
			BallPersonCanonNonInteractiveMessage ballPersonCanonNonInteractiveMessage = MemoryPoolManager.Alloc<BallPersonCanonNonInteractiveMessage>(this);
			ballPersonCanonNonInteractiveMessage.ballId = lastOccupant.NetGetId();
			ballPersonCanonNonInteractiveMessage.x = lastOccupant.rb.position.x;
			ballPersonCanonNonInteractiveMessage.y = lastOccupant.rb.position.y;
			ballPersonCanonNonInteractiveMessage.z = lastOccupant.rb.position.z;
			ballPersonCanonNonInteractiveMessage.fireVelocity = fireVelocity;
			ballPersonCanonNonInteractiveMessage.state = BallPersonNonInteractiveMessage.NonInteractiveState.kDuring;
			NetLobbyManager.GetInstance().AddPriorityMessage(ballPersonCanonNonInteractiveMessage, PacketPriority.Priority.kVeryHigh);
		}
		else if (ballExitingMessage && lastOccupant != null)
		{
			ballExitingMessage = false;
			BallPersonCanonNonInteractiveMessage ballPersonCanonNonInteractiveMessage = MemoryPoolManager.Alloc<BallPersonCanonNonInteractiveMessage>(this);
			ballPersonCanonNonInteractiveMessage.ballId = lastOccupant.NetGetId();
			ballPersonCanonNonInteractiveMessage.state = BallPersonNonInteractiveMessage.NonInteractiveState.kExiting;
			ballPersonCanonNonInteractiveMessage.x = lastOccupant.rb.position.x;
			ballPersonCanonNonInteractiveMessage.y = lastOccupant.rb.position.y;
			ballPersonCanonNonInteractiveMessage.z = lastOccupant.rb.position.z;
			NetLobbyManager.GetInstance().AddPriorityMessage(ballPersonCanonNonInteractiveMessage, PacketPriority.Priority.kVeryHigh);
			lastOccupant.whiteBallController.disableAim = false;
		}
	}

	/// <summary>
	/// Runs at the end of the fire action chain and flags the exiting message for the next
	/// NetBuildPkts.
	/// </summary>
	public void NetFinishedFiring(BallPerson ballPerson)
	{
		if (ballPerson != null)
		{
			ballExitingMessage = true;
		}
	}
}
