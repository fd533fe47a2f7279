using System;
using System.IO;
using Dravario;
using Dravario.LicenseService;
using Dravario.Security;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Version() { Assert.Equal("00.05.0001.0000", Dravario.Version.GetCurrentVersion().ToString()); }

    [Fact]
    public void Res() { Assert.Equal("Select a directory.", Resource.backup_msg_select_directory); Assert.Equal("Folder", Resource.GetString("imdisk_Type_Folder")); }

    [Fact]
    public void Forms() { using (var f = new LicenseFrm()) { f.CreateControl(); } using (var f = new RegistFrm()) { f.CreateControl(); } }

    [Fact]
    public void Activate()
    {
        var l = LicenseServer.Program.Start(8732);
        try {
            var ai = new ActivationInfo { HardWareID = new ArrayOfString(), SerialNum = "ABCDE12345" };
            ai.HardWareID.Add("x");
            var r = new LicenseServiceSoapClient().Activate(ai);
            Assert.Equal(ReturnResult.NoSuchSerial, r.Result);
            Assert.Equal("", r.License);
        } finally { l.Close(); }
    }

    [Fact]
    public void Junction()
    {
        string d = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(Path.Combine(d, "t"));
        Assert.Equal(0, Utility.CreateJunction(Path.Combine(d, "l"), Path.Combine(d, "t")));
        Assert.Equal(0, Utility.ClearAllJunctions(d));
        Assert.False(Directory.Exists(Path.Combine(d, "l")));
        Assert.True(Directory.Exists(Path.Combine(d, "t")));
    }
}
