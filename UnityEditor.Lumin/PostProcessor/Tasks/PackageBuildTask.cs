/*
 * Turns the staged build into a package. It copies the chosen variation's Player.elf into the
 * staging area, writes manifest.xml next to it, writes a .package file listing each staged item
 * and its target folder, then runs mabu. The task also writes to the context: it sets
 * MabuCertificates and PackageFile, and the mabu run that follows reads them.
 */
using System.IO;
using UnityEditor.Lumin.Packaging;
using UnityEditor.Lumin.Packaging.Mabu;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class PackageBuildTask : BasicTask
    {
        public PackageBuildTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            EmitProgressUpdate("Copying the player", 0f);
            // The enum name is the folder name, so a Release build copies <player
            // package>/Variations/Release/Player.elf.
            string player = PathHelper.Combine(ctx.PlayerPackage, "Variations", UserBuildSettings.buildVariation.ToString(), "Player.elf");
            FileUtil.CopyFileOrDirectory(player, PathHelper.Combine(ctx.StagingArea, "Player.elf"));

            EmitProgressUpdate("Writing the manifest", 0.2f);
            ManifestBuilder.WriteManifestToFile(ctx, PathHelper.Combine(ctx.StagingArea, "manifest.xml"));
            ctx.MabuCertificates = PlayerSettings.Lumin.certificatePath;

            // Local paths are relative to the folder of the .package file
            EmitProgressUpdate("Writing the package file", 0.3f);
            ctx.PackageFile = PathHelper.Combine(ctx.StagingArea, $"{PlayerSettings.productName}.package");
            var builder = new PackageBuilder()
                .AddToPackage("Player.elf", "bin")
                .AddToPackage(PathHelper.Combine("Data", "Native", "libil2cpp.so"), "bin")
                .AddToPackage("Data", "bin")
                .AddToPackage(ctx.SDK.Toolchain.GetPathForLibrary("c++_shared"), "bin");
            // The icon folder is packaged only when something earlier staged it. It gets no bin
            // target, so its files stay at the package root, for example Icon/Model/model.fbx.
            if (Directory.Exists(PathHelper.Combine(ctx.StagingArea, "Icon")))
            {
                builder.AddToPackage("Icon");
            }
            builder.WriteToFile(ctx.PackageFile);

            EmitProgressUpdate("Running mabu", 0.4f);
            new MabuInvocation(this, ctx).Run(process => EmitProgressUpdate("Running mabu", 0.5f));
        }

        public override string Name => "Package Build";
    }
}
