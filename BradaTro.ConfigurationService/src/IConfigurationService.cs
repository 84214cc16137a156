using System.Collections.Generic;
using System.ServiceModel;

namespace BradaTro.ConfigurationService.Base
{
    /// <summary>
    /// The configuration service's contract: the users it knows with their settings assignment,
    /// the store's databases and the search settings.
    /// </summary>
    [ServiceContract]
    public interface IConfigurationService
    {
        [OperationContract]
        [FaultContract(typeof(ConfigurationServiceException))]
        ImportUser[] Import();

        [OperationContract]
        [FaultContract(typeof(ConfigurationServiceException))]
        Database[] GetDatabases();

        [OperationContract]
        [FaultContract(typeof(ConfigurationServiceException))]
        List<IndexData> GetIndexData();

        [OperationContract]
        [FaultContract(typeof(ConfigurationServiceException))]
        SchedulerConf GetSchedulerConfiguration();
    }

    public delegate void SettingsChangedEventHandler(object sender, System.EventArgs e);
}
