/*
 * Tests two stream helpers on files in a fresh temp folder, which Dispose deletes with its
 * contents. One builds message content as the given headers followed by the message file,
 * gzip-compressed and then Base64-encoded. The other stays in memory until its size passes a
 * threshold, then moves to its file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BradaTro.Outlook.Addon.Core;
using Xunit;

namespace AddinCore.Tests
{
    public class StreamTests : IDisposable
    {
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "addincore-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MessageContentIsHeadersThenMessageCompressedThenEncoded()
        {
            var mimePath = Path.Combine(folder, "message.eml");
            var message = string.Concat(Enumerable.Repeat("Subject: hello\r\n\r\nSome body text.\r\n", 500));
            File.WriteAllText(mimePath, message);
            var headers = Encoding.ASCII.GetBytes("X-LANDETRO-Owner: alice@example.org\r\n");

            string encoded;
            // Reading the result as ASCII works because Base64 output is ASCII text.
            using (var content = StreamHelper.CreateMessageContentStream(mimePath, headers, true, true, folder))
            using (var reader = new StreamReader(content, Encoding.ASCII))
                encoded = reader.ReadToEnd();

            // Undoing the steps in reverse order, Base64 and then gzip, must give the headers
            // followed by the unchanged message.
            using (var gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(encoded)), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip, Encoding.ASCII))
                Assert.Equal("X-LANDETRO-Owner: alice@example.org\r\n" + message, reader.ReadToEnd());
        }

        [Fact]
        public void AdaptiveStreamMovesToItsFileOnlyAboveTheThreshold()
        {
            var path = Path.Combine(folder, "spill.tmp");
            using (var stream = new AdaptiveMemoryFileStream(16, path))
            {
                stream.Write(Encoding.ASCII.GetBytes("0123456789"), 0, 10);
                Assert.False(File.Exists(path));

                // The first 10 bytes stay under the 16-byte threshold, so no file exists yet;
                // these 10 make 20 and the stream creates its file.
                stream.Write(Encoding.ASCII.GetBytes("abcdefghij"), 0, 10);
                Assert.True(File.Exists(path));

                // Reading from the start after the switch must return both writes in order, so the
                // bytes held in memory must have moved to the file too.
                stream.Position = 0;
                var read = new byte[20];
                Assert.Equal(20, stream.Read(read, 0, 20));
                Assert.Equal("0123456789abcdefghij", Encoding.ASCII.GetString(read));
            }
        }
    }
}
