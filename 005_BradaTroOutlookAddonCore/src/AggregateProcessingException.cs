namespace BradaTro.Outlook.Addon.Core
{
    #region Using Directives

    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using System.Linq.Expressions;

    #endregion

    /// <summary>
    /// Represents the exception that is an aggregate of other exceptions pertaining to archive entry processing.
    /// </summary>
    [Serializable]
    public class AggregateProcessingException : AddinException, ILocalizableException
    {
        #region Constants

        /// <summary>
        /// Default exception message.
        /// </summary>
        private const string messageDefault = "The archiving operation encountered some errors while processing the messages.";

        #endregion

        #region Properties

        /// <summary>
        /// Gets the affected archive entries.
        /// </summary>
        public ArchivingEntry[] ArchivingEntries { get; private set; }

        /// <summary>
        /// Gets the total errors count.
        /// </summary>
        public int TotalErrorsCount { get; private set; }

        /// <summary>
        /// Gets the archiving errors count.
        /// </summary>
        public int ArchivingErrorsCount { get; private set; }

        /// <summary>
        /// Gets the local state update errors counts.
        /// </summary>
        public IDictionary<DeletionPolicies, int> LocalStateUpdateErrorsCounts { get; private set; }

        /// <summary>
        /// Gets a localized message for the exception.
        /// </summary>
        public virtual string LocalizedMessage
        {
            // The message is rebuilt from the entries on each read, so it follows the current
            // resource culture.
            get { return this.GetLocalizedMessage(); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateProcessingException"/> class.
        /// </summary>
        public AggregateProcessingException()
            : this(AggregateProcessingException.messageDefault)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateProcessingException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public AggregateProcessingException(string message) 
            : this(message, null)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateProcessingException"/> class.
        /// </summary>
        /// <param name="archivingEntries">The archiving entries.</param>
        public AggregateProcessingException(IEnumerable<ArchivingEntry> archivingEntries) 
            : this(AggregateProcessingException.messageDefault, archivingEntries)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateProcessingException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="archivingEntries">The archiving entries.</param>
        public AggregateProcessingException(string message, IEnumerable<ArchivingEntry> archivingEntries) 
            : base(message) 
        {
            // A null sequence is treated as empty, giving zero for every count.
            if (archivingEntries == null)
                archivingEntries = Enumerable.Empty<ArchivingEntry>();

            // The entries are copied into an array, so later changes to the source sequence do not
            // change the counts.
            this.ArchivingEntries = archivingEntries.ToArray();

            this.UpdateErrorCounts();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateProcessingException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected AggregateProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Only the entries are serialized; the counts are recomputed from them, so they never
            // disagree with the entries.
            this.ArchivingEntries = info.GetValue(() => this.ArchivingEntries);

            this.UpdateErrorCounts();
        }

        #endregion

        #region Methods

        /// <summary>
        /// When overridden in a derived class, sets the System.Runtime.Serialization.SerializationInfo
        /// with information about the exception.
        /// </summary>
        /// <param name="info">
        /// The System.Runtime.Serialization.SerializationInfo that holds the serialized
        /// object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        /// The System.Runtime.Serialization.StreamingContext that contains contextual
        /// information about the source or destination.
        /// </param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(() => this.ArchivingEntries);

            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Updates the error counts.
        /// </summary>
        protected void UpdateErrorCounts()
        {
            // Every entry counts as one error, whatever its ProcessingError is, including null.
            this.TotalErrorsCount = this.ArchivingEntries.Length;

            var localStateUpdateErrors = (
                from archivingEntry in this.ArchivingEntries
                let error = archivingEntry.ProcessingError
                where error is LocalStateUpdateException
                select (LocalStateUpdateException)error)
                .ToList();

            // Archiving errors are every entry whose error is not a LocalStateUpdateException.
            // Example: 5 entries, 2 of them local-state failures, give 3.
            this.ArchivingErrorsCount = (this.TotalErrorsCount - localStateUpdateErrors.Count);

            // Grouped by the policy that failed. A policy with no failures has no dictionary key,
            // which is why readers use TryGetValue.
            var localStateUpdateErrorsGroupings = (
                from localStateUpdateError in localStateUpdateErrors
                group localStateUpdateError by localStateUpdateError.LocalDeletionPolicy)
                .ToList();

            this.LocalStateUpdateErrorsCounts = localStateUpdateErrorsGroupings
                .ToDictionary(
                    localStateUpdateErrorsGrouping => localStateUpdateErrorsGrouping.Key,
                    localStateUpdateErrorsGrouping => localStateUpdateErrorsGrouping.Count());
        }

        /// <summary>
        /// Gets the localized message.
        /// </summary>
        /// <returns>The localized message.</returns>
        protected string GetLocalizedMessage()
        {
            // The header comes first, then the archiving count, the per-policy counts, and finally
            // one shared detail message, if there is one.
            var localizedMessage = Properties.ErrorResources.AggregateProcessingException;

            this.AppendArchivingErrorsCount(ref localizedMessage);

            this.AppendLocalStateUpdateErrorsCounts(ref localizedMessage);

            this.PromoteLocalizableProcessingError(ref localizedMessage);

            return localizedMessage;
        }

        /// <summary>
        /// Promotes the localizable processing error.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>True if such an error was promoted successfully. False otherwise.</returns>
        private bool PromoteLocalizableProcessingError(ref string message)
        {
            // This query is lazy and is re-evaluated by each Count, Distinct and First below.
            var localizableProcessingErrorMessages = this.ArchivingEntries
                .Select(archivingEntry => archivingEntry.ProcessingError)
                .OfType<ILocalizableException>()
                .Select(localizableError => localizableError.LocalizedMessage);

            // A detail is promoted only if every entry carries a localizable error and all of them
            // give the same text. Example: 3 entries with an identical message append it once; if
            // one entry differs, or has a non-localizable error, nothing is appended.
            if (localizableProcessingErrorMessages.Count() != this.ArchivingEntries.Count())
                return false;

            // With no entries, both counts above are 0, and this check then returns false, so
            // nothing is appended.
            if (localizableProcessingErrorMessages.Distinct().Count() != 1)
                return false;

            var firstLocalizableProcessingErrorMessage = localizableProcessingErrorMessages.First();

            message += Environment.NewLine + firstLocalizableProcessingErrorMessage;

            return true;
        }

        /// <summary>
        /// Appends the archiving errors count.
        /// </summary>
        /// <param name="message">The message.</param>
        private void AppendArchivingErrorsCount(ref string message)
        {
            var archivingErrorCount = this.ArchivingErrorsCount;

            // A zero count adds no line.
            if (archivingErrorCount > 0)
                message += Environment.NewLine + string.Format(Properties.ErrorResources.AggregateProcessingException_ArchivingErrorsCount, archivingErrorCount);
        }

        /// <summary>
        /// Appends the local state update errors counts.
        /// </summary>
        /// <param name="message">The message.</param>
        private void AppendLocalStateUpdateErrorsCounts(ref string message)
        { 
            var localStateUpdateErrorsCounts = this.LocalStateUpdateErrorsCounts;

            int deleteImmediatelyErrorsCount;

            // Lines are added in a fixed order: delete immediately, then delete after days, then
            // removal from the primary folder for DeleteNever.
            if (localStateUpdateErrorsCounts.TryGetValue(DeletionPolicies.DeleteImmediately, out deleteImmediatelyErrorsCount))
            {
                if (deleteImmediatelyErrorsCount > 0)
                    message += Environment.NewLine + string.Format(Properties.ErrorResources.AggregateProcessingException_LocalStateUpdateErrorsCount_DeleteImmediately, deleteImmediatelyErrorsCount);
            }

            int deleteAfterDaysErrorsCount;

            if (localStateUpdateErrorsCounts.TryGetValue(DeletionPolicies.DeleteAfterDays, out deleteAfterDaysErrorsCount))
            {
                if (deleteAfterDaysErrorsCount > 0)
                    message += Environment.NewLine + string.Format(Properties.ErrorResources.AggregateProcessingException_LocalStateUpdateErrorsCount_DeleteAfterDays, deleteAfterDaysErrorsCount);
            }

            int deleteNeverErrorsCount;

            if (localStateUpdateErrorsCounts.TryGetValue(DeletionPolicies.DeleteNever, out deleteNeverErrorsCount))
            {
                if (deleteNeverErrorsCount > 0)
                    message += Environment.NewLine + string.Format(Properties.ErrorResources.AggregateProcessingException_LocalStateUpdateErrorsCount_DeleteNever, deleteNeverErrorsCount);
            }
        }
        #endregion
    }
}
