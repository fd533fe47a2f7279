/*
 * Decides whether the program may start. check_register fails when Utility.GetSN_All gives an
 * empty serial string, and succeeds at once if SecurityManager reports an existing registration.
 * Otherwise it shows the license dialog and then RegistFrm, and it succeeds only if both end with
 * DialogResult.OK.
 */
using System.Text;
using System.Windows.Forms;

using DravaRio.Logging;

namespace Dravario.Security
{
    public class FirstRunRegister
    {
        private static readonly Logger log = new Logger();

        public static bool check_register(IWin32Window i)
        {
            log.Debug("InitFrm.check_register()");

            SecurityManager sm = SecurityManager.UniqueInstance;
            string strSN = Utility.GetSN_All();
            if (strSN == "")
            {
                MessageBox.Show(Resource.GetString("init_msg_invalid_sn"), Resource.GetString("DravaRio"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            if (!sm.IsRegist())
            {
                log.Debug("--- Not Registered ---");
                // The license has to be accepted before the registration dialog is shown at all.
                if (!show_license(i))
                {
                    return false;
                }
                RegistFrm reg = new RegistFrm();
                DialogResult dr = reg.ShowDialog(i);
                // RegistFrm sets OK only when SecurityManager.Register returns 1 or 2, so any
                // other way of closing it gives false here.
                if (dr == DialogResult.OK)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                log.Debug("--- Already registered ---");
                return true;
            }
        }
        private static bool show_license(IWin32Window i)
        {
            log.Debug("InitFrm.show_license()");
            LicenseFrm license = new LicenseFrm();
            DialogResult dr = license.ShowDialog(i);
            if (dr != DialogResult.OK)
            {
                return false;
            }
            return true;
        }
    }
}
