using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides helper methods to deal with directories.
    /// </summary>
    public static class DirectoryHelper
    {
        /// <summary>
        /// Trace category used to filter messages from this helper.
        /// </summary>
        private const string traceCat = "Outlook.Addon.Utility";

        /// <summary>
        /// Recursively deletes the specified directory ignoring errors.
        /// </summary>
        /// <param name="directoryPath">The directory to be deleted.</param>
        /// <param name="recursive"><c>true</c> to recursively delete all subdirectories and their files; <c>false</c> to only delete files within the specified directory.</param>
        /// <returns><c>true</c> if the directory has been successfully deleted; <c>false</c> otherwise.</returns>
        /// <seealso cref="System.IO.Directory.Delete(string, bool)"/>
        public static bool SafeDelete(string directoryPath, bool recursive)
        {
            // Every exception is caught, including a missing directory or access denial; the
            // failure is only traced and reported as false.
            try {
                Directory.Delete(directoryPath, recursive);
                return true;
            } catch(Exception exception) {
                Trace.WriteLine("Error deleting directory." + Environment.NewLine + exception, traceCat);
                return false;
            }
        }

        /// <summary>
        /// Gets the directory of the assembly containing the currently executing code (<see cref="Assembly.GetExecutingAssembly()"/>).
        /// </summary>
        /// <returns>The directory of the assembly containing the currently executing code.</returns>
        /// <remarks>
        /// The CodeBase property of the Assembly class, respectively the executing assembly, is escaped and contains a file URI.
        /// This method unescapes the value and removes the file scheme.
        /// </remarks>
        public static string GetAssemblyCodeBaseDirectory()
        {
            // https://www.codeproject.com/Answers/807701/Current-directory-Cplusplus-in-csharp
            return GetAssemblyCodeBaseDirectory(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Gets the directory of the assembly containing the specified code (<paramref name="assembly"/>).
        /// </summary>
        /// <param name="assembly">The assembly which's directory is required.</param>
        /// <returns>The directory of the assembly containing the specified code.</returns>
        /// <remarks>
        /// The CodeBase property of the Assembly class, respectively the executing assembly, is escaped and contains a file URI.
        /// This method unescapes the value and removes the file scheme.
        /// </remarks>
        public static string GetAssemblyCodeBaseDirectory(Assembly assembly)
        {
            // Path.GetDirectoryName returns null for a root path.
            string codeBaseFilePath = GetCodeBaseFilePath(assembly);
            return Path.GetDirectoryName(codeBaseFilePath);
        }

        /// <summary>
        /// Gets unescaped CodeBase property of the Assembly class as a file (not URI) path.
        /// </summary>
        /// <param name="assembly">The assembly which's file path is required.</param>
        /// <returns>The file path of the assembly containing the specified code.</returns>
        /// <remarks>
        /// The CodeBase property of the Assembly class, respectively the executing assembly, is escaped and contains a file URI.
        /// This method unescapes the value and removes the file scheme.
        /// </remarks>
        public static string GetCodeBaseFilePath(Assembly assembly)
        {
            // https://stackoverflow.com/questions/10360702/finding-the-base-directory-of-one-running-from-a-bin-folder
            // But note that it returns a URI, so you may need
            // to add something like this to unescape it (and remove "file://")
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }
            
            // CodeBase is a file URI; LocalPath turns it into a local or UNC path. The unescape
            // step restores characters such as spaces that remain escaped.
            UriBuilder uri = new UriBuilder(assembly.CodeBase);
            return Uri.UnescapeDataString(uri.Uri.LocalPath);
        }
    }
}
