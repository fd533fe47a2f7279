/*
 * Lists the terminal service sessions of the local server. It calls WTSEnumerateSessions, copies
 * each native WTS_SESSION_INFO entry into a managed array, and then frees the native buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravario.Win32
{
    /// <summary>
    /// Terminal service sessions of this server.
    /// </summary>
    public class WTS
    {
        /// <summary>
        /// Field order and CharSet.Auto match the native WTS_SESSION_INFO, so
        /// Marshal.PtrToStructure can read each entry straight from the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WTS_SESSION_INFO
        {
            public int SessionID;
            public string pWinStationName;
            public int State;
        }

        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        [DllImport("wtsapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version,
            ref IntPtr ppSessionInfo, ref int pCount);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr pMemory);

        public static WTS_SESSION_INFO[] SessionEnumeration()
        {
            IntPtr buffer = IntPtr.Zero;
            int count = 0;
            // The reserved argument must be 0 and the version 1. A failed call gives an empty
            // array rather than an exception.
            if (!WTSEnumerateSessions(WTS_CURRENT_SERVER_HANDLE, 0, 1, ref buffer, ref count))
            {
                return new WTS_SESSION_INFO[0];
            }

            WTS_SESSION_INFO[] infos = new WTS_SESSION_INFO[count];
            int size = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
            for (int i = 0; i < count; i++)
            {
                // Entries lie back to back, so entry i starts i times the marshalled struct size
                // past the buffer; ToInt64 keeps this arithmetic correct in a 64-bit process.
                infos[i] = (WTS_SESSION_INFO)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(WTS_SESSION_INFO));
            }
            // The station names have already been copied into managed strings at this point, so
            // the native buffer can be freed.
            WTSFreeMemory(buffer);
            return infos;
        }
    }
}
