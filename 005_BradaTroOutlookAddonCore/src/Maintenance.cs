/*
 * Base for background passes that walk Outlook message stores and the folders under each store's
 * IPM root, handing each folder's items to a subclass's DoAction. IterateStores chooses which
 * stores to enter, then IterateFolders walks each chosen store's folders with a pause before each
 * one. CurrentState is the shared stop flag: Stop sets it to Stopped, the walk callbacks then
 * return false, and Stop blocks on stopWaitHandle until something else sets it. Three switches are
 * read lazily from appSettings.
 */
using Redemption;
using System;
using System.Threading;
using System.Diagnostics;

namespace BradaTro.Outlook.Addon.Core
{
    public abstract class Maintenance
    {
        #region Protected fields

        protected const string traceCat = "Outlook.Addon.Maintenance";

        /// <summary>
        /// Names of the folder and store now being walked, overwritten at each step so they always
        /// hold the latest one.
        /// </summary>
        protected string CurrentFolder = string.Empty;
        protected string CurrentStore = string.Empty;
        protected string CurrentStoreEntryID = string.Empty;

        /// <summary>
        /// Both events start unsignalled and auto-reset, and this class never sets them, so Stop
        /// and Finish return only after a Set elsewhere.
        /// </summary>
        protected AutoResetEvent stopWaitHandle = new AutoResetEvent(false);
        protected AutoResetEvent finishedWaitHandle = new AutoResetEvent(false);

        #endregion

        #region Volatile Fields

        /// <summary>
        /// Volatile so a Stop on another thread is seen by the walking thread's checks without a
        /// lock.
        /// </summary>
        private volatile ProcessState currentState;

        #endregion

        #region Properties
         
        public ProcessState CurrentState 
        {
            get { return currentState; }
            set { currentState = value; }
        }

        /// <summary>
        /// Each switch is read and traced on first access only; later changes to appSettings are
        /// not picked up.
        /// </summary>
        public static bool IsHousekeepingEnabled 
        {
            get { return isHousekeepingEnabled.Value; }
        }

        public static bool IsUpdateLocalStateEnabled 
        {
            get { return isUpdateLocalStateEnabled.Value; }
        }

        public static bool IsPublicFolderAllowed 
        {
            get { return isPublicFolderAllowed.Value; }
        }

        #endregion

        #region Static Lazy Loaded properties

        static Lazy<bool> isHousekeepingEnabled = new Lazy<bool>(() =>
        {
            bool enabled;
            // A missing or unparsable value falls back to true here, while PublicFolderAllowed
            // falls back to false.
            if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["HousekeepingEnabled"], out enabled))
                enabled = true;
            Trace.WriteLine(String.Format("  Maintenance - Housekeeping process enabled [{0}]", enabled), traceCat);
            return enabled;
        });

        static Lazy<bool> isUpdateLocalStateEnabled = new Lazy<bool>(() =>
        {
            bool enabled;
            if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["UpdateLocalStateEnabled"], out enabled))
                enabled = true;
            Trace.WriteLine(String.Format("  Maintenance - UpdateLocalState process enabled [{0}]", enabled), traceCat);
            return enabled;
        });

        static Lazy<bool> isPublicFolderAllowed = new Lazy<bool>(() =>
        {
            bool enabled;
            if (!bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["PublicFolderAllowed"], out enabled))
                enabled = false;
            Trace.WriteLine(String.Format("  Maintenance - Public Folders allowed [{0}]", enabled), traceCat);
            return enabled;
        });

        #endregion

        #region Virtual and Abstract methods

        /// <summary>
        /// Called once per visited folder with that folder's items. An UnauthorizedAccessException
        /// it throws is dropped silently; any other exception is traced and the walk goes on.
        /// </summary>
        protected abstract void DoAction(RDOItems items);

        /// <summary>
        /// Waits with no timeout, so it returns true once finishedWaitHandle is set.
        /// </summary>
        public bool Finish()
        {
            return finishedWaitHandle.WaitOne();
        }

        public virtual bool Stop()
        {
            Trace.WriteLine("  Maintenance - Stop signal received", traceCat);
            currentState = ProcessState.Stopped;
            return stopWaitHandle.WaitOne();
        }

        /// <summary>
        /// Timeout is in seconds; this returns false if stopWaitHandle is not set within it.
        /// </summary>
        public virtual bool Stop(int timeout)
        {
            Trace.WriteLine("  Maintenance - Stop signal received", traceCat);
            currentState = ProcessState.Stopped;
            return stopWaitHandle.WaitOne(TimeSpan.FromSeconds(timeout));
        }

        protected virtual void IterateFolders(RDOFolder rootFolder)
        {
            // Read once per walk. The sleep runs before every folder, including the root, so 50
            // folders add 50 delays.
            var delayValue = RegistryReader.Current.DelayValue.Value;

            rootFolder.ForeachDescendantAndSelf(folder =>
            {
                try
                {
                    Thread.Sleep(delayValue);
                    CurrentFolder = folder.Name;
                    Trace.WriteLine(String.Format("Processing Folder [{0}] ", CurrentFolder), traceCat);

                    folder.Items.UsingComObject(items => this.DoAction(items));
                }
                catch (UnauthorizedAccessException) 
                {
                    //unauthorized exceptions are expected
                }
                catch (Exception error)
                {
                    Trace.WriteLine(String.Format("Error: Failed with [{0}]", error.ToString()), traceCat);
                    //discard any error
                }

                // Checked after every folder, failed ones included, so a Stop during DoAction
                // takes effect once that folder ends.
                return (currentState != ProcessState.Stopped);
            });
        }

        protected virtual void IterateStores(RDOStores stores)
        {
            stores.Foreach(store =>
            {
                CurrentStore = store.Name;
                Trace.WriteLine(String.Format("Processing Store [{0}] ", CurrentStore), traceCat);
                // Unknown stores are skipped, and public folder stores are entered only when
                // allowed; the stop check below still runs for skipped stores.
                if (store.StoreKind != TxStoreKind.skUnknown)
                {
                    if (store.StoreKind != TxStoreKind.skPublicFolders || IsPublicFolderAllowed)
                    {
                        store.IPMRootFolder.UsingComObject(this.IterateFolders);
                    }
                }
                // Returning false here skips the remaining stores once Stop has set the state;
                // Foreach traces a failing store and goes on, so it does not end the walk.
                return (currentState != ProcessState.Stopped);
            }, reportArchiveAssistantError: false);
        }

        #endregion
    }
}
