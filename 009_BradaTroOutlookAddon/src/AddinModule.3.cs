/*
 * Handles the add-in's Outlook UI events: Help and About clicks from ribbons and the main menu,
 * the display and closing of item, folder and store context menus, explorer selection changes,
 * folder switches and activation, inspector activation, and ribbon buttons whose properties are
 * changing. Each handler wraps its body in ErrorCatcher.Execute with traceCat, so exceptions are
 * routed through that helper. Help and About clicks only trace to traceCatButtons and then call
 * ArchivingCoordinator. Outlook events push button state through the class's Update... methods,
 * while the PropertyChanging handlers pull it from the Determine... methods when a ribbon button
 * asks.
 */
using System;
using System.Diagnostics;
using BradaTro.Outlook.Addon.Core;
using AddinExpress.MSO;
using BradaTro.Outlook.Addon.Properties;
using Microsoft.Office.Interop.Outlook;
using OutlookEx = Microsoft.Office.Interop.Outlook;
using BradaTro.Outlook.Addon;

namespace BradaTro.Outlook.Addon
{
  /// <summary>
  ///   Add-in Express Add-in Module
  /// </summary>
  public partial class AddinModule : ADXAddinModule
  {
    /// <summary>
    /// The three Help ribbon handlers differ only in the trace text naming the calendar window. All
    /// of them open the same manual.
    /// </summary>
    private void helpExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “Help” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);

        ArchivingCoordinator.LaunchHelpManual();
      }, traceCat);
    }

    private void helpExplorerCalendarAppointmentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “Help” button in ribbon of Outlook explorer calendar window.", traceCatButtons);

        ArchivingCoordinator.LaunchHelpManual();
      }, traceCat);
    }

    private void helpExplorerCalendarRecurrentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “Help” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);

        ArchivingCoordinator.LaunchHelpManual();
      }, traceCat);
    }

    /// <summary>
    /// The About ribbon handlers follow the same pattern as the Help handlers and share one dialog.
    /// </summary>
    private void aboutExplorerCalendarTableViewRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “About” button in ribbon of Outlook explorer calendar table view window.", traceCatButtons);

        ArchivingCoordinator.LaunchAboutDialog();
      }, traceCat);
    }

    private void aboutExplorerCalendarAppointmentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “About” button in ribbon of Outlook explorer calendar window.", traceCatButtons);

        ArchivingCoordinator.LaunchAboutDialog();
      }, traceCat);
    }

    private void aboutExplorerCalendarRecurrentRibbon_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “About” button in ribbon of Outlook explorer calendar recurrent window.", traceCatButtons);

        ArchivingCoordinator.LaunchAboutDialog();
      }, traceCat);
    }

    private static readonly Version ConnectorMenuMergeVersion = new Version(7, 0, 604, 49393);

    /// <summary>
    /// This main-menu handler has a command-bar signature with no IRibbonControl or pressed state,
    /// yet it opens the same About dialog as the ribbon buttons.
    /// </summary>
    private void aboutExplorerMainMenuButton_Click(object sender)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “About” button in main menu of Outlook explorer window.", traceCatButtons);

        ArchivingCoordinator.LaunchAboutDialog();
      }, traceCat);
    }

    private void aboutExplorerRibbonButton_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Clicked on “About” button in ribbon of Outlook explorer window.", traceCatButtons);

        ArchivingCoordinator.LaunchAboutDialog();
      }, traceCat);
    }

    /// <summary>
    /// Below major version 12 the archive buttons are hidden before they are added. The
    /// ItemContextMenuDisplay handler returns early for those versions and would never update them.
    /// </summary>
    private void archiveItemContextMenu_BeforeAddControls(object sender, EventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Before adding controls to item context menu in Outlook explorer window.", traceCatButtons);

        if (OutlookVersion.Major < 12) // before Outlook 2007
        {
          SetContextMenuButtonsVisible(archiveItemContextMenu, false);
        }
      }, traceCat);
    }

    /// <summary>
    /// This applies the same version rule as the item menu, to the folder context menu.
    /// </summary>
    private void archiveFolderContextMenu_BeforeAddControls(object sender, EventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Before adding controls to folder context menu in Outlook explorer window.", traceCatButtons);

        if (OutlookVersion.Major < 12) // before Outlook 2007
        {
          SetContextMenuButtonsVisible(archiveFolderContextMenu, false);
        }
      }, traceCat);
    }

    /// <summary>
    /// This applies the same version rule again, to the store context menu.
    /// </summary>
    private void archiveStoreContextMenu_BeforeAddControls(object sender, EventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Before adding controls to store context menu in Outlook explorer window.", traceCatButtons);

        if (OutlookVersion.Major < 12) // before Outlook 2007
        {
          SetContextMenuButtonsVisible(archiveStoreContextMenu, false);
        }
      }, traceCat);
    }

    /// <summary>
    /// Above major version 11, the visibility of the archive buttons is recomputed from the
    /// right-clicked selection each time this menu opens.
    /// </summary>
    private void adxOutlookEvents_ItemContextMenuDisplay(object sender, object commandBar, object target)
    {
      ErrorCatcher.Execute(() =>
      {
        if (OutlookVersion.Major <= 11) // Outlook 2003 or earlier
        {
          return;
        }

        Trace.WriteLine("Displaying item context menu in Outlook explorer window.", traceCatButtons);

        // The as cast turns any target that is not a Selection into null. That null is passed on,
        // and handling it is left to the update method.
        var selection = target as Selection;

        // The returned value is logged below as the visibility of the menu's controls.
        var setVisible = UpdateArchiveItemContextMenuButtonsVisible(selection);

        Trace.WriteLine(String.Format("Item context menu controls visible: {0}.", setVisible), traceCatButtons);
      }, traceCat);
    }

    private void adxOutlookEvents_FolderContextMenuDisplay(object sender, object commandBar, object target)
    {
      ErrorCatcher.Execute(() =>
      {
        if (OutlookVersion.Major <= 11) // Outlook 2003 or earlier
        {
          return;
        }

        Trace.WriteLine("Displaying folder context menu in Outlook explorer window.", traceCatButtons);

        // The as cast gives null for any target that is not a MAPIFolder, and that null goes
        // straight to the folder update method.
        var mapiFolder = target as MAPIFolder;
        var setVisible = UpdateArchiveFolderContextMenuButtonsVisible(mapiFolder);

        Trace.WriteLine(String.Format("Folder context menu controls visible: {0}.", setVisible), traceCatButtons);
      }, traceCat);
    }

    private void adxOutlookEvents_StoreContextMenuDisplay(object sender, object commandBar, object target)
    {
      ErrorCatcher.Execute(() =>
      {
        if (OutlookVersion.Major <= 11) // Outlook 2003 or earlier
        {
          return;
        }

        Trace.WriteLine("Displaying store context menu in Outlook explorer window.", traceCatButtons);

        // Unlike the item and folder handlers, the raw target is passed uncast, so any type check
        // is left to the update method.
        var setVisible = UpdateArchiveStoreContextMenuButtonsVisible(target);

        Trace.WriteLine(String.Format("Store context menu controls visible: {0}.", setVisible), traceCatButtons);
      }, traceCat);
    }

    private static readonly TimeSpan ItemContextMenuTimeout = TimeSpan.FromMilliseconds(200);
    private static readonly TimeSpan ItemSelectionChangeTimeout = TimeSpan.FromMilliseconds(100);

    private void adxOutlookEvents_ContextMenuClose(object sender, ADXOlContextMenu contextMenu)
    {
      ErrorCatcher.Execute(() =>
      {
        Trace.WriteLine("Closed context menu in Outlook explorer window.", traceCatButtons);

        // Both remembered targets are reset whichever context menu closed, which drops the
        // references held to them.
        itemContextMenuTarget = null;
        folderContextMenuTarget = null;
      }, traceCat);
    }

    private void adxOutlookEvents_ExplorerSelectionChange(object sender, object explorer)
    {
      ErrorCatcher.Execute(() =>
      {
        // The explorer arrives typed as object, so a failed cast yields null for the update call.
        var explor = explorer as Explorer;

        UpdateArchiveExplorerSelectionButtonsEnabled(explor);

        // From major version 15 on, the item context menu buttons are also refreshed on every
        // selection change. They use the active explorer's selection rather than the explorer
        // passed in.
        if (OutlookVersion.Major >= 15)
        {
          OutlookApplication.UsingActiveExplorerSelection(selection =>
          {
            UpdateArchiveItemContextMenuButtonsVisible(selection);
          });
        }
      }, traceCat);
    }

    private void adxOutlookEvents_ExplorerFolderSwitch(object sender, object explorer)
    {
      ErrorCatcher.Execute(() =>
      {
        // Only the folder-dependent button state is refreshed here. Selection-dependent state is
        // handled by ExplorerSelectionChange.
        var explor = explorer as Explorer;

        UpdateArchiveExplorerFolderButtonsEnabled(explor);
      }, traceCat);
    }

    private void adxOutlookEvents_NewExplorer(object sender, object explorer)
    {
    }

    private void adxOutlookEvents_NewInspector(object sender, object inspector, string folderName)
    {
    }

    private void adxOutlookEvents_ExplorerActivate(object sender, object explorer)
    {
      ErrorCatcher.Execute(() =>
      {
        var explor = explorer as Explorer;

        // Activation refreshes both the selection-based and the folder-based state. Each of the
        // handlers above updates only one of them.
        UpdateArchiveExplorerSelectionButtonsEnabled(explor);
        UpdateArchiveExplorerFolderButtonsEnabled(explor);
      }, traceCat);
    }

    private void adxOutlookEvents_InspectorActivate(object sender, object inspector, string folderName)
    {
      ErrorCatcher.Execute(() =>
      {
        // A failed cast passes null to the inspector update method.
        var inspect = inspector as Inspector;

        UpdateArchiveInspectorItemButtonsEnabled(inspect);
      }, traceCat);
    }

    private void archiveExplorerRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        // HandleRibbonButtonEnabledPropertyChanging receives the event args and a predicate over
        // the window type. Enablement is therefore computed when the ribbon requests it, not only
        // when the Outlook events above fire.
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Explorer explorer) => DetermineArchiveExplorerSelectionButtonsEnabled(explorer));
      }, traceCat);
    }

    private void archiveToExplorerRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        // The Archive To button shares the selection-based rule with the Archive button.
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Explorer explorer) => DetermineArchiveExplorerSelectionButtonsEnabled(explorer));
      }, traceCat);
    }

    private void archiveFolderExplorerRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        // The folder buttons use the folder-based rule rather than the selection rule.
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Explorer explorer) => DetermineArchiveExplorerFolderButtonsEnabled(explorer));
      }, traceCat);
    }

    private void archiveFolderToExplorerRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Explorer explorer) => DetermineArchiveExplorerFolderButtonsEnabled(explorer));
      }, traceCat);
    }

    private void archiveInspectorRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        // The lambda's parameter type tells the helper to work with an Inspector instead of an
        // Explorer.
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Inspector inspector) => DetermineArchiveInspectorItemButtonsEnabled(inspector));
      }, traceCat);
    }

    private void archiveToInspectorRibbonButton_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {
      ErrorCatcher.Execute(() =>
      {
        this.HandleRibbonButtonEnabledPropertyChanging(e, (Inspector inspector) => DetermineArchiveInspectorItemButtonsEnabled(inspector));
      }, traceCat);
    }
  }
}
