using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rugs;
using Rugs.XNet;
using Rugs.XNet.Matchmaking;
using Rugs.XNet.Utility;
using UnityEngine;

public class Multiplayer_AirHockeyController : NetGameModeCountdownController, AirHockeyPuck.AirHockeyNotifications, IFlyingScoreHandler
{
    public static Multiplayer_AirHockeyController instance = null;

    [Space(10), Header("Online Settings")]
    public BallHat[] ballHats;
    public OverlayMenuInNetGameTimer guiTimer;

    [Space(10), Header("General Settings")]
    public Transform[] p1ScoreMarkers; //Markers I need to move
    public Transform[] p2ScoreMarkers; //Markers I need to move
    public SpriteRenderer[] p1ScoreMarkersSR; //Markers I need to change colour
    public SpriteRenderer[] p2ScoreMarkersSR; //Markers I need to change colour
    public Renderer[] p1MeshesToColour; //Players With Wrong Colours Index
    public Renderer[] p2MeshesToColour;
    public GameObject usernameTextResource;

    private int p1Score;  //How many points has the player scored
    private int p2Score;  //How many points has opponent scored
    public Color deadColorP1;
    public Color deadColorP2;
    public Color aliveColorP1;
    public Color aliveColorP2;
    private int[] playerIndexes = new int[]{0,1};
    private int timeSyncLastSeq = -1;

    private int settledMarkersP1; //Varible used to control bouncing effect
    private int settledMarkersP2; //Varible used to control bouncing effect
    private Vector3 tv; //Varible used for temporary vector 3 calculations
    public GameObject puckResource;
    public Transform puckReturn; //Where the puck should return 
    public float outOfBoundsX; //Constants that determind when the puck returns to middle
    public float outOfBoundsZ; //Constants that determind when the puck returns to middle
    public ParticleSystem particleSystem;
    private ParticleSystem.EmitParams emitParams;
    public Transform podium1; //Winner/Loser Podium
    public Transform podium2; //Winner/Loser Podium
    public RugsElasticEaserVector3 podiumPosition1; //Special vector easer for a bouncing effect
    public RugsElasticEaserVector3 podiumPosition2; //Special vector easer for a bouncing effect
    public Transform NetTransform; //Net to be lowered in podium part
    private AirHockeyPuck localPuck; //Control variable for the current puck being played with

    private BallPerson winner; //Players who won
    private BallPerson loser; //Player who lost
    private bool finished; //When the match should end
    private bool scoreChanged; //Controls flag for packet unsent packet
    private bool podiumEnabled; //Controls flag for packet unsent packet
    private TablePoly.TableHole hole; //Used for table visual effect
    private GameObject flyingCoinCanvas;

    public override void OnAddNewPlayer(bool local, Player p)
    {
        base.OnAddNewPlayer(local, p);

        if (NetLobbyManager.GetInstance().GetNumPlayers() == 2)
        {
            ResetPlayerPositions();
        }
    }

    //Called when the player is disconnected from an actual match
    public override void OnLobbyExit()
    {
        base.OnLobbyExit();

        //Send them to the network lobby page
        OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST, true);
        OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";

        OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);

    }

    //Called when the player is disconnected from network lobby
    public override void OnLobbyError()
    {
        base.OnLobbyError();

        //Send them to the network lobby connect page
        OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_CONNECTIONLOST, true);
        OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuSlots";

        OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
    }
	
    //Called when a player is alone in a match
    public void OnNetGamePlayersChanged()
    {
        NetLobbyManager lobbyManager = NetLobbyManager.GetInstance();

        if (lobbyManager.IsOnline())
        {
            if (lobbyManager.GetNumPlayers() < 2)
            {
                //Go back to lobby
                OverlayMenuNetPromptMessage.message = PoolPanicLanguage.GetText(PoolPanicLanguage.Words.MultiplayerMenuOverlay_NOTENOUGHPLAYERS, true);
                OverlayMenuNetPromptMessage.levelLoad = "level_Multiplayer_MenuLobby";

                OverlayMenuBaseController.OpenMenu(OverlayMenuBaseController.OverlayTypes.NetPromptMessage, PoolPanicGame.Instance.playerManager.GetPlayer(0), false);
            }
        }
    }

    //Called when a player is disconnected (for netplay games)
    public override void OnRemovePlayer(Player player)
    {
        NetGameController.OnlineUserData data = NetGameController.GetInstance().GetDataForPlayer(player);

        if (data != null)
        {
            if (data.ballPerson.whiteBallController.PlayerIndex == 1)
            {
                data.ballPerson.WalkTo(new Vector3(0, 0, -82 + 10), 20, 10, false, null);
            }

            else if (data.ballPerson.whiteBallController.PlayerIndex == 2)
            {
                data.ballPerson.WalkTo(new Vector3(0, 0, 82 - 10), 20, 10, false, null);
            }
        }

        base.OnRemovePlayer(player);

        finished = true;
        AirHockeyPuck_NotifyPuckDead(localPuck);

        p1Score = 0;
        p2Score = 0;
        OnNetGamePlayersChanged();
    }

    //Used for IPacketHandler. CL = Incoming packet from server to client do updates
    public override bool OnHandleMessageRcvd(ushort pktSequence, NetMessage msg)
    {
        if (NetLobbyManager.GetInstance().IsClient() || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
        {
            if (NetLobbyManager.GetInstance().IsChangeLevelFinishedForAll(false))
            {
                if (countdownTimer != null && msg is TimeSyncNetMessage)
                {
                    TimeSyncNetMessage packet = (TimeSyncNetMessage)msg;

                    if (packet.objId == 0xffff)
                    {
                        if (pktSequence > timeSyncLastSeq)
                        {
                            countdownTimer.StartCountDown(NetLobbyManager.GetInstance().IsClient());

                            if ((countdownTimer.NotifyGo == null) && (packet.time > 0.0f))
                            {
                                countdownTimer.NotifyGo += ActivateWorld;
                            }

                            countdownTimer.SetTime(packet.time - 0.06666667f);

                            timeSyncLastSeq = (int)pktSequence;
                        }
                    }
                }

                else if (msg is MatchStateMessage)
                {
                    MatchStateMessage packet = (MatchStateMessage)msg;

                    if (packet.matchState == MatchStateMessage.MatchState.kPodiumHostWin)
                    {
                        var tempList = NetGameController.GetInstance().GetPlayerList();
                        winner = tempList.FirstOrDefault(x => x.player.IsHost()).ballPerson;
                        loser = tempList.FirstOrDefault(x => x.player.IsHost() == false).ballPerson;
                    }

                    else if (packet.matchState == MatchStateMessage.MatchState.kPodiumClientWin)
                    {
                        var tempList = NetGameController.GetInstance().GetPlayerList();
                        winner = tempList.FirstOrDefault(x => x.player.IsHost() == false).ballPerson;
                        loser = tempList.FirstOrDefault(x => x.player.IsHost()).ballPerson;
                    }

                    StartCoroutine(TriggerPodiumEnding());

                    return true;
                }

                else if (msg is RoundStateMessage)
                {
                    RoundStateMessage packet = (RoundStateMessage)msg;

                    p1Score = packet.clientScore;
                    p2Score = packet.hostScore;

                    return true;
                }
            }
        }
        return base.OnHandleMessageRcvd(pktSequence, msg);
    }

    //Used for IPacketHandler. HS = Sending packet from host to client to do updates
    public override void OnBuildSendPackets()
    {
        NetGameController.OnlineUserData myData = NetGameController.GetInstance().GetMyUserData();

        if (myData != null)
        {
            if (myData.ballPerson != null)
            {
                if (NetLobbyManager.GetInstance().debugOptions.testLocally || NetLobbyManager.GetInstance().debugOptions.feedbackLoop)
                {
                    DEBUG_CreateBallPersonPacket(myData.ballPerson); //Debug player movement
                }

                else
                {
                    base.OnBuildSendPackets(); //Actual player movement
                }
            }
        }
        
        if (NetLobbyManager.GetInstance().IsHost())
        {
            ushort channel = NetLobbyManager.GetInstance().GetConnectManagerLocalIndex();

            if (scoreChanged)
            {
                scoreChanged = false;

                RoundStateMessage packet = MemoryPoolManager.Alloc<RoundStateMessage>(channel);
                 
                packet.hostScore = p2Score;
                packet.clientScore = p1Score;

                NetLobbyManager.GetInstance().AddPriorityMessage(packet, PacketPriority.Priority.kVeryHigh);
            }

            if (podiumEnabled)
            {
                podiumEnabled = false;

                MatchStateMessage packet = MemoryPoolManager.Alloc<MatchStateMessage>(channel);

                packet.matchState = p1Score > p2Score ? MatchStateMessage.MatchState.kPodiumHostWin : MatchStateMessage.MatchState.kPodiumClientWin;

                NetLobbyManager.GetInstance().AddPriorityMessage(packet, PacketPriority.Priority.kVeryHigh);
            }

            if (countdownTimer != null && countdownTimer.IsCountingDown())
            {
                TimeSyncNetMessage packet = MemoryPoolManager.Alloc<TimeSyncNetMessage>(channel);

                packet.time = countdownTimer.GetTime();

                NetLobbyManager.GetInstance().AddPriorityMessage(packet, PacketPriority.Priority.kVeryHigh);

                if (packet.time <= -1.0f)
                {
                    countdownTimer.StopCountDown();
                }
            }
        }
    }

    //Used for general initialization
    void Start()
    {
        base.Start();
        MultiplayerMenuLobbyLocal2Controller.DEBUG_hookupPlayers(this, 2);

        AirHockeyPuck.notifications = this;

        if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kLocal)
        {
            InitForLocal();
        }

        else if (MultiplayerMenuLevelData.lobbyType == MultiplayerMenuLevelData.LobbyType.kOnline)
        {
            InitForOnline();
        }

        //Setup Players
        int j = 0;

        for (int i = 0; i < 4; ++i)
        {
            if (MultiplayerMenuLobbyLocal2Controller.IsPlayerActive(i))
            {
                playerIndexes[j] = i;
                j++;

                if (j >= 2)
                {
                    break;
                }
            }
        }

        emitParams = new ParticleSystem.EmitParams();

        //And initialize flag
        instance = this;
        settledMarkersP1 = settledMarkersP2 = 0; //No bouncing markers

        //Setup P1 markers
        p1ScoreMarkersSR = new SpriteRenderer[p1ScoreMarkers.Length];

        for (int i = 0; i < p1ScoreMarkers.Length; ++i)
        {
            p1ScoreMarkersSR[i] = p1ScoreMarkers[i].GetComponent<SpriteRenderer>();
            p1ScoreMarkersSR[i].color = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[1]];
        }

        //Setup P2 markers
        p2ScoreMarkersSR = new SpriteRenderer[p2ScoreMarkers.Length];

        for (int i = 0; i < p2ScoreMarkers.Length; ++i)
        {
            p2ScoreMarkersSR[i] = p2ScoreMarkers[i].GetComponent<SpriteRenderer>();
            p2ScoreMarkersSR[i].color = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[0]];
        }

        //And how they should be positioned
        podiumPosition1.target = podium1.position;
        podiumPosition1.target.y = -12;
        podiumPosition1.current = podiumPosition1.target;

        podiumPosition2.target = podium2.position;
        podiumPosition2.target.y = -12;
        podiumPosition2.current = podiumPosition2.target;

        //Set internal variable
        finished = false;

        //Just to be sure, you can't play till the count down has ended
        NetLobbyManager lobbyManager = NetLobbyManager.GetInstance();

        if (lobbyManager.IsOnline())
        {
            foreach (var ballPerson in ballPeople)
            {
                if (ballPerson != null)
                {
                    ballPerson.whiteBallController.disablePlayerControl = true;
                }
            }
        }

        //Place hats on every player
        for (int i = 0; i < ballPeople.Length; ++i)
        {
            if (ballPeople[i] != null)
            {
                ballHats[i].PutHatOnBall(ballPeople[i], false);
            }
        }

        //Reset player positions and sizes
        ResetPlayerPositions();

        //Colour meshes the wrong colours (different from the scoring board)
        for (int i = 0; i < p1MeshesToColour.Length; ++i)
        {
            p1MeshesToColour[i].material.color = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[0]];
        }

        for (int i = 0; i < p2MeshesToColour.Length; ++i)
        {
            p2MeshesToColour[i].material.color = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[1]];
        }

        //Colour particle system
        aliveColorP1 = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[1]];
        aliveColorP2 = MultiplayerMenuLevelData.sPlayerColorsRef[playerIndexes[0]];
        deadColorP1 = Color.Lerp(aliveColorP1, Color.black, 0.5f);
        deadColorP2 = Color.Lerp(aliveColorP2, Color.black, 0.5f);

        flyingCoinCanvas = GameObject.Find("VignetteCanvas");
    }

    public override void ActivateWorld()
    {
        base.ActivateWorld();

        guiTimer.StartTimer(); //Start the game countdown

        if (localPuck == null)
        {
            ResetPlayerPositions();
            localPuck = ReleasePuck();
        }
    }

    //Used for general cleanup
    void OnDestroy()
    {
        base.OnDestroy();
        instance = null;
        AirHockeyPuck.notifications = null;
    }

    //Respawns the puck when it gets out of bounds
    public AirHockeyPuck ReleasePuck(AirHockeyPuck puck = null)
    {
        //If we don't pass a puck that means we need to create one
        if (puck == null)
        {
            puck = Instantiate(puckResource).GetComponent<AirHockeyPuck>();
        }

        //We teleport the existing puck onto the position we want it to instantiate
        puck.transform.position = puckReturn.transform.position;

        //Protection check for the case that both players are already on the same side of the field and someone is now trying to respawn the puck on the other part of the map
        if (BallPerson.GetClosestBall(puck.transform.position, 12.0f) != null) //If someone is really close
        {
            tv = puck.transform.position;
            tv.x = -tv.x; //Get possible right side teleport
            
            if (BallPerson.GetClosestBall(tv, 12.0f) != null) //If someone else is also close at that slot
            {
                if (Random.value > 0.45f) //Get furthest x away from ball closest to the corner
                {
                    tv.x = -tv.x;
                }

                if (Random.value > 0.45f) //Offset a little bit in range of 8~15
                {
                    tv.z += 10;
                }

                else
                {
                    tv.z -= 10;
                }

                puck.transform.position = tv;
            }

            else //Place ball in new safe spot
            {
                puck.transform.position = tv;
            }
        }
        
        puck.rb.velocity = puck.transform.position * -2; //Make it always move in the opposite direction of its resting position when respawned
        puck.dead = false; //And reset its dead flag so it can score points again

        //Reset character positions and how far they can drag the puck with them
        ResetPlayerPositions();

        return puck; //Return the new/repositioned puck created by the method
    }

    //Reset ball position and magnitude
    void ResetPlayerPositions()
    {
        for (int i = 0; i < 2 && i < ballPeople.Length; ++i)
        {
            if (ballPeople[i] == null)
            {
                continue;
            }

            tv = ballPeople[i].GetPosition();
            tv.x = 0;
            tv.z = i == 0 ? 82 - 10 : -82 + 10; //Back to the middle of their own side (the one FixedUpdate keeps them on)
            ballPeople[i].rb.transform.position = tv;
            ballPeople[i].rb.velocity = Vector3.zero; //No run-up left to drag the puck with
            ballPeople[i].transform.localScale = Vector3.one;
        }
    }

    /*************************** START of Interface Methods ***************************/
    public void AirHockeyPuck_NotifyPuckDead(AirHockeyPuck puck)
    {
        //This call is needed because the puck already points to another puck as we are inside its destroy method
        if (localPuck != null)
        {
            localPuck.timeSinceServed = 0;
        }

        if (!finished) //Only respawn puck if match is not finished
        {
            localPuck = ReleasePuck(localPuck);
        }

        else //But destroy other instance of the puck if it is finished
        {
            if (localPuck != null && localPuck.gameObject != null)
            {
                Destroy(localPuck.gameObject);
            }
        }
    }

    public void AirHockeyPuck_NotifyScoredStart(int goalIndex)
    {
        ParticleSystem.MainModule main = particleSystem.main;

        //Goal 1 refers to side of G1 but would be Q for the player 2
        if (goalIndex == 1)
        {
            main.startColor = aliveColorP2;
        }

        else
        {
            main.startColor = aliveColorP1;
        }

        particleSystem.Play();
    }
    
    //We clear all the current coins from the scoreboard and just add the right amount based on winner
    public void AirHockeyPuck_NotifyScored(int goalIndex)
    {
        if (guiTimer == null || !guiTimer.IsStarted())
        {
            return;
        }

        //Goal 1 refers to side of G1 but would be Q for the player 2
        if (goalIndex == 1)
        {
            p1Score++; //Score for the player
            SpawnFlyingCoin(ballPeople[0].whiteBallController.playerIndex - 1, 1);
        }

        else
        {
            p2Score++; //Score for the opponent
            SpawnFlyingCoin(ballPeople[1].whiteBallController.playerIndex - 1, 1);
        }

        LevelController.PlaySound("AIR_HOCKEY_PUCK_GOAL");

        scoreChanged = true;
    }
    /*************************** END of Interface Methods ***************************/

    /*************************** START of Podium Methods ***************************/
    private IEnumerator TriggerPodiumEnding()
    {
        podiumEnabled = true;

        DisableBalls(true);

        finished = true;

        yield return new WaitForSeconds(0.5f);

        NetTransform.position += Vector3.down * 30.0f; //Far lower than both podiums so there isnt any chance of the players seeing it

        LevelController.PlaySound("AIR_HOCKEY_PUCK_WINNER");

        //Set winner and loser
        if (NetLobbyManager.GetInstance().IsHost())
        {
            if (p1Score > p2Score)
            {
                winner = ballPeople[0];
                loser = ballPeople[1];
            }

            else
            {
                winner = ballPeople[1];
                loser = ballPeople[0];
            }
        }

        //Disable physics for everyone
        ballPeople[0].disableBehaviours = true;
        ballPeople[1].disableBehaviours = true;

        //Disable their controls
        if (ballPeople[0].playerControlled)
        {
            ballPeople[0].whiteBallController.disablePlayerControl = true;
        }

        if (ballPeople[1].playerControlled)
        {
            ballPeople[1].whiteBallController.disablePlayerControl = true;
        }

        ballPeople[0].currentWalkSpeed = 0.0f;
        ballPeople[1].currentWalkSpeed = 0.0f;

        podiumPosition1.target.y = 2;
        podiumPosition2.target.y = -2.4f;

        //Sync platform and ball speed
        yield return new WaitForSeconds(1.5f);

        //Enable their phyisics for 1 frame so they can arrange themselves on the podium and make sure physics will be very predictable and right
        Rigidbody prb = winner.rb; //While we apply constraint on the other Rigidbody
        RigidbodyConstraints rbc = RigidbodyConstraints.None;
        loser.rb.constraints = rbc;
        prb.constraints = rbc;

        //Activate black ball if he got in loser podium, since his behaviour is used to "follow" his controller if he looses and could go to another podium which messes everyting up
        if (loser == BallPerson.BlackBall)
        {
            LevelController.instance.ActivateBlackBall(false);
        }

        winner.ballActions.
            WalkTo(winner, podium1, 30.0f, 14.0f, false, true).
            JumpTo(winner, podiumPosition1.target, 1.2f, true, true);

        loser.ballActions.
            Wait(1.0f).
            WalkTo(loser, podium2, 30.0f, 14.0f, false, true).
            JumpTo(loser, podiumPosition2.target, 1.2f, true, true).
            Wait(3.0f).
            CallFunction(loser, TriggerPodiumEndingStage2, 0.0f, true); //await for the loser to be top the podium for 3 seconds and then start the return procedure
    }

    private void TriggerPodiumEndingStage2(BallPerson bp)
    {
        NetLobbyManager lobbyManager = NetLobbyManager.GetInstance();

        //This player will open the lobby for everyone else and they will then auto accept the sync
        if (lobbyManager.IsOnline() && lobbyManager.IsHost())
        {
            lobbyManager.LoadLevelSync("level_Multiplayer_MenuLobby");
        }
    }

    //Triggers when the match has to be reset/restarted because someone pressed 'Back' in the podiums
    private void TriggerMatchReset(BallPerson bp)
    {
        //Lower podiums
        podiumPosition1.target.y = -12;
        podiumPosition2.target.y = -12;

        NetTransform.position = new Vector3(0, -2.582031f, 0); //Return net to standard position

        //Bring back physics
        ballPeople[0].disableBehaviours = false;
        ballPeople[1].disableBehaviours = false;

        //Bring controls back
        if (ballPeople[0].playerControlled)
        {
            ballPeople[0].whiteBallController.disablePlayerControl = false;
        }

        if (ballPeople[1].playerControlled)
        {
            ballPeople[1].whiteBallController.disablePlayerControl = false;
        }

        hole.RemoveMe();

        //Reset internal vars
        p1Score = 0;
        p2Score = 0;
        settledMarkersP1 = 0;
        settledMarkersP2 = 0;

        //Fixup marker positions and sprites
        for (int i = 0; i < p1ScoreMarkers.Length; ++i)
        {
            Vector3 angles = p1ScoreMarkers[i].transform.eulerAngles;
            angles.x = 0;
            p1ScoreMarkers[i].transform.eulerAngles = angles;
            p1ScoreMarkersSR[i].color = aliveColorP1;
        }

        //Fixup marker positions and sprites
        for (int i = 0; i < p2ScoreMarkers.Length; ++i)
        {
            Vector3 angles = p2ScoreMarkers[i].transform.eulerAngles;
            angles.x = 0;
            p2ScoreMarkers[i].transform.eulerAngles = angles;
            p2ScoreMarkersSR[i].color = aliveColorP2;
        }

        //Place a puck
        ReleasePuck();

        //Do not lock player controls
        DisableBalls(false);

        podiumEnabled = false; //Remove podium enabled flags
        finished = false; //Dont finish match yet
    }

    /*************************** END of Podium Methods ***************************/

    //Updates
    void FixedUpdate()
    {
        for (int i = settledMarkersP1; i < p1Score; ++i) //Start at the currently settled marker if there are multiple unsettled markers at once and stop at score
        {
            tv = p1ScoreMarkers[i].transform.eulerAngles;

            float angle = tv.x - 90.0f;

            tv.x -= angle * 0.2f;
            p1ScoreMarkers[i].transform.eulerAngles = tv;
            p1ScoreMarkersSR[i].color = Color.Lerp(p1ScoreMarkersSR[i].color, deadColorP1, 0.2f);

            if (Mathf.Abs(angle) < 0.1f)
            {
                settledMarkersP1++;
            }
        }

        for (int i = settledMarkersP2; i < p2Score; ++i) //Start at the currently settled marker if there are multiple unsettled markers at once and stop at score
        {
            tv = p2ScoreMarkers[i].transform.eulerAngles;

            float angle = tv.x - 90.0f;

            tv.x -= angle * 0.1f;
            p2ScoreMarkers[i].transform.eulerAngles = tv;
            p2ScoreMarkersSR[i].color = Color.Lerp(p2ScoreMarkersSR[i].color, deadColorP2, 0.2f);

            if (Mathf.Abs(angle) < 0.1f)
            {
                settledMarkersP2++;
            }
        }

        //Update podiums
        podiumPosition1.Update();
        podiumPosition2.Update();
        podium1.position = podiumPosition1.current;
        podium2.position = podiumPosition2.current;

        actualScores[playerIndexes[0]] = p1Score;
        actualScores[playerIndexes[1]] = p2Score;

        playerWins[playerIndexes[0]] = p1Score > p2Score;
        playerWins[playerIndexes[1]] = p2Score > p1Score;
        playerWins[playerIndexes[0]] = playerWins[playerIndexes[0]] || p1Score == p2Score;
        playerWins[playerIndexes[1]] = playerWins[playerIndexes[1]] || p1Score == p2Score;

        for (int i = 0; i < ballPeople.Length; ++i)
        {
            if (ballPeople[i] != null)
            {
                ballPeople[i].whiteBallController.walkSpeedMultiplier = 1.5f;
            }
        }

        if (guiTimer != null && guiTimer.IsStarted())
        {
            if (guiTimer.GetTime() <= 0)
            {
                guiTimer.StopTimer();

                DisableBalls(true);

                finished = true;

                if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) //Multiplayer Random Mix
                {
                    NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                }
                else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) //Multiplayer Local Quest
                {
                    NetLevelProgress.ProgressMatch(actualScores, playerWins);
                }
            }
        }

        if (!finished)
        {
            if (p1Score >= p1ScoreMarkersSR.Length || p2Score >= p2ScoreMarkersSR.Length)
            {
                DisableBalls(true);
                guiTimer.StopTimer();

                finished = true;

                if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kRandom) //Multiplayer Random Mix
                {
                    NetRandomLevelProgress.ProgressRandomMatch(actualScores, playerWins);
                }
                else if (MultiplayerMenuLevelData.gameMode == MultiplayerMenuLevelData.GameMode.kTable) //Multiplayer Local Quest
                {
                    NetLevelProgress.ProgressMatch(actualScores, playerWins);
                }
            }
        }

        UpdateFlyingCoins(flyingCoinCanvas);

        switch (MultiplayerMenuLevelData.gameMode)
        {
            case MultiplayerMenuLevelData.GameMode.kRandom:
                NetRandomLevelProgress.UpdateRoundScores(playerScores);
                break;
            case MultiplayerMenuLevelData.GameMode.kTable:
                NetLevelProgress.UpdateRoundScores(playerScores);
                break;
        }

        //Contro change sides of the board
        if (!finished)
        {
            if (ballPeople[1] != null && ballPeople[1].GetZ() > 10.0f)
            {
                tv = ballPeople[1].GetPosition();
                tv.z *= -1.0f;
                ballPeople[1].rb.transform.position = tv;
            }

            if (ballPeople[0] != null && ballPeople[0].GetZ() < -10.0f)
            {
                tv = ballPeople[0].GetPosition();
                tv.z *= -1.0f;
                ballPeople[0].rb.transform.position = tv;
            }
        }
    }

    //Debug code to force receive information from the server if sender is not another client
    private void DEBUG_CreateBallPersonPacket(BallPerson ballPerson)
    {
        BallPersonStateNetMessage packet = MemoryPoolManager.Alloc<BallPersonStateNetMessage>(ballPeople.First(x => x.NetGetId() != ballPerson.NetGetId()), 0xffff); //Fake the other player identity

        packet.x = ballPerson.GetX();
        packet.z = ballPerson.GetZ() + 90.0f;

        //Convert 3d velocity into only 2d
        Vector3 veloc = ballPerson.rb.velocity;
        veloc.y = 0;

        packet.velocMag = veloc.magnitude;

        switch (ballPerson.ballPersonState)
        {
            case BallPerson.BallPersonState.StateWalking:
            default:
                packet.s = BallPersonStateNetMessage.State.kWalk;
                break;
            case BallPerson.BallPersonState.StateRolling:
                packet.s = BallPersonStateNetMessage.State.kRoll;
                break;
        }

        NetLobbyManager.GetInstance().AddPriorityMessage(packet, PacketPriority.Priority.kVeryHigh);
    }

    //Disable ball incomes if someone wins/looses/undones/gameover
    private void DisableBalls(bool disable)
    {
        foreach (var bp in BallPerson.WhiteBalls)
        {
            if (bp != null && bp.whiteBallController != null)
            {
                bp.whiteBallController.disablePlayerControl = disable;
                bp.whiteBallController.disableFire = disable;
                bp.whiteBallController.disableAim = disable;
            }
        }
    }

    //Score table code
    public override void OnFlyingScoreArrived(FlyingScore fs, int amount, BallPerson bp)
    {
        if (bp.whiteBallController != null)
        {
            playerScores[bp.whiteBallController.playerIndex - 1] += amount;

            if (playerScores[bp.whiteBallController.playerIndex - 1] > actualScores[bp.whiteBallController.playerIndex - 1])
            {
                playerScores[bp.whiteBallController.playerIndex - 1] = actualScores[bp.whiteBallController.playerIndex - 1];
            }
        }

        base.OnFlyingScoreArrived(fs, amount, bp); //Run original base method
    }
}
