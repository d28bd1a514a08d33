/*
 * Supplies Lumin plugin-importer behaviour: an empty set of platform properties, the relative path
 * a plugin gets in a build, and a check for duplicate names across all plugins that target Lumin.
 * The collision check groups plugins by file name in a dictionary. It logs every pair that shares
 * a name and returns true if it found at least one pair.
 */
using System.IO;
using System.Collections.Generic;
using UnityEditor;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.Lumin.Extensions
{
    internal class LuminPluginImporterExtension : DefaultPluginImporterExtension
    {
        public LuminPluginImporterExtension() : base(GetProperties()) {}

        /// <summary>
        /// Returns an empty array, so the base class starts with no per-platform properties for
        /// this importer.
        /// </summary>
        private static DefaultPluginImporterExtension.Property[] GetProperties()
        {
            var properties = new List<DefaultPluginImporterExtension.Property>();
            return properties.ToArray();
        }

        public override void OnPlatformSettingsGUI(PluginImporterInspector inspector)
        {
            // Properties are refreshed from the inspector before the first draw. The change check
            // around the loop marks the importer as modified when any property's GUI edits a
            // value.
            if (!propertiesRefreshed)
                RefreshProperties(inspector);

            EditorGUI.BeginChangeCheck();
            foreach (var p in properties)
            {
                p.OnGUI(inspector);
            }
            if (EditorGUI.EndChangeCheck())
                hasModified = true;
        }

        /// <summary>
        /// Example: a plugin at Assets/Plugins/libfoo.so becomes Lumin/libfoo.so when platformName
        /// names the Lumin target, and plain libfoo.so for any other target.
        /// </summary>
        public override string CalculateFinalPluginPath(string platformName, PluginImporter imp)
        {
            BuildTarget target = BuildPipeline.GetBuildTargetByName(platformName);
            return target switch
            {
                BuildTarget.Lumin => Path.Combine("Lumin", Path.GetFileName(imp.assetPath)),
                _ => Path.GetFileName(imp.assetPath),
            };
        }

        public override bool CheckFileCollisions(string buildTargetName)
        {
            var hasCollisions = false;

            // Find plugins with same name and same architecture
            var plugins = new Dictionary<string, List<PluginInfo>>();
            // Each plugin is compared only with earlier plugins of the same file name. With three
            // plugins named libfoo.so, the second logs one error and the third logs two, so each
            // conflicting pair is logged once.
            foreach (var plugin in PluginImporter.GetImporters(BuildTarget.Lumin))
            {
                var pluginInfo = new PluginInfo(buildTargetName, plugin);

                List<PluginInfo> list;
                if (plugins.TryGetValue(pluginInfo.assetName, out list))
                {
                    foreach (var p in list)
                    {
                        if (!pluginInfo.ConflictsWith(p))
                            continue;
                        Debug.LogError($"Found plugins with same names and architectures, {pluginInfo.assetPath} and {p.assetPath}. Delete the duplicate.");
                        hasCollisions = true;
                    }
                }
                else
                    plugins[pluginInfo.assetName] = list = new List<PluginInfo>();

                // The plugin is added only after the comparison, so it is never compared with
                // itself. For a new name, list is the empty list just stored in the dictionary.
                list.Add(pluginInfo);
            }

            return hasCollisions;
        }

        private struct PluginInfo
        {
            public readonly string assetName;
            public readonly string assetPath;

            public PluginInfo(string buildTargetName, PluginImporter plugin)
            {
                assetPath = plugin.assetPath;
                assetName = Path.GetFileName(plugin.assetPath);
            }

            /// <summary>
            /// Two plugins conflict when their file names are equal by ordinal, case-sensitive
            /// string comparison, whatever folders they sit in.
            /// </summary>
            public bool ConflictsWith(PluginInfo other)
            {
                return assetName == other.assetName;
            }
        }
    }
}
