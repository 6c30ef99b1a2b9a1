/*
 * Dialog that configures date, time zone and NTP settings on a list of devices. On load it builds
 * the status list view and the time zone combo, seeds the controls from the first device's current
 * settings, and queries every device for its current time. The first OK click validates the input,
 * locks the controls and takes a snapshot of the choices on the UI thread. SetTimeInfoJob then
 * applies that snapshot on a background thread while a modal wait form is shown, and the
 * per-device statuses it fills in are copied back into the list view and the Device objects. The
 * timeSet and cancelIsRetry flags turn OK into Close and, after any failure, Cancel into Retry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DiscoveryTool.Properties;
using TORLEVO.Enterprise;
using TimeZoneConverter;

namespace DiscoveryTool
{
    public partial class NTPServerForm : Form
    {
        /// <summary>
        /// Replaced by the caller's list in the constructor, so the Device objects changed by
        /// UpdateTimeData are the caller's own.
        /// </summary>
        List<Device> selectedDevices = new List<Device>();
        /// <summary>
        /// Holds the empty, failed and success images in that order; the StatusImageType casts used
        /// for ImageIndex depend on that order.
        /// </summary>
        ImageList statusImageList = new ImageList();
        /// <summary>
        /// Time budget for one device; SetDeviceTimes multiplies it by the device count before
        /// passing it to the wait form.
        /// </summary>
        int MaxTimeToSetNTP = 60000;

        // This is kind of a peer of the wait form -- it gets created by the main thread but
        // for many purposes is owned by the worker thread.  The main thread needs to keep track
        // of it for a a couple of reasons (done ? cancel any button).  The worker thread wants
        // to modify some of its attributes, but it does NOT need to know about the UI.
        private WaitOnThreadProgressForm sideDoorToWaitForm = null;

        /// <summary>
        /// Index into the combo, whose items follow TimeZoneInfo.GetSystemTimeZones() order;
        /// SetupControls usually overrides it from a device's zone.
        /// </summary>
        private const int DefaultTimeZoneIndex = 2;

        /// <summary>
        /// True once an apply has run; it makes the next OK click close the dialog instead of
        /// applying again.
        /// </summary>
        bool timeSet = false;
        /// <summary>
        /// Set when an apply reports any failure, so the Cancel button acts as Retry and re-enables
        /// editing.
        /// </summary>
        bool cancelIsRetry = false;

        public string MasterUsername { get; set; }

        public string MasterPassword { get; set; }

        /// <summary>
        /// The devices list is stored by reference; username and password are only kept in the
        /// public properties.
        /// </summary>
        public NTPServerForm(List<Device> devices, string username, string password)
        {
            InitializeComponent();
            // Runs after InitializeComponent so the controls it works on already exist.
            Program.ApplyCultureInfo(this);
            selectedDevices = devices;
            MasterUsername = username;
            MasterPassword = password;
        }

        /// <summary>
        /// Controls must be set up first: checkButton_Click matches devices to list rows by Tag,
        /// and those rows are created in SetupListView.
        /// </summary>
        private void NTPServerForm_Load(object sender, EventArgs e)
        {
            SetupControls();
            // Queries every device on the UI thread before the dialog is usable, so the message
            // column shows each device's current time.
            checkButton_Click(null, null);
        }

        private void SetupControls()
        {
            try
            {
                // The list view and combo are filled before any branch below sets SelectedIndex or
                // reads the device settings.
                SetupListView();
                EnumerateCombo();
                datePicker.Format = DateTimePickerFormat.Custom;
                // Starts checked; when the chosen zone has no daylight saving, the checkbox is
                // hidden and every reader treats it as unchecked.
                dstCheckBox.Checked = true;
                // Only the first device decides which mode and values are shown, even when several
                // devices are selected.
                if (selectedDevices.Count >= 1)
                {
                    // An unknown NTP state falls back to manual mode showing this computer's time
                    // and zone.
                    if (BooleanFlag.Unknown == selectedDevices[0].TimeUsesNtp)
                    {
                        SetupManualTime();
                    }
                    else if (BooleanFlag.True == selectedDevices[0].TimeUsesNtp)
                    {
                        if (BooleanFlag.True == selectedDevices[0].NtpUsesDhcp)
                        {
                            // On Axis cameras: if based upon DHCP, don't show the "NTP Server" settings,
                            // more intuitively show Manual instead (and display time based on NTP determination)
                            SetupManualTime();
                        }
                        else
                        {
                            // A device with an explicit server opens in server mode with its
                            // address and zone filled in.
                            serverTimeRadioButton.Checked = true;
                            ntpServerControl.Text = selectedDevices[0].NtpServerAddress;
                            // Setting SelectedIndex also raises the combo's value-changed event,
                            // which shows or hides the DST checkbox for that zone.
                            timeZoneCombo.SelectedIndex = GetTimeZoneComboIndex(selectedDevices[0].TimeZoneInfo);
                        }
                    }
                    else
                    {
                        // A device known not to use NTP opens in manual mode with its own zone and
                        // reported local time.
                        manualTimeRadioButton.Checked = true;
                        timeZoneCombo.SelectedIndex = GetTimeZoneComboIndex(selectedDevices[0].TimeZoneInfo);
                        DateTime deviceDateTime = GetTimeToDisplay(selectedDevices[0]);
                        datePicker.Value = deviceDateTime;
                        timePicker.Value = deviceDateTime;
                    }
                }
                else
                {
                    // no devices selected??? this shouldn't happen.
                    manualTimeRadioButton.Checked = true;
                    // With no devices the list view stays empty and the form still opens in manual
                    // mode.
                    DiagnosticHelper.WriteLine("No devices selected");
                }
            }
            catch (Exception ex)
            {
                // Any failure here is reported and the form still opens with whatever controls
                // were set before the failure.
                DiagnosticHelper.ReportException(ex, "setting up controls on form");
            }
        }

        /// <summary>
        /// Returns the device's LocalTime unchanged; both pickers take their date and time parts
        /// from it.
        /// </summary>
        private DateTime GetTimeToDisplay(Device selectedDevice)
        {
            DateTime deviceDateTime = selectedDevice.LocalTime;
            return deviceDateTime;
        }

        /// <summary>
        /// Shows this computer's time and local zone, converted to a combo index by name matching.
        /// </summary>
        private void SetupManualTime()
        {
            manualTimeRadioButton.Checked = true;
            datePicker.Value = DateTime.Now;
            timePicker.Value = DateTime.Now;
            timeZoneCombo.SelectedIndex = GetTimeZoneComboIndex(TimeZoneInfo.Local);
        }

        /// <summary>
        /// Items are added in GetSystemTimeZones() order, which GetTimezoneToSave and
        /// timeZoneCombo_SelectedValueChanged rely on when they map an index back to a zone.
        /// </summary>
        private void EnumerateCombo()
        {
            foreach (TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
            {
                // Mono's DisplayName is only an abbreviation ("EST", "-11"); show "(UTC-05:00) America/New_York" there.
                timeZoneCombo.Items.Add(tzi.DisplayName.StartsWith("(") ? tzi.DisplayName
                    : string.Format("(UTC{0}{1:hh\\:mm}) {2}", tzi.BaseUtcOffset < TimeSpan.Zero ? "-" : "+", tzi.BaseUtcOffset, tzi.Id));
            }
            // Setting the index also fires the combo's value-changed handler, so DST visibility
            // matches this default until a device zone replaces it.
            timeZoneCombo.SelectedIndex = DefaultTimeZoneIndex;
        }

        /// <summary>
        /// Builds three columns: status, IP address and message; the message sub-item is only added
        /// later by UpdateListViewEntry.
        /// </summary>
        private void SetupListView()
        {
            try
            {
                Image _EmptyImage = Resources.EmptyImage;
                Image _FailedImage = Resources.FailedImage;
                Image _SuccessImage = Resources.SuccessImage;

                // The add order gives the image indices 0, 1 and 2 used through StatusImageType.
                statusImageList.Images.Add(_EmptyImage);
                statusImageList.Images.Add(_FailedImage);
                statusImageList.Images.Add(_SuccessImage);

                deviceListView.LargeImageList = this.statusImageList;
                deviceListView.SmallImageList = this.statusImageList;

                // Column headers come from resources; the widths below are applied by position, 0
                // to 2.
                deviceListView.Columns.Add(Resources.NTP_STATUS_COLUMN);
                deviceListView.Columns.Add(Resources.NTP_IP_ADDRESS_COLUMN);
                deviceListView.Columns.Add(Resources.NTP_MESSAGE_COLUMN);

                deviceListView.Columns[0].Width = 80;
                deviceListView.Columns[1].Width = 100;
                deviceListView.Columns[2].Width = 240;

                // Adds one row per device, in list order, each starting with the pending text and
                // the empty image.
                foreach (Device device in selectedDevices)
                {
                    ListViewItem listViewItem = deviceListView.Items.Add(Resources.NTP_STATUS_PENDING);

                    ListViewItem.ListViewSubItem listSubViewItemIpAddress
                        = new ListViewItem.ListViewSubItem(listViewItem, device.IpAddress);

                    // At index 1 the IP sits after the status text, which is sub-item 0.
                    listViewItem.SubItems.Insert(1, listSubViewItemIpAddress);
                    // The device's UrnUuid in the Tag is the key that UpdateListView and
                    // checkButton_Click use to find this row again.
                    listViewItem.Tag = device.UrnUuid;
                    listViewItem.ImageIndex = (int)StatusImageType.Clear;
                    // The hostname is the tooltip at first; checkButton_Click later appends the
                    // time offset to it.
                    listViewItem.ToolTipText = device.Hostname;
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "creating list view items");
            }
        }

        /// <summary>
        /// Two-phase button: the first valid click applies the settings and relabels itself Close,
        /// and the next click closes the dialog with OK.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            if (!timeSet)
            {
                // When validation fails, nothing is locked and timeSet stays false, so the user
                // can edit and click again.
                if (ValidateControls())
                {
                    // Client has ok'ed changes, now do them.
                    cancelButton.Enabled = false;
                    // Every editable control is locked so the snapshot taken for the worker thread
                    // matches what stays on screen.
                    datePicker.Enabled = false;
                    timePicker.Enabled = false;
                    nowButton.Enabled = false;
                    timeZoneCombo.Enabled = false;
                    ntpServerControl.Enabled = false;
                    serverTimeRadioButton.Enabled = false;
                    manualTimeRadioButton.Enabled = false;
                    computerTimeRadioButton.Enabled = false;
                    dstCheckBox.Enabled = false;

                    // Blocks until the modal wait form closes; true only when every device reports
                    // success.
                    bool result = SetDeviceTimes();
                    // Set even on failure, so OK now closes the dialog and only Retry returns to
                    // editing.
                    timeSet = true;
                    okButton.Text = Resources.NTP_CLOSE_BUTTON_TEXT;
                    // On a partial or full failure Cancel becomes Retry, so the user can adjust
                    // the settings and apply again.
                    if (!result)
                    {
                        cancelButton.Enabled = true;
                        cancelButton.Text = Resources.NTP_RETRY_BUTTON_TEXT;
                        cancelIsRetry = true;
                    }
                }
            }
            else
            {
                // Setting DialogResult on a modal form closes it.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            DiagnosticHelper.AlwaysWriteLine("{0}: debug: cancel was clicked!", DiagnosticHelper.CurrentLocation);
            // In retry mode this click does not close; it restores the pre-apply button labels and
            // flags and unlocks the controls.
            if (cancelIsRetry)
            {
                cancelButton.Text = Resources.NTP_CANCEL_BUTTON_TEXT;
                cancelIsRetry = false;
                okButton.Text = Resources.NTP_APPLY_BUTTON_TEXT;
                timeSet = false;

                cancelButton.Enabled = true;
                datePicker.Enabled = true;
                timePicker.Enabled = true;
                nowButton.Enabled = true;
                timeZoneCombo.Enabled = true;
                ntpServerControl.Enabled = true;
                serverTimeRadioButton.Enabled = true;
                manualTimeRadioButton.Enabled = true;
                computerTimeRadioButton.Enabled = true;
                dstCheckBox.Enabled = true;
            }
            else
            {
                // Outside retry mode, Cancel closes the dialog without applying anything.
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Returns false if server mode has an empty address, or if a manual time differs from the
        /// current time by more than three minutes and the user does not confirm it.
        /// </summary>
        private bool ValidateControls()
        {
            bool valid = true;
            // Only an empty string is rejected; whitespace-only text passes and is later sent as a
            // request to take NTP from DHCP.
            if (serverTimeRadioButton.Checked && string.IsNullOrEmpty(ntpServerControl.Text))
            {
                valid = false;
                MessageBox.Show(Resources.NTP_INVALID_CONTROL_VALUE, Resources.GENERIC_MESSAGE_BOX_TITLE);
            }

            if (manualTimeRadioButton.Checked)
            {
                bool dst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'

                TimeZoneInfo pickedTimezone = GetTimezoneToSave();
                DateTime remoteUtc = GetUtcTimeToSave();
                // The picked time is first converted to UTC with GetUtcTimeToSave so it compares
                // directly with UtcNow.
                TimeSpan delta = remoteUtc - DateTime.UtcNow;  // will be negative if the picker shows a time in the past
                // Three minutes is the tolerance; for example, a picker set ten minutes behind
                // gives a delta of minus ten minutes, which exceeds it and prompts.
                if (Math.Abs(delta.Ticks) > TimeSpan.TicksPerMinute * 3)
                {
                    DialogResult choice
                        = MessageBox.Show(string.Format(Resources.NTP_CONFIG_DATETIME_DISCREPENCY, delta),
                                Resources.GENERIC_MESSAGE_BOX_TITLE,
                                MessageBoxButtons.YesNoCancel);

                    // Only Yes accepts the difference; both No and Cancel return false and keep
                    // the dialog open for editing.
                    if ((System.Windows.Forms.DialogResult.Yes == choice))  // User expects a time change.
                    {
                        valid = true;
                    }
                    else
                    {
                        valid = false;  // user wants to fix
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Joins the date picker's date with the time picker's time of day and treats the result as
        /// wall-clock time in the chosen zone.
        /// </summary>
        private DateTime GetUtcTimeToSave()
        {
            DateTime dateTime = datePicker.Value.Date + timePicker.Value.TimeOfDay;
            TimeZoneInfo tzi = GetTimezoneToSave();
            bool dst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'

            // With DST turned off in a zone that has it, a zone without daylight-saving rules is
            // used, so only the base offset applies.
            if (tzi.SupportsDaylightSavingTime && (dst == false))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: TZI supports DST but user doesn't want DST!", DiagnosticHelper.CurrentLocation);
                DiagnosticHelper.DetailedWriteLine("debug: +TZI            = {0}", tzi.Id);
                tzi = DiscoveryHelper.TimeZoneInfoWithoutDaylightSavings(tzi);
                DiagnosticHelper.DetailedWriteLine("debug: -TZI            = {0}", tzi.Id);
            }

            DiagnosticHelper.DetailedWriteLine("debug: .RemoteDateTime = {0}", dateTime);
            // For example, 14:30 in a zone whose offset is minus five hours gives 14:30 minus
            // (-05:00), which is 19:30 UTC.
            TimeSpan offset = tzi.GetUtcOffset(dateTime);
            DateTime utcDateTime = dateTime - offset;
            // The subtraction keeps the picker's DateTimeKind, so the kind is set to Utc
            // explicitly for later consumers.
            utcDateTime = DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc);
            DiagnosticHelper.DetailedWriteLine("debug: .UtcDateTime    = {0}", utcDateTime);

            return utcDateTime;
        }

        /// <summary>
        /// Formats the UTC time as it will read in the device's own zone, for display on the wait
        /// form during a manual set.
        /// </summary>
        private string GetRemoteTimeEquivalent(DateTime utcDateTime, DeviceConfigurationInfo deviceInfo)
        {
            TimeZoneInfo tzi = deviceInfo.TimeZoneInfo;
            bool dst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'

            // Applies the same DST rule as GetUtcTimeToSave, but to the device's zone rather than
            // the one chosen in the combo.
            if (tzi.SupportsDaylightSavingTime && (dst == false))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: TZI supports DST but user doesn't want DST!", DiagnosticHelper.CurrentLocation);
                DiagnosticHelper.DetailedWriteLine("debug: +TZI            = {0}", tzi.Id);
                tzi = DiscoveryHelper.TimeZoneInfoWithoutDaylightSavings(tzi);
                DiagnosticHelper.DetailedWriteLine("debug: -TZI            = {0}", tzi.Id);
            }

            DateTime remoteDateTime = TimeZoneInfo.ConvertTime(utcDateTime, tzi);

            // The "s" format gives a sortable date and time with a T separator, which is swapped
            // for a space; the label keeps the device's zone id.
            return string.Format(Resources.NTP_CONFIG_DATETIME_FORMAT,
                remoteDateTime.ToString("s").Replace("T", " "),
                deviceInfo.TimeZoneInfo.Id);
        }

        /// <summary>
        /// Maps the combo's selected index back to a system zone by position; if that lookup
        /// throws, for example with no selection, UTC is returned.
        /// </summary>
        private TimeZoneInfo GetTimezoneToSave()
        {
            TimeZoneInfo tzi = TimeZoneInfo.Utc;
            try
            {
                tzi = TimeZoneInfo.GetSystemTimeZones().ElementAt(timeZoneCombo.SelectedIndex);
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex);
            }

            return tzi;
        }

        /// <summary>
        /// Runs the worker job behind a modal wait form, then reads the statuses it wrote and
        /// reports whether every device succeeded.
        /// </summary>
        private bool SetDeviceTimes()
        {
            bool result = false;

            using (new SpinCursor())
            {
                try
                {
                    // this allows us to get back info from the worker thread and
                    // has it in a structure here (UI thread) so we can display the results
                    Thread thread = new Thread(new ParameterizedThreadStart(SetTimeInfoJob));

                    // The snapshot is taken on the UI thread before the thread starts, so the
                    // worker reads only this object and not the controls' values.
                    TimeConfigurationInfo infoForWorkerThread = GetConfigInfoForWorkerThread();
                    // For example, three devices give 3 * 60000 = 180000 as the wait form's
                    // budget.
                    int totalTime = infoForWorkerThread.Devices.Count * MaxTimeToSetNTP;

                    // this object wants some attribute setting on it, and this is kind of two-sides of
                    // the same coin object -- it has a reference to the dialog it's editing, but
                    // isn't suppose to do things with it (this decreases UI thread dependency).
                    try
                    {
                        // Assigned before the thread starts, so the worker can update the form's
                        // text as soon as it runs.
                        sideDoorToWaitForm = new WaitOnThreadProgressForm(Resources.NTP_WAIT_DLG_TITLE,
                            Resources.NTP_WAIT_DLG_TEXT, thread, totalTime, true);
                        // As a background thread it does not keep the process alive if the
                        // application exits while it runs.
                        thread.IsBackground = true;
                        thread.Start(infoForWorkerThread);
                        // ShowDialog blocks this thread until the wait form closes; the field is
                        // then cleared, which the worker checks before touching the form.
                        sideDoorToWaitForm.ShowDialog();
                        sideDoorToWaitForm = null;
                    }
                    catch (Exception waitEx)
                    {
                        DiagnosticHelper.ReportException(waitEx, "waiting for thread form");
                    }

                    // Runs even if the wait form failed; a device the worker never reached shows
                    // whatever status its info object holds.
                    UpdateListView(infoForWorkerThread.Devices);
                    UpdateTimeData(infoForWorkerThread);

                    // Starts true and turns false at the first non-success status, so an empty
                    // device list also counts as success.
                    result = true;
                    foreach (DeviceConfigurationInfo info in infoForWorkerThread.Devices)
                    {
                        if (TimeConfigurationResult.Success != info.UpdateStatus)
                        {
                            result = false;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "while processing conflict");
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the settings that were just applied back onto each Device whose update succeeded;
        /// failed devices keep their previous values.
        /// </summary>
        private void UpdateTimeData(TimeConfigurationInfo deviceInfo)
        {
            foreach (DeviceConfigurationInfo info in deviceInfo.Devices)
            {
                if (TimeConfigurationResult.Success == info.UpdateStatus)
                {
                    foreach (Device device in selectedDevices)
                    {
                        // Devices are matched by UrnUuid, and the inner loop stops at the first
                        // match.
                        if (device.SameDevice(info.UrnUuid))
                        {
                            device.TimeUsesDst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'
                            device.TimeZoneInfo = GetTimezoneToSave();
                            // The pickers are read again here; the controls are locked during an
                            // apply, so this matches the time that was sent.
                            device.UtcTime = GetUtcTimeToSave();
                            
                            // Only server mode stores an NTP address; manual and computer-time
                            // modes mark the device as not using NTP.
                            if (serverTimeRadioButton.Checked)
                            {
                                device.TimeUsesNtp = BooleanFlag.True;
                                device.NtpServerAddress = deviceInfo.NtpServer;
                            }
                            else if (manualTimeRadioButton.Checked || computerTimeRadioButton.Checked)
                            {
                                device.TimeUsesNtp = BooleanFlag.False;
                            }

                            // Cleared in every mode, including server mode with a blank address.
                            device.NtpUsesDhcp = BooleanFlag.False;
                            break;
                        }
                    }
                }
            }
        }

        // Converts display information (what the user wants setup to look like) -- off the screen
        // at this point so okay to snag in a thread-safe ish manner -- to a single instance of
        // the structure used to return processed network results/status.  Builds it to be passed
        // to the worker thread handling network comms, with the output structure already setup,
        // waiting to get filled out.
        private TimeConfigurationInfo GetConfigInfoForWorkerThread()
        {
            // Every dependent value is read once here, so the worker never has to touch the
            // controls for them.
            TimeConfigurationInfo configurationParameters = new TimeConfigurationInfo();
            configurationParameters.Timezone = GetTimezoneToSave();
            configurationParameters.UsesDst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'
            configurationParameters.UtcTime = GetUtcTimeToSave();

            if (serverTimeRadioButton.Checked)
            {
                configurationParameters.UsesManual = false;
                configurationParameters.SyncToComputer = false;
                configurationParameters.NtpServer = ntpServerControl.Text;
                // Validation already rejects an empty address, so this is true only for
                // whitespace-only text, which asks the device to take its server from DHCP.
                configurationParameters.NtpUsesDhcp = string.IsNullOrWhiteSpace(ntpServerControl.Text);
            }
            else if (manualTimeRadioButton.Checked)
            {
                // Manual mode sends the picked time converted to UTC.
                configurationParameters.UsesManual = true;
                configurationParameters.SyncToComputer = false;
                configurationParameters.NtpUsesDhcp = false;
            }
            else if (computerTimeRadioButton.Checked)
            {
                // Computer-time mode is also sent as a manual set, but the worker takes
                // DateTime.UtcNow at the moment each device is processed.
                configurationParameters.UsesManual = true;
                configurationParameters.SyncToComputer = true;
                configurationParameters.NtpUsesDhcp = false;
            }
            else
            {
                // With no radio button checked the mode fields stay at their defaults and the
                // snapshot is still returned.
                DiagnosticHelper.WriteLine("Invalid UI values");
            }

            foreach (Device device in selectedDevices)
            {
                // One output slot per device, in list order, for the worker to fill with its
                // status.
                DeviceConfigurationInfo deviceInfo = new DeviceConfigurationInfo(device);
                configurationParameters.Devices.Add(deviceInfo);
            }

            return configurationParameters;
        }

        // Call when worker thread is all done and results are available.
        // Updates the ListView row according to the config info structure (output of worker thread) by
        // determining which (if any) of the displayed rows matches that device.
        private void UpdateListView(List<DeviceConfigurationInfo> devices)
        {
            // iterate through returned list, update the listview -- "finding" the right row
            foreach (DeviceConfigurationInfo info in devices)
            {
                // Every row whose Tag matches is updated; the loop does not stop at the first
                // match.
                for (int i = 0; i < deviceListView.Items.Count; i++)
                {
                    // The Tag holds the UrnUuid set in SetupListView, and the comparison ignores
                    // case.
                    if (deviceListView.Items[i].Tag.ToString().Equals(info.UrnUuid, StringComparison.InvariantCultureIgnoreCase))
                    {
                        UpdateListViewEntry(i, info.UpdateStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a result to a status text, a status image and a message for the third column.
        /// </summary>
        private void UpdateListViewEntry(int itemIndex, TimeConfigurationResult status)
        {
            string text = string.Empty;
            int imageIndex = 0;
            string tooltip = string.Empty;

            // Every case except Success uses the same failed text and image; only the message
            // tells the failures apart.
            switch (status)
            {
                case TimeConfigurationResult.Success:
                    text = Resources.NTP_CONFIG_SUCCESS;
                    imageIndex = (int)StatusImageType.Success;
                    tooltip = Resources.NTP_CONFIG_SUCCESS_MESSAGE;
                    break;

                case TimeConfigurationResult.DateTimeFailure:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_DATETIME_FAILED_MESSAGE;
                    break;

                case TimeConfigurationResult.NtpFailure:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_NTP_FAILED_MESSAGE;
                    break;

                case TimeConfigurationResult.NotSupported:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_NOT_SUPPORTED_MESSAGE;
                    break;

                case TimeConfigurationResult.TimeZoneNotSupported:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_TIMEZONE_NOT_SUPPORTED_MESSAGE;
                    break;

                case TimeConfigurationResult.InvalidUsernamePassword:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_INVALID_USERNAME_PASSWORD;
                    break;

                // Any status not listed above, including the GenericFailure set by SetTimeInfoJob,
                // gets the generic failure message.
                default:
                    text = Resources.NTP_CONFIG_FAILED;
                    imageIndex = (int)StatusImageType.Fail;
                    tooltip = Resources.NTP_CONFIG_FAILED_MESSAGE;
                    break;
            }

            // The message is written into the message column, not into the row's tooltip.
            UpdateListViewEntry(itemIndex, text, imageIndex, tooltip);
        }

        /// <summary>
        /// An index outside the rows is ignored; inside the range it sets the status text and image
        /// and writes the message column.
        /// </summary>
        private void UpdateListViewEntry(int itemIndex, string text, int image, string message)
        {
            if (itemIndex >= 0 && itemIndex < deviceListView.Items.Count)
            {
                deviceListView.Items[itemIndex].Text = text;
                deviceListView.Items[itemIndex].ImageIndex = image;

                // Rows start with two sub-items (status and IP), so the first message is inserted
                // at index 2 and later calls overwrite it.
                if(deviceListView.Items[itemIndex].SubItems.Count < 3)
                {
                    ListViewItem.ListViewSubItem listSubViewItemMessageSub
                        = new ListViewItem.ListViewSubItem(deviceListView.Items[itemIndex], message);

                    deviceListView.Items[itemIndex].SubItems.Insert(2, listSubViewItemMessageSub);
                }
                else
                {
                    deviceListView.Items[itemIndex].SubItems[2].Text = message;
                }
            }
        }

        // Call this in a thread.  This does the job of filling out a structure that's used by
        // the main thread to update the screen when it's safe.  The main UI thread passes this
        // structure to the thread so it can have access to it when it finishes 'coming home'
        // so to speak.
        private void SetTimeInfoJob(object dateInfoObject)
        {
            // this allows traceability of the thread
            using (new TORLEVO.Enterprise.ThreadLifetime())
            {
                // The thread name is updated per device below, so diagnostics show which IP
                // address is being set.
                TORLEVO.Enterprise.Dbg.ThreadName = "setTime";

                // the object representing the data is really a structure containing a few
                // attributes -- it gets passed in by the UI pieces and attached/passed to this
                // thread, to get modified and handed back to the UI pieces when thread is complete.
                TimeConfigurationInfo deviceInfo = (TimeConfigurationInfo)dateInfoObject;
                try
                {
                    // One shared DeviceControl instance handles all devices, one after another in
                    // list order.
                    DeviceControl deviceControl = DeviceControl.Instance;
                    foreach (DeviceConfigurationInfo info in deviceInfo.Devices)
                    {
                        TORLEVO.Enterprise.Dbg.ThreadName = "setTime: " + info.IpAddress;

                        // In computer-time mode each device gets the current UTC time at its own
                        // turn; otherwise every device gets the same snapshot time.
                        DateTime remoteDateTime = deviceInfo.SyncToComputer
                            ? DateTime.UtcNow
                            : deviceInfo.UtcTime;
                        DiagnosticHelper.DetailedWriteLine("debug: .SyncTime       = {0}", remoteDateTime);

                        // The UI thread clears the field once the wait form closes, and a disposed
                        // form is skipped, so text updates go only to a live form.
                        if ((sideDoorToWaitForm != null) && !sideDoorToWaitForm.IsDisposed)
                        {
                            if (deviceInfo.UsesManual)
                            {
                                // The manual text shows the POSIX zone string built from the
                                // chosen zone and DST flag, the UTC time and the device-local
                                // equivalent.
                                string posixTz = DiscoveryHelper.GetPosixTimeZoneFromTimeZoneInfo(deviceInfo.Timezone.Id, deviceInfo.UsesDst);
                                sideDoorToWaitForm.SetTitleAndText(
                                    Resources.NTP_WAIT_DLG_TITLE,
                                    string.Format(Resources.NTP_WAIT_DLG_MANUAL_FORMAT,
                                        info.IpAddress,
                                        posixTz,
                                        remoteDateTime.ToString("s").Replace("T", " "),
                                        GetRemoteTimeEquivalent(remoteDateTime, info)));
                            }
                            else
                            {
                                // In NTP mode the text names "DHCP" or the server address,
                                // following the same flag that is sent to the device.
                                sideDoorToWaitForm.SetTitleAndText(
                                    Resources.NTP_WAIT_DLG_TITLE,
                                    string.Format(Resources.NTP_WAIT_DLG_NTP_FORMAT, info.IpAddress,
                                        deviceInfo.NtpUsesDhcp ? "DHCP" : deviceInfo.NtpServer));
                            }
                        }

                        // The status stored here is what UpdateListView and SetDeviceTimes read
                        // later; the value that stands is the one from the later of these two
                        // calls.
                        info.UpdateStatus = deviceControl.SetTimeInfo(info, deviceInfo.UsesManual,
                            remoteDateTime, deviceInfo.Timezone, deviceInfo.UsesDst, deviceInfo.NtpUsesDhcp, deviceInfo.NtpServer);
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: SetTimeInfo.1: {1} returned {2}", DiagnosticHelper.CurrentLocation, info.IpAddress, info.UpdateStatus);

                        info.UpdateStatus = deviceControl.SetTimeInfo(info, deviceInfo.UsesManual,
                            remoteDateTime, deviceInfo.Timezone, deviceInfo.UsesDst, deviceInfo.NtpUsesDhcp, deviceInfo.NtpServer);
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: SetTimeInfo.2: {1} returned {2}", DiagnosticHelper.CurrentLocation, info.IpAddress, info.UpdateStatus);
                    }
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "in SetTimeInfoJob");
                    // Devices not yet processed still hold Unknown and are marked GenericFailure;
                    // devices already done keep their own result.
                    foreach (DeviceConfigurationInfo info in deviceInfo.Devices)
                    {
                        if (TimeConfigurationResult.Unknown == info.UpdateStatus)
                        {
                            info.UpdateStatus = TimeConfigurationResult.GenericFailure;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manual mode enables the date and time pickers and the Now button, and disables the
        /// server address box.
        /// </summary>
        private void manualTimeRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (manualTimeRadioButton.Checked)
            {
                datePicker.Enabled = true;
                timePicker.Enabled = true;
                nowButton.Enabled = true;
                ntpServerControl.Enabled = false;
                dstCheckBox.Enabled = true;
            }
        }

        /// <summary>
        /// Wired to the server radio button: server mode disables the time pickers and Now and
        /// enables the address box.
        /// </summary>
        private void manualRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (serverTimeRadioButton.Checked)
            {
                datePicker.Enabled = false;
                timePicker.Enabled = false;
                nowButton.Enabled = false;
                ntpServerControl.Enabled = true;
                dstCheckBox.Enabled = true;
            }
        }

        /// <summary>
        /// Fills both pickers with this computer's current time converted into the selected zone,
        /// dropping DST when it is turned off.
        /// </summary>
        private void nowButton_Click(object sender, EventArgs e)
        {
            try
            {
                TimeZoneInfo selectedTimeZone = GetTimezoneToSave();
                bool dst = dstCheckBox.Visible ? dstCheckBox.Checked : false; // if user can't choose, assume 'not'

                if (selectedTimeZone.SupportsDaylightSavingTime && (dst == false))
                {
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: TZI supports DST but user doesn't want DST!", DiagnosticHelper.CurrentLocation);
                    DiagnosticHelper.DetailedWriteLine("debug: +TZI            = {0}", selectedTimeZone.Id);
                    selectedTimeZone = DiscoveryHelper.TimeZoneInfoWithoutDaylightSavings(selectedTimeZone);
                    DiagnosticHelper.DetailedWriteLine("debug: -TZI            = {0}", selectedTimeZone.Id);
                }

                DateTime currentLocalTime = DateTime.Now;
                DiagnosticHelper.DetailedWriteLine("debug: .ClientDateTime = {0}", currentLocalTime);
                // Converts from local time using the zone chosen in the combo, so the pickers show
                // the target zone's wall clock.
                DateTime remoteDateTime = TimeZoneInfo.ConvertTime(currentLocalTime, selectedTimeZone);
                DiagnosticHelper.DetailedWriteLine("debug: .RemoteDateTime = {0}", remoteDateTime);
                datePicker.Value = remoteDateTime;
                timePicker.Value = remoteDateTime;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "setting time to now");
            }
        }

        /// <summary>
        /// Returns the combo index of a zone matched by its id or by its IANA equivalent, or 0 when
        /// nothing matches or an error occurs.
        /// </summary>
        private int GetTimeZoneComboIndex(TimeZoneInfo timeZoneInfo)
        {
            int MICHIGAN_TIME_ZONE_INDEX = 0;
            try
            {
                int i = 0;
                // Mono lists IANA zone ids; a zone read from a device carries its Windows id.
                string ianaId;
                // When no mapping exists the out value is null, and Equals(null) is false, so only
                // the id comparison can match.
                TZConvert.TryWindowsToIana(timeZoneInfo.Id, out ianaId);
                foreach(TimeZoneInfo tzi in TimeZoneInfo.GetSystemTimeZones())
                {
                    // The loop does not stop, so if several zones match, the index of the last one
                    // is returned.
                    if(tzi.Id.Equals(timeZoneInfo.Id) || tzi.Id.Equals(ianaId))
                    {
                        // The index counts zones in GetSystemTimeZones() order, the same order
                        // EnumerateCombo used to fill the combo.
                        MICHIGAN_TIME_ZONE_INDEX = i;
                    }
                    i++;
                }
            }
            catch(Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "getting time zone index");
            }
            return MICHIGAN_TIME_ZONE_INDEX;
        }

        /// <summary>
        /// Shows the DST checkbox only for zones that observe daylight saving; a hidden checkbox is
        /// read as false everywhere.
        /// </summary>
        private void timeZoneCombo_SelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The index maps back to a zone by position, as in GetTimezoneToSave; an
                // out-of-range index is reported and visibility left unchanged.
                TimeZoneInfo selectedTimeZone = TimeZoneInfo.GetSystemTimeZones().ElementAt(timeZoneCombo.SelectedIndex);
                dstCheckBox.Visible = selectedTimeZone.SupportsDaylightSavingTime;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "changing time zone");
            }
        }

        /// <summary>
        /// Also called from the form's load; it asks each device for its time info and shows the
        /// result in that device's row.
        /// </summary>
        private void checkButton_Click(object sender, EventArgs e)
        {
            DeviceControl deviceControl = DeviceControl.Instance;
            foreach (Device device in selectedDevices)
            {
                try
                {
                    bool result = false;
                    // GetTimeInfo fills the device's LocalTime, TimeZoneInfo and TimeOffset used
                    // below; a false return shows the retrieve-failure message instead.
                    result = deviceControl.GetTimeInfo(device);

                    for (int i = 0; i < deviceListView.Items.Count; i++)
                    {
                        // Rows are matched by the UrnUuid stored in the Tag, ignoring case; the
                        // loop stops at the first match.
                        if (deviceListView.Items[i].Tag.ToString().Equals(device.UrnUuid, StringComparison.OrdinalIgnoreCase))
                        {
                            // Passes the row's current text and image back in, so only the message
                            // column changes.
                            UpdateListViewEntry(i,
                                deviceListView.Items[i].Text, deviceListView.Items[i].ImageIndex,
                                result ? string.Format(Resources.NTP_CONFIG_DATETIME_FORMAT, device.LocalTime.ToString(), device.TimeZoneInfo.ToString()) : Resources.NTP_CONFIG_DATETIME_FAILED_RETRIEVE);
                            // The tooltip is rebuilt from the hostname each time, so repeated
                            // checks do not keep appending offset lines.
                            deviceListView.Items[i].ToolTipText = device.Hostname + "\n" + string.Format(Resources.NTP_CONFIG_DATETIME_SYNC_FORMAT, device.TimeOffset);
                            break;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failing device is reported and the loop goes on to the next device.
                    DiagnosticHelper.ReportException(ex, "GetTimeInfo: {0}", device.IpAddress);
                }
            }
        }
    }
}
