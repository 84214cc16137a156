using System;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// Contains arguments of the event that is raised when the server settings are changed
    /// </summary>
    public class ServerSettingsChangedEventArgs : EventArgs
    {
        private BradaTro.Web.Services.Base.FileArchiveAssistantInitData oldSettings;
        private BradaTro.Web.Services.Base.FileArchiveAssistantInitData newSettings;
        /// <summary>
        /// Both snapshots are kept so handlers can compare what changed; the pair cannot be altered
        /// after the event is raised.
        /// </summary>
        public ServerSettingsChangedEventArgs(BradaTro.Web.Services.Base.FileArchiveAssistantInitData oldSettings, BradaTro.Web.Services.Base.FileArchiveAssistantInitData newSettings)
        {
            this.oldSettings = oldSettings;
            this.newSettings = newSettings;
        }
        /// <summary>
        /// The old server settings
        /// </summary>
        public BradaTro.Web.Services.Base.FileArchiveAssistantInitData OldSettings { get { return this.oldSettings; } }
        /// <summary>
        /// The new settings
        /// </summary>
        public BradaTro.Web.Services.Base.FileArchiveAssistantInitData NewSettings { get { return this.newSettings; } }
    }
}
