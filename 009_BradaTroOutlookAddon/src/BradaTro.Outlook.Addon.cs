/*
 * Hosts an Outlook add-in built on Add-in Express. It registers the module with COM, prepares
 * trace logging, settings and culture at startup, and builds two ArchivingCoordinator instances:
 * one serves the buttons and menus, and the other is handed to the archive assistant. Click
 * handlers take the active explorer selection, inspector item or folder and pass it to the
 * coordinator, each inside ErrorCatcher.Execute. Determine methods return null when there is
 * nothing to judge, and the matching Update methods apply only non-null results. The context-menu
 * checks cache their target in itemContextMenuTarget or folderContextMenuTarget, and a later click
 * reads that cache.
 */
namespace BradaTro.Outlook.Addon
{
    using System;
    using System.IO;
    using System.ComponentModel;
    using System.Collections.Generic;
    using AddinExpress.MSO;
    using System.Runtime.InteropServices;
    using SysDiag = System.Diagnostics;
    using Microsoft.Office.Interop.Outlook;
    using Outlook = Microsoft.Office.Interop.Outlook;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using System.Reflection;
    using System.Linq;
    using Core;
    using WcfClient;
    using Microsoft.Win32;
    using LANDETRO.Common;

    /// <summary>
    /// Represents the entry point for the BradaTro.Outlook.Addon add-in implemented using the Add-in Express Add-in Module
    /// </summary>
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Creates the container on the first request and returns that same instance on every later
        /// call.
        /// </summary>
        public override IContainer GetContainer()
        {
            if (components == null)
            {
                components = new Container();
            }
            return components;
        }

        /// <summary>
        /// Runs during COM registration of the assembly and leaves all registration work for type t
        /// to Add-in Express; AddinUnregister below mirrors it for removal.
        /// </summary>
        [ComRegisterFunction()]
        public static void AddinRegister(Type t)
        {
            ADXAddinModule.ADXRegister(t);
        }

        [ComUnregisterFunction()]
        public static void AddinUnregister(Type t)
        {
            ADXAddinModule.ADXUnregister(t);
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        /// <summary>
        /// The AddinModule instance associated with the current add-in connector instance
        /// </summary>
        public static new AddinModule CurrentInstance
        {
            get
            {
                // Uses `as`, so a current module that is not an AddinModule yields null instead of
                // throwing.
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Provides strongly-typed access to HostApplication
        /// </summary>
        public _Application OutlookApp
        {
            get
            {
                // Null when the host object is not an Outlook _Application; OutlookApplication
                // below passes that null through its own `as` cast.
                return HostApplication as _Application;
            }
        }

        /// <summary>
        /// Convenience member for accessing the Outlook Application object.
        /// </summary>
        public Application OutlookApplication
        {
            get
            {
                return OutlookApp as Application;
            }
        }

        /// <summary>
        /// The host Outlook's version, read once.
        /// </summary>
        private Version OutlookVersion
        {
            // Reads the version only while outlookVersion is still null and caches the result, so
            // later reads cost nothing.
            get { return outlookVersion ?? (outlookVersion = OutlookApp.GetVersion()); }
        }

        /// <summary>
        /// Coordinator behind every button and context-menu action; it is assigned in
        /// addinModule_AddinInitialize and stays null until then.
        /// </summary>
        public ArchivingCoordinator ArchivingCoordinator { get; private set; }

        /// <summary>
        /// Second coordinator, built with WcfClientFactoryArchiveAssistant and isManualArchiving
        /// set to false; the shown code only hands it to ArchiveAssistantManager.
        /// </summary>
        public ArchivingCoordinator ArchivingCoordinatorArchiveAssistant { get; private set; }

        /// <summary>
        /// Assigned only when housekeeping is enabled at initialization; otherwise it stays null,
        /// which addinModule_AddinFinalize checks before stopping it.
        /// </summary>
        public ProcessDeletion ProcessDeletion { get; private set; }

        /// <summary>
        /// Null unless the ArchiveAssistantEnabled setting was true at initialization; the Quit
        /// handler checks for null before using it.
        /// </summary>
        public ArchiveAssistantManager ArchiveAssistantManager { get; private set; }

        #region Static Helpers

        /// <summary>
        /// Upgrade, clearing the flag and Save belong together: saving the cleared flag makes later
        /// starts skip the upgrade. Any failure is only traced, so startup continues.
        /// </summary>
        private static void UpgradeSettings()
        {
            try
            {
                if (Properties.Settings.Default.UpgradeSettingsRequired)
                {
                    Properties.Settings.Default.Upgrade();
                    Properties.Settings.Default.UpgradeSettingsRequired = false;
                    Properties.Settings.Default.Save();
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error upgrading settings: " + e, traceCat);
            }
        }

        /// <summary>
        /// Settings overrides take precedence; the UI culture falls back to the Office UI culture
        /// from the registry when no override is set. A culture left null keeps the thread's
        /// current value. Example: OverrideCulture "de-DE" with an empty OverrideUICulture sets
        /// CurrentCulture to de-DE and takes the UI culture from the registry. Both thread
        /// assignments come after every lookup, so an unknown name in either setting throws from
        /// the CultureInfo constructor and leaves both cultures unchanged.
        /// </summary>
        private static void SetCulture()
        {
            try
            {
                CultureInfo optionalCulture = null;
                CultureInfo optionalUICulture = null;
                string overrideCulture = Properties.Settings.Default.OverrideCulture;
                if (!string.IsNullOrWhiteSpace(overrideCulture))
                {
                    optionalCulture = new CultureInfo(overrideCulture);
                }
                string overrideUICulture = Properties.Settings.Default.OverrideUICulture;
                if (!string.IsNullOrWhiteSpace(overrideUICulture))
                {
                    optionalUICulture = new CultureInfo(overrideUICulture);
                }
                if (optionalUICulture == null)
                {
                    optionalUICulture = RegistryReader.Current.OfficeUICulture;
                }
                if (optionalCulture != null)
                {
                    Thread.CurrentThread.CurrentCulture = optionalCulture;
                }
                if (optionalUICulture != null)
                {
                    Thread.CurrentThread.CurrentUICulture = optionalUICulture;
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error setting culture." + Environment.NewLine + e, traceCat);
            }
        }

        /// <summary>
        /// Picks one of three captions: no connector version gives the Absent caption, a version at
        /// or above ConnectorMenuMergeVersion gives Merged, and any lower version gives Separate.
        /// There is no try block here; it runs inside the initialize handler's ErrorCatcher.
        /// </summary>
        private void InitializeMenuCaptions()
        {
            Version currentConnectorVersion = RegistryReader.Current.ConnectorVersion;
            archiveExplorerMainMenuPopup.Caption = (currentConnectorVersion == null) ? Properties.MenuResources.archiveExplorerMainMenuPopup_Caption_ConnectorMenuAbsent :
                (currentConnectorVersion >= ConnectorMenuMergeVersion) ? Properties.MenuResources.archiveExplorerMainMenuPopup_Caption_ConnectorMenuMerged :
                Properties.MenuResources.archiveExplorerMainMenuPopup_Caption_ConnectorMenuSeparate;
        }

        private static void LogCurrentCulture()
        {
            Trace.WriteLine("Current culture: " + Thread.CurrentThread.CurrentCulture.Name, traceCat);
        }

        private static void LogCurrentUICulture()
        {
            Trace.WriteLine("Current UI culture: " + Thread.CurrentThread.CurrentUICulture.Name, traceCat);
        }

        /// <summary>
        /// On any failure it falls back to AssemblyMetadata.Empty, so both coordinators can still
        /// be constructed.
        /// </summary>
        private static AssemblyMetadata LoadAssemblyMetadata()
        {
            try
            {
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                return AssemblyMetadata.Load(currentAssembly);
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error loading assembly metadata." + Environment.NewLine + e, traceCat);
                return AssemblyMetadata.Empty;
            }
        }

        /// <summary>
        /// Must run after ArchivingCoordinator is assigned, because Start receives that
        /// coordinator.
        /// </summary>
        private void InitializeMaintenanceHousekeeping()
        {
            if (Maintenance.IsHousekeepingEnabled)
            {
                ProcessDeletion = ProcessDeletion.CreateInstance();
                ProcessDeletion.Start(ArchivingCoordinator);
            }
            else
            {
                Trace.WriteLine("Warning Housekeeping Process is disabled", traceCat);
            }
        }

        /// <summary>
        /// Returns at once unless the ForceDebuglogs setting is on. The DebugLogs folder sits
        /// beside the assembly's code-base path, and Directory.CreateDirectory does nothing when
        /// the folder already exists.
        /// </summary>
        private static void ForceDebuglogs()
        {
            try
            {
                if (!Properties.Settings.Default.ForceDebuglogs)
                {
                    return;
                }
                Assembly currentAssembly = Assembly.GetExecutingAssembly();
                string assemblyPath = DirectoryHelper.GetCodeBaseFilePath(currentAssembly);
                string directoryPath = Path.GetDirectoryName(assemblyPath);
                const string debuglogsDirectoryName = "DebugLogs";
                string debuglogsDirectoryPath = Path.Combine(directoryPath, debuglogsDirectoryName);
                Directory.CreateDirectory(debuglogsDirectoryPath);
                IEnumerable<DirectoryListener> directoryListeners = Trace.Listeners.OfType<DirectoryListener>();
                // Compares directory paths rather than listener instances, so a second call, or a
                // listener already aimed at this folder, does not add a duplicate writer.
                bool useExistingListeners = directoryListeners.Any(directoryListener => PathHelper.AreDirectoryPathsEqual(directoryListener.GetDirectoryPath(), debuglogsDirectoryPath));
                if (!useExistingListeners)
                {
                    DirectoryListener directoryListener = new DirectoryListener(debuglogsDirectoryPath, "TextListener");
                    Trace.Listeners.Add(directoryListener);
                }
            }
            catch (System.Exception e)
            {
                Trace.WriteLine("Error initializing debuglogs." + Environment.NewLine + e, traceCat);
            }
        }

        #endregion

        #region Explorer Window Methods

        private void ArchiveActiveExplorerSelection()
        {
            // The plain Archive buttons pass null as the extra argument; the Archive To variant
            // below calls ArchiveSelectionTo.
            OutlookApplication.UsingActiveExplorerSelection(selection =>
            {
                // Uses the CreateFrom overload without a timeout and materializes the result with
                // ToList, so the coordinator receives every selected item as a concrete list.
                ArchivingCoordinator.ArchiveSelection(FactoryOutlookArchivingEntry.CreateFrom(selection).ToList<ArchivingEntry>(), null);
            });
        }

        private void ArchiveActiveInspectorCurrentItem()
        {
            OutlookApplication.UsingActiveInspectorCurrentItem(currentItem =>
            {
                ArchivingEntry entry = FactoryOutlookArchivingEntry.CreateFrom(currentItem, @"0");
                ArchivingCoordinator.ArchiveItem(entry, null, null);
            });
        }

        private void ArchiveActiveExplorerSelectionTo()
        {
            OutlookApplication.UsingActiveExplorerSelection(selection =>
            {
                // Same source as ArchiveActiveExplorerSelection, but routed to ArchiveSelectionTo,
                // which takes only the entries.
                ArchivingCoordinator.ArchiveSelectionTo(FactoryOutlookArchivingEntry.CreateFrom(selection).ToList<ArchivingEntry>());
            });
        }

        private void ArchiveActiveInspectorCurrentItemTo()
        {
            OutlookApplication.UsingActiveInspectorCurrentItem(currentItem =>
            {
                ArchivingEntry entry = FactoryOutlookArchivingEntry.CreateFrom(currentItem, @"0");
                ArchivingCoordinator.ArchiveItemTo(entry);
            });
        }

        private void ArchiveActiveExplorerCurrentFolder()
        {
            OutlookApplication.UsingActiveExplorerCurrentFolder(folder =>
            {
                // Wraps the explorer's current folder in an ArchivingFolder and passes null as the
                // second argument, as the item variants do.
                ArchivingCoordinator.ArchiveFolder(ArchivingFolder.CreateFrom(folder), null);
            });
        }

        private void ArchiveActiveExplorerCurrentFolderTo()
        {
            OutlookApplication.UsingActiveExplorerCurrentFolder(folder =>
            {
                ArchivingCoordinator.ArchiveFolderTo(ArchivingFolder.CreateFrom(folder));
            });
        }

        #endregion

        #region Context Menu Methods

        /// <summary>
        /// Visible when the selection holds an item that can be archived; the target is the
        /// selection's entries.
        /// </summary>
        private bool DetermineArchiveItemContextMenuButtonsVisible(Outlook.Selection selection, out IList<ArchivingEntry> contextMenuTarget)
        {
            // Clears the out value first, so a false return never leaves the caller with the
            // target from an earlier menu.
            contextMenuTarget = null;
            if ((selection == null) || (selection.Count == 0))
            {
                return false;
            }
            bool completed;
            // ItemContextMenuTimeout bounds this first pass; completed tells whether the result
            // can be used as it stands.
            var entries = FactoryOutlookArchivingEntry.CreateFrom(selection, ItemContextMenuTimeout, out completed);
            // When completed is false, the partial result is dropped and the target is rebuilt
            // from the untimed overload, so a click still archives the whole selection.
            contextMenuTarget = (completed ? entries : FactoryOutlookArchivingEntry.CreateFrom(selection)).ToList<ArchivingEntry>();
            // An incomplete pass shows the buttons without validating; a complete pass shows them
            // only if at least one entry passes CheckEntryValidity(false).
            return !completed || entries.Any(entry => entry.CheckEntryValidity(false));
        }

        private bool DetermineArchiveFolderContextMenuButtonsVisible(MAPIFolder folder, out ArchivingFolder contextMenuTarget)
        {
            // The buttons are visible exactly when a folder is supplied, and the target wraps that
            // folder.
            contextMenuTarget = (folder == null) ? null : ArchivingFolder.CreateFrom(folder);
            return contextMenuTarget != null;
        }

        private bool DetermineArchiveStoreContextMenuButtonsVisible(dynamic store, out ArchivingFolder contextMenuTarget)
        {
            // C# does not allow an out parameter inside a lambda, so the lambda writes this local
            // and the finally block copies it out.
            ArchivingFolder contextMenuTargetInner = null;
            try
            {
                if (store == null)
                {
                    return false; // Separate archive_store button gets disabled when parent container is not a store (e.g., a folder or background).
                }
                // store is dynamic, so GetRootFolder is bound at run time; an exception from it
                // still passes through the finally block.
                Outlook.MAPIFolder rootFolder = store.GetRootFolder();
                return MarshalHelper.UsingComObject(rootFolder, () => DetermineArchiveFolderContextMenuButtonsVisible(rootFolder, out contextMenuTargetInner));
            }
            finally
            {
                // Runs on every path, including the early null return and exceptions, so the out
                // parameter is always assigned.
                contextMenuTarget = contextMenuTargetInner;
            }
        }

        #endregion

        #region Toolbar Button Methods

        /// <summary>
        /// True when an item of the selection can be archived, or when the selection is too large
        /// to look through in time.
        /// </summary>
        private bool IsArchivableSelection(Outlook.Selection selection)
        {
            bool completed;
            var entries = FactoryOutlookArchivingEntry.CreateFrom(selection, ItemSelectionChangeTimeout, out completed);
            // An incomplete pass counts as archivable, so buttons stay enabled rather than block
            // on a large selection.
            return !completed || entries.Any(entry => entry.CheckEntryValidity(false));
        }

        /// <summary>
        /// Null means there is no decision, for example no explorer or an empty selection; callers
        /// then leave button state and ribbon values as they are.
        /// </summary>
        private bool? DetermineArchiveExplorerSelectionButtonsEnabled(Outlook.Explorer explorer)
        {
            if (explorer == null)
            {
                return null;
            }
            return explorer.UsingSelection<bool?>(selection =>
            {
                if ((selection == null) || (selection.Count == 0))
                {
                    return null;
                }
                return IsArchivableSelection(selection);
            });
        }

        private bool? DetermineArchiveExplorerFolderButtonsEnabled(Outlook.Explorer explorer)
        {
            if (explorer == null)
            {
                return null;
            }
            // Any non-null folder enables the folder buttons; this check does not inspect the
            // folder.
            return explorer.UsingCurrentFolder<bool?>(folder =>
            {
                if (folder == null)
                {
                    return null;
                }
                return true;
            });
        }

        private bool? DetermineArchiveInspectorItemButtonsEnabled(Outlook.Inspector inspector)
        {
            if (inspector == null)
            {
                return null;
            }
            return inspector.UsingCurrentItem<bool?>(currentItem =>
            {
                if (currentItem == null)
                {
                    return null;
                }
                ArchivingEntry entry = FactoryOutlookArchivingEntry.CreateFrom(currentItem, @"0");
                // The null test short-circuits, so CheckEntryValidity is never called when
                // CreateFrom returns no entry.
                return (entry != null) && entry.CheckEntryValidity(false); //no logging for following calls
            });
        }

        #endregion

        #region UI Update

        private void SetContextMenuButtonsVisible(ADXContextMenu contextMenu, bool visible)
        {
            // The CommandBar variant sets Visible on every button, whatever its current value, and
            // skips controls that are not buttons.
            foreach (ADXCommandBarControl control in contextMenu.Controls)
            {
                if(control.AsButton != null)
                {
                    control.AsButton.Visible = visible;
                }
            }
        }

        private void SetContextMenuButtonsVisible(ADXRibbonContextMenu ribbonContextMenu, bool visible)
        {
            foreach (ADXRibbonCustomControl control in ribbonContextMenu.Controls)
            {
                // The ribbon variant writes Visible only when it differs from the requested value.
                if ((control.AsRibbonButton != null) && (control.AsRibbonButton.Visible != visible))
                {
                    control.AsRibbonButton.Visible = visible;
                }
            }
        }

        private void SetExplorerContextMenuButtonsVisible(ADXContextMenu contextMenu, ADXRibbonContextMenu ribbonContextMenu, bool visible)
        {
            // Outlook major version 12 or lower gets the CommandBar context menu and any later
            // version gets the ribbon menu, so each call touches only one of the two.
            if (OutlookVersion.Major <= 12)
            {
                SetContextMenuButtonsVisible(contextMenu, visible);
            }
            else
            {
                SetContextMenuButtonsVisible(ribbonContextMenu, visible);
            }
        }

        private void SetArchiveExplorerSelectionButtonsEnabled(bool enabled)
        {
            // Every selection button across toolbar, ribbon, main menu and calendar views is
            // switched together; a new selection button has to be added to this list to follow the
            // same state.
            archiveExplorerToolbarButton.Enabled = enabled;
            archiveExplorerRibbonButton.Enabled = enabled;
            archiveExplorerMainMenuButton.Enabled = enabled;
            archiveToExplorerToolbarButton.Enabled = enabled;
            archiveToExplorerRibbonButton.Enabled = enabled;
            archiveToExplorerMainMenuButton.Enabled = enabled;
            archiveAppointmentRibbonButton.Enabled = enabled;
            archiveToAppointmentRibbonButton.Enabled = enabled;
            archiveExplorerCalendarTableViewRibbonButton.Enabled = enabled;
            archiveToExplorerCalendarTableViewRibbonButton.Enabled = enabled;
            archiveExplorerCalendarAppointmentRibbonButton.Enabled = enabled;
            archiveToExplorerCalendarAppointmentRibbonButton.Enabled = enabled;
            archiveExplorerCalendarRecurrentRibbonButton.Enabled = enabled;
            archiveToExplorerCalendarRecurrentRibbonButton.Enabled = enabled;
        }

        private void SetArchiveExplorerFolderButtonsEnabled(bool enabled)
        {
            // Folder buttons form a separate group from the selection buttons, because a folder
            // can be present while the selection is empty.
            archiveFolderExplorerToolbarButton.Enabled = enabled;
            archiveFolderExplorerRibbonButton.Enabled = enabled;
            archiveFolderExplorerMainMenuButton.Enabled = enabled;
            archiveFolderToExplorerToolbarButton.Enabled = enabled;
            archiveFolderToExplorerRibbonButton.Enabled = enabled;
            archiveFolderToExplorerMainMenuButton.Enabled = enabled;
            archiveFolderExplorerCalendarTableViewRibbonButton.Enabled = enabled;
            archiveFolderToExplorerCalendarTableViewRibbonButton.Enabled = enabled;
            archiveFolderExplorerCalendarAppointmentRibbonButton.Enabled = enabled;
            archiveFolderToExplorerCalendarAppointmentRibbonButton.Enabled = enabled;
            archiveFolderExplorerCalendarRecurrentRibbonButton.Enabled = enabled;
            archiveFolderToExplorerCalendarRecurrentRibbonButton.Enabled = enabled;
        }

        private void SetArchiveInspectorItemButtonsEnabled(bool enabled)
        {
            archiveInspectorToolbarButton.Enabled = enabled;
            archiveInspectorRibbonButton.Enabled = enabled;
            archiveInspectorMainMenuButton.Enabled = enabled;
            archiveToInspectorToolbarButton.Enabled = enabled;
            archiveToInspectorRibbonButton.Enabled = enabled;
            archiveToInspectorMainMenuButton.Enabled = enabled;
        }

        private bool UpdateArchiveItemContextMenuButtonsVisible(Outlook.Selection selection)
        {
            // Refreshes itemContextMenuTarget as a side effect, and archiveItemContextButton_Click
            // later archives that cached target.
            bool visible = DetermineArchiveItemContextMenuButtonsVisible(selection, out itemContextMenuTarget);
            SetExplorerContextMenuButtonsVisible(archiveItemContextMenu, archiveItemRibbonContextMenu, visible);
            return visible;
        }

        private bool UpdateArchiveFolderContextMenuButtonsVisible(MAPIFolder folder)
        {
            bool visible = DetermineArchiveFolderContextMenuButtonsVisible(folder, out folderContextMenuTarget);
            SetExplorerContextMenuButtonsVisible(archiveFolderContextMenu, archiveFolderRibbonContextMenu, visible);
            return visible;
        }

        private bool UpdateArchiveStoreContextMenuButtonsVisible(dynamic store)
        {
            // The store and folder menus both write folderContextMenuTarget, so whichever of them
            // was updated last decides which folder the cached target holds.
            bool visible = DetermineArchiveStoreContextMenuButtonsVisible(store, out folderContextMenuTarget);
            SetExplorerContextMenuButtonsVisible(archiveStoreContextMenu, archiveStoreRibbonContextMenu, visible);
            return visible;
        }

        private bool? UpdateArchiveExplorerSelectionButtonsEnabled(Outlook.Explorer explorer)
        {
            bool? enabled = DetermineArchiveExplorerSelectionButtonsEnabled(explorer);
            // A null result leaves every button in its current enabled state.
            if (enabled != null)
            {
                SetArchiveExplorerSelectionButtonsEnabled(enabled.Value);
            }
            return enabled;
        }

        private bool? UpdateArchiveExplorerFolderButtonsEnabled(Outlook.Explorer explorer)
        {
            bool? enabled = DetermineArchiveExplorerFolderButtonsEnabled(explorer);
            if (enabled != null)
            {
                SetArchiveExplorerFolderButtonsEnabled(enabled.Value);
            }
            return enabled;
        }

        private bool? UpdateArchiveInspectorItemButtonsEnabled(Outlook.Inspector inspector)
        {
            bool? enabled = DetermineArchiveInspectorItemButtonsEnabled(inspector);
            if (enabled != null)
            {
                SetArchiveInspectorItemButtonsEnabled(enabled.Value);
            }
            return enabled;
        }

        #endregion

        #region Event Handling

        private bool? HandleRibbonButtonEnabledPropertyChanging<TContext>(ADXRibbonPropertyChangingEventArgs e, Func<TContext, bool?> determineButtonEnabled) where TContext : class
        {
            // Only requests for the Enabled property are handled; any other property type returns
            // null and leaves e.Value untouched.
            if (e.PropertyType != ADXRibbonControlPropertyType.Enabled)
            {
                return null;
            }
            // The `as` cast turns a context of another type into null, which the shown Determine
            // methods answer with null, so the default value stays.
            bool? enabled = determineButtonEnabled(e.Context as TContext);
            if (enabled != null)
            {
                e.Value = enabled.Value;
            }
            return enabled;
        }

        private void addinModule_AddinInitialize(object sender, EventArgs e)
        {
            // Order matters: debug logs are set up first so later traces reach them, and the
            // cultures are logged before SetCulture so the starting values appear. Settings are
            // upgraded before SetCulture reads the overrides, and the coordinator exists before
            // housekeeping starts with it. An exception ends the remaining steps of this lambda.
            ErrorCatcher.Execute(() =>
            {
                ForceDebuglogs();
                LogCurrentCulture();
                LogCurrentUICulture();
                UpgradeSettings();
                SetCulture();
                InitializeMenuCaptions();
                AssemblyMetadata assemblyMetadata = LoadAssemblyMetadata();
                ArchivingCoordinator = new ArchivingCoordinator(OutlookApplication, assemblyMetadata, new DeferredDialogFactory(), new WcfClientFactory(), new WcfClientFactoryCheckVersion());
                ArchivingCoordinatorArchiveAssistant = new ArchivingCoordinator(OutlookApplication, assemblyMetadata, new DeferredDialogFactory(), new WcfClientFactoryArchiveAssistant(), new WcfClientFactoryCheckVersion(), isManualArchiving: false);
                if (Properties.Settings.Default.ArchiveAssistantEnabled)
                {
                    ArchiveAssistantManager = ArchiveAssistantManager.CreateInstance(ArchivingCoordinatorArchiveAssistant);
                    ArchiveAssistantManager.Init();
                }
                InitializeMaintenanceHousekeeping();
            }, traceCat);
        }

        private void addinModule_AddinFinalize(object sender, EventArgs e)
        {
            ErrorCatcher.Execute(() =>
            {
                // Stops housekeeping before disposing the coordinator it was started with.
                if (ProcessDeletion != null)
                {
                    ProcessDeletion.Stop(3);
                }
                if (ArchivingCoordinator != null)
                {
                    ArchivingCoordinator.Dispose();
                }
            }, traceCat);
        }
        
        private void adxOutlookEvents_Quit(object sender, EventArgs e)
        {
            // Acts only when Add-in Express reports DisconnectAndShutdown, and stops the assistant
            // only while it is in the Started state.
            if (OutlookShutdownBehavior == OutlookShutdownBehavior.DisconnectAndShutdown)
            {
                ErrorCatcher.Execute(() =>
                {
                    if (ArchiveAssistantManager != null)
                    {
                        if (ArchiveAssistantManager.CurrentState == Core.ProcessState.Started)
                        {
                            ArchiveAssistantManager.Stop(3);
                        }
                    }
                }, traceCat);
            }
        }
        
        /// <summary>
        /// Each Archive handler has the same shape: it traces the click to traceCatButtons, then
        /// acts on the active window inside ErrorCatcher.Execute with traceCat.
        /// </summary>
        private void archiveExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook explorer calendar window.", traceCatButtons);
                ArchiveActiveExplorerSelection();
            }, traceCat);
        }

        private void archiveExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook explorer calendar appointment window.", traceCatButtons);
                ArchiveActiveExplorerSelection();
            }, traceCat);
        }

        private void archiveExplorerToolbarButton_Click(object sender)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in toolbar of Outlook explorer window.", traceCatButtons);
                ArchiveActiveExplorerSelection();
            }, traceCat);
        }

        private void archiveExplorerMainMenuButton_Click(object sender)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in main menu of Outlook explorer window.", traceCatButtons);
                ArchiveActiveExplorerSelection();
            }, traceCat);
        }

        private void archiveExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook explorer window.", traceCatButtons);
                ArchiveActiveExplorerSelection();
            }, traceCat);
        }

        /// <summary>
        /// Inspector handlers archive the item open in the active inspector rather than the
        /// explorer selection.
        /// </summary>
        private void archiveInspectorToolbarButton_Click(object sender)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in toolbar of Outlook inspector window.", traceCatButtons);
                ArchiveActiveInspectorCurrentItem();
            }, traceCat);
        }

        private void archiveInspectorMainMenuButton_Click(object sender)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in main menu of Outlook inspector window.", traceCatButtons);
                ArchiveActiveInspectorCurrentItem();
            }, traceCat);
        }

        private void archiveInspectorRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook inspector window.", traceCatButtons);
                ArchiveActiveInspectorCurrentItem();
            }, traceCat);
        }

        private void archiveItemContextButton_Click(object sender)
        {
            ErrorCatcher.Execute(() =>
            {
                Trace.WriteLine("Clicked on “Archive” button in item context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);
                // Reads the target cached when the context menu was last shown instead of the live
                // selection; it is null when that check found no selection.
                IList<ArchivingEntry> entries = itemContextMenuTarget;
                if (entries != null)
                {
                    ArchivingCoordinator.ArchiveSelection(entries, null, null);
                }
            }, traceCat);
        }

        #endregion
    }
}
