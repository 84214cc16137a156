namespace BradaTro.Search.Core
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Security;
    using System.Text;
    using System.Xml;
    using dtSearch.Engine;
    using Logger = BradaTro.Common.Utilities.Logging.DebugLogger;
    using BradaTro.WCF.Base;
    using BradaTro.Search.Base;
    using BradaTro.Search.Base.Fields;
    using Store.Dal.Elements.Email;
    using Store.Core;
    using System.Threading;
    using System.Linq;

    /// <summary>
    /// <code>NewMessageCollection</code> acts as the main object to work against DTSearch.
    /// </summary>
    public class NewMessageCollection : DataSource
    {
        /// <summary>
        /// Position in Messages of the next message to hand to dtSearch. GetNextDoc raises it after
        /// every attempt, so Id - 1 is always the message handed over last.
        /// </summary>
        private int id;
        private IList<DetailedMessage> messages;
        private Guid dbGuid;
        private Logger logger;
        private Logger loggerFailed;
        private int version;
        /// <summary>
        /// Stream of the document handed over last. It is kept until the next GetNextDoc call, so
        /// that the temp file can be deleted once dtSearch has moved on.
        /// </summary>
        private Stream lastIndexingStream = null;
        /// <summary>
        /// Manual reset, so a stop stays in force across every later GetNextDoc and attachment
        /// check until ResumeIndexing clears it.
        /// </summary>
        private ManualResetEvent stopEvent;

        /// <summary>
        /// Gets the base path of the index.  
        /// </summary>
        private string IndexPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not indexing is taking place on failed messages. 
        /// </summary>
        public bool ProcessFailedMessages { get; set; }

        /// <summary>
        /// Gets or set the messages which indexing has already successfully processed.
        /// </summary>
        public Dictionary<int, DetailedMessage> ProcessedMessages { get; set; }

        protected int Id
        {
            get { return id; }
            set { id = value; }
        }

        public IList<DetailedMessage> Messages
        {
            get { return messages; }
        }

        internal int Count
        {
            get { return this.messages.Count; }
        }

        internal static StringCollection StoredFields
        {
            get { return storedFields; }
        }

        internal int Version
        {
            set { this.version = value; }
        }

        public ManualResetEvent StopEvent { get { return this.stopEvent; } }

        /// <summary>
        /// The event starts unsignalled, so a new collection indexes until StopIndexing is called.
        /// </summary>
        internal NewMessageCollection(Guid dbGuid, string indexPath)
        {
            this.dbGuid = dbGuid;
            this.messages = new List<DetailedMessage>();
            this.logger = new Logger("NewMessageCollection");
            this.loggerFailed = new Logger("FailedMessages");
            this.stopEvent = new ManualResetEvent(false);
            this.ProcessFailedMessages = false;
            this.ProcessedMessages = new Dictionary<int, DetailedMessage>();

            // Truncate /index off the path, to log is one directory up
            if (indexPath.EndsWith("index", StringComparison.InvariantCultureIgnoreCase))
            {
                IndexPath = Directory.GetParent(indexPath).FullName;
            }
        }

        internal void Add(DetailedMessage message)
        {
            messages.Add(message);
        }

        internal void Clear()
        {
            messages.Clear();
        }

        #region DataSource Overrides
        /// <summary>
        /// Resets the document properties and starts the batch again from the first message.
        /// ProcessedMessages is emptied, so it only ever holds results from the current pass.
        /// </summary>
        public override bool Rewind()
        {
            ClearDocProperties();

            this.ProcessedMessages.Clear();
            Id = 0;

            return true;
        }

        /// <summary>
        /// Empties the document properties, so nothing of an earlier document is handed over again.
        /// </summary>
        private void ClearDocProperties()
        {
            DocName = String.Empty;
            DocDisplayName = String.Empty;
            DocModifiedDate = DateTime.Now;
            DocCreatedDate = DateTime.Now;
            DocText = String.Empty;
            DocIsFile = false;
            HaveDocBytes = false;
            DocBytes = null;
            DocFields = String.Empty;
        }

        /// <summary>
        /// Called once per document. Each call first finishes off the document handed over before,
        /// then prepares the message at Id. It returns false only at the end of the batch or on a
        /// stop signal. A message that fails still returns true with Id advanced, so one bad
        /// message never ends the batch.
        /// </summary>
        public override bool GetNextDoc()
        {
            // cleanup after indexed previous
            try
            {
                // A positive DocId is taken to mean the message at Id - 1 made it into the index.
                // Dictionary.Add throws on a DocId that is already present, and that lands in the
                // catch below.
                if (DocId > 0)
                {
                    var previousMessage = this.messages[Id - 1];
                    logger.Info("Indexed: DocId [{0}], MessageId: [{1}]", DocId, previousMessage.MessageId);

                    this.ProcessedMessages.Add(DocId, previousMessage);
                }

                if (lastIndexingStream != null)
                {
                    var lastIndexingFile = lastIndexingStream as FileStream;
                    string lastIndexingFilename = (lastIndexingFile == null ? null : lastIndexingFile.Name);

                    // The stream must be disposed before File.Delete, or the open handle blocks
                    // the delete.
                    lastIndexingStream.Dispose();

                    // attempt to kill temporary message file (may be blocked by dtSearch)
                    try
                    {
                        // Only file-backed documents leave a temp file. A MemoryStream has no
                        // name, so nothing is deleted.
                        if (lastIndexingFilename != null)
                        {
                            File.Delete(lastIndexingFilename);
                        }
                    }
                    catch (Exception fileEx)
                    {
                        logger.Warning("Failed to delete indexing file {0}: {1}", lastIndexingFilename, fileEx.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed cleanup from previous message. {0}", ex.ToString());
            }

            // return false if either no messages to index OR we ran out of messages to index
            if (Messages.Count == 0 || Id == Messages.Count)
            {
                logger.Info("No more messages to index in this batch", new object[] { });
                return false;
            }

            // check to see whether indexing process has been stopped
            if (this.stopEvent.WaitOne(0))
            {
                logger.Info("Halting indexing since stop signal was received", new object[] { });
                return false;
            }

            // attempt to retrieve message and all attachments
            try
            {
                DetailedMessage messageRecord = Messages[Id];

                // retrieve message
                Stream lastMessageStream = AllocateStreamForMessage(messageRecord, true);

                // result memory/writer that will be added to dtSearch
                using (StreamWriter resultWriter = new StreamWriter(lastMessageStream, Encoding.UTF8))
                {
                    bool isMessageInMemory = lastMessageStream is MemoryStream;
                    string docName = GetDocName(messageRecord.MessageId);
                    DocName = isMessageInMemory ? docName : Path.Combine(IndexingSettings.Instance.TempPath, docName);
                    DocDisplayName = messageRecord.Subject;
                    DocModifiedDate = messageRecord.ReceivedDate;
                    DocCreatedDate = messageRecord.SentDate;
                    // A null DocText makes dtSearch read the XML from DocBytes or from the file
                    // named in DocName.
                    DocText = null;              // must be null in order to dump XML representation
                    // Exactly one source is used per document. A large message is read from the
                    // file, a small one from the bytes.
                    DocIsFile = !isMessageInMemory;
                    HaveDocBytes = isMessageInMemory;

                    // construct all fields - different versions construct some fields differently
                    string commonFields = ConstructCommonFields(messageRecord);
                    string versionSpecificFields = ConstructVersionSpecificFields(messageRecord);
                    string allFields = commonFields;

                    if (!String.IsNullOrEmpty(versionSpecificFields))
                    {
                        allFields += versionSpecificFields;
                    }

                    DocFields = allFields;

                    // attempt to write message and all attachments as XML
                    WriteMessageXml(messageRecord, resultWriter);

                    // make sure we don't pass a null here, as this will cause problems with dtSearch, causing it to skip the docs
                    DocBytes = isMessageInMemory ? StreamHelper.Instance.StreamToByteArray(lastMessageStream) : null;

                    // On a retry pass, a message that now succeeds is removed from the failed
                    // list. This runs only after the XML has been fully written.
                    if (this.ProcessFailedMessages)
                    {
                        FailedMessages.RemoveFailedMessage(this.IndexPath, new FailedMessage(messageRecord.MessageId));
                    }
                }

                lastIndexingStream = lastMessageStream;
            }
            catch (Exception ex)
            {
                // The failure is logged twice, once to the general log and once to the
                // failed-message log with the database guid. It is also recorded in the failed
                // list so a ProcessFailedMessages pass can pick it up again.
                int messageId = Messages[Id].MessageId;

                ClearDocProperties();

                logger.Error("GetNextDoc failed on Message Id {0}: {1}", messageId, ex.ToString());
                loggerFailed.Error("Failed to Index Message id: {0}, DB: {1}, Error: {2}", messageId, this.dbGuid.ToString(), ex.ToString());

                FailedMessages.AddFailedMessage(this.IndexPath, new FailedMessage(messageId));
            }

            // This runs on success and on failure alike, so the same message is never attempted
            // twice in one pass.
            Id++;
            return true;
        }

        /// <summary>
        /// For example, message 42 gives "docname_42".
        /// </summary>
        protected string GetDocName(int messageId)
        {
            return String.Format(@"docname_{0}", messageId);
        }

        /// <summary>
        /// Messages with Size above MaxMessageMemoryMb go to a file under TempPath, and the rest go
        /// to memory. Size and the setting are compared as plain numbers with no unit conversion.
        /// FileMode.Create overwrites an existing file of the same name.
        /// </summary>
        protected Stream AllocateStreamForMessage(DetailedMessage message, bool needDocName)
        {
            int chunkSize = IndexingSettings.Instance.MaxMessageMemoryMb;
            Stream resultStream = null;

            // create message in file if too big
            if (message.Size > chunkSize)
            {
                string directory = IndexingSettings.Instance.TempPath;
                string filename = String.Empty;

                if (needDocName)
                {
                    filename = GetDocName(message.MessageId);
                }
                else
                {
                    filename = GetDocName(message.MessageId) + @"_" + Guid.NewGuid().ToString(@"N");
                }

                resultStream = new FileStream(Path.Combine(directory, filename), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            }
            else
            {
                resultStream = new MemoryStream();
            }

            resultStream.Seek(0, SeekOrigin.Begin);

            return resultStream;
        }

        /// <summary>
        /// One service client is used for the body and all attachments of a message, and it is
        /// disposed when the message is done. The root element is closed even when the body is
        /// missing.
        /// </summary>
        protected void WriteMessageXml(DetailedMessage message, StreamWriter writer)
        {
            using (WCFClient<IEmailRetrieval> storeEmailRetrievalProxy = new WCFClient<IEmailRetrieval>(Authentication.Basic))
            {
                writer.WriteLine(@"<?xml version=""1.0"" encoding=""UTF-8""?>");
                writer.WriteLine(@"<message>");

                MessageBody messageBody = GetBody(message, storeEmailRetrievalProxy);

                // assign the following two fields because they are needed during body dump
                if (messageBody == null)
                {
                    logger.Warning("Message ID {0} has an empty body.", message.MessageId);

                    // empty language node to ensure it exists
                    writer.Write(@"<language></language>");

                    // empty message body to ensure there are no after effects
                    writer.Write(@"<messagebody><![CDATA[]]></messagebody>");
                }
                else
                {
                    // Dump needs the id and size, and the store body does not carry them.
                    messageBody.MessageId = message.MessageId;
                    messageBody.MessageSize = message.Size;
                    messageBody.Dump(writer);
                }

                WriteAttachmentsXml(message, writer, storeEmailRetrievalProxy);

                writer.WriteLine(@"</message>");
                writer.Flush();
            }
        }

        /// <summary>
        /// Reads the body in 1 MB chunks. It returns null when the store reports BodyUnavailable.
        /// </summary>
        private MessageBody GetBody(DetailedMessage message, WCFClient<IEmailRetrieval> storeEmailRetrievalProxy)
        {
            int chunkSize = 1024 * 1024;
            Body bodyType = null;
            Body resultBody = null;
            int offset = 0;
            int bufferSize;
            byte[] buffer = null;
            Stream bodyStream = AllocateStreamForMessage(message, false);

            do
            {
                bufferSize = chunkSize;
                buffer = storeEmailRetrievalProxy.Client.GetBodyStream(this.dbGuid, message.MessageId, offset, ref bufferSize, ref bodyType);

                // only assign resultBody ONCE! i.e. at the beginning of the body
                // sender is only returned with the first call
                if (offset == 0)
                {
                    resultBody = new Body(bodyType.Type, bodyType.Charset);
                }

                if (bodyType != null && bodyType.Type == BodyType.BodyUnavailable)
                {
                    // No MessageBody takes the stream, so its temporary file goes here.
                    bodyStream.Close();
                    if (bodyStream is FileStream)
                    {
                        File.Delete((bodyStream as FileStream).Name);
                    }
                    return null;
                }

                bodyStream.Write(buffer, 0, buffer.Length);
                offset += buffer.Length;
            }
            while (offset != bufferSize);

            return new MessageBody(bodyStream, resultBody);
        }



        /// <summary>
        /// Returns the extension in lower case without the dot, for example "Report.PDF" gives
        /// "pdf", and "" when there is none. It returns "invalid" when Path.GetExtension throws on
        /// characters it rejects. The result is used as an XML element name.
        /// </summary>
        protected string GetExtension(string filename)
        {
            try
            {
                string extension = Path.GetExtension(filename);

                if (extension == null)
                {
                    extension = String.Empty;
                }

                if (extension.StartsWith(@"."))
                {
                    extension = extension.Substring(1);
                }

                return extension.ToLowerInvariant();
            }
            catch (Exception ex)
            {
                logger.Error("Failed to get filename extension for [{0}]. {1}", filename, ex.ToString());
            }

            return @"invalid";
        }

        /// <summary>
        /// Writes nothing when there are no attachments. At most MaxAttachments are written, and
        /// any beyond that are left out entirely.
        /// </summary>
        protected void WriteAttachmentsXml(DetailedMessage message, StreamWriter writer, WCFClient<IEmailRetrieval> storeEmailRetrievalProxy)
        {
            Attachment[] attachments = message.AttachmentCollection;

            if (attachments != null && attachments.Length > 0)
            {
                writer.WriteLine(@"<attachments>");

                int attachmentCount = IndexingSettings.Instance.MaxAttachments;
                int lastAttachment = attachments.Length > attachmentCount ? attachmentCount : attachments.Length;

                for (int i = 0; i < lastAttachment; i++)
                {
                    Attachment attachment = attachments[i];
                    string extension = GetExtension(attachment.FileName);

                    writer.WriteLine(@"<attachment>");
                    writer.Write(@" <attachmentname>");

                    // File names are escaped because they are written as element text. The
                    // extension element is not escaped.
                    writer.Write(SecurityElement.Escape(attachment.FileName));
                    writer.WriteLine(@"</attachmentname>");
                    writer.Write(@" <");
                    writer.Write(extension);
                    writer.WriteLine(@">");

                    // Attachments above MaxAttachmentSizeMb keep their name and extension element
                    // but get no content.
                    if (attachment.Size <= IndexingSettings.Instance.MaxAttachmentSizeMb)
                    {
                        // download and process attachment only if we're still supposed to be indexing
                        // as downloading attachments can be time expensive
                        if (this.stopEvent.WaitOne(0))
                        {
                            logger.Info("Abandoning attachments since exit signal was received", new object[] { });
                        }
                        else
                        {
                            try
                            {
                                IndexableAttachment.ProcessAttachment(storeEmailRetrievalProxy, this.dbGuid, message.MessageId,
                                    attachment.AttachmentId, attachment, writer);
                            }
                            catch (Exception e)
                            {
                                File.AppendAllLines(Path.Combine(IndexPath, @"FailedAttachments.txt")
                                    , new string[] { String.Format("MsgId: {0}, File: {1}, Size: {2}. Error {3}",
                                        message.MessageId, attachment.FileName, attachment.Size.ToString(), e.ToString())});
                            }
                        }
                    }

                    writer.Write(@" </");
                    writer.Write(extension);
                    writer.WriteLine(@">");
                    writer.WriteLine(@"</attachment>");
                }

                writer.WriteLine(@"</attachments>");
            }
        }

        /// <summary>
        /// Fields are concatenated in dtSearch field format. Virtual, so subclasses can change the
        /// common set.
        /// </summary>
        protected virtual string ConstructCommonFields(DetailedMessage message)
        {
            List<IndexableField> fields = new List<IndexableField>();

            fields.Add(new MailArchiverIdField(message.MessageId));
            fields.Add(new InternetMessageIdField(message.InetMessageId));
            fields.Add(new SubjectField(message.Subject));
            fields.Add(new SentDateField(message.SentDate)); // DateBetween:YYYYMMDD-YYYYMMDD | DateBefore:YYYYMMDD | DateAfter:YYYYMMDD
            fields.Add(new ReceivedDateField(message.ReceivedDate)); // DateBetween:YYYYMMDD-YYYYMMDD | DateBefore:YYYYMMDD | DateAfter:YYYYMMDD
            fields.Add(new MessageSizeField(message.Size)); // SizeBetween:size-size | SizeLessThan:size | SizeGreaterThan:size
            fields.Add(new ExactMessageSizeField(message.Size));
            fields.Add(new HasAttachmentsField(HasAttachments(message))); // HasAttachment:true|false
            fields.Add(new ThreadIdField(message.ThreadIndex));
            fields.Add(new SentDateDaysField(message.SentDate));
            fields.Add(new SentDateSecondsField(message.SentDate));
            fields.Add(new ReceivedDateDaysField(message.ReceivedDate));
            fields.Add(new ReceivedDateSecondsField(message.ReceivedDate));
            fields.Add(new MessageSizeKbField(MessageSizeKbField.SizeToKb(message.Size)));
            fields.Add(new SubjectDisplayField(message.Subject));
            fields.Add(new PriorityField(message.Priority));

            AddSendersOrRecipients(fields, message);

            // now turn these fields into string and add them to the overall collection of fields
            var allFields = from field in fields
                            select field.AsDtSearchFormattedString;
            
            return String.Join(String.Empty, allFields.ToArray());
        }

        /// <summary>
        /// Only version 2 adds an owners field, a space-separated list of lower-case owner names.
        /// Every other version, or a null owner list, adds nothing.
        /// </summary>
        private string ConstructVersionSpecificFields(DetailedMessage message)
        {
            // Ownership was added in version 2
            if (this.version == 2)
            {
                if (message.OwnerCollection != null)
                {
                    List<string> owners = new List<string>();

                    foreach (Owner owner in message.OwnerCollection)
                    {
                        owners.Add(owner.Name.ToLowerInvariant());
                    }
                    return new OwnersField(String.Join(@" ", owners.ToArray())).AsDtSearchFormattedString;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Indicates whether the message has attachments.
        /// </summary>
        /// <param name="message">The message relating to this email.</param>
        /// <returns>True if there are attachments, false otherwise.</returns>
        private static bool HasAttachments(DetailedMessage message)
        {
            if (message.AttachmentCollection == null || message.AttachmentCollection.Length == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sender, Sent_On_Behalf and Reply_To all go into SenderField. Only the first two go into
        /// the xml sender set. To and CC addresses also go into ToField, and each into its own
        /// To-only or CC-only field. Address types not listed are ignored. With a null
        /// AddressCollection no address fields are added at all, not even the empty xml fields.
        /// </summary>
        private void AddSendersOrRecipients(List<IndexableField> fields, DetailedMessage message)
        {
            // indexing all senders under one group (including the solitary sender value)
            // so that the search can be restricted to "Sender" field alone without having to go after
            // multiple fields and then filtering bad results - much cleaner and more accurate this way
            if (message.AddressCollection != null)
            {
                List<Address> sendersAndCcs = new List<Address>();

                // will add subject address last (as xml to indexing field)
                StringBuilder xmlToSb = new StringBuilder();

                for (int i = 0; i < message.AddressCollection.Length; i++)
                {
                    Address address = message.AddressCollection[i];

                    switch (address.Type)
                    {
                        case AddressType.Sender:
                        case AddressType.Sent_On_Behalf:
                        case AddressType.Reply_To:
                            if (address.Email != null)
                            {
                                fields.Add(new SenderField(address.Email));
                            }

                            if (address.DisplayName != null)
                            {
                                fields.Add(new SenderField(address.DisplayName));
                            }

                            // do not add senders to fields just yet, this depends on type
                            if (address.Type != AddressType.Reply_To)
                            {
                                sendersAndCcs.Add(address);
                            }
                            break;
                        case AddressType.To:

                            AddCommonToFields(fields, address, xmlToSb);

                            if (address.Email != null)
                            {
                                fields.Add(new ToOnlyField(address.Email));
                            }

                            if (address.DisplayName != null)
                            {
                                fields.Add(new ToOnlyField(address.DisplayName));
                            }
                            break;
                        case AddressType.CC:

                            AddCommonToFields(fields, address, xmlToSb);

                            if (address.Email != null)
                            {
                                fields.Add(new CcOnlyField(address.Email));
                            }

                            if (address.DisplayName != null)
                            {
                                fields.Add(new CcOnlyField(address.DisplayName));
                            }
                            break;
                        case AddressType.BCC:

                            logger.Info("Bcc detected", new object[] { });
                            
                            // BCC only indexed for administrative or sent searches
                            if (!String.IsNullOrWhiteSpace(address.Email))
                            {
                                fields.Add(new BccField(address.Email));
                            }

                            if (!String.IsNullOrWhiteSpace(address.DisplayName))
                            {
                                fields.Add(new BccField(address.DisplayName));
                            }

                            // check whether we can add an owner for this message
                            if (message.OwnerCollection != null)
                            {
                                for (int ii = 0; ii < message.OwnerCollection.Length; ii++)
                                {
                                    Owner owner = message.OwnerCollection[ii];

                                    if (owner.IsPrimary)
                                    {
                                        // save it and use it later in queries
                                        fields.Add(new PrimaryOwnerIdField(owner.Name));
                                    }
                                }
                            }
                            break;
                        default:
                            // do not index any other senders, CCs, BCCs
                            break;
                    }
                }

                // to and xml to fields
                fields.Add(new XmlToField(xmlToSb.ToString()));

                // sender and cc xml
                fields.Add(new XmlSenderField(BuildEmailXml(sendersAndCcs.ToArray())));
            }
        }

        private void AddCommonToFields(List<IndexableField> fields, Address address, StringBuilder xmlToSb)
        {
            if (address.Email != null)
            {
                fields.Add(new ToField(address.Email));
            }

            if (address.DisplayName != null)
            {
                fields.Add(new ToField(address.DisplayName));
            }

            // Each To or CC address is built as its own set, so xmlTo is a run of "<e .../>"
            // entries with no outer es element.
            xmlToSb.Append(BuildEmailXml(new Address[] { address }));
        }

        /// <summary>
        /// Builds an email xml blob (as string) for the provided list of addresses.
        /// </summary>
        /// <param name="addresses">A collection of email addresses.</param>
        /// <returns>The inner xml of the email set.</returns>
        private static string BuildEmailXml(Address[] addresses)
        {
            int Max = IndexingSettings.Instance.MaxDisplayNameLength; // truncate display names if they are too long
            // <es><e d="display name" a="address"></e></es>
            XmlDocument xml = new XmlDocument();
            XmlNode emailSetNode = xml.AppendChild(xml.CreateElement("es"));

            foreach (Address address in addresses)
            {
                string displayName = address.DisplayName;
                string emailAddress = address.Email;

                if (emailAddress != null && displayName != null)
                {
                    if (displayName.Length > Max)
                    {
                        displayName = displayName.Substring(0, Max);
                    }

                    // append to email nodes
                    XmlNode emailNode = emailSetNode.AppendChild(xml.CreateElement("e"));
                    
                    // display name node
                    XmlAttribute dnNode = emailNode.Attributes.Append(xml.CreateAttribute("d"));
                    dnNode.Value = displayName; // we are causing a special token not to be indexed since using xml value for sorting

                    // email address node
                    XmlAttribute addressNode = emailNode.Attributes.Append(xml.CreateAttribute("a"));
                    addressNode.Value = emailAddress;

                    // 512 emails with 16 characters DN each = 8192 characters - no need to go above that
                    if (emailSetNode.InnerXml.Length > 8192)
                    {
                        break;
                    }
                }
            }

            // InnerXml returns only the e elements, without the es wrapper. An empty input gives
            // "".
            return emailSetNode.InnerXml;
        }

        #endregion

        #region rar helpers
        /// <summary>
        /// Names of the fields kept with each document.
        /// </summary>
        private static StringCollection storedFields = new StringCollection()
        {
            "marcid",
            "sentdate",
            "recvdate",
            "msgsize",
            "xmlsender",
            "xmlto",
            "hasattachments",
            "threadid",
            "sentdates",
            "recvdates",
            "subjectd",
            "priority"
        };
        #endregion


        /// <summary>
        /// Signals the stop event. GetNextDoc returns false on its next call, and attachments not
        /// yet fetched are skipped.
        /// </summary>
        public void StopIndexing()
        {
            this.stopEvent.Set();
        }

        /// <summary>
        /// Clears the stop event so that a later indexing run can proceed.
        /// </summary>
        public void ResumeIndexing()
        {
            this.stopEvent.Reset();
        }

        public override string ToString()
        {
            return String.Format(@"{0} new messages", Count);
        }
    }
}
