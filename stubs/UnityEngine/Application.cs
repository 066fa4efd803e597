// Stand-in for Unity's Time, Debug, Application, Screen, Cursor and SystemInfo.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        internal static float timeValue, unscaledTimeValue, fixedTimeValue, levelLoadTime;
        static bool inFixed;
        static int frames;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float time => inFixed ? fixedTimeValue : timeValue;
        /// <summary>
        /// deltaTime is built from the fixed FrameTime rather than measured time, so outside a
        /// fixed step each frame lasts exactly 1/60 s times timeScale; Unity measures the real
        /// length of each frame.
        /// </summary>
        public static float deltaTime => inFixed ? fixedDeltaTime : EngineLoop.FrameTime * timeScale;
        public static float unscaledDeltaTime => EngineLoop.FrameTime;
        public static float unscaledTime => unscaledTimeValue;
        /// <summary>
        /// Sums FrameTime once per frame instead of reading a clock, so it matches unscaledTime; in
        /// Unity realtimeSinceStartup is real elapsed time and also moves within a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTimeValue;
        public static float timeSinceLevelLoad => timeValue - levelLoadTime;
        public static int frameCount => frames;

        internal static void BeginFrame()
        {
            frames++;
            unscaledTimeValue += EngineLoop.FrameTime;
            timeValue += EngineLoop.FrameTime * timeScale;
        }

        internal static void BeginFixedStep() { fixedTimeValue += fixedDeltaTime; inFixed = true; }
        internal static void EndFixedStep() => inFixed = false;
        internal static void LevelLoaded() => levelLoadTime = timeValue;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static void Write(LogType type, string text)
        {
            string prefix = type switch { LogType.Warning => "Warning: ", LogType.Error => "Error: ", LogType.Exception => "Exception: ", LogType.Assert => "Assert: ", _ => "" };
            Console.Out.WriteLine(prefix + text);
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message + Environment.NewLine + GameFrames(exception.StackTrace));

        // the script's own frames, without the reflection that called it
        static string GameFrames(string trace) =>
            string.Join(Environment.NewLine, (trace ?? "").Split(Environment.NewLine).Where(l => !l.Contains(" System.Reflection.") && !l.Contains(" InvokeStub_")));

        /// <summary>
        /// The Debug draw calls draw nothing in this stub; Unity draws these lines in the Scene
        /// view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        internal static bool quitRequested;

        /// <summary>Environment variable naming the folder that persistentDataPath points at.</summary>
        public const string PersistentDataPathVariable = "UNITY_PERSISTENT_DATA_PATH";



        public static bool isPlaying => true;
        public static bool isEditor => false;
        /// <summary>
        /// Fixed at LinuxPlayer whatever the host system is, unlike Unity, which reports the
        /// platform the player is running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string unityVersion => "2019.4.0f1";
        public static string productName => "Pool Panic";
        public static string companyName => "Rugs";
        public static string absoluteURL => "";
        public static bool runInBackground { get; set; }

        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        public static string persistentDataPath
        {
            get
            {
                // A non-empty value in this environment variable replaces the default folder, an
                // override the stub adds and Unity does not have.
                string path = Environment.GetEnvironmentVariable(PersistentDataPathVariable);
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", companyName, productName);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.Equals(CultureInfo.InvariantCulture)) return SystemLanguage.English;
                if (culture.Name.StartsWith("zh")) return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                string english = culture.TwoLetterISOLanguageName == "iv" ? "English" : new CultureInfo(culture.TwoLetterISOLanguageName).EnglishName;
                return Enum.TryParse(english, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }

        public static void Quit()
        {
            if (quitRequested) return;
            EngineLoop.SendApplicationQuit();
            quitRequested = true;
        }

        public static void LoadLevel(int index) => SceneManagement.SceneManager.LoadScene(index);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static int width => current.width;
        public static int height => current.height;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => current;
        /// <summary>
        /// A fixed list of two modes, unlike Unity, which lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };
        public static void SetResolution(int width, int height, bool fullscreen) { current = new Resolution { width = width, height = height, refreshRate = current.refreshRate }; fullScreen = fullscreen; }
        /// <summary>
        /// preferredRefreshRate is ignored here and the old rate is kept, unlike Unity, which asks
        /// the display for that rate.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate) => SetResolution(width, height, fullscreen);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed answers in this stub (no shadows, no render textures, zero graphics memory),
        /// unlike Unity, which reports the real graphics device.
        /// </summary>
        public static bool supportsShadows => false;
        public static bool supportsRenderTextures => false;
        public static bool supportsImageEffects => false;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceVersion => "Null";
        public static string graphicsDeviceVendor => "Null";
        public static string graphicsDeviceName => "Null Device";
        public static DeviceType deviceType => DeviceType.Desktop;
    }
}
