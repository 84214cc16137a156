using BradaTro.GARMETIX.Agent.LocalCache.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// An Action that will be processed by the agent
    /// </summary>
    public class ArchivingAction
    {
        /// <summary>
        /// Set by the subclass constructor or the caller; only the icon overlay action sets it
        /// itself, so a CommitArchivingAction keeps the enum's default value until someone assigns
        /// it.
        /// </summary>
        public ArchivingActionType Type { get; set; }
    }

    /// <summary>
    /// Hash(Checksum) request + insertion into the local list request
    /// </summary>
    public class CommitArchivingAction : ArchivingAction
    {
        /// <summary>
        /// The local file
        /// </summary>
        public GARMETIXFile LocalCacheItem { get; set; }
        /// <summary>
        /// last modified date of the local file
        /// </summary>
        public System.DateTime LastModified { get; set; }
        /// <summary>
        /// Destination path of the file
        /// </summary>
        public GARMETIXPath Path { get; set; }
        /// <summary>
        /// the chec-sum of the file
        /// </summary>
        public string Hash { get; set; }
    }

    /// <summary>
    /// Updates the Icon overlays
    /// </summary>
    public class UpdateIconOverlayArchivingAction : ArchivingAction
    {
        public UpdateIconOverlayArchivingAction()
        {
            // Fixing the type here lets the processor dispatch on Type without checking the
            // runtime class.
            this.Type = ArchivingActionType.UpdateIconOverlay;
        }
        /// <summary>
        /// key is the file path in destination, value is the file path in local
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> ChangedOverlayDirs { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until the creator assigns a list.
        /// </summary>
        public System.Collections.Generic.List<GARMETIXFile> LocalFiles { get; set; }
    }
}
