/*
 * Tests Utility's file-system helpers against real files and directories: creating and clearing
 * junctions, deleting files, mapping image extensions to image, file-system and drive types,
 * choosing replacement drive letters, checking disk state, reading sizes, writing desktop.ini
 * files and logging process ids. Each test works inside a new directory from NewDir, so tests
 * don't see each other's files. ImDisk_GetDiskState and ImDisk_SetDiskStateForLoad get the
 * environment directory along with the disk entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dravario;
using Xunit;

public class UtilityTests
{
    /// <summary>
    /// Because the directory is named by a new GUID, each call creates and returns the full path of
    /// a fresh, empty folder under the system temp path.
    /// </summary>
    private static string NewDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    [Fact]
    public void ClearAllJunctionsRemovesEveryLinkAndKeepsTargets()
    {
        string ve = NewDir();
        string targets = NewDir();
        Directory.CreateDirectory(Path.Combine(targets, "one"));
        Directory.CreateDirectory(Path.Combine(targets, "two"));
        Directory.CreateDirectory(Path.Combine(ve, "plain"));
        Assert.Equal(0, Utility.CreateJunction(Path.Combine(ve, "link"), Path.Combine(targets, "one")));
        // A junction inside an ordinary subfolder checks that clearing looks below the root's top
        // level.
        Assert.Equal(0, Utility.CreateJunction(Path.Combine(ve, "plain", "nested"), Path.Combine(targets, "two")));
        // This junction lies outside ve, inside a target, so its survival shows clearing stays
        // under the given root and does not follow links into their targets.
        Assert.Equal(0, Utility.CreateJunction(Path.Combine(targets, "one", "outside"), Path.Combine(targets, "two")));
        Assert.True(Directory.Exists(Path.Combine(ve, "plain", "nested")));

        // ClearAllJunctions returns 0 on success and, as checked below, -1 when the root doesn't
        // exist.
        Assert.Equal(0, Utility.ClearAllJunctions(ve));

        Assert.False(Directory.Exists(Path.Combine(ve, "link")));
        Assert.False(Directory.Exists(Path.Combine(ve, "plain", "nested")));
        Assert.True(Directory.Exists(Path.Combine(ve, "plain")));
        // The targets still exist afterwards, so clearing removes only the links, not the folders
        // they point to.
        Assert.True(Directory.Exists(Path.Combine(targets, "one")));
        Assert.True(Directory.Exists(Path.Combine(targets, "two")));
        Assert.True(Directory.Exists(Path.Combine(targets, "one", "outside")));
        Assert.Equal(-1, Utility.ClearAllJunctions(Path.Combine(ve, "missing")));
    }

    [Fact]
    public void DeleteFileRemovesTheFile()
    {
        string file = Path.Combine(NewDir(), "old.dat");
        File.WriteAllText(file, "x");

        Utility.DeleteFile(file);

        Assert.False(File.Exists(file));
    }

    [Theory]
    [InlineData("iso", VirtualImageFileType.IMAGE_ISO, "ISO", VirtualDriverType.DRIVE_CDROM)]
    [InlineData("IMG", VirtualImageFileType.IMAGE_IMG, "ntfs", VirtualDriverType.DRIVE_FIXED)]
    [InlineData("vhd", VirtualImageFileType.IMAGE_VHD, "ntfs", VirtualDriverType.DRIVE_FIXED)]
    [InlineData("swvd", VirtualImageFileType.IMAGE_SWVD, "ntfs", VirtualDriverType.DRIVE_FIXED)]
    [InlineData("xyz", VirtualImageFileType.IMAGE_SWVD, "ntfs", VirtualDriverType.DRIVE_FIXED)]
    public void ExtensionGivesImageTypeFileSystemAndDriveType(string ext, VirtualImageFileType image, string fs, VirtualDriverType drive)
    {
        // The "IMG" row shows the extension is matched without regard to case, and the "xyz" row
        // shows an unknown extension gets the same answers as "swvd".
        Assert.Equal(image, Utility.ImDisk_GetImageFileType(ext));
        Assert.Equal(fs, Utility.ImDisk_GetFileSystem(ext));
        Assert.Equal(drive, Utility.ImDisk_GetDriverTypeFormExtensionName(ext));
    }

    [Fact]
    public void ExtensionIsTheTextAfterTheLastDot()
    {
        // Only the text after the last dot is returned, so "a.tar.gz" gives "gz"; a name without a
        // dot comes back whole, and empty input gives empty output.
        Assert.Equal("gz", Utility.ImDisk_GetPathExtensionName(@"D:\img\a.tar.gz"));
        Assert.Equal("noext", Utility.ImDisk_GetPathExtensionName("noext"));
        Assert.Equal("", Utility.ImDisk_GetPathExtensionName(""));
    }

    [Fact]
    public void ReplacementLettersSkipTheEnvironmentsLetters()
    {
        Queue<string> letters = Utility.ImDisk_GiveReplaceDirverLetter(new List<string> { "A", "O" });

        // With A and O passed in, the queue holds 23 letters and starts B, P, Q, R, so its order
        // is not plain alphabetical.
        Assert.Equal(23, letters.Count);
        Assert.Equal(new[] { "B", "P", "Q", "R" }, new List<string>(letters).GetRange(0, 4));
    }

    [Fact]
    public void FullPathDisksOnOneConflictingDriveShareAReplacementLetter()
    {
        Dictionary<string, VirtualHardware> vhds = new Dictionary<string, VirtualHardware>();
        vhds["D"] = new VirtualHardware { Path = @"D:\images\a.img", IsFullPath = true };
        vhds["E"] = new VirtualHardware { Path = @"D:\images\b.iso", IsFullPath = true };
        vhds["F"] = new VirtualHardware { Path = "c.swvd", IsFullPath = false };
        vhds["H"] = new VirtualHardware { Path = @"K:\d.img", IsFullPath = true };

        // The first two paths are on drive D:, which is also a key of vhds, while K: is not a key
        // and "c.swvd" has no drive.
        Utility.ImDisk_CheckConflictAndGiveReplaceLetter(vhds);

        // Both disks on D: get the same letter "A"; the disk with a relative path and the one on
        // K: keep "NULL".
        Assert.Equal("A", vhds["D"].ReplaceDriverLetter);
        Assert.Equal("A", vhds["E"].ReplaceDriverLetter);
        Assert.Equal("NULL", vhds["F"].ReplaceDriverLetter);
        Assert.Equal("NULL", vhds["H"].ReplaceDriverLetter);
    }

    [Fact]
    public void DiskStateFollowsWhetherTheImageExists()
    {
        string ve = NewDir();
        File.WriteAllText(Path.Combine(ve, "disk.swvd"), "");
        Dictionary<string, VirtualHardware> vhds = new Dictionary<string, VirtualHardware>();
        vhds["F"] = new VirtualHardware { ImageFileType = VirtualImageFileType.IMAGE_FOLDER, Path = ve };
        vhds["G"] = new VirtualHardware { ImageFileType = VirtualImageFileType.IMAGE_SWVD, Path = "disk.swvd", DiskState = VirtualDiskState.STATE_DISABLE };
        vhds["H"] = new VirtualHardware { ImageFileType = VirtualImageFileType.IMAGE_ISO, Path = Path.Combine(ve, "missing.iso"), DiskState = VirtualDiskState.STATE_USABLE };
        vhds["I"] = new VirtualHardware { ImageFileType = VirtualImageFileType.IMAGE_IMG, Path = ve };

        // "disk.swvd" is a bare name, so the check resolves it against ve and finds the file
        // written above, turning G usable although it began disabled.
        Utility.ImDisk_SetDiskStateForLoad(ve, vhds);

        Assert.Equal(VirtualDiskState.STATE_USABLE, vhds["F"].DiskState);
        Assert.Equal(VirtualDiskState.STATE_USABLE, vhds["G"].DiskState);
        Assert.Equal(VirtualDiskState.STATE_DISABLE, vhds["H"].DiskState);
        Assert.Equal(VirtualDiskState.STATE_DISABLE, vhds["I"].DiskState);
        Assert.Equal("Unusable", Utility.ImDisk_GetDiskState(ve, vhds["H"]));
    }

    [Fact]
    public void FileSizeIsInWholeMegabytes()
    {
        string file = Path.Combine(NewDir(), "a.img");
        using (FileStream fs = File.Create(file))
        {
            // 5 * 1024 * 1024 - 1 = 5,242,879 bytes, just short of 5 MB.
            fs.SetLength(5 * 1024 * 1024 - 1);
        }

        // 5,242,879 / 1,048,576 is about 4.99, and the result is 4, so a partial megabyte is
        // dropped; a missing file gives 0.
        Assert.Equal(4, Utility.ImDisk_GetFileSize(file));
        Assert.Equal(0, Utility.ImDisk_GetFileSize(file + ".missing"));
    }

    [Fact]
    public void FolderIconIniIsWrittenAndReplaced()
    {
        // "Games" is not created here, so ChangeICON must create the folder itself.
        string folder = Path.Combine(NewDir(), "Games");

        Utility.ChangeICON(folder, "games.ico", 1);
        Utility.ChangeICON(folder, "games.ico", 2);

        // The second call replaces the file rather than adding to it; lines end in CRLF and there
        // is no trailing newline.
        Assert.Equal("[.ShellClassInfo]\r\nIconFile=games.ico\r\nIconIndex=2", File.ReadAllText(Path.Combine(folder, "desktop.ini")));
    }

    [Fact]
    public void DesktopIniHoldsOnlyTheSectionsGiven()
    {
        string folder = NewDir();
        Dictionary<string, string> names = new Dictionary<string, string> { { "a.exe", "Game A" } };

        Utility.CreateDesktopIni(folder, "@shell32.dll,-21787", names);
        // The file is read as UTF-16 (Encoding.Unicode) so its lines compare as written.
        string[] lines = File.ReadAllLines(Path.Combine(folder, "desktop.ini"), Encoding.Unicode);
        Assert.Equal(new[] { "[.ShellClassInfo]", "LocalizedResourceName=@shell32.dll,-21787", "[LocalizedFileNames]", "a.exe=Game A" }, lines);

        Utility.CreateDesktopIni(folder, null, names);
        // With a null resource name the [.ShellClassInfo] section is left out entirely, and the
        // earlier content is overwritten.
        Assert.Equal(new[] { "[LocalizedFileNames]", "a.exe=Game A" }, File.ReadAllLines(Path.Combine(folder, "desktop.ini"), Encoding.Unicode));
    }

    [Fact]
    public void ProcessIdsAreAppendedOneALine()
    {
        string temp = NewDir();
        // LogProcessId writes process.txt under the TEMP variable, so the test points TEMP at its
        // own folder and restores the old value in finally even if a call throws.
        string saved = System.Environment.GetEnvironmentVariable("TEMP");
        try
        {
            System.Environment.SetEnvironmentVariable("TEMP", temp);
            Utility.LogProcessId(101);
            Utility.LogProcessId(202);
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("TEMP", saved);
        }

        // Two calls leave two lines, so each id is appended on its own line.
        Assert.Equal(new[] { "101", "202" }, File.ReadAllLines(Path.Combine(temp, "process.txt")));
    }
}
