/*
 * Copies build outputs from the staging area into the install location. Execute first makes sure
 * the install directory exists, then creates or removes the unpackaged folder to match the
 * copyUnpackagedPlayer setting. It then walks the mappings produced by FilesToDeploy and copies
 * each one. The player binary, data, libil2cpp, package file and C++ library reach the unpackaged
 * folder only when that setting is on, while the staged package is always copied to the install
 * package file. Execute must set _ctx before any path property is read, because every one of them
 * dereferences it.
 */
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEditor;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
	internal class DeployBuildTask : BasicTask
	{
		/// <summary>
		/// Null until Execute runs, so reading any path property before then throws
		/// NullReferenceException.
		/// </summary>
		private PostProcessorContext _ctx = null;

		public DeployBuildTask() : base() {}

		private string _InstallPackageFile { get => PathHelper.ToSystemPath(_ctx.InstallPackageFile); }
		private string _InstallPath { get => PathHelper.ToSystemPath(_ctx.InstallPath); }
		private string _StagingArea { get => PathHelper.ToSystemPath(_ctx.StagingArea); }
		private string _MabuStaging { get => PathHelper.ToSystemPath(_ctx.MabuStaging); }

		private string _PackageFilePath { get => _ctx.PackageFile; }
		private string _PackageFileName { get => Path.GetFileName(_PackageFilePath); }
		/// <summary>
		/// For example, a PackageFile of "out/app.mpk" gives "&lt;InstallPath&gt;/app_unpackaged".
		/// </summary>
		private string _UnpackagedFolder { get => Path.Combine(_InstallPath, $"{Path.GetFileNameWithoutExtension(_PackageFileName)}_unpackaged"); }

		public override void Execute(PostProcessorContext ctx)
		{
			_ctx = ctx;

			// Make sure our install path exists
			if (!Directory.Exists(_InstallPath))
			{
				Directory.CreateDirectory(_InstallPath);
			}

			// Clean up our unpackage folder stuff if the settings have changed
			if (UserBuildSettings.copyUnpackagedPlayer && !Directory.Exists(_UnpackagedFolder))
			{
				Directory.CreateDirectory(_UnpackagedFolder);
			}
			else if (!UserBuildSettings.copyUnpackagedPlayer && Directory.Exists(_UnpackagedFolder))
			{
				FileUtil.DeleteFileOrDirectory(_UnpackagedFolder);
			}

			// FilesToDeploy is an iterator, so each mapping's paths are worked out only when the
			// loop reaches it. If no staged package is found, the exception is thrown at the last
			// mapping, after the earlier copies have already happened.
			foreach (var deployMapping in FilesToDeploy())
			{
				deployMapping.Copy();
			}
		}

		public override string Name => "Deploy Build";

		private string _InstallPackage => _InstallPackageFile;
		/// <summary>
		/// The staged package lives in MabuStaging/.out and is named after the application
		/// identifier, with its extension chosen by GetPackageFile.
		/// </summary>
		private string _StagingPackage => GetPackageFile(Path.Combine(PathHelper.Combine(_MabuStaging, ".out"), PlayerSettings.applicationIdentifier));

		private string GetPackageFile(string path)
		{
			// Extensions are tried in the SDK's order and the first existing file wins. If no
			// candidate exists, the loop falls through to the exception.
			foreach (var ext in _ctx.SDK.Mabu.PackageExtensions)
			{
				var file = $"{path}.{ext}";
				if (PathHelper.Exists(file))
					return file;
			}
			throw new System.Exception($"Unable to find '{path}' package!");
		}

		private struct DeployMapping
		{
			/// <summary>
			/// With copy false, Copy can still delete an existing destination. This is how turning
			/// off copyMabuPackageFile removes an old package copy from the unpackaged folder.
			/// </summary>
			public DeployMapping(string src, string dest, bool copy = true, bool overwrite = true)
			{
				this.Destination = dest;
				this.Source = src;
				this.OverwriteExisting = overwrite;
				this.ShouldCopy = copy;
			}
			public string Destination { get; private set; }
			public string Source { get; private set; }
			public bool OverwriteExisting { get; private set; }
			public bool ShouldCopy { get; private set; }

			public void Clean()
			{
				FileUtil.DeleteFileOrDirectory(this.Destination);
			}

			public void Copy()
			{
				// Remove what is already there before copying
				if (this.OverwriteExisting && PathHelper.Exists(this.Destination))
				{
					this.Clean();
				}

				if (this.ShouldCopy)
				{
					FileUtil.CopyFileOrDirectory(this.Source, this.Destination);
				}
			}
		}

		IEnumerable<DeployMapping> FilesToDeploy()
		{
			yield return new DeployMapping(Path.Combine(_StagingArea, "Player.elf"), Path.Combine(_UnpackagedFolder, "Player.elf"), UserBuildSettings.copyUnpackagedPlayer, true);
			yield return new DeployMapping(PathHelper.Combine(_StagingArea, "Data", "Native", "libil2cpp.so"), Path.Combine(_UnpackagedFolder, "libil2cpp.so"), UserBuildSettings.copyUnpackagedPlayer, true);
			yield return new DeployMapping(Path.Combine(_StagingArea, "Data"), Path.Combine(_UnpackagedFolder, "Data"), UserBuildSettings.copyUnpackagedPlayer, true);
			yield return new DeployMapping(_PackageFilePath, Path.Combine(_UnpackagedFolder, _PackageFileName), UserBuildSettings.copyUnpackagedPlayer && UserBuildSettings.copyMabuPackageFile, true);

			// Both shared and static flags are passed, and the returned file name is reused at the
			// destination.
			var libCpp = _ctx.SDK.Toolchain.GetPathForLibrary("c++_shared", SDK.BinaryType.SharedLibrary | SDK.BinaryType.StaticLibrary);
			yield return new DeployMapping(libCpp, Path.Combine(_UnpackagedFolder, Path.GetFileName(libCpp)), UserBuildSettings.copyUnpackagedPlayer, true);
			// This is the only mapping copied no matter what the user settings say.
			yield return new DeployMapping(_StagingPackage, _InstallPackage, true, true);
		}

		private ProcessStartInfo CreateMLDBCommand(params string[] arguments)
		{
			var info = new ProcessStartInfo();

			info.CreateNoWindow = true;
			info.FileName = _ctx.SDK.Mldb.Path;
			// Every argument is wrapped in quotes and joined with spaces, so ("install", "a b")
			// becomes "\"install\" \"a b\"".
			info.Arguments = string.Join(" ", (from a in arguments select $"\"{a}\"").ToArray());

			return info;
		}
	}
}
