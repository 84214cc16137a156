#define TRACE
using System;
using System.IO;
using BradaTro.ArchiveAssistant.Base;
using BradaTro.ArchiveAssistant.Elements;
using BradaTro.ConfigurationService.Base;
using BradaTro.WCF.Base;
using System.Collections.Generic;
using System.Runtime.Remoting.Contexts;
using BradaTro.ConfigurationService;
using System.Diagnostics;
using LANDETRO.VSS;

namespace BradaTro.ArchiveAssistant
{
    public class Status : WCFServiceBase, IStatus, IServiceBaseCommon
    {
        private const string Cat = "ArchiveAssistantStatus";
        private const string StatusFile = "AAStatus.xml";
        private VssWriterListener vssWriterListener;

        #region Public Properties
        private UserStatus userStatus;
        public UserStatus UserStatus
        {
            get
            {
                // Lazy load: the first access reads the file and merges settings from the
                // configuration service; an empty UserStatus is used when no file is found or
                // loading fails.
                if (userStatus == null)
                {
                    // let us load it
                    userStatus = Load();
                    if (userStatus == null)
                    {
                        Debug(" No User status found on disk");
                        userStatus = new UserStatus();
                    }
                    else
                    {
                        Debug(" User status loaded from disk");
                    }
                }
                return userStatus;
            }
            set
            {
                userStatus = value;
            }
        }
        private string dataPath = "Data";

        #endregion

        #region Constructor

        public Status()
            : base()
        {
            TraceCategory = Cat;
        }

        #endregion

        #region IStatus Members

        public override bool Init(string ConfigDir)
        {
            Debug(">>Init: initialize [{0}]", ConfigDir);
            // dataPath stays the relative "Data" folder until Init sets it, so the status file's
            // location depends on Init running first.
            dataPath = ConfigDir;

            Debug(" Init: starting VSS ");
            vssWriterListener = new VssWriterListener(Cat, "LANDETRO.MailArchiver.Core");

            Debug("<<Init: ", ConfigDir);

            return true;
        }

        public override void UnInit()
        {
            if (vssWriterListener != null)
            {
                vssWriterListener.Stop();
            }

            Debug("UnInit");
        }

        // Save this status for the user
        public bool Save(User user)
        {
            bool result = false;
            // find if this user already exists in the collection

            int userPos = UserStatus.Users.BinarySearch(user);
            // This stamp only reaches the stored record when the user is new; an existing record
            // gets its own stamp below.
            user.LastClientAccess = DateTime.Now;

            // BinarySearch returns the bitwise complement of the insertion point when the user is
            // absent, so ~userPos keeps Users sorted for the next search. Adding users any other
            // way breaks later lookups.
            if (userPos < 0)
            {
                // user not found, add this user to the sorted collection (that is where '~' comes)
                UserStatus.Users.Insert(~userPos, user);
            }
            else
            {
                // user was found, sync with the existing user
                UserStatus.Users[userPos].DisplayName = user.DisplayName ?? UserStatus.Users[userPos].DisplayName;
                UserStatus.Users[userPos].LastClientAccess = user.LastClientAccess;
                UserStatus.Users[userPos].Message = user.Message ?? UserStatus.Users[userPos].Message;
                UserStatus.Users[userPos].ProcessedMbxs = user.ProcessedMbxs ?? UserStatus.Users[userPos].ProcessedMbxs;
                UserStatus.Users[userPos].Settings = user.Settings ?? UserStatus.Users[userPos].Settings;
                // None means "not reported", so it keeps the stored status instead of
                // overwriting it; every other value replaces it.
                UserStatus.Users[userPos].CurrentStatus = user.CurrentStatus == ArchiveStatus.None ? UserStatus.Users[userPos].CurrentStatus : user.CurrentStatus;
                UserStatus.Users[userPos].TotalImported = user.TotalImported ?? UserStatus.Users[userPos].TotalImported;
                UserStatus.Users[userPos].TotalMbxs = user.TotalMbxs ?? UserStatus.Users[userPos].TotalMbxs;
                UserStatus.Users[userPos].LastClientAccess = DateTime.Now;
            }

            try
            {
                Debug(">>Save start");
                // UserStatus never returns null because its getter builds an empty UserStatus when
                // nothing loads, so this branch only runs if the setter was given null.
                if (UserStatus == null)
                {
                    Debug("<<Save failed since data is null..exiting");
                    return result;
                }

                result = SaveToFile();
            }
            catch (Exception ex)
            {
                Debug("Error: <<Save failed with {0}", ex.ToString());
            }

            return result;
        }

        // Load the status for all the users
        public UserStatus Load()
        {
            try
            {
                Debug(">>Load start");
                // Load assigns the field directly, so calling it again replaces the in-memory
                // status, including any unsaved changes.
                userStatus = Utility.LoadFile<UserStatus>(Path.Combine(dataPath, StatusFile));
                Debug("  Merging settings information using CS");

                // get the CS settings data
                MergeStatusCS(userStatus);
                Debug("<<Load status file loaded");
            }
            catch (Exception ex)
            {
                Debug("Error: <<Load failed with {0}", ex.ToString());
            }

            return userStatus;
        }

        public bool Remove(string userGuid)
        {
            bool result = false;
            // Guid matching is an exact, case-sensitive string comparison.
            User match = UserStatus.Users.Find(user => user.Guid == userGuid);

            if (match == null)
            {
                Debug("Warning: No user found with guid {0}", userGuid);
                return result;
            }

            try
            {
                UserStatus.Users.Remove(match);
                result = SaveToFile();
                Debug("User with guid {0} removed", userGuid);
            }
            catch (Exception ex)
            {
                Debug("Error: Could not remove user with guid {0} with {1}", userGuid, ex.ToString());
                // Unlike Save, which logs and returns false, Remove rethrows. The user may already
                // be gone from memory even though the file was not updated.
                throw;
            }

            return result;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Save to xml, also has logic to listen to vss messages
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        private bool SaveToFile()
        {
            bool result = false;

            // VSS Code: The following code should almost always be added if we are writing to disk. Please make sure that this code is added in
            //           any code which writes to disk. This is only useful when we are a vss aware program, for example, Mail Archiver
            //           server, Archive assistant etc. Modify the function name etc based on your solution
            using (var part = vssWriterListener.CheckVssParticipation())
            {
                // While a shadow copy is shutting down, no write is made and false is returned.
                // The in-memory change from Save or Remove stays and is written by the next
                // successful save.
                if (part.Equals(VssWriterListener.VssParticipation.ShutdownInProgress))
                {
                    // Shutdown is in progress, do not Add/Update/Delete/Remove etc until shutdown is complete.
                    Debug("Error: Save aborted as shutdown is in progress.");
                    return result;
                }

                result = Utility.SaveFile<UserStatus>(Path.Combine(dataPath, StatusFile), UserStatus);
                Debug("<<Save: status file saved");
            }

            return result;
        }

        /// <summary>
        /// Merge the data from CS
        /// </summary>
        /// <param name="status">The status info</param>
        private void MergeStatusCS(UserStatus status)
        {
            CSClient export = new CSClient();
            CSImport import = new CSImport(export.Import);

            ImportUser[] usersCS = import.Users;

            // A missing user list from the configuration service leaves every stored Settings
            // value as loaded.
            if (usersCS == null || status == null)
            {
                // nothing to merge
                return;
            }

            foreach (User user in status.Users)
            {
                // Null means the configuration service does not know this user; that user keeps
                // its stored Settings value.
                bool? yes = import.IsUserAssignedDefaultSettings(user.Guid);
                if (!yes.HasValue)
                {
                    // user not found in CS
                    Trace.WriteLine(string.Format("Warning: Could not find user with {0} in CS", user.Guid), TraceCategory);
                    continue;
                }

                // true maps to "Default", false to "Custom".
                user.Settings = yes.Value == true ? "Default" : "Custom";
            }
            // Dispose is skipped on the early return above and when an exception is thrown; Load
            // catches that exception and still returns the unmerged status.
            export.Dispose();
        }

        #endregion

        void BradaTro.WCF.Base.IServiceBaseCommon.Alive()
        {
            base.Alive();
        }
    }
}
