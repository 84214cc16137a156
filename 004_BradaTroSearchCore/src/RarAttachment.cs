using System;
using System.Linq;
using System.IO;
using BradaTro.Search.Core.Rar;
using Store.Dal.Elements.Email;
using Store.Core;
using BradaTro.WCF.Base;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// Rar format attachment
    /// </summary>
    public class RarAttachment : IndexableAttachment, IDisposable
    {
        private string extractionFolderPath;
        private string rarFilePath;
        private bool disposed;
        private Logger logger;

        /// <summary>
        /// Write rar attachment to the local area and then use WriteAttachmentData
        /// </summary>
        /// <param name="folderPath">Save temporary data here</param>
        /// <param name="filename">Filename with extension of rar attachment</param>
        /// <param name="rarStream">Rar attachment stream as given by mailstore or converter</param>
        /// <param name="depth">Indexing depth</param>
        public RarAttachment(string folderPath, string filename, Stream rarStream, int depth)
            : base(IndexingSettings.Instance.TempPath, filename, depth)
        {
            // Writing goes to a path checked against the folder, so a crafted attachment name
            // cannot land elsewhere.
            rarFilePath = CombineWithinFolder(folderPath, filename);
            string fileNameWOExt = Path.GetFileNameWithoutExtension(rarFilePath);
            // The archive's name without its extension becomes a subfolder of the same folder that
            // receives the extracted entries.
            extractionFolderPath = Path.Combine(folderPath, fileNameWOExt);

            using (FileStream fs = File.Create(rarFilePath))
            {
                StreamHelper.Instance.WriteInChunks(rarStream, fs);
            }
            logger = new Logger("RarAttachment");
        }

        /// <summary>
        /// Write rar attachment to the local area and then use WriteAttachmentData
        /// </summary>
        /// <param name="folderPath">Save temporary data here</param>
        /// <param name="filename">Filename with extension of rar attachment</param>
        /// <param name="depth">Indexing depth</param>
        public RarAttachment(string folderPath, string filename, int depth)
            : base(IndexingSettings.Instance.TempPath, filename, depth)
        {
            rarFilePath = CombineWithinFolder(folderPath, filename);
            string fileNameWOExt = Path.GetFileNameWithoutExtension(rarFilePath);
            extractionFolderPath = Path.Combine(folderPath, fileNameWOExt);
            logger = new Logger("RarAttachment");
        }

        /// <summary>
        /// From attachment in Mailstore, create the rarstream from attachmentId
        /// </summary>
        /// <param name="tempFolderPath">Where to store temporary rar attachment</param>
        /// <param name="attachment">The attachment meta data informatation returned by Mailstore</param>
        /// <param name="storeEmailRetrievalProxy">Mailstore proxy to retrieve attachment's data based on databased Guid and message id</param>
        /// <param name="dbGuid">Database containing email message</param>
        /// <param name="messageId">Email message containing attachment</param>
        /// <param name="attachmentId">Attachment number in email message</param>
        public RarAttachment(string tempFolderPath, Attachment attachment, WCFClient<IEmailRetrieval> storeEmailRetrievalProxy, Guid dbGuid, int messageId, int attachmentId)
            : base(tempFolderPath, attachment.FileName, 0)
        {
            // Uses FolderPath and Filename as set by the base constructor from tempFolderPath and
            // the attachment's name.
            rarFilePath = CombineWithinFolder(FolderPath, Filename);
            string fileNameWOExt = Path.GetFileNameWithoutExtension(rarFilePath);
            extractionFolderPath = Path.Combine(tempFolderPath, fileNameWOExt);

            using (FileStream fs = File.Create(rarFilePath))
            {
                GetAttachmentData(storeEmailRetrievalProxy, dbGuid, messageId, attachmentId, fs);
                // Flushed before the stream closes so the whole archive is on disk before
                // extraction reads it.
                fs.Flush();
            }
            logger = new Logger("RarAttachment");
        }

        /// <summary>
        /// After rar attachment has been saved in the local area using one of the above constructors, write text data to file
        /// </summary>
        /// <param name="writer">StreamWrite to document that will be indexed</param>
        public override void WriteAttachmentData(StreamWriter writer)
        {
            // The guard extracts the archive into extractionFolderPath and is disposed when the
            // block ends, even on exceptions.
            using (TempExtractedRarContents extractGuard = new TempExtractedRarContents(rarFilePath, extractionFolderPath))
            {
                // Only top-level files are listed; files inside extracted subfolders are not
                // indexed here.
                string[] extractedFiles = Directory.GetFiles(extractionFolderPath);
                for (int i = 0; i < extractedFiles.Length; ++i)
                {
                    string extractedFileName = null;
                    try
                    {
                        extractedFileName = Path.GetFileName(extractedFiles[i]);
                        // Each entry is indexed one level deeper than this archive, so nested
                        // archives carry an increasing depth.
                        ProcessAttachment(extractionFolderPath, extractedFileName, writer, Depth + 1);
                    }
                    catch (Exception e)
                    {
                        logger.Error(string.Format("Failed to process {0}: {1}", extractedFileName, e.ToString()));
                        // Rethrown after logging, so a single failing entry stops the remaining
                        // ones.
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and requires the result to lie under the folder.
        /// For example, with folder C:\t and name ..\x.rar the result is C:\x.rar, which fails the
        /// prefix test and throws. A null or empty folder is checked against the current directory.
        /// </summary>
        private static string CombineWithinFolder(string folderPath, string filename)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
            // The trailing separator stops C:\t2 from matching as a path under C:\t.
            string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException(string.Format("Attachment file name {0} resolves outside of folder {1}", filename, folderPath));
            }
            // Returns the unresolved combination; only the validation uses full paths.
            return Path.Combine(folderPath, filename);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Deletes only the saved archive; the extraction folder is left to the guard.
                if (File.Exists(rarFilePath))
                {
                    File.Delete(rarFilePath);
                }
            }

            disposed = true;
        }

        #region IDisposable Members
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
