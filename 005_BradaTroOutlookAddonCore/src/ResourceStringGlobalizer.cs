using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Caches all localizations of resource strings by culture defined for an assembly.
    /// </summary>
    public class ResourceStringGlobalizer
    {
        /// <summary>
        /// Trace category shared with CultureHelper for culture-related messages.
        /// </summary>
        private const string traceCatCultures = "Outlook.Addon.Cultures";

        /// <summary>
        /// Gets a thread safe globally available resource string globalizer instance.
        /// </summary>
        public static ResourceStringGlobalizer Current
        {
            get
            {
                // A single instance for the process; the concurrent dictionaries make it usable
                // from several threads.
                return current;
            }
        }
        
        #region fields
        
        /// <summary>
        /// Cultures per assembly path, computed once from the directory layout on disk. Satellite
        /// folders added later are not seen.
        /// </summary>
        private readonly ConcurrentDictionary<string, CultureInfo[]> assemblyCultures = new ConcurrentDictionary<string, CultureInfo[]>();
        /// <summary>
        /// Keyed by assembly path, resource manager instance and resource name. A different
        /// ResourceManager instance for the same resources gets its own entry.
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<string, ResourceManager, string>, HashSet<string>> cachedGlobalizedStrings = new ConcurrentDictionary<Tuple<string, ResourceManager, string>, HashSet<string>>();
        
        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceStringGlobalizer" /> class.
        /// </summary>
        private ResourceStringGlobalizer() { }

        /// <summary>
        /// Gets all available globalizations of the specified resource string using the specified resource manager.
        /// </summary>
        /// <param name="assembly">The assembly containing the resource string.)</param>
        /// <param name="resourceManager">The resource manager to use to look for the resource strings.</param>
        /// <param name="resourceName">The resource name of which to return all globalizations.</param>
        /// <returns>The set of all available globalizations of the specified resource string using the specified resource manager.</returns>
        public ISet<string> GetStrings(Assembly assembly, ResourceManager resourceManager, string resourceName)
        {
            // Uses the assembly's file path rather than the Assembly object as the key, so lookups
            // with the same path share entries.
            string assemblyPath = DirectoryHelper.GetCodeBaseFilePath(assembly);
            var resourceKey = Tuple.Create(assemblyPath, resourceManager, resourceName);
            // GetOrAdd may run the factory more than once under contention; only one result is
            // kept. The cached HashSet is returned directly, so callers share and could change it.
            return cachedGlobalizedStrings.GetOrAdd(resourceKey, resourceKeyInner => GenerateStrings(assemblyPath, resourceManager, resourceName));
        }

        /// <summary>
        /// Gets all available globalizations of the specified resource string using the specified resource manager.
        /// </summary>
        /// <param name="assemblyPath">The absolute path of an assembly to detect the available cultures from.)</param>
        /// <param name="resourceManager">The resource manager to use to look for the resource strings.</param>
        /// <param name="resourceName">The resource name of which to return all globalizations.</param>
        /// <returns>The set of all available globalizations of the specified resource string using the specified resource manager.</returns>
        private HashSet<string> GenerateStrings(string assemblyPath, ResourceManager resourceManager, string resourceName)
        {
            CultureInfo[] cultures = GetAssemblyCultures(assemblyPath);
            var globalizedStrings = new HashSet<string>();
            // The invariant culture comes first, so the neutral resource value is always tried.
            foreach (CultureInfo culture in cultures)
            {
                try
                {
                    // A culture without its own value falls back to a parent culture. The set
                    // removes these duplicates, and a null result from a missing name is added
                    // once.
                    string globalizedTitle = resourceManager.GetString(resourceName, culture);
                    globalizedStrings.Add(globalizedTitle);
                }
                catch (Exception exception)
                {
                    // Failures for one culture are traced and skipped; the remaining cultures
                    // still contribute.
                    Trace.WriteLine(String.Format("Error retrieving localized resource string for culture: \"{0}\".{1}{2}", culture.Name, Environment.NewLine, exception), traceCatCultures);
                }
            }
            return globalizedStrings;
        }

        /// <summary>
        /// Gets all available cultures for the specified assembly considering the invariant culture.
        /// </summary>
        /// <param name="assembly">The assembly to get theavailable cultures for.</param>
        /// <returns>All available cultures for the specified assembly.</returns>
        public CultureInfo[] GetAssemblyCultures(Assembly assembly)
        {
            string assemblyPath = DirectoryHelper.GetCodeBaseFilePath(assembly);
            return GetAssemblyCultures(assemblyPath);
        }

        /// <summary>
        /// Gets all available cultures for the specified assembly considering the invariant culture.
        /// </summary>
        /// <param name="assemblyPath">The absolute path of an assembly to detect the available cultures from.</param>
        /// <returns>All available cultures for the specified assembly.</returns>
        public CultureInfo[] GetAssemblyCultures(string assemblyPath)
        {
            return assemblyCultures.GetOrAdd(assemblyPath, GenerateAssemblyCultures);
        }
        
        /// <summary>
        /// Gets all available cultures for the specified assembly considering the invariant culture.
        /// </summary>
        /// <param name="assemblyPath">The absolute path of an assembly to detect the available cultures from.</param>
        /// <returns>All available cultures for the specified assembly.</returns>
        private CultureInfo[] GenerateAssemblyCultures(string assemblyPath)
        {
            IEnumerable<CultureInfo> cultures = CultureHelper.GetSatelliteAssemblyCultures(assemblyPath);
            // The invariant culture is added in front because it has no satellite folder of its
            // own.
            CultureInfo[] cultureArray = cultures.Prepend(CultureInfo.InvariantCulture).ToArray();
            return cultureArray;
        }

        #endregion

        /// <summary>
        /// Stores the singleton instance of the resource string globalizer.
        /// </summary>
        private static readonly ResourceStringGlobalizer current = new ResourceStringGlobalizer();
    }
}
