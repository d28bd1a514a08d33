/*
 * Lets manifest parts render themselves as XML nodes, and names the two component types.
 */
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
    public interface IManifestElement
    {
        XNode ToManifestXML();
    }

    public enum ComponentType
    {
        channel,
        mldash,
    }
}
