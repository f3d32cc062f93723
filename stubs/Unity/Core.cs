// Stand-in for the Unity engine: not the real engine. Coroutine yields, time, logging, the
// application, scenes, small maths types, settings and attributes the game's scripts use.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Keeps no state of its own, so one instance can serve many waits.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal volatile bool done;
        internal object waitFor;   // what the last yield returned
        internal float resumeAt;   // for a WaitForSeconds
        internal int yieldFrame;
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool finished;
        public bool isDone { get => finished; internal set => finished = value; }
    }

    public static class Time
    {
        public static float time => EngineHost.time;
        public static float deltaTime => EngineHost.deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Each level writes one line to standard output, with a prefix for warnings and errors,
        /// and ignores the context object, which Unity uses to highlight that object from its
        /// Console.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => LogError(exception);
    }

    public static class Application
    {
        public static bool isPlaying => EngineHost.playing;

        // Ends EngineHost.Run's loop.
        public static void Quit() => EngineHost.quit = true;

        public static string temporaryCachePath
        {
            get
            {
                // This is a fixed folder under the system temporary directory, created on each
                // read and shared by every program using this stub, where Unity gives a path
                // specific to the application.
                string path = Path.Combine(Path.GetTempPath(), "unity-standin-cache");
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);

        // Shortest signed turn from current to target, in -180..180.
        public static float DeltaAngle(float current, float target)
        {
            float d = (target - current) % 360f;
            if (d < 0) d += 360f;
            return d > 180f ? d - 360f : d;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r; this.g = g; this.b = b; this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    // Keeps the Euler angles it was made from (each in 0-360), which is all the game reads back.
    public struct Quaternion
    {
        private Vector3 euler;

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { euler = new Vector3(Normalize(x), Normalize(y), Normalize(z)) };

        /// <summary>
        /// Gives back the stored angles, each wrapped into 0-360, whereas Unity recomputes them
        /// from the rotation and may return a different but equivalent set, for example for an X
        /// angle past 90.
        /// </summary>
        public Vector3 eulerAngles => euler;

        static float Normalize(float angle)
        {
            angle %= 360f;
            return angle < 0 ? angle + 360f : angle;
        }
    }

    public enum EventType { KeyDown, Repaint, Used }
    public enum KeyCode { None = 0, Tab = 9, Escape = 27 }

    // An OnGUI event: EngineHost gives one Repaint each frame and a KeyDown for each Tab or Escape.
    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
    }

    public enum ShadowResolution { Low }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; }
        public static ShadowResolution shadowResolution { get; set; }
        public static int vSyncCount { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Unloads nothing and is already done when returned, whereas Unity's operation frees
        /// unreferenced assets and may finish on a later frame.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true };
    }

    // There is no Android here: every call fails.
    public class AndroidJavaObject
    {
        protected static Exception NoAndroid() => new InvalidOperationException("AndroidJavaObject: there is no Android runtime here");
        public T Call<T>(string methodName, params object[] args) => throw NoAndroid();
        public void Call(string methodName, params object[] args) => throw NoAndroid();
        public T CallStatic<T>(string methodName, params object[] args) => throw NoAndroid();
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) => throw NoAndroid();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = EngineHost.activeScene };
    }
}
