/*
 * Extracts each file entry of a zip archive to a temporary folder and feeds it back through
 * IndexableAttachment.ProcessAttachment one level deeper. Nested archives therefore recurse until
 * the depth limit stops them. The archive can be opened from a path, from a stream, or by
 * downloading it from the store through the retrieval proxy. Each entry is extracted, indexed and
 * then removed with its folder before the next entry is handled.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
using BradaTro.WCF.Base;
using Store.Dal.Elements.Email;
using Store.Core;

namespace BradaTro.Search.Core
{
    public class ZipAttachment : IndexableAttachment, IDisposable
    {
        bool disposed;

        string filename;
        
        /// <summary>
        /// Opened in every constructor, read by WriteAttachmentData and closed by Dispose.
        /// </summary>
        ZipFile zipFile;
        string zipFilePath;

        Logger logger;

        /// <summary>
        /// Used when a stream arrives at the index engine
        /// e.g. when the attachment is being required over WCF and is held in a MemoryStream
        /// </summary>
        public ZipAttachment( string folderPath, string filename, Stream zipFileStream, int depth )
            : base( IndexingSettings.Instance.TempPath, filename, depth )
        {
            this.filename = filename;
            this.zipFile = new ZipFile( zipFileStream );
            this.zipFilePath = Path.Combine( folderPath, filename );
            this.logger = new Logger( "ZipAttachment" );
        }

        /// <summary>
        /// Used when a compressed attachment is encountered when the index is being built
        /// </summary>
        /// <param name="folderPath">The path where the package exists</param>
        /// <param name="filename">The filename of the package</param>
        public ZipAttachment( string folderPath, string filename, int depth )
            : base( IndexingSettings.Instance.TempPath, filename, depth )
        {
            this.filename = filename;
            this.zipFilePath = Path.Combine( folderPath, filename );
            // Opens the archive from disk at folderPath plus filename, while extraction still goes
            // under TempPath as passed to the base.
            this.zipFile = new ZipFile( zipFilePath );
            this.logger = new Logger( "ZipAttachment" );
        }

        /// <summary>
        /// Used when we receive an attachment bound for store which is a compressed archive
        /// </summary>
        /// <param name="tempFolderPath">The contents of this archive will be emitted into tempFolderPath + '\' + zip_[archivename] </param>
        public ZipAttachment( string tempFolderPath, Attachment attachment, WCFClient<IEmailRetrieval> storeEmailRetrievalProxy, Guid dbGuid, int messageId, int attachmentId )
            : base( tempFolderPath, attachment.FileName, 0 )
        {
            // The whole attachment is downloaded into this stream before ZipFile reads the archive
            // from it.
            Stream stream = StreamHelper.Instance.AllocateStreamForAttachment( attachment );
            GetAttachmentData( storeEmailRetrievalProxy, dbGuid, messageId, attachmentId, stream );
            this.filename = attachment.FileName;
            this.zipFilePath = Path.Combine( tempFolderPath, filename );
            this.zipFile = new ZipFile( stream );
            this.logger = new Logger( "ZipAttachment" );
        }

        public override void WriteAttachmentData( StreamWriter writer )
        {
            logger.Info( String.Format("Decompressing {0} at depth {1}", filename, this.Depth)  );

            // Walks the entries by index. Directory entries are ignored, because folders are
            // created as needed from the file paths.
            for ( int i = 0; i < zipFile.Count; ++i )
            {
                ZipEntry zipEntry = zipFile[i];
                if ( zipEntry.IsFile )
                {
                    string entryName = zipEntry.Name;

                    // Skip crypted entries
                    if ( zipEntry.IsCrypted == true )
                    {
                        logger.Info( "Skipping " + entryName + " (encrypted)" );
                        continue;
                    }

                    // Unzip preserving directory structure
                    string tempZipExtractDir = "zip_" + Path.GetFileNameWithoutExtension( filename );
                    string workingPath = Path.Combine( this.FolderPath, tempZipExtractDir );

                    try
                    {
                        byte[] buf = new byte[4096];

                        Directory.CreateDirectory( workingPath );

                        string filePath = Path.Combine( workingPath, entryName );
                        // Entries whose full path does not resolve inside workingPath are skipped,
                        // using a case-insensitive comparison. Example: "../x.txt" lands beside
                        // zip_report and is skipped, while "a/b.txt" stays inside it.
                        if ( !Path.GetFullPath( filePath ).StartsWith( Path.GetFullPath( workingPath ) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase ) )
                        {
                            logger.Warning( "Skipping {0} (path outside extraction folder)", entryName );
                            continue;
                        }
                        string extractDirectory = Path.GetDirectoryName( filePath );

                        if ( !Directory.Exists( extractDirectory ) )
                        {
                            Directory.CreateDirectory( extractDirectory );
                        }

                        using ( FileStream fs = File.Create( filePath ) )
                        {
                            // The entry is written to disk completely and its file closed before
                            // ProcessAttachment opens it by path.
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy( zipFile.GetInputStream( zipEntry ), fs, buf );
                        }

                        // Passes workingPath and the entry's relative name so the file overload
                        // rebuilds the same path. Depth + 1 is what eventually stops nested
                        // archives.
                        ProcessAttachment( workingPath, entryName, writer, this.Depth + 1 );
                    }
                    catch ( Exception ex )
                    {
                        logger.Error( "Failed to process zipped file {0} at depth {1}: {2}", entryName, Depth, ex.ToString() );
                        // Rethrowing stops the remaining entries of this archive and hands the
                        // failure to the caller.
                        throw;
                    }
                    finally
                    {
                        // Runs after every entry, including those left through continue, so each
                        // entry starts from an empty folder. A nested archive extracts under its
                        // own FolderPath, not inside this folder.
                        if ( Directory.Exists( workingPath ) == true )
                        {
                            Directory.Delete( workingPath, true );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the zip file only on the first call; later calls just set the flag again. The
        /// disposing argument is not consulted.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( !disposed )
            {
                this.zipFile.Close();
            }

            disposed = true;
        }

        public virtual void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }
    }
}
