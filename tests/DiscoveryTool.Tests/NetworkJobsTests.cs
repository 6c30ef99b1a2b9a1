/*
 * End-to-end checks of the window's network jobs. Each test selects rows in the shared
 * NetworkJobsFixture window, clicks a toolbar or menu item and fills the dialog that opens. It
 * then reads the camera's own state back to see the change arrive. Because window and cameras are
 * shared, each test uses its own camera, and tests that move a camera look it up at its new
 * address through StateAt. ForeignSubnetTests builds its own window, since closing one runs the
 * exit clean-up. All three classes share the Cameras collection, so they never run in parallel
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DiscoveryTool.Tests
{
    /// <summary>The main window with the cameras of the network jobs (5, 6, 7, 20, 21), each test on its own camera.</summary>
    public sealed class NetworkJobsFixture : MainWindow
    {
        /// <summary>
        /// Each test works on its own camera. Vale, Mere and Moor are left out of the address array
        /// and appear only in descriptions with ipv6=1.
        /// </summary>
        public const string Hall = "10.77.0.100", Gate = "10.77.0.101", Dock = "10.77.0.102", Yard = "10.77.0.103",
            Roof = "10.77.0.104", Locked = "10.77.0.105", Shed = "10.77.0.106",
            Vale = "10.77.0.130", Mere = "10.77.0.131", Moor = "10.77.0.132";
        /// <summary>
        /// Expected message texts come from the application's own resource set, so they match what
        /// the forms show.
        /// </summary>
        public static readonly ResourceManager Resources = new ResourceManager("DiscoveryTool.Properties.Resources", typeof(DiscoveryToolForm).Assembly);

        // Every NIC is searched, the IPv6 one too (job 7: Vale's link-local address).
        public NetworkJobsFixture()
            : base(new[] { Hall, Gate, Dock, Yard, Roof, Locked, Shed },
                "ip=" + Hall + "/24 kind=onvif name=Hall model=IPC-2000",
                "ip=" + Gate + "/24 kind=onvif name=Gate model=IPC-3000 reboot=2",
                "ip=" + Dock + "/24 kind=onvif name=Dock model=IPC-3000 reboot=2",
                "ip=" + Yard + "/24 kind=cgi name=Yard model=CGI-1000 reboot=2",
                "ip=" + Roof + "/24 kind=cgi name=Roof model=CGI-1000 reboot=2",
                "ip=" + Locked + "/24 kind=onvif name=Locked password=secret",
                "ip=" + Shed + "/24 kind=onvif name=Shed model=IPC-2000",
                "ip=" + Vale + "/24 kind=onvif name=Vale model=IPC-2000 ipv6=1 reboot=2",
                "ip=" + Mere + "/24 kind=onvif name=Mere model=IPC-2000 ipv6=1 reboot=2",
                "ip=" + Moor + "/24 kind=onvif name=Moor model=IPC-2000 ipv6=1 reboot=2")
        {
        }

        /// <summary>
        /// First, not FirstOrDefault: a device that was never detected throws instead of giving
        /// null.
        /// </summary>
        public Device Device(string ip)
        {
            return Devices.Instance.detectedDevices.First(d => d.IpAddress == ip);
        }
    }

    [Collection("Cameras")]
    public class NetworkJobsTests : IClassFixture<NetworkJobsFixture>
    {
        readonly NetworkJobsFixture w;

        public NetworkJobsTests(NetworkJobsFixture fixture)
        {
            w = fixture;
        }

        static T Control<T>(Form form, string name)
        {
            return Ui.Field<T>(form, name);
        }

        static string Resource(string name)
        {
            return NetworkJobsFixture.Resources.GetString(name);
        }

        /// <summary>The camera's state once it answers at ip (after a reboot it moves there), else null.</summary>
        static string StateAt(string ip, string key, int seconds)
        {
            // value keeps the last successful read even if status never becomes "up"; it stays
            // null only when every read threw.
            string value = null;
            Ui.Until(() =>
            {
                try
                {
                    // The key is read before the status, so a camera that answers but is not yet
                    // up still leaves a value.
                    value = Cameras.State(ip, key);
                    return "up" == Cameras.State(ip, "status");
                }
                catch (WebException)
                {
                    // Nothing answering at ip yet, as while a camera reboots onto a new address,
                    // counts as not ready instead of failing the test.
                    return false;
                }
            }, seconds);
            return value;
        }

        // Job 5
        [Fact]
        public void Properties_ShowsInformationSetsFriendlyNameRefreshesSnapshotAndSendsSyslog()
        {
            string[] lines = null;
            bool snapshot = false;
            // Loopback port 514 is bound before the click, so the report sent during the dialog is
            // not missed; the port must be free.
            using (var syslog = new UdpClient(new IPEndPoint(IPAddress.Loopback, 514)))
            {
                w.Select(NetworkJobsFixture.Hall);
                w.Click("propertiesToolStripButton", form =>
                {
                    if (!(form is PropertiesForm)) return false;
                    // Each info row is flattened to its sub-item texts joined by "|", so a later
                    // Contains finds a value in any column.
                    lines = Control<ListView>(form, "deviceInfoListView").Items.Cast<ListViewItem>()
                        .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
                    // The order is snapshot refresh, then the properties refresh whose report is
                    // awaited below, then the new name, then OK.
                    Control<Button>(form, "refreshSnapshotButton").PerformClick();
                    snapshot = null != Control<PictureBox>(form, "pictureBox1").Image;
                    Control<Button>(form, "refreshButton").PerformClick();
                    Control<TextBox>(form, "deviceNameBox").Text = "Hall East";
                    Control<Button>(form, "okButton").PerformClick();
                    return true;
                });
                // Refresh properties reports its time to the local syslog.
                syslog.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Datagrams without the marker are skipped. With ReceiveTimeout set, Receive
                // throws after 5 seconds of silence, so the test fails instead of hanging.
                while (!Encoding.UTF8.GetString(syslog.Receive(ref from)).Contains("UpdateDevice: ")) { }
            }
            // No message may have appeared during the whole properties dialog.
            Assert.Empty(Ui.Messages);
            foreach (string key in new[] { "System.ModelName", "System.Version.Firmware", "System.SerialNumber" })
            {
                // Model, firmware and serial number, as the camera reports them, must each appear
                // in some info row.
                Assert.Contains(lines, l => l.Contains(Cameras.State(NetworkJobsFixture.Hall, key)));
            }
            Assert.True(snapshot, "the refreshed snapshot is shown");
            // OK has written the new name to the camera itself.
            Assert.Equal("Hall East", Cameras.State(NetworkJobsFixture.Hall, "System.FriendlyName"));
        }

        // Job 6, one device
        [Fact]
        public void ConfigureIp_OneDevice_StaticAddressGatewayAndDnsReachTheCamera()
        {
            w.Select(NetworkJobsFixture.Gate);
            w.Click("configureIPToolStripButton", form =>
            {
                if (!(form is IPAddressForm)) return false;
                // Manual mode with address, mask, gateway and primary DNS; the new address makes
                // the camera reboot.
                Control<RadioButton>(form, "manualIPRadio").Checked = true;
                Control<IPAddressControlLib.IPAddressControl>(form, "deviceIPAddressControl").Text = "10.77.0.120";
                Control<IPAddressControlLib.IPAddressControl>(form, "subnetMaskControl").Text = "255.255.255.0";
                Control<IPAddressControlLib.IPAddressControl>(form, "gatewayAddressControl").Text = "10.77.0.2";
                Control<IPAddressControlLib.IPAddressControl>(form, "primaryDNSAddress").Text = "10.77.0.3";
                Control<Button>(form, "okButton").PerformClick();
                return true;
            });
            Assert.Equal(new[] { Resource("IP_ADDRESS_REBOOTING") }, Ui.Messages);
            // The camera is read at its new address, since the old one stops answering; a Dhcp
            // value of "0" confirms static mode.
            Assert.Equal("10.77.0.120", StateAt("10.77.0.120", "Network.IPv4.IPAddress", 30));
            Assert.Equal("10.77.0.2", Cameras.State("10.77.0.120", "Network.IPv4.Gateway"));
            Assert.Equal("0", Cameras.State("10.77.0.120", "Network.IPv4.Dhcp"));
        }

        // Job 6, one device: a new gateway and DNS server, the address kept
        [Fact]
        public void ConfigureIp_OneDevice_GatewayAndDnsAloneReachTheCamera()
        {
            w.Select(NetworkJobsFixture.Hall);
            w.Click("configureIPToolStripButton", form =>
            {
                if (!(form is IPAddressForm)) return false;
                // Manual mode is not chosen and no address is typed. Only gateway and DNS change,
                // so no reboot message is expected.
                Control<IPAddressControlLib.IPAddressControl>(form, "gatewayAddressControl").Text = "10.77.0.9";
                Control<IPAddressControlLib.IPAddressControl>(form, "primaryDNSAddress").Text = "10.77.0.8";
                Control<Button>(form, "okButton").PerformClick();
                return true;
            });
            Assert.Empty(Ui.Messages);
            // The value is awaited, because the change may reach the camera after the dialog
            // closes.
            Assert.True(Ui.Until(() => "10.77.0.9" == Cameras.State(NetworkJobsFixture.Hall, "Network.IPv4.Gateway"), 10), "the gateway reaches the camera");
            Assert.Equal("10.77.0.8", Cameras.State(NetworkJobsFixture.Hall, "Network.IPv4.DNS"));
        }

        // Job 6, several devices (ONVIF and CGI) and the results list
        [Fact]
        public void ConfigureIp_SeveralDevices_GivesEachTheNextAddressAndListsTheResults()
        {
            string[][] results = null;
            // Two rows bring up the multiple-device form instead of IPAddressForm; one camera is
            // ONVIF and one CGI.
            w.Select(NetworkJobsFixture.Dock, NetworkJobsFixture.Yard);
            w.Click("configureIPToolStripButton", form =>
            {
                if (form is MultipleNetworkSettingsForm)
                {
                    Control<RadioButton>(form, "staticRadioButton").Checked = true;
                    // Only the first address of the range is given; the devices take consecutive
                    // ones, here .121 and .122.
                    Control<IPAddressControlLib.IPAddressControl>(form, "ipAddressControlMin").Text = "10.77.0.121";
                    Control<IPAddressControlLib.IPAddressControl>(form, "subnetMaskControl").Text = "255.255.255.0";
                    Control<IPAddressControlLib.IPAddressControl>(form, "ipGatewayControl").Text = "10.77.0.2";
                    Control<IPAddressControlLib.IPAddressControl>(form, "dnsServerControl").Text = "10.77.0.4";
                    Control<Button>(form, "okButton").PerformClick();
                    return true;
                }
                if (form is MultipleNetworkSettingsResultsForm)
                {
                    // The results are read before the form is closed.
                    results = Ui.Items(Control<ListView>(form, "resultsListView"));
                    form.Close();
                    return true;
                }
                return false;
            });
            Assert.Equal(2, results.Length);
            // Sorted, because which device gets which address is not fixed.
            Assert.Equal(new[] { "10.77.0.121", "10.77.0.122" }, results.Select(r => r[2]).OrderBy(a => a));
            foreach (string[] row in results)
            {
                // Column 4 is the status text: both cameras reboot for their new address, and each
                // is then read there.
                Assert.Equal(Resource("IP_ADDRESS_REBOOTING"), row[4]);
                Assert.Equal(row[2], StateAt(row[2], "Network.IPv4.IPAddress", 30));
                Assert.Equal("10.77.0.2", Cameras.State(row[2], "Network.IPv4.Gateway"));
            }
            // The CGI camera takes the DNS server with the address (an ONVIF camera that reboots for its new address is not sent one).
            Assert.Equal("10.77.0.4", Cameras.State(results.Single(r => r[0] == "Yard")[2], "Network.IPv4.DNS"));
        }

        // A CGI camera's network through MelralinControl, then DHCP, read back from the camera
        [Fact]
        public void SetNetwork_CgiCamera_StaticThenDhcpReadBackFromTheCamera()
        {
            Device roof = w.Device(NetworkJobsFixture.Roof);
            // The concrete device type is checked by name before SetNetwork is called directly,
            // without any dialog.
            Assert.Equal("MelralinDevice", roof.GetType().Name);
            bool rebooting, failure;
            // Arguments in the order the assertions confirm: DHCP off, address .125, DNS .5,
            // gateway .2, mask. The out flags report reboot and failure.
            Assert.True(DeviceControl.Instance.SetNetwork(roof, false, "10.77.0.125", "10.77.0.5", "10.77.0.2", "255.255.255.0", out rebooting, out failure));
            Assert.True(rebooting);
            Assert.False(failure);
            Assert.Equal("10.77.0.125", StateAt("10.77.0.125", "Network.IPv4.IPAddress", 30));
            Assert.Equal("10.77.0.5", Cameras.State("10.77.0.125", "Network.IPv4.DNS"));
            Assert.Equal("10.77.0.2", Cameras.State("10.77.0.125", "Network.IPv4.Gateway"));

            // As the forms do after a change: the device is at its new address; then DHCP (the camera keeps its address).
            roof.IpAddress = "10.77.0.125";
            // With DHCP on, the address, DNS and gateway are passed empty; only the mask is given.
            Assert.True(DeviceControl.Instance.SetNetwork(roof, true, "", "", "", "255.255.255.0", out rebooting, out failure));
            Assert.True(rebooting);
            // The camera stays at .125 and must come to report Dhcp as "1" after its reboot.
            Assert.True(Ui.Until(() => "1" == StateAt("10.77.0.125", "Network.IPv4.Dhcp", 5), 30), "DHCP on");
        }

        // The error result the IP form shows for a camera whose password the tool does not know
        [Fact]
        public void ConfigureIp_WrongPassword_ShowsTheErrorAndLeavesTheCamera()
        {
            // Locked was described with password=secret, which the window is never given, so its
            // change is refused.
            w.Select(NetworkJobsFixture.Locked);
            w.Click("configureIPToolStripButton", form =>
            {
                if (!(form is IPAddressForm)) return false;
                Control<RadioButton>(form, "manualIPRadio").Checked = true;
                Control<IPAddressControlLib.IPAddressControl>(form, "deviceIPAddressControl").Text = "10.77.0.126";
                Control<Button>(form, "okButton").PerformClick();
                // The form stays open after the error: the user reads the message, then cancels.
                new System.Threading.Thread(() =>
                {
                    // The thread waits for the first recorded message and then cancels.
                    // IsBackground keeps it from holding the process open if no message ever
                    // comes.
                    Ui.Until(() => { lock (Ui.Messages) return 0 < Ui.Messages.Count; }, 60);
                    Ui.Run(() => Control<Button>(form, "cancelButton").PerformClick());
                }) { IsBackground = true }.Start();
                return true;
            });
            // Exactly one message, the configuration error, and the camera keeps its old address.
            Assert.Equal(new[] { Resource("ERROR_CONFIGURING_NETWORK") }, Ui.Messages);
            Assert.Equal(NetworkJobsFixture.Locked, Cameras.State(NetworkJobsFixture.Locked, "Network.IPv4.IPAddress"));
        }

        // Job 7: the camera found on its link-local address (IPv6 NIC group) gets a manual IPv6 address
        [Fact]
        public void ConfigureIPv6_OneDevice_ManualAddressReachesTheCamera()
        {
            // Vale is selected by its link-local row, not its IPv4 one, so that IPv6AddressForm
            // opens.
            SelectLinkLocal(NetworkJobsFixture.Vale);
            w.Click("configureIPToolStripButton", form =>
            {
                if (!(form is IPv6AddressForm)) return false;
                Control<RadioButton>(form, "manualIPRadio").Checked = true;
                Control<TextBox>(form, "deviceIPAddressControl").Text = "fd77::130";
                // ffff:ffff:ffff:ff00:: has 3×16 + 8 = 56 one-bits, the prefix length checked
                // below.
                Control<TextBox>(form, "subnetMaskControl").Text = "ffff:ffff:ffff:ff00::";
                // OK works on the UI thread: clicked from the message loop, so that its message boxes are answered;
                // a form left open by a failure is closed.
                form.BeginInvoke((Action)(() =>
                {
                    Control<Button>(form, "okButton").PerformClick();
                    if (form.Visible) form.Close();
                }));
                return true;
            });
            Assert.Equal(new[] { Resource("IP_ADDRESS_REBOOTING") }, Ui.Messages);
            Assert.Equal("fd77::130", StateAt(NetworkJobsFixture.Vale, "Network.IPv6.IPAddress", 30));
            Assert.Equal("56", Cameras.State(NetworkJobsFixture.Vale, "Network.IPv6.PrefixLength"));
        }

        /// <summary>Selects the rows of these cameras' link-local addresses, once the search lists them.</summary>
        void SelectLinkLocal(params string[] cameras)
        {
            // Each link-local address is taken from the camera's state page. The pattern is fe80::
            // followed by hex digits and colons, ending on a hex digit so a trailing colon is not
            // taken.
            string[] linkLocal = cameras.Select(ip => System.Text.RegularExpressions.Regex.Match(new WebClient().DownloadString("http://" + ip + "/_stub/state"), "fe80::[0-9a-f:]*[0-9a-f]").Value).ToArray();
            // Contains rather than equality lets the row text hold more than the bare address.
            Assert.True(Ui.Until(() => linkLocal.All(a => null != w.Rows().FirstOrDefault(r => r[3].Contains(a))), 90), "the search lists the cameras at " + string.Join(", ", linkLocal));
            // The full column-3 texts of the matching rows are passed to Select.
            w.Select(w.Rows().Where(r => linkLocal.Any(a => r[3].Contains(a))).Select(r => r[3]).ToArray());
        }

        // Job 7, several devices: each camera takes the next address of the range
        [Fact]
        public void ConfigureIPv6_SeveralDevices_GivesEachTheNextAddress()
        {
            SelectLinkLocal(NetworkJobsFixture.Mere, NetworkJobsFixture.Moor);
            string[][] results = null;
            bool closedByOk = false;
            w.Click("configureIPToolStripButton", form =>
            {
                if (form is MultipleNetworkIPv6SettingsForm)
                {
                    Control<RadioButton>(form, "staticRadioButton").Checked = true;
                    Control<TextBox>(form, "ipAddressControlMin").Text = "fd77::131";
                    Control<TextBox>(form, "subnetMaskControl").Text = "ffff:ffff:ffff:ff00::";
                    // OK is queued on the dialog's own message loop. The finally closes the form
                    // even if OK throws or leaves it open, so the modal dialog always ends.
                    form.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            Control<Button>(form, "okButton").PerformClick();
                            // Read right after the click, before the finally can close the form
                            // with a different result.
                            closedByOk = DialogResult.OK == form.DialogResult;
                        }
                        finally
                        {
                            if (form.Visible) form.Close();
                        }
                    }));
                    return true;
                }
                if (form is MultipleNetworkSettingsResultsForm)
                {
                    results = Ui.Items(Control<ListView>(form, "resultsListView"));
                    form.Close();
                    return true;
                }
                return false;
            });
            Assert.True(closedByOk, "OK closes the form");
            Assert.Equal(2, results.Length);
            // Addresses are normalised through IPAddress.Parse().ToString() and sorted, so either
            // assignment of .131 and .132 passes.
            Assert.Equal(new[] { "fd77::131", "fd77::132" }, new[] { NetworkJobsFixture.Mere, NetworkJobsFixture.Moor }
                .Select(ip => IPAddress.Parse(StateAt(ip, "Network.IPv6.IPAddress", 30)).ToString()).OrderBy(a => a));
        }

        // Job 20
        [Fact]
        public void AddDevice_ByAddress_PutsTheCameraBackInTheList()
        {
            // Shed is removed from the list first, so the add below has to bring it back.
            w.Select(NetworkJobsFixture.Shed);
            // The delete item is clicked directly on the main form; it opens no dialog.
            Ui.Run(() => Ui.Field<ToolStripItem>(w.Form, "deleteFromListToolStripMenuItem").PerformClick());
            Assert.True(Ui.Until(() => null == w.Row(NetworkJobsFixture.Shed), 10), "deleted from the list");
            string notes = null;
            w.Click("diagnosticsAddDeviceToolStripMenuItem", form =>
            {
                if (!(form is AddDeviceManuallyForm)) return false;
                Control<TextBox>(form, "ipAddressControl").Text = NetworkJobsFixture.Shed;
                // Search comes before Add: its log notes must mention the address.
                Control<Button>(form, "searchButton").PerformClick();
                notes = Control<TextBox>(form, "logNotes").Text;
                Control<Button>(form, "addButton").PerformClick();
                return true;
            });
            Assert.Empty(Ui.Messages);
            Assert.Contains(NetworkJobsFixture.Shed, notes);
            // The row comes at once; its name and model when the new device has been read.
            Assert.True(Ui.Until(() => "Shed" == (w.Row(NetworkJobsFixture.Shed) ?? new string[2])[1], 30), string.Join("|", w.Row(NetworkJobsFixture.Shed) ?? new string[0]));
            string[] row = w.Row(NetworkJobsFixture.Shed);
            Assert.Equal("IPC-2000", row[4]);
            // MACs are compared without separators and case, since the row may use colons or
            // dashes.
            Assert.Equal(Cameras.State(NetworkJobsFixture.Shed, "Network.MacAddress").Replace(":", "").ToUpperInvariant(), row[8].Replace(":", "").Replace("-", "").ToUpperInvariant());
        }
    }

    /// <summary>Job 21 closes its own main window (the clean-up at exit), so it has its window and camera to itself.</summary>
    [Collection("Cameras")]
    public class ForeignSubnetTests
    {
        /// <summary>
        /// An address outside the other fixtures' subnet, so the tool must give its NIC an address
        /// in that /24 to reach it.
        /// </summary>
        const string Camera = "192.168.77.100";

        static string Addresses()
        {
            // ip -o -4 prints each IPv4 address on one line together with its interface name, for
            // the regex below.
            var psi = new System.Diagnostics.ProcessStartInfo("ip", "-o -4 addr show") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var ip = System.Diagnostics.Process.Start(psi))
            {
                return ip.StandardOutput.ReadToEnd();
            }
        }

        [Fact]
        public void AddForeignSubnet_AliasesTheNicInTheCamerasSubnetAndTheExitRemovesIt()
        {
            // The camera exists only within this using block, and the window is created inside it.
            using (new Cameras("ip=" + Camera + "/24 kind=onvif name=Annex model=IPC-2000"))
            {
                // A plain DiscoveryToolForm rather than a shared fixture, because closing it runs
                // the exit clean-up.
                var form = Ui.Run(() => { var f = new DiscoveryToolForm(); f.Show(); return f; });
                try
                {
                    ListView list = Ui.Field<ListView>(form, "devicesListView");
                    Func<ListViewItem> row = () => Ui.Run(() => list.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[3].Text == Camera));
                    // The failure text lists the rows and the detected devices, to show how far
                    // discovery got.
                    Assert.True(Ui.Until(() => null != row(), 90), "the search lists the camera of the other subnet: "
                        + string.Join("; ", Ui.Run(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToList()))
                        + " / " + string.Join("; ", Devices.Instance.detectedDevices.Select(d => d.IpAddress + " " + d.ReadyForDisplay + " " + d.DeviceType)));
                    Ui.Run(() => { list.SelectedItems.Clear(); row().Selected = true; });
                    // Earlier messages are dropped, so only those of the add-subnet step remain.
                    lock (Ui.Messages) Ui.Messages.Clear();
                    Ui.Run(() => Ui.Field<ToolStripItem>(form, "addForeignSubnetToolStripMenuItem").PerformClick());

                    // Looks for a /24 address in the camera's subnet on an interface whose name
                    // contains "dt-veth-t".
                    System.Text.RegularExpressions.Match alias = System.Text.RegularExpressions.Regex.Match(Addresses(), @"inet (192\.168\.77\.\d+)/24 .*dt-veth-t");
                    Assert.True(alias.Success, Addresses());
                    // The new alias must not take the camera's own address.
                    Assert.NotEqual(Camera, alias.Groups[1].Value);
                    // The alias must also join the searched subnets.
                    Assert.Contains(alias.Groups[1].Value, Devices.Instance.selectedSubNets);
                }
                finally
                {
                    // Closing runs the clean-up, so it is in finally and happens even when an
                    // assertion fails.
                    Ui.Run(() => form.Close());
                }
                // After the window closes, no address in that subnet may remain on any interface.
                Assert.DoesNotContain("192.168.77.", Addresses());
            }
        }
    }
}
