using System;
using System.Collections.Generic;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent.LocalCache.Base
{
    /// <summary>
    /// Defines a local non-native database.
    /// </summary>
    public interface ILocalCache
    {
        /// <summary>
        /// Gets the schema version for this cache.
        /// </summary>
        /// <value>
        /// The schema version.
        /// </value>
        Int32 SchemaVersion
        {
            get;
        }

        /// <summary>
        /// Gets the provider type for this cache.
        /// </summary>
        /// <value>
        /// The provider.
        /// </value>
        String Provider
        {
            get;
        }

        /// <summary>
        /// Initialises this cache.
        /// </summary>
        /// <returns>
        /// True if the cahce was initialised, false otherwise.
        /// </returns>
        bool Initialise();

        /// <summary>
        /// Checks if database schema version is valid.
        /// </summary>
        /// <returns>
        /// 0 if valid, otherwise returns the appropriate error code.
        /// </returns>
        Int32 CheckDatabaseSchemaVersion();

        /// <summary>
        /// Files are identified by path and file name together; the archive side is tracked through
        /// dbGuid and bradatroId.
        /// </summary>
        bool AddFile(String path, String fileName, String hash,
                     GARMETIXStatus status, GARMETIXLocalStatus localStatus, DateTime lastModified, String dbGuid, Int32 bradatroId,
                     DateTime archivedDate, String bradatroHash);

        bool AddFile(GARMETIXFile file);

        /// <summary>
        /// The file is found by its old path and name; newPath and newFileName are optional and are
        /// used to rename or move the entry.
        /// </summary>
        bool EditFile(String oldPath, String oldFileName, String hash, GARMETIXStatus status, GARMETIXLocalStatus localStatus,
                      DateTime lastModified, String dbGuid, Int32 bradatroId, DateTime archivedDate, String bradatroHash, String newPath = null,
                      String newFileName = null);

        bool EditFile(String oldPath, String oldFileName, GARMETIXFile file);

        bool DeleteFile(GARMETIXFile file);

        /// <summary>
        /// bradatroId and dbGuid are optional and can narrow which entry is deleted.
        /// </summary>
        bool DeleteFile(String path, String fileName, Int32? bradatroId = null,
                        String dbGuid = null);

        /// <summary>
        /// path is optional and defaults to null.
        /// </summary>
        List<GARMETIXFile> GetFiles(String path = null);

        GARMETIXFile GetFileByPath(String path, String fileName);

        GARMETIXFile GetFileByHash(String hash);

        /// <summary>
        /// History keeps records apart from the live file list; deleting from history leaves the
        /// live entry in place.
        /// </summary>
        bool AddFileToHistory(String path, String fileName, String dbGuid, Int32 bradatroId);

        bool AddFileToHistory(GARMETIXFile file);

        bool DeleteFileFromHistory(String path, String fileName, Int32? bradatroId, String dbGuid = null);

        List<GARMETIXFile> GetFilesFromHistory();

        /// <summary>
        /// Deletes the entries under the given path.
        /// </summary>
        bool DeleteFiles(String path);

        /// <summary>
        /// Deletes every entry that belongs to one archive database.
        /// </summary>
        bool DeleteFilesByDbGuid(String dbGuid);

        /// <summary>
        /// Clears the cache; the result reports whether that worked.
        /// </summary>
        bool Reset();
    }
}
