/*
 * Handles clicks on the add-in's Outlook buttons (ribbon controls, toolbars, main menus and
 * context menus). Each handler logs the click under traceCatButtons and runs its work inside
 * ErrorCatcher.Execute. Most handlers only choose a helper: explorer buttons call
 * ArchiveActiveExplorerSelection… or ArchiveActiveExplorerCurrentFolder…, item-window buttons call
 * ArchiveActiveInspectorCurrentItem…, and the file, settings, troubleshooter and help buttons call
 * ArchivingCoordinator directly. Context-menu handlers instead read targets cached in the shared
 * fields itemContextMenuTarget and folderContextMenuTarget by the Update…ContextMenuButtonsVisible
 * methods. On Outlook major version 15 or later, the ribbon-based context handlers call those
 * update methods again at click time and then read the field again. A null target ends a context
 * handler without archiving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WcfClient;
using OlExchangeConnectionMode = Microsoft.Office.Interop.Outlook.OlExchangeConnectionMode;
using OlObjectClass = Microsoft.Office.Interop.Outlook.OlObjectClass;
using Version = System.Version;
using Trace = System.Diagnostics.Trace;

namespace BradaTro.Outlook.Addon
{
    public partial class AddinModule : ADXAddinModule
    {
        #region Buttons Event Handlers

        #region Item Context Menu

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Item Context Menu
        private void archiveItemRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Every handler here passes its body to ErrorCatcher.Execute along with traceCat, and
            // the body has no try/catch of its own. That helper therefore decides what a failure
            // inside the body leads to, so new handlers should follow the same wrapping.
            ErrorCatcher.Execute(() =>
            {
                // Trace.WriteLine(message, category) tags the click with traceCatButtons. This
                // keeps button logs apart from the traceCat category that is handed to
                // ErrorCatcher.
                Trace.WriteLine("Clicked on “Archive” button in item context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);

                // The cached list is the result for Outlook versions below 15. If the cache holds
                // no entries, the null check further down catches it.
                IList<ArchivingEntry> archivingEntries = itemContextMenuTarget; // Updated before opening the ctx menu by UpdateArchiveItemContextMenuButtonsVisible

                // Worked case: with OutlookVersion.Major at 16 the test passes and the target is
                // rebuilt from the current selection; at 14 it fails and the cached list from the
                // menu update is archived unchanged.
                if (OutlookVersion.Major >= 15)
                {
                    // Logging the major version lets a trace show which of the two paths a click
                    // took.
                    Trace.WriteLine("Populating entries using Outlook " + OutlookVersion.Major, traceCatButtons);

                    // The refresh runs inside the UsingActiveExplorerSelection callback, so
                    // archivingEntries is replaced only if that callback is invoked. Otherwise it
                    // keeps the cached value read above.
                    OutlookApplication.UsingActiveExplorerSelection(selection =>
                    {
                        // The update method hands back nothing; the handler gets its new list only
                        // by reading itemContextMenuTarget afterwards. The call must therefore
                        // come before the read on the next line, or the old cache would be used.
                        UpdateArchiveItemContextMenuButtonsVisible(selection);
                        // This assigns to the captured local, so the value seen after
                        // UsingActiveExplorerSelection returns is whatever the refresh left in the
                        // shared field.
                        archivingEntries = itemContextMenuTarget;
                    });
                }

                // Null here means neither the cache nor the refresh produced entries. In that case
                // the handler only logs and archives nothing.
                if (archivingEntries != null)
                {
                    //Archive without storing the mailbox used, if any
                    ArchivingCoordinator.ArchiveSelection(archivingEntries, null);
                }
                else
                {
                    // This trace line is the only record of a click that archived nothing; the
                    // handler shows no message and throws nothing itself.
                    Trace.WriteLine("Could not obtain selected entries.", traceCatButtons);
                }
            },
                traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void archiveExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Explorer calendar buttons never read itemContextMenuTarget. Their target comes from
            // ArchiveActiveExplorerSelection, so the context-menu cache has no effect on them.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    // This is the same call as the recurrent-window and calendar ribbon Archive
                    // buttons, so a change to that helper affects all three at once.
                    ArchiveActiveExplorerSelection();
                },
                 traceCat);
        }

        #endregion
         
        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void archiveCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog ribbon reuses the explorer-selection route rather than an
            // item-window route.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook Calendar Recurrent window.", traceCatButtons);
                    // The routing matches the table view button: the explorer's current selection
                    // is archived.
                    ArchiveActiveExplorerSelection();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appoinment Ribbon

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void archiveCalendarRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The body matches the recurrent-window handler above, text of the trace line
            // included.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive” button in ribbon of Outlook Calendar Recurrent window.", traceCatButtons);
                    // Like the other explorer calendar Archive buttons, this one delegates
                    // entirely to ArchiveActiveExplorerSelection.
                    ArchiveActiveExplorerSelection();
                },
                 traceCat);
        }

        #endregion

        #region Calendar Appoinment Main Menu

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Calendar Appoinment Main Menu
        private void archiveAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Item-window buttons archive through ArchiveActiveInspectorCurrentItem, so the target
            // is the item open in that window and not an explorer selection.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive” button in main menu of Outlook Calendar Read window.", traceCatButtons);
                    // Only this handler and the meeting request handler send the plain Archive
                    // action down the inspector route.
                    ArchiveActiveInspectorCurrentItem();
                },
                 traceCat);
        }
        #endregion

        #region Meeting Request Ribbon

        // Archive [IMenuButton/ButtonTool/IRibbonControl] Meeting Request Ribbon
        private void archiveMeetingResponseRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Meeting request windows are item windows, so they use the same inspector route as
            // the appointment button.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive” button in meeting request window.", traceCatButtons);
                    // No target is read or checked here; finding the current item is left to the
                    // helper.
                    ArchiveActiveInspectorCurrentItem();
                },
                 traceCat);
        }

        #endregion

        #region Item Context Menu

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Item Context Menu
        private void archiveToItemRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This handler mirrors the plain Archive item-context handler step for step. The
            // difference is that it ends in ArchiveSelectionTo, which takes only the entries.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in item context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);

                    // The type is inferred from itemContextMenuTarget, so a change to that field's
                    // type carries through here unchanged.
                    var archivingEntries = itemContextMenuTarget; // Updated before opening the ctx menu by UpdateArchiveItemContextMenuButtonsVisible

                    // As with the plain "Archive" item button, version 15 and later rebuild the
                    // target from the active explorer selection.
                    if (OutlookVersion.Major >= 15)
                    {
                        Trace.WriteLine("Populating entries using Outlook " + OutlookVersion.Major, traceCatButtons);

                        // The lambda assigns to the captured local, so after this call
                        // archivingEntries holds whatever the refresh stored, or the cached value
                        // if the callback did not run.
                        OutlookApplication.UsingActiveExplorerSelection(selection =>
                        {
                            // As in the Archive handler, the update must run before the field is
                            // read on the next line.
                            UpdateArchiveItemContextMenuButtonsVisible(selection);
                            archivingEntries = itemContextMenuTarget;
                        });
                    }

                    // Unlike the plain Archive handler, a null target here ends without a trace
                    // line, so nothing in the log records the empty click.
                    if (archivingEntries != null)
                    {
                        // ArchiveSelectionTo receives only the entries; there is no second
                        // argument like the null that ArchiveSelection is given.
                        ArchivingCoordinator.ArchiveSelectionTo(archivingEntries);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void archiveToExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Explorer Archive To buttons call ArchiveActiveExplorerSelectionTo and never touch
            // the context-menu cache.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    // The same helper serves the table view, appointment, recurrent, toolbar, main
                    // menu and ribbon variants, so any change to it reaches all of them.
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void archiveToExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The routing is identical to the table view Archive To button; only the logged window
            // name differs.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in ribbon of Outlook explorer calendar appointment window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void archiveToExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog Archive To button also takes the explorer-selection route.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Toolbar (explorer window)

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Toolbar (explorer window)
        private void archiveToExplorerToolbarButton_Click(object sender)
        {
            // CommandBar-based buttons (toolbars, main menus and the CommandBar context menus) use
            // a handler that takes only a sender. Ribbon controls also pass the IRibbonControl and
            // a pressed flag. The body does not depend on which signature is used.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Outlook explorer window.", traceCatButtons);
                    // The toolbar variant ends in the same helper as the explorer ribbon variant.
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void archiveToExplorerMainMenuButton_Click(object sender)
        {
            // The main menu handler is another CommandBar-signature entry point into
            // ArchiveActiveExplorerSelectionTo.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Ribbon (explorer window)

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void archiveToExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This is the ribbon-signature counterpart of the explorer toolbar and main menu
            // handlers above.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Inspector Toolbar (inspector window)

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Inspector Toolbar (inspector window)
        private void archiveToInspectorToolbarButton_Click(object sender)
        {
            // Inspector buttons archive the open item through ArchiveActiveInspectorCurrentItemTo,
            // so they do not depend on an explorer selection.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Outlook inspector window.", traceCatButtons);
                    // The helper is given nothing, so any check that an item is open must happen
                    // inside it.
                    ArchiveActiveInspectorCurrentItemTo();
                },
                 traceCat);
        }

        #endregion

        #region Inspector Main Menu (inspector window)

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Inspector Main Menu (inspector window)
        private void archiveToInspectorMainMenuButton_Click(object sender)
        {
            // The inspector main menu follows the same CommandBar signature and the same inspector
            // route as the toolbar.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in main menu of Outlook inspector window.", traceCatButtons);
                    ArchiveActiveInspectorCurrentItemTo();
                },
                 traceCat);
        }
        #endregion

        #region Inspector Ribbon (inspector window)


        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Inspector Ribbon (inspector window)
        private void archiveToInspectorRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The ribbon form of the inspector Archive To button, with the same route as the
            // toolbar and main menu forms.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in ribbon of Outlook inspector window.", traceCatButtons);
                    ArchiveActiveInspectorCurrentItemTo();
                },
                 traceCat);
        }

        #endregion

        #region Item Context Menu

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Item Context Menu
        private void archiveToItemContextButton_Click(object sender)
        {
            // This CommandBar-based item menu handler has no version check. It archives whatever
            // itemContextMenuTarget held after the last menu update, and does nothing if that is
            // null.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in item context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);

                    // The field is read once; nothing in this handler refreshes it.
                    var archivingEntries = itemContextMenuTarget;
                    if (archivingEntries != null)
                    {
                        // This ends in the same ArchiveSelectionTo call as the ribbon-based item
                        // menu handler.
                        ArchivingCoordinator.ArchiveSelectionTo(archivingEntries);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon
        private void archiveToMeetingResponseRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Despite the region name, this handler takes the inspector route, so the target is
            // the item in the meeting response window.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Meeting Response window.", traceCatButtons);
                    ArchiveActiveInspectorCurrentItemTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon
        private void archiveToCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This handler takes the explorer-selection route, like the other recurrent-dialog
            // Archive To button.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Outlook Calendar Recurrent window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon
        private void archiveToAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The appointment read window is an item window, so this button uses the inspector
            // route even though its region name says explorer.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Outlook Read Calendar window.", traceCatButtons);
                    ArchiveActiveInspectorCurrentItemTo();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon
        private void archiveToCalendarRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The calendar ribbon variant goes back to the explorer-selection route.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive To…” button in toolbar of Outlook Calendar window.", traceCatButtons);
                    ArchiveActiveExplorerSelectionTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Table View Ribbon

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void archiveFolderExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Archive Folder buttons in explorer windows call ArchiveActiveExplorerCurrentFolder,
            // which picks the folder itself; folderContextMenuTarget is not read.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void archiveFolderExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog variant has the same route as the table view Archive Folder
            // button.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void archiveFolderExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The appointment ribbon variant also ends in ArchiveActiveExplorerCurrentFolder.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in ribbon of Outlook explorer calendar appointment window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Toolbar (explorer window)

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Toolbar (explorer window)
        private void archiveFolderExplorerToolbarButton_Click(object sender)
        {
            // This is the CommandBar-signature entry for archiving the explorer's current folder.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in toolbar of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void archiveFolderExplorerMainMenuButton_Click(object sender)
        {
            // The main menu variant shares its route with the toolbar and ribbon Archive Folder
            // buttons.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Ribbon (explorer window)

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void archiveFolderExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This is the ribbon-signature explorer Archive Folder button; its body is the same as
            // the toolbar's.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolder();
                },
                 traceCat);
        }

        #endregion

        #region Folder Context Menu

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Folder Context Menu
        private void archiveFolderContextButton_Click(object sender)
        {
            // This CommandBar folder menu handler trusts the folder cached in
            // folderContextMenuTarget and does not refresh it.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in folder context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);
                    // This is the same shared field that the store menu handlers read, so the menu
                    // that last updated it decides what is archived here.
                    var archivingFolder = folderContextMenuTarget;
                    // A null cached folder means the click does nothing, without any trace line.
                    if (archivingFolder != null)
                    {
                        //Archive without storing the mailbox used, if any
                        ArchivingCoordinator.ArchiveFolder(archivingFolder, null,null);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Folder Context Menu

        // Archive Folder [IMenuButton/ButtonTool/IRibbonControl] Folder Context Menu
        private void archiveFolderRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The ribbon folder menu handler follows the same refresh-then-read pattern as the
            // item menu handlers, but it works from the folder the ribbon supplies instead of the
            // explorer selection.
            ErrorCatcher.Execute(() =>
                {
                    // Every Archive Folder context handler logs under traceCatButtons before it
                    // reads any target.
                    Trace.WriteLine("Clicked on “Archive Folder” button in folder context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);
                    // Versions below 15 keep this cached folder, which the menu update stored.
                    var archivingFolder = folderContextMenuTarget;

                    // Worked case: Major 15 or 16 refreshes from the clicked folder; Major 14 uses
                    // the cached folder.
                    if (OutlookVersion.Major >= 15)
                    {
                        Trace.WriteLine("Populating entries, with Outlook " + OutlookVersion.Major, traceCatButtons);

                        // `as` gives null instead of throwing when the ribbon context is not a
                        // MAPIFolder. The null is then passed on to UsingComObject and the update
                        // method.
                        var folder = control.Context as MAPIFolder;
                        // The update and the read both happen inside the UsingComObject callback,
                        // while the folder object is under that helper's control.
                        MarshalHelper.UsingComObject(folder, () =>
                        {
                            // The update must come before the read, because the handler learns the
                            // folder only through folderContextMenuTarget.
                            UpdateArchiveFolderContextMenuButtonsVisible(folder);
                            // The lambda assigns to the captured local, so the value after this
                            // call is whatever the update left in the field.
                            archivingFolder = folderContextMenuTarget;
                        });
                    }

                    // A null folder is logged below; only a non-null one reaches ArchiveFolder,
                    // with both trailing arguments set to null.
                    if (archivingFolder != null)
                    {
                        //Archive without storing the mailbox used, if any
                        ArchivingCoordinator.ArchiveFolder(archivingFolder, null,null);
                    }
                    else
                    {
                        // As in the item handler, this trace line is the only record of a click
                        // that archived nothing.
                        Trace.WriteLine("Could not obtain the selected folder", traceCatButtons);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Store Context Menu

        // Archive store [IMenuButton/ButtonTool/IRibbonControl] Store Context Menu
        private void archiveStoreContextButton_Click(object sender)
        {
            // The CommandBar store menu reuses folderContextMenuTarget and ArchiveFolder exactly
            // as the folder menu does. Only the trace text shows that the click came from the
            // store menu.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in store context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);
                    // This cached value is not refreshed here, so it is whatever the last folder
                    // or store menu update stored.
                    var archivingFolder = folderContextMenuTarget;
                    if (archivingFolder != null)
                    {
                        //Archive without storing the mailbox used, if any
                        ArchivingCoordinator.ArchiveFolder(archivingFolder,null, null);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Store Context Menu

        // Archive store [IMenuButton/ButtonTool/IRibbonControl] Store Context Menu
        private void archiveStoreRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The store ribbon handler refreshes on version 15 and later, like the folder ribbon
            // handler, but the refresh step itself differs.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder” button in store context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);


                    // Versions below 15 archive this cached folder unchanged.
                    var archivingFolder = folderContextMenuTarget;

                    // As with the store "Archive Folder To…" button, version 15 and later resolve
                    // the target from the clicked store.
                    if (OutlookVersion.Major >= 15)
                    {
                        Trace.WriteLine("Populating entries, with Outlook " + OutlookVersion.Major, traceCatButtons);

                        // Unlike the folder ribbon handler, the raw control.Context is passed on
                        // with no MAPIFolder cast and no UsingComObject wrapper, so the update
                        // method receives whatever object the ribbon supplies.
                        UpdateArchiveStoreContextMenuButtonsVisible(control.Context);
                        // This read must follow the update; the update's result is seen only
                        // through folderContextMenuTarget.
                        archivingFolder = folderContextMenuTarget;
                    }

                    // A null folder ends the click without a trace line.
                    if (archivingFolder != null)
                    {
                        //Archive without storing the mailbox used, if any
                        ArchivingCoordinator.ArchiveFolder(archivingFolder, null, null);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Table View Ribbon

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void archiveFolderToExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Explorer Archive Folder To buttons call ArchiveActiveExplorerCurrentFolderTo, so the
            // folder menu cache plays no part.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void archiveFolderToExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog variant uses the same current-folder route as the table view
            // button.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void archiveFolderToExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The appointment ribbon variant shares the ArchiveActiveExplorerCurrentFolderTo
            // route.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in ribbon of Outlook explorer calendar appointment window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Toolbar (explorer window)

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Toolbar (explorer window)
        private void archiveFolderToExplorerToolbarButton_Click(object sender)
        {
            // This is the CommandBar-signature entry for Archive Folder To from the explorer
            // toolbar.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in toolbar of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void archiveFolderToExplorerMainMenuButton_Click(object sender)
        {
            // The main menu variant has the same body as the toolbar variant.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Ribbon (explorer window)

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void archiveFolderToExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This is the ribbon-signature counterpart of the explorer toolbar and main menu
            // Archive Folder To handlers.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchiveActiveExplorerCurrentFolderTo();
                },
                 traceCat);
        }

        #endregion

        #region Folder Context Menu

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Folder Context Menu
        private void archiveFolderToContextButton_Click(object sender)
        {
            // The CommandBar folder menu form of Archive Folder To uses the cached folder as-is.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in folder context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);
                    var archivingFolder = folderContextMenuTarget;
                    if (archivingFolder != null)
                    {
                        // ArchiveFolderTo takes only the folder, unlike ArchiveFolder, which also
                        // receives two null arguments.
                        ArchivingCoordinator.ArchiveFolderTo(archivingFolder);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Folder Context Menu

        // Archive Folder To... [IMenuButton/ButtonTool/IRibbonControl] Folder Context Menu
        private void archiveFolderToRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // This mirrors the ribbon Archive Folder handler. It resolves the folder the same way
            // and ends in ArchiveFolderTo.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in folder context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);

                    // Versions below 15 archive this cached folder.
                    var archivingFolder = folderContextMenuTarget;

                    // Worked case: Major 16 replaces the cached folder with the clicked one; Major
                    // 14 keeps the cache.
                    if (OutlookVersion.Major >= 15)
                    {
                        Trace.WriteLine("Populating entries, with Outlook " + OutlookVersion.Major, traceCatButtons);

                        // A context that is not a MAPIFolder becomes null here rather than raising
                        // an exception.
                        var folder = control.Context as MAPIFolder;
                        // As in the Archive Folder handler, the refresh runs inside
                        // UsingComObject, with the folder passed as its object.
                        MarshalHelper.UsingComObject(folder, () =>
                        {
                            // The update must run before the field is read, since the field is how
                            // the result comes back.
                            UpdateArchiveFolderContextMenuButtonsVisible(folder);
                            archivingFolder = folderContextMenuTarget;
                        });
                    }

                    // Unlike the ribbon Archive Folder handler, a null folder here is not logged.
                    if (archivingFolder != null)
                    {
                        ArchivingCoordinator.ArchiveFolderTo(archivingFolder);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Store Context Menu

        // Archive Folder To...[IMenuButton/ButtonTool/IRibbonControl] Store Context Menu
        private void archiveStoreToContextButton_Click(object sender)
        {
            // The CommandBar store menu form of Archive Folder To reads the same shared
            // folderContextMenuTarget as the folder menus.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in store context menu (CommandBar-based) of Outlook explorer window.", traceCatButtons);
                    var archivingFolder = folderContextMenuTarget;
                    if (archivingFolder != null)
                    {
                        // This is the same single-argument ArchiveFolderTo call used by the folder
                        // menu handlers.
                        ArchivingCoordinator.ArchiveFolderTo(archivingFolder);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Store Context Menu

        // Archive Folder To...[IMenuButton/ButtonTool/IRibbonControl] Store Context Menu
        private void archiveStoreToRibbonContextButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The store ribbon form of Archive Folder To. Its trace text names the folder context
            // menu even though the handler serves the store menu.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive Folder To…” button in folder context menu (Ribbon-based) of Outlook explorer window.", traceCatButtons);

                    // Versions below 15 keep this cached value.
                    var archivingFolder = folderContextMenuTarget;

                    // This store button refreshes the target on version 15 and later, as the
                    // plain "Archive" store ribbon button above does. Any change to how the
                    // target is resolved should take both into account.
                    if (OutlookVersion.Major >= 15)
                    {
                        // The log records which version triggered the refresh.
                        Trace.WriteLine("Populating entries, with Outlook " + OutlookVersion.Major, traceCatButtons);

                        // The context is the store; its root folder is the target, as when the
                        // store menu opens.
                        UpdateArchiveStoreContextMenuButtonsVisible(control.Context);
                        // The read follows the update, as in every refreshing handler here.
                        archivingFolder = folderContextMenuTarget;
                    }

                    // A null result skips ArchiveFolderTo without a trace line.
                    if (archivingFolder != null)
                    {
                        ArchivingCoordinator.ArchiveFolderTo(archivingFolder);
                    }
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void archiveFilesToExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Archive File(s) To buttons read no selection, folder or cache. ArchiveFilesTo takes
            // no arguments, so the window the button sits in does not change what is called.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in ribbon of Outlook explorer calendar appointment window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void archiveFilesToExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog variant makes the same call with no target.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Toolbar (explorer window)

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Toolbar (explorer window)
        private void archiveFilesToExplorerToolbarButton_Click(object sender)
        {
            // The CommandBar toolbar variant of Archive File(s) To goes straight to
            // ArchivingCoordinator.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in toolbar of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void archiveFilesToExplorerMainMenuButton_Click(object sender)
        {
            // The main menu variant is identical in effect to the toolbar variant.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Ribbon (explorer window)

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void archiveFilesToExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The explorer ribbon variant makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Table View Ribbon

        // Archive File To... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void archiveFilesToExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The table view variant makes the same call again; only the logged window name
            // differs between these handlers.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Archive File(s) To…” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    ArchivingCoordinator.ArchiveFilesTo();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Toolbar (explorer window)

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Toolbar (explorer window)
        private void settingsExplorerToolbarButton_Click(object sender)
        {
            // Settings buttons need no Outlook target; each one only logs and calls
            // LaunchSettingsDialog.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in toolbar of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Table View Ribbon

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void settingsExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The table view Settings button makes the same call as the toolbar one.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void settingsExplorerMainMenuButton_Click(object sender)
        {
            // The main menu Settings handler has the CommandBar signature and the same body.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Ribbon (explorer window)

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void settingsExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The explorer ribbon Settings button shares the LaunchSettingsDialog call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appoinment Ribbon
        private void settingsExplorerCalendarAppointmentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The calendar appointment ribbon Settings button makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in ribbon of Outlook explorer calendar window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Settings... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Recurrent Dialog Ribbon
        private void settingsExplorerCalendarRecurrentRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog Settings button makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Settings…” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchivingCoordinator.LaunchSettingsDialog();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Appointment Ribbon

        // Troubleshooter... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Appointment Ribbon
        private void troubleshooterExplorerCalendarAppointmentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // Troubleshooter buttons take no target and only call LaunchTroubleshooter after
            // logging.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Troubleshooter” button in ribbon of Outlook explorer calendar window.", traceCatButtons);
                    ArchivingCoordinator.LaunchTroubleshooter();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Recurrent Dialog Ribbon

        // Troubleshooter... [IMenuButton/ButtonTool/IRibbonControl] Troubleshooter Explorer Calendar Recurrent Dialog Ribbon
        private void troubleshooterExplorerCalendarRecurrentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The recurrent-dialog Troubleshooter button makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Troubleshooter” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);
                    ArchivingCoordinator.LaunchTroubleshooter();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Troubleshooter... [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void troubleshooterExplorerMainMenuButton_Click(object sender)
        {
            // The main menu Troubleshooter handler has the CommandBar signature and the same body.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Troubleshooter” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchTroubleshooter();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Ribbon (explorer window)

        // Troubleshooter... [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void troubleshooterExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The explorer ribbon Troubleshooter button makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Troubleshooter” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchTroubleshooter();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Calendar Table View Ribbon

        // Troubleshooter... [IMenuButton/ButtonTool/IRibbonControl] Explorer Calendar Table View Ribbon
        private void troubleshooterExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The table view Troubleshooter button makes the same call.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Troubleshooter” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);
                    ArchivingCoordinator.LaunchTroubleshooter();
                },
                 traceCat);
        }

        #endregion

        #region Explorer Main Menu (explorer window)

        // Help [IMenuButton/ButtonTool/IRibbonControl] Explorer Main Menu (explorer window)
        private void helpExplorerMainMenuButton_Click(object sender)
        {
            // Help buttons need no target; they log and call LaunchHelpManual, still inside
            // ErrorCatcher.Execute.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Help” button in main menu of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchHelpManual();
                },
                 traceCat);
        }
        #endregion

        #region Explorer Ribbon (explorer window)

        // Help [IMenuButton/ButtonTool/IRibbonControl] Explorer Ribbon (explorer window)
        private void helpExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            // The ribbon form of the Help button has the same body as the main menu form.
            ErrorCatcher.Execute(() =>
                {
                    Trace.WriteLine("Clicked on “Help” button in ribbon of Outlook explorer window.", traceCatButtons);
                    ArchivingCoordinator.LaunchHelpManual();
                },
                 traceCat);
        }

        #endregion

        #endregion
    }
}
