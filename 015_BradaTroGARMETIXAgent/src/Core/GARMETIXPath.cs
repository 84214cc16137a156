/*
 * Describes one file inside a synchronized folder in three forms at once: the destination path
 * ending in '\', the '|'-separated BradaTro path and the full local file path. Each static factory
 * takes whichever form the caller has, strips the sync folder's root from it and rebuilds the
 * other two under the same root. Names derived from these paths for the conflict copy, the
 * temporary download file and a lowercase lookup key are computed lazily and cached.
 */
namespace BradaTro.GARMETIX.Agent.Core
{
    public class GARMETIXPath : SyncFolder
    {
        public const string DOWNLODING_EXT = ".faadownl";
        public const string THEIRS_POSTFIX = "_theirs";

        /// <summary>
        /// The file name
        /// </summary>
        public string Filename { get; protected set; }

        private SyncFolder syncFolder;
        private string theirslocalPath;
        private string tempDownloadFile;
        private string friendlyFullPath;

        /// <summary>
        /// Removes as many leading characters as parentFolder has, without checking that
        /// absolutePath really starts with it, then trims separators from both ends. An
        /// absolutePath shorter than parentFolder makes Substring throw.
        /// </summary>
        public static string GetRelativePath(string parentFolder, string absolutePath, char pathSeparator = '\\')
        {
            return absolutePath.Substring(parentFolder.Length).Trim(pathSeparator);
        }

        protected GARMETIXPath() { }
        public GARMETIXPath(SyncFolder syncFolder, string path, string bradatroPath, string localPath, string filename)
        {
            this.syncFolder = syncFolder;
            this.Filename = filename;
            this.BradaTroMailbox = syncFolder.BradaTroMailbox;
            this.LocalPath = localPath;
            // When the relative part is empty, the factories pass a path ending in '|', e.g. root
            // 'Inbox' plus '' gives 'Inbox|', which this trim turns back into 'Inbox'.
            this.BradaTroPath = bradatroPath.TrimEnd('|');
            this.Path = path.EndsWith("\\") ? path : path + '\\';
        }

        public static GARMETIXPath GetInstanceFromPath(SyncFolder syncFolder, string path, string filename)
        {
            // Example: syncFolder.Path 'mbox\Inbox\' and path 'mbox\Inbox\x\y' give relative
            // 'x\y', a BradaTro path of the root plus '|x|y', and a local path of
            // LocalPath\x\y\filename.
            string relativePath = GetRelativePath(syncFolder.Path, path, '\\');

            string relativeBradaTroPath = relativePath.Replace('\\', '|');
            return new GARMETIXPath(syncFolder, path, syncFolder.BradaTroPath + '|' + relativeBradaTroPath,
                System.IO.Path.Combine(syncFolder.LocalPath, relativePath, filename), filename);
        }

        public static GARMETIXPath GetInstanceFromBradaTroPath(SyncFolder syncFolder, string bradatroPath, string filename)
        {
            string relativePath = GetRelativePath(syncFolder.BradaTroPath, bradatroPath, '|');
            string folderPath = relativePath.Replace('|', '\\');
            // syncFolder.Path is concatenated directly, so it must already end in '\', as
            // SyncFolder's public constructor makes it.
            return new GARMETIXPath(syncFolder, syncFolder.Path + folderPath, bradatroPath,
                System.IO.Path.Combine(syncFolder.LocalPath, folderPath, filename), filename);
        }

        public static GARMETIXPath GetInstanceFromLocalPath(SyncFolder syncFolder, string localPath, string filename)
        {
            string folderPath = GetRelativePath(syncFolder.LocalPath, localPath, '\\');
            string relativePath = folderPath.Replace('\\', '|');
            // Here localPath is the file's containing folder, not the sync root, so the filename
            // is combined onto it directly.
            return new GARMETIXPath(syncFolder, syncFolder.Path + folderPath, syncFolder.BradaTroPath + '|' + relativePath,
                System.IO.Path.Combine(localPath, filename), filename);
        }

        public SyncFolder SyncFolder
        {
            get { return this.syncFolder; }
        }

        /// <summary>
        /// path of the temp renamed local file if the file should be renamed in the comparison result for the destination path or download path
        /// </summary>
        public string TheirsLocalPath
        {
            get
            {
                // Computed on first read and cached, so later changes to LocalPath are not
                // reflected.
                if (this.theirslocalPath == null)
                    this.theirslocalPath = FilesHelper.ChangeFilename(this.LocalPath, THEIRS_POSTFIX);
                return this.theirslocalPath;
            }
        }

        public string TempDownloadFile
        {
            get
            {
                if (this.tempDownloadFile == null)
                    this.tempDownloadFile = FilesHelper.AddExtension(this.LocalPath, DOWNLODING_EXT);
                return this.tempDownloadFile;
            }
        }

        /// <summary>
        /// The combination of the lower invariant <see cref="BradaTro.GARMETIX.Agent.Core.GARMETIXPath.Path"/> and <see cref="BradaTro.GARMETIX.Agent.Core.GARMETIXPath.Filename"/>
        /// </summary>
        public string FriendlyFullPath
        {
            get
            {
                // Only Path is lowercased; Filename keeps its case.
                if (friendlyFullPath == null)
                    friendlyFullPath = this.Path.ToLowerInvariant() + this.Filename;
                return friendlyFullPath;
            }
        }
    }
}
