/*
 * Registers the Lumin platform with the editor's module system by supplying its target names, a
 * compilation extension, the scripting backend, a build postprocessor, a device and editor UI
 * extensions. The build window, plugin importer, settings and preference extensions are created on
 * first request and then reused for the life of the TargetExtension instance. The postprocessor,
 * scripting implementations and device are newly constructed on every call.
 * LuminBuildPostprocessor gives packages the "mpk" extension, decides whether a build is
 * incremental, and hands the actual work to PostProcessLumin. ScriptingImplementations reports
 * IL2CPP as the only supported and enabled backend.
 */
using System;
using System.Xml.Linq;
using UnityEditor.Lumin.Extensions;
using UnityEditor.Modules;

namespace UnityEditor.Lumin
{
    class TargetExtension : DefaultPlatformSupportModule
    {
        public TargetExtension()
        {
            compilationExtension = new LuminCompilationExtension();
        }

        public override string[] AssemblyReferencesForUserScripts { get { return new string[0]; } }
        public override string       JamTarget { get { return "LuminEditorExtensions"; } }
        public override string       TargetName { get { return "Lumin"; } }

        public override IScriptingImplementations CreateScriptingImplementations()
        {
            return new ScriptingImplementations();
        }

        /// <summary>
        /// Unlike the UI extensions below, a fresh postprocessor is returned on each call.
        /// </summary>
        public override IBuildPostprocessor CreateBuildPostprocessor()
        {
            return new LuminBuildPostprocessor();
        }

        LuminBuildWindowEditorExtension buildEditor;
        public override IBuildWindowExtension CreateBuildWindowExtension()
        {
            return GetOrCreate<LuminBuildWindowEditorExtension, IBuildWindowExtension>(ref buildEditor);
        }

        LuminPluginImporterExtension    pluginImporterExtension;
        public override IPluginImporterExtension CreatePluginImporterExtension()
        {
            return GetOrCreate<global::UnityEditor.Lumin.Extensions.LuminPluginImporterExtension, IPluginImporterExtension>(ref pluginImporterExtension);
        }

        LuminSettingsEditorExtension    settingsEditor;
        public override ISettingEditorExtension CreateSettingsEditorExtension()
        {
            return GetOrCreate<global::UnityEditor.Lumin.Extensions.LuminSettingsEditorExtension, ISettingEditorExtension>(ref settingsEditor);
        }

        LuminPreferenceWindowExtension preferenceWindowExtension;
        public override IPreferenceWindowExtension CreatePreferenceWindowExtension()
        {
            return GetOrCreate<global::UnityEditor.Lumin.LuminPreferenceWindowExtension, IPreferenceWindowExtension>(ref preferenceWindowExtension);
        }

        /// <summary>
        /// The device id is ignored, and every call yields a new LuminDevice.
        /// </summary>
        public override IDevice CreateDevice(string id) => new LuminDevice();

        /// <summary>
        /// Lazily constructs TClass into the caller's field on the first call and returns that same
        /// object on later calls. The constraint TClass : TIface lets the cached concrete object be
        /// returned as its interface.
        /// </summary>
        TIface GetOrCreate<TClass, TIface>(ref TClass localStorage) where TClass : TIface, new()
        {
            if (localStorage == null)
                localStorage = new TClass();
            return localStorage;
        }
    }

    class LuminBuildPostprocessor : DefaultBuildPostprocessor
    {
        public LuminBuildPostprocessor() {}

        public override string GetExtension(BuildTarget target, BuildOptions options)
        {
            return "mpk";
        }

        public override void PostProcess(BuildPostProcessArgs args)
        {
            bool incrementalBuild = false;

            // A build counts as incremental only when both BuildScriptsOnly and Development are
            // set. For example, a scripts-only release build still runs the full pipeline.
            if(((args.options & BuildOptions.BuildScriptsOnly) != 0) && ((args.options & BuildOptions.Development) != 0))
            {
                incrementalBuild = true;
            }
            
            // A new PostProcessLumin is created per build, so its task queue and context start
            // fresh each time.
            var processor = new PostProcessLumin();
            processor.PostProcess(args, incrementalBuild);
        }

        public override void LaunchPlayer(BuildLaunchPlayerArgs args)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Support install in builds folder
        /// </summary>
        public override bool SupportsInstallInBuildFolder()
        {
            return true;
        }
    }

    class ScriptingImplementations : IScriptingImplementations
    {
        /// <summary>
        /// The IL2CPP compiler configuration is not offered as a user choice for this target.
        /// </summary>
        public bool AllowIL2CPPCompilerConfigurationSelection()
        {
            return false;
        }

        public ScriptingImplementation[] Supported()
        {
            return new ScriptingImplementation[] { ScriptingImplementation.IL2CPP };
        }

        public ScriptingImplementation[] Enabled()
        {
            return new ScriptingImplementation[] { ScriptingImplementation.IL2CPP };
        }
    }
}
