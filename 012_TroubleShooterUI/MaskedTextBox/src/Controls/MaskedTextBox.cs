using System.Linq;
using System.Windows.Controls;

namespace TroubleShooter.UI.Controls
{
    /// <summary>
    /// Text box for a support case number, which is made of digits only.
    /// </summary>
    public class MaskedTextBox : TextBox
    {
        public bool IsTextValid()
        {
            return !string.IsNullOrEmpty(Text) && Text.All(char.IsDigit);
        }
    }
}
