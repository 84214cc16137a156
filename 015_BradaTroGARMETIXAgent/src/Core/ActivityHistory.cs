using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// The activity list and the archiving summary, kept in Data\ActivityHistory.xml beside the
    /// executing assembly between runs.
    /// </summary>
    [DataContract]
    public class ActivityHistory
    {
        private static readonly string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data\\ActivityHistory.xml");

        public ActivityHistory()
        {
            AllActivity = new List<ActivityInformationDataItem>();
        }

        [DataMember]
        public List<ActivityInformationDataItem> AllActivity { get; set; }
        [DataMember]
        public DateTime LastArchivingTime { get; set; }
        [DataMember]
        public int DayArchiveFileCount { get; set; }

        /// <summary>
        /// Failures are reported as false only.
        /// </summary>
        public static bool Serialize(ActivityHistory history)
        {
            try
            {
                using (var stream = new FileStream(fileName, FileMode.Create))
                {
                    new DataContractSerializer(typeof(ActivityHistory)).WriteObject(stream, history);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file gives an empty history; an unreadable one throws.
        /// </summary>
        public static ActivityHistory DeSerialize()
        {
            if (!File.Exists(fileName))
            {
                return new ActivityHistory();
            }
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                var history = (ActivityHistory)new DataContractSerializer(typeof(ActivityHistory)).ReadObject(stream);
                history.AllActivity = history.AllActivity ?? new List<ActivityInformationDataItem>();
                return history;
            }
        }
    }
}
