/*
 * Defines a base for post-processing tasks and three concrete tasks that stage a build. BasicTask
 * supplies the progress event and a helper that raises it; subclasses provide Name and Execute.
 * BundlePluginsTask copies compatible native plugins into the staging data folder,
 * CopyResourcesTask copies the player's default resources there, and DebugBuildStateTask only logs
 * the build target and its enabled VR devices.
 */
using UnityEditor.Lumin.Utils;
using UnityEditorInternal;
using System.IO;
using UnityEditorInternal.VR;
using Debug = UnityEngine.Debug;
using System;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    abstract internal class BasicTask : IPostProcessorTask
    {
        public abstract void Execute(PostProcessorContext ctx);

        public event Action<IPostProcessorTask, ProgressUpdate> OnProgress;
        protected void EmitProgressUpdate(string msg, float progress)
        {
            // Raising the event with no handler attached would throw, so the call is skipped then.
            if (OnProgress != null)
            {
                OnProgress(this, new ProgressUpdate {
                    Message = msg,
                    PercentComplete = progress
                });
            }
        }

        public abstract string Name { get; }
    }

    internal class BundlePluginsTask : BasicTask
    {
        public BundlePluginsTask() { }

        public override void Execute(PostProcessorContext ctx)
        {
            BuildTarget buildTarget = ctx.BuildTarget;
            EmitProgressUpdate("Copy Native Plugins", 0);

            // Extension plugins are only logged; the copying is done by the importer loop below.
            foreach (PluginDesc extension in PluginImporter.GetExtensionPlugins(buildTarget))
            {
                UnityEngine.Debug.Log(string.Format("Extension Info: {0} ({1})", extension.pluginPath, extension.architecture.ToString()));
            } 
                        
            // Copy the files aligned with target build platform
            string destinationPluginsDirectory = PathHelper.Combine(ctx.StagingAreaData, "Plugins");
            // CreateDirectory does nothing if the folder exists, so a repeated build doesn't fail
            // here.
            Directory.CreateDirectory(destinationPluginsDirectory);

            foreach (PluginImporter imp in PluginImporter.GetImporters(buildTarget))
            {
                // Each compatible plugin is copied under its file name alone, so its source folder
                // structure is not kept under Plugins.
                if (imp.GetCompatibleWithAnyPlatform() || imp.GetCompatibleWithPlatform(buildTarget))
                {
                    FileUtil.CopyFileOrDirectory(imp.assetPath, Path.Combine(destinationPluginsDirectory, Path.GetFileName(imp.assetPath)));
                }
            }
        }

        public override string Name { get { return "Bundle Plugins"; } }
    }

    internal class CopyResourcesTask : BasicTask
    {
        public CopyResourcesTask() { }

        public override void Execute(PostProcessorContext ctx)
        {
            EmitProgressUpdate("Copy built-in resources", 0);
            // The Resources folder is created first so the copy below has a parent directory to
            // write into.
            Directory.CreateDirectory(PathHelper.Combine(ctx.StagingAreaData, "Resources"));
            FileUtil.CopyFileOrDirectory(PathHelper.Combine(ctx.PlayerPackage, "Data/Resources/unity default resources"), PathHelper.Combine(ctx.StagingAreaData, "Resources/unity default resources"));
        }

        public override string Name { get { return "Copy Resources"; } }
    }

    internal class DebugBuildStateTask : BasicTask
    {
        public DebugBuildStateTask() { }

        public override void Execute(PostProcessorContext ctx)
        {
            BuildTarget buildTarget = ctx.BuildTarget;
            Debug.Log("Dumping Build State!");
            Debug.Log(string.Format("Building {0} for MelreNix", buildTarget));
            // Lists each VR device enabled for this target, one log line per device.
            foreach (string device in VREditor.GetVREnabledDevicesOnTarget(buildTarget))
            {
                Debug.Log(string.Format("VR Device Enabled: {0}", device));
            }
        }

        public override string Name { get { return "DebugBuildState"; } }
    }
}
