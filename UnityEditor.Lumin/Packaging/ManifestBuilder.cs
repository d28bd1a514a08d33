/*
 * Produces the manifest.xml of a Lumin package at a given path. If no custom manifest exists under
 * Assets/Plugins/Lumin, one is built from PlayerSettings and the post-processor context through
 * the Manifest model. Otherwise the custom file is copied, its read-only flag is cleared and build
 * values are merged into it. The merge overwrites the package name, the visible names and the
 * .fullscreen component's binary, type and icon folders. It raises the minimum API level to at
 * least the context's level and adds missing privileges, and any failure during the merge is
 * rethrown as ManifestBuildFailure.
 */
using System;

using System.IO;
using System.Linq;

using UnityEditor.Lumin.PostProcessor;

namespace UnityEditor.Lumin.Utils
{
    /// <summary>
    /// Carries the underlying exception as its inner exception so the cause of a failed merge is
    /// kept.
    /// </summary>
    class ManifestBuildFailure : Exception
    {
        public ManifestBuildFailure(string message, Exception inner) : base(message, inner) {}
    }
}

namespace UnityEditor.Lumin.Packaging
{
    public class ManifestBuilder
    {
        /// <summary>
        /// All manifest attributes written here are qualified with this namespace, while element
        /// names stay unqualified.
        /// </summary>
        public static readonly System.Xml.Linq.XNamespace ML = "magicleap";

        /// Returns the location of the custom manifest in the project.
        public static readonly string CustomManifestPath = Utils.PathHelper.Combine(UnityEngine.Application.dataPath, "Plugins", "Lumin", "manifest.xml");

        /// Returns true if the custom manifest exists in the project.
        public static bool CustomManifestExists { get { return File.Exists(CustomManifestPath); } }

        private static readonly string ManifestFailureError = "The manifest.xml file contained unexpected or deprecated content. Please correct the manifest file and try again. \n https://creator.magicleap.com/learn/guides/declare-your-manifest";
        private static readonly string MinAPILevelAttributeName = "min_api_level";

        /// <summary>
        /// Example: CreateAttribute("name", "x") gives a name attribute in the ML namespace with
        /// the value x.
        /// </summary>
        internal static System.Xml.Linq.XAttribute CreateAttribute(string key, object value)
        {
            return new System.Xml.Linq.XAttribute(ML + key, value);
        }

        internal static System.Xml.Linq.XElement CreateManifest(PostProcessorContext ctx)
        {
            var appNode = new Packaging.Manifest.Application
            {
                VisibleName = PlayerSettings.productName,
                SDKVersion = "1.0",
                MinimumPlatformAPILevel = ctx.PlatformAPILevel,
                Privileges = new System.Collections.Generic.HashSet<string>(),
                Components = new System.Collections.Generic.List<Packaging.Manifest.Component>{
                    new Packaging.Manifest.Component
                    {
                        Name = ".fullscreen",
                        VisibleName = PlayerSettings.productName,
                        BinaryName = "bin/Player.elf",
                        Type = PlayerSettings.Lumin.isChannelApp ? Packaging.Manifest.ComponentType.channel : Packaging.Manifest.ComponentType.mldash,
                        Icon = new Packaging.Manifest.Icon()
                    }
                }
            };
            // Privileges is a set, so repeated permissions collapse into one; a null array leaves
            // it empty.
            if (ctx.RequiredPermissions != null)
                Array.ForEach(ctx.RequiredPermissions, s => appNode.Privileges.Add(s));

            var manifest = new Packaging.Manifest.Manifest
            {
                PackageName = PlayerSettings.GetApplicationIdentifier(UnityEditor.BuildTargetGroup.Lumin),
                VersionCode = PlayerSettings.Lumin.versionCode,
                VersionName = PlayerSettings.Lumin.versionName,
                App = appNode,
            };
            return (System.Xml.Linq.XElement)manifest.ToManifestXML();
        }

        /// <summary>
        /// Matches existing uses-privilege elements by their ML-qualified name. Existing ones are
        /// kept and missing ones are appended; a null element or list leaves the document
        /// unchanged.
        /// </summary>
        private static void AddPrivilegesIfMissing(System.Xml.Linq.XElement appElement, params string[] privs)
        {
            if (appElement == null || privs == null)
                return;

            foreach (var priv in privs)
            {
                var privilegeElement = appElement.Elements("uses-privilege").Where(n => (string)n.Attribute(ML + "name") == priv).FirstOrDefault();
                if (privilegeElement == null)
                    appElement.Add(new System.Xml.Linq.XElement("uses-privilege", CreateAttribute("name", priv)));
            }
        }

        private static void MergeToCustomManifest(PostProcessorContext ctx, string path)
        {
            try
            {
                var doc = System.Xml.Linq.XDocument.Load(path);
                // The declaration is set to version 1.0, utf-8, whatever the custom file had.
                doc.Declaration = new System.Xml.Linq.XDeclaration("1.0", "utf-8", null);
                var manifestElement = doc.Element("manifest");
                if (manifestElement != null)
                {
                    manifestElement.SetAttributeValue(ML + "package", PlayerSettings.GetApplicationIdentifier(BuildTargetGroup.Lumin));
                }
                // SingleOrDefault throws if there is more than one application element, and the
                // catch below turns that into ManifestBuildFailure.
                var appElement = doc.Descendants("application").SingleOrDefault();
                if (appElement != null)
                {
                    appElement.SetAttributeValue(ML + "visible_name", PlayerSettings.productName);
                    var element = appElement.Attribute(ML + ManifestBuilder.MinAPILevelAttributeName);
                    if (element is null)
                    {
                        appElement.SetAttributeValue(ML + ManifestBuilder.MinAPILevelAttributeName, ctx.PlatformAPILevel);
                    }
                    else
                    {
                        // Example: a custom min_api_level of 2 with a context level of 4 becomes
                        // 4, a value of 6 stays 6, and a non-numeric value is replaced by the
                        // context level.
                        int num = 0;
                        if (int.TryParse(element.Value, out num))
                            element.Value = Math.Max(num, ctx.PlatformAPILevel).ToString();
                        else
                            element.Value = ctx.PlatformAPILevel.ToString();
                    }
                }
                var matchedComponentNodes = doc.Descendants("component").Where(node => (string)node.Attribute(ML + "name") == ".fullscreen");
                // More than one .fullscreen component is logged and then thrown, and the catch
                // wraps the exception.
                if (matchedComponentNodes.Count() > 1)
                {
                    UnityEngine.Debug.LogError($"Custom Manifest contained more than one component with name \".fullscreen\". Only one .fullscreen component is allowed.");
                    throw new Exception();
                }
                var componentElement = matchedComponentNodes.FirstOrDefault();
                // If the custom manifest has no .fullscreen component, its components are left as
                // they are and none is added.
                if (componentElement != null)
                {
                    componentElement.SetAttributeValue(ML + "name", ".fullscreen");
                    componentElement.SetAttributeValue(ML + "visible_name", PlayerSettings.productName);
                    componentElement.SetAttributeValue(ML + "binary_name", "bin/Player.elf");
                    componentElement.SetAttributeValue(ML + "type", PlayerSettings.Lumin.isChannelApp ? Packaging.Manifest.ComponentType.channel : Packaging.Manifest.ComponentType.mldash);
                    // Throws, and so fails the merge, if the component holds more than one icon
                    // element.
                    var iconElement = componentElement.Descendants("icon").SingleOrDefault();
                    if (iconElement != null)
                    {
                        iconElement.SetAttributeValue(ML + "model_folder", "Icon/Model");
                        iconElement.SetAttributeValue(ML + "portal_folder", "Icon/Portal");
                    }
                }
                // appElement may be null here, in which case no privileges are added.
                AddPrivilegesIfMissing(appElement, ctx.RequiredPermissions);
                doc.Save(path);
            }
            catch (Exception ex)
            {
                throw new Utils.ManifestBuildFailure(ManifestFailureError, ex);
            }
        }

        /// <summary>
        /// The target path is overwritten in both branches.
        /// </summary>
        public static void WriteManifestToFile(PostProcessorContext ctx, string path)
        {
            if (!CustomManifestExists)
            {
                var doc = new System.Xml.Linq.XDocument();
                doc.Add(CreateManifest(ctx));
                // The declaration is set after the root is added, matching what the merge path
                // writes.
                doc.Declaration = new System.Xml.Linq.XDeclaration("1.0", "utf-8", null);
                doc.Save(path);
            }
            else
            {
                // Overwrites any existing file at path. The copy can carry the source's read-only
                // flag, which is cleared below so that the merge can save over it.
                File.Copy(CustomManifestPath, path, true);
                var attributes = File.GetAttributes(path);

                //remove the readonly attribute.
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes = attributes & ~FileAttributes.ReadOnly;
                    File.SetAttributes(path, attributes);
                }

                MergeToCustomManifest(ctx, path);
            }
        }
    }
}
