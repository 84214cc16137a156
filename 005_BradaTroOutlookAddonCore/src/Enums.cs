/*
 * Declares the enumerations that name the states, phases and options used across the archiving
 * code.
 */
namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Assistant states cover idle, running and completed for the one-time and re-import runs, plus
    /// ongoing and paused.
    /// </summary>
    public enum ArchiveAssistantState
    {
        Idle,
        RunningOneTime,
        RunningReImport,
        RunningOnGoing,
        CompletedOneTime,
        CompletedReImport,
        Paused
    }

    /// <summary>
    /// Phases are declared in pipeline order, from initialization through hashing and content
    /// upload to completion. Their numeric values 0 to 7 follow declaration order.
    /// </summary>
    public enum ArchiveProgressPhase
    {
        Initialization,
        TestClient,
        MessageEnumeration,
        MessageHashGeneration,
        MessageHashUploading,
        MessageContentGeneration,
        MessageContentUploading,
        Completion
    }

    /// <summary>
    /// Instructs the task processor on how to handle the files deleted flag of an item.
    /// </summary>
    public enum DeletionPolicies
    {
        DeleteNever,
        DeleteImmediately,
        DeleteAfterDays
    }

    public enum EntryKind
    {
        Message,
        File,
        Calendar
    }

    public enum FolderKind
    {
        Folder,
        Root,
        Inbox,
        SentItems,
        DeletedItems,
        CalendarItems
    }

    /// <summary>
    /// The four members are every pairing of anonymous or Windows authentication with HTTP or
    /// HTTPS.
    /// </summary>
    public enum ServiceEndpointOption
    {
        AnonymousHttp,
        AnonymousHttps,
        WindowsHttp,
        WindowsHttps
    }

    public enum UpdateFlagsState
    {
        Running,
        Updated
    }

    public enum ArchiveWhat
    {
        Items,
        Folder,
        Files
    }

    /// <summary>
    /// Cancel is 0, so a default IncludeSubfoldersResult reads as Cancel.
    /// </summary>
    public enum IncludeSubfoldersResult
    {
        Cancel,
        Yes,
        No
    }

    public enum ProcessState
    {
        Idle,
        Started,
        Stopped,
        Paused
    }
}
