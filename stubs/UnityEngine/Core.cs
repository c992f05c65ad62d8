// Stand-in for UnityEngine (not Unity's code): Debug, Application, Screen, Time, SystemInfo, Random,
// Resources, Font, TextAsset, GUI and the plain types and attributes the project uses.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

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

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Application.Report(message == null ? "Null" : message.ToString(), "", LogType.Log);
        }

        public static void LogException(Exception exception)
        {
            Application.Report(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform = RuntimePlatform.WindowsEditor;
        public static int targetFrameRate = -1;
        public static string dataPath = FindAssets();
        static string _streamingAssetsPath;
        static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "XXGame", "persistent");

        public static string streamingAssetsPath
        {
            get { return _streamingAssetsPath ?? dataPath + "/StreamingAssets"; }
            set { _streamingAssetsPath = value; }
        }

        // Exists on a device, as in Unity.
        public static string persistentDataPath
        {
            get { return Directory.CreateDirectory(_persistentDataPath).FullName; }
            set { _persistentDataPath = value; }
        }

        // The repository's Assets/ folder, looked for upwards from the program's folder.
        static string FindAssets()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Lua"))) return Path.Combine(dir.FullName, "Assets");
            }
            return Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        }

        internal static void Report(string condition, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Exception ? condition + "\n" + stackTrace : condition);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ClearLogListeners()
        {
            logMessageReceived = null;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed and writable in this stub, while Unity's Screen.width and height
        /// are read-only and follow the real screen or window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        /// <summary>
        /// The value is only stored here, and nothing in this stub acts on it.
        /// </summary>
        public static int sleepTimeout;
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The value is derived from the machine name, so it stays the same across runs on one
        /// machine, instead of the platform device id that Unity reports.
        /// </summary>
        public static string deviceUniqueIdentifier =
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLower();
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            // System.Random.Next throws when minInclusive is greater than maxExclusive, while
            // Unity's Random.Range returns a value instead.
            return random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Resources
    {
        // path is relative to dataPath/Resources, without the file's extension.
        public static Object Load(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Application.dataPath, "Resources", Path.GetDirectoryName(path) ?? "");
            string name = Path.GetFileName(path);
            // The first file named name.* is used whatever its kind, whereas Unity also filters by
            // systemTypeInstance.
            string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*") : new string[0];
            return files.Length == 0 ? null : Object.Make(systemTypeInstance, name, File.ReadAllBytes(files[0]));
        }
    }

    public class Font : Object
    {
        public string[] fontNames;

        public Font(string name)
        {
            this.name = name;
            fontNames = new[] { name };
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes;

        public string text
        {
            get { return Encoding.UTF8.GetString(bytes); }
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color white = new Color { r = 1, g = 1, b = 1, a = 1 };
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public static GUIStyle none = new GUIStyle();
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        // Nothing is drawn here: the last label is kept.
        public static string lastLabel;

        public static void Label(Rect position, string text, GUIStyle style)
        {
            lastLabel = text;
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class HideInInspector : Attribute
    {
    }
}
