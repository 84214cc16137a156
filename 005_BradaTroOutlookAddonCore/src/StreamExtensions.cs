using System;
using System.IO;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides extension methods to read the contents of streams.
    /// </summary>
    public static class StreamExtensions
    {

        /// <summary>
        /// Reads all bytes of the specified stream from its beginning, keeping its current position.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>All bytes of the stream.</returns>
        public static byte[] ReadAllBytes(this Stream stream)
        {
            // MemoryStream.ToArray returns the whole contents regardless of position, so the
            // position is not touched.
            if (stream is MemoryStream)
            {
                return ((MemoryStream)stream).ToArray();
            }
            // The stream must be seekable; the original position is restored even if reading
            // throws.
            long originalPosition = stream.Position;
            try
            {
                stream.Position = 0;
                return ReadToEnd(stream);
            }
            finally
            {
                stream.Position = originalPosition;
            }
        }

        /// <summary>
        /// Reads the remaining bytes of the specified stream from its current position.
        /// </summary>
        /// <param name="stream">The stream to read.</param>
        /// <returns>The remaining bytes of the stream.</returns>
        public static byte[] ReadToEnd(this Stream stream)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Copies from the current position onwards; a stream already at its end yields an
                // empty array.
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
