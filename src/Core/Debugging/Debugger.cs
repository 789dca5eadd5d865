using UnityEngine;

namespace Core.Debugging
{
    public static class Debugger
    {
        public enum Severity
        {
            MESSAGE,
            WARNING,
            ERROR
        }

        /// <summary>
        /// Writes the message to Unity's log at the given severity; channel tags the line.
        /// </summary>
        public static void Log(string message, Severity severity, int channel)
        {
            string line = "[" + channel + "] " + message;
            switch (severity)
            {
                case Severity.WARNING:
                    Debug.LogWarning(line);
                    break;
                case Severity.ERROR:
                    Debug.LogError(line);
                    break;
                default:
                    Debug.Log(line);
                    break;
            }
        }
    }
}
