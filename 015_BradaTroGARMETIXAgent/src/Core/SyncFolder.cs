using BradaTro.Web.Services.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    public class SyncFolder
    {
        /// <summary>
        /// The local directory file system path, cache
        /// </summary>
        private string directory;

        /// <summary>
        /// The local directory file system path, Persistent
        /// </summary>
        public string LocalPath { get; protected set; }
        public BradaTro.Web.Services.Base.Mailbox BradaTroMailbox { get; protected set; }
        /// <summary>
        /// The destination BradaTro path, format: Sent Items\test folder\sub
        /// </summary>
        public string BradaTroPath { get; protected set; }

        /// <summary>
        /// This is like <see cref="BradaTroPath"/> except that I replaces the folder names with fold IDs.
        /// </summary>
        public string BradaTroFormalPath { get; protected set; }

        /// <summary>
        /// The destination path, format: email@domain.com\Sent Items\test folder\sub
        /// </summary>
        public string Path { get; protected set; }

        public string MailboxEmail { get { return this.BradaTroMailbox.MailboxEmail; } }

        /// <summary>
        /// Parses a path into mailbox email address and remaining path.
        /// if returns null: invalid path
        /// </summary>
        /// <param name="path">windows file system path of BradaTro path, ex: someone@example.com\Inbox or o\Inbox\test</param>
        /// <returns>Returns array with 2 items if succeeded: 0: local part of email address, 1: the path. null if failed</returns>
        public static string[] ParsePath(string path)
        {
            // The text before the first backslash is the mailbox part; a leading backslash or no
            // backslash at all makes the path invalid.
            int indexOfFirstSeperator = path.IndexOf('\\');
            if (indexOfFirstSeperator <= 0)
                return null;
            return new string[]
            {
                /* local part*/ path.Substring(0, indexOfFirstSeperator),
                /* path */ path.Substring(indexOfFirstSeperator + 1).Trim('\\').Replace('\\', '|')
            };
        }

        protected SyncFolder() { }
        public SyncFolder(BradaTro.Web.Services.Base.Mailbox mailbox, string localFolderPath, string bradatroPath, string dbPath, MailboxRootFolder rootFilesFolder = null)
        {
            this.BradaTroMailbox = mailbox;
            this.LocalPath = localFolderPath;
            this.BradaTroPath = bradatroPath;
            this.Path = dbPath == null ? string.Format("{0}\\{1}\\", mailbox.MailboxEmail, bradatroPath.Replace('|', '\\')) :
                        (dbPath.EndsWith("\\") ? dbPath : dbPath + '\\');
            if (rootFilesFolder != null)
            {
                // Only computed when the folder tree is supplied; otherwise it stays null.
                this.BradaTroFormalPath = this.GetBradaTroFormalPath(rootFilesFolder, true);
            }
        }
        public SyncFolder(SyncFolder other)
        {
            this.BradaTroMailbox = other.BradaTroMailbox;
            this.LocalPath = other.LocalPath;
            this.BradaTroPath = other.BradaTroPath;
            this.Path = other.Path;
            this.BradaTroFormalPath = other.BradaTroFormalPath;
        }

        /// <summary>
        /// With onlyMainFolderId, only the first segment is replaced by its ID, e.g. "Inbox|a|b"
        /// gives "&lt;id&gt;|||". Otherwise every segment is resolved. Null is returned if any
        /// looked-up folder is missing.
        /// </summary>
        public string GetBradaTroFormalPath(MailboxRootFolder rootFilesFolder, bool onlyMainFolderId = true)
        {
            MailboxFolder correspondingFolder = null;
            System.Text.StringBuilder builder = null;
            string[] pathItems = this.BradaTroPath.Split('|');
            for (int i = 0; i < pathItems.Length; i++)
            {
                string folder = pathItems[i];
                if (builder == null)
                {
                    correspondingFolder = rootFilesFolder.SubFolders.Find(f => f.FolderName == folder);
                    if (correspondingFolder == null)
                        return null;
                    builder = new System.Text.StringBuilder(correspondingFolder.FolderID);
                }
                else
                {
                    if (onlyMainFolderId)
                    {
                        builder.Append('|');
                    }
                    else
                    {
                        correspondingFolder = correspondingFolder.SubFolders.Find(f => f.FolderName == folder);
                        if (correspondingFolder == null)
                            return null;
                        builder.Append('|');
                        builder.Append(correspondingFolder.FolderID);
                    }
                }
            }
            return builder.ToString();
        }

        public string Directory
        {
            get
            {
                if (this.directory == null)
                    this.directory = System.IO.Path.GetDirectoryName(this.LocalPath);
                return this.directory;
            }
        }
    }
}
