/*
 * Finds a network device from an IP address the user types, then offers it for adding. A search
 * gathers the device's MAC address and the local adapter address it was seen through, calls
 * DeviceControl.Instance.GetDevice, and writes the result into logNotes. The search stores the
 * device in theDevice and enables Add only when it succeeds. The caller reads theDevice after the
 * dialog closes with OK. SelectedSubnets limits which local adapters the search uses and falls
 * back to Program.SelectedSubnetList when no caller has set it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DiscoveryTool.Properties;
using TORLEVO.Enterprise;
using System.Net;
using System.Linq;

namespace DiscoveryTool
{
    public partial class AddDeviceManuallyForm : Form
    {
        /// <summary>
        /// Stays null until the SelectedSubnets setter runs; the getter uses this null to choose
        /// the program-wide list instead.
        /// </summary>
        List<string> _selectedSubNets;
        public AddDeviceManuallyForm()
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);
            // Add stays disabled until searchButton_Click finds a device, so theDevice is set
            // whenever Add can be pressed.
            addButton.Enabled = false;
        }

        void AddDeviceManuallyForm_Load(object sender, EventArgs e)
        {
            this.ipAddressControl.Focus();
        }

        public Device theDevice { get; set; }

        /// <summary>
        /// The getter copies the list into a new array on each call. The setter copies its input,
        /// so later edits to the caller's array have no effect here. Passing null makes the List
        /// constructor throw.
        /// </summary>
        public String[] SelectedSubnets
        {
            get
            {
                return ((_selectedSubNets != null) ? _selectedSubNets.ToArray() : Program.SelectedSubnetList);
            }
            set
            {
                _selectedSubNets = new List<string>(value);
            }
        }

        /// <summary>
        /// Fills in the MAC and adapter address in stages, each running only when an earlier stage
        /// left a value empty. Later stages can overwrite earlier values. It then asks for the
        /// device, first with the chosen adapter and then with each selected adapter in turn.
        /// </summary>
        void searchButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(ipAddressControl.Text))
            {
                MessageBox.Show(
                    string.Format(Resources.ERROR_INVALID_IP_ADDRESS, ipAddressControl.Text),
                    Resources.ERROR_MESSAGE_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                ipAddressControl.Focus();
                return;
            }

            IPAddress findIP;
            // The parsed findIP is used for the address-family check, the neighbor lookups and the
            // final address comparisons.
            if(!IPAddress.TryParse(ipAddressControl.Text.Trim(), out findIP))
            {
                MessageBox.Show(
                    string.Format(Resources.ERROR_INVALID_IP_ADDRESS, ipAddressControl.Text),
                    Resources.ERROR_MESSAGE_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                ipAddressControl.Focus();
                return;
            }

            // Clears the previous result and disables Add before searching, so a device from an
            // earlier search is not offered while this one runs.
            logNotes.Text = string.Empty;
            addButton.Enabled = false;

            // The using block covers the whole search, including the early return when no device
            // is found.
            using (new SpinCursor())
            {
                string subnetIPAddress = string.Empty;
                string macAddress;

                // The return value is ignored; the code checks only whether macAddress came back
                // empty.
                NetUtilities.TryGetMacForIpAddress(ipAddressControl.Text, out macAddress);

                if( string.IsNullOrEmpty(macAddress) )
                {
                    // Sends an ARP request from each selected adapter in order. The first adapter
                    // that gets an answer is kept as the adapter address.
                    foreach (string subNet in SelectedSubnets)
                    {
                        if (NetUtilities.TrySendARP(NetUtilities.ParseIPAddress(subNet), NetUtilities.ParseIPAddress(ipAddressControl.Text), out macAddress))
                        {
                            subnetIPAddress = subNet;
                            break;
                        }
                    }
                }

                //  Try to find the MAC address
                if (string.IsNullOrEmpty(macAddress))
                { 
                    // Runs only when both the direct lookup and every ARP attempt gave no MAC.
                    macAddress = NetUtilities.MACAddressFromIPAddress(ipAddressControl.Text, SelectedSubnets);
                }

                //  Try to find the subnet IP address
                if (string.IsNullOrEmpty(subnetIPAddress))
                {
                    // This step takes its adapter list from Devices.Instance.selectedSubNets
                    // rather than from SelectedSubnets.
                    var info = NetUtilities.GetNicInfoForNeighbor(findIP, macAddress, Devices.Instance.selectedSubNets.ToArray());
                    if (null != info)
                    {
                        subnetIPAddress = info.IpAddress.ToString();
                    }
                }

                //  Try to resolve the MAC address without using the neighbor cache
                if (string.IsNullOrEmpty(macAddress) && !string.IsNullOrEmpty(subnetIPAddress))
                { 
                    // Reached only when the adapter is known but the MAC is not, so the lookup can
                    // be aimed at that one adapter.
                    IPAddress subnetIP = NetUtilities.ParseIPAddress(subnetIPAddress);
                    NetUtilities.TryGetMacForIpAddress(findIP, subnetIP, out macAddress);
                }

                // One snapshot of the subnets, reused by the neighbor lookup and the GetDevice
                // retry loop below.
                var copySubnets = SelectedSubnets;

                //  Try a more targeted approach to subnet assignment
                if (string.IsNullOrEmpty(macAddress) || string.IsNullOrEmpty(subnetIPAddress))
                {
                    // When the neighbor table has no entries for this IP, FindRecentNeighbor is
                    // called with TimeSpan.MinValue to reload it, as the trace says.
                    var neighbors = NetUtilities.GetNetShEntries(findIP, copySubnets);
                    if( null == neighbors || 0==neighbors.Count )
                    {
                        Dbg.WarningTrace("no recent entries for IP {0}, force a reload and retry", ipAddressControl.Text);
                        neighbors = new List<NetUtilities.NetshEntry>(NetUtilities.FindRecentNeighbor(findIP, TimeSpan.MinValue, copySubnets));
                    }
                    if( 1 <= neighbors.Count )
                    {
                        Dbg.WarningTrace("Found {0} entr{1} for IP {2}", neighbors.Count, 1 == neighbors.Count ? "y" : "ies", ipAddressControl.Text);
                        for (int i = 0; i < neighbors.Count; i++)
                        {
                            Dbg.WarningTrace("[{0}] {1} via {2}", i, neighbors[i].MACAddress, neighbors[i].NIC.IpAddress);
                        }

                        bool findIPv4 = NetUtilities.IsIPv4(findIP);

                        // Takes the first entry whose adapter matches the target's address family
                        // and appears in SelectedSubnets. For example, for an IPv4 target an entry
                        // seen through an IPv6 adapter is skipped. The chosen entry replaces both
                        // the MAC and the adapter address.
                        foreach (var nsEntry in neighbors)
                        {
                            if (findIPv4 != nsEntry.NIC.IsIpv4)
                            {
                                Dbg.WarningTrace("Rejecting NIC {0} as not same family as {1}", nsEntry.NIC.IpAddress, ipAddressControl.Text);
                                continue;
                            }
                            if (null != SelectedSubnets && !SelectedSubnets.Any(X => NetUtilities.CompareIPAddress(X, nsEntry.NIC.IpAddress) == 0))
                            {
                                Dbg.WarningTrace("Rejecting NIC {0} as not in user's selected NIC list.", nsEntry.NIC.IpAddress);
                                continue;
                            }
                            macAddress = nsEntry.MACAddress;
                            subnetIPAddress = nsEntry.NIC.IpAddress.ToString();
                            Dbg.WarningTrace("Selected for IP {0} MAC {1} NIC {2}", ipAddressControl.Text, macAddress, subnetIPAddress);
                            break;
                        }
                    }
                }

                //  We didn't get a MAC, and we should have, one way or another
                if (string.IsNullOrEmpty(macAddress))
                {
                    // A missing MAC or adapter is only logged here; GetDevice is still called
                    // below with the empty value.
                    Dbg.ErrorTrace("Found no MAC for IP {0}", ipAddressControl.Text);
                    logNotes.Text += string.Format(
                        Resources.ERROR_INVALID_MAC_ADDRESS,
                        macAddress)
                        + Environment.NewLine;
                }

                //  We didn't get a subnet IP address, and we should have, one way or another
                if (string.IsNullOrEmpty(subnetIPAddress))
                {
                    Dbg.ErrorTrace("Found no NIC for IP {0}", ipAddressControl.Text);
                    logNotes.Text += string.Format(Resources.ERROR_GETTING_SUBNET, subnetIPAddress) + Environment.NewLine;
                }

                
                //  Just to try
                try
                {
                    // An exception from any GetDevice call goes to the catch below. The catch
                    // clears theDevice, so the code reports failure.
                    theDevice = DeviceControl.Instance.GetDevice(
                        ipAddressControl.Text,
                        macAddress,
                        subnetIPAddress);

                    if (null == theDevice)
                    {
                        Dbg.DebugTrace("GetDevice( {0}, {1}, {2} failed )", ipAddressControl.Text, macAddress, subnetIPAddress);
                        // Retries with each selected adapter in turn. The first one that returns a
                        // device becomes subnetIPAddress.
                        foreach (var nic in copySubnets)
                        {
                            theDevice = DeviceControl.Instance.GetDevice(
                                ipAddressControl.Text,
                                macAddress,
                                nic);
                            if (null != theDevice)
                            {
                                Dbg.DebugTrace("GetDevice( {0}, {1}, {2} worked!)", ipAddressControl.Text, macAddress, nic);
                                subnetIPAddress = nic;
                                break;
                            }
                        }
                    }

                    if( null != theDevice )
                    {
                        //  Sanity check
                        if (NetUtilities.CompareIPAddress(theDevice.IpAddress, findIP.ToString()) != 0)
                        {
                            Dbg.ErrorTrace("Searched for IP  {0} and found {1}", findIP, theDevice.IpAddress);
                        }
                        if (NetUtilities.CompareMacAddress(theDevice.MacAddress, macAddress) != 0)
                        {
                            Dbg.ErrorTrace("Searched for MAC {0} and found {1}", macAddress, theDevice.MacAddress);
                        }
                        if (NetUtilities.CompareMacAddress(theDevice.SubnetIpAddress, subnetIPAddress) != 0)
                        {
                            Dbg.ErrorTrace("Searched for NIC {0} and found {1}", subnetIPAddress, theDevice.SubnetIpAddress);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Logs the exception's type name and message in the dialog, then falls through
                    // to the "no device" message below.
                    Dbg.ReportException(exc);
                    theDevice = null;
                    logNotes.Text += string.Format("{0}: {1}{2}", exc.GetType().Name, exc.Message, Environment.NewLine);
                }

                //  Unsuccessful?
                if (theDevice == null)
                {
                    logNotes.Text += Resources.ERROR_NO_NETWORK_DEVICE + Environment.NewLine;
                    // Returns with Add still disabled and theDevice null.
                    return;
                }
                {
                    string t = theDevice.DeviceType.ToString();
                    // Melralin devices are labelled H-Series or M-Series. Any other device is cast
                    // to OnvifDevice.
                    if (theDevice is MelralinDevice)
                    {
                        t = ((theDevice as MelralinDevice).IsHSeries) ? "H-Series" : "M-Series";
                    }
                    else
                    {
                        //  We found the device, but it might have been from a different address than the one we searched for
                        var od = theDevice as OnvifDevice;
                        // When the device answered from another address but lists the searched IP
                        // among its alternates, its IpAddress is set to the searched IP. This
                        // change happens after the checks above.
                        if (NetUtilities.CompareIPAddress(od.IpAddress, findIP.ToString()) != 0 && od.AlternateIPAddresses.Contains(findIP.ToString()))
                        {
                            od.IpAddress = findIP.ToString();
                        }
                    }
                    // The UUID goes on the first line. Then each of type, IP, MAC, adapter,
                    // manufacturer, model, hardware ID and name goes on its own tab-indented line.
                    logNotes.Text += string.Format(
                    "{1}{0}\t{2}{0}\tIP\t: {3}{0}\tMAC\t: {4}{0}\tNIC\t: {5}{0}\t{6}{0}\t{7}{0}\t{8}{0}\t{9}",
                    Environment.NewLine,
                    theDevice.UrnUuid,
                    t,
                    theDevice.IpAddress,
                    theDevice.MacAddress,
                    theDevice.SubnetIpAddress,
                    theDevice.Manufacturer,
                    theDevice.Model,
                    theDevice.HardwareID,
                    theDevice.DeviceName
                );
                    // This is the only place that enables Add, and it is reached only when
                    // theDevice is not null.
                    addButton.Enabled = true;
                }

            }
        }

        void addButton_Click(object sender, EventArgs e)
        {
            // Guards against closing with OK while no device has been found.
            if (theDevice == null)
            {
                MessageBox.Show(
                    Resources.ERROR_NO_NETWORK_DEVICE,
                    Resources.ERROR_MESSAGE_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error
                );
                return;
            }
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
