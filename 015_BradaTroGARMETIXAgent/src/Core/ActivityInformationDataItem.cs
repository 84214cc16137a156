using System;
using System.Resources;
using System.Runtime.Serialization;

namespace BradaTro.GARMETIX.Agent.Core
{
    /// <summary>
    /// One row of the activity list. Entries made by the engine carry a Code and an ItemName; the
    /// shown message is then the application's resource "ActivityCode_&lt;Code&gt;" with the item name
    /// as {0}. A message set directly wins.
    /// </summary>
    [DataContract]
    public class ActivityInformationDataItem
    {
        /// <summary>
        /// The application's resources, which hold the activity texts.
        /// </summary>
        public static ResourceManager ResourceManager { get; set; }

        private string messageActivity;

        [DataMember]
        public DateTime DateTimeActivity { get; set; }
        [DataMember]
        public ActivityInformationStatus Status { get; set; }
        [DataMember]
        public ActivityCode Code { get; set; }
        [DataMember]
        public string ItemName { get; set; }
        [DataMember]
        public string DestinationFolder { get; set; }
        [DataMember]
        public string MailboxActivity { get; set; }

        [DataMember]
        public string MessageActivity
        {
            get
            {
                if (messageActivity != null || ResourceManager == null)
                {
                    return messageActivity;
                }
                string format = ResourceManager.GetString("ActivityCode_" + Code);
                return format == null ? Code.ToString() : string.Format(format, ItemName);
            }
            set { messageActivity = value; }
        }
    }
}
