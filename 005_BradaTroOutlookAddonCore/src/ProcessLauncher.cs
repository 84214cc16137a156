using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Starts the programs and documents the add-in's buttons open.
    /// </summary>
    public class ProcessLauncher
    {
        private const string traceCat = "Outlook.Addon";
        /// <summary>The troubleshooter's program, installed beside the add-in.</summary>
        public const string TroubleshooterFileName = "TroubleShooter.UI.exe";

        public static ProcessLauncher Current { get; } = new ProcessLauncher();

        public Process LaunchTroubleshooter(string baseDirectoryPath)
        {
            var path = Path.Combine(baseDirectoryPath, TroubleshooterFileName);
            Trace.WriteLine(string.Format("Launching troubleshooter [{0}].", path), traceCat);
            return Process.Start(new ProcessStartInfo(path) { WorkingDirectory = baseDirectoryPath, UseShellExecute = false });
        }

        /// <summary>
        /// Opens the manual's address; "{language}" in it stands for the current UI language, and
        /// an address that is not absolute is taken relative to the add-in's folder.
        /// </summary>
        public Process LaunchHelpManual(string baseDirectoryPath, string manualUrl)
        {
            var url = manualUrl.Replace("{language}", CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            if (!Uri.IsWellFormedUriString(url, UriKind.Absolute))
                url = Path.Combine(baseDirectoryPath, url);
            Trace.WriteLine(string.Format("Opening help manual [{0}].", url), traceCat);
            return Process.Start(url);
        }
    }
}
