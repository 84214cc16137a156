/*
 * Defines the fields written for each indexed message, each pairing a fixed field name with a
 * value turned into text; the IndexableField constructor turns a null value into an empty string.
 * Dates come in three forms: yyyyMMdd of the value as given, and whole days or whole seconds since
 * 1970-01-01 UTC after conversion to UTC.
 */
using System;

namespace BradaTro.Search.Base.Fields
{
    public class MailArchiverIdField : IndexableField
    {
        public MailArchiverIdField(int value) : base("marcid", value.ToString()) { }
    }

    public class InternetMessageIdField : IndexableField
    {
        public InternetMessageIdField(string value) : base("msgid", value) { }
    }

    public class SubjectField : IndexableField
    {
        public SubjectField(string value) : base("subject", value) { }
    }

    public class SentDateField : IndexableField
    {
        /// <summary>
        /// Date formats the DateTime without converting its kind, so a local time stays local here,
        /// while the Days and Seconds fields convert to UTC first.
        /// </summary>
        public SentDateField(DateTime value) : base("sentdate", Date(value)) { }
    }

    public class ReceivedDateField : IndexableField
    {
        public ReceivedDateField(DateTime value) : base("recvdate", Date(value)) { }
    }

    public class MessageSizeField : IndexableField
    {
        public MessageSizeField(int value) : base("msgsize", value.ToString()) { }
    }

    public class ExactMessageSizeField : IndexableField
    {
        public ExactMessageSizeField(int value) : base("exactmsgsize", value.ToString()) { }
    }

    public class HasAttachmentsField : IndexableField
    {
        /// <summary>
        /// Written as lowercase true or false, not through bool.ToString, which gives True or
        /// False.
        /// </summary>
        public HasAttachmentsField(bool value) : base("hasattachments", value ? "true" : "false") { }
    }

    public class ThreadIdField : IndexableField
    {
        public ThreadIdField(string value) : base("threadid", value) { }
    }

    public class SentDateDaysField : IndexableField
    {
        /// <summary>
        /// Days truncates toward zero, so 1970-01-02 12:00 UTC is 1.5 days and is stored as 1;
        /// ToUniversalTime treats a DateTime of Unspecified kind as local.
        /// </summary>
        public SentDateDaysField(DateTime value) : base("sentdays", Days(value)) { }
    }

    public class SentDateSecondsField : IndexableField
    {
        /// <summary>
        /// 1970-01-02 12:00 UTC gives 129600, and fractions of a second are dropped.
        /// </summary>
        public SentDateSecondsField(DateTime value) : base("sentdates", Seconds(value)) { }
    }

    public class ReceivedDateDaysField : IndexableField
    {
        public ReceivedDateDaysField(DateTime value) : base("recvdays", Days(value)) { }
    }

    public class ReceivedDateSecondsField : IndexableField
    {
        public ReceivedDateSecondsField(DateTime value) : base("recvdates", Seconds(value)) { }
    }

    public class MessageSizeKbField : IndexableField
    {
        /// <summary>
        /// The value is stored as given, so a byte size such as DetailedMessage.Size has to go
        /// through SizeToKb before it is passed here.
        /// </summary>
        public MessageSizeKbField(int value) : base("msgsizekb", value.ToString()) { }

        /// <summary>Whole kilobytes, rounded up.</summary>
        public static int SizeToKb(int size)
        {
            // Adding 1023 before the integer division rounds up: 1 byte gives 1, 1024 gives 1,
            // 1025 gives 2 and 0 gives 0.
            return (size + 1023) / 1024;
        }
    }

    public class SubjectDisplayField : IndexableField
    {
        public SubjectDisplayField(string value) : base("subjectd", value) { }
    }

    public class PriorityField : IndexableField
    {
        public PriorityField(int value) : base("priority", value.ToString()) { }
    }

    public class OwnersField : IndexableField
    {
        public OwnersField(string value) : base("owners", value) { }
    }

    public class SenderField : IndexableField
    {
        public SenderField(string value) : base("sender", value) { }
    }

    public class ToField : IndexableField
    {
        public ToField(string value) : base("to", value) { }
    }

    public class ToOnlyField : IndexableField
    {
        public ToOnlyField(string value) : base("toonly", value) { }
    }

    public class CcOnlyField : IndexableField
    {
        public CcOnlyField(string value) : base("cconly", value) { }
    }

    public class BccField : IndexableField
    {
        public BccField(string value) : base("bcc", value) { }
    }

    public class PrimaryOwnerIdField : IndexableField
    {
        public PrimaryOwnerIdField(string value) : base("primaryownerid", value) { }
    }

    public class XmlToField : IndexableField
    {
        public XmlToField(string value) : base("xmlto", value) { }
    }

    public class XmlSenderField : IndexableField
    {
        public XmlSenderField(string value) : base("xmlsender", value) { }
    }
}
