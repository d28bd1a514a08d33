// Stand-in for the Unity Editor's platform module interfaces (the host program, not rebuilt): what a
// platform module derives from and what the Editor calls on the extensions it creates.
using System;
using UnityEditor.Build.Reporting;

namespace UnityEditor.Modules
{
    public interface ICompilationExtension { }

    public class DefaultCompilationExtension : ICompilationExtension { }

    public interface IScriptingImplementations
    {
        bool AllowIL2CPPCompilerConfigurationSelection();
        ScriptingImplementation[] Supported();
        ScriptingImplementation[] Enabled();
    }

    public struct RemoteAddress
    {
        public string ip;
        public int port;
    }

    public interface IDevice
    {
        RemoteAddress StartRemoteSupport();
        void StopRemoteSupport();
        RemoteAddress StartPlayerConnectionSupport();
        void StopPlayerConnectionSupport();
    }

    public class BuildPostProcessArgs
    {
        public BuildTarget target;
        public string stagingArea;
        public string stagingAreaData;
        public string stagingAreaDataManaged;
        public string playerPackage;
        public string installPath;
        public BuildOptions options;
        public RuntimeClassRegistry usedClassRegistry;
        public BuildReport report;
    }

    public class BuildLaunchPlayerArgs { }

    public interface IBuildPostprocessor
    {
        string GetExtension(BuildTarget target, BuildOptions options);
        void PostProcess(BuildPostProcessArgs args);
        void LaunchPlayer(BuildLaunchPlayerArgs args);
        bool SupportsInstallInBuildFolder();
    }

    public abstract class DefaultBuildPostprocessor : IBuildPostprocessor
    {
        public abstract string GetExtension(BuildTarget target, BuildOptions options);
        public abstract void PostProcess(BuildPostProcessArgs args);
        public virtual void LaunchPlayer(BuildLaunchPlayerArgs args) { }
        public virtual bool SupportsInstallInBuildFolder() => false;
    }

    public interface IBuildWindowExtension
    {
        void ShowPlatformBuildOptions();
        void ShowInternalPlatformBuildOptions();
        bool ShouldDrawDevelopmentPlayerCheckbox();
        bool ShouldDrawForceOptimizeScriptsCheckbox();
        bool ShouldDrawScriptDebuggingCheckbox();
    }

    public abstract class DefaultBuildWindowExtension : IBuildWindowExtension
    {
        public virtual void ShowPlatformBuildOptions() { }
        public virtual void ShowInternalPlatformBuildOptions() { }
        public virtual bool ShouldDrawDevelopmentPlayerCheckbox() => true;
        public virtual bool ShouldDrawForceOptimizeScriptsCheckbox() => false;
        public virtual bool ShouldDrawScriptDebuggingCheckbox() => true;
    }

    public interface IPluginImporterExtension
    {
        void OnPlatformSettingsGUI(PluginImporterInspector inspector);
        string CalculateFinalPluginPath(string platformName, PluginImporter imp);
        bool CheckFileCollisions(string buildTargetName);
    }

    public class DefaultPluginImporterExtension : IPluginImporterExtension
    {
        public class Property
        {
            public virtual void OnGUI(PluginImporterInspector inspector) { }
        }

        protected Property[] properties;
        protected bool hasModified;
        protected bool propertiesRefreshed;

        public DefaultPluginImporterExtension(Property[] properties) { this.properties = properties; }

        /// <summary>
        /// Only sets the flag here. Unity's version also reloads each property's value from the
        /// inspector before setting it.
        /// </summary>
        protected void RefreshProperties(PluginImporterInspector inspector) { propertiesRefreshed = true; }

        /// <summary>
        /// Empty in this stub. Unity's default draws each property's OnGUI, refreshing the
        /// properties first, and marks the extension modified when a value changes.
        /// </summary>
        public virtual void OnPlatformSettingsGUI(PluginImporterInspector inspector) { }
        public virtual string CalculateFinalPluginPath(string platformName, PluginImporter imp) => imp.assetPath;
        /// <summary>
        /// Always false in this stub. Unity's default extension looks for compatible plugins
        /// sharing a file name for the target, logs them and returns true when it finds any.
        /// </summary>
        public virtual bool CheckFileCollisions(string buildTargetName) => false;
    }

    public interface ISettingEditorExtension
    {
        bool CanShowUnitySplashScreen();
        bool HasIdentificationGUI();
        bool UsesStandardIcons();
        void IconSectionGUI();
        void IdentificationSectionGUI();
        void PublishSectionGUI(float h, float midWidth, float maxWidth);
        void ConfigurationSectionGUI();
        bool SupportsCustomLightmapEncoding();
    }

    public abstract class DefaultPlayerSettingsEditorExtension : ISettingEditorExtension
    {
        protected PlayerSettingsEditor playerSettingsEditor { get; } = new PlayerSettingsEditor();

        public virtual bool CanShowUnitySplashScreen() => false;
        public virtual bool HasIdentificationGUI() => false;
        public virtual bool UsesStandardIcons() => true;
        public virtual void IconSectionGUI() { }
        public virtual void IdentificationSectionGUI() { }
        public virtual void PublishSectionGUI(float h, float midWidth, float maxWidth) { }
        public virtual void ConfigurationSectionGUI() { }
        public virtual bool SupportsCustomLightmapEncoding() => false;
    }

    public interface IPreferenceWindowExtension
    {
        void ReadPreferences();
        void WritePreferences();
        bool HasExternalApplications();
        void ShowExternalApplications();
    }

    /// What the Editor looks for in a platform's assembly and creates.
    public abstract class DefaultPlatformSupportModule
    {
        protected ICompilationExtension compilationExtension;

        public abstract string TargetName { get; }
        public abstract string JamTarget { get; }
        public virtual string[] AssemblyReferencesForUserScripts => new string[0];

        public virtual ICompilationExtension CreateCompilationExtension() => compilationExtension ?? new DefaultCompilationExtension();
        public virtual IScriptingImplementations CreateScriptingImplementations() => null;
        public virtual IBuildPostprocessor CreateBuildPostprocessor() => null;
        public virtual IBuildWindowExtension CreateBuildWindowExtension() => null;
        public virtual IPluginImporterExtension CreatePluginImporterExtension() => null;
        public virtual ISettingEditorExtension CreateSettingsEditorExtension() => null;
        public virtual IPreferenceWindowExtension CreatePreferenceWindowExtension() => null;
        public virtual IDevice CreateDevice(string id) => throw new NotSupportedException();
    }
}
