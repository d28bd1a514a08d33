/*
 * Tests that drive the Lumin module's windows and the SDK and PackageBuilder classes by queuing
 * answers with EditorHost.Queue under the labels the controls show, then calling the window method
 * that draws them. Each test then reads the outcome back from UserBuildSettings, PlayerSettings,
 * EditorPrefs, the console text captured in Output, or files written under the project folder.
 * LuminTest's constructor rebuilds that folder and resets the host before every test, so queued
 * answers and settings never carry over from one test to the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEditor.Callbacks;
using UnityEditor.Lumin.Packaging;
using UnityEditor.Lumin.PostProcessor;
using UnityEngine;
using Xunit;

namespace UnityEditor.Lumin.Tests
{
    /// The jobs of the module's windows and of the public SDK and PackageBuilder.
    public class EditorTests : LuminTest
    {
        /// <summary>
        /// Each queued "true" ticks one of the four checkboxes and the port answer is read back as
        /// the number 5555. With the SDK path cleared, the options are still stored, but the window
        /// also prints the unconfigured-SDK error.
        /// </summary>
        [Fact]
        public void BuildSettingsStoreTheLuminOptions()
        {
            UserBuildSettings.buildVariation = LuminBuildVariation.Release;
            UserBuildSettings.SDKPath = "";
            foreach (var label in new[] { "Debuggable Package", "Attach Native Debugger", "Unpackaged Build", "Unpackaged Mabu File" })
                EditorHost.Queue(label, "true");
            EditorHost.Queue("Listen on Port", "5555");

            var window = Module.CreateBuildWindowExtension();
            window.ShowPlatformBuildOptions();
            window.ShowInternalPlatformBuildOptions();

            Assert.True(UserBuildSettings.isPackageDebuggable && UserBuildSettings.launchWithDebugger);
            Assert.Equal(5555, UserBuildSettings.debugPort);
            Assert.True(UserBuildSettings.copyUnpackagedPlayer && UserBuildSettings.copyMabuPackageFile);
            Assert.Contains("Error: The Lumin SDK has not been configured.", Output.ToString());
        }

        [Fact]
        public void DevelopmentForcesADebuggablePackage()
        {
            UserBuildSettings.buildVariation = LuminBuildVariation.Debug;
            // The answer "false" is expected to be overridden: with the Debug variation the
            // package stays debuggable.
            EditorHost.Queue("Debuggable Package", "false");

            Module.CreateBuildWindowExtension().ShowPlatformBuildOptions();

            Assert.True(UserBuildSettings.isPackageDebuggable);
        }

        [Fact]
        public void BuildTypeOffersTheInstalledPlayerVariations()
        {
            EditorHost.sourceBuild = true;
            // CreateDirectory returns Project/Player/Variations/Release, and two Parent steps give
            // Project/Player, so the player folder holds exactly one variation, Release.
            EditorHost.playbackEngineDirectory = Directory.CreateDirectory(Path.Combine(Project, "Player", "Variations", "Release")).Parent.Parent.FullName;

            Module.CreateBuildWindowExtension().ShowPlatformBuildOptions();
            Assert.Contains("Build Type: Release", Output.ToString());
            Assert.Equal(LuminBuildVariation.Release, UserBuildSettings.buildVariation);
            // With Release as the only variation, the window is expected to select it and to leave
            // development builds off.
            Assert.False(EditorUserBuildSettings.development);

            Directory.Delete(Path.Combine(Project, "Player", "Variations", "Release"));
            // A fresh TargetExtension is used so the window rescans the player folder, which now
            // has no variation left.
            new TargetExtension().CreateBuildWindowExtension().ShowPlatformBuildOptions();
            Assert.Contains("No Lumin Player Variations appear to be installed!", Output.ToString());
        }

        [Fact]
        public void PreferencesTakeOnlyAValidSdkFolder()
        {
            UserBuildSettings.SDKPath = "";
            var preferences = Module.CreatePreferenceWindowExtension();
            preferences.ReadPreferences();

            // The project folder has no SDK in it, so the first browse is expected to be rejected
            // with an error.
            EditorHost.Queue("Browse", "true");
            EditorHost.Queue("Lumin SDK Location", Project);
            preferences.ShowExternalApplications();
            Assert.Contains("Error: Lumin SDK not found", Output.ToString());

            EditorHost.Queue("Browse", "true");
            EditorHost.Queue("Lumin SDK Location", Sdk);
            preferences.ShowExternalApplications();
            // A valid folder is held by the window and not yet written to UserBuildSettings; it
            // reaches the "LuminSDKRoot" editor preference only when WritePreferences is called.
            Assert.Equal("", UserBuildSettings.SDKPath);
            preferences.WritePreferences();
            Assert.Equal(Sdk, EditorPrefs.GetString("LuminSDKRoot"));
        }

        [Fact]
        public void PlayerSettingsEditTheLuminSettings()
        {
            var settings = Module.CreateSettingsEditorExtension();
            EditorHost.Queue("Bundle Identifier", "com.test.app");
            EditorHost.Queue("Version Code", "7");
            // The spaces around " 2.1 " are expected to be trimmed, giving the version name "2.1".
            EditorHost.Queue("Version Name", " 2.1 ");
            settings.IdentificationSectionGUI();
            settings.IconSectionGUI();
            // At this point no icon folders are set, so the icon section prints a warning.
            Assert.Contains("Your icon is not properly configured!", Output.ToString());

            // The model folder typed, then browsed; the portal folder typed: both made relative to Assets/.
            EditorHost.Queue("Icon Folder", "Assets/Old");
            EditorHost.Queue("...", "true");
            EditorHost.Queue("Icon Folder", Application.dataPath + "/Icon/Model");
            EditorHost.Queue("Portal Folder", Application.dataPath + "/Icon/Portal");
            settings.IconSectionGUI();
            EditorHost.Queue("Sign Package", "true");
            EditorHost.Queue("ML Certificate", "app.cert");
            // The three zero arguments are passed straight to PublishSectionGUI; this test does
            // not depend on their meaning.
            settings.PublishSectionGUI(0, 0, 0);
            EditorHost.Queue("Channel App", "true");
            settings.ConfigurationSectionGUI();

            Assert.Equal("com.test.app", PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Lumin));
            Assert.Equal((7, "2.1"), (PlayerSettings.Lumin.versionCode, PlayerSettings.Lumin.versionName));
            // The absolute paths Application.dataPath + "/Icon/Model" and "/Icon/Portal" are
            // stored as "Assets/Icon/Model" and "Assets/Icon/Portal".
            Assert.Equal(("Assets/Icon/Model", "Assets/Icon/Portal"), (PlayerSettings.Lumin.iconModelFolderPath, PlayerSettings.Lumin.iconPortalFolderPath));
            Assert.Equal((true, "app.cert"), (PlayerSettings.Lumin.signPackage, PlayerSettings.Lumin.certificatePath));

            // Browsing and cancelling keeps the model folder and the certificate; Assets/ itself typed is "Assets".
            EditorHost.Queue("...", "true");
            EditorHost.Queue("Portal Folder", Application.dataPath);
            settings.IconSectionGUI();
            EditorHost.Queue("...", "true");
            settings.PublishSectionGUI(0, 0, 0);
            Assert.Equal(("Assets/Icon/Model", "Assets", "app.cert"), (PlayerSettings.Lumin.iconModelFolderPath, PlayerSettings.Lumin.iconPortalFolderPath, PlayerSettings.Lumin.certificatePath));
            // The manifest is built from the current player settings, so the "Channel App" answer
            // given earlier shows up as a component of type "channel".
            var component = ManifestBuilder.CreateManifest(new PostProcessorContext()).Descendants("component").Single();
            Assert.Equal("channel", (string)component.Attribute(ML + "type"));
        }

        [Fact]
        public void PluginsGoToTheLuminFolderAndCollisionsAreFound()
        {
            Write("Assets/Plugins/Lumin/libnative.so");
            var extension = Module.CreatePluginImporterExtension();
            var plugin = PluginImporter.GetImporters(BuildTarget.Lumin).Single();

            // For the "Lumin" platform the plugin is placed under a Lumin subfolder; for any other
            // platform name, such as "iOS", only the file name is kept.
            Assert.Equal(Path.Combine("Lumin", "libnative.so"), extension.CalculateFinalPluginPath("Lumin", plugin));
            Assert.Equal("libnative.so", extension.CalculateFinalPluginPath("iOS", plugin));
            extension.OnPlatformSettingsGUI(new PluginImporterInspector());
            Assert.False(extension.CheckFileCollisions("Lumin"));

            // A second libnative.so under the x86 folder has the same name, and it is reported as
            // a collision with the Lumin copy.
            Write("Assets/Plugins/x86/libnative.so");
            Assert.True(extension.CheckFileCollisions("Lumin"));
            Assert.Contains("Found plugins with same names and architectures, Assets/Plugins/x86/libnative.so and Assets/Plugins/Lumin/libnative.so", Output.ToString());
        }

        [Fact]
        public void ModuleIsLuminWithIL2CPPOnly()
        {
            Assert.Equal("Lumin", Module.TargetName);
            // IL2CPP is expected to be the only supported scripting backend and the only enabled
            // one.
            Assert.Equal(new[] { ScriptingImplementation.IL2CPP }, Module.CreateScriptingImplementations().Supported());
            Assert.Equal(new[] { ScriptingImplementation.IL2CPP }, Module.CreateScriptingImplementations().Enabled());
            Assert.IsType<LuminCompilationExtension>(Module.CreateCompilationExtension());
        }

        [Fact]
        public void LuminDeviceSupportsNoRemoteOrPlayerConnection()
        {
            var device = Module.CreateDevice("device");
            Assert.Throws<NotSupportedException>(() => device.StartRemoteSupport());
            Assert.Throws<NotSupportedException>(() => device.StartPlayerConnectionSupport());
        }

        [Fact]
        public void IOSPostBuildHookIsMarkedAndEmpty()
        {
            // The hook is private and static, so it is found through reflection; invoking it with
            // the iOS target and the project path must complete without an exception.
            var hook = typeof(UnityEditorInternal.VR.iOS.PostProcessVR).GetMethod("PostProcessBuild_iOS", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.NotNull(hook.GetCustomAttribute<PostProcessBuildAttribute>());
            hook.Invoke(null, new object[] { BuildTarget.iOS, Project });
        }

        [Fact]
        public void SdkIsFoundInSettingsThenEnvironmentThenPromptThenMLSDK()
        {
            // CreateDirectory returns "Other SDK/.metadata", and its Parent gives the folder
            // "Other SDK", which contains a .metadata folder.
            var other = Directory.CreateDirectory(Path.Combine(Project, "Other SDK", ".metadata")).Parent.FullName;
            Assert.Equal(Sdk, SDK.Find().Path);

            // SDKPath is cleared before each lookup so that the search goes past the stored
            // setting and reaches the environment variables and the prompt.
            Func<bool, string> findAgain = prompt => { UserBuildSettings.SDKPath = ""; return SDK.Find(prompt).Path; };
            Environment.SetEnvironmentVariable("MLSDK_ROOT", Sdk);
            Environment.SetEnvironmentVariable("MLSDK_UNITY", other);
            // When both variables are set, MLSDK_UNITY is expected to win over MLSDK_ROOT.
            Assert.Equal(other, findAgain(false));
            Environment.SetEnvironmentVariable("MLSDK_UNITY", null);
            Assert.Equal(Sdk, findAgain(false));

            Environment.SetEnvironmentVariable("MLSDK_ROOT", null);
            // The first prompt answer is the project folder, which has no .metadata folder and is
            // rejected; the second answer, "Other SDK", is then accepted.
            EditorHost.Queue("Select Lumin SDK", Project);
            EditorHost.Queue("Select Lumin SDK", other);
            Assert.Equal(other, findAgain(true));
            Assert.Contains("[Invalid Lumin SDK Path!]", Output.ToString());

            // With no prompt answer queued, the lookup is expected to fall back to the MLSDK
            // variable and print a notice saying so.
            Environment.SetEnvironmentVariable("MLSDK", Sdk);
            Assert.Equal(Sdk, findAgain(true));
            Assert.Contains("[No Lumin SDK Path selected!] Using MLSDK Environment Variable", Output.ToString());

            Environment.SetEnvironmentVariable("MLSDK", null);
            // With no setting, no variable and no prompt allowed, the lookup is expected to throw.
            Assert.ThrowsAny<Exception>(() => findAgain(false));
        }

        [Fact]
        public void SdkNamesItsToolsAndLibraries()
        {
            var sdk = new SDK(Sdk);
            var bin = Path.Combine(Sdk, "tools", "toolchains", "bin");
            Assert.Equal(Path.Combine(Sdk, "mabu"), sdk.Mabu.Path);
            Assert.Equal(Path.Combine(Sdk, "tools", "mldb", "mldb"), sdk.Mldb.Path);
            Assert.Null(sdk.Internal);
            Assert.Equal(Path.Combine(bin, "clang++"), sdk.Toolchain.GetClangPath());
            // Passing false to GetClangPath gives the C compiler, "clang", instead of "clang++".
            Assert.Equal(Path.Combine(bin, "clang"), sdk.Toolchain.GetClangPath(false));
            Assert.Equal(Path.Combine(bin, "aarch64-linux-android-strip"), sdk.Toolchain.GetGCCToolPath("strip"));
            Assert.Equal(Path.Combine(Sdk, "lumin", "stl", "libc++", "lib", "libc++_shared.a"), sdk.Toolchain.GetPathForLibrary("c++_shared"));
            // Asking for c++_shared as a shared library gives null, while the default request
            // gives the static .a archive.
            Assert.Null(sdk.Toolchain.GetPathForLibrary("c++_shared", SDK.BinaryType.SharedLibrary));
            // The constructor that takes a HostType is not public, so it is invoked through
            // reflection to act as a Win64 host; that host is expected to find the same .a path.
            var windowsHost = (SDK)Activator.CreateInstance(typeof(SDK), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SDK.HostType.Win64, Sdk }, null);
            Assert.Equal(Path.Combine(Sdk, "lumin", "stl", "libc++", "lib", "libc++_shared.a"), windowsHost.Toolchain.GetPathForLibrary("c++_shared"));

            // The chain creates SDK/.metadata and SDK/internal, and then steps back up to
            // Project/SDK; that SDK is expected to expose an Internal SDK rooted at its internal
            // folder.
            var withInternal = Directory.CreateDirectory(Path.Combine(Project, "SDK", ".metadata")).Parent.CreateSubdirectory("internal").Parent.FullName;
            Assert.Equal(Path.Combine(withInternal, "internal", "tools", "mldb", "mldb"), new SDK(withInternal).Internal.Mldb.Path);
            Assert.ThrowsAny<Exception>(() => new SDK(Project));
        }

        /// <summary>
        /// Each case lists the host's executable, shared-library and static-library extensions, in
        /// that order; null means executables take no extension.
        /// </summary>
        [Theory]
        [InlineData(RuntimePlatform.WindowsEditor, "exe", "dll", "lib")]
        [InlineData(RuntimePlatform.OSXPlayer, null, "dylib", "a")]
        [InlineData(RuntimePlatform.LinuxEditor, null, "so", "a")]
        public void BinaryExtensionsFollowTheHost(RuntimePlatform platform, string executable, string shared, string staticLibrary)
        {
            var host = SDK.GetHostForPlatform(platform);
            Assert.Equal(new[] { executable, shared, staticLibrary },
                new[] { SDK.BinaryType.Executable, SDK.BinaryType.SharedLibrary, SDK.BinaryType.StaticLibrary }.Select(t => SDK.GetExtension(host, t)));
        }

        [Fact]
        public void PackageBuilderWritesAppendsAndRefusesAnotherUses()
        {
            // "My Player.elf" is written quoted because it contains a space and is mapped to
            // bin/My Player.elf; "Data" has no target folder, so it is listed bare.
            var builder = new PackageBuilder().AddToPackage("My Player.elf", "bin").AddToPackage("Data").UseComponent("my comp");

            builder.WriteToFile("new.package");
            var text = File.ReadAllText("new.package");
            Assert.Contains("DATAS = \\\n\t\"My Player.elf\" : \"bin/My Player.elf\" \\\n\tData \\\n", text);
            Assert.Contains("USES = \\\n\t\"my comp\" \\\n", text);
            // Writing again with the second argument true must leave the file unchanged: the
            // builder's own lines are not added a second time.
            builder.WriteToFile("new.package", true);
            Assert.Equal(text, File.ReadAllText("new.package"));

            // An existing DATAS line is kept, and the builder's text is added after it.
            builder.WriteToFile(Write("own.package", "DATAS = a.txt\n"), true);
            Assert.Equal("DATAS = a.txt\n" + text, File.ReadAllText("own.package"));

            Write("uses.package", "USES = other\n");
            // A file that already has its own USES line is refused with an exception.
            Assert.Throws<Exception>(() => builder.WriteToFile("uses.package", true));
        }
    }
}
