// Stand-in for UnityEngine.GameObject: components, active state, tag, layer, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool dormant;          // an asset (prefab) or a copy still being built: no messages
        internal int sceneHandle;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            AddTransform();
            EngineLoop.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        GameObject(string name, bool dormant)
        {
            this.name = name;
            this.dormant = dormant;
            AddTransform();
            EngineLoop.Register(this);
        }

        internal static GameObject CreateDormant(string name) => new GameObject(name, true);

        void AddTransform()
        {
            var t = new Transform();
            t.gameObjectRef = this;
            components.Add(t);
        }

        internal IReadOnlyList<Component> AllComponents => components;

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool isStatic { get; set; }
        /// <summary>
        /// Any int is stored here, while Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => tagValue;
            // Any string is kept and null becomes "Untagged"; Unity throws when the tag is not
            // defined in the project's tag list.
            set => tagValue = value ?? "Untagged";
        }

        /// <summary>
        /// This is a plain string compare, while Unity also logs an error when the tag is not
        /// defined.
        /// </summary>
        public bool CompareTag(string tag) => tagValue == tag;

        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy
        {
            get
            {
                if (!IsLive || dormant) return false;
                for (Transform t = transform; t != null; t = t.parentRef)
                    if (!t.gameObjectRef.activeSelfValue) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (!IsLive || activeSelfValue == value) return;
            activeSelfValue = value;
            RefreshActivation();
        }

        // Sends Awake/OnEnable/OnDisable to the hierarchy after its active state may have changed.
        internal void RefreshActivation()
        {
            foreach (var t in transform.HierarchyList())
            {
                var go = t.gameObjectRef;
                bool active = go.activeInHierarchy;
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && b.IsLive) b.RefreshState(active);
                    else if (!active && c is Component) { }
            }
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = AddComponentDormant(componentType);
            if (c is Behaviour b && !dormant) b.RefreshState(activeInHierarchy);
            return c;
        }

        internal Component AddComponentDormant(Type type)
        {
            // Asking for a Transform hands back the existing one here; Unity refuses to add a
            // second Transform, logs an error and returns null.
            if (type == typeof(Transform)) return transform;
            if (type == typeof(RectTransform)) return transform as RectTransform ?? SwapToRectTransform();
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && typeof(Component).IsAssignableFrom(rt) && !rt.IsAbstract && GetComponent(rt) == null) AddComponentDormant(rt);
            var c = (Component)Activator.CreateInstance(type, true);
            Cloner.InitSerializedFields(c);
            c.gameObjectRef = this;
            components.Add(c);
            EngineLoop.Register(c);
            return c;
        }

        // UI components turn the plain Transform into a RectTransform, keeping its place in the hierarchy.
        RectTransform SwapToRectTransform()
        {
            var old = transform;
            var rt = new RectTransform { gameObjectRef = this };
            rt.CopyLocalFrom(old);
            var parent = old.parentRef;
            int index = old.GetSiblingIndex();
            old.SetParentRaw(null);
            if (parent != null) { rt.SetParentRaw(parent); rt.SetSiblingIndex(index); }
            foreach (var child in old.ChildList.ToArray()) child.SetParentRaw(rt);
            components[0] = rt;
            return rt;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (c.IsLive && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => components.Where(c => c.IsLive && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            foreach (var t in transform.HierarchyList())
                if (includeInactive || t.gameObjectRef.activeInHierarchy || (t.gameObjectRef.dormant && t.gameObjectRef.activeSelf))
                    list.AddRange(t.gameObjectRef.GetComponents(type));
            return list.ToArray();
        }

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => GetComponentsInParent(type, false).FirstOrDefault();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            for (Transform t = transform; t != null; t = t.parentRef)
                if (includeInactive || t.gameObjectRef.activeInHierarchy || t.gameObjectRef.dormant)
                    list.AddRange(t.gameObjectRef.GetComponents(type));
            return list.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = Messages.SendToObject(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                string first = path.Split('/')[0];
                foreach (var root in EngineLoop.LiveGameObjects().Where(g => g.transform.parentRef == null && g.name == first && g.activeInHierarchy))
                {
                    if (path == first) return root;
                    var found = root.transform.Find(path.Substring(first.Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.LiveGameObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// A tag that no object carries gives an empty array here, while Unity throws for a tag
        /// that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => EngineLoop.LiveGameObjects().Where(g => g.tagValue == tag && g.activeInHierarchy).ToArray();

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.ChildList.ToArray()) child.gameObjectRef.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (var c in components.ToArray())
                if (c is Behaviour b) b.DestroyBehaviour(wasActive);
            foreach (var c in components.ToArray()) c.MarkDestroyed();
            transform.SetParentRaw(null);
            destroyed = true;
            EngineLoop.Unregister(this);
        }
    }
}
