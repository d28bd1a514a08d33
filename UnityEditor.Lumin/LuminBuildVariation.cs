/*
 * The two player variations; each name doubles as a folder name under Variations.
 */
namespace UnityEditor.Lumin
{
    public enum LuminBuildVariation
    {
        Debug,
        Release,
    }
}
