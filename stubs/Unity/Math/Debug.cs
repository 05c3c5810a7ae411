// Stand-in for Unity's UnityEngine.Debug (engine not rebuilt): log calls print to standard output ("Warning: " / "Error: " prefixes); drawing is a no-op.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static string Text(object message) => message?.ToString() ?? "Null";

        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogException(Exception exception) => Console.WriteLine("Error: " + exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true) { }
    }
}
