/*
 * Stores and retrieves one fixed-name save file through Steam Remote Storage. SaveBase declares
 * the upload and download events and the abstract API, and Save implements that API with a
 * synchronous stream write and a whole-file read. Before each transfer, Save checks core
 * initialisation, cloud enablement for account and app, and Steam login. It raises the matching
 * event only after a transfer succeeds. Init only logs the quota or a warning, and Shutdown and
 * Update do nothing.
 */
using Steamworks;
using UnityEngine;

namespace Rugs.XNet.Cloud
{ 
    public abstract class SaveBase : NetModule
    {
        #region Events
        public delegate void DataUploaded(Result.eReturnCode code);
        public event DataUploaded OnDataUploaded;

        public delegate void DataDownloaded(Result.eReturnCode code, byte[] data);
        public event DataDownloaded OnDataDownloaded;
        #endregion
        #region API
        public abstract Result.eReturnCode UploadData(byte[] data);
        public abstract Result.eReturnCode DownloadData();
        #endregion

        /// <summary>
        /// Raises the event if anyone subscribed and returns kOK whether or not anyone did.
        /// </summary>
        protected virtual Result.eReturnCode NotifyDataUploaded(Result.eReturnCode code)
        {
            if (OnDataUploaded != null)
                OnDataUploaded(code);

            return Result.eReturnCode.kOK;
        }
        protected virtual Result.eReturnCode NotifyDataDownloaded(Result.eReturnCode code, byte[] data)
        {
            if (OnDataDownloaded != null)
                OnDataDownloaded(code, data);

            return Result.eReturnCode.kOK;
        }

    }

    public class Save : SaveBase
    {
        #region Module

        /// <summary>
        /// Reused across downloads while the file size stays the same, so a later download
        /// overwrites the array earlier subscribers received. Subscribers should copy it if they
        /// need to keep it.
        /// </summary>
        private byte[] downloadData;
        /// <summary>
        /// Every upload writes to, and every download reads from, this one remote file.
        /// </summary>
        private string filename = "savedata.sav"; 

       

        /// <summary>
        /// Returns kNotInit only when Steam is not logged on. Otherwise it returns kOK, even when
        /// cloud saving is disabled, which it only logs.
        /// </summary>
        public override Result.eReturnCode Init()
        {
            if (!SteamUser.BLoggedOn())
                return Result.eReturnCode.kNotInit;

            if(SteamRemoteStorage.IsCloudEnabledForAccount() && SteamRemoteStorage.IsCloudEnabledForApp())
            {
                ulong total;
                ulong available;
                if (SteamRemoteStorage.GetQuota(out total, out available))
                {
                    Result.LogOutput(Result.eLogType.kInfo, "Cloud save quota -- Total: " + total + " Available: " + available, Rugs.XNet.CoreBase.eModule.kCloud_Save);
                }

                else
                {
                    Result.LogOutput(Result.eLogType.kError, "Failed to get quota", Rugs.XNet.CoreBase.eModule.kCloud_Save);
                }
            }

            else
            {
                Result.LogOutput(Result.eLogType.kWarning, "Cloud Save not enabled for this Account or App. ", Rugs.XNet.CoreBase.eModule.kCloud_Save);
            }

            


            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Shutdown()
        {
            return Result.eReturnCode.kOK;
        }

        public override Result.eReturnCode Update()
        {
            return Result.eReturnCode.kOK;
        }
        #endregion
        public override Result.eReturnCode UploadData(byte[] data)
        {
            // A null array returns kBadParam before any state is checked.
            if (data == null)
                return Result.eReturnCode.kBadParam;

            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK)
                return Result.eReturnCode.kNotInit;

            if (!SteamRemoteStorage.IsCloudEnabledForAccount() || !SteamRemoteStorage.IsCloudEnabledForApp())
                return Result.eReturnCode.kNotInit;

            if (!SteamUser.BLoggedOn())
                return Result.eReturnCode.kNotInit;

            // The whole array is written through one stream: open, then one chunk, then close.
            UGCFileWriteStreamHandle_t handle = SteamRemoteStorage.FileWriteStreamOpen(filename);

            if(handle == UGCFileWriteStreamHandle_t.Invalid)
                return Result.eReturnCode.kFail;

            // Size limit on remote files
            if(data.Length >= 104857600)
                return Result.eReturnCode.kBadParam;

            if(!SteamRemoteStorage.FileWriteStreamWriteChunk(handle, data, data.Length))
                return Result.eReturnCode.kFail;

            if (!SteamRemoteStorage.FileWriteStreamClose(handle))
                return Result.eReturnCode.kFail;

            // The upload event fires only after the stream closes successfully.
            NotifyDataUploaded(Result.eReturnCode.kOK);
            return Result.eReturnCode.kOK;
        
        }


        // ---- Downloading

        public override Result.eReturnCode DownloadData()
        {
            // Runs the same readiness checks as upload, in the same order.
            if (Core.GetInstance().IsInitialised() != Result.eReturnCode.kOK)
                return Result.eReturnCode.kNotInit;

            if (!SteamRemoteStorage.IsCloudEnabledForAccount() || !SteamRemoteStorage.IsCloudEnabledForApp())
                return Result.eReturnCode.kNotInit;

            if (!SteamUser.BLoggedOn())
                return Result.eReturnCode.kNotInit;

            // A missing remote file returns kNotInit, while a file of zero or negative size
            // returns kEmpty.
            if (!SteamRemoteStorage.FileExists(filename))
                return Result.eReturnCode.kNotInit;

            int filesize = SteamRemoteStorage.GetFileSize(filename);

            if (filesize <= 0)
                return Result.eReturnCode.kEmpty;

            // A new buffer is allocated only when there is none yet or the file size changed.
            if(downloadData == null || downloadData.Length != filesize)
                downloadData = new byte[filesize];

            int read = SteamRemoteStorage.FileRead(filename, downloadData, filesize);

            // A short read returns kFail and raises no event.
            if(read < filesize)
                return Result.eReturnCode.kFail;

            NotifyDataDownloaded(Result.eReturnCode.kOK, downloadData);

            return Result.eReturnCode.kOK;

        }
    }
}
