using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides methods to detect and generate cultures and localization respectively globalization.
    /// </summary>
    public static class CultureHelper
    {
        /// <summary>
        /// Trace category shared with ResourceStringGlobalizer for culture-related messages.
        /// </summary>
        private const string traceCatCultures = "Outlook.Addon.Cultures";

        #region static helper methods
        
        /// <summary>
        /// Runs an action while keeping the current culture of the current thread.
        /// </summary>
        /// <param name="action">The action to run while keeping the current culture.</param>
        /// <returns>A delegate to an action to prevent the current culture form being overridden by the delegate.</returns>
        /// <remarks>
        /// Even when explicitly setting the culture of the current thread while using the other tasks of the task parallelism library,
        /// the culture of the task thread gets overridden by the culture of the parent thread. This helper function can be used to
        /// prevent this. Since the current culture is expected to be kept even if callbacks are mismatched in call stack, a delegate
        /// is returned instead of actually calling the delegate within the scope of this function.
        /// </remarks>
        public static Action PreserveCulture(Action action)
        {
            // The action is adapted to a function so that both overloads share one implementation.
            return PreserveCulture(action.ReturnTrue()).ToAction();
        }
        
        /// <summary>
        /// Runs an action while keeping the current culture of the current thread.
        /// </summary>
        /// <typeparam name="TResult">The return type of the function to run while keeping the current culture.</typeparam>
        /// <param name="function">The function to run while keeping the current culture.</param>
        /// <returns>A function to run a delegate and return its value while keeping the current culture.</returns>
        /// <remarks>
        /// Usually natural language culture information is considered to represent a environmental setting similar to screen resolution.
        /// Though it's generally considered a setting maintained by end users via control panel, the current culture is used to determine
        /// the localization (language and region) of the user interface presented in dialogs or forms, or results and messages reported
        /// as for example validation results. However, when putting a delegate on a multi-threaded process queue, it's not guaranteed
        /// the dequeueing and executing thread will be the very same thread that enqueued the delegate. To prevent any inconsistency,
        /// this helper function can be used to ensure the desired thread culture to be set over all function body calls.
        /// </remarks>
        public static Func<TResult> PreserveCulture<TResult>(Func<TResult> function)
        {
            // https://stackoverflow.com/questions/10093795/ensuring-a-consistent-wpf-localization
            CultureInfo desiredCulture = Thread.CurrentThread.CurrentCulture;
            // The cultures are captured when the wrapper is created, on the creating thread, not
            // when it later runs.
            CultureInfo desiredUICulture = Thread.CurrentThread.CurrentUICulture;
            return () =>
            {
                // The running thread's own cultures are saved and restored afterwards, so a pool
                // thread does not keep the captured culture after the call.
                CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
                CultureInfo previousUICulture = Thread.CurrentThread.CurrentUICulture;
                try
                {
                    Thread.CurrentThread.CurrentCulture = desiredCulture;
                    Thread.CurrentThread.CurrentUICulture = desiredUICulture;
                    return function();
                }
                finally
                {
                    // Restored in finally, so an exception from the function still resets the
                    // thread's cultures.
                    Thread.CurrentThread.CurrentCulture = previousCulture;
                    Thread.CurrentThread.CurrentUICulture = previousUICulture;
                }
            };
        }
        
        /// <summary>
        /// Gets the paths to all satellite assemblies containing resource strings with localizations.
        /// </summary>
        /// <param name="mainAssemblyPath">The path of the main assembly to find the satellite assemblies for.</param>
        /// <returns>The paths to all satellite assemblies containing resource strings with localizations.</returns>
        /// <remarks>
        /// This method generates the list of satellite assemblies from the directory structure on disk rather than from some runtime object.
        /// This is more dependable because the assembly loader may not load deferred satellite assemblies at all and thus their availability
        /// cannot be determined at runtime reliably.
        /// </remarks>
        public static IEnumerable<string> GetSatelliteAssemblyPaths(string mainAssemblyPath)
        {
            string mainDirectoryPath = Path.GetDirectoryName(mainAssemblyPath);
            string mainAssemblyNameWithoutExtension = Path.GetFileNameWithoutExtension(mainAssemblyPath);
            // Example: "C:\App\AddIn.dll" looks for "AddIn.resources.dll" in each subdirectory
            // such as "C:\App\de".
            string satelliteAssemblyName = mainAssemblyNameWithoutExtension + ".resources.dll";
            
            var mainDirectoryInfo = new DirectoryInfo(mainDirectoryPath);
            // Results are produced lazily. A missing or inaccessible main directory throws when
            // enumeration starts, not when this method is called.
            foreach (DirectoryInfo subDirectoryInfo in mainDirectoryInfo.EnumerateDirectories())
            {
                string satelliteAssemblyPath = null;
                // Errors for one subdirectory are traced and skipped so the remaining
                // subdirectories are still examined.
                try
                {
                    // verify directory name is a culture name and the corresponding satellite assembly exists
                    string subDirectoryName = subDirectoryInfo.Name;
                    if (IsValidCultureNameFormat(subDirectoryName))
                    {
                        var satelliteAssemblyFileInfo = subDirectoryInfo.EnumerateFiles(satelliteAssemblyName).FirstOrDefault();
                        if (satelliteAssemblyFileInfo != null)
                        {
                            satelliteAssemblyPath = satelliteAssemblyFileInfo.FullName;
                        }
                    }
                }
                catch(Exception exception)
                {
                    Trace.WriteLine(String.Format("Error finding satellite assembly within subdirectory: \"{0}\".{1}{2}", subDirectoryInfo.FullName, Environment.NewLine, exception), traceCatCultures);
                }
                // Yielded outside the try block because C# does not allow yield return inside a
                // try with a catch clause.
                if (satelliteAssemblyPath != null)
                {
                    yield return satelliteAssemblyPath;
                }
            }
        }

        /// <summary>
        /// Gets the natural language cultures (regional settings) of all satellite assemblies containing resource strings with localizations.
        /// </summary>
        /// <param name="mainAssemblyPath">The path of the main assembly to find the satellite assemblies for.</param>
        /// <returns>The cultures of all satellite assemblies containing resource strings with localizations.</returns>
        public static IEnumerable<CultureInfo> GetSatelliteAssemblyCultures(string mainAssemblyPath)
        {
            foreach (string satelliteAssemblyPath in GetSatelliteAssemblyPaths(mainAssemblyPath))
            {
                CultureInfo satelliteAssemblyCulture = null;
                try
                {
                    var satelliteAssemblyFileInfo = new FileInfo(satelliteAssemblyPath);

                    // the culture name of the satellite directory
                    // but .NET FX will be able to load satellite assemblies also
                    // from sub-directories with more specific culture names
                    // e.g. "fr" satellite assemblies also provide localizations
                    // for the sub-culture "fr-CA" so ideally we would otherwise
                    // be able to also determine these sub-culture satellite
                    // assemblies here, but the FX doesn't consider those exact
                    // same folder layout as sub-culture satellite assemblies at all
                    string satelliteAssemblyDirectoryName = satelliteAssemblyFileInfo.Directory.Name;
                    // A name that passed the format check can still be unknown to the platform;
                    // the constructor then throws and the folder is skipped.
                    satelliteAssemblyCulture = new CultureInfo(satelliteAssemblyDirectoryName);
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(String.Format("Error determining culture of satellite assembly: \"{0}\".{1}{2}", satelliteAssemblyPath, Environment.NewLine, exception), traceCatCultures);
                }
                // Yielded outside the try block because C# does not allow yield return inside a
                // try with a catch clause.
                if (satelliteAssemblyCulture != null)
                {
                    yield return satelliteAssemblyCulture;
                }
            }
        }

        /// <summary>
        /// Determines whether the specified string has the format defined for culture names defined by .NET FX.
        /// </summary>
        /// <param name="cultureName">The culture name to check whether it has a valid format.</param>
        /// <returns><c>true</c> if the culture name has a valid format; <c>false</c> otherwise.</returns>
        public static bool IsValidCultureNameFormat(string cultureName)
        {
            // based on http://www.csharp-examples.net/string-format-cultureinfo/
            return Regex.IsMatch(cultureName, @"^[A-Z]{2,}(\-[A-Z]{2,}(\-[A-Z]{2,})?)?$", RegexOptions.IgnoreCase);
        }

        #endregion
    }
}
