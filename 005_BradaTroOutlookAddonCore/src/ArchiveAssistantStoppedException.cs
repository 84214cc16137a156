/*
 * Exception type for a stopped Archive Assistant process. The parameterless constructor passes a
 * fixed default text to the message constructor, and the protected constructor rebuilds the
 * exception during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace BradaTro.Outlook.Addon.Core
{
    public class ArchiveAssistantStoppedException : Exception
    {
        private const String messageDefault = "The Archive Assistant process was stopped.";

        public ArchiveAssistantStoppedException(String errorMessage)
            : base(errorMessage)
        {
        }

        public ArchiveAssistantStoppedException(String errorMessage, Exception innerExc)
            : base(errorMessage, innerExc)
        {
        }

        protected ArchiveAssistantStoppedException(SerializationInfo si, StreamingContext sc)
            : base(si, sc)
        {
        }

        public ArchiveAssistantStoppedException()
            : this(messageDefault)
        {
        }
    }
}
