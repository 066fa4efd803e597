/*
 * Runs a graveyard gravestone whose ghost switches between Off and On when a fast, non-standing
 * ball hits it, and whose Complete state plays a skeleton spawn sound. All gravestones share a
 * static list, an active count and a total count, and each On or Off change reports how many
 * graves are left through GraveUsedNotifier. Animation events call ActivateSkeletonBallFromAnim
 * and then ReleaseSkeleton, which spawn a pinned skeleton ball and later unpin it, but only when
 * not online. Online, any state set marks stateChanged so NetBuildPkts sends it. NetHandleMsg
 * applies received states: a client always applies them, a host only when the reporting white ball
 * is within 60 units.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Rugs.XNet.Utility;

public class GraveStoneController : MonoBehaviour, INetMessageHandler
{
    /// <summary>
    /// Receives GraveStoneCount minus ActiveGraveStoneCount, the number of graves not yet on.
    /// </summary>
    public delegate void GraveStoneActiveNotifier(int gravesLeft);
    enum GraveStates { Off, On, Complete}
    /// <summary>
    /// Set by every SetState call, even one that does not change the state. Cleared when a packet
    /// is built, or on a client after it applies a received state.
    /// </summary>
    bool stateChanged = false;
    /// <summary>
    /// Set whenever any grave goes Off. CompleteAllGraves reads it to decide the achievement.
    /// </summary>
    static public bool returnedSinceStart = false;
    AudioSource audioSource;
    GraveStates _graveState;
    ParticleSystem ps;
    public GameObject spawnResource;
    GameObject spawnedObject;
    BallPerson spawnedBallPerson;
    public Transform pinTransform;
    Animator anim;
    SpriteRenderer runObjSpriteRender;
    public bool makeAHole;
    public static GraveStoneActiveNotifier GraveUsedNotifier;
    /// <summary>
    /// Every Awake resets both counts to 0 and every Start adds one to GraveStoneCount, so the
    /// total counts graves started after the last Awake.
    /// </summary>
    static int ActiveGraveStoneCount = -1;
    static int GraveStoneCount = -1;
    public static bool ForceOn;
    /// <summary>
    /// Graves add themselves in Awake and remove themselves in OnDestroy. CompleteAllGraves walks
    /// this list.
    /// </summary>
    static List<GraveStoneController> graves;

    ColliderWithDelegates colWithDel;
    ReboundManager reboundManager;

    ushort netObjectId = NetworkObjID.NET_ID_NULL;
    /// <summary>
    /// Holds the ball's net id online, or playerIndex minus 1 offline. It is sent as playerChanged
    /// in state packets.
    /// </summary>
    ushort lastCollideWhiteBallObjId = NetworkObjID.NET_ID_NULL;

    /// <summary>
    /// Assigning this property goes through SetState, so sounds, counts and the animator all
    /// update.
    /// </summary>
    GraveStates graveState
    {
        get
        {
            return _graveState;
        }
        set
        {
            SetState(value);
        }
    }

    public ushort GetLastCollidedWhiteBallObjID()
    {
        return lastCollideWhiteBallObjId;
    }

    void SetState(GraveStates value)
    {
        // Counts, sounds and the notifier change only on a real state change. Complete leaves
        // ActiveGraveStoneCount alone, so a grave that goes On and then Complete is still counted
        // as active.
        if(_graveState != value)
        {
            _graveState = value;


            switch (_graveState)
            {
                case GraveStates.On:
                    ActiveGraveStoneCount++;
                    Rugs.SFXController.Play("CEMETRY_GRAVE_GHOST_EMERGE", audioSource);
                    if(GraveUsedNotifier != null)
                    {
                        // With 5 graves and 2 active, listeners receive 3.
                        GraveUsedNotifier(GraveStoneCount - ActiveGraveStoneCount);
                    }
                    break;
                case GraveStates.Off:
                    ActiveGraveStoneCount--;
                    returnedSinceStart = true;
                    Rugs.SFXController.Play("CEMETRY_GRAVE_GHOST_RETURN", audioSource);
                    if (GraveUsedNotifier != null)
                    {
                        GraveUsedNotifier(GraveStoneCount - ActiveGraveStoneCount);
                    }
			        break;
                case GraveStates.Complete:
                    Rugs.SFXController.Play("CEMETRY_GRAVE_SKELETON_SPAWN", audioSource);
                    break;
            }
        }


        stateChanged = true;
        // Drives the animator with the enum value: Off 0, On 1, Complete 2.
        anim.SetInteger("GhostState", (int)_graveState);
    }
	
	void Awake()
	{
		colWithDel = GetComponentInChildren<ColliderWithDelegates>();
        if(graves == null)
        {
            graves = new List<GraveStoneController>();
        }
        graves.Add(this);

        GraveStoneController.ForceOn = false;

        GraveStoneController.ActiveGraveStoneCount = 0;
        GraveStoneController.GraveStoneCount = 0;
        // Each grave gets its own AudioSource, so grave sounds play independently of each other.
        audioSource = gameObject.AddComponent<AudioSource>();
        reboundManager = GetComponent<ReboundManager>();
        returnedSinceStart = false;
	}
	
	/// <summary>
	/// Awards the achievement if no grave has returned Off since the last Awake. It then sets each
	/// grave to Complete one second apart and makes its ReboundManager ignore hits.
	/// </summary>
	public static IEnumerator CompleteAllGraves()
	{
        if (!returnedSinceStart)
        {
            PoolPanicAchievementManager.SetAchievement(PoolPanicAchievementManager.PPAchievements.RAISE_GHOSTS_WITHOUT_RETURN);
        }

        for (int i = 0; i < graves.Count; i ++)
        {
            GraveStoneController grave = graves[i];
            grave.graveState = GraveStates.Complete;
            if (grave.reboundManager != null)
            {
                grave.reboundManager.ignore = true;
            }
            yield return new WaitForSeconds(1.0f);
        }
    }

    void Start()
    {
        GraveStoneCount++;
		ps = GetComponentInChildren<ParticleSystem>();
		anim = GetComponent<Animator>();
		// This child path must exist for the run sprite, which is tinted with the colour of the
		// last player to hit the grave.
		Transform run = transform.Find("Ghost/ghostBall_body/ghostBall_run");
		runObjSpriteRender = run.GetComponent<SpriteRenderer>();
		
		if(colWithDel != null)
		{
			// Trigger hits on the child collider are forwarded here so the ghost can dodge
			// players.
			colWithDel.OnTriggerEnterDelegate += OnTriggerEnter;
		}
    }

    void OnDestroy()
    {
        if(netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = NetworkObjID.NET_ID_NULL;
        }

		if(colWithDel != null)
		{
			colWithDel.OnTriggerEnterDelegate -= OnTriggerEnter;
		}
        graves.Remove(this);
    }

    void Update()
    {
        
    }

    void OnCollisionEnter(Collision col)
    {
        BallPerson ballpersonColl = BallPersonHelpers.GetBallPersonFromCollision(col);

        // Reacts only to a BallPerson that is not standing and passes the speed check with a
        // threshold of 60.
        if (ballpersonColl != null && !ballpersonColl.isStanding() && ballpersonColl.isFastEnoughToKnockOver(60.0f))
        {

            if (ballpersonColl.ballPersonType == BallPerson.BallPersonType.White)
            {
                runObjSpriteRender.color = ballpersonColl.netPlayerColourIdent.color;

                // Online this stores the ball's net id; offline it stores player index 1 as 0.
                if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
                    lastCollideWhiteBallObjId = ballpersonColl.NetGetId();
                else
                    lastCollideWhiteBallObjId = (ushort)(ballpersonColl.whiteBallController.playerIndex - 1);
            }

            Rugs.SFXController.Play("CEMETRY_GRAVE_BUMP", audioSource);
            anim.SetTrigger("Bump");

            NetLobbyManager lbm = NetLobbyManager.GetInstance();

            // In multiplayer a hit always sets On, even when the grave is already On, which still
            // marks stateChanged. In story mode ForceOn or Complete blocks any change; otherwise
            // Off and On swap.
            if (GameController.Instance.GameMode == GameController.GameModes.Multiplayer)
            {

                SetState(GraveStates.On);
            }
            else
            {
                if(GraveStoneController.ForceOn)
                {
                        
                }
                else if (graveState == GraveStates.Complete)
                {

                }
                else
                {
                    if (graveState == GraveStates.Off)
                    {
                        graveState = GraveStates.On;
                    }
                    else
                    {
                        graveState = GraveStates.Off;
                    }
                }
            }
        }
    }

    void OnTriggerEnter(Collider col)
    {
        BallPerson ballpersonColl = BallPersonHelpers.GetBallPersonFromCollider(col);

        if (ballpersonColl != null)
        {
            if (ballpersonColl.playerControlled)
            {
                // The ghost dodges a player-controlled ball only while it is On.
                if (graveState == GraveStates.On)
                {
                    anim.SetTrigger("Dodge");
                    Rugs.SFXController.Play("CEMETRY_GRAVE_GHOST_AVOID_PLAYER", audioSource);
                }
            }
        }
    }

    public void ActivateSkeletonBallFromAnim()
    {
        NetLobbyManager lbm = NetLobbyManager.GetInstance();

        // Online, skeleton spawning is skipped here.
        if(lbm.IsOnline())
        {
            return;
        }

        spawnedObject = (GameObject)GameObject.Instantiate(spawnResource);
        spawnedBallPerson = spawnedObject.GetComponent<BallPerson>();

		// Adds the spawned skeleton to StoryMode's count of starting balls.
		StoryMode.StartBallsCount ++;
        spawnedBallPerson.SetPinToTransform(pinTransform, Vector3.zero);
        if(makeAHole)
            TableManager.instance.MakeHoleHere(transform.position + Vector3.forward, 6.4f, 16.0f, 2.0f, new DirectionRange(180, 180), true, false, -1);

        ps.Play();
    }

    public void ReleaseSkeleton()
    {
        NetLobbyManager lbm = NetLobbyManager.GetInstance();

        if (lbm.IsOnline())
        {
            return;
        }

        // Needs ActivateSkeletonBallFromAnim to have run first to set spawnedBallPerson.
        spawnedBallPerson.RemovePin();
    }
    
    public void NetInit()
    {
        // A repeated NetInit first unregisters the old id, so only one registration is held.
        if(netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetReset();
        }

        netObjectId = NetLobbyManager.GetInstance().RegisterNetObject(this);
    }

    public void NetReset()
    {
        if (netObjectId != NetworkObjID.NET_ID_NULL)
        {
            NetLobbyManager.GetInstance().UnregisterNetObject(netObjectId);
            netObjectId = NetworkObjID.NET_ID_NULL;
        }
    }

    public void NetUpdate()
    {

    }

    public void NetHandleMsg(ushort pktSequence, NetMessage msg)
    {
        NetLobbyManager lbm = NetLobbyManager.GetInstance();
        if (lbm.IsOnline() && msg is GraveStoneStateNetMessage)
        {
            GraveStoneStateNetMessage gsmsg = (GraveStoneStateNetMessage)msg;
            // The sender is looked up by its net id. If no registered object has that id, the
            // message is ignored.
            BallPerson whiteBall = (BallPerson)NetLobbyManager.GetInstance().FindRegisteredNetObject(gsmsg.playerChanged);
            if(whiteBall != null)
            {
                if(lbm.IsClient())
                {
                    graveState = (GraveStates)gsmsg.graveState;
                    // Clearing the flag stops the client from sending the state it just received
                    // back out.
                    stateChanged = false;
                    runObjSpriteRender.color = whiteBall.netPlayerColourIdent.color;
                }
                else if(lbm.IsHost())
                {

                    Vector3 diff = whiteBall.transform.position - transform.position;
                    diff.y = 0;
                    // Uses horizontal distance only. A ball offset by (30,5,40) gives (30,0,40),
                    // magnitude 50, so the state is accepted. If the ball is too far, the host
                    // marks stateChanged to send out its own state instead.
                    if(diff.magnitude <= 60.0f)
                    {
                        graveState = (GraveStates)gsmsg.graveState;
                        runObjSpriteRender.color = whiteBall.netPlayerColourIdent.color;
                    }
                    else
                    {
                        stateChanged = true;
                    }
                }
            }
        }
    }

    public void NetBuildPkts()
    {
        NetLobbyManager lbm = NetLobbyManager.GetInstance();
        // Sends at most one message per pending change, at very high priority, carrying the
        // current state and the last ball to hit the grave.
        if (lbm.IsOnline() && stateChanged == true)
        {
            stateChanged = false;
            GraveStoneStateNetMessage msg = MemoryPoolManager.Alloc<GraveStoneStateNetMessage>(this, NetworkObjID.NET_ID_NULL);
            msg.graveState = (byte)_graveState;
            msg.playerChanged = lastCollideWhiteBallObjId;
            NetLobbyManager.GetInstance().AddPriorityMessage(msg, PacketPriority.Priority.kVeryHigh);
        }
    }

    public ushort NetGetId()
    {
        return netObjectId;
    }
}
