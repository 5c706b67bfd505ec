// Stand-in for the Unity engine (UnityEngine.Debug): messages go to the console and to Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args));
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args));
        }

        private static void Write(LogType type, object message)
        {
            string condition = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : "") + condition);
            // Skip Write and the public Log* method: the trace starts at the caller, as Unity's does.
            Application.RaiseLogMessage(condition, new StackTrace(2, false).ToString(), type);
        }
    }
}
