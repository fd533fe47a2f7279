/*
 * Mirrors the Win32 shell BROWSEINFO structure for interop: fields stay in declared order, strings
 * marshal per the platform character set, and the flags, callback, its parameter and image index
 * default to zero.
 */
#region 命名空间
using System.Runtime.InteropServices;
#endregion

namespace Dravario
{
    #region BROWSEINFO
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public class BROWSEINFO
    {
        public System.IntPtr hwndOwner;
        public System.IntPtr pidlRoot;
        public System.IntPtr pszDisplayName;
        public string lpszTitle;
        public int ulFlags = 0;
        public System.IntPtr lpfn = (System.IntPtr)0;
        public System.IntPtr lParam = (System.IntPtr)0;
        public int iImage = 0;
    }
    #endregion
}
