/*
 * A WPF user control that shows an error or warning message, with its state held in dependency
 * properties. ReportError and SuppressError can be called from any thread: off the UI thread they
 * re-invoke themselves through Dispatcher.SafeInvoke and return. The Exception overload turns the
 * exception into display text, hands it to the private string overload to show, and then traces
 * the underlying exception. The dismiss button clears HasError only.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using BradaTro.Outlook.Addon.Core;
using BradaTro.Outlook.Addon.WpfDialogs.Properties;

namespace BradaTro.Outlook.Addon.WpfDialogs
{
    /// <summary>
    /// Error panel user control.
    /// </summary>
    public partial class ErrorPanel : UserControl
    {
        /// <summary>
        /// Category passed to every Trace.WriteLine call in this control.
        /// </summary>
        const string traceCat = "Outlook.Addon.Dialogs";

        /// <summary>
        /// Defaults to false. ReportError sets it to true, and both SuppressError and the dismiss
        /// button set it back to false.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(ErrorPanel),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(ErrorPanel),
            new UIPropertyMetadata());

        public static readonly DependencyProperty IsWarningProperty =
            DependencyProperty.Register("IsWarning", typeof(bool), typeof(ErrorPanel),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty CanDismissProperty =
            DependencyProperty.Register("CanDismiss", typeof(bool), typeof(ErrorPanel),
            new UIPropertyMetadata(false));

        public bool HasError
        {
            get { return (bool) GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public string ErrorMessage
        {
            get { return (string) GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public bool IsWarning
        {
            get { return (bool) GetValue(IsWarningProperty); }
            set { SetValue(IsWarningProperty, value); }
        }

        public bool CanDismiss
        {
            get { return (bool)GetValue(CanDismissProperty); }
            set { SetValue(CanDismissProperty, value); }
        }

        public ErrorPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// MUST be threadsafe
        /// </summary>
        public void ReportError(Exception error, string statusMessage = null, bool isWarning = false)
        {
            // Dependency properties can only be set on the dispatcher's thread, so a call from
            // another thread is queued there and this invocation stops.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.SafeInvoke(() => ReportError(error, statusMessage, isWarning));
                return;
            }
            
            string errorMessage;
            // A null error fails this cast test as well, so it gets the generic message.
            if (error as ILocalizableException != null)
            {
                errorMessage = ((ILocalizableException)error).LocalizedMessage;
            }
            else
            {
                //unexpected - we should have intercepted this at the provider
                errorMessage = DialogResources.ErrorPanel_GenericErrorMessage;
            }

            // The private overload may return without showing anything if the panel is not loaded,
            // but the trace below still runs.
            ReportError(errorMessage, statusMessage, isWarning);

            if(error != null)
            {
                Trace.WriteLine("Error underlying: " + error, traceCat);
            }
        }

        /// <summary>
        /// Internal implementation, must be threadsafe
        /// </summary>
        private void ReportError(string errorMessage, string statusMessage = null, bool isWarning = false)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.SafeInvoke(() => ReportError(errorMessage, statusMessage, isWarning));
                return;
            }
            // A report that arrives while the panel is unloaded is dropped, and none of the
            // properties change.
            if (!IsLoaded) return; //important sanity check, object probably disposed or dereferenced

            if (!string.IsNullOrEmpty(statusMessage))
            {
                // For example, "Save failed" with the status "Retrying" is shown as those two
                // texts on separate lines.
                errorMessage += Environment.NewLine + statusMessage;
            }

            HasError = true;
            ErrorMessage = errorMessage;
            // Every report overwrites IsWarning, so the panel's style follows the latest report.
            IsWarning = isWarning;
            Trace.WriteLine("Error displayed: " + errorMessage, traceCat);
        }

        /// <summary>
        /// MUST be threadsafe
        /// </summary>
        public void SuppressError()
        {
            if(!Dispatcher.CheckAccess())
            {
                Dispatcher.SafeInvoke(() => SuppressError());
                return;
            }
            if (!IsLoaded) return; //important sanity check

            HasError = false;
            // IsWarning is not reset here and keeps the value from the last report.
            ErrorMessage = null;
        }

        private void dismissButton_Click(object sender, RoutedEventArgs e)
        {
            // Only HasError is cleared, so ErrorMessage keeps the last text until the next report
            // or SuppressError.
            ErrorCatcher.Execute(() => { HasError = false; }, "Outlook.Addon");
        }
    }
}
