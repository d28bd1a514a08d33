using System;
using System.IO;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEditor;
using UnityEngine.Lumin;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    /// <summary>
    /// Fills ctx.PlatformAPILevel and ctx.RequiredPermissions from attributes on types that the
    /// staged managed assemblies reference or that appear in TypesInScenes.xml.
    /// </summary>
    class ExtractPlatformRequirementsTask : BasicTask
    {
        public readonly string[] kDefaultPermissions = new string[] {
            "LowLatencyLightwear",
        };

        private struct PlatformReference
        {
            public string Name { get; set; }
            public uint Level { get; set; }
        }

        private struct PrivilegeReference
        {
            public string Name { get; set; }
            public string[] Privileges { get; set; }
        }

        /// <summary>
        /// These lists are never cleared, so a second Execute on the same instance keeps the first
        /// run's entries.
        /// </summary>
        private List<PlatformReference> m_PlatformAttributes = new List<PlatformReference>();
        private List<PrivilegeReference> m_PrivilegeAttributes = new List<PrivilegeReference>();
        private AssemblyReferenceChecker m_Checker = new AssemblyReferenceChecker();
        private List<string> m_TypesInScenes = new List<string>();

        public ExtractPlatformRequirementsTask() {}

        public override void Execute(PostProcessorContext ctx)
        {
            m_Checker.CollectReferences(ctx.StagingAreaDataManaged, true, 0.0f, true);
            m_TypesInScenes.AddRange(GetTypesInScenes(Path.Combine(ctx.StagingAreaDataManaged, "TypesInScenes.xml")));

            //examine the assemblies to work out the highest required platform level
            this.DiscoverPlatformMappings();
            this.DiscoverPrivilegeMappings();

            // Set platform API Level
            if (m_PlatformAttributes.Count() < 1)
            {
                // Default platform level
                ctx.PlatformAPILevel = 2;
            }
            else
            {
                // The highest level wins. Included types marked 3 and 5 give 5.
                ctx.PlatformAPILevel = m_PlatformAttributes.Select(a => a.Level).Max();
            }

            // Set required permissions
            var permissions = kDefaultPermissions.Clone() as string[];

            if (m_PrivilegeAttributes.Count() > 0 || PrivilegesForEngineTypes(m_Checker).Any())
            {
                // Distinct keeps the first occurrence, so the defaults stay first. "Internet" from
                // an attribute and from UnityWebRequest ends up as one entry.
                permissions = permissions
                    .Concat(m_PrivilegeAttributes.SelectMany(a => a.Privileges))
                    .Concat(PrivilegesForEngineTypes(m_Checker))
                    .Distinct()
                    .ToArray();
            }

            ctx.RequiredPermissions = permissions;
        }

        public override string Name => "Updating Lumin Manifest";

        /// <summary>
        /// Scans every assembly loaded in the editor domain. An assembly whose types cannot all
        /// load makes GetTypes throw, which fails the task.
        /// </summary>
        static IEnumerable<Type> GetAllTypes()
        {
            return from a in AppDomain.CurrentDomain.GetAssemblies()
                   from t in a.GetTypes()
                   select t;
        }

        IEnumerable<T> GetAllAttributesOfType<T>() where T : Attribute
        {
            return from t in GetAllTypes()
                   from a in Attribute.GetCustomAttributes(t)
                   where a is T
                   select a as T;
        }

        /// <summary>
        /// Lazily yields only the types that carry at least one T attribute, with all their T
        /// attributes.
        /// </summary>
        IEnumerable<KeyValuePair<Type, List<T>>> GetTypesWithAttributes<T>() where T : Attribute
        {
            foreach (var type in GetAllTypes())
            {
                var attributes = Attribute.GetCustomAttributes(type)
                    .OfType<T>()
                    .ToList();

                if (attributes.Count > 0)
                {
                    yield return new KeyValuePair<Type, List<T>>(type, attributes);
                }
            }
        }

        private bool ShouldIncludeType(string name)
        {
            // Scene types are matched by prefix, so "A.B" is also included by a scene type "A.BC".
            return m_Checker.HasReferenceToType(name)
                || m_TypesInScenes.Any(s => s.StartsWith(name));
        }

        IEnumerable<string> PrivilegesForEngineTypes(AssemblyReferenceChecker checker)
        {
            if (checker.HasReferenceToType("UnityEngine.Microphone"))
            {
               yield return "AudioCaptureMic";
            }
            if (checker.HasReferenceToType("UnityEngine.Networking.UnityWebRequest"))
            {
                yield return "Internet";
            }
        }

        void DiscoverPlatformMappings()
        {
            foreach (var typeToValue in this.GetTypesWithAttributes<UsesLuminPlatformLevelAttribute>())
            {
                var typeName = typeToValue.Key.FullName;
                // When a type carries several level attributes, only the first one's level is
                // used.
                var level = typeToValue.Value.Select(a => a.platformLevel).First();

                if (ShouldIncludeType(typeName))
                {
                    m_PlatformAttributes.Add(new PlatformReference { Name = typeName, Level = level });
                }
            }
        }

        void DiscoverPrivilegeMappings()
        {
            foreach (var typeToValue in this.GetTypesWithAttributes<UsesLuminPrivilegeAttribute>())
            {
                var typeName = typeToValue.Key.FullName;
                // All privileges from every attribute on the type are kept.
                var privileges = typeToValue.Value.Select(a => a.privilege).ToArray();

                if (ShouldIncludeType(typeName))
                {
                    m_PrivilegeAttributes.Add(new PrivilegeReference { Name = typeName, Privileges = privileges });
                }
            }
        }

        IEnumerable<string> GetTypesInScenes(string path)
        {
            // A missing file yields no types. The root element must be "Types", otherwise Element
            // returns null and the loop throws.
            if (File.Exists(path))
            {
                var doc = XDocument.Load(path);
                foreach (var type in doc.Element("Types").Elements("Type"))
                {
                    yield return type.Value;
                }
            }
        }
    }
}
