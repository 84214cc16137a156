/*
 * Copies installer log files out of the temp folder that contains a configured source folder, into
 * a folder under the model's target folder. Execute builds and creates the target folder and
 * expands SourceFolder. GetTempLocation then walks up to the nearest folder named temp at or above
 * it, and the include patterns are searched there rather than in the source folder itself.
 * Matching files are copied flat by file name. Per-file failures are added to the message, while
 * cancellation or other failures set the status.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TroubleShooter.Core.Properties;

#endregion

namespace TroubleShooter.Core.FileCopying
{
    public class InstallLogCopyProcess : IFileCopy
    {
        /// <summary>
        /// GetTempLocation compares folder names against this case-insensitively.
        /// </summary>
        private const string TEMP = "temp";

        public InstallLogCopyProcess()
        {
        }

        #region IFileCopy Members

        public void Execute(ProductModel model, FileCopy installLogCopy, CancellationToken ct)
        {
            Log.Info("Install Log copy process starting <<<");

            List<string> files = new List<string>();

            try
            {
                ct.ThrowIfCancellationRequested();

                string targetFolder = model.TargetFolder;

                if (!string.IsNullOrWhiteSpace(installLogCopy.Folder))
                {
                    targetFolder = Path.Combine(model.TargetFolder, installLogCopy.Folder);
                }

                // Example: C:\Setup\Logs becomes C\Setup\Logs under the target; removing the colon
                // lets the path be combined as a relative one.
                if (installLogCopy.CreateSourceFolderStructure)
                {
                    string sourceStructure = Environment.ExpandEnvironmentVariables(installLogCopy.SourceFolder)
                                                        .Replace(":", string.Empty).TrimStart('\\', '/');
                    targetFolder = Path.Combine(targetFolder, sourceStructure);
                }

                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }

                // Expanded here as well for the search location.
                string sourceFolder = Environment.ExpandEnvironmentVariables(installLogCopy.SourceFolder);

                DirectoryInfo di = new DirectoryInfo(sourceFolder);

                // The search root becomes the temp folder above the source. For example,
                // C:\Windows\Temp\Setup resolves to C:\Windows\Temp, so files elsewhere in that
                // temp folder can match too.
                sourceFolder = GetTempLocation(di);

                SearchOption searchOption = SearchOption.TopDirectoryOnly;

                if (installLogCopy.Recursive)
                {
                    searchOption = SearchOption.AllDirectories;
                }

                for (int i = 0; i < installLogCopy.IncludeFiles.Count; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    
                    // There is no per-pattern catch here: a failing enumeration ends the run in
                    // the general catch with status Failed.
                    files.AddRange(Directory.EnumerateFiles(sourceFolder, installLogCopy.IncludeFiles[i], searchOption));
                }

                 foreach (string file in files)
                 {
                     try
                     {
                         ct.ThrowIfCancellationRequested();

                         // Copies are flattened into targetFolder by file name. Two files with the
                         // same name from different subfolders overwrite each other, and the last
                         // one copied stays.
                         File.Copy(file, Path.Combine(targetFolder, Path.GetFileName(file)), true);
                     }
                     catch (OperationCanceledException)
                     {
                         throw;
                     }
                     catch
                     {
                         AddMessage(installLogCopy, file);
                     }
                 }

                Log.Info("Install Log copy marked as Done >>>");
                installLogCopy.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                installLogCopy.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                installLogCopy.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("Install Log copy process failed with error: {0}", e));
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Recurses through Parent until a folder's name equals temp, ignoring case, and returns
        /// that folder's full path. A blank name returns an empty string.
        /// </summary>
        private string GetTempLocation(DirectoryInfo di)
        {
            if(string.IsNullOrWhiteSpace(di.Name))
            {
                return string.Empty;
            }

            if (string.Equals(di.Name, TEMP, StringComparison.InvariantCultureIgnoreCase))
            {
                return di.FullName;
            }

            return GetTempLocation(di.Parent);
        }

         /// <summary>
         /// Adds one line per failed file to the entry's message, after a newline if earlier text
         /// exists.
         /// </summary>
         private void AddMessage(FileCopy installLogCopy, string file)
         {
             if (installLogCopy != null && !string.IsNullOrEmpty(file))
             {
                 if (string.IsNullOrEmpty(installLogCopy.Message))
                 {
                     installLogCopy.Message = string.Format(Resources.Msg_FileCopying, Resources.Name_FileCopying, file);
                 }
                 else
                 {
                     installLogCopy.Message = string.Format("{0}{1}{2}", installLogCopy.Message, Environment.NewLine,
                                                    string.Format(Resources.Msg_FileCopying,
                                                                  Resources.Name_FileCopying, file));
                 }
             }
         }

        #endregion

    }
}
