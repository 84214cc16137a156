using System.Globalization;
using System.Resources;

namespace BradaTro.GARMETIX.Agent.Core.Properties
{
    /// <summary>
    /// The agent's error texts (ErrorResources.resx), one per GARMETIXAgentErrorCode name.
    /// </summary>
    internal static class ErrorResources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    resourceManager = new ResourceManager("BradaTro.GARMETIX.Agent.Core.Properties.ErrorResources", typeof(ErrorResources).Assembly);
                }
                return resourceManager;
            }
        }

        /// <summary>
        /// The shown name of the mailbox's files root.
        /// </summary>
        internal static string FilesFolder
        {
            get { return ResourceManager.GetString("FilesFolder", CultureInfo.CurrentUICulture); }
        }
    }
}
