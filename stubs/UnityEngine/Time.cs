// Stand-in for the Unity engine: Time, Application, Screen and Debug, advanced and read by EngineLoop.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Time reads internal clock fields set from outside and gives the fixed clock for time and
    /// deltaTime while s_InFixedStep is set.
    /// </summary>
    public static class Time
    {
        internal static double s_Time;
        internal static double s_LevelTime;
        internal static double s_FixedTime;
        internal static float s_DeltaTime;
        internal static int s_FrameCount;
        internal static bool s_InFixedStep;

        public static float time { get { return (float)(s_InFixedStep ? s_FixedTime : s_Time); } }
        public static float fixedTime { get { return (float)s_FixedTime; } }
        public static float deltaTime { get { return s_InFixedStep ? fixedDeltaTime : s_DeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeSinceLevelLoad { get { return (float)s_LevelTime; } }
        public static int frameCount { get { return s_FrameCount; } }

        internal static void Reset()
        {
            s_Time = s_LevelTime = s_FixedTime = 0;
            s_DeltaTime = 0f;
            s_FrameCount = 0;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; } = -1;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1024;
        public static int height { get; internal set; } = 768;
    }

    public static class Debug
    {
        /// <summary>
        /// Messages go to standard error with the context object's name appended, instead of to
        /// Unity's console.
        /// </summary>
        private static void Write(string level, object message, Object context)
        {
            Console.Error.WriteLine(level + message + (context != null ? " (" + context.name + ")" : ""));
        }

        public static void Log(object message) { Write("", message, null); }
        public static void Log(object message, Object context) { Write("", message, context); }
        public static void LogWarning(object message) { Write("Warning: ", message, null); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, context); }
        public static void LogError(object message) { Write("Error: ", message, null); }
        public static void LogError(object message, Object context) { Write("Error: ", message, context); }
        public static void LogException(Exception exception) { Write("Exception: ", exception, null); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Write("Warning: ", string.Format(format, args), context); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
