// Stand-in for Steamworks.NET's SteamAPI, SteamClient, SteamUtils, SteamUser, SteamFriends, Packsize, DllCheck and
// its callback machinery. The licence check always refuses: RestartAppIfNecessary answers true and Init answers
// false, and nothing changes that. The rest is an in-memory Steam for one signed-in local user, whose callbacks and
// call results are queued and handed out by RunCallbacks; a test's own call may switch to a second user of the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>The licence check: the game is never started through Steam, so Steam always asks to restart it.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => true;

        /// <summary>The licence check: Steam never grants this copy a licence.</summary>
        public static bool Init() => false;

        /// <summary>Hands each queued callback to its registered handlers and each call result to the CallResult set for it.</summary>
        public static void RunCallbacks() => Dispatch.Run();

        /// <summary>Ends the session: handlers and pending answers are dropped, the user leaves its lobbies and P2P sessions.</summary>
        public static void Shutdown()
        {
            SteamMatchmaking.LeaveAll();
            SteamNetworking.CloseAll();
            SteamClient.hook = null;
            Dispatch.Reset();
        }
    }

    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t hook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) { hook = pFunction; }
    }

    /// <summary>The struct-layout check of the native library: the stand-in has no native library, so it passes.</summary>
    public static class Packsize
    {
        public static bool Test() => true;
    }

    /// <summary>The checksum check of the native library: the stand-in has no native library, so it passes.</summary>
    public static class DllCheck
    {
        public static bool Test() => true;
    }

    public static class SteamUtils
    {
        internal const uint AppId = 480;

        public static AppId_t GetAppID() => new AppId_t(AppId);
    }

    public static class SteamUser
    {
        internal static CSteamID Me = new CSteamID(76561197960265729UL);
        internal static readonly HashSet<CSteamID> Users = new HashSet<CSteamID> { Me };

        /// <summary>For a test's own call only: the calls that follow are made as the user of that account number (1 is the first).</summary>
        public static void SwitchUser(uint account)
        {
            Me = new CSteamID(76561197960265728UL + account);
            Users.Add(Me);
        }

        /// <summary>The one local user is signed in (which grants no licence: SteamAPI.Init still refuses).</summary>
        public static bool BLoggedOn() => true;
    }

    public static class SteamFriends
    {
        /// <summary>The local user's name: the name of the user running the program.</summary>
        public static string GetPersonaName()
        {
            string name = Environment.UserName;
            return string.IsNullOrWhiteSpace(name) ? "Player" : name;
        }

        /// <summary>Only the local user is known; anyone else is "[unknown]".</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend) =>
            steamIDFriend == SteamUser.Me ? GetPersonaName() : "[unknown]";

        /// <summary>There is no overlay and there are no friends to invite: nothing happens.</summary>
        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { }
    }

    /// <summary>A handler for every callback of type T that RunCallbacks hands out.</summary>
    public sealed class Callback<T> : Dispatch.IReceiver where T : struct
    {
        public delegate void Handler(T param);

        Handler handler;

        Callback(Handler func) { handler = func; }

        public static Callback<T> Create(Handler func)
        {
            var callback = new Callback<T>(func);
            Dispatch.Listen(typeof(T), callback);
            return callback;
        }

        void Dispatch.IReceiver.Receive(ulong call, object data) => handler?.Invoke((T)data);
    }

    /// <summary>A handler for the answers of the calls it is set to; each answer comes at a RunCallbacks after Set.</summary>
    public sealed class CallResult<T> : Dispatch.IReceiver where T : struct
    {
        public delegate void Handler(T param, bool bIOFailure);

        Handler handler;

        CallResult(Handler func) { handler = func; }

        public static CallResult<T> Create(Handler func = null) => new CallResult<T>(func);

        /// <summary>Waits for the answer of hAPICall (every call set stays awaited, not just the last).</summary>
        public void Set(SteamAPICall_t hAPICall, Handler func = null)
        {
            if (func != null) handler = func;
            if (hAPICall.m_SteamAPICall != SteamAPICall_t.Invalid.m_SteamAPICall) Dispatch.Await(hAPICall.m_SteamAPICall, this);
        }

        // An answer of another type than T is an I/O failure, as the real client reports a mismatched call.
        void Dispatch.IReceiver.Receive(ulong call, object data)
        {
            if (data is T answer) handler?.Invoke(answer, false);
            else handler?.Invoke(default(T), true);
        }
    }

    /// <summary>The queue behind RunCallbacks: broadcast callbacks and the answers of asynchronous calls, in order, each user's own.</summary>
    internal static class Dispatch
    {
        internal interface IReceiver { void Receive(ulong call, object data); }

        struct Item { public ulong call; public object data; public Action before; }

        sealed class Queues
        {
            public readonly List<Item> queue = new List<Item>();
            public readonly Dictionary<ulong, Item> unclaimed = new Dictionary<ulong, Item>();
            public readonly Dictionary<ulong, IReceiver> waiting = new Dictionary<ulong, IReceiver>();
            public readonly Dictionary<Type, List<IReceiver>> listeners = new Dictionary<Type, List<IReceiver>>();
        }

        static readonly Dictionary<CSteamID, Queues> users = new Dictionary<CSteamID, Queues>();
        static ulong lastCall;

        static Queues Of(CSteamID user) => users.TryGetValue(user, out var q) ? q : users[user] = new Queues();
        static List<Item> queue => Of(SteamUser.Me).queue;
        static Dictionary<ulong, Item> unclaimed => Of(SteamUser.Me).unclaimed;
        static Dictionary<ulong, IReceiver> waiting => Of(SteamUser.Me).waiting;
        static Dictionary<Type, List<IReceiver>> listeners => Of(SteamUser.Me).listeners;

        internal static void Post<T>(T data) where T : struct => queue.Add(new Item { data = data });

        /// <summary>A callback for another user of this process.</summary>
        internal static void PostTo<T>(CSteamID user, T data) where T : struct => Of(user).queue.Add(new Item { data = data });

        /// <summary>Queues the answer of a new call; before runs as the answer is handed out.</summary>
        internal static SteamAPICall_t Answer<T>(T data, Action before = null) where T : struct
        {
            ulong call = ++lastCall;
            queue.Add(new Item { call = call, data = data, before = before });
            return new SteamAPICall_t(call);
        }

        internal static void Listen(Type type, IReceiver receiver)
        {
            if (!listeners.TryGetValue(type, out var list)) listeners[type] = list = new List<IReceiver>();
            list.Add(receiver);
        }

        internal static void Await(ulong call, IReceiver receiver) => waiting[call] = receiver;

        internal static void Run()
        {
            // answers that came before their CallResult was set
            foreach (ulong call in unclaimed.Keys.Where(waiting.ContainsKey).ToList())
            {
                Item item = unclaimed[call];
                unclaimed.Remove(call);
                Deliver(item);
            }

            // what is posted while handing out waits for the next RunCallbacks
            Item[] items = queue.ToArray();
            queue.Clear();
            foreach (Item item in items)
            {
                if (item.call != 0)
                {
                    if (waiting.ContainsKey(item.call)) Deliver(item);
                    else unclaimed[item.call] = item;
                }
                else if (listeners.TryGetValue(item.data.GetType(), out var list))
                {
                    foreach (IReceiver receiver in list.ToArray()) Hand(receiver, 0, item.data);
                }
            }
        }

        static void Deliver(Item item)
        {
            IReceiver receiver = waiting[item.call];
            waiting.Remove(item.call);
            item.before?.Invoke();
            Hand(receiver, item.call, item.data);
        }

        // a handler's exception is logged and the other callbacks still run
        static void Hand(IReceiver receiver, ulong call, object data)
        {
            try { receiver.Receive(call, data); }
            catch (Exception e) { UnityEngine.Debug.LogException(e); }
        }

        internal static void Reset() => users.Remove(SteamUser.Me);
    }
}
