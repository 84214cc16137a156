using System;
using System.Windows;

namespace TroubleShooter.UI
{
    /// <summary>
    /// The troubleshooter program, started by the add-in: shows the wizard window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            new App().Run(new MainWindow());
        }
    }
}
