// Stand-in for the Unity engine (attributes, Debug, Time, Application, Screen, Input, PlayerPrefs and other statics): plain, state only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad, AfterAssembliesLoaded, BeforeSplashScreen, SubsystemRegistration }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>
        /// Always true here; Unity gives true only in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild => true;
        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
            Runtime.Output($"[{Time.time,8:F2}] {prefix}{text}");
            // Only exceptions get a stack trace, and it is the current call stack at this point,
            // not the exception's own trace that Unity passes for LogException.
            Application.RaiseLog(text, type == LogType.Exception ? Environment.StackTrace : "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here; in Unity it links the message to that object in the
        /// editor console.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        /// <summary>
        /// The Draw methods do nothing here; Unity draws these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Equals unscaledTime here, so it holds still within a frame; Unity reads the real clock,
        /// which advances during a frame.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time - Runtime.LevelLoadTime;
        /// <summary>
        /// Equals deltaTime here; Unity returns a smoothed average of recent frame times.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

    public static class Application
    {
        public static event Action<string, string, LogType> logMessageReceived;
        public static event Action<bool> focusChanged;
        public static event Action quitting;
        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void RaiseFocus(bool focus) => focusChanged?.Invoke(focus);
        internal static void RaiseQuitting() => quitting?.Invoke();
        internal static void ResetEvents() { logMessageReceived = null; focusChanged = null; quitting = null; }

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; } = -1;
        public static string productName { get; set; } = "Games";
        public static string companyName => "DefaultCompany";
        public static string identifier => "com.example.games";
        public static string version { get; set; } = "1.0.0";
        public static string unityVersion => "6000.0.0f1";
        public static SystemLanguage systemLanguage => SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        static string dataDir;
        /// <summary>
        /// Unity's is a read-only folder for the product; here it defaults to a folder under the
        /// temp path, can be set, and is created on every read.
        /// </summary>
        public static string persistentDataPath
        {
            get { if (dataDir == null) dataDir = Path.Combine(Path.GetTempPath(), "games-data"); Directory.CreateDirectory(dataDir); return dataDir; }
            set => dataDir = value;
        }
        public static string dataPath => AppContext.BaseDirectory;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string temporaryCachePath => Path.GetTempPath();
        public static void Quit() => Quit(0);
        /// <summary>
        /// Only prints and raises a flag, and exitCode is ignored; Unity closes the player.
        /// </summary>
        public static void Quit(int exitCode) { Runtime.Output($"[{Time.time,8:F2}] Application.Quit()"); Runtime.QuitRequested = true; }
        public static void OpenURL(string url) => Runtime.Output($"[{Time.time,8:F2}] Application.OpenURL({url})");
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 160f;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// The whole screen here, with no insets; Unity reports the area clear of notches and
        /// rounded corners.
        /// </summary>
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; fullScreen = fullscreen; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public static class SystemInfo
    {
        public static int systemMemorySize => 24000;
        public static int graphicsMemorySize => 0;
        public static string graphicsDeviceName => "Null Device";
        public static string deviceModel => "Host";
        public static string deviceUniqueIdentifier => "host-device";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public static class QualitySettings
    {
        public static string[] names => new[] { "Low", "Medium", "High" };
        static int level = 2;
        public static void SetQualityLevel(int index) => level = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
        public static int GetQualityLevel() => level;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int pixelLightCount { get; set; } = 4;
        public static int antiAliasing { get; set; }
        public static int vSyncCount { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
        public static bool softParticles { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static int maximumLODLevel { get; set; }
        public static float lodBias { get; set; } = 1f;
    }

    /// <summary>
    /// Values stay in memory and reach the tab-separated file under persistentDataPath only when
    /// Save is called; Unity keeps them in the platform's own store and also writes them on quit.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> store;
        static string storeFile; // the file the values came from: a save goes back there, even after persistentDataPath changed
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");
        static Dictionary<string, object> Store
        {
            get
            {
                if (store != null) return store;
                store = new Dictionary<string, object>();
                storeFile = FilePath;
                if (File.Exists(storeFile))
                    foreach (var line in File.ReadAllLines(storeFile))
                    {
                        var parts = line.Split('\t');
                        if (parts.Length != 3) continue;
                        string key = Uri.UnescapeDataString(parts[1]), val = Uri.UnescapeDataString(parts[2]);
                        store[key] = parts[0] == "i" ? int.Parse(val) : parts[0] == "f" ? float.Parse(val, System.Globalization.CultureInfo.InvariantCulture) : (object)val;
                    }
                return store;
            }
        }
        /// <summary>Drops the cached values so that the next read loads the file under the current persistentDataPath.</summary>
        internal static void Reload() => store = null;
        public static void Save()
        {
            var lines = Store.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t"
                + Uri.EscapeDataString(Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture)));
            File.WriteAllLines(storeFile, lines);
        }
        public static void SetInt(string key, int value) => Store[key] = value;
        public static void SetFloat(string key, float value) => Store[key] = value;
        public static void SetString(string key, string value) => Store[key] = value ?? "";
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Store.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Store.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Store.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Store.ContainsKey(key);
        public static void DeleteKey(string key) => Store.Remove(key);
        public static void DeleteAll() => Store.Clear();
    }

    /// <summary>
    /// Does nothing here; Unity vibrates the device on handheld platforms.
    /// </summary>
    public static class Handheld { public static void Vibrate() { } }
}
