// Stand-in for the Unity Editor's build pipeline (the host program, not rebuilt): targets, options,
// plugin importers and the build report types that the Lumin post-processor reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEditor
{
    public enum BuildTarget { NoTarget = -2, iOS = 9, Lumin = 39 }

    public enum BuildTargetGroup { Lumin = 28 }

    [Flags]
    public enum BuildOptions
    {
        None = 0,
        Development = 1 << 0,
        AutoRunPlayer = 1 << 2,
        InstallInBuildFolder = 1 << 6,
        ConnectWithProfiler = 1 << 8,
        BuildScriptsOnly = 1 << 15,
    }

    public enum ScriptingImplementation { Mono2x, IL2CPP }

    /// The classes the build found in use (kept for IL2CPP).
    public class RuntimeClassRegistry { }

    public static class BuildPipeline
    {
        public static string GetBuildTargetName(BuildTarget target) => target.ToString();

        public static BuildTarget GetBuildTargetByName(string name) =>
            Enum.TryParse(name, out BuildTarget target) ? target : BuildTarget.NoTarget;

        /// <summary>
        /// Returns the folder the host set, whatever the target and options, while Unity returns
        /// the installed playback engine folder of the given target.
        /// </summary>
        public static string GetPlaybackEngineDirectory(BuildTarget target, BuildOptions options) => EditorHost.playbackEngineDirectory;
    }

    public struct PluginDesc
    {
        public string pluginPath;
        public string architecture;
    }

    public class PluginImporterInspector { }

    public class PluginImporter
    {
        public string assetPath { get; private set; }

        /// <summary>
        /// Both checks always return true in this stub, while Unity answers from the compatibility
        /// that the plugin's import settings record.
        /// </summary>
        public bool GetCompatibleWithAnyPlatform() => true;
        public bool GetCompatibleWithPlatform(BuildTarget target) => true;

        /// One importer for each file under a Plugins folder below Assets/.
        public static PluginImporter[] GetImporters(BuildTarget target)
        {
            if (!Directory.Exists("Assets"))
                return new PluginImporter[0];
            // Files are chosen by a Plugins folder in their path, and the target is ignored, while
            // Unity lists the plugin importers that are compatible with the given target.
            return Directory.GetFiles("Assets", "*", SearchOption.AllDirectories)
                .Select(f => f.Replace('\\', '/'))
                .Where(f => !f.EndsWith(".meta") && f.Split('/').Contains("Plugins"))
                .OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => new PluginImporter { assetPath = f })
                .ToArray();
        }

        public static PluginDesc[] GetExtensionPlugins(BuildTarget target) => new PluginDesc[0];
    }
}

namespace UnityEditor.Build.Reporting
{
    public class BuildReport { }
}

namespace UnityEditor.Callbacks
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PostProcessBuildAttribute : Attribute { }
}

namespace UnityEditor.Utils
{
    public static class Paths
    {
        public static string Combine(params string[] components) => Path.Combine(components);
    }
}

namespace UnityEditorInternal.VR
{
    public static class VREditor
    {
        public static string[] GetVREnabledDevicesOnTarget(UnityEditor.BuildTarget target) => UnityEditor.EditorHost.vrEnabledDevices.ToArray();
    }
}

namespace Unity.BuildSystem.NativeProgram
{
    public enum OptimizationLevel { None, Size, Speed }
}
