/*
 * Runs a modal maintenance dialog over a device list supplied by the caller. A list view shows
 * each device with a status column, and the tab pages act on the selected device or on all of
 * them: identity and hostname, IPv4 or IPv6 addressing, factory reset and reboot, firmware upload,
 * and transfer of backups, logs and support files. Each action finds its target through
 * GetSelectedDevice, passes the work to DeviceControl.Instance or to HTTP and ONVIF helpers, and
 * reports progress in the status column through SetListItemStatus. UpdateTabControls runs on every
 * selection or tab change and is the one place that fills and enables each tab's controls from the
 * first selected device; it also swaps the IPv4 and IPv6 network pages in and out of a single
 * slot. Successful changes set Modified, and set ModifiedNetwork where addresses may move;
 * operations that restart a device start a one-second timer that fills a progress bar and then
 * clears every status.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using DiscoveryTool.Properties;
using TORLEVO.Enterprise;
using OnvifClient = TORLEVO.Enterprise.OnvifClient;

namespace DiscoveryTool
{
    public partial class MaintenanceForm : Form
    {
        /// <summary>
        /// The caller's own list, held by reference. The apply-to-all network path passes this same
        /// list on, and SetNetwork writes new addresses and settings back into its Device objects.
        /// </summary>
        private List<Device> allDevices;
        /// <summary>
        /// Holds the tab pages in the order they had in the tab control at load, captured before
        /// the IPv6 page is taken out.
        /// </summary>
        private List<TabPage> originalOrder;
        /// <summary>
        /// Child index of the IPv4 network page at load. UpdateTabControls reinserts whichever
        /// network page suits the selected device at this position, so either page appears in the
        /// same place.
        /// </summary>
        private int networkTabIndex;

        /// <summary>
        /// Set by any device change that succeeded, including the start of a firmware upload. The
        /// caller can read it after the dialog closes.
        /// </summary>
        public bool Modified { get; private set; }
        /// <summary>
        /// Set only by a network apply that worked, a hard reset, or a soft reset of a
        /// MelralinDevice whose IsMSeries is true.
        /// </summary>
        public bool ModifiedNetwork { get; private set; }

        /// <summary>
        /// Takes the device list without copying it. An empty list is accepted here and rejected
        /// only in the Load handler.
        /// </summary>
        public MaintenanceForm(List<Device> list)
        {
            InitializeComponent();

            // Runs on the controls that InitializeComponent has just built, so it has to come
            // after that call.
            Program.ApplyCultureInfo(this);

            this.allDevices = list;
            // Starts with the timer stopped and the progress bar and label hidden. The status
            // clear inside finds no rows yet, because the list view is filled only at load.
            this.HideProgressTimer();
        }

        private void MaintenanceForm_Load(object sender, EventArgs e)
        {
            // With no devices there is nothing to show or select, so the form reports the error
            // and closes before any control is filled.
            if (this.allDevices.Count == 0)
            {
                MessageBox.Show(Resources.MAINTENANCE_MUST_SELECT_DEVICES, Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Close();
                return;
            }

            // The list view is filled first because UpdateTabControls below needs at least one
            // row, and it selects row 0 when nothing is selected.
            this.UpdateDeviceList();

            this.identityTab.Select();

            // Setting these radio buttons raises their CheckedChanged handlers wherever the value
            // actually changes, and those handlers set the enabled state of the address fields.
            // With DHCP chosen, every static address, mask, gateway and DNS field ends up
            // disabled. The designer already checks setAllDevicesControl, so that line raises no
            // event.
            this.setIpOnlyControl.Checked = true;
            this.useDhcpControl.Checked = true;
            this.setAllDevicesControl.Checked = true;

            // With a single device there is no choice between all and selected, so both scope
            // buttons are greyed out while all-devices stays checked.
            if (this.allDevices.Count == 1)
            {
                this.setAllDevicesControl.Enabled = false;
                this.setSelectedControl.Enabled = false;
            }

            // Remember the original tab order
            originalOrder = new List<TabPage>();

            // Walks the tab control's children, all of which are TabPages here, and logs each
            // page's child index and list position for tracing.
            for (int i = 0; i < this.tabControl.Controls.Count; i += 1)
            {
                TabPage tabPage = (TabPage)this.tabControl.Controls[i];

                this.originalOrder.Add(tabPage);

                Dbg.DebugTrace("tabControl.Controls[{0}].Name       = {1}", i, tabPage.Name);
                Dbg.DebugTrace("tabControl.Controls[{0}].ChildIndex = {1}", i, tabControl.Controls.GetChildIndex(tabPage));
                Dbg.DebugTrace("tabControl.Controls[{0}].IndexOf    = {1}", i, tabControl.Controls.IndexOf(tabPage));
            }

            // The IPv4 page's slot is captured before the IPv6 page is removed, so both network
            // pages can later share that one slot, one at a time.
            this.networkTabIndex = tabControl.Controls.GetChildIndex(networkTab);
            this.tabControl.Controls.Remove(networkv6Tab);

            // Fills the selected tab for the first device; UpdateTabControls selects row 0 when
            // nothing is selected.
            this.UpdateTabControls();
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it and returns OK from ShowDialog. The
            // wait cursor is set first so that it shows while the form goes away.
            Cursor.Current = Cursors.WaitCursor;

            this.DialogResult = DialogResult.OK;
        }

        private void deviceListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Builds a comma-joined list of the selected indices for the trace, for example "0, 2"
            // when rows 0 and 2 are selected.
            ListView.SelectedIndexCollection selected = this.deviceListView.SelectedIndices;
            String items = String.Empty;

            if (null != selected)
                foreach (int index in selected)
                {
                    if (false == String.IsNullOrEmpty(items))
                        items += ", ";

                    items += index.ToString();
                }

            DiagnosticHelper.WriteLine("{0}: debug: SelectedIndexChanged: {1}", DiagnosticHelper.CurrentLocation, items);

            // Only a non-empty selection refreshes the tabs. An event that leaves nothing selected
            // is ignored here, so UpdateTabControls does not select row 0 in its place.
            if (false == String.IsNullOrEmpty(items))
                this.UpdateTabControls();
        }

        private void tabControl_TabIndexChanged(object sender, EventArgs e)
        {
            // Both tab events refresh in the same way. UpdateTabControls acts only on the page
            // that is selected at that moment.
            DiagnosticHelper.WriteLine("{0}: debug: TabIndexChanged: {1}", DiagnosticHelper.CurrentLocation, this.tabControl.TabIndex);
            this.UpdateTabControls();
        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            DiagnosticHelper.WriteLine("{0}: debug: TabSelectedIndexChanged: {1}", DiagnosticHelper.CurrentLocation, this.tabControl.SelectedIndex);

            this.UpdateTabControls();
        }

        /// <summary>
        /// Reads the hostname back from the selected device, after first bringing its stored
        /// credentials up to date.
        /// </summary>
        private void refreshIdentityButton_Click(object sender, EventArgs e)
        {
            // Clears the status column of every row before this operation writes its own status.
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();

            if (null == selectedDevice)
                return;

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                DeviceControl deviceControl = DeviceControl.Instance;

                //
                // First, determine the security settings of the device
                //
                SecurityType securityType;
                UserInfo userInfo;
                DeviceInfoSummary deviceSummary;
                // Credentials are replaced only when the detected security type differs from the
                // stored one, so a device whose type is unchanged keeps its current username and
                // password. If detection fails, the stored values are kept and the hostname is
                // still tried.
                if (deviceControl.DetermineSecurity(selectedDevice, out securityType, out userInfo, out deviceSummary))
                {
                    if (selectedDevice.SecurityType != securityType)
                    {
                        selectedDevice.SecurityType = securityType;
                        selectedDevice.Username = userInfo.Name;
                        selectedDevice.Password = userInfo.Password;
                    }
                }

                //
                // Second, try to fetch the Hostname
                //
                string hostname = deviceControl.GetHostname(selectedDevice);
                // A null or empty hostname counts as failure. The text box and the stored hostname
                // change only when a name comes back.
                if (false == String.IsNullOrEmpty(hostname))
                {
                    this.SetListItemStatus(selectedDevice, String.Empty);
                    hostnameControl.Text = hostname;
                    selectedDevice.Hostname = hostname;
                }
                else
                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_FAILURE);
            }
        }

        /// <summary>
        /// Writes the hostname text box to the selected device. This text box is the only editable
        /// field on the identity tab.
        /// </summary>
        private void setHostnameButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null == selectedDevice)
            {
                Dbg.ErrorTrace("no device selected!");
                return;
            }

            // An empty hostname is refused and focus returns to the box before the device is
            // contacted.
            string newHostname = this.hostnameControl.Text;

            if (string.IsNullOrEmpty(newHostname))
            {
                MessageBox.Show(Resources.MAINTENANCE_NEED_HOSTNAME, Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                this.hostnameControl.Focus();
                return;
            }

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                DeviceControl deviceControl = DeviceControl.Instance;

                Dbg.DebugTrace("Calling SetHostname( {0}, {1}))", selectedDevice, newHostname);
                // On success the stored hostname follows the new value. On failure the text box is
                // reset to the stored hostname, so it shows what the device still has.
                bool success = deviceControl.SetHostname(selectedDevice, newHostname);

                if (success)
                {
                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_SUCCESS);
                    this.Modified = true;
                    selectedDevice.Hostname = newHostname;
                }
                else
                {
                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_FAILURE);
                    hostnameControl.Text = selectedDevice.Hostname;
                }
            }
        }

        /// <summary>
        /// Restores factory defaults on the selected device, passing false as the second argument
        /// to SystemFactoryDefault. softResetButton_Click follows the same path with true.
        /// </summary>
        private void hardResetButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
            {
                // start the whole thing with the spinning cursor
                using (SpinCursor spin = new SpinCursor())
                {
                    DeviceControl deviceControl = DeviceControl.Instance;

                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                    bool didOkay = false;
                    didOkay = deviceControl.SystemFactoryDefault(selectedDevice, false);

                    // The row shows rebooting rather than success, because a device that accepted
                    // the reset restarts.
                    this.SetListItemStatus(selectedDevice, didOkay ? Resources.MAINTENANCE_STATUS_REBOOTING : Resources.MAINTENANCE_STATUS_FAILURE);

                    // After a hard reset both flags are raised for every device, and the progress
                    // timer starts its count of 120 one-second ticks.
                    if (didOkay)
                    {
                        this.Modified = true;
                        this.ModifiedNetwork = true;
                        this.StartProgressTimer();
                    }
                }
            }
        }

        private void softResetButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
            {
                // start the whole thing with the spinning cursor
                using (SpinCursor spin = new SpinCursor())
                {
                    DeviceControl deviceControl = DeviceControl.Instance;

                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                    bool didOkay = deviceControl.SystemFactoryDefault(selectedDevice, true);

                    this.SetListItemStatus(selectedDevice, didOkay ? Resources.MAINTENANCE_STATUS_REBOOTING : Resources.MAINTENANCE_STATUS_FAILURE);

                    if (didOkay)
                    {
                        this.Modified = true;
                        // After a soft reset, only a MelralinDevice whose IsMSeries is true also
                        // raises ModifiedNetwork. Any other device raises Modified alone.
                        if (selectedDevice is MelralinDevice && (selectedDevice as MelralinDevice).IsMSeries)
                            this.ModifiedNetwork = true;
                        this.StartProgressTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Reboots the selected device and always shows the result box, success or failure.
        /// </summary>
        private void rebootButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            string message;
            Device selectedDevice = this.GetSelectedDevice();
            bool didOkay = false;

            if (null != selectedDevice)
            {
                // start the whole thing with the spinning cursor
                using (SpinCursor spin = new SpinCursor())
                {
                    DeviceControl deviceControl = DeviceControl.Instance;

                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                    // SystemReboot returns the device's own text in message. That text is then
                    // wrapped in MAINTENANCE_REBOOT_RESULT together with the success or failure
                    // word.
                    didOkay = deviceControl.SystemReboot(selectedDevice, out message);

                    this.SetListItemStatus(selectedDevice, didOkay ? Resources.MAINTENANCE_STATUS_REBOOTING : Resources.MAINTENANCE_STATUS_FAILURE);

                    message = String.Format(Resources.MAINTENANCE_REBOOT_RESULT, didOkay ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE, message);
                }

                // The text can hold backslash sequences spelled out as two characters. These
                // become real line breaks and tabs, and a literal backslash-r is dropped, so
                // a\r\nb shows a on one line and b on the next.
                message = message.Replace("\\r", "").Replace("\\n", Environment.NewLine).Replace("\\t", "\t");

                // The result box appears after the spin cursor is disposed, and the timer starts
                // only once the user has dismissed it.
                MessageBox.Show(message, Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (didOkay)
                {
                    this.Modified = true;
                    this.StartProgressTimer();
                }
            }
        }

        // backup files
        private void getBackupFilesButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            // Fetches the device's backup files and saves them all as one XML file chosen by the
            // user.
            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
            {
                string message = String.Empty;

                // start the whole thing with the spinning cursor
                using (SpinCursor spin = new SpinCursor())
                {
                    DeviceControl deviceControl = DeviceControl.Instance;

                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                    // The collection header records the device's manufacturer, model and firmware
                    // version and the local retrieval time; restoreButton_Click logs these from
                    // the file later. GetSystemBackupFiles fills the file list itself through its
                    // out argument.
                    DeviceNamedFileCollection fileCollection = new DeviceNamedFileCollection();
                    fileCollection.Manufacturer = selectedDevice.Manufacturer;
                    fileCollection.Model = selectedDevice.Model;
                    fileCollection.FirmwareVersion = selectedDevice.FirmwareVersion;
                    fileCollection.RetrievalDateTime = DateTime.Now;
                    bool didOkay = deviceControl.GetSystemBackupFiles(selectedDevice, out fileCollection.Files, out message);

                    this.SetListItemStatus(selectedDevice, didOkay ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);

                    // The save dialog is offered only when the call worked and returned at least
                    // one file. A successful call with zero files only sets the status and shows
                    // any message.
                    if ((didOkay) && (0 != fileCollection.Files.Length))
                    {
                        // The sortable time pattern yyyy-MM-ddTHH:mm:ss becomes
                        // yyyy-MM-dd_HH-mm-ss. The suggested name is the device name, an
                        // underscore, that stamp and .xbk.
                        string stamp = DateTime.Now.ToString("s").Replace(":", "-").Replace("T", "_");
                        SaveFileDialog dialog = new SaveFileDialog();
                        dialog.FileName = String.Format("{0}_{1}.xbk", selectedDevice.DeviceName, stamp);
                        dialog.RestoreDirectory = true;
                        dialog.Filter = Resources.MAINTENANCE_SAVE_BACKUP_FILTER;
                        dialog.FilterIndex = 1;
                        dialog.OverwritePrompt = true;
                        dialog.AddExtension = true;
                        // Suggests a Backup Files folder under the user's documents path and
                        // creates it when it is missing. A failure to create it is traced and sent
                        // to syslog but does not stop the save.
                        dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Backup Files");
                        try
                        {
                            if (false == Directory.Exists(dialog.InitialDirectory))
                                Directory.CreateDirectory(dialog.InitialDirectory);
                        }
                        catch (Exception ex)
                        {
                            Dbg.ReportException(ex, "creating {0}", dialog.InitialDirectory);
                            SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Error, "{0}: {1}: {2}", ex.GetType().Name, ex.Message, dialog.InitialDirectory);
                        }

                        // Cancelling returns straight out of the method from inside the
                        // spin-cursor block, so the message box at the end is not reached.
                        if (DialogResult.OK != dialog.ShowDialog())
                            return;

                        // The folder picked in the dialog is created if it does not exist. If that
                        // fails, a line is added to the message and the save below is still tried.
                        string fileDirectory = Path.GetDirectoryName(dialog.FileName);
                        if (false == String.IsNullOrEmpty(fileDirectory) && false == Directory.Exists(fileDirectory))
                        {
                            try
                            {
                                Directory.CreateDirectory(fileDirectory);
                            }
                            catch (Exception ex)
                            {
                                DiagnosticHelper.ReportException(ex);
                                message += Environment.NewLine;
                                message += String.Format(Resources.MAINTENANCE_ERROR_CREATING, fileDirectory);
                            }
                        }

                        try
                        {
                            // serialize to fileName
                            FileStream stream = File.Create(dialog.FileName, 10240, FileOptions.RandomAccess);
                            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceNamedFileCollection));
                            xmlSerializer.Serialize(stream, fileCollection);
                            stream.Close();
                        }
                        catch (Exception ex)
                        {
                            DiagnosticHelper.ReportException(ex, "saving backup to: {0}", dialog.FileName);
                            message += Environment.NewLine;
                            message += String.Format(Resources.MAINTENANCE_ERROR_SAVING_BACKUP, dialog.FileName);
                        }
                    }
                }

                // Only a non-empty message is shown: the device's message plus any folder or save
                // errors appended above.
                if (!string.IsNullOrEmpty(message))
                    MessageBox.Show(message, Resources.GENERIC_MESSAGE_BOX_TITLE);
            }
        }

        // restore files
        private void restoreButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            // The backup file is chosen before the device is resolved. With several rows and none
            // selected, the file dialog still appears first and the need-device message follows
            // it.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Resources.MAINTENANCE_SAVE_BACKUP_FILTER;
            dialog.FilterIndex = 1;
            dialog.RestoreDirectory = true;
            dialog.AddExtension = true;
            dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Backup Files");
            try
            {
                if (false == Directory.Exists(dialog.InitialDirectory))
                    Directory.CreateDirectory(dialog.InitialDirectory);
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex, "creating {0}", dialog.InitialDirectory);
                SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Error, "{0}: {1}: {2}", ex.GetType().Name, ex.Message, dialog.InitialDirectory);
            }

            // Cancelling the dialog ends the restore before any device is contacted.
            if (DialogResult.OK != dialog.ShowDialog())
                return;

            string fileName = dialog.FileName;

            Device selectedDevice = this.GetSelectedDevice();
            DeviceControl deviceControl = DeviceControl.Instance;

            if (null != selectedDevice)
            {
                DiagnosticHelper.WriteLine("{0}: debug: selectedDevice is:", DiagnosticHelper.CurrentLocation);
                DiagnosticHelper.WriteLine(".Manufacturer      : {0}", selectedDevice.Manufacturer);
                DiagnosticHelper.WriteLine(".Model             : {0}", selectedDevice.Model);
                DiagnosticHelper.WriteLine(".FirmwareVersion   : {0}", selectedDevice.FirmwareVersion);

                bool didOkay = false;
                string message = String.Empty;
                string moreMessage = String.Empty;

                // start the whole thing with the spinning cursor
                using (SpinCursor spin = new SpinCursor())
                {
                    this.SetListItemStatus(selectedDevice, Resources.MAINTENANCE_STATUS_PENDING);

                    DeviceNamedFileCollection deviceBackup = null;
                    try
                    {
                        // deserialize from fileName
                        FileStream stream = File.OpenRead(fileName);
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceNamedFileCollection));
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Prohibit;
                        settings.XmlResolver = null;
                        using (XmlReader reader = XmlReader.Create(stream, settings))
                            deviceBackup = (DeviceNamedFileCollection)xmlSerializer.Deserialize(reader);
                        stream.Close();

                        DiagnosticHelper.WriteLine("{0}: debug: loading BackupFile from {1}", DiagnosticHelper.CurrentLocation, fileName);
                        DiagnosticHelper.WriteLine(".Manufacturer      : {0}", deviceBackup.Manufacturer);
                        DiagnosticHelper.WriteLine(".Model             : {0}", deviceBackup.Model);
                        DiagnosticHelper.WriteLine(".FirmwareVersion   : {0}", deviceBackup.FirmwareVersion);
                        DiagnosticHelper.WriteLine(".RetrievalDateTime : {0}", deviceBackup.RetrievalDateTime.ToString("s"));
                        DiagnosticHelper.WriteLine(".Files.Size        : {0}", deviceBackup.Files.Length);
                        // Logs each stored file's name, id, type, options and data length, so a
                        // restore can be traced file by file.
                        for (int i = 0; i < deviceBackup.Files.Length; i++)
                        {
                            DiagnosticHelper.WriteLine(".Files[{0}].FileName      : {1}", i, deviceBackup.Files[i].FileName);
                            DiagnosticHelper.WriteLine(".Files[{0}].FileId        : {1}", i, deviceBackup.Files[i].FileId);
                            DiagnosticHelper.WriteLine(".Files[{0}].FileType      : {1}", i, deviceBackup.Files[i].FileType);
                            DiagnosticHelper.WriteLine(".Files[{0}].FileOptions   : {1}", i, deviceBackup.Files[i].FileOptions);
                            DiagnosticHelper.WriteLine(".Files[{0}].FileData.Size : {1}", i, deviceBackup.Files[i].FileData.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be read or parsed leaves deviceBackup null. The error
                        // line goes into moreMessage, which is kept apart from the message that
                        // the restore call assigns through its out argument.
                        DiagnosticHelper.ReportException(ex, "loading BackupFile from : {0}", fileName);
                        moreMessage += Environment.NewLine;
                        moreMessage += String.Format(Resources.MAINTENANCE_ERROR_LOADING_BACKUP, fileName);
                    }

                    // The restore call runs even after a load failure, with deviceBackup still
                    // null. Its result alone decides the status and the Modified flag.
                    didOkay = deviceControl.RestoreSystemBackupFiles(selectedDevice, deviceBackup, out message);

                    this.SetListItemStatus(selectedDevice, didOkay ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);
                }

                // The device message comes first, then any load error. Both are shown together
                // when either is non-empty.
                if (!string.IsNullOrEmpty(message + moreMessage))
                    MessageBox.Show(message + moreMessage, Resources.GENERIC_MESSAGE_BOX_TITLE);

                if (didOkay)
                    this.Modified = true;
            }
        }

        /// <summary>
        /// System and access logs share FetchAndSaveLogFile; the boolean argument selects the
        /// access log.
        /// </summary>
        private void getSystemLogButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
                this.FetchAndSaveLogFile(selectedDevice, false);
        }

        private void getAccessLogButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
                this.FetchAndSaveLogFile(selectedDevice, true);
        }

        /// <summary>
        /// Support information follows the same fetch-then-save pattern through
        /// FetchAndSaveSupportFile.
        /// </summary>
        private void getSupportInformationButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            Device selectedDevice = this.GetSelectedDevice();
            if (null != selectedDevice)
                this.FetchAndSaveSupportFile(selectedDevice);
        }

        /// <summary>
        /// CheckedChanged fires for both the button that was unchecked and the one that was
        /// checked, so each radio handler acts only when its own button is checked. Applying to all
        /// devices shows the upper end of the address range, and enables it only when a static
        /// address is chosen.
        /// </summary>
        private void setAllDevicesControl_CheckedChanged(object sender, EventArgs e)
        {
            if (setAllDevicesControl.Checked)
            {
                this.netTabToLabel.Visible = true;
                this.ipAddressControlMax.Visible = true;
                this.netTabToLabel.Enabled = this.useStaticControl.Checked;
                this.ipAddressControlMax.Enabled = this.useStaticControl.Checked;
            }
        }

        /// <summary>
        /// Applying to one device needs a single address, so the range end and its label are
        /// hidden.
        /// </summary>
        private void setSelectedControl_CheckedChanged(object sender, EventArgs e)
        {
            if (setSelectedControl.Checked)
            {
                this.netTabToLabel.Visible = false;
                this.ipAddressControlMax.Visible = false;
            }
        }

        /// <summary>
        /// With DHCP there is nothing to type: the address range and the whole mask, gateway and
        /// DNS group are disabled.
        /// </summary>
        private void useDhcpControl_CheckedChanged(object sender, EventArgs e)
        {
            if (useDhcpControl.Checked)
            {
                this.ipAddressControlMin.Enabled = false;
                this.netTabToLabel.Enabled = false;
                this.ipAddressControlMax.Enabled = false;

                this.ipOtherGroup.Enabled = false;
                this.setAllFieldsControl.Enabled = false;
                this.setIpOnlyControl.Enabled = false;
                this.subnetMaskControl.Enabled = false;
                this.ipGatewayControl.Enabled = false;
                this.dnsServerControl.Enabled = false;
            }
        }

        /// <summary>
        /// Static addressing always enables the start address. It enables the range end only when
        /// all devices are targeted, and the mask, gateway and DNS fields only when all fields are
        /// to be set rather than the address alone.
        /// </summary>
        private void useStaticControl_CheckedChanged(object sender, EventArgs e)
        {
            if (useStaticControl.Checked)
            {
                this.ipAddressControlMin.Enabled = true;
                this.netTabToLabel.Enabled = this.setAllDevicesControl.Checked;
                this.ipAddressControlMax.Enabled = this.setAllDevicesControl.Checked;

                this.ipOtherGroup.Enabled = true;
                this.setAllFieldsControl.Enabled = true;
                this.setIpOnlyControl.Enabled = true;
                this.subnetMaskControl.Enabled = this.setAllFieldsControl.Checked;
                this.ipGatewayControl.Enabled = this.setAllFieldsControl.Checked;
                this.dnsServerControl.Enabled = this.setAllFieldsControl.Checked;
            }
        }

        /// <summary>
        /// Setting all fields enables mask, gateway and DNS only under static addressing; under
        /// DHCP they stay disabled.
        /// </summary>
        private void setAllFieldsControl_CheckedChanged(object sender, EventArgs e)
        {
            if (setAllFieldsControl.Checked)
            {
                this.subnetMaskControl.Enabled = this.useStaticControl.Checked;
                this.ipGatewayControl.Enabled = this.useStaticControl.Checked;
                this.dnsServerControl.Enabled = this.useStaticControl.Checked;
            }
        }

        /// <summary>
        /// In address-only mode the device's mask, gateway and DNS are not sent, so their fields
        /// are disabled.
        /// </summary>
        private void setIpOnlyControl_CheckedChanged(object sender, EventArgs e)
        {
            if (setIpOnlyControl.Checked)
            {
                this.subnetMaskControl.Enabled = false;
                this.ipGatewayControl.Enabled = false;
                this.dnsServerControl.Enabled = false;
            }
        }

        /// <summary>
        /// The mask text is validated before anything else. An invalid mask leaves the status
        /// column as it was and contacts no device.
        /// </summary>
        private void networkApplyButton_Click(object sender, EventArgs e)
        {
            if (!DiscoveryHelper.ValidateSubnetMask(subnetMaskControl.Text))
            {
                MessageBox.Show(Resources.IP_ADDRESS_INVALID_SUBNET_MASK, Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            this.SetListItemStatus(String.Empty);

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                List<Device> theList = new List<Device>();
                // All-devices scope passes on the form's own device list. Otherwise only the
                // selected device is used, and GetSelectedDevice has already told the user when
                // there is none.
                if (setAllDevicesControl.Checked)
                    theList = allDevices;
                else
                {
                    Device selectedDevice = this.GetSelectedDevice();
                    if (null == selectedDevice)
                        return;
                    theList.Add(selectedDevice);
                }

                bool rebootingFlag = false;
                // The list overload of SetNetwork assigns consecutive addresses and reports
                // whether any device took its change. The timer starts only when some device
                // reported that it is rebooting.
                if (SetNetwork(theList, out rebootingFlag))
                {
                    this.Modified = true;
                    this.ModifiedNetwork = true;
                    if (rebootingFlag)
                        this.StartProgressTimer();
                }
            }
        }

        /// <summary>
        /// Takes no action when checked. The IPv6 scope is read directly by
        /// ipv6NetworkApplyButton_Click and UpdateTabControls.
        /// </summary>
        private void ipv6SetAllDevicesControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6SetAllDevicesControl.Checked)
            {
            }
        }

        private void ipv6SetSelectedControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6SetSelectedControl.Checked)
            {
            }
        }

        /// <summary>
        /// Mirrors useDhcpControl_CheckedChanged for the IPv6 page: the start address, its label
        /// and the whole mask, gateway and DNS group are disabled.
        /// </summary>
        private void ipv6UseDhcpControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6UseDhcpControl.Checked)
            {
                this.ipv6AddressControlMin.Enabled = false;
                this.ipv6AndFollowingLabel.Enabled = false;

                this.ipv6OtherGroup.Enabled = false;
                this.ipv6SetAllFieldsControl.Enabled = false;
                this.ipv6SetIpOnlyControl.Enabled = false;
                this.ipv6SubnetMaskControl.Enabled = false;
                this.ipv6GatewayControl.Enabled = false;
                this.ipv6DnsServerControl.Enabled = false;
            }
        }

        /// <summary>
        /// Mirrors the IPv4 static handler. The IPv6 page has no range end, so only the
        /// and-following label depends on the all-devices scope.
        /// </summary>
        private void ipv6UseStaticControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6UseStaticControl.Checked)
            {
                this.ipv6AddressControlMin.Enabled = true;
                this.ipv6AndFollowingLabel.Enabled = this.ipv6SetAllDevicesControl.Checked;

                this.ipv6OtherGroup.Enabled = true;
                this.ipv6SetAllFieldsControl.Enabled = true;
                this.ipv6SetIpOnlyControl.Enabled = true;
                this.ipv6SubnetMaskControl.Enabled = this.ipv6SetAllFieldsControl.Checked;
                this.ipv6GatewayControl.Enabled = this.ipv6SetAllFieldsControl.Checked;
                this.ipv6DnsServerControl.Enabled = this.ipv6SetAllFieldsControl.Checked;
            }
        }

        /// <summary>
        /// Enables the IPv6 mask, gateway and DNS boxes only under static addressing.
        /// </summary>
        private void ipv6SetAllFieldsControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6SetAllFieldsControl.Checked)
            {
                this.ipv6SubnetMaskControl.Enabled = this.ipv6UseStaticControl.Checked;
                this.ipv6GatewayControl.Enabled = this.ipv6UseStaticControl.Checked;
                this.ipv6DnsServerControl.Enabled = this.ipv6UseStaticControl.Checked;
            }
        }

        /// <summary>
        /// IPv6 address-only mode disables the boxes whose values would not be sent.
        /// </summary>
        private void ipv6SetIpOnlyControl_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ipv6SetIpOnlyControl.Checked)
            {
                this.ipv6SubnetMaskControl.Enabled = false;
                this.ipv6GatewayControl.Enabled = false;
                this.ipv6DnsServerControl.Enabled = false;
            }
        }

        /// <summary>
        /// Follows the same flow as the IPv4 apply but without the mask check. SetNetwork reads the
        /// IPv6 controls when the first device's address is not IPv4.
        /// </summary>
        private void ipv6NetworkApplyButton_Click(object sender, EventArgs e)
        {
            this.SetListItemStatus(String.Empty);

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                List<Device> theList = new List<Device>();
                if (this.ipv6SetAllDevicesControl.Checked)
                    theList = this.allDevices;
                else
                {
                    Device selectedDevice = this.GetSelectedDevice();
                    if (null == selectedDevice)
                        return;
                    theList.Add(selectedDevice);
                }

                bool rebootingFlag = false;
                if (this.SetNetwork(theList, out rebootingFlag))
                {
                    this.Modified = true;
                    this.ModifiedNetwork = true;
                    if (rebootingFlag)
                        this.StartProgressTimer();
                }
            }
        }

        /// <summary>
        /// Only fills in the file path; nothing is checked until an upload button is pressed.
        /// </summary>
        private void firmwareBrowseButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = Properties.Resources.FIRMWARE_UPGRADE_FILE_TYPES;
            openFileDialog.Title = Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE;

            if (DialogResult.OK == openFileDialog.ShowDialog())
                this.firmwareFile.Text = openFileDialog.FileName;
        }

        /// <summary>
        /// Uploads on the UI thread. The path must name an existing file; each target is then
        /// processed in turn, and every exception becomes a message line instead of ending the
        /// loop.
        /// </summary>
        private void uploadFirmwareButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.firmwareFile.Text))
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE, DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            if (!File.Exists(this.firmwareFile.Text))
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE, DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            // Modified is raised as soon as the file checks pass, whether or not any device
            // accepts the upload.
            this.Modified = true;

            string total_message = String.Empty;

            // With uploadToSelected checked, only the selected device is tried. Otherwise every
            // device in the form's list is tried, in list order.
            if (this.uploadToSelected.Checked)
            {
                Device selectedDevice = this.GetSelectedDevice();
                if (null != selectedDevice)
                {
                    try
                    {
                        this.uploadToDevice(selectedDevice, false, out total_message);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "in upgrade firmware: {0}", selectedDevice);
                        total_message = String.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                    }
                }
            }
            else
            {
                string message;
                foreach (Device device in allDevices)
                {
                    try
                    {
                        uploadToDevice(device, false, out message);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "in upgrade firmware: {0}", device);
                        message = String.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                    }

                    // Messages are joined with line breaks. A break is added only once
                    // total_message already holds text, so empty messages at the start leave no
                    // blank lines.
                    if (!string.IsNullOrEmpty(total_message))
                        total_message += Environment.NewLine;

                    total_message += message;
                }
            }

            if (!string.IsNullOrEmpty(total_message))
                MessageBox.Show(total_message, DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
        }

        /// <summary>
        /// Runs the upgrade on a background worker. The file checks and the Modified flag are
        /// handled on the UI thread before the worker starts.
        /// </summary>
        private void startFirmwareUploadButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.firmwareFile.Text))
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE, DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            if (!File.Exists(this.firmwareFile.Text))
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE, DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                return;
            }

            this.Modified = true;

            Thread threadForUpgrade = new Thread(new ThreadStart(() =>
            {
                string total_message = string.Empty;
                // The choice and the selection are read on the UI thread, which owns the controls.
                bool toSelected = false;
                Device selectedDevice = null;
                // Invoke blocks the worker until the UI thread has read the scope and the
                // selection. GetSelectedDevice may show a message box on that thread and return
                // null.
                this.Invoke(new Action(() => { toSelected = this.uploadToSelected.Checked; selectedDevice = toSelected ? this.GetSelectedDevice() : null; }));
                if (toSelected)
                {
                    try
                    {
                        // uploadToDevice reaches SetListItemStatus, which hands itself to the UI
                        // thread when InvokeRequired is true, so status updates from this worker
                        // run on the thread that owns the list.
                        this.uploadToDevice(selectedDevice, true, out total_message);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "in start firmware upgrade: {0}", selectedDevice);
                        total_message = String.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                    }
                }
                else
                {
                    string message = string.Empty;

                    string tmp_IP_add = string.Empty;

                    // Tries every list view row in row order, using the row's Tag as the device;
                    // rows whose Tag is not a Device are skipped.
                    foreach (ListViewItem item in this.deviceListView.Items)
                    {
                        tmp_IP_add = string.Empty;
                        try
                        {
                            Device tmp_Device = item.Tag as Device;

                            if (tmp_Device != null)
                            {
                                // The address is captured before the upload so that a failure
                                // message can name the device.
                                tmp_IP_add = tmp_Device.IpAddress.ToString();

                                this.uploadToDevice(tmp_Device, true, out message);
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format("Firmware upgrade failed for device {0}. Error: {1}", tmp_IP_add, ex.Message.ToString()));

                            message = string.Format("Firmware upgrade failed for device {0}.", tmp_IP_add);
                        }

                        if (!string.IsNullOrEmpty(total_message))
                            total_message += Environment.NewLine;

                        total_message += message;
                    }

                    // The joined messages are shown from the worker thread, in a box that the form
                    // does not own.
                    if (!string.IsNullOrEmpty(total_message))
                        MessageBox.Show(total_message, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                }
            }));

            // Run as a background thread, so if we need to Exit Application, it would stop the firmware upgrade if it is in progress.
            threadForUpgrade.IsBackground = true;
            // Nothing waits for the thread. Results reach the user only through the status column
            // and the worker's message box.
            threadForUpgrade.Start();
        }

        /// <summary>
        /// Returns true only when the chosen upgrade path returns zero. useStart picks the start
        /// path, gated by the .HttpFirmwareUpgrade capability, over the plain path gated by
        /// .FirmwareUpgrade.
        /// </summary>
        private bool uploadToDevice(Device dev, bool useStart, out string message)
        {
            int result = -1;
            message = String.Empty;

            bool useOnvif = false;

            if (useStart)
                useOnvif = dev.Capability(".HttpFirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase);
            else
                useOnvif = dev.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase);

            // A device in auto-configuration mode that does not report the needed capability has
            // its capabilities read again first, so UpgradeDevice checks a fresh list. If that
            // refresh fails, the result stays -1 and the message says not supported. When the
            // device is not an OnvifDevice, the cast gives null, which GetCapabilitiesAndServices
            // reports as failure.
            if (dev.IsAutoConfigurationMode && !(useOnvif))
            {
                OnvifDevice deviceInfo = dev as OnvifDevice;
                if (GetCapabilitiesAndServices(deviceInfo) == 0)
                    result = UpgradeDevice(dev, useStart, out message);
                else
                    message = Resources.GENERIC_NOT_SUPPORTED;
            }
            else
                result = UpgradeDevice(dev, useStart, out message);

            return (0 == result);
        }

        /// <summary>
        /// Returns the code from the upgrade call, zero on success, or -1 when the device lacks the
        /// capability for the chosen path. Status rows are written only when a call is actually
        /// made.
        /// </summary>
        private int UpgradeDevice(Device dev, bool useStart, out string message)
        {
            int result = -1;

            if (useStart)
            {
                if (dev.Capability(".HttpFirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    this.SetListItemStatus(dev, Resources.REPORT_STATUS_IN_PROGRESS);

                    // The spin cursor covers only the transfer itself; status is written before
                    // and after it.
                    using (SpinCursor spin = new SpinCursor())
                        result = DeviceControl.Instance.UpgradeDeviceEx(dev, this.firmwareFile.Text, out message);

                    this.SetListItemStatus(dev, (0 == result) ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);

                    // A device that accepted the image is marked as upgrading firmware.
                    if (0 == result)
                        dev.CurrentStatus = DeviceStatus.UpgradingFirmware;
                }
                else
                    message = Resources.GENERIC_NOT_SUPPORTED;
            }
            else if (dev.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase))
            {
                // The plain path passes false and the device's IsInsightCamera flag to
                // DeviceControl.UpgradeDevice.
                using (SpinCursor spin = new SpinCursor())
                    result = DeviceControl.Instance.UpgradeDevice(dev, this.firmwareFile.Text, false, dev.IsInsightCamera, out message);

                this.SetListItemStatus(dev, (0 == result) ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);

                if (0 == result)
                    dev.CurrentStatus = DeviceStatus.UpgradingFirmware;
            }
            else
                message = Resources.GENERIC_NOT_SUPPORTED;

            return result;
        }

        /// <summary>
        /// Returns zero after a successful capability and service query, the client's code when the
        /// query fails, and 1 when an exception is thrown. That includes the null-device and
        /// missing-address checks below.
        /// </summary>
        private int GetCapabilitiesAndServices(OnvifDevice deviceInfo)
        {
            const int FUNCTION_FAILED_RETURN = 1;

            int ret = FUNCTION_FAILED_RETURN;

            try
            {
                if (null == deviceInfo)
                    throw new ArgumentNullException("deviceInfo");

                if (string.IsNullOrEmpty(deviceInfo.OnvifXAddress))
                    throw new ArgumentException(Resources.ERROR_DEVICE_WITHOUT_XADDRESS, "deviceInfo");

                string username = deviceInfo.Username;
                string password = deviceInfo.Password;

                ReadOnlyCollection<KeyValuePair<string, string>> capabilitiesX;
                string deviceMgmtServiceAddress;
                string mediaServiceAddress;
                string ptzServiceAddress;

                // The lock object is disposed when the using block ends. Inside it, the ARP entry
                // for the device's XAddress is set before the query runs.
                var arpLock = new DiscoveryHelper.OptionalArpTableLock(deviceInfo);
                using (arpLock)
                {
                    deviceInfo.ClearAndSetArp(deviceInfo.OnvifXAddress);

                    // Queries capabilities through the shared ONVIF client, using the device's
                    // subnet address, its stored device-management address and its stored
                    // credentials.
                    ret = OnvifClient.onvifClient.FnGetCapabilitiesAndServices(
                        deviceInfo.SubnetIpAddress,
                        deviceInfo.DevMgmtServiceAddress,
                        username,
                        password,
                        out capabilitiesX,
                        out deviceMgmtServiceAddress,
                        out ptzServiceAddress,
                        out mediaServiceAddress);

                    if (ret == 0)
                    {
                        // success so go ahead and store the result data
                        List<KeyValuePair<string, string>> capabilities = new List<KeyValuePair<string, string>>(capabilitiesX);
                        deviceInfo.Capabilities = capabilities.AsReadOnly();

                        deviceInfo.DevMgmtServiceAddress = deviceMgmtServiceAddress;
                        deviceInfo.MediaServiceAddress = mediaServiceAddress;
                        deviceInfo.PtzServiceAddress = ptzServiceAddress;
                    }
                    else
                    {
                        // The DevMgmt service request failed; trace the most recent
                        // exception reported by the client dll.
                        Exception lastException = OnvifClient.onvifClient.MostRecentException;

                        // A failed query leaves the stored capabilities and service addresses
                        // unchanged.
                        Trace.WriteLine("[MaintenanceForm:GetCapabilitiesAndServices] Exception Error: " + lastException.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[MaintenanceForm:GetCapabilitiesAndServices] Exception Error: " + ex.ToString());
                ret = FUNCTION_FAILED_RETURN;
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds every row from allDevices, then tries to restore the earlier selection.
        /// </summary>
        private void UpdateDeviceList()
        {
            object selectedObject = null;
            if (this.deviceListView.SelectedItems.Count != 0)
                selectedObject = this.deviceListView.SelectedItems[0].Tag;

            this.deviceListView.Items.Clear();
            foreach (Device device in allDevices)
            {
                string name = device.DeviceName;
                // A device without a name is listed under the unknown-hostname text.
                if (string.IsNullOrEmpty(name))
                    name = Resources.UNKNOWN_HOSTNAME_ENTRY;

                ListViewItem listItem = this.deviceListView.Items.Add(name);
                listItem.Tag = device;

                // After the name come the model, MAC address, IP address and status, inserted at
                // sub-item positions 1 to 4. The fifth column starts empty and is where
                // SUBITEM_STATUS writes.
                ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(listItem, device.Model);
                listItem.SubItems.Insert(1, subItem);

                subItem = new ListViewItem.ListViewSubItem(listItem, device.MacAddress);
                listItem.SubItems.Insert(2, subItem);

                subItem = new ListViewItem.ListViewSubItem(listItem, device.IpAddress);
                listItem.SubItems.Insert(3, subItem);

                subItem = new ListViewItem.ListViewSubItem(listItem, String.Empty);
                listItem.SubItems.Insert(4, subItem);

                listItem.ToolTipText = device.UrnUuid;

                // Rows for devices not visible from the network interface are tinted light coral.
                // UpdateTabControls disables the action buttons for such a device.
                listItem.BackColor = device.IsVisibleFromNic ? Color.White : Color.LightCoral;
            }

            if (null != selectedObject)
            {
                Device selectedDevice = (Device)selectedObject;
                this.deviceListView.SelectedItems.Clear();
                // Items.Find matches each item's Name key against the device name, and only the
                // first match is selected.
                ListViewItem[] items = this.deviceListView.Items.Find(selectedDevice.DeviceName, false);
                foreach (ListViewItem item in items)
                {
                    item.Selected = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Refreshes only the selected tab from the first selected device, first making sure a row
        /// is selected by picking row 0 when none is. deviceHiddenFlag, true for a device not
        /// visible from the network interface, disables every button that would contact that
        /// device.
        /// </summary>
        private void UpdateTabControls()
        {
            Device firstDevice = null;

            if (this.deviceListView.Items.Count == 0)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, no device to select!", DiagnosticHelper.CurrentLocation);
                return;
            }

            // Selecting row 0 here can raise deviceListView_SelectedIndexChanged, which calls this
            // method again with the new selection.
            if (this.deviceListView.SelectedItems.Count == 0)
            {
                if (this.deviceListView.Items.Count != 0)
                    this.deviceListView.Items[0].Selected = true;
                else
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, no device to select!", DiagnosticHelper.CurrentLocation);
                    return;
                }
            }

            if (this.deviceListView.SelectedItems.Count == 0)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, no device to select! still!", DiagnosticHelper.CurrentLocation);
                return;
            }

            firstDevice = this.deviceListView.SelectedItems[0].Tag as Device;
            // deviceHiddenFlag is false when the row holds no Device; in that case each tab's own
            // null check decides.
            bool deviceHiddenFlag = null != firstDevice && (!firstDevice.IsVisibleFromNic);

            if (this.tabControl.SelectedTab == this.identityTab)
            {
                if (firstDevice == null)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, selection isn't a device!", DiagnosticHelper.CurrentLocation);
                    return;
                }

                // Every identity field is refilled from the device, so an unsaved hostname edit is
                // lost when the selection or the tab changes.
                this.deviceNameControl.Text = firstDevice.DeviceName;
                this.hostnameControl.Text = firstDevice.Hostname;
                this.uuidControl.Text = firstDevice.UrnUuid;
                this.macAddressControl.Text = firstDevice.MacAddress;
                this.ipAddressControl.Text = firstDevice.IpAddress;
                this.manufacturerControl.Text = firstDevice.Manufacturer;
                this.modelControl.Text = firstDevice.Model;
                this.setHostnameButton.Enabled = !deviceHiddenFlag;
            }

            if (this.tabControl.SelectedTab == this.resetTab)
            {
                this.hardResetButton.Enabled = !deviceHiddenFlag;
                this.softResetButton.Enabled = !deviceHiddenFlag;
                this.rebootButton.Enabled = !deviceHiddenFlag;
            }

            if (this.tabControl.SelectedTab == this.firmwareTab)
            {
                if (firstDevice != null)
                {
                    // The firmware scope follows the number of selected rows: one row checks
                    // upload-to-selected, more than one checks upload-to-all.
                    if (this.deviceListView.SelectedItems.Count == 1)
                    {
                        this.uploadToAll.Checked = false;
                        this.uploadToSelected.Checked = true;
                    }
                    else if (this.deviceListView.SelectedItems.Count > 1)
                    {
                        this.uploadToAll.Checked = true;
                        this.uploadToSelected.Checked = false;
                    }

                    // The plain upload button depends only on visibility. The start button also
                    // needs the .HttpFirmwareUpgrade capability to read True, compared without
                    // case.
                    bool useOnvif = firstDevice.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase);
                    bool useOnvifStart = firstDevice.Capability(".HttpFirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase);

                    uploadFirmwareButton.Enabled = !deviceHiddenFlag;
                    this.startFirmwareUploadButton.Enabled = (useOnvifStart && !deviceHiddenFlag);

                }//END: if(firstDevice != null)
                else
                {
                    this.uploadFirmwareButton.Enabled = false;
                    this.startFirmwareUploadButton.Enabled = false;
                }
            }

            if (this.tabControl.SelectedTab == this.filesTab)
            {
                if (firstDevice != null)
                {
                    // Each file button is enabled when the device is visible and either the ONVIF
                    // capability or an HTTP URI capability is present. Backup and restore are
                    // always offered because hasOnvifBackup is fixed at true. Support information
                    // needs an OnvifDevice that supports protocol version 2.1, or a
                    // SupportInformation URI.
                    bool hasOnvifLogging = firstDevice.Capability(".SystemLogging").Equals("True", StringComparison.OrdinalIgnoreCase);
                    bool hasXmlSystemUri = !String.IsNullOrEmpty(firstDevice.Capability("SystemUri.Logs.System"));
                    bool hasXmlAccessUri = !String.IsNullOrEmpty(firstDevice.Capability("SystemUri.Logs.Access"));

                    bool hasOnvifBackup = true;
                    bool hasXmlBackupUri = firstDevice.Capability(".HttpSystemBackup").Equals("True", StringComparison.OrdinalIgnoreCase) || !String.IsNullOrEmpty(firstDevice.Capability("SystemUri.SystemBackup"));

                    bool hasOnvifSupportFile = false;
                    if ((firstDevice is OnvifDevice) && ((firstDevice as OnvifDevice).SupportsProtocolVersion("2.1")))
                        hasOnvifSupportFile = true;
                    bool hasXmlSupportUri = !String.IsNullOrEmpty(firstDevice.Capability("SystemUri.SupportInformation"));

                    this.getBackupFilesButton.Enabled = ((hasOnvifBackup | hasXmlBackupUri) && !deviceHiddenFlag);
                    this.restoreBackupFilesButton.Enabled = ((hasOnvifBackup | hasXmlBackupUri) && !deviceHiddenFlag);
                    this.getSystemLogButton.Enabled = ((hasOnvifLogging | hasXmlSystemUri) && !deviceHiddenFlag);
                    this.getAccessLogButton.Enabled = ((hasOnvifLogging | hasXmlAccessUri) && !deviceHiddenFlag);
                    this.getSupportInformationButton.Enabled = ((hasOnvifSupportFile | hasXmlSupportUri) && !deviceHiddenFlag);
                }//END: if(firstDevice != null)
                else
                {
                    this.getBackupFilesButton.Enabled = false;
                    this.restoreBackupFilesButton.Enabled = false;
                    this.getSystemLogButton.Enabled = false;
                    this.getAccessLogButton.Enabled = false;
                    this.getSupportInformationButton.Enabled = false;
                }
            }//END: if(this.tabControl.SelectedTab == this.filesTab)

            // The first device's address family decides which network page is shown. An address
            // that is neither family leaves the pages as they are.
            bool isIpv4 = (null != firstDevice && NetUtilities.IsIPv4(firstDevice.IpAddress));
            bool isIpv6 = (null != firstDevice && NetUtilities.IsIPv6(firstDevice.IpAddress));

            bool networkTabFlag = (this.tabControl.SelectedTab == this.networkTab);
            bool networkv6TabFlag = (this.tabControl.SelectedTab == this.networkv6Tab);
            // Runs only while one of the network pages is selected, so the swap never moves the
            // user off another tab.
            if (networkTabFlag || networkv6TabFlag)
            {
                if (isIpv4)
                {
                    // If we're using IPv4 then only offer the network tab
                    this.tabControl.SuspendLayout();
                    // Removes the other page, inserts this one at the slot remembered at load if
                    // it is missing, and selects it. Assigning SelectedTab raises
                    // SelectedIndexChanged when the selection changes, which re-enters this method
                    // with the new page selected.
                    this.tabControl.TabPages.Remove(this.networkv6Tab);
                    if (!this.tabControl.TabPages.Contains(this.networkTab))
                        this.tabControl.TabPages.Insert(this.networkTabIndex, this.networkTab);
                    this.tabControl.SelectedTab = this.networkTab;
                    this.tabControl.ResumeLayout();
                }

                // The IPv6 case mirrors the IPv4 swap in the other direction.
                if (isIpv6)
                {
                    // if we're using IPv6 then only offer the networkv6 tab
                    this.tabControl.SuspendLayout();
                    this.tabControl.TabPages.Remove(this.networkTab);
                    if (!this.tabControl.TabPages.Contains(this.networkv6Tab))
                        this.tabControl.TabPages.Insert(this.networkTabIndex, this.networkv6Tab);
                    this.tabControl.SelectedTab = this.networkv6Tab;
                    this.tabControl.ResumeLayout();
                }
            }

            if (this.tabControl.SelectedTab == this.networkTab)
            {
                if (null == firstDevice)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, selection isn't a device!", DiagnosticHelper.CurrentLocation);
                    return;
                }

                // if nothing is selected for 'things to set', select something, or else user might think that this op will do nothing
                if (!this.setAllDevicesControl.Checked && !this.setSelectedControl.Checked)
                    this.setAllDevicesControl.Checked = true;

                // if nothing is selected for 'how to get', enable DHCP, or else the fields don't work so good
                if (!this.useDhcpControl.Checked && !this.useStaticControl.Checked)
                    this.useDhcpControl.Checked = true;

                // Apply follows only the visibility of the first device, even when all devices are
                // targeted.
                this.networkApplyButton.Enabled = !deviceHiddenFlag;

                // The range end is shown only when more than one device would be addressed: the
                // whole list for all-devices scope, otherwise the selected rows.
                bool useRange = (this.setAllDevicesControl.Checked) ? (1 < this.deviceListView.Items.Count) : (1 < this.deviceListView.SelectedItems.Count);
                this.netTabToLabel.Visible = useRange;
                this.ipAddressControlMax.Visible = useRange;

                // if we don't have anything specific selected, use the device values
                if (String.IsNullOrEmpty(this.ipAddressControlMin.Text) || this.ipAddressControlMin.Text == "...")
                {
                    // An empty start address, or the text "...", is filled from the first device.
                    // The start's last octet is limited to 1 to 253 and the end's to 2 to 253, so
                    // addresses ending in 0, 254 or 255 cannot be typed there.
                    this.ipAddressControlMin.Text = firstDevice.IpAddress;
                    this.ipAddressControlMin.SetFieldRange(0, 0, 255);
                    this.ipAddressControlMin.SetFieldRange(1, 0, 255);
                    this.ipAddressControlMin.SetFieldRange(2, 0, 255);
                    this.ipAddressControlMin.SetFieldRange(3, 1, 253);
                }

                if (String.IsNullOrEmpty(this.ipAddressControlMax.Text) || this.ipAddressControlMax.Text == "...")
                {
                    this.ipAddressControlMax.Text = this.ipAddressControlMin.Text.Substring(0, this.ipAddressControlMin.Text.LastIndexOf('.')) + ".253";
                    this.ipAddressControlMax.SetFieldRange(0, 0, 255);
                    this.ipAddressControlMax.SetFieldRange(1, 0, 255);
                    this.ipAddressControlMax.SetFieldRange(2, 0, 255);
                    this.ipAddressControlMax.SetFieldRange(3, 2, 253);
                }

                if (String.IsNullOrEmpty(this.subnetMaskControl.Text) || this.subnetMaskControl.Text == "...")
                {
                    // The mask comes from the device, or failing that from DefaultSubnetMask
                    // applied to the start address bytes.
                    this.subnetMaskControl.Text = firstDevice.SubnetMask;
                    if (String.IsNullOrEmpty(this.subnetMaskControl.Text) || this.subnetMaskControl.Text == "...")
                        this.subnetMaskControl.Text = DefaultSubnetMask(this.ipAddressControlMin.GetAddressBytes());

                    this.subnetMaskControl.SetFieldRange(0, 0, 255);
                    this.subnetMaskControl.SetFieldRange(1, 0, 255);
                    this.subnetMaskControl.SetFieldRange(2, 0, 255);
                    this.subnetMaskControl.SetFieldRange(3, 0, 255);
                }

                if (String.IsNullOrEmpty(this.ipGatewayControl.Text) || this.ipGatewayControl.Text == "...")
                {
                    // An empty gateway falls back to 0.0.0.0.
                    this.ipGatewayControl.Text = firstDevice.DefaultGateway;
                    if (String.IsNullOrEmpty(this.ipGatewayControl.Text) || this.ipGatewayControl.Text == "...")
                        this.ipGatewayControl.Text = "0.0.0.0";

                    this.ipGatewayControl.SetFieldRange(0, 0, 255);
                    this.ipGatewayControl.SetFieldRange(1, 0, 255);
                    this.ipGatewayControl.SetFieldRange(2, 0, 255);
                    this.ipGatewayControl.SetFieldRange(3, 0, 255);
                }

                if (String.IsNullOrEmpty(this.dnsServerControl.Text) || this.dnsServerControl.Text == "...")
                {
                    // DNS is copied from the device with no fallback.
                    this.dnsServerControl.Text = firstDevice.DnsIpAddress;
                    this.dnsServerControl.SetFieldRange(0, 0, 255);
                    this.dnsServerControl.SetFieldRange(1, 0, 255);
                    this.dnsServerControl.SetFieldRange(2, 0, 255);
                    this.dnsServerControl.SetFieldRange(3, 0, 255);
                }
            }

            if (this.tabControl.SelectedTab == this.networkv6Tab)
            {
                if (null == firstDevice)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: internal confusion, selection isn't a device!", DiagnosticHelper.CurrentLocation);
                    return;
                }

                // if nothing is selected for 'things to set', select something, or else user might think that this op will do nothing
                if (!this.ipv6SetAllDevicesControl.Checked && !this.ipv6SetSelectedControl.Checked)
                    this.ipv6SetAllDevicesControl.Checked = true;

                // if nothing is selected for 'how to get', enable DHCP, or else the fields don't work so good
                if (!this.ipv6UseDhcpControl.Checked && !this.ipv6UseStaticControl.Checked)
                    this.ipv6UseDhcpControl.Checked = true;

                // The IPv6 page mirrors the IPv4 one but uses plain text boxes and has no range
                // end. Only the and-following label shows that later devices receive the following
                // addresses.
                this.ipv6NetworkApplyButton.Enabled = !deviceHiddenFlag;

                bool useRange = (this.ipv6SetAllDevicesControl.Checked) ? (1 < this.deviceListView.Items.Count) : (1 < this.deviceListView.SelectedItems.Count);
                this.ipv6AndFollowingLabel.Visible = useRange;

                // if we don't have anything specific selected, use the device values
                if (String.IsNullOrEmpty(this.ipv6AddressControlMin.Text))
                    this.ipv6AddressControlMin.Text = firstDevice.IpAddress;

                if (String.IsNullOrEmpty(this.ipv6SubnetMaskControl.Text))
                {
                    this.ipv6SubnetMaskControl.Text = firstDevice.SubnetMask;
                    // The IPv6 mask default comes from the start address text through the string
                    // overload of DefaultSubnetMask.
                    if (String.IsNullOrEmpty(this.ipv6SubnetMaskControl.Text))
                        this.ipv6SubnetMaskControl.Text = DefaultSubnetMask(this.ipv6AddressControlMin.Text);
                }

                if (String.IsNullOrEmpty(this.ipv6GatewayControl.Text))
                {
                    this.ipv6GatewayControl.Text = firstDevice.DefaultGateway;
                    if (String.IsNullOrEmpty(this.ipv6GatewayControl.Text))
                        this.ipv6GatewayControl.Text = String.Empty;
                }

                if (String.IsNullOrEmpty(this.ipv6DnsServerControl.Text))
                {
                    this.ipv6DnsServerControl.Text = firstDevice.DnsIpAddress;
                }
            }
        }

        /// <summary>
        /// Both overloads delegate to NetUtilities.SubnetMaskFromAddress and return its text. This
        /// one wraps the four or sixteen bytes in an IPAddress first.
        /// </summary>
        private static string DefaultSubnetMask(byte[] rawAddress)
        {
            return NetUtilities.SubnetMaskFromAddress(new IPAddress(rawAddress)).ToString();
        }

        private static string DefaultSubnetMask(string rawAddress)
        {
            return NetUtilities.SubnetMaskFromAddress(rawAddress).ToString();
        }

        /// <summary>
        /// Finds the one device an action applies to, cutting a multiple selection back to its
        /// first row.
        /// </summary>
        private Device GetSelectedDevice()
        {
            return this.GetSelectedDevice(true);
        }

        private Device GetSelectedDevice(bool thereCanBeOnlyOne)
        {
            // When the list has a single row, that row's device is returned whether or not it is
            // selected.
            if (1 == this.deviceListView.Items.Count)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: only one device, selecting it.", DiagnosticHelper.CurrentLocation);
                return this.deviceListView.Items[0].Tag as Device;
            }
            else if (1 == this.deviceListView.SelectedItems.Count)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: only one selected device, using it.", DiagnosticHelper.CurrentLocation);
                return this.deviceListView.SelectedItems[0].Tag as Device;
            }
            else if (this.deviceListView.SelectedItems.Count == 0)
            {
                // With several rows and none selected, the user is told to pick one and null is
                // returned to the caller.
                MessageBox.Show(Resources.MAINTENANCE_NEED_DEVICE, Resources.GENERIC_MESSAGE_BOX_TITLE);
                return null;
            }

            // With several rows selected and thereCanBeOnlyOne true, the selection is cut back to
            // the lowest selected index. For rows 1 and 3 selected, row 3 is deselected and row
            // 1's device is returned. With false, the first selected row's device is returned and
            // the selection is left as it is.
            if (thereCanBeOnlyOne && (this.deviceListView.SelectedItems.Count > 1))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: SelectedItems.Count = {1}", DiagnosticHelper.CurrentLocation, this.deviceListView.SelectedItems.Count);

                int first = this.deviceListView.SelectedIndices[0];

                DiagnosticHelper.DetailedWriteLine("{0}: debug: 1st index = {1}", DiagnosticHelper.CurrentLocation, first);

                this.deviceListView.SelectedItems.Clear();
                this.deviceListView.Items[first].Selected = true;

                DiagnosticHelper.DetailedWriteLine("{0}: debug: 1st index ? {1}", DiagnosticHelper.CurrentLocation, this.deviceListView.SelectedIndices[0]);
            }

            return this.deviceListView.SelectedItems[0].Tag as Device;
        }

        /// <summary>
        /// Tries the log's URI capability over HTTP first and falls back to the ONVIF log call.
        /// Returns null when neither yields a file, and always returns null when the device has no
        /// log URI capability, because the ONVIF fallback sits inside that check.
        /// </summary>
        private DeviceFile FetchLogFile(Device device, bool accessLog, out string message)
        {
            DiagnosticHelper.WriteLine("{0}: debug: FetchLogFile( {1} @ {2}, {3} )", DiagnosticHelper.CurrentLocation,
                device.DeviceName, device.IpAddress, accessLog);

            message = String.Empty;

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                DeviceControl deviceControl = DeviceControl.Instance;

                this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_PENDING);

                DeviceFile deviceFile = null;

                // The capability key is SystemUri.Logs.Access or SystemUri.Logs.System.
                string fileName = device.Capability("SystemUri.Logs." + (accessLog ? "Access" : "System"));
                if (false == string.IsNullOrEmpty(fileName))
                {
                    Uri logUri = null;
                    // Only an absolute URI is fetched directly; a relative value skips straight to
                    // the ONVIF call.
                    if (Uri.TryCreate(fileName, UriKind.Absolute, out logUri))
                    {
                        // This is  HTTP url so use the standard HTTP calls to fetch it
                        int statusCode = 0;
                        string codeMessage = String.Empty;
                        Utilities.Attachment response = null;

                        IPAddress subnet = null;
                        // TryParse leaves subnet null when the device has no parsable subnet
                        // address, and it is passed on as it is.
                        IPAddress.TryParse(device.SubnetIpAddress, out subnet);

                        int retCode = Utilities.GetFileAsAttachment(subnet, logUri, device.Username, device.Password, out statusCode, out codeMessage, out response);

                        // dump out a few debug messages to help figure out when something goes wrong
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: GetFileAsAttachment( {1}, ... )", DiagnosticHelper.CurrentLocation, logUri);
                        DiagnosticHelper.DetailedWriteLine(".retCode      = {0}", retCode);
                        DiagnosticHelper.DetailedWriteLine(".statusCode   = {0}", statusCode);
                        DiagnosticHelper.DetailedWriteLine(".statusString = {0}", codeMessage);
                        DiagnosticHelper.DetailedWriteLine(".response     = #{0}", (null == response) ? "null" : response.Contents.Length.ToString());
                        if (null != response)
                        {
                            DiagnosticHelper.DetailedWriteLine(".response.ContentID   = {0}", response.ContentID);
                            DiagnosticHelper.DetailedWriteLine(".response.ContentType = {0}", response.ContentType);
                            // The response body is traced only on failure, where it may hold the
                            // device's error text.
                            if (retCode != 0)
                                DiagnosticHelper.DetailedWriteLine(".response.Contents    = {0}", response.ContentsAsString());
                        }

                        if (retCode == 0)
                        {
                            message = Resources.MAINTENANCE_STATUS_SUCCESS;
                            this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_SUCCESS);

                            // A zero return code wraps the response in a DeviceFile: raw bytes,
                            // their text form, content type and id, with the capability URI as
                            // identification.
                            deviceFile = new DeviceFile();
                            deviceFile.FileData = response.Contents;
                            deviceFile.FileText = response.ContentsAsString();
                            deviceFile.FileType = response.ContentType;
                            deviceFile.FileId = response.ContentID;
                            deviceFile.Identification = fileName;

                            return deviceFile;
                        }
                    }

                    // Worst case try to use ONVIF "fetch a file"
                    bool onvifSucceeded = deviceControl.GetSystemLogFile(device, accessLog, out deviceFile, out message);

                    // Reached after a failed HTTP fetch or a URI that is not absolute. The ONVIF
                    // call's message becomes the method's message.
                    this.SetListItemStatus(device, onvifSucceeded ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);
                    if (onvifSucceeded)
                        return deviceFile;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves a fetched log as XML under a suggested name such as device_A_stamp.xlg for the
        /// access log or device_S_stamp.xlg for the system log, in a Log Files folder under the
        /// user's documents path.
        /// </summary>
        private void FetchAndSaveLogFile(Device device, bool accessLog)
        {
            DiagnosticHelper.WriteLine("{0}: debug: FetchAndSaveLogFile( {1} @ {2}, {3} )", DiagnosticHelper.CurrentLocation,
                device.DeviceName, device.IpAddress, accessLog);

            string message;
            DeviceFile deviceFile = FetchLogFile(device, accessLog, out message);
            if (null != deviceFile)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = Resources.MAINTENANCE_SAVE_LOGFILE_FILTER;
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                dialog.AddExtension = true;
                string stamp = DateTime.Now.ToString("s").Replace(":", "-").Replace("T", "_");
                dialog.FileName = String.Format("{0}_{1}_{2}.xlg", device.DeviceName, (accessLog ? "A" : "S"), stamp);
                dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Log Files");
                try
                {
                    if (false == Directory.Exists(dialog.InitialDirectory))
                        Directory.CreateDirectory(dialog.InitialDirectory);
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "creating {0}", dialog.InitialDirectory);
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Error, "{0}: {1}: {2}", ex.GetType().Name, ex.Message, dialog.InitialDirectory);
                }

                if (DialogResult.OK == dialog.ShowDialog())
                {
                    try
                    {
                        // serialize to fileName
                        FileStream stream = File.Create(dialog.FileName, 10240, FileOptions.RandomAccess);
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceFile));
                        xmlSerializer.Serialize(stream, deviceFile);
                        stream.Close();

                        // The saved-path line is appended to the fetch message, so one box reports
                        // both results.
                        message += Environment.NewLine;
                        message += String.Format(Resources.MAINTENANCE_SAVED_LOGFILE, dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "saving LogFile to : {0}", dialog.FileName);
                        message += Environment.NewLine;
                        message += String.Format(Resources.MAINTENANCE_ERROR_SAVING_LOGFILE, dialog.FileName);
                    }
                }
            }

            // If the fetch produced no file and no message, nothing is shown.
            if (!String.IsNullOrEmpty(message))
                MessageBox.Show(message, Resources.GENERIC_MESSAGE_BOX_TITLE);
        }

        /// <summary>
        /// Uses the same two-step fetch as FetchLogFile, keyed on SystemUri.SupportInformation,
        /// with GetSystemSupportInformationFile as the ONVIF fallback.
        /// </summary>
        private DeviceFile FetchSupportFile(Device device, out string message)
        {
            DiagnosticHelper.WriteLine("{0}: debug: FetchSupportFile( {1} @ {2} )", DiagnosticHelper.CurrentLocation, device.DeviceName, device.IpAddress);

            // start the whole thing with the spinning cursor
            using (SpinCursor spin = new SpinCursor())
            {
                message = String.Empty;

                DeviceControl deviceControl = DeviceControl.Instance;

                this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_PENDING);

                DeviceFile deviceFile = null;

                string fileName = device.Capability("SystemUri.SupportInformation");
                if (false == string.IsNullOrEmpty(fileName))
                {
                    Uri logUri = null;
                    if (Uri.TryCreate(fileName, UriKind.Absolute, out logUri))
                    {
                        // This is  HTTP url so use the standard HTTP calls to fetch it
                        int statusCode = 0;
                        string codeMessage = String.Empty;
                        Utilities.Attachment response = null;

                        IPAddress subnet = null;
                        IPAddress.TryParse(device.SubnetIpAddress, out subnet);

                        int retCode = Utilities.GetFileAsAttachment(subnet, logUri, device.Username, device.Password, out statusCode, out codeMessage, out response);

                        // dump out a few debug messages to help figure out when something goes wrong
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: GetFileAsAttachment( {1}, ... )", DiagnosticHelper.CurrentLocation, logUri);
                        DiagnosticHelper.DetailedWriteLine(".retCode      = {0}", retCode);
                        DiagnosticHelper.DetailedWriteLine(".statusCode   = {0}", statusCode);
                        DiagnosticHelper.DetailedWriteLine(".statusString = {0}", codeMessage);
                        DiagnosticHelper.DetailedWriteLine(".response     = #{0}", (null == response) ? "null" : response.Contents.Length.ToString());
                        if (null != response)
                        {
                            DiagnosticHelper.DetailedWriteLine(".response.ContentID   = {0}", response.ContentID);
                            DiagnosticHelper.DetailedWriteLine(".response.ContentType = {0}", response.ContentType);
                            if (0 != retCode)
                                DiagnosticHelper.DetailedWriteLine(".response.Contents    = {0}", response.ContentsAsString());
                        }

                        if (0 == retCode)
                        {
                            message = Resources.MAINTENANCE_STATUS_SUCCESS;
                            this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_SUCCESS);

                            deviceFile = new DeviceFile();
                            deviceFile.FileData = response.Contents;
                            deviceFile.FileText = response.ContentsAsString();
                            deviceFile.FileType = response.ContentType;
                            deviceFile.FileId = response.ContentID;
                            deviceFile.Identification = fileName;

                            return deviceFile;
                        }
                    }

                    // Worst case try to use ONVIF "fetch a file"
                    bool onvifSucceeded = deviceControl.GetSystemSupportInformationFile(device, out deviceFile, out message);

                    this.SetListItemStatus(device, onvifSucceeded ? Resources.MAINTENANCE_STATUS_SUCCESS : Resources.MAINTENANCE_STATUS_FAILURE);
                    if (onvifSucceeded)
                        return deviceFile;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves support information as .xsi in a Support Files folder and reuses the log-file
        /// texts for the result line.
        /// </summary>
        private void FetchAndSaveSupportFile(Device device)
        {
            DiagnosticHelper.WriteLine("{0}: debug: FetchAndSaveSupportFile( {1} @ {2} )", DiagnosticHelper.CurrentLocation, device.DeviceName, device.IpAddress);

            string message;
            DeviceFile deviceFile = FetchSupportFile(device, out message);
            if (null != deviceFile)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = Resources.MAINTENANCE_SAVE_SUPPORTINFORMATION_FILTER;
                dialog.FilterIndex = 1;
                dialog.RestoreDirectory = true;
                dialog.AddExtension = true;
                string stamp = DateTime.Now.ToString("s").Replace(":", "-").Replace("T", "_");
                dialog.FileName = String.Format("{0}_{1}.xsi", device.DeviceName, stamp);
                dialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Support Files");
                try
                {
                    if (false == Directory.Exists(dialog.InitialDirectory))
                        Directory.CreateDirectory(dialog.InitialDirectory);
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "creating {0}", dialog.InitialDirectory);
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Error, "{0}: {1}: {2}", ex.GetType().Name, ex.Message, dialog.InitialDirectory);
                }

                if (DialogResult.OK == dialog.ShowDialog())
                {
                    try
                    {
                        // serialize to fileName
                        FileStream stream = File.Create(dialog.FileName, 10240, FileOptions.RandomAccess);
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(DeviceFile));
                        xmlSerializer.Serialize(stream, deviceFile);
                        stream.Close();

                        message += Environment.NewLine;
                        message += String.Format(Resources.MAINTENANCE_SAVED_LOGFILE, dialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "saving LogFile to : {0}", dialog.FileName);
                        message += Environment.NewLine;
                        message += String.Format(Resources.MAINTENANCE_ERROR_SAVING_LOGFILE, dialog.FileName);
                    }
                }
            }

            if (!String.IsNullOrEmpty(message))
                MessageBox.Show(message, Resources.GENERIC_MESSAGE_BOX_TITLE);
        }

        /// <summary>
        /// Writes the status into the row whose Tag is this same Device object, compared by
        /// reference. A device with no row is ignored.
        /// </summary>
        private void SetListItemStatus(Device device, string status)
        {
            // The firmware upload's worker thread hands the row to the UI thread, which owns it.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => this.SetListItemStatus(device, status)));
                return;
            }
            foreach (ListViewItem item in this.deviceListView.Items)
            {
                if (item.Tag == device)
                {
                    item.SubItems[SUBITEM_STATUS].Text = status;
                    // DoEvents repaints the list while long device calls block the UI thread, and
                    // also lets any other queued input run at this point.
                    Application.DoEvents();
                    break;
                }
            }
        }

        /// <summary>
        /// Sets every row at once. Unlike the device overload it does not hand itself to the UI
        /// thread, and here it is called only from the UI thread.
        /// </summary>
        private void SetListItemStatus(string status)
        {
            foreach (ListViewItem item in this.deviceListView.Items)
                item.SubItems[SUBITEM_STATUS].Text = status;

            Application.DoEvents();
        }

        /// <summary>
        /// Applies settings to each device in turn with consecutive addresses from the start field,
        /// and returns true when at least one device took its change. anyRebooting reports whether
        /// any device said it is restarting. theList[0] decides the address family, so the list
        /// must not be empty.
        /// </summary>
        private bool SetNetwork(List<Device> theList, out bool anyRebooting)
        {
            bool anyToLogFlag = false;

            bool rebootingFlag = false;

            anyRebooting = false;

            // this will move the current address
            bool isIpv4 = NetUtilities.IsIPv4(theList[0].IpAddress);
            byte[] rawCurrent = null;
            byte[] rawMax = null;

            // IpAddress control is never hidden so can safely rely on control state.
            if (isIpv4)
            {
                // IPv4 reads both ends of the range. IPv6 parses the start text and has no end, so
                // rawMax stays null and is never compared.
                rawCurrent = ipAddressControlMin.GetAddressBytes();
                rawMax = ipAddressControlMax.GetAddressBytes();
            }
            else
            {
                rawCurrent = NetUtilities.ParseIPAddress(ipv6AddressControlMin.Text).GetAddressBytes();
            }
            IPAddress currentIp = new IPAddress(rawCurrent);
            foreach (Device device in theList)
            {
                if (this.SetNetwork(device, currentIp.ToString(), out rebootingFlag))
                    anyToLogFlag = true;

                if (rebootingFlag)
                    anyRebooting = true;

                do
                {
                    int carry = 1, temp;

                    int j = rawCurrent.Length;
                    while (--j >= 0)
                    {
                        temp = rawCurrent[j] + carry;
                        rawCurrent[j] = (byte)(temp & 255);
                        carry = temp >> 8;
                    }
                } while (isIpv4 && (0 == rawCurrent[rawCurrent.Length - 1] || 255 == rawCurrent[rawCurrent.Length - 1]));

                currentIp = new IPAddress(rawCurrent);

                // shouldn't ever go this high, but someone could have fiddled with the device list to break it,
                // or enter a list with sequentially larger IP addresses listed.
                if (isIpv4 && 0 <= NetUtilities.CompareByteArray(rawCurrent, rawMax))
                {
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: SetNetwork(list) early exit; max address achieved.", DiagnosticHelper.CurrentLocation);
                    break;
                }
            }

            return anyToLogFlag;
        }

        /// <summary>
        /// Sends one device its new settings and returns whether the device call worked. rebooting
        /// comes from that call; hasError comes only from the full-settings call.
        /// </summary>
        private bool SetNetwork(Device device, string ipAddress, out bool rebooting)
        {
            rebooting = false;

            bool hasError = false;

            bool isIpv4 = NetUtilities.IsIPv4(ipAddress);

            bool worked;
            // The family of the new address decides which page's controls are read, so an IPv6
            // target uses the IPv6 DHCP, mode and text fields.
            bool useDhcp = isIpv4 ? useDhcpControl.Checked : ipv6UseDhcpControl.Checked;
            bool setIpOnly = isIpv4 ? setIpOnlyControl.Checked : ipv6SetIpOnlyControl.Checked;
            string gateway = isIpv4 ? ipGatewayControl.Text : ipv6GatewayControl.Text;
            string dns = isIpv4 ? dnsServerControl.Text : ipv6DnsServerControl.Text;
            string subnetMask = isIpv4 ? subnetMaskControl.Text : ipv6SubnetMaskControl.Text;

            this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_PENDING);
            try
            {
                // An empty mask field falls back to the device's current mask for the call.
                string mask = subnetMask;
                if (String.IsNullOrEmpty(mask))
                {
                    mask = device.SubnetMask;
                }

                // The device's ARP entry is refreshed before the device is contacted, and the row
                // shows that step.
                device.ClearAndSetArp();
                this.SetListItemStatus(device, Resources.MAINTENEANCE_STATUS_SETARP);
                DeviceControl deviceControl = DeviceControl.Instance;

                // can we do a set of just the IP address if we're not going to use DHCP?
                if (false == useDhcp && setIpOnly)
                {
                    // if we are then we don't want a conflict dialog
                    ConflictingDevice conflict = new ConflictingDevice(device);
                    // Address-only under static addressing goes through SetIPAddress with a
                    // ConflictingDevice carrying the new address, plus the subnet interface and
                    // the current address. Every other case goes through SetNetwork with DNS,
                    // gateway and mask.
                    conflict.NewIpAddress = ipAddress;
                    worked = deviceControl.SetIPAddress(conflict, device.SubnetIpAddress, device.IpAddress, ipAddress, useDhcp, out rebooting);
                }
                else
                {
                    worked = deviceControl.SetNetwork(device, useDhcp, ipAddress, dns, gateway, mask, out rebooting, out hasError);
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as not worked; hasError and rebooting keep whatever values
                // they already had.
                DiagnosticHelper.ReportException(ex);
                worked = false;
            }

            if (worked)
            {
                this.Modified = true;
                this.ModifiedNetwork = true;

                // The stored device follows what was applied: the DHCP flags always, the address
                // only under static addressing and when non-empty, and mask, gateway and DNS only
                // when all fields were set. FoundOnLatestSearch is then cleared.
                device.UsesDhcp = useDhcp ? BooleanFlag.True : BooleanFlag.False;
                device.DnsUsesDhcp = useDhcp;

                if (!useDhcp)
                {
                    // only change things - never blank 'em
                    if (!String.IsNullOrEmpty(ipAddress))
                        device.IpAddress = ipAddress;

                    if (!setIpOnly)
                    {
                        device.SubnetMask = subnetMask;
                        device.DefaultGateway = gateway;
                        device.DnsIpAddress = dns;
                    }
                }

                device.FoundOnLatestSearch = false;
            }

            // Statuses are written in this order, each replacing the previous text: failure or
            // DHCP not supported, then success, then rebooting. A device that worked and is
            // rebooting shows rebooting; one that worked despite hasError shows success; one with
            // none of the three shows unknown.
            if (hasError)
            {
                this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_FAILURE);

                if (useDhcp && (false == device.DhcpSupported))
                    this.SetListItemStatus(device, Resources.DHCP_NOT_SUPPORTED);
            }

            if (worked)
            {
                this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_SUCCESS);
            }

            if (rebooting)
            {
                this.SetListItemStatus(device, Resources.MAINTENANCE_STATUS_REBOOTING);
            }

            if ((!hasError) && (!worked) && (!rebooting))
            {
                this.SetListItemStatus(device, Resources.DEVICE_STATUS_UNKNOWN);
            }

            return (worked);
        }

        #region [Progress Bar & Timers]
        /// <summary>
        /// Stops the count, hides the bar and label, and clears every row's status.
        /// </summary>
        private void HideProgressTimer()
        {
            this.progressTimer.Enabled = false;
            this.progressLabel.Visible = false;
            this.progressBar.Visible = false;

            this.SetListItemStatus(String.Empty);
        }

        /// <summary>
        /// Resets the bar to zero and starts one-second ticks; calling it again while the timer
        /// runs simply restarts the count.
        /// </summary>
        private void StartProgressTimer()
        {
            this.progressLabel.Visible = true;
            this.progressLabel.Text = Resources.MAINTENANCE_RESET_PROGRESS_TITLE;
            this.progressBar.Visible = true;
            this.progressBar.Value = 0;
            this.progressTimer.Enabled = true;
        }

        /// <summary>
        /// With Maximum 120 and a 1000 ms interval, the bar fills in about 120 seconds; the tick
        /// after that hides it and clears the statuses.
        /// </summary>
        private void progressTimer_Tick(object sender, EventArgs e)
        {
            if (this.progressBar.Value < this.progressBar.Maximum)
                this.progressBar.Value += 1;
            else
                this.HideProgressTimer();
        }
        #endregion

        /// <summary>
        /// Index of the status sub-item, the fifth column, which UpdateDeviceList fills with an
        /// empty string.
        /// </summary>
        private const int SUBITEM_STATUS = 4;
    }
}
