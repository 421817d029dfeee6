// Stand-in for the Unity engine's logging (Debug, ILogger, Logger, LogType): to the host's Log event and the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Each Debug call goes to Write. Write passes every message to the host and, if the logger's
    /// filter allows, to Application's log event and the console.
    /// </summary>
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
        void Log(LogType logType, object message);
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;
        public void Log(LogType logType, object message) => Debug.Write(logType, message, this);
        internal bool Passes(LogType t) => logEnabled && (t == LogType.Exception || t <= filterLogType);
    }

    public static class Debug
    {
        static Logger _logger = new Logger();
        public static ILogger logger => _logger;
        public static ILogger unityLogger => _logger;
        /// <summary>
        /// This is always false here, while in the Unity Editor it is true.
        /// </summary>
        public static bool isDebugBuild => false;
        internal static void Reset() => _logger = new Logger();

        internal static void Write(LogType type, object message, Logger l = null)
        {
            string text = message is Exception ex ? ex.GetType().Name + ": " + ex.Message : message?.ToString() ?? "Null";
            string stack = message is Exception ex2 ? ex2.ToString() : "";
            EngineHost.RaiseLog(type, message is Exception ? stack : text);
            if (!(l ?? _logger).Passes(type)) return;
            Application.RaiseLog(text, stack, type);
            if (EngineHost.ConsoleLog) (type == LogType.Log ? Console.Out : Console.Error).WriteLine("[" + type + "] " + (message is Exception ? stack : text));
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// This method is empty, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void Break() { }
    }
}
