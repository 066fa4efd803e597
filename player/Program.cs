// The start: does the Unity player's part and nothing more. It opens the first scene, creates the objects that scene
// and the _Prefabs/XNetSetup prefab hold (the boot chain), then each component named on the command line on its own
// object, with public fields set from Type.field=value; it feeds the input script and runs the frame loop for N frames
// or until Application.Quit.
// Usage: dotnet run --project player -- [--frames N] [--scene NAME] [--input FILE] [Type ...] [Type.field=value ...]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Rugs;
using Rugs.XNet.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("Tests")]

static class Program
{
    static readonly Assembly Game = Assembly.Load("Assembly-CSharp");

    static int Main(string[] args)
    {
        int frames = int.MaxValue;
        string scene = "SampleScene";
        var components = new List<string>();
        var settings = new List<(string type, string field, string value)>();
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--frames": frames = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--scene": scene = args[++i]; break;
                case "--input": InputScript.LoadFile(args[++i]); break;
                default:
                    if (!args[i].Contains('=')) components.Add(args[i]);
                    else if (ParseSetting(args[i]) is { } setting) settings.Add(setting);
                    else return Usage("not Type.field=value: " + args[i]);
                    break;
            }
        }

        EngineLoop.OpenScene(scene);
        Boot(settings);
        if (components.Count > 0) EngineLoop.Run(1);   // the scene's objects come in once the global managers are up
        foreach (var name in components)
        {
            Type type = FindType(name);
            if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) return Usage("no component named " + name);
            // as a scene does: the fields are set before the object wakes
            var go = new GameObject(type.Name);
            go.SetActive(false);
            var component = go.AddComponent(type);
            if (!SetFields(component, settings)) return 2;
            go.SetActive(true);
        }
        EngineLoop.Run(components.Count > 0 ? frames - 1 : frames);
        return 0;
    }

    // The boot chain as the first scene and the XNetSetup prefab hold it: XNet's setup with the net game controller
    // and the lobby manager (their fields from Type.field=value, set before they wake), and the loader, which loads
    // the GlobalManagers scene: the root and the save canvas.
    internal static void Boot(params string[] settings) =>
        Boot(settings.Select(s => ParseSetting(s).Value).ToList());

    static void Boot(List<(string type, string field, string value)> settings)
    {
        var xnet = new GameObject("XNetSetup");
        xnet.SetActive(false);
        SetFields(xnet.AddComponent<XNetSetupController>(), settings);
        SetFields(xnet.AddComponent<NetGameController>(), settings);
        SetFields(xnet.AddComponent<XNetLobbyManager>(), settings);
        xnet.SetActive(true);
        SceneManager.sceneLoaded += FillGlobalManagers;
        new GameObject("GlobalManagerLoader").AddComponent<GlobalManagerLoader>();
    }

    static void FillGlobalManagers(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "GlobalManagers") return;
        new GameObject("PoolPanicRoot").AddComponent<PoolPanicRoot>();
        var canvas = new GameObject("SaveGameCanvas");
        canvas.SetActive(false);
        var save = canvas.AddComponent<SaveGameCanvas>();
        save.image = new GameObject("Image").AddComponent<UnityEngine.UI.Image>();
        save.image.transform.SetParent(canvas.transform);
        save.introText = new GameObject("IntroText");
        save.introText.transform.SetParent(canvas.transform);
        canvas.SetActive(true);
    }

    static (string type, string field, string value)? ParseSetting(string arg)
    {
        int eq = arg.IndexOf('=');
        int dot = eq < 0 ? -1 : arg.LastIndexOf('.', eq);
        if (dot <= 0) return null;
        return (arg.Substring(0, dot), arg.Substring(dot + 1, eq - dot - 1), arg.Substring(eq + 1));
    }

    static bool SetFields(Component component, List<(string type, string field, string value)> settings)
    {
        foreach (var (typeName, field, value) in settings.Where(s => FindType(s.type) == component.GetType()))
            if (!SetField(component, field, value)) { Usage("no public field " + typeName + "." + field + " of a simple type"); return false; }
        return true;
    }

    // the game's types, then the engine's (a scene's EventSystem, Canvas…)
    static Type FindType(string name) =>
        Game.GetType(name) ?? Game.GetTypes().FirstOrDefault(t => t.Name == name) ?? typeof(Component).Assembly.GetTypes().FirstOrDefault(t => t.Name == name);

    static bool SetField(object target, string name, string text)
    {
        FieldInfo f = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public);
        if (f == null) return false;
        object value = Parse(f.FieldType, text);
        if (value == null) return false;
        f.SetValue(target, value);
        return true;
    }

    static object Parse(Type t, string text)
    {
        var inv = CultureInfo.InvariantCulture;
        if (t == typeof(string)) return text;
        if (t.IsEnum) return Enum.Parse(t, text, true);
        if (t == typeof(bool)) return bool.Parse(text);
        if (t.IsPrimitive) return Convert.ChangeType(text, t, inv);
        float[] v = text.Split(',').Select(p => float.Parse(p, inv)).ToArray();
        if (t == typeof(Vector3) && v.Length == 3) return new Vector3(v[0], v[1], v[2]);
        if (t == typeof(Vector2) && v.Length == 2) return new Vector2(v[0], v[1]);
        return null;
    }

    static int Usage(string problem)
    {
        Console.Error.WriteLine(problem);
        Console.Error.WriteLine("usage: dotnet run --project player -- [--frames N] [--scene NAME] [--input FILE] [Type ...] [Type.field=value ...]");
        return 2;
    }
}
