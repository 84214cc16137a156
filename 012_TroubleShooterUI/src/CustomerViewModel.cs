using System;
using System.Linq;
using System.Net.Mail;
using LANDETRO.Common.WPF.MVVM;
using TroubleShooter.Core;

namespace TroubleShooter.UI
{
    /// <summary>
    /// The customer page's fields, kept in WizardStatics.CUSTOMER, and the page's checks on them.
    /// </summary>
    public class CustomerViewModel : SimpleViewModelBase
    {
        private CustomerData Customer
        {
            get { return WizardStatics.CUSTOMER; }
        }

        public string Email { get { return Customer.Email; } set { Customer.Email = value; } }
        public string FirstName { get { return Customer.FirstName; } set { Customer.FirstName = value; } }
        public string LastName { get { return Customer.LastName; } set { Customer.LastName = value; } }
        public string Phone { get { return Customer.Phone; } set { Customer.Phone = value; } }
        public string Country { get { return Customer.Country; } set { Customer.Country = value; } }
        public string Company { get { return Customer.Company; } set { Customer.Company = value; } }
        public string CaseNumber { get { return Customer.CaseNumber; } set { Customer.CaseNumber = value; } }
        public string CaseDescription { get { return Customer.CaseDescription; } set { Customer.CaseDescription = value; } }
        public bool IsExistingCase { get; set; }
        public bool IsNewCase { get; set; } = true;

        /// <summary>
        /// True while a field fails the check that the page shows in its tooltip: the e-mail is
        /// empty or malformed, the last name is empty, an existing case has no all-digit number,
        /// or a new case has no description.
        /// </summary>
        public bool IsErrorLogged
        {
            get
            {
                return !IsEmailValid(Email) || string.IsNullOrEmpty(LastName)
                    || (IsExistingCase && (string.IsNullOrEmpty(CaseNumber) || !CaseNumber.All(char.IsDigit)))
                    || (IsNewCase && string.IsNullOrEmpty(CaseDescription));
            }
        }

        private static bool IsEmailValid(string email)
        {
            try
            {
                return !string.IsNullOrEmpty(email) && new MailAddress(email) != null;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
