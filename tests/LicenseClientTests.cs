/*
 * Runs the licence service client end to end against the local LicenseServer.Program listener and
 * checks that a fully filled ActivationInfo is refused with NoSuchSerial and an empty licence.
 */
using System.Net;
using Dravario.LicenseService;
using Xunit;

public class LicenseClientTests
{
    [Fact]
    public void StandInRefusesActivation()
    {
        // The tests' App.config points the client's endpoint at this port on localhost.
        HttpListener server = LicenseServer.Program.Start(8732);
        try
        {
            ActivationInfo ai = new ActivationInfo();
            ai.HardWareID = new ArrayOfString();
            ai.HardWareID.Add("900150983");
            ai.HardWareID.Add("D6963F7D");
            ai.Version = "00.05.0001.0000";
            ai.Type = "Free";
            ai.SerialNum = "ABCDE12345FGHIJ67890";
            ai.Description = "Standard";
            ai.ActivateIP = "127.0.0.1";
            ai.ActivateOS = System.Environment.OSVersion.VersionString;

            ReturnInfomation ri = new LicenseServiceSoapClient().Activate(ai);

            Assert.Equal(ReturnResult.NoSuchSerial, ri.Result);
            // The empty License element is read as an empty string, not null.
            Assert.Equal("", ri.License);
        }
        finally
        {
            // Close stops the listener, which makes its waiting GetContext throw, so the serving
            // thread ends.
            server.Close();
        }
    }
}
