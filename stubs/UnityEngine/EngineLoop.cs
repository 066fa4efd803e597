// The engine stand-in's frame loop: what the Unity player runs each frame (Start, FixedUpdate, Update, coroutines,
// LateUpdate, end of frame, destruction, scene loads). Not part of Unity's API: the start and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame lasts exactly this long whatever the wall clock does, so runs are repeatable
        /// frame for frame; Unity measures each frame's real duration.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        static readonly List<Object> live = new List<Object>();
        static readonly HashSet<Object> liveSet = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<(Object obj, float at)> delayedDestroys = new List<(Object, float)>();

        internal static void Register(Object o) { if (liveSet.Add(o)) live.Add(o); }
        internal static void Unregister(Object o) { if (liveSet.Remove(o)) live.Remove(o); }

        internal static IEnumerable<GameObject> LiveGameObjects() => live.OfType<GameObject>().Where(g => g.IsLive && !g.dormant).ToList();

        internal static IEnumerable<Object> FindInScenes(Type type, bool includeInactive)
        {
            foreach (var o in live.ToArray())
            {
                if (!o.IsLive || !type.IsInstanceOfType(o)) continue;
                GameObject go = o as GameObject ?? (o as Component)?.gameObjectRef;
                if (go == null) { yield return o; continue; }
                if (go.dormant) continue;
                if (includeInactive || go.activeInHierarchy) yield return o;
            }
        }

        static IEnumerable<MonoBehaviour> RunnableBehaviours() =>
            live.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled && !b.gameObjectRef.dormant).ToList();

        /// <summary>Makes the named scene the only loaded one and active, as the player does with its first scene.</summary>
        public static void OpenScene(string name) => SceneManagement.SceneManager.Open(name);

        /// <summary>Runs frames until <paramref name="frames"/> have passed or Application.Quit was called.</summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !Application.quitRequested; i++) Frame();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame(Time.frameCount);

            CallStarts();

            while (Time.fixedTimeValue + Time.fixedDeltaTime <= Time.time + 1e-6f)
            {
                Time.BeginFixedStep();
                foreach (var b in RunnableBehaviours()) if (b.started) Messages.Call(b, "FixedUpdate");
                foreach (var rb in live.OfType<Rigidbody>().ToList()) if (rb.IsLive && rb.gameObjectRef.activeInHierarchy) rb.Integrate(Time.fixedDeltaTime);
                ResumeCoroutines(c => c.Waiting is WaitForFixedUpdate);
                Time.EndFixedStep();
            }

            foreach (var b in RunnableBehaviours()) if (b.started) Messages.Call(b, "Update");
            ResumeCoroutines(c => !(c.Waiting is WaitForFixedUpdate) && !(c.Waiting is WaitForEndOfFrame));
            CallStarts();
            foreach (var b in RunnableBehaviours()) if (b.started) Messages.Call(b, "LateUpdate");
            foreach (var a in live.OfType<AudioSource>().ToList()) if (a.isActiveAndEnabled) a.Advance(Time.unscaledDeltaTime);
            // Animators advance after LateUpdate here, while Unity evaluates animation between
            // Update and LateUpdate, so in this stub LateUpdate sees the pose advanced at the end
            // of the previous frame.
            foreach (var a in live.OfType<Animator>().ToList()) if (a.isActiveAndEnabled) a.Advance(Time.deltaTime);

            ResumeCoroutines(c => c.Waiting is WaitForEndOfFrame);

            ProcessDestroys();
            SceneManagement.SceneManager.ProcessPendingLoads();
            ProcessDestroys();
        }

        static void CallStarts()
        {
            foreach (var b in RunnableBehaviours())
            {
                if (b.started || !b.isActiveAndEnabled) continue;
                b.started = true;
                Messages.Call(b, "Start");
            }
        }

        // ---- destruction ----
        internal static void DestroyAtEndOfFrame(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }
        internal static void DestroyLater(Object o, float delay) => delayedDestroys.Add((o, Time.time + delay));

        static void ProcessDestroys()
        {
            for (int i = delayedDestroys.Count - 1; i >= 0; i--)
                if (delayedDestroys[i].at <= Time.time) { DestroyAtEndOfFrame(delayedDestroys[i].obj); delayedDestroys.RemoveAt(i); }
            while (destroyQueue.Count > 0)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) if (o.IsLive) o.DestroyNow();
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine(owner, routine, methodName);
            coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in coroutines.ToArray())
                if (ReferenceEquals(c.Owner, owner) && match(c)) c.Finish();
            coroutines.RemoveAll(c => c.Done);
        }

        static void ResumeCoroutines(Func<Coroutine, bool> phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.Done) continue;
                if (!c.Owner.IsLive || !c.Owner.gameObjectRef.activeInHierarchy) { c.Finish(); continue; }
                if (phase(c) && c.Ready()) c.Step();
            }
            coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>Ends the run as Application.Quit does: OnApplicationQuit to every script.</summary>
        internal static void SendApplicationQuit()
        {
            foreach (var b in live.OfType<MonoBehaviour>().Where(b => b.IsLive && !b.gameObjectRef.dormant).ToList())
                Messages.Call(b, "OnApplicationQuit");
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // realtimeSinceStartup advances by one FrameTime per frame in this stub, so a
                // realtime wait here ends after a set number of frames rather than after
                // wall-clock seconds as in Unity.
                if (until < 0f) until = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < until - 1e-6f;
                if (!wait) until = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // A running coroutine: a stack of enumerators (nested IEnumerators run inside their caller) and what it waits on.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly IEnumerator Routine;
        internal readonly string MethodName;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object Waiting;
        float waitUntil;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Owner = owner; Routine = routine; MethodName = methodName;
            stack.Push(routine);
        }

        internal void Finish() { Done = true; stack.Clear(); }

        internal bool Ready()
        {
            switch (Waiting)
            {
                case null: return true;
                case WaitForSeconds _: return Time.time >= waitUntil - 1e-5f;
                case Coroutine c: return c.Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            while (!Done && stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (Done) return;   // the routine stopped itself (its object was deactivated or destroyed)
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Finish(); return; }
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction cyi)
                {
                    if (!cyi.keepWaiting) continue;
                    stack.Push(new CustomWait(cyi));
                    Waiting = null;
                    return;
                }
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                Waiting = y;
                if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
                return;
            }
        }

        // Waits on a custom instruction: checked once a frame, then the caller goes on.
        sealed class CustomWait : IEnumerator
        {
            readonly CustomYieldInstruction inner;
            public CustomWait(CustomYieldInstruction inner) { this.inner = inner; }
            public object Current => null;
            public bool MoveNext() => inner.keepWaiting;
            public void Reset() { }
        }
    }
}
