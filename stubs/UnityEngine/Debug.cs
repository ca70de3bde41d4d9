// Stand-in for the engine's Debug (UnityEngine): the log written to the console (standard output), warnings and errors
// marked; drawing helpers do nothing (nothing is rendered).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        static void Write(string level, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(level == null ? text : level + ": " + text);
        }

        public static void Log(object message) => Write(null, message);

        public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args));

        public static void LogError(object message) => Write("Error", message);

        public static void LogError(object message, Object context) => Write("Error", message);

        public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args));

        public static void LogException(Exception exception) => Write("Exception", exception);

        /// <summary>Pauses the editor; there is none.</summary>
        public static void Break() { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
    }
}
