using System;
using System.Collections.Generic;
using System.Linq;

namespace BradaTro.GARMETIX.Agent.LocalCache.Base
{
    /// <summary>
    /// One file the local cache knows: Path is its destination folder ("email\Files\sub\", with
    /// the trailing backslash) and Name its file name; DbGuid and BradatroId name its copy on the
    /// server once the server has listed it, and stay empty before.
    /// </summary>
    public class GARMETIXFile
    {
        public GARMETIXFile(string path, string name, string hash, GARMETIXStatus status, DateTime lastModified, string dbGuid, int bradatroId, DateTime archivedDate, string bradatroHash)
            : this(path, name, hash, status, GARMETIXLocalStatus.Normal, lastModified, dbGuid, bradatroId, archivedDate, bradatroHash)
        {
        }

        /// <summary>
        /// Null texts are kept as empty strings, because the cache reads its text columns back with
        /// GetString.
        /// </summary>
        public GARMETIXFile(string path, string name, string hash, GARMETIXStatus status, GARMETIXLocalStatus localStatus, DateTime lastModified, string dbGuid, int bradatroId, DateTime archivedDate, string bradatroHash)
        {
            Path = path;
            Name = name;
            Hash = hash ?? string.Empty;
            Status = status;
            LocalStatus = localStatus;
            LastModified = lastModified;
            DbGuid = dbGuid ?? string.Empty;
            BradatroId = bradatroId;
            ArchivedDate = archivedDate;
            BradatroHash = bradatroHash ?? string.Empty;
            Dirty = true;
        }

        public string Path { get; set; }
        public string Name { get; set; }
        public string Hash { get; set; }
        public GARMETIXStatus Status { get; set; }
        public GARMETIXLocalStatus LocalStatus { get; set; }
        public DateTime LastModified { get; set; }
        public string DbGuid { get; set; }
        public int BradatroId { get; set; }
        public DateTime ArchivedDate { get; set; }
        public string BradatroHash { get; set; }

        /// <summary>
        /// True until the entry has been written to the cache.
        /// </summary>
        public bool Dirty { get; set; }

        /// <summary>
        /// The server copy is in an archive that is no longer attached.
        /// </summary>
        public bool DetachedArchive { get; set; }

        /// <summary>
        /// The server holds another version beside the local one, kept as the "_theirs" copy.
        /// </summary>
        public bool IsConflicted
        {
            get { return Status == GARMETIXStatus.Conflicted || Status == GARMETIXStatus.FailedCnfl; }
        }
    }

    public static class GARMETIXFileListExtensions
    {
        /// <summary>
        /// The entries in the folder and below it, e.g. "a@b\Files\x" finds "a@b\Files\x\" and
        /// "a@b\Files\x\y\" but not "a@b\Files\x2\". Case is ignored, as on the file system.
        /// </summary>
        public static IEnumerable<GARMETIXFile> SearchByFolder(this List<GARMETIXFile> files, string folder)
        {
            string prefix = folder.EndsWith("\\") ? folder : folder + "\\";
            return files.Where(f => f.Path != null && f.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }
}
