/*
 * Declares the data contracts that a client and the web service exchange for login, start-up
 * settings and file-change reports. Credentials carries the login, Tokenized adds a token, and
 * InitialisationData adds the shared start-up settings. The per-assistant init classes either
 * inherit those settings and copy them member by member from a base instance, or, in the fax
 * variant, redeclare a subset next to the token. Settings records hang off those init objects, and
 * FileUpdates bundles new, deleted and tag-update file records with a Cookie.
 */
namespace BradaTro.Web.Services.Base
{
    using System.Runtime.Serialization;
    using System;

    [DataContract()]
    public class Credentials
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool ForceForms { get; set; }
    }

    /// <summary>
    /// TokenID starts as an empty string only in instances built with new, because
    /// DataContractSerializer creates objects without running field initializers or constructors. A
    /// message that omits the member therefore leaves it null.
    /// </summary>
    [DataContract()]
    public class Tokenized : Credentials
    {
        string _tokenID = string.Empty;
        [DataMember]
        public string TokenID
        {
            get { return _tokenID; }
            set { _tokenID = value; }
        }
    }

    /// <summary>
    /// Implementing IExtensibleDataObject lets members that a newer contract sends, and this class
    /// does not declare, be kept in ExtensionData and written out again on re-serialization. The
    /// initial values below apply only to instances created with new. A deserialized instance gets
    /// 0, false or null for any member its message lacks.
    /// </summary>
    [DataContract()]
    public class InitialisationData : Tokenized, System.Runtime.Serialization.IExtensibleDataObject
    {
        /// <summary>
        /// Starts at int.MinValue, as the chunking threshold below starts at long.MinValue. Nothing
        /// here changes either value, so both stay there until a caller or the service assigns
        /// them.
        /// </summary>
        int _hashEvaluationOnAttributes = int.MinValue;

        [DataMember()]
        public int HashEvaluationOnAttributes
        {
            get { return _hashEvaluationOnAttributes; }
            set { _hashEvaluationOnAttributes = value; }
        }

        HashEvalOn _hashType;

        [DataMember()]
        public HashEvalOn HashType
        {
            get { return _hashType; }
            set { _hashType = value; }
        }

        long _bytesThresholdForChunking = long.MinValue;

        [DataMember()]
        public long BytesThresholdForChunking
        {
            get { return _bytesThresholdForChunking; }
            set { _bytesThresholdForChunking = value; }
        }

        /// <summary>
        /// A new instance starts with licensing marked expired and with the three manual-archive
        /// flags and EncodeMessages all on. A caller must clear each of these explicitly.
        /// </summary>
        bool _licensingExpired = true;

        [DataMember()]
        public bool LicensingExpired
        {
            get { return _licensingExpired; }
            set { _licensingExpired = value; }
        }

        bool _manuallyArchiveFiles = true;

        [DataMember()]
        public bool ManuallyArchiveFiles
        {
            get { return _manuallyArchiveFiles; }
            set { _manuallyArchiveFiles = value; }
        }

        bool _manuallyArchiveEmailsToOwnMailbox = true;

        [DataMember()]
        public bool ManuallyArchiveEmailsToOwnMailbox
        {
            get { return _manuallyArchiveEmailsToOwnMailbox; }
            set { _manuallyArchiveEmailsToOwnMailbox = value; }
        }

        bool _manuallyArchiveEmailsToMailboxWithAccess = true;

        [DataMember()]
        public bool ManuallyArchiveEmailsToMailboxWithAccess
        {
            get { return _manuallyArchiveEmailsToMailboxWithAccess; }
            set { _manuallyArchiveEmailsToMailboxWithAccess = value; }
        }

        bool _encodeMessages = true;

        [DataMember()]
        public bool EncodeMessages
        {
            get { return _encodeMessages; }
            set { _encodeMessages = value; }
        }

        /// <summary>
        /// Unlike the chunking threshold, this has no initializer, so a new instance starts at 0.
        /// </summary>
        long _compressIfGreaterThanBytes;

        [DataMember()]
        public long CompressIfGreaterThanBytes
        {
            get { return _compressIfGreaterThanBytes; }
            set { _compressIfGreaterThanBytes = value; }
        }

        Mailbox _currentUserMailbox;

        [DataMember()]
        public Mailbox CurrentUserMailbox
        {
            get { return _currentUserMailbox; }
            set { _currentUserMailbox = value; }
        }

        ADSearchMode _searchMode;

        [DataMember()]
        public ADSearchMode SearchMode
        {
            get { return _searchMode; }
            set { _searchMode = value; }
        }

        //Don't Update DataMember Attribute numbers until next major release
        long _messageSizeLimit = 104857600L;
        /// <summary>
        /// 104857600 is 100 × 1024 × 1024, so the default cap is 100 MiB. DataContractSerializer
        /// writes members without Order first, alphabetically, and then ordered ones by ascending
        /// Order, so this member follows every other member of this class.
        /// </summary>
        [DataMember(Order = 2)]
        public long MessageSizeLimit
        {
            get { return _messageSizeLimit; }
            set { _messageSizeLimit = value; }
        }

        System.Runtime.Serialization.ExtensionDataObject _extensionData;
        /// <summary>
        /// The serializer fills and reads this through IExtensibleDataObject, which is why it
        /// carries no DataMember attribute.
        /// </summary>
        public virtual System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }
    }

    [DataContract()]
    public class FileArchiveAssistantInitData : InitialisationData
    {
        [DataMember()]
        public FileArchiveAssistant_Settings FileSettings { get; set; }

        public FileArchiveAssistantInitData()
        {
        }

        /// <summary>
        /// Copies all seventeen members of InitialisationData and its base classes, leaving
        /// FileSettings null. A member added to those classes must be added here, or the copy keeps
        /// its default. The copy is shallow: CurrentUserMailbox and ExtensionData refer to the same
        /// objects as the source. A null baseInitData throws NullReferenceException.
        /// </summary>
        public FileArchiveAssistantInitData(InitialisationData baseInitData)
        {
            this.TokenID = baseInitData.TokenID;
            this.BytesThresholdForChunking = baseInitData.BytesThresholdForChunking;
            this.CompressIfGreaterThanBytes = baseInitData.CompressIfGreaterThanBytes;
            this.CurrentUserMailbox = baseInitData.CurrentUserMailbox;
            this.EncodeMessages = baseInitData.EncodeMessages;
            this.ExtensionData = baseInitData.ExtensionData;
            this.ForceForms = baseInitData.ForceForms;
            this.HashEvaluationOnAttributes = baseInitData.HashEvaluationOnAttributes;
            this.HashType = baseInitData.HashType;
            this.LicensingExpired = baseInitData.LicensingExpired;
            this.ManuallyArchiveEmailsToMailboxWithAccess = baseInitData.ManuallyArchiveEmailsToMailboxWithAccess;
            this.ManuallyArchiveEmailsToOwnMailbox = baseInitData.ManuallyArchiveEmailsToOwnMailbox;
            this.ManuallyArchiveFiles = baseInitData.ManuallyArchiveFiles;
            this.MessageSizeLimit = baseInitData.MessageSizeLimit;
            this.Password = baseInitData.Password;
            this.SearchMode = baseInitData.SearchMode;
            this.Username = baseInitData.Username;
        }
    }

    /// <summary>
    /// The only constructor copies from an existing InitialisationData, so code that creates one
    /// with new must supply a source. ImportSettings stays null until it is set.
    /// </summary>
    [DataContract()]
    public class ArchiveAssistantInitData : InitialisationData
    {
        [DataMember()]
        public ArchiveAssistant_ImportSettings ImportSettings { get; set; }

        public ArchiveAssistantInitData(InitialisationData baseInitData)
        {
            this.TokenID = baseInitData.TokenID;
            this.BytesThresholdForChunking = baseInitData.BytesThresholdForChunking;
            this.CompressIfGreaterThanBytes = baseInitData.CompressIfGreaterThanBytes;
            this.CurrentUserMailbox = baseInitData.CurrentUserMailbox;
            this.EncodeMessages = baseInitData.EncodeMessages;
            this.ExtensionData = baseInitData.ExtensionData;
            this.ForceForms = baseInitData.ForceForms;
            this.HashEvaluationOnAttributes = baseInitData.HashEvaluationOnAttributes;
            this.HashType = baseInitData.HashType;
            this.LicensingExpired = baseInitData.LicensingExpired;
            this.ManuallyArchiveEmailsToMailboxWithAccess = baseInitData.ManuallyArchiveEmailsToMailboxWithAccess;
            this.ManuallyArchiveEmailsToOwnMailbox = baseInitData.ManuallyArchiveEmailsToOwnMailbox;
            this.ManuallyArchiveFiles = baseInitData.ManuallyArchiveFiles;
            this.MessageSizeLimit = baseInitData.MessageSizeLimit;
            this.Password = baseInitData.Password;
            this.SearchMode = baseInitData.SearchMode;
            this.Username = baseInitData.Username;
        }
    }

    /// <summary>
    /// Derives from Tokenized rather than InitialisationData, so it redeclares a subset of the
    /// shared settings as auto-properties. None of them has an initializer, so a new instance
    /// starts at 0, false and null. It has no manual-archive flags, and it adds Enabled.
    /// </summary>
    [DataContract()]
    public class FaxArchiveAssistantInitData : Tokenized
    {
        [DataMember()]
        public bool Enabled { get; set; }

        [DataMember()]
        public long BytesThresholdForChunking { get; set; }

        [DataMember()]
        public long CompressIfGreaterThanBytes { get; set; }

        [DataMember()]
        public Mailbox CurrentUserMailbox { get; set; }

        [DataMember()]
        public bool EncodeMessages { get; set; }

        [DataMember()]
        public int HashEvaluationOnAttributes { get; set; }

        [DataMember()]
        public HashEvalOn HashType { get; set; }

        [DataMember()]
        public bool LicensingExpired { get; set; }

        [DataMember()]
        public long MessageSizeLimit { get; set; }

        [DataMember()]
        public ADSearchMode SearchMode { get; set; }

        /// <summary>
        /// This property has no DataMember attribute, and the class does not implement
        /// IExtensibleDataObject. It only holds the reference copied from the source.
        /// </summary>
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Copies the members both types share and drops the three manual-archive flags. Enabled
        /// stays false.
        /// </summary>
        public FaxArchiveAssistantInitData(InitialisationData baseInitData)
        {
            this.TokenID = baseInitData.TokenID;
            this.BytesThresholdForChunking = baseInitData.BytesThresholdForChunking;
            this.CompressIfGreaterThanBytes = baseInitData.CompressIfGreaterThanBytes;
            this.CurrentUserMailbox = baseInitData.CurrentUserMailbox;
            this.EncodeMessages = baseInitData.EncodeMessages;
            this.ExtensionData = baseInitData.ExtensionData;
            this.ForceForms = baseInitData.ForceForms;
            this.HashEvaluationOnAttributes = baseInitData.HashEvaluationOnAttributes;
            this.HashType = baseInitData.HashType;
            this.LicensingExpired = baseInitData.LicensingExpired;
            this.MessageSizeLimit = baseInitData.MessageSizeLimit;
            this.Password = baseInitData.Password;
            this.SearchMode = baseInitData.SearchMode;
            this.Username = baseInitData.Username;
        }
    }

    [DataContract()]
    public class FileArchiveAssistant_Settings
    {
        [DataMember()]
        public int PollingIntervalMins { get; set; }

        [DataMember()]
        public string DefaultSyncFolder { get; set; }

        [DataMember()]
        public string DefaultMailboxPath { get; set; }

        [DataMember()]
        public ExclMode ExcludeMode { get; set; }

        [DataMember()]
        public System.Collections.Generic.List<string> Extensions { get; set; }

        [DataMember()]
        public float MaxEmailSizeMB { get; set; }
    }

    [DataContract()]
    public class ArchiveAssistant_ImportSettings
    {
        [DataMember()]
        public ArchiveAssistant_ArchivalType ArchivalType { get; set; }

        [DataMember()]
        public ArchiveAssistant_DeletionPolicy DeletePolicy { get; set; }

        /// <summary>
        /// Uses the same policy type as DeletePolicy, so calendar items get their own day count and
        /// policy type.
        /// </summary>
        [DataMember()]
        public ArchiveAssistant_DeletionPolicy DeletePolicyForCalendarItems { get; set; }

        [DataMember()]
        public ArchiveAssistant_EmailImportSettings EmailSettings { get; set; }

        [DataMember()]
        public ArchiveAssistant_ScheduleSettings Schedule { get; set; }

        [DataMember()]
        public ArchiveAssistant_ArchivingMode ArchivingMode { get; set; }

        [DataMember()]
        public string[] Folders { get; set; }

        [DataMember()]
        public string Name { get; set; }

        [DataMember()]
        public bool ReImportEnabled { get; set; }

        [DataMember()]
        public bool PauseEnabled { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so it is not sent over the wire, and a deserialized
        /// instance has it at 0.
        /// </summary>
        public long LastUpdateTimeStamp { get; set; }

        /// <summary>
        /// None is 2 in ArchiveAssistant_ArchivalType, so the enum default of 0 would mean OneTime;
        /// this constructor sets None explicitly. Only new runs the constructor. A deserialized
        /// instance whose message omits ArchivalType gets OneTime.
        /// </summary>
        public ArchiveAssistant_ImportSettings()
        {
            ArchivingMode = ArchiveAssistant_ArchivingMode.All;
            ArchivalType = ArchiveAssistant_ArchivalType.None;
        }
    }

    [DataContract()]
    public class ArchiveAssistant_DeletionPolicy
    {
        [DataMember()]
        public int ArchiveAssistant_DayAmount { get; set; }

        [DataMember()]
        public ArchiveAssistant_DeletionPolicyType ArchiveAssistant_Policy { get; set; }
    }

    [DataContract()]
    public class ArchiveAssistant_EmailImportSettings
    {
        /// <summary>
        /// Both date bounds are nullable, so either can be left unset and is then sent as nil.
        /// </summary>
        [DataMember()]
        public DateTime? MaxEmailDate { get; set; }

        [DataMember()]
        public float MaxEmailSize { get; set; }

        [DataMember()]
        public DateTime? MinEmailDate { get; set; }

        [DataMember()]
        public ArchiveAssistant_SizeType SizeType { get; set; }
    }

    [DataContract()]
    public class ArchiveAssistant_ScheduleSettings
    {
        [DataMember()]
        public DayOfWeek[] Days { get; set; }

        /// <summary>
        /// The schedule dates are not nullable, so an unset one is DateTime.MinValue. Days stays
        /// null unless it is assigned.
        /// </summary>
        [DataMember()]
        public DateTime EndDate { get; set; }

        [DataMember()]
        public int Interval { get; set; }

        [DataMember()]
        public ArchiveAssistant_IntervalType IntervalType { get; set; }

        [DataMember()]
        public DateTime StartDate { get; set; }
    }

    /// <summary>
    /// This is not the type of FileArchiveAssistantInitData.FileSettings, which is
    /// FileArchiveAssistant_Settings. This class extends Credentials with two address strings.
    /// </summary>
    [DataContract]
    public class FileSettings : Credentials
    {
        [DataMember()]
        public string IPAddress { get; set; }

        [DataMember()]
        public string MACAddress { get; set; }
    }

    [DataContract()]
    public class FileUpdates
    {
        [DataMember()]
        public DeletedFile[] DeletedFiles { get; set; }

        [DataMember()]
        public NewFile[] NewFiles { get; set; }

        [DataMember()]
        public TagUpdateFile[] TagUpdateFiles { get; set; }

        [DataMember()]
        public Cookie TimeStamps { get; set; }
    }

    /// <summary>
    /// Holds the fields common to the file records. DeletedFile and TagUpdateFile add nothing, so
    /// only their type tells them apart, while NewFile adds an archive date and a hash.
    /// </summary>
    [DataContract()]
    public class GenericFile
    {
        [DataMember()]
        public int MsgId { get; set; }

        [DataMember()]
        public string Path { get; set; }

        [DataMember()]
        public long TimeStamp { get; set; }

        [DataMember()]
        public string Filename { get; set; }
    }

    [DataContract()]
    public class DeletedFile : GenericFile
    {
    }

    [DataContract()]
    public class NewFile : GenericFile
    {
        [DataMember()]
        public DateTime ArchiveDate { get; set; }

        [DataMember()]
        public string Hash { get; set; }
    }

    [DataContract()]
    public class TagUpdateFile : GenericFile
    {
    }

    [DataContract()]
    public class Cookie
    {
        [DataMember()]
        public bool IsTimestamp { get; set; }

        [DataMember()]
        public long LocalTimestamp { get; set; }

        [DataMember()]
        public long Number { get; set; }
    }
}
