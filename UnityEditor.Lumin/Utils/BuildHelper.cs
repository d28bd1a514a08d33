/*
 * Lists, in enum order (Debug, then Release), each build variation whose Variations/<name> file or
 * folder exists in the Lumin playback engine directory. If none are installed, the sequence is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEditor.Lumin.Utils
{
    static class BuildHelper
    {
        /// The variations whose player is installed in the Lumin player package.
        public static IEnumerable<LuminBuildVariation> GetInstalledVariations()
        {
            var playerPackage = BuildPipeline.GetPlaybackEngineDirectory(BuildTarget.Lumin, BuildOptions.None);
            return Enum.GetValues(typeof(LuminBuildVariation)).Cast<LuminBuildVariation>()
                .Where(v => PathHelper.Exists(PathHelper.Combine(playerPackage, "Variations", v.ToString())));
        }
    }
}
