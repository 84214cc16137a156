/*
 * Writes one message body to the index output as a language element followed by a messagebody
 * CDATA element. HTML bodies are first turned into HTML fragments by a dtSearch FileConverter,
 * either in memory or through temporary files depending on MessageSize. Other bodies are copied
 * through in their own charset. WriteLanguage decodes a short sample, passes it to the native R1
 * call and writes the adjusted result. Dump reads MessageId and MessageSize, so set them first; it
 * also closes the body stream, so it runs once per instance.
 */
using System;
using System.Text;
using System.IO;
using Store.Dal.Elements.Email;
using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
using System.Runtime.InteropServices;

namespace BradaTro.Search.Core
{
    class MessageBody
    {
        /// <summary>
        /// Native entry point in Polyglot3000.dll, marshalled as a UTF-16 string plus a character
        /// count.
        /// </summary>
        [DllImport("Polyglot3000.dll",CharSet=CharSet.Unicode)]
        private static extern int R1(string input, int len);

        Stream bodyStream;
        Body body;
        /// <summary>
        /// Compared directly with IndexingSettings.MaxMessageMemoryMb. Left at 0, it selects the
        /// in-memory path whenever that limit is not negative.
        /// </summary>
        int messageSize;
        int messageId;

        Logger logger;

        public Stream BodyStream
        {
            get { return bodyStream; }
        }

        public int MessageSize
        {
            get { return messageSize; }
            set { messageSize = value; }
        }

        public int MessageId
        {
            get { return messageId; }
            set { messageId = value; }
        }

        public MessageBody( Stream bodyStream, Body body )
        {
            this.bodyStream = bodyStream;
            this.body = body;
            this.logger = new Logger( "MessageBody" );
        }

        /// <summary>
        /// Example: messageId 42 gives "docname_42". The temporary input is then TempPath plus
        /// converting_docname_42, and the converter output is converting_docname_42_converted.
        /// </summary>
        protected string GetDocName( int messageId )
        {
            return String.Format( "docname_{0}", messageId );
        }

        public void Dump( StreamWriter writer )
        {
            // Rewinds so the body is read from its start, whatever position the producer left it
            // at.
            bodyStream.Seek( 0, SeekOrigin.Begin );

            if ( body.Type == BodyType.Html )
            {
                int messageMemoryLimit = IndexingSettings.Instance.MaxMessageMemoryMb;
                // Example: with a limit of 10, sizes 0 through 10 convert in memory and size 11
                // goes through files.
                bool binaryOK = messageSize <= messageMemoryLimit;
                // If the message is too large, a run time (memory) exception will be thrown by the
                // VSS memory-to-memory decoder, so we have to use an external temporary file
                string tempFilename = Path.Combine( IndexingSettings.Instance.TempPath, "converting_" + GetDocName(messageId) );

                Stream tempWriter = null;
                
                // Store the stream data on a file or in an MemoryStream, depending on size
                if ( binaryOK)
                {
                    tempWriter = new MemoryStream();
                    tempWriter.Seek( 0, SeekOrigin.Begin );
                }
                else
                {
                    // File.Create overwrites any leftover file of the same name, so a rerun for
                    // the same message id reuses the path.
                    tempWriter = File.Create( tempFilename );
                }
                StreamHelper.Instance.WriteInChunks( bodyStream, tempWriter );
                tempWriter.Flush();
                if ( binaryOK == false )
                {
                    // The file is closed before conversion so every byte is on disk and the file
                    // is free for the converter to open by name.
                    tempWriter.Close();
                }

                // Convert the body to HTML
                using ( dtSearch.Engine.FileConverter converter = new dtSearch.Engine.FileConverter() )
                {
                    // The body is always converted with input type 226 and InetRaw, whatever its
                    // charset.
                    converter.InputTypeId = 226;
                    converter.TimeoutSeconds = 20;

                    converter.OutputFormat = dtSearch.Engine.OutputFormats.HtmlFragment;
                    converter.Flags = dtSearch.Engine.ConvertFlags.TimeLimit | dtSearch.Engine.ConvertFlags.InetRaw;
                    converter.OutputToString = binaryOK;

                    // If data is small enough send it as a memory stream
                    // else use files
                    if ( binaryOK )
                    {
                        // WriteInChunks left the position at the end, and rewinding lets the whole
                        // copy become InputBytes.
                        tempWriter.Seek( 0, SeekOrigin.Begin );
                        converter.InputBytes = StreamHelper.Instance.StreamToByteArray( tempWriter );
                    }
                    else
                    {
                        converter.InputFile = tempFilename;
                        converter.OutputFile = converter.InputFile + "_converted";
                    }

                    converter.Execute();

                    // On conversion errors nothing is written for this body, not even the language
                    // element.
                    if ( converter.Errors.Count > 0 )
                    {
                        for ( int i = 0; i < converter.Errors.Count; i++ )
                            logger.Warning( "Failed to convert MessageId {0} to HTML: {1}", messageId, converter.Errors.Message( i ) );
                    }
                    else
                    {
                        if ( binaryOK )
                        {
                            // The converted text is already decoded, so it is handed to language
                            // detection as UTF-8; the body charset may be one the runtime lacks.
                            WriteLanguage( "utf-8" , System.Text.Encoding.UTF8.GetBytes( converter.OutputString ), writer );

                            // Example of the replacement below: the text "a]]>b" is written as
                            // "a]]]]><![CDATA[>b", which an XML parser reads back as "a]]>b".
                            writer.Write( "<messagebody><![CDATA[ " );
                            // "]]>" is split so that the text cannot end the CDATA section.
                            writer.Write( converter.OutputString.Replace( "]]>", "]]]]><![CDATA[>" ) );
                            writer.WriteLine( " ]]></messagebody>" );
                            writer.Flush();
                        }
                        else
                        {
                            // Chunk the write to memory with File stream source
                            using ( FileStream tempReader = File.OpenRead( converter.OutputFile ) )
                            {
                                // At most 400 bytes are read for language detection; the reader is
                                // then rewound, so the CDATA text holds the whole body.
                                byte [] buffer = new byte[tempReader.Length > 400 ? 400 : tempReader.Length];
                                tempReader.Read( buffer, 0, buffer.Length );
                                // The file path decodes the 400-byte sample with the body's
                                // declared charset, while the memory path uses UTF-8.
                                WriteLanguage( body.Charset, buffer, writer );
                                tempReader.Seek( 0, SeekOrigin.Begin );

                                writer.Write( "<messagebody><![CDATA[ " );
                                StreamHelper.Instance.WriteInChunks( tempReader, writer, body.Charset, true );
                                writer.WriteLine( " ]]></messagebody>" );
                                writer.Flush();
                            }
                            try
                            {
                                // Only the converted output is deleted here; the temporary input
                                // copy is removed after the converter is disposed.
                                File.Delete( converter.OutputFile );
                            }
                            catch ( Exception ex )
                            {
                                logger.Warning( "Temporary file {0} could not be deleted: {1}", converter.OutputFile, ex.Message );
                            }
                        }
                    }
                }

                // Release the temporary copy of the body
                if ( binaryOK )
                {
                    // Releases the in-memory copy. On the file path the copy was already closed at
                    // creation and only needs deleting.
                    tempWriter.Close();
                }
                else
                {
                    try
                    {
                        File.Delete( tempFilename );
                    }
                    catch ( Exception ex )
                    {
                        logger.Warning( "Temporary disk file {0} could not be deleted: {1}", tempFilename, ex.Message );
                    }
                }
            }
            else
            {
                // Same 400-byte sample as the file path above, rewound the same way.
                byte[] buffer = new byte[bodyStream.Length > 400 ? 400 : bodyStream.Length];
                bodyStream.Read( buffer, 0, buffer.Length );
                WriteLanguage( body.Charset, buffer, writer );
                bodyStream.Seek( 0, SeekOrigin.Begin );

                writer.Write( "<messagebody><![CDATA[ " );

                StreamHelper.Instance.WriteInChunks( bodyStream, writer, body.Charset, true );
                writer.WriteLine( " ]]></messagebody>" );
                writer.Flush();
            }

            // The body stream is closed whichever branch ran, so a second Dump on the same
            // instance would fail on the closed stream.
            bodyStream.Close();
            if ( bodyStream is FileStream )
            {
                // Delete file that's backing a FileStream if for some reason it still exists now
                try
                {
                    // FileStream.Name still holds the path after Close, so the backing file can
                    // still be found and removed.
                    if ( File.Exists( ( bodyStream as FileStream ).Name ) == true )
                    {
                        File.Delete( ( bodyStream as FileStream ).Name );
                    }
                }
                catch ( Exception ex )
                {
                    logger.Warning( "Temporary disk file holding body stream {0} could not be deleted: {1}", ( bodyStream as FileStream ).Name, ex.Message );
                }
            }
        }

        /// <summary>
        /// Writes the language element with a number inside. If the charset name is unknown or
        /// decoding fails, a warning is logged and an empty string is passed on. At most the first
        /// 200 characters go to R1.
        /// </summary>
        private void WriteLanguage( string charset, byte[] buffer, StreamWriter writer )
        {
            int bestMatch = 0;
            string lenTest= String.Empty;
            try
            {
                lenTest = Encoding.GetEncoding( charset ).GetString( buffer );
            }
            catch ( Exception ex )
            {
                logger.Warning( "Failed to encode message id {0} for language identification: {1}", messageId, ex.ToString() );
            }

            writer.Write( "<language>" );
            try
            {
                bestMatch = R1( lenTest, lenTest.Length < 200 ? lenTest.Length : 200 );
                
                // When the bits above the low ten are all zero (results 0 to 1023), 1024 is added.
                // Example: 5 becomes 1029, while 2050 and negative results are kept as returned.
                int c = bestMatch >> 10;
                if ( c == 0 )
                {
                    bestMatch += 1024;
                }

                logger.Info( "Language ID: " + bestMatch );
            }
            catch ( Exception ex )
            {
                logger.Error( "Detecting Language " + ex.Message );
            }

            // If the native call threw, bestMatch is still 0, and 0 is written.
            writer.Write( bestMatch );
            writer.WriteLine( "</language>" );
            writer.Flush();
        }
    }
}
