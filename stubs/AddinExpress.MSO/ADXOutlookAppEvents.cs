// Stand-in for Add-in Express's Outlook application events component: raises its events from the
// stand-in Outlook (explorer selection and folder switch, items opened in an inspector, quit) and
// the context menu events when the host shows a context menu.
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector, string folderName);

    public delegate void ADXOlContextMenu_EventHandler(object sender, object commandBar, object target);

    public delegate void ADXOlContextMenuClose_EventHandler(object sender, ADXOlContextMenu contextMenu);

    public enum ADXOlContextMenu
    {
        ItemContextMenu,
        FolderContextMenu,
        StoreContextMenu
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlExplorer_EventHandler NewExplorer;
        public event ADXOlExplorer_EventHandler ExplorerActivate;
        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;
        public event ADXOlExplorer_EventHandler ExplorerFolderSwitch;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlContextMenu_EventHandler ItemContextMenuDisplay;
        public event ADXOlContextMenu_EventHandler FolderContextMenuDisplay;
        public event ADXOlContextMenu_EventHandler StoreContextMenuDisplay;
        public event ADXOlContextMenuClose_EventHandler ContextMenuClose;
        public event EventHandler Quit;

        internal void Attach(Application application)
        {
            var explorer = application.ActiveExplorer();
            explorer.SelectionChange += () => ExplorerSelectionChange?.Invoke(this, explorer);
            explorer.FolderSwitch += () => ExplorerFolderSwitch?.Invoke(this, explorer);
            application.NewInspector += inspector =>
            {
                var folderName = ((MAPIFolder)((OutlookItem)inspector.CurrentItem).Parent).Name;
                NewInspector?.Invoke(this, inspector, folderName);
                InspectorActivate?.Invoke(this, inspector, folderName);
            };
            NewExplorer?.Invoke(this, explorer);
            ExplorerActivate?.Invoke(this, explorer);
        }

        internal void RaiseQuit()
        {
            Quit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user right-clicked: target is the explorer's Selection (item menu), a MAPIFolder
        /// (folder menu) or a Store (store menu). The host has no command bar object to pass.
        /// </summary>
        public void RaiseContextMenuDisplay(ADXOlContextMenu contextMenu, object target)
        {
            var display = contextMenu == ADXOlContextMenu.ItemContextMenu ? ItemContextMenuDisplay
                : contextMenu == ADXOlContextMenu.FolderContextMenu ? FolderContextMenuDisplay : StoreContextMenuDisplay;
            display?.Invoke(this, null, target);
        }
    }
}
