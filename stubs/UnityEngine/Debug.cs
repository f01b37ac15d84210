// Stand-in for UnityEngine.Debug (Unity 4 API): logs to stderr; errors and exceptions are also kept for the tests.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Errors and exceptions logged since the engine was reset (not part of Unity's API).</summary>
        public static readonly List<string> errors = new List<string>();

        public static void Log(object message) { System.Console.Error.WriteLine(message); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogError(object message) { errors.Add("" + message); Log("Error: " + message); }
        public static void LogException(System.Exception exception) { errors.Add(exception.ToString()); Log("Exception: " + exception); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
