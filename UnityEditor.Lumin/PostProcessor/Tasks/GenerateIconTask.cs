/*
 * Copies icon files from the model and portal folders set in the Lumin player settings into
 * Icon/Model and Icon/Portal under the staging area. Execute reads both folder paths and returns
 * without doing anything if either one is empty. Otherwise it copies each top-level file through
 * CopyFile, which skips .meta files, creates the destination if needed and leaves any existing
 * file in place.
 */
using System.IO;
using UnityEditor;
using UnityEditor.Lumin.Utils;

namespace UnityEditor.Lumin.PostProcessor.Tasks
{
    class GenerateIconTask : BasicTask
    {
         private string _StagingAreaIconModel;
         private string _StagingAreaIconPortal;
         private string _ModelFolderPath;
         private string _PortalFolderPath;

         public GenerateIconTask() : base() {}

        void CopyFile(string originalPath, string fileName, string stagingArea)
        {
            string extension = Path.GetExtension(originalPath);
            // This is an exact, case-sensitive match, so only files ending in ".meta" in lower
            // case are skipped.
            if (extension.Equals(".meta"))
            {
                return;
            }

            if(!Directory.Exists(stagingArea))
            {
                UnityEngine.Debug.Log("Staging area did not exist creating it!");
                Directory.CreateDirectory(stagingArea);
            }

            string newFile = Path.Combine(stagingArea, fileName);

            // An existing file is kept rather than replaced, so a changed icon is not refreshed
            // while the old copy remains in staging.
            if(!File.Exists(newFile))
            {
              FileUtil.CopyFileOrDirectory(originalPath, newFile);
            }
            else
            {
                UnityEngine.Debug.Log("File already exists" + newFile);
            }
        }

        public override void Execute(PostProcessorContext ctx)
        {
            _ModelFolderPath = PlayerSettings.Lumin.iconModelFolderPath;
            _PortalFolderPath = PlayerSettings.Lumin.iconPortalFolderPath;

            // IsSetupComplete checks the fields assigned just above, so it must run after them.
            if (!IsSetupComplete())
            {
                return;
            }

            EmitProgressUpdate("Copying icon resources", 0f);
            _StagingAreaIconModel = PathHelper.Combine(PathHelper.ToSystemPath(ctx.StagingArea), "Icon", "Model");
            _StagingAreaIconPortal = PathHelper.Combine(PathHelper.ToSystemPath(ctx.StagingArea), "Icon", "Portal");

            // GetFiles returns only top-level files, so subfolders are not copied, and a folder
            // that does not exist throws DirectoryNotFoundException.
            string[] allfiles = Directory.GetFiles(_ModelFolderPath);
            string fileName;
            foreach (string file in allfiles)
            {
                fileName = Path.GetFileName(file);
                CopyFile(file, fileName, _StagingAreaIconModel);
            }

            string[] allportalFiles = Directory.GetFiles(_PortalFolderPath);
            foreach (string file in allportalFiles)
            {
                string portalFileName = Path.GetFileName(file);
                CopyFile(file, portalFileName, _StagingAreaIconPortal);
            }
        }

        /// <summary>
        /// The result reflects the paths read by the last Execute, and it is false before any call
        /// because both fields start as null.
        /// </summary>
        public bool IsSetupComplete()
        {
            return (!string.IsNullOrEmpty(_ModelFolderPath) && !string.IsNullOrEmpty(_PortalFolderPath));
        }

        public override string Name => "Copy Icons";
    }
}
