/*
 * A post-processing task that hands the staging area's data folder, the used-class registry and a
 * Lumin platform provider to IL2CPP. The provider is built from the context's build target, player
 * package and build report.
 */
using UnityEditor.Lumin.IL2CPP;
using UnityEditorInternal;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class IL2CPPCodeGenTask : BasicTask
    {
        public IL2CPPCodeGenTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            EmitProgressUpdate("Generating native code", 0f);
            var platformProvider = new LuminIl2CppPlatformProvider(ctx.BuildTarget, ctx.PlayerPackage, ctx.BuildReport);
            IL2CPPUtils.RunIl2Cpp(ctx.StagingAreaData, platformProvider, ctx.UsedClassRegistry);
        }

        public override string Name => "IL2CPP Code Generation";
    }
}
