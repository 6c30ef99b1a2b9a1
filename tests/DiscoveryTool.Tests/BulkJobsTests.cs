using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace DiscoveryTool.Tests
{
    /// <summary>Three stand-in cameras for the bulk jobs (licence upload, bulk licensing, bulk configuration, HTTPS, access control).</summary>
    public sealed class BulkJobsFixture : IDisposable
    {
        public const string Lobby = "10.77.0.170", CarPark = "10.77.0.171", Stairs = "10.77.0.172";
        public readonly Cameras Cameras = new Cameras(
            "ip=" + Lobby + "/24 kind=onvif name=Lobby model=IPC-2000 mac=00:50:f9:00:01:70 productcode=IPS05-D serial=SN170 auth=digest",
            "ip=" + CarPark + "/24 kind=onvif name=CarPark model=IPC-3000 mac=00:50:f9:00:01:71 productcode=IPS08-B serial=SN171 auth=basic",
            "ip=" + Stairs + "/24 kind=cgi name=Stairs model=CGI-1000 mac=00:50:f9:00:01:72 productcode=IPS02-D serial=SN172 auth=digest");

        public void Dispose()
        {
            Cameras.Dispose();
        }
    }

    [Collection("Cameras")]
    public class BulkJobsTests : IClassFixture<BulkJobsFixture>
    {
        readonly ITestOutputHelper output;

        public BulkJobsTests(BulkJobsFixture fixture, ITestOutputHelper output)
        {
            this.output = output;
        }

        [Fact]
        public void Explore()
        {
            foreach (string ip in new[] { BulkJobsFixture.Lobby, BulkJobsFixture.CarPark, BulkJobsFixture.Stairs })
            {
                Device d = DeviceControl.Instance.GetDevice(ip, Cameras.State(ip, "mac"), Cameras.Nic);
                output.WriteLine("{0}: {1}", ip, null == d ? "null" : d.GetType().Name);
                if (null == d) continue;
                bool pop = DeviceControl.Instance.PopulateDevice(d);
                output.WriteLine("pop {0} name={1} mac={2} iapi={3} auth={4} cred={5} sec={6} user={7} serial={8} pc={9} fw={10} urn={11}",
                    pop, d.DeviceName, d.MacAddress, d.IAPIVersion, d.Authentication, d.CredentialsType, d.SecurityType, d.Username, d.SerialNumber, new iAPIDevice(d).ProductCode, d.FirmwareVersion, d.UrnUuid);
            }
        }
    }
}
