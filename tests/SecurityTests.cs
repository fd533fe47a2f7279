/*
 * Tests the security code. RSA round trips encrypt with the private exponent D and decrypt with
 * public exponent 65537. Other cases cover BigInteger parsing, the rejection of an unsigned
 * template and config, MD5, DES and MyDES64, SecurityManager's unregistered free state, and the
 * XML readers LicenseConfig and StartUpConfig. Several tests use the shared
 * SecurityManager.UniqueInstance, and one changes the process's current directory, so the
 * free-edition asserts hold only where no licence is present.
 */
using System;
using System.IO;
using Dravario.Security;
using Xunit;

public class SecurityTests
{
    /// <summary>
    /// The public exponent paired with the D of every key from RSA.GenKey in these tests; it
    /// decrypts what D encrypted.
    /// </summary>
    private static readonly BigInteger PublicExponent = new BigInteger("65537", 10);

    [Fact]
    public void RsaRoundTripsOneBlockAndSeveral()
    {
        RSAKEY key = RSA.GenKey();
        string shortText = "<root><type>Personal</type></root>";
        string longText = new string('x', 150) + "|" + new string('y', 150);

        // The text is 301 characters, and the assert expects three blocks of 256 hex characters
        // each, 768 characters in all.
        string cipher = RSA.Encrypt(longText, key.D, key.Modulus);

        Assert.Equal(3 * 256, cipher.Length);
        Assert.Equal(longText, RSA.Decrypt(cipher, PublicExponent, key.Modulus));
        // The short text fits in a single block.
        Assert.Equal(shortText, RSA.Decrypt(RSA.Encrypt(shortText, key.D, key.Modulus), PublicExponent, key.Modulus));
    }

    [Fact]
    public void RsaRoundTripsUtf8()
    {
        RSAKEY key = RSA.GenKey();
        // Longer than one block in bytes, though not in chars.
        string text = string.Concat(System.Linq.Enumerable.Repeat("许可证 licence ", 20));

        // This uses the key object overloads; the same encoding name, UTF8, must be given to both
        // encryption and decryption.
        string cipher = RSA.Encrypt(text, new RSAPrivateKEY(key.D, key.Modulus), "UTF8");

        Assert.Equal(text, RSA.Decrypt(cipher, new RSAPublicKEY(key.Modulus, PublicExponent), "UTF8"));
    }

    [Fact]
    public void BigIntegerRejectsDigitsOutsideItsRadix()
    {
        // Letters in radix 10 and G in radix 16 are rejected by the parser with FormatException.
        Assert.Throws<FormatException>(() => new BigInteger("12AB", 10));
        Assert.Throws<FormatException>(() => new BigInteger("12G4", 16));
        // FF00 keeps its trailing zeros, and the 0 prefix added when parsing hex does not appear
        // in the output.
        Assert.Equal("FF00", new BigInteger("FF00", 16).ToHexString());
    }

    [Fact]
    public void TemplateCannotBeSignedWithoutThePrivateKey()
    {
        string plain = Path.GetTempFileName();
        string signed = plain + ".tpl";
        File.WriteAllText(plain, "<template />");

        // Signing fails with FormatException before any output file is created.
        Assert.Throws<FormatException>(() => SecurityManager.UniqueInstance.EncryptTemplate(plain, signed));
        Assert.False(File.Exists(signed));
    }

    [Fact]
    public void Md5GivesUpperCaseHex()
    {
        // The digits are upper case, and the 16-byte hash gives 32 characters.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5.ComputeHash("abc"));
    }

    [Fact]
    public void DesRoundTrips()
    {
        // Both key strings are eight characters, the size of a DES key in bytes.
        string cipher = DES.DESEncrypt("serial 12345", "12345678", "87654321");

        Assert.NotEqual("serial 12345", cipher);
        Assert.Equal("serial 12345", DES.DESDecrypt(cipher, "12345678", "87654321"));
        // The cipher of this one holds a lone UTF-16 surrogate.
        Assert.Equal("serial 12343", DES.DESDecrypt(DES.DESEncrypt("serial 12343", "12345678", "87654321"), "12345678", "87654321"));
        // An embedded newline also survives the round trip.
        Assert.Equal("line one\nline two", DES.DESDecrypt(DES.DESEncrypt("line one\nline two", "12345678", "87654321"), "12345678", "87654321"));
    }

    [Fact]
    public void MyDes64RoundTripsAndRejectsNonCipher()
    {
        string cipher = MyDES64.Encrypt("licence text", "900150983CD2");

        Assert.Equal("licence text", MyDES64.Decrypt(cipher, "900150983CD2"));
        // Text that is not a cipher decrypts to an empty string rather than throwing.
        Assert.Equal(string.Empty, MyDES64.Decrypt("no cipher at all", "900150983CD2"));
    }

    [Fact]
    public void WithoutLicenceTheProductIsUnregisteredFree()
    {
        SecurityManager sm = SecurityManager.UniqueInstance;

        // With no licence the product is unregistered and the Free edition, is described as
        // Standard, and has an empty registration code.
        Assert.False(sm.IsRegist());
        Assert.Equal(VersionType.Free, sm.GetVersionType());
        Assert.Equal("Standard", sm.GetDesc());
        Assert.Equal(string.Empty, sm.GetRegCode());
        // Update and ad are allowed and create is refused, and any unknown feature name is refused
        // too.
        Assert.True(sm.Check("Update"));
        Assert.True(sm.Check("ad"));
        Assert.False(sm.Check("create"));
        Assert.False(sm.Check("no such feature"));
    }

    [Fact]
    public void UnsignedConfigIsRejected()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string cwd = Directory.GetCurrentDirectory();
        File.WriteAllText(Path.Combine(dir, "config"), "<root><type>OEM</type><version>9.9.9999</version></root>");
        try
        {
            // The config file is expected in the current directory, so the test switches there and
            // restores the old directory in finally.
            Directory.SetCurrentDirectory(dir);
            // A config that is plain XML without a signature makes GetVersionNumber throw
            // FormatException.
            Assert.Throws<FormatException>(() => SecurityManager.UniqueInstance.GetVersionNumber());
        }
        finally
        {
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void LicenseConfigReadsItsXml()
    {
        LicenseConfig config = new LicenseConfig();

        // The XML comment inside license is skipped without failing the load.
        Assert.True(config.loadLicenseConfig(
            "<license><!-- issued --><type>Personal</type><desc>Home</desc><version>105</version><regist>True</regist>" +
            "<state>2</state><serial>ABCDE12345</serial><expiration>30</expiration>" +
            "<dravario><create>true</create><update>false</update><supportos>2</supportos><loadfolder>true</loadfolder></dravario></license>"));

        Assert.Equal("Personal", config.Type);
        Assert.Equal("Home", config.Desc);
        Assert.Equal("105", config.Version);
        Assert.True(config.Regist);
        Assert.Equal(2, config.State);
        Assert.Equal("ABCDE12345", config.Serial);
        Assert.Equal(30, config.Expiration);
        Assert.True(config.Config.Create);
        Assert.False(config.Config.Update);
        // ad does not appear in the XML yet reads as true, so it defaults to allowed.
        Assert.True(config.Config.Ad);
        Assert.Equal(2, config.Config.Supportos);
        Assert.True(config.Config.Loadfolder);

        // Lower-case false is parsed just as True was. State 7 is not taken, so State stays at 2
        // from the first load rather than being reset.
        Assert.True(config.loadLicenseConfig("<license><regist>false</regist><state>7</state></license>"));
        Assert.False(config.Regist);
        Assert.Equal(2, config.State);
    }

    [Fact]
    public void LicenseConfigRefusesMalformedXml()
    {
        LicenseConfig config = new LicenseConfig();

        // The closing license tag is missing, so loading returns false and Create keeps its
        // default of false.
        Assert.False(config.loadLicenseConfig("<license><dravario><create>yes</create></dravario>"));
        Assert.False(config.Config.Create);
    }

    [Fact]
    public void StartUpConfigReadsItsXml()
    {
        StartUpConfig config = new StartUpConfig();

        // Each element under root maps to the property of the same name, except buildtime, which
        // is read into Build.
        Assert.True(config.LoadConfig(
            "<root><type>OEM</type><desc>Bundle</desc><version>1.2.0003</version><isneedactivate>true</isneedactivate>" +
            "<state>3</state><cyph>k1</cyph><buildtime>2010-05-01</buildtime></root>"));

        Assert.Equal("OEM", config.Type);
        Assert.Equal("Bundle", config.Desc);
        Assert.Equal("1.2.0003", config.Version);
        Assert.True(config.Isneedactivate);
        Assert.Equal(3, config.State);
        Assert.Equal("k1", config.Cyph);
        Assert.Equal("2010-05-01", config.Build);
    }
}
