/*
 * Shows a dialog that reconfigures the network settings of several devices at once, either
 * switching them all to DHCP or giving them consecutive static addresses from a range. On load,
 * SetupControls fills the inputs with defaults derived from the lowest device address, and
 * SetupListView lists each device and creates a NetworkConfigurationHelper for it. Pressing OK
 * validates the input, copies the control values into fields exposed by read-only properties, then
 * walks the devices in list order through DeviceControl.Instance and records each outcome. Editing
 * the start address rewrites and re-limits the end address through UpdateMaxControl. After OK,
 * callers read the per-device outcomes through ConfigurationResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DiscoveryTool;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class MultipleNetworkSettingsForm : Form
    {
        /// <summary>
        /// These settings stay empty until OK is pressed; okButton_Click fills them before calling
        /// SetNetwork, which reads ipAddressEnd as the upper bound of the static range.
        /// </summary>
        private string ipAddressStart = "";
        private string ipAddressEnd = "";
        private string subnetMask = "";
        private string ipAddressGateway = "";
        private string ipAddressDnsServer = "";
        private bool useDHCP = true;

        /// <summary>
        /// This is the caller's list itself, so the Device objects that SetNetwork updates are the
        /// caller's own objects.
        /// </summary>
        List<Device> pendingDevices;
        int conflictCount = 0;

        private const int WaitTimeAfterChange = 2000;
        private const int MinimumRangeValue = 2;
        /// <summary>
        /// Besides bounding the last octet, this value is the default last octet of the end address
        /// in SetupControls and UpdateMaxControl.
        /// </summary>
        private const int MaximumRangeValue = 253;
 
        // Set column indices for convenience
        private const int columnName = 0;
        /// <summary>
        /// These indices are positions in each row's SubItems; index 0 is the item text itself, and
        /// columnIP also serves as the upper bound checked in SetListViewItemColumn.
        /// </summary>
        private const int columnStatus = 1;
        private const int columnMAC = 2;
        private const int columnIP = 3;

        /// <summary>
        /// Holds one helper per device, matched by reference in FindOrCreateHelper. SetNetwork
        /// replaces the whole list, so the helpers created during SetupListView do not survive into
        /// the results.
        /// </summary>
        private List<NetworkConfigurationHelper> configResults = new List<NetworkConfigurationHelper>();

        public MultipleNetworkSettingsForm(List<Device> devices)
        {
            InitializeComponent();

            Program.ApplyCultureInfo(this);

            // devices must not be null, because Count is read on the next line.
            pendingDevices = devices;
            conflictCount = devices.Count;
        }

        /// <summary>
        /// The properties return the values captured when OK was pressed, or empty strings and true
        /// for UseDhcp before that.
        /// </summary>
        public string IPAddressStart
        {
            get { return ipAddressStart; }
        }

        public string IPAddressEnd
        {
            get { return ipAddressEnd; }
        }

        public string SubnetMask
        {
            get { return subnetMask; }
        }

        public string IPAddressGateway
        {
            get { return ipAddressGateway; }
        }

        public string IPAddressDnsServer
        {
            get { return ipAddressDnsServer; }
        }

        public bool UseDhcp
        {
            get { return useDHCP; }
        }

        public List<NetworkConfigurationHelper> ConfigurationResults
        {
            get { return configResults; }
        }

        private void SetupControls()
        {
            // Checking DHCP raises dhcpRadioButton_CheckedChanged, so the static inputs start out
            // disabled.
            dhcpRadioButton.Checked = true;

            // Display in the minimum range the smallest IP address from the selected ones
            // Calculate first the smallest one
            string ipSmallest = string.Empty;
            foreach (Device d in pendingDevices)
            {
                // The candidate is replaced whenever CompareIPAddress returns a positive value
                // against the next device's address; the empty check lets the first device seed
                // it.
                if (string.IsNullOrEmpty(ipSmallest) ||
                    0 < NetUtilities.CompareIPAddress(ipSmallest, d.IpAddress))
                {
                    ipSmallest = d.IpAddress;
                }
            }


            ipAddressControlMin.Text = ipSmallest;
            // Display in the maximum range the last IP address
            ipAddressControlMax.Text = ipSmallest.Substring(0, ipSmallest.LastIndexOf('.')) + "." + MaximumRangeValue.ToString();
            // Display in the subnet mask the default subnet mask
            subnetMaskControl.Text = "255.255.255.0";
            // Display in the gateway address a default gateway address
            ipGatewayControl.Text = "0.0.0.0";
            // Display the DNS server
            dnsServerControl.Text = ipSmallest.Substring(0, ipSmallest.LastIndexOf('.')) + ".254";

            // Set control range from 2 to 253, we do not want to reach broadcast address, neither .1, .254 or .255
            ipAddressControlMin.SetFieldRange(3, MinimumRangeValue, MaximumRangeValue);
            // Set control range from 2 to 253
            ipAddressControlMax.SetFieldRange(3, MinimumRangeValue, MaximumRangeValue);

            // Set label text
            label1.Text = string.Format(Properties.Resources.NETWORK_SETTINGS_QUESTION_LABEL);
        }


        /// <summary>
        /// Adds one row per device. The first column shows the device name unless exactly one row
        /// already shows that name, in which case it shows the UrnUuid.
        /// </summary>
        private void SetupListView()
        {
            foreach (Device device in pendingDevices)
            {
                FindOrCreateHelper(device).oldAddress = device.IpAddress;

                ListViewItem lvItem = FindItemWithExactText(device.DeviceName);
                // FindItemWithExactText also returns null when two or more rows match, so a
                // repeated name can be used again as row text.
                if (null == lvItem)
                {
                    lvItem = listView1.Items.Add(device.DeviceName);
                }
                else
                {
                    lvItem = listView1.Items.Add(device.UrnUuid);
                }
                // Each Insert puts the sub-item at the end of the row, so the inserts must run in
                // column order: status, then MAC, then IP.
                ListViewItem.ListViewSubItem lvSubItem = new ListViewItem.ListViewSubItem(lvItem, device.CurrentStatus.ToString());
                lvItem.SubItems.Insert(columnStatus, lvSubItem);

                lvSubItem = new ListViewItem.ListViewSubItem(lvItem, device.MacAddress);
                lvItem.SubItems.Insert(columnMAC, lvSubItem);

                lvSubItem = new ListViewItem.ListViewSubItem(lvItem, device.IpAddress);
                lvItem.SubItems.Insert(columnIP, lvSubItem);

                lvItem.ToolTipText = string.Format(Properties.Resources.NETWORK_SETTINGS_DEVICE_TOOLTIP,
                    device.UrnUuid,
                    device.DeviceName,
                    device.Manufacturer,
                    device.Model);
            }
        }

        /// <summary>
        /// Rows are looked up by UrnUuid first and then by name, matching the two ways
        /// SetupListView labels rows. An unknown device or an out-of-range column changes nothing,
        /// but the list still repaints at once.
        /// </summary>
        private void SetListViewItemColumn(Device device, int column, string message)
        {
            ListViewItem lvItem = FindItemWithExactText(device.UrnUuid);
            if (null == lvItem)
            {
                lvItem = FindItemWithExactText(device.DeviceName);
            }

            if (null != lvItem && 0 <= column && column <= columnIP)
            {
                lvItem.SubItems[column].Text = message;
            }
            listView1.Update();
        }

        private void MultipleNetworkSettingsForm_Load(object sender, EventArgs e)
        {
            // SetupControls must run first, so the range limits and defaults are in place before
            // the rows are shown.
            SetupControls();
            SetupListView();

            // Disable close button
            ControlBox = false;
        }

        /// <summary>
        /// Both CheckedChanged handlers fire when the choice switches, so each one acts only when
        /// its own button becomes checked.
        /// </summary>
        private void dhcpRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (dhcpRadioButton.Checked)
            {
                ipAddressControlMin.Enabled = false;
                ipAddressControlMax.Enabled = false;
                ipGatewayControl.Enabled = false;
                subnetMaskControl.Enabled = false;
                dnsServerControl.Enabled = false;
                toLabel.Enabled = false;
            }
        }

        private void staticRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (staticRadioButton.Checked)
            {
                ipAddressControlMin.Enabled = true;
                ipAddressControlMax.Enabled = true;
                ipGatewayControl.Enabled = true;
                subnetMaskControl.Enabled = true;
                dnsServerControl.Enabled = true;
                toLabel.Enabled = true;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The subnet mask is checked in DHCP mode as well, so the default mask has to remain
            // valid there too.
            if (!DiscoveryHelper.ValidateSubnetMask(subnetMaskControl.Text))
            {
                MessageBox.Show(Properties.Resources.IP_ADDRESS_INVALID_SUBNET_MASK, Properties.Resources.ERROR_MESSAGE_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            // Only the start address is checked for blank fields; the end address is not checked
            // here.
            if (staticRadioButton.Checked && ipAddressControlMin.AnyBlank)
            {
                MessageBox.Show(Properties.Resources.RESOLVE_CONFLICT_INVALID_IP_ENTERED, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            using (new SpinCursor())
            {
                useDHCP = dhcpRadioButton.Checked;
                // These must be stored before SetNetwork runs, because that method reads
                // ipAddressEnd from the field, not from its parameters.
                ipAddressStart = ipAddressControlMin.Text;
                ipAddressEnd = ipAddressControlMax.Text;
                subnetMask = subnetMaskControl.Text;
                ipAddressGateway = ipGatewayControl.Text;
                ipAddressDnsServer = dnsServerControl.Text;

                bool rebooting = false;
                bool failure = false;

                SetNetwork(pendingDevices, useDHCP, ipAddressStart, subnetMask, ipAddressDnsServer, ipAddressGateway, out rebooting, out failure);

                // The dialog closes with OK even when some devices failed; callers learn the
                // outcome of each device from ConfigurationResults.
                DialogResult = DialogResult.OK;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void UpdateMaxControl()
        {
            byte[] ipAddressFirst = ipAddressControlMin.GetAddressBytes();
            byte ipAddressLastPreExisting = ipAddressControlMax.GetAddressBytes()[3];

            byte lastByteFirst = ipAddressFirst[3];
            byte firstPossibleEnd = (byte)(lastByteFirst + 1);

            if (lastByteFirst >= ipAddressLastPreExisting)
            {
                ipAddressLastPreExisting = MaximumRangeValue;
            }

            ipAddressFirst[3] = ipAddressLastPreExisting;

            ipAddressControlMax.SetAddressBytes(ipAddressFirst);

            ipAddressControlMax.SetFieldRange(0, ipAddressFirst[0], ipAddressFirst[0]);
            ipAddressControlMax.SetFieldRange(1, ipAddressFirst[1], ipAddressFirst[1]);
            ipAddressControlMax.SetFieldRange(2, ipAddressFirst[2], ipAddressFirst[2]);
            ipAddressControlMax.SetFieldRange(3, firstPossibleEnd, MaximumRangeValue);
        }

        private void ipAddressControlMin_TextChanged(object sender, EventArgs e)
        {
            UpdateMaxControl();
        }

        private static string NextIpAddress(string current)
        {
            byte[] addrb = System.Net.IPAddress.Parse(current).GetAddressBytes();
            addrb[3]++;
            if (addrb[3] == 0 || addrb[3] == 1 || addrb[3] == 254 || addrb[3] == 255) { addrb[3] = 2;
            addrb[2]++;
            if (addrb[2] == 0) { addrb[2] = 0;
            addrb[1]++;
            if (addrb[1] == 0) { addrb[1] = 0; addrb[0]++; }
            }}
            return new System.Net.IPAddress(addrb).ToString();
        }
 
        /// <summary>
        /// Returns false if any device fails. The rebooting and failure outputs become true if any
        /// single device reports rebooting or a partial failure.
        /// </summary>
        private bool SetNetwork(List<Device> devices, bool useDHCP, string ipAddressFirst, string subnetMask, string dnsAddress, string gatewayAddress, out bool rebooting, out bool failure)
        {
            configResults = new List<NetworkConfigurationHelper>();

            bool success = true;
            string ipAddressCurrent = ipAddressFirst;
            rebooting = false;
            failure = false;

            foreach (Device d in devices)
            {
                NetworkConfigurationHelper c = FindOrCreateHelper(d);

                c.oldAddress = d.IpAddress;
                c.newAddress = ipAddressCurrent;
                c.useDHCP = useDHCP;

                // In static mode, devices whose planned address lies past the end of the range are
                // marked failed and are never contacted. Example: with a range of .250 to .252 and
                // four devices, the fourth gets .253 and fails. The continue skips the advance,
                // but every later address would also be past the end.
                if (!useDHCP && 0 < NetUtilities.CompareIPAddress(ipAddressCurrent, ipAddressEnd))
                {
                    success = false;
                    c.success = false;
                    c.failed = true;
                    c.message = Properties.Resources.ERROR_CONFIGURING_NETWORK;
                    continue;
                }

                // The helper's rebooting and failed fields receive the out values directly.
                c.success = SetNetwork(d, useDHCP, ipAddressCurrent, subnetMask, dnsAddress, gatewayAddress, out c.rebooting, out c.failed);
                c.message = string.Empty;
                // For a device that succeeded, rebooting takes priority for the message, and
                // failed upgrades it to the failed-reboot or partial-failure text. A device that
                // did not succeed gets the generic error, or the DHCP message when it does not
                // support DHCP.
                if (c.success)
                {
                    if (c.rebooting)
                    {
                        rebooting = true;

                        c.message = Properties.Resources.IP_ADDRESS_REBOOTING;

                        if (c.failed)
                        {
                            failure = true;

                            c.message = Properties.Resources.IP_ADDRESS_FAIL_REBOOTING;
                        }
                    }
                    else
                    {
                        if (c.failed)
                        {
                            failure = true;

                            c.message = Properties.Resources.IP_ADDRESS_PARTIAL_FAIL;
                        }
                    }
                }
                else
                {
                    success = false;

                    c.message = Properties.Resources.ERROR_CONFIGURING_NETWORK;
                    if (useDHCP && !d.DhcpSupported)
                    {
                        c.message = Properties.Resources.DHCP_NOT_SUPPORTED;
                    }
                }

                // In static mode the address advances for every device, even after a failure. Each
                // device's planned address therefore depends only on its position: with a start of
                // .10, the third device gets .12.
                if (!useDHCP)
                {
                    ipAddressCurrent = NextIpAddress(ipAddressCurrent);
                }
            }

            // This dump is written after the loop, so it lists every device, including those
            // skipped as out of range.
            DiagnosticHelper.DetailedWriteLine("{0}: debug: There are {1} devices in question", DiagnosticHelper.CurrentLocation, configResults.Count);
            for (int i = 0; i < configResults.Count; i++)
            {
                NetworkConfigurationHelper nc = configResults[i];
                DiagnosticHelper.DetailedWriteLine("{0}: debug: [{1}] old={2} new={3} success={4} rebooting={5} failed={6}",
                    DiagnosticHelper.CurrentLocation, i, nc.oldAddress, nc.newAddress, nc.success, nc.rebooting, nc.failed);
            }

            return success;
        }

        /// <summary>
        /// Compares helpers to the device with ==. When none matches, it creates a helper seeded
        /// with the device's current address and appends it, so each device gets at most one helper
        /// per list.
        /// </summary>
        private NetworkConfigurationHelper FindOrCreateHelper(Device device)
        {
            foreach (NetworkConfigurationHelper h in configResults)
            {
                if (h.device == device)
                {
                    return h;
                }
            }

            NetworkConfigurationHelper helper = new NetworkConfigurationHelper(device);

            helper.oldAddress = device.IpAddress;

            configResults.Add(helper);

            return helper;
        }

        /// <summary>
        /// Note that DeviceControl.SetNetwork takes DNS, gateway and mask in a different order from
        /// this method's parameters.
        /// </summary>
        private bool SetNetwork(Device device, bool useDHCP, string ipAddress, string subnetMask, string dnsAddress, string gatewayAddress, out bool rebooting, out bool failure)
        {
            DeviceControl dcInstance = DeviceControl.Instance;

            rebooting = false;
            failure = false;

            // Needed to store the gateway address in the device
            if (!useDHCP && device.DefaultGateway != gatewayAddress)
            {
                dcInstance.SetDefaultGateway(device, gatewayAddress);
            }

            bool success = dcInstance.SetNetwork(device, useDHCP, ipAddress, dnsAddress, gatewayAddress, subnetMask, out rebooting, out failure);

            // Only a successful call updates the local Device model, and the static fields are
            // copied only in static mode. FoundOnLatestSearch is cleared, which marks the device
            // as not seen at its new settings yet.
            if (success)
            {
                device.UsesDhcp = useDHCP ? BooleanFlag.True : BooleanFlag.False;
                device.DnsUsesDhcp = useDHCP;

                if (!useDHCP)
                {
                    device.IpAddress = ipAddress;
                    device.SubnetMask = subnetMask;
                    device.DefaultGateway = gatewayAddress;
                    device.DnsIpAddress = dnsAddress;
                }

                device.FoundOnLatestSearch = false;
            }
            else
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: failed to set DHCP={1}, newIP={2} oldIP={3}", DiagnosticHelper.CurrentLocation, useDHCP, ipAddress, device.IpAddress);
            }

            return success;
        }

        /// <summary>
        /// Compares the first column ordinally and case-sensitively. Returns null for empty input,
        /// for no match and for more than one match, so only a unique match counts.
        /// </summary>
        private ListViewItem FindItemWithExactText(string exactText)
        {
            if (string.IsNullOrEmpty(exactText))
            {
                return null;
            }

            List<ListViewItem> res = new List<ListViewItem>();

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                if (0 == String.Compare(exactText, listView1.Items[i].SubItems[0].Text, StringComparison.Ordinal))
                {
                    res.Add(listView1.Items[i]);
                }
            }

            if (1 != res.Count)
            {
                return null;
            }

            // Return if one occurrence found
            return res[0];
        }
    }
}
