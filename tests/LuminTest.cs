/*
 * Base for every Lumin test: it finds the repository root, resets one fixed temporary project
 * folder, clears the SDK environment variables, resets EditorHost and redirects the console into
 * Output. After that setup, the helpers write project files, run the build post-processor into an
 * .mpk and read the archive's entries and manifest privileges back out.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using UnityEditor;
using UnityEditor.Build.Reporting;
using UnityEditor.Lumin;
using UnityEditor.Modules;
using Xunit;

// The stand-in's settings and the current directory are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UnityEditor.Lumin.Tests
{
    /// Each test starts the Editor anew in the one project folder of the process, emptied.
    public abstract class LuminTest
    {
        /// <summary>
        /// The root is found by walking up from the test binaries until a folder holds Lumin.slnx;
        /// the SDK and player stubs live under its "stubs" folder.
        /// </summary>
        protected static readonly string Repository = FindRepository();
        protected static readonly string Sdk = Path.Combine(Repository, "stubs", "LuminSDK");
        /// <summary>
        /// Every test uses this same folder, which is why tests in this assembly do not run in
        /// parallel.
        /// </summary>
        protected static readonly string Project = Path.Combine(Path.GetTempPath(), "lumin-tests", "Lumin Project");
        protected static readonly XNamespace ML = "magicleap";
        protected const string Identifier = "com.DefaultCompany.LuminProject";

        /// <summary>
        /// Each test gets its own writer, and the constructor points both standard output and
        /// standard error at it.
        /// </summary>
        protected readonly StringWriter Output = new StringWriter();
        protected readonly DefaultPlatformSupportModule Module = new TargetExtension();

        protected LuminTest()
        {
            // The old folder is deleted, so every test starts with nothing in it but an empty
            // Assets folder.
            if (Directory.Exists(Project))
                Directory.Delete(Project, true);
            Directory.CreateDirectory(Path.Combine(Project, "Assets"));
            // Relative paths used by Write, Build and the PackageBuilder tests resolve against
            // this folder.
            Directory.SetCurrentDirectory(Project);
            // Clearing these variables keeps SDK lookups from picking up values left by the
            // machine or by an earlier test.
            foreach (var variable in new[] { "MLSDK_UNITY", "MLSDK_ROOT", "MLSDK", "MLDB_DEVICE_DIR" })
                Environment.SetEnvironmentVariable(variable, null);
            EditorHost.Reset();
            EditorHost.playbackEngineDirectory = Path.Combine(Repository, "stubs", "LuminPlayer");
            UserBuildSettings.SDKPath = Sdk;
            Console.SetOut(Output);
            Console.SetError(Output);
        }

        static string FindRepository()
        {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Lumin.slnx")))
                folder = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(folder));
            return folder;
        }

        protected static string Write(string path, string text = "")
        {
            // The parent folder is created first, so paths such as Assets/Plugins/Lumin/x.so can
            // be written into an empty project.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllText(path, text);
            return path;
        }

        /// Builds the project as the Editor does, into Builds/<productName>.mpk.
        protected string Build(BuildOptions options = BuildOptions.None)
        {
            var staging = Path.Combine("Temp", "StagingArea");
            Directory.CreateDirectory(Path.Combine(staging, "Data", "Managed"));
            var installPath = Path.Combine("Builds", PlayerSettings.productName + ".mpk");
            // The staging folders are relative to the project, and the player package comes from
            // whatever player folder EditorHost currently points at.
            Module.CreateBuildPostprocessor().PostProcess(new BuildPostProcessArgs
            {
                target = BuildTarget.Lumin,
                options = options,
                stagingArea = staging,
                stagingAreaData = Path.Combine(staging, "Data"),
                stagingAreaDataManaged = Path.Combine(staging, "Data", "Managed"),
                playerPackage = EditorHost.playbackEngineDirectory,
                installPath = installPath,
                usedClassRegistry = new RuntimeClassRegistry(),
                report = new BuildReport(),
            });
            return installPath;
        }

        protected static string[] Entries(string mpk)
        {
            // The archive is disposed once the entry names have been copied into an array.
            using (var archive = ZipFile.OpenRead(mpk))
                return archive.Entries.Select(e => e.FullName).ToArray();
        }

        protected static XElement Manifest(string mpk)
        {
            using (var archive = ZipFile.OpenRead(mpk))
            using (var stream = archive.GetEntry("manifest.xml").Open())
                return XElement.Load(stream);
        }

        protected static string[] Privileges(XElement manifest)
        {
            return manifest.Descendants("uses-privilege").Select(p => (string)p.Attribute(ML + "name")).ToArray();
        }
    }
}
