// Stand-in for Redemption's RDO messages: one .eml file of the mailbox kept on disk, read and
// written with MimeKit. What MIME does not carry (the message class when it can't be told from
// the content, the appointment's global id, user properties) is kept in X-Mapi-* header fields
// of the same file, so it survives a new session; SaveAs leaves the user properties out.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;

namespace Redemption
{
    public enum rdoBodyFormat
    {
        olFormatPlain = 1,
        olFormatHTML = 2,
        olFormatRichText = 3
    }

    public enum rdoSaveAsType
    {
        olRFC822,
        olRFC822_Redemption
    }

    public enum redDeleteFlags
    {
        dfSoftDelete,
        dfMoveToDeletedItems,
        dfHardDelete
    }

    public enum rdoRecurrenceState
    {
        olApptNotRecurring,
        olApptMaster,
        rdoRecursNone = olApptNotRecurring
    }

    public class RDOMail
    {
        internal const string MessageClassField = "X-Mapi-MessageClass";
        internal const string UserPropertyField = "X-Mapi-UserProperty";
        private const string GlobalAppointmentIDField = "X-Mapi-GlobalAppointmentID";

        internal RDOSession Session;
        private string path;
        internal MimeMessage Message;

        internal static RDOMail Open(RDOSession session, string path)
        {
            return Make(session, path, MimeMessage.Load(path));
        }

        internal static RDOMail Create(RDOSession session, string path, string messageClass)
        {
            var message = new MimeMessage { Body = new TextPart("plain") { Text = "" } };
            message.Headers.Remove(HeaderId.Date);
            message.Headers.Add(MessageClassField, messageClass);
            return Make(session, path, message);
        }

        private static RDOMail Make(RDOSession session, string path, MimeMessage message)
        {
            var messageClass = ClassOf(message);
            RDOMail mail = messageClass.StartsWith("IPM.Appointment", StringComparison.OrdinalIgnoreCase) ? new RDOAppointmentItem()
                : messageClass.StartsWith("IPM.Schedule.Meeting", StringComparison.OrdinalIgnoreCase) ? new RDOMeetingItem()
                : messageClass.StartsWith("IPM.Document", StringComparison.OrdinalIgnoreCase) ? new RDODocumentItem()
                : new RDOMail();
            mail.Session = session;
            mail.path = path;
            mail.Message = message;
            return mail;
        }

        internal RDOMail()
        {
        }

        private bool InMailbox
        {
            get { return path.StartsWith(Session.Root + Path.DirectorySeparatorChar); }
        }

        public string EntryID
        {
            get { return InMailbox ? Session.IDFromPath(path) : null; }
        }

        /// <summary>The folder holding the message; null for a message kept in its own file.</summary>
        public object Parent
        {
            get { return InMailbox ? new RDOFolder2(Session, Path.GetDirectoryName(path)) : null; }
        }

        public RDOStore Store
        {
            get { return InMailbox ? ((RDOFolder)Parent).Store : null; }
        }

        public string MessageClass
        {
            get { return ClassOf(Message); }
        }

        private static string ClassOf(MimeMessage message)
        {
            var messageClass = message.Headers[MessageClassField];
            if (!string.IsNullOrEmpty(messageClass))
                return messageClass;
            var method = Regex.Match(CalendarOf(message) ?? "", @"^METHOD:(\w+)", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (method.Success)
                return method.Groups[1].Value.ToUpperInvariant() == "REQUEST" ? "IPM.Schedule.Meeting.Request"
                    : method.Groups[1].Value.ToUpperInvariant() == "CANCEL" ? "IPM.Schedule.Meeting.Canceled" : "IPM.Appointment";
            if (CalendarOf(message) != null)
                return "IPM.Appointment";
            if (message.Body != null && message.Body.ContentType.IsMimeType("multipart", "report"))
                return message.Body.ContentType.Parameters["report-type"] == "delivery-status" ? "REPORT.IPM.Note.NDR" : "REPORT.IPM.Note.IPNRN";
            return "IPM.Note";
        }

        private static string CalendarOf(MimeMessage message)
        {
            return message.BodyParts.OfType<TextPart>().Where(p => p.ContentType.IsMimeType("text", "calendar")).Select(p => p.Text).FirstOrDefault();
        }

        internal string Calendar
        {
            get { return CalendarOf(Message); }
        }

        /// <summary>DTSTART of the calendar part, in local time.</summary>
        internal DateTime CalendarStart
        {
            get
            {
                var start = Regex.Match(Calendar ?? "", @"^DTSTART[^:\r\n]*:(\d{8})(T\d{6})?(Z?)", RegexOptions.Multiline);
                if (!start.Success)
                    return default(DateTime);
                var value = DateTime.ParseExact(start.Groups[1].Value + (start.Groups[2].Success ? start.Groups[2].Value : "T000000"),
                    "yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
                return start.Groups[3].Value == "Z" ? DateTime.SpecifyKind(value, DateTimeKind.Utc).ToLocalTime() : value;
            }
        }

        internal string GlobalID
        {
            get
            {
                var uid = Regex.Match(Calendar ?? "", @"^UID:(.+?)\r?$", RegexOptions.Multiline);
                return Message.Headers[GlobalAppointmentIDField] ?? (uid.Success ? uid.Groups[1].Value : null);
            }
            set { Message.Headers[GlobalAppointmentIDField] = value; }
        }

        public string Subject
        {
            get { return Message.Subject; }
            set { Message.Subject = value; }
        }

        public string Body
        {
            get { return Message.TextBody; }
        }

        public string HTMLBody
        {
            get { return Message.HtmlBody; }
        }

        public string RTFBody
        {
            get { return Message.BodyParts.OfType<TextPart>().Where(p => p.ContentType.MediaSubtype.Equals("rtf", StringComparison.OrdinalIgnoreCase)).Select(p => p.Text).FirstOrDefault(); }
        }

        public int BodyFormat
        {
            get { return (int)(Message.HtmlBody != null ? rdoBodyFormat.olFormatHTML : RTFBody != null ? rdoBodyFormat.olFormatRichText : rdoBodyFormat.olFormatPlain); }
        }

        /// <summary>A message with a Date field has been sent; one made by Items.Add has not.</summary>
        public bool Sent
        {
            get { return Message.Headers.Contains(HeaderId.Date); }
        }

        public DateTime SentOn
        {
            get { return Sent ? Message.Date.LocalDateTime : default(DateTime); }
            set { Message.Date = value; }
        }

        /// <summary>The date of the newest Received field, else the Date field.</summary>
        public DateTime ReceivedTime
        {
            get
            {
                var received = Message.Headers[HeaderId.Received];
                DateTimeOffset date;
                if (received != null && DateUtils.TryParse(received.Substring(received.LastIndexOf(';') + 1), out date))
                    return date.LocalDateTime;
                return SentOn;
            }
        }

        public int Size
        {
            // This is the length of the .eml file on disk, and it is 0 before the first Save,
            // whereas Redemption reports the message size that MAPI keeps for the item.
            get { return File.Exists(path) ? (int)new FileInfo(path).Length : 0; }
        }

        /// <summary>Who sent it: the Sender field, else the first From mailbox.</summary>
        public RDOAddressEntry Sender
        {
            get { return RDOAddressEntry.From(Message.Sender ?? Message.From.Mailboxes.FirstOrDefault()); }
        }

        public string SenderEmailAddress
        {
            get { return Sender?.Address; }
            set { SetFrom(SenderName, value); }
        }

        public string SenderName
        {
            get { return Sender?.Name; }
            set { SetFrom(value, SenderEmailAddress); }
        }

        /// <summary>
        /// In this stub this is a plain stored value: it stays null until it is set, it is not
        /// taken from the message, and Save does not write it. Redemption reads the sender's
        /// address type from the message.
        /// </summary>
        public string SenderEmailType { get; set; }

        /// <summary>On whose behalf it was sent: the first From mailbox.</summary>
        public RDOAddressEntry SentOnBehalfOf
        {
            get { return RDOAddressEntry.From(Message.From.Mailboxes.FirstOrDefault()); }
        }

        public string SentOnBehalfOfEmailAddress
        {
            get { return SentOnBehalfOf?.Address; }
        }

        private void SetFrom(string name, string address)
        {
            Message.Sender = null;
            Message.From.Clear();
            Message.From.Add(new MailboxAddress(name, address ?? ""));
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipients(Message.To.Mailboxes.Concat(Message.Cc.Mailboxes).Concat(Message.Bcc.Mailboxes).ToArray()); }
        }

        public RDOAttachments Attachments
        {
            get { return new RDOAttachments(this); }
        }

        public RDOUserProperties UserProperties
        {
            get { return new RDOUserProperties(this); }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Message.WriteTo(path);
        }

        /// <summary>Writes the message as MIME, without its user properties.</summary>
        public void SaveAs(string fileName, rdoSaveAsType type)
        {
            var copy = Copy();
            while (copy.Headers.Contains(UserPropertyField))
                copy.Headers.Remove(UserPropertyField);
            copy.WriteTo(fileName);
        }

        /// <summary>Hard and soft deletes remove the file; a move to Deleted Items moves it there (or removes it when already there).</summary>
        public void Delete(redDeleteFlags deleteFlags = redDeleteFlags.dfSoftDelete)
        {
            if (deleteFlags == redDeleteFlags.dfMoveToDeletedItems && InMailbox)
            {
                var deletedItems = ((RDOFolder)Store.GetDefaultFolder(rdoDefaultFolders.olFolderDeletedItems)).FullPath;
                if (Path.GetDirectoryName(path) != deletedItems)
                {
                    var target = Path.Combine(deletedItems, Path.GetFileName(path));
                    File.Move(path, File.Exists(target) ? Path.Combine(deletedItems, Guid.NewGuid().ToString("N") + ".eml") : target);
                    return;
                }
            }
            // A soft delete removes the file here just as a hard delete does, whereas in
            // Redemption a soft-deleted message stays recoverable in the store.
            File.Delete(path);
        }

        /// <summary>Copies this message into a folder (a new message there) or over another message.</summary>
        public object CopyTo(object destination)
        {
            var target = destination as RDOMail ?? ((RDOFolder)destination).Items.Add(MessageClass);
            target.Message = Copy();
            if (destination is RDOFolder)
                target.Save();
            return target;
        }

        private MimeMessage Copy()
        {
            using (var stream = new MemoryStream())
            {
                Message.WriteTo(stream);
                stream.Position = 0;
                return MimeMessage.Load(stream);
            }
        }
    }

    public class RDOAppointmentItem : RDOMail
    {
        internal RDOAppointmentItem()
        {
        }

        public string GlobalAppointmentID
        {
            get { return GlobalID; }
            set { GlobalID = value; }
        }

        public rdoRecurrenceState RecurrenceState
        {
            get { return Regex.IsMatch(Calendar ?? "", "^RRULE[:;]", RegexOptions.Multiline) ? rdoRecurrenceState.olApptMaster : rdoRecurrenceState.olApptNotRecurring; }
        }

        public DateTime Start
        {
            get { return CalendarStart; }
        }
    }

    public class RDOMeetingItem : RDOMail
    {
        internal RDOMeetingItem()
        {
        }

        public DateTime Start
        {
            get { return CalendarStart; }
        }
    }

    public class RDODocumentItem : RDOMail
    {
        internal RDODocumentItem()
        {
        }

        /// <summary>Attaches the file as the document; its name becomes the subject.</summary>
        public void SetDocument(string fileName)
        {
            var document = new MimePart(MimeTypes.GetMimeType(fileName))
            {
                Content = new MimeContent(new MemoryStream(File.ReadAllBytes(fileName))),
                ContentDisposition = new ContentDisposition(ContentDisposition.Attachment) { ModificationDate = File.GetLastWriteTime(fileName) },
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = Path.GetFileName(fileName)
            };
            Subject = Path.GetFileName(fileName);
            Message.Body = new Multipart("mixed") { Message.Body, document };
        }
    }

    public class RDOAddressEntry
    {
        internal static RDOAddressEntry From(MailboxAddress mailbox)
        {
            return mailbox == null ? null : new RDOAddressEntry { Name = mailbox.Name, Address = mailbox.Address };
        }

        public string Name { get; private set; }

        public string Address { get; private set; }

        /// <summary>MAPI properties by tag (number or DASL name): the SMTP address.</summary>
        public object this[object propTag]
        {
            get { return RDOFilter.PropertyId(propTag) == 0x39FE ? Address : null; }
        }
    }

    public class RDORecipient
    {
        internal RDORecipient(MailboxAddress mailbox)
        {
            AddressEntry = RDOAddressEntry.From(mailbox);
        }

        public RDOAddressEntry AddressEntry { get; private set; }

        public string Address
        {
            get { return AddressEntry.Address; }
        }
    }

    public class RDORecipients
    {
        private readonly MailboxAddress[] mailboxes;

        internal RDORecipients(MailboxAddress[] mailboxes)
        {
            this.mailboxes = mailboxes;
        }

        public int Count
        {
            get { return mailboxes.Length; }
        }

        public RDORecipient this[int index]
        {
            get { return new RDORecipient(mailboxes[index - 1]); }
        }
    }

    public class RDOAttachment
    {
        private readonly MimeEntity entity;
        private readonly RDOMail mail;

        internal RDOAttachment(MimeEntity entity, RDOMail mail)
        {
            this.entity = entity;
            this.mail = mail;
        }

        public int FileSize
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    if (entity is MimePart part)
                        part.Content.DecodeTo(stream);
                    else
                        ((MessagePart)entity).Message.WriteTo(stream);
                    return (int)stream.Length;
                }
            }
        }

        public DateTime LastModificationTime
        {
            get { return entity.ContentDisposition?.ModificationDate?.LocalDateTime ?? mail.SentOn; }
        }
    }

    public class RDOAttachments
    {
        private readonly RDOMail mail;

        internal RDOAttachments(RDOMail mail)
        {
            this.mail = mail;
        }

        public int Count
        {
            get { return mail.Message.Attachments.Count(); }
        }

        public RDOAttachment this[int index]
        {
            get { return new RDOAttachment(mail.Message.Attachments.ElementAt(index - 1), mail); }
        }
    }
}
