/*
 * Defines a user's archive record and the status values it can hold, for both data-contract and
 * XML serialization. Every property is a [DataMember]. The XML attributes decide how XmlSerializer
 * writes each one: the status becomes an XML attribute, and the settings text is left out of XML.
 * Each constructor overload fills a different set of fields and leaves the rest at their defaults.
 * Sorting through IComparable<User> orders users by Guid.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace BradaTro.ArchiveAssistant.Elements
{
    /// <summary>
    /// Status of one user's archive, held in User.CurrentStatus. None is the value an unset status
    /// takes.
    /// </summary>
    public enum ArchiveStatus
    {
        None,
        DetectedNoProfile,
        ErrorGeneral,
        InProgressOnGoing,
        InProgressOneTime,
        InProgressReImport,
        CompletedOneTime,
        CompletedOnGoing,
        CompletedReImport,
        Paused,
        Pausing,
        ReImporting,
        Resuming
    }

    [DataContract]
    public class User : IComparable<User>
    {
        /// <summary>
        /// XmlSerializer writes this as an attribute on the user's element rather than as a child
        /// element.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public ArchiveStatus CurrentStatus { get; set; }

        /// <summary>
        /// Not written by XmlSerializer, so it comes back null after Utility.SaveFile and LoadFile.
        /// Data-contract serialization still includes it.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string Settings { get; set; }

        [DataMember]
        public string DisplayName { get; set; }
        
        [DataMember]
        public string Guid { get; set; }
        
        [DataMember]
        public string Message { get; set; }
        
        [DataMember]
        public DateTime LastClientAccess { get; set; }

        /// <summary>
        /// Nullable counts stay null when the constructor used does not take them.
        /// </summary>
        [DataMember]
        public long? TotalImported { get; set; }
        
        [DataMember]
        public int? ProcessedMbxs { get; set; }
        
        [DataMember]
        public int? TotalMbxs { get; set; }

        /// <summary>
        /// Orders users by Guid using culture-sensitive string comparison; users with a null Guid
        /// sort after all others.
        /// </summary>
        int IComparable<User>.CompareTo(User other)
        {
            if (this.Guid == null)
                return other.Guid == null ? 0 : 1;
            if (other.Guid == null)
                return -1;
            return this.Guid.CompareTo(other.Guid);
        }

        /// <summary>
        /// Leaves every property at its default; XmlSerializer needs a public parameterless
        /// constructor to create instances.
        /// </summary>
        public User(){}

        public User(string guid, string displayName)
        {
            Guid          = guid;
            DisplayName   = displayName;
        }

        public User(string guid, string displayName, int processedMbxs, int totalMbxs) : this(guid, 
                                                                                               displayName)
        {
            TotalMbxs     = totalMbxs;
            ProcessedMbxs = processedMbxs;
        }

        public User(string guid, string displayName, string settings, string message) : this(guid,
                                                                                              displayName)
        {
            Settings = settings;
            Message  = message;
        }

        /// <summary>
        /// Overload resolution decides which count is set: User(g, n, 5) binds to the int overload
        /// and sets ProcessedMbxs, so a total must be passed as a long, such as 5L, to reach this
        /// one.
        /// </summary>
        public User(string guid, string displayName, long totalImported) : this(guid,
                                                                                 displayName)
        {
            TotalImported = totalImported;
        }

        public User(string guid, string displayName, int processedMbxs) : this(guid,
                                                                    displayName)
        {
            ProcessedMbxs = processedMbxs;
        }

        /// <summary>
        /// With two int arguments, the (int, int) overload is chosen instead, and the second value
        /// becomes TotalMbxs.
        /// </summary>
        public User(string guid, string displayName, int processedMbxs, long totalImported) : this(guid,
                                                                                         displayName)
        {
            TotalImported = totalImported;
            ProcessedMbxs = processedMbxs;
        }

        public User(string guid, string displayName, ArchiveStatus userStatus) : this(guid,
                                                                         displayName)
        {
            CurrentStatus      = userStatus;
        }

        /// <summary>
        /// Sets every property without chaining. Here totalMbxs comes before processedMbxs, the
        /// reverse of the four-argument int overload.
        /// </summary>
        public User(string guid, string displayName, string settings, string message, int totalMbxs, int processedMbxs, long totalImported, ArchiveStatus userStatus, DateTime lastClientAccess)
        {
            Guid          = guid;
            DisplayName   = displayName;
            Settings      = settings;
            Message       = message;
            TotalMbxs     = totalMbxs;
            ProcessedMbxs = processedMbxs;
            TotalImported = totalImported;
            CurrentStatus = userStatus;
            LastClientAccess = lastClientAccess;
        }
    }
    
}
