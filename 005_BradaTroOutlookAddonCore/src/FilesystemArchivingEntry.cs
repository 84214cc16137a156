using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Represents a filesystem archiving entry (corresponding to a file from the local filesystem).
    /// </summary>
    [Serializable()]
    public class FilesystemArchivingEntry : ArchivingEntry
    {
        /// <summary>
        /// The path of the source file to be archived.
        /// </summary>
        public string SourceFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilesystemArchivingEntry"/> class.
        /// </summary>
        protected FilesystemArchivingEntry()
        {
        }

        /// <summary>
        /// Creates a <see cref="FilesystemArchivingEntry"/> for the specified filesystem entry.
        /// </summary>
        /// <param name="sourceFilePath">The path of the source file to be archived.</param>
        /// <param name="id">A unique identifier for the entry.</param>
        /// <returns>The resulting <see cref="FilesystemArchivingEntry"/> for the filesystem entry.</returns>
        public static FilesystemArchivingEntry CreateFrom(string sourceFilePath, string id = "0")
        {
            // MessageSize is read from the file at creation time; later changes to the file are
            // not reflected until a new entry is created.
            return new FilesystemArchivingEntry
            {
                ID = id,
                SourceFilePath = sourceFilePath,
                MessageSize = FileHelper.GetFileLength(sourceFilePath)
            };
        }

        /// <summary>
        /// Creates a sequenced list of filesystem archiving entries from the specified source file paths.
        /// </summary>
        /// <param name="sourceFilePaths">A list of source file paths.</param>
        /// <returns>The resulting list of <see cref="FilesystemArchivingEntry"/> objects.</returns>
        public static IList<FilesystemArchivingEntry> CreateFrom(IEnumerable<string> sourceFilePaths)
        {
            // IDs follow the input order and start at zero, so three paths get the IDs "0", "1"
            // and "2".
            return sourceFilePaths.Select((sourceFilePath, archivingIndex) => CreateFrom(sourceFilePath, archivingIndex.ToString()))
                .ToList();
        }

        /// <summary>
        /// Returns <c>true</c> if this is a file archiving instance; <c>false</c> otherwise.
        /// </summary>
        /// <returns><c>True</c> always, as this is a file archiving instance.</returns>
        public override bool IsFileArchiving()
        {
            return true;
        }

        /// <summary>
        /// Returns <c>true</c> if this is a calendar archiving instance; <c>false</c> otherwise.
        /// </summary>
        /// <returns><c>False</c> always, as this is a file archiving instance.</returns>
        public override bool IsCalendarArchiving()
        {
            return false;
        }

        /// <summary>
        /// Generates the hash for the message and stores it in the required properties.
        /// </summary>
        public override void GenerateMessageHash()
        {
            // Subject, sender and sent date are set here, and GenerateFileMime later reads them.
            // This method must therefore run before GenerateMessageMime, or SentOn.Value throws.
            var sourceFilePath = SourceFilePath;
            var fileInfo = new FileInfo(sourceFilePath);
            var mailbox = GetCurrentUserMailbox();

            Subject = fileInfo.Name;
            // The file has no send time, so its last write time stands in; the hash therefore
            // changes whenever the file is modified.
            SentOn = fileInfo.LastWriteTime;
            SenderName = mailbox.DisplayName;
            SenderAddress = mailbox.MailboxEmail;

            var targetFolderPath = GetTargetFolderPath();
            // The hash inputs are the file name, the current user's mailbox address, the write
            // time and the byte length, so identical files under different names hash differently.
            var messageHash = ArchivingCoordinator.MessageHashGenerator
                .Compute(
                    Subject,
                    SenderAddress,
                    SentOn.Value,
                    fileInfo.Length,
                    ArchivingOperation.ProgressDialog);

            var isDraftItem = true; // Files are always regarded as drafts for the purpose of building their hash.
            ConstructMessageHash(targetFolderPath, messageHash, isDraftItem, SentOn.Value);
        }

        /// <summary>
        /// Gets the implicit archive folder path to use for the entry.
        /// </summary>
        /// <param name="targetMailbox">The target mailbox.</param>
        /// <param name="getLocalFolderPath">The delegate to use to get the calculated local folder path.</param>
        /// <returns>The resulting implicit folder path to use for the entry.</returns>
        public override string GetImplicitFolderPath(Mailbox targetMailbox, Func<string> getLocalFolderPath)
        {
            // When the setting is off, every file archives to the target mailbox's default Inbox
            // path and the local folder delegate is never used.
            var implicitFolderPath = Core.Properties.Settings.Default.UseFilesystemLocalPaths
                ? base.GetImplicitFolderPath(targetMailbox, getLocalFolderPath)
                : ArchivingCoordinator.FolderPathResolver.GetDefaultFolderPath(Redemption.rdoDefaultFolders.olFolderInbox, targetMailbox);

            return implicitFolderPath;
        }

        /// <summary>
        /// Gets the calculated user-local folder path for the entry.
        /// </summary>
        /// <returns>The calculated user-local folder path for the entry.</returns>
        public override string GetLocalFolderPath()
        {
            var sourceFilePath = SourceFilePath;
            var fileInfo = new FileInfo(sourceFilePath);
            var localFolderPath = ArchivingCoordinator.FolderPathResolver.GetLocalFolderPath(fileInfo);
            return localFolderPath;
        }

        /// <summary>
        /// Generates a message MIME for the entry and stores it in the specified temporary path.
        /// </summary>
        /// <param name="mimeTempFilePath">The temporary path to store the generated MIME.</param>
        public override void GenerateMessageMime(string mimeTempFilePath)
        {
            var sourceFilePath = SourceFilePath;

            // Both branches write the full message to mimeTempFilePath before its path is stored
            // for later use.
            if (Core.Properties.Settings.Default.UseBase64StreamEncodingToGenerateFileMime)
            {
                GenerateFileMimeUsingBase64StreamEncoding(sourceFilePath, mimeTempFilePath);        
            }
            else
            {
                GenerateFileMime(sourceFilePath, mimeTempFilePath);
            }

            StoreMimeTempFilePath(mimeTempFilePath);
        }

        private void GenerateFileMime(string sourceFilePath, string mimeTempFilePath)
        {
            // The temporary document item gets sender and date values matching those used for the
            // hash, so the MIME agrees with the hashed metadata.
            ArchivingOperation.RDOSession.UsingTempDocumentItem(sourceFilePath, documentItem =>
            {
                documentItem.SenderName = this.SenderName;
                documentItem.SenderEmailAddress = this.SenderAddress;
                documentItem.SenderEmailType = "SMTP";
                documentItem.SentOn = this.SentOn.Value;
                documentItem.SaveAs(mimeTempFilePath, Redemption.rdoSaveAsType.olRFC822);
            });
        }

        /// <summary>
        /// The MIME headers are built from an empty copy of the file, and the real content is
        /// streamed in as base64 afterwards. This avoids handing the whole file to the document
        /// item.
        /// </summary>
        private void GenerateFileMimeUsingBase64StreamEncoding(string sourceFilePath, string mimeTempFilePath)
        {
            var sourceFileName = Path.GetFileName(sourceFilePath);
            // The copy keeps the source file name so the generated headers carry the same
            // attachment name; a file of that name already in the temp folder is truncated.
            var tempFilePath = Path.Combine(ArchivingOperation.TempSubfolderPath, sourceFileName);

            try
            {
                using (File.Create(tempFilePath))
                {
                    // Do nothing. Just ensure we have an empty file.
                }

                GenerateFileMime(tempFilePath, mimeTempFilePath);

                string partialMime = File.ReadAllText(mimeTempFilePath, Encoding.ASCII);
                // The Content-Transfer-Encoding header written for the empty file is forced to
                // base64 to match the body appended below. Multiline anchors each header line, and
                // only CRLF-terminated lines match.
                partialMime = Regex.Replace(
                    partialMime,
                    @"^Content\-Transfer\-Encoding\:[^\r\n]+\r\n",
                    "Content-Transfer-Encoding: base64\r\n",
                    RegexOptions.IgnoreCase | RegexOptions.Multiline);

                // FileMode.Create truncates the partial MIME just read, which is then rewritten
                // followed by the encoded content.
                using (Stream fileStream = File.Open(mimeTempFilePath, FileMode.Create, FileAccess.Write))
                {
                    // The writer is wrapped so that disposing it leaves fileStream open for the
                    // base64 content that follows.
                    using (var protectedFileStream = new StreamProtector(fileStream))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(protectedFileStream, Encoding.ASCII))
                        {
                            streamWriter.Write(partialMime);
                            // The flush pushes the header text into fileStream before any encoded
                            // bytes, keeping headers and body in order.
                            streamWriter.Flush();
                        }
                    }

                    using (Stream attachedFileStream = File.OpenRead(sourceFilePath))
                    {
                        // Base64 output is wrapped at 76 characters per line, the MIME line limit
                        // for encoded bodies.
                        Base64Encoder.Encode(attachedFileStream, fileStream, 76, true);
                    }
                }
            }
            finally
            {
                // The empty placeholder is removed whether or not MIME generation succeeded.
                FileHelper.SafeDelete(tempFilePath);
            }
        }
    }
}
