// Stand-in for the Unity engine: Time, Debug, Application, Input, Cursor, Screen, SleepTimeout, CrashReportHandler and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public partial class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void ResetClock()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum LogType
    {
        Error,
        Warning,
        Log,
        Exception
    }

    public partial class Debug
    {
        private static readonly object s_lock = new object();

        public static event Action<string> Logged;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message is Exception e ? $"{e.GetType().Name}: {e.Message}\n{e.StackTrace}" : message?.ToString() ?? "Null";
            string line = type switch
            {
                LogType.Warning => "Warning: " + text,
                LogType.Error => "Error: " + text,
                LogType.Exception => "Exception: " + text,
                _ => text
            };
            lock (s_lock)
            {
                Console.WriteLine(line);
                Logged?.Invoke(line);
            }
        }
    }

    public partial class Application
    {
        private static string s_streamingAssetsPath;
        private static string s_persistentDataPath;

        public static string streamingAssetsPath
        {
            get => s_streamingAssetsPath ??= FindStreamingAssets();
            set => s_streamingAssetsPath = value;
        }

        public static string persistentDataPath
        {
            // Falls back to a fixed folder under the user profile, unlike Unity, which derives the
            // path from the company and product names.
            get => s_persistentDataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "dubgame");
            set => s_persistentDataPath = value;
        }

        public static bool isQuitting { get; set; }

        /// <summary>
        /// Only logs the address, unlike Unity, which hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        /// <summary>
        /// Only sets isQuitting and nothing stops, unlike Unity, where Quit shuts the player down.
        /// </summary>
        public static void Quit() => isQuitting = true;

        private static string FindStreamingAssets()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "StreamingAssets");
                if (Directory.Exists(candidate))
                {
                    return candidate;
                }
            }
            return Path.Combine(Environment.CurrentDirectory, "StreamingAssets");
        }
    }

    public enum KeyCode
    {
        UpArrow = 273
    }

    public partial class Input
    {
        private static readonly HashSet<KeyCode> s_pending = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();

        public static void PressKey(KeyCode key)
        {
            lock (s_pending)
            {
                s_pending.Add(key);
            }
        }

        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        internal static void BeginFrame()
        {
            lock (s_pending)
            {
                s_down.UnionWith(s_pending);
                s_pending.Clear();
            }
        }

        internal static void EndFrame() => s_down.Clear();

        internal static void ResetKeys()
        {
            EndFrame();
            lock (s_pending)
            {
                s_pending.Clear();
            }
        }
    }

    public partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public partial class Screen
    {
        private static readonly Resolution[] s_modes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Always the same four 60 Hz modes, unlike Unity, which lists the modes the display
        /// reports.
        /// </summary>
        public static Resolution[] resolutions => (Resolution[])s_modes.Clone();

        public static bool fullScreen { get; set; } = true;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public sealed partial class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed partial class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public partial class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static partial class CrashReportHandler
    {
        private static readonly System.Collections.Generic.Dictionary<string, string> s_metadata = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        /// Only kept in memory, unlike Unity, which attaches these pairs to crash reports.
        /// </summary>
        public static void SetUserMetadata(string key, string value) => s_metadata[key] = value;

    }
}

namespace UnityEngine.Playables
{
}
