// Stand-in for Outlook loading the add-in through Add-in Express (the host program): opens a
// mailbox folder as the stand-in Outlook, creates the AddinModule and connects it (AddinInitialize),
// shows the default store's Inbox with all its items selected, clicks the named control when one
// is given, then quits (Quit, AddinFinalize). The add-in's trace output goes to the console until then.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using AddinExpress.MSO;
using BradaTro.Outlook.Addon;
using Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: OutlookHost <mailbox folder> [control name]");
                return 2;
            }
            var console = new ConsoleTraceListener();
            Trace.Listeners.Add(console);
            Trace.AutoFlush = true;

            var application = new Application(args[0]);
            var module = new AddinModule();
            module.Connect(application);

            var explorer = application.ActiveExplorer();
            explorer.CurrentFolder = application.Session.Folders[1].Folders["Inbox"];
            var items = explorer.CurrentFolder.Items;
            for (var i = 1; i <= items.Count; i++)
            {
                explorer.AddToSelection(items[i]);
            }

            if (args.Length > 1)
            {
                Click(module, application, args[1]);
            }

            module.Disconnect();
            // What the runtime's shutdown does to threads still running is no longer the add-in's doing.
            Trace.Listeners.Remove(console);
            return 0;
        }

        /// <summary>
        /// Clicks a command bar or ribbon button of the module by its field name, in the window or
        /// on the object its ribbon belongs to: the explorer, the first selected item opened in an
        /// inspector, or the selection, folder or store of a context menu.
        /// </summary>
        public static void Click(ADXAddinModule module, Application application, string controlName)
        {
            var control = module.GetType().GetField(controlName, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(module);
            var explorer = application.ActiveExplorer();
            if (control is ADXCommandBarButton button)
            {
                button.RaiseClick();
                return;
            }
            var ribbonButton = control as ADXRibbonButton ?? throw new ArgumentException("The add-in has no button named " + controlName);
            var contextMenu = module.GetContainer().Components.OfType<ADXRibbonContextMenu>().FirstOrDefault(menu => menu.Controls.Contains(ribbonButton));
            object context = explorer;
            if (contextMenu != null)
            {
                var menuName = contextMenu.ContextMenuNames[0];
                context = menuName.EndsWith("Folder") ? explorer.CurrentFolder : menuName.EndsWith("Store") ? (object)explorer.CurrentFolder.Store : explorer.Selection;
            }
            else if (!ribbonButton.Ribbons.HasFlag(ADXRibbons.msrOutlookExplorer))
            {
                ((OutlookItem)explorer.Selection[1]).Display();
                context = application.ActiveInspector();
            }
            ribbonButton.RaiseOnClick(context);
        }
    }
}
