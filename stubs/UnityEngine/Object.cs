// Stand-in for UnityEngine.Object: identity, names, destruction (a destroyed object equals null), cloning and finding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId = 1;
        readonly int instanceId;
        internal bool destroyed;
        string objectName;

        public Object() { instanceId = nextId++; }

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObjectRef, null) ? c.gameObjectRef.name : objectName; }
            set { if (this is Component c && !ReferenceEquals(c.gameObjectRef, null)) c.gameObjectRef.name = value; else objectName = value; }
        }

        internal virtual bool IsLive => !destroyed;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && o.IsLive;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || !a.IsLive;
            bool bNull = ReferenceEquals(b, null) || !b.IsLive;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && !IsLive;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => (name ?? "") + " (" + GetType().FullName + ")";

        // ---- destruction ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null) || !obj.IsLive) return;
            if (t > 0f) EngineLoop.DestroyLater(obj, t);
            else EngineLoop.DestroyAtEndOfFrame(obj);
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        // ---- finding ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        // as in Unity, the array is of the type asked for, so the game may cast it to that
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = EngineLoop.FindInScenes(type, false).ToArray();
            var typed = (Object[])Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return typed;
        }

        // ---- cloning ----
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Instantiate((Object)original, parent, instantiateInWorldSpace);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static Object Instantiate(Object original) => CloneObject(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneObject(original, parent, true, position, rotation);

        static Object CloneObject(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                // A non-GameObject original is copied shallowly here, so its arrays, lists and
                // other reference fields stay shared with the original; Unity copies such an
                // object through its serializer, which gives the copy its own serialized arrays
                // and lists.
                Object copy = (Object)original.MemberwiseCloneObject();
                copy.objectName = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Cloner.CloneHierarchy(sourceGo, map);
            clone.name = sourceGo.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null) t.SetParent(parent, worldSpace);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            Cloner.Activate(clone);
            return original is GameObject ? clone : map[original];
        }

        internal object MemberwiseCloneObject()
        {
            var o = (Object)MemberwiseClone();
            typeof(Object).GetField("instanceId", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(o, nextId++);
            return o;
        }
    }

    // Copies a GameObject hierarchy as Unity does: serialized fields copied, references inside the copy remapped.
    static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component src, Component dst)>();
            GameObject root = CopyObjects(source, null, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            return root;
        }

        static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = GameObject.CreateDormant(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.activeSelfValue = source.activeSelf;
            if (source.transform is RectTransform) go.AddComponentDormant(typeof(RectTransform));
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.CopyLocalFrom(source.transform);
            if (parent != null) go.transform.SetParentRaw(parent);
            foreach (var c in source.AllComponents)
            {
                if (c is Transform) continue;
                var copy = go.AddComponentDormant(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.transform.ChildList.ToArray())
                CopyObjects(child.gameObject, go.transform, map, pairs);
            return go;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(IsSerialized(f) || IsEngineState(t))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        // a script's field that Unity's serializer keeps: public or [SerializeField], and neither readonly nor [NonSerialized]
        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null);

        // engine components (renderers, colliders…) keep all their state on copy
        static bool IsEngineState(Type t) => t.Assembly == typeof(Object).Assembly;

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) nl.Add(CopyValue(item, map));
                    return nl;
            }
            Type vt = value.GetType();
            if (vt.IsClass && vt.IsSerializable && !typeof(Delegate).IsAssignableFrom(vt) && vt.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = Activator.CreateInstance(vt);
                // Every writable field of such an object is copied here, private ones without
                // SerializeField included, whereas Unity's Instantiate carries over only the
                // fields its serializer keeps.
                foreach (var f in vt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(value), map));
                return copy;
            }
            return value;
        }

        // What Unity's serializer gives a new script: serialized strings "", arrays and lists empty, and
        // [Serializable] class fields made, to the depth Unity goes.
        internal static void InitSerializedFields(object o, int depth = 0)
        {
            if (depth > 7) return;
            for (Type t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    if (f.GetValue(o) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(ft));
                    else if (IsSerializableClass(ft))
                    {
                        var value = Activator.CreateInstance(ft, true);
                        f.SetValue(o, value);
                        InitSerializedFields(value, depth + 1);
                    }
                }
            }
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        internal static void Activate(GameObject root)
        {
            root.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            root.transform.ForEachInHierarchy(t => { t.gameObject.sceneHandle = root.sceneHandle; t.gameObject.dormant = false; });
            root.RefreshActivation();
        }
    }
}
