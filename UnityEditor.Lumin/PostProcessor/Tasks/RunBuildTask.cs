/*
 * Installs the built package on the connected device with mldb, then launches it by its
 * application identifier, optionally waiting for a debugger. Both commands log their output, and a
 * non-zero mldb exit fails the build through Command.Run.
 */
using System.Diagnostics;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class RunBuildTask : BasicTask
    {
        public RunBuildTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            string identifier = PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Lumin);

            EmitProgressUpdate("Installing the package on the device", 0f);
            var install = new ProcessStartInfo(ctx.SDK.Mldb.Path, $"install -u \"{ctx.InstallPackageFile}\"") { CreateNoWindow = true };
            Command.Run(install, null, $"{Name}: Unable to install {ctx.InstallPackageFile} on the device.", true);

            EmitProgressUpdate("Launching the application", 0.5f);
            // With the debugger on, the command reads "launch --wait-for-debugger 10123
            // com.company.app". The trailing space keeps the port apart from the identifier.
            string debugger = UserBuildSettings.launchWithDebugger ? $"--wait-for-debugger {UserBuildSettings.debugPort} " : "";
            var launch = new ProcessStartInfo(ctx.SDK.Mldb.Path, $"launch {debugger}{identifier}") { CreateNoWindow = true };
            Command.Run(launch, null, $"{Name}: Unable to launch {identifier} on the device.", true);
        }

        public override string Name => "Run Build";
    }
}
