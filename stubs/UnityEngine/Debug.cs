// Stand-in for UnityEngine.Debug: messages go to standard output and to the handler of Application.RegisterLogCallback;
// the Draw calls draw nothing (there is no screen).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        [ThreadStatic] static bool _inCallback;

        public static void Log(object message) { Write(LogType.Log, message, ""); }
        public static void LogWarning(object message, Object context = null) { Write(LogType.Warning, message, ""); }
        public static void LogError(object message, Object context = null) { Write(LogType.Error, message, ""); }
        public static void LogException(Exception exception, Object context = null)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default) { }

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
            if (_inCallback || Application._logCallback == null) return;
            _inCallback = true;
            try { Application._logCallback(text, stackTrace, type); }
            finally { _inCallback = false; }
        }
    }
}
