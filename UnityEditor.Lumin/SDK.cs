/*
 * Locates the Lumin SDK directory and derives the paths of its tools and toolchain files from it;
 * it also wraps the per-platform build settings stored by the editor. The SDK constructor rejects
 * any directory without a ".metadata" subfolder. It then creates helper objects that keep a
 * back-reference to the SDK and compute their paths on each access from SDK.Path and Host. GetPath
 * resolves the directory from saved settings, environment variables, an optional folder prompt and
 * a last fallback variable, and saves whatever it finds. UserBuildSettings stores every value as a
 * string in the editor's Lumin platform settings and parses it back, using defaults when a value
 * is missing or invalid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEditor.Lumin.Utils;
using UnityEngine;

namespace UnityEditor.Lumin
{
    public class SDK
    {
        /// <summary>
        /// Executable is 0 and cannot be tested with a bit mask. SharedLibrary (1) and
        /// StaticLibrary (2) can be combined into an allowed-set mask, as GetPathForLibrary does.
        /// </summary>
        [Flags]
        public enum BinaryType
        {
            Executable      = 0,
            SharedLibrary   = 1 << 0,
            StaticLibrary   = 1 << 1,
        }

        public enum HostType
        {
            Win64,
            OSX,
            Linux64,
        }

        /// <summary>
        /// Null when the SDK has no "internal" directory.
        /// </summary>
        readonly InternalTools  _Internal;
        readonly HostType       _Host;
        readonly MabuTool       _Mabu;
        readonly MldbTool       _Mldb;
        readonly string         _Path;
        readonly ToolchainInfo  _Toolchain;

        /// <summary>
        /// Create an SDK instance bound to a particular path and host!
        /// </summary>
        private SDK(HostType host, string path)
        {
            if(!IsPathValid(path))
            {
                throw new Exception(string.Format("Invalid SDK Path: \"{0}\"", path));
            }

            _Host       = host;
            _Path       = path;
            _Toolchain  = new ToolchainInfo(this);
            _Mabu       = new MabuTool(this);
            _Mldb       = new MldbTool(this);
            // HasInternal reads _Path, so this line has to come after _Path is assigned.
            _Internal   = HasInternal ? new InternalTools(this) : null;
        }

        public SDK(string path) : this(GetHostForPlatform(), path) { }
        /// <summary>
        /// With no prompt, GetPath returns null when nothing valid is found, and the constructor
        /// then throws.
        /// </summary>
        public SDK() : this(GetHostForPlatform(), GetPath()) { }

        /// <summary>
        /// With prompt set, the user may be asked to pick a folder. If the result is still invalid,
        /// the constructor throws.
        /// </summary>
        public static SDK Find(bool prompt = false)
        {
            string path = GetPath(prompt);
            return new SDK(path);
        }

        public string GetExtension(BinaryType type)
        {
            return GetExtension(_Host, type);
        }

        /// <summary>
        /// Executables return null on OSX and Linux. Path.ChangeExtension with null strips the
        /// extension, so tool names end up without a suffix there. A combined value such as
        /// SharedLibrary|StaticLibrary (3) matches no case and reaches the throw.
        /// </summary>
        public static string GetExtension(HostType host, BinaryType type)
        {
            switch(host)
            {
                case HostType.Win64:
                    switch (type)
                    {
                        case BinaryType.Executable:     return "exe";
                        case BinaryType.SharedLibrary:  return "dll";
                        case BinaryType.StaticLibrary:  return "lib";
                    }
                    break;
                case HostType.OSX:
                    switch (type)
                    {
                        case BinaryType.Executable:     return null;
                        case BinaryType.SharedLibrary:  return "dylib";
                        case BinaryType.StaticLibrary:  return "a";
                    }
                    break;
                case HostType.Linux64:
                    switch (type)
                    {
                        case BinaryType.Executable:     return null;
                        case BinaryType.SharedLibrary:  return "so";
                        case BinaryType.StaticLibrary:  return "a";
                    }
                    break;
            }

            throw new Exception("Unrecognized Host/BinaryType!");
        }

        public static HostType GetHostForPlatform(RuntimePlatform? platform = null)
        {
            // When no platform is given, the platform the code is currently running on is used.
            if (!platform.HasValue) platform = Application.platform;

            switch(platform.Value)
            {
                case RuntimePlatform.OSXEditor:     // Fallthrough
                case RuntimePlatform.OSXPlayer:     return HostType.OSX;
                case RuntimePlatform.WindowsEditor: // Fallthrough
                case RuntimePlatform.WindowsPlayer: return HostType.Win64;
                case RuntimePlatform.LinuxEditor:   // Fallthrough
                case RuntimePlatform.LinuxPlayer:   return HostType.Linux64;
                default:
                    throw new NotSupportedException("Platform not supported as a host!");
            }
        }

        /// <summary>
        /// Only Windows has a script suffix ("cmd"). Elsewhere null makes ChangeExtension give the
        /// bare name "mabu".
        /// </summary>
        static String GetScriptExtension(HostType host)
        {
            switch(host)
            {
                case HostType.Win64:    return "cmd";
                case HostType.OSX:      return null;
                case HostType.Linux64:  return null;
                default:
                    throw new NotSupportedException("Platform not supported as a host!");
            }
        }

        /// <summary>
        /// Both checks query the file system on every access, and nothing is cached.
        /// </summary>
        public bool HasInternal { get { return PathHelper.Exists(PathHelper.Combine(_Path, "internal")); } }
        public bool HasMLRemote { get { return PathHelper.Exists(PathHelper.Combine(_Path, "VirtualDevice")); } }

        public InternalTools    Internal    { get { return _Internal;   } }
        public HostType         Host        { get { return _Host;       } }
        public MabuTool         Mabu        { get { return _Mabu;       } }
        public MldbTool         Mldb        { get { return _Mldb;       } }
        public String           Path        { get { return _Path;       } }
        public ToolchainInfo    Toolchain   { get { return _Toolchain;  } }

        /// <summary>
        /// The target triple is also used as the file-name prefix of the GCC tools in
        /// GetGCCToolPath.
        /// </summary>
        public string           Target { get { return "aarch64-linux-android"; } }

        public abstract class SDKTool
        {
            readonly SDK _SDK;
            protected SDKTool(SDK sdk) { _SDK = sdk; }
            protected SDK SDK { get { return _SDK; } }
        }

        public class MabuTool : SDKTool
        {
            internal MabuTool(SDK sdk) : base(sdk) { }

            /// <summary>
            /// A new array is built on each access, so callers cannot modify a shared list.
            /// </summary>
            private string[]    _ExtensionList { get { return new string[] { "mpk", "zip" }; } }

            public string Path
            {
                // On Windows this resolves to <sdk>/mabu.cmd, and on OSX or Linux to <sdk>/mabu.
                get { return System.IO.Path.Combine(SDK.Path, System.IO.Path.ChangeExtension("mabu", SDK.GetScriptExtension(SDK.Host))); }
            }

            public IEnumerable<string> PackageExtensions
            {
                get { return _ExtensionList; }
            }
        }

        public class MldbTool : SDKTool
        {
            string      _Prefix;
            /// <summary>
            /// The prefix is inserted between the SDK root and "tools". InternalTools passes
            /// "internal", which gives &lt;sdk&gt;/internal/tools/mldb/mldb.exe on Windows.
            /// </summary>
            internal MldbTool(SDK sdk, string prefix = "") : base(sdk) { _Prefix = prefix; }

            public string Path
            {
                get { return PathHelper.Combine(SDK.Path, _Prefix, "tools", "mldb", System.IO.Path.ChangeExtension("mldb", SDK.GetExtension(SDK.Host, BinaryType.Executable))); }
            }
        }

        public class ToolchainInfo : SDKTool
        {
            internal ToolchainInfo(SDK sdk) : base(sdk) { }

            public string Binaries { get { return PathHelper.Combine(Root, "bin"); } }
            public string Root { get { return PathHelper.Combine(SDK.Path, "tools", "toolchains"); } }
            public string SystemRoot { get { return PathHelper.Combine(SDK.Path, "lumin"); } }

            public IEnumerable<string>  IncludePaths
            {
                get
                {
                    yield return PathHelper.Combine(SystemRoot, "stl", "libc++", "include");
                }
            }

            public IEnumerable<string>  LibraryPaths
            {
                get
                {
                    yield return PathHelper.Combine(SystemRoot, "stl", "libc++", "lib");
                    yield return PathHelper.Combine(Root, "lib", "gcc", "aarch64-linux-android", "4.9.x");
                }
            }

            public string               GetClangPath(bool isCpp = true)
            {
                // The C++ driver is "clang++" and the C driver is "clang". On Windows the default
                // call gives <root>/bin/clang++.exe.
                return PathHelper.Combine(Binaries, System.IO.Path.ChangeExtension(string.Format("clang{0}", isCpp ? "++" : ""), SDK.GetExtension(BinaryType.Executable)));
            }
            public string               GetGCCToolPath(string tool)
            {
                // Tool names are prefixed with the target triple. For example, "ar" on Windows
                // gives bin/aarch64-linux-android-ar.exe.
                return PathHelper.Combine(Binaries, System.IO.Path.ChangeExtension(string.Format("{0}-{1}", SDK.Target, tool), SDK.GetExtension(BinaryType.Executable)));
            }
            public string               GetPathForLibrary(string libName, BinaryType allowed = BinaryType.SharedLibrary | BinaryType.StaticLibrary)
            {
                // Returns the first existing candidate from the search, or null if none exists.
                return SearchForLibrary(libName, LibraryPaths, allowed).FirstOrDefault();
            }

            /// <summary>
            /// Searches each library path in order, trying static before shared within each path.
            /// Extensions always come from the Linux64 table, whatever the host. Static names get a
            /// "lib" prefix and shared names do not. For example, "c++" is tried as "libc++.a" and
            /// then as "c++.so". The search is lazy, so it stops at the first hit taken by
            /// FirstOrDefault.
            /// </summary>
            private IEnumerable<string> SearchForLibrary(string name, IEnumerable<string> paths, BinaryType allowed)
            {
                var basenames = new BinaryType[] { BinaryType.StaticLibrary, BinaryType.SharedLibrary };
                foreach (var path in paths)
                {
                    foreach (var basename in basenames)
                    {
                        // Skips any kind whose bit is not present in the allowed mask.
                        if ((basename & allowed) == 0) continue;
                        var formattedName = System.IO.Path.ChangeExtension(string.Format("{0}{1}", (basename == BinaryType.StaticLibrary) ? "lib" : "", name), SDK.GetExtension(HostType.Linux64, basename));
                        var fullLibraryPath = PathHelper.Combine(path, formattedName);
                        if (PathHelper.Exists(fullLibraryPath))
                            yield return fullLibraryPath;
                    }
                }
            }
        }

        public class InternalTools : SDKTool
        {
            readonly MldbTool       _Mldb;
            /// <summary>
            /// Keeps a separate mldb whose path is rooted under the internal directory.
            /// </summary>
            internal InternalTools(SDK sdk) : base(sdk) { _Mldb = new MldbTool(sdk, "internal"); }

            public string       Root        { get { return PathHelper.Combine(SDK.Path, "internal"); } }
            public string       CertPath    { get { return PathHelper.Combine(Root, "ml_internal"); } }
            public MldbTool     Mldb        { get { return _Mldb; } }
        }

        #region SDK Path tracking
        /// <summary>
        /// The EditorPrefs key for the per-user SDK path; it is read and written by
        /// UserBuildSettings.SDKPath.
        /// </summary>
        internal const string DirectoryPreferenceKey = "LuminSDKRoot";

        /// <summary>
        /// Resolution order: the saved setting, then MLSDK_UNITY, then MLSDK_ROOT, then an optional
        /// folder prompt, and finally MLSDK.
        /// </summary>
        private static string GetPath(bool prompt = false)
        {
            string path = UserBuildSettings.SDKPath;
            if (!IsPathValid(path)) path = Environment.GetEnvironmentVariable("MLSDK_UNITY");
            if (!IsPathValid(path)) path = Environment.GetEnvironmentVariable("MLSDK_ROOT");

            if (!IsPathValid(path) && prompt)
            {
                // The prompt repeats until a valid folder is picked or the dialog returns empty,
                // for example when cancelled. An error is shown only for a non-empty invalid
                // choice.
                do
                {
                    path = EditorUtility.OpenFolderPanel("Select Lumin SDK", "", null);
                    if (!IsPathValid(path) && !String.IsNullOrEmpty(path))
                    {
                        DialogHelper.Prompt("Invalid Lumin SDK Path!", "Could not find a valid Lumin SDK at this location. Please provide a valid Lumin SDK path.", "OK", "", false);
                    }
                } while (!IsPathValid(path) && !String.IsNullOrEmpty(path));
            }

            // MLSDK is consulted only after the prompt, so a valid folder picked by the user takes
            // priority over it.
            bool fromFallbackVariable = false;
            if (!IsPathValid(path))
            {
                path = Environment.GetEnvironmentVariable("MLSDK");
                fromFallbackVariable = true;
            }

            // When no source gives a valid path, null is returned and nothing is saved.
            if (!IsPathValid(path)) return null;

            if (fromFallbackVariable)
            {
                DialogHelper.Prompt("No Lumin SDK Path selected!", string.Format("Using MLSDK Environment Variable, Path set to \"{0}\".You can set the Lumin SDK path in build settings to override this value.", path), "OK", "", false);
            }
            // Saving the path means later calls find it in the first step and skip the other
            // sources.
            UserBuildSettings.SDKPath = path;
            return path;
        }

        /// <summary>
        /// A path is valid only if it is non-empty, is an existing directory, and has a ".metadata"
        /// subdirectory.
        /// </summary>
        public static bool IsPathValid(string path)
        {
            if (String.IsNullOrEmpty(path)) return false;
            if (!Directory.Exists(path)) return false;
            if (!Directory.Exists(System.IO.Path.Combine(path, ".metadata"))) return false;
            return true;
        }
        #endregion
    }

    public static class UserBuildSettings
    {
        #region Raw Get/Set
        /// <summary>
        /// Every setting is keyed under the Lumin build target's name in the editor's platform
        /// settings.
        /// </summary>
        private static string _RawGet(string key)                    { return EditorUserBuildSettings.GetPlatformSettings(BuildPipeline.GetBuildTargetName(BuildTarget.Lumin), key); }
        
        private static void   _RawSet(string key, string value)  { EditorUserBuildSettings.SetPlatformSettings(BuildPipeline.GetBuildTargetName(BuildTarget.Lumin), key, value); }
        #endregion

        /// <summary>
        /// Any variation other than Release counts as development, including the Debug default
        /// returned for a missing value.
        /// </summary>
        internal static bool isDevelopmentBuild { get { return buildVariation != LuminBuildVariation.Release; } }

        public static LuminBuildVariation buildVariation
        {
            get
            {
                // A missing or unparseable value makes Enum.Parse throw, and the catch turns that
                // into Debug.
                try { return (LuminBuildVariation)Enum.Parse(typeof(LuminBuildVariation), _RawGet("LuminBuildVariation")); }
                catch (Exception) { return LuminBuildVariation.Debug; }
            }
            set { _RawSet("LuminBuildVariation", value.ToString()); }
        }

        internal static bool copyMabuPackageFile
        {
            // Booleans are saved in lowercase ("true"/"false"), and only an exact "true" reads
            // back as true, so a missing value reads as false.
            get { return _RawGet("CopyMabuPackageFile") == "true"; }
            set { _RawSet("CopyMabuPackageFile", value.ToString().ToLower());  }
        }

        internal static bool copyUnpackagedPlayer
        {
            get { return _RawGet("CopyUnpackagedPlayer") == "true"; }
            set { _RawSet("CopyUnpackagedPlayer", value.ToString().ToLower()); }
        }

        public static int debugPort
        {
            get
            {
                // A missing or non-numeric value falls back to port 10000.
                try { return int.Parse(_RawGet("MelreNixDebugPort")); }
                catch (Exception) { return 10000; }
            }
            set { _RawSet("MelreNixDebugPort", value.ToString()); }
        }

        public static bool isPackageDebuggable
        {
            get { return _RawGet("IsPackageDebuggable") == "true"; }
            set { _RawSet("IsPackageDebuggable", value.ToString().ToLower()); }
        }

        public static bool launchWithDebugger
        {
            get { return _RawGet("LaunchWithDebugger") == "true"; }
            set { _RawSet("LaunchWithDebugger", value.ToString().ToLower()); }
        }

        public static string SDKPath
        {
            get
            {
                // The getter prefers the per-user EditorPrefs value and falls back to the platform
                // setting. The setter writes only EditorPrefs, so the platform setting is never
                // updated here.
                var editorPref = EditorPrefs.GetString(SDK.DirectoryPreferenceKey);
                if(string.IsNullOrEmpty(editorPref))
                {
                    return _RawGet("SDKPath");
                }

                return editorPref;
            }
            set { EditorPrefs.SetString(SDK.DirectoryPreferenceKey, value); }
        }
    }
}
