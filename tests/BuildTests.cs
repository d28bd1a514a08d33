/*
 * Runs whole Lumin builds and checks what comes out: the package's entries, its manifest, the
 * staged .package file, the unpackaged folder, the device folder and the logged command lines.
 * Each test first changes PlayerSettings, UserBuildSettings or project files, then builds. The
 * failure cases check the exception text, the "[Build failure]" log line and that no .mpk is left
 * in Builds. Three attributed types let one theory check that only types the build treats as used
 * add privileges and raise the API level.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml.Linq;
using UnityEditor.Lumin.Packaging;
using UnityEditor.Lumin.PostProcessor;
using UnityEditor.Lumin.PostProcessor.Tasks;
using UnityEngine.Lumin;
using Xunit;

namespace UnityEditor.Lumin.Tests
{
    /// <summary>
    /// Game.dll uses this type in one theory row, which adds CameraCapture and raises the level to
    /// 4.
    /// </summary>
    [UsesLuminPrivilege("CameraCapture"), UsesLuminPlatformLevel(4)]
    public class CameraUser { }

    /// <summary>
    /// This type is listed only in TypesInScenes.xml, so use in a scene alone must add
    /// WorldReconstruction.
    /// </summary>
    [UsesLuminPrivilege("WorldReconstruction")]
    public class MeshUser { }

    /// <summary>
    /// Nothing references this type, so neither Internet nor level 9 may appear. The high level
    /// makes a leak of unused types easy to spot.
    /// </summary>
    [UsesLuminPrivilege("Internet"), UsesLuminPlatformLevel(9)]
    public class UnusedType { }

    /// The build jobs, started where the Editor starts them: the module's build post-processor.
    public class BuildTests : LuminTest
    {
        [Fact]
        public void BuildsAReleasePackageWithTheGeneratedManifest()
        {
            // The version settings feed version_code and version_name. The other settings stay at
            // their defaults, so mabu runs with "-t release_device" and "--allow-unsigned".
            PlayerSettings.Lumin.versionCode = 3;
            PlayerSettings.Lumin.versionName = "1.2";

            var mpk = Build();

            var manifest = Manifest(mpk);
            var app = manifest.Element("application");
            var component = app.Element("component");
            Assert.Equal(new[] { Identifier, "3", "1.2" }, new[] { "package", "version_code", "version_name" }.Select(a => (string)manifest.Attribute(ML + a)));
            Assert.Equal(new[] { "Lumin Project", "2" }, new[] { "visible_name", "min_api_level" }.Select(a => (string)app.Attribute(ML + a)));
            // No custom manifest and no attributed type is used here, so LowLatencyLightwear is
            // the only privilege. Every manifest these tests build contains it.
            Assert.Equal(new[] { "LowLatencyLightwear" }, Privileges(manifest));
            Assert.Equal(new[] { ".fullscreen", "Lumin Project", "bin/Player.elf", "mldash" }, new[] { "name", "visible_name", "binary_name", "type" }.Select(a => (string)component.Attribute(ML + a)));
            // The icon folders appear as paths inside the package, not as the project's asset
            // paths.
            Assert.Equal(new[] { "Icon/Model", "Icon/Portal" }, component.Element("icon").Attributes().Select(a => a.Value));
            Assert.Contains("bin/Player.elf", Entries(mpk));
            // The .package file in the staging area pairs each staged path with its target, here
            // "Player.elf : bin/Player.elf".
            Assert.Contains("Player.elf : bin/Player.elf", File.ReadAllText(Path.Combine("Temp", "StagingArea", "Lumin Project.package")));
            Assert.Contains("-t release_device", Output.ToString());
            Assert.Contains("--allow-unsigned", Output.ToString());
        }

        [Fact]
        public void BuildsADebuggableSignedPackage()
        {
            // A debuggable build switches the mabu target to "-t device", and signing passes the
            // certificate path with -s.
            UserBuildSettings.isPackageDebuggable = true;
            PlayerSettings.Lumin.signPackage = true;
            PlayerSettings.Lumin.certificatePath = Write("app.cert");

            Assert.True(File.Exists(Build()));
            Assert.Contains("-t device", Output.ToString());
            Assert.Contains("-s \"app.cert\"", Output.ToString());
        }

        [Fact]
        public void MergesTheCustomManifest()
        {
            // The merge replaces the custom manifest's package name, visible name and API level 1.
            // It keeps its CameraCapture next to the added privilege and overwrites its icon
            // folders M and P.
            Write("Assets/Plugins/Lumin/manifest.xml", "<manifest xmlns:ml=\"magicleap\" ml:package=\"old.name\"><application ml:visible_name=\"Old\" ml:min_api_level=\"1\">" +
                "<uses-privilege ml:name=\"CameraCapture\" /><component ml:name=\".fullscreen\" ml:type=\"mldash\"><icon ml:model_folder=\"M\" ml:portal_folder=\"P\" /></component></application></manifest>");
            // A channel app writes "channel" as the component type, replacing the custom "mldash".
            PlayerSettings.Lumin.isChannelApp = true;

            var manifest = Manifest(Build());

            var app = manifest.Element("application");
            var component = app.Element("component");
            Assert.Equal(Identifier, (string)manifest.Attribute(ML + "package"));
            Assert.Equal(new[] { "Lumin Project", "2" }, new[] { "visible_name", "min_api_level" }.Select(a => (string)app.Attribute(ML + a)));
            Assert.Equal(new[] { "CameraCapture", "LowLatencyLightwear" }, Privileges(manifest));
            Assert.Equal(new[] { "Lumin Project", "bin/Player.elf", "channel" }, new[] { "visible_name", "binary_name", "type" }.Select(a => (string)component.Attribute(ML + a)));
            Assert.Equal(new[] { "Icon/Model", "Icon/Portal" }, component.Element("icon").Attributes().Select(a => a.Value));
        }

        /// <summary>
        /// In the first row, CameraUser is Game.Player's base type and MeshUser is in the scene
        /// list, so level 4 beats the default 2 and both privileges join. In the second row,
        /// Game.dll references only UnityEngine.Microphone, which yields AudioCaptureMic at level
        /// 2.
        /// </summary>
        [Theory]
        [InlineData(false, "4", "CameraCapture LowLatencyLightwear WorldReconstruction")]
        [InlineData(true, "2", "AudioCaptureMic LowLatencyLightwear")]
        public void PutsThePrivilegesAndLevelOfUsedTypesIntoTheManifest(bool microphoneOnly, string level, string privileges)
        {
            // A staged assembly references CameraUser, or only the engine's Microphone; the scenes use MeshUser; nothing uses UnusedType.
            var managed = Path.Combine("Temp", "StagingArea", "Data", "Managed");
            // A hand-built UnityEngine assembly supplies a Microphone type that Game.dll can
            // reference by its full name.
            var engine = new PersistedAssemblyBuilder(new AssemblyName("UnityEngine"), typeof(object).Assembly);
            var microphone = engine.DefineDynamicModule("UnityEngine").DefineType("UnityEngine.Microphone", TypeAttributes.Public).CreateType();
            var game = new PersistedAssemblyBuilder(new AssemblyName("Game"), typeof(object).Assembly);
            // Deriving from the chosen type puts a type reference to it in Game.dll's metadata,
            // which is where the build looks.
            game.DefineDynamicModule("Game").DefineType("Game.Player", TypeAttributes.Public, microphoneOnly ? microphone : typeof(CameraUser)).CreateType();
            Directory.CreateDirectory(managed);
            game.Save(Path.Combine(managed, "Game.dll"));
            if (!microphoneOnly)
                Write(Path.Combine(managed, "TypesInScenes.xml"), $"<Types><Type>{typeof(MeshUser).FullName}</Type></Types>");

            var manifest = Manifest(Build());

            Assert.Equal(level, (string)manifest.Element("application").Attribute(ML + "min_api_level"));
            // The manifest's privilege order is not checked, so the list is sorted before
            // comparing.
            Assert.Equal(privileges, string.Join(" ", Privileges(manifest).OrderBy(p => p)));
        }

        [Fact]
        public void StagesStreamingAssetsPluginsResourcesAndIcons()
        {
            // Each source checked below ends up in a different place: streaming assets and Lumin
            // plugins under bin/Data, icon folders at the package root.
            Write("Assets/StreamingAssets/config.json", "{}");
            Write("Assets/Plugins/Lumin/libnative.so");
            PlayerSettings.Lumin.iconModelFolderPath = Path.GetDirectoryName(Write("Assets/Icon/Model/model.fbx"));
            PlayerSettings.Lumin.iconPortalFolderPath = Path.GetDirectoryName(Write("Assets/Icon/Portal/portal.fbx"));

            var entries = Entries(Build());

            Assert.Contains("bin/Data/StreamingAssets/config.json", entries);
            Assert.Contains("bin/Data/Plugins/libnative.so", entries);
            Assert.Contains("bin/Data/Resources/unity default resources", entries);
            Assert.Contains("Icon/Model/model.fbx", entries);
            Assert.Contains("Icon/Portal/portal.fbx", entries);
        }

        [Fact]
        public void GeneratesTheNativeLibraryWithIL2CPP()
        {
            // Only the library's presence in the package is checked. The logged il2cpp command
            // line must show the Lumin platform and ARM64.
            Assert.Contains("bin/libil2cpp.so", Entries(Build()));
            Assert.Contains("--platform=Lumin --architecture=ARM64", Output.ToString());
            // The cache path is built from the Assets path plus "..", so the check expects that
            // unnormalized form.
            Assert.Contains(Path.Combine(Project, "Assets", "..", "Library", "il2cpp_cache"), Output.ToString());
        }

        [Fact]
        public void FillsTheUnpackagedFolderAndRemovesItWhenTurnedOff()
        {
            // The queued values answer the controls with these labels when the internal build
            // options are drawn, switching both unpackaged options on.
            EditorHost.Queue("Unpackaged Build", "true");
            EditorHost.Queue("Unpackaged Mabu File", "true");
            Module.CreateBuildWindowExtension().ShowInternalPlatformBuildOptions();
            var unpackaged = Path.Combine("Builds", "Lumin Project_unpackaged");

            Build();
            // Ordinal order puts the uppercase names Data, Lumin and Player first, then the
            // lowercase libraries.
            Assert.Equal(new[] { "Data", "Lumin Project.package", "Player.elf", "libc++_shared.a", "libil2cpp.so" },
                Directory.GetFileSystemEntries(unpackaged).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));

            // Removing Temp gives the second build an empty staging area. With
            // copyUnpackagedPlayer off, that build must then delete the folder the first build
            // left.
            Directory.Delete("Temp", true);
            UserBuildSettings.copyUnpackagedPlayer = false;
            Build();
            Assert.False(Directory.Exists(unpackaged));
        }

        [Theory]
        [InlineData(false, "")]
        [InlineData(true, " waiting for the debugger on port 10123")]
        public void BuildAndRunInstallsAndLaunchesOnTheDevice(bool launchWithDebugger, string waiting)
        {
            var device = Path.Combine(Project, "Device");
            // The test reads the device's state from this folder: the installed package named
            // after the identifier, and launches.log.
            Environment.SetEnvironmentVariable("MLDB_DEVICE_DIR", device);
            UserBuildSettings.launchWithDebugger = launchWithDebugger;
            UserBuildSettings.debugPort = 10123;

            Build(BuildOptions.AutoRunPlayer);

            Assert.True(File.Exists(Path.Combine(device, Identifier + ".mpk")));
            // launches.log holds the identifier, followed by the debugger note when
            // launchWithDebugger is set.
            Assert.Equal(Identifier + waiting, File.ReadAllText(Path.Combine(device, "launches.log")).Trim());
        }

        [Theory]
        [InlineData("no SDK", "No valid Lumin SDK was found")]
        [InlineData("bad identifier", "\"1bad\" is not valid")]
        [InlineData("no device", "No Lumin device is connected")]
        [InlineData("no certificate", "Package Build: Error running Mabu.")]
        [InlineData("two .fullscreen components", "The manifest.xml file contained unexpected or deprecated content")]
        public void ReportsAFailedBuildInADialog(string fault, string message)
        {
            var options = BuildOptions.None;
            // Each row breaks one input. An empty SDK path fails the SDK lookup and "1bad" fails
            // the identifier pattern. Build and Run without a device fails the device check.
            // Signing without a certificate makes mabu fail, and two .fullscreen components are
            // rejected by the manifest merge.
            switch (fault)
            {
                case "no SDK": UserBuildSettings.SDKPath = ""; break;
                case "bad identifier": PlayerSettings.applicationIdentifier = "1bad"; break;
                case "no device": options = BuildOptions.AutoRunPlayer; break;
                case "no certificate": PlayerSettings.Lumin.signPackage = true; break;
                default:
                    Write("Assets/Plugins/Lumin/manifest.xml", "<manifest xmlns:ml=\"magicleap\"><application>" +
                        "<component ml:name=\".fullscreen\" /><component ml:name=\".fullscreen\" /></application></manifest>");
                    break;
            }

            var failure = Assert.ThrowsAny<Exception>(() => Build(options));

            Assert.Contains(message, failure.Message);
            Assert.Contains("[Build failure] " + failure.Message, Output.ToString());
            Assert.False(File.Exists(Path.Combine("Builds", "Lumin Project.mpk")));
        }

        [Fact]
        public void DumpsTheBuildState()
        {
            // Listing Lumin among the enabled VR devices must show up in the build's state dump.
            EditorHost.vrEnabledDevices.Add("Lumin");
            Build();
            Assert.Contains("Building Lumin for MelreNix", Output.ToString());
            Assert.Contains("VR Device Enabled: Lumin", Output.ToString());
        }

        [Theory]
        [InlineData(null, "2")]
        [InlineData("1", "2")]
        [InlineData("5", "5")]
        [InlineData("high", "2")]
        public void CustomManifestKeepsAHigherApiLevelOnly(string level, string expected)
        {
            // A null level omits the attribute. Only 5, above the context's level 2, is kept; 1, a
            // missing value and the unparsable "high" all give 2.
            var attribute = level == null ? "" : $" ml:min_api_level=\"{level}\"";
            Write(ManifestBuilder.CustomManifestPath, $"<manifest xmlns:ml=\"magicleap\"><application{attribute} /></manifest>");

            // The manifest is written directly, without a build, from a context that sets only
            // PlatformAPILevel.
            ManifestBuilder.WriteManifestToFile(new PostProcessorContext { PlatformAPILevel = 2 }, "manifest.xml");

            Assert.Equal(expected, (string)XElement.Load("manifest.xml").Element("application").Attribute(ML + "min_api_level"));
        }

        [Theory]
        [InlineData("com.company.app_2", true)]
        [InlineData("application", false)]
        [InlineData("com.2company.app", false)]
        [InlineData("com.my-company.app", false)]
        public void ApplicationIdentifierMustBeAReverseDomainName(string identifier, bool valid)
        {
            PlayerSettings.applicationIdentifier = identifier;
            // The task runs alone and reads only the identifier setting, so an empty context is
            // enough.
            var failure = Record.Exception(() => new VerifyPackageName().Execute(new PostProcessorContext()));
            Assert.Equal(valid, failure == null);
        }
    }
}
