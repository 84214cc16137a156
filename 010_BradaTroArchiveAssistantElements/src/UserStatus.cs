/*
 * Wraps a list of User records in one data-contract type, so a set of users is serialized as a
 * single object.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BradaTro.ArchiveAssistant.Elements
{
    [DataContract]
    public class UserStatus
    {
        [DataMember]
        public List<User> Users { get; set; }

        public UserStatus()
        {
            Users = new List<User>();
        }

        public UserStatus(List<User> users)
        {
            Users = users;
        }
    }
}
