/*
 * Declares kernel32 functions for platform invoke: memory status, the system language id, volume
 * and free-space details, the logical drive bitmask, and each drive's type.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Dravario.Win32
{
    /// <summary>
    /// kernel32 calls for memory, language and drive information.
    /// </summary>
    public class Kernel
    {
        [DllImport("kernel32.dll")]
        public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLangID();

        /// <summary>
        /// The caller supplies StringBuilder buffers and passes their capacities as the size
        /// arguments; the volume serial number comes back through lpVolumeSerialNumber.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetVolumeInformation(string lpRootPathName, StringBuilder lpVolumeNameBuffer, int nVolumeNameSize,
            ref int lpVolumeSerialNumber, ref int lpMaximumComponentLength, ref int lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer, int nFileSystemNameSize);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, ref UInt64 lpFreeBytesAvailable,
            ref UInt64 lpTotalNumberOfBytes, ref UInt64 lpTotalNumberOfFreeBytes);

        /// <summary>
        /// Bit 0 stands for drive A, bit 1 for B, and so on; a result of 0x4 means only drive C
        /// exists.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetLogicalDrives();

        /// <summary>
        /// The result matches DRIVE_TYPE; for example, 3 is a fixed disk.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetDriveType(string lpRootPathName);
    }
}
