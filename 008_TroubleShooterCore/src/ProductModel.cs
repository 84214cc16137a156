using System;
using System.Collections.Generic;

namespace TroubleShooter.Core
{
    /// <summary>
    /// The toolkit's settings, read from tsConfig.xml beside this assembly: the tasks to run,
    /// where the product is installed and where the archive is uploaded.
    /// </summary>
    [Serializable()]
    public class ProductModel
    {
        public string ProductID { get; set; }
        public string RegistryInstallPath { get; set; }
        public string RegistryInstallPathKey { get; set; }
        public string RegistryInstallLanguage { get; set; }
        public string RegistryInstallLanguageKey { get; set; }
        public string LANDETROCommonPath { get; set; }
        /// <summary>
        /// Set by Generator.Init from the registry.
        /// </summary>
        public string InstallPath { get; set; }
        /// <summary>
        /// Set by Generator.Init: the folder the tasks write into.
        /// </summary>
        public string TargetFolder { get; set; }
        public List<Actions.Action> Actions { get; set; }
        public List<EventLog> EventLogs { get; set; }
        public List<ExternalProcess> ExternalProcesses { get; set; }
        public List<FileCopy> FileCopyProcesses { get; set; }
        public List<CustomTask> CustomTasks { get; set; }
        public Upload Upload { get; set; }
    }
}
