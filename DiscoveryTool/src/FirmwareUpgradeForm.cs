/*
 * Runs a firmware upgrade dialog for a list of devices: the constructor fills one list row per
 * device, the user picks a firmware file, and the OK button then upgrades the devices one at a
 * time. For each device the UI thread stores its UUID in currentUuid, starts a background thread
 * running UpgradeDeviceJob, and blocks in a modal progress form until that thread ends or is
 * aborted. The worker checks capability and status, calls DeviceControl.UpgradeDevice, and reports
 * through CurrentUpgradeSucceeded or CurrentUpgradeFailed, which marshal onto the UI thread and
 * update the row tagged with currentUuid. Once every device has been tried, the dialog locks its
 * inputs and OK becomes a close button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;

namespace DiscoveryTool
{
    public partial class FirmwareUpgradeForm : Form
    {
        /// <summary>
        /// Returns the same list object the constructor received, so callers see the CurrentStatus
        /// changes made during the upgrade.
        /// </summary>
        public List<Device> SelectedDevices
        {
            get { return selectedDevices; }
        }

        /// <summary>
        /// UUID of the device being upgraded. It is set on the UI thread before each worker starts
        /// and read by UpdateCurrentDevice to pick which row to change, so only one upgrade may run
        /// at a time.
        /// </summary>
        private string currentUuid = "";
        /// <summary>
        /// Switches okButton_Click from running the upgrade to closing the dialog.
        /// </summary>
        private bool upgradeComplete = false;
        /// <summary>
        /// Copied from the text box once before the loop, so every worker thread reads the same
        /// path even if the box is edited later.
        /// </summary>
        private string firmwareFile = "";

        private List<Device> selectedDevices = new List<Device>();
        private ImageList statusImageList = new ImageList();
        /// <summary>
        /// UpgradeDevice result that makes the worker show the invalid-firmware resource text
        /// instead of the device's own message.
        /// </summary>
        int ERROR_CODE_INVALID_FIRMWARE = 3;

        /// <summary>
        /// The numeric values double as indices into statusImageList, so they must match the order
        /// of the images added in SetupListView.
        /// </summary>
        enum UpgradeStatus { Pending = 0, Failed = 1, Success = 2, Unknown = 3 };

        public FirmwareUpgradeForm(List<Device> selectedItems)
        {
            InitializeComponent();
            // OK stays disabled until fileTextBox_TextChanged sees an existing file.
            okButton.Enabled = false;

            selectedDevices = selectedItems;
            // The default label text is kept for a single device; two or more switch to the plural
            // text.
            if (1 < selectedItems.Count)
            {
                formLabel.Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_LABEL_MULTIPLE;
            }
            SetupListView();
        }

        private void SetupListView()
        {
            try
            {
                Image emptyIcon = DiscoveryTool.Properties.Resources.EmptyImage;
                Image failedIcon = DiscoveryTool.Properties.Resources.FailedImage;
                Image successIcon = DiscoveryTool.Properties.Resources.SuccessImage;
                Image unknownIcon = DiscoveryTool.Properties.Resources.Unknown;

                // Added in enum order: empty is index 0 (Pending), failed 1, success 2, unknown 3.
                statusImageList.Images.Add(emptyIcon);
                statusImageList.Images.Add(failedIcon);
                statusImageList.Images.Add(successIcon);
                statusImageList.Images.Add(unknownIcon);

                deviceListView.LargeImageList = this.statusImageList;
                deviceListView.SmallImageList = this.statusImageList;

                foreach (Device info in selectedDevices)
                {
                    // Column 0 holds the status text, and the inserts at positions 1 to 4 fill IP
                    // address, hardware ID, firmware version and an empty message column that
                    // UpdateCurrentDevice writes through SubItems[4].
                    ListViewItem item = deviceListView.Items.Add(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_STATUS_PENDING);
                    item.SubItems.Insert(1, new ListViewItem.ListViewSubItem(item, info.IpAddress));
                    item.SubItems.Insert(2, new ListViewItem.ListViewSubItem(item, info.HardwareID));
                    item.SubItems.Insert(3, new ListViewItem.ListViewSubItem(item, info.FirmwareVersion));
                    item.SubItems.Insert(4, new ListViewItem.ListViewSubItem(item, String.Empty));
                    // The UUID tag is the key UpdateCurrentDevice matches against currentUuid.
                    item.Tag = info.UrnUuid;
                    item.ImageIndex = (int)UpgradeStatus.Pending;
                    item.ToolTipText = info.Hostname;
                    // Falls back to the device name when the hostname is null or empty.
                    if (String.IsNullOrEmpty(info.Hostname))
                    {
                        item.ToolTipText = info.DeviceName;
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "creating list view items");
            }
        }

        private void fileSelectionButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();

            dialog.Filter = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_TYPES;
            dialog.Title = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_FILE_MESSAGE;

            // A cancelled dialog leaves the text unchanged; accepting it raises TextChanged, which
            // enables OK if the file exists.
            if (DialogResult.OK == dialog.ShowDialog())
            {
                fileTextBox.Text = dialog.FileName;
            }
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Before completion OK runs the upgrade; after SetDialogComplete the same button only
            // closes the dialog with OK.
            if (!upgradeComplete)
            {
                // If validation fails nothing changes and the dialog stays open; declining the
                // confirmation closes it with Cancel.
                if (ValidateOptions())
                {
                    if (CheckUserWantsToUpgrade())
                    {
                        using (new SpinCursor())
                        {
                            firmwareFile = fileTextBox.Text;
                            foreach (Device device in selectedDevices)
                            {
                                try
                                {
                                    // Spawn off a thread to communicate with the device and then show a form saying we are doing so...
                                    Thread UpgradeThread = new Thread(new ParameterizedThreadStart(UpgradeDeviceJob));
                                    // Set before Start so that any status the worker reports is
                                    // applied to this device's row.
                                    currentUuid = device.UrnUuid;
                                    UpgradeThread.IsBackground = true;
                                    UpgradeThread.Start(device);

                                    UpgradeProgressForm form = new UpgradeProgressForm(device.IpAddress, UpgradeThread);
                                    // Blocks the loop until the progress form closes, so devices
                                    // are upgraded strictly one after another.
                                    form.ShowDialog();

                                    if (form.ThreadAborted)
                                    {
                                        // An aborted thread never reported a result, so the row is
                                        // marked unknown with an explanatory message.
                                        UpdateCurrentDevice(UpgradeStatus.Unknown, DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_UNKNOWN_MESSAGE);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DiagnosticHelper.ReportException(ex, "while updating firmware");
                                }
                            }
                            // Reached after every device has been tried, whatever each result was.
                            SetDialogComplete();
                        }
                    }
                    else
                    {
                        DialogResult = DialogResult.Cancel;
                    }
                }
            }
            else
            {
                DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Locks the file inputs and Cancel, relabels OK as a close button, and sets the flag that
        /// makes the next OK click close the dialog.
        /// </summary>
        private void SetDialogComplete()
        {
            fileSelectionButton.Enabled = false;
            fileTextBox.Enabled = false;
            cancelButton.Enabled = false;
            formLabel.Enabled = false;
            okButton.Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_CLOSE_BUTTON;
            upgradeComplete = true;
        }

        /// <summary>
        /// Runs on the background thread started by okButton_Click; each exit path that reports a
        /// result goes through CurrentUpgradeSucceeded or CurrentUpgradeFailed, which block until
        /// the UI row is updated.
        /// </summary>
        void UpgradeDeviceJob(object device)
        {
            using (ThreadLifetime autoFreeConnections = new ThreadLifetime())
            {
                try
                {
                    Device deviceInfo = (Device)device;
                    DeviceControl deviceControl = DeviceControl.Instance;
                    string message = "";

                    // The thread name labels debug output for this device.
                    Dbg.ThreadName = "upgrade: " + deviceInfo.IpAddress;
                    DiagnosticHelper.DetailedWriteLine(String.Format("debug: device selected {0} (.FirmwareUpgrade = {1})", deviceInfo.IpAddress, deviceInfo.Capability(".FirmwareUpgrade")));

                    // This is get capabilities and services
                    if (DeviceType.IAPI != deviceInfo.DeviceType)
                    {
                        // IAPI devices skip this check. For others the capability must equal
                        // "True", ignoring case; an empty or other value counts as unsupported.
                        bool firmwareUpgradeSupported = deviceInfo.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase);
                        if (deviceInfo.IsAutoConfigurationMode && !firmwareUpgradeSupported)
                        {
                            // In auto-configuration mode the capabilities are refreshed once and
                            // checked again. A device that is not an OnvifDevice is passed as
                            // null, which the helper turns into a non-zero result, so it is
                            // reported as unsupported.
                            if (GetCapabilitiesAndNecessaryServices(deviceInfo as OnvifDevice) != 0)
                            {
                                CurrentUpgradeFailed(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_NOT_SUPPORTED);
                                return;
                            }
                            if (!deviceInfo.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase))
                            {
                                CurrentUpgradeFailed(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_NOT_SUPPORTED);
                                return;
                            }
                        }
                        else if (!deviceInfo.IsAutoConfigurationMode && !firmwareUpgradeSupported)
                        {
                            CurrentUpgradeFailed(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_NOT_SUPPORTED);
                            return;
                        }
                    }

                    // Offline devices fail before any upgrade is attempted, including IAPI devices
                    // and those that passed the capability check.
                    if (DeviceStatus.Offline == deviceInfo.CurrentStatus)
                    {
                        CurrentUpgradeFailed(DiscoveryTool.Properties.Resources.DEVICE_STATUS_OFFLINE);
                        return;
                    }

                    int deviceResult = 0;
                    // Note: regardless if this is an accepting client device... we DO NOT switch ports on firmware upgrade
                    deviceResult = deviceControl.UpgradeDevice(deviceInfo, firmwareFile, false, deviceInfo.IsInsightCamera, out message);

                    if (0 == deviceResult)
                    {
                        // The row is marked before the device info is refreshed, so the user sees
                        // success even while UpdateDeviceInfo is still running.
                        CurrentUpgradeSucceeded(message);
                        deviceControl.UpdateDeviceInfo(deviceInfo);
                        deviceInfo.CurrentStatus = DeviceStatus.UpgradingFirmware;
                    }
                    else
                    {
                        string reason = message;
                        // For code 3 the device's message is replaced by the invalid-firmware
                        // text; any other non-zero code shows the device's message, or the default
                        // failure text if that is empty.
                        if (ERROR_CODE_INVALID_FIRMWARE == deviceResult)
                        {
                            reason = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_INVALID_MESSAGE;
                        }
                        CurrentUpgradeFailed(reason);
                    }
                }
                catch (Exception ex)
                {
                    // An exception here is only reported; the row is not updated, so it stays
                    // pending unless the progress form reports an abort.
                    DiagnosticHelper.ReportException(ex, "in upgrade firmware thread");
                }
            }
        }

        /// <summary>
        /// Returns 0 when capabilities and service addresses were read and stored on the device,
        /// and a non-zero value otherwise. A null device or missing XAddress throws inside the try
        /// and yields 1 rather than an exception.
        /// </summary>
        int GetCapabilitiesAndNecessaryServices(OnvifDevice deviceInfo)
        {
            int settingsResult = 1;
            try
            {
                if (deviceInfo == null)
                {
                    throw new ArgumentNullException("deviceInfo");
                }

                if (String.IsNullOrEmpty(deviceInfo.OnvifXAddress))
                {
                    throw new ArgumentException(DiscoveryTool.Properties.Resources.ERROR_DEVICE_WITHOUT_XADDRESS, "deviceInfo");
                }

                string username = deviceInfo.Username;
                string password = deviceInfo.Password;

                // The ARP table lock is held across both the ARP reset and the capability request,
                // and is released when the return inside the using block runs.
                using (DiscoveryHelper.OptionalArpTableLock lockofarp = new DiscoveryHelper.OptionalArpTableLock(deviceInfo))
                {
                    deviceInfo.ClearAndSetArp(deviceInfo.OnvifXAddress);
                    settingsResult = TORLEVO.Enterprise.OnvifClient.onvifClient.FnGetCapabilitiesAndServices(
                        deviceInfo.SubnetIpAddress, deviceInfo.DevMgmtServiceAddress,
                        username, password, out ReadOnlyCollection<KeyValuePair<string, string>> settings,
                        out string devMgmtServiceAddress, out string ptzServiceAddress, out string mediaServiceAddress);

                    if (0 == settingsResult)
                    {
                        // The settings are copied into a new list before being stored read-only on
                        // the device.
                        List<KeyValuePair<string, string>> mutableList = new List<KeyValuePair<string, string>>(settings);
                        deviceInfo.Capabilities = mutableList.AsReadOnly();
                        deviceInfo.DevMgmtServiceAddress = devMgmtServiceAddress;
                        deviceInfo.MediaServiceAddress = mediaServiceAddress;
                        deviceInfo.PtzServiceAddress = ptzServiceAddress;
                    }
                    else
                    {
                        // On failure the client's last exception, if any, is traced, and the
                        // non-zero code is still returned.
                        Exception ex = onvifClient.MostRecentException;
                        if (null != ex)
                        {
                            Trace.WriteLine("[FirmwareUpgradeForm:GetCapabilitiesAndServices] Exception Error: " + ex.ToString());
                        }
                    }
                    return settingsResult;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[FirmwareUpgradeForm:GetCapabilitiesAndServices] Exception Error: " + ex.ToString());
                settingsResult = 1;
            }
            return settingsResult;
        }

        private delegate void StringParameterDelegate(String value);
        private void CurrentUpgradeSucceeded(String value)
        {
            if (this.InvokeRequired)
            {
                Dbg.DebugTrace("Task: CurrentUpgradeSucceeded on: {0}", value);
                // Invoke blocks until the UI thread runs the delegate. The worker waits on the task,
                // so it ends only after the row is updated. The UI thread is inside the progress form's
                // ShowDialog at that time, and that modal loop processes the call.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Dbg.DebugTrace("Invoking: CurrentUpgradeSucceeded on: {0}", value);
                        this.Invoke(new StringParameterDelegate(CurrentUpgradeSucceeded), new object[] { value });
                    }
                    catch (Exception e)
                    {
                        Dbg.ReportException(e);
                    }
                }).Wait();
                // On the worker thread the method only waits for the call. The row update happens
                // when the method runs again on the UI thread.
                return;
            }

            // A null or empty value falls back to the default success text.
            string message = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_DEFAULT_SUCCESS;
            if (!String.IsNullOrEmpty(value))
            {
                message = value;
            }

            UpdateCurrentDevice(UpgradeStatus.Success, message);
        }

        private delegate void FailureParameterDelegate(String value);
        /// <summary>
        /// Same marshalling as CurrentUpgradeSucceeded: on the worker it waits for a UI-thread call
        /// of itself, and on the UI thread it writes the failure to the current row.
        /// </summary>
        private void CurrentUpgradeFailed(String failureMessage)
        {
            if (this.InvokeRequired)
            {
                Dbg.DebugTrace("Task: CurrentUpgradeFailed on: {0}", failureMessage);
                // The wait keeps the worker from returning before the row shows the failure, so
                // currentUuid cannot move to the next device first.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Dbg.DebugTrace("Invoking: CurrentUpgradeFailed on: {0}", failureMessage);
                        this.Invoke(new FailureParameterDelegate(CurrentUpgradeFailed), new object[] { failureMessage });
                    }
                    catch (Exception e)
                    {
                        // A failed Invoke is reported and swallowed, so the worker still finishes
                        // and the row may stay pending.
                        Dbg.ReportException(e);
                    }
                }).Wait();
                return;
            }
            
            // A null or empty message falls back to the default failure text.
            string message = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_DEFAULT_FAILURE;
            if (!String.IsNullOrEmpty(failureMessage))
            {
                message = failureMessage;
            }

            UpdateCurrentDevice(UpgradeStatus.Failed, message);
        }

        /// <summary>
        /// Must run on the UI thread. It updates every row whose tag matches currentUuid, ignoring
        /// case, so duplicate UUIDs would all change.
        /// </summary>
        private void UpdateCurrentDevice(UpgradeStatus status, String message)
        {
            for (int index = 0; index < deviceListView.Items.Count; index++)
            {
                if (deviceListView.Items[index].Tag.ToString().Equals(currentUuid, StringComparison.InvariantCultureIgnoreCase))
                {
                    switch (status)
                    {
                        case UpgradeStatus.Failed:
                            {
                                deviceListView.Items[index].Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_STATUS_FAILED;
                                // The image index is the enum value, which relies on the image
                                // order set in SetupListView.
                                deviceListView.Items[index].ImageIndex = (int)UpgradeStatus.Failed;
                            }
                            break;
                        case UpgradeStatus.Success:
                            {
                                deviceListView.Items[index].Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_STATUS_SUCCESS;
                                deviceListView.Items[index].ImageIndex = (int)UpgradeStatus.Success;
                            }
                            break;
                        case UpgradeStatus.Pending:
                            {
                                deviceListView.Items[index].Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_STATUS_PENDING;
                                deviceListView.Items[index].ImageIndex = (int)UpgradeStatus.Pending;
                            }
                            break;
                        // Any value outside the named cases is shown as unknown.
                        default:
                        case UpgradeStatus.Unknown:
                            {
                                deviceListView.Items[index].Text = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_STATUS_UNKNOWN;
                                deviceListView.Items[index].ImageIndex = (int)UpgradeStatus.Unknown;
                            }
                            break;
                    }

                    // Index 4 is the message column inserted in SetupListView.
                    deviceListView.Items[index].SubItems[4].Text = message;
                }
            }


            // On success, the first selected device matching currentUuid is also marked as
            // upgrading, so SelectedDevices reflects the result.
            if (UpgradeStatus.Success == status)
            {
                foreach (Device info in selectedDevices)
                {
                    if (info.SameDevice(currentUuid))
                    {
                        info.CurrentStatus = DeviceStatus.UpgradingFirmware;
                        break;
                    }
                }
            }
        }

        private bool CheckUserWantsToUpgrade()
        {
            // Only an explicit Yes returns true; No or closing the box returns false.
            if (DialogResult.Yes == MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_QUESTION
                                        , DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_TITLE
                                        , MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                return true;
            }

            return false;
        }

        private bool ValidateOptions()
        {
            bool isValid = false;
            // With no devices selected it returns false without showing any message.
            if (0 < selectedDevices.Count)
            {
                // Checked again here because the file can disappear after TextChanged enabled OK.
                if (File.Exists(fileTextBox.Text))
                {
                    isValid = true;
                }
                else
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_INVALID_FILE
                                  , DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_TITLE);
                }
            }

            return isValid;
        }

        private void fileTextBox_TextChanged(object sender, EventArgs e)
        {
            // Runs on every edit, so OK is enabled only while the typed path names an existing
            // file.
            if (File.Exists(fileTextBox.Text))
            {
                okButton.Enabled = true;
            }
            else
            {
                okButton.Enabled = false;
            }
        }

    }
}
