/*
 * Base window for the add-on's dialogs. It stores the coordinator and an optional owner dialog,
 * sizes itself to its content, centers on its owner, and wires load, closing and closed handlers.
 * The icon is loaded once for all windows and set on load. On closing, focus goes back to the
 * owner, and after close IsClosed turns true. Launch shows the window modelessly, and Invoke runs
 * a delegate on this window's Dispatcher when the caller is on another thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {

    public class DialogWindow : Window, IOwnerDialog {

        //
        // fields
        const string traceCat = "Outlook.Addon.Dialogs";

        /// <summary>
        /// Lazy runs LoadWindowIcon at most once and is thread-safe by default. A failed load
        /// returns null, and that null is cached too, so later windows get no icon and no retry
        /// happens.
        /// </summary>
        static readonly Lazy<ImageSource> iconImageSource =
            new Lazy<ImageSource>(LoadWindowIcon);


        //
        // properties
        internal static ImageSource IconImageSource { get { return iconImageSource.Value; } }

        public ArchivingCoordinator ArchivingCoordinator { get; private set; }
        public IOwnerDialog OwnerDialog { get; private set; }
        public bool IsClosed { get; private set; }


        //
        // constructors
        public DialogWindow()
            : this(null) {
        }
        protected DialogWindow(ArchivingCoordinator archivingCoordinator)
            : this(archivingCoordinator, null) {
        }
        protected DialogWindow(ArchivingCoordinator archivingCoordinator, IOwnerDialog ownerDialog) {
            this.ArchivingCoordinator = archivingCoordinator;
            this.OwnerDialog = ownerDialog;

            this.Localize();
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.CanMinimize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Loaded += dialogWindow_Loaded;
            Closing += dialogWindow_Closing;
            Closed += dialogWindow_Closed;
        }


        //
        // methods
        static ImageSource LoadWindowIcon() {
            try {
                Uri baseUri = new Uri("pack://application:,,,/BradaTro.Outlook.Addon.WpfDialogs;component/Images/");
                Uri elementUri = new Uri(baseUri, "ma_main_icon.ico");
                BitmapFrame img = BitmapFrame.Create(elementUri);

                // A frozen image can be shared by every dialog and used from any thread.
                if (img.CanFreeze) {
                    img.Freeze();
                }
                return img;

            } catch (Exception ex) {
                Trace.WriteLine("Error loading window icon." + Environment.NewLine + ex, traceCat);
                return null;
            }
        }
        void SetWindowIcon() {
            try {
                Icon = IconImageSource;
            } catch (Exception ex) {
                Trace.WriteLine("Error setting window icon." + Environment.NewLine + ex, traceCat);
            }
        }
        /// <summary>
        /// When this window is owned and active, focus goes back to the owner as this window
        /// closes. Without a WPF owner, the native owner handle is cleared instead.
        /// </summary>
        void ActivateOwner() {
            if (Owner != null) {
                if (IsActive) {
                    Owner.Focus();
                }
            } else {
                WindowInteropHelper helper = new WindowInteropHelper(this);
                helper.Owner = IntPtr.Zero;
            }
        }


        //
        // methods: IOwnerDialog
        public virtual void Launch() {
            if (OwnerDialog != null) {
                // If OwnerDialog is not a Window, the cast yields null and the dialog opens with
                // no owner.
                Owner = OwnerDialog as Window;
            }
            Show();
        }

        public virtual bool RequiresInvoke() {
            return !Dispatcher.CheckAccess();
        }

        public virtual void Invoke(Action action) {
            // Wraps the action as a function that returns true, so both overloads share one
            // dispatch path.
            Invoke(() => { action(); return true; });
        }

        public virtual TResult Invoke<TResult>(Func<TResult> function) {
            if (RequiresInvoke()) {
                return Dispatcher.SafeInvoke(function);
            } else {
                return function();
            }
        }


        //
        // event handlers
        #region dialogWindow

        void dialogWindow_Loaded(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(SetWindowIcon);
        }
        void dialogWindow_Closing(object sender, CancelEventArgs e) {
            ErrorCatcher.Execute(ActivateOwner);
        }
        void dialogWindow_Closed(object sender, EventArgs e) {
            ErrorCatcher.Execute(() => { IsClosed = true; });
        }

        #endregion

    }

}
