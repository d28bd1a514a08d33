/*
 * Adds a Lumin SDK path entry to the External Tools preferences page. The path is held in a field
 * from ReadPreferences to WritePreferences. Edits made in the text field or the browse dialog
 * reach UserBuildSettings.SDKPath only when the preferences window writes them. An error box shows
 * while the held path fails SDK validation.
 */
using UnityEditor;
using UnityEditor.Modules;
using System;

using UnityEditor.Lumin.Utils;

using UnityEngine;
using UnityEditor.Lumin;

namespace UnityEditor.Lumin
{
    internal class LuminPreferenceWindowExtension : IPreferenceWindowExtension
    {
        public static readonly GUIContent kSdkWarningMsg = EditorGUIUtility.TrTextContent("Lumin SDK not found");
        string m_LuminSdkPath = "";

        public void ReadPreferences()
        {
            m_LuminSdkPath = UserBuildSettings.SDKPath;
        }

        public void WritePreferences()
        {
            UserBuildSettings.SDKPath = m_LuminSdkPath;
        }

        public bool HasExternalApplications()
        {
            return true;
        }

        public void ShowExternalApplications()
        {
            EditorGUILayout.LabelField(EditorGUIUtility.TrTextContent("Lumin"), EditorStyles.boldLabel);

            GUILayout.BeginHorizontal();
            GUILayout.Label("SDK", GUILayout.MinWidth(30));
            // Typed text is taken without validation; only the error box below shows that a typed
            // value is invalid.
            m_LuminSdkPath = EditorGUILayout.TextField(m_LuminSdkPath);
            if (GUILayout.Button("Browse", EditorStyles.miniButton))
            {
                string result = EditorUtility.OpenFolderPanel("Lumin SDK Location", m_LuminSdkPath, "");
                if (!String.IsNullOrEmpty(result))
                {
                    // Focus is cleared so that a focused text field does not keep showing its own
                    // edit text over the new path.
                    GUI.FocusControl(null);
                    // A browsed folder replaces the path only if it differs from the current one
                    // and passes SDK validation. An invalid choice is dropped without a message
                    // and the old path stays.
                    if (String.Compare(m_LuminSdkPath, result) != 0)
                    {
                        if (SDK.IsPathValid(result))
                        {
                            m_LuminSdkPath = result;
                        }
                    }
                }
            }
            GUILayout.EndHorizontal();

            if (!SDK.IsPathValid(m_LuminSdkPath))
                UnityEditor.EditorGUILayout.HelpBox(kSdkWarningMsg.text, MessageType.Error, true);
        }
    }
}
