/*
 * Groups the enums and small structs shared across the program for drive and image kinds, states
 * and volume labels; most members carry explicit numbers, so their integer values stay fixed even
 * if members are reordered.
 */
namespace Dravario
{
    public enum DMDO
    {
        DEFAULT = 0,
        D90 = 1,
        D180 = 2,
        D270 = 3
    }

    public enum VEState
    {
        Close = 0, 
        Open = 1,
        Active = 2,
        initialing = 3,
        NeedReboot = 4
    }

    /// <summary>
    /// The Win32 DRIVE_* numbers; VirtualHardware's JSON keeps the number.
    /// </summary>
    public enum VirtualDriverType
    {
        /// <summary>
        /// Values skip 4, since each must equal its Win32 number.
        /// </summary>
        DRIVE_FIXED = 3,
        DRIVE_CDROM = 5,
        DRIVE_RAMDISK = 6
    }

    public enum VirtualDiskState
    {
        STATE_DISABLE = 0,
        STATE_USABLE = 1,
    }

    public enum VirtualImageFileType
    {
        IMAGE_UNKNOWN = 0,
        IMAGE_ISO = 1,
        IMAGE_IMG = 2,
        IMAGE_FOLDER = 3,
        IMAGE_IMDISK = 4,
        IMAGE_VHD = 5,
        IMAGE_SWVD = 6,
        IMAGE_TRUECRYPT = 7,
    }

    /// <summary>
    /// Members have no explicit numbers, so they take 0, 1 and 2 in declaration order; reordering
    /// them changes those values.
    /// </summary>
    public enum OS 
    {
        XPOnly,
        WinOnly7,
        XPAndWin7
    }

    
        // STORAGE_DEVICE_NUMBER used in IOCTL to reference a device.
    internal struct STORAGE_DEVICE_NUMBER
    {
        public int DeviceType;
        public int DeviceNumber;
        public int PartitionNumber;
    };

    public enum PropertyEnum
    {
        Password
    }

    public struct Label_Info
    {
        public Win32.DRIVE_TYPE DriveType;
        public string Format;
        public string Label;
    };
}
