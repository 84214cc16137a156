// Stand-in for Add-in Express's ribbon components (tabs, groups, menus, buttons, separators and
// context menus): they keep what the designer sets; a host clicks a button with RaiseOnClick and
// asks for a property the way the ribbon does (PropertyChanging) with RaisePropertyChanging.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    [System.Flags]
    public enum ADXRibbons
    {
        msrOutlookExplorer = 1,
        msrOutlookMailRead = 2,
        msrOutlookReport = 4,
        msrOutlookAppointment = 8,
        msrOutlookMeetingRequestRead = 16,
        msrOutlookMeetingRequestSend = 32,
        msrOutlookResponseRead = 64
    }

    public enum ADXRibbonXControlSize
    {
        RibbonControlSizeLarge
    }

    public enum ADXRibbonControlPropertyType
    {
        Enabled
    }

    /// <summary>The ribbon control a click comes from, and the window or object it was clicked in.</summary>
    public interface IRibbonControl
    {
        string Id { get; }

        object Context { get; }
    }

    public class ADXRibbonPropertyChangingEventArgs : System.EventArgs
    {
        internal ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value, object context)
        {
            PropertyType = propertyType;
            Value = value;
            Context = context;
        }

        public ADXRibbonControlPropertyType PropertyType { get; private set; }

        public object Value { get; set; }

        public object Context { get; private set; }
    }

    /// <summary>
    /// Ribbon components here only store what is set on them, and nothing reaches an Office ribbon.
    /// Add-in Express builds the ribbon from these components and refreshes it when a property
    /// changes.
    /// </summary>
    public class ADXRibbonCustomControl : Component
    {
        public ADXRibbonCustomControl(IContainer container)
        {
            container.Add(this);
        }

        public string Id { get; set; }

        public ADXRibbons Ribbons { get; set; }

        public string Caption { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public Collection<ADXRibbonCustomControl> Controls { get; } = new Collection<ADXRibbonCustomControl>();

        public ADXRibbonButton AsRibbonButton
        {
            get { return this as ADXRibbonButton; }
        }
    }

    public class ADXRibbonTab : ADXRibbonCustomControl
    {
        public ADXRibbonTab(IContainer container) : base(container)
        {
        }

        public string Context { get; set; }

        public string IdMso { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonCustomControl
    {
        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonMenu : ADXRibbonCustomControl
    {
        public ADXRibbonMenu(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonCustomControl
    {
        public ADXRibbonMenuSeparator(IContainer container) : base(container)
        {
        }
    }

    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        public bool ShowCaption { get; set; } = true;

        public event ADXRibbonOnAction_EventHandler OnClick;

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        /// <summary>The user clicked the button in a window (Explorer, Inspector) or on a context menu's object.</summary>
        public void RaiseOnClick(object context, bool pressed = false)
        {
            OnClick?.Invoke(this, new RibbonControl { Id = Id, Context = context }, pressed);
        }

        /// <summary>The ribbon asks for the property's value in that context; the handlers may change it.</summary>
        public object RaisePropertyChanging(ADXRibbonControlPropertyType propertyType, object context)
        {
            // This stub raises the event only when the host calls this method. Add-in Express
            // raises it whenever Office asks for the value through the ribbon's callbacks.
            var e = new ADXRibbonPropertyChangingEventArgs(propertyType, Enabled, context);
            PropertyChanging?.Invoke(this, e);
            return e.Value;
        }

        private class RibbonControl : IRibbonControl
        {
            public string Id { get; set; }

            public object Context { get; set; }
        }
    }

    public class ADXRibbonContextMenu : Component
    {
        public ADXRibbonContextMenu(IContainer container)
        {
            container.Add(this);
        }

        public ADXRibbons Ribbons { get; set; }

        public StringCollection ContextMenuNames { get; } = new StringCollection();

        public Collection<ADXRibbonCustomControl> Controls { get; } = new Collection<ADXRibbonCustomControl>();
    }
}
