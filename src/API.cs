/*
 * Declares shell32 and user32 imports for the folder browser dialog, for turning an item ID list
 * into a path, for finding special folders and for getting the active window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravario 
{
    public class API
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHBrowseForFolder(BROWSEINFO bi);
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern bool SHGetPathFromIDList(IntPtr pidl, IntPtr pszPath);
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, ref IntPtr ppidl);
        [DllImport("User32.DLL")]
        public static extern IntPtr GetActiveWindow();
    }
}
