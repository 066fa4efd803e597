using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using UnityEngine;

// The game is full of singletons: each test step runs in a fresh player (the engine, the game and its plug-ins loaded
// anew, so no static is left from another test), one at a time, with the test's own save folder.
public abstract class FrameLoopTest : IDisposable
{
    protected readonly string dataPath;

    protected FrameLoopTest()
    {
        if (AssemblyLoadContext.GetLoadContext(GetType().Assembly) != AssemblyLoadContext.Default)
        {
            dataPath = Environment.GetEnvironmentVariable(Application.PersistentDataPathVariable);
            return;
        }
        dataPath = Path.Combine(Path.GetTempPath(), "poolpanic-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
    }

    // Runs the named method of this test class in a fresh player; what it throws fails the test.
    protected void InFreshPlayer(string step)
    {
        var context = new FreshPlayer();
        try
        {
            Type type = context.LoadFromAssemblyPath(GetType().Assembly.Location).GetType(GetType().FullName);
            object test = Activator.CreateInstance(type, true);
            try { type.GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(test, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        finally { context.Unload(); }
    }

    // An object as a scene holds it: fields set before it wakes.
    protected static T Place<T>(Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    public void Dispose()
    {
        if (AssemblyLoadContext.GetLoadContext(GetType().Assembly) == AssemblyLoadContext.Default && Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    sealed class FreshPlayer : AssemblyLoadContext
    {
        public FreshPlayer() : base(isCollectible: true) { }

        protected override Assembly Load(AssemblyName name)
        {
            if (name.Name.StartsWith("xunit")) return null;
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
