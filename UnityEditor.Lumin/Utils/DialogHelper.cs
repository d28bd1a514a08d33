/*
 * Shows modal dialogs during a build. Fatal shows the error, then throws with the cause as inner
 * exception, so the build still stops. Prompt can log its message first and returns true when the
 * ok button is pressed.
 */
using System;

namespace UnityEditor.Lumin.Utils
{
    static class DialogHelper
    {
        public const string ConsoleMessage = "\nSee the Console for details.";

        /// Shows the error dialog and ends the build.
        public static void Fatal(string title, string message, Exception exception)
        {
            EditorUtility.DisplayDialog(title, message, "OK");
            throw new Exception(message, exception);
        }

        public static bool Prompt(string title, string message, string ok, string cancel, bool logMessage)
        {
            if (logMessage)
                UnityEngine.Debug.Log(message);
            return EditorUtility.DisplayDialog(title, message, ok, cancel);
        }
    }
}
