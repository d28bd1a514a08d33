namespace UnityEditor.Lumin.Packaging.Mabu
{
    /// What mabu is run with.
    public interface IMabuContext
    {
        /// <summary>
        /// Supplies the Mabu tool and the MLSDK path used on the command line.
        /// </summary>
        SDK SDK { get; }
        string PackageFile { get; }
        string OutDir { get; }
        string ManifestFile { get; }
    }

    /// One entry of a mabu file: a key and its values.
    public interface IMabuElement
    {
        /// <summary>
        /// Written as "KEY = \" followed by one continued line per value.
        /// </summary>
        string Key { get; }
        string[] Values { get; }
    }

    /// A mabu file (.package, .comp) made of elements.
    public interface IMabuDocument
    {
        IMabuElement[] Elements { get; }
    }
}
