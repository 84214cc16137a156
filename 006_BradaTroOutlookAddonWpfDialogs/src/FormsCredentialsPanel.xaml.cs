/*
 * Exposes a username and a SecureString password as dependency properties so the credentials can
 * be bound. It keeps the password property and the PasswordBox in sync in both directions: a user
 * edit sets Password from the box, and a Password change from outside writes the box. The
 * isProgrammaticUpdate flag stops each direction from echoing back into the other.
 */
using System;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using BradaTro.Outlook.Addon.Core;

namespace BradaTro.Outlook.Addon.WpfDialogs {
    /// <summary>
    /// Interaction logic for FormsCredentialsPanel.xaml
    /// </summary>
    public partial class FormsCredentialsPanel : UserControl {

        //
        // fields
        const string traceCat = "Outlook.Addon.Dialogs";

        public static readonly DependencyProperty UsernameProperty = DependencyProperty.Register(
            "Username", typeof(string), typeof(FormsCredentialsPanel),
            new UIPropertyMetadata(""));
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            "Password", typeof(SecureString), typeof(FormsCredentialsPanel),
            new UIPropertyMetadata(null, OnPasswordChanged));

        /// <summary>
        /// True while one side of the password sync is being written; see AsProgrammaticUpdate.
        /// </summary>
        bool isProgrammaticUpdate = false;


        //
        // properties
        public string Username {
            get { return (string)GetValue(UsernameProperty); }
            set { SetValue(UsernameProperty, value); }
        }
        public SecureString Password {
            get { return (SecureString)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }


        //
        // constructors
        public FormsCredentialsPanel() {
            InitializeComponent();
        }


        //
        // methods
        void AsProgrammaticUpdate(Action action) {
            // A call made while another update is in progress is dropped, not queued. For example,
            // setting Password from the box raises OnPasswordChanged, which then does nothing
            // instead of rewriting the box.
            if (!isProgrammaticUpdate) {
                isProgrammaticUpdate = true;
                try {
                    action();
                } finally {
                    isProgrammaticUpdate = false;
                }
            }
        }


        #region passwordBox

        void passwordBox_PasswordChanged(object sender, RoutedEventArgs e) {
            ErrorCatcher.Execute(() => {
                AsProgrammaticUpdate(() => {
                    Password = passwordBox.SecurePassword;
                });
            });
        }

        #endregion


        #region PasswordProperty

        static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            ErrorCatcher.Execute(() => {
                ((FormsCredentialsPanel)d).OnPasswordChanged(e);
            });
        }
        protected virtual void OnPasswordChanged(DependencyPropertyChangedEventArgs e) {
            ErrorCatcher.Execute(() => {
                AsProgrammaticUpdate(() => {
                    SecureString value = e.NewValue as SecureString;
                    // A null or non-SecureString value clears the box, because it becomes an empty
                    // string.
                    string unsecured = value == null ? "" : value.ToUnsecureString();

                    passwordBox.Password = unsecured;
                });
            });
        }

        #endregion

    }

}
