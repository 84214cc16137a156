// Stand-in for Add-in Express (AddinExpress.MSO), the framework that loads the add-in module into
// Outlook and raises its events. Here a host program plays Outlook's part: it creates the
// module, calls Connect(application) with the stand-in Outlook Application (HostApplication;
// AddinInitialize is raised, then the context menus' BeforeAddControls, then the explorer is
// opened and activated) and Disconnect() when it quits (Quit, then AddinFinalize). The explorer's
// selection and folder changes, items opened with Display(), context menus shown and controls
// clicked reach the module's components as the events Add-in Express would raise.
using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public enum ADXOfficeHostApp
    {
        ohaOutlook
    }

    public enum OutlookShutdownBehavior
    {
        DisconnectAndShutdown
    }

    public class ADXAddinModule : Component
    {
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        /// <summary>The module the host loaded last.</summary>
        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>The stand-in Outlook Application, from Connect on.</summary>
        public object HostApplication { get; private set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        /// <summary>The stand-in host always disconnects the add-in and then shuts down.</summary>
        public OutlookShutdownBehavior OutlookShutdownBehavior
        {
            get { return OutlookShutdownBehavior.DisconnectAndShutdown; }
        }

        public event ADXEvents_EventHandler AddinInitialize;
        public event ADXEvents_EventHandler AddinFinalize;

        public virtual IContainer GetContainer()
        {
            return Container;
        }

        /// <summary>No registry here: the host creates the module itself.</summary>
        public static void ADXRegister(Type t)
        {
        }

        public static void ADXUnregister(Type t)
        {
        }

        /// <summary>The stand-in host keeps no controls of its own to remove.</summary>
        public virtual void UninstallControls()
        {
        }

        private T[] Components<T>()
        {
            return GetContainer()?.Components.OfType<T>().ToArray() ?? new T[0];
        }

        /// <summary>Loads the module into the host, as Add-in Express does when Outlook starts.</summary>
        public void Connect(Application application)
        {
            HostApplication = application;
            AddinInitialize?.Invoke(this, EventArgs.Empty);
            foreach (var contextMenu in Components<ADXContextMenu>())
                contextMenu.RaiseBeforeAddControls();
            foreach (var events in Components<ADXOutlookAppEvents>())
                events.Attach(application);
        }

        /// <summary>Unloads the module, as when Outlook quits.</summary>
        public void Disconnect()
        {
            foreach (var events in Components<ADXOutlookAppEvents>())
                events.RaiseQuit();
            AddinFinalize?.Invoke(this, EventArgs.Empty);
        }
    }
}
