/*
 * Shows one device's properties in a grouped two-column list, lets the user rename the device and
 * refresh its snapshot, and writes the new name back to the device. The Load handler creates the
 * five list groups in the order of the group constants and fills the transform choices. The Shown
 * handler then fills the rows through AddOrUpdateAllLines, which passes each property through the
 * AddOrUpdateItem overloads into one method. That method finds a row by group, key and occurrence
 * index via FindEntry, then adds the row or changes it only when its text or tooltip differs. The
 * refresh button re-queries the device and reruns the same fill, so rows are updated in place and
 * never cleared. The name box's TextChanged event sets a flag that ApplyChanges checks before it
 * validates and sends the name.
 */
using System;
using System.Globalization;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Properties Form  to show the device info
    /// </summary>
    public partial class PropertiesForm : Form
    {
        
        /// <summary>
        /// Indexes into deviceInfoListView.Groups. They hold only because PopertiesForm_Load adds
        /// the five groups in this same order, so a new group needs both a constant here and an Add
        /// at the matching position.
        /// </summary>
        private const int groupGeneral = 0;
        private const int groupAD = 1;
        private const int groupNotAD = 2;
        private const int groupONVIF = 3;
        private const int groupCGI = 4;

        /// <summary>
        /// The device being shown. The form reads it to fill the rows and writes DeviceName,
        /// Snapshot and SnapshotTransform back into it.
        /// </summary>
        private Device selectedDevice = null;
        /// <summary>
        /// Set by every change to the name box, including the form's own writes, so each place that
        /// sets the box text from code must clear it afterwards. ApplyChanges sends a name only
        /// while this is true.
        /// </summary>
        private bool nameChanged;
        /// <summary>
        /// When true, the form shows extra rows (UTC time, time-stores-local, ONVIF service
        /// addresses, snapshot URIs) and the transform selector.
        /// </summary>
        private bool advancedMode = false;

        /// <summary>
        /// Becomes true only after a snapshot refresh returned a non-null image.
        /// </summary>
        private bool snapshotUpdated = false;

        /// <summary>
        /// Length limits used by ValidateFriendlyName: 15 for Melralin types other than H, 30 for
        /// MelralinH and 63 for ONVIF names. The Melralin regexes repeat the 15 and 30 limits in
        /// their quantifiers.
        /// </summary>
        private const int MaxMelralinNameLength = 15;
        private const int MaxMelralinHNameLength = 30;
        private const int MaxADOnvifNameLength = 63;

        /// <summary>
        /// Is the snapshot updated during this session
        /// </summary>
        public bool SnapshotUpdated
        {
            get { return this.snapshotUpdated; }
        }
        
        /// <summary>
        /// Default Constructor. Call to show the form
        /// </summary>
        /// <param name="device">The device whose information is to be shown</param>
        /// <param name="advanced">Indicates wheteher to show the advanced information as well</param>
        public PropertiesForm(Device device, bool advanced)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls it receives already exist.
            Program.ApplyCultureInfo(this);

            // The device and mode are only stored here. Nothing is filled in until the Load and
            // Shown events run.
            selectedDevice = device;
            advancedMode = advanced;
        }

        /// <summary>
        /// Load Event. Adds the Group and Item Collection
        /// </summary>
        private void PopertiesForm_Load(object sender, EventArgs e)
        {
            // Group headers follow the UI culture's reading direction, so they are right-aligned
            // for right-to-left cultures.
            HorizontalAlignment align = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            // The Add order fixes each group's index and must match groupGeneral through groupCGI,
            // because FindEntry and AddOrUpdateItem look groups up by those numbers.
            this.deviceInfoListView.Groups.Add(new ListViewGroup(Properties.Resources.PROPERTIES_FORM_GROUP_GENERAL, align));
            this.deviceInfoListView.Groups.Add(new ListViewGroup(Properties.Resources.PROPERTIES_FORM_GROUP_AD_SPECIFIC, align));
            this.deviceInfoListView.Groups.Add(new ListViewGroup(Properties.Resources.PROPERTIES_FORM_GROUP_NOT_AD_SPECIFIC, align));
            this.deviceInfoListView.Groups.Add(new ListViewGroup(Properties.Resources.PROPERTIES_FORM_GROUP_ONVIF, align));
            this.deviceInfoListView.Groups.Add(new ListViewGroup(Properties.Resources.PROPERTIES_FORM_GROUP_CGI, align));

            // The combo box holds the localized display strings, not enum values.
            // TransformFromString maps the selected string back, so both methods must use the same
            // resource strings.
            this.cameraTransform.Items.Add(StringFromTransform(SnapshotTransform.None));
            this.cameraTransform.Items.Add(StringFromTransform(SnapshotTransform.FlipVertical));
            this.cameraTransform.Items.Add(StringFromTransform(SnapshotTransform.FlipHorizontal));
            this.cameraTransform.Items.Add(StringFromTransform(SnapshotTransform.Rotate180));
            this.cameraTransform.SelectedItem = StringFromTransform(SnapshotTransform.None);

            // Outside advanced mode the selector is hidden but still used. A snapshot refresh
            // reads its selection, which AddOrUpdateAllLines sets to the device's current
            // transform.
            if (false == this.advancedMode)
            {
                this.cameraTransform.Visible = false;
                this.cameraTransformLabel.Visible = false;
            }

            // Clears the edit flag and disables Apply before the user has typed anything.
            this.nameChanged = false;
            applyButton.Enabled = nameChanged;
        }

        /// <summary>
        /// Shown event handler
        /// </summary>
        private void PropertiesForm_Shown(object sender, EventArgs e)
        {
            // Rows are filled only once the form is shown. The SpinCursor is disposed when the
            // using block ends, even if the fill throws.
            using (SpinCursor spinCursor = new SpinCursor())
            {
                AddOrUpdateAllLines();
            }

            // enabled is true when the device is not visible from the NIC, so each line below
            // turns a control on only when the device is visible. Otherwise the device can be
            // viewed but not refreshed, renamed or re-snapshotted, and only Cancel stays usable.
            bool enabled = !selectedDevice.IsVisibleFromNic;
            this.refreshButton.Enabled = !enabled;
            this.refreshSnapshotButton.Enabled = !enabled;
            this.applyButton.Enabled = !enabled;
            this.okButton.Enabled = !enabled;
            this.cameraTransform.Enabled = !enabled;
            this.deviceNameBox.Enabled = !enabled;
        }

        /// <summary>
        /// Adds or Updates the lines in the Property List View 
        /// </summary>
        private void AddOrUpdateAllLines()
        {
            // -----------------------------------------------------
            //  General
            // -----------------------------------------------------
            this.deviceNameBox.Text = this.selectedDevice.DeviceName;
            // Setting the box text just above fires deviceNameBox_TextChanged, which sets
            // nameChanged and enables Apply. This resets both so that a fill or refresh does not
            // look like a user edit.
            this.nameChanged = false;
            this.applyButton.Enabled = nameChanged;
            // Selects the device's stored transform. A value that StringFromTransform does not
            // list shows as None.
            this.cameraTransform.SelectedItem = StringFromTransform(this.selectedDevice.SnapshotTransform);

            // Any status not listed below stays Unknown. Both conflict statuses share the
            // conflicted label.
            string visibility = Properties.Resources.DEVICE_STATUS_UNKNOWN;    
            switch (this.selectedDevice.CurrentStatus)
            {
                case DeviceStatus.DeviceConflict:
                case DeviceStatus.WsDiscoveryConflict: visibility = Properties.Resources.DEVICE_STATUS_CONFLICTED; break;
                case DeviceStatus.Offline: visibility = Properties.Resources.DEVICE_STATUS_OFFLINE; break;
                case DeviceStatus.Online: visibility = Properties.Resources.DEVICE_STATUS_ONLINE; break;
                case DeviceStatus.UpgradingFirmware: visibility = Properties.Resources.DEVICE_STATUS_UPGRADING_FIRMWARE; break;
            }

            // A conflicted device gets a light coral status row. Otherwise the row is white, which
            // AddOrUpdateItem applies because it differs from the AliceBlue default.
            Color stateColor = selectedDevice.IsConflicted ? Color.LightCoral : Color.White;
            this.AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_STATUS, visibility, updateColor: stateColor);

            // A SecurityType of None reads as disabled and any other type as enabled. Unknown is
            // refined to its own text, or to the no-master text when DeviceControl.MasterUsername
            // is null or empty.
            string security = Properties.Resources.PROPERTY_FORM_SECURITY_DISABLED;    
            if (selectedDevice.SecurityType != SecurityType.None)
            {
                security = Properties.Resources.PROPERTY_FORM_SECURITY_ENABLED;
                if (SecurityType.Unknown == selectedDevice.SecurityType)
                {
                    security = Properties.Resources.PROPERTY_FORM_SECURITY_ENABLED_UNKNOWN;
                    if (String.IsNullOrEmpty(DeviceControl.MasterUsername))
                    {
                        security = Properties.Resources.PROPERTY_FORM_SECURITY_ENABLED_NO_MASTER;
                    }
                }
            }
            this.AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_SECURITY, security, security);

            // The IP row reuses stateColor. It is coral if the device is conflicted or not visible
            // from the NIC, and crimson when there is no address; crimson wins because it is
            // checked last.
            if (!selectedDevice.IsVisibleFromNic)
            {
                stateColor = Color.LightCoral;
            }
            if (String.IsNullOrEmpty(selectedDevice.IpAddress))
            {
                stateColor = Color.Crimson;
            }
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_IPADDRESS, this.selectedDevice.IpAddress, updateColor: stateColor);
            // Trace for an empty address: this second call's value, a single space, is trimmed
            // back to empty in AddOrUpdateItem, but its tooltip stays a single space. That differs
            // from the stored empty tooltip, so the update branch runs and re-sets the row's text,
            // tooltip and colour.
            if (String.IsNullOrEmpty(this.selectedDevice.IpAddress))
            {
                //  add space-prefixed version to force ListView to add sync line (works around bug)
                AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_IPADDRESS, " " + this.selectedDevice.IpAddress, updateColor: stateColor);
            }
            // The key is a fixed "NIC " prefix on the localized IP label, so this row never
            // collides with the device IP row.
            AddOrUpdateItem(groupGeneral, "NIC " + Properties.Resources.PROPERTY_FORM_IPADDRESS, this.selectedDevice.SubnetIpAddress);

            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_HOSTNAME, this.selectedDevice.Hostname);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_MODEL, this.selectedDevice.Model);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_MANUFACTURER, this.selectedDevice.Manufacturer);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_PRODUCT_CODE, this.selectedDevice.HardwareID);

            // Known enum values map to fixed labels, and any value not listed stays "Unknown".
            string iapiver = "Unknown";
            switch (selectedDevice.SpecificIAPIVer)
            {
                case SpecificIAPIVersion.Version2: iapiver = "iAPI 2"; break;
                case SpecificIAPIVersion.Version3: iapiver = "iAPI 3"; break;
                case SpecificIAPIVersion.Version3_3: iapiver = "iAPI 3.3"; break;
                case SpecificIAPIVersion.Version3_3_1: iapiver = "iAPI 3.3.1"; break;
                case SpecificIAPIVersion.Version3_3_2: iapiver = "iAPI 3.3.2"; break;
                case SpecificIAPIVersion.Version3_4: iapiver = "iAPI 3.4"; break;
                case SpecificIAPIVersion.Version3_4_1: iapiver = "iAPI 3.4.1"; break;
                case SpecificIAPIVersion.Version3_4_2: iapiver = "iAPI 3.4.2"; break;
                case SpecificIAPIVersion.Version3_4_3: iapiver = "iAPI 3.4.3"; break;
            }

            // For an Unknown version with a non-empty version string, that string follows "iAPI ".
            // For example, "3.5" becomes "iAPI 3.5".
            if (SpecificIAPIVersion.Unknown == selectedDevice.SpecificIAPIVer && selectedDevice.IAPIVersionStrFormat != string.Empty)
                iapiver = "iAPI " + selectedDevice.IAPIVersionStrFormat;

            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_IAPI_VERSION, iapiver);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_CREDENTIALS_TYPE, this.selectedDevice.CredentialsType.ToString());
            // Melralin-only rows go in the CGI group. The series label is H-Series or M-Series by
            // DeviceType and "?-Series" otherwise. The machine code is shown as uppercase
            // hexadecimal, so 255 appears as "FF".
            if (this.selectedDevice is MelralinDevice)
            {
                MelralinDevice melralinDevice = (MelralinDevice)this.selectedDevice;
                AddOrUpdateItem(groupCGI, Properties.Resources.PROPERTY_FORM_DESCRIPTION, melralinDevice.Description);
                AddOrUpdateItem(groupCGI, Properties.Resources.PROPERTY_FORM_PRODUCT_CODE, melralinDevice.ProductID);
                AddOrUpdateItem(groupCGI, Properties.Resources.PROPERTY_FORM_PROTOCOL_VERSION, melralinDevice.DeviceType == DeviceType.MelralinH ? "H-Series" : 
                                                                                                                                                        melralinDevice.DeviceType == DeviceType.MelralinM ? "M-Series" : "?-Series");
                AddOrUpdateItem(groupCGI, Properties.Resources.PROPERTY_FORM_MACHINECODE, melralinDevice.MachineCode.ToString("X"));
                // The ONVIF-support flag uses the ONVIF group's title as its key but is placed in
                // the CGI group.
                AddOrUpdateItem(groupCGI, Properties.Resources.PROPERTIES_FORM_GROUP_ONVIF, melralinDevice.SupportsOnvif.ToString());
            }
                
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_FIRMWARE_VERSION, this.selectedDevice.FirmwareVersion);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_SERIAL_NUMBER, this.selectedDevice.SerialNumber);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_MAC_ADDRESS, this.selectedDevice.MacAddress);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_DHCP, GetDhcpText(this.selectedDevice.UsesDhcp, this.selectedDevice.DhcpSupported));
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_SUBNET, this.selectedDevice.SubnetMask);
            
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_GATEWAY, this.selectedDevice.DefaultGateway);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_DNS, this.selectedDevice.DnsIpAddress);
            AddOrUpdateItem(groupGeneral, Properties.Resources.PROPERTY_FORM_UUID, this.selectedDevice.UrnUuid);
            // Manufacturer is repeated in the non-AD group only for devices that are not RalraVia.
            if (false == DiscoveryHelper.IsRalraViaDevice(this.selectedDevice.UrnUuid))
            {
                AddOrUpdateItem(groupNotAD, Properties.Resources.PROPERTY_FORM_MANUFACTURER, this.selectedDevice.Manufacturer);
            }

            // -----------------------------------------------------
            //  AD specific
            // -----------------------------------------------------
            if (DiscoveryHelper.IsRalraViaDevice(this.selectedDevice.UrnUuid))
            {
                // A null web GUI address becomes empty. The trimmed text becomes row 0 and is the
                // value compared against below.
                string webGuiAddress = (this.selectedDevice.WebGuiAddress ?? "").Trim();
                AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_WEB_GUI_ADDRESS, 0, webGuiAddress);
                if (this.selectedDevice is OnvifDevice)
                {
                    OnvifDevice onvifDevice = (OnvifDevice)this.selectedDevice;
                    if (false == String.IsNullOrEmpty(onvifDevice.OnvifSecureXAddress))
                    {
                        try
                        {
                            // A second web GUI row, at occurrence index 1 under the same key, is
                            // added only when the text built from the secure ONVIF address differs
                            // ignoring case. A port of 0 or 443 is left out of that text. An
                            // address the Uri constructor rejects is reported, and the second row
                            // is skipped.
                            Uri uri = new Uri(onvifDevice.OnvifSecureXAddress);
                            string uriText = String.Format("{0}//{1}", uri.Scheme, uri.Host);
                            if (0 != uri.Port && 443 != uri.Port)
                            {
                                uriText += String.Format(":{0}", uri.Port);
                            }
                            uriText += "/";
                            uriText = uriText.Trim();
                            if (String.Compare(webGuiAddress, uriText, StringComparison.OrdinalIgnoreCase) != 0)
                            {
                                AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_WEB_GUI_ADDRESS, 1, uriText);
                            }
                        }
                        catch (Exception e)
                        {
                            DiagnosticHelper.ReportException(e);
                        }
                    }
                }
            }
            // Time zone, date, time sync and NTP rows are added for every device, not only
            // RalraVia ones.
            AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_TIMEZONE, this.selectedDevice.TimeZoneInfo.Id);
            // GetDateTimeText falls back to the not-available text if reading LocalTime throws.
            AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_DATE_TIME, GetDateTimeText(this.selectedDevice));
            if (this.advancedMode)
            {
                String utcDateTime = Properties.Resources.PROPERTY_FORM_DATE_TIME_NOT_AVAILABLE;
                // DateTime.MinValue marks a UTC time that was never obtained.
                if (DateTime.MinValue != this.selectedDevice.UtcTime)
                {
                    utcDateTime = this.selectedDevice.UtcTime.ToString();
                }
                AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_DATE_TIME_UTC, utcDateTime);
                AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_DATE_TIME_STORES_LOCAL, this.selectedDevice.TimeStoresLocal.ToString());
            }
            AddOrUpdateTimeSyncLine(groupAD);
            AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_NTP_SERVER, GetNtpServerText(this.selectedDevice));
            if (this.selectedDevice is OnvifDevice)
            {
                OnvifDevice onvifDevice = (OnvifDevice)this.selectedDevice;
                // The capability gives the number of supported versions as text. Each version is
                // then read by position and shown as a repeated Protocol Version row, told apart
                // by occurrence index 0, 1, 2 and so on.
                string versionsCountCapString = onvifDevice.Capability(".System.SupportedVersions.Length");
                if (false == String.IsNullOrEmpty(versionsCountCapString))
                {
                    int versionsCount = 0;
                    try
                    {
                        // If the count does not parse, the error is reported and versionsCount
                        // stays 0, so no version rows are added.
                        versionsCount = int.Parse(versionsCountCapString);
                    }
                    catch (Exception e)
                    {
                        DiagnosticHelper.ReportException(e);
                    }
                    for (int versionIndex = 0; versionIndex < versionsCount; versionIndex++)
                    {
                        string protocolVersion = onvifDevice.Capability(".System.SupportedVersions", versionIndex);
                        AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_PROTOCOL_VERSION, versionIndex, protocolVersion);
                    }
                }
                // Service addresses share one key: index 0 holds the plain address and index 1 the
                // secure one. AddOrUpdateItem also splits any value holding several
                // space-separated URIs into extra rows.
                if (this.advancedMode)
                {
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_SERVICE_ADDRESS, 0, onvifDevice.OnvifXAddress);
                    if (false == String.IsNullOrEmpty(onvifDevice.OnvifSecureXAddress))
                    {
                        AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_SERVICE_ADDRESS, 1, onvifDevice.OnvifSecureXAddress);
                    }
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_DEV_MGMT_ADDRESS, onvifDevice.DevMgmtServiceAddress);
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_PTZ_ADDRESS, onvifDevice.PtzServiceAddress);
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_MEDIA_ADDRESS, onvifDevice.MediaServiceAddress);
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_SNAPSHOT_ADDRESS, this.selectedDevice.SnapshotUri);

                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_SCOPES, onvifDevice.Scope);
                    AddOrUpdateItem(groupONVIF, Properties.Resources.PROPERTY_FORM_TYPES, onvifDevice.Types);
                    AddOrUpdateItem(groupONVIF, "Network Interface Token", onvifDevice.NetworkIfToken);
                    AddOrUpdateItem(groupONVIF, "Default Media Profile", onvifDevice.DefaultMediaProfile);
                }
            }
            // In advanced mode the snapshot address appears in the AD group, and for ONVIF devices
            // in the ONVIF group as well.
            if (this.advancedMode)
            {
                AddOrUpdateItem(groupAD, Properties.Resources.PROPERTY_FORM_SNAPSHOT_ADDRESS, this.selectedDevice.SnapshotUri);    
            }
            // With a snapshot, the image is zoomed to fit on an empty background. Otherwise the
            // placeholder is centred at its own size on white.
            if (this.selectedDevice.Snapshot != null)
            {
                this.pictureBox1.Image = this.selectedDevice.Snapshot;
                this.pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
                this.pictureBox1.BackColor = Color.Empty;
            }
            else
            {
                this.pictureBox1.Image = Properties.Resources.NoImage;
                this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
                this.pictureBox1.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Adds or updates the time sync line
        /// </summary>
        /// <param name="theGroup">Categorisation for Expansion if large </param>
        private void AddOrUpdateTimeSyncLine(int theGroup)
        {
            string offsetString;
            // The offset text is shown only when a UTC time was obtained. The skew test below uses
            // TimeOffset either way.
            if (this.selectedDevice.UtcTime != DateTime.MinValue)
            {
                offsetString = this.selectedDevice.TimeOffset.ToString();
            }
            else
            {
                offsetString = Properties.Resources.PROPERTY_FORM_DATE_TIME_NOT_AVAILABLE;
            }
            string valueString = offsetString;
            // Large skew means at least three minutes in either direction: 00:05:00 and -00:04:00
            // qualify, 00:02:59 does not. Such rows get an orange highlight and a warning tooltip
            // instead of the offset text.
            bool largeSkew = Math.Abs(this.selectedDevice.TimeOffset.Ticks) >= 3 * TimeSpan.TicksPerMinute;
            string tooltipString = largeSkew ? Properties.Resources.PROPERTY_FORM_DATE_TIME_SYNC_LARGE : valueString;
            Color colorHighlight = largeSkew ? Color.FromArgb(255, 153, 102) : Color.AliceBlue;
            this.AddOrUpdateItem(theGroup, Properties.Resources.PROPERTY_FORM_DATE_TIME_SYNC, valueString, tooltipString, colorHighlight);

            // Update again with a one-tick change to force the list view to refresh the line
            if (largeSkew)
            {
                // For 00:05:00 the new value is "00:05:00.0000001". An existing row with matching
                // text and tooltip would be left alone, so this changed text makes the update
                // branch re-apply the highlight, for instance after a refresh turned every row
                // white. The row ends up showing the offset plus one tick.
                valueString = new TimeSpan(this.selectedDevice.TimeOffset.Ticks + 1).ToString();
                this.AddOrUpdateItem(theGroup, Properties.Resources.PROPERTY_FORM_DATE_TIME_SYNC, valueString, tooltipString, colorHighlight);    
            }
        }
        
        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>      
        private bool AddOrUpdateItem(int groupID, string key, string value)
        {
            // The overloads fill in defaults. Index 0 selects the first row with this key in the
            // group, the tooltip defaults to the value, and AliceBlue stands for no explicit
            // colour.
            return AddOrUpdateItem(groupID, key, 0, value, value, Color.AliceBlue);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>      
        private bool AddOrUpdateItem(int groupID, string key, string value, Color updateColor)
        {
            return AddOrUpdateItem(groupID, key, 0, value, value, updateColor);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>
        private bool AddOrUpdateItem(int groupID, string key, string value, string tooltip)
        {
            return AddOrUpdateItem(groupID, key, 0, value, tooltip, Color.AliceBlue);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>
        private bool AddOrUpdateItem(int groupID, string key, string value, string tooltip, Color updateColor)
        {
            return AddOrUpdateItem(groupID, key, 0, value, tooltip, updateColor);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>
        private bool AddOrUpdateItem(int groupID, string key, int index, string value)
        {
            return AddOrUpdateItem(groupID, key, index, value, value, Color.AliceBlue);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>
        private bool AddOrUpdateItem(int groupID, string key, int index, string value, Color updateColor)
        {
            return AddOrUpdateItem(groupID, key, index, value, value, updateColor);
        }

        /// <summary>
        /// Wrapper around AddOrUpdateItem
        /// </summary>
        private bool AddOrUpdateItem(int groupID, string key, int index, string value, string tooltip)
        {
            return AddOrUpdateItem(groupID, key, index, value, value, Color.AliceBlue);
        }

        /// <summary>
        /// Adds or Updates a line in the ListView
        /// </summary>
        /// <param name="groupID">Group to which the property belongs.</param>
        /// <param name="key">Entity/Property</param>
        /// <param name="value">Value</param>
        private bool AddOrUpdateItem(int groupID, string key, int index, string value, string tooltip, Color updateColor)
        {
            // Returns true only when a row was added or its text or tooltip changed. It returns
            // false for a blank key or an unchanged row, and keeps whatever was reached if an
            // exception is caught.
            bool success = false;
            if (string.IsNullOrEmpty(value))
            {
                value = String.Empty;
            }
            // An empty tooltip falls back to the value before trimming. A value with surrounding
            // spaces can therefore leave a tooltip that differs from the trimmed cell text.
            if (string.IsNullOrEmpty(tooltip))
            {
                tooltip = value;
            }
            // Color.Empty is treated the same as AliceBlue, the no-colour default.
            if (updateColor.IsEmpty)
            {
                updateColor = Color.AliceBlue;
            }

            
            try
            {    
                // Keys and values are trimmed before lookup and comparison, so " Model" and
                // "Model" name the same row.
                key = string.IsNullOrEmpty(key) ? String.Empty : key.Trim();
                value = string.IsNullOrEmpty(value) ? String.Empty : value.Trim();
                if (String.IsNullOrEmpty(key))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: AddOrUpdateItem with blank key.", DiagnosticHelper.CurrentLocation);
                    return success;
                }

                //------------------------------------------------------
                // Update or add each item
                //------------------------------------------------------
                ListViewItem item = FindEntry(groupID, key, index);
                // A missing row is appended with the value as its second column and placed in its
                // group. AliceBlue counts as no colour, so such rows keep the list's default
                // background.
                if (item == null)
                {
                    item = this.deviceInfoListView.Items.Add(key);
                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(item, value);
                    item.SubItems.Insert(1, subItem);
                    item.ToolTipText = tooltip;
                    if (updateColor != Color.AliceBlue)
                    {
                        item.BackColor = updateColor;
                    }
                    item.Group = this.deviceInfoListView.Groups[groupID];
                    success = true;
                }
                else if (false == value.Equals(item.SubItems[1].Text) || false == tooltip.Equals(item.ToolTipText))
                {
                    // An existing row is rewritten only when its text or tooltip differs, and only
                    // then does it take updateColor. Unchanged rows keep their background, which
                    // is how a refresh leaves unchanged rows white and marks changed ones.
                    item.SubItems[1].Text = value;
                    item.ToolTipText = tooltip;
                    item.BackColor = updateColor;
                    success = true;
                }

                //------------------------------------------------------
                // Supplemental items when the value may be composed of more than one piece
                //------------------------------------------------------
                if (value.Contains("://")) // break up multi-URI values after the fact so that the traditional behavior and list indices are preserved
                {
                    string[] uris = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (1 < uris.Length)
                    {
                        for (int subIndex = 0; subIndex < uris.Length; subIndex++)
                        {
                            string subkey = string.Format("{0}[{1}]", key, subIndex);
                            AddOrUpdateItem(groupID, subkey, uris[subIndex]);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception while adding or updating is reported rather than thrown, so one
                // bad property does not stop the rest of the fill.
                DiagnosticHelper.ReportException(exception);
            }

            return success;
        }

        /// <summary>
        /// Find a particular key-value entry in the list
        /// </summary>
        /// <param name="groupID">The Group</param>
        /// <param name="key">Entity/Property</param>
        /// <param name="index">Index of that particular Entity in the group</param>
        /// <returns>The item being searched</returns>
        private ListViewItem FindEntry(int groupID, string key, int index)
        {
            //------------------------------------------------------
            // Check and Correct the Group ID
            //------------------------------------------------------
            if (groupID < 0 || this.deviceInfoListView.Groups.Count <= groupID)
            {
                // An out-of-range group falls back to General for the search.
                groupID = groupGeneral;
            }

            //------------------------------------------------------
            // Find the Item at the specified index if it exists
            //------------------------------------------------------
            List<ListViewItem> matchingEntries = new List<ListViewItem>();
            // Rows are scanned in list order, matching the group and a case-sensitive key. The
            // index-th match is returned, so the index picks among repeated keys in insertion
            // order. An index past the last match returns null, and the caller then appends a row
            // that becomes that occurrence.
            foreach (ListViewItem item in this.deviceInfoListView.Items)
            {
                if ((item.Group == this.deviceInfoListView.Groups[groupID]) && (String.Compare(key, item.Text) == 0))
                {
                    matchingEntries.Add(item);
                }
            }
            if ((0 <= index) && (index < matchingEntries.Count)) 
            {
                return matchingEntries[index];
            }
            return null;
        }

        /// <summary>
        /// Gets the corresponding Dhcp Text
        /// </summary>
        /// <returns>dhcp</returns>
        private string GetDhcpText(BooleanFlag dhcpFlag, bool dhcpSupported)
        {
            // Support is checked first, so an unsupported device reads as not supported whatever
            // its flag says. Otherwise True and False map to on and off, and any other flag value
            // stays unknown.
            string dhcpText = Properties.Resources.DHCP_UNKNOWN;
            if (!dhcpSupported)
            {
                dhcpText = Properties.Resources.DHCP_NOT_SUPPORTED;
            }
            else if (BooleanFlag.True == dhcpFlag)
            {
                dhcpText = Properties.Resources.DHCP_ON;
            }
            else if (BooleanFlag.False == dhcpFlag)
            {
                dhcpText = Properties.Resources.DHCP_OFF;
            }
            return dhcpText;
        }

        /// <summary>
        /// Gets the local date-time string of the device
        /// </summary>
        /// <param name="device">The device</param>
        private string GetDateTimeText(Device device)
        {
            string localDateTimeString = Properties.Resources.PROPERTY_FORM_DATE_TIME_NOT_AVAILABLE; 
            try
            {
                // If reading LocalTime throws, the error is reported and the not-available text is
                // returned.
                localDateTimeString = device.LocalTime.ToString();
            }
            catch (Exception e)
            {
                DiagnosticHelper.ReportException(e, "Exception converting date time");
            }
            return localDateTimeString;
        }

        /// <summary>
        /// Gets the net time protocol text
        /// </summary>
        /// <returns>local or ntp server address</returns>
        private string GetNtpServerText(Device device)
        {
            // With NTP in use, the row shows the DHCP text or the configured server address; with
            // NTP off it shows not applicable. Any other flag value gives an empty string, which
            // AddOrUpdateItem stores as an empty cell.
            string serverAddress = "";
            if (BooleanFlag.True == device.TimeUsesNtp)
            {
                if (BooleanFlag.True == device.NtpUsesDhcp)
                {
                    serverAddress = Properties.Resources.PROPERTY_FORM_NTP_USES_DHCP;
                }
                else
                {
                    serverAddress = device.NtpServerAddress;
                }
            }
            else if (BooleanFlag.False == device.TimeUsesNtp)
            {
                serverAddress = Properties.Resources.PROPERTY_FORM_NTP_NOT_APPLICABLE;
            }
            return serverAddress;
        }

        /// <summary>
        /// Refreshes the Snapshot
        /// </summary>
        private void UpdateSnapshot()
        {
            using (SpinCursor spinCursor = new SpinCursor())
            {
                try
                {
                    if (this.selectedDevice != null)
                    {
                        // The device's transform is set to the user's choice only for the
                        // GetUpdatedSnapshot call and then restored to its prior value.
                        SnapshotTransform priorTransform = this.selectedDevice.SnapshotTransform;
                        SnapshotTransform userChoiceTransform = this.TransformFromString((string) this.cameraTransform.SelectedItem);
                        this.selectedDevice.SnapshotTransform = userChoiceTransform;

                        //  this call is expensive, get image before setting property
                        Image image = null; 
                        image = DeviceControl.Instance.GetUpdatedSnapshot(this.selectedDevice);
                        this.selectedDevice.SnapshotTransform = priorTransform;

                        // Only a non-null image commits the change: the snapshot is stored,
                        // communication success is recorded, the chosen transform is kept, the
                        // picture box is updated and SnapshotUpdated becomes true. A null image
                        // leaves the device's transform and snapshot as they were.
                        if (image != null)
                        {
                            this.selectedDevice.Snapshot = image;
                            this.selectedDevice.CommunicationSuccessful();
                            this.selectedDevice.SnapshotTransform = userChoiceTransform;
                            this.pictureBox1.Image = this.selectedDevice.Snapshot;
                            this.snapshotUpdated = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    DiagnosticHelper.ReportException(e, "in UpdateSnapshot");
                }
            }
        }

        /// <summary>
        /// Validates the friendly name
        /// </summary>
        /// <returns>true if valid</returns>
        private bool ValidateFriendlyName()
        {
            // False is returned only after a failed check, and each failed check has already shown
            // a message box.
            bool nameIsValid = true;
            try
            {
                // remove leading and trailing white space characters
                this.deviceNameBox.Text = this.deviceNameBox.Text.Trim();
                
                // Device types that are neither ONVIF nor Melralin skip validation, and any trimmed
                // name is accepted.
                if (DeviceType.Onvif == this.selectedDevice.DeviceType)
                {
                    // The name must start with a letter, followed by up to 61 letters, digits,
                    // hyphens, underscores, slashes or whitespace, then an optional last character
                    // from the same set minus whitespace. That allows 1 + 61 + 1 = 63 characters,
                    // matching MaxADOnvifNameLength. "Lobby Cam-2" passes, while "2nd Cam" fails
                    // on its first character.
                    string namingPattern = @"^[a-zA-Z]{1}[-a-zA-Z0-9_/\s]{0,61}[-a-zA-Z0-9_/]{0,1}$";
                    Regex namingRegex = new Regex(namingPattern, RegexOptions.IgnoreCase);
                    // Length is checked before the pattern, so an empty or over-long name gets the
                    // length message rather than the characters message.
                    if (String.IsNullOrEmpty(this.deviceNameBox.Text) || MaxADOnvifNameLength < this.deviceNameBox.Text.Length)
                    {
                        MessageBox.Show(Properties.Resources.ERROR_FRIENDLY_NAME_INCORRECT_LENGTH, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                        nameIsValid = false;
                    }
                    else if (!namingRegex.IsMatch(this.deviceNameBox.Text))
                    {
                        MessageBox.Show(Properties.Resources.ERROR_INVALID_FRIENDLY_NAME_CHARACTERS, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                        nameIsValid = false;
                    }
                }
                else if (DiscoveryHelper.IsMelralinDevice(this.selectedDevice.DeviceType))
                {
                    // Melralin names allow only letters and digits, up to 15 characters. MelralinH
                    // also allows hyphens, up to 30, and gets its own length message. "Gate-01" is
                    // rejected for other Melralin types but accepted for H.
                    string regexString = "^[a-zA-Z0-9]{0,15}$"; //M
                    int melralinNameMaxLength = MaxMelralinNameLength;
                    if (DeviceType.MelralinH == this.selectedDevice.DeviceType)
                    {
                        regexString = "^[a-zA-Z0-9-]{0,30}$";
                        melralinNameMaxLength = MaxMelralinHNameLength;
                    }
                    Regex melralinDeviceNamePattern = new Regex(regexString, RegexOptions.IgnoreCase);
                    if (String.IsNullOrEmpty(this.deviceNameBox.Text) || melralinNameMaxLength < this.deviceNameBox.Text.Length)
                    {
                        string messageText = Properties.Resources.ERROR_FRIENDLY_NAME_INCORRECT_LENGTH_MELRALIN;
                        if (DeviceType.MelralinH == this.selectedDevice.DeviceType)
                        {
                            messageText = Properties.Resources.ERROR_FRIENDLY_NAME_INCORRECT_LENGTH_APPROH;
                        }
                        MessageBox.Show(messageText, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                        nameIsValid = false;
                    }
                    else if (!melralinDeviceNamePattern.IsMatch(this.deviceNameBox.Text))
                    {
                        MessageBox.Show(Properties.Resources.ERROR_INVALID_FRIENDLY_NAME_CHARACTERS_MELRALIN, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                        nameIsValid = false;
                    }
                }
            }
            catch (Exception exception)
            {
                DiagnosticHelper.ReportException(exception, "in ValidateFriendlyName");
            }
            return nameIsValid;
        }

        /// <summary>
        /// Maps each transform to its localized label, the inverse of TransformFromString. Unlisted
        /// values show as None.
        /// </summary>
        private string StringFromTransform(SnapshotTransform transform)
        {
            switch (transform)
            {
                case SnapshotTransform.None: return Properties.Resources.PROPERTIES_FORM_TRANSFORM_NONE;
                case SnapshotTransform.FlipHorizontal: return Properties.Resources.PROPERTIES_FORM_TRANSFORM_FLIP_HORIZONTAL;
                case SnapshotTransform.FlipVertical: return Properties.Resources.PROPERTIES_FORM_TRANSFORM_FLIP_VERTICAL;
                case SnapshotTransform.Rotate180: return Properties.Resources.PROPERTIES_FORM_TRANSFORM_ROTATE_180;
            }

            return Properties.Resources.PROPERTIES_FORM_TRANSFORM_NONE;
        }

        /// <summary>
        /// Compares with Equals, so the label must match exactly, including case. A null, empty or
        /// unrecognized label maps to None.
        /// </summary>
        private SnapshotTransform TransformFromString(string transformName)
        {
            if (String.IsNullOrEmpty(transformName))
            {
                return SnapshotTransform.None;
            }

            if (transformName.Equals(Properties.Resources.PROPERTIES_FORM_TRANSFORM_NONE))
            {
                return SnapshotTransform.None;
            }
            else if (transformName.Equals(Properties.Resources.PROPERTIES_FORM_TRANSFORM_FLIP_HORIZONTAL))
            {
                return SnapshotTransform.FlipHorizontal;
            }
            else if (transformName.Equals(Properties.Resources.PROPERTIES_FORM_TRANSFORM_FLIP_VERTICAL))
            {
                return SnapshotTransform.FlipVertical;
            }
            else if (transformName.Equals(Properties.Resources.PROPERTIES_FORM_TRANSFORM_ROTATE_180))
            {
                return SnapshotTransform.Rotate180;
            }
            else
            {
                return SnapshotTransform.None;
            }
        }


        #region Event Handlers

        /// <summary>
        /// Closing discards any unapplied name edit, since only ApplyChanges writes to the device.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // NOTE: There is no need for specific Cancel logic as this form does not persist, a new one happens each time it appears.
            this.Close();
        }

        /// <summary>
        /// The form stays open when applying fails, so the user can correct the name and try again.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (ApplyChanges())
            {
                this.Close();
            }
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            // The result is not needed here, because every failure path in ApplyChanges already
            // shows a message box.
            ApplyChanges();
        }

        /// <summary>
        /// Writes the changes to the devce
        /// </summary>
        private bool ApplyChanges()
        {
            // Returns true when there was nothing to apply or the device accepted the new name. On
            // success the Apply button, the flag and DeviceName are updated so the form matches
            // the device. A failed validation or a rejected name leaves nameChanged set, so Apply
            // stays available.
            bool success = false;
            try
            {
                if (this.nameChanged)
                {
                    if (ValidateFriendlyName())
                    {
                        if (DeviceControl.Instance.SetFriendlyName(this.selectedDevice, deviceNameBox.Text))
                        {
                            success = true;
                            this.applyButton.Enabled = false;
                            this.nameChanged = false;
                            this.selectedDevice.DeviceName = this.deviceNameBox.Text;
                        }
                        else
                        {
                            //  Error during the call.
                            MessageBox.Show(Properties.Resources.ERROR_SETTING_FRIENDLY_NAME, Properties.Resources.ERROR_MESSAGE_TITLE);
                        }
                    }
                }
                else
                {
                    //  No change made.
                    success = true;
                }
            }
            catch (Exception exception)
            {
                DiagnosticHelper.ReportException(exception, "while Setting Friendly Name");
                MessageBox.Show(Properties.Resources.ERROR_SETTING_FRIENDLY_NAME + " " + exception.Message, Properties.Resources.ERROR_MESSAGE_TITLE);
            }
            return success;
        }

        private void deviceNameBox_TextChanged(object sender, EventArgs e)
        {
            // Fires for any Text change, including the writes in AddOrUpdateAllLines and the trim
            // in ValidateFriendlyName, which is why the fill resets the flag afterwards.
            this.nameChanged = true;
            this.applyButton.Enabled = true;
        }

        private void refreshSnapshotButton_Click(object sender, EventArgs e)
        {
            // Uses the current transform selection; the property rows are not re-read.
            UpdateSnapshot();
        }

        private void refreshPropertiesButton_Click(object sender, EventArgs e)
        {
            using (SpinCursor spinCursor = new SpinCursor())
            {
                // Every row is first reset to white. AddOrUpdateAllLines then recolours only rows
                // whose text or tooltip changes, plus a large-skew sync row, so changed values
                // stand out after a refresh.
                foreach (var item in this.deviceInfoListView.Items)
                {
                    ((ListViewItem) item).BackColor = Color.White;
                }

                DateTime start = DateTime.Now;
                // The device is marked as informed and as communicating only when UpdateDeviceInfo
                // succeeds, but the list is refilled either way.
                if (DeviceControl.Instance.UpdateDeviceInfo(this.selectedDevice))
                {
                    this.selectedDevice.CommunicationSuccessful();
                    this.selectedDevice.InformationObtained = true;
                }
                // The elapsed time and device text are logged to both the debug trace and syslog.
                Dbg.InfoTrace(Dbg.TraceLevel.High, "UpdateDevice: {0} : {1}", DateTime.Now - start, this.selectedDevice.ToString());
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Informational, "UpdateDevice: {0} : {1}", DateTime.Now - start, this.selectedDevice.ToString());

                AddOrUpdateAllLines();
            }
        }
        #endregion
    }
}
