/*
 * Collects data files and used components into a Mabu Package and writes its rendered text to a
 * .package file. AddToPackage and UseComponent return the builder, so calls can be chained before
 * WriteToFile. WriteToFile either replaces the file, or, when merging, appends the block only if
 * the file has no USES declaration of its own.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEditor.Lumin.Packaging.Mabu;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.Packaging
{
    public class PackageBuilder
    {
        private Package _Package = new Package();

        public PackageBuilder() { }

        public PackageBuilder AddToPackage(string localFileName, string packageDirectory = null)
        {
            _Package.Datas.Add(new DataFileList.Mapping(localFileName, packageDirectory));
            return this;
        }

        public PackageBuilder UseComponent(string componentName)
        {
            // Names with a space are quoted, e.g. my comp becomes "my comp", while core is left as
            // is.
            Func<string, string> fix = (s) => s.IndexOf(" ") != -1 ? $"\"{s}\"" : s;

            _Package.Uses.Add(fix(componentName));
            return this;
        }

        public void WriteToFile(string path, bool addToExisting = false)
        {
            Action<Stream, string> writeTo = (_stream, str) =>
            {
                var bytes = Encoding.UTF8.GetBytes(str);
                _stream.Write(bytes, 0, bytes.Length);
            };

            // Merging needs an existing file; otherwise a new file holding only the rendered block
            // is written.
            if (addToExisting && File.Exists(path))
            {
                var existingText = File.ReadAllText(path);
                // Multiline mode lets ^ match at each line start, so lines like "USES = \" or "
                // USES.debug=" count.
                var matches = Regex.Matches(existingText, @"(?m)^\s*USES(\.\S+)?\s*=");

                if (matches.Count == 0)
                {
                    using (StreamWriter file = File.AppendText(path))
                    {
                        file.Write(_Package.ToString());
                    }
                }
                else
                {
                    // A USES match is accepted only if the whole trimmed block is already in the
                    // file, as after an earlier merge; any other USES line conflicts and the build
                    // stops.
                    if (matches.Count > 0 && existingText.Contains(_Package.ToString().Trim()) == false)
                    {
                        throw new Exception($"Package file {path} already has a USES declaration! You may not have your own \"USES=\" statement in the .package file. Please remove it and try again.");
                    }
                }
            }
            else
            {
                // File.Create truncates an existing file, so prior content is replaced.
                using (var _stream = File.Create(path))
                {
                    writeTo(_stream, _Package.ToString());
                }
            }
        }
    }
}
