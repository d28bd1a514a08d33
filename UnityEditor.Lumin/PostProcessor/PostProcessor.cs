/*
 * Holds the settings and paths shared by the post-processing tasks and runs those tasks in order.
 * The caller fills a PostProcessorContext's public fields, and RunAllTasks passes that same
 * instance to every task's Execute, so tasks can read what earlier ones set up. The runner hooks
 * each task's progress event when it is added and advances a progress helper one step per task.
 */
using System;
using UnityEditor;
using Unity.BuildSystem.NativeProgram;
using UnityEngine;
using UnityEditor.Lumin;
using System.Collections.Generic;
using System.IO;
using UnityEditor.Build.Reporting;
using UnityEditor.Lumin.PostProcessor.Tasks;

namespace UnityEditor.Lumin.PostProcessor
{
    public class PostProcessorContext
    {
        private string _FullyQualifiedProjectRoot;

        public SDK SDK;
        public bool AutoRunPlayer;
        public BuildReport BuildReport;
        public BuildTarget BuildTarget;
        public bool DebuggablePackage;
        public bool InstallInBuildsFolder;
        public string InstallPath;
        public string PlayerPackage;
        public bool ConnectWithProfiler;
        public bool IncrementalBuild;
        public string InstallPackageFile;
        public string StagingArea; // Relative path to StagingArea
        public string StagingAreaData;
        public string StagingAreaDataManaged;
        public string MabuCertificates;
        public string MabuStaging;
        public string CompFile;
        public string CompFilePath;
        public string PackageFile;
        public OptimizationLevel OptimizationLevel;
        internal RuntimeClassRegistry UsedClassRegistry;
        public string[] RequiredPermissions;
        public uint PlatformAPILevel;

        public PostProcessorContext() { }

        /// <summary>
        /// Resolved lazily: unless set, it is the parent of Application.dataPath, the folder
        /// holding Assets, computed once and then cached.
        /// </summary>
        public string FullyQualifiedProjectRoot
        {
            get
            {
                if (_FullyQualifiedProjectRoot == null)
                {
                    var assetsDir = Directory.GetParent(Application.dataPath);
                    _FullyQualifiedProjectRoot = assetsDir.FullName;
                }
                return _FullyQualifiedProjectRoot;
            }
            set
            {
                _FullyQualifiedProjectRoot = value;
            }
        }
    }

    internal class PostProcessRunner
    {
        List<IPostProcessorTask> _Tasks = new List<IPostProcessorTask>();
        Utils.ProgressHelper _ProgressHelper = new Utils.ProgressHelper();

        public PostProcessRunner() { }

        public void AddNextTask(IPostProcessorTask task)
        {
            // The task's own progress messages go to UpdateProgress, which shows them under the
            // task's name without advancing the step count.
            task.OnProgress += UpdateProgress;
            _Tasks.Add(task);
        }

        public void RunAllTasks(PostProcessorContext context)
        {
            // Resetting with the task count lets each Step advance by one task; tasks run in the
            // order added, and an exception from one stops those after it.
            _ProgressHelper.Reset(_Tasks.Count);
            foreach (var task in _Tasks)
            {
                _ProgressHelper.Step(task.Name, "Beginning Task");
                task.Execute(context);
            }
        }

        void UpdateProgress(IPostProcessorTask task, ProgressUpdate update)
        {
            _ProgressHelper.Show(task.Name, update.Message);
        }
    }
}
