// Stand-in for the Unity engine's static services (UnityEngine): Time, Application, Screen, Input and Touch,
// PlayerPrefs (in memory), Debug (to the console and to Application.logMessageReceived, with a stack trace for
// exceptions only) and SystemInfo. What the engine would read from the device, the host sets (Application.platform
// and paths, Screen size, Input's mouse and touches).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13
    }

    public static partial class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double skew;
        private static double frameStart;

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static int renderedFrameCount { get; private set; }

        /// <summary>Real seconds since start; a played frame lasts at least its dt, so this never lags Time.unscaledTime.</summary>
        public static float realtimeSinceStartup
        {
            get { return (float)(clock.Elapsed.TotalSeconds + skew); }
        }

        internal static void BeginFrame(float dt)
        {
            frameStart = clock.Elapsed.TotalSeconds + skew;
            frameCount++;
            renderedFrameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }

        internal static void EndFrame()
        {
            double spent = clock.Elapsed.TotalSeconds + skew - frameStart;
            if (spent < unscaledDeltaTime)
            {
                // The skew moves the clock forward by whatever the frame had left, so
                // realtimeSinceStartup counts each played frame as at least its dt rather than the
                // wall time that Unity reports. For example, with dt 0.02 and 0.005 seconds spent,
                // skew grows by 0.015.
                skew += unscaledDeltaTime - spent;
            }
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            timeScale = 1f;
            frameCount = renderedFrameCount = 0;
        }
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>Raised by every Debug.Log* call.</summary>
        public static event LogCallback logMessageReceived;

        private static string root;
        private static string dataPathValue;
        private static string persistentPathValue;
        private static string streamingPathValue;
        private static string cachePathValue;

        public static bool isPlaying
        {
            get { return true; }
        }

        /// <summary>
        /// This is a fixed value, whereas Unity returns true when running inside the editor.
        /// </summary>
        public static bool isEditor
        {
            get { return false; }
        }

        /// <summary>The platform the app runs on; the host may set it.</summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static string version { get; set; } = "1.0.0";

        public static string unityVersion
        {
            get { return "5.6.0f3"; }
        }

        public static int targetFrameRate { get; set; } = -1;

        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Stand-in only: the URLs passed to OpenURL, in order.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        /// <summary>Stand-in only: true once Quit was called.</summary>
        public static bool QuitRequested { get; private set; }

        public static string dataPath
        {
            get { return Folder(ref dataPathValue, "Data"); }
            set { dataPathValue = value; }
        }

        public static string streamingAssetsPath
        {
            get { return streamingPathValue ?? Path.Combine(dataPath, "StreamingAssets"); }
            set { streamingPathValue = value; }
        }

        public static string persistentDataPath
        {
            get { return Folder(ref persistentPathValue, "Persistent"); }
            set { persistentPathValue = value; }
        }

        public static string temporaryCachePath
        {
            get { return Folder(ref cachePathValue, "Cache"); }
            set { cachePathValue = value; }
        }

        /// <summary>
        /// This only records the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
        }

        /// <summary>Quits at the end of the frame: OnApplicationQuit to every behaviour, then every object is destroyed.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            EngineLoop.RequestQuit();
        }

        /// <summary>
        /// Each folder is created on first read under a per-process temp root, and the whole root
        /// is deleted at process exit, so persistentDataPath does not survive between runs as it
        /// does in Unity.
        /// </summary>
        private static string Folder(ref string value, string name)
        {
            if (value == null)
            {
                if (root == null)
                {
                    root = Path.Combine(Path.GetTempPath(), "engine-standin-" + Process.GetCurrentProcess().Id);
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => DeleteRoot();
                }

                value = Path.Combine(root, name);
                Directory.CreateDirectory(value);
            }

            return value;
        }

        private static void DeleteRoot()
        {
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }

        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (logMessageReceived != null)
            {
                logMessageReceived(condition, stackTrace, type);
            }
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            OpenedUrls.Clear();
            QuitRequested = false;
            platform = RuntimePlatform.LinuxPlayer;
            version = "1.0.0";
            targetFrameRate = -1;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static int sleepTimeout { get; set; } = -2;
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    /// <summary>Input as the host sets it for the coming frame; Down and Up hold for one frame.</summary>
    public static partial class Input
    {
        private static readonly bool[] held = new bool[3];
        private static readonly bool[] down = new bool[3];
        private static readonly bool[] up = new bool[3];
        private static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        /// <summary>Stand-in only: sets the touches the coming frames see.</summary>
        public static void SetTouches(params Touch[] current)
        {
            touches = current ?? new Touch[0];
        }

        /// <summary>Stand-in only: presses or releases a mouse button for the coming frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (held[button] != pressed)
            {
                down[button] = pressed;
                up[button] = !pressed;
            }

            held[button] = pressed;
        }

        public static bool GetMouseButton(int button)
        {
            return held[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return down[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return up[button];
        }

        internal static void EndFrame()
        {
            Array.Clear(down, 0, down.Length);
            Array.Clear(up, 0, up.Length);
        }

        internal static void Reset()
        {
            EndFrame();
            Array.Clear(held, 0, held.Length);
            touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public static partial class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
        }

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
        }

        public static void DeleteAll()
        {
            values.Clear();
        }

        /// <summary>
        /// This does nothing because the values are only in memory, whereas Unity writes the
        /// preferences to disk.
        /// </summary>
        public static void Save()
        {
        }
    }

    public static partial class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            Application.Log(message + string.Empty, string.Empty, LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
            Application.Log(message + string.Empty, string.Empty, LogType.Warning);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            LogWarning(string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
            Application.Log(message + string.Empty, string.Empty, LogType.Error);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            LogError(string.Format(format, args));
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }
    }

    public static partial class SystemInfo
    {
        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType
        {
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        /// <summary>
        /// These graphics values are fixed, unlike Unity, which reports the real device, and
        /// graphicsMemorySize is always 0.
        /// </summary>
        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static string graphicsDeviceVendor
        {
            get { return "None"; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "Null"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }
    }
}
