using System;
using System.IO;
using System.Linq;
using UnityEditor.Lumin.Utils;
using UnityEditor.Lumin.Packaging.Mabu;
using UnityEditor.Lumin.PostProcessor;
using System.Collections.Generic;

namespace UnityEditor.Lumin.Packaging.Mabu
{
    class MabuInvocation
    {
        Context _Context;
        IPostProcessorTask _Task;

        MabuInvocation(IPostProcessorTask task, Context context)
        {
            _Context = context;
            _Task = task;
        }

        internal MabuInvocation(IPostProcessorTask task, PostProcessorContext ctx)
            : this(task, Context.Get(ctx))
        {

        }

        public string Run(Command.WaitingForProcessToExit cb)
        {
            return Command.Run(_Context.ToPSI(), cb, $"{_Task.Name}: Error running Mabu.", false);
        }

        internal class Context : IMabuContext
        {
            PostProcessorContext _Ctx;

            Context(PostProcessorContext ctx) => _Ctx = ctx;

            public SDK SDK { get { return _Ctx.SDK; } }

            public string PackageFile { get { return _Ctx.PackageFile; } }

            public string OutDir
            {
                get
                {
                    return Path.Combine(Path.Combine(_Ctx.FullyQualifiedProjectRoot, _Ctx.MabuStaging), ".out");
                }
            }

            public string CertPath
            {
                get
                {
                    return _Ctx.MabuCertificates;
                }
            }

            public string ManifestFile
            {
                get
                {
                    return Path.Combine(Path.Combine(_Ctx.FullyQualifiedProjectRoot, _Ctx.StagingArea), "manifest.xml");
                }
            }

            internal static Context Get(PostProcessorContext ctx) => new Context(ctx);

            internal IEnumerable<string> GetArguments()
            {
                yield return $"-t {Target}";
                yield return $"\"{PackageFile}\"";
                yield return $"-o \"{OutDir}\"";
                yield return $"-m \"{ManifestFile}\"";
                yield return "-v";

                if (PlayerSettings.Lumin.signPackage)
                {
                    yield return $"-s \"{CertPath}\"";
                }
                else
                {
                    yield return "--allow-unsigned";
                }

                yield return $"MLSDK=\"{SDK.Path}\"";
            }

            public string Target
            {
                get
                {
                    return _Ctx.DebuggablePackage ? "device" : "release_device";
                }
            }

            public System.Diagnostics.ProcessStartInfo ToPSI()
            {
                var psi = new System.Diagnostics.ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.FileName = SDK.Mabu.Path;
                psi.Arguments = string.Join(" ", GetArguments().ToArray());

                UnityEngine.Debug.LogFormat("Running mabu with argument: {0}", psi.Arguments);

                return psi;
            }
        }
    }

    public abstract class SimpleList<T> : IMabuElement
    {
        string _Key;
        List<T> _Items = new List<T>();

        public SimpleList(string key) => _Key = key;

        public string Key
        {
            get { return _Key; }
        }

        public string[] Values
        {
            get
            {
                return _Items.Select(i => i.ToString()).ToArray();
            }
        }

        public void Add(T item)
        {
            _Items.Add(item);
        }

        public override string ToString()
        {
            if (_Items.Count == 0)
            {
                return "";
            }

            var sb = new System.Text.StringBuilder();
            sb.AppendLine($"{Key} = \\");

            foreach (var v in Values)
            {
                sb.AppendLine($"\t{v} \\");
            }

            return sb.ToString();
        }
    }

    public class DataFileList : SimpleList<DataFileList.Mapping>
    {
        public DataFileList() : base("DATAS") { }

        public struct Mapping
        {
            string _localName;
            string _packageName;

            public Mapping(string localFile, string packageDirectory=null) : this()
            {
                LocalName = localFile;
                PackageName = (packageDirectory == null) ? null : PathHelper.ToPortablePath(Path.Combine(packageDirectory, Path.GetFileName(LocalName)));
            }

            public string LocalName
            {
                get => _localName;
                set => _localName = value;
            }
            public string PackageName
            {
                get => _packageName;
                set => _packageName = value;
            }

            public override string ToString()
            {
                Func<string, string> fix = (s) => s.IndexOf(" ") != -1 ? $"\"{s}\"" : s;

                return string.IsNullOrEmpty(PackageName) ? fix(LocalName) : $"{fix(LocalName)} : {fix(PackageName)}";
            }
        }
    }

    public class UsesList : SimpleList<string>
    {
        public UsesList() : base("USES") { }
    }

    public class Package : IMabuDocument
    {
        DataFileList _Datas = new DataFileList();
        UsesList _Uses = new UsesList();

        public Package() { }

        public DataFileList Datas
        {
            get { return _Datas; }
        }

        public UsesList Uses
        {
            get { return _Uses; }
        }

        public IMabuElement[] Elements
        {
            get => new IMabuElement[]
            {
                _Datas,
                _Uses
            };
        }

        /// <summary>
        /// Render the Elements into .package format
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.AppendLine("######### DO NOT EDIT BELOW #########");
            foreach (var element in Elements)
            {
                sb.AppendLine(element.ToString());
                sb.AppendLine();
            }
            sb.AppendLine("######### DO NOT EDIT ABOVE #########");

            return sb.ToString();
        }
    }
}
