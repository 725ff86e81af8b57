// Stands in for Unity's engine API: Time, Application, Screen, PlayerPrefs, Debug, SystemInfo, QualitySettings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Engine globals here are plain static fields with fixed defaults or free setters, PlayerPrefs
    /// live in a JSON file and Debug writes to standard output, where Unity reads these from the
    /// running player, the device and its own log.
    /// </summary>
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0, value); }

        // driven by EngineHost.Tick, never by the wall clock
        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * s_TimeScale;
            time += deltaTime;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9, English = 10,
        Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20,
        Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39,
        ChineseSimplified = 40, ChineseTraditional = 41, Hindi = 42, Unknown = 43
    }

    public static class Application
    {
        static string s_Persistent;
        public static string persistentDataPath
        {
            get
            {
                if (s_Persistent == null)
                {
                    // Unity picks this folder per platform; here it is the PERSISTENT_DATA_PATH
                    // environment variable, else a PersistentData folder beside the program,
                    // created on first read.
                    var env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                    s_Persistent = string.IsNullOrEmpty(env) ? Path.Combine(AppContext.BaseDirectory, "PersistentData") : env;
                    Directory.CreateDirectory(s_Persistent);
                }
                return s_Persistent;
            }
        }
        public static string streamingAssetsPath => Path.Combine(EngineHost.AssetsRoot, "StreamingAssets");
        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
                    return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                if (c.Name.Length == 0) return SystemLanguage.English;
                var neutral = c.IsNeutralCulture ? c : c.Parent;
                var word = neutral.EnglishName.Split(' ', '(')[0];
                return Enum.TryParse(word, out SystemLanguage l) ? l : SystemLanguage.Unknown;
            }
        }
        /// <summary>
        /// Unity's platform is read-only and reports the running device; here it defaults to
        /// Android and anyone may set it.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static string version { get; set; } = "1.0.0";
        public static string identifier { get; set; } = "com.company.cardgame";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static event Action quitting;
        public static event Action<string, string, LogType> logMessageReceived;
        /// <summary>
        /// The class raises lowMemory nowhere, so its handlers never run, unlike Unity, which
        /// raises it when the device runs low on memory.
        /// </summary>
        public static event Action lowMemory;
        internal static void RaiseLog(string msg, string stack, LogType type) { logMessageReceived?.Invoke(msg, stack, type); }
        public static bool IsQuitting { get; private set; }
        public static void Quit() => Quit(0);
        /// <summary>
        /// Unity's Quit ends the player; here the process keeps running and only logs, sets
        /// IsQuitting, broadcasts OnApplicationQuit and raises quitting.
        /// </summary>
        public static void Quit(int exitCode) { Debug.Log("Application.Quit(" + exitCode + ")"); IsQuitting = true; EngineHost.Broadcast("OnApplicationQuit"); quitting?.Invoke(); }
        /// <summary>
        /// Only logs the address; Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL " + url);
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }


    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static float dpi { get; set; } = 420f;
        public static Rect safeArea { get; set; } = new Rect(0, 0, 1080, 1920);
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        public static void SetResolution(int w, int h, bool fullscreen)
        {
            bool whole = safeArea == new Rect(0, 0, width, height);
            width = w; height = h; fullScreen = fullscreen;
            if (whole) safeArea = new Rect(0, 0, w, h);
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Data;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Data
        {
            get
            {
                if (s_Data != null) return s_Data;
                try { s_Data = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : null; }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file, starting empty: " + e.Message); }
                return s_Data ??= new Dictionary<string, object>();
            }
        }
        /// <summary>
        /// Each Set writes the whole JSON file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object v) { lock (typeof(PlayerPrefs)) { Data[key] = v; Save(); } }
        static object Get(string key) { lock (typeof(PlayerPrefs)) return Data.TryGetValue(key, out var v) ? v : null; }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        /// <summary>
        /// Unity returns defaultValue when the key holds another type; here any non-string number
        /// converts, so a stored 2.5 read back as a double gives Convert.ToInt32(2.5) = 2.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is object v && !(v is string) ? Convert.ToInt32(v, CultureInfo.InvariantCulture) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is object v && !(v is string) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) is string s ? s : defaultValue;
        public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) { Data.Remove(key); Save(); } }
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                try { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
                catch (IOException e) { Debug.LogWarning("PlayerPrefs.Save: " + e.Message); }
            }
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger { void Log(LogType logType, object message); bool logEnabled { get; set; } }
    public sealed class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public void Log(LogType logType, object message) { if (logEnabled) Debug.Write(logType, message); }
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        public static ILogger unityLogger { get; } = new Logger();
        internal static void Write(LogType type, object message)
        {
            if (!unityLogger.logEnabled) return;
            var text = message is Exception e ? e.ToString() : message?.ToString() ?? "Null";
            var tag = type == LogType.Log ? "Log" : type.ToString();
            lock (s_Lock) Console.Out.WriteLine($"[{tag}] {text}");
            try { Application.RaiseLog(message is Exception ex ? ex.GetType().Name + ": " + ex.Message : text, message is Exception ex2 ? ex2.StackTrace : "", type); }
            catch (Exception) { }
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
    }


    public static class SystemInfo
    {
        /// <summary>
        /// Fixed text and the machine name stand in for the values Unity reads from the device.
        /// </summary>
        public static string deviceModel => "StandIn Device";
        public static string deviceUniqueIdentifier => Environment.MachineName;
        public static string operatingSystem => "Android OS 13 / API-33 (" + Environment.OSVersion + ")";
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int antiAliasing { get; set; }
        public static string[] names => new[] { "Low", "Medium", "High" };
    }
}
