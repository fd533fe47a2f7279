using System.IO;

namespace Dravario.Win32
{
    /// <summary>
    /// Subfolders of the program's folder: "vos" holds VosLocalPro.exe, "bin" RunProcess.exe and CloseVE.exe.
    /// </summary>
    public class DravaRioDir
    {
        public static string GetDravaRioDir(string name)
        {
            return Path.Combine(Dravario.Environment.UniqueInstance.DravarioSource, name);
        }
    }
}
