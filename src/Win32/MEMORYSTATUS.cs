using System.Runtime.InteropServices;

namespace Dravario.Win32
{
    /// <summary>
    /// The Win32 MEMORYSTATUS structure filled by GlobalMemoryStatus, sizes in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORYSTATUS
    {
        public int dwLength;
        public int dwMemoryLoad;
        public int dwTotalPhys;
        public int dwAvailPhys;
        public int dwTotalPageFile;
        public int dwAvailPageFile;
        public int dwTotalVirtual;
        public int dwAvailVirtual;
    }
}
