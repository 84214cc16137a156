using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using BradaTro.GARMETIX.Agent.Core;

namespace BradaTro.GARMETIX.Agent
{
    /// <summary>
    /// Helpers the agent's windows share.
    /// </summary>
    internal static class Utilities
    {
        private static readonly Environment.SpecialFolder[] SystemFolders =
        {
            Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86,
            Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.UserProfile,
            Environment.SpecialFolder.ApplicationData, Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.CommonApplicationData
        };

        /// <summary>
        /// Set by SetCultureAndHelp from the resources of the UI culture.
        /// </summary>
        public static string OnlineHelpURL { get; private set; }

        /// <summary>
        /// WPF formats bindings in en-US unless told otherwise, so the windows are given the user's culture; the help
        /// address is read in the UI culture.
        /// </summary>
        public static void SetCultureAndHelp()
        {
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
            OnlineHelpURL = Properties.Resources.Common_OnlineHelpURL;
        }

        /// <summary>
        /// Traces the error and shows it: an agent exception by its localized message, after message when one is given.
        /// </summary>
        public static void DisplayGARMETIXException(string source, Exception ex, string category, string caption, MessageBoxImage image, string message = null)
        {
            Trace.WriteLine(source + ": " + ex, category);
            var fex = ex as GARMETIXAgentException;
            string text = fex != null ? fex.LocalizedMessage : ex.Message;
            if (!string.IsNullOrEmpty(message))
            {
                text = message + Environment.NewLine + text;
            }
            MessageBox.Show(text, caption, MessageBoxButton.OK, image);
        }

        /// <summary>
        /// True for a drive root or a system folder (Windows, Program Files, the profile and application data roots).
        /// </summary>
        public static bool IsASpecialFolders(string path)
        {
            string full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
            if (full.Length == 0 || Path.GetPathRoot(full).TrimEnd(Path.DirectorySeparatorChar) == full)
            {
                return true;
            }
            return SystemFolders.Select(Environment.GetFolderPath)
                .Any(f => f.Length > 0 && string.Equals(f.TrimEnd(Path.DirectorySeparatorChar), full, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsWindowOpen<T>() where T : Window
        {
            return Application.Current.Windows.OfType<T>().Any();
        }

        public static bool FilePathHasInvalidChars(string path)
        {
            return path.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }
    }
}
