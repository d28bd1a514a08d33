/*
 * Draws the Lumin part of the editor's build window and writes each control's value straight back
 * into UserBuildSettings on every GUI pass. The constructor takes one snapshot of the installed
 * player variations as two parallel arrays: the variation keys and their display labels. This lets
 * the build-type popup index map directly onto a variation. ShowPlatformBuildOptions draws the
 * debugging options, an SDK error box and the variation popup. The popup appears only when the
 * stock development checkbox is hidden, and it also drives EditorUserBuildSettings.development.
 * ShowInternalPlatformBuildOptions adds the toggles for unpackaged output.
 */
using UnityEditor.Lumin.Utils;

using System.Collections.Generic;
using System.Linq;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.Lumin.Extensions
{
    internal class LuminBuildWindowEditorExtension : DefaultBuildWindowExtension
    {
        /// <summary>
        /// Parallel to m_VariationStrings: the key at index i belongs to the label at index i. Both
        /// are filled once in the constructor, so a variation installed later appears only in a new
        /// instance.
        /// </summary>
        private readonly LuminBuildVariation[] m_VariationKeys = null;
        private readonly GUIContent[] m_VariationStrings = null;

        public static readonly GUIContent kSdkWarningMsg = EditorGUIUtility.TrTextContent("The Lumin SDK has not been configured. Please set the Lumin SDK path in the External Tools section of the Preferences menu.");

        public LuminBuildWindowEditorExtension()
        {
            var installedVariationKeys = new List<LuminBuildVariation>();
            var installedVariationStrings = new List<GUIContent>();
            // Each variation is added to both lists in the same iteration, which keeps the two
            // arrays aligned by index.
            foreach (var variation in BuildHelper.GetInstalledVariations())
            {
                installedVariationKeys.Add(variation);
                installedVariationStrings.Add(EditorGUIUtility.TrTextContent(variation.ToString()));
            }
            m_VariationKeys = installedVariationKeys.ToArray();
            m_VariationStrings = installedVariationStrings.ToArray();
        }

        public override void ShowPlatformBuildOptions()
        {
            // For a development build the toggle is greyed out and the value is then forced to
            // true. A development build therefore always yields a debuggable package, whatever was
            // stored before.
            using (new UnityEditor.EditorGUI.DisabledScope(UserBuildSettings.isDevelopmentBuild))
            {
                UserBuildSettings.isPackageDebuggable =
                    EditorGUILayout.Toggle(new GUIContent("Debuggable Package", "Allow package to be debugged / profiled"), UserBuildSettings.isPackageDebuggable);

                if (UserBuildSettings.isDevelopmentBuild)
                    UserBuildSettings.isPackageDebuggable = true;
            }

            UserBuildSettings.launchWithDebugger =
                EditorGUILayout.Toggle(new GUIContent("Attach Native Debugger", "User must run gdb and connect to the port specified below"),
                    UserBuildSettings.launchWithDebugger);

            // The port is editable only while the native debugger toggle is on. The indent level
            // is raised and lowered in matching pairs so that later controls keep their
            // indentation.
            using (new UnityEditor.EditorGUI.DisabledScope(!UserBuildSettings.launchWithDebugger))
            {
                EditorGUI.indentLevel++;
                UserBuildSettings.debugPort =
                    EditorGUILayout.IntField(new GUIContent("Listen on Port", "Listen port for the debugger"), UserBuildSettings.debugPort);
                EditorGUI.indentLevel--;
            }

            if (!SDK.IsPathValid(UserBuildSettings.SDKPath))
                EditorGUILayout.HelpBox(kSdkWarningMsg.text, MessageType.Error, true);

            // The variation popup takes the place of the stock development checkbox and is drawn
            // only when that checkbox is hidden, which happens in a source build of the editor.
            if (!ShouldDrawDevelopmentPlayerCheckbox())
            {
                ShowBuildVariations();
            }
        }

        private void ShowBuildVariations()
        {
            if (m_VariationKeys.Length == 0)
            {
                EditorGUILayout.LabelField("No Lumin Player Variations appear to be installed!", EditorStyles.helpBox);
            }
            else
            {
                // If the stored variation is not installed, IndexOf returns -1 and the popup falls
                // back to index 0. The first installed variation is then selected and written back
                // on this same pass.
                var index = System.Array.IndexOf(m_VariationKeys, UserBuildSettings.buildVariation);
                index = EditorGUILayout.Popup(m_BuildTypeString, index != -1 ? index : 0, m_VariationStrings);
                UserBuildSettings.buildVariation = m_VariationKeys[index];
                // The development flag follows the variation: Release clears it, and any other
                // variation sets it.
                EditorUserBuildSettings.development = UserBuildSettings.buildVariation != LuminBuildVariation.Release;
            }
        }

        private static readonly GUIContent m_BuildTypeString = EditorGUIUtility.TrTextContent("Build Type");

        public override void ShowInternalPlatformBuildOptions()
        {
            GUILayout.FlexibleSpace();

            UserBuildSettings.copyUnpackagedPlayer =
                EditorGUILayout.Toggle(new GUIContent("Unpackaged Build", "Place build contents next to the application package"), UserBuildSettings.copyUnpackagedPlayer);

            // The Mabu option only matters when unpackaged output is on, so it is disabled
            // otherwise; its stored value is kept.
            using (new EditorGUI.DisabledScope(!UserBuildSettings.copyUnpackagedPlayer))
            {
                UserBuildSettings.copyMabuPackageFile = EditorGUILayout.Toggle(new GUIContent("Unpackaged Mabu File", "Place Mabu file in unpackaged folder"), UserBuildSettings.copyMabuPackageFile);
            }
        }

        /// <summary>
        /// Decides whether the stock development checkbox is drawn; when it is not,
        /// ShowPlatformBuildOptions draws the variation popup instead.
        /// </summary>
        public override bool ShouldDrawDevelopmentPlayerCheckbox()
        {
            return !Unsupported.IsSourceBuild();
        }

        public override bool ShouldDrawForceOptimizeScriptsCheckbox()
        {
            return true;
        }

        public override bool ShouldDrawScriptDebuggingCheckbox()
        {
            return false;
        }
    }
}
