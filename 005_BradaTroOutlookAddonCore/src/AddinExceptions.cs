using System;
using System.Linq;
using System.Runtime.Serialization;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// The base class for exceptions raised by the add-in.
    /// </summary>
    [Serializable]
    public abstract class AddinException : ApplicationException
    {
        /// <summary>
        /// The message-only constructor passes a null inner exception.
        /// </summary>
        protected AddinException(string message) : this(message, null) { }

        protected AddinException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// This serialization constructor lets derived [Serializable] exceptions be rebuilt across
        /// serialization boundaries.
        /// </summary>
        protected AddinException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    #region API-agnostic exceptions

    /// <summary>
    /// The exception that is thrown to signal that the ArchiveAssistant process has been paused.
    /// </summary>
    public class ArchiveAssistantPausedException : Exception
    {
        /// <summary>
        /// This exception derives from Exception rather than AddinException and is not marked
        /// [Serializable]. Handlers that catch AddinException do not catch it, and it has no
        /// LocalizedMessage.
        /// </summary>
        private const string messageDefault = "The Archive Assistant process was paused.";

        #region Constructors

        public ArchiveAssistantPausedException(string errorMessage) : base(errorMessage) { }

        public ArchiveAssistantPausedException(string errorMessage, Exception innerExc) : base(errorMessage, innerExc) { }

        protected ArchiveAssistantPausedException(SerializationInfo si, StreamingContext sc) : base(si, sc) { }

        public ArchiveAssistantPausedException()
            : this(messageDefault) { }

        #endregion
    }

    /// <summary>
    /// The exception that is thrown to signal that a calendar appointment date is invalid (it has not yet occured)
    /// </summary>
    [Serializable]
    public class CalendarInvalidException : AddinException, ILocalizableException
    {
        private const string messageDefault = "Sorry archiving of future calendar items is not possible. You can only archive a calendar item once it has elapsed";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public virtual string LocalizedMessage
        {
            get
            {
                // The user-facing text comes from resources and, unlike Message, never includes
                // the date passed to the constructor.
                var message = Core.Properties.ErrorResources.CalendarInvalidException;

                return message;
            }
        }

        protected CalendarInvalidException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CalendarInvalidException()
            : base(messageDefault) { }

        /// <summary>
        /// Date formatting follows the current culture, so the freeform Message differs between
        /// machines.
        /// </summary>
        public CalendarInvalidException(DateTime dateFound)
            : base(string.Format("{0} with date {1}", messageDefault, dateFound.ToString())) { }
    }

    #endregion API-agnostic exceptions

    #region Outlook API-specific exceptions

    /// <summary>
    /// The exception that is thrown to signal that a particular Outlook folder could not be accessed due to insufficient privileges.
    /// </summary>
    [Serializable]
    public class OutlookFolderUnauthorizedAccessException : AddinException, ILocalizableException
    {
        private const string messageDefault = "You do not have sufficient permission to access the items in this Outlook folder.";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public virtual string LocalizedMessage
        {
            get
            {
                return Core.Properties.ErrorResources.OutlookFolderUnauthorizedAccessException;
            }
        }

        public OutlookFolderUnauthorizedAccessException()
            : this(messageDefault)
        {
        }

        public OutlookFolderUnauthorizedAccessException(string message)
            : this(message, null)
        {
        }

        public OutlookFolderUnauthorizedAccessException(Exception innerException)
            : this(messageDefault, innerException)
        {
        }

        public OutlookFolderUnauthorizedAccessException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected OutlookFolderUnauthorizedAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown to signal that an message in Outlook did not have a valid entry ID or store ID, which prevented the add-in from accessing the Outlook system to find the item.
    /// </summary>
    [Serializable]
    public class OutlookEntryInvalidException : AddinException, ILocalizableException
    {
        private const string messageDefault = "The Outlook EntryID or StoreID for the message are not valid.";

        /// <summary>
        /// Gets the Outlook archiving entry associated with the exception, if any.
        /// </summary>
        public OutlookArchivingEntry ArchivingEntry
        {
            get;
            private set;
        }

        /// <summary>
        /// The freeform exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                // Diagnostic IDs are appended to Message but not to LocalizedMessage, so logs get
                // the details while users see only the resource text.
                var message = base.Message;

                var outlookEntry = this.ArchivingEntry;
                if (outlookEntry != null)
                {
                    // Null IDs print as "<null>" so that a missing value can be told apart from an
                    // empty one.
                    message += string.Format(
                        "{0}Entry ID: \"{1}\".{0}Store ID: \"{2}\".{0}Message class: \"{3}\".",
                        Environment.NewLine,
                        outlookEntry.EntryID ?? "<null>",
                        outlookEntry.StoreID ?? "<null>",
                        outlookEntry.MessageClass ?? "<null>");
                }

                return message;
            }
        }

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public virtual string LocalizedMessage
        {
            get
            {
                var message = Core.Properties.ErrorResources.OutlookEntryInvalidException;

                return message;
            }
        }

        /// <summary>
        /// The parameterless constructor is private and used only to satisfy patterns that need it,
        /// leaving ArchivingEntry null.
        /// </summary>
        OutlookEntryInvalidException() : this(default(OutlookArchivingEntry)) { }

        public OutlookEntryInvalidException(OutlookArchivingEntry archivingEntry) : this(archivingEntry, messageDefault) { }

        public OutlookEntryInvalidException(OutlookArchivingEntry archivingEntry, string message) : this(archivingEntry, message, default(Exception)) { }

        public OutlookEntryInvalidException(OutlookArchivingEntry archivingEntry, Exception innerException) : this(archivingEntry, messageDefault, innerException) { }

        public OutlookEntryInvalidException(OutlookArchivingEntry archivingEntry, string message, Exception innerException)
            : base(message, innerException)
        {
            ArchivingEntry = archivingEntry;
        }

        protected OutlookEntryInvalidException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // ArchivingEntry is stored and read under the name taken from the property expression,
            // so renaming the property breaks payloads that are already serialized.
            ArchivingEntry = info.GetValue(() => ArchivingEntry);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The entry is added before base data, and both sides of serialization must use the
            // same name.
            info.AddValue(() => ArchivingEntry);

            base.GetObjectData(info, context);
        }
    }

    /// <summary>
    /// The exception that is thrown to signal that an Outlook message's local path could not be calculated because the store kind was not known.
    /// </summary>
    [Serializable]
    public class StoreKindUnknownException : AddinException, ILocalizableException
    {
        private const string messageDefault = "Messages from unknown store kinds may not be archived.";

        /// <summary>
        /// Gets the name of the store whose kind is unknown.
        /// </summary>
        public string StoreName
        {
            get;
            private set;
        }

        /// <summary>
        /// The freeform exception message.
        /// </summary>
        public override string Message
        {
            get
            {
                var message = base.Message;

                var storeName = this.StoreName;
                // A null store name adds nothing; an empty one still adds a line with empty
                // quotes.
                if (storeName != null)
                {
                    message += string.Format(
                        "{0}Store name: \"{1}\".",
                        Environment.NewLine,
                        storeName);
                }

                return message;
            }
        }

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public virtual string LocalizedMessage
        {
            get
            {
                var message = Core.Properties.ErrorResources.StoreKindUnknownException;

                var storeName = this.StoreName;
                if (storeName != null)
                {
                    // Here, unlike in the other exceptions, the localized text includes the
                    // detail, formatted through a resource template whose placeholder receives the
                    // store name.
                    message += Environment.NewLine + string.Format(Core.Properties.ErrorResources.StoreKindUnknownException_StoreName, storeName);
                }

                return message;
            }
        }

        /// <summary>
        /// A null store name means the name is unknown, and the extra line is then left out of both
        /// messages.
        /// </summary>
        public StoreKindUnknownException()
            : this(null, messageDefault)
        {
        }

        public StoreKindUnknownException(string storeName)
            : this(storeName, messageDefault)
        {
        }

        public StoreKindUnknownException(string storeName, string message)
            : this(storeName, message, null)
        {
        }

        /// <summary>
        /// This chains to the two-argument (string, Exception) overload with a null name, not to
        /// the (string, string) one.
        /// </summary>
        public StoreKindUnknownException(Exception innerException)
            : this(null, innerException)
        {
        }

        public StoreKindUnknownException(string storeName, Exception innerException)
            : this(storeName, messageDefault, innerException)
        {
        }

        public StoreKindUnknownException(string storeName, string message, Exception innerException)
            : base(message, innerException)
        {
            this.StoreName = storeName;
        }

        protected StoreKindUnknownException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The store name is restored under the same expression-derived key that GetObjectData
            // writes.
            this.StoreName = info.GetValue(() => this.StoreName);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(() => this.StoreName);

            base.GetObjectData(info, context);
        }
    }

    #endregion Outlook API-specific exceptions

    #region Archiving service exceptions

    /// <summary>
    /// The exception that is thrown to signal that an operation involving a specific Archiving service failed.
    /// </summary>
    [Serializable]
    public abstract class ServiceRelatedException : AddinException
    {
        /// <summary>
        /// This abstract base lets callers catch any service-side failure without matching each
        /// specific type.
        /// </summary>
        public ServiceRelatedException(string message) : this(message, null) { }

        public ServiceRelatedException(string message, Exception innerException) : base(message, innerException) { }

        protected ServiceRelatedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The exception that is thrown to signal that an operation failed because the client or and external client closed the current dialog.
    /// </summary>
    [Serializable]
    public class DialogClosedException : AddinException
    {
        /// <summary>
        /// DialogClosedException has no ILocalizableException, so any UI that shows
        /// LocalizedMessage cannot use it.
        /// </summary>
        private const string messageDefault = "The dialog window has been closed.";

        public DialogClosedException()
            : this(messageDefault)
        {
        }

        public DialogClosedException(string message)
            : this(message, null)
        {
        }

        public DialogClosedException(Exception innerException)
            : this(messageDefault, innerException)
        {
        }

        public DialogClosedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DialogClosedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown to signal that an operation involving a specific Archiving service failed due to a communication-related error.
    /// </summary>
    [Serializable]
    public class ServiceCommunicationException : ServiceRelatedException, ILocalizableException
    {
        private const string messageDefault = "An error occurred while communicating with the LANDETRO Archiver server.";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public virtual string LocalizedMessage
        {
            get
            {
                // The resource key is ServiceException, not the class name; subclasses override it
                // with more specific text.
                return Core.Properties.ErrorResources.ServiceException;
            }
        }

        public ServiceCommunicationException() : this(messageDefault) { }

        public ServiceCommunicationException(string message) : this(message, null) { }

        public ServiceCommunicationException(Exception innerException) : this(messageDefault, innerException) { }

        public ServiceCommunicationException(string message, Exception innerException) : base(message, innerException) { }

        protected ServiceCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The exception that is thrown to signal that an operation involving a specific Archiving service failed due to a external service being temporarily unavailable.
    /// </summary>
    [Serializable]
    public class ServerUnavailableException : ServiceCommunicationException, ILocalizableException
    {
        private const string messageDefault = "The LANDETRO Archiver server has indicated that it is temporarily unavailable.";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public override string LocalizedMessage
        {
            // These subclasses override the virtual LocalizedMessage, so code typed as
            // ServiceCommunicationException still shows the specific text.
            get
            {
                return Core.Properties.ErrorResources.ServerUnavailableException;
            }
        }

        public ServerUnavailableException() : this(messageDefault) { }

        public ServerUnavailableException(string message) : this(message, null) { }

        public ServerUnavailableException(Exception innerException) : this(messageDefault, innerException) { }

        public ServerUnavailableException(string message, Exception innerException) : base(message, innerException) { }

        protected ServerUnavailableException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The exception that is thrown to signal that an operation involving a specific Archiving service failed due to a external service internal issue.
    /// </summary>
    [Serializable]
    public class ServerInternalException : ServiceCommunicationException, ILocalizableException
    {
        private const string messageDefault = "An internal server error has occurred on the LANDETRO Archiver server.";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public override string LocalizedMessage
        {
            get
            {
                return Core.Properties.ErrorResources.ServerInternalException;
            }
        }

        public ServerInternalException() : this(messageDefault) { }

        public ServerInternalException(string message) : this(message, null) { }

        public ServerInternalException(Exception innerException) : this(messageDefault, innerException) { }

        public ServerInternalException(string message, Exception innerException) : base(message, innerException) { }

        protected ServerInternalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The exception that is thrown to signal that an operation involving a specific Archiving service failed due to a communication timeout.
    /// </summary>
    [Serializable]
    public class ServiceTimeoutException : ServiceCommunicationException, ILocalizableException
    {
        /// <summary>
        /// Timeouts derive from ServiceCommunicationException, so a catch for communication errors
        /// also catches timeouts, unavailability and internal errors.
        /// </summary>
        private const string messageDefault = "The client timed out while waiting for a reply from the server.";

        /// <summary>
        /// The resource-based exception message.
        /// </summary>
        public override string LocalizedMessage
        {
            get
            {
                return Core.Properties.ErrorResources.ServiceTimeoutException;
            }
        }

        public ServiceTimeoutException() : this(messageDefault) { }

        public ServiceTimeoutException(string message) : this(message, null) { }

        public ServiceTimeoutException(Exception innerException) : this(messageDefault, innerException) { }

        public ServiceTimeoutException(string message, Exception innerException) : base(message, innerException) { }

        protected ServiceTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    #endregion Archiving service exceptions
}
