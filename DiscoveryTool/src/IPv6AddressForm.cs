using System;
using System.Net;
using System.Windows.Forms;

namespace DiscoveryTool
{
    public partial class IPv6AddressForm : Form
    {
        string ipAddress = "";
        string dnsIPAddress = "";
        string defaultGatewayAddress = "";
        string subnetAddress = "";

        /// <summary>
        /// resetSuccess
        /// </summary>
        /// <remarks>
        /// The FXCop fix for this message recommended we initialize this variable and reset 
        /// it each time we reenter the method which sets this flag.
        /// </remarks>
        bool resetSuccess = false;

        /// <summary>
        /// resetSuccess
        /// </summary>
        public bool ResetSuccess
        {
            get { return resetSuccess; }
        }

        /// <summary>
        /// DeviceAfter
        /// </summary>
        public Device DeviceAfter { get; private set; }

        /// <summary>
        /// DeviceRebooting
        /// </summary>
        public bool DeviceRebooting { get; private set; }



        /// <summary>
        /// UsingDhcp
        /// </summary>
        public bool UsingDhcp
        {
            get { return usingDhcp; }
        }

        /// <summary>
        /// IpAddress
        /// </summary>
        public string IpAddress
        {
            get { return ipAddress; }
        }

        /// <summary>
        /// SubnetMask
        /// </summary>
        public string SubnetMask
        {
            get { return subnetAddress; }
        }

        /// <summary>
        /// DnsIPAddress
        /// </summary>
        public string DnsIPAddress
        {
            get { return dnsIPAddress; }
        }

        /// <summary>
        /// DefaultGatewayAddress
        /// </summary>
        public string DefaultGatewayAddress
        {
            get { return defaultGatewayAddress; }
        }

        /// <summary>
        /// settingsChanged
        /// </summary>
        bool settingsChanged;

        /// <summary>
        /// subnetChanged
        /// </summary>
        bool subnetChanged;

        /// <summary>
        /// dnsSettingsChanged
        /// </summary>
        bool dnsSettingsChanged;

        /// <summary>
        /// gatewaySettingsChanged
        /// </summary>
        bool gatewaySettingsChanged;

        /// <summary>
        /// selectedDevice
        /// </summary>
        Device selectedDevice;

        /// <summary>
        /// usingDhcp
        /// </summary>
        bool usingDhcp;

        /// <summary>
        /// The pause after a network change, in milliseconds.
        /// </summary>
        const int WaitTimeAfterChange = 2000;

        /// <summary>
        /// IPv6AddressForm
        /// 
        /// </summary>
        /// <param name="device"></param>
        public IPv6AddressForm(Device device)
        {
            InitializeComponent();

            // Change to the cultural local from ResourceManager
            Program.ApplyCultureInfo(this);

            this.selectedDevice = device;
            // DeviceAfter starts as the same Device reference that was passed in, so changes made
            // to selectedDevice during Load are visible through it.
            this.DeviceAfter = selectedDevice;
        }

        /// <summary>
        /// IPv6AddressForm_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void IPv6AddressForm_Load(object sender, EventArgs e)
        {
            // if this is an offline device, then we don't have the network information
            bool haveNetworkInformation = (((false == string.IsNullOrEmpty(selectedDevice.IpAddress)) && (false == string.IsNullOrEmpty(selectedDevice.MacAddress)) && (false == string.IsNullOrEmpty(selectedDevice.SubnetIpAddress))));
            // A known DHCP state counts as enough information, even when the address, MAC or
            // subnet is empty.
            if (BooleanFlag.Unknown != selectedDevice.UsesDhcp)
            {
                haveNetworkInformation = true;
            }
            if (false == haveNetworkInformation)
            {
                // Display a message and then exit
                //
                MessageBox.Show(Properties.Resources.NO_NETWORK_INFO_MESSAGE, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                Close();
            }


            // Store the MAC address here as a control so that if the touch screen
            // keyboard is used, we don't lose capitalization
            macAddress.Text = selectedDevice.MacAddress;
            deviceName.Text = selectedDevice.Hostname;
            modelName.Text = selectedDevice.Model;

            // Determine if we're using DHCP here:
            //
            switch (selectedDevice.UsesDhcp)
            {
                case BooleanFlag.True:
                    usingDhcp = true;
                    break;
                default:
                    usingDhcp = false;
                    break;
            }

            // A device without DHCP support is forced to static addressing, even if it reports
            // that DHCP is in use.
            if (false == selectedDevice.DhcpSupported)
            {
                // also switch to static IP if we have no DHCP support
                usingDhcp = false;
                useDHCPRadio.Enabled = false;
                toolTip1.SetToolTip(this.useDHCPRadio, Properties.Resources.DHCP_NOT_SUPPORTED);
            }
            useDHCPRadio.Checked = usingDhcp;
            manualIPRadio.Checked = !usingDhcp;
            deviceipSubnetControl.Text = selectedDevice.SubnetIpAddress;
            deviceIPAddressControl.Text = selectedDevice.IpAddress;
            if (!usingDhcp)
            {
                deviceIPAddressControl.Enabled = true;
            }
            gatewayAddressControl.Text = selectedDevice.DefaultGateway;
            primaryDNSAddress.Text = selectedDevice.DnsIpAddress;

            // if the subnet is empty mask here, refill it in case we need it later
            if (string.IsNullOrEmpty(selectedDevice.SubnetMask))
            {
                // An empty mask is derived from the device address before the control is filled.
                // This writes into selectedDevice, which is the same object exposed as
                // DeviceAfter.
                selectedDevice.SubnetMask = DiscoveryHelper.GetSubnetMaskFromIPAddress(selectedDevice.IpAddress);
            }
            subnetMaskControl.Text = selectedDevice.SubnetMask;
            // The flags are cleared only after every control has been filled. Setting Text and
            // Checked above raises the TextChanged and CheckedChanged handlers, which set these
            // flags, and this reset undoes that.
            settingsChanged = false;
            subnetChanged = false;
            dnsSettingsChanged = false;
            gatewaySettingsChanged = false;

            useDHCPRadio.Enabled = selectedDevice.DhcpSupported;

            // This must run after the radios are set, because it enables the fields based on
            // manualIPRadio.Checked.
            SetupControls();
        }


        /// <summary>
        /// SetNetwork
        /// </summary>
        /// <returns>
        /// bool - true if successful, false otherwise.
        /// </returns>
        private bool SetNetwork(out bool rebooting, out bool failure)
        {

            DeviceControl deviceControl = DeviceControl.Instance;

            // Get the settings we want set
            string dnsAddress = primaryDNSAddress.Text;
            string gatewayAddress = gatewayAddressControl.Text;

            rebooting = false;
            failure = false;

            // Null or empty text is collapsed to string.Empty, so the device call never receives
            // null for DNS or gateway.
            if (string.IsNullOrEmpty(primaryDNSAddress.Text))
            {
                dnsAddress = string.Empty;
            }
            if (string.IsNullOrEmpty(gatewayAddressControl.Text))
            {
                gatewayAddress = string.Empty;
            }

            // The DHCP flag and all four fields are sent together. Under DHCP the disabled text
            // boxes still pass their current contents.
            return deviceControl.SetNetwork(
                selectedDevice,
                useDHCPRadio.Checked,
                deviceIPAddressControl.Text,
                dnsAddress,
                gatewayAddress,
                subnetMaskControl.Text,
                out rebooting,
                out failure);

        }

        /// <summary>
        /// SetNonIpSettings
        /// </summary>
        /// <remarks>
        /// SetNonIpSettings handles the settings that are not the network interface
        /// IP address itself: the DNS server, the default gateway and the subnet mask.
        /// They are only set when a static address is used.
        /// </remarks>
        /// <returns>
        /// bool - true if successful, false otherwise
        /// </returns>
        private bool SetNonIpSettings(out bool rebooting, out bool failures)
        {
            bool failure = false;
            bool success = false;

            DeviceControl deviceControl = DeviceControl.Instance;

            rebooting = false;
            failures = false;

            // now also test for static DNS server setting
            if (!useDHCPRadio.Checked)
            {
                // DNS 1
                if (dnsSettingsChanged)
                {
                    string dnsAddress = primaryDNSAddress.Text;
                    if (string.IsNullOrEmpty(primaryDNSAddress.Text))
                    {
                        dnsAddress = string.Empty;
                    }

                    success = deviceControl.SetDnsSettings(selectedDevice, dnsAddress, useDHCPRadio.Checked);
                    failure |= success;
                    failures |= (!success);
                }

                // Default gateway
                if (gatewaySettingsChanged)
                {
                    string gatewayAddress = gatewayAddressControl.Text;
                    if (string.IsNullOrEmpty(gatewayAddressControl.Text))
                    {
                        gatewayAddress = string.Empty;
                    }

                    success = deviceControl.SetDefaultGateway(selectedDevice, gatewayAddress);
                    failure |= success;
                    failures |= (!success);
                }

                // Subnet mask:
                if (subnetChanged)
                {
                    string newMask = subnetMaskControl.Text;
                    if (string.IsNullOrEmpty(subnetMaskControl.Text))
                    {
                        newMask = string.Empty;
                    }
                    // Only this call can set rebooting in this method. DNS and gateway changes
                    // leave it false.
                    success = deviceControl.SetSubnetMask(selectedDevice, newMask, out rebooting);

                    failure |= success;
                    failures |= (!success);
                }
            }

            // if none of the settings get set, change success to true
            if (!failure && !failures)
            {
                failure = true;
            }

            return failure;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Display the wait cursor here, since setting the network can take a while
            //
            using (SpinCursor wc = new SpinCursor())
            {

                if ((settingsChanged) || (dnsSettingsChanged) || (gatewaySettingsChanged) || (subnetChanged))
                {
                    if (ValidateControls() == true)
                    {

                        bool rebooting = false;
                        bool failures = false;

                        // An address or mode change sends every field through SetNetwork.
                        // Otherwise only the DNS, gateway and mask that were edited are sent, and
                        // only for static addressing.
                        if (settingsChanged)
                        {
                            resetSuccess = SetNetwork(out rebooting, out failures);
                        }
                        else
                        {
                            resetSuccess = SetNonIpSettings(out rebooting, out failures);
                        }
                        // DeviceRebooting is published whether or not the change succeeded.
                        DeviceRebooting = rebooting;

                        // despite what disaster awaits, let's sleep if the settings changed to give devices
                        // a chance to drop if they can't maintain their IP
                        // these sleeps have to be after the set and before we get the device state again
                        if (settingsChanged)
                        {
                            System.Threading.Thread.Sleep(WaitTimeAfterChange);

                            // give it some more time if are rebooting
                            if (rebooting)
                            {
                                System.Threading.Thread.Sleep(WaitTimeAfterChange);
                            }
                        }

                        // Public properties are updated only on success. On failure they keep
                        // their earlier values and the dialog stays open.
                        if (this.ResetSuccess == true) // need to use the property here instead of the raw flag because FxCop complained
                        {
                            SetPropertiesFromControls();

                            if (rebooting)
                            {
                                // if there were failures as well as rebooting
                                if (failures)
                                {
                                    MessageBox.Show(Properties.Resources.IP_ADDRESS_FAIL_REBOOTING, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                }
                                else
                                {
                                    MessageBox.Show(Properties.Resources.IP_ADDRESS_REBOOTING, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                }
                            }
                            else if (failures)
                            {
                                MessageBox.Show(Properties.Resources.IP_ADDRESS_PARTIAL_FAIL, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                            }

                            // Setting DialogResult on a modal form closes it. This is the only
                            // path that closes the dialog after an attempted change.
                            this.DialogResult = DialogResult.OK;
                        }

                        else
                        {
                            // When validation fails, no message is shown here and the dialog stays
                            // open. ValidateControls has already shown its own message, or the
                            // user declined the subnet question.
                            MessageBox.Show(Properties.Resources.ERROR_CONFIGURING_NETWORK, Properties.Resources.ERROR_MESSAGE_TITLE);
                        }
                    }
                }
                else
                {
                    // If no settings changed, we don't want to try and Set the network
                    // We just want/need the dialog to be closed out, and the OKButton_Click
                    // event handler onto do do that for us, so we'll just set the result here and
                    // it'll close
                    //
                    this.DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// SetPropertiesFromControls
        /// </summary>
        private void SetPropertiesFromControls()
        {
            if (string.IsNullOrEmpty(primaryDNSAddress.Text))
            {
                dnsIPAddress = "";
            }
            else
            {
                dnsIPAddress = primaryDNSAddress.Text;
            }

            usingDhcp = useDHCPRadio.Checked;

            if (string.IsNullOrEmpty(deviceIPAddressControl.Text))
            {
                ipAddress = "";
            }
            else
            {
                ipAddress = deviceIPAddressControl.Text;
            }

            if (string.IsNullOrEmpty(gatewayAddressControl.Text))
            {
                defaultGatewayAddress = "";
            }
            else
            {
                defaultGatewayAddress = gatewayAddressControl.Text;
            }

            if (string.IsNullOrEmpty(subnetMaskControl.Text))
            {
                subnetAddress = "";
            }
            else
            {
                subnetAddress = subnetMaskControl.Text;
            }
        }

        /// <summary>
        /// manualIPRadio_CheckedChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void manualIPRadio_CheckedChanged(object sender, EventArgs e)
        {
            settingsChanged = true;
            SetupControls();

            // These radio buttons are tied together in that
            // the same control shows/hides depending on the selection.
            // Because of that, make sure we keep them in sync so that one
            // cannot be checked if the other is not also checked
            if (manualIPRadio.Checked == true)
            {
                useDHCPRadio.Checked = false;
            }
            else
            {
                useDHCPRadio.Checked = true;
            }
        }

        /// <summary>
        /// SetupControls
        /// </summary>
        private void SetupControls()
        {
            // The labels and fields for address, gateway, mask and DNS are editable only under
            // manual addressing.
            if (manualIPRadio.Checked == true)
            {
                deviceIPAddressControl.Enabled = true;
                ipAddressLabel.Enabled = true;
                gatewayAddressControl.Enabled = true;
                gatewayLabel.Enabled = true;
                subnetLabel.Enabled = true;
                subnetMaskControl.Enabled = true;
                primaryDNSAddress.Enabled = true;
                dnsLabel.Enabled = true;
            }
            else // manual IP is not checked
            {
                deviceIPAddressControl.Enabled = false;
                ipAddressLabel.Enabled = false;
                gatewayAddressControl.Enabled = false;
                gatewayLabel.Enabled = false;
                subnetLabel.Enabled = false;
                subnetMaskControl.Enabled = false;
                primaryDNSAddress.Enabled = false;//IHIX-3805 Disabling primary DNS settings on radio selection.
                dnsLabel.Enabled = false;
            }
        }

        private void useDHCPRadio_CheckedChanged(object sender, EventArgs e)
        {
            settingsChanged = true;

            // These radio buttons are tied together in that
            // the same control shows/hides depending on the selection.
            // Because of that, make sure we keep them in sync so that one
            // cannot be checked if the other is not also checked
            if (useDHCPRadio.Checked == true)
            {
                manualIPRadio.Checked = false;
            }
            else
            {
                manualIPRadio.Checked = true;
            }
        }

        /// <summary>
        /// ipAddressBox_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void ipAddressBox_TextChanged(object sender, EventArgs e)
        {
            settingsChanged = true;
        }


        /// <summary>
        /// deviceIPAddressControl_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deviceIPAddressControl_TextChanged(object sender, EventArgs e)
        {
            settingsChanged = true;
        }

        /// <summary>
        /// staticDnsRadio_CheckedChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void staticDnsRadio_CheckedChanged(object sender, EventArgs e)
        {
            settingsChanged = true;
        }

        /// <summary>
        /// gatewayAddressControl_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void gatewayAddressControl_TextChanged(object sender, EventArgs e)
        {
            gatewaySettingsChanged = true;
        }


        /// <summary>
        /// primaryDNSAddress_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void primaryDNSAddress_TextChanged(object sender, EventArgs e)
        {
            dnsSettingsChanged = true;
        }

        /// <summary>
        /// secondaryDNSAddress_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void secondaryDNSAddress_TextChanged(object sender, EventArgs e)
        {
            dnsSettingsChanged = true;
        }

        /// <summary>
        /// subnetMaskControl_TextChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 
        private void subnetMaskControl_TextChanged(object sender, EventArgs e)
        {
            subnetChanged = true;
        }

        /// <summary>
        /// ValidateControls
        /// </summary>
        /// <returns>
        /// bool - true if valid, false otherwise
        /// </returns>
        /// 
        private bool ValidateControls()
        {
            bool fIisOK = false;
            bool fIsValid = true;
            IPAddress ipAddress;

            // settingsChanged is also set by switching between DHCP and manual. Because of that, a
            // mode switch to static forces the address to parse.
            if ((settingsChanged) && (false == useDHCPRadio.Checked))
            {
                // it's not a valid address unless it can be parsed as an IP address
                if (!IPAddress.TryParse(deviceIPAddressControl.Text, out ipAddress))
                {
                    fIsValid = false;
                }
            }


            if ((dnsSettingsChanged) && (manualIPRadio.Checked))
            {
                // An empty DNS field is accepted and is sent as an empty string. A non-empty value
                // must parse as an IP address.
                if (false == string.IsNullOrEmpty(primaryDNSAddress.Text))
                {
                    // it's not a valid address unless it can be parsed as an IP address
                    if (!IPAddress.TryParse(primaryDNSAddress.Text, out ipAddress))
                    {
                        fIsValid = false;
                    }
                }
            }


            if ((gatewaySettingsChanged) && (false == useDHCPRadio.Checked))
            {
                if (false == string.IsNullOrEmpty(gatewayAddressControl.Text))
                {
                    // it's not a valid address unless it can be parsed as an IP address
                    if (!IPAddress.TryParse(gatewayAddressControl.Text, out ipAddress))
                    {
                        fIsValid = false;
                    }
                }
            }


            if ((subnetChanged) && (false == useDHCPRadio.Checked))
            {
                // Unlike DNS and gateway, an empty mask is rejected when it was edited under
                // static addressing.
                if ((string.IsNullOrEmpty(subnetMaskControl.Text)) || (!IPAddress.TryParse(subnetMaskControl.Text, out ipAddress)))
                {
                    fIsValid = false;
                }
            }


            // The invalid-fields message takes priority. When it is shown, the mask rule and the
            // subnet question are not reached, and fIisOK stays false.
            if (fIsValid == false)
            {
                MessageBox.Show(Properties.Resources.NETWORK_SETTINGS_INVALID_FIELDS,
                Properties.Resources.ERROR_MESSAGE_TITLE,
                MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            else if ((!useDHCPRadio.Checked) && (!DiscoveryHelper.ValidateSubnetMask(subnetMaskControl.Text)))
            {
                fIsValid = false;
                MessageBox.Show(Properties.Resources.IP_ADDRESS_INVALID_SUBNET_MASK,
                    Properties.Resources.ERROR_MESSAGE_TITLE,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Hand);
            }
            else
            {
                // The subnet question is asked only when the address or the mode changed and
                // manual addressing is selected. Edits to DNS, gateway or mask alone go straight
                // to true.
                if ((settingsChanged) && (manualIPRadio.Checked == true))
                {
                    if (ValidateSubnet(deviceIPAddressControl.Text))
                    {
                        fIisOK = true;
                    }
                }
                else
                {
                    fIisOK = true;
                }
            }
            return fIisOK;
        }

        /// <summary>
        /// ValidateSubnet
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>
        /// bool
        /// </returns>
        private bool ValidateSubnet(string ipAddress)
        {
            bool okToContinue = true;

            // Any exception here is reported and swallowed. okToContinue stays true, so a failed
            // lookup never blocks the change.
            try
            {
                // Get the last DOT position in the IP, we'll just assume it's a
                // full address.
                int dotPosition = ipAddress.LastIndexOf(".");

                // if the LastIndexOf was not -1, meaning a dot was found
                if (dotPosition != -1)
                {
                    //this gets us everything before the last dot
                    string textToCheck = ipAddress.Substring(0, dotPosition);

                    // Do the string compare
                    IPAddress[] ipAddressInfo = Dns.GetHostAddresses(Dns.GetHostName());
                    bool fFound = false;
                    if (ipAddressInfo.Length > 0)
                    {
                        foreach (IPAddress ia in ipAddressInfo)
                        {
                            if (ia.ToString().StartsWith(textToCheck))
                            {
                                fFound = true;
                                break;
                            }
                        }
                    }

                    // Could not find it?
                    // Ask the user if they want to, because they can't undo it here.
                    // They would need to go back to the device list, select a new device
                    // and then rediscover with that subnet.
                    if (fFound == false)
                        if (DialogResult.No ==
                            MessageBox.Show(Properties.Resources.NETWORK_SETTINGS_SUBNET_CHANGE_QUESTION,
                            Properties.Resources.GENERIC_MESSAGE_BOX_TITLE,
                           MessageBoxButtons.YesNo,
                           MessageBoxIcon.Question))
                        {
                            // Return false so that the form does not close.
                            // If the user wants to change it, there is no "undo" button.
                            okToContinue = false;
                        }
                }
            }
            catch (Exception e)
            {
                DiagnosticHelper.ReportException(e, "while attempting to validate the subnet");
            }
            return okToContinue;
        }
    }
}
