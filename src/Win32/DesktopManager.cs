/*
 * Launches a command line with CreateProcess on a named desktop, optionally with its first window
 * hidden, and returns a Process for it. The overloads fill a STARTUPINFO with the desktop name and
 * show flags, call the native function, and turn a failure into a Win32Exception carrying the
 * error code. Once the process has been looked up by its id, the raw thread and process handles
 * are closed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Dravario.Win32
{
    /// <summary>
    /// Starts processes on a named Windows desktop.
    /// </summary>
    public class DesktopManager
    {
        /// <summary>
        /// Sequential layout with CharSet.Auto matches the native STARTUPINFO, so the string fields
        /// are marshalled as pointers to native strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX;
            public int dwY;
            public int dwXSize;
            public int dwYSize;
            public int dwXCountChars;
            public int dwYCountChars;
            public int dwFillAttribute;
            public int dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2;
            public IntPtr hStdInput;
            public IntPtr hStdOutput;
            public IntPtr hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        private const int STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_HIDE = 0;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CreateProcess(string lpApplicationName, StringBuilder lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, int dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        public static Process CreateProcess(string commandLine, string desktopName, bool hide)
        {
            // A null work directory makes the child start in this process's current directory.
            return CreateProcess(commandLine, desktopName, null, hide);
        }

        /// <summary>
        /// The child inherits this process's environment; a null work directory keeps the current one.
        /// </summary>
        public static Process CreateProcess(string commandLine, string desktopName, string workDirectory, bool hide)
        {
            STARTUPINFO si = new STARTUPINFO();
            // CreateProcess reads cb to learn the structure's size, so it is taken from the
            // marshalled size instead of a constant.
            si.cb = Marshal.SizeOf(typeof(STARTUPINFO));
            // A null desktop name leaves lpDesktop empty, and the child then uses the caller's
            // desktop.
            si.lpDesktop = desktopName;
            if (hide)
            {
                // wShowWindow is read only when STARTF_USESHOWWINDOW is set, so the two are set
                // together; SW_HIDE keeps the first window hidden.
                si.dwFlags = STARTF_USESHOWWINDOW;
                si.wShowWindow = SW_HIDE;
            }

            PROCESS_INFORMATION pi;
            // The command line goes in a StringBuilder because CreateProcess may write into that
            // buffer. Passing false for inheritance means the child gets none of this process's
            // handles.
            if (!CreateProcess(null, new StringBuilder(commandLine), IntPtr.Zero, IntPtr.Zero, false, 0,
                IntPtr.Zero, workDirectory, ref si, out pi))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                // If the child has already exited by this point, GetProcessById throws
                // ArgumentException; the finally block still closes both handles.
                return Process.GetProcessById(pi.dwProcessId);
            }
            finally
            {
                // CreateProcess hands back open handles to the new process and its main thread.
                // They are closed on every path out of the try so that they do not leak.
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
            }
        }
    }
}
