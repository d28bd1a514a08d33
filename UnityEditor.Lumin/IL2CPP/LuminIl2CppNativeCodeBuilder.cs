/*
 * Configures IL2CPP native compilation for Lumin with fixed platform and ARM64 architecture names,
 * a cache folder local to the project, and extra arguments for verbose output and statistics.
 */
using System.Collections.Generic;
using System.IO;
using UnityEditorInternal;
using UnityEditor.Utils;
using Application = UnityEngine.Application;

namespace UnityEditor.Lumin.IL2CPP
{
    public class LuminIl2CppNativeCodeBuilder : Il2CppNativeCodeBuilder
    {
        public LuminIl2CppNativeCodeBuilder() { }

        public override string CompilerPlatform
        {
            get { return "Lumin"; }
        }

        public override string CompilerArchitecture
        {
            get { return "ARM64"; }
        }

        public override string CacheDirectory
        {
            get
            {
                // Resolves to the folder that holds Assets, then Library/il2cpp_cache.
                return UnityEditor.Utils.Paths.Combine(Path.GetFullPath(Application.dataPath), "..", "Library", "il2cpp_cache");
            }
        }

        public override IEnumerable<string> AdditionalIl2CPPArguments
        {
            get
            {
                yield return "--verbose";
                yield return "--enable-stats";
                // The folder is quoted so that a path with spaces passes as a single argument;
                // like the cache, it lies under the project's Library folder.
                yield return "--stats-output-dir=\"" + Application.dataPath + "/../Library/il2cpp_stats\"";
            }
        }
    }
}
