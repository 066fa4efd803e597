using System;
using System.Collections;
using System.IO;
using System.Linq;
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
        // This constructor runs twice: once by xunit in the default context and once by Activator
        // inside the fresh player. Environment variables are process-wide, so the fresh copy reads
        // back the folder the first one chose.
        if (AssemblyLoadContext.GetLoadContext(GetType().Assembly) != AssemblyLoadContext.Default)
        {
            dataPath = Environment.GetEnvironmentVariable(Application.PersistentDataPathVariable);
            return;
        }
        // xunit makes a new instance for each test, so every test gets its own folder.
        dataPath = Path.Combine(Path.GetTempPath(), "poolpanic-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable(Application.PersistentDataPathVariable, dataPath);
    }

    // Runs the named method of this test class in a fresh player; what it throws fails the test.
    protected void InFreshPlayer(string step)
    {
        // The player is collectible and is unloaded in the finally block, even when the step
        // throws.
        var context = new FreshPlayer();
        try
        {
            // Loading the test assembly anew makes its references resolve through
            // FreshPlayer.Load, so the game and engine get fresh statics.
            Type type = context.LoadFromAssemblyPath(GetType().Assembly.Location).GetType(GetType().FullName);
            object test = Activator.CreateInstance(type, true);
            // Invoke wraps what the step throws. Rethrowing the inner exception keeps its own
            // stack trace in the test failure.
            try { type.GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(test, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
        finally { context.Unload(); }
    }

    // Runs the named steps (iterators, a frame a turn) side by side, each in its own fresh player and as its own Steam
    // user (1, 2...), the players sharing one in-memory Steam, until every step is done; what one throws fails the test.
    protected void InFreshPlayers(params string[] steps)
    {
        // With no shared assembly this context loads Steamworks once. Every player is then handed
        // that same assembly, so all of them share its static in-memory Steam.
        var steam = new FreshPlayer(null);
        Assembly steamworks = steam.LoadFromAssemblyPath(typeof(Steamworks.SteamUser).Assembly.Location);
        MethodInfo switchUser = steamworks.GetType("Steamworks.SteamUser").GetMethod("SwitchUser");
        FreshPlayer[] players = steps.Select(_ => new FreshPlayer(steamworks)).ToArray();
        try
        {
            IEnumerator[] runs = steps.Select((step, i) =>
            {
                Type type = players[i].LoadFromAssemblyPath(GetType().Assembly.Location).GetType(GetType().FullName);
                return (IEnumerator)type.GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(Activator.CreateInstance(type, true), null);
            }).ToArray();
            // Each pass gives every step one MoveNext. The loop ends after a pass in which no step
            // moved. A finished iterator keeps returning false, so calling it again does no harm.
            for (bool going = true; going;)
            {
                going = false;
                for (int i = 0; i < runs.Length; i++)
                {
                    // The Steam user is switched before each turn, so step i always acts as user i
                    // + 1.
                    switchUser.Invoke(null, new object[] { (uint)(i + 1) });
                    going |= runs[i].MoveNext();
                }
            }
        }
        finally
        {
            foreach (FreshPlayer player in players) player.Unload();
            steam.Unload();
        }
    }

    // An object as a scene holds it: fields set before it wakes.
    protected static T Place<T>(Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // Awake waits while the object is inactive, so setup sees the component before it wakes.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // A ball person as a level holds it, with the child objects its Awake looks for; setup runs before it wakes
    protected static BallPerson PlaceBall(BallPerson.BallPersonType type, Action<BallPerson> setup = null) => Place<BallPerson>(ball =>
    {
        ball.ballPersonType = type;
        ball.gameObject.AddComponent<Animator>();
        if (type == BallPerson.BallPersonType.White) ball.gameObject.AddComponent<WhiteBallController>();
        // The hierarchy is ball > BallSprites > BallHead > BallBody and Face > FaceSprite.
        // SmokeParticleSystem sits beside BallHead, and Sphere sits under the ball.
        Transform head = Child(Child(ball.transform, "BallSprites"), "BallHead");
        Child(head.parent, "SmokeParticleSystem").gameObject.AddComponent<ParticleSystem>();
        Child(head, "BallBody");
        // FaceManager goes on Face, the parent of FaceSprite.
        Child(Child(head, "Face"), "FaceSprite").parent.gameObject.AddComponent<FaceManager>();
        Transform sphere = Child(ball.transform, "Sphere");
        sphere.gameObject.AddComponent<Rigidbody>();
        sphere.gameObject.AddComponent<SphereCollider>();
        sphere.gameObject.AddComponent<BallPersonSphere>();
        // Setup runs after the children exist, so it can reach them.
        setup?.Invoke(ball);
    });

    static Transform Child(Transform parent, string name)
    {
        Transform child = new GameObject(name).transform;
        child.SetParent(parent);
        return child;
    }

    public void Dispose()
    {
        // Only the instance xunit made owns the folder. A step may never write a save, so the
        // folder may not exist.
        if (AssemblyLoadContext.GetLoadContext(GetType().Assembly) == AssemblyLoadContext.Default && Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    sealed class FreshPlayer : AssemblyLoadContext
    {
        readonly Assembly shared;

        public FreshPlayer(Assembly shared = null) : base(isCollectible: true) { this.shared = shared; }

        protected override Assembly Load(AssemblyName name)
        {
            // Returning null falls back to the default context. Assert's exceptions then stay the
            // types the runner knows.
            if (name.Name.StartsWith("xunit")) return null;
            // This keeps a single Steamworks shared by all players.
            if (name.Name == shared?.GetName().Name) return shared;
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            // Anything else in the test folder loads anew. Framework assemblies are not found here
            // and fall back to the default context.
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
