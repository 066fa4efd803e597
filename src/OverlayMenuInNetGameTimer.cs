/*
 * Runs and displays the round countdown, with the host as the authority over the time. Offline or
 * on the host, Update subtracts frame time unless the multiplayer pause overlay is up, and plays
 * the final-seconds sound once. On the host, NetBuildPkts sends the current time at very high
 * priority; clients overwrite their time from those messages in NetHandleMsg. NetInit must
 * register the object before any messages flow; NetReset and OnDestroy unregister it. The label
 * and its colour update every frame on every peer, started or not.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Rugs.XNet;
using Rugs.XNet.Utility;
using Rugs.XNet.Unity.UI;

public class OverlayMenuInNetGameTimer : MonoBehaviour, INetMessageHandler
{
	/// <summary>
	/// Sentinel meaning no net object is registered; NetInit, NetReset, OnDestroy and NetGetId all
	/// work against it.
	/// </summary>
	private const ushort INVALID_NET_OBJECT_ID = 65535;
	private const float SYNC_OFFSET = 0.06666667f;

	public TextMeshProUGUI textTimer;
	private bool started = false;
	/// <summary>
	/// Makes the final-seconds sound play once; only Start resets it.
	/// </summary>
	private bool startedFinal3 = false;
	public float time = 60f;
	public Color normalTimeColor = Color.white;
	public Color lastFewSecsColor = Color.red;
	private ushort netObjectId = INVALID_NET_OBJECT_ID;

	public void Start()
	{
		startedFinal3 = false;

		if ( LevelController.instance != null )
		{
			LevelController.instance.AddCheat( "Skip Timer", CheatTimer );
			LevelController.instance.AddCheat( "Skip Timer 5sec", CheatTimer5 );
		}
	}

	public void CheatTimer()
	{
		if ( time > 0.0f )
		{
			// Leaves 0.2 seconds so the normal countdown in Update reaches zero and clamps on its
			// own.
			time = 0.2f;
		}
	}

	public void CheatTimer5()
	{
		if ( time > 0.0f )
		{
			// From 3 seconds this leaves -2, which Update neither counts down nor clamps.
			time -= 5.0f;
		}
	}

	public void Update()
	{
		// decrement timer
		bool online = NetLobbyManager.GetInstance().IsOnline();

		if ( started )
		{
			if ( !online || NetLobbyManager.GetInstance().IsHost() )
			{
				bool continueTimer = true;
				// In multiplayer the timer holds while the pause overlay is shown.
				if ( GameController.Instance.GameMode == GameController.GameModes.Multiplayer && OverlayMenuInNetGamePause.isShown )
				{
					continueTimer = false;
				}

				if ( continueTimer && time > 0.0f )
				{
					time -= Time.deltaTime;
					if ( time <= 0.0f )
					{
						time = 0.0f; // only host does ending round
					}

					// A threshold of 4.0 lines up with the truncated display, e.g. 3.98 already
					// shows "3".
					if ( !startedFinal3 && time <= 4.0f )
					{
						startedFinal3 = true;
						LevelController.PlaySound( "MULTIPLAYER_FINAL_3_SECS" );
					}
				}
			}
		}

		// display timer
		if ( time >= 11.0f ) // normal time from 60-11 secs = 49secs
		{
			textTimer.color = normalTimeColor;
		}
		else // ending time from 10-0 secs = 11secs
		{
			textTimer.color = lastFewSecsColor;
		}
		// The cast truncates, so 10.7 shows "10" and is drawn in the last-seconds colour because
		// it is below 11.
		textTimer.text = ( (int)time ).ToString();
	}

	private void OnDestroy()
	{
		if ( netObjectId != INVALID_NET_OBJECT_ID )
		{
			NetLobbyManager.GetInstance().UnregisterNetObject( netObjectId );
			netObjectId = INVALID_NET_OBJECT_ID;
		}
	}

	// public accessors

	public float GetTime()
	{
		return time;
	}

	// networking

	public void NetInit()
	{
		// Re-initialising releases the old id first, so each instance holds at most one
		// registration.
		if ( netObjectId != INVALID_NET_OBJECT_ID )
		{
			NetReset();
		}
		netObjectId = NetLobbyManager.GetInstance().RegisterNetObject( this );
	}

	public void NetReset()
	{
		if ( netObjectId != INVALID_NET_OBJECT_ID )
		{
			NetLobbyManager.GetInstance().UnregisterNetObject( netObjectId );
			netObjectId = INVALID_NET_OBJECT_ID;
		}
	}

	public void NetUpdate()
	{
	}

	public void NetHandleMsg( ushort pktSequence, NetMessage msg )
	{
		// The host owns the time and ignores sync messages.
		if ( NetLobbyManager.GetInstance().IsHost() )
		{
			return;
		}

		if ( msg is TimeSyncNetMessage )
		{
			TimeSyncNetMessage tSNM = (TimeSyncNetMessage)msg;
			time = tSNM.time - SYNC_OFFSET; // because of host lag ( round trip time / 2 )
		}
	}

	public void NetBuildPkts()
	{
		if ( NetLobbyManager.GetInstance().IsHost() )
		{
			// Messages come from a pool and are then handed to the lobby's priority queue.
			TimeSyncNetMessage msg = MemoryPoolManager.Alloc<TimeSyncNetMessage>( this );
			msg.time = time;
			NetLobbyManager.GetInstance().AddPriorityMessage( msg, PacketPriority.Priority.kVeryHigh );
		}
	}

	// starting and stopping

	public bool IsStarted()
	{
		return started;
	}

	public void StartTimer()
	{
		started = true;
	}

	public void StopTimer()
	{
		started = false;
	}

	public ushort NetGetId()
	{
		return netObjectId;
	}
}
