/*
 * Wraps Steam lobby matchmaking behind MatchmakingBase. Create, CreateFriends, Search and Join
 * each start an asynchronous Steam call, bind its handle to a CallResult and set isBusy. The
 * matching handler later clears isBusy, fills foundLobbies or currentLobby, and posts a lobby
 * message to listeners. Persistent Steam callbacks only raise doUpdateEvent, and Update turns that
 * flag into one player-list rebuild and one kUpdated message. Init must run before any request
 * because it creates the lobby list and the callback objects. Lobby and member variables have to
 * be registered in the base class's registerVarList before they can be searched for or written as
 * Steam lobby data strings.
 */
using System.Collections.Generic;
using System.Text;
using Steamworks;
using Rugs.XNet.Transport;

namespace Rugs.XNet.Matchmaking
{
    /// <summary>Implements the matchmaking system for Steam</summary>
    public sealed class Matchmaking : MatchmakingBase
    {
        /// <summary>Steam callbacks for matchmaking</summary>
        private CallResult<LobbyCreated_t>      m_LobbyCreated;
        /// <summary>
        /// CallResult objects deliver a result only for the API call handle passed to their Set
        /// method, so each request method must call Set with the handle it gets back from Steam.
        /// </summary>
        private CallResult<LobbyMatchList_t>    m_LobbyFound;
        private CallResult<LobbyEnter_t>        m_LobbyEntered;
        /// <summary>
        /// Callback objects receive every Steam event of their type for as long as they stay
        /// referenced, whether or not this class asked for it.
        /// </summary>
        private Callback<LobbyChatUpdate_t>     m_LobbyChatUpdateCB;
        private Callback<LobbyDataUpdate_t>     m_LobbyDataUpdateCB;
        private Callback<LobbyChatMsg_t>        m_LobbyChatMsgCB;

        /// <summary>Matchmaking state for Steam</summary>
        private List<Lobby> foundLobbies;
        /// <summary>
        /// currentLobby is null whenever the local user is not in a lobby, and most methods below
        /// either do nothing or fail in that state. foundLobbies holds the results of the most
        /// recent search only.
        /// </summary>
        private Lobby       currentLobby;

        /// <summary>Signals that an update event is pending</summary>
        private bool    doUpdateEvent;

        /// <summary>
        /// Does no setup itself; the lists and Steam callbacks only exist once Init has run.
        /// </summary>
        public Matchmaking()
            : base()
        {

        }

        /// <summary>Initialises connection to Steam matchmaking</summary>
        public override Result.eReturnCode Init()
        {
            // The list is created here rather than in the constructor, so Search and the join
            // handler depend on Init having been called first.
            foundLobbies = new List<Lobby>();
            currentLobby = null;

            // Create binds each handler to its Steam result type; the three CallResult handlers
            // stay idle until a request method passes them a call handle.
            m_LobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
            m_LobbyFound = CallResult<LobbyMatchList_t>.Create(OnLobbyListFound);
            m_LobbyEntered = CallResult<LobbyEnter_t>.Create(OnLobbyEntered);
            m_LobbyChatUpdateCB = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdated);
            m_LobbyDataUpdateCB = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
            m_LobbyChatMsgCB = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMsg);

            // Base initialisation runs last, after the Steam-side objects exist.
            return (base.Init());
        }

        /// <summary>Shutsdown connection to Steam matchmaking</summary>
        public override Result.eReturnCode Shutdown()
        {
            // After this, Init must be called again before any request, because Search and
            // OnLobbyEntered use foundLobbies directly.
            foundLobbies = null;
            currentLobby = null;

            m_LobbyCreated = null;
            m_LobbyFound = null;
            m_LobbyEntered = null;

            return (base.Shutdown());
        }

        /// <summary>Updates the matchmaking</summary>
        public override Result.eReturnCode Update()
        {
            // Many Steam notifications between two Update calls collapse into one refresh. For
            // example, three data-update callbacks in one frame still cause a single player
            // rebuild and a single kUpdated message.
            if (true == doUpdateEvent)
            {
                // The flag is cleared before the work so that any notification raised afterwards
                // schedules another refresh on the next call.
                doUpdateEvent = false;

                // UpdateLobbyPlayers does nothing when currentLobby is null, so in that case the
                // message carries a null lobby.
                UpdateLobbyPlayers();
                NotifyOnEvent(LobbyMessages.eMessageStatus.kUpdated, new LobbyMessages.MsgUpdated(currentLobby));                
            }

            // The result is kOK whether or not a refresh happened.
            return (Result.eReturnCode.kOK);
        }

        #region Matchmaking interface

        /// <summary>Registers lobby variables which can be searched for or set</summary>
        public override Result.eReturnCode RegisterVars(List<LobbyVariable.VarBase> varList = null)
        {
            // Registration is only recorded by the base class here; the values reach Steam later,
            // when a lobby is created or joined.
            return (base.RegisterVars(varList));
        }

        /// <summary>Creates a new room for people to join</summary>
        public override Result.eReturnCode Create(string serverName, int maxMembers, MatchmakingBase.eVisibility visibility, string password = "") 
        {
            // isBusy is set when a request is sent and cleared only in its handler. This busy
            // check is shared with CreateFriends, Search, Join and Leave, which keeps at most one
            // asynchronous request in flight.
            if (Result.IsFailure(IsBusy()))
            {
                return (Result.eReturnCode.kBusy);
            }

            // If the core is not initialised the method returns kFail; if the Steam user is not
            // logged on it returns kNotInit.
            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK)
            {
                if (SteamUser.BLoggedOn() == false)
                {
                    return (Result.eReturnCode.kNotInit);
                }

                // The visibility enum is mapped to a Steam lobby type, and the returned handle
                // routes the outcome to OnLobbyCreated.
                SteamAPICall_t hSteamAPICall = SteamMatchmaking.CreateLobby(ConvertVisToSteam(visibility), maxMembers);
                m_LobbyCreated.Set(hSteamAPICall);

                Result.LogOutput(Result.eLogType.kInfo, "Creating lobby", CoreBase.eModule.kMatchmaking);
                isBusy = true;

                // kOK only means the request was sent. The actual outcome arrives later as a
                // kCreated or kError message.
                return (Result.eReturnCode.kOK);
            }
            else
            {
                return (Result.eReturnCode.kFail);
            }
        }

        /// <summary>Creates a new room for people to join</summary>
        public override Result.eReturnCode CreateFriends(string serverName, int maxFriends, string password)
        {
            // Follows the same guards and flow as Create, but always asks for a friends-only
            // lobby.
            if (Result.IsFailure(IsBusy()))
            {
                return (Result.eReturnCode.kBusy);
            }

            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK)
            {
                if (SteamUser.BLoggedOn() == false)
                {
                    return (Result.eReturnCode.kNotInit);
                }

                // maxFriends is passed to Steam as the lobby's member limit.
                SteamAPICall_t hSteamAPICall = SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly, maxFriends);
                m_LobbyCreated.Set(hSteamAPICall);

                Result.LogOutput(Result.eLogType.kInfo, "Creating lobby", CoreBase.eModule.kMatchmaking);
                isBusy = true;

                return (Result.eReturnCode.kOK);
            }
            else
            {
                return (Result.eReturnCode.kFail);
            }
        }

        /// <summary>Search for available rooms</summary>
        public override Result.eReturnCode Search(List<LobbyVariable.VarBase> varList = null)
        {
            // Filters are validated and added before RequestLobbyList is called further down,
            // because Steam applies the filters added through the AddRequestLobbyList calls to the
            // next list request.
            if (Result.IsFailure(IsBusy()))
            {
                return (Result.eReturnCode.kBusy);
            }

            // A null or empty list searches with no filters at all.
            if (varList != null)
            {
                for (int i = 0; i < varList.Count; i++)
                {
                    // Any entry whose name was not registered, or whose operator is kInvalid,
                    // rejects the whole search with kBadParam before the request is sent.
                    LobbyVariable.VarBase v = varList[i];

                    // Is a registered variable
                    if (Result.IsFailure(CheckParamIsRegistered(varList[i].GetName())))
                    {
                        Result.LogOutput(Result.eLogType.kError, "Search variable name is not registered!", CoreBase.eModule.kMatchmaking);
                        return (Result.eReturnCode.kBadParam);
                    }

                    // Add search filter for it
                    if (v is LobbyVariable.SearchVarInt)
                    {
                        LobbyVariable.SearchVarInt searchVarI = (LobbyVariable.SearchVarInt)v;
                        // The operator defaults to equality, and the switch replaces it for each
                        // known search operator. For example, kGreaterOrEqual becomes
                        // k_ELobbyComparisonEqualToOrGreaterThan.
                        ELobbyComparison op = ELobbyComparison.k_ELobbyComparisonEqual;

                        switch (searchVarI.op)
                        {
                            case LobbyVariable.eVarSearchOp.kInvalid:
                                Result.LogOutput(Result.eLogType.kError, "Search variable name is not valid (kInvalid)!", CoreBase.eModule.kMatchmaking);
                                return (Result.eReturnCode.kBadParam);

                            case LobbyVariable.eVarSearchOp.kEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqual;
                                break;

                            case LobbyVariable.eVarSearchOp.kNotEqual:
                                op = ELobbyComparison.k_ELobbyComparisonNotEqual;
                                break;

                            case LobbyVariable.eVarSearchOp.kGreaterThan:
                                op = ELobbyComparison.k_ELobbyComparisonGreaterThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kGreaterOrEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kLessThan:
                                op = ELobbyComparison.k_ELobbyComparisonLessThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kLessOrEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan;
                                break;
                        }

                        // Integer search variables become numerical filters that combine the
                        // variable's name, its int value and the mapped operator.
                        SteamMatchmaking.AddRequestLobbyListNumericalFilter(searchVarI.GetName(), searchVarI.data, op);
                    }
                    else if (v is LobbyVariable.SearchVarBytes)
                    {
                        // Byte search variables take the same operator mapping but are sent as
                        // text. ASCII decoding turns any byte above 0x7F into '?' before the
                        // comparison.
                        LobbyVariable.SearchVarBytes searchVarB = (LobbyVariable.SearchVarBytes)v;
                        ELobbyComparison op = ELobbyComparison.k_ELobbyComparisonEqual;

                        switch (searchVarB.op)
                        {
                            case LobbyVariable.eVarSearchOp.kInvalid:
                                Result.LogOutput(Result.eLogType.kError, "Search variable name is not valid (kInvalid)!", CoreBase.eModule.kMatchmaking);
                                return (Result.eReturnCode.kBadParam);

                            case LobbyVariable.eVarSearchOp.kEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqual;
                                break;

                            case LobbyVariable.eVarSearchOp.kNotEqual:
                                op = ELobbyComparison.k_ELobbyComparisonNotEqual;
                                break;

                            case LobbyVariable.eVarSearchOp.kGreaterThan:
                                op = ELobbyComparison.k_ELobbyComparisonGreaterThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kGreaterOrEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqualToOrGreaterThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kLessThan:
                                op = ELobbyComparison.k_ELobbyComparisonLessThan;
                                break;

                            case LobbyVariable.eVarSearchOp.kLessOrEqual:
                                op = ELobbyComparison.k_ELobbyComparisonEqualToOrLessThan;
                                break;
                        }

                        SteamMatchmaking.AddRequestLobbyListStringFilter(searchVarB.GetName(),
                                                                         Encoding.ASCII.GetString(searchVarB.data),
                                                                         op);
                    }
                }
            }

            // The list is emptied before the request so that OnLobbyListFound appends only fresh
            // results. It is emptied even when one of the checks below then fails.
            foundLobbies.Clear();

            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK)
            {
                if (SteamUser.BLoggedOn() == false)
                {
                    return (Result.eReturnCode.kNotInit);
                }

                // The handle routes the result to OnLobbyListFound, which clears isBusy.
                SteamAPICall_t hSteamAPICall = SteamMatchmaking.RequestLobbyList();
                m_LobbyFound.Set(hSteamAPICall);

                Result.LogOutput(Result.eLogType.kInfo, "Searching for lobby", CoreBase.eModule.kMatchmaking);
                isBusy = true;

                return (Result.eReturnCode.kOK);
            }
            else
            {
                return (Result.eReturnCode.kFail);
            }
        }

        /// <summary>Joins a room</summary>
        public override Result.eReturnCode Join(Lobby lobby, string password = "") 
        {
            // Same busy, core and logon guards as Create; a null lobby falls through to kFail.
            if (Result.IsFailure(IsBusy()))
            {
                return (Result.eReturnCode.kBusy);
            }

            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK)
            {
                if (SteamUser.BLoggedOn() == false)
                {
                    return (Result.eReturnCode.kNotInit);
                }

                if (lobby != null)
                {
                    // GetNative supplies the CSteamID that Steam needs, and the handle routes the
                    // outcome to OnLobbyEntered.
                    SteamAPICall_t hSteamAPICall = SteamMatchmaking.JoinLobby(lobby.GetNative());
                    m_LobbyEntered.Set(hSteamAPICall);

                    Result.LogOutput(Result.eLogType.kInfo, "Called JoinLobby(" + lobby.GetNative().m_SteamID + ")", CoreBase.eModule.kMatchmaking);
                    isBusy = true;

                    return (Result.eReturnCode.kOK);
                }
            }

            return (Result.eReturnCode.kFail);
        }

        /// <summary>Leaves the room</summary>
        public override Result.eReturnCode Leave(Lobby lobby)
        {
            // Leaving is synchronous: there is no CallResult, so isBusy is checked but never set
            // here.
            if (Result.IsFailure(IsBusy()))
            {
                return (Result.eReturnCode.kBusy);
            }

            // Returns kFail when the core is not initialised or there is no current lobby to
            // leave.
            if ((Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK) && (currentLobby != null))
            {
                if (SteamUser.BLoggedOn() == false)
                {
                    return (Result.eReturnCode.kNotInit);
                }

                SteamMatchmaking.LeaveLobby(currentLobby.GetNative());
                Result.LogOutput(Result.eLogType.kInfo, "Called LeaveLobby(" + currentLobby.GetNative().m_SteamID + ")", CoreBase.eModule.kMatchmaking);
                // currentLobby is cleared before kLeft is posted, so listeners that query
                // GetCurrentLobby during the message already see null.
                currentLobby = null;
                NotifyOnEvent(LobbyMessages.eMessageStatus.kLeft, new LobbyMessages.MsgLeft());

                return (Result.eReturnCode.kOK);
            }

            return (Result.eReturnCode.kFail);
        }

        /// <summary>Modifies a list a variables</summary>
        public override Result.eReturnCode ModifyVars(List<LobbyVariable.VarBase> varList, LobbyVariable.eVarVis visibility)
        {
            // Outside a lobby this returns kOK without writing anything.
            if (currentLobby != null)
            {
                // Two passes are used: every name is checked before any value is written, so one
                // unregistered name rejects the whole list and leaves Steam untouched.
                for (int i = 0; i < varList.Count; i++)
                {
                    // Sanity check the variables being modified are registered
                    if (Result.IsFailure(CheckParamIsRegistered(varList[i].GetName())))
                    {
                        Result.LogOutput(Result.eLogType.kError, "Could not modify variable " + varList[i].GetName() + " as it is not registered!", CoreBase.eModule.kAll);
                        return (Result.eReturnCode.kBadParam);
                    }
                }

                for (int i = 0; i < varList.Count; i++)
                {
                    // Each variable goes to both setters, and each setter decides from the
                    // variable's type and visibility whether it applies. A ModifyVarInt holding 5
                    // is written as "5" both as lobby data and as the local member's data. A
                    // RegisterVarInt with kPlayer visibility is written only as member data, and
                    // the lobby setter logs an error for it.
                    SetLobbyVariable(varList[i]);
                    SetMemberVariable(varList[i]);
                }
            }

            return (Result.eReturnCode.kOK);
        }

        /// <summary>Tested periodically to see if the signalling is completed which means we have established connection to all players</summary>
        public override Result.eReturnCode IsSignallingComplete()
        {
            // Always returns kOK, so callers polling for signalling see it complete at once.
            return (Result.eReturnCode.kOK);
        }

        /// <summary>Gets the current lobby</summary>
        public override Lobby GetCurrentLobby()
        {
            return (currentLobby);
        }

        /// <summary>Used to toggle the current lobby's joinability</summary>
        public override Result.eReturnCode SetLobbyJoinable(bool joinable)
        {
            // Without a current lobby the result is kNotInit; with one, a false return from Steam
            // is logged and turned into kFail.
            if (currentLobby == null)
            {
                return (Result.eReturnCode.kNotInit);
            }
            else
            {
                CSteamID mySteamLobby = currentLobby.GetNative();

                if (SteamMatchmaking.SetLobbyJoinable(mySteamLobby, joinable) == true)
                {
                    return (Result.eReturnCode.kOK);
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kError, "SetLobbyJoinable FAILED!", CoreBase.eModule.kMatchmaking);
                    return (Result.eReturnCode.kFail);
                }
            }
        }

        /// <summary>Attempts to find a Player from the Transport RecvData package</summary>
        public override Player GetPlayerFromTransportRecvData(Transport.Transport.RecvData recvData)
        {
            // Returns null when there is nothing to match against.
            if (recvData == null || currentLobby == null)
                return (null);

            // NOTE: this is Steam specific, will need to refactor or wait until Steam UDP networking is available
            Transport.UDPSocket.UDPRecvData udpRecvData = (Transport.UDPSocket.UDPRecvData)recvData;
            if (udpRecvData != null)
            {
                // The lookup uses the cached list last built by UpdateLobbyPlayers. A sender who
                // joined after the last refresh is not found, and the method returns null.
                List<Player> playerList = currentLobby.GetPlayers();
                for (int i = 0; i < playerList.Count; i++)
                {
                    // Players are matched on the Steam ID that the UDP receive data carries for
                    // the sender.
                    if (playerList[i].GetNative() == udpRecvData.steamClientId)
                    {
                        return (playerList[i]);
                    }
                }
            }

            return (null);

        }

        /// <summary>Disconnect from all peer to peer clients (steam networking)</summary>
        public Result.eReturnCode DisconnectAllP2PClients()
        {
            // Members are read live from Steam rather than from the cached player list. A failed
            // close is only logged, and the method returns kOK in every case.
            if (Core.GetInstance().IsInitialised() == Result.eReturnCode.kOK)
            {
                if (currentLobby != null)
                {
                    CSteamID mySteamLobby = currentLobby.GetNative();

                    int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(mySteamLobby);
                    for (int i = 0; i < numLobbyMembers; i++)
                    {
                        CSteamID otherSteamClient = SteamMatchmaking.GetLobbyMemberByIndex(mySteamLobby, i);

                        if (SteamNetworking.CloseP2PSessionWithUser(otherSteamClient) == false)
                        {
                            Result.LogOutput(Result.eLogType.kWarning, "Failed to close P2P session with " + otherSteamClient, CoreBase.eModule.kTransport);
                        }
                    }
                }
            }

            return (Result.eReturnCode.kOK);
        }
        #endregion

        /// <summary>
        /// Any value other than kPrivate, including kPublic and unexpected values, maps to a public
        /// lobby, because default shares the kPublic branch.
        /// </summary>
        private ELobbyType ConvertVisToSteam(eVisibility vis)
        {
            switch (vis)
            {
                default:
                case eVisibility.kPublic:   return (ELobbyType.k_ELobbyTypePublic);
                case eVisibility.kPrivate:  return (ELobbyType.k_ELobbyTypePrivate);
            }
        }

        #region Steam matchmaking callbacks

        /// <summary>Callback function for lobby created message</summary>
        private void OnLobbyCreated(LobbyCreated_t result, bool bIOFailure)
        {
            // A failure is reported if either Steam's result code or the IO flag indicates one.
            // Both outcomes end by clearing isBusy.
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyCreated Callback!", CoreBase.eModule.kMatchmaking);

            if (result.m_eResult != EResult.k_EResultOK || bIOFailure == true)
            {
                Result.LogOutput(Result.eLogType.kInfo, "There was an error in OnLobbyCreated:" + result.m_eResult + " IO Fail: " + bIOFailure, CoreBase.eModule.kMatchmaking);
                NotifyOnEvent(LobbyMessages.eMessageStatus.kError, new LobbyMessages.MsgError(LobbyMessages.eMessageStatus.kCreated, LobbyMessages.eErrorType.kUnknown));
            }
            else
            {
                Result.LogOutput(Result.eLogType.kInfo, "OnLobbyCreated success!: " + result.m_ulSteamIDLobby, CoreBase.eModule.kMatchmaking);
                // currentLobby must be set before the default variables are stored, because both
                // setter loops do nothing while it is null.
                currentLobby = new Lobby(new CSteamID(result.m_ulSteamIDLobby));
                // Raising the flag makes the next Update build the player list, which at this
                // point contains the creator.
                doUpdateEvent = true;

                // On success, store off the default lobby vars
                SetDefaultLobbyVariables();
                // Lobby-visible variables (search and room) go first, then kPlayer variables go
                // into the creator's member data. kCreated is posted only after both are stored.
                SetDefaultMemberVariables();

                NotifyOnEvent(LobbyMessages.eMessageStatus.kCreated, new LobbyMessages.MsgCreated(currentLobby));
            }

            isBusy = false;
        }

        /// <summary>Callback function for lobby found messages</summary>
        private void OnLobbyListFound(LobbyMatchList_t result, bool bIOFailure)
        {
            // Only the IO flag is checked. A search that matched nothing still posts kFound, with
            // an empty list.
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyListFound Callback!", CoreBase.eModule.kMatchmaking);

            if (bIOFailure == true)
            {
                Result.LogOutput(Result.eLogType.kInfo, "There was an error in OnLobbyFound: IO Fail: " + bIOFailure, CoreBase.eModule.kMatchmaking);
                NotifyOnEvent(LobbyMessages.eMessageStatus.kError, new LobbyMessages.MsgError(LobbyMessages.eMessageStatus.kFound, LobbyMessages.eErrorType.kUnknown));
            }
            else
            {
                Result.LogOutput(Result.eLogType.kInfo, "OnLobbyFound: " + result.m_nLobbiesMatching + " lobbies found", CoreBase.eModule.kMatchmaking);

                // On success, copy the results from steam to local format
                for (int i = 0; i < (int)result.m_nLobbiesMatching; ++i)
                {
                    // GetLobbyByIndex indexes the results of the most recent RequestLobbyList.
                    // With m_nLobbiesMatching equal to 3, indices 0, 1 and 2 are added in order.
                    foundLobbies.Add(new Lobby(SteamMatchmaking.GetLobbyByIndex(i)));
                }

                NotifyOnEvent(LobbyMessages.eMessageStatus.kFound, new LobbyMessages.MsgFound(foundLobbies));
            }

            isBusy = false;
        }

        /// <summary>Callback function for lobby entered messages</summary>
        private void OnLobbyEntered(LobbyEnter_t result, bool bIOFailure)
        {
            // Old search results are discarded on every join outcome, whether success, refusal or
            // IO failure.
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyEntered Callback!", CoreBase.eModule.kMatchmaking);
            foundLobbies.Clear();

            if (bIOFailure == true)
            {
                Result.LogOutput(Result.eLogType.kInfo, "There was an error in OnLobbyEntered: IO Fail: " + bIOFailure, CoreBase.eModule.kMatchmaking);
                NotifyOnEvent(LobbyMessages.eMessageStatus.kError, new LobbyMessages.MsgError(LobbyMessages.eMessageStatus.kJoined, LobbyMessages.eErrorType.kUnknown));
            }
            else
            {
                Result.LogOutput(Result.eLogType.kInfo, "OnLobbyEntered response : " + (EChatRoomEnterResponse)result.m_EChatRoomEnterResponse, CoreBase.eModule.kMatchmaking);

                // The response arrives as a uint, so it is compared against the Success value cast
                // to uint. Any other response, such as a full lobby, is posted as a kError message
                // for kJoined.
                if (result.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                {
                    Result.LogOutput(Result.eLogType.kInfo, "OnLobbyEntered success! : " + result.m_ulSteamIDLobby, CoreBase.eModule.kMatchmaking);
                    currentLobby = new Lobby(new CSteamID(result.m_ulSteamIDLobby));
                    // Unlike OnLobbyCreated, a joiner writes only its kPlayer member variables;
                    // lobby-wide data is not written here.
                    doUpdateEvent = true;

                    // Store members variables
                    SetDefaultMemberVariables();

                    NotifyOnEvent(LobbyMessages.eMessageStatus.kJoined, new LobbyMessages.MsgJoined(currentLobby));
                }
                else
                {
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kError, new LobbyMessages.MsgError(LobbyMessages.eMessageStatus.kJoined, LobbyMessages.eErrorType.kUnknown));
                }
            }

            isBusy = false;
        }

        /// <summary>Callback function for a new player entering</summary>
        private void OnLobbyChatUpdated(LobbyChatUpdate_t result)
        {
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyChatUpdated Callback!", CoreBase.eModule.kMatchmaking);
            // Every member state change schedules a full refresh on the next Update, in addition
            // to the immediate message sent below.
            doUpdateEvent = true;

            // The state field is a set of bit flags cast straight to the enum. Only exact single
            // values match a case, so any combination of flags lands in default.
            switch ((EChatMemberStateChange)result.m_rgfChatMemberStateChange)
            {
                case EChatMemberStateChange.k_EChatMemberStateChangeEntered:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Entered!", CoreBase.eModule.kMatchmaking);
                    // The list is rebuilt first so that FindPlayerBySteamID can locate the member
                    // who just entered.
                    UpdateLobbyPlayers();
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kPlayerEntered, new LobbyMessages.MsgPlayerEntered { player = FindPlayerBySteamID(result.m_ulSteamIDUserChanged) });
                    break;

                case EChatMemberStateChange.k_EChatMemberStateChangeLeft:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Left!", CoreBase.eModule.kMatchmaking);
                    // The list is deliberately not rebuilt first, so the departed member is still
                    // in the cached list and can be looked up. They disappear from it at the next
                    // Update.
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kPlayerLeft, new LobbyMessages.MsgPlayerLeft { player = FindPlayerBySteamID(result.m_ulSteamIDUserChanged) });
                    break;

                case EChatMemberStateChange.k_EChatMemberStateChangeDisconnected:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Disconnected (didn't leave)!", CoreBase.eModule.kMatchmaking);
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kPlayerLeft, new LobbyMessages.MsgPlayerLeft { player = FindPlayerBySteamID(result.m_ulSteamIDUserChanged) });
                    break;

                case EChatMemberStateChange.k_EChatMemberStateChangeKicked:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Kicked!", CoreBase.eModule.kMatchmaking);
                    // Kicked and banned changes both post kKicked, and the message carries no
                    // player.
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kKicked, new LobbyMessages.MsgKicked());
                    break;

                case EChatMemberStateChange.k_EChatMemberStateChangeBanned:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Kicked and Banned!", CoreBase.eModule.kMatchmaking);
                    NotifyOnEvent(LobbyMessages.eMessageStatus.kKicked, new LobbyMessages.MsgKicked());
                    break;

                default:
                    Result.LogOutput(Result.eLogType.kInfo, "Member (" + result.m_ulSteamIDUserChanged + ") Unknown Operation!", CoreBase.eModule.kMatchmaking);
                    break;
            }
        }

        /// <summary>Callback function for a lobby changing its metadata</summary>
        private void OnLobbyDataUpdated(LobbyDataUpdate_t result)
        {
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyDataUpdated callback!", CoreBase.eModule.kMatchmaking);

            // m_bSuccess is a byte, and any non-zero value counts as success. The refresh itself
            // is deferred to Update through the flag.
            if (result.m_bSuccess > 0)
            {
                doUpdateEvent = true;
            }
            else
            {
                Result.LogOutput(Result.eLogType.kInfo, "Error! No valid lobby!", CoreBase.eModule.kMatchmaking);
                NotifyOnEvent(LobbyMessages.eMessageStatus.kError, new LobbyMessages.MsgError(LobbyMessages.eMessageStatus.kUpdated, LobbyMessages.eErrorType.kUnknown));
            }
        }

        /// <summary>Callback function for a new message in the lobby</summary>
        private void OnLobbyChatMsg(LobbyChatMsg_t result)
        {
            Result.LogOutput(Result.eLogType.kInfo, "OnLobbyChatMsg callback!", CoreBase.eModule.kMatchmaking);
            // The chat message contents are not read. This posts kUpdated immediately, without the
            // player rebuild that Update performs.
            NotifyOnEvent(LobbyMessages.eMessageStatus.kUpdated, new LobbyMessages.MsgUpdated(currentLobby));
        }
        #endregion

        #region Matchmaking utilities

        /// <summary>Register default matchmaking variables</summary>
        private void SetDefaultLobbyVariables()
        {
            // Walks the base class's registered variables and writes only those with kSearch,
            // kRoomInternal or kRoomExternal visibility. kPlayer entries are left to
            // SetDefaultMemberVariables, so the two methods split the registered list by
            // visibility.
            if (currentLobby != null)
            {
                for (int i = 0; i < registerVarList.Count; i++)
                {
                    LobbyVariable.eVarType varType = registerVarList[i].GetVarType();

                    // Only interested in registration variables
                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        // The cast is chosen from the data type. For example, a registered int
                        // named "mode" with kSearch visibility and value 2 ends up as the lobby
                        // data "mode" = "2".
                        if (registerVarList[i].GetVarDataType() == LobbyVariable.eVarDataType.kInt)
                        {
                            LobbyVariable.RegisterVarInt varInt = (LobbyVariable.RegisterVarInt)registerVarList[i];

                            // Only interested in non player variables
                            if ((varInt.vis == LobbyVariable.eVarVis.kSearch) ||
                                (varInt.vis == LobbyVariable.eVarVis.kRoomInternal) ||
                                (varInt.vis == LobbyVariable.eVarVis.kRoomExternal))
                            {
                                SetLobbyVariable(registerVarList[i]);
                            }
                        }
                        else if (registerVarList[i].GetVarDataType() == LobbyVariable.eVarDataType.kBytes)
                        {
                            LobbyVariable.RegisterVarBytes varBytes = (LobbyVariable.RegisterVarBytes)registerVarList[i];

                            // Only interested in non player variables
                            if ((varBytes.vis == LobbyVariable.eVarVis.kSearch) ||
                                (varBytes.vis == LobbyVariable.eVarVis.kRoomInternal) ||
                                (varBytes.vis == LobbyVariable.eVarVis.kRoomExternal))
                            {
                                SetLobbyVariable(registerVarList[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Register default matchmaking variables</summary>
        private void SetDefaultMemberVariables()
        {
            // Same walk as SetDefaultLobbyVariables, but it keeps only kPlayer variables and
            // writes them as the local user's member data in the current lobby.
            if (currentLobby != null)
            {
                for (int i = 0; i < registerVarList.Count; i++)
                {
                    LobbyVariable.eVarType varType = registerVarList[i].GetVarType();

                    // Only interested in registration variables
                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        if (registerVarList[i].GetVarDataType() == LobbyVariable.eVarDataType.kInt)
                        {
                            LobbyVariable.RegisterVarInt varInt = (LobbyVariable.RegisterVarInt)registerVarList[i];

                            // Only interested in player variables
                            if (varInt.vis == LobbyVariable.eVarVis.kPlayer)
                            {
                                SetMemberVariable(registerVarList[i]);
                            }
                        }
                        else if (registerVarList[i].GetVarDataType() == LobbyVariable.eVarDataType.kBytes)
                        {
                            LobbyVariable.RegisterVarBytes varBytes = (LobbyVariable.RegisterVarBytes)registerVarList[i];

                            // Only interested in player variables
                            if (varBytes.vis == LobbyVariable.eVarVis.kPlayer)
                            {
                                SetMemberVariable(registerVarList[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>Sets a lobby variable for this lobby</summary>
        private void SetLobbyVariable(LobbyVariable.VarBase v)
        {
            // Every value becomes a string for Steam: ints through ToString and byte arrays
            // through ASCII decoding. Only registered variables carry a visibility; modify
            // variables keep kUnknown and skip the visibility check below.
            if (currentLobby != null)
            {
                CSteamID steamLobbyId = currentLobby.GetNative();
                string data = string.Empty;
                LobbyVariable.eVarVis vis = LobbyVariable.eVarVis.kUnknown;
                LobbyVariable.eVarType varType = v.GetVarType();

                if (v.GetVarDataType() == LobbyVariable.eVarDataType.kInt)
                {
                    varType = v.GetVarType();

                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        LobbyVariable.RegisterVarInt varInt = (LobbyVariable.RegisterVarInt)v;
                        vis = varInt.vis;
                        data = varInt.data.ToString();
                    }
                    else if (varType == LobbyVariable.eVarType.kModify)
                    {
                        LobbyVariable.ModifyVarInt varInt = (LobbyVariable.ModifyVarInt)v;
                        data = varInt.data.ToString();
                    }
                }
                else if (v.GetVarDataType() == LobbyVariable.eVarDataType.kBytes)
                {
                    varType = v.GetVarType();

                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        LobbyVariable.RegisterVarBytes varBytes = (LobbyVariable.RegisterVarBytes)v;
                        vis = varBytes.vis;
                        data = Encoding.ASCII.GetString(varBytes.data);
                    }
                    else if (varType == LobbyVariable.eVarType.kModify)
                    {
                        LobbyVariable.ModifyVarBytes varBytes = (LobbyVariable.ModifyVarBytes)v;
                        data = Encoding.ASCII.GetString(varBytes.data);
                    }
                }

                // An empty string, for example from a zero-length byte array, is logged and
                // nothing is written. Int values always produce at least one character.
                if (data.Length > 0)
                {
                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        // Check what type of lobby visibility
                        if (vis == LobbyVariable.eVarVis.kRoomExternal ||
                            vis == LobbyVariable.eVarVis.kRoomInternal ||
                            vis == LobbyVariable.eVarVis.kSearch)
                        {
                            // A false return from Steam is only logged, and callers receive no
                            // result from this method.
                            if (SteamMatchmaking.SetLobbyData(steamLobbyId, v.GetName(), data) == false)
                            {
                                Result.LogOutput(Result.eLogType.kError, "SetLobbyVariable Failed: " + v.GetName(), CoreBase.eModule.kMatchmaking);
                            }
                        }
                        else
                        {
                            Result.LogOutput(Result.eLogType.kError, "SetLobbyVariable Failed: " + v.GetName() + ". Could not set with this type of visibility.", CoreBase.eModule.kMatchmaking);
                        }
                    }
                    else if (varType == LobbyVariable.eVarType.kModify)
                    {
                        if (SteamMatchmaking.SetLobbyData(steamLobbyId, v.GetName(), data) == false)
                        {
                            Result.LogOutput(Result.eLogType.kError, "SetLobbyVariable Failed: " + v.GetName(), CoreBase.eModule.kMatchmaking);
                        }
                    }
                    else
                    {
                        Result.LogOutput(Result.eLogType.kError, "SetLobbyVariable Failed: " + v.GetName() + ". Invalid variable type. Could not set this type of variable!", CoreBase.eModule.kMatchmaking);
                    }
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kError, "SetLobbyVariable Failed: value is zero length for " + v.GetName(), CoreBase.eModule.kMatchmaking);
                }
            }
        }

        /// <summary>Sets a member variable for this player</summary>
        private void SetMemberVariable(LobbyVariable.VarBase v)
        {
            // Mirrors SetLobbyVariable but writes the local user's member data. Registered
            // variables must have kPlayer visibility, while modify variables are written
            // regardless of visibility.
            if (currentLobby != null)
            {
                CSteamID steamLobbyId = currentLobby.GetNative();
                string data = string.Empty;
                LobbyVariable.eVarType varType = v.GetVarType();
                LobbyVariable.eVarVis vis = LobbyVariable.eVarVis.kUnknown;

                if (v.GetVarDataType() == LobbyVariable.eVarDataType.kInt)
                {
                    varType = v.GetVarType();

                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        LobbyVariable.RegisterVarInt varInt = (LobbyVariable.RegisterVarInt)v;
                        vis = varInt.vis;
                        data = varInt.data.ToString();
                    }
                    else if (varType == LobbyVariable.eVarType.kModify)
                    {
                        LobbyVariable.ModifyVarInt varInt = (LobbyVariable.ModifyVarInt)v;
                        data = varInt.data.ToString();
                    }
                }
                else if (v.GetVarDataType() == LobbyVariable.eVarDataType.kBytes)
                {
                    // In the byte branch, any type that is not kRegister is cast to
                    // ModifyVarBytes.
                    varType = v.GetVarType();

                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        LobbyVariable.RegisterVarBytes varBytes = (LobbyVariable.RegisterVarBytes)v;
                        vis = varBytes.vis;
                        data = Encoding.ASCII.GetString(varBytes.data);
                    }
                    else
                    {
                        LobbyVariable.ModifyVarBytes varBytes = (LobbyVariable.ModifyVarBytes)v;
                        data = Encoding.ASCII.GetString(varBytes.data);
                    }
                }

                if (data.Length > 0)
                {
                    if (varType == LobbyVariable.eVarType.kRegister)
                    {
                        if (vis == LobbyVariable.eVarVis.kPlayer)
                        {
                            // The member-data write returns no status, so nothing is checked or
                            // logged after it.
                            SteamMatchmaking.SetLobbyMemberData(steamLobbyId, v.GetName(), data);
                        }
                        else
                        {
                            Result.LogOutput(Result.eLogType.kError, "SetMemberVariable Failed: " + v.GetName() + ". Not a member variable! Could not register this type of variable!", CoreBase.eModule.kMatchmaking);
                        }
                    }
                    else if (varType == LobbyVariable.eVarType.kModify)
                    {
                        SteamMatchmaking.SetLobbyMemberData(steamLobbyId, v.GetName(), data);
                    }
                    else
                    {
                        Result.LogOutput(Result.eLogType.kError, "SetMemberVariable Failed: " + v.GetName() + ". Invalid variable type. Could not set this type of variable!", CoreBase.eModule.kMatchmaking);
                    }
                }
                else
                {
                    Result.LogOutput(Result.eLogType.kError, "SetMemberVariable Failed: value is zero length for " + v.GetName(), CoreBase.eModule.kMatchmaking);
                }
            }
        }

        /// <summary>Refreshes lobby players</summary>
        private void UpdateLobbyPlayers()
        {
            // Rebuilds the whole list from Steam on each call instead of patching the old one,
            // then swaps it into currentLobby.
            if (currentLobby != null)
            {
                List<Player> playerList = new List<Player>();
                CSteamID lobby = currentLobby.GetNative();
                // The local-player flag comes from comparing persona names, while the owner flag
                // compares Steam IDs against the lobby owner.
                string myNickname = SteamFriends.GetPersonaName();
                CSteamID lobbyOwner = SteamMatchmaking.GetLobbyOwner(lobby);

                int numLobbyMembers = SteamMatchmaking.GetNumLobbyMembers(lobby);
                for (int i = 0; i < numLobbyMembers; i++)
                {
                    CSteamID otherSteamClient = SteamMatchmaking.GetLobbyMemberByIndex(lobby, i);
                    string otherNickname = SteamFriends.GetFriendPersonaName(otherSteamClient);

                    // Each Player records the member's ID, their display name, whether they are
                    // the local player and whether they own the lobby.
                    playerList.Add(new Player(otherSteamClient, otherNickname, (myNickname == otherNickname), (lobbyOwner == otherSteamClient)));
                }

                currentLobby.UpdatePlayersList(playerList);
            }
        }

        /// <summary>Finds a player whom has the specified steam ID</summary>
        private Player FindPlayerBySteamID(ulong steamId)
        {
            // Linear search of the cached player list using the raw 64-bit ID. Returns null when
            // there is no current lobby or no matching player.
            if (currentLobby != null)
            {
                List<Player> playerList = currentLobby.GetPlayers();

                for (int i = 0; i < playerList.Count; i++)
                {
                    if (playerList[i].GetNative().m_SteamID == steamId)
                    {
                        return (playerList[i]);
                    }
                }
            }

            return (null);
        }

        #endregion
    }
}
