/*
 * Tests the program's record types. It covers the padded version text, JSON round trips of
 * VirtualHardware and VERuntimeInfo, and the defaults VirtualHardware keeps for fields missing
 * from the JSON. It also checks that SystemInfo's per-environment screen settings are shared by
 * every caller.
 */
using System;
using System.IO;
using Dravario;
using Dravario.Util;
using Xunit;

public class RecordTests
{
    [Fact]
    public void VersionTextPadsEachPart()
    {
        // The first two parts are padded to two digits and the last two to four, which gives
        // 00.05.0001.0000.
        Assert.Equal("00.05.0001.0000", Dravario.Version.GetCurrentVersion().ToString());
    }

    [Fact]
    public void VirtualHardwareRoundTripsThroughJson()
    {
        VirtualHardware vhd = new VirtualHardware(VirtualDriverType.DRIVE_CDROM, VirtualImageFileType.IMAGE_ISO,
            "G", @"D:\images\a.iso", 2, "ISO", 700, VirtualDiskState.STATE_USABLE, true, true, "A");

        string json = vhd.ToString();
        // DriverType is written as its number, 5 for DRIVE_CDROM, and not as a name.
        Assert.Contains("\"DriverType\":5", json);

        VirtualHardware back = VirtualHardware.JsonDeserialize(json);
        // Comparing the two serialised texts checks every written field at once.
        Assert.Equal(json, back.ToString());
    }

    [Fact]
    public void VirtualHardwareFromPartialJsonKeepsDefaults()
    {
        VirtualHardware vhd = VirtualHardware.JsonDeserialize("{\"DriverLetter\":\"Y\",\"Size\":20}");

        Assert.Equal("Y", vhd.DriverLetter);
        Assert.Equal(20, vhd.Size);
        // Fields missing from the JSON keep the type's defaults: a RAM disk, an IMAGE_IMDISK
        // image, NTFS, a disabled state, and NULL as the replacement letter.
        Assert.Equal(VirtualDriverType.DRIVE_RAMDISK, vhd.DriverType);
        Assert.Equal(VirtualImageFileType.IMAGE_IMDISK, vhd.ImageFileType);
        Assert.Equal("NTFS", vhd.FileSystem);
        Assert.Equal(VirtualDiskState.STATE_DISABLE, vhd.DiskState);
        Assert.Equal("NULL", vhd.ReplaceDriverLetter);
    }

    [Fact]
    public void RuntimeInfoRoundTripsWithoutItsJob()
    {
        VERuntimeInfo info = new VERuntimeInfo();
        info.VEGuid = Guid.NewGuid();
        info.VEState = VEState.Active;
        info.DesktopName = "VE1";
        info.Junction_path = Path.Combine("ve", "one");
        info.Node = new StorageNode();
        // 42 is only a nonzero job handle; the test checks that it does not survive serialisation.
        info.SetJob(new IntPtr(42));

        VERuntimeInfo back = VERuntimeInfo.JsonDeserialize(info.JsonSerialize());

        Assert.Equal(info.VEGuid, back.VEGuid);
        Assert.Equal(VEState.Active, back.VEState);
        // The job name read back is the desktop name that was set.
        Assert.Equal("VE1", back.GetJobName());
        Assert.NotNull(back.Node);
        Assert.Equal(IntPtr.Zero, back.GetJob());
        // The user hive name is the GUID in D format followed by the current user's name.
        Assert.Equal(info.VEGuid.ToString("D") + System.Environment.UserName, back.GetUserHiveName());
        Assert.Equal(Path.Combine("ve", "one", "Data"), back.VEDataPath);
        // With no junction path set, the data path is just Data.
        Assert.Equal("Data", new VERuntimeInfo().VEDataPath);
    }

    [Fact]
    public void ScreenSettingsAreSharedByEveryCaller()
    {
        Guid ve = Guid.NewGuid();
        // Resolution takes the height first and the width second, as the asserts below show.
        SystemInfo.UniqueInstance.Res[ve] = new Resolution(768, 1024);

        Resolution res = SystemInfo.UniqueInstance.Res[ve];
        Assert.Same(SystemInfo.UniqueInstance, SystemInfo.UniqueInstance);
        Assert.Equal(768, res.Height);
        Assert.Equal(1024, res.Width);
    }
}
