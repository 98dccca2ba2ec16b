// Stands in for UnityEngine.Debug. Plain stand-in: every log line is printed to the console with its level.
using System;

namespace UnityEngine
{
    /// <summary>Log output: each call prints one line to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);

        private static void Write(string level, object message)
        {
            Console.WriteLine("[" + level + "] " + (message == null ? "Null" : message.ToString()));
        }
    }
}
