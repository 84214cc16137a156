using System;
using System.IO;
using System.Diagnostics;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides helper methods to deal with files.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Trace category used to filter messages from this helper.
        /// </summary>
        private const string traceCat = "Outlook.Addon.Utility";

        /// <summary>
        /// Deletes the specified file ignoring errors.
        /// </summary>
        /// <param name="filePath">The file to be deleted.</param>
        /// <returns><c>true</c> if the file has been successfully deleted; <c>false</c> otherwise.</returns>
        public static bool SafeDelete(string filePath)
        {
            // File.Delete does not throw for a missing file, so false here means some other
            // failure, such as an invalid path, a locked file or denied access.
            try {
                File.Delete(filePath);
                return true;
            } catch(Exception exception) {
                Trace.WriteLine("Error deleting file." + Environment.NewLine + exception, traceCat);
                return false;
            }
        }

        /// <summary>
        /// Determines the size of a file.
        /// </summary>
        /// <param name="filePath">The path of the file to determine the size of.</param>
        /// <returns>The file size in bytes.</returns>
        public static long GetFileLength(string filePath)
        {
            // Throws FileNotFoundException if the file does not exist.
            FileInfo fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }
    }
}
