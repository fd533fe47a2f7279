using System;
using System.Windows.Forms;
using Dravario.Security;

namespace Example
{
    /// <summary>
    /// Plays the program's startup form: prints the version and licence state, then shows the
    /// licence agreement and, once it is accepted, the registration dialog, as
    /// FirstRunRegister.check_register does after it has read the disk serial (Windows only).
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            SecurityManager sm = SecurityManager.UniqueInstance;
            Console.WriteLine("Version    : " + Dravario.Version.GetCurrentVersion());
            Console.WriteLine("Edition    : " + sm.GetVersionType());
            Console.WriteLine("Registered : " + sm.IsRegist());

            Application.EnableVisualStyles();
            if (new LicenseFrm().ShowDialog() == DialogResult.OK)
            {
                Console.WriteLine("Registration: " + new RegistFrm().ShowDialog());
            }
        }
    }
}
