// Stand-in for the Unity engine: UnityEngine.Debug, printing to Engine.Out (lines drawn nowhere).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild
        {
            get { return Engine.DevelopmentBuild; }
        }

        public static void Log(object message)
        {
            Engine.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogFormat(string format, params object[] args)
        {
            Log(string.Format(format, args));
        }

        public static void LogWarning(object message)
        {
            Log("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Log("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        /// <summary>
        /// Prints at most three stack frames and leaves out System ones, while Unity logs the whole
        /// stack trace.
        /// </summary>
        public static void LogException(Exception exception)
        {
            string[] stack = (exception.StackTrace ?? "").Split('\n');
            string text = "Exception: " + exception.GetType().Name + ": " + exception.Message;
            int shown = 0;
            foreach (string line in stack)
            {
                string l = line.Trim();
                if (l.Length > 0 && shown < 3 && !l.StartsWith("at System.") && !l.Contains("InvokeStub_"))
                {
                    text += "\n  " + l;
                    shown++;
                }
            }
            Log(text);
        }

        /// <summary>
        /// These Draw methods draw nothing, unlike Unity, which shows the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }
}
