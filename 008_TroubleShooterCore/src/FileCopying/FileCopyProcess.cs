/*
 * Copies files matching include patterns from a source folder into a folder under the model's
 * target folder. Options cover recursion, a size limit, exclude patterns, and mirroring of the
 * source folder's path and subfolder tree. Execute first builds and creates the target folder,
 * then resolves SourceFolder, either under the product's install path or by expanding environment
 * variables, and writes it back to the FileCopy. Files from all include patterns are gathered,
 * filtered by IsFileValid against the size limit and the Wildcard list, and copied. Each copy
 * failure appends a message, while cancellation or other failures set the status.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using TroubleShooter.Core.Properties;

#endregion 

namespace TroubleShooter.Core.FileCopying
{
    public class FileCopyProcess : IFileCopy
    {
        public FileCopyProcess()
        {
        }

        #region IFileCopy Members

        public void Execute(ProductModel model, FileCopy fileCopy, CancellationToken ct)
        {
            Log.Info("File Copy process starting <<<");

            List<string> files = new List<string>();

            try
            {
                ct.ThrowIfCancellationRequested();

                string targetFolder = model.TargetFolder;

                // A blank Folder puts the copies straight into the target folder.
                if (!string.IsNullOrWhiteSpace(fileCopy.Folder))
                {
                    targetFolder = Path.Combine(model.TargetFolder, fileCopy.Folder);
                }

                // Example: a SourceFolder of C:\Logs\App becomes C\Logs\App, giving the target
                // folder followed by C\Logs\App.
                if (fileCopy.CreateSourceFolderStructure)
                {
                    // Here SourceFolder is used before it is joined to InstallPath below. It is
                    // expanded, and a drive or leading separator is dropped, so the structure lands
                    // inside the target folder.
                    targetFolder = Path.Combine(targetFolder, Environment.ExpandEnvironmentVariables(fileCopy.SourceFolder)
                                                        .Replace(":", string.Empty).TrimStart('\\', '/'));
                }

                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }

                // The trailing separator lets the later Replace of SourceFolder by targetFolder
                // keep each file's relative path under the target. For example, SourceFolder
                // D:\Data and file D:\Data\sub\a.log map to targetFolder followed by sub\a.log.
                targetFolder = targetFolder + Path.DirectorySeparatorChar;

                ct.ThrowIfCancellationRequested();

                // The resolved SourceFolder is stored back into fileCopy. Every later Replace call
                // depends on it being the same prefix the enumeration returns, and string Replace
                // is case-sensitive.
                if (fileCopy.IsProductFilesCopy)
                {
                    if (string.IsNullOrWhiteSpace(fileCopy.SourceFolder))
                    {
                        fileCopy.SourceFolder = model.InstallPath;
                    }
                    else
                    {
                        fileCopy.SourceFolder = Path.Combine(model.InstallPath, fileCopy.SourceFolder);
                    }
                }
                else
                {
                    fileCopy.SourceFolder = Environment.ExpandEnvironmentVariables(fileCopy.SourceFolder);
                }

                SearchOption searchOption = SearchOption.TopDirectoryOnly;

                if (fileCopy.Recursive)
                {
                    searchOption = SearchOption.AllDirectories;
                }

                if (fileCopy.CreateSourceFolderStructure)
                {
                    // Recreates each source subfolder under the target, so empty folders are
                    // mirrored too. With Recursive off, only the first level is created.
                    foreach (string dir in Directory.GetDirectories(fileCopy.SourceFolder, "*", searchOption))
                        Directory.CreateDirectory(dir.Replace(fileCopy.SourceFolder, targetFolder));
                }

                for (int i = 0; i < fileCopy.IncludeFiles.Count; i++ )
                {
                    ct.ThrowIfCancellationRequested();
                    
                    try
                    {
                        // A pattern whose enumeration fails, for example because the folder is
                        // missing, is skipped. A file matched by two patterns is listed twice and
                        // copied twice.
                        files.AddRange(Directory.EnumerateFiles(fileCopy.SourceFolder, fileCopy.IncludeFiles[i], searchOption));
                    }
                    catch
                    {
                    }
                }

                if (fileCopy.ExcludeFiles != null)
                {
                    // Exclude patterns are compiled once per run, case-insensitive, and held in
                    // the Wildcards property that IsFileValid reads.
                    Wildcards = new List<Wildcard>();

                    foreach (string wildCard in fileCopy.ExcludeFiles)
                    {
                        Wildcards.Add(new Wildcard(wildCard, RegexOptions.IgnoreCase));
                    }    
                }

                foreach (string file in files)
                {
                    ct.ThrowIfCancellationRequested();
                    
                    try
                    {
                        FileInfo f = new FileInfo(file);

                        if (IsFileValid(f, fileCopy))
                        {
                            // Overwrites existing files. The folder for a file from a subfolder is
                            // created first, and a failure is recorded per file.
                            Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(fileCopy.SourceFolder, targetFolder)));
                            File.Copy(file, file.Replace(fileCopy.SourceFolder, targetFolder), true);
                        }
                    }
                    catch
                    {
                        // The failure is recorded for this file only, and the loop continues with
                        // the next file.
                        AddMessage(fileCopy, file);
                    }
                }

                Log.Info("File Copy marked as Done >>>");
                fileCopy.Status = TASK_STATUS.Done;
            }
            catch (OperationCanceledException)
            {
                fileCopy.Status = TASK_STATUS.Cancelled;
            }
            catch (Exception e)
            {
                // Unlike per-file errors, this path adds no message; only the status and the log
                // record it.
                fileCopy.Status = TASK_STATUS.Failed;
                Log.Error(string.Format("File Copy process failed with error: {0}", e));
            }
        }

        #endregion

        /// <summary>
        /// Returns false for a file that no longer exists, is larger than FileSizeLimit megabytes,
        /// or whose name matches any exclude pattern. A limit of 0 or less turns the size check
        /// off. With a limit of 5 the cut-off is 5 * 1024 * 1024 = 5,242,880 bytes.
        /// </summary>
        private bool IsFileValid(FileInfo file, FileCopy fileCopy)
        {
            bool isValid = true;
            if (file.Exists)
            {
                if (fileCopy.FileSizeLimit > 0 && file.Length > fileCopy.FileSizeLimit * 1024 * 1024)   // converting to bytes
                {
                    isValid = false;
                }

                if (Wildcards != null)
                {
                    foreach (Wildcard wildCard in Wildcards)
                    {
                        // Patterns are tested against the file name only, not its folder.
                        if (wildCard.IsMatch(file.Name))
                        {
                            isValid = false;
                        }
                    }
                }
            }
            else
            {
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Builds the message one line per failed file, joining later lines to earlier text with a
        /// newline.
        /// </summary>
        private void AddMessage(FileCopy fileCopy, string file)
        {
            if (fileCopy != null && !string.IsNullOrEmpty(file))
            {
                if (string.IsNullOrEmpty(fileCopy.Message))
                {
                    fileCopy.Message = string.Format(Resources.Msg_FileCopying, Resources.Name_FileCopying, file);
                }
                else
                {
                    fileCopy.Message = string.Format("{0}{1}{2}", fileCopy.Message, Environment.NewLine,
                                                     string.Format(Resources.Msg_FileCopying,
                                                                   Resources.Name_FileCopying, file));
                }
            }
        }
        #region Properties

        private List<Wildcard> Wildcards { set; get; }

        #endregion
    }

    /// <summary>
    /// A Regex built from a file-name pattern in which * matches any run of characters and ?
    /// matches one character.
    /// </summary>
    internal class Wildcard : Regex
    {
        internal Wildcard(string pattern)
            : base(WildcardToRegex(pattern))
        {
        }
        internal Wildcard(string pattern, RegexOptions options)
            : base(WildcardToRegex(pattern), options)
        {
        }

        /// <summary>
        /// Escapes the pattern first, then turns the escaped * and ? back into .* and .
        /// respectively. For example, *.log becomes ^.*\.log$. The anchors make the whole name
        /// match, so app.log.bak does not match *.log.
        /// </summary>
        internal static string WildcardToRegex(string pattern)
        {
            return "^" + Regex.Escape(pattern).
            Replace("\\*", ".*").
            Replace("\\?", ".") + "$";
        }
    }
}
