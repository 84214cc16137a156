using BradaTro.Outlook.Addon.Core;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides methods for Base64 encoding of streams.
    /// </summary>
    public static class Base64Encoder
    {

        /// <summary>
        /// Specifies the character array to be used as line separator during Base64 encoding.
        /// </summary>
        private static readonly char[] TargetLineSeparator = new[] { '\r', '\n' };

        /// <summary>
        /// Specifies the size of the buffer in bytes that is used to read blocks of source data.
        /// </summary>
        private const int SourceBufferSize = 3 * 1024;

        /// <summary>
        /// Specifies the size of the buffer in bytes that is used to store Base64-encoded source data before it is written.
        /// </summary>
        private const int TargetBufferSize = 4 * 1024;

        /// <summary>
        /// Specifies the default length of a target line (excluding line separator), in bytes.
        /// </summary>
        public const int TargetLineLengthDefault = 76;

        /// <summary>
        /// Specifies whether a final line separator is appended per default (e.g. if the last target line does not have full length).
        /// </summary>
        public const bool AppendFinalLineSeparatorDefault = true;

        /// <overloads>
        /// Encodes the source stream using the Base64 encoding algorithm and writes it to the target stream.
        /// </overloads>
        /// <summary>
        /// Encodes the source stream using the Base64 encoding algorithm and writes it to the target stream.
        /// </summary>
        /// <param name="sourceStream">The stream containing the source data.</param>
        /// <param name="targetStream">The stream to write the Base64 representation to.</param>
        /// <param name="targetLineLength">The length of a target line (excluding line separator), in bytes.</param>
        /// <param name="appendFinalLineSeparator">If <c>true</c> a line separator is appended not only between lines but also at the end of the output.</param>
        public static void Encode(Stream sourceStream, Stream targetStream, int targetLineLength = TargetLineLengthDefault, bool appendFinalLineSeparator = AppendFinalLineSeparatorDefault)
        {

            // allocate buffers
            byte[] sourceBuffer = new byte[SourceBufferSize];
            // 3072 source bytes encode to exactly 4096 Base64 characters (3072 / 3 * 4), so one
            // full source buffer always fits the target buffer.
            char[] targetBuffer = new char[TargetBufferSize];

            // The writer is disposed at the end of the using block, so it writes through this
            // wrapper rather than straight to targetStream. This keeps the caller's stream
            // reachable after encoding.
            using (StreamProtector targetProtector = new StreamProtector(targetStream))
            using (StreamWriter targetWriter = new StreamWriter(targetProtector, Encoding.ASCII))
            {
                int readBytes;
                // Carried across source blocks, so lines keep the full length even where one block
                // ends mid-line.
                int remainingLineLength = targetLineLength;
                do
                {

                    // encoding may not work on wairing streams (like networks, etc.)
                    //so make sure to fill the whole source buffer before encoding
                    int sourceBufferFilled = 0;
                    // The buffer is filled completely before encoding. Only a full buffer, a
                    // multiple of 3 bytes, encodes without '=' padding in the middle of the
                    // output; a short read would insert padding.
                    do
                    {
                        readBytes = sourceStream.Read(sourceBuffer, sourceBufferFilled, SourceBufferSize - sourceBufferFilled);
                        sourceBufferFilled += readBytes;
                    }
                    while(readBytes > 0 && sourceBufferFilled < SourceBufferSize);
                    // An empty source, or a source whose length is an exact multiple of the buffer
                    // size, ends here. The final separator is still appended if requested, so
                    // empty input yields just CRLF.
                    if (sourceBufferFilled == 0)
                    {
                        break;
                    }
                    
                    // convert source to Base64 string and write lines to target
                    int charsConverted = Convert.ToBase64CharArray(sourceBuffer, 0, sourceBufferFilled, targetBuffer, 0);
                    int targetBufferOffset = 0;
                    while (true)
                    {
                        // Example with line length 76: 4096 characters are written as 53 full
                        // lines plus 68 characters, and the next block continues the open line
                        // with its remaining 8.
                        int completeInsertCharCount = Math.Min(charsConverted, remainingLineLength);
                        targetWriter.Write(targetBuffer, targetBufferOffset, completeInsertCharCount);
                        charsConverted -= completeInsertCharCount;
                        remainingLineLength -= completeInsertCharCount;
                        targetBufferOffset += completeInsertCharCount;
                        // Tested before the line-break check, so no separator follows a line that
                        // ends exactly at the end of the output. Only appendFinalLineSeparator
                        // adds one there.
                        if (charsConverted == 0)
                        {
                            break;
                        }
                        if (remainingLineLength == 0)
                        {
                            targetWriter.Write(TargetLineSeparator, 0, TargetLineSeparator.Length);
                            remainingLineLength = targetLineLength;
                            continue;
                        }
                    }
                }
                while (readBytes > 0);
                if (appendFinalLineSeparator)
                {
                    targetWriter.Write(TargetLineSeparator, 0, TargetLineSeparator.Length);
                }
            }
        }

        /// <summary>
        /// Opens the source file and a target file, then encodes the complete source file using the Base64 encoding algorithm
        /// and writes it to the target file.
        /// </summary>
        /// <param name="sourceFilePath">The path of the file containing the source data.</param>
        /// <param name="targetFilePath">The path of the file to write the Base64 representation to.</param>
        /// <param name="targetLineLength">The length of a target line (excluding line separator), in bytes.</param>
        /// <param name="appendFinalLineSeparator">If <c>true</c> a line separator is appended not only between lines but also at the end of the output.</param>
        public static void Encode(string sourceFilePath, string targetFilePath, int targetLineLength = TargetLineLengthDefault, bool appendFinalLineSeparator = AppendFinalLineSeparatorDefault)
        {
            // File.Create truncates an existing target file. Both files are closed even if
            // encoding fails.
            using (Stream sourceStream = File.OpenRead(sourceFilePath))
            using (Stream targetStream = File.Create(targetFilePath))
            {
                Encode(sourceStream, targetStream, targetLineLength, appendFinalLineSeparator);
            }
        }
    }
}
