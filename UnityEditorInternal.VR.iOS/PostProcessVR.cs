/*
 * Unity's editor calls the PostProcessBuild-marked handler after a player build, passing the build
 * target and output path.
 */
using UnityEngine;
using UnityEditor.Callbacks;
using UnityEditor;

namespace UnityEditorInternal.VR.iOS
{
    public static class PostProcessVR
    {
        [PostProcessBuild]
        static void PostProcessBuild_iOS( BuildTarget target, string path )
        {
        }
    }
}
