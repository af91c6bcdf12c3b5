// Stand-in for UnityEngine.Application, Debug, Time, Screen and Input (Unity is not rebuilt): no
// device behind them; the host sets the data folder and reachability and presses keys.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string dataPath;
        private static bool quitting;

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Settable here so the host can simulate losing the network; Unity's property is read-only
        /// and reports the device's real state.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        // A new temporary folder unless the host sets one; created when asked for.
        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
                }
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set { dataPath = value; }
        }

        public static void OpenURL(string url)
        {
            // Only prints; Unity hands the URL to the system to open.
            StandIn.Print("url", "open " + url);
        }

        // OnApplicationQuit to every script, PlayerPrefs saved (as Unity does on quit), then the run ends.
        public static void Quit()
        {
            if (quitting)
            {
                return;
            }
            quitting = true;
            Engine.ApplicationQuit();
            PlayerPrefs.Save();
            Engine.QuitRequested = true;
        }

        internal static void Reset()
        {
            quitting = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            try
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Exception in a log handler: " + e);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message, "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, "");
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Error.WriteLine(type == LogType.Log ? text : type + ": " + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double now;

        public static float time
        {
            get { return (float)now; }
        }

        public static float deltaTime
        {
            // Every frame lasts the fixed Engine.FrameTime here, so time and deltaTime are game
            // time that does not follow the wall clock; Unity measures each real frame's duration.
            get { return Engine.FrameTime; }
        }

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        internal static void BeginFrame()
        {
            frameCount++;
            now += deltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            now = 0;
        }
    }

    public static class Screen
    {
        public static int width
        {
            // Fixed at 720 by 1280 here; Unity reports the current screen size in pixels.
            get { return 720; }
        }

        public static int height
        {
            get { return 1280; }
        }

        // The device turns the screen with its sensor until a script sets an orientation.
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.AutoRotation;
    }

    public static class Input
    {
        private static readonly System.Collections.Generic.HashSet<KeyCode> pressed = new System.Collections.Generic.HashSet<KeyCode>();
        private static readonly System.Collections.Generic.HashSet<KeyCode> down = new System.Collections.Generic.HashSet<KeyCode>();

        // Host/test call: GetKeyDown(key) is true during the next frame only.
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        internal static void BeginFrame()
        {
            down.UnionWith(pressed);
            pressed.Clear();
        }

        internal static void EndFrame()
        {
            down.Clear();
        }

        internal static void Reset()
        {
            pressed.Clear();
            down.Clear();
        }
    }
}
