using UnityEngine;
using Rugs.XNet;

namespace Rugs.XNet
{
    /// <summary>
    /// This is a base class defining a common interface for core XNet Modules
    /// This defines functions such as Init, Shutdown and Update
    /// </summary>
    public class NetModule
    {
        /// <summary>
        /// Every default returns kOK, so a module overrides only the steps it needs.
        /// </summary>
        public NetModule() { }

        /// <returns>kOK</returns>
        public virtual Result.eReturnCode Init() { return Result.eReturnCode.kOK; }

        /// <returns>kOK</returns>
        public virtual Result.eReturnCode Shutdown() { return Result.eReturnCode.kOK; }

        /// <returns>kOK</returns>
        public virtual Result.eReturnCode Update() { return Result.eReturnCode.kOK; }
    }
}
