// The start: plays the Unity Editor's part, and no more, so that the Lumin platform module can be used from
// the command line:  dotnet run --project example -- <Unity project folder> [Label=value ...] [--run] [--source-build]
// Label=value is what the user types, ticks or picks in the control of that label; --run is Build and Run;
// --source-build plays an Editor built from source. The project's settings are kept in Library/EditorSettings.txt.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEditor.Build.Reporting;
using UnityEditor.Modules;
using UnityEngine;

if (args.Length == 0 || !Directory.Exists(args[0]))
{
    Console.Error.WriteLine("usage: Example <Unity project folder> [Label=value ...] [--run] [--source-build]");
    return 2;
}

var repository = AppContext.BaseDirectory;
while (!Directory.Exists(Path.Combine(repository, "stubs", "LuminPlayer")))
    repository = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(repository));
EditorHost.playbackEngineDirectory = Path.Combine(repository, "stubs", "LuminPlayer");
foreach (var input in args.Skip(1).Where(a => a.Contains('=')))
    EditorHost.Queue(input.Substring(0, input.IndexOf('=')), input.Substring(input.IndexOf('=') + 1));
bool run = args.Contains("--run");
EditorHost.sourceBuild = args.Contains("--source-build");

// The Editor works in the project root, with the settings it kept there, and creates the platform module that the Lumin assembly holds.
Directory.SetCurrentDirectory(args[0]);
var settings = Path.GetFullPath(Path.Combine("Library", "EditorSettings.txt"));
EditorHost.LoadSettings(settings);
AppDomain.CurrentDomain.ProcessExit += (sender, e) => EditorHost.SaveSettings(settings);
var moduleType = Assembly.Load("UnityEditor.Lumin").GetTypes().Single(t => typeof(DefaultPlatformSupportModule).IsAssignableFrom(t));
var module = (DefaultPlatformSupportModule)Activator.CreateInstance(moduleType);
Console.WriteLine($"== Platform module {module.TargetName}, scripting backends: {string.Join(", ", module.CreateScriptingImplementations().Supported())}");

Console.WriteLine("== Preferences > External Tools");
var preferences = module.CreatePreferenceWindowExtension();
preferences.ReadPreferences();
preferences.ShowExternalApplications();
preferences.WritePreferences();

Console.WriteLine("== Build Settings > Lumin");
var buildWindow = module.CreateBuildWindowExtension();
if (buildWindow.ShouldDrawDevelopmentPlayerCheckbox())
    EditorUserBuildSettings.development = EditorGUILayout.Toggle(new GUIContent("Development Build"), EditorUserBuildSettings.development);
buildWindow.ShowPlatformBuildOptions();
buildWindow.ShowInternalPlatformBuildOptions();

Console.WriteLine("== Player Settings > Lumin");
var playerSettings = module.CreateSettingsEditorExtension();
playerSettings.IdentificationSectionGUI();
playerSettings.IconSectionGUI();
playerSettings.PublishSectionGUI(0, 0, 0);
playerSettings.ConfigurationSectionGUI();

Console.WriteLine("== Build");
if (module.CreatePluginImporterExtension().CheckFileCollisions("Lumin"))
{
    Console.WriteLine("Build failed: plugins with the same name");
    return 1;
}

// A fresh staging area, with the project's compiled scripts, which the Editor has loaded.
var staging = Path.Combine("Temp", "StagingArea");
var managed = Path.Combine(staging, "Data", "Managed");
if (Directory.Exists(staging))
    Directory.Delete(staging, true);
Directory.CreateDirectory(managed);
var scripts = Path.Combine("Library", "ScriptAssemblies");
foreach (var assembly in Directory.Exists(scripts) ? Directory.GetFiles(scripts, "*.dll") : new string[0])
{
    File.Copy(assembly, Path.Combine(managed, Path.GetFileName(assembly)));
    Assembly.LoadFrom(Path.GetFullPath(assembly));
}

var postprocessor = module.CreateBuildPostprocessor();
var options = (EditorUserBuildSettings.development ? BuildOptions.Development : BuildOptions.None) | (run ? BuildOptions.AutoRunPlayer : BuildOptions.None);
var installPath = Path.Combine("Builds", $"{PlayerSettings.productName}.{postprocessor.GetExtension(BuildTarget.Lumin, options)}");
try
{
    postprocessor.PostProcess(new BuildPostProcessArgs
    {
        target = BuildTarget.Lumin,
        options = options,
        stagingArea = staging,
        stagingAreaData = Path.Combine(staging, "Data"),
        stagingAreaDataManaged = managed,
        playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.Lumin, options),
        installPath = installPath,
        usedClassRegistry = new RuntimeClassRegistry(),
        report = new BuildReport(),
    });
}
catch (Exception ex)
{
    Console.WriteLine($"Build failed: {ex.Message}");
    return 1;
}
Console.WriteLine($"Package written to {Path.GetFullPath(installPath)}");
return 0;
