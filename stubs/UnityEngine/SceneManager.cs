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
        public float progress => done ? 1f : allowSceneActivation ? 0f : 0.9f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            done = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene : IEquatable<Scene>
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        internal int Handle => handle;
        public string name => SceneManager.Data(handle)?.name;
        public string path => SceneManager.Data(handle) is SceneManager.SceneData d ? "Assets/_scenes/" + d.name + ".unity" : null;
        public int buildIndex => SceneManager.Data(handle)?.buildIndex ?? -1;
        public bool isLoaded => SceneManager.Data(handle)?.loaded ?? false;
        public bool IsValid() => SceneManager.Data(handle) != null;
        public int rootCount => GetRootGameObjects().Length;

        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return EngineLoop.LiveGameObjects().Where(g => g.transform.parentRef == null && g.sceneHandle == h).ToArray();
        }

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

        /// <summary>Scene names in build order, for loads by index (the player may set it).</summary>
        public static List<string> BuildScenes { get; } = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager() => Reset();

        internal static SceneData Data(int handle) => scenes.TryGetValue(handle, out var d) ? d : null;

        internal static int ActiveHandle => activeHandle;
        internal static int ActiveHandleFor(GameObject go) => go.sceneHandle == DontDestroyOnLoadHandle ? DontDestroyOnLoadHandle : (Data(go.sceneHandle)?.loaded ?? false) ? go.sceneHandle : activeHandle;

        public static int sceneCount => scenes.Count(s => s.Key != DontDestroyOnLoadHandle && s.Value.loaded);
        public static int sceneCountInBuildSettings => BuildScenes.Count;

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            var old = GetActiveScene();
            activeHandle = scene.Handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneByName(string name) =>
            new Scene(scenes.Where(s => s.Value.loaded && s.Key != DontDestroyOnLoadHandle && (s.Value.name == name || name.EndsWith("/" + s.Value.name))).Select(s => s.Key).FirstOrDefault());

        public static Scene GetSceneByBuildIndex(int buildIndex) =>
            new Scene(scenes.Where(s => s.Value.loaded && s.Value.buildIndex == buildIndex && s.Key != DontDestroyOnLoadHandle).Select(s => s.Key).FirstOrDefault());

        public static Scene GetSceneAt(int index) =>
            new Scene(scenes.Where(s => s.Value.loaded && s.Key != DontDestroyOnLoadHandle).Select(s => s.Key).ElementAt(index));

        public static Scene CreateScene(string sceneName) => new Scene(NewScene(sceneName));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parentRef == null) go.sceneHandle = scene.Handle;
        }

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
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            if (!scene.isLoaded) return null;
            Unload(scene.Handle);
            op.Complete();
            return op;
        }
        public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;
        public static bool UnloadScene(Scene scene) => UnloadSceneAsync(scene) != null;

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < BuildScenes.Count ? BuildScenes[buildIndex] : "Scene" + buildIndex;

        static int NewScene(string name)
        {
            string shortName = name.Contains("/") ? name.Substring(name.LastIndexOf('/') + 1) : name;
            int handle = nextHandle++;
            scenes[handle] = new SceneData { name = shortName, buildIndex = BuildScenes.IndexOf(shortName), loaded = true };
            return handle;
        }

        static void Unload(int handle)
        {
            foreach (var go in EngineLoop.LiveGameObjects().Where(g => g.transform.parentRef == null && g.sceneHandle == handle).ToList())
                go.DestroyNow();
            scenes[handle].loaded = false;
            sceneUnloaded?.Invoke(new Scene(handle));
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
                    var old = GetActiveScene();
                    activeHandle = handle;
                    Time.LevelLoaded();
                    activeSceneChanged?.Invoke(old, scene);
                }
                sceneLoaded?.Invoke(scene, mode);
                op?.Complete();
            }
        }

        internal static void Reset()
        {
            scenes.Clear();
            pending.Clear();
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            scenes[DontDestroyOnLoadHandle] = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
            activeHandle = NewScene("SampleScene");
        }
    }
}
