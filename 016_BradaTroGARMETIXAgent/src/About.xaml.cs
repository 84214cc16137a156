/*
 * Fills the About window with the running assembly's version, the version string reported by the
 * server, and a build number read from the current user's registry. The server and registry values
 * fall back to an empty string, so the window still opens when either is unavailable.
 */
using System;
using System.Reflection;
using System.Windows;
using BradaTro.GARMETIX.Agent.Core;
using Microsoft.Win32;

namespace BradaTro.GARMETIX.Agent
{
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            lblVersion.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblProtocol.Content = GetProtocol();
            lblBuild.Content = GetBuildNumber();
        }

        private string GetProtocol()
        {
            // Any exception from reaching the shared client container or from the server call is
            // swallowed here and shows as an empty label. That includes a failed static setup of
            // AgentManager.
            try
            {
                IClientWrapperContainer containerWcf = AgentManager.ClientCacheContainer;
                return containerWcf.Client.GetServerVersion();
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        private string GetBuildNumber()
        {
            // Registry.GetValue returns the given default, null here, when the value is absent,
            // and null when the key itself is absent. Both cases end in the empty-string fallback
            // below.
            object regKey = Registry.GetValue(@"HKEY_CURRENT_USER\Software\LANDETRO\MARFAA", "Build", null);

            if (regKey != null)
            {
                return regKey.ToString();
            }

            return String.Empty;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
