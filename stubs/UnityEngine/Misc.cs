// Stand-in for the Unity engine (Debug, Application, Screen, SystemInfo, GUI, attributes): logging to stdout, paths and settings from EngineLoop, facts about this machine.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object s_Lock = new object();
        static void Write(string line)
        {
            lock (s_Lock)
            {
                var sink = EngineLoop.LogSink;
                if (sink != null) sink(line); else Console.Out.WriteLine(line);
            }
        }
        static string Text(object message) => message == null ? "Null" : message.ToString();
        public static void Log(object message) => Write(Text(message));
        /// <summary>
        /// The context object is dropped here; Unity keeps it with the console entry so that
        /// selecting the entry highlights that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(Text(message));
        /// <summary>
        /// Severity becomes a text prefix on the printed line, such as "Warning: low fuel"; Unity
        /// keeps the message text as given and records the severity as a separate log type.
        /// </summary>
        public static void LogWarning(object message) => Write("Warning: " + Text(message));
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("Error: " + Text(message));
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) return;
            var sb = new StringBuilder("Exception: " + exception.GetType().Name + ": " + exception.Message);
            // Only the first six non-empty stack lines are kept, and at most the type and message
            // of the first inner exception; Unity logs the full stack trace.
            var frames = (exception.StackTrace ?? "").Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0).Take(6);
            foreach (var f in frames) sb.Append('\n').Append(f);
            if (exception.InnerException != null) sb.Append("\n ---> " + exception.InnerException.GetType().Name + ": " + exception.InnerException.Message);
            Write(sb.ToString());
        }
        /// <summary>
        /// Both overloads draw nothing here; in Unity the line shows in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
    }

    public static class Application
    {
        public static string dataPath => EngineLoop.DataPath;
        public static string streamingAssetsPath => EngineLoop.DataPath + "/StreamingAssets";
        public static string productName => EngineLoop.ProductName;
    }

    public static class Screen
    {
        /// <summary>
        /// These values stay at 1920 by 1080 unless other code assigns them; Unity reports the
        /// actual window or screen size.
        /// </summary>
        internal static int s_Width = 1920, s_Height = 1080;
        public static int width => s_Width;
        public static int height => s_Height;
    }

    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

    public sealed class SystemInfo
    {
        static string CpuInfo(string field)
        {
            try
            {
                if (!File.Exists("/proc/cpuinfo")) return null;
                var line = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith(field));
                return line?.Substring(line.IndexOf(':') + 1).Trim();
            }
            catch (Exception) { return null; }
        }
        static string ReadFile(string path) { try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; } catch (Exception) { return null; } }

        public static string deviceUniqueIdentifier =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
        public static string deviceName => Environment.MachineName;
        public static string deviceModel => ReadFile("/sys/devices/virtual/dmi/id/product_name") ?? "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        public static string processorType => CpuInfo("model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int processorFrequency => double.TryParse(CpuInfo("cpu MHz"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var mhz) ? (int)mhz : 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string operatingSystem => RuntimeInformation.OSDescription + (Environment.Is64BitOperatingSystem ? " 64bit" : "");
        public static string graphicsDeviceName => "Null Device";
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
        public static int graphicsMemorySize => 0;
    }

    public class GUI
    {
        /// <summary>
        /// The text comes back unchanged and nothing is drawn; Unity draws an editable box and
        /// returns the text after any edits.
        /// </summary>
        public static string TextArea(Rect position, string text) => text;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { componentMenu = menuName; }
        public AddComponentMenu(string menuName, int order) { componentMenu = menuName; componentOrder = order; }
        public string componentMenu { get; }
        public int componentOrder { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
