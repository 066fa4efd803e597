/*
 * Defines the shared return codes and log severities used by the networking code. IsSuccessful and
 * IsFailure classify a return code, and only kOK counts as success. LogOutput writes text to the
 * Unity console at the matching severity, prefixed with "NET" and, unless the module is kAll, with
 * the module name in upper case.
 */
using System;
using UnityEngine;

namespace Rugs.XNet {
    public static class Result {

        /// <summary>
        /// kOK is explicitly 0 and the rest follow in declaration order, so kFail is 1, kBadParam
        /// 2, and so on up to kEmpty at 7.
        /// </summary>
        public enum eReturnCode {
            kOK = 0,
            kFail,
            kBadParam,
            kUnknown,

            kNotInit,
            kAlreadyInit,

            kBusy,
            kEmpty
        }

        public enum eLogType {
            kInfo = 0,
            kWarning,
            kError
        }

        public static bool IsSuccessful( eReturnCode rc ) {
            return (rc == eReturnCode.kOK);
        }

        /// <summary>
        /// Any value other than kOK is a failure, including kBusy and kEmpty.
        /// </summary>
        public static bool IsFailure( eReturnCode rc ) {
            return (rc != eReturnCode.kOK);
        }

        public static void LogOutput( eLogType lt, string text, CoreBase.eModule module = CoreBase.eModule.kAll ) {
            // With the default kAll the module tag is left out, giving "NET ERROR: text"; any
            // other module gives "NET ERROR: <MODULE> : text".
            if( module == CoreBase.eModule.kAll ) {
                if( lt == eLogType.kError ) {
                    Debug.LogError( "NET ERROR: " + text );
                } else if( lt == eLogType.kInfo ) {
                    Debug.Log( "NET INFO: " + text );
                } else if( lt == eLogType.kWarning ) {
                    Debug.LogWarning( "NET WARNING: " + text );
                } else {
                    Debug.LogWarning( "NET UNKNOWN: " + text );
                }
            } else {
                if( lt == eLogType.kError ) {
                    Debug.LogError( "NET ERROR: " + module.ToString().ToUpper() + " : " + text );
                } else if( lt == eLogType.kInfo ) {
                    Debug.Log( "NET INFO: " + module.ToString().ToUpper() + " : " + text );
                } else if( lt == eLogType.kWarning ) {
                    Debug.LogWarning( "NET WARNING: " + module.ToString().ToUpper() + " : " + text );
                } else {
                    Debug.LogWarning( "NET UNKNOWN: " + module.ToString().ToUpper() + " : " + text );
                }
            }
        }
    }
}
