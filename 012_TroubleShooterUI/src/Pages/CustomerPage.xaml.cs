/*
 * Collects the customer's contact and case details and checks each field as focus leaves it. On
 * arrival it queues the wizard's step evaluation and the next page. Field checks reuse the tooltip
 * already attached to each control: red text marks an error, gray text restores the normal hint,
 * and a valid entry switches the tooltip off. The upload checkbox writes straight into the shared
 * Archive.UPLOAD flag. Navigation is blocked while the view model reports a logged error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using LANDETRO.Common.WPF.Navigation;
using System.Resources;
using TroubleShooter.Core;
using System.Net.Mail;
using TroubleShooter.UI.Properties;
using TroubleShooter.UI.Controls;
using System.Net.Sockets;

namespace TroubleShooter.UI.Pages
{
    /// <summary>
    /// Interaction logic for CustomerPage.xaml
    /// </summary>
    public partial class CustomerPage : Page, INavigateable, IDisposable
    {
        /// <summary>
        /// View model bound as DataContext; the navigation gate reads its IsErrorLogged flag.
        /// </summary>
        private CustomerViewModel vm = null;
        public CustomerPage()
            : base()
        {
            InitializeComponent();
            this.DataContext = this.vm = new CustomerViewModel();
        }

        #region INavigateable Members

        public bool CanNavigate(NavigationViewModel vmm)
        {
            // Navigation is refused while the view model has an error logged.
            return !vm.IsErrorLogged;
        }

        public FrameworkElement GetUIElement()
        {
            return this;
        }

        public void Navigated(NavigationViewModel vmm)
        {
            // Queued on the dispatcher, so the step's event is evaluated and the next page is
            // appended only after the current UI work finishes, while focus below is set at once.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                WizardStatics.EvaluateEvent();
                WizardStatics.MAINREGION_VM.AddNextEntry(WizardStatics.GetNextPage());
            }));

            // Focus() moves logical focus and Keyboard.Focus gives the email box keyboard input as
            // well, so typing can start without a click.
            this.TextBoxEmail.Focus();
            Keyboard.Focus(this.TextBoxEmail);
        }

        #endregion

        private void Upload_UnChecked(object sender, RoutedEventArgs e)
        {
            // Archive.UPLOAD is static, so this choice is shared with any other code that reads
            // the flag.
            Archive.UPLOAD = false;
        }

        private void Upload_Checked(object sender, RoutedEventArgs e)
        {
            Archive.UPLOAD = true;
        }

        public void Dispose()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Only elements that are Controls are changed; any other object passed in is left as it
        /// is.
        /// </summary>
        private static void EnableToolTip(object obj, bool enabled)
        {
            if (obj is FrameworkElement)
            {
                FrameworkElement fe = (FrameworkElement)obj;
                if (obj is Control)
                {
                    ToolTipService.SetIsEnabled(obj as Control, enabled);
                }
            }
        }

        /// <summary>
        /// Re-enables the tooltip first, because a valid entry may have switched it off. It then
        /// reuses the element's existing ToolTip object, replacing its content and painting it red.
        /// </summary>
        private static void SetErrorToolTip(object element, string message)
        {
            EnableToolTip(element, true);
            ToolTip toolTip = ToolTipService.GetToolTip(element as DependencyObject) as ToolTip;
            toolTip.Content = message;
            toolTip.Foreground = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// Resets the existing tooltip to gray hint text. It does not re-enable it, so a tooltip
        /// switched off after a valid entry stays off until a later error enables it again.
        /// </summary>
        private static void RestoreToolTip(object element, string message)
        {
            FrameworkElement fe = element as FrameworkElement;
            ToolTip toolTip = ToolTipService.GetToolTip(fe) as ToolTip;
            toolTip.Foreground = new SolidColorBrush(Colors.Gray);
            toolTip.Content = message;
        }


        private void TextBoxEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            string email = TextBoxEmail.Text;
            if (string.IsNullOrEmpty(email))
            {
                SetErrorToolTip(TextBoxEmail, Properties.Resources.EmailEmptyToolTip);
            }
            else
            {
                try
                {
                    // Built only so the constructor validates the format; the instance is not used
                    // afterwards.
                    MailAddress ma = new MailAddress(email);
                    EnableToolTip(TextBoxEmail, false);
                }
                catch
                {
                    SetErrorToolTip(TextBoxEmail, Properties.Resources.EmailInvalidToolTip);
                }
            }
        }

        private void TextBoxLastName_LostFocus(object sender, RoutedEventArgs e)
        {
            string lastName = TextBoxLastName.Text;
            if (string.IsNullOrEmpty(lastName))
            {
                SetErrorToolTip(TextBoxLastName, Properties.Resources.LastNameEmtptyToolTip);
            }
            else
            {
                EnableToolTip(TextBoxLastName, false);
            }
        }

        private void TextBoxEmail_GotFocus(object sender, RoutedEventArgs e)
        {
            RestoreToolTip(TextBoxEmail, Properties.Resources.EmailToolTip);
        }

        private void TextBoxLastName_GotFocus(object sender, RoutedEventArgs e)
        {
            RestoreToolTip(TextBoxLastName, Properties.Resources.LastNameToolTip);
        }

        private void MaskedTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The case number is checked only when the existing-case option is selected; a null
            // IsChecked counts as unselected.
            if (RadioExistingCase.IsChecked.GetValueOrDefault())
            {
                if (!MaskedTextBox.IsTextValid())
                {
                    SetErrorToolTip(MaskedTextBox, Properties.Resources.CaseNoInvalidToolTip);
                }
                else
                {
                    EnableToolTip(MaskedTextBox, false);
                }
            }
        }

        private void MaskedTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RestoreToolTip(MaskedTextBox, Properties.Resources.CaseNoToolTip);
        }

        private void CaseDescriptionTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            RestoreToolTip(CaseDescriptionTextBox, Properties.Resources.CaseDescToolTip);
        }

        private void CaseDescriptionTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // The description is required only for a new case; with the other option selected,
            // leaving the box empty shows no error.
            if (RadioNewCase.IsChecked.GetValueOrDefault())
            {
                if (string.IsNullOrEmpty(CaseDescriptionTextBox.Text))
                {
                    SetErrorToolTip(CaseDescriptionTextBox, Properties.Resources.CaseDescEmptyToolTip);
                }
                else
                {
                    EnableToolTip(CaseDescriptionTextBox, false);
                }
            }
        }

        #endregion
    }
}
