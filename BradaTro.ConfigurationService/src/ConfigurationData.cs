using System.Runtime.Serialization;

namespace BradaTro.ConfigurationService.Base
{
    [DataContract]
    public class ImportUser
    {
        [DataMember]
        public string Guid { get; set; }

        /// <summary>
        /// True when the user has the default settings rather than settings of its own.
        /// </summary>
        [DataMember]
        public bool DefaultSettings { get; set; }
    }

    [DataContract]
    public class Database
    {
        [DataMember]
        public string Guid { get; set; }

        [DataMember]
        public string Name { get; set; }
    }

    /// <summary>
    /// One search index: the database it covers, its name and its root folder.
    /// </summary>
    [DataContract]
    public class IndexData
    {
        [DataMember]
        public string DbGuid { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Path { get; set; }
    }

    [DataContract]
    public class SchedulerConf
    {
        public enum SchedulerMethod
        {
            Immediate,
            Interval
        }

        [DataMember]
        public SchedulerMethod Method { get; set; }

        [DataMember]
        public int IntervalMinutes { get; set; }

        /// <summary>
        /// Immediate synchronises without waiting, so its interval is 0.
        /// </summary>
        public long CalculateIntervalInMS()
        {
            return Method == SchedulerMethod.Immediate ? 0 : IntervalMinutes * 60000L;
        }
    }

    /// <summary>
    /// Fault detail of the configuration service.
    /// </summary>
    [DataContract]
    public class ConfigurationServiceException
    {
        [DataMember]
        public string Message { get; set; }
    }
}
