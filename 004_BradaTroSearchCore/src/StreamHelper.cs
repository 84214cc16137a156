using System;
using System.IO;
using System.Text;
using Store.Dal.Elements.Email;

namespace BradaTro.Search.Core
{
    public class StreamHelper
    {
        private const int ChunkSize = 64 * 1024;

        public static StreamHelper Instance { get; } = new StreamHelper();

        /// <summary>
        /// A MemoryStream gives its whole content; any other stream is read from its current
        /// position to the end.
        /// </summary>
        public byte[] StreamToByteArray(Stream stream)
        {
            MemoryStream memoryStream = stream as MemoryStream;
            if (memoryStream != null)
            {
                return memoryStream.ToArray();
            }

            using (MemoryStream copy = new MemoryStream())
            {
                WriteInChunks(stream, copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// Attachments up to MaxMessageMemoryMb are held in memory, larger ones in an unbuffered
        /// temporary file that is deleted when the stream is closed.
        /// </summary>
        public Stream AllocateStreamForAttachment(Attachment attachment)
        {
            if (attachment.Size <= IndexingSettings.Instance.MaxMessageMemoryMb)
            {
                return new MemoryStream();
            }

            string path = Path.Combine(IndexingSettings.Instance.TempPath, Guid.NewGuid().ToString("N") + Path.GetExtension(attachment.FileName));
            return new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete, 1, FileOptions.DeleteOnClose);
        }

        public void WriteInChunks(Stream source, Stream destination)
        {
            byte[] buffer = new byte[ChunkSize];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Decodes the source's bytes in charset, or in UTF-8 when the runtime does not know the
        /// charset, and writes the text. With inCData set, "]]&gt;" is split so that the text
        /// cannot end the CDATA section it is written into.
        /// </summary>
        public void WriteInChunks(Stream source, StreamWriter writer, string charset, bool inCData)
        {
            Encoding encoding;
            try
            {
                encoding = Encoding.GetEncoding(charset);
            }
            catch (ArgumentException)
            {
                encoding = Encoding.UTF8;
            }
            Decoder decoder = encoding.GetDecoder();
            byte[] buffer = new byte[ChunkSize];
            char[] chars = new char[encoding.GetMaxCharCount(ChunkSize)];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                string text = new string(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                writer.Write(inCData ? text.Replace("]]>", "]]]]><![CDATA[>") : text);
            }
        }
    }
}
