/*
 * Checks the customer page's error flag on CustomerViewModel for valid and invalid input. A new
 * case needs a well-formed email, a last name and a description, while an existing case needs a
 * numeric case number instead of a description.
 */
using TroubleShooter.Core;
using TroubleShooter.UI;
using Xunit;

namespace TroubleShooter.Tests
{
    /// <summary>
    /// The customer page's check that keeps the wizard from moving on (CustomerPage.CanNavigate).
    /// </summary>
    public class CustomerViewModelTests
    {
        private static CustomerViewModel Customer(string email, string lastName, bool existingCase, string caseNumber, string description)
        {
            // The static CUSTOMER is replaced on every call, so no case sees data left by the one
            // before.
            WizardStatics.CUSTOMER = new CustomerData();
            return new CustomerViewModel { Email = email, LastName = lastName, IsExistingCase = existingCase, IsNewCase = !existingCase, CaseNumber = caseNumber, CaseDescription = description };
        }

        [Fact]
        public void ErrorIsLoggedUntilTheRequiredFieldsAreValid()
        {
            Assert.False(Customer("jane@example.com", "Doe", false, null, "Outlook hangs").IsErrorLogged);
            Assert.False(Customer("jane@example.com", "Doe", true, "12345", null).IsErrorLogged);
            // Each true case breaks exactly one field of a valid row: the email lacks '@', the
            // last name is empty, the description is empty, or the case number holds a letter.
            Assert.True(Customer("jane.example.com", "Doe", false, null, "Outlook hangs").IsErrorLogged);
            Assert.True(Customer("jane@example.com", "", false, null, "Outlook hangs").IsErrorLogged);
            Assert.True(Customer("jane@example.com", "Doe", false, null, "").IsErrorLogged);
            Assert.True(Customer("jane@example.com", "Doe", true, "12a45", null).IsErrorLogged);
        }
    }
}
