/*
 * Describes the Lumin platform to the IL2CPP build pipeline: where the il2cpp tools sit under the
 * given data folder, which native code builder to use, and a fixed set of capability flags.
 */
using UnityEditor.Build.Reporting;
using System.IO;
using UnityEditorInternal;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.IL2CPP
{
    class LuminIl2CppPlatformProvider : BaseIl2CppPlatformProvider
    {
        /// <summary>
        /// Example: a dataFolder of /x gives the tool folder /x/Tools/il2cpp.
        /// </summary>
        public LuminIl2CppPlatformProvider(BuildTarget target, string dataFolder, BuildReport report) :
            base(target, Path.Combine(dataFolder, "Tools/il2cpp"), report)
        {
        }

        /// <summary>
        /// Each call returns a new builder.
        /// </summary>
        public override Il2CppNativeCodeBuilder CreateIl2CppNativeCodeBuilder() => new LuminIl2CppNativeCodeBuilder();

        public override bool enableStackTraces => true;
        public override string[] includePaths => new string[0];
        public override string nativeLibraryFileName => "libil2cpp.so";
        public override bool supportsEngineStripping => false;
        public override bool supportsManagedDebugging => false;
    };
}
