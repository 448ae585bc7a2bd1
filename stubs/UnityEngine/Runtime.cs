// Stand-in for the engine's runtime statics (UnityEngine): Time, Screen, Application, Physics,
// Random and Debug, for running the game's scripts outside the engine. Time only moves when the
// host runs a frame (Host.Frame), by a fixed step: nothing reads the wall clock.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get { return (float)Host.time; } }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get { return (float)Host.unscaledTime; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)Host.unscaledTime; } }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset()
        {
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static bool fullScreen { get; set; }

        /// <summary>
        /// Applies the new size at once, while Unity changes the resolution only after the current
        /// frame has finished.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void Reset() { SetResolution(1280, 720, false); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at false, as in a built player; Unity gives true when running in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static void Quit() { Host.quitRequested = true; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = DefaultGravity;

        internal static Vector3 DefaultGravity { get { return new Vector3(0f, -9.81f, 0f); } }
    }

    public static class Random
    {
        const int DefaultSeed = 12345;
        /// <summary>
        /// With this fixed seed, every run draws the same numbers unless InitState is called, while
        /// Unity starts from a different seed each run.
        /// </summary>
        static System.Random rng = new System.Random(DefaultSeed);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        internal static void Reset() { InitState(DefaultSeed); }

        // In [0, 1].
        public static float value { get { return (float)(rng.Next(0, 16777217) / 16777216.0); } }

        public static int Range(int min, int max) { return min >= max ? min : rng.Next(min, max); }

        public static float Range(float min, float max) { return min + (max - min) * value; }
    }

    public enum LogType { Log, Warning, Error, Exception }

    public static class Debug
    {
        // Every message, printed or not (see Host.quiet).
        public static event Action<LogType, string> logged;

        public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString()); }

        public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString()); }

        public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString()); }

        public static void LogException(Exception exception) { Write(LogType.Exception, exception.ToString()); }


        static void Write(LogType type, string text)
        {
            if (!Host.quiet)
            {
                string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
                string shown = text;
                if (type == LogType.Exception)
                {
                    // One line: the exception and where it was thrown.
                    string[] lines = text.Split('\n');
                    shown = lines[0].TrimEnd() + (lines.Length > 1 ? " " + lines[1].Trim() : "");
                }
                Console.Out.WriteLine(prefix + shown);
            }
            Action<LogType, string> handler = logged;
            if (handler != null) handler(type, text);
        }
    }
}
