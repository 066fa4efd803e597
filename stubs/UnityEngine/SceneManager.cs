// Stand-in for UnityEngine.SceneManagement and AsyncOperation: scenes are names; loading one destroys what is not
// kept with DontDestroyOnLoad, makes it active and raises sceneLoaded; additive loads keep the rest.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress reads 0 while a load waits with activation allowed and a fixed 0.9 while
        /// activation is held back, jumping to 1 when done, unlike Unity, which reports how far the
        /// load has actually got.
        /// </summary>
        public float progress => done ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        internal int Handle => handle;
        public string name => SceneManager.Data(handle)?.name;
        public int buildIndex => SceneManager.Data(handle)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Data(handle)?.loaded ?? false;
        public bool IsValid() => SceneManager.Data(handle) != null;

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object other) => other is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal class SceneData
        {
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        static readonly Dictionary<int, SceneData> scenes = new Dictionary<int, SceneData>();
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static int activeHandle;
        static int nextHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager()
        {
            scenes[DontDestroyOnLoadHandle] = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            activeHandle = NewScene("SampleScene");
        }

        internal static SceneData Data(int handle) => scenes.TryGetValue(handle, out var d) ? d : null;

        internal static int ActiveHandle => activeHandle;
        internal static int ActiveHandleFor(GameObject go) => go.sceneHandle == DontDestroyOnLoadHandle ? DontDestroyOnLoadHandle : (Data(go.sceneHandle)?.loaded ?? false) ? go.sceneHandle : activeHandle;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static Scene GetSceneByName(string name) =>
            new Scene(scenes.Where(s => s.Value.loaded && s.Key != DontDestroyOnLoadHandle && (s.Value.name == name || name.EndsWith("/" + s.Value.name))).Select(s => s.Key).FirstOrDefault());

        // ---- loading ----
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((sceneName, mode, null));
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (!scene.isLoaded) return null;
            // The objects are destroyed and the operation is completed before this method returns,
            // so isDone is already true for the caller, unlike Unity, which finishes an unload
            // over later frames.
            Unload(scene.Handle);
            op.Complete();
            return op;
        }

        // there are no build settings: a scene loaded by index is named after it
        static string NameOf(int buildIndex) => "Scene" + buildIndex;

        static int NewScene(string name)
        {
            string shortName = name.Contains("/") ? name.Substring(name.LastIndexOf('/') + 1) : name;
            int handle = nextHandle++;
            scenes[handle] = new SceneData { name = shortName, buildIndex = shortName.StartsWith("Scene") && int.TryParse(shortName.Substring(5), out int i) ? i : -1, loaded = true };
            return handle;
        }

        static void Unload(int handle)
        {
            foreach (var go in EngineLoop.LiveGameObjects().Where(g => g.transform.parentRef == null && g.sceneHandle == handle).ToList())
                go.DestroyNow();
            scenes[handle].loaded = false;
        }

        /// <summary>Makes a scene of this name the only one and active, as the player does with the first scene.</summary>
        internal static void Open(string name)
        {
            foreach (var h in scenes.Keys.Where(k => k != DontDestroyOnLoadHandle).ToList()) scenes.Remove(h);
            activeHandle = NewScene(name);
        }

        internal static void ProcessPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode, op) = pending[0];
                if (op != null && !op.allowSceneActivation) return;
                pending.RemoveAt(0);
                if (mode == LoadSceneMode.Single)
                    foreach (var h in scenes.Where(s => s.Value.loaded && s.Key != DontDestroyOnLoadHandle).Select(s => s.Key).ToList()) Unload(h);
                int handle = NewScene(name);
                var scene = new Scene(handle);
                if (mode == LoadSceneMode.Single)
                {
                    activeHandle = handle;
                    Time.LevelLoaded();
                }
                sceneLoaded?.Invoke(scene, mode);
                op?.Complete();
            }
        }
    }
}
