/*
 * Tests the check rules of Dravario.Environment on an object built without running its
 * constructor, so each rule can be fed its inputs directly. The cases pin the boundaries: an
 * amount equal to the requirement passes and one just below it fails.
 */
using System.Runtime.Serialization;
using Dravario.Win32;
using Xunit;

public class EnvironmentTests
{
    // The constructor reads Windows; the rules themselves are plain logic.
    private readonly Dravario.Environment env =
        (Dravario.Environment)FormatterServices.GetUninitializedObject(typeof(Dravario.Environment));

    [Fact]
    public void SizeRulesNeedAtLeastTheRequiredAmount()
    {
        // 2048 against 2048 passes and 2047 fails, so the disk rule means at least the required
        // amount.
        Assert.True(env.check_disk_space_available(2048, 2048));
        Assert.False(env.check_disk_space_available(2047, 2048));
        Assert.True(env.check_memory_total(512, 256));
        Assert.False(env.check_memory_total(255, 256));
        Assert.True(env.check_memory_free(300, 300));
        Assert.False(env.check_memory_free(100, 300));
    }

    [Fact]
    public void SystemRulesNeedNtfsXpSupportedLanguageDriveCAndAdmin()
    {
        // The lower-case name ntfs passes, so the file system name is matched without regard to
        // case.
        Assert.True(env.check_disk_ntfs("ntfs"));
        Assert.False(env.check_disk_ntfs("FAT32"));
        // An XP version string, NT 5.1, passes while an NT 10.0 string fails.
        Assert.True(env.check_os_ver("Microsoft Windows NT 5.1.2600 Service Pack 3"));
        Assert.False(env.check_os_ver("Microsoft Windows NT 10.0.19045.0"));
        Assert.True(env.check_os_lang(OSLANGUAGE.OSLAN_CN));
        Assert.True(env.check_os_lang(OSLANGUAGE.OSLAN_TW));
        Assert.True(env.check_os_lang(OSLANGUAGE.OSLAN_EN));
        Assert.False(env.check_os_lang(OSLANGUAGE.OSLAN_OTHER));
        // Drive C passes even in lower case; D fails.
        Assert.True(env.check_sys_label(@"c:\"));
        Assert.False(env.check_sys_label(@"D:\"));
        Assert.True(env.check_is_admin(true));
        Assert.False(env.check_is_admin(false));
    }
}
