using System;
using System.Xml.Serialization;

namespace TroubleShooter.Core
{
    /// <summary>
    /// What every configured task shares: whether it runs, how it ended and what went wrong.
    /// </summary>
    [Serializable()]
    public class BaseTask
    {
        public bool IsEnabled { get; set; }
        [XmlIgnore]
        public TASK_STATUS Status { get; set; }
        [XmlIgnore]
        public string Message { get; set; }
    }
}
