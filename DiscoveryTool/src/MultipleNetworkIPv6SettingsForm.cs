/*
 * Dialog that applies one IPv6 network setup, either DHCP or a static address range, to a list of
 * devices and records each device's outcome. On load, SetupControls fills the fields with defaults
 * taken from the devices, and SetupListView adds one row per device; the radio handlers switch the
 * static fields on or off. The OK handler copies the fields into the backing fields that the
 * public properties expose. It then calls the list overload of SetNetwork, which hands out
 * consecutive addresses from the start and calls the per-device overload for each device. Results
 * are kept as NetworkConfigurationHelper objects in configResults, which the list overload
 * replaces on each run.
 */
using System;
using System.Net;
using System.Windows.Forms;
using System.Collections.Generic;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class MultipleNetworkIPv6SettingsForm : Form
    {
        /// <summary>
        /// These are filled from the controls only when OK is pressed; until then the properties
        /// return these empty defaults and UseDhcp returns true.
        /// </summary>
        string ipAddressStart = "";
        string ipAddressEnd = "";
        string subnetMask = "";
        string ipAddressGateway = "";
        string ipAddressDnsServer = "";
        bool useDHCP = true;
        /// <summary>
        /// Holds one helper per device, looked up by FindOrCreateHelper; SetupListView fills it on
        /// load, and the list overload of SetNetwork replaces it with a new list.
        /// </summary>
        List<NetworkConfigurationHelper> configResults = new List<NetworkConfigurationHelper>();
        private List<Device> pendingDevices;
        int conflictCount;

        const int WaitTimeAfterChange = 2000;

        const int MinimumRangeValue = 2;

        const int MaximumRangeValue = 253;

        /// <summary>
        /// Sub-item indexes of a list view row: SetupListView inserts sub-items at these positions,
        /// and SetListViewItemColumn accepts only indexes 0 to 3.
        /// </summary>
        const int columnName = 0;
        const int columnStatus = 1;
        const int columnMAC = 2;
        const int columnIP = 3;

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

        /// <summary>
        /// Keeps a reference to the caller's list, so the Device objects that SetNetwork later
        /// updates are the caller's own objects.
        /// </summary>
        public MultipleNetworkIPv6SettingsForm(List<Device> devices)
        {
            InitializeComponent();

            DiscoveryTool.Program.ApplyCultureInfo(this);

            pendingDevices = devices;
            conflictCount = devices.Count;
        }

        private void SetupControls()
        {
            // When this changes the checked state, dhcpRadioButton_CheckedChanged disables the
            // static fields, so the dialog opens in DHCP mode.
            dhcpRadioButton.Checked = true;

            string dnsServerAddress = String.Empty;
            string ipGatewayAddress = String.Empty;
            // This local hides the field of the same name; the field itself is set only in
            // okButton_Click.
            string ipAddressStart = String.Empty;
            string ipAddressEnd;

            // The defaults are the lowest device address, DNS server and
            // gateway found in the set.  The range ends at the last address
            // sharing the first 64 bits of the start address.
            ipAddressStart = String.Empty;
            foreach (Device device in pendingDevices)
            {
                // A positive CompareIPAddress result means the kept address sorts after the
                // device's, so the device's value replaces it and the minimum survives the loop;
                // an empty kept value is always replaced. Only the start address is converted to
                // long form.
                if (String.IsNullOrEmpty(ipAddressStart) ||
                    0 < NetUtilities.CompareIPAddress(ipAddressStart, device.IpAddress))
                {
                    ipAddressStart = NetUtilities.LongFormIPAddress(device.IpAddress);
                }
                if (String.IsNullOrEmpty(dnsServerAddress) ||
                    0 < NetUtilities.CompareIPAddress(dnsServerAddress, device.DnsIpAddress))
                {
                    dnsServerAddress = device.DnsIpAddress;
                }
                if (String.IsNullOrEmpty(ipGatewayAddress) ||
                    0 < NetUtilities.CompareIPAddress(ipGatewayAddress, device.DefaultGateway))
                {
                    ipGatewayAddress = device.DefaultGateway;
                }
            }
            // Taking 20 characters relies on the long form being a bracket followed by four-digit
            // groups: 1 + 16 digits + 3 colons covers the first four groups, and the rest is
            // filled with FFFF. For example, a start of [2001:0DB8:0000:0001:...] gives an end of
            // [2001:0DB8:0000:0001:FFFF:FFFF:FFFF:FFFF].
            ipAddressEnd = NetUtilities.LongFormIPAddress(ipAddressStart).Substring(0, 20) + ":FFFF:FFFF:FFFF:FFFF]";

            ipAddressControlMin.Text = ipAddressStart;
            ipAddressControlMax.Text = ipAddressEnd;
            // The mask is fixed at a 64-bit prefix, matching the 64 bits kept for the end of the
            // range.
            subnetMaskControl.Text = "[FFFF:FFFF:FFFF:FFFF:0000:0000:0000:0000]";
            ipGatewayControl.Text = ipGatewayAddress;
            dnsServerControl.Text = dnsServerAddress;

            label1.Text = String.Format(Properties.Resources.NETWORK_SETTINGS_QUESTION_LABEL);
        }

        private void SetupListView()
        {
            foreach (Device device in pendingDevices)
            {
                // Makes sure a helper exists for the device and records its current address as the
                // old one.
                FindOrCreateHelper(device).oldAddress = device.IpAddress;
                // When exactly one row already shows this device name, the new row is labelled
                // with the UrnUuid instead, so two devices named A give a row A and a row with the
                // second device's UUID. If two or more rows already carry the name, no single
                // match is found and the name is used again.
                var item = FindItemWithExactText(device.DeviceName);
                if (item == null)
                {
                    item = listView1.Items.Add(device.DeviceName);
                }
                else
                {
                    item = listView1.Items.Add(device.UrnUuid);
                }
                ListViewItem.ListViewSubItem subItem;
                // Sub-items are inserted at their column indexes after the row text at index 0, so
                // the inserts must run in the order columnStatus, columnMAC, columnIP.
                subItem = new ListViewItem.ListViewSubItem(item, device.CurrentStatus.ToString());
                item.SubItems.Insert(columnStatus, subItem);
                subItem = new ListViewItem.ListViewSubItem(item, device.MacAddress);
                item.SubItems.Insert(columnMAC, subItem);
                subItem = new ListViewItem.ListViewSubItem(item, NetUtilities.ShortFormIPAddress(device.IpAddress));
                item.SubItems.Insert(columnIP, subItem);
                item.ToolTipText = String.Format(Properties.Resources.NETWORK_SETTINGS_DEVICE_TOOLTIP, 
                                                 device.UrnUuid, device.DeviceName, device.Manufacturer, device.Model);
            }
        }

        private void SetListViewItemColumn(Device device, int column, string message)
        {
            // Looks up by UrnUuid first, since SetupListView labels a duplicate name with the
            // UUID, then falls back to the name; a name shared by two rows finds nothing.
            ListViewItem item = FindItemWithExactText(device.UrnUuid);
            if (item == null)
            {
                item = FindItemWithExactText(device.DeviceName);
            }
            if (item != null && 0 <= column && column <= 3)
            {
                item.SubItems[column].Text = message;
            }
            // Update repaints the list view at once, so the change shows even while the UI thread
            // stays busy.
            listView1.Update();
        }

        private void MultipleNetworkIPv6SettingsForm_Load(object sender, EventArgs e)
        {
            SetupControls();

            SetupListView();

            // To prevent the user from closing the form.
            this.ControlBox = false;
        }

        private void dhcpRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            // Acts only when this button becomes checked, because the same event also fires on
            // this button when the other one is selected.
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
            // Like the DHCP handler, this acts only on becoming checked.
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
            IPAddress first;

            // Only the start address is validated, and only in static mode; the end, mask, gateway
            // and DNS text are taken as entered.
            if (staticRadioButton.Checked && !IPAddress.TryParse(ipAddressControlMin.Text, out first))
            {
                MessageBox.Show(Properties.Resources.RESOLVE_CONFLICT_INVALID_IPV6_ENTERED, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            using (new SpinCursor())
            {
                useDHCP = dhcpRadioButton.Checked;
                // These fields must be set before SetNetwork runs, because the list overload reads
                // the ipAddressEnd field, not a parameter, for its range limit.
                ipAddressStart = ipAddressControlMin.Text;
                ipAddressEnd = ipAddressControlMax.Text;
                subnetMask = subnetMaskControl.Text;
                ipAddressGateway = ipGatewayControl.Text;
                ipAddressDnsServer = dnsServerControl.Text;

                bool rebooting = false;
                bool failure = false;
                SetNetwork(pendingDevices, useDHCP, ipAddressStart, subnetMask, ipAddressDnsServer, ipAddressGateway, out rebooting, out failure);

                // Setting DialogResult closes the modal dialog; the caller reads each device's
                // outcome from ConfigurationResults.
                DialogResult = DialogResult.OK;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Runs whenever the start text changes. A valid end is only rewritten in long form and
        /// does not move with the start; only an unparsable end is rebuilt from the first 64 bits
        /// of the start, as in SetupControls. Writing the end text does not re-enter this method,
        /// since only the start box has a TextChanged handler.
        /// </summary>
        private void UpdateMaxControl()
        {
            IPAddress first;

            // If an invalid IP is entered, ignore it
            if (!IPAddress.TryParse(ipAddressControlMin.Text, out first))
            {
                return;
            }

            IPAddress last;
            if (!IPAddress.TryParse(ipAddressControlMax.Text, out last))
            {
                last = IPAddress.Parse(NetUtilities.LongFormIPAddress(first).Substring(0, 20) + ":FFFF:FFFF:FFFF:FFFF]");
            }

            ipAddressControlMax.Text = NetUtilities.LongFormIPAddress(last);
        }

        private void ipAddressControlMin_TextChanged(object sender, EventArgs e)
        {
            UpdateMaxControl();
        }

        /// <summary>
        /// Adds one to the address as a big-endian number, working from the last byte forward and
        /// stopping once no carry remains. For example, ...:00FF becomes ...:0100: the last byte
        /// gives 0xFF + 1 = 0x100, leaving 0x00 and carrying 1 into the byte before. An address of
        /// all FF bytes wraps to all zeros, since the final carry is dropped.
        /// </summary>
        private static string NextIPAddress(string current)
        {
            byte[] valueIPv6 = IPAddress.Parse(current).GetAddressBytes();

            int carry = 1;
            int i = valueIPv6.Length;
            while (0 <= --i && 0 != carry)
            {
                int added = carry + valueIPv6[i];
                valueIPv6[i] = (byte)(added & 0xFF);
                carry = added >> 8;
            }

            return NetUtilities.LongFormIPAddress(new IPAddress(valueIPv6));
        }

        private bool SetNetwork(List<Device> devices, bool useDHCP, string ipAddressFirst, string subnetMask, string dnsAddress, string gatewayAddress, out bool rebooting, out bool failure)
        {
            // Replaces the list built in SetupListView, so the helpers below are created fresh and
            // ConfigurationResults ends with one helper per distinct device, in list order.
            configResults = new List<NetworkConfigurationHelper>();
            bool allOK = true;
            string address = ipAddressFirst;
            rebooting = false;
            failure = false;

            foreach (Device device in devices)
            {
                NetworkConfigurationHelper helper = FindOrCreateHelper(device);
                helper.oldAddress = device.IpAddress;
                // In DHCP mode the address never advances, so every helper records the start text
                // as its new address.
                helper.newAddress = address;
                helper.useDHCP = useDHCP;
                // An address past the end fails the device without calling it. The continue also
                // skips the advance below, so once the range is used up every later device fails
                // here too; for example, a start of ...:0010 and an end of ...:0011 configure two
                // devices and fail the third and any after it.
                if (!useDHCP && 0 < NetUtilities.CompareIPAddress(address, ipAddressEnd))
                {
                    allOK = false;
                    helper.success = false;
                    helper.failed = true;
                    helper.message = Properties.Resources.ERROR_CONFIGURING_NETWORK;
                    continue;
                }
                // The helper's own rebooting and failed fields receive the out values.
                helper.success = SetNetwork(device, useDHCP, address, subnetMask, dnsAddress, gatewayAddress, out helper.rebooting, out helper.failed);
                helper.message = String.Empty;

                // A success may still carry a reboot or a partial failure: rebooting alone gives
                // the rebooting message, rebooting with failure gives the fail-rebooting message,
                // and failure alone gives the partial-fail message. allOK stays true in all three
                // cases.
                if (helper.success)
                {
                    // If the device is rebooting, then the web service call to set the network parameters
                    // will indicate a fault.  If this happens, we still want to display the message to the user.
                    if (helper.rebooting)
                    {
                        rebooting = true;
                        helper.message = Properties.Resources.IP_ADDRESS_REBOOTING;

                        if (helper.failed)
                        {
                            failure = true;
                            helper.message = Properties.Resources.IP_ADDRESS_FAIL_REBOOTING;
                        }
                    }
                    else if (helper.failed)
                    {
                        failure = true;
                        helper.message = Properties.Resources.IP_ADDRESS_PARTIAL_FAIL;
                    }
                }
                else
                {
                    allOK = false;

                    // If something didn't go smoothly, tell the user about it
                    helper.message = Properties.Resources.ERROR_CONFIGURING_NETWORK;
                    // When DHCP was requested from a device that reports no DHCP support, the DHCP
                    // message replaces the generic error.
                    if (useDHCP && !helper.device.DhcpSupported)
                    {
                        helper.message = Properties.Resources.DHCP_NOT_SUPPORTED;
                    }
                }
                // In static mode the address advances even after a failed device, so each device's address
                // depends only on its position. With a start of ...:0010, the third device gets
                // ...:0012.
                if (!useDHCP)
                {
                    address = NextIPAddress(address);
                }
            }

            DiscoveryTool.DiagnosticHelper.DetailedWriteLine("{0}: debug: There are {1} devices in question", 
                                                             DiagnosticHelper.CurrentLocation, configResults.Count);
            // Logs one line per helper, in the same order as the devices.
            for (int i = 0; i < configResults.Count; ++i)
            {
                NetworkConfigurationHelper helper = configResults[i];
                DiscoveryTool.DiagnosticHelper.DetailedWriteLine("{0}: debug: [{1}] old={2} new={3} success={4} rebooting={5} failed={6}", 
                                                                 DiagnosticHelper.CurrentLocation, i, helper.oldAddress, helper.newAddress, 
                                                                 helper.success, helper.rebooting, helper.failed);
            }
            return allOK;
        }

        /// <summary>
        /// Matches with == on the device in a linear search; a new helper is appended to
        /// configResults, so later lookups for the same device return that helper.
        /// </summary>
        private NetworkConfigurationHelper FindOrCreateHelper(Device device)
        {
            foreach (var helper in configResults)
            {
                if (helper.device == device)
                {
                    return helper;
                }
            }
            var created = new NetworkConfigurationHelper(device);
            created.oldAddress = device.IpAddress;
            configResults.Add(created);
            return created;
        }

        /// <summary>
        /// Passes its arguments to DeviceControl.SetNetwork in a different order, with DNS and
        /// gateway before the subnet mask, so calls to that method must not follow this method's
        /// own parameter order.
        /// </summary>
        private bool SetNetwork(Device device, bool useDHCP, string ipAddress, string subnetMask, string dnsAddress, string gatewayAddress, out bool rebooting, out bool failure)
        {
            DeviceControl instance = DeviceControl.Instance;
            rebooting = false;
            failure = false;
            bool operationResult = instance.SetNetwork(
                device,
                useDHCP,
                ipAddress,
                dnsAddress,
                gatewayAddress,
                subnetMask,
                out rebooting,
                out failure);

            // The cached device values change only when the call succeeds. In DHCP mode the
            // address, mask, gateway and DNS keep their old values, and in both modes
            // FoundOnLatestSearch is cleared.
            if (operationResult)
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

            return operationResult;
        }

        /// <summary>
        /// Compares the first column only, ordinal and so case-sensitive; null or empty text, no
        /// match and several matches all return null.
        /// </summary>
        private ListViewItem FindItemWithExactText(string exactText)
        {
            // Return null if devices shouldn't be matched
            if (String.IsNullOrEmpty(exactText))
            {
                return null;
            }

            // Search by text
            List<ListViewItem> matches = new List<ListViewItem>();
            for (int i = 0; i < listView1.Items.Count; ++i)
            {
                if (String.Compare(exactText, listView1.Items[i].SubItems[0].Text, StringComparison.Ordinal) == 0)
                {
                    matches.Add(listView1.Items[i]);
                }
            }

            // Only a single match counts; several items with the same text give no match
            if (1 != matches.Count)
            {
                return null;
            }

            return matches[0];
        }
    }
}
