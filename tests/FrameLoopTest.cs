using System;
using System.IO;
using UnityEngine;

// The game is full of singletons: each test starts a fresh player with its own save folder, one test at a time.
public abstract class FrameLoopTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "poolpanic-tests", Guid.NewGuid().ToString("N"));

    protected FrameLoopTest()
    {
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
        EngineLoop.Reset();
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
        EngineLoop.Reset();
        if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }
}
