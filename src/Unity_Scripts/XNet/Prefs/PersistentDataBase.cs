/*
 * Subclasses implement Save and Load and report outcomes through NotifySaveEvent, which passes the
 * save type, return code and optional data on to OnSaveEvent subscribers.
 */
using UnityEngine;


using Rugs.XNet;
namespace Rugs.XPlatform.PersistentData
{
    public abstract class PersistentDataBase
    {

        public enum SaveType
        {
            kSave,
            kLoad,
            kErrorNotEnoughSpace,
            kCorruptFile
        }

        public delegate void SaveEvent(SaveType se, Result.eReturnCode code, byte[] data);
        public event SaveEvent OnSaveEvent;
        protected virtual Result.eReturnCode NotifySaveEvent(SaveType se, Result.eReturnCode code, byte[] data = null)
        {
            if (OnSaveEvent != null)
            {
                OnSaveEvent(se, code, data);
            }

            // Returns kOK whether or not anyone subscribed, and does not echo back the code it was
            // given.
            return Result.eReturnCode.kOK;
        }

        public abstract Result.eReturnCode Save(byte[] data);
        public abstract Result.eReturnCode Load();
    }
}
