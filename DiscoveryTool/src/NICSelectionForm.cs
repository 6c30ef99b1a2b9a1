/*
 * Runs a dialog where the user picks which local network interfaces to search, the IP family
 * filter, the discovery protocol or a file of specific IPv4 addresses, the HTTP scheme and
 * optional master credentials, and exposes the choices through getters once it closes with OK. The
 * constructor seeds the fields from the caller's values, the shared DeviceControl.HttpMethod and
 * the saved SearchProtocol setting. The Load handler then picks an IP filter, and each filter
 * click rebuilds the interface list through InitializeNicDisplayList. okButton_Click reads and
 * validates any chosen address file into specificIPAddresses, copies the checked interfaces back
 * into currentSubNetAddresses and sets DialogResult only when every check passes. The HTTP radio
 * buttons write straight to DeviceControl.HttpMethod, so that choice takes effect even if the
 * dialog is cancelled.
 */
namespace DiscoveryTool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using ExcelDataReader;
    using TORLEVO.Enterprise;

    using ApplicationSettings = DiscoveryTool.Properties.Settings;

    public partial class NICSelectionForm : Form
    {
        private const string IpDisplayStringSeparator = " - ";

        /// <summary>
        /// After the constructor this holds the caller's own list object, so the Clear and Add
        /// calls in okButton_Click change the list the caller passed in. Its entries decide which
        /// interface items start checked.
        /// </summary>
        private List<string> currentSubNetAddresses = new List<string>();
        /// <summary>
        /// Mirrors securityCheckBox and gates GetUsername and GetPassword; it becomes true in Load
        /// when a master username was passed in, because checking the box there raises
        /// CheckedChanged.
        /// </summary>
        private bool securityEnabled;
        /// <summary>
        /// username and password are seeded by the constructor and then follow the text boxes
        /// through the KeyUp handlers; they are returned only while security is enabled.
        /// </summary>
        private string username = "";
        private string password = "";
        /// <summary>
        /// includeIPv4 and includeIPv6 track the current filter; both false is never kept, since
        /// Load and InitializeNicDisplayList widen it to both families.
        /// </summary>
        private bool includeIPv4 = true;
        private bool includeIPv6 = true;
        /// <summary>
        /// Changes only in the constructor, in the Windows XP fallback in Load and in
        /// okButton_Click, where it is read from ipv6Preferred; ipv4ANDipv6_Click copies it back
        /// into that box.
        /// </summary>
        private bool preferIPv6 = true;
        /// <summary>
        /// searchOnvif and searchCgi both end false when the file option is chosen, which
        /// GetSearchProtocol reports as "ONVIF".
        /// </summary>
        private bool searchOnvif = true;
        private bool searchCgi = true;

        /// <summary>
        /// Starts true, but the constructor calls one of the three discover handlers in every case
        /// and each of them clears it, so it is true after construction only once
        /// specifyIPRadio_Selected has run.
        /// </summary>
        public bool useSpecificIP = true;
        /// <summary>
        /// Set from the file dialog by uploadIPList_Browse_Click; okButton_Click reads the file it
        /// names and picks the parser from its extension.
        /// </summary>
        public string ipListFilePath = "";
        /// <summary>
        /// Filled by okButton_Click from the chosen file and handed out by getSpecificIPAddresses.
        /// It is cleared only when a file check fails, so each read appends to what the list
        /// already holds.
        /// </summary>
        private List<string> specificIPAddresses = new List<string>();

        /// <summary>
        /// The parameters are copied only after InitializeComponent and setupControls; nothing is
        /// listed until the Load handler runs.
        /// </summary>
        public NICSelectionForm(List<string> currentIPAddresses, string masterUsername, string masterPassword, bool ipv4, bool ipv6, bool wantIPv6)
        {
            // Required for Windows Form Designer support
            InitializeComponent();
            DiscoveryTool.Program.ApplyCultureInfo(this);
            
            // Starts with the path text box and Browse button disabled.
            setupControls();
            // Display the specified network selection(s)
            currentSubNetAddresses   = currentIPAddresses;
            username                 = masterUsername;
            password                 = masterPassword;
            includeIPv4              = ipv4;
            includeIPv6              = ipv6;
            preferIPv6               = wantIPv6;

            //set Filter property to show txt files,excel, .xlsx files, and cvs files
            //Filter is array of ( description to  extension of file 
            browseIPFile.Filter = "Supported Files|*.txt; *.xlsx; *.xls; *.csv";
            browseIPFile.FilterIndex = 1;

            // Checks the radio button that matches the shared DeviceControl.HttpMethod; any other
            // value leaves the designer default, Http, checked.
            if(DeviceControl.HttpMethod == DeviceControl.HttpMethodType.Http)
            {
                radioBtn_Http.Checked = true;
                radioBtn_Https.Checked = false;
                radioBtn_HttpsIfPossible.Checked = false;
            }
            else if(DeviceControl.HttpMethod == DeviceControl.HttpMethodType.Https)
            {
                radioBtn_Http.Checked = false;
                radioBtn_Https.Checked = true;
                radioBtn_HttpsIfPossible.Checked = false;
            }
            else if(DeviceControl.HttpMethod == DeviceControl.HttpMethodType.HttpsIfPossible)
            {
                radioBtn_Http.Checked = false;
                radioBtn_Https.Checked = false;
                radioBtn_HttpsIfPossible.Checked = true;
            }
            //
            // Default Search Protocol.
            string protocol = DiscoveryTool.Properties.Settings.Default.SearchProtocol;
            // Case-insensitive substring tests, so a saved value of "ONVIF+CGI" sets both flags
            // and "cgi" sets only searchCgi.
            this.searchCgi = protocol.ToUpperInvariant().Contains("CGI");
            this.searchOnvif = protocol.ToUpperInvariant().Contains("ONVIF");

            // Sanity check CGI or ONVIF. Default to both.
            if (this.searchOnvif && !this.searchCgi)
            {
                // Each branch calls a discover handler directly with null arguments to set the
                // radio buttons, clear useSpecificIP and disable the file controls; a value that
                // names neither protocol falls to discoverBoth_Click.
                this.discoverOnvif_Click(null, null);
            }
            else if (!this.searchOnvif && this.searchCgi)
            {
                this.discoverCgi_Click(null, null);
            }
            else
            {
                this.discoverBoth_Click(null, null);
            }
        }

        #region GetSelectedIPSubnets
        /// <summary>
        /// Returns the same list object the caller passed in, whose contents are replaced by the
        /// checked addresses once OK succeeds.
        /// </summary>
        public List<string> GetSelectedIPSubnets()
        {
            return this.currentSubNetAddresses;
        } 
        #endregion

        #region SecurityEnabled
        public bool IsSecurityEnabled()
        {
            return this.securityEnabled;
        } 
        #endregion

        #region GetUsername
        /// <summary>
        /// Returns an empty string instead of the stored name while the security box is unchecked.
        /// </summary>
        public string GetUsername()
        {
            if (this.IsSecurityEnabled())
            {
                return this.username;
            }

            return "";
        } 
        #endregion

        #region GetPassword
        public string GetPassword()
        {
            if (this.IsSecurityEnabled())
            {
                return this.password;
            }

            return "";
        } 
        #endregion

        #region GetNicGroup
        /// <summary>
        /// Maps the filter flags to a label; both false, which Load and InitializeNicDisplayList
        /// replace anyway, also gives "IPv4+IPv6".
        /// </summary>
        public string GetNicGroup()
        {
            if (this.includeIPv4 && this.includeIPv6) return ("IPv4+IPv6");
            if (this.includeIPv4 && (this.includeIPv6 == false)) return ("IPv4");
            if ((this.includeIPv4 == false) && this.includeIPv6) return ("IPv6");
            return ("IPv4+IPv6");
        } 
        #endregion

        #region GetSearchProtocol
        /// <summary>
        /// Both flags are false when the file option is chosen, and that case gives "ONVIF".
        /// </summary>
        public string GetSearchProtocol()
        {
            if (this.searchOnvif && this.searchCgi) return ("ONVIF+CGI");
            if (this.searchOnvif && !this.searchCgi) return ("ONVIF");
            if (!this.searchOnvif && this.searchCgi) return ("CGI");
            return ("ONVIF");
        } 
        #endregion

        #region PreferIPv6
        /// <summary>
        /// Reflects ipv6Preferred only after a successful OK; before that it is the constructor
        /// value, or false after the XP fallback.
        /// </summary>
        public bool PreferIPv6
        {
            get { return this.preferIPv6; }
        } 
        #endregion

        #region NetworkSettings
        private void NICSelectionForm_Load(object sender, EventArgs e)
        {
            #region Windows XP Support
            // On Windows XP without IPv6 this offers to enable it; if enabling fails, the filter
            // is forced to IPv4 only and both IPv6 choices are disabled, so the user cannot switch
            // back to them.
            if (NetUtilities.IsWindowsXP)
            {
                Dbg.WarningTrace("().IsWindowsXP     = {0}",NetUtilities.IsWindowsXP);
                if (!NetUtilities.IsIpv6Installed)
                {
                    Dbg.WarningTrace("().IsIpv6Installed = {0}", NetUtilities.IsIpv6Installed);
                    if (DialogResult.Yes==MessageBox.Show(DiscoveryTool.Properties.Resources.SETTINGS_XP_IPV6_ENABLE_YESNO,DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                        if (!NetUtilities.EnableXpIPv6(true))
                        {
                            // IPv6 is not enabled in Windows XP
                            MessageBox.Show(DiscoveryTool.Properties.Resources.SETTINGS_XP_IPV6_ENABLE_FAILED, DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE);
                            includeIPv4 = true;
                            includeIPv6 = false;
                            this.ipv4ANDipv6.Enabled = false;
                            this.ipv6ONLY.Enabled    = false;
                            preferIPv6  = false;
                        }
                    }
                }
            }
            #endregion
            
            // Both false would list nothing, so it is widened to both families before a filter
            // handler runs.
            if ((includeIPv4 == false) && (includeIPv6 == false))
            {
                includeIPv4 = includeIPv6 = true;
            }

            // Show the interfaces that were specified for discovery
            if ((includeIPv4 == true) && (includeIPv6 == false))
            {
                // Calling the click handler both sets the radio buttons and builds the list for
                // that filter.
                ipv4ONLY_Click(sender, e);
            }
            else if ((includeIPv4 == false) && (includeIPv6 == true))
            {
                ipv6ONLY_Click(sender, e);
            }
            else if ((includeIPv4 == true) && (includeIPv6 == true))
            {
                ipv4ANDipv6_Click(sender, e);
            }
            #region show a warning if there wasn't anything that was selected
            // Counts the list right after the first build; a retry or IPv4 fallback scheduled by
            // InitializeNicDisplayList runs only after Load returns, so it is not reflected here.
            if (this.subnetListBox.Items.Count == 0)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.ERROR_NO_NETWORK_DEVICE,DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE);
            }
            #endregion

            #region populate specified username and/or password
            // Checking the box here raises securityCheckBox_CheckedChanged, which enables the
            // fields and sets securityEnabled, so a passed-in username turns security on.
            if (!String.IsNullOrEmpty(username))
            {
                usernameTextBox.Text = username;
                passwordTextBox.Text = password;
                securityCheckBox.Checked = true;
            }
            #endregion
            return;
        }
        #endregion

        #region InitializeNicDisplayList
        /// <summary>
        /// The parameters hide the fields of the same name, so the widening to both families below
        /// applies only to this call.
        /// </summary>
        private void InitializeNicDisplayList(bool includeIPv4, bool includeIPv6)
        {
            if ((includeIPv4 == false) && (includeIPv6 == false))
            {
                includeIPv4 = includeIPv6 = true;
            }

            // Cleared first so that a rebuild never duplicates entries.
            this.subnetListBox.Items.Clear();
            // Both cached lists are cleared so NicInfoList is read fresh below. If it is still
            // null or empty, reload is set and the whole method is posted back to the UI thread
            // once a second until the list has entries or the dialog is closed.
            NetUtilities.AllNicInfo = null;
            NetUtilities.NicInfoList = null;

            Boolean reload      = false;
            Boolean nicInfoIpv6 = false;

            if ((NetUtilities.NicInfoList != null) && (NetUtilities.NicInfoList.Count > 0))
            {
                foreach (NetUtilities.NicInfoSummary nicInfo in NetUtilities.NicInfoList)
                {
                    Dbg.DebugTrace("NIC: {0}", nicInfo.IpAddress);
                    // nicInfoIpv6 records whether any IPv6 interface exists at all, even one the
                    // filter below leaves out.
                    if (nicInfo.IsIpv6)
                    {
                        nicInfoIpv6 = true;
                    }
                    // Every IPv4 entry is listed, but an IPv6 entry only when its address is
                    // link-local; with both families on, an entry with a global IPv6 address is
                    // left out.
                    if ((((includeIPv4 == true) && (nicInfo.IsIpv4)) || 
                        ((includeIPv6 == true) && (nicInfo.IsIpv6) && nicInfo.IpAddress.IsIPv6LinkLocal)))
                    {
                        int nicIndex = this.subnetListBox.Items.Add(nicInfo.IpAddress.ToString() + IpDisplayStringSeparator + nicInfo.Name);
                        
                        // An entry starts checked when any saved address compares equal to it
                        // through NetUtilities.CompareIPAddress; the saved list is rewritten only
                        // by okButton_Click, so check marks made before a filter change are not
                        // kept.
                        bool isIncludedInCurrentSearch = this.currentSubNetAddresses.Any(X => NetUtilities.CompareIPAddress(X, nicInfo.IpAddress) == 0);
                        this.subnetListBox.SetItemChecked(nicIndex, isIncludedInCurrentSearch);
                    }
                }
            }
            else
            {
                Dbg.ErrorTrace("NicInfoList still null/empty after reload!");
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Error, "NicInfoList still null/empty after reload!");
                reload = true;
            }
            // No IPv6 interface found: fall back to IPv4 only.
            if (includeIPv6 && !nicInfoIpv6)
            {
                // The 1 ms task only moves the call off this stack: BeginInvoke runs
                // ipv4ONLY_Click on the UI thread later, rebuilding the list as IPv4 only and
                // updating the radio buttons, and the disposal and handle checks skip it once the
                // form is gone. When NicInfoList was empty and IPv6 was requested, nicInfoIpv6 is
                // still false, so this branch runs instead of the one-second retry.
                Task.Factory.StartNew(() => 
                {
                    Thread.Sleep(1);
                    if (!this.IsDisposed && this.IsHandleCreated)
                    {
                        this.BeginInvoke((MethodInvoker)(() => ipv4ONLY_Click(null, null)));
                    }
                });
            }
            else
            {
                // Reached only when IPv6 was not requested or an IPv6 interface was found; the
                // retry passes the local flags so the same filter is rebuilt.
                if (reload)
                {
                    Task.Factory.StartNew(() => 
                    {
                        Thread.Sleep(1000);
                        if (!this.IsDisposed && this.IsHandleCreated)
                        {
                            this.BeginInvoke((MethodInvoker)(() => InitializeNicDisplayList(includeIPv4, includeIPv6)));
                        }
                    });
                }
            }
        } 
        #endregion

        #region cancelButton_Click
        /// <summary>
        /// cancelButton also carries DialogResult.Cancel from the designer, so the dialog reports
        /// Cancel; the scheme already written to DeviceControl.HttpMethod by the HTTP radio buttons
        /// is not reverted.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        } 
        #endregion
    
        #region okButton_Click
        /// <summary>
        /// Checks run in order: the optional address file, at least one checked interface, then
        /// credentials when security is on; any failure shows a message and returns with the dialog
        /// still open.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the file option reads a file; the discover options go straight to the
                // interface checks below.
                if (uploadIPList_Radio.Checked == true)
                {
                    bool isEmpty = false;
                    // isEmpty is set true when a path is present, and only then is the file read;
                    // a blank path ends at the empty-list message further down.
                    if (!String.IsNullOrWhiteSpace(this.ipListFilePath))
                    {
                        isEmpty = true;
                    }

                    if (isEmpty == true)
                    {
                        string extn = Path.GetExtension(ipListFilePath);
                        if (extn != null)
                        {
                            // Extensions are compared exactly as written, so ".XLSX" reaches the
                            // unsupported-file message.
                            if (extn.Equals(".xlsx") || extn.Equals(".xls"))
                            {
                                // true means the reader found no usable address and has shown its
                                // own message; false falls through to the same per-line validation
                                // as the other formats.
                                if (this.GetCamerasFromExcelFile(ipListFilePath) == true)
                                {
                                    return;
                                }
                            }
                            else if (extn.Equals(".csv"))
                            {
                                // A true result means the file gave no list, and the message for
                                // that is shown here rather than in the reader.
                                if (this.GetCamerasFromCSVFile(ipListFilePath) == true)
                                {
                                    MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TITLE,
                                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    return;
                                }
                            }
                            else if (extn.Equals(".txt"))
                            {
                                // An empty file is rejected; otherwise every line, blank ones
                                // included, is appended and then checked below.
                                string[] arrLine = System.IO.File.ReadAllLines(@ipListFilePath);
                                if (arrLine.Count() == 0)
                                {
                                    MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TITLE,
                                             MessageBoxButtons.OK, MessageBoxIcon.Error);

                                    return;
                                }


                                foreach (var line in arrLine)
                                {
                                    this.specificIPAddresses.Add(line);
                                }
                            }
                            else
                            {
                                MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_FILE_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_FILE_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                                this.specificIPAddresses.Clear();
                                return;
                            }

                            bool emptyLine = false;

                            foreach (var ipAddress in specificIPAddresses)
                            {
                                if (String.IsNullOrWhiteSpace(ipAddress) == false)
                                {
                                    // Only IPv4 passes this check, so a single IPv6 address in the
                                    // file rejects the whole list.
                                    if (!validateIPv4Address(ipAddress))
                                    {
                                        MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TITLE,
                                             MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        this.specificIPAddresses.Clear();
                                        return;
                                    }
                                    else
                                    {
                                        emptyLine = true;
                                    }

                                }
                                else
                                {
                                    if (emptyLine == false)
                                    {
                                        MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TITLE,
                                                                     MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        this.specificIPAddresses.Clear();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_EMPTY_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_EMPTY_TITLE,
                                         MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.specificIPAddresses.Clear();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while reading or checking the file is only traced; the method then
                // goes on to the interface and credential checks below.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }


            #region Check if no Network support any Device on network Interface Card
            // This check applies in the file mode as well.
            if (this.subnetListBox.CheckedItems.Count == 0)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.ERROR_NO_NETWORK_SELECTED,DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE);
                return;
            } 
            #endregion

            if (0 < this.subnetListBox.CheckedItems.Count)
            {
                // Replaces the saved list with the checked entries in display order, with the
                // interface name stripped from each.
                this.currentSubNetAddresses.Clear();
                for (int index = 0; index < this.subnetListBox.CheckedItems.Count; ++index)
                {
                    string ipAddress = (string)this.subnetListBox.CheckedItems[index];
                    int separatorIdx = ipAddress.IndexOf(IpDisplayStringSeparator);
                    if (-1 != separatorIdx)
                    {
                        // remove the name and just keep the IP when saving the setting
                        ipAddress = ipAddress.Substring(0, separatorIdx);
                    }
                    this.currentSubNetAddresses.Add(ipAddress);
                }
            }
            if (this.securityCheckBox.Checked == true)
            {
                // Both boxes must be non-empty; GetUsername and GetPassword return the fields kept
                // by the KeyUp handlers, not this read of the text.
                if ((string.IsNullOrEmpty(this.usernameTextBox.Text) == false) && (string.IsNullOrEmpty(this.passwordTextBox.Text) == false))
                {
                    this.DialogResult = DialogResult.OK;
                }
                else
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.ERROR_NO_USERNAME_PASSWORD_SPECIFIED,DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                    return;
                }
            }
            // Setting DialogResult on a form shown with ShowDialog closes it once the handler
            // returns, so preferIPv6 is captured here first.
            this.preferIPv6  = this.ipv6Preferred.Checked;
            DialogResult     = DialogResult.OK;
            return;
        } 
        #endregion
    
        #region subnetListBox_SelectedIndexChanged
        /// <summary>
        /// Enables OK only while at least one item is checked.
        /// </summary>
        private void subnetListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (0 < this.subnetListBox.CheckedItems.Count)
            {
                this.OKButton.Enabled = true;
            }
            else
            {
                this.OKButton.Enabled = false;
            }
        } 
        #endregion

        #region securityCheckBox_CheckedChanged
        /// <summary>
        /// Switches the credential fields together with securityEnabled, which decides whether
        /// GetUsername and GetPassword return the stored values.
        /// </summary>
        private void securityCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            this.usernameLabel.Enabled = securityCheckBox.Checked;
            this.usernameTextBox.Enabled = securityCheckBox.Checked;
            this.passwordLabel.Enabled = securityCheckBox.Checked;
            this.passwordTextBox.Enabled = securityCheckBox.Checked;
            this.securityEnabled = securityCheckBox.Checked;
            return;
        } 
        #endregion

        #region usernameTextBox_KeyUp
        /// <summary>
        /// Copies the text on each key release, so the field follows what is typed in the box.
        /// </summary>
        private void usernameTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.username = this.usernameTextBox.Text;
            return;
        } 
        #endregion

        #region passwordTextBox_KeyUp
        private void passwordTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            this.password = this.passwordTextBox.Text;
            return;
        } 
        #endregion

        #region Network Filters
        /// <summary>
        /// Each filter handler sets the flags, syncs the three radio buttons and rebuilds the list;
        /// with both families the prefer box is restored from preferIPv6 and left editable.
        /// </summary>
        private void ipv4ANDipv6_Click(object sender, EventArgs e)
        {
            includeIPv4 = true;
            includeIPv6 = true;
            this.ipv4ANDipv6.Checked = true;
            this.ipv4ONLY.Checked    = false;
            this.ipv6ONLY.Checked    = false;
            InitializeNicDisplayList(true, true);
            this.ipv6Preferred.Checked = preferIPv6;
            this.ipv6Preferred.Enabled = true;
        }

        /// <summary>
        /// IPv4 only clears and locks the prefer box, so a successful OK reports PreferIPv6 as
        /// false.
        /// </summary>
        private void ipv4ONLY_Click(object sender, EventArgs e)
        {
            includeIPv4 = true;
            includeIPv6 = false;
            this.ipv4ANDipv6.Checked = false;
            this.ipv4ONLY.Checked    = true;
            this.ipv6ONLY.Checked    = false;
            InitializeNicDisplayList(true, false);
            this.ipv6Preferred.Checked = false;
            this.ipv6Preferred.Enabled = false;
        }

        /// <summary>
        /// IPv6 only forces the prefer box on and locks it, so a successful OK reports PreferIPv6
        /// as true.
        /// </summary>
        private void ipv6ONLY_Click(object sender, EventArgs e)
        {
            includeIPv4 = false;
            includeIPv6 = true;
            this.ipv4ANDipv6.Checked = false;
            this.ipv4ONLY.Checked    = false;
            this.ipv6ONLY.Checked    = true;
            InitializeNicDisplayList(false, true);
            this.ipv6Preferred.Checked = true;
            this.ipv6Preferred.Enabled = false;
        }

        #endregion

        /// <summary>
        /// The three discover handlers are also called from the constructor with null arguments;
        /// each sets the protocol flags, clears useSpecificIP, sets the radio buttons itself, and
        /// then setupControls disables the file controls.
        /// </summary>
        private void discoverBoth_Click(object sender, EventArgs e)
        {
            this.searchCgi = true;
            this.searchOnvif = true;

            useSpecificIP = false;

            this.discoverBoth.Checked = true;
            this.discoverOnvif.Checked = false;
            this.discoverCgi.Checked = false;

            setupControls();
        }

        private void discoverOnvif_Click(object sender, EventArgs e)
        {
            this.searchCgi = false;
            this.searchOnvif = true;

            useSpecificIP = false;

            this.discoverBoth.Checked = false;
            this.discoverOnvif.Checked = true;
            this.discoverCgi.Checked = false;

            setupControls();
        }

        private void discoverCgi_Click(object sender, EventArgs e)
        {
            this.searchCgi = true;
            this.searchOnvif = false;

            useSpecificIP = false;

            this.discoverBoth.Checked = false;
            this.discoverOnvif.Checked = false;
            this.discoverCgi.Checked = true;

            setupControls();
        }

        /// <summary>
        /// Each HTTP handler writes the shared DeviceControl.HttpMethod at once; CheckedChanged
        /// fires on unchecking as well as checking, so the handler of the button losing its check
        /// runs too.
        /// </summary>
        private void radioBtn_Http_CheckedChanged(object sender, EventArgs e)
        {
            DeviceControl.HttpMethod = DeviceControl.HttpMethodType.Http;
        }

        private void radioBtn_Https_CheckedChanged(object sender, EventArgs e)
        {
            DeviceControl.HttpMethod = DeviceControl.HttpMethodType.Https;
        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            DeviceControl.HttpMethod = DeviceControl.HttpMethodType.HttpsIfPossible;
        }

        /// <summary>
        /// Acts only when the file radio button becomes checked; unchecking it leaves the flags to
        /// the discover handler that ran.
        /// </summary>
        private void uploadIPList_Radio_CheckedChanged_1(object sender, EventArgs e)
        {
            specifyIPRadio_Selected();
        }

        /// <summary>
        /// A null result, from cancel or an error, keeps the earlier ipListFilePath; a chosen file
        /// is shown and the text box is locked so the path cannot be typed over.
        /// </summary>
        private void uploadIPList_Browse_Click(object sender, EventArgs e)
        {
            this.ipListFilePath = this.SelectIPAddressListFile();

            if (this.ipListFilePath != null)
            {
                this.uploadIPList_TextBox.Text = this.ipListFilePath;
                this.uploadIPList_TextBox.Enabled = false;
            }
        }

        /// <summary>
        /// Clears both protocol flags, so GetSearchProtocol reports "ONVIF", and enables the Browse
        /// button and path text box that setupControls disables.
        /// </summary>
        private void specifyIPRadio_Selected()
        {
            if (this.uploadIPList_Radio.Checked == true)
            {
                this.useSpecificIP = true;

                this.searchOnvif = false;
                this.searchCgi = false;

                this.uploadIPList_Browse.Enabled = true;
                this.uploadIPList_TextBox.Enabled = true;
                this.uploadIPList_Radio.Checked = true;

                this.discoverBoth.Checked = false;
                this.discoverOnvif.Checked = false;
                this.discoverCgi.Checked = false;
            }
        }

        private void setupControls()
        {
            this.uploadIPList_Browse.Enabled = false;
            this.uploadIPList_TextBox.Enabled = false;
        }

        /// <summary>
        /// Returns the chosen path, or null when the dialog is cancelled, throws or yields a blank
        /// name; on cancel it also clears and re-enables the path text box.
        /// </summary>
        private string SelectIPAddressListFile()
        {
            string selectedFile = "";
            try
            {
                // some users close the dialog without selecting a file, so check the result
                DialogResult result = this.browseIPFile.ShowDialog(); // Show the dialog.
                if (result == DialogResult.OK) // Test result.
                {
                    selectedFile = this.browseIPFile.FileName;
                }
                else if (result == DialogResult.Cancel)
                {
                    selectedFile = "";
                    this.uploadIPList_TextBox.Text = "";
                    this.uploadIPList_TextBox.Enabled = true;
                }

            }
            catch (Exception eX)
            {
                Console.Write(eX);
            }

            if (String.IsNullOrWhiteSpace(selectedFile))
            {
                return null;
            }
            else
            {
                return selectedFile;
            }
        }

 

        private bool validateIPv4Address(string ipAddress)
        {
            string[] ipAddressDigits = ipAddress.Split('.');    // string with multiple period delimiters
            if (ipAddressDigits.Length != 4)
            {
                return false;
            }

            foreach (string ipDigit in ipAddressDigits)
            {
                if (string.IsNullOrWhiteSpace(ipDigit))
                {
                    return false;
                }

                if (ipDigit.Length > 3 || ipDigit.Length < 1)
                {
                    return false;
                }

                foreach (char ipChar in ipDigit)
                {
                    if (!Char.IsDigit(ipChar))
                    {
                        return false;
                    }
                }

                if (Int32.Parse(ipDigit) > 255 || (Int32.Parse(ipDigit) < 0))
                {
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Returns the live list rather than a copy; it holds addresses only after a file was read
        /// in the file mode.
        /// </summary>
        public List<string> getSpecificIPAddresses()
        {
            return this.specificIPAddresses;
        }

        /// <summary>
        /// Returns true when the file gave no list, e.g. an empty file; otherwise each line is
        /// appended unchanged and okButton_Click validates them.
        /// </summary>
        private bool GetCamerasFromCSVFile(string path)
        {

            bool outputCsvFile = false;
            string[] arrLine = System.IO.File.ReadAllLines(@ipListFilePath);

            //no ip returned
            if (arrLine.Count() == 0 || arrLine.Contains(","))
            {
                //error
                outputCsvFile = true;
            }
            else
            {
                foreach (var line in arrLine)
                {
                    this.specificIPAddresses.Add(line);
                }
                outputCsvFile = false;
            }

            return outputCsvFile;
        }

        /// <summary>
        /// Reads the addresses from the first column of the first worksheet of an .xls or .xlsx
        /// file, skipping empty cells. Like GetCamerasFromCSVFile, true means the file gave no
        /// usable list (the message is shown here) and the dialog stays open.
        /// </summary>
        private bool GetCamerasFromExcelFile(string path)
        {
            try
            {
                // count covers only non-blank cells, so a sheet whose first column is all blank
                // counts as empty.
                int count = 0;
                using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                {
                    while (reader.Read())
                    {
                        // A row with no columns gives null, which is skipped; the invariant
                        // culture keeps numeric cells free of local number formatting.
                        string cell = 0 < reader.FieldCount ? Convert.ToString(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture) : null;
                        if (!string.IsNullOrWhiteSpace(cell))
                        {
                            this.specificIPAddresses.Add(cell.Trim());
                            count++;
                        }
                    }
                }
                Dbg.DebugTrace("( {0} ): {1} address(es)", path, count);

                if (0 == count)
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_IP_INVALID_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any read failure, such as a missing or unreadable file, shows the file message
                // and reports true; rows added before the failure stay in specificIPAddresses.
                Dbg.ReportException(ex, "reading {0}", path);
                MessageBox.Show(DiscoveryTool.Properties.Resources.VALIDATE_FILE_TEXT, DiscoveryTool.Properties.Resources.VALIDATE_FILE_TITLE,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return true;
            }
        }
        /// <summary>
        /// Releases a runtime-callable wrapper through Marshal.ReleaseComObject; a non-COM argument
        /// throws ArgumentException, which is caught and traced.
        /// </summary>
        private void ReleaseObject(object obj)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(obj);
                obj = null;
            }
            catch (Exception ex)
            {
                obj = null;
                System.Diagnostics.Trace.WriteLine("Exception Error:" + ex.ToString());
            }
        }
    }
}
