// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: messages found by reflection, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        internal override bool IsLive => !destroyed && !ReferenceEquals(gameObjectRef, null) && !gameObjectRef.destroyed;

        /// <summary>
        /// This stub throws only when the component never had a game object; once one was set, it
        /// is returned even after the component or its object was destroyed, whereas Unity throws
        /// on access through a destroyed component.
        /// </summary>
        public GameObject gameObject => IsLive || !ReferenceEquals(gameObjectRef, null) ? gameObjectRef : throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
        public Transform transform => gameObject.transform;

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal void MarkDestroyed()
        {
            destroyed = true;
            EngineLoop.Unregister(this);
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole game object; Unity refuses to destroy
            // a Transform component and logs an error instead.
            if (this is Transform) { gameObjectRef.DestroyNow(); return; }
            if (this is Behaviour b) b.DestroyBehaviour(gameObjectRef.activeInHierarchy);
            gameObjectRef.RemoveComponent(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken, onEnableCalled, started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (IsLive && !gameObjectRef.dormant) RefreshState(gameObjectRef.activeInHierarchy);
            }
        }

        public bool isActiveAndEnabled => IsLive && enabledValue && gameObjectRef.activeInHierarchy;

        // Awake once the object is first active, then OnEnable/OnDisable as its enabled-and-active state changes.
        internal void RefreshState(bool goActive)
        {
            if (goActive && !awoken)
            {
                awoken = true;
                Messages.Call(this, "Awake");
                if (!IsLive) return;
            }
            bool shouldBeEnabled = goActive && enabledValue && awoken;
            if (shouldBeEnabled && !onEnableCalled)
            {
                onEnableCalled = true;
                Messages.Call(this, "OnEnable");
            }
            else if (!shouldBeEnabled && onEnableCalled)
            {
                onEnableCalled = false;
                if (!goActive && this is MonoBehaviour mb) mb.StopAllCoroutines();
                Messages.Call(this, "OnDisable");
            }
        }

        internal void DestroyBehaviour(bool wasActive)
        {
            if (onEnableCalled)
            {
                onEnableCalled = false;
                Messages.Call(this, "OnDisable");
            }
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
            if (awoken) Messages.Call(this, "OnDestroy");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsLive || !gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopCoroutines(this, c => c.Routine == routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) EngineLoop.StopCoroutines(this, c => c == routine); }
        public void StopAllCoroutines() => EngineLoop.StopCoroutines(this, c => true);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    // The engine's messages: methods looked up by name, public or not, on the script and its base classes.
    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                     .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            cache[(type, name)] = m;
            return m;
        }

        
        // Calls a message; an exception is logged and the frame goes on, as in Unity.
        internal static bool Call(object target, string name, object arg = null)
        {
            var m = Find(target.GetType(), name);
            if (m == null) return false;
            Invoke(target, m, arg);
            return true;
        }

        internal static void Invoke(object target, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
                object result = m.Invoke(m.IsStatic ? null : target, args);
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.IsLive)
                    EngineLoop.StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal static bool SendToObject(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (var c in go.AllComponents.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !mb.IsLive) continue;
                var m = Find(c.GetType(), name);
                if (m == null) continue;
                if (m.GetParameters().Length == 1 && arg != null && !m.GetParameters()[0].ParameterType.IsInstanceOfType(arg)) continue;
                received = true;
                Invoke(c, m, arg);
            }
            return received;
        }
    }
}
