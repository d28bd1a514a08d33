// Stand-in for the Unity Editor's IL2CPP pipeline and assembly reference checker (the host program, not
// rebuilt). No compiler runs: the il2cpp command is logged and an empty native library is written.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using UnityEditor;
using UnityEditor.Build.Reporting;

namespace UnityEditorInternal
{
    public abstract class Il2CppNativeCodeBuilder
    {
        public abstract string CompilerPlatform { get; }
        public abstract string CompilerArchitecture { get; }
        public virtual string CacheDirectory => null;
        public virtual IEnumerable<string> AdditionalIl2CPPArguments => new string[0];
    }

    public abstract class BaseIl2CppPlatformProvider
    {
        protected BaseIl2CppPlatformProvider(BuildTarget target, string libraryFolder, BuildReport report)
        {
            this.target = target;
            this.libraryFolder = libraryFolder;
        }

        public BuildTarget target { get; }
        public string libraryFolder { get; }

        public abstract Il2CppNativeCodeBuilder CreateIl2CppNativeCodeBuilder();
        public abstract string nativeLibraryFileName { get; }
        public virtual bool enableStackTraces => false;
        public virtual string[] includePaths => new string[0];
        public virtual bool supportsEngineStripping => false;
        public virtual bool supportsManagedDebugging => false;
    }

    public static class IL2CPPUtils
    {
        public static void RunIl2Cpp(string stagingAreaData, BaseIl2CppPlatformProvider platformProvider, RuntimeClassRegistry usedClasses)
        {
            var builder = platformProvider.CreateIl2CppNativeCodeBuilder();
            var native = Path.Combine(stagingAreaData, "Native");
            UnityEngine.Debug.Log($"{Path.Combine(platformProvider.libraryFolder, "build", "il2cpp")} --compile-cpp --platform={builder.CompilerPlatform} " +
                $"--architecture={builder.CompilerArchitecture} --cachedirectory=\"{builder.CacheDirectory}\" " +
                $"{string.Join(" ", builder.AdditionalIl2CPPArguments)} --outputpath=\"{Path.Combine(native, platformProvider.nativeLibraryFileName)}\"");
            Directory.CreateDirectory(native);
            File.WriteAllBytes(Path.Combine(native, platformProvider.nativeLibraryFileName), new byte[0]);
        }
    }
}

namespace UnityEditor
{
    public class AssemblyReferenceChecker
    {
        readonly HashSet<string> m_ReferencedTypes = new HashSet<string>();

        /// Reads the type references of each assembly in the folder.
        public void CollectReferences(string path, bool collectMethods, float progressValue, bool ignoreSystemDlls)
        {
            // Unlike Unity's checker, which can also collect method references and skip system
            // assemblies, this stub ignores collectMethods, progressValue and ignoreSystemDlls. It
            // records only the full names of referenced types.
            if (!Directory.Exists(path))
                return;
            foreach (var file in Directory.GetFiles(path, "*.dll"))
            {
                using (var pe = new PEReader(File.OpenRead(file)))
                {
                    if (!pe.HasMetadata)
                        continue;
                    var reader = pe.GetMetadataReader();
                    foreach (var type in reader.TypeReferences.Select(reader.GetTypeReference))
                    {
                        var ns = reader.GetString(type.Namespace);
                        m_ReferencedTypes.Add(ns.Length == 0 ? reader.GetString(type.Name) : ns + "." + reader.GetString(type.Name));
                    }
                }
            }
        }

        public bool HasReferenceToType(string typeName) => m_ReferencedTypes.Contains(typeName);
    }
}
