// Stand-in for the Unity Editor API (the host program, not rebuilt): the members the Lumin sources call.
// Settings live in memory for the process, and a host may keep them in a project's file between runs
// (EditorHost.LoadSettings/SaveSettings); each IMGUI control prints `label: value` and returns the value
// it was given, unless the host queued what the user does with it (EditorHost.Queue).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    /// What the host (the example, a test) tells the stand-in: the user's next actions and the installation.
    public static class EditorHost
    {
        static readonly Dictionary<string, Queue<string>> s_Input = new Dictionary<string, Queue<string>>();
        static string s_LastLabel;
        internal static int disabled;
        internal static bool changed;

        /// The Lumin player package folder (BuildPipeline.GetPlaybackEngineDirectory).
        public static string playbackEngineDirectory;
        public static bool sourceBuild;
        public static readonly List<string> vrEnabledDevices = new List<string>();

        /// The user's next action on the control with this label: a value typed, a toggle set ("true"),
        /// a popup option chosen (its text), a button clicked ("true"), a path picked or a dialog answer.
        public static void Queue(string label, string value)
        {
            if (!s_Input.TryGetValue(label, out var queue))
                s_Input[label] = queue = new Queue<string>();
            queue.Enqueue(value);
        }

        /// Forgets the settings and the queued input, as a new project in a new Editor.
        public static void Reset()
        {
            s_Input.Clear();
            EditorPrefs.s_Values.Clear();
            EditorUserBuildSettings.s_Values.Clear();
            EditorUserBuildSettings.development = false;
            PlayerSettings.Reset();
            sourceBuild = false;
            vrEnabledDevices.Clear();
        }

        /// The settings kept besides EditorPrefs and the platform settings: static fields and properties.
        static IEnumerable<MemberInfo> KeptMembers() => new MemberInfo[]
        {
            typeof(EditorUserBuildSettings).GetField(nameof(EditorUserBuildSettings.development)),
            typeof(PlayerSettings).GetProperty(nameof(PlayerSettings.productName)),
            typeof(PlayerSettings).GetProperty(nameof(PlayerSettings.applicationIdentifier)),
        }.Concat(typeof(PlayerSettings.Lumin).GetFields());

        static string Key(MemberInfo member) => member.DeclaringType.Name + "\t" + member.Name;

        /// Writes the project's settings to a plain text file, one `kind<TAB>name<TAB>value` line each.
        public static void SaveSettings(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, EditorPrefs.s_Values.Select(p => $"EditorPrefs\t{p.Key}\t{p.Value}")
                .Concat(EditorUserBuildSettings.s_Values.Select(p => $"PlatformSettings\t{p.Key}\t{p.Value}"))
                .Concat(KeptMembers().Select(m => $"{Key(m)}\t{(m is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)m).GetValue(null))}")));
        }

        /// Reads what SaveSettings wrote, if the file is there, as the Editor does when it opens a project.
        public static void LoadSettings(string path)
        {
            var members = KeptMembers().ToDictionary(Key);
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var parts = line.Split('\t', 3);
                var member = members.GetValueOrDefault(parts[0] + "\t" + parts[1]);
                if (parts[0] == "EditorPrefs")
                    EditorPrefs.s_Values[parts[1]] = parts[2];
                else if (parts[0] == "PlatformSettings")
                    EditorUserBuildSettings.s_Values[parts[1]] = parts[2];
                else if (member is FieldInfo field)
                    field.SetValue(null, Convert.ChangeType(parts[2], field.FieldType));
                else
                    ((PropertyInfo)member).SetValue(null, parts[2]);
            }
        }

        internal static void Label(string text)
        {
            s_LastLabel = text;
            Console.WriteLine(text);
        }

        /// The user's next action on an enabled control with this label, if one was queued.
        internal static string Take(string label) =>
            disabled == 0 && s_Input.TryGetValue(label, out var queue) && queue.Count > 0 ? queue.Dequeue() : null;

        internal static T Control<T>(string label, T value, Func<string, T> parse, string choices = "")
        {
            label ??= s_LastLabel;
            if (Take(label) is string input)
            {
                var typed = parse(input);
                changed |= !Equals(typed, value);
                value = typed;
            }
            Console.WriteLine($"{label}: {value}{choices}");
            return value;
        }
    }

    public enum MessageType { Info, Warning, Error }

    public static class EditorStyles
    {
        public static readonly GUIStyle boldLabel = new GUIStyle();
        public static readonly GUIStyle miniButton = new GUIStyle();
        public static readonly GUIStyle helpBox = new GUIStyle();
    }

    public static class EditorGUIUtility
    {
        public static GUIContent TrTextContent(string text) => new GUIContent(text);
    }

    public static class EditorGUI
    {
        static readonly Stack<bool> s_ChangeChecks = new Stack<bool>();
        /// <summary>
        /// Nothing reads this in the stub, so controls are not indented as they are in Unity.
        /// </summary>
        public static int indentLevel;

        public struct DisabledScope : IDisposable
        {
            readonly bool m_Disabled;
            public DisabledScope(bool disabled) { m_Disabled = disabled; if (disabled) EditorHost.disabled++; }
            public void Dispose() { if (m_Disabled) EditorHost.disabled--; }
        }

        public static void BeginChangeCheck()
        {
            s_ChangeChecks.Push(EditorHost.changed);
            EditorHost.changed = false;
        }

        public static bool EndChangeCheck()
        {
            var changed = EditorHost.changed;
            EditorHost.changed = s_ChangeChecks.Pop() || changed;
            return changed;
        }
    }

    public static class EditorGUILayout
    {
        public static void LabelField(GUIContent label, GUIStyle style) => EditorHost.Label(label.text);
        public static void LabelField(string label, GUIStyle style) => EditorHost.Label(label);
        public static void HelpBox(string message, MessageType type, bool wide) => Console.WriteLine($"{type}: {message}");

        /// <summary>
        /// An unlabeled field prints, and takes queued input, under the last label shown, a pairing
        /// that Unity does not make.
        /// </summary>
        public static string TextField(string text) => EditorHost.Control(null, text, s => s);
        public static string TextField(string label, string text) => EditorHost.Control(label, text, s => s);
        public static int IntField(string label, int value) => EditorHost.Control(label, value, s => int.TryParse(s, out var typed) ? typed : value);
        public static int IntField(GUIContent label, int value) => IntField(label.text, value);
        public static bool Toggle(GUIContent label, bool value) => EditorHost.Control(label.text, value, bool.Parse);

        public static int Popup(GUIContent label, int selectedIndex, GUIContent[] displayedOptions)
        {
            var options = displayedOptions.Select(o => o.text).ToList();
            var chosen = EditorHost.Control(label.text, options[selectedIndex], s => s, $" (of {string.Join(", ", options)})");
            // A queued text that is not one of the options gives -1, an index that Unity's popup
            // cannot return when the user picks from its list.
            return options.IndexOf(chosen);
        }
    }

    public static class EditorUtility
    {
        /// <summary>
        /// No panel opens: without queued input the result is empty, as Unity returns when the user
        /// cancels the panel.
        /// </summary>
        public static string OpenFolderPanel(string title, string folder, string defaultName) => EditorHost.Control(title, "", s => s);
        public static string OpenFilePanelWithFilters(string title, string directory, string[] filters) => EditorHost.Control(title, "", s => s);

        public static bool DisplayDialog(string title, string message, string ok, string cancel = "")
        {
            Console.WriteLine($"[{title}] {message}");
            // No dialog is shown: without a queued answer it returns true, as if ok were pressed,
            // while Unity waits for the user's choice.
            return EditorHost.Take(title) is string answer ? bool.Parse(answer) : true;
        }

        public static void DisplayProgressBar(string title, string info, float progress) => Console.WriteLine($"{progress:P0} {title}: {info}");
    }

    public static class EditorPrefs
    {
        /// <summary>
        /// These values live only in memory for the process and outlast it only through
        /// EditorHost.SaveSettings, while Unity keeps EditorPrefs on the machine across sessions
        /// and projects.
        /// </summary>
        internal static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();
        public static string GetString(string key) => s_Values.TryGetValue(key, out var value) ? value : "";
        public static void SetString(string key, string value) => s_Values[key] = value;
    }

    public static class EditorUserBuildSettings
    {
        internal static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();
        public static bool development;
        public static string GetPlatformSettings(string platformName, string name) => s_Values.TryGetValue(platformName + "/" + name, out var value) ? value : "";
        public static void SetPlatformSettings(string platformName, string name, string value) => s_Values[platformName + "/" + name] = value;
    }

    public static class PlayerSettings
    {
        static string s_ProductName, s_ApplicationIdentifier;

        /// A new project's: the project folder's name.
        public static string productName
        {
            get => s_ProductName ??= Path.GetFileName(Directory.GetCurrentDirectory());
            set => s_ProductName = value;
        }

        public static string applicationIdentifier
        {
            get => s_ApplicationIdentifier ??= "com.DefaultCompany." + productName.Replace(" ", "");
            set => s_ApplicationIdentifier = value;
        }

        /// <summary>
        /// The target group is ignored, so every platform shares one identifier, while Unity keeps
        /// one per group.
        /// </summary>
        public static string GetApplicationIdentifier(BuildTargetGroup targetGroup) => applicationIdentifier;

        internal static void Reset()
        {
            s_ProductName = s_ApplicationIdentifier = null;
            Lumin.iconModelFolderPath = Lumin.iconPortalFolderPath = Lumin.certificatePath = "";
            Lumin.versionCode = 1;
            Lumin.versionName = "1.0";
            Lumin.signPackage = Lumin.isChannelApp = false;
        }

        public static class Lumin
        {
            public static string iconModelFolderPath = "", iconPortalFolderPath = "", certificatePath = "";
            public static int versionCode = 1;
            public static string versionName = "1.0";
            public static bool signPackage, isChannelApp;
        }
    }

    public class SerializedObject { }

    public class PlayerSettingsEditor
    {
        public SerializedObject serializedObject = new SerializedObject();

        public static void ShowApplicationIdentifierUI(SerializedObject serializedObject, BuildTargetGroup targetGroup, string label, string tooltip, string undoText)
        {
            PlayerSettings.applicationIdentifier = EditorGUILayout.TextField(label, PlayerSettings.GetApplicationIdentifier(targetGroup));
        }
    }

    public static class Unsupported
    {
        /// <summary>
        /// Reports the flag the host set, while Unity tells whether the running Editor was built
        /// from source.
        /// </summary>
        public static bool IsSourceBuild() => EditorHost.sourceBuild;
    }

    public static class FileUtil
    {
        public static void CopyFileOrDirectory(string source, string dest)
        {
            if (File.Exists(source))
            {
                File.Copy(source, dest);
                return;
            }
            var entries = Directory.GetFileSystemEntries(source);
            Directory.CreateDirectory(dest);
            foreach (var entry in entries)
                CopyFileOrDirectory(entry, Path.Combine(dest, Path.GetFileName(entry)));
        }

        public static bool DeleteFileOrDirectory(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
            else if (File.Exists(path))
                File.Delete(path);
            else
                return false;
            return true;
        }
    }
}
