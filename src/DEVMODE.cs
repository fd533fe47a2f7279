/*
 * Mirrors the Win32 display DEVMODE structure for platform invoke, together with the DM flags that
 * go into its dmFields to mark which display fields a mode change sets.
 */
using System;
using System.Runtime.InteropServices;

namespace Dravario
{
    /// <summary>
    /// The Win32 display DEVMODE structure, field for field; dmSize must hold Marshal.SizeOf of it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct DEVMODE
    {
        /// <summary>
        /// ByValTStr with SizeConst 32 embeds a fixed 32-character buffer in the structure instead
        /// of a pointer, so the layout matches the native one.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        /// <summary>
        /// Typed as the DM flags enum, so values combine; for example PELSWIDTH | PELSHEIGHT is
        /// 0x180000.
        /// </summary>
        public DM dmFields;
        public int dmPositionX;
        public int dmPositionY;
        public DMDO dmDisplayOrientation;
        public int dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }

    /// <summary>
    /// The DEVMODE dmFields flags that name which fields a display change applies.
    /// </summary>
    [Flags]
    public enum DM
    {
        /// <summary>
        /// These values are the Win32 DM_ bit constants, so they must not be renumbered.
        /// </summary>
        BITSPERPEL = 0x40000,
        PELSWIDTH = 0x80000,
        PELSHEIGHT = 0x100000,
        DISPLAYFREQUENCY = 0x400000
    }
}
