// Stand-in for UnityEngine.Debug (Unity engine core): the game's log goes to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// The context argument is ignored here; Unity uses it to link the message to an object in
        /// the Editor.
        /// </summary>
        static void Write(LogType type, object message, Object context = null)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message, context);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum LogType { Error, Warning, Log, Exception }
}
