using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BradaTro.GARMETIX.Agent.Core;
using BradaTro.Hash;
using BradaTro.Web.Services.Base;
using MimeKit;

namespace BradaTro.GARMETIX.Agent.FileUploading
{
    /// <summary>
    /// Archives one local file the way the add-in archives files: the server is asked by hash
    /// whether it holds the file in that folder, and only then is the file sent, as a message with
    /// the file attached (in chunks when it is larger than the server's threshold).
    /// </summary>
    public class FileUpload : IDisposable
    {
        private const string MessageId = "0";
        private readonly IClientWrapper client;

        public FileUpload(IClientWrapper client)
        {
            this.client = client;
        }

        /// <summary>
        /// Returns true when the server holds the file afterwards. hash receives the file's hash
        /// whenever it could be computed; hashResult tells why it could not.
        /// </summary>
        public bool Upload(string path, string email, string serverPath, DateTime lastModified, ref string hash, out ComputeFileHashResult hashResult)
        {
            string fileName = Path.GetFileName(path);
            byte[] content;
            hashResult = ReadFile(path, out content);
            if (hashResult != ComputeFileHashResult.Succeded)
            {
                return false;
            }
            hash = ComputeHash(fileName, content);

            FileArchiveAssistantInitData initData = client.Initialize();
            Mailbox mailbox = string.Equals(initData.CurrentUserMailbox.MailboxEmail, email, StringComparison.OrdinalIgnoreCase)
                ? initData.CurrentUserMailbox
                : client.SearchUserMailboxFromEmail(email);
            var hashData = new HashData
            {
                MsgId = MessageId,
                MsgHash = hash,
                EmailOwner = new Owner { Guid = mailbox.MailboxID, UserName = mailbox.UserName, IsPrimary = true },
                UserHash = mailbox.UserHash,
                EmailDate = lastModified,
                FolderData = serverPath
            };
            NotUploadedEmail[] missing = client.HashArchive(new[] { hashData });
            if (missing == null || missing.Length == 0)
            {
                return true;
            }

            byte[] message = Encode(CreateMessage(fileName, content, email, serverPath, lastModified), initData);
            EmailData emailData;
            long threshold = initData.BytesThresholdForChunking;
            if (threshold <= 0 || message.Length <= threshold)
            {
                emailData = new EmailDataByContent { ID = MessageId, Data = message };
            }
            else
            {
                string chunkSequenceID = null;
                int parts = 0;
                for (long offset = 0; offset < message.Length; offset += threshold, parts++)
                {
                    byte[] chunk = message.Skip((int)offset).Take((int)Math.Min(threshold, message.Length - offset)).ToArray();
                    ReturnResult result = client.UploadEmailChunk(chunk, parts, ref chunkSequenceID);
                    if (result == null || result.ReturnCode != ReturnCode.OK)
                    {
                        return false;
                    }
                }
                emailData = new EmailDataByRefernce { ID = MessageId, Guid = chunkSequenceID, TotalParts = parts };
            }
            NotUploadedEmail[] failed = client.UploadEmails(new[] { emailData });
            return failed == null || failed.All(f => f.ReturnCode == ReturnCode.OK);
        }

        /// <summary>
        /// The hash the archive knows a file by: its content with its name.
        /// </summary>
        internal static string ComputeHash(string fileName, byte[] content)
        {
            using (var stream = new MemoryStream(content))
            {
                return new MAHash().ComputeSISHashFileS(stream, fileName);
            }
        }

        private static ComputeFileHashResult ReadFile(string path, out byte[] content)
        {
            content = null;
            try
            {
                content = File.ReadAllBytes(path);
                return ComputeFileHashResult.Succeded;
            }
            catch (UnauthorizedAccessException)
            {
                return ComputeFileHashResult.UnauthorizedAccess;
            }
            catch (FileNotFoundException)
            {
                return ComputeFileHashResult.Failed;
            }
            catch (DirectoryNotFoundException)
            {
                return ComputeFileHashResult.Failed;
            }
            catch (IOException)
            {
                // What is left of IOException when the file exists is a sharing violation.
                return ComputeFileHashResult.FileLocked;
            }
            catch (Exception)
            {
                return ComputeFileHashResult.Failed;
            }
        }

        /// <summary>
        /// The file as an RFC 822 message from the mailbox to itself, with the headers the archive
        /// files it by.
        /// </summary>
        private static byte[] CreateMessage(string fileName, byte[] content, string email, string serverPath, DateTime lastModified)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(email, email));
            message.To.Add(new MailboxAddress(email, email));
            message.Subject = fileName;
            message.Date = lastModified;
            message.Headers.Add("X-LANDETRO-Owner", email);
            message.Headers.Add("X-LANDETRO-Folder", serverPath);
            message.Headers.Add("X-LANDETRO-FileArchiving", "True");
            var body = new BodyBuilder();
            // Base64 keeps the file byte for byte, whatever its type.
            ((MimePart)body.Attachments.Add(fileName, content)).ContentTransferEncoding = ContentEncoding.Base64;
            message.Body = body.ToMessageBody();
            using (var stream = new MemoryStream())
            {
                message.WriteTo(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// The message as the server's handshake asks for it, like the add-in's uploads: gzip above
        /// CompressIfGreaterThanBytes, inside Base64 when EncodeMessages is set.
        /// </summary>
        private static byte[] Encode(byte[] message, InitialisationData initData)
        {
            if (message.Length > initData.CompressIfGreaterThanBytes)
            {
                using (var compressed = new MemoryStream())
                {
                    using (var zip = new GZipStream(compressed, CompressionMode.Compress))
                    {
                        zip.Write(message, 0, message.Length);
                    }
                    message = compressed.ToArray();
                }
            }
            return initData.EncodeMessages ? Encoding.ASCII.GetBytes(Convert.ToBase64String(message)) : message;
        }

        public void Dispose()
        {
        }
    }
}
