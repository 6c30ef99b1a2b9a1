/*
 * Lets the user view and edit a discovered device's network settings (DHCP or static address,
 * subnet mask, gateway, DNS) and send the changes to the device. On load the controls are filled
 * from the Device given to the constructor, and the change flags are then cleared so that only
 * later edits by the user count. The TextChanged and CheckedChanged handlers set those flags. The
 * OK handler validates the input and picks SetNetwork, SetNonIpSettings or ConfigureNetwork from
 * the device type and the flags; each of these reports success, rebooting and partial failure.
 * After a successful apply, SetPropertiesFromControls copies the control values into fields that
 * callers read through the read-only properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class IPAddressForm : Form
    {
        #region Members

        /// <summary>
        /// Static address stored by SetPropertiesFromControls after a successful apply. It stays
        /// empty before that, and is also empty when the address control was blank.
        /// </summary>
        private string ipAddress = "";

        /// <summary>
        /// DNS address stored after a successful apply. An empty string means the DNS control was
        /// fully blank, not that it held zeros.
        /// </summary>
        private string dnsIPAddress = "";

        /// <summary>
        /// Gateway stored after a successful apply. It is empty when the gateway control was fully
        /// blank.
        /// </summary>
        private string defaultGatewayAddress = "";

        /// <summary>
        /// Subnet mask stored after a successful apply. It is exposed through SubnetMask.
        /// </summary>
        private string subnetAddress = "";

        /// <summary>
        /// Result of the last apply attempt in the OK handler. It stays false until one of the
        /// three set methods returns true.
        /// </summary>
        private bool resetSuccess;

        /// <summary>
        /// Set by both radio handlers and by the device address handler. It decides whether
        /// non-IAPI devices go through SetNetwork instead of SetNonIpSettings, and whether
        /// ValidateControls checks the address field and the local subnet.
        /// </summary>
        private bool settingsChanged;

        /// <summary>
        /// Set only by the subnet mask TextChanged handler. It controls whether the mask is sent by
        /// SetNonIpSettings or ConfigureNetwork.
        /// </summary>
        private bool subnetChanged;

        /// <summary>
        /// Set by the DNS TextChanged handler. It causes the DNS entry to be sent and enables the
        /// partial-entry check in ValidateControls.
        /// </summary>
        private bool dnsSettingsChanged;

        /// <summary>
        /// Set by the gateway TextChanged handler. On its own it sends non-IAPI devices down the
        /// SetNonIpSettings path, because it does not set settingsChanged.
        /// </summary>
        private bool gatewaySettingsChanged;

        /// <summary>
        /// Read only by ConfigureNetwork, where it decides whether a Network.IPv4.IPAddress entry
        /// is sent.
        /// </summary>
        private bool ipAddressChanged;

        /// <summary>
        /// Set when the DHCP radio changes. It is read only by ConfigureNetwork's DHCP branch.
        /// </summary>
        private bool dhcpSettingsChanged;

        /// <summary>
        /// The selected camera on which the network address change need to be done.
        /// </summary>
        private Device selectedDevice;

        /// <summary>
        /// Flag to determine whether or not device is using DHCP
        /// </summary>
        private bool usingDhcp;

        /// <summary>
        /// Wait time (in milliseconds) after changes of device or subnet.
        /// </summary>
        private const int WaitTimeAfterChange = 2000;

        #endregion Members

        #region Properties

        /// <summary>
        /// Result of the network address set operation.
        /// </summary>
        public bool ResetSuccess
        {
            get
            {
                return this.resetSuccess;
            }
        }

        /// <summary>
        /// Current state of the DHCP radio button on the dialog.
        /// </summary>
        public bool UsingDhcp
        {
            get
            {
                return this.usingDhcp;
            }
        }

        /// <summary>
        /// Static address the user applied. It is empty until OK succeeds.
        /// </summary>
        public string IpAddress
        {
            get
            {
                return this.ipAddress;
            }
        }

        /// <summary>
        /// Applied subnet mask, or empty if the mask control was blank.
        /// </summary>
        public string SubnetMask
        {
            get
            {
                return subnetAddress;
            }
        }

        /// <summary>
        /// IP address of the DNS the dialog is configured to use when closed.
        /// </summary>
        public string DnsIPAddress
        {
            get
            {
                return this.dnsIPAddress;
            }
        }

        /// <summary>
        /// Applied gateway, or empty if the gateway control was blank.
        /// </summary>
        public string DefaultGatewayAddress
        {
            get
            {
                return this.defaultGatewayAddress;
            }
        }

        /// <summary>
        /// Device as it will be after changes are complete.
        /// </summary>
        public Device DeviceAfter { get; private set; }

        /// <summary>
        /// True if camera is rebooting (after network change).
        /// </summary>
        public bool DeviceRebooting { get; private set; }

        #endregion Properties

        /// <summary>
        /// Only keeps the device here. The controls are filled in IPAddressForm_Load, not in the
        /// constructor.
        /// </summary>
        public IPAddressForm(Device device)
        {
            this.InitializeComponent();

            Program.ApplyCultureInfo(this);

            // Initialize fields
            this.selectedDevice = device;
            // Until something else assigns it, DeviceAfter is the device passed in.
            this.DeviceAfter = this.selectedDevice;
        }

        /// <summary>
        /// Fills the dialog only when the device reported an IP address, a MAC address and a subnet
        /// address. If any of these is null or empty, the user is told and the form closes without
        /// showing the edit controls.
        /// </summary>
        private void IPAddressForm_Load(Object sender, EventArgs e)
        {
            if (!(
                String.IsNullOrEmpty(this.selectedDevice.IpAddress)
                || String.IsNullOrEmpty(this.selectedDevice.MacAddress)
                || String.IsNullOrEmpty(this.selectedDevice.SubnetIpAddress)))
            {
                // Display basic info about the device we retrieved.
                this.macAddress.Text = this.selectedDevice.MacAddress;
                this.deviceName.Text = this.selectedDevice.Hostname;
                this.modelName.Text = this.selectedDevice.Model;

                // UsesDhcp is a BooleanFlag, not a bool, so any value other than BooleanFlag.True
                // counts as not using DHCP.
                if (BooleanFlag.True == this.selectedDevice.UsesDhcp)
                {
                    this.usingDhcp = true;
                }
                else
                {
                    this.usingDhcp = false;
                }

                // When DHCP is not supported, manual mode is forced even if the device reports
                // DHCP in use. The radio is disabled and its tooltip explains why.
                if (!this.selectedDevice.DhcpSupported)
                {
                    // Don't show DHCP as selected.  Just gray it out.
                    this.usingDhcp = false;
                    this.useDHCPRadio.Enabled = false;
                    this.toolTip1.SetToolTip(this.useDHCPRadio, Properties.Resources.DHCP_NOT_SUPPORTED);
                }

                // Setting Checked raises the CheckedChanged handlers, which set settingsChanged
                // and dhcpSettingsChanged. This is one reason the flags are cleared further down.
                this.useDHCPRadio.Checked = this.usingDhcp;
                this.manualIPRadio.Checked = !this.usingDhcp;

                // deviceipSubnetControl is read-only in the designer and only displays the subnet
                // address the device reported. Nothing reads it back.
                this.deviceipSubnetControl.Text = this.selectedDevice.SubnetIpAddress;
                // Assigning the address, gateway, DNS and mask text raises their TextChanged
                // handlers and sets change flags as a side effect.
                this.deviceIPAddressControl.Text = this.selectedDevice.IpAddress;
                if (!this.usingDhcp)
                {
                    this.deviceIPAddressControl.Enabled = true;
                }

                this.gatewayAddressControl.Text = this.selectedDevice.DefaultGateway;
                this.primaryDNSAddress.Text = this.selectedDevice.DnsIpAddress;

                // If the device's reported mask fails DiscoveryHelper.ValidateSubnetMask, a mask
                // derived from its IP address by GetSubnetMaskFromIPAddress is shown instead.
                this.subnetMaskControl.Text = this.selectedDevice.SubnetMask;
                if (!DiscoveryHelper.ValidateSubnetMask(this.subnetMaskControl.Text))
                {
                    this.subnetMaskControl.Text = DiscoveryHelper.GetSubnetMaskFromIPAddress(this.selectedDevice.IpAddress);
                }

                // Filling the controls above raised every change handler. Without this reset,
                // pressing OK straight away would treat the device's current settings as user
                // edits and write them back.
                this.settingsChanged = false;
                this.subnetChanged = false;
                this.dnsSettingsChanged = false;
                this.gatewaySettingsChanged = false;
                this.ipAddressChanged = false;
                this.dhcpSettingsChanged = false;

                // Re-applies the DHCP-supported state after the radios were set.
                this.useDHCPRadio.Enabled = this.selectedDevice.DhcpSupported;

                // Enables or disables the static fields to match the radio that was just selected.
                this.SetupControls();
            }
            else
            {
                // Reached when the device lacks the basic network information. The dialog closes
                // before the user can edit anything.
                MessageBox.Show(Properties.Resources.NO_NETWORK_INFO_MESSAGE, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                this.Close();
            }
        }

        /// <summary>
        /// Applies the edits and sets DialogResult to OK when the apply succeeds or nothing
        /// changed. On a validation or apply error, DialogResult is left unset.
        /// </summary>
        private void okButton_Click(Object sender, EventArgs e)
        {
            // The check, validation and device calls all run on a background thread, including the
            // ten-second wait in ConfigureNetwork. IsBackground means the thread does not keep the
            // process alive on exit. The dhcpSettingsChanged flag is not tested directly, because
            // the DHCP radio handler also sets settingsChanged.
            Thread backgroundWorker = new Thread((ThreadStart)delegate
            {
                // Check if settings have changed
                if (settingsChanged || dnsSettingsChanged || gatewaySettingsChanged || subnetChanged)
                {
                    // Validate the fields only if the user chose to use a static IP
                    if (ValidateControls())
                    {
                        // Variables to track whether camera is rebooting and whether there was a failure
                        bool rebooting = false;
                        // Both flags are overwritten through the out parameters of whichever set
                        // method runs.
                        bool failure = false;

                        // The SpinCursor is scoped to the device calls only. The message boxes
                        // below are shown after it has been disposed.
                        using (new SpinCursor())
                        {
                            // Devices of type IAPI go through ConfigureNetwork. Other devices use
                            // DeviceControl: SetNetwork when the address or DHCP choice changed,
                            // and SetNonIpSettings when only DNS, gateway or mask changed.
                            if (this.selectedDevice.DeviceType != DeviceType.IAPI)
                            {
                                if (this.settingsChanged)
                                {
                                    this.resetSuccess = this.SetNetwork(out rebooting, out failure);
                                    DiagnosticHelper.DetailedWriteLine("{0}: debug: SetNetwork(device) says: success={1} rebooting={2} failures={3}.", DiagnosticHelper.CurrentLocation, this.resetSuccess, rebooting, failure);
                                }
                                else
                                {
                                    this.resetSuccess = this.SetNonIpSettings(out rebooting, out failure);
                                    DiagnosticHelper.DetailedWriteLine("{0}: debug: SetNonIpSettings(device) says: success={1} rebooting={2} failures={3}.", DiagnosticHelper.CurrentLocation, this.resetSuccess, rebooting, failure);
                                }
                            }
                            else
                            {
                                this.resetSuccess = this.ConfigureNetwork(out rebooting, out failure);
                                DiagnosticHelper.DetailedWriteLine("{0}: debug: ConfigureNetwork(device) says: success={1} rebooting={2} failures={3}.", DiagnosticHelper.CurrentLocation, this.resetSuccess, rebooting, failure);
                            }
                        }

                        // Exposed to the caller so it can react to a device that is restarting.
                        this.DeviceRebooting = rebooting;

                        // Only logs a diagnostic line; no verification is done here.
                        if (this.settingsChanged && this.resetSuccess)
                        {
                            DiagnosticHelper.AlwaysWriteLine("{0}: debug: device changed something, verify new address?", DiagnosticHelper.CurrentLocation);
                        }

                        // The property reads the same resetSuccess field set above.
                        if (this.ResetSuccess)
                        {
                            // Update device with new settings.
                            this.SetPropertiesFromControls();

                            // A rebooting device is marked as not found on the latest search.
                            if (rebooting)
                            {
                                this.selectedDevice.FoundOnLatestSearch = false;

                                // The message depends on whether part of the configuration failed
                                // while the device is still rebooting.
                                if (failure)
                                {
                                    MessageBox.Show(Properties.Resources.IP_ADDRESS_FAIL_REBOOTING, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                }
                                else
                                {
                                    MessageBox.Show(Properties.Resources.IP_ADDRESS_REBOOTING, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                }
                            }
                            else if (failure)
                            {
                                // The apply reported success but at least one step failed, for
                                // example DNS written and gateway rejected.
                                MessageBox.Show(Properties.Resources.IP_ADDRESS_PARTIAL_FAIL, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                            }

                            // OK is set even after a partial failure, so the caller sees
                            // ResetSuccess true together with the stored values.
                            this.DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            // The apply failed outright. DialogResult is not set, so the dialog's
                            // outcome is left as it was.
                            MessageBox.Show(Properties.Resources.ERROR_CONFIGURING_NETWORK, Properties.Resources.ERROR_MESSAGE_TITLE);
                        }
                    }
                }
                else
                {
                    // Nothing was flagged as changed, so the device is not contacted at all.
                    this.DialogResult = DialogResult.OK;
                }
            })
            {
                IsBackground = true
            };
            backgroundWorker.Start();
        }

        /// <summary>
        /// The two radios sit in different containers (ipGroupBox and panel1), so Windows Forms
        /// does not group them. The handlers keep them exclusive by hand. Setting the other radio
        /// raises its handler, which sets this one to the state it already has, so the chain stops
        /// after one round.
        /// </summary>
        private void manualIPRadio_CheckedChanged(Object sender, EventArgs e)
        {
            // Any switch between modes, in either direction, counts as an address-level change.
            this.settingsChanged = true;

            // Setup the controls
            this.SetupControls();

            // This handler runs on every switch, either directly or through the DHCP handler, so
            // SetupControls above always sees the new state.
            if (this.manualIPRadio.Checked)
            {
                this.useDHCPRadio.Checked = false;
            }
            else
            {
                this.useDHCPRadio.Checked = true;
            }
        }

        /// <summary>
        /// Also records dhcpSettingsChanged, which ConfigureNetwork needs to send the DHCP entry.
        /// </summary>
        private void useDHCPRadio_CheckedChanged(Object sender, EventArgs e)
        {
            this.settingsChanged = true;
            this.dhcpSettingsChanged = true;

            if (this.useDHCPRadio.Checked)
            {
                this.manualIPRadio.Checked = false;
            }
            else
            {
                this.manualIPRadio.Checked = true;
            }
        }

        private void ipAddressBox_TextChanged(Object sender, EventArgs e)
        {
            this.settingsChanged = true;
        }

        /// <summary>
        /// Sets both flags: settingsChanged selects SetNetwork for non-IAPI devices, and
        /// ipAddressChanged adds the IPAddress entry for IAPI devices.
        /// </summary>
        private void deviceIPAddressControl_TextChanged(Object sender, EventArgs e)
        {
            settingsChanged = true;
            ipAddressChanged = true;
        }

        private void staticDnsRadio_CheckedChanged(Object sender, EventArgs e)
        {
            this.settingsChanged = true;
        }

        /// <summary>
        /// Only the gateway flag is set, so a gateway-only edit on a non-IAPI device is applied by
        /// SetNonIpSettings.
        /// </summary>
        private void gatewayAddressControl_TextChanged(Object sender, EventArgs e)
        {
            this.gatewaySettingsChanged = true;
        }

        private void primaryDNSAddress_TextChanged(Object sender, EventArgs e)
        {
            this.dnsSettingsChanged = true;
        }

        private void secondaryDNSAddress_TextChanged(Object sender, EventArgs e)
        {
            this.dnsSettingsChanged = true;
        }

        /// <summary>
        /// Only the mask flag is set, so a mask-only edit on a non-IAPI device is applied through
        /// DeviceControl.SetSubnetMask in SetNonIpSettings.
        /// </summary>
        private void subnetMaskControl_TextChanged(Object sender, EventArgs e)
        {
            this.subnetChanged = true;
        }

        /// <summary>
        /// Enables the static fields and their labels only while manual is selected. The read-only
        /// subnet display and its label are not touched.
        /// </summary>
        private void SetupControls()
        {
            if (this.manualIPRadio.Checked) // static IP is selected
            {
                this.deviceIPAddressControl.Enabled = true;
                this.ipAddressLabel.Enabled = true;
                this.gatewayAddressControl.Enabled = true;
                this.gatewayLabel.Enabled = true;
                this.subnetLabel.Enabled = true;
                this.subnetMaskControl.Enabled = true;
                this.primaryDNSAddress.Enabled = true;
                this.dnsLabel.Enabled = true;
            }
            else  // DHCP is selected
            {
                this.deviceIPAddressControl.Enabled = false;
                this.ipAddressLabel.Enabled = false;
                this.gatewayAddressControl.Enabled = false;
                this.gatewayLabel.Enabled = false;
                this.subnetLabel.Enabled = false;
                this.subnetMaskControl.Enabled = false;
                this.primaryDNSAddress.Enabled = false;
                this.dnsLabel.Enabled = false;
            }
        }

        /// <summary>
        /// A fully blank control is stored as an empty string instead of its Text, matching what
        /// the set methods sent. The values come from the controls, not from reading the device
        /// again.
        /// </summary>
        private void SetPropertiesFromControls()
        {
            // Store the new values for DNS, DHCP, IP, subnet, and gateway
            if (this.primaryDNSAddress.Blank)
            {
                this.dnsIPAddress = "";
            }
            else
            {
                this.dnsIPAddress = this.primaryDNSAddress.Text;
            }

            // usingDhcp now reflects the user's choice, not what the device reported on load.
            this.usingDhcp = this.useDHCPRadio.Checked;

            if (this.deviceIPAddressControl.Blank)
            {
                this.ipAddress = "";
            }
            else
            {
                this.ipAddress = this.deviceIPAddressControl.Text;
            }

            if (this.gatewayAddressControl.Blank)
            {
                this.defaultGatewayAddress = "";
            }
            else
            {
                this.defaultGatewayAddress = this.gatewayAddressControl.Text;
            }

            if (this.subnetMaskControl.Blank)
            {
                this.subnetAddress = "";
            }
            else
            {
                this.subnetAddress = this.subnetMaskControl.Text;
            }
        }

        /// <summary>
        /// Checks run in order: incomplete fields, then mask format, then the local-subnet
        /// question. Only the first problem found is shown, and the method returns false.
        /// </summary>
        private bool ValidateControls()
        {
            // Set when any checked address is incomplete.
            bool fieldsBlank = false;
            bool ok = false;

            // Check static pc ip address
            if (this.settingsChanged && !this.useDHCPRadio.Checked && this.deviceIPAddressControl.AnyBlank)
            {
                // The static address must have every part filled. For example, filling only the
                // first three parts is rejected.
                fieldsBlank = true;
            }

            // Check dns settings
            // Instead of checking for blank fields examine the text box,
            // which would contain a zero if the user had already supplied one value.
            if (this.dnsSettingsChanged && this.manualIPRadio.Checked && this.primaryDNSAddress.AnyBlank && !this.primaryDNSAddress.Blank)
            {
                // A DNS address that is partly filled (AnyBlank but not Blank) is rejected. A
                // fully blank one is allowed and later sent as an empty value.
                fieldsBlank = true;
            }

            // Check gateway settings
            // Instead of checking for blank fields examine the text box,
            // which would contain a zero if the user had already supplied one value.
            if (this.gatewaySettingsChanged && !this.useDHCPRadio.Checked && this.gatewayAddressControl.AnyBlank && !this.gatewayAddressControl.Blank)
            {
                // Gateway follows the same rule as DNS: fully blank is accepted, partly filled is
                // not.
                fieldsBlank = true;
            }

            // Check subnet settings
            if (this.subnetChanged && !this.useDHCPRadio.Checked && this.subnetMaskControl.AnyBlank && this.subnetMaskControl.Blank)
            {
                // The subnet condition needs both AnyBlank and Blank, so only a fully empty mask
                // control is flagged here.
                fieldsBlank = true;
            }

            // See if any invalid fields
            if (fieldsBlank)
            {
                MessageBox.Show(Properties.Resources.NETWORK_SETTINGS_INVALID_FIELDS, Properties.Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (!this.useDHCPRadio.Checked && !DiscoveryHelper.ValidateSubnetMask(this.subnetMaskControl.Text))
            {
                // The mask format is checked whenever manual is selected, even if only DNS or
                // gateway changed.
                MessageBox.Show(Properties.Resources.IP_ADDRESS_INVALID_SUBNET_MASK, Properties.Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (this.settingsChanged && this.manualIPRadio.Checked)
            {
                // Only address-level changes in manual mode reach the local-subnet check. A No
                // answer there leaves ok false.
                if (ValidateSubnet(this.deviceIPAddressControl.Text))
                {
                    ok = true;
                }
            }
            else
            {
                // DHCP is selected, or only non-address settings changed with a valid mask, so no
                // subnet question is needed.
                ok = true;
            }

            // Return if user wants to continue or not
            return ok;
        }

        /// <summary>
        /// Compares NetUtilities.SubnetFromAddress of the new address with that of each address the
        /// local host name resolves to, ignoring case. If none matches, the user is asked whether
        /// to continue, and No returns false. Any exception is reported and the method returns
        /// true.
        /// </summary>
        private bool ValidateSubnet(string ipAddress)
        {
            bool ret = true;

            try
            {
                string deviceSubnet = NetUtilities.SubnetFromAddress(ipAddress);

                // Get the local device hostname and network(s)
                string hostname = System.Net.Dns.GetHostName();
                // All resolved addresses are compared, including any IPv6 ones.
                System.Net.IPAddress[] ips = System.Net.Dns.GetHostAddresses(hostname);

                // Check subnet of device against local network subnet(s)
                bool subnetMatch = false;
                // With no local addresses, subnetMatch stays false and the user is always asked.
                if (ips.Length > 0)
                {
                    for (int i = 0; i < ips.Length; i++)
                    {
                        string ourSubnet = NetUtilities.SubnetFromAddress(ips[i].ToString());
                        if (deviceSubnet.Equals(ourSubnet, StringComparison.OrdinalIgnoreCase))
                        {
                            subnetMatch = true;
                            break;
                        }
                    }
                }

                // Alert user to subnet conflict
                if (!subnetMatch)
                {
                    // Yes keeps ret true, so the change goes ahead even though the device will be
                    // on another subnet.
                    DialogResult result = MessageBox.Show(Properties.Resources.NETWORK_SETTINGS_SUBNET_CHANGE_QUESTION, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        ret = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while attempting to validate the subnet");
            }

            return ret;
        }

        /// <summary>
        /// Attempts to configure the network of the device using the
        /// device control.
        /// </summary>
        /// <param name="rebooting">Uninitialized variable, upon successful completion it will be true if the device must reboot as the result of the configuration.</param>
        /// <param name="failure">True if part of the configuration failed.</param>
        /// <returns>True if the device control says the network configuration was successfully made.</returns>
        private bool SetNetwork(out bool rebooting, out bool failure)
        {
            // Used for the non-IAPI path when the address or DHCP choice changed.
            DeviceControl deviceControl = DeviceControl.Instance;
            string primaryDNS = this.primaryDNSAddress.Text;
            string gateway = this.gatewayAddressControl.Text;

            rebooting = false;

            // Various booleans to track what didn't change and check how everything went.
            failure = false;
            bool results1 = false;
            bool results2 = false;
            bool results = false;

            // A blank field implies blank rather than default gateway zero.
            if (primaryDNSAddress.Blank)
            {
                primaryDNS = "";
            }
            if (gatewayAddressControl.Blank)
            {
                gateway = "";
            }

            // When the gateway did not change, this step counts as a success. When it did, the
            // gateway is sent here and again in the SetNetwork call below.
            if (gatewaySettingsChanged)
            {
                results1 = deviceControl.SetDefaultGateway(selectedDevice, gateway);
            }
            else
            {
                results1 = true;
            }

            // rebooting and failure come entirely from DeviceControl.SetNetwork. The DHCP flag,
            // address and mask are passed as the controls show them.
            results2 = deviceControl.SetNetwork(this.selectedDevice, this.useDHCPRadio.Checked, this.deviceIPAddressControl.Text, primaryDNS, gateway, this.subnetMaskControl.Text, out rebooting, out failure);

            // True only if both the gateway step and the main call succeeded.
            if (!results1 || !results2)
            {
                results = false;
            }
            else
            {
                results = true;
            }

            return results;
        }

        /// <summary>
        /// If the device supports iAPI, then this is the alternative method of set network.
        /// </summary>
        /// <returns>A boolean whether or not the set operation was successful.</returns>
        private bool ConfigureNetwork(out bool rebooting, out bool failure)
        {
            // Builds entries of the form Network.IPv4.<name>=<value> for the flagged static
            // settings, or a single DHCP entry. These are sent in one update request through
            // either CustomDigestAuth or IAPIHelper.
            bool setSuccess = false;
            bool setSuccessCurrentCall = false;
            string request = string.Empty;
            string[] valueField = null;
            List<string> lstValues = new List<string>();
            // iapiManager is reused later for the version read and the reboot request.
            IAPIManager iapiManager = new IAPIManager();
            IAPIManager.IAPIHelper iapiHelper = null;
            DeviceControl deviceControl = DeviceControl.Instance;

            // Built on every call, but used only on the CustomDigestAuth path.
            IAPIManager.CustomDigestAuth customAuth = new IAPIManager.CustomDigestAuth(IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, this.selectedDevice, null);

            // Just assume http to start.
            IAPIManager.CommunicationType commType = IAPIManager.CommunicationType.Http;
            // Devices that accept only HTTPS get an HTTPS request; all others use HTTP.
            if (this.selectedDevice.IsHttpsOnly)
            {
                commType = IAPIManager.CommunicationType.Https;
            }

            rebooting = false;
            failure = false;

            // Check for static change in ip address.
            if (!useDHCPRadio.Checked)
            {
                // Check DNS
                if (dnsSettingsChanged)
                {
                    string primaryDNS = this.primaryDNSAddress.Text;

                    // Instead of checking the textbox for blank examine the
                    // PrimaryDNSAddress control's Blank field directly.  If the
                    // user supplied one zero the text box will not be blank.
                    if (primaryDNSAddress.Blank)
                    {
                        primaryDNS = "";
                    }

                    // A blank DNS control sends the entry with an empty value, not a zero address.
                    request = "Network.IPv4.DNS=" + primaryDNS;
                    lstValues.Add(request);
                }

                // Check gateway
                if (gatewaySettingsChanged)
                {
                    string gateway = this.gatewayAddressControl.Text;

                    if (gatewayAddressControl.Blank)
                    {
                        gateway = "";
                    }

                    request = "Network.IPv4.Gateway=" + gateway;
                    lstValues.Add(request);
                }

                // Check subnet mask
                if (subnetChanged)
                {
                    string subnetMask = this.subnetMaskControl.Text;

                    if (subnetMaskControl.Blank)
                    {
                        subnetMask = "";
                    }

                    request = "Network.IPv4.SubnetMask=" + subnetMask;
                    lstValues.Add(request);
                }

                // Check static IP address
                if (ipAddressChanged)
                {
                    string deviceIPAddress = this.deviceIPAddressControl.Text;

                    // The address is sent as the control shows it, with no blank substitution.
                    // ValidateControls has already rejected a partly filled address.
                    request = "Network.IPv4.IPAddress=" + deviceIPAddress;
                    lstValues.Add(request);
                }

                // Send lstValues as request if not empty
                if (lstValues.Count > 0)
                {
                    // The list is copied into a string array because both transports take the
                    // values as an array.
                    valueField = new string[lstValues.Count];

                    for (int i = 0; i < lstValues.Count; i++)
                    {
                        valueField[i] = lstValues.ElementAt(i);
                    }

                    // One transport is chosen. CustomDigestAuth counts as success when it returns
                    // a non-null request result; IAPIHelper uses the result of HTTPUpdateRequest.
                    if (selectedDevice.IsInsightCamera == true)
                    {
                        customAuth.UpdateIAPIValue(valueField);
                        if (customAuth.CreateCustomGetDigestHttpReq(selectedDevice.Username, selectedDevice.Password) != null)
                        {
                            setSuccessCurrentCall = true;
                        }
                        else
                        {
                            setSuccessCurrentCall = false;
                        }
                    }
                    else
                    {
                        iapiHelper = new IAPIManager.IAPIHelper(commType, IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, this.selectedDevice.IpAddress, valueField, true);

                        setSuccessCurrentCall = iapiManager.HTTPUpdateRequest(selectedDevice, iapiHelper.GetiAPIValue(), selectedDevice.Username, selectedDevice.Password, "UPDATE");
                    }

                    // At most one request is sent per call, so setSuccess equals its outcome and
                    // failure is its opposite.
                    setSuccess |= setSuccessCurrentCall;

                    failure |= !setSuccessCurrentCall;
                }
            }

                // Otherwise send the DHCP setting if it changed.
            else if (dhcpSettingsChanged)
            {
                // This branch is reached only when DHCP is selected, so the value sent here is
                // "1".
                string dhcp = this.useDHCPRadio.Checked ? "1" : "0";

                request = "Network.IPv4.Dhcp=" + dhcp;

                valueField = new string[1];

                valueField[0] = request;
                if (selectedDevice.IsInsightCamera == true)
                {
                    customAuth.UpdateIAPIValue(valueField);
                    if (customAuth.CreateCustomGetDigestHttpReq(selectedDevice.Username, selectedDevice.Password) != null)
                    {
                        setSuccessCurrentCall = true;
                    }
                    else
                    {
                        setSuccessCurrentCall = false;
                    }
                }
                else
                {
                    iapiHelper = new IAPIManager.IAPIHelper(commType, IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, this.selectedDevice.IpAddress, valueField, true);

                    setSuccessCurrentCall = iapiManager.HTTPUpdateRequest(selectedDevice, iapiHelper.GetiAPIValue(), selectedDevice.Username, selectedDevice.Password, "UPDATE");
                }

                setSuccess |= setSuccessCurrentCall;

                failure |= !setSuccessCurrentCall;
            }

            if (setSuccess)
            {
                // Any successful write is assumed to make the device reboot.
                rebooting = true;
            }

            // Nothing was written and nothing failed: treat as success.
            if (!setSuccess && !failure)
            {
                // This also applies when the static branch had no flagged changes.
                setSuccess = true;
            }

            // Give the device time, check that it still responds, then reboot it to apply the settings.
            if (setSuccess && !selectedDevice.IsInsightCamera)
            {
                // Applies only to the IAPIHelper path. It also runs when nothing was written,
                // because setSuccess was forced true above.
                string response = string.Empty;

                // Waits 10000 milliseconds before checking the device, per the comment above.
                System.Threading.Thread.Sleep(10000);

                // Reads System.Version.iAPI to check whether the device still responds. The
                // response text itself is not used.
                setSuccessCurrentCall = iapiManager.HTTPReadRequest(selectedDevice, "System.Version.iAPI", selectedDevice.Username, selectedDevice.Password, out response, -1);

                if (setSuccessCurrentCall)
                {
                    // The device answered, so a reboot request is sent. If that request fails,
                    // rebooting becomes false, but setSuccess is not changed.
                    setSuccessCurrentCall = iapiManager.HTTPUpdateRequest(selectedDevice, "/iAPI/reboot.cgi?", selectedDevice.Username, selectedDevice.Password, "UPDATE");

                    if (setSuccessCurrentCall)
                    {
                        rebooting = true;
                    }
                    else
                    {
                        rebooting = false;
                    }
                }
                else
                {
                    // If the device did not answer the read, it is assumed to be rebooting
                    // already.
                    rebooting = true;
                }
            }

            return setSuccess;
        }

        /// <summary>
        /// This method configures the settings other than the IP address.
        /// </summary>
        /// <returns>A boolean whether or not the set operation was successful.</returns>
        private bool SetNonIpSettings(out bool rebooting, out bool failure)
        {
            // Sends each flagged static setting through its own DeviceControl call. setSuccess is
            // true if any call succeeded and failure is true if any failed. For example, if DNS
            // succeeds and the gateway fails, both are true, and the OK handler shows the
            // partial-failure message.
            bool setSuccess = false;
            bool setSuccessCurrentCall = false;
            DeviceControl deviceControl = DeviceControl.Instance;

            rebooting = false;
            failure = false;

            // Only applies to a static configuration.
            if (!useDHCPRadio.Checked)
            {
                // Check DNS
                if (dnsSettingsChanged)
                {
                    string primaryDNS = this.primaryDNSAddress.Text;

                    // Instead of checking the textbox for blank examine the
                    // PrimaryDNSAddress control's Blank field directly.  If the
                    // user supplied one zero the text box will not be blank.
                    if (primaryDNSAddress.Blank)
                    {
                        primaryDNS = "";
                    }

                    // This branch runs only when useDHCPRadio is unchecked, so false is always
                    // passed for the DHCP argument.
                    setSuccessCurrentCall = deviceControl.SetDnsSettings(this.selectedDevice, primaryDNS, this.useDHCPRadio.Checked);

                    setSuccess |= setSuccessCurrentCall;

                    failure |= !setSuccessCurrentCall;
                }

                // Check gateway
                if (gatewaySettingsChanged)
                {
                    string gateway = this.gatewayAddressControl.Text;

                    if (gatewayAddressControl.Blank)
                    {
                        gateway = "";
                    }

                    setSuccessCurrentCall = deviceControl.SetDefaultGateway(this.selectedDevice, gateway);

                    setSuccess |= setSuccessCurrentCall;

                    failure |= !setSuccessCurrentCall;
                }

                // Check subnet mask
                if (subnetChanged)
                {
                    string subnetMask = this.subnetMaskControl.Text;

                    if (subnetMaskControl.Blank)
                    {
                        subnetMask = "";
                    }

                    // Only the subnet mask call can report a reboot; the DNS and gateway calls
                    // leave rebooting false.
                    setSuccessCurrentCall = deviceControl.SetSubnetMask(this.selectedDevice, subnetMask, out rebooting);

                    setSuccess |= setSuccessCurrentCall;

                    failure |= !setSuccessCurrentCall;
                }
            }

            // If nothing changed with the settings, finish with success.
            if (!setSuccess && !failure)
            {
                // DHCP is selected or no static setting was flagged, so nothing was sent and the
                // result is success.
                setSuccess = true;
            }

            return setSuccess;
        }
    }
}
