// Stand-in for the Unity engine (see README.md): Time, Application and Debug. The clock is the simulated one of StandIn.Engine
// (fixed 1/30 s frames); Debug lines go through StandIn.Report.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static double s_Time, s_UnscaledTime, s_FixedTime, s_FixedUnscaledTime;
        static float s_DeltaTime, s_UnscaledDeltaTime;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 1f / 30f;
        static bool s_InFixedStep;
        static double s_LevelLoadTime;

        public static float time => (float)(s_InFixedStep ? s_FixedTime : s_Time);
        public static double timeAsDouble => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => (float)s_UnscaledTime;
        public static double unscaledTimeAsDouble => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedTime => (float)s_FixedTime;
        public static double fixedTimeAsDouble => s_FixedTime;
        public static float fixedUnscaledTime => (float)s_FixedUnscaledTime;
        public static float fixedUnscaledDeltaTime => s_FixedDeltaTime;
        /// <summary>
        /// This is the raw frame delta with no smoothing, while Unity returns a smoothed average of
        /// recent deltaTime values.
        /// </summary>
        public static float smoothDeltaTime => s_DeltaTime;
        public static float timeSinceLevelLoad => (float)(s_Time - s_LevelLoadTime);
        public static double timeSinceLevelLoadAsDouble => s_Time - s_LevelLoadTime;
        /// <summary>
        /// This reads the simulated unscaled clock, not wall time; in Unity it follows real time
        /// since startup.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_UnscaledTime;
        public static double realtimeSinceStartupAsDouble => s_UnscaledTime;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        public static bool inFixedTimeStep => s_InFixedStep;
        /// <summary>
        /// The value is only stored, since BeginFrame never clamps the frame delta to it, whereas
        /// Unity caps deltaTime at this value.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;
        /// <summary>
        /// Neither capture value changes the delta passed to BeginFrame, while in Unity a nonzero
        /// capture setting fixes the delta of every frame.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float captureDeltaTime { get; set; }

        public static float timeScale
        {
            get => s_TimeScale;
            set => s_TimeScale = Math.Max(0f, value);
        }

        public static float fixedDeltaTime
        {
            get => s_FixedDeltaTime;
            set => s_FixedDeltaTime = Math.Max(0.0001f, value);
        }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_UnscaledDeltaTime = dt;
            s_UnscaledTime += (double)dt;
            s_DeltaTime = dt * s_TimeScale;
            s_Time += (double)dt * s_TimeScale;
        }

        internal static void BeginFixedStep()
        {
            s_FixedTime += s_FixedDeltaTime;
            // Fixed time and unscaled fixed time both advance by the same step whatever timeScale
            // is. In Unity the unscaled fixed values follow real time, so they drift apart once
            // timeScale is not 1.
            s_FixedUnscaledTime += s_FixedDeltaTime;
            s_InFixedStep = true;
        }

        internal static void EndFixedStep() { s_InFixedStep = false; }

        internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }

        internal static void ResetClock()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_FixedUnscaledTime = 0.0;
            s_DeltaTime = s_UnscaledDeltaTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 1f / 30f;
            s_InFixedStep = false;
            s_LevelLoadTime = 0.0;
            frameCount = 0;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, French = 14, German = 15, Japanese = 22, Spanish = 34, Unknown = 43 }
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => true;
        public static bool isFocused => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string version => "1.0";
        public static string unityVersion => "stand-in";
        public static string productName => "Game";
        public static string companyName => "Company";
        public static string identifier => "com.company.game";
        public static RuntimePlatform platform => Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Game_Data");
        public static string persistentDataPath => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-persistent");
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => System.IO.Path.GetTempPath();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static event Action<bool> focusChanged;

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            StandIn.Report.Say("app", "quit requested (" + exitCode + ")");
            // Only the quitting event is raised and the process keeps running, while Unity's
            // player shuts down after raising it.
            quitting?.Invoke();
        }

        public static void OpenURL(string url) => StandIn.Report.Say("app", "open url " + url);
    }

    public static class Debug
    {
        public static bool isDebugBuild => false;

        static string Text(object message) => message == null ? "Null" : message.ToString();
        static string Ctx(Object context) => (object)context != null && Object.IsAlive(context) ? " (" + context.name + ")" : "";

        static void Write(string kind, LogType type, string text)
        {
            StandIn.Report.Say(kind, text);
            // Listeners get an empty stack trace here, whereas Unity passes the stack of the
            // logging call.
            Application.RaiseLog(text, "", type);
        }

        public static void Log(object message) => Write("log", LogType.Log, Text(message));
        public static void Log(object message, Object context) => Write("log", LogType.Log, Text(message) + Ctx(context));
        public static void LogFormat(string format, params object[] args) => Write("log", LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write("warning", LogType.Warning, Text(message));
        public static void LogWarning(object message, Object context) => Write("warning", LogType.Warning, Text(message) + Ctx(context));
        public static void LogWarningFormat(string format, params object[] args) => Write("warning", LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write("error", LogType.Error, Text(message));
        public static void LogError(object message, Object context) => Write("error", LogType.Error, Text(message) + Ctx(context));
        public static void LogErrorFormat(string format, params object[] args) => Write("error", LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write("exception", LogType.Exception, exception == null ? "Null" : exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void Assert(bool condition) { if (!condition) Write("assert", LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("assert", LogType.Assert, Text(message)); }

        // Lines and rays are only drawn in the editor's scene view; nothing to show here.
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
    }
}
