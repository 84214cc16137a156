/*
 * Describes an archiving action, tagged with the DeleteFolders type, that carries a sync folder
 * and a list of local files.
 */
using System;
using System.Collections.Generic;
using BradaTro.GARMETIX.Agent.LocalCache;
using BradaTro.GARMETIX.Agent.LocalCache.Base;

namespace BradaTro.GARMETIX.Agent.Core
{
    public class DeleteFoldersArchivingAction : ArchivingAction
    {
        /// <summary>
        /// The Sync Folder to sync
        /// </summary>
        public SyncFolder SyncFolder { get; set; }

        public List<GARMETIXFile> LocalFiles { get; set; }

        public DeleteFoldersArchivingAction()
            : base()
        {
            // Sets the type tag after the base constructor has run.
            this.Type = ArchivingActionType.DeleteFolders;
        }
    }
}
