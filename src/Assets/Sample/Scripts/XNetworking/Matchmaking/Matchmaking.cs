/*
 * Base for lobby matchmaking modules: it owns the list of registered lobby variables, a busy flag
 * and a lobby event that subclasses raise, while the platform-specific create, search, join, leave
 * and variable work is abstract. Init must run before RegisterVars or CheckParamIsRegistered,
 * because the variable list exists only between Init and Shutdown.
 */
using System.Collections.Generic;

using Rugs.XNet.Matchmaking.LobbyMessages;
using Rugs.XNet.Matchmaking.LobbyVariable;

namespace Rugs.XNet.Matchmaking {
    public abstract class MatchmakingBase : NetModule {

        public delegate void LobbyEventMessage(eMessageStatus m, MsgBase msg);

        public enum eVisibility {
            kNotApplicable = 0,
            kPublic,
            kPrivate
        }

        /// <summary>
        /// Raised only through NotifyOnEvent; with no subscriber the event is logged as unhandled
        /// and dropped.
        /// </summary>
        public event LobbyEventMessage OnLobbyEvent = null;

        /// <summary>
        /// Set by subclasses; IsBusy turns true into kBusy and false into kOK.
        /// </summary>
        protected bool isBusy = false;

        /// <summary>
        /// Null outside the span from Init to Shutdown; it holds only kRegister variables, each
        /// with a distinct name.
        /// </summary>
        protected List<VarBase> registerVarList = null;

        public override Result.eReturnCode Init() {

            registerVarList = new List<VarBase>();

            return (Result.eReturnCode.kOK);
        }

        /// <summary>
        /// After this, CheckParamIsRegistered reports kNotInit until Init runs again.
        /// </summary>
        public override Result.eReturnCode Shutdown() {

            registerVarList.Clear();
            registerVarList = null;

            return (Result.eReturnCode.kOK);
        }

        public abstract Result.eReturnCode Create(string serverName, int maxMembers, eVisibility visibility, string password = "");
        public abstract Result.eReturnCode CreateFriends(string serverName, int maxFriends, string password);
        public abstract Result.eReturnCode Search(List<VarBase> varList = null);
        public abstract Result.eReturnCode Join(Lobby lobby, string password = "");
        public abstract Result.eReturnCode Leave(Lobby lobby);
        public abstract Result.eReturnCode ModifyVars(List<VarBase> varList, eVarVis visibility);

        public abstract Result.eReturnCode IsSignallingComplete();

        public abstract Lobby GetCurrentLobby();

        public abstract Result.eReturnCode SetLobbyJoinable(bool joinable);

        /// <summary>
        /// Replaces the registered set: the list is cleared first, then each kRegister variable is
        /// added in order while other types are skipped. A name repeated in the input returns kFail
        /// at its second copy, keeping only what came before it; for example, A, B, A leaves A and
        /// B. A null list just clears the registration.
        /// </summary>
        public virtual Result.eReturnCode RegisterVars(List<VarBase> varList = null) {
            registerVarList.Clear();
            for( int i = 0; varList != null && i < varList.Count; i++ ) {
                VarBase eachParam = varList[i];

                if( eachParam.GetVarType() == eVarType.kRegister ) {
                    // Success here means the name is already in the list, which, since the list
                    // was just cleared, means a duplicate within this same call.
                    if( Result.IsSuccessful( CheckParamIsRegistered(eachParam.GetName()) ) ) {
                        Result.LogOutput( Result.eLogType.kWarning, "Parameter not registered (Already exists) : " + eachParam.GetName(), CoreBase.eModule.kMatchmaking );
                        return( Result.eReturnCode.kFail );
                    } else {
                        registerVarList.Add( eachParam );
                    }
                }
            }
            return( Result.eReturnCode.kOK );
        }

        public Result.eReturnCode IsBusy() {
            return( (isBusy) ? Result.eReturnCode.kBusy : Result.eReturnCode.kOK );
        }

        protected void NotifyOnEvent(eMessageStatus s, MsgBase msg) {
            if( OnLobbyEvent != null ) {
                OnLobbyEvent( s, msg );
            } else {
                Result.LogOutput( Result.eLogType.kWarning, this.GetType().ToString() + " Unhandled event! " + s.ToString(), CoreBase.eModule.kMatchmaking );
            }
        }

        /// <summary>
        /// Linear search by name that returns kOK if the name is found, kFail if not, and kNotInit
        /// with an error log if Init has not created the list.
        /// </summary>
        protected Result.eReturnCode CheckParamIsRegistered(string name) {
            if( registerVarList == null ) {
                Result.LogOutput( Result.eLogType.kError, "You must call RegisterParameters before Create/Search functions.", CoreBase.eModule.kMatchmaking );
                return( Result.eReturnCode.kNotInit );    
            }

            for( int i = 0; i < registerVarList.Count; i++ ) {
                if( registerVarList[i].GetName() == name ) {
                    return( Result.eReturnCode.kOK );
                }
            }

            return( Result.eReturnCode.kFail );
        }

        public abstract Player GetPlayerFromTransportRecvData( Transport.Transport.RecvData recvData );

    }
}
