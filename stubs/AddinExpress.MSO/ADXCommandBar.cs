// Stand-in for Add-in Express's command bar components (toolbars, main menus, context menus and
// their buttons and popups): they keep what the designer sets; a host presses a button with
// RaiseClick, and BeforeAddControls is raised when the module connects.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AddinExpress.MSO
{
    public delegate void ADXClick_EventHandler(object sender);

    public enum ADXMsoButtonStyle
    {
        msoButtonIcon,
        msoButtonIconAndCaption
    }

    [System.Flags]
    public enum ADXOlExplorerItemTypes
    {
        olMailItem = 1,
        olAppointmentItem = 2,
        olMailAndPostItems = 4
    }

    [System.Flags]
    public enum ADXOlInspectorItemTypes
    {
        olMailItem = 1,
        olAppointmentItem = 2,
        olPostItem = 4
    }

    /// <summary>
    /// These bars and controls only keep the values set on them, and no Office toolbar, menu or
    /// button is ever created or changed. Add-in Express, by contrast, builds them in Outlook and
    /// applies later changes to them, such as Caption, Enabled or Visible.
    /// </summary>
    public class ADXCommandBar : Component
    {
        public ADXCommandBar(IContainer container)
        {
            container.Add(this);
        }

        public string CommandBarTag { get; set; }

        public Collection<ADXCommandBarControl> Controls { get; } = new Collection<ADXCommandBarControl>();

        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }
    }

    public class ADXOlExplorerCommandBar : ADXCommandBar
    {
        public ADXOlExplorerCommandBar(IContainer container) : base(container)
        {
        }

        public ADXOlExplorerItemTypes ItemTypes { get; set; }
    }

    public class ADXOlInspectorCommandBar : ADXCommandBar
    {
        public ADXOlInspectorCommandBar(IContainer container) : base(container)
        {
        }

        public ADXOlInspectorItemTypes ItemTypes { get; set; }
    }

    public class ADXOlExplorerMainMenu : ADXCommandBar
    {
        public ADXOlExplorerMainMenu(IContainer container) : base(container)
        {
        }

        public bool UseForRibbon { get; set; }
    }

    public class ADXOlInspectorMainMenu : ADXCommandBar
    {
        public ADXOlInspectorMainMenu(IContainer container) : base(container)
        {
        }
    }

    public class ADXContextMenu : ADXCommandBar
    {
        public ADXContextMenu(IContainer container) : base(container)
        {
        }

        public ADXOfficeHostApp SupportedApp { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; }

        public event System.EventHandler BeforeAddControls;

        internal void RaiseBeforeAddControls()
        {
            BeforeAddControls?.Invoke(this, System.EventArgs.Empty);
        }
    }

    public class ADXCommandBarControl : Component
    {
        public ADXCommandBarControl(IContainer container)
        {
            container.Add(this);
        }

        public string Caption { get; set; }

        public bool Enabled { get; set; } = true;

        public bool Visible { get; set; } = true;

        public string ControlTag { get; set; }

        public bool Temporary { get; set; }

        public int UpdateCounter { get; set; }

        public bool BeginGroup { get; set; }

        public int BeforeID { get; set; }

        public ADXCommandBarButton AsButton
        {
            get { return this as ADXCommandBarButton; }
        }
    }

    public class ADXCommandBarButton : ADXCommandBarControl
    {
        public ADXCommandBarButton(IContainer container) : base(container)
        {
        }

        public int Image { get; set; }

        public ImageList ImageList { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXMsoButtonStyle Style { get; set; }

        public event ADXClick_EventHandler Click;

        /// <summary>The user pressed the button.</summary>
        public void RaiseClick()
        {
            Click?.Invoke(this);
        }
    }

    public class ADXCommandBarPopup : ADXCommandBarControl
    {
        public ADXCommandBarPopup(IContainer container) : base(container)
        {
        }

        public Collection<ADXCommandBarControl> Controls { get; } = new Collection<ADXCommandBarControl>();
    }
}
