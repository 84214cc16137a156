/*
 * Extracts searchable text from email attachments and writes it to an index output writer. Three
 * static ProcessAttachment overloads accept the attachment in different forms: as a file on disk,
 * as a stream, or as a stored message attachment fetched through a WCF email-retrieval client.
 * Each overload looks up the extension in IndexingSettings. It sends .zip and .rar to archive
 * classes and everything else through a dtSearch FileConverter that produces HTML fragments.
 * ZipAttachment extracts each entry and calls the file overload at depth + 1, which is how nesting
 * is bounded. GetAttachmentData downloads attachment bytes in chunks and is shared by the store
 * overload and the archive constructors.
 */
using System;
using System.IO;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
using BradaTro.WCF.Base;
using Store.Dal.Elements.Email;
using Store.Core;
using LANDETRO.VSS;

namespace BradaTro.Search.Core
{
    /// <summary>
    /// Base for archive attachments. It holds the folder, file name and nesting depth that
    /// subclasses use in WriteAttachmentData, and it hosts the static entry points that route any
    /// attachment by its extension.
    /// </summary>
    public abstract class IndexableAttachment
    {
        /// <summary>
        /// A single static logger shared by all three overloads and by every subclass instance that
        /// calls them.
        /// </summary>
        private static Logger attachmentLogger = new Logger("IndexableAttachment");

        int depth;
        /// <summary>
        /// Nesting level of this archive. The store overload's archives start at 0, and the file
        /// overload builds each archive at the depth of the entry being processed.
        /// WriteAttachmentData passes Depth + 1 for the entries it extracts.
        /// </summary>
        protected int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        string folderPath;
        /// <summary>
        /// Base folder under which a subclass extracts its entries. ZipAttachment passes TempPath
        /// here for its file and stream constructors, not the folder that holds the archive.
        /// </summary>
        protected string FolderPath
        {
            get { return folderPath; }
            set { folderPath = value; }
        }

        string filename;
        protected string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        /// <summary>
        /// Writes the text of every entry in the archive to writer. ZipAttachment does this by
        /// extracting each entry and calling ProcessAttachment at Depth + 1.
        /// </summary>
        public abstract void WriteAttachmentData( StreamWriter writer );

        public IndexableAttachment( string folderPath, string filename, int depth )
        {
            this.folderPath = folderPath;
            this.filename = filename;
            this.depth = depth;
        }

        /// <summary>
        /// Converts a file already on disk at folderPath plus filename. A blank line and the file
        /// name are written before any check, so an unsupported or too-deep entry still leaves its
        /// name in the output.
        /// </summary>
        public static void ProcessAttachment( string folderPath, string filename, StreamWriter writer, int depth )
        {
            writer.WriteLine();
            writer.WriteLine( filename );

            attachmentLogger.Info( String.Format( "Processing attachment [file] {0} at depth {1}", filename, depth ) );

            // Work proceeds only when depth <= MaxCompressedAttachmentRecursion. Example: with a
            // limit of 2, entries at depths 1 and 2 are converted, and a zip found at depth 2 is
            // still opened. Its entries then arrive at depth 3 and get only their name header.
            if ( depth < IndexingSettings.Instance.MaxCompressedAttachmentRecursion + 1 )
            {
                string extension = Path.GetExtension( filename );
                int inputTypeId = IndexingSettings.Instance.GetDtSearchInputType( extension );
                bool isCompressed = IndexingSettings.Instance.IsCompressedType( extension );
                bool isSupported = IndexingSettings.Instance.IsSupportedAttachmentType( extension, isCompressed );
                string fullPath = Path.Combine( folderPath, filename );

                // An unsupported extension ends the call here without a log entry; only the header
                // written above remains.
                if ( isSupported )
                {
                    try
                    {
                        // The switch compares the extension ordinally and case-sensitively,
                        // exactly as Path.GetExtension returns it. So ".ZIP" does not match ".zip"
                        // and falls to the converter branch.
                        switch ( extension )
                        {
                            case ".zip":
                                // The archive is disposed as soon as its entries are written,
                                // which closes it before this call returns. All recursion into
                                // nested entries happens inside WriteAttachmentData.
                                using ( ZipAttachment zipAttachment = new ZipAttachment( folderPath, filename, depth ) )
                                    zipAttachment.WriteAttachmentData( writer );
                                break;
                            case ".rar":
                                using ( RarAttachment rarAttachment = new RarAttachment( folderPath, filename, depth ) )
                                    rarAttachment.WriteAttachmentData( writer );
                                break;
                            default:
                                using ( dtSearch.Engine.FileConverter converter = new dtSearch.Engine.FileConverter() )
                                {
                                    // The converter produces an HTML fragment into OutputString
                                    // rather than a file. The 20-second limit applies through the
                                    // TimeLimit flag set below.
                                    converter.InputTypeId = inputTypeId;
                                    converter.TimeoutSeconds = 20;

                                    converter.InputFile = fullPath;
                                    converter.OutputFormat = dtSearch.Engine.OutputFormats.HtmlFragment;
                                    converter.OutputToString = true;
                                    converter.Flags = dtSearch.Engine.ConvertFlags.TimeLimit;

                                    if ( inputTypeId == 226 )
                                    {
                                        // .eml files
                                        converter.Flags |= dtSearch.Engine.ConvertFlags.InetRaw;
                                    }

                                    converter.Execute();

                                    // Conversion errors are only logged, one warning per error.
                                    // Nothing beyond the header is written for this file, and the
                                    // method returns normally.
                                    if ( converter.Errors.Count > 0 )
                                    {
                                        for ( int i = 0; i < converter.Errors.Count; i++ )
                                            attachmentLogger.Warning( "Failed to convert {0} at depth {1}: {2}", filename, depth, converter.Errors.Message( i ) );
                                    }
                                    else
                                    {
                                        // Flushing after each converted file keeps its text ahead
                                        // of anything later written to the writer's underlying
                                        // stream.
                                        writer.Write( converter.OutputString );
                                        writer.Flush();
                                    }
                                }
                                break;
                        }
                    }
                    catch ( Exception ex )
                    {
                        // The exception is logged and rethrown, so a failing entry aborts the
                        // enclosing archive's WriteAttachmentData.
                        attachmentLogger.Error( "Failed to index attachment [file] {0}: {1}", filename, ex.ToString() );
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the file overload, but the attachment arrives as a stream.
        /// Archives are opened straight from the stream. Other types are read whole into
        /// converter.InputBytes, so no file is involved on this path.
        /// </summary>
        public static void ProcessAttachment( string folderPath, string filename, Stream attachmentStream, StreamWriter writer, int depth )
        {
            writer.WriteLine();
            writer.WriteLine( filename );

            attachmentLogger.Info( "Processing attachment [stream] {0} at depth {1}", filename, depth );

            if ( depth < IndexingSettings.Instance.MaxCompressedAttachmentRecursion + 1 )
            {
                string extension = Path.GetExtension( filename );
                int inputTypeId = IndexingSettings.Instance.GetDtSearchInputType( extension );
                bool isCompressed = IndexingSettings.Instance.IsCompressedType( extension );
                bool isSupported = IndexingSettings.Instance.IsSupportedAttachmentType( extension, isCompressed );

                if ( isSupported )
                {
                    try
                    {
                        switch ( extension )
                        {
                            case ".zip":
                                using ( ZipAttachment zipAttachment = new ZipAttachment( folderPath, filename, attachmentStream, depth ) )
                                    zipAttachment.WriteAttachmentData( writer );
                                break;
                            case ".rar":
                                using ( RarAttachment rarAttachment = new RarAttachment( folderPath, filename, attachmentStream, depth ) )
                                    rarAttachment.WriteAttachmentData( writer );
                            break;
                            default:
                                using ( dtSearch.Engine.FileConverter converter = new dtSearch.Engine.FileConverter() )
                                {
                                    converter.InputTypeId = inputTypeId;
                                    converter.TimeoutSeconds = 20;

                                    // The converter input is the byte array read from
                                    // attachmentStream, so the whole attachment is held in memory
                                    // during conversion.
                                    converter.InputBytes = StreamHelper.Instance.StreamToByteArray( attachmentStream );
                                    converter.OutputFormat = dtSearch.Engine.OutputFormats.HtmlFragment;
                                    converter.OutputToString = true;
                                    converter.Flags = dtSearch.Engine.ConvertFlags.TimeLimit;

                                    if ( inputTypeId == 226 )
                                    {
                                        // .eml files
                                        converter.Flags |= dtSearch.Engine.ConvertFlags.InetRaw;
                                    }

                                    converter.Execute();

                                    if ( converter.Errors.Count > 0 )
                                    {
                                        for ( int i = 0; i < converter.Errors.Count; i++ )
                                            attachmentLogger.Warning( "Failed to convert {0} at depth {1}: {2}", filename, depth, converter.Errors.Message( i ) );
                                    }
                                    else
                                    {
                                        writer.Write( converter.OutputString );
                                        writer.Flush();
                                    }
                                }
                            break;
                        }
                    }
                    catch ( Exception ex )
                    {
                        // Unlike the file overload, the exception is not rethrown. The failure is
                        // logged, and the caller carries on as if the attachment produced no text.
                        attachmentLogger.Error( "Failed to index attachment [stream] {0}: {1}", filename, ex.ToString() );
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for an attachment stored with a message. It downloads the bytes through the
        /// retrieval proxy and writes the converted text inside a CDATA section. There is no depth
        /// check, since this is always the top level. Unsupported types are skipped with an info
        /// log and leave nothing in the output, not even a file name.
        /// </summary>
        public static void ProcessAttachment( WCFClient<IEmailRetrieval> storeEmailRetrievalProxy, Guid dbGuid, int messageId, int attachmentId, Attachment attachment, StreamWriter writer )
        {
            IndexingSettings settings = IndexingSettings.Instance;
            string tempPath = settings.TempPath;
            string filename = attachment.FileName;
            string extension = Path.GetExtension( filename );
            int inputTypeId = IndexingSettings.Instance.GetDtSearchInputType( extension );
            bool isCompressed = settings.IsCompressedType( extension );
            bool isSupported = settings.IsSupportedAttachmentType( extension, isCompressed );
            // Archive entries of a top-level attachment are extracted under TempPath combined with
            // DecompressionFolderName.
            string folderPath = Path.Combine( tempPath, settings.DecompressionFolderName );

            if ( isSupported )
            {
                // Open a CDATA section for the attachment text
                writer.Flush();
                writer.Write( "<![CDATA[" );
                // Flushing around the marker makes sure it reaches the underlying stream before
                // converter output that may later be copied straight into writer.BaseStream.
                writer.Flush();

                try
                {
                    switch ( extension )
                    {
                        // The archive constructors download the attachment themselves and start at
                        // depth 0, so their entries are processed at depth 1.
                        case ".zip":
                            using ( ZipAttachment zipAttachment = new ZipAttachment( folderPath, attachment, storeEmailRetrievalProxy, dbGuid, messageId, attachmentId ) )
                                zipAttachment.WriteAttachmentData( writer );
                            break;
                        case ".rar":
                            using ( RarAttachment rarAttachment = new RarAttachment( folderPath, attachment, storeEmailRetrievalProxy, dbGuid, messageId, attachmentId ) )
                                rarAttachment.WriteAttachmentData( writer );
                            break;
                        default:
                            // Alloc file + download
                            using ( Stream attachmentStream = StreamHelper.Instance.AllocateStreamForAttachment( attachment ) )
                            {
                                // The allocator's choice of stream type decides the whole path. A
                                // MemoryStream converts in memory to a string; any other stream is
                                // used as a FileStream and converted file to file.
                                bool binaryOK = attachmentStream is MemoryStream;

                                GetAttachmentData( storeEmailRetrievalProxy, dbGuid, messageId, attachmentId, attachmentStream );
                                // Flushing pushes buffered bytes to disk, so a converter that
                                // opens the file by name sees the complete attachment.
                                attachmentStream.Flush();

                                // Convert to HTML, in memory or through temporary files
                                using ( dtSearch.Engine.FileConverter converter = new dtSearch.Engine.FileConverter() )
                                {
                                    converter.InputTypeId = inputTypeId;
                                    converter.TimeoutSeconds = 20;
                                    converter.OutputFormat = dtSearch.Engine.OutputFormats.HtmlFragment;
                                    converter.Flags = dtSearch.Engine.ConvertFlags.TimeLimit;
                                    converter.OutputToString = binaryOK;

                                    if ( inputTypeId == 226 )
                                    {
                                        // .eml files
                                        converter.Flags |= dtSearch.Engine.ConvertFlags.InetRaw;
                                    }

                                    if ( binaryOK )
                                    {
                                        // GetAttachmentData leaves the position after the last
                                        // byte written, and this rewind makes the whole attachment
                                        // the converter's input.
                                        attachmentStream.Seek( 0, SeekOrigin.Begin );
                                        converter.InputBytes = StreamHelper.Instance.StreamToByteArray( attachmentStream );
                                    }
                                    else
                                    {
                                        converter.InputFile = ( attachmentStream as FileStream ).Name;
                                        // The output is written next to the input file, with the
                                        // file name prefixed by "converted-".
                                        converter.OutputFile = Path.Combine( Path.GetDirectoryName( converter.InputFile ), "converted-" + Path.GetFileName( converter.InputFile ) );
                                    }

                                    converter.Execute();

                                    if ( converter.Errors.Count > 0 )
                                    {
                                        // Depth is logged as 0 because this overload always
                                        // handles a top-level attachment.
                                        for ( int i = 0; i < converter.Errors.Count; i++ )
                                            attachmentLogger.Warning( "Failed to convert {0} at depth {1}: {2}", filename, 0, converter.Errors.Message( i ) );
                                    }
                                    else
                                    {
                                        attachmentLogger.Info( "Converted {0} at depth {1}", filename, 0 );

                                        if ( binaryOK )
                                        {
                                            // Write converted attachment data

                                            writer.Write( converter.OutputString );
                                        }
                                        else
                                        {
                                            // The converted HTML is copied as raw bytes to
                                            // writer.BaseStream, bypassing the writer's encoding.
                                            // The flushes at the CDATA marker keep it after that
                                            // marker.
                                            using ( FileStream tempReader = File.OpenRead( converter.OutputFile ) )
                                            {
                                                StreamHelper.Instance.WriteInChunks( tempReader, writer.BaseStream );
                                                writer.Flush();
                                            }
                                            try
                                            {
                                                // Only the converted output file is deleted here. A
                                                // failed delete is logged and does not stop
                                                // indexing.
                                                File.Delete( converter.OutputFile );
                                            }
                                            catch ( Exception ex )
                                            {
                                                attachmentLogger.Warning( "Temporary file {0} could not be deleted: {1}", converter.OutputFile, ex.Message );
                                            }
                                        }

                                        writer.Flush();
                                    }
                                }
                            }
                            break;
                    }
                }
                catch ( Exception ex )
                {
                    attachmentLogger.Error( "Failed to index attachment {0}: {1}", filename, ex.ToString() );
                    // The exception is rethrown after logging, so the caller sees the failure and
                    // the closing marker below is not written.
                    throw;
                }

                // Close the CDATA section
                writer.WriteLine( "]]>" );
            }
            else
            {
                attachmentLogger.Info( String.Format("Skipped {0}: unrecognised format", filename) );
            }
        }

        /// <summary>
        /// Downloads an attachment into stream by calling GetAttachmentStream repeatedly with a
        /// growing start offset. Each returned buffer is appended to the stream, and the stream is
        /// left positioned after the last byte.
        /// </summary>
        public static void GetAttachmentData( WCFClient<IEmailRetrieval> storeEmailRetrievalProxy, Guid dbGuid, int messageId, int attachmentId, Stream stream )
        {
            // Chunk the write to memory to 1Mb
            const int GETBYTES_SIZE = 1048576;

            int start = 0;
            byte[] buffer = null;
            int bytesToRead = 0;
            string tempFilename = string.Empty;
            int remainingBytes = 0;

            do
            {
                // remainingBytes is reset to the 1 MB chunk size before each call and passed by
                // ref, so the call can replace it. The loop ends when the running total start
                // equals the value left there. Example: if the call returns buffers of 1 MB, 1 MB
                // and 0.5 MB and leaves 2.5 MB in remainingBytes, start goes 1, 2, 2.5 MB and the
                // loop stops.
                remainingBytes = GETBYTES_SIZE;
                buffer = storeEmailRetrievalProxy.Client.GetAttachmentStream( dbGuid, messageId, attachmentId, start, ref remainingBytes, ref tempFilename );
                stream.Write( buffer, 0, buffer.Length );
                start += buffer.Length;
            } while ( start != remainingBytes );
        }
    }
}
