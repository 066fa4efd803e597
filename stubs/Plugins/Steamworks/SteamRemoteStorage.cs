// Stand-in for Steamworks.NET's SteamRemoteStorage: the local user's cloud files held in memory (cloud enabled,
// 100 MiB quota). A write stream gathers its chunks and becomes the file when it is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public static class SteamRemoteStorage
    {
        const ulong Quota = 104857600;

        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        static readonly Dictionary<ulong, KeyValuePair<string, MemoryStream>> streams = new Dictionary<ulong, KeyValuePair<string, MemoryStream>>();
        static ulong lastStream;

        public static bool IsCloudEnabledForAccount() => true;
        public static bool IsCloudEnabledForApp() => true;

        public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
        {
            ulong used = (ulong)files.Values.Sum(f => (long)f.Length);
            pnTotalBytes = Quota;
            puAvailableBytes = used >= Quota ? 0 : Quota - used;
            return true;
        }

        public static UGCFileWriteStreamHandle_t FileWriteStreamOpen(string pchFile)
        {
            if (string.IsNullOrEmpty(pchFile)) return UGCFileWriteStreamHandle_t.Invalid;
            streams[++lastStream] = new KeyValuePair<string, MemoryStream>(pchFile, new MemoryStream());
            return new UGCFileWriteStreamHandle_t(lastStream);
        }

        /// <summary>False for an unknown stream, a bad length, or a file that would pass the quota.</summary>
        public static bool FileWriteStreamWriteChunk(UGCFileWriteStreamHandle_t writeHandle, byte[] pvData, int cubData)
        {
            if (!streams.TryGetValue(writeHandle.m_UGCFileWriteStreamHandle, out var stream)) return false;
            if (pvData == null || cubData < 0 || cubData > pvData.Length) return false;
            if ((ulong)stream.Value.Length + (ulong)cubData > Quota) return false;
            stream.Value.Write(pvData, 0, cubData);
            return true;
        }

        public static bool FileWriteStreamClose(UGCFileWriteStreamHandle_t writeHandle)
        {
            ulong handle = writeHandle.m_UGCFileWriteStreamHandle;
            if (!streams.TryGetValue(handle, out var stream)) return false;
            streams.Remove(handle);
            files[stream.Key] = stream.Value.ToArray();
            return true;
        }

        public static bool FileExists(string pchFile) => pchFile != null && files.ContainsKey(pchFile);

        public static int GetFileSize(string pchFile) => pchFile != null && files.TryGetValue(pchFile, out byte[] data) ? data.Length : 0;

        /// <summary>Copies up to cubDataToRead bytes of the file; answers how many.</summary>
        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (pchFile == null || pvData == null || !files.TryGetValue(pchFile, out byte[] data)) return 0;
            int length = Math.Max(0, Math.Min(Math.Min(cubDataToRead, pvData.Length), data.Length));
            Array.Copy(data, pvData, length);
            return length;
        }
    }
}
