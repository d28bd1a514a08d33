/*
 * Runs the Lumin post-build pipeline. The constructor creates a shared context and a task runner
 * and queues a fixed sequence of tasks, from build-state checks through IL2CPP code generation,
 * packaging and deployment. PostProcess then fills the context from the build arguments and user
 * build settings, appends a run task when auto-run was requested, and lets the runner execute
 * every queued task against that context. Any exception escaping the runner is turned into a fatal
 * build-failure dialog, with a message that depends on the exception type.
 */
using System;
using System.IO;
using UnityEditor;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.PostProcessor.Tasks;
using UnityEditor.Lumin.Utils;
using UnityEditor.Modules;
using UnityEngine;

namespace UnityEditor.Lumin
{
    class PostProcessLumin
    {
        PostProcessorContext _Context;
        PostProcessRunner _Runner;

        public PostProcessLumin()
        {
            _Context = new PostProcessorContext();
            _Runner = new PostProcessRunner();

            // Tasks are queued at construction, before any build arguments exist, so every task
            // reads its inputs from _Context at run time.
            InitializeTasks();
        }

        void InitializeContext(BuildPostProcessArgs args, bool incremental)
        {
            bool installInBuildFolder = ((args.options & BuildOptions.InstallInBuildFolder) != 0);
            bool development = ((args.options & BuildOptions.Development) != 0);
            // The package is debuggable if either the Development option is set or the user
            // setting asks for it, even in a non-development build.
            bool developmentBuild = development || UserBuildSettings.isPackageDebuggable;

            // Outside source builds, the stored build variation is overwritten on every build:
            // Debug when Development is set and Release otherwise. Any value chosen earlier is
            // therefore replaced.
            if(!Unsupported.IsSourceBuild())
            {
                UserBuildSettings.buildVariation = development ? LuminBuildVariation.Debug : LuminBuildVariation.Release;
            }

            // Each option is tested by masking args.options, so a flag is true whenever its bit is
            // set, regardless of the other bits.
            _Context.AutoRunPlayer = !((args.options & BuildOptions.AutoRunPlayer) == 0);
            _Context.BuildReport = args.report;
            _Context.BuildTarget = args.target;
            _Context.ConnectWithProfiler = !((args.options & BuildOptions.ConnectWithProfiler) == 0);
            _Context.DebuggablePackage = developmentBuild;
            _Context.InstallInBuildsFolder = installInBuildFolder;
            _Context.IncrementalBuild = incremental;
            // InstallPath holds only the directory, while InstallPackageFile keeps the full path.
            // For example, "C:/out/app.mpk" gives "C:/out" and "C:/out/app.mpk".
            _Context.InstallPath = Path.GetDirectoryName(args.installPath);
            _Context.InstallPackageFile = args.installPath;
            // The API level and the permission list are fixed values here and do not come from the
            // build arguments.
            _Context.PlatformAPILevel = 2u;
            _Context.PlayerPackage = args.playerPackage;
            _Context.RequiredPermissions = new string[] { "LowLatencyLightwear" };
            _Context.StagingArea = args.stagingArea;
            _Context.StagingAreaData = args.stagingAreaData;
            _Context.StagingAreaDataManaged = args.stagingAreaDataManaged;
            _Context.MabuStaging = "";
            _Context.UsedClassRegistry = args.usedClassRegistry;
        }

        void InitializeTasks()
        {
            _Runner.AddNextTask(new DebugBuildStateTask());
            _Runner.AddNextTask(new VerifyMLSDKTask());
            _Runner.AddNextTask(new VerifyPackageName());
            _Runner.AddNextTask(new VerifyDeviceTask());
            _Runner.AddNextTask(new InstallStreamingAssetsTask());
            _Runner.AddNextTask(new IL2CPPCodeGenTask());
            _Runner.AddNextTask(new BundlePluginsTask());
            _Runner.AddNextTask(new CopyResourcesTask());
            _Runner.AddNextTask(new GenerateIconTask());
            _Runner.AddNextTask(new ExtractPlatformRequirementsTask());
            _Runner.AddNextTask(new PackageBuildTask());
            _Runner.AddNextTask(new DeployBuildTask());
        }

        public void PostProcess(BuildPostProcessArgs args, bool incremental = false)
        {
            InitializeContext(args, incremental);

            try
            {
                // The run task is queued after DeployBuildTask, so it comes last in the sequence.
                if (_Context.AutoRunPlayer)
                {
                    _Runner.AddNextTask(new RunBuildTask());
                }

                _Runner.RunAllTasks(_Context);
            }
            catch (ManifestBuildFailure ex)
            {
                DialogHelper.Fatal("Build failure", ex.Message, ex);
            }
            catch (CommandInvokationFailure ex)
            {
                // A command failure writes its full message and stack trace to the console first,
                // so the dialog can show the shorter HighLevelMessage and point the user to the
                // console.
                Debug.LogError(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
                DialogHelper.Fatal("Build failure", ex.HighLevelMessage + DialogHelper.ConsoleMessage, ex);
            }
            catch (Exception ex)
            {
                DialogHelper.Fatal("Build failure", ex.Message + DialogHelper.ConsoleMessage, ex);
            }
        }
    }
}
