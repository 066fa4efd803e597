/*
 * Pooled network messages carry ghost, cue-aim, ball-person and special-ball state between peers,
 * and VSModeNetController runs a versus match over them. Each message writes its fields after the
 * base header in Serialise and reads them back in the same order in Deserialise. Its pool hooks
 * supply a factory, an initial count, a growth step and a reset of its fields to defaults. On the
 * host, the controller sends score and countdown-time messages from OnBuildSendPackets. Clients
 * apply them in OnHandleMessageRcvd and drop stale time syncs by packet sequence, while Update
 * turns the mode script's ball counts into scores and wins.
 */
using System.Collections;
using Rugs;
using Rugs.XNet.Utility;
using Rugs.XNet.Matchmaking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Carries a graveyard ghost's position, its velocity and its state together, so a receiver gets
/// all three from one message.
/// </summary>
public class GraveGhostStateNetMessage : NetMessage
{
    public float x;
    public float y;
    public float z;
    public float vx;
    public float vy;
    public float vz;
    public Multiplayer_Graveyard_Ghost.State s;

    public GraveGhostStateNetMessage()
    {
    }

    /// <summary>
    /// The field order here is the wire format. Deserialise must read exactly these types in
    /// exactly this order after the base data, or every later value is read from the wrong bits.
    /// </summary>
    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise( bw );
        bw.Write( x );
        bw.Write( y );
        bw.Write( z );
        bw.Write( vx );
        bw.Write( vy );
        bw.Write( vz );
        // The state is narrowed to a byte and written with width 4, matched by ReadByte(4) below,
        // so every State value has to fit that width.
        bw.Write( (byte)s, 4 );
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise( br );
        x = br.ReadFloat();
        y = br.ReadFloat();
        z = br.ReadFloat();
        vx = br.ReadFloat();
        vy = br.ReadFloat();
        vz = br.ReadFloat();
        s = (Multiplayer_Graveyard_Ghost.State)br.ReadByte(4);
    }

    /// <summary>
    /// Pool factory: MemoryPoolInitial and MemoryPoolIncrement give the starting count of 100 and
    /// the growth step of 20 for this message type.
    /// </summary>
    public override object MemoryPoolNewItem()
    {
        return new GraveGhostStateNetMessage();
    }

    public override int MemoryPoolInitial()
    {
        return 100;
    }

    public override int MemoryPoolIncrement()
    {
        return 20;
    }

    /// <summary>
    /// Clears every payload field so a pooled instance starts from zeros and kHidden rather than
    /// the values of the last message it held.
    /// </summary>
    public override void OnMemoryPoolAlloc()
    {
        x = 0;
        y = 0;
        z = 0;
        vx = 0;
        vy = 0;
        vz = 0;
        s = Multiplayer_Graveyard_Ghost.State.kHidden;
        base.OnMemoryPoolAlloc();
    }
}

/// <summary>
/// Sends only the two components of a 2D aim vector, x then y, read back in the same order.
/// </summary>
public class CueAimNetMessage : NetMessage
{
	public Vector2 cueAim;

	public CueAimNetMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( cueAim.x );
		bw.Write( cueAim.y );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		cueAim.x = br.ReadFloat();
		cueAim.y = br.ReadFloat();
	}

	public override object MemoryPoolNewItem()
	{
		return new CueAimNetMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 20;
	}

	public override void OnMemoryPoolAlloc()
	{
		cueAim = Vector2.zero;
		base.OnMemoryPoolAlloc();
	}
}

public class BallPersonStateNetMessage : NetMessage
{
    /// <summary>
    /// Sent as a byte of width 4, so the enum is limited to what fits there. kIdle, kWalk and kRoll
    /// are 0, 1 and 2.
    /// </summary>
    public enum State
    {
        kIdle,
        kWalk,
        kRoll
    }

	public bool force;
	public float x;
	public float y;
	public float z;
	public float velocMag;
	public State s;

	public BallPersonStateNetMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
	    // The bool goes first on the wire, so Deserialise has to read it with ReadBool before any
	    // of the floats.
	    bw.Write( force );
		bw.Write( x );
		bw.Write( y );
		bw.Write( z );
		bw.Write( velocMag );
	    bw.Write( (byte)s, 4 );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
	    force = br.ReadBool();
		x = br.ReadFloat();
		y = br.ReadFloat();
		z = br.ReadFloat();
		velocMag = br.ReadFloat();
	    s = (State)br.ReadByte( 4 );
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonStateNetMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 20;
	}

	public override void OnMemoryPoolAlloc()
	{
		force = false;
		x = 0;
		y = 0;
		z = 0;
		velocMag = 0;
		// The reset default is kWalk, not kIdle, which is the enum's zero value.
		s = State.kWalk;
		base.OnMemoryPoolAlloc();
	}
}

/// <summary>
/// Describes a shot as angle and speed floats plus a backspin flag, written and read in that order.
/// </summary>
public class BallPersonFiredNetMessage : NetMessage
{
    public float angle;
    public float speed;
    public bool backSpin;

    public BallPersonFiredNetMessage()
    {

    }

    public override void Serialise(PackedBitWriter bw)
    {
        base.Serialise(bw);
        bw.Write(angle);
        bw.Write(speed);
        bw.Write(backSpin);
    }

    public override void Deserialise(PackedBitReader br)
    {
        base.Deserialise(br);
        angle = br.ReadFloat();
        speed = br.ReadFloat();
        backSpin = br.ReadBool();
    }

    public override object MemoryPoolNewItem()
    {
        return new BallPersonFiredNetMessage();
    }

    public override int MemoryPoolInitial()
    {
        return 100;
    }

    public override int MemoryPoolIncrement()
    {
        return 20;
    }

    public override void OnMemoryPoolAlloc()
    {
        angle = 0.0f;
        speed = 0.0f;
        backSpin = false;
        base.OnMemoryPoolAlloc();
    }
}

public class BallPersonHitMessage : NetMessage
{
	public float contactX;
	public float contactZ;
	public float vx;
	public float vz;
	public ushort hitBy;

	public BallPersonHitMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( contactX );
		bw.Write( contactZ );
		bw.Write( vx );
		bw.Write( vz );
		// hitBy is written with width 16, the full range of a ushort. The reset below puts
		// ushort.MaxValue in it rather than 0, so a default message does not name id 0.
		bw.Write( hitBy, 16 );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		contactX = br.ReadFloat();
		contactZ = br.ReadFloat();
		vx = br.ReadFloat();
		vz = br.ReadFloat();
		hitBy = br.ReadUShort( 16 );
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonHitMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 20;
	}

	public override void OnMemoryPoolAlloc()
	{
		contactX = 0;
		contactZ = 0;
		vx = 0;
		vz = 0;
		hitBy = ushort.MaxValue;
		base.OnMemoryPoolAlloc();
	}
}

public class BallPersonSpawnMessage : NetMessage
{
	public float x;
	public float z;
	public BallPerson.BallPersonType ballType;
	public ushort uniqueID;

	public BallPersonSpawnMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( x );
		bw.Write( z );
		// The enum is widened to a full int for the wire and cast back on read, while uniqueID
		// uses width 16.
		bw.Write( (int)ballType );
		bw.Write( uniqueID, 16 );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		x = br.ReadFloat();
		z = br.ReadFloat();
		ballType = (BallPerson.BallPersonType)br.ReadInt();
		uniqueID = br.ReadUShort( 16 );
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonSpawnMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 10;
	}

	public override void OnMemoryPoolAlloc()
	{
		x = 0;
		z = 0;
		ballType = BallPerson.BallPersonType.Red;
		base.OnMemoryPoolAlloc();
	}
}

/// <summary>
/// Adds no fields and no Serialise override. Its meaning comes from the message type itself and
/// whatever the base NetMessage carries.
/// </summary>
public class BallPersonKillMessage : NetMessage
{
	public BallPersonKillMessage()
	{
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonKillMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 10;
	}
}

public class BallPersonPottedMessage : NetMessage
{
	public int holeIndex;

	public BallPersonPottedMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( holeIndex );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		holeIndex = br.ReadInt();
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonPottedMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 10;
	}

	public override void OnMemoryPoolAlloc()
	{
		// The reset is -1 rather than 0, so an unfilled message is not mistaken for hole index 0.
		holeIndex = -1;
		base.OnMemoryPoolAlloc();
	}
}

public class BallPersonDoRespawnMessage : NetMessage
{
	public float forceMultiplier;

	public BallPersonDoRespawnMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( forceMultiplier );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		forceMultiplier = br.ReadFloat();
	}

	public override object MemoryPoolNewItem()
	{
		return new BallPersonDoRespawnMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 100;
	}

	public override int MemoryPoolIncrement()
	{
		return 10;
	}

	public override void OnMemoryPoolAlloc()
	{
		forceMultiplier = 0;
		base.OnMemoryPoolAlloc();
	}
}

public class BallPersonNonInteractiveMessage : NetMessage {
	public enum NonInteractiveState {
		kEntering,
		kDuring,
		kExiting
	}

	public float x;
	public float y;
	public float z;

	/// <summary>
	/// The state is sent as a full int. kDuring is both the field initialiser and the pool reset
	/// value, so new and reused instances agree.
	/// </summary>
	public NonInteractiveState state = NonInteractiveState.kDuring;

	public BallPersonNonInteractiveMessage() {
	}

	public override void Serialise( PackedBitWriter bw ) {
		base.Serialise( bw );
		bw.Write( x );
		bw.Write( y );
		bw.Write( z );
		bw.Write( (int)state );
	}

	public override void Deserialise( PackedBitReader br ) {
		base.Deserialise( br );
		x = br.ReadFloat();
		y = br.ReadFloat();
		z = br.ReadFloat();
		state = (NonInteractiveState)br.ReadInt();
	}

	public override object MemoryPoolNewItem() {
		return new BallPersonNonInteractiveMessage();
	}

	public override int MemoryPoolInitial() {
		return 100;
	}

	public override int MemoryPoolIncrement() {
		return 10;
	}

	public override void OnMemoryPoolAlloc() {
		x = y = z = 0;
		state = NonInteractiveState.kDuring;
		base.OnMemoryPoolAlloc();
	}
}

/// <summary>
/// base.Serialise writes x, y, z and state first, and this class then adds ballId and fireVelocity.
/// The reader must therefore call base.Deserialise before reading its own fields.
/// </summary>
public class BallPersonCanonNonInteractiveMessage : BallPersonNonInteractiveMessage {
	public ushort ballId = ushort.MaxValue;
	public Vector3 fireVelocity = new Vector3(0,0,0);

	public BallPersonCanonNonInteractiveMessage() {
	}

	public override void Serialise( PackedBitWriter bw ) {
        base.Serialise(bw);
        bw.Write( ballId, 16 );
		bw.Write( fireVelocity.x );
		bw.Write( fireVelocity.y );
		bw.Write( fireVelocity.z );
	}

	public override void Deserialise( PackedBitReader br ) {
		base.Deserialise( br );
		ballId = br.ReadUShort( 16 );
		fireVelocity.x = br.ReadFloat();
		fireVelocity.y = br.ReadFloat();
		fireVelocity.z = br.ReadFloat();
	}

	public override object MemoryPoolNewItem() {
		return new BallPersonCanonNonInteractiveMessage();
	}

	public override int MemoryPoolInitial() {
		return 100;
	}

	public override int MemoryPoolIncrement() {
		return 10;
	}

	/// <summary>
	/// Resets its own fields, then lets the base reset restore position and state.
	/// </summary>
	public override void OnMemoryPoolAlloc() {
		ballId = ushort.MaxValue;
		fireVelocity.x = fireVelocity.y = fireVelocity.z = 0;
		base.OnMemoryPoolAlloc();
	}
}

/// <summary>
/// The state is written as a plain byte with no width argument and read the same way. This pool
/// starts at 15 and grows by 5, smaller than the other messages.
/// </summary>
public class BearBallStateNetMessage : NetMessage
{
	public BallBehaviourBear.BearStates state;

	public BearBallStateNetMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( (byte)state );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		state = (BallBehaviourBear.BearStates)br.ReadByte();
	}

	public override object MemoryPoolNewItem()
	{
		return new BearBallStateNetMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 15;
	}

	public override int MemoryPoolIncrement()
	{
		return 5;
	}

	public override void OnMemoryPoolAlloc()
	{
		state = BallBehaviourBear.BearStates.LookingForWhiteBall;
		base.OnMemoryPoolAlloc();
	}
}

public class MuscleBallStateNetMessage : NetMessage
{
	public BallBehaviourMuscle.MuscleStates state;

	public MuscleBallStateNetMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( (byte)state );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		state = (BallBehaviourMuscle.MuscleStates)br.ReadByte();
	}

	public override object MemoryPoolNewItem()
	{
		return new MuscleBallStateNetMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 15;
	}

	public override int MemoryPoolIncrement()
	{
		return 5;
	}

	public override void OnMemoryPoolAlloc()
	{
		state = BallBehaviourMuscle.MuscleStates.Idle;
		base.OnMemoryPoolAlloc();
	}
}

public class ZombieBallStateMessage : NetMessage
{
	public float cutOffValue;

	public ZombieBallStateMessage()
	{
	}

	public override void Serialise(PackedBitWriter bw)
	{
		base.Serialise( bw );
		bw.Write( cutOffValue );
	}

	public override void Deserialise(PackedBitReader br)
	{
		base.Deserialise( br );
		cutOffValue = br.ReadFloat();
	}

	public override object MemoryPoolNewItem()
	{
		return new ZombieBallStateMessage();
	}

	public override int MemoryPoolInitial()
	{
		return 15;
	}

	public override int MemoryPoolIncrement()
	{
		return 5;
	}

	public override void OnMemoryPoolAlloc()
	{
		// The reset value is 1 rather than 0.
		cutOffValue = 1;
		base.OnMemoryPoolAlloc();
	}
}

public class VSModeNetController : NetGameModeController
{
	private VSMode vsModeScript;
	private VSMode2 vsModeScript2;
	private CountDown321Canvas countdownTimer;
	/// <summary>
	/// Latched true by Update once a finish is detected, so match progress is reported only once.
	/// </summary>
	bool finished = false;
	/// <summary>
	/// Sequence of the last time sync applied. It starts at -1 so the first sync always passes,
	/// since any ushort cast to int is at least 0.
	/// </summary>
	private int timeSyncLastSeq = -1;

	public void Start()
	{
		base.Start();

		// For debugging
		MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers( this, 4 );

		OverlayMenuBaseController.CloseAll();

		vsModeScript = GetComponent<VSMode>();
		vsModeScript2 = GetComponent<VSMode2>();
		countdownTimer = GetComponentInChildren<CountDown321Canvas>();

		// Local or online setup is chosen from the menu's lobby type. Any other value runs neither
		// init.
		if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
		{
			InitForLocal();
		}
		else if(MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
		{
			InitForOnline();
		}

		// Online play enables control at once. Offline play disables it until the countdown's
		// NotifyGo calls ActivateWorld.
		if(NetLobbyManager.GetInstance().IsOnline()) {
			EnablePlayers();
		}
		else {
			DisablePlayers();
		}

		StartCoroutine( Countdown() );

	}

	/// <summary>
	/// Coroutine that starts the countdown and subscribes ActivateWorld to its NotifyGo. Only the
	/// online branch first waits, behind a waiting overlay.
	/// </summary>
	IEnumerator Countdown() {
		var isOnline = NetLobbyManager.GetInstance().IsOnline();
		if(isOnline)
		{
			OverlayMenuNetGameInfoMessage.message = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MultiplayerMenuOverlay_WAITINGFOROTHERS );
			OverlayMenuBaseController.OpenMenu( OverlayMenuBaseController.OverlayTypes.NetInfoMessage,
				PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );
			// Polls once a second until every peer has finished the level change.
			while(!NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll()) {
				yield return new WaitForSeconds( 1 );
			}
			OverlayMenuBaseController.CloseAll();

			countdownTimer.StartCountDown(NetLobbyManager.GetInstance().IsClient());

			// subscribe to the event that fires when the count down has ended
			countdownTimer.NotifyGo += ActivateWorld;
		}
		else
		{
			countdownTimer.StartCountDown(NetLobbyManager.GetInstance().IsClient());

			// subscribe to the event that fires when the count down has ended
			countdownTimer.NotifyGo += ActivateWorld;
		}
	}

	public void ActivateWorld()
	{
		EnablePlayers();
	}

	public override void OnBuildSendPackets()
	{
		if(NetLobbyManager.GetInstance().IsHost()) {
			// VSMode takes precedence: if both scripts exist, only vsModeScript's scores are sent.
			if(vsModeScript != null)
			{
				for(int i = 0; i < vsModeScript.playerCount; ++i)
				{
					// Only changed scores are sent. The flag is cleared as the message is built,
					// so each change produces one very-high-priority message carrying the player's
					// full potted count.
					if(vsModeScript.updatedScore[i]) {
						vsModeScript.updatedScore[i] = false;
						VsModeMessage msg = MemoryPoolManager.Alloc<VsModeMessage>();
						msg.playerIndex = (uint)i;
						msg.ballsPotted = (uint)vsModeScript.pottedBallCount[i];
						NetLobbyManager.GetInstance().AddPriorityMessage(msg, Rugs.XNet.Utility.PacketPriority.Priority.kVeryHigh);
					}
				}
			}
			else if(vsModeScript2 != null)
			{
				for(int i = 0; i < vsModeScript2.playerCount; ++i) {
					if(vsModeScript2.updatedScore[i]) {
						vsModeScript2.updatedScore[i] = false;
						VsModeMessage msg = MemoryPoolManager.Alloc<VsModeMessage>();
						msg.playerIndex = (uint)i;
						msg.ballsPotted = (uint)vsModeScript2.pottedBallCount[i];
						NetLobbyManager.GetInstance().AddPriorityMessage( msg, Rugs.XNet.Utility.PacketPriority.Priority.kVeryHigh );
					}
				}
			}
			if(countdownTimer != null) {
				// Once the host clock reaches -1 or below while counting, the countdown is
				// stopped. The current time is still sent on every call, so clients keep receiving
				// syncs.
				if(countdownTimer.IsCountingDown() && countdownTimer.GetTime() <= -1.0f ) {
					countdownTimer.StopCountDown();
				}

				TimeSyncNetMessage timeMsg = MemoryPoolManager.Alloc<TimeSyncNetMessage>(NetLobbyManager.GetInstance().GetConnectManagerLocalIndex());
				timeMsg.time = countdownTimer.GetTime();
				NetLobbyManager.GetInstance().AddPriorityMessage( timeMsg, PacketPriority.Priority.kVeryHigh );
			}
		}

		// Under either debug option, a fake state packet is built from the local ball person on
		// every send pass.
		if(NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
			NetGameController.OnlineUserData me = NetGameController.GetInstance().GetMyUserData();
			DEBUG_CreateBallPersonPacket(me.ballPerson, NetLobbyManager.GetInstance().GetConnectManagerLocalIndex());
		}

		base.OnBuildSendPackets();
	}

	public override bool OnHandleMessageRcvd(ushort pktSequence, NetMessage msg)
	{
		// Only clients, or any peer in feedback-loop mode, apply syncs and scores, and only after
		// all peers finish loading.
		if(NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop) {
			if(NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll())
			{
				if(countdownTimer != null && msg is TimeSyncNetMessage) {
					TimeSyncNetMessage timeMsg = (TimeSyncNetMessage)msg;
					// objId ushort.MaxValue marks the controller-level time sync. The sequence
					// check drops packets at or below the last applied one.
					if(timeMsg.objId == ushort.MaxValue && (int)pktSequence > timeSyncLastSeq) {
						countdownTimer.StartCountDown( NetLobbyManager.GetInstance().IsClient() );
						// Subscribes only when nothing is subscribed, so repeated syncs do not
						// stack ActivateWorld handlers, and only while time remains above 0.
						if(countdownTimer.NotifyGo == null && timeMsg.time > 0.0f) {
							countdownTimer.NotifyGo += ActivateWorld;
						}

						// Example: a received time of 2.5 sets the local clock to 2.5 - 0.0667 =
						// 2.4333.
						countdownTimer.SetTime( timeMsg.time - (1.0f / 15.0f) );
						timeSyncLastSeq = pktSequence;
					}
				}
				else if(msg is VsModeMessage) {
					VsModeMessage vsModeMessage = (VsModeMessage)msg;

					if(vsModeScript != null) {
						// An index past the score array or the ball-people list is consumed with
						// no effect. Returning true keeps it from the base handler.
						if(vsModeMessage.playerIndex >= vsModeScript.pottedBallCount.Length || vsModeMessage.playerIndex >= ballPeople.Count()) {
							return true;
						}
						// A host count below the local count means a ball was taken back. The
						// white ball is marked potted, the black ball is deactivated if the player
						// was on it, and one point is subtracted. Example: local 5 against
						// received 4 for playerIndex 1 takes this path for player number 2.
						if(vsModeScript.pottedBallCount[vsModeMessage.playerIndex] > vsModeMessage.ballsPotted) {
							vsModeScript.SetWhiteBallPotted( ballPeople[(int)vsModeMessage.playerIndex].whiteBallController );
							if(vsModeScript.IsOnBlackBall((int)vsModeMessage.playerIndex + 1)) {
								vsModeScript.DeActivateBlackBallFromPlayer((int)vsModeMessage.playerIndex + 1);
							}
							vsModeScript.AddToMultiplayerScore( ballPeople[(int)vsModeMessage.playerIndex].whiteBallController.PlayerIndex,
															   -1 );
						}
						else {
							// Otherwise the host count is adopted as sent, and the black ball is
							// activated if the player has reached it. The mode methods take
							// 1-based player numbers, hence the +1.
							vsModeScript.SetMultiplayerScore( (int)vsModeMessage.playerIndex, (int)vsModeMessage.ballsPotted );
							if(vsModeScript.IsOnBlackBall((int)vsModeMessage.playerIndex + 1)) {
								vsModeScript.ActivateBlackBallFromPlayer((int)vsModeMessage.playerIndex + 1);
							}
						}
					}
					else if(vsModeScript2 != null) {
						if(vsModeMessage.playerIndex >= vsModeScript2.pottedBallCount.Length || vsModeMessage.playerIndex >= ballPeople.Count()) {
							return true;
						}
						if(vsModeScript2.pottedBallCount[vsModeMessage.playerIndex] > vsModeMessage.ballsPotted) {
							vsModeScript2.SetWhiteBallPotted( ballPeople[(int)vsModeMessage.playerIndex].whiteBallController );
							if(vsModeScript2.IsOnBlackBall( (int)vsModeMessage.playerIndex + 1 )) {
								vsModeScript2.DeActivateBlackBallFromPlayer( (int)vsModeMessage.playerIndex + 1 );
							}
							vsModeScript2.AddToMultiplayerScore( ballPeople[(int)vsModeMessage.playerIndex].whiteBallController.PlayerIndex,
															   -1 );
						}
						else {
							vsModeScript2.SetMultiplayerScore( (int)vsModeMessage.playerIndex, (int)vsModeMessage.ballsPotted );
							if(vsModeScript2.IsOnBlackBall( (int)vsModeMessage.playerIndex + 1 )) {
								vsModeScript2.ActivateBlackBallFromPlayer( (int)vsModeMessage.playerIndex + 1 );
							}
						}
					}

					return true;
				}
			}
		}
		// Host-side messages, other message types and anything received before all peers finish
		// loading fall through to the base handler.
		return base.OnHandleMessageRcvd(pktSequence, msg);
	}

	public void Update() {
		if(GameController.Instance.GameMode == GameController.GameModes.Multiplayer) {
			if((vsModeScript != null || vsModeScript2 != null) && !finished) {
				bool finishedFlag = false;
				// Always walks four players. Scores beyond playerScores' length are skipped, but
				// the finish checks still run for each of them.
				for(int i = 0; i < 4; i++) {
					if(vsModeScript != null) {
						if(i < playerScores.Length) {
							playerScores[i] = vsModeScript.GetBallsLeft( i + 1 );
						}
						// VSMode finishes when some player has no balls left and someone has
						// potted the black ball. VSMode2 finishes once it reports a winner.
						if(vsModeScript.GetBallsLeft( i + 1 ) <= 0 && vsModeScript.blackBallPottedByIndex != -1) {
							finishedFlag = true;
						} 
					}
					else if(vsModeScript2 != null) {
						if(i < playerScores.Length) {
							playerScores[i] = vsModeScript2.GetBallsLeft( i + 1 );
						}
						if(vsModeScript2.winner != -1) {
							finishedFlag = true;
						}
					}
				}
				// playerWins marks every player tied for the most balls left. Example: [3,0,5,5]
				// gives maxScore 5 and wins at indices 2 and 3.
				int maxScore = 0;
				for(int i = 0; i < playerScores.Length; i++) {
					if(playerScores[i] >= maxScore) {
						maxScore = playerScores[i];
					}
				}
				for(int i = 0; i < playerScores.Length; i++) {
					playerWins[i] = ( playerScores[i] == maxScore );
				}
				if(finishedFlag) {
					finished = true;
					// Random mode reports balls-left scores with the most-balls-left winners
					// computed above.
					if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
						NetRandomLevelProgress.ProgressRandomMatch(playerScores, playerWins);
					}
					else if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
						// Table mode reverses the rule: fewest balls left wins, and scores are
						// then replaced by potted counts for reporting.
						int minScore = int.MaxValue;
						for(int i = 0; i < playerScores.Length; i++) {
							if(playerScores[i] <= minScore) {
								minScore = playerScores[i];
							}
						}
						for(int i = 0; i < playerScores.Length; i++) {
							playerWins[i] = ( playerScores[i] == minScore );
							if(vsModeScript != null) {
								playerScores[i] = vsModeScript.GetPottedBallCount( i + 1 );
							}
							else if(vsModeScript2 != null) {
								playerScores[i] = vsModeScript2.GetPottedBallCount( i + 1 );
							}
						}
						// blackBallPottedByIndex is 1-based, hence the -1. Example: potted counts
						// [4,7,2,5] with the black potted by player 3 become [4,7,3,5]. Wins are
						// then recomputed as most potted, so only index 1 wins.
						if(vsModeScript2 != null && vsModeScript2.blackBallPottedByIndex != -1) {
							playerScores[vsModeScript2.blackBallPottedByIndex - 1]++;
							maxScore = 0;
							for(int i = 0; i < playerScores.Length; i++) {
								if(playerScores[i] >= maxScore) {
									maxScore = playerScores[i];
								}
							}
							for(int i = 0; i < playerScores.Length; i++) {
								playerWins[i] = ( playerScores[i] == maxScore );
							}
						}
						NetLevelProgress.ProgressMatch( playerScores, playerWins);
					}
				}
				else {
					// Until the match finishes, the running balls-left scores are pushed on every
					// frame.
					if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) {
						NetRandomLevelProgress.UpdateRoundScores(playerScores);
					}
					else if(MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) {
						NetLevelProgress.UpdateRoundScores( playerScores );
					}
				}
			}
		}
	}

	/// <summary>
	/// Connection loss and lobby errors show the same prompt. The static message and target level
	/// are set before OpenMenu opens the prompt for player 0.
	/// </summary>
	public override void OnLobbyExit()
	{
		base.OnLobbyExit();
		OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST );
		OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
		OverlayMenuBaseController.OpenMenu( OverlayMenuBaseController.OverlayTypes.NetPromptMessage,
				PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );
	}

	public override void OnLobbyError()
	{
		base.OnLobbyError();
		OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST );
		OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";
		OverlayMenuBaseController.OpenMenu( OverlayMenuBaseController.OverlayTypes.NetPromptMessage,
				PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );
	}

	/// <summary>
	/// Only an online host reacts here. Fewer than two players remaining sends everyone back to the
	/// lobby level with a not-enough-players prompt.
	/// </summary>
	void OnNetGamePlayersChanged() {
		var netLobby = NetLobbyManager.GetInstance();
		if(netLobby.IsOnline() && netLobby.IsHost() && netLobby.GetNumPlayers() < 2) {

			OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText( PoolPanicLanguage.Words.MultiplayerMenuOverlay_NOTENOUGHPLAYERS );
			OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuLobby";
			OverlayMenuBaseController.OpenMenu( OverlayMenuBaseController.OverlayTypes.NetPromptMessage,
				PoolPanicGame.Instance.playerManager.GetPlayer( 0 ), false );
		}
	}

	public override void OnRemovePlayer(Player player) {
		OnNetGamePlayersChanged();
	}

	/// <summary>
	/// Sends a state message addressed to another ball person, built from the given ball person's
	/// movement.
	/// </summary>
	private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson, ushort index) {
		// Find another ball person
		BallPerson other = ballPeople.FirstOrDefault( x => x != ballPerson );
		if(other == null) {
			return;
		}

		BallPersonStateNetMessage msg = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(other, who: ushort.MaxValue);
		// Copies the position shifted 30 along x. y stays at the pool reset value of 0, and speed
		// counts only the horizontal components.
		msg.x = ballPerson.GetX() + 30;
		msg.z = ballPerson.GetZ();
		Vector3 horizVelocity = ballPerson.rb.velocity;
		horizVelocity.y = 0;
		msg.velocMag = horizVelocity.magnitude;
		// Any state other than rolling maps to kWalk, because the default label shares the walking
		// case.
		switch(ballPerson.ballPersonState) {
			default:
			case BallPerson.BallPersonState.StateWalking:
				msg.s = BallPersonStateNetMessage.State.kWalk;
				break;
			case BallPerson.BallPersonState.StateRolling:
				msg.s = BallPersonStateNetMessage.State.kRoll;
				break;
		}

		NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
	}

	/// <summary>
	/// Sets control on for every non-null white ball's controller. DisablePlayers below is its
	/// exact counterpart.
	/// </summary>
	public void EnablePlayers() {
		foreach( var bp in BallPerson.WhiteBalls ) {
			if(bp != null) {
				bp.whiteBallController.disablePlayerControl = false;
			}
		}
	}

	public void DisablePlayers() {
		foreach(var bp in BallPerson.WhiteBalls) {
			if(bp != null) {
				bp.whiteBallController.disablePlayerControl = true;
			}
		}
	}
}
