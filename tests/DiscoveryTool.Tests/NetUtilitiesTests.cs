/*
 * Tests the static address, MAC and process helpers of NetUtilities, plus one NicManagement call,
 * each case standing alone with nothing shared between tests except the NETSH_PATH static, which
 * one test swaps and puts back. The address tests run textual forms (brackets, ports, scope ids,
 * URIs, Windows suffixes) through comparison, parsing and formatting. The MAC tests cover formats,
 * comparison and a rejection list. The process tests start real programs (sh, sleep) and a
 * loopback TCP listener. The checksum tests add the computed checksum to the data and require the
 * total to check out.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using TORLEVO.Enterprise;
using Xunit;

namespace DiscoveryTool.Tests
{
    public class NetUtilitiesTests
    {
        [Theory]
        [InlineData("192.168.1.10", "::ffff:192.168.1.10", 0)]
        [InlineData("192.168.1.10", "[192.168.1.10]", 0)]
        [InlineData("10.1.2.3:80", "http://10.1.2.3/onvif/device_service", 0)]
        [InlineData("fe80::1", "fe80::1%3", 0)]
        [InlineData("[fe80::1%3]", "fe80::1%3(Preferred)", 0)]
        [InlineData("fe80--1s3.ipv6-literal.net", "http://[fe80::1%3]:8080/onvif", 0)]
        [InlineData("fe80::1%3", "fe80::1%4", -1)]
        [InlineData("192.168.1.20", "192.168.1.100", -1)]
        [InlineData("10.0.0.2", "fe80::1", -1)]
        [InlineData("not-an-ip", "10.0.0.1", -1)]
        public void CompareIPAddress_AcrossFormsAndScopeIds(string a, string b, int sign)
        {
            // Each row is checked in both orders, so the comparison must be antisymmetric: sign 0
            // rows prove that differing spellings of one address compare equal both ways, and -1
            // rows that the reverse call gives +1.
            Assert.Equal(sign, Math.Sign(NetUtilities.CompareIPAddress(a, b)));
            Assert.Equal(-sign, Math.Sign(NetUtilities.CompareIPAddress(b, a)));
        }

        [Fact]
        public void AddressForms()
        {
            // A bare number and a host name must not be taken as addresses; the parser returns
            // null rather than throwing.
            Assert.Null(NetUtilities.ParseIPAddress("24"));
            Assert.Null(NetUtilities.ParseIPAddress("camera.local"));
            // Brackets and a port are stripped, but the scope id after % is kept and parsed into
            // ScopeId 3.
            Assert.Equal(3, NetUtilities.ParseIPAddress("[fe80::1%3]:80").ScopeId);
            Assert.Equal("fe80::1", NetUtilities.RemoveWindowsIPAddressDecorations("[fe80::1%12]"));
            Assert.Equal("2001:db8::5", NetUtilities.RemoveWindowsIPAddressDecorations("2001:db8::5(Preferred)"));
            // The long form writes every IPv6 group as four upper-case hex digits inside brackets,
            // while an IPv4 address comes back unchanged, and the short form reverses it.
            Assert.Equal("[2001:0DB8:0000:0001:0000:0000:0000:0005]", NetUtilities.LongFormIPAddress("2001:db8:0:1::5"));
            Assert.Equal("10.0.0.1", NetUtilities.LongFormIPAddress("10.0.0.1"));
            Assert.Equal("2001:db8:0:1::5", NetUtilities.ShortFormIPAddress("[2001:0DB8:0000:0001:0000:0000:0000:0005]"));
            Assert.Equal("255.255.0.0", NetUtilities.SubnetMaskFromAddress("172.16.5.4"));
            Assert.Equal("192.168.1.0", NetUtilities.SubnetFromAddress("192.168.1.77"));
            Assert.True(NetUtilities.IsIPv4LinkLocal("169.254.10.20"));
            Assert.True(NetUtilities.IsMulticast("239.255.255.250:1900"));
            // The scope id passed as text is joined to the link-local host as %3, which
            // DnsSafeHost then shows.
            Assert.Equal("fe80::1%3", NetUtilities.RebuildUri("http://[fe80::1]/onvif/device_service", "3").DnsSafeHost);
        }

        [Fact]
        public void MacFormats()
        {
            // The last entry is a uuid URN whose final group carries the MAC, so that form must
            // normalise to the same six colon-separated pairs.
            foreach (string mac in new[] { "00:1a:2b:3c:4d:5e", "00-1A-2B-3C-4D-5E", "001a.2b3c.4d5e", "001A2B3C4D5E", "urn:uuid:AD508AC0-93D8-11DF-981C-001A2B3C4D5E" })
            {
                Assert.Equal("00:1A:2B:3C:4D:5E", NetUtilities.MacAddressInHumanFormat(mac));
                Assert.Equal(0, NetUtilities.CompareMacAddress(mac, "00:1a:2b:3c:4d:5e"));
            }
            Assert.Equal("00-1A-2B-3C-4D-5E", NetUtilities.MacAddressInArpFormat("00:1a:2b:3c:4d:5e"));
            Assert.Equal("001A2B3C4D5E", NetUtilities.MacAddressInUuidFormat("00-1a-2b-3c-4d-5e"));
            Assert.NotEqual(0, NetUtilities.CompareMacAddress("00:1a:2b:3c:4d:5e", "00:1a:2b:3c:4d:5f"));
            // Empty, all-zero, broadcast and the AA..FF sequence are rejected, and so is a string
            // holding two MACs.
            foreach (string bad in new[] { "", "00:00:00:00:00:00", "FF:FF:FF:FF:FF:FF", "AA:BB:CC:DD:EE:FF", "00:11:22:33:44:55 66:77:88:99:AA:BB" })
            {
                Assert.True(NetUtilities.IsKnownBadMACAddress(bad), bad);
            }
            Assert.False(NetUtilities.IsKnownBadMACAddress("00:1a:2b:3c:4d:5e"));
            // The interface id holds ff:fe in the middle, EUI-64 style, so the MAC is rebuilt from
            // the bytes around it with the 02 universal/local bit cleared, while an interface id
            // without that marker yields an empty string.
            Assert.Equal("00:11:22:33:44:55", NetUtilities.ExtractMacAddressFromIPv6Address("[fe80::211:22ff:fe33:4455]"));
            Assert.Equal(string.Empty, NetUtilities.ExtractMacAddressFromIPv6Address("[2002:ac1:c0a8:14::99]"));
        }

        [Fact]
        public void RunCommand_CapturesOutputAndExitCode()
        {
            string stdOut, stdErr;
            Assert.Equal(NetUtilities.RunCommandResult.Success, NetUtilities.RunCommand("sh", "-c \"echo out; echo err 1>&2\"", 5000, out stdOut, out stdErr));
            Assert.Equal("out", stdOut.Trim());
            Assert.Equal("err", stdErr.Trim());
            // A nonzero exit code and a program that cannot be started both come back as Failure,
            // and stdOut is still set in the second case.
            Assert.Equal(NetUtilities.RunCommandResult.Failure, NetUtilities.RunCommand("sh", "-c \"exit 3\"", 5000, out stdOut, out stdErr));
            Assert.Equal(NetUtilities.RunCommandResult.Failure, NetUtilities.RunCommand("no-such-program.exe", "", 5000, out stdOut, out stdErr));
            Assert.NotNull(stdOut);
        }

        [Fact]
        public void RunCommand_KillsAndFailsAfterTimeout()
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The 300 ms timeout against a 10 s sleep, with the 5 s bound on elapsed time, shows
            // the process is killed, not waited out.
            Assert.Equal(NetUtilities.RunCommandResult.Failure, NetUtilities.RunCommand("sleep", "10", 300));
            Assert.True(watch.ElapsedMilliseconds < 5000, watch.ElapsedMilliseconds.ToString());
        }

        [Fact]
        public void Netsh_ThatCannotRun_IsAFailure()
        {
            string netsh = NicManagement.NETSH_PATH;
            NicManagement.NETSH_PATH = "no-such-netsh";
            // NETSH_PATH is static, so the finally restores it for every later test even when the
            // assertion fails.
            try
            {
                Assert.False(NicManagement.SetDHCP("lo"));
            }
            finally
            {
                NicManagement.NETSH_PATH = netsh;
            }
        }

        [Fact]
        public void IsTcpPortOpen_OnLoopback()
        {
            // Port 0 lets the system pick a free port, and after Stop nothing listens there, so
            // the second probe must fail.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Assert.True(NetUtilities.IsTcpPortOpen("127.0.0.1", port, 2));
            listener.Stop();
            Assert.False(NetUtilities.IsTcpPortOpen("127.0.0.1", port, 2));
        }

        [Fact]
        public void UdpChecksum_SumsToZero()
        {
            byte[] packet = { 0x0a, 0x00, 0x00, 0x01, 0x0a, 0x00, 0x00, 0x02, 0x00, 0x11, 0x00, 0x0a, 0x0e, 0x76, 0x0e, 0x76, 0x00, 0x0a, 0x00, 0x00, 0x68, 0x69 };
            ushort crc = NetUtilities.crc_update(packet);
            // The checksum is written big-endian into bytes 18 and 19, so summing again over data
            // that now contains it must give 0xFFFF.
            packet[18] = (byte)(crc >> 8);
            packet[19] = (byte)(crc & 0xFF);
            Assert.Equal(0xFFFF, NetUtilities.crc_update(packet));
        }

        [Fact]
        public void NeighborSolicitationChecksum_SumsToZeroOverThePseudoHeader()
        {
            IPAddress local = IPAddress.Parse("fe80::1"), remote = IPAddress.Parse("fe80::2");
            byte[] packet = TORLEVO.Enterprise.OnvifClient.Discovery.NdpNeighborSolicitation.BuildPacket(remote, local, System.Net.NetworkInformation.PhysicalAddress.Parse("02-00-00-00-00-01"));
            // RFC 4443 pseudo-header: source, destination, upper-layer length (32-bit, network order), 3 zeros, next header 58.
            var data = new System.Collections.Generic.List<byte>(local.GetAddressBytes());
            data.AddRange(remote.GetAddressBytes());
            // Only the low byte of the 32-bit length is filled, which holds while the packet is
            // under 256 bytes.
            data.AddRange(new byte[] { 0, 0, 0, (byte)packet.Length, 0, 0, 0, 58 });
            data.AddRange(packet);
            // BuildPacket was given local as the source, so the pseudo-header lists local first;
            // with the checksum already inside the packet, the sum over everything must be zero.
            Assert.Equal(0, TORLEVO.Enterprise.OnvifClient.Discovery.NdpMessage.ComputeChecksum(data.ToArray()));
        }
    }
}
