/*
 * Declares user32 FindWindow, which returns the window handle as an int and 0 when nothing
 * matches, and PostMessage, which queues a message without waiting for it.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravario.Win32
{
    /// <summary>
    /// user32 window calls.
    /// </summary>
    public class User
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
    }
}
