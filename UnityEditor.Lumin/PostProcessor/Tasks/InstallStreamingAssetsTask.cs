/*
 * Copies the project's Assets/StreamingAssets folder, under the same name, into the staging data
 * folder. A project without that folder is skipped at once, with no progress update shown.
 */
using System.IO;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class InstallStreamingAssetsTask : BasicTask
    {
        public InstallStreamingAssetsTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            string streamingAssets = PathHelper.Combine(UnityEngine.Application.dataPath, "StreamingAssets");
            if (!Directory.Exists(streamingAssets))
            {
                return;
            }

            EmitProgressUpdate("Copying streaming assets", 0f);
            FileUtil.CopyFileOrDirectory(streamingAssets, PathHelper.Combine(ctx.StagingAreaData, "StreamingAssets"));
        }

        public override string Name => "Install Streaming Assets";
    }
}
