/*
 * Models the app manifest as a tree of Manifest, Application, Component and Icon objects, each
 * turning itself into an XElement through ToManifestXML. Manifest builds the root element and
 * hands off to its App, which emits one uses-privilege element per privilege and one component
 * element per component, and each component in turn hands off to its Icon. Attribute values go
 * through ManifestBuilder.CreateAttribute. App and every component's Icon must be assigned before
 * serializing, since their methods are called on them directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace UnityEditor.Lumin.Packaging.Manifest
{
    public class Application : IManifestElement
    {
        List<Component> components;
        /// <summary>
        /// A set, so adding the same privilege name twice still yields a single uses-privilege
        /// element.
        /// </summary>
        HashSet<string> privileges;
        Icon icon;
        string sdkVersion;
        string visibleName;
        uint minimumPlatformAPILevel;

        /// <summary>
        /// MinimumPlatformAPILevel is not set here, so it stays 0 until assigned.
        /// </summary>
        public Application()
        {
            Components = new List<Component>();
            Privileges = new HashSet<string>();
            Icon = null;
            SDKVersion = "0.1";
            VisibleName = "MyUnityApp";
        }

        public List<Component> Components { get => components; set => components = value; }
        public HashSet<string> Privileges { get => privileges; set => privileges = value; }
        public Icon Icon { get => icon; set => icon = value; }
        public string SDKVersion { get => sdkVersion; set => sdkVersion = value; }
        public string VisibleName { get => visibleName; set => visibleName = value; }
        public uint MinimumPlatformAPILevel { get => minimumPlatformAPILevel; set => minimumPlatformAPILevel = value; }

        /// <summary>
        /// The privilege and component sequences are lazy; XElement enumerates them while it is
        /// being built, so the elements follow the set's enumeration order and the list order.
        /// </summary>
        public XNode ToManifestXML()
        {
            return new XElement("application",
                ManifestBuilder.CreateAttribute("visible_name", VisibleName),
                ManifestBuilder.CreateAttribute("sdk_version", SDKVersion),
                ManifestBuilder.CreateAttribute("min_api_level", MinimumPlatformAPILevel),
                Privileges.Select(p =>
                {
                    return new XElement("uses-privilege", ManifestBuilder.CreateAttribute("name", p));
                }),
                Components.Select(c => c.ToManifestXML())
            );
        }
    }

    public class Component : IManifestElement
    {
        string binaryName;
        Icon icon;
        string name;
        ComponentType type;
        string visibleName;

        public Component() { }

        public string BinaryName { get => binaryName; set => binaryName = value; }
        public Icon Icon { get => icon; set => icon = value; }
        public string Name { get => name; set => name = value; }
        public ComponentType Type { get => type; set => type = value; }
        public string VisibleName { get => visibleName; set => visibleName = value; }

        /// <summary>
        /// Icon is dereferenced without a check, so a component needs an Icon assigned before this
        /// runs.
        /// </summary>
        public XNode ToManifestXML()
        {
            return new XElement("component",
                ManifestBuilder.CreateAttribute("name", Name),
                ManifestBuilder.CreateAttribute("visible_name", VisibleName),
                ManifestBuilder.CreateAttribute("binary_name", BinaryName),
                ManifestBuilder.CreateAttribute("type", Type),
                Icon.ToManifestXML()
            );
        }
    }

    public class Icon : IManifestElement
    {
        string name;

        public Icon() { }

        public string Name { get => name; set => name = value; }

        /// <summary>
        /// Every icon gets the same two fixed folder paths.
        /// </summary>
        public XNode ToManifestXML()
        {
            return new XElement("icon",
                ManifestBuilder.CreateAttribute("model_folder", "Icon/Model"),
                ManifestBuilder.CreateAttribute("portal_folder", "Icon/Portal")
            );
        }
    }

    public class Manifest : IManifestElement
    {
        Application app;
        string packageName;
        int versionCode;
        string versionName;

        public Manifest() { }

        public Application App { get => app; set => app = value; }
        public string PackageName { get => packageName; set => packageName = value; }
        public int VersionCode { get => versionCode; set => versionCode = value; }
        public string VersionName { get => versionName; set => versionName = value; }

        public XNode ToManifestXML()
        {
            // Declares the ml namespace prefix on the root, then adds the package identity
            // attributes and the nested application element.
            return new XElement("manifest",
                new XAttribute(XNamespace.Xmlns + "ml", "magicleap"),
                ManifestBuilder.CreateAttribute("package", PackageName),
                ManifestBuilder.CreateAttribute("version_code", VersionCode),
                ManifestBuilder.CreateAttribute("version_name", VersionName),
                App.ToManifestXML()
            );
        }
    }
}
