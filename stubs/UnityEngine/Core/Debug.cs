// Stand-in for UnityEngine.Debug and StackTraceUtility: writes to the console and raises Application.logMessageReceived;
// Break pauses the editor (EngineLoop.EditorPaused) and the scene view keeps drawn lines for their duration.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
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

    public static class Debug
    {
        private static readonly List<(Vector3 start, Vector3 end, float until)> drawn = new List<(Vector3, Vector3, float)>();

        static Debug()
        {
            EngineLoop.Resetting += () =>
            {
                drawn.Clear();
                // Unity's Debug.isDebugBuild is read-only, but this one has a setter, and every
                // EngineLoop.Reset puts it back to true.
                isDebugBuild = true;
            };
        }

        // A development build unless the host builds a release (set false).
        public static bool isDebugBuild { get; set; } = true;

        // Host side: the lines the scene view shows now; a duration of 0 shows for the frame it was drawn in.
        public static IEnumerable<(Vector3 start, Vector3 end)> lines => drawn.Where(l => l.until >= Time.time).Select(l => (l.start, l.end)).ToList();

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context argument is ignored here, as in the other overloads that take one; Unity
        /// uses it to link the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);

        public static void LogException(Exception exception, Object context) => LogException(exception);

        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));

        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void Break() => EngineLoop.EditorPaused = true;

        /// <summary>
        /// The color and depthTest arguments are ignored here and only the end points and the time
        /// to keep them are stored, while Unity draws the line with that color and depth test.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true)
        {
            drawn.RemoveAll(l => l.until < Time.time);
            drawn.Add((start, end, Time.time + duration));
        }

        public static void DrawRay(Vector3 start, Vector3 direction, Color color = default, float duration = 0, bool depthTest = true) =>
            DrawLine(start, start + direction, color, duration, depthTest);

        private static void Write(LogType type, object message, string trace = null)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Raise(text, trace ?? StackTraceUtility.ExtractStackTrace(), type);
        }
    }

    public static class StackTraceUtility
    {
        // Unity's format, one frame a line: "Namespace.Type:Method (args) (at path:line)".
        public static string ExtractStackTrace()
        {
            var text = new StringBuilder();
            foreach (StackFrame frame in new StackTrace(1, true).GetFrames())
            {
                var method = frame.GetMethod();
                if (method?.DeclaringType == null || method.DeclaringType.Assembly == typeof(Debug).Assembly)
                {
                    continue;
                }

                string args = string.Join(",", method.GetParameters().Select(p => p.ParameterType.Name));
                text.Append(method.DeclaringType.FullName).Append(':').Append(method.Name).Append(" (").Append(args).Append(')');
                if (frame.GetFileName() != null)
                {
                    text.Append(" (at ").Append(frame.GetFileName().Replace('\\', '/')).Append(':').Append(frame.GetFileLineNumber()).Append(')');
                }

                text.Append('\n');
            }

            return text.ToString();
        }
    }
}
