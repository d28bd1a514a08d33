/*
 * Draws the Lumin sections of Player Settings: icon folders, identification, package signing and
 * channel-app configuration. It also reports capability flags. Each GUI method reads the current
 * PlayerSettings.Lumin value into a local, lets a text field or a file or folder dialog change it,
 * and writes it back on the same pass. TextFieldWithEmpty shows placeholder text for an empty
 * value and ignores that text when it comes back, so a placeholder is never stored. Folder paths
 * inside the project's Assets folder are rewritten to project-relative form before saving, and the
 * icon section ends with a warning if either folder is empty.
 */
using System;
using UnityEditor.Modules;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.Utils;
using UnityEngine;

namespace UnityEditor.Lumin.Extensions
{
    internal class LuminSettingsEditorExtension : DefaultPlayerSettingsEditorExtension
    {
        /// <summary>
        /// Default text used when a certificate file is not selected.
        /// </summary>
        private const string DefaultCertificateText = "<No Certificate>";
        /// <summary>
        /// Placeholder for an empty folder path; like the certificate placeholder,
        /// TextFieldWithEmpty never writes it into a setting.
        /// </summary>
        private const string DefaultFolderText = "<No Folder Selected>";

        private GUIStyle _warningStyle;
        /// <summary>
        /// Created on first read and then cached: a copy of the help-box style with yellow,
        /// centred, 12-point text, used for the icon warning.
        /// </summary>
        private GUIStyle warningStyle
        {
            get
            {
                if (_warningStyle == null)
                {
                    _warningStyle = new GUIStyle(EditorStyles.helpBox);
                    _warningStyle.normal.textColor = Color.yellow;
                    _warningStyle.fontSize = 12;
                    _warningStyle.alignment = TextAnchor.MiddleCenter;
                }
                return _warningStyle;
            }
            set
            {
                _warningStyle = value;
            }
        }

        public LuminSettingsEditorExtension() { }

        public override bool CanShowUnitySplashScreen()
        {
            return true;
        }

        public override bool HasIdentificationGUI()
        {
            return true;
        }

        public override bool UsesStandardIcons()
        {
            return false;
        }

        public override void IconSectionGUI()
        {
            string modelFolderPath = PlayerSettings.Lumin.iconModelFolderPath;
            string portalFolderPath = PlayerSettings.Lumin.iconPortalFolderPath;

            TextFieldWithEmpty("Icon Folder", DefaultFolderText, ref modelFolderPath);
            if (GUILayout.Button("...", GUILayout.Width(30)))
            {
                var selected = EditorUtility.OpenFolderPanel("Icon Folder", "", "");
                if (!string.IsNullOrEmpty(selected)) modelFolderPath = selected;
            }

            // Example: with Application.dataPath at /proj/Assets, the folder
            // /proj/Assets/Icons/Model is cut after dataPath plus the separator, giving
            // Icons/Model, and saved as Assets/Icons/Model. Math.Min keeps the cut inside the
            // string when the path equals dataPath exactly, which leaves an empty tail.
            if (PathHelper.ToPortablePath(modelFolderPath).StartsWith(Application.dataPath))
            {
                modelFolderPath = PathHelper.ToPortablePath(PathHelper.Combine("Assets", modelFolderPath.Substring(Math.Min(Application.dataPath.Length + 1, modelFolderPath.Length))));
            }

            PlayerSettings.Lumin.iconModelFolderPath = modelFolderPath;

            TextFieldWithEmpty("Portal Folder", DefaultFolderText, ref portalFolderPath);
            if (GUILayout.Button("...", GUILayout.Width(30)))
            {
                var selected = EditorUtility.OpenFolderPanel("Portal Folder", "", "");
                if (!string.IsNullOrEmpty(selected)) portalFolderPath = selected;
            }

            // Same project-relative rewrite as for the model folder.
            if (PathHelper.ToPortablePath(portalFolderPath).StartsWith(Application.dataPath))
            {
                portalFolderPath = PathHelper.ToPortablePath(PathHelper.Combine("Assets", portalFolderPath.Substring(Math.Min(Application.dataPath.Length + 1, portalFolderPath.Length))));
            }

            PlayerSettings.Lumin.iconPortalFolderPath = portalFolderPath;

            // Runs after both settings are stored, so the warning reflects the edits made on this
            // pass.
            ValidateIconSelections();
        }

        public override void IdentificationSectionGUI()
        {
            PlayerSettingsEditor.ShowApplicationIdentifierUI(
                playerSettingsEditor.serializedObject,
                BuildTargetGroup.Lumin,
                "Bundle Identifier",
                "'CFBundleIdentifier'",
                "Changed Lumin bundleIdentifier");
            PlayerSettings.Lumin.versionCode = EditorGUILayout.IntField("Version Code", PlayerSettings.Lumin.versionCode);
            // The version name has surrounding whitespace trimmed on every pass before it is
            // stored.
            PlayerSettings.Lumin.versionName =
                EditorGUILayout.TextField("Version Name", PlayerSettings.Lumin.versionName).Trim();
        }

        public override void PublishSectionGUI(float h, float midWidth, float maxWidth)
        {
            PlayerSettings.Lumin.signPackage = EditorGUILayout.Toggle(new GUIContent("Sign Package", "App will be signed using the provided certificate"), PlayerSettings.Lumin.signPackage);

            // With signing off, the certificate controls are disabled but the stored path is kept.
            using (new EditorGUI.DisabledScope(!PlayerSettings.Lumin.signPackage))
            {
                string certPath = PlayerSettings.Lumin.certificatePath;

                TextFieldWithEmpty("ML Certificate", DefaultCertificateText, ref certPath);

                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.FlexibleSpace();

                    if (GUILayout.Button("...", GUILayout.Width(30)))
                    {
                        // The dialog opens at the current certificate path and lists only files
                        // with the cert extension.
                        var selected = EditorUtility.OpenFilePanelWithFilters("ML Certificate", certPath, new[] { "FileType", "cert" });
                        if (!string.IsNullOrEmpty(selected)) certPath = selected;
                    }
                }

                PlayerSettings.Lumin.certificatePath = certPath;
            }
        }

        /// <summary>
        /// The value changes only when the field returns something other than the placeholder.
        /// Clearing the field stores an empty string, which shows the placeholder on the next pass,
        /// while typing the exact placeholder text is ignored.
        /// </summary>
        private void TextFieldWithEmpty(string caption, string empty, ref string value)
        {
            var localValue = value;
            var text = !string.IsNullOrEmpty(localValue) ? localValue : empty;
            localValue = EditorGUILayout.TextField(caption, text).Trim();
            if (localValue != null && localValue != empty)
            {
                value = localValue;
            }
        }

        /// <summary>
        /// Warns when either icon folder is empty. The background colour is restored afterwards so
        /// later controls are not tinted.
        /// </summary>
        void ValidateIconSelections()
        {
            if (string.IsNullOrEmpty(PlayerSettings.Lumin.iconModelFolderPath) ||
                string.IsNullOrEmpty(PlayerSettings.Lumin.iconPortalFolderPath))
            {
                var origBackgroundColor = GUI.backgroundColor;
                using (new GUILayout.HorizontalScope())
                {
                    GUI.backgroundColor = Color.yellow;
                    EditorGUILayout.LabelField("Your icon is not properly configured!", warningStyle);
                }
                GUI.backgroundColor = origBackgroundColor;
            }
        }

        public override void ConfigurationSectionGUI()
        {
            PlayerSettings.Lumin.isChannelApp = EditorGUILayout.Toggle(new GUIContent("Channel App", "App will appear in the channel launcher instead of icon grid"), PlayerSettings.Lumin.isChannelApp);
        }

        public override bool SupportsCustomLightmapEncoding()
        {
            return true;
        }
    }
}
