// Stand-in for Outlook loading the add-in through Add-in Express (the host program): opens a
// mailbox folder as the stand-in Outlook, creates the AddinModule and connects it (AddinInitialize),
// shows the default store's Inbox with all its items selected, clicks the named control when one
// is given, stays open for --wait seconds, then quits (Quit, AddinFinalize). The add-in's trace output
// goes to the console until then. --server and --delete-after save the add-in's settings first, as its
// settings dialog does on OK (kept for later runs).
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using AddinExpress.MSO;
using BradaTro.Outlook.Addon;
using BradaTro.Outlook.Addon.Core;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string Option(string name) => Array.IndexOf(args, name) is int i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            var positional = args.Where((arg, i) => !arg.StartsWith("--") && (i == 0 || !args[i - 1].StartsWith("--"))).ToArray();
            if (positional.Length < 1)
            {
                Console.Error.WriteLine("Usage: OutlookHost <mailbox folder> [control name] [--server <URL>] [--delete-after <days>] [--wait <seconds>]");
                return 2;
            }
            var console = new ConsoleTraceListener();
            Trace.Listeners.Add(console);
            Trace.AutoFlush = true;

            if (Option("--server") != null || Option("--delete-after") != null)
            {
                var settings = ArchiveSettings.Load();
                if (Option("--server") != null)
                {
                    settings.ServerAddressCustom = Option("--server");
                    settings.UseServerAddressGpo = false;
                }
                if (Option("--delete-after") != null)
                    settings.LocalDeletionPolicyEmails = new LocalDeletionPolicy { DeletionPolicy = DeletionPolicies.DeleteAfterDays, DeleteAfter = int.Parse(Option("--delete-after")) };
                settings.Save();
            }
            var application = new Application(positional[0]);
            var module = new AddinModule();
            module.Connect(application);

            var explorer = application.ActiveExplorer();
            explorer.CurrentFolder = application.Session.Folders[1].Folders["Inbox"];
            var items = explorer.CurrentFolder.Items;
            for (var i = 1; i <= items.Count; i++)
            {
                explorer.AddToSelection(items[i]);
            }

            if (positional.Length > 1)
            {
                Click(module, application, positional[1]);
            }
            Thread.Sleep(TimeSpan.FromSeconds(double.Parse(Option("--wait") ?? "0", CultureInfo.InvariantCulture)));

            module.Disconnect();
            // What the runtime's shutdown does to threads still running is no longer the add-in's doing.
            Trace.Listeners.Remove(console);
            return 0;
        }

        /// <summary>
        /// Clicks a command bar or ribbon button of the module by its field name, in the window or
        /// on the object its ribbon belongs to: the explorer, the first selected item opened in an
        /// inspector, or the selection, folder or store of a context menu. A context menu's button
        /// is clicked as Outlook does it: the menu is shown first (its display event, with the
        /// right-clicked selection, folder or store), then the button is clicked.
        /// </summary>
        public static void Click(ADXAddinModule module, Application application, string controlName)
        {
            var fields = module.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
            var control = fields.FirstOrDefault(field => field.Name == controlName)?.GetValue(module);
            var explorer = application.ActiveExplorer();
            var components = module.GetContainer().Components;
            // A command bar context menu is known by its field's name, a ribbon one by the menu's name.
            var menuName = fields.FirstOrDefault(field => field.GetValue(module) is ADXContextMenu menu && menu.Controls.Contains(control as ADXCommandBarControl))?.Name
                ?? components.OfType<ADXRibbonContextMenu>().FirstOrDefault(menu => menu.Controls.Contains(control as ADXRibbonCustomControl))?.ContextMenuNames[0];
            object context = explorer;
            if (menuName != null)
            {
                var kind = menuName.Contains("Folder") ? ADXOlContextMenu.FolderContextMenu : menuName.Contains("Store") ? ADXOlContextMenu.StoreContextMenu : ADXOlContextMenu.ItemContextMenu;
                context = kind == ADXOlContextMenu.FolderContextMenu ? explorer.CurrentFolder : kind == ADXOlContextMenu.StoreContextMenu ? (object)explorer.CurrentFolder.Store : explorer.Selection;
                foreach (var events in components.OfType<ADXOutlookAppEvents>())
                {
                    events.RaiseContextMenuDisplay(kind, context);
                }
            }
            if (control is ADXCommandBarButton button)
            {
                button.RaiseClick();
                return;
            }
            var ribbonButton = control as ADXRibbonButton ?? throw new ArgumentException("The add-in has no button named " + controlName);
            if (menuName == null && !ribbonButton.Ribbons.HasFlag(ADXRibbons.msrOutlookExplorer))
            {
                ((OutlookItem)explorer.Selection[1]).Display();
                context = application.ActiveInspector();
            }
            ribbonButton.RaiseOnClick(context);
        }
    }
}
