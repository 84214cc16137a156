// Stand-in for the message store (a server this code does not hold): a console ServiceHost on
// 127.0.0.1 serving the contracts the search core calls (ISync, IUpdates, IEmailMessageRetrieval,
// IEmailRetrieval) from a folder with one subfolder per database, named by its guid, holding one
// <message id>.eml file per message. Ids are handed out as messages enter the store, so a message's
// change stamp is its id, whatever its file's dates; MIME parsing is handed on to MimeKit.
// Credentials are not checked.
// Start: StoreServer <store folder> <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using BradaTro.Search.Base;
using MimeKit;
using Store.Cache;
using Store.Core;
using Store.Dal.Elements.Email;

namespace StoreServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class StoreServer : ISync, IUpdates, IEmailMessageRetrieval, IEmailRetrieval
    {
        private readonly string root;

        public StoreServer(string root)
        {
            this.root = root;
        }

        public long GetDatabaseTimestamp(Guid dbGuid)
        {
            if (!Directory.Exists(DatabaseFolder(dbGuid)))
            {
                return -1;
            }
            return Files(dbGuid).Select(Stamp).DefaultIfEmpty(0).Max();
        }

        public ResultSet GetBulkDetailedMessages(Guid dbGuid, int[] messageIds, ref Cookie cookie, DateTime? receivedFrom, DateTime? receivedTo, int batchSize)
        {
            long end = cookie.LocalTimestamp == long.MinValue ? GetDatabaseTimestamp(dbGuid) : cookie.LocalTimestamp;
            long after = cookie.Number;
            // Arrays of the declared element type: the serializer takes no covariant arrays.
            GenericMessage[] messages = Files(dbGuid, messageIds)
                .Where(file => Id(file) > after && Stamp(file) <= end)
                .OrderBy(Id)
                .Select(Message)
                .Where(message => (receivedFrom == null || message.ReceivedDate >= receivedFrom) && (receivedTo == null || message.ReceivedDate <= receivedTo))
                .Take(batchSize)
                .ToArray<GenericMessage>();
            if (messages.Length > 0)
            {
                cookie = new Cookie(messages.Last().MessageId, end);
            }
            return new ResultSet { NewMessages = messages };
        }

        public ResultSet GetBulkDetailedMessages(Guid dbGuid, int[] messageIds, long timestamp, int batchSize)
        {
            return new ResultSet { NewMessages = Files(dbGuid, messageIds).Where(file => Stamp(file) > timestamp).OrderBy(Stamp).Take(batchSize).Select(Message).ToArray<GenericMessage>() };
        }

        public DetailedMessage[] GetBulkDetailedMessages(Guid dbGuid, int[] messageIds)
        {
            return Files(dbGuid, messageIds).Select(Message).ToArray();
        }

        public byte[] GetBodyStream(Guid dbGuid, int messageId, int offset, ref int bufferSize, ref Body body)
        {
            MimeMessage message = MimeMessage.Load(MessageFile(dbGuid, messageId));
            string html = message.HtmlBody;
            string text = message.TextBody;
            body = new Body(html != null ? BodyType.Html : text != null ? BodyType.Text : BodyType.BodyUnavailable, "utf-8");
            return Piece(Encoding.UTF8.GetBytes(html ?? text ?? string.Empty), offset, ref bufferSize);
        }

        public byte[] GetAttachmentStream(Guid dbGuid, int messageId, int attachmentId, int start, ref int remainingBytes, ref string tempFilename)
        {
            MimePart attachment = Attachments(MimeMessage.Load(MessageFile(dbGuid, messageId)))[attachmentId - 1];
            tempFilename = attachment.FileName;
            return Piece(Content(attachment), start, ref remainingBytes);
        }

        /// <summary>
        /// At most size bytes from offset; size becomes the whole length.
        /// </summary>
        private static byte[] Piece(byte[] bytes, int offset, ref int size)
        {
            byte[] piece = new byte[Math.Max(0, Math.Min(size, bytes.Length - offset))];
            Array.Copy(bytes, offset, piece, 0, piece.Length);
            size = bytes.Length;
            return piece;
        }

        private DetailedMessage Message(FileInfo file)
        {
            MimeMessage message = MimeMessage.Load(file.FullName);
            List<Address> addresses = new List<Address>();
            AddAddresses(addresses, AddressType.Sender, message.From);
            AddAddresses(addresses, AddressType.Sent_On_Behalf, message.Sender == null ? new InternetAddressList() : new InternetAddressList { message.Sender });
            AddAddresses(addresses, AddressType.Reply_To, message.ReplyTo);
            AddAddresses(addresses, AddressType.To, message.To);
            AddAddresses(addresses, AddressType.CC, message.Cc);
            AddAddresses(addresses, AddressType.BCC, message.Bcc);
            return new DetailedMessage
            {
                MessageId = Id(file),
                TimeStamp = Stamp(file),
                Subject = message.Subject,
                SentDate = message.Date.UtcDateTime,
                ReceivedDate = file.LastWriteTimeUtc,
                Size = (int)file.Length,
                InetMessageId = message.MessageId,
                ThreadIndex = message.Headers["Thread-Index"],
                Priority = (int)message.Priority,
                AttachmentCollection = Attachments(message).Select((part, i) => new Attachment { AttachmentId = i + 1, FileName = part.FileName, Size = Content(part).Length }).ToArray(),
                AddressCollection = addresses.ToArray()
            };
        }

        private static void AddAddresses(List<Address> addresses, AddressType type, InternetAddressList list)
        {
            addresses.AddRange(list.Mailboxes.Select(mailbox => new Address { Type = type, Email = mailbox.Address, DisplayName = mailbox.Name }));
        }

        private static List<MimePart> Attachments(MimeMessage message)
        {
            return message.Attachments.OfType<MimePart>().ToList();
        }

        private static byte[] Content(MimePart part)
        {
            using (MemoryStream content = new MemoryStream())
            {
                part.Content.DecodeTo(content);
                return content.ToArray();
            }
        }

        private string DatabaseFolder(Guid dbGuid)
        {
            return Path.Combine(root, dbGuid.ToString());
        }

        private string MessageFile(Guid dbGuid, int messageId)
        {
            return Path.Combine(DatabaseFolder(dbGuid), messageId + ".eml");
        }

        private IEnumerable<FileInfo> Files(Guid dbGuid, int[] messageIds = null)
        {
            DirectoryInfo folder = new DirectoryInfo(DatabaseFolder(dbGuid));
            int id;
            return (folder.Exists ? folder.GetFiles("*.eml") : new FileInfo[0])
                .Where(file => int.TryParse(Path.GetFileNameWithoutExtension(file.Name), out id) && (messageIds == null || messageIds.Contains(id)));
        }

        private static int Id(FileInfo file)
        {
            return int.Parse(Path.GetFileNameWithoutExtension(file.Name));
        }

        private static long Stamp(FileInfo file)
        {
            return Id(file);
        }

        public static ServiceHost Open(string root, int port)
        {
            Uri baseAddress = new Uri("http://127.0.0.1:" + port + "/Store/");
            ServiceHost host = new ServiceHost(new StoreServer(Path.GetFullPath(root)), baseAddress);
            BasicHttpBinding binding = new BasicHttpBinding { MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            // Under Mono only the first of several HTTP listeners of a host answers, so the endpoints
            // share one and a message goes to the endpoint its address names.
            foreach (Type contract in new[] { typeof(ISync), typeof(IUpdates), typeof(IEmailMessageRetrieval), typeof(IEmailRetrieval) })
            {
                host.AddServiceEndpoint(contract, binding, contract.Name, baseAddress);
            }
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            using (ServiceHost host = Open(args[0], int.Parse(args[1])))
            {
                Console.WriteLine("Store at {0}<contract name>, Ctrl+C stops", host.BaseAddresses[0]);
                ManualResetEvent stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
