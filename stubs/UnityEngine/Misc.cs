// Stand-in for Unity's WWW and WWWForm (file:// addresses are read; there is no network here, so any other
// address fails at once with an error) and the namespaces UnityEngine.Assertions, .Serialization, .Networking and
// .SocialPlatforms with the few types that belong to them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly byte[] data = new byte[0];

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            try
            {
                if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                else
                    error = "Cannot connect to destination host";
            }
            catch (Exception e) when (e is IOException || e is UriFormatException || e is UnauthorizedAccessException)
            {
                error = e.Message;
            }
        }

        public string url { get; }
        public string error { get; }
        /// <summary>
        /// isDone is fixed at true, so a coroutine that yields this object goes on at once; in
        /// Unity it stays false until the download ends.
        /// </summary>
        public bool isDone => true;
        public int bytesDownloaded => data.Length;
        public string text => Encoding.UTF8.GetString(data);
        public override bool keepWaiting => !isDone;

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType) =>
            error == null ? new AudioClip { name = Path.GetFileNameWithoutExtension(url) } : null;

        public void Dispose() { }
    }

    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.Networking
{
    public enum ChannelQOSType { Unreliable, UnreliableFragmented, UnreliableSequenced, Reliable, ReliableFragmented, ReliableSequenced, StateUpdate, ReliableStateUpdate, AllCostDelivery }
}

namespace UnityEngine.SocialPlatforms
{
    public enum UserScope { Global, FriendsOnly }
}
