/*
 * AddinModule is the COM-registered Add-in Express module that Outlook loads, and it holds every
 * menu, toolbar, ribbon and context-menu component through which archiving is started. Most
 * archive commands are declared twice: as command-bar controls (ADXCommandBar...,
 * ADXOl...CommandBar, ADXContextMenu) and as ribbon controls (ADXRibbon...), one set per surface
 * Outlook may present. The constructor runs a fixed startup sequence of settings upgrade, debug
 * logging, culture and visual styles before InitializeComponent builds these components, and
 * passes the whole sequence to ErrorCatcher.Execute under one trace category.
 */
namespace BradaTro.Outlook.Addon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    using AddinExpress.MSO;

    using BradaTro.Outlook.Addon.Core;
    using BradaTro.Outlook.Addon.WpfDialogs;

    using Microsoft.Office.Interop.Outlook;


    using Office = Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// The main class of the Add-in Express add-in module
    /// </summary>
    [System.Runtime.InteropServices.ProgId("BradaTro.Outlook.Addon.AddinModule")]
    [System.Runtime.InteropServices.Guid("8650FBF1-F592-423D-8524-16B6AA7EA6DA")]
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Trace category passed with the constructor's startup lambda to ErrorCatcher.Execute, so
        /// anything that call records is tagged with this string.
        /// </summary>
        private const string traceCat = "Outlook.Addon";
        /// <summary>
        /// A second, separate trace category string whose name marks it for button handling, kept
        /// apart from traceCat.
        /// </summary>
        private const string traceCatButtons = "Outlook.Addon.Buttons";

        /// <summary>
        /// The itemContextMenuTarget field.
        /// </summary>
        private IList<ArchivingEntry> itemContextMenuTarget;

        /// <summary>
        /// The folderContextMenuTarget field.
        /// </summary>
        private ArchivingFolder folderContextMenuTarget;
 
        /// <summary>
        /// Three WinForms ImageList components; the names show PNG images at 16x16 and 32x32 and
        /// BMP images at 16x16.
        /// </summary>
        private System.Windows.Forms.ImageList archiveImageListPng16x16;
        private System.Windows.Forms.ImageList archiveImageListPng32x32;
        private System.Windows.Forms.ImageList archiveImageListBmp16x16;
        /// <summary>
        /// Explorer main-menu controls: one popup holding buttons for archiving, archiving to a
        /// target, folder archiving, and the settings, troubleshooter, help and about commands.
        /// </summary>
        private AddinExpress.MSO.ADXOlExplorerMainMenu archiveExplorerMainMenu;
        private AddinExpress.MSO.ADXCommandBarPopup archiveExplorerMainMenuPopup;        
        private AddinExpress.MSO.ADXCommandBarButton archiveExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveToExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderToExplorerMainMenuButton;
        /// <summary>
        /// Inspector main-menu controls, a popup with archive and archive-to buttons for a single
        /// opened item.
        /// </summary>
        private AddinExpress.MSO.ADXOlInspectorMainMenu archiveInspectorMainMenu;
        private AddinExpress.MSO.ADXCommandBarPopup archiveInspectorMainMenuPopup;
        private AddinExpress.MSO.ADXCommandBarButton archiveInspectorMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveToInspectorMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton settingsExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton troubleshooterExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton helpExplorerMainMenuButton;
        private AddinExpress.MSO.ADXCommandBarButton aboutExplorerMainMenuButton;
        /// <summary>
        /// Inspector ribbon tab and group with archive and archive-to buttons, the ribbon
        /// counterpart of the inspector menu and toolbar buttons.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonTab archiveInspectorRibbonTab;
        private AddinExpress.MSO.ADXRibbonGroup archiveInspectorRibbonGroup;
        private AddinExpress.MSO.ADXRibbonButton archiveInspectorRibbonButton;
        private AddinExpress.MSO.ADXRibbonButton archiveToInspectorRibbonButton;
        /// <summary>
        /// Explorer ribbon buttons; archiveExplorerRibbonMenu, declared further down, is of the
        /// menu type that can hold several of these as entries.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton archiveExplorerRibbonButton;
        private AddinExpress.MSO.ADXRibbonButton settingsExplorerRibbonButton;
        private AddinExpress.MSO.ADXRibbonButton troubleshooterExplorerRibbonButton;
        private AddinExpress.MSO.ADXRibbonButton helpExplorerRibbonButton;
        /// <summary>
        /// Explorer command-bar toolbar with archive, archive-to, settings, folder and folder-to
        /// buttons; the folder buttons are declared separately below.
        /// </summary>
        private AddinExpress.MSO.ADXOlExplorerCommandBar archiveExplorerToolbar;
        private AddinExpress.MSO.ADXCommandBarButton archiveToExplorerToolbarButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveExplorerToolbarButton;
        private AddinExpress.MSO.ADXCommandBarButton settingsExplorerToolbarButton;
        private AddinExpress.MSO.ADXRibbonTab archiveExplorerRibbonTab;
        private AddinExpress.MSO.ADXRibbonGroup archiveExplorerRibbonGroup;
        private AddinExpress.MSO.ADXRibbonButton archiveToExplorerRibbonButton;
        /// <summary>
        /// Command-bar context menus for items and folders, each with an archive and an archive-to
        /// button.
        /// </summary>
        private AddinExpress.MSO.ADXContextMenu archiveItemContextMenu;
        private AddinExpress.MSO.ADXCommandBarButton archiveItemContextButton;
        private AddinExpress.MSO.ADXContextMenu archiveFolderContextMenu;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderContextButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveToItemContextButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderToContextButton;
        /// <summary>
        /// ADXOutlookAppEvents component, the Add-in Express source of Outlook application-level
        /// events for this module.
        /// </summary>
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookEvents;
        /// <summary>
        /// Inspector toolbar with archive and archive-to buttons, matching the inspector main-menu
        /// pair.
        /// </summary>
        private AddinExpress.MSO.ADXOlInspectorCommandBar archiveInspectorToolbar;
        private AddinExpress.MSO.ADXCommandBarButton archiveInspectorToolbarButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveToInspectorToolbarButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderExplorerToolbarButton;
        private AddinExpress.MSO.ADXCommandBarButton archiveFolderToExplorerToolbarButton;
        private ADXRibbonButton archiveFolderExplorerRibbonButton;
        
        /// <summary>
        /// Ribbon context menus for folders and items; each pairs an archive and an archive-to
        /// button with a separator.
        /// </summary>
        private ADXRibbonContextMenu archiveFolderRibbonContextMenu;
        private ADXRibbonButton archiveFolderRibbonContextButton;
        private ADXRibbonButton archiveFolderToRibbonContextButton;
        private ADXRibbonContextMenu archiveItemRibbonContextMenu;
        private ADXRibbonButton archiveItemRibbonContextButton;
        private ADXRibbonButton archiveToItemRibbonContextButton;
        private ADXRibbonMenuSeparator archiveFolderRibbonContextSeparator;
        private ADXRibbonMenuSeparator archiveItemRibbonContextSeparator;
        /// <summary>
        /// Store-level context menus, one command-bar and one ribbon, each with an archive and an
        /// archive-to button.
        /// </summary>
        private ADXContextMenu archiveStoreContextMenu;
        private ADXCommandBarButton archiveStoreContextButton;
        private ADXCommandBarButton archiveStoreToContextButton;
        private ADXRibbonContextMenu archiveStoreRibbonContextMenu;
        private ADXRibbonMenuSeparator archiveStoreRibbonContextSeparator;
        private ADXRibbonButton archiveStoreRibbonContextButton;
        private ADXRibbonButton archiveStoreToRibbonContextButton;
        private ADXRibbonMenu archiveExplorerRibbonMenu;
        private ADXRibbonButton aboutExplorerRibbonButton;
        /// <summary>
        /// Archive-files-to commands in three forms: explorer toolbar button, explorer ribbon
        /// button and explorer main-menu button.
        /// </summary>
        private ADXCommandBarButton archiveFilesToExplorerToolbarButton;
        private ADXRibbonButton archiveFilesToExplorerRibbonButton;
        private ADXCommandBarButton archiveFilesToExplorerMainMenuButton;
        /// <summary>
        /// Appointment ribbon tab with its own group and archive and archive-to buttons.
        /// </summary>
        private ADXRibbonTab archiveAppointmentRibbonTab;
        private ADXRibbonGroup archiveAppointmentRibbonGroup;
        private ADXRibbonButton archiveAppointmentRibbonButton;
        private ADXRibbonButton archiveToAppointmentRibbonButton;
        /// <summary>
        /// Calendar ribbon tab for the variant named recurrent; its menu holds nine buttons:
        /// settings, troubleshooter, help, about, archive, archive files to, archive to, archive
        /// folder and archive folder to.
        /// </summary>
        private ADXRibbonTab archiveExplorerCalendarRecurrentRibbonTab;
        private ADXRibbonGroup archiveExplorerCalendarRecurrentRibbonGroup;
        private ADXRibbonMenu archiveExplorerCalendarRecurrentRibbonMenu;
        private ADXRibbonButton settingsExplorerCalendarRecurrentRibbonButton;
        private ADXRibbonButton troubleshooterExplorerCalendarRecurrentRibbon;
        private ADXRibbonButton helpExplorerCalendarRecurrentRibbon;
        private ADXRibbonButton aboutExplorerCalendarRecurrentRibbon;
        private ADXRibbonButton archiveExplorerCalendarRecurrentRibbonButton;
        private ADXRibbonButton archiveFilesToExplorerCalendarRecurrentRibbonButton;
        private ADXRibbonButton archiveToExplorerCalendarRecurrentRibbonButton;
        private ADXRibbonButton archiveFolderExplorerCalendarRecurrentRibbonButton;
        private ADXRibbonButton archiveFolderToExplorerCalendarRecurrentRibbonButton;
        /// <summary>
        /// Calendar appointment ribbon tab repeating the same nine-button menu, so each calendar
        /// tab offers the full command set.
        /// </summary>
        private ADXRibbonTab archiveExplorerCalendarAppointmentRibbonTab;
        private ADXRibbonGroup archiveExplorerCalendarAppointmentRibbonGroup;
        private ADXRibbonMenu archiveExplorerCalendarAppointmentRibbonMenu;
        private ADXRibbonButton settingsExplorerCalendarAppointmentRibbonButton;
        private ADXRibbonButton troubleshooterExplorerCalendarAppointmentRibbon;
        private ADXRibbonButton helpExplorerCalendarAppointmentRibbon;
        private ADXRibbonButton aboutExplorerCalendarAppointmentRibbon;
        private ADXRibbonButton archiveExplorerCalendarAppointmentRibbonButton;
        private ADXRibbonButton archiveFilesToExplorerCalendarAppointmentRibbonButton;
        private ADXRibbonButton archiveToExplorerCalendarAppointmentRibbonButton;
        private ADXRibbonButton archiveFolderExplorerCalendarAppointmentRibbonButton;
        private ADXRibbonButton archiveFolderToExplorerCalendarAppointmentRibbonButton;
        /// <summary>
        /// Calendar table-view ribbon tab, the third copy of the nine-button menu; a command added
        /// to one calendar tab needs adding to all three.
        /// </summary>
        private ADXRibbonTab archiveExplorerCalendarTableViewRibbonTab;
        private ADXRibbonGroup archiveExplorerCalendarTableViewRibbonGroup;
        private ADXRibbonMenu archiveExplorerCalendarTableViewRibbonMenu;
        private ADXRibbonButton settingsExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton troubleshooterExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton helpExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton aboutExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton archiveExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton archiveFilesToExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton archiveToExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton archiveFolderExplorerCalendarTableViewRibbonButton;
        private ADXRibbonButton archiveFolderToExplorerCalendarTableViewRibbonButton;
        /// <summary>
        /// Meeting-response ribbon tab with a group holding archive and archive-to buttons.
        /// </summary>
        private ADXRibbonTab archiveMeetingResponseRibbonTab;
        private ADXRibbonGroup archiveMeetingResponseRibbonGroup;
        private ADXRibbonButton archiveMeetingResponseRibbonButton;
        private ADXRibbonButton archiveToMeetingResponseRibbonButton;
        /// <summary>
        /// Explorer ribbon button for archive-folder-to, declared apart from the other explorer
        /// ribbon buttons.
        /// </summary>
        private ADXRibbonButton archiveFolderToExplorerRibbonButton;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Member that holds the parsed version of the Outlook
        /// </summary>
        private Version outlookVersion;

        /// <summary>
        /// Runs all startup work inside ErrorCatcher.Execute with traceCat; the order is settings
        /// upgrade, debug logs, culture, visual styles, and then component creation last.
        /// </summary>
        public AddinModule()
        {
            ErrorCatcher.Execute(() =>
                {
                    // First step, so the later calls in this lambda run after the settings upgrade
                    // has finished.
                    UpgradeSettings();

                    ForceDebuglogs();

                    // Runs before InitializeComponent, so anything it sets is already in place
                    // when the components are created.
                    SetCulture();

                    // Must come before InitializeComponent: WinForms applies visual styles only to
                    // controls created after this call, so controls built earlier would keep the
                    // classic look.
                    System.Windows.Forms.Application.EnableVisualStyles();

                    // Last step; it builds the components held in the fields above, after the
                    // settings, logging, culture and visual-style calls have run.
                    InitializeComponent();
                }, traceCat);
        }
    }
}
