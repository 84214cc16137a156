/*
 * Serializable settings for an event log task: log name, filter period in days, output file and
 * folder.
 */
using System;
using System.Xml.Serialization;
using System.DirectoryServices;

namespace TroubleShooter.Core
{
    [Serializable()]
    public class EventLog : BaseTask
    {
        public string LogName { get; set; }
        public int FilterPeriodDays { get; set; }
        public string File { get; set; }
        public string Folder { get; set; }
    }
}
