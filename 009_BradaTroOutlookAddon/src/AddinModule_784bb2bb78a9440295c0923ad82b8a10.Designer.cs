namespace BradaTro.Outlook.Addon
{
    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        #region Component Designer generated code
        
        /// <summary>
        /// Required by designer
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::BradaTro.Outlook.Addon.AddinModule));
            this.archiveExplorerToolbar = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.archiveExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveImageListBmp16x16 = new global::System.Windows.Forms.ImageList(this.components);
            this.archiveToExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderToExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFilesToExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.settingsExplorerToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveExplorerRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveExplorerRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveExplorerRibbonMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.settingsExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveImageListPng16x16 = new global::System.Windows.Forms.ImageList(this.components);
            this.troubleshooterExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.helpExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.aboutExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveImageListPng32x32 = new global::System.Windows.Forms.ImageList(this.components);
            this.archiveExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFilesToExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderToExplorerRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveItemContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.archiveItemContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveToItemContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.archiveFolderContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderToContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.archiveInspectorToolbar = new AddinExpress.MSO.ADXOlInspectorCommandBar(this.components);
            this.archiveInspectorToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveToInspectorToolbarButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveExplorerMainMenu = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
            this.archiveExplorerMainMenuPopup = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.archiveExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveToExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFolderToExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveFilesToExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.settingsExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.troubleshooterExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.helpExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.aboutExplorerMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveInspectorMainMenu = new AddinExpress.MSO.ADXOlInspectorMainMenu(this.components);
            this.archiveInspectorMainMenuPopup = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.archiveInspectorMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveToInspectorMainMenuButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveInspectorRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveInspectorRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveInspectorRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToInspectorRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.archiveFolderRibbonContextSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.archiveFolderRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderToRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveItemRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.archiveItemRibbonContextSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.archiveItemRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToItemRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveStoreContextMenu = new AddinExpress.MSO.ADXContextMenu(this.components);
            this.archiveStoreContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveStoreToContextButton = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.archiveStoreRibbonContextMenu = new AddinExpress.MSO.ADXRibbonContextMenu(this.components);
            this.archiveStoreRibbonContextSeparator = new AddinExpress.MSO.ADXRibbonMenuSeparator(this.components);
            this.archiveStoreRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveStoreToRibbonContextButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveAppointmentRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveAppointmentRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarRecurrentRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveExplorerCalendarRecurrentRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveExplorerCalendarRecurrentRibbonMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.settingsExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.troubleshooterExplorerCalendarRecurrentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.helpExplorerCalendarRecurrentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.aboutExplorerCalendarRecurrentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarAppointmentRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveExplorerCalendarAppointmentRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveExplorerCalendarAppointmentRibbonMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.settingsExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.troubleshooterExplorerCalendarAppointmentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.helpExplorerCalendarAppointmentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.aboutExplorerCalendarAppointmentRibbon = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarTableViewRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveExplorerCalendarTableViewRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveExplorerCalendarTableViewRibbonMenu = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.settingsExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.troubleshooterExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.helpExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.aboutExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFilesToExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveFolderToExplorerCalendarTableViewRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveMeetingResponseRibbonTab = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.archiveMeetingResponseRibbonGroup = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.archiveMeetingResponseRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.archiveToMeetingResponseRibbonButton = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            // archiveExplorerToolbar
            // 
            resources.ApplyResources(this.archiveExplorerToolbar, "archiveExplorerToolbar");
            this.archiveExplorerToolbar.CommandBarTag = "83764918-c101-43f8-8410-0ffb88ed6ff4";
            this.archiveExplorerToolbar.Controls.Add(this.archiveExplorerToolbarButton);
            this.archiveExplorerToolbar.Controls.Add(this.archiveToExplorerToolbarButton);
            this.archiveExplorerToolbar.Controls.Add(this.archiveFolderExplorerToolbarButton);
            this.archiveExplorerToolbar.Controls.Add(this.archiveFolderToExplorerToolbarButton);
            this.archiveExplorerToolbar.Controls.Add(this.archiveFilesToExplorerToolbarButton);
            this.archiveExplorerToolbar.Controls.Add(this.settingsExplorerToolbarButton);
            this.archiveExplorerToolbar.ItemTypes = AddinExpress.MSO.ADXOlExplorerItemTypes.olMailItem | AddinExpress.MSO.ADXOlExplorerItemTypes.olMailAndPostItems | AddinExpress.MSO.ADXOlExplorerItemTypes.olAppointmentItem;
            this.archiveExplorerToolbar.Temporary = true;
            this.archiveExplorerToolbar.UpdateCounter = 46;
            // 
            // archiveExplorerToolbarButton
            // 
            resources.ApplyResources(this.archiveExplorerToolbarButton, "archiveExplorerToolbarButton");
            this.archiveExplorerToolbarButton.ControlTag = "da57e4bc-2d5a-42be-99a4-4d7b20efddd7";
            this.archiveExplorerToolbarButton.Image = 0;
            this.archiveExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveExplorerToolbarButton.Temporary = true;
            this.archiveExplorerToolbarButton.UpdateCounter = 49;
            this.archiveExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveExplorerToolbarButton_Click);
            // 
            // archiveImageListBmp16x16
            // 
            this.archiveImageListBmp16x16.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(resources.GetObject("archiveImageListBmp16x16.ImageStream")));
            this.archiveImageListBmp16x16.TransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveImageListBmp16x16.Images.SetKeyName(0, "ma_Archive.bmp");
            this.archiveImageListBmp16x16.Images.SetKeyName(1, "ma_Archive To.bmp");
            this.archiveImageListBmp16x16.Images.SetKeyName(2, "ma_Archive Folder.bmp");
            this.archiveImageListBmp16x16.Images.SetKeyName(3, "ma_Archive Folder To.bmp");
            this.archiveImageListBmp16x16.Images.SetKeyName(4, "ma_Settings.bmp");
            this.archiveImageListBmp16x16.Images.SetKeyName(5, "ma_Archive Files To.bmp");
            // 
            // archiveToExplorerToolbarButton
            // 
            resources.ApplyResources(this.archiveToExplorerToolbarButton, "archiveToExplorerToolbarButton");
            this.archiveToExplorerToolbarButton.ControlTag = "c3c89284-9786-4f92-b993-ba117b2af5e0";
            this.archiveToExplorerToolbarButton.Image = 1;
            this.archiveToExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveToExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveToExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.archiveToExplorerToolbarButton.Temporary = true;
            this.archiveToExplorerToolbarButton.UpdateCounter = 24;
            this.archiveToExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveToExplorerToolbarButton_Click);
            // 
            // archiveFolderExplorerToolbarButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerToolbarButton, "archiveFolderExplorerToolbarButton");
            this.archiveFolderExplorerToolbarButton.ControlTag = "8f0580c5-dd3c-40e5-967a-c9cc1d63eaa9";
            this.archiveFolderExplorerToolbarButton.Image = 2;
            this.archiveFolderExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.archiveFolderExplorerToolbarButton.Temporary = true;
            this.archiveFolderExplorerToolbarButton.UpdateCounter = 25;
            this.archiveFolderExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderExplorerToolbarButton_Click);
            // 
            // archiveFolderToExplorerToolbarButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerToolbarButton, "archiveFolderToExplorerToolbarButton");
            this.archiveFolderToExplorerToolbarButton.ControlTag = "72b1974f-8f4e-4b18-a169-d0522a1455bf";
            this.archiveFolderToExplorerToolbarButton.Image = 3;
            this.archiveFolderToExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderToExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderToExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.archiveFolderToExplorerToolbarButton.Temporary = true;
            this.archiveFolderToExplorerToolbarButton.UpdateCounter = 32;
            this.archiveFolderToExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderToExplorerToolbarButton_Click);
            // 
            // archiveFilesToExplorerToolbarButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerToolbarButton, "archiveFilesToExplorerToolbarButton");
            this.archiveFilesToExplorerToolbarButton.ControlTag = "dafd5533-a1aa-45a5-b476-43bba38bc65b";
            this.archiveFilesToExplorerToolbarButton.Image = 5;
            this.archiveFilesToExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFilesToExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFilesToExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.archiveFilesToExplorerToolbarButton.Temporary = true;
            this.archiveFilesToExplorerToolbarButton.UpdateCounter = 8;
            this.archiveFilesToExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFilesToExplorerToolbarButton_Click);
            // 
            // settingsExplorerToolbarButton
            // 
            resources.ApplyResources(this.settingsExplorerToolbarButton, "settingsExplorerToolbarButton");
            this.settingsExplorerToolbarButton.ControlTag = "5187c3a2-8617-4afa-8741-75a6885c9149";
            this.settingsExplorerToolbarButton.Image = 4;
            this.settingsExplorerToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.settingsExplorerToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.settingsExplorerToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.settingsExplorerToolbarButton.Temporary = true;
            this.settingsExplorerToolbarButton.UpdateCounter = 19;
            this.settingsExplorerToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.settingsExplorerToolbarButton_Click);
            // 
            // archiveExplorerRibbonTab
            // 
            resources.ApplyResources(this.archiveExplorerRibbonTab, "archiveExplorerRibbonTab");
            this.archiveExplorerRibbonTab.Controls.Add(this.archiveExplorerRibbonGroup);
            this.archiveExplorerRibbonTab.Id = "adxRibbonTab_ee08ba5d00984e7c947a6dc4cba00a5e";
            this.archiveExplorerRibbonTab.IdMso = "TabMail";
            this.archiveExplorerRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerRibbonGroup
            // 
            resources.ApplyResources(this.archiveExplorerRibbonGroup, "archiveExplorerRibbonGroup");
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveExplorerRibbonMenu);
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveExplorerRibbonButton);
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveFilesToExplorerRibbonButton);
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveToExplorerRibbonButton);
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveFolderExplorerRibbonButton);
            this.archiveExplorerRibbonGroup.Controls.Add(this.archiveFolderToExplorerRibbonButton);
            this.archiveExplorerRibbonGroup.Id = "adxRibbonGroup_5f16bd136d624804b03b8fdead1480b1";
            this.archiveExplorerRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerRibbonMenu
            // 
            resources.ApplyResources(this.archiveExplorerRibbonMenu, "archiveExplorerRibbonMenu");
            this.archiveExplorerRibbonMenu.Controls.Add(this.settingsExplorerRibbonButton);
            this.archiveExplorerRibbonMenu.Controls.Add(this.troubleshooterExplorerRibbonButton);
            this.archiveExplorerRibbonMenu.Controls.Add(this.helpExplorerRibbonButton);
            this.archiveExplorerRibbonMenu.Controls.Add(this.aboutExplorerRibbonButton);
            this.archiveExplorerRibbonMenu.Id = "adxRibbonMenu_736bc85ebfe14dcda4cdb30b08fe8f96";
            this.archiveExplorerRibbonMenu.Image = 2;
            this.archiveExplorerRibbonMenu.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerRibbonMenu.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerRibbonMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerRibbonMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            // 
            // settingsExplorerRibbonButton
            // 
            resources.ApplyResources(this.settingsExplorerRibbonButton, "settingsExplorerRibbonButton");
            this.settingsExplorerRibbonButton.Id = "adxRibbonButton_a34b280a1e1e4b1493d58d42f5ffad73";
            this.settingsExplorerRibbonButton.Image = 4;
            this.settingsExplorerRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.settingsExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.settingsExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.settingsExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settingsExplorerRibbonButton_OnClick);
            // 
            // archiveImageListPng16x16
            // 
            this.archiveImageListPng16x16.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(resources.GetObject("archiveImageListPng16x16.ImageStream")));
            this.archiveImageListPng16x16.TransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveImageListPng16x16.Images.SetKeyName(0, "ma_Archive.png");
            this.archiveImageListPng16x16.Images.SetKeyName(1, "ma_Archive To.png");
            this.archiveImageListPng16x16.Images.SetKeyName(2, "ma_Archive Folder.png");
            this.archiveImageListPng16x16.Images.SetKeyName(3, "ma_Archive Folder To.png");
            this.archiveImageListPng16x16.Images.SetKeyName(4, "ma_Settings.png");
            this.archiveImageListPng16x16.Images.SetKeyName(5, "ma_Archive Files To.png");
            // 
            // troubleshooterExplorerRibbonButton
            // 
            resources.ApplyResources(this.troubleshooterExplorerRibbonButton, "troubleshooterExplorerRibbonButton");
            this.troubleshooterExplorerRibbonButton.Id = "adxRibbonButton_999bd020f5c54dcaa7d6c6c308544d80";
            this.troubleshooterExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.troubleshooterExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.troubleshooterExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.troubleshooterExplorerRibbonButton_OnClick);
            // 
            // helpExplorerRibbonButton
            // 
            resources.ApplyResources(this.helpExplorerRibbonButton, "helpExplorerRibbonButton");
            this.helpExplorerRibbonButton.Id = "adxRibbonButton_057f52560182435c97d29c84f41e21c3";
            this.helpExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.helpExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.helpExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpExplorerRibbonButton_OnClick);
            // 
            // aboutExplorerRibbonButton
            // 
            resources.ApplyResources(this.aboutExplorerRibbonButton, "aboutExplorerRibbonButton");
            this.aboutExplorerRibbonButton.Id = "adxRibbonButton_c5810847148849f181463e1e3aca1cce";
            this.aboutExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.aboutExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.aboutExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.aboutExplorerRibbonButton_OnClick);
            // 
            // archiveImageListPng32x32
            // 
            this.archiveImageListPng32x32.ImageStream = ((global::System.Windows.Forms.ImageListStreamer)(resources.GetObject("archiveImageListPng32x32.ImageStream")));
            this.archiveImageListPng32x32.TransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveImageListPng32x32.Images.SetKeyName(0, "ma_Archive_32.png");
            this.archiveImageListPng32x32.Images.SetKeyName(1, "ma_Archive-To.png");
            this.archiveImageListPng32x32.Images.SetKeyName(2, "ma_main_icon_32.png");
            this.archiveImageListPng32x32.Images.SetKeyName(3, "ma_Archive Files To.png");
            // 
            // archiveExplorerRibbonButton
            // 
            resources.ApplyResources(this.archiveExplorerRibbonButton, "archiveExplorerRibbonButton");
            this.archiveExplorerRibbonButton.Id = "adxRibbonButton_d18740ed19224b269a00e051d9ed1790";
            this.archiveExplorerRibbonButton.Image = 0;
            this.archiveExplorerRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveExplorerRibbonButton_OnClick);
            this.archiveExplorerRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveExplorerRibbonButton_PropertyChanging);
            // 
            // archiveFilesToExplorerRibbonButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerRibbonButton, "archiveFilesToExplorerRibbonButton");
            this.archiveFilesToExplorerRibbonButton.Id = "adxRibbonButton_5bcc9612ccdb43a3b32070923a952141";
            this.archiveFilesToExplorerRibbonButton.Image = 3;
            this.archiveFilesToExplorerRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveFilesToExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFilesToExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFilesToExplorerRibbonButton.ShowCaption = false;
            this.archiveFilesToExplorerRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveFilesToExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFilesToExplorerRibbonButton_OnClick);
            // 
            // archiveToExplorerRibbonButton
            // 
            resources.ApplyResources(this.archiveToExplorerRibbonButton, "archiveToExplorerRibbonButton");
            this.archiveToExplorerRibbonButton.Id = "adxRibbonButton_52a39980f52b499a8d695e228414dab3";
            this.archiveToExplorerRibbonButton.Image = 1;
            this.archiveToExplorerRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveToExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveToExplorerRibbonButton.ShowCaption = false;
            this.archiveToExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToExplorerRibbonButton_OnClick);
            this.archiveToExplorerRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveToExplorerRibbonButton_PropertyChanging);
            // 
            // archiveFolderExplorerRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerRibbonButton, "archiveFolderExplorerRibbonButton");
            this.archiveFolderExplorerRibbonButton.Id = "adxRibbonButton_a814d28671d44ea58476485f28cab6e3";
            this.archiveFolderExplorerRibbonButton.Image = 2;
            this.archiveFolderExplorerRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderExplorerRibbonButton.ShowCaption = false;
            this.archiveFolderExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderExplorerRibbonButton_OnClick);
            this.archiveFolderExplorerRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveFolderExplorerRibbonButton_PropertyChanging);
            // 
            // archiveFolderToExplorerRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerRibbonButton, "archiveFolderToExplorerRibbonButton");
            this.archiveFolderToExplorerRibbonButton.Id = "adxRibbonButton_9e8bd680563e4223ad027c786e4d97e9";
            this.archiveFolderToExplorerRibbonButton.Image = 3;
            this.archiveFolderToExplorerRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderToExplorerRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderToExplorerRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderToExplorerRibbonButton.ShowCaption = false;
            this.archiveFolderToExplorerRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderToExplorerRibbonButton_OnClick);
            this.archiveFolderToExplorerRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveFolderToExplorerRibbonButton_PropertyChanging);
            // 
            // archiveItemContextMenu
            // 
            resources.ApplyResources(this.archiveItemContextMenu, "archiveItemContextMenu");
            this.archiveItemContextMenu.CommandBarTag = "c6060893-7b67-44ff-ae2f-a47ffa19e213";
            this.archiveItemContextMenu.Controls.Add(this.archiveItemContextButton);
            this.archiveItemContextMenu.Controls.Add(this.archiveToItemContextButton);
            this.archiveItemContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveItemContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveItemContextMenu.Temporary = true;
            this.archiveItemContextMenu.UpdateCounter = 12;
            this.archiveItemContextMenu.BeforeAddControls += new global::System.EventHandler(this.archiveItemContextMenu_BeforeAddControls);
            // 
            // archiveItemContextButton
            // 
            this.archiveItemContextButton.BeginGroup = true;
            resources.ApplyResources(this.archiveItemContextButton, "archiveItemContextButton");
            this.archiveItemContextButton.ControlTag = "aa5e12c9-ce7e-4d63-be76-48ab7cc1680c";
            this.archiveItemContextButton.Image = 0;
            this.archiveItemContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveItemContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveItemContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveItemContextButton.Temporary = true;
            this.archiveItemContextButton.UpdateCounter = 17;
            this.archiveItemContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveItemContextButton_Click);
            // 
            // archiveToItemContextButton
            // 
            resources.ApplyResources(this.archiveToItemContextButton, "archiveToItemContextButton");
            this.archiveToItemContextButton.ControlTag = "c62228b7-a12a-41c5-af39-49284b8b9073";
            this.archiveToItemContextButton.Image = 1;
            this.archiveToItemContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveToItemContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveToItemContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveToItemContextButton.Temporary = true;
            this.archiveToItemContextButton.UpdateCounter = 20;
            this.archiveToItemContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveToItemContextButton_Click);
            // 
            // archiveFolderContextMenu
            // 
            resources.ApplyResources(this.archiveFolderContextMenu, "archiveFolderContextMenu");
            this.archiveFolderContextMenu.CommandBarTag = "80831cb1-0522-42ab-a43a-ab1cc2d9b681";
            this.archiveFolderContextMenu.Controls.Add(this.archiveFolderContextButton);
            this.archiveFolderContextMenu.Controls.Add(this.archiveFolderToContextButton);
            this.archiveFolderContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveFolderContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveFolderContextMenu.Temporary = true;
            this.archiveFolderContextMenu.UpdateCounter = 21;
            this.archiveFolderContextMenu.BeforeAddControls += new global::System.EventHandler(this.archiveFolderContextMenu_BeforeAddControls);
            // 
            // archiveFolderContextButton
            // 
            this.archiveFolderContextButton.BeginGroup = true;
            resources.ApplyResources(this.archiveFolderContextButton, "archiveFolderContextButton");
            this.archiveFolderContextButton.ControlTag = "14e117c1-4415-4f84-999b-a21207227c72";
            this.archiveFolderContextButton.Image = 2;
            this.archiveFolderContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveFolderContextButton.Temporary = true;
            this.archiveFolderContextButton.UpdateCounter = 27;
            this.archiveFolderContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderContextButton_Click);
            // 
            // archiveFolderToContextButton
            // 
            resources.ApplyResources(this.archiveFolderToContextButton, "archiveFolderToContextButton");
            this.archiveFolderToContextButton.ControlTag = "fa8eb59e-babe-421d-818f-b864e1a5202e";
            this.archiveFolderToContextButton.Image = 3;
            this.archiveFolderToContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderToContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderToContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveFolderToContextButton.Temporary = true;
            this.archiveFolderToContextButton.UpdateCounter = 39;
            this.archiveFolderToContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderToContextButton_Click);
            // 
            // adxOutlookEvents
            // 
            this.adxOutlookEvents.Quit += new global::System.EventHandler(this.adxOutlookEvents_Quit);
            this.adxOutlookEvents.NewInspector += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_NewInspector);
            this.adxOutlookEvents.InspectorActivate += new AddinExpress.MSO.ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorActivate);
            this.adxOutlookEvents.NewExplorer += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_NewExplorer);
            this.adxOutlookEvents.ExplorerActivate += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerActivate);
            this.adxOutlookEvents.ExplorerFolderSwitch += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerFolderSwitch);
            this.adxOutlookEvents.ExplorerSelectionChange += new AddinExpress.MSO.ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerSelectionChange);
            this.adxOutlookEvents.FolderContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.adxOutlookEvents_FolderContextMenuDisplay);
            this.adxOutlookEvents.StoreContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.adxOutlookEvents_StoreContextMenuDisplay);
            this.adxOutlookEvents.ItemContextMenuDisplay += new AddinExpress.MSO.ADXOlContextMenu_EventHandler(this.adxOutlookEvents_ItemContextMenuDisplay);
            this.adxOutlookEvents.ContextMenuClose += new AddinExpress.MSO.ADXOlContextMenuClose_EventHandler(this.adxOutlookEvents_ContextMenuClose);
            // 
            // archiveInspectorToolbar
            // 
            resources.ApplyResources(this.archiveInspectorToolbar, "archiveInspectorToolbar");
            this.archiveInspectorToolbar.CommandBarTag = "d231d697-add2-4f80-a625-eb5303b41605";
            this.archiveInspectorToolbar.Controls.Add(this.archiveInspectorToolbarButton);
            this.archiveInspectorToolbar.Controls.Add(this.archiveToInspectorToolbarButton);
            this.archiveInspectorToolbar.ItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.olMailItem | AddinExpress.MSO.ADXOlInspectorItemTypes.olAppointmentItem | AddinExpress.MSO.ADXOlInspectorItemTypes.olPostItem;
            this.archiveInspectorToolbar.Temporary = true;
            this.archiveInspectorToolbar.UpdateCounter = 13;
            // 
            // archiveInspectorToolbarButton
            // 
            resources.ApplyResources(this.archiveInspectorToolbarButton, "archiveInspectorToolbarButton");
            this.archiveInspectorToolbarButton.ControlTag = "4d779479-915a-4b3c-871d-8bc50d7e6ba9";
            this.archiveInspectorToolbarButton.Image = 0;
            this.archiveInspectorToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveInspectorToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveInspectorToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveInspectorToolbarButton.Temporary = true;
            this.archiveInspectorToolbarButton.UpdateCounter = 15;
            this.archiveInspectorToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveInspectorToolbarButton_Click);
            // 
            // archiveToInspectorToolbarButton
            // 
            resources.ApplyResources(this.archiveToInspectorToolbarButton, "archiveToInspectorToolbarButton");
            this.archiveToInspectorToolbarButton.ControlTag = "0a21126e-cbfd-41ee-a87d-115b81912c99";
            this.archiveToInspectorToolbarButton.Image = 1;
            this.archiveToInspectorToolbarButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveToInspectorToolbarButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveToInspectorToolbarButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIcon;
            this.archiveToInspectorToolbarButton.Temporary = true;
            this.archiveToInspectorToolbarButton.UpdateCounter = 16;
            this.archiveToInspectorToolbarButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveToInspectorToolbarButton_Click);
            // 
            // archiveExplorerMainMenu
            // 
            resources.ApplyResources(this.archiveExplorerMainMenu, "archiveExplorerMainMenu");
            this.archiveExplorerMainMenu.CommandBarTag = "9e307a56-9265-4cc7-a864-a48e086dea42";
            this.archiveExplorerMainMenu.Controls.Add(this.archiveExplorerMainMenuPopup);
            this.archiveExplorerMainMenu.Temporary = true;
            this.archiveExplorerMainMenu.UpdateCounter = 4;
            this.archiveExplorerMainMenu.UseForRibbon = true;
            // 
            // archiveExplorerMainMenuPopup
            // 
            this.archiveExplorerMainMenuPopup.BeforeID = 30010;
            resources.ApplyResources(this.archiveExplorerMainMenuPopup, "archiveExplorerMainMenuPopup");
            this.archiveExplorerMainMenuPopup.Controls.Add(this.archiveExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.archiveToExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.archiveFolderExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.archiveFolderToExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.archiveFilesToExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.settingsExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.troubleshooterExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.helpExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.Controls.Add(this.aboutExplorerMainMenuButton);
            this.archiveExplorerMainMenuPopup.ControlTag = "da806515-1514-4d02-8750-dc280d5ae372";
            this.archiveExplorerMainMenuPopup.Temporary = true;
            this.archiveExplorerMainMenuPopup.UpdateCounter = 18;
            // 
            // archiveExplorerMainMenuButton
            // 
            this.archiveExplorerMainMenuButton.BeginGroup = true;
            resources.ApplyResources(this.archiveExplorerMainMenuButton, "archiveExplorerMainMenuButton");
            this.archiveExplorerMainMenuButton.ControlTag = "babf5b5e-a059-4363-97a0-b6f34aa220ff";
            this.archiveExplorerMainMenuButton.Image = 0;
            this.archiveExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveExplorerMainMenuButton.Temporary = true;
            this.archiveExplorerMainMenuButton.UpdateCounter = 9;
            this.archiveExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveExplorerMainMenuButton_Click);
            // 
            // archiveToExplorerMainMenuButton
            // 
            resources.ApplyResources(this.archiveToExplorerMainMenuButton, "archiveToExplorerMainMenuButton");
            this.archiveToExplorerMainMenuButton.ControlTag = "134cfeaa-8c37-45af-8a3d-db5246146b4c";
            this.archiveToExplorerMainMenuButton.Image = 1;
            this.archiveToExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveToExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveToExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveToExplorerMainMenuButton.Temporary = true;
            this.archiveToExplorerMainMenuButton.UpdateCounter = 8;
            this.archiveToExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveToExplorerMainMenuButton_Click);
            // 
            // archiveFolderExplorerMainMenuButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerMainMenuButton, "archiveFolderExplorerMainMenuButton");
            this.archiveFolderExplorerMainMenuButton.ControlTag = "64c84699-4197-4c29-b89b-0fedd73fc428";
            this.archiveFolderExplorerMainMenuButton.Image = 2;
            this.archiveFolderExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveFolderExplorerMainMenuButton.Temporary = true;
            this.archiveFolderExplorerMainMenuButton.UpdateCounter = 9;
            this.archiveFolderExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderExplorerMainMenuButton_Click);
            // 
            // archiveFolderToExplorerMainMenuButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerMainMenuButton, "archiveFolderToExplorerMainMenuButton");
            this.archiveFolderToExplorerMainMenuButton.ControlTag = "27d4ebfc-9d36-494f-be57-f632290415aa";
            this.archiveFolderToExplorerMainMenuButton.Image = 3;
            this.archiveFolderToExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFolderToExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFolderToExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveFolderToExplorerMainMenuButton.Temporary = true;
            this.archiveFolderToExplorerMainMenuButton.UpdateCounter = 16;
            this.archiveFolderToExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFolderToExplorerMainMenuButton_Click);
            // 
            // archiveFilesToExplorerMainMenuButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerMainMenuButton, "archiveFilesToExplorerMainMenuButton");
            this.archiveFilesToExplorerMainMenuButton.ControlTag = "d651bb3e-5d1a-4887-8102-d7fd6672cac2";
            this.archiveFilesToExplorerMainMenuButton.Image = 5;
            this.archiveFilesToExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveFilesToExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveFilesToExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveFilesToExplorerMainMenuButton.Temporary = true;
            this.archiveFilesToExplorerMainMenuButton.UpdateCounter = 10;
            this.archiveFilesToExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveFilesToExplorerMainMenuButton_Click);
            // 
            // settingsExplorerMainMenuButton
            // 
            this.settingsExplorerMainMenuButton.BeginGroup = true;
            resources.ApplyResources(this.settingsExplorerMainMenuButton, "settingsExplorerMainMenuButton");
            this.settingsExplorerMainMenuButton.ControlTag = "b359ac62-b30f-428d-9fed-3bafe9c3d6dc";
            this.settingsExplorerMainMenuButton.Image = 4;
            this.settingsExplorerMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.settingsExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.settingsExplorerMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.settingsExplorerMainMenuButton.Temporary = true;
            this.settingsExplorerMainMenuButton.UpdateCounter = 12;
            this.settingsExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.settingsExplorerMainMenuButton_Click);
            // 
            // troubleshooterExplorerMainMenuButton
            // 
            resources.ApplyResources(this.troubleshooterExplorerMainMenuButton, "troubleshooterExplorerMainMenuButton");
            this.troubleshooterExplorerMainMenuButton.ControlTag = "c4f70b62-a28c-4847-9718-56a7c52f7ced";
            this.troubleshooterExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.troubleshooterExplorerMainMenuButton.Temporary = true;
            this.troubleshooterExplorerMainMenuButton.UpdateCounter = 8;
            this.troubleshooterExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.troubleshooterExplorerMainMenuButton_Click);
            // 
            // helpExplorerMainMenuButton
            // 
            resources.ApplyResources(this.helpExplorerMainMenuButton, "helpExplorerMainMenuButton");
            this.helpExplorerMainMenuButton.ControlTag = "38a7083f-5054-4554-8575-b63334202296";
            this.helpExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.helpExplorerMainMenuButton.Temporary = true;
            this.helpExplorerMainMenuButton.UpdateCounter = 8;
            this.helpExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.helpExplorerMainMenuButton_Click);
            // 
            // aboutExplorerMainMenuButton
            // 
            resources.ApplyResources(this.aboutExplorerMainMenuButton, "aboutExplorerMainMenuButton");
            this.aboutExplorerMainMenuButton.ControlTag = "2d59799f-064b-44a5-bb00-6cb36f5da695";
            this.aboutExplorerMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.aboutExplorerMainMenuButton.Temporary = true;
            this.aboutExplorerMainMenuButton.UpdateCounter = 5;
            this.aboutExplorerMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.aboutExplorerMainMenuButton_Click);
            // 
            // archiveInspectorMainMenu
            // 
            resources.ApplyResources(this.archiveInspectorMainMenu, "archiveInspectorMainMenu");
            this.archiveInspectorMainMenu.CommandBarTag = "f364ddb7-7e0f-4727-be50-9364c2293749";
            this.archiveInspectorMainMenu.Controls.Add(this.archiveInspectorMainMenuPopup);
            this.archiveInspectorMainMenu.Temporary = true;
            this.archiveInspectorMainMenu.UpdateCounter = 6;
            // 
            // archiveInspectorMainMenuPopup
            // 
            this.archiveInspectorMainMenuPopup.BeforeID = 30010;
            resources.ApplyResources(this.archiveInspectorMainMenuPopup, "archiveInspectorMainMenuPopup");
            this.archiveInspectorMainMenuPopup.Controls.Add(this.archiveInspectorMainMenuButton);
            this.archiveInspectorMainMenuPopup.Controls.Add(this.archiveToInspectorMainMenuButton);
            this.archiveInspectorMainMenuPopup.ControlTag = "87a45eab-e7aa-4b2e-82a0-571b1d8de3d6";
            this.archiveInspectorMainMenuPopup.Temporary = true;
            this.archiveInspectorMainMenuPopup.UpdateCounter = 3;
            // 
            // archiveInspectorMainMenuButton
            // 
            this.archiveInspectorMainMenuButton.BeginGroup = true;
            resources.ApplyResources(this.archiveInspectorMainMenuButton, "archiveInspectorMainMenuButton");
            this.archiveInspectorMainMenuButton.ControlTag = "560da584-2e2b-45d5-b319-267bcefba1e7";
            this.archiveInspectorMainMenuButton.Image = 0;
            this.archiveInspectorMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveInspectorMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveInspectorMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveInspectorMainMenuButton.Temporary = true;
            this.archiveInspectorMainMenuButton.UpdateCounter = 9;
            this.archiveInspectorMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveInspectorMainMenuButton_Click);
            // 
            // archiveToInspectorMainMenuButton
            // 
            resources.ApplyResources(this.archiveToInspectorMainMenuButton, "archiveToInspectorMainMenuButton");
            this.archiveToInspectorMainMenuButton.ControlTag = "969b2483-afc7-4896-9aa5-8bb792c57033";
            this.archiveToInspectorMainMenuButton.Image = 1;
            this.archiveToInspectorMainMenuButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveToInspectorMainMenuButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveToInspectorMainMenuButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveToInspectorMainMenuButton.Temporary = true;
            this.archiveToInspectorMainMenuButton.UpdateCounter = 9;
            this.archiveToInspectorMainMenuButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveToInspectorMainMenuButton_Click);
            // 
            // archiveInspectorRibbonTab
            // 
            resources.ApplyResources(this.archiveInspectorRibbonTab, "archiveInspectorRibbonTab");
            this.archiveInspectorRibbonTab.Controls.Add(this.archiveInspectorRibbonGroup);
            this.archiveInspectorRibbonTab.Id = "adxRibbonTab_1f40d43f48b2442786fb44f091e47492";
            this.archiveInspectorRibbonTab.IdMso = "TabReadMessage";
            this.archiveInspectorRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookReport;
            // 
            // archiveInspectorRibbonGroup
            // 
            resources.ApplyResources(this.archiveInspectorRibbonGroup, "archiveInspectorRibbonGroup");
            this.archiveInspectorRibbonGroup.Controls.Add(this.archiveInspectorRibbonButton);
            this.archiveInspectorRibbonGroup.Controls.Add(this.archiveToInspectorRibbonButton);
            this.archiveInspectorRibbonGroup.Id = "adxRibbonGroup_f20cb85ae20243a4b9557fe7dfb1716f";
            this.archiveInspectorRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveInspectorRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookReport;
            // 
            // archiveInspectorRibbonButton
            // 
            resources.ApplyResources(this.archiveInspectorRibbonButton, "archiveInspectorRibbonButton");
            this.archiveInspectorRibbonButton.Id = "adxRibbonButton_4905a9b7752e4504bf3bcca89ee43adb";
            this.archiveInspectorRibbonButton.Image = 0;
            this.archiveInspectorRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveInspectorRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveInspectorRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookReport;
            this.archiveInspectorRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveInspectorRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveInspectorRibbonButton_OnClick);
            this.archiveInspectorRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveInspectorRibbonButton_PropertyChanging);
            // 
            // archiveToInspectorRibbonButton
            // 
            resources.ApplyResources(this.archiveToInspectorRibbonButton, "archiveToInspectorRibbonButton");
            this.archiveToInspectorRibbonButton.Id = "adxRibbonButton_b5b2bb02eac14facb8ac0ead8eb9fe8a";
            this.archiveToInspectorRibbonButton.Image = 1;
            this.archiveToInspectorRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveToInspectorRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToInspectorRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead | AddinExpress.MSO.ADXRibbons.msrOutlookReport;
            this.archiveToInspectorRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveToInspectorRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToInspectorRibbonButton_OnClick);
            this.archiveToInspectorRibbonButton.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.archiveToInspectorRibbonButton_PropertyChanging);
            // 
            // archiveFolderRibbonContextMenu
            // 
            this.archiveFolderRibbonContextMenu.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuFolder"});
            this.archiveFolderRibbonContextMenu.Controls.Add(this.archiveFolderRibbonContextSeparator);
            this.archiveFolderRibbonContextMenu.Controls.Add(this.archiveFolderRibbonContextButton);
            this.archiveFolderRibbonContextMenu.Controls.Add(this.archiveFolderToRibbonContextButton);
            this.archiveFolderRibbonContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;

            // 
            // archiveFolderRibbonContextSeparator
            // 
            this.archiveFolderRibbonContextSeparator.Id = "adxRibbonMenuSeparator_ce405a19eb61433c8e182989d42731c3";
            this.archiveFolderRibbonContextSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveFolderRibbonContextButton
            // 
            resources.ApplyResources(this.archiveFolderRibbonContextButton, "archiveFolderRibbonContextButton");
            this.archiveFolderRibbonContextButton.Id = "adxRibbonButton_db0f7e80df8641edbdd1b34f6bafc15d";
            this.archiveFolderRibbonContextButton.Image = 2;
            this.archiveFolderRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderRibbonContextButton_OnClick);
            // 
            // archiveFolderToRibbonContextButton
            // 
            resources.ApplyResources(this.archiveFolderToRibbonContextButton, "archiveFolderToRibbonContextButton");
            this.archiveFolderToRibbonContextButton.Id = "adxRibbonButton_21267f3bce7b42898b15b37d610e2742";
            this.archiveFolderToRibbonContextButton.Image = 3;
            this.archiveFolderToRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderToRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderToRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderToRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderToRibbonContextButton_OnClick);
            // 
            // archiveItemRibbonContextMenu
            // 
            this.archiveItemRibbonContextMenu.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuMailItem",
            "Outlook.Explorer.ContextMenuRemoteDocument",
            "Outlook.Explorer.ContextMenuMultipleItems",
            "Outlook.Explorer.ContextMenuCalendarItem"});
            this.archiveItemRibbonContextMenu.Controls.Add(this.archiveItemRibbonContextSeparator);
            this.archiveItemRibbonContextMenu.Controls.Add(this.archiveItemRibbonContextButton);
            this.archiveItemRibbonContextMenu.Controls.Add(this.archiveToItemRibbonContextButton);
            this.archiveItemRibbonContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;

            // 
            // archiveItemRibbonContextSeparator
            // 
            this.archiveItemRibbonContextSeparator.Id = "adxRibbonMenuSeparator_b3724055952f4fd09f0f98f11e07e155";
            this.archiveItemRibbonContextSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveItemRibbonContextButton
            // 
            resources.ApplyResources(this.archiveItemRibbonContextButton, "archiveItemRibbonContextButton");
            this.archiveItemRibbonContextButton.Id = "adxRibbonButton_3b4880d8ed934024af9e185c8fc23a23";
            this.archiveItemRibbonContextButton.Image = 0;
            this.archiveItemRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveItemRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveItemRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveItemRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveItemRibbonContextButton_OnClick);
            // 
            // archiveToItemRibbonContextButton
            // 
            resources.ApplyResources(this.archiveToItemRibbonContextButton, "archiveToItemRibbonContextButton");
            this.archiveToItemRibbonContextButton.Id = "adxRibbonButton_6207a8ed7c9a45ef8129e5ec710656ed";
            this.archiveToItemRibbonContextButton.Image = 1;
            this.archiveToItemRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveToItemRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToItemRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveToItemRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToItemRibbonContextButton_OnClick);
            // 
            // archiveStoreContextMenu
            // 
            resources.ApplyResources(this.archiveStoreContextMenu, "archiveStoreContextMenu");
            this.archiveStoreContextMenu.CommandBarTag = "93808fd1-14d4-4c17-b87f-ec2a51cae21b";
            this.archiveStoreContextMenu.Controls.Add(this.archiveStoreContextButton);
            this.archiveStoreContextMenu.Controls.Add(this.archiveStoreToContextButton);
            this.archiveStoreContextMenu.SupportedApp = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveStoreContextMenu.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.archiveStoreContextMenu.Temporary = true;
            this.archiveStoreContextMenu.UpdateCounter = 8;
            this.archiveStoreContextMenu.BeforeAddControls += new global::System.EventHandler(this.archiveStoreContextMenu_BeforeAddControls);
            // 
            // archiveStoreContextButton
            // 
            this.archiveStoreContextButton.BeginGroup = true;
            resources.ApplyResources(this.archiveStoreContextButton, "archiveStoreContextButton");
            this.archiveStoreContextButton.ControlTag = "693454c9-c7e9-4061-9cdf-e5cb539ce223";
            this.archiveStoreContextButton.Image = 2;
            this.archiveStoreContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveStoreContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveStoreContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveStoreContextButton.Temporary = true;
            this.archiveStoreContextButton.UpdateCounter = 10;
            this.archiveStoreContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveStoreContextButton_Click);
            // 
            // archiveStoreToContextButton
            // 
            resources.ApplyResources(this.archiveStoreToContextButton, "archiveStoreToContextButton");
            this.archiveStoreToContextButton.ControlTag = "ab86e1ba-f379-4128-9aaa-8bc863b3dd34";
            this.archiveStoreToContextButton.Image = 3;
            this.archiveStoreToContextButton.ImageList = this.archiveImageListBmp16x16;
            this.archiveStoreToContextButton.ImageTransparentColor = global::System.Drawing.Color.Magenta;
            this.archiveStoreToContextButton.Style = AddinExpress.MSO.ADXMsoButtonStyle.msoButtonIconAndCaption;
            this.archiveStoreToContextButton.Temporary = true;
            this.archiveStoreToContextButton.UpdateCounter = 10;
            this.archiveStoreToContextButton.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.archiveStoreToContextButton_Click);
            // 
            // archiveStoreRibbonContextMenu
            // 
            this.archiveStoreRibbonContextMenu.ContextMenuNames.AddRange(new string[] {
            "Outlook.Explorer.ContextMenuStore"});
            this.archiveStoreRibbonContextMenu.Controls.Add(this.archiveStoreRibbonContextSeparator);
            this.archiveStoreRibbonContextMenu.Controls.Add(this.archiveStoreRibbonContextButton);
            this.archiveStoreRibbonContextMenu.Controls.Add(this.archiveStoreToRibbonContextButton);
            this.archiveStoreRibbonContextMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;

            // 
            // archiveStoreRibbonContextSeparator
            // 
            this.archiveStoreRibbonContextSeparator.Id = "adxRibbonMenuSeparator_73b3bdc95ce942a4bc9fbcf7263571f7";
            this.archiveStoreRibbonContextSeparator.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveStoreRibbonContextButton
            // 
            resources.ApplyResources(this.archiveStoreRibbonContextButton, "archiveStoreRibbonContextButton");
            this.archiveStoreRibbonContextButton.Id = "adxRibbonButton_3a944cbbe2ef49069635163f94192930";
            this.archiveStoreRibbonContextButton.Image = 2;
            this.archiveStoreRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveStoreRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveStoreRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveStoreRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveStoreRibbonContextButton_OnClick);
            // 
            // archiveStoreToRibbonContextButton
            // 
            resources.ApplyResources(this.archiveStoreToRibbonContextButton, "archiveStoreToRibbonContextButton");
            this.archiveStoreToRibbonContextButton.Id = "adxRibbonButton_419f5a5eacce41b798a49a9c4b6379ef";
            this.archiveStoreToRibbonContextButton.Image = 3;
            this.archiveStoreToRibbonContextButton.ImageList = this.archiveImageListPng16x16;
            this.archiveStoreToRibbonContextButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveStoreToRibbonContextButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveStoreToRibbonContextButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveStoreToRibbonContextButton_OnClick);
            // 
            // archiveAppointmentRibbonTab
            // 
            resources.ApplyResources(this.archiveAppointmentRibbonTab, "archiveAppointmentRibbonTab");
            this.archiveAppointmentRibbonTab.Controls.Add(this.archiveAppointmentRibbonGroup);
            this.archiveAppointmentRibbonTab.Id = "adxRibbonTab_1f98d43f31b2442786fb44f091e47521";
            this.archiveAppointmentRibbonTab.IdMso = "TabAppointment";
            this.archiveAppointmentRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            // 
            // archiveAppointmentRibbonGroup
            // 
            resources.ApplyResources(this.archiveAppointmentRibbonGroup, "archiveAppointmentRibbonGroup");
            this.archiveAppointmentRibbonGroup.Controls.Add(this.archiveAppointmentRibbonButton);
            this.archiveAppointmentRibbonGroup.Controls.Add(this.archiveToAppointmentRibbonButton);
            this.archiveAppointmentRibbonGroup.Id = "adxRibbonGroup_f20cb53ae20243a4b9557fe7dfb1711f";
            this.archiveAppointmentRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveAppointmentRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            // 
            // archiveAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveAppointmentRibbonButton, "archiveAppointmentRibbonButton");
            this.archiveAppointmentRibbonButton.Id = "adxRibbonButton_4905a9b6552e4504bf3bcca92ee99adb";
            this.archiveAppointmentRibbonButton.Image = 0;
            this.archiveAppointmentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            this.archiveAppointmentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveAppointmentRibbonButton_OnClick);
            // 
            // archiveToAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveToAppointmentRibbonButton, "archiveToAppointmentRibbonButton");
            this.archiveToAppointmentRibbonButton.Id = "adxRibbonButton_b5b2bb28eac14facb8ac0ead8eb9re8a";
            this.archiveToAppointmentRibbonButton.Image = 1;
            this.archiveToAppointmentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveToAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            this.archiveToAppointmentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveToAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToAppointmentRibbonButton_OnClick);
            // 
            // archiveExplorerCalendarRecurrentRibbonTab
            // 
            resources.ApplyResources(this.archiveExplorerCalendarRecurrentRibbonTab, "archiveExplorerCalendarRecurrentRibbonTab");
            this.archiveExplorerCalendarRecurrentRibbonTab.Context = "Outlook.TabSetReccurringAppointment";
            this.archiveExplorerCalendarRecurrentRibbonTab.Controls.Add(this.archiveExplorerCalendarRecurrentRibbonGroup);
            this.archiveExplorerCalendarRecurrentRibbonTab.Id = "adxRibbonTab_ee08ba5d00984e7c947a6dc4cba00a9e";
            this.archiveExplorerCalendarRecurrentRibbonTab.IdMso = "TabRecurringAppointment";
            this.archiveExplorerCalendarRecurrentRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarRecurrentRibbonGroup
            // 
            resources.ApplyResources(this.archiveExplorerCalendarRecurrentRibbonGroup, "archiveExplorerCalendarRecurrentRibbonGroup");
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveExplorerCalendarRecurrentRibbonMenu);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveFilesToExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveToExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveFolderExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Controls.Add(this.archiveFolderToExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonGroup.Id = "adxRibbonGroup_5f16bd136d624804b03b8fdead148011";
            this.archiveExplorerCalendarRecurrentRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarRecurrentRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarRecurrentRibbonMenu
            // 
            resources.ApplyResources(this.archiveExplorerCalendarRecurrentRibbonMenu, "archiveExplorerCalendarRecurrentRibbonMenu");
            this.archiveExplorerCalendarRecurrentRibbonMenu.Controls.Add(this.settingsExplorerCalendarRecurrentRibbonButton);
            this.archiveExplorerCalendarRecurrentRibbonMenu.Controls.Add(this.troubleshooterExplorerCalendarRecurrentRibbon);
            this.archiveExplorerCalendarRecurrentRibbonMenu.Controls.Add(this.helpExplorerCalendarRecurrentRibbon);
            this.archiveExplorerCalendarRecurrentRibbonMenu.Controls.Add(this.aboutExplorerCalendarRecurrentRibbon);
            this.archiveExplorerCalendarRecurrentRibbonMenu.Id = "adxRibbonMenu_736bc85ebfe14dcda4cdb30b08fe8f11";
            this.archiveExplorerCalendarRecurrentRibbonMenu.Image = 2;
            this.archiveExplorerCalendarRecurrentRibbonMenu.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarRecurrentRibbonMenu.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarRecurrentRibbonMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarRecurrentRibbonMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            // 
            // settingsExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.settingsExplorerCalendarRecurrentRibbonButton, "settingsExplorerCalendarRecurrentRibbonButton");
            this.settingsExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_a34b280a1e1e4b1493d58d42f5ffad22";
            this.settingsExplorerCalendarRecurrentRibbonButton.Image = 4;
            this.settingsExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.settingsExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.settingsExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.settingsExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settingsExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // troubleshooterExplorerCalendarRecurrentRibbon
            // 
            resources.ApplyResources(this.troubleshooterExplorerCalendarRecurrentRibbon, "troubleshooterExplorerCalendarRecurrentRibbon");
            this.troubleshooterExplorerCalendarRecurrentRibbon.Id = "adxRibbonButton_999bd020f5c54dcaa7d6c6c308544d34";
            this.troubleshooterExplorerCalendarRecurrentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.troubleshooterExplorerCalendarRecurrentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.troubleshooterExplorerCalendarRecurrentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.troubleshooterExplorerCalendarRecurrentRibbon_OnClick);
            // 
            // helpExplorerCalendarRecurrentRibbon
            // 
            resources.ApplyResources(this.helpExplorerCalendarRecurrentRibbon, "helpExplorerCalendarRecurrentRibbon");
            this.helpExplorerCalendarRecurrentRibbon.Id = "adxRibbonButton_057f52560182435c97d29c84f41e2156";
            this.helpExplorerCalendarRecurrentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.helpExplorerCalendarRecurrentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.helpExplorerCalendarRecurrentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpExplorerCalendarRecurrentRibbon_OnClick);
            // 
            // aboutExplorerCalendarRecurrentRibbon
            // 
            resources.ApplyResources(this.aboutExplorerCalendarRecurrentRibbon, "aboutExplorerCalendarRecurrentRibbon");
            this.aboutExplorerCalendarRecurrentRibbon.Id = "adxRibbonButton_c5810847148849f181463e1e3aca1c67";
            this.aboutExplorerCalendarRecurrentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.aboutExplorerCalendarRecurrentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.aboutExplorerCalendarRecurrentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.aboutExplorerCalendarRecurrentRibbon_OnClick);
            // 
            // archiveExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.archiveExplorerCalendarRecurrentRibbonButton, "archiveExplorerCalendarRecurrentRibbonButton");
            this.archiveExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_d18740ed19224b269a00e051d9ed178";
            this.archiveExplorerCalendarRecurrentRibbonButton.Image = 0;
            this.archiveExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarRecurrentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // archiveFilesToExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerCalendarRecurrentRibbonButton, "archiveFilesToExplorerCalendarRecurrentRibbonButton");
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_5bcc9612ccdb43a3b32070923a952112";
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.Image = 3;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.ShowCaption = false;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveFilesToExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFilesToExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // archiveToExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.archiveToExplorerCalendarRecurrentRibbonButton, "archiveToExplorerCalendarRecurrentRibbonButton");
            this.archiveToExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_52a39980f52b499a8d695e228414da35";
            this.archiveToExplorerCalendarRecurrentRibbonButton.Image = 1;
            this.archiveToExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveToExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveToExplorerCalendarRecurrentRibbonButton.ShowCaption = false;
            this.archiveToExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // archiveFolderExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerCalendarRecurrentRibbonButton, "archiveFolderExplorerCalendarRecurrentRibbonButton");
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_a814d28671d44ea58476485f28cab676";
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.Image = 2;
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.ShowCaption = false;
            this.archiveFolderExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // archiveFolderToExplorerCalendarRecurrentRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerCalendarRecurrentRibbonButton, "archiveFolderToExplorerCalendarRecurrentRibbonButton");
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.Id = "adxRibbonButton_9e8bd680563e4223ad027c786e4d9777";
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.Image = 3;
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.ShowCaption = false;
            this.archiveFolderToExplorerCalendarRecurrentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderToExplorerCalendarRecurrentRibbonButton_OnClick);
            // 
            // archiveExplorerCalendarAppointmentRibbonTab
            // 
            resources.ApplyResources(this.archiveExplorerCalendarAppointmentRibbonTab, "archiveExplorerCalendarAppointmentRibbonTab");
            this.archiveExplorerCalendarAppointmentRibbonTab.Context = "Outlook.TabSetAppointment";
            this.archiveExplorerCalendarAppointmentRibbonTab.Controls.Add(this.archiveExplorerCalendarAppointmentRibbonGroup);
            this.archiveExplorerCalendarAppointmentRibbonTab.Id = "adxRibbonTab_ee08ba5d00984e7c947a6dc4cba00a12";
            this.archiveExplorerCalendarAppointmentRibbonTab.IdMso = "TabAppointment";
            this.archiveExplorerCalendarAppointmentRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarAppointmentRibbonGroup
            // 
            resources.ApplyResources(this.archiveExplorerCalendarAppointmentRibbonGroup, "archiveExplorerCalendarAppointmentRibbonGroup");
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveExplorerCalendarAppointmentRibbonMenu);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveFilesToExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveToExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveFolderExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Controls.Add(this.archiveFolderToExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonGroup.Id = "adxRibbonGroup_5f16bd136d624804b03b8fdead148023";
            this.archiveExplorerCalendarAppointmentRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarAppointmentRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarAppointmentRibbonMenu
            // 
            resources.ApplyResources(this.archiveExplorerCalendarAppointmentRibbonMenu, "archiveExplorerCalendarAppointmentRibbonMenu");
            this.archiveExplorerCalendarAppointmentRibbonMenu.Controls.Add(this.settingsExplorerCalendarAppointmentRibbonButton);
            this.archiveExplorerCalendarAppointmentRibbonMenu.Controls.Add(this.troubleshooterExplorerCalendarAppointmentRibbon);
            this.archiveExplorerCalendarAppointmentRibbonMenu.Controls.Add(this.helpExplorerCalendarAppointmentRibbon);
            this.archiveExplorerCalendarAppointmentRibbonMenu.Controls.Add(this.aboutExplorerCalendarAppointmentRibbon);
            this.archiveExplorerCalendarAppointmentRibbonMenu.Id = "adxRibbonMenu_736bc85ebfe14dcda4cdb30b08fe8f54";
            this.archiveExplorerCalendarAppointmentRibbonMenu.Image = 2;
            this.archiveExplorerCalendarAppointmentRibbonMenu.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarAppointmentRibbonMenu.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarAppointmentRibbonMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarAppointmentRibbonMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            // 
            // settingsExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.settingsExplorerCalendarAppointmentRibbonButton, "settingsExplorerCalendarAppointmentRibbonButton");
            this.settingsExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_a34b280a1e1e4b1493d58d42f5ffad56";
            this.settingsExplorerCalendarAppointmentRibbonButton.Image = 4;
            this.settingsExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.settingsExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.settingsExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.settingsExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settingsExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // troubleshooterExplorerCalendarAppointmentRibbon
            // 
            resources.ApplyResources(this.troubleshooterExplorerCalendarAppointmentRibbon, "troubleshooterExplorerCalendarAppointmentRibbon");
            this.troubleshooterExplorerCalendarAppointmentRibbon.Id = "adxRibbonButton_999bd020f5c54dcaa7d6c6c308544d77";
            this.troubleshooterExplorerCalendarAppointmentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.troubleshooterExplorerCalendarAppointmentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.troubleshooterExplorerCalendarAppointmentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.troubleshooterExplorerCalendarAppointmentRibbon_OnClick);
            // 
            // helpExplorerCalendarAppointmentRibbon
            // 
            resources.ApplyResources(this.helpExplorerCalendarAppointmentRibbon, "helpExplorerCalendarAppointmentRibbon");
            this.helpExplorerCalendarAppointmentRibbon.Id = "adxRibbonButton_057f52560182435c97d29c84f41e2184";
            this.helpExplorerCalendarAppointmentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.helpExplorerCalendarAppointmentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.helpExplorerCalendarAppointmentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpExplorerCalendarAppointmentRibbon_OnClick);
            // 
            // aboutExplorerCalendarAppointmentRibbon
            // 
            resources.ApplyResources(this.aboutExplorerCalendarAppointmentRibbon, "aboutExplorerCalendarAppointmentRibbon");
            this.aboutExplorerCalendarAppointmentRibbon.Id = "adxRibbonButton_c5810847148849f181463e1e3aca1c28";
            this.aboutExplorerCalendarAppointmentRibbon.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.aboutExplorerCalendarAppointmentRibbon.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.aboutExplorerCalendarAppointmentRibbon.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.aboutExplorerCalendarAppointmentRibbon_OnClick);
            // 
            // archiveExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveExplorerCalendarAppointmentRibbonButton, "archiveExplorerCalendarAppointmentRibbonButton");
            this.archiveExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_d18740ed19224b269a00e051d9ed103";
            this.archiveExplorerCalendarAppointmentRibbonButton.Image = 0;
            this.archiveExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarAppointmentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // archiveFilesToExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerCalendarAppointmentRibbonButton, "archiveFilesToExplorerCalendarAppointmentRibbonButton");
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_5bcc9612ccdb43a3b32070923a952193";
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.Image = 3;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.ShowCaption = false;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveFilesToExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFilesToExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // archiveToExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveToExplorerCalendarAppointmentRibbonButton, "archiveToExplorerCalendarAppointmentRibbonButton");
            this.archiveToExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_52a39980f52b499a8d695e228414da27";
            this.archiveToExplorerCalendarAppointmentRibbonButton.Image = 1;
            this.archiveToExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveToExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveToExplorerCalendarAppointmentRibbonButton.ShowCaption = false;
            this.archiveToExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // archiveFolderExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerCalendarAppointmentRibbonButton, "archiveFolderExplorerCalendarAppointmentRibbonButton");
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_a814d28671d44ea58476485f28cab665";
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.Image = 2;
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.ShowCaption = false;
            this.archiveFolderExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // archiveFolderToExplorerCalendarAppointmentRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerCalendarAppointmentRibbonButton, "archiveFolderToExplorerCalendarAppointmentRibbonButton");
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.Id = "adxRibbonButton_9e8bd680563e4223ad027c786e4d9732";
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.Image = 3;
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.ShowCaption = false;
            this.archiveFolderToExplorerCalendarAppointmentRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderToExplorerCalendarAppointmentRibbonButton_OnClick);
            // 
            // archiveExplorerCalendarTableViewRibbonTab
            // 
            resources.ApplyResources(this.archiveExplorerCalendarTableViewRibbonTab, "archiveExplorerCalendarTableViewRibbonTab");
            this.archiveExplorerCalendarTableViewRibbonTab.Controls.Add(this.archiveExplorerCalendarTableViewRibbonGroup);
            this.archiveExplorerCalendarTableViewRibbonTab.Id = "adxRibbonTab_ee08ba5d00984e7c947a6dc4cba31a5e";
            this.archiveExplorerCalendarTableViewRibbonTab.IdMso = "TabCalendarTableView";
            this.archiveExplorerCalendarTableViewRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarTableViewRibbonGroup
            // 
            resources.ApplyResources(this.archiveExplorerCalendarTableViewRibbonGroup, "archiveExplorerCalendarTableViewRibbonGroup");
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveExplorerCalendarTableViewRibbonMenu);
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveFilesToExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveToExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveFolderExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonGroup.Controls.Add(this.archiveFolderToExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonGroup.Id = "adxRibbonGroup_5f16bd136d624804b0558fdead1480b1";
            this.archiveExplorerCalendarTableViewRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarTableViewRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            // archiveExplorerCalendarTableViewRibbonMenu
            // 
            resources.ApplyResources(this.archiveExplorerCalendarTableViewRibbonMenu, "archiveExplorerCalendarTableViewRibbonMenu");
            this.archiveExplorerCalendarTableViewRibbonMenu.Controls.Add(this.settingsExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonMenu.Controls.Add(this.troubleshooterExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonMenu.Controls.Add(this.helpExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonMenu.Controls.Add(this.aboutExplorerCalendarTableViewRibbonButton);
            this.archiveExplorerCalendarTableViewRibbonMenu.Id = "adxRibbonMenu_736bc85ebfe14ddda4cdb30b08fe8f96";
            this.archiveExplorerCalendarTableViewRibbonMenu.Image = 2;
            this.archiveExplorerCalendarTableViewRibbonMenu.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarTableViewRibbonMenu.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarTableViewRibbonMenu.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarTableViewRibbonMenu.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            // 
            // settingsExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.settingsExplorerCalendarTableViewRibbonButton, "settingsExplorerCalendarTableViewRibbonButton");
            this.settingsExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_a34b280a1e1e321493d58d42f5ffad73";
            this.settingsExplorerCalendarTableViewRibbonButton.Image = 4;
            this.settingsExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.settingsExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.settingsExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.settingsExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.settingsExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // troubleshooterExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.troubleshooterExplorerCalendarTableViewRibbonButton, "troubleshooterExplorerCalendarTableViewRibbonButton");
            this.troubleshooterExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_999bd020f5354dcaa7d6c6c308544d80";
            this.troubleshooterExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.troubleshooterExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.troubleshooterExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.troubleshooterExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // helpExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.helpExplorerCalendarTableViewRibbonButton, "helpExplorerCalendarTableViewRibbonButton");
            this.helpExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_057f52560182435547d29c84f41e21c3";
            this.helpExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.helpExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.helpExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.helpExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // aboutExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.aboutExplorerCalendarTableViewRibbonButton, "aboutExplorerCalendarTableViewRibbonButton");
            this.aboutExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_c5810847148849f18146342e3aca1cce";
            this.aboutExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.aboutExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.aboutExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.aboutExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.archiveExplorerCalendarTableViewRibbonButton, "archiveExplorerCalendarTableViewRibbonButton");
            this.archiveExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_d18740ed19224b269a05a051d9ed1790";
            this.archiveExplorerCalendarTableViewRibbonButton.Image = 0;
            this.archiveExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveExplorerCalendarTableViewRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveFilesToExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.archiveFilesToExplorerCalendarTableViewRibbonButton, "archiveFilesToExplorerCalendarTableViewRibbonButton");
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_5bcc9612ccdb43a3b32070313a952141";
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.Image = 3;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.ShowCaption = false;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveFilesToExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFilesToExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveToExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.archiveToExplorerCalendarTableViewRibbonButton, "archiveToExplorerCalendarTableViewRibbonButton");
            this.archiveToExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_52a39980f52b499a9b695e228414dab3";
            this.archiveToExplorerCalendarTableViewRibbonButton.Image = 1;
            this.archiveToExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveToExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveToExplorerCalendarTableViewRibbonButton.ShowCaption = false;
            this.archiveToExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveFolderExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderExplorerCalendarTableViewRibbonButton, "archiveFolderExplorerCalendarTableViewRibbonButton");
            this.archiveFolderExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_a814d28671d490a58476485f28cab6e3";
            this.archiveFolderExplorerCalendarTableViewRibbonButton.Image = 2;
            this.archiveFolderExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderExplorerCalendarTableViewRibbonButton.ShowCaption = false;
            this.archiveFolderExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveFolderToExplorerCalendarTableViewRibbonButton
            // 
            resources.ApplyResources(this.archiveFolderToExplorerCalendarTableViewRibbonButton, "archiveFolderToExplorerCalendarTableViewRibbonButton");
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.Id = "adxRibbonButton_9e8bd680563a9223ad027c786e4d97e9";
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.Image = 3;
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.ImageList = this.archiveImageListPng16x16;
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.ShowCaption = false;
            this.archiveFolderToExplorerCalendarTableViewRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveFolderToExplorerCalendarTableViewRibbonButton_OnClick);
            // 
            // archiveMeetingResponseRibbonTab
            // 
            resources.ApplyResources(this.archiveMeetingResponseRibbonTab, "archiveMeetingResponseRibbonTab");
            this.archiveMeetingResponseRibbonTab.Controls.Add(this.archiveMeetingResponseRibbonGroup);
            this.archiveMeetingResponseRibbonTab.Id = "adxRibbonTab_1f98d43f31b2442786fb44f091e47533";
            this.archiveMeetingResponseRibbonTab.IdMso = "TabReadMessage";
            this.archiveMeetingResponseRibbonTab.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestSend | AddinExpress.MSO.ADXRibbons.msrOutlookResponseRead;
            // 
            // archiveMeetingResponseRibbonGroup
            // 
            resources.ApplyResources(this.archiveMeetingResponseRibbonGroup, "archiveMeetingResponseRibbonGroup");
            this.archiveMeetingResponseRibbonGroup.Controls.Add(this.archiveMeetingResponseRibbonButton);
            this.archiveMeetingResponseRibbonGroup.Controls.Add(this.archiveToMeetingResponseRibbonButton);
            this.archiveMeetingResponseRibbonGroup.Id = "adxRibbonGroup_f20cb53ae20243a4b9557fe7dfb1755f";
            this.archiveMeetingResponseRibbonGroup.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveMeetingResponseRibbonGroup.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestSend | AddinExpress.MSO.ADXRibbons.msrOutlookResponseRead;
            // 
            // archiveMeetingResponseRibbonButton
            // 
            resources.ApplyResources(this.archiveMeetingResponseRibbonButton, "archiveMeetingResponseRibbonButton");
            this.archiveMeetingResponseRibbonButton.Id = "adxRibbonButton_4905a9b6552e4504bf3bcca92ee44adb";
            this.archiveMeetingResponseRibbonButton.Image = 0;
            this.archiveMeetingResponseRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveMeetingResponseRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveMeetingResponseRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestSend | AddinExpress.MSO.ADXRibbons.msrOutlookResponseRead;
            this.archiveMeetingResponseRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveMeetingResponseRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveMeetingResponseRibbonButton_OnClick);
            // 
            // archiveToMeetingResponseRibbonButton
            // 
            resources.ApplyResources(this.archiveToMeetingResponseRibbonButton, "archiveToMeetingResponseRibbonButton");
            this.archiveToMeetingResponseRibbonButton.Id = "adxRibbonButton_b5b2bb28eac14facb8ac0ead8eb22e8a";
            this.archiveToMeetingResponseRibbonButton.Image = 1;
            this.archiveToMeetingResponseRibbonButton.ImageList = this.archiveImageListPng32x32;
            this.archiveToMeetingResponseRibbonButton.ImageTransparentColor = global::System.Drawing.Color.Transparent;
            this.archiveToMeetingResponseRibbonButton.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestRead | AddinExpress.MSO.ADXRibbons.msrOutlookMeetingRequestSend | AddinExpress.MSO.ADXRibbons.msrOutlookResponseRead;
            this.archiveToMeetingResponseRibbonButton.Size = AddinExpress.MSO.ADXRibbonXControlSize.RibbonControlSizeLarge;
            this.archiveToMeetingResponseRibbonButton.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.archiveToMeetingResponseRibbonButton_OnClick);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinInitialize += new AddinExpress.MSO.ADXEvents_EventHandler(this.addinModule_AddinInitialize);
            this.AddinFinalize += new AddinExpress.MSO.ADXEvents_EventHandler(this.addinModule_AddinFinalize);
        }
        #endregion
    }
}
