using System.IO;

namespace UnityEditor.Lumin.Utils
{
    static class PathHelper
    {
        /// Joins the parts; an empty part adds nothing.
        public static string Combine(params string[] parts)
        {
            // A rooted part drops every part before it; a null part throws.
            return Path.Combine(parts);
        }

        /// True when a file or a folder is at this path.
        public static bool Exists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public static string ToPortablePath(string path)
        {
            return path.Replace('\\', '/');
        }

        public static string ToSystemPath(string path)
        {
            // "a\b/c" gives "a/b/c" on macOS or Linux and "a\b\c" on Windows.
            return ToPortablePath(path).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
