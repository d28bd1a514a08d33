/*
 * Holds three checks. The first finds the Lumin SDK and stores it in the context. The second
 * requires a reverse-domain application identifier. The third, for Build and Run only, requires
 * mldb to list at least one device. Each failure throws an Exception whose message is meant for
 * the user. VerifyDeviceTask reads ctx.SDK.Mldb, so VerifyMLSDKTask must have run before it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class VerifyMLSDKTask : BasicTask
    {
        public VerifyMLSDKTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            EmitProgressUpdate("Looking for the Lumin SDK", 0f);
            try
            {
                ctx.SDK = SDK.Find(true);
            }
            catch (Exception ex)
            {
                // The SDK lookup's own error is kept as the inner exception, while the message
                // tells the user where to set the path.
                throw new Exception("No valid Lumin SDK was found. Please set the Lumin SDK path in the External Tools section of the Preferences menu.", ex);
            }
        }

        public override string Name => "Verify Lumin SDK";
    }

    class VerifyPackageName : BasicTask
    {
        /// <summary>
        /// The \z anchor rejects even a trailing newline, which $ would let through.
        /// "com.company.app_2" passes. "application" has one part, "com.2company.app" has a part
        /// starting with a digit and "com.my-company.app" has a hyphen, so all three fail.
        /// </summary>
        static readonly Regex kPackageNamePattern = new Regex(@"^[A-Za-z][A-Za-z0-9_]*(\.[A-Za-z][A-Za-z0-9_]*)+\z");

        public VerifyPackageName() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            EmitProgressUpdate("Checking the application identifier", 0f);
            string identifier = PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Lumin);
            if (!kPackageNamePattern.IsMatch(identifier))
            {
                throw new Exception($"The application identifier \"{identifier}\" is not valid. It must be a reverse domain name (com.company.product): two or more parts separated by dots, each starting with a letter, then letters, digits or underscores.");
            }
        }

        public override string Name => "Verify Package Name";
    }

    class VerifyDeviceTask : BasicTask
    {
        public VerifyDeviceTask() : base() {}

        public override void Execute(PostProcessorContext ctx)
        {
            if (!ctx.AutoRunPlayer)
            {
                return;
            }

            EmitProgressUpdate("Looking for a connected device", 0f);
            var psi = new ProcessStartInfo(ctx.SDK.Mldb.Path, "devices") { CreateNoWindow = true };
            // Blank lines and mldb's "List of devices" header are dropped, so only device lines
            // count. Passing false keeps this output out of the log.
            var devices = Command.Run(psi, null, $"{Name}: Unable to list the Lumin devices.", false)
                .Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("List of devices"));
            if (!devices.Any())
            {
                throw new Exception("No Lumin device is connected. Connect a device to build and run.");
            }
        }

        public override string Name => "Verify Device";
    }
}
