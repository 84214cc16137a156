using System;

namespace TroubleShooter.Core
{
    /// <summary>
    /// The customer's details entered in the wizard, saved as info.xml beside the collected files.
    /// </summary>
    [Serializable()]
    public class CustomerData
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string Company { get; set; }
        public string CaseNumber { get; set; }
        public string CaseDescription { get; set; }
        public string ProductID { get; set; }
        public string Language { get; set; }
    }
}
