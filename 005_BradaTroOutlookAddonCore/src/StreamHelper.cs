/*
 * Builds the upload stream for one message. The xHeaders bytes are placed before the MIME file,
 * the pair is copied through optional ENStream encoding and GZip compression, and the result is
 * returned rewound to position 0.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Office.Interop.Outlook;
using BradaTro.Utilities;
using BradaTro.Hash;
using BradaTro.Outlook.Addon.Core.Properties; 

namespace BradaTro.Outlook.Addon.Core
{
    public class StreamHelper
    {
        public static Stream CreateMessageContentStream(string mimeTempFilePath, byte[] xHeaders, bool shouldEncode, bool shouldCompress, String tempSubFolderPath, bool pathIncludesFileName = false)
        {
            // These three usings dispose the header buffer, the file and the concatenation when
            // the method returns. The returned stream is outside them and is owned by the caller.
            using (var headersStream = new MemoryStream(xHeaders))
            using (var blobStream = new FileStream(mimeTempFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var workingStream = new ConcatStream(headersStream, blobStream))
            {
                String finalStreamPath = tempSubFolderPath;

                //allow caller to provide full final stream path including file name
                if (!pathIncludesFileName)
                {
                    var tempFileName = PathHelper.GetRandomFileName(".tmp");
                    finalStreamPath = Path.Combine(tempSubFolderPath, tempFileName);
                }

                var innerFinalStream = new AdaptiveMemoryFileStream(Settings.Default.AdaptiveMemoryFileStreamThreshold, finalStreamPath);

                // Disposing GZipStream disposes the stream it writes to. The protector absorbs
                // that, so innerFinalStream stays open. Compression is outermost, so data is
                // compressed first and then encoded.
                using (var outerFinalStream = new StreamProtector(innerFinalStream))
                using (var encodeStream = shouldEncode ? (Stream)new ENStream(outerFinalStream) : outerFinalStream)
                using (var compressStream = shouldCompress ? (Stream)new GZipStream(encodeStream, CompressionMode.Compress) : encodeStream)
                    workingStream.CopyTo(compressStream);

                // Flushing happens after the chain is disposed, because GZipStream writes its
                // final block on dispose.
                innerFinalStream.Flush();
                innerFinalStream.Position = 0;

                return innerFinalStream;
            }
        }
    }
}
