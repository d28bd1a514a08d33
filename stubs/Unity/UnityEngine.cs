// Stand-in for the Unity Engine API (part of the Unity Editor host, not rebuilt): the members the Lumin
// sources call, plain and in memory. Logs go to the console; each IMGUI control prints one line.
using System;
using System.IO;
using UnityEditor;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor }

    public enum TextAnchor { MiddleCenter }

    public static class Application
    {
        /// The Editor works in the project root.
        public static string dataPath => Directory.GetCurrentDirectory().Replace('\\', '/') + "/Assets";

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsEditor :
            OperatingSystem.IsMacOS() ? RuntimePlatform.OSXEditor : RuntimePlatform.LinuxEditor;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
    }

    public struct Color
    {
        public float r, g, b, a;
        public static Color yellow => new Color { r = 1, g = 0.92f, b = 0.016f, a = 1 };
    }

    public class GUIContent
    {
        public string text;
        public string tooltip;
        public GUIContent(string text, string tooltip = "") { this.text = text; this.tooltip = tooltip; }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyleState normal = new GUIStyleState();
        public int fontSize;
        public TextAnchor alignment;
        public GUIStyle() { }
        /// <summary>
        /// Copies only the text color, font size and alignment, into this style's own state object,
        /// while Unity's copy constructor copies every property of the style.
        /// </summary>
        public GUIStyle(GUIStyle other) { normal.textColor = other.normal.textColor; fontSize = other.fontSize; alignment = other.alignment; }
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public static Color backgroundColor;
        /// <summary>
        /// Empty body: no keyboard focus moves, unlike Unity, which gives focus to the named
        /// control.
        /// </summary>
        public static void FocusControl(string name) { }
    }

    public static class GUILayout
    {
        public class HorizontalScope : IDisposable
        {
            public void Dispose() { }
        }

        /// <summary>
        /// Layout calls and scopes do nothing here, while Unity groups the controls drawn between
        /// them into a row.
        /// </summary>
        public static void BeginHorizontal() { }
        public static void EndHorizontal() { }
        public static void FlexibleSpace() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption MinWidth(float width) => new GUILayoutOption();

        public static void Label(string text, params GUILayoutOption[] options) => EditorHost.Label(text);

        public static bool Button(string text, GUIStyle style) => Button(text);
        public static bool Button(string text, params GUILayoutOption[] options) => EditorHost.Control(text, false, bool.Parse);
    }
}
