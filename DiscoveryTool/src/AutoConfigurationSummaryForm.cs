/*
 * Shows a per-camera progress grid for a multi-step auto configuration run and decides, step by
 * step, when each camera has finished, come back online or been given up on. A caller prepares
 * each step with DefaultProperties. Worker threads then report each camera's outcome through the
 * UpdateSummaryForm overloads, which record it in the results store, write the step column and
 * count the reports. The report that brings the count to the expected number starts a one-second
 * UI timer. The timer waits a step-specific delay for reboots, then launches background passes
 * that query each camera over HTTP or HTTPS until all answer or 180 ticks pass. CleanUp ends each
 * step by stopping the timer and, on the last step, enabling Finish and the per-row details
 * dialog, which reads the messages cached for each step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using DiscoveryTool.Properties;
using static DiscoveryTool.IAPIManager;

namespace DiscoveryTool
{
    /// <summary>
    /// Modal form whose rows are found by the lower-cased device URN kept in each ListViewItem's
    /// Tag. The counters and flags below describe the step in progress and are reset by
    /// DefaultProperties before each step.
    /// </summary>
    public class AutoConfigurationSummaryForm : Form
    {
        // static so shared between instances
        private static SemaphoreSlim mSem = new SemaphoreSlim(5);

        /// <summary>
        /// Rebuilt on every call to IsDeviceBackOnline; it describes the single-setting read whose
        /// URI is sent, first over HTTP and then possibly over HTTPS.
        /// </summary>
        private IAPIHelper apiHelper;

        /// <summary>
        /// Sends the status reads in IsDeviceBackOnline and reports through its out values whether
        /// the request had errors, which decides whether the HTTPS retry runs.
        /// </summary>
        private IAPIManager iAPIManager = new IAPIManager();

        /// <summary>
        /// Step set by DefaultProperties. It selects the column, output message list, description
        /// text and reboot wait that every update uses, so each result is recorded against
        /// whichever step is current when it arrives.
        /// </summary>
        private AutoConfiguration.ConfigurationType currentAcStep;

        /// <summary>
        /// Which of the five steps are enabled. Disabled steps show Excluded, stay black and count
        /// as successful in the overall status.
        /// </summary>
        private AutoConfigurationSettingsForm.AutoConfigurationSteps autoConfigurationSteps =
            new AutoConfigurationSettingsForm.AutoConfigurationSteps();

        /// <summary>
        /// Full device list given to the constructor; the details dialog looks devices up here by
        /// URN.
        /// </summary>
        private List<Device> devices = new List<Device>();

        /// <summary>
        /// URNs of devices that never answered within the time limit. The list is kept across steps
        /// so that DefaultProperties drops these devices from later steps, and GetImageIndex checks
        /// it to show the warning icon.
        /// </summary>
        private List<string> unresponsiveDevices = new List<string>();

        /// <summary>
        /// One entry per device taking part in the current step. DefaultProperties rebuilds it, and
        /// both background passes walk it.
        /// </summary>
        private List<PingDetails> pingDetails = new List<PingDetails>();

        /// <summary>
        /// Filled once by SetupImageList in the order the ICON_INDEX constants assume.
        /// </summary>
        private ImageList statusImageList = new ImageList();

        /// <summary>
        /// Per-device, per-step success flags stored by the UpdateSummaryForm calls;
        /// GetStatusImageIndex combines them into the overall row status.
        /// </summary>
        private AutoConfiguration.Results acResults = new AutoConfiguration.Results();

        /// <summary>
        /// Reports received in the current step. Every UpdateSummaryForm overload raises it
        /// atomically, and DefaultProperties resets it to 0.
        /// </summary>
        private int resultsCounter;

        /// <summary>
        /// Number of reports that completes the step. It is set to the device count at
        /// construction, then by DefaultProperties to the devices left in pingDetails.
        /// </summary>
        private int expectedNumberOfResults;

        /// <summary>
        /// Devices in the current step not yet seen back online or marked unresponsive; when it
        /// reaches 0 the step is cleaned up.
        /// </summary>
        private int offlineCamerasCount;

        /// <summary>
        /// Timer ticks since the step's timer started, counting the reboot wait. When it equals
        /// UNRESPONSIVE_DEVICE, the devices still offline are given up.
        /// </summary>
        private int watcher;

        /// <summary>
        /// Ticks still to wait before the next online check. timer_Tick counts it down, and at one
        /// tick per second the values are seconds.
        /// </summary>
        private int pingProcessDelay = PING_DELAY_FULL_REBOOT;

        /// <summary>
        /// Whether the current step's command reboots the cameras, taken from IsRebootRequired; it
        /// decides the wait before the first check.
        /// </summary>
        private bool isRebootRequired = true;

        /// <summary>
        /// Set by CleanUp when the step has ended and cleared by DefaultProperties. It also gates
        /// the details dialog.
        /// </summary>
        private bool isProcessCompleted;

        /// <summary>
        /// Set by DefaultProperties when its isLastStep argument is 0. It makes CleanUp enable
        /// Finish and makes rows that come back online show their overall status.
        /// </summary>
        private bool isLastAcStep;

        /// <summary>
        /// Keeps timer_Tick from starting a second unresponsive pass while one is running; the
        /// worker clears it in its finally block.
        /// </summary>
        private bool busyThread_SetCamerasAsUnresponsive;

        /// <summary>
        /// Same guard for CheckCameraStatus, so a slow pass that outlasts a tick is not overlapped
        /// by another.
        /// </summary>
        private bool busyThread_CheckCameraStatus;

        /// <summary>
        /// Icon indices follow the order in which SetupImageList adds images: empty, unknown,
        /// success, failure.
        /// </summary>
        private const int ICON_INDEX_EMPTY = 0;

        /// <summary>
        /// Shown with the unknown image; it is used for unresponsive devices and when the status
        /// calculation throws.
        /// </summary>
        private const int ICON_INDEX_WARNING = 1;

        private const int ICON_INDEX_SUCCESS = 2;

        private const int ICON_INDEX_FAILURE = 3;

        /// <summary>
        /// Column indices must match the order of the eight headers added in InitializeComponent,
        /// with Status first and HTTPS Configuration last.
        /// </summary>
        private const int STATUS_COLUMNINDEX = 0;

        private const int DEVICE_NAME_COLUMNINDEX = 1;

        private const int IP_ADDRESS_COLUMNINDEX = 2;

        private const int NETWORK_CONFIGURATION_COLUMNINDEX = 3;

        private const int FW_UPGRADE_COLUMNINDEX = 4;

        private const int PASSWORD_CONFIGURATION_COLUMNINDEX = 5;

        private const int VE_CAMERA_IMPORT_COLUMNINDEX = 6;

        private const int HTTPS_CONFIGURATION_COLUMNINDEX = 7;

        /// <summary>
        /// Milliseconds PingDevice waits for an echo reply.
        /// </summary>
        private const int PING_TIMEOUT = 1000;

        /// <summary>
        /// One tick per second, which turns every tick-based delay below into a count of seconds.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;

        /// <summary>
        /// Ticks before the first check when no reboot is expected, and also the gap between
        /// repeated checks.
        /// </summary>
        private const int PING_DELAY_NORMAL = 5;

        /// <summary>
        /// Wait after a rebooting step other than a firmware upgrade. For example, 60 ticks of 1000
        /// ms give one minute before the first check.
        /// </summary>
        private const int PING_DELAY_FULL_REBOOT = 60;

        /// <summary>
        /// Firmware upgrades wait 120 ticks, twice the other rebooting steps, before the first
        /// check.
        /// </summary>
        private const int PING_DELAY_FW_UPGRADE = 120;

        /// <summary>
        /// Compared for equality with watcher, which counts from the timer start and so includes
        /// the reboot wait.
        /// </summary>
        private const int UNRESPONSIVE_DEVICE = 180; // after 3 mins treat device as unresponsive

        /// <summary>
        /// Step column texts. UpdateColumnText compares columns against STATUS_NOT_STARTED to find
        /// the steps an unresponsive device will never reach.
        /// </summary>
        private const string STATUS_SKIPPED = "Skipped";

        private const string STATUS_EXCLUDED = "Excluded";

        private const string STATUS_NOT_STARTED = "Not Started";

        private const string STATUS_UNRESPONSIVE_DEVICE = "Unresponsive";

        private const string STATUS_PARTIAL_SUCCESS = "Partial Success";

        /// <summary>
        /// Fixed descriptions that GetDescriptionMessage caches per device and step for the details
        /// dialog.
        /// </summary>
        private const string NETWORK_CONFIGURATION_SUCCESS = "Network address change successful.";

        private const string FW_UPGRADE_SUCCESS = "Camera firmware has been successfully upgraded";

        private const string PASSWORD_CHANGE_SUCCESS = "Successfully updated the camera password";

        private const string PASSWORD_CHANGE_FAILURE = "Failed to updated the camera password";

        private const string VE_CAMERA_IMPORT_SUCCESS = "Camera has been successfully added to VideoEdge";

        private const string HTTPS_CONFIGURATION_SUCCESS = "Successfully set the camera to HTTPS";

        private const string HTTPS_CONFIGURATION_FAILURE = "Failed to set the camera to HTTPS";

        private const string HTTPS_CONFIGURATION_FAILURE_ALREADY_SET = "The camera is already set to HTTPS";

        private const string BACK_ONLINE = "Camera has been successfully rebooted and it's back online";

        /// <summary>
        /// Marker searched for in a successful firmware upgrade message; only a message containing
        /// it is replaced by FW_UPGRADE_SUCCESS.
        /// </summary>
        private const string DEFAULT_SUCCESS_MESSAGE_FW_UPGRADE = "dev:";

        /// <summary>
        /// Skip texts replace the description when a step is reported as skipped. Password and
        /// camera import steps have none, so their normal text stays.
        /// </summary>
        private const string EXCLUDED_FW_UPGRADE_MESSAGE =
            "Firmware Upgrade has been skipped as firmware file or/and product code was not specified";

        private const string EXCLUDED_NETWORK_CONFIGURATION_MESSAGE =
            "Network Configuration has been skipped as new IP Address wasn't specified";

        private const string EXCLUDED_HTTPS_CONFIGURATION_MESSAGE =
            "HTTPS Configuration has been skipped as at least one other Auto Configuration step has failed";

        /// <summary>
        /// Cached for every step that an unresponsive device had not started.
        /// </summary>
        private const string SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE = "This step has been skipped as the device is unresponsive";

        /// <summary>
        /// Grey marks enabled steps not yet checked and whole rows of unresponsive devices; green
        /// and red mark the result in the current step's column.
        /// </summary>
        private Color greyColor_Pending = Color.Gray;

        private Color blackColor_Default = Color.Black;

        private Color greenColor_Success = Color.Green;

        private Color redColor_Failure = Color.Red;

        /// <summary>
        /// Localized status texts read from the resources when the form is constructed.
        /// </summary>
        private string STATUS_PENDING = Resources.MAINTENANCE_STATUS_PENDING;

        private string STATUS_SUCCESS = Resources.MAINTENANCE_STATUS_SUCCESS;

        private string STATUS_FAILURE = Resources.MAINTENANCE_STATUS_FAILURE;

        /// <summary>
        /// Every failed network configuration shows this resource text, whatever message the worker
        /// sent.
        /// </summary>
        private string NETWORK_CONFIGURATION_FAILED = Resources.ERROR_CONFIGURING_NETWORK;

        /// <summary>
        /// Messages cached per step for the details dialog. FindOutputMessages returns the first
        /// entry for a device, so an earlier entry hides later ones for the same step.
        /// </summary>
        private List<OutputMessage> outputMessages_NetworkConfiguration = new List<OutputMessage>();

        private List<OutputMessage> outputMessages_FwUpgrade = new List<OutputMessage>();

        private List<OutputMessage> outputMessages_PasswordConfiguration = new List<OutputMessage>();

        private List<OutputMessage> outputMessages_HttpsConfiguration = new List<OutputMessage>();

        private List<OutputMessage> outputMessages_VideoEdgeCameraImport = new List<OutputMessage>();

        /// <summary>
        /// Owns the timer and the context menu, so Dispose releases them.
        /// </summary>
        private IContainer components;

        private Button btn_continue;

        private Button btn_cancel;

        private Label label_description;

        private ListView listView_summary;

        private ColumnHeader columnHdr1;

        private ColumnHeader columnHdr2;

        private ColumnHeader columnHdr3;

        private ColumnHeader columnHdr5;

        private ColumnHeader columnHdr4;

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so timer_Tick moves the network work
        /// onto background threads.
        /// </summary>
        private System.Windows.Forms.Timer timer;

        private ColumnHeader columnHdr6;

        private ColumnHeader columnHdr7;

        private ColumnHeader columnHdr8;

        /// <summary>
        /// Attached to the list; its only item opens the details dialog for the selected row.
        /// </summary>
        private ContextMenuStrip contextMenuStrip_MoreDetails;

        private ToolStripMenuItem moreDetailsToolStripMenuItem;

        /// <summary>
        /// StartTimer shows this label when at least one camera accepted a rebooting command;
        /// CleanUp hides it.
        /// </summary>
        private Label label_DevicesRebooting;

        /// <summary>
        /// Per-device state for the current step. It holds the address reports are matched against
        /// and whether the device's command succeeded, which tells StartTimer a reboot is under
        /// way. It also records whether the step was skipped and whether the device is back online
        /// or given up.
        /// </summary>
        private class PingDetails
        {
            /// <summary>
            /// Every flag starts false, so a new entry counts as offline and failed until reports
            /// and checks say otherwise.
            /// </summary>
            public PingDetails(Device device, string ipAddress)
            {
                Device = device;

                IpAddress = ipAddress;

                IsOnline = false;

                IsSuccess = false;

                IsSkipped = false;
            }

            public Device Device { get; set; }

            /// <summary>
            /// Compared with reported addresses to find the entry; a successful network change
            /// stores the new address here.
            /// </summary>
            public string IpAddress { get; set; }

            public bool IsOnline { get; set; }

            public bool IsSuccess { get; set; }

            public bool IsSkipped { get; set; }
        }

        /// <summary>
        /// Immutable pair of device URN and description text, stored per step and read back by the
        /// details dialog.
        /// </summary>
        public class OutputMessage
        {
            public OutputMessage(string urnUuid, string message)
            {
                UrnUuid = urnUuid;

                Message = message;
            }

            public string UrnUuid { get; }

            public string Message { get; }
        }

        /// <summary>
        /// Builds the grid with one row per non-null device, every step column set to Not Started
        /// or Excluded, and the empty icon. The step state itself is set later by
        /// DefaultProperties. Exceptions are logged and leave a partly built form.
        /// </summary>
        public AutoConfigurationSummaryForm(List<Device> deviceList, AutoConfigurationSettingsForm.AutoConfigurationSteps acSteps)
        {
            try
            {
                this.InitializeComponent();
                // Mono: InvokeRequired is false until the handle exists, so results that came before
                // ShowDialog started the timer on their worker thread, where it never ticks; the
                // handle is made first.
                IntPtr handle = this.Handle;
                this.FormBorderStyle = FormBorderStyle.FixedSingle;
                // The rebooting label stays hidden until StartTimer finds a camera that accepted a
                // rebooting command.
                this.label_DevicesRebooting.Visible = false;
                // Finish stays disabled until CleanUp enables it.
                this.btn_continue.Enabled = false;
                this.timer.Interval = TIMER_INTERVAL;
                this.devices = deviceList;
                this.autoConfigurationSteps = acSteps;
                // Provisional counts; DefaultProperties replaces both before each step.
                this.expectedNumberOfResults = deviceList.Count;
                this.offlineCamerasCount = deviceList.Count;
                // Images are attached before rows are added, so the rows can refer to icon
                // indices.
                this.SetupImageList();
                this.PopulateListView();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Report for the network configuration step. The ping entry is matched on
        /// results.oldAddress and, on success, takes results.newAddress. For example, with three
        /// devices expected, the report that raises resultsCounter from 2 to 3 starts the timer.
        /// </summary>
        public void UpdateSummaryForm(Device dev, NetworkConfigurationHelper results, bool isSkipped)
        {
            try
            {
                // The loop continues after a skipped or failed match, so every entry with that old
                // address gets the IsSkipped value; the first successful match ends the loop.
                foreach (PingDetails details in this.pingDetails)
                {
                    if (details.IpAddress == results.oldAddress)
                    {
                        details.IsSkipped = isSkipped;
                    }

                    if (results.success && details.IpAddress == results.oldAddress)
                    {
                        details.IsSuccess = true;

                        details.IpAddress = results.newAddress;

                        break;
                    }
                }

                // A skipped step is stored as a success, so GetStatusImageIndex treats it like an
                // excluded step while the row still shows Skipped.
                if (isSkipped)
                {
                    this.acResults.AddNewResult(dev, true, this.currentAcStep);
                }
                else
                {
                    this.acResults.AddNewResult(dev, results.success, this.currentAcStep);
                }

                // The last expected result starts the timer. This happens on the calling thread,
                // before the row is updated. Several workers report at once, so the count is raised
                // and read in one step.
                if (Interlocked.Increment(ref this.resultsCounter) == this.expectedNumberOfResults)
                {
                    this.StartTimer();
                }

                // Workers call in from other threads, so the row update is marshalled to the UI
                // thread, and Invoke waits for it to finish.
                if (this.listView_summary.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                // Caches the description for the details dialog and writes
                                // Skipped, Success or Failure into the current step column. Colors
                                // and the overall status wait for the online check.
                                this.UpdateListViewItems(
                                    true,
                                    isSkipped,
                                    dev.UrnUuid,
                                    results.success,
                                    false,
                                    false,
                                    results.message,
                                    false,
                                    false,
                                    false);
                            }));
                }
                else
                {
                    this.UpdateListViewItems(
                        true,
                        isSkipped,
                        dev.UrnUuid,
                        results.success,
                        false,
                        false,
                        results.message,
                        false,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:UpdateResults] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Report for steps that return an error code. An error code of 0 means success and any
        /// other value means failure. The ping entry is matched on the device's current address,
        /// and the caller's message is passed on for GetDescriptionMessage to keep or replace.
        /// </summary>
        public void UpdateSummaryForm(Device dev, int errorCode, string message, bool isSkipped)
        {
            try
            {
                bool success = false;

                if (errorCode == 0) success = true;

                foreach (PingDetails details in this.pingDetails)
                {
                    if (dev.IpAddress == details.IpAddress)
                    {
                        details.IsSkipped = isSkipped;
                    }

                    if (dev.IpAddress == details.IpAddress && success)
                    {
                        details.IsSuccess = true;

                        break;
                    }
                }

                // As in the other overload, a skipped step is stored as a success.
                if (isSkipped)
                {
                    this.acResults.AddNewResult(dev, true, this.currentAcStep);
                }
                else
                {
                    this.acResults.AddNewResult(dev, success, this.currentAcStep);
                }

                if (Interlocked.Increment(ref this.resultsCounter) == this.expectedNumberOfResults)
                {
                    this.StartTimer();
                }

                if (this.listView_summary.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.UpdateListViewItems(
                                    true,
                                    isSkipped,
                                    dev.UrnUuid,
                                    success,
                                    false,
                                    false,
                                    message,
                                    false,
                                    false,
                                    false);
                            }));
                }
                else
                {
                    this.UpdateListViewItems(
                        true,
                        isSkipped,
                        dev.UrnUuid,
                        success,
                        false,
                        false,
                        message,
                        false,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:UpdateResults] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Report that carries only a success flag and never marks a step skipped. isHttpsError
        /// selects the already-set HTTPS text in GetDescriptionMessage, and no worker message is
        /// passed.
        /// </summary>
        public void UpdateSummaryForm(Device dev, bool success, bool isHttpsError = false)
        {
            try
            {
                foreach (PingDetails details in this.pingDetails)
                {
                    // Only a success changes the entry; IsSkipped stays false, as
                    // DefaultProperties created it.
                    if (dev.IpAddress == details.IpAddress && success)
                    {
                        details.IsSuccess = true;

                        break;
                    }
                }

                if (Interlocked.Increment(ref this.resultsCounter) == this.expectedNumberOfResults)
                {
                    this.StartTimer();
                }

                this.acResults.AddNewResult(dev, success, this.currentAcStep);

                if (this.listView_summary.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.UpdateListViewItems(
                                    true,
                                    false,
                                    dev.UrnUuid,
                                    success,
                                    false,
                                    false,
                                    string.Empty,
                                    isHttpsError,
                                    false,
                                    false);
                            }));
                }
                else
                {
                    this.UpdateListViewItems(
                        true,
                        false,
                        dev.UrnUuid,
                        success,
                        false,
                        false,
                        string.Empty,
                        isHttpsError,
                        false,
                        false);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:UpdateResults] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Prepares the form for one step and must run before that step's reports arrive, because
        /// it resets resultsCounter and sets the expected count. It clears the busy and completed
        /// flags, picks the reboot wait, rebuilds pingDetails without the unresponsive devices and
        /// shows Pending in their step column. Example: five devices, one of them unresponsive from
        /// an earlier step, give four expected reports.
        /// </summary>
        public void DefaultProperties(AutoConfiguration.ConfigurationType configurationType, List<Device> devices, int isLastStep)
        {
            this.busyThread_SetCamerasAsUnresponsive = false;

            this.busyThread_CheckCameraStatus = false;

            this.isProcessCompleted = false;

            // Set first, because IsRebootRequired and every later row update depend on the step.
            this.currentAcStep = configurationType;

            this.isRebootRequired = this.IsRebootRequired(this.currentAcStep);

            this.resultsCounter = 0;

            this.watcher = 0;

            // Entries from the previous step are discarded, including any new address a network
            // change stored.
            if (this.pingDetails.Count > 0)
            {
                this.pingDetails.Clear();
            }

            // Null devices are skipped, so they are neither awaited nor checked.
            foreach (Device dev in devices)
            {
                if (dev != null) this.pingDetails.Add(new PingDetails(dev, dev.IpAddress));
            }

            // remove unresponsive devices from the list of cameras to ping, we don't want to check for a camera that no longer exists on the network
            for (int i = this.pingDetails.Count - 1; i >= 0; i--)
            {
                // The outer loop walks backwards so that RemoveAt does not shift entries still to
                // be checked. The URN match here is exact and case-sensitive.
                foreach (string x in this.unresponsiveDevices)
                {
                    if (this.pingDetails[i].Device.UrnUuid == x)
                    {
                        this.pingDetails.RemoveAt(i);

                        break;
                    }
                }
            }

            // Only the devices still in play are awaited, both for reports and for coming back
            // online.
            this.expectedNumberOfResults = this.pingDetails.Count;

            this.offlineCamerasCount = this.pingDetails.Count;

            // Any value other than 0 leaves the flag as it was.
            if (isLastStep == 0) this.isLastAcStep = true;

            // Waits in ticks are 5 for a step without reboot, 120 for a firmware upgrade and 60
            // for other rebooting steps. StartTimer can still cut a reboot wait to 5 if no camera
            // accepted the command.
            if (!this.isRebootRequired) this.pingProcessDelay = PING_DELAY_NORMAL;
            else
            {
                if (this.currentAcStep == AutoConfiguration.ConfigurationType.FwUpgrade) this.pingProcessDelay = PING_DELAY_FW_UPGRADE;
                else this.pingProcessDelay = PING_DELAY_FULL_REBOOT;
            }

            // show pending status right away for the devices that are not unresponsive
            foreach (PingDetails details in this.pingDetails)
            {
                // Pending sets only the text of the current step column; no message is cached and
                // the colors are untouched.
                if (this.listView_summary.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.UpdateListViewItems(false, false, details.Device.UrnUuid, false, true, false, string.Empty, false, false, false);
                            }));
                }
                else
                {
                    this.UpdateListViewItems(false, false, details.Device.UrnUuid, false, true, false, string.Empty, false, false, false);
                }
            }
        }

        /// <summary>
        /// Returns the flag CleanUp sets when the current step has ended, either because every
        /// device answered or after the unresponsive pass.
        /// </summary>
        public bool IsProcessCompleted()
        {
            return this.isProcessCompleted;
        }

        /// <summary>
        /// Returns the form's own list, not a copy, so later additions by SetCamerasAsUnresponsive
        /// show up in it.
        /// </summary>
        public List<string> GetUnresponsiveDevicesList()
        {
            return this.unresponsiveDevices;
        }

        /// <summary>
        /// Called by the report that completes the step, possibly on a worker thread. For rebooting
        /// steps it looks for at least one device whose command succeeded: with none, the wait
        /// drops to PING_DELAY_NORMAL; with one, the rebooting label is shown. The timer is started
        /// on the UI thread so that its ticks run there.
        /// </summary>
        private void StartTimer()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("StartTimer!");

                var cameraRebooting = false;

                if (this.isRebootRequired)
                {
                    // confirm that at least one camera received the reboot command, if all failed to take the command then no need to wait a full minute as no cameras are rebooting
                    foreach (PingDetails details in this.pingDetails)
                    {
                        if (details.IsSuccess)
                        {
                            cameraRebooting = true;

                            break;
                        }
                    }

                    if (!cameraRebooting)
                    {
                        // With no camera rebooting, the first check comes five ticks after the
                        // timer starts.
                        this.pingProcessDelay = PING_DELAY_NORMAL;
                    }
                    else
                    {
                        if (this.InvokeRequired)
                        {
                            this.Invoke(
                                (Action)(() =>
                                    {
                                        // display rebooting status
                                        this.label_DevicesRebooting.Visible = true;
                                    }));
                        }
                        else
                        {
                            // display rebooting status
                            this.label_DevicesRebooting.Visible = true;
                        }
                    }
                }

                if (this.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.timer.Start();
                            }));
                }
                else
                {
                    this.timer.Start();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:StartTimer] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Stops the timer on the UI thread. It is called only from CleanUp, which may run on a
        /// background pass.
        /// </summary>
        private void StopTimer()
        {
            try
            {
                System.Diagnostics.Trace.WriteLine("StopTimer!");

                if (this.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.timer.Stop();
                            }));
                }
                else
                {
                    this.timer.Stop();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:StopTimer] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Password and camera import steps do not reboot the camera. Network, firmware, HTTPS and
        /// any other type count as rebooting, which sets the wait before the first online check.
        /// </summary>
        private bool IsRebootRequired(AutoConfiguration.ConfigurationType type)
        {
            switch (type)
            {
                case AutoConfiguration.ConfigurationType.NetworkConfiguration:
                    return true;
                case AutoConfiguration.ConfigurationType.FwUpgrade:
                    return true;
                case AutoConfiguration.ConfigurationType.PasswordConfiguration:
                    return false;
                case AutoConfiguration.ConfigurationType.VideoEdgeConfiguration:
                    return false;
                case AutoConfiguration.ConfigurationType.HttpsConfiguration:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Delegates to a shared network utility to get the short form written into the IP Address
        /// column.
        /// </summary>
        private static string ShortIPAddress(string ipAddress)
        {
            return TORLEVO.Enterprise.NetUtilities.ShortFormIPAddress(ipAddress);
        }

        /// <summary>
        /// Sends one ICMP echo and returns true only for a Success reply within PING_TIMEOUT ms. A
        /// PingException is logged and gives false; other exceptions are not caught here.
        /// </summary>
        private static bool PingDevice(string ipAddress)
        {
            bool status = false;

            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply pingReply = ping.Send(ipAddress, PING_TIMEOUT);

                    if (pingReply != null && pingReply.Status == IPStatus.Success) status = true;
                }
            }
            catch (PingException pEx)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:PingDevice] - Exception Error: " + pEx);
            }

            return status;
        }

        /// <summary>
        /// Counts a device as back online when it answers a read of one setting. The read is tried
        /// over HTTP first. If that fails and the manager reports errors, the method waits 100 ms
        /// and retries over HTTPS. An exception in either attempt is logged and leaves the result
        /// as it was, which is false unless the HTTP read succeeded.
        /// </summary>
        private bool IsDeviceBackOnline(Device device)
        {
            var response = false;

            var status = false;

            var hasErrors = false;

            var uri = string.Empty;

            try
            {
                var p = new[] { "System.FriendlyName" };

                this.apiHelper = new IAPIHelper(CommunicationType.Http, CgiType.Element, ActionType.Read, device.IpAddress, p, true);

                uri = this.apiHelper.GetUri(false);

                response = this.iAPIManager.CreateWebRequest(device, uri, device.Password, true, out status, out hasErrors);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:IsDeviceBackOnline] - Exception Error: " + ex);
            }

            try
            {
                // A plain failure without reported errors is not retried over HTTPS.
                if (!response && hasErrors)
                {
                    Thread.Sleep(100);

                    var p = new[] { "System.FriendlyName" };

                    this.apiHelper = new IAPIHelper(CommunicationType.Https, CgiType.Element, ActionType.Read, device.IpAddress, p, true);

                    uri = this.apiHelper.GetUri(false);

                    response = this.iAPIManager.CreateWebRequest(device, uri, device.Password, true, out status, out hasErrors);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:IsDeviceBackOnline] - Exception Error: " + ex);
            }

            return response;
        }

        private void SetupImageList()
        {
            try
            {
                // available image list index:
                // 0 - Empty
                // 1 - Unknown
                // 2 - Success
                // 3 - Failure
                Image emptyImage = Resources.EmptyImage;

                Image unknownImage = Resources.Unknown;

                Image successImage = Resources.SuccessImage;

                Image failureImage = Resources.FailedImage;

                // The order of these Add calls fixes the ICON_INDEX values, so inserting an image
                // would shift every icon after it.
                this.statusImageList.Images.Add(emptyImage);

                this.statusImageList.Images.Add(unknownImage);

                this.statusImageList.Images.Add(successImage);

                this.statusImageList.Images.Add(failureImage);

                // Assigned to SmallImageList because the list uses the Details view.
                this.listView_summary.SmallImageList = this.statusImageList;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:SetupImageList] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Adds a ping entry and a row for each non-null device; null entries get neither.
        /// </summary>
        private void PopulateListView()
        {
            try
            {
                foreach (Device device in this.devices)
                {
                    if (device != null)
                    {
                        this.pingDetails.Add(new PingDetails(device, device.IpAddress));

                        if (this.listView_summary.InvokeRequired)
                        {
                            this.Invoke(
                                (Action)(() =>
                                    {
                                        this.AddNewListViewItem(device);
                                    }));
                        }
                        else
                        {
                            this.AddNewListViewItem(device);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:PopulateListView] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Builds a row holding Pending status, the device name, the short address and Not Started
        /// or Excluded for each step. The row's tag is the lower-cased URN that FindListViewItem
        /// matches and the details dialog reads. GetImageIndex with initListView true gives the
        /// empty icon.
        /// </summary>
        private void AddNewListViewItem(Device dev)
        {
            try
            {
                var item = new ListViewItem();

                string status;

                int imageIndex = this.GetImageIndex(true, string.Empty, out status);

                item.SubItems.Insert(STATUS_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, this.STATUS_PENDING));

                item.SubItems.Insert(DEVICE_NAME_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.DeviceName));

                item.SubItems.Insert(IP_ADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, ShortIPAddress(dev.IpAddress)));

                if (this.autoConfigurationSteps.IsNetworkConfigurationStepEnabled)
                {
                    item.SubItems.Insert(NETWORK_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_NOT_STARTED));
                }
                else
                {
                    item.SubItems.Insert(NETWORK_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_EXCLUDED));
                }

                if (this.autoConfigurationSteps.IsFwUpgradeStepEnabled)
                {
                    item.SubItems.Insert(FW_UPGRADE_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_NOT_STARTED));
                }
                else
                {
                    item.SubItems.Insert(FW_UPGRADE_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_EXCLUDED));
                }

                if (this.autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
                {
                    item.SubItems.Insert(PASSWORD_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_NOT_STARTED));
                }
                else
                {
                    item.SubItems.Insert(PASSWORD_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_EXCLUDED));
                }

                if (this.autoConfigurationSteps.IsVECameraImportStepEnabled)
                {
                    item.SubItems.Insert(VE_CAMERA_IMPORT_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_NOT_STARTED));
                }
                else
                {
                    item.SubItems.Insert(VE_CAMERA_IMPORT_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_EXCLUDED));
                }

                if (this.autoConfigurationSteps.IsHttpsConfigurationStepEnabled)
                {
                    item.SubItems.Insert(HTTPS_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_NOT_STARTED));
                }
                else
                {
                    item.SubItems.Insert(HTTPS_CONFIGURATION_COLUMNINDEX, new ListViewItem.ListViewSubItem(item, STATUS_EXCLUDED));
                }

                if (item.ImageIndex != imageIndex)
                {
                    item.ImageIndex = imageIndex;
                }

                // Lower-casing the tag here is why every lookup by tag compares without regard to
                // case.
                item.Tag = dev.UrnUuid.ToLower();

                // Default colors: the identity columns black, enabled steps grey and excluded
                // steps black.
                this.SetListViewItemColor(item, true, false, false, false);

                this.listView_summary.Items.Add(item);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception - AutoConfigurationSummaryForm:AddNewListViewItem Error: " + ex);
            }
        }

        /// <summary>
        /// Returns the empty icon for a new row. Otherwise an unresponsive device gets the warning
        /// icon and an empty status, and any other device gets its overall icon and status from
        /// GetStatusImageIndex. An empty URN skips the unresponsive lookup.
        /// </summary>
        private int GetImageIndex(bool initListView, string urnUuid, out string status)
        {
            int iconIndex = ICON_INDEX_EMPTY;

            bool isUnresponsive = false;

            status = string.Empty;

            string acStatus = string.Empty;

            try
            {
                if (!initListView)
                {
                    if (urnUuid != string.Empty)
                    {
                        foreach (string urn in this.unresponsiveDevices)
                        {
                            if (urn == urnUuid)
                            {
                                isUnresponsive = true; break;
                            }
                        }
                    }

                    if (!isUnresponsive)
                    {
                        iconIndex = this.GetStatusImageIndex(urnUuid, out acStatus);

                        status = acStatus;
                    }
                    else
                    {
                        iconIndex = ICON_INDEX_WARNING;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:GetImageIndex] - Exception Error: " + ex);
            }

            return iconIndex;
        }

        /// <summary>
        /// Combines one device's step results into the overall icon and status text, counting
        /// disabled steps as successful. All true gives success, all false gives failure, and a mix
        /// gives the failure icon with Partial Success. Example: network succeeded, firmware failed
        /// and the other three disabled gives true, false, true, true, true, so Partial Success.
        /// With no result for the URN, every enabled step counts as failed.
        /// </summary>
        private int GetStatusImageIndex(string urnUuid, out string status)
        {
            status = this.STATUS_FAILURE;

            try
            {
                int icon = ICON_INDEX_WARNING;

                bool networkConfigurationSuccess = false;

                bool fwUpgradeSuccess = false;

                bool passwordConfigurationSuccess = false;

                bool vECameraImportSuccess = false;

                bool httpsConfigurationSuccess = false;

                // The first result whose URN is exactly equal is used; the comparison is
                // case-sensitive.
                foreach (AutoConfiguration.Result result in this.acResults.GetResults())
                {
                    if (result.Device.UrnUuid == urnUuid)
                    {
                        networkConfigurationSuccess = result.IsSuccess_NetworkConfiguration;

                        fwUpgradeSuccess = result.IsSuccess_FwUpgrade;

                        passwordConfigurationSuccess = result.IsSuccess_PasswordConfiguration;

                        vECameraImportSuccess = result.IsSuccess_VeCameraImport;

                        httpsConfigurationSuccess = result.IsSuccess_HttpsConfiguration;

                        break;
                    }
                }

                if (!this.autoConfigurationSteps.IsNetworkConfigurationStepEnabled)
                {
                    networkConfigurationSuccess = true;
                }

                if (!this.autoConfigurationSteps.IsFwUpgradeStepEnabled)
                {
                    fwUpgradeSuccess = true;
                }

                if (!this.autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
                {
                    passwordConfigurationSuccess = true;
                }

                if (!this.autoConfigurationSteps.IsVECameraImportStepEnabled)
                {
                    vECameraImportSuccess = true;
                }

                if (!this.autoConfigurationSteps.IsHttpsConfigurationStepEnabled)
                {
                    httpsConfigurationSuccess = true;
                }

                if (networkConfigurationSuccess && fwUpgradeSuccess && passwordConfigurationSuccess && vECameraImportSuccess
                    && httpsConfigurationSuccess)
                {
                    icon = ICON_INDEX_SUCCESS;

                    status = this.STATUS_SUCCESS;
                }
                else if (!networkConfigurationSuccess && !fwUpgradeSuccess && !passwordConfigurationSuccess && !vECameraImportSuccess
                    && !httpsConfigurationSuccess)
                {
                    icon = ICON_INDEX_FAILURE;

                    status = this.STATUS_FAILURE;
                }
                else
                {
                    icon = ICON_INDEX_FAILURE;

                    status = STATUS_PARTIAL_SUCCESS;
                }

                // If an exception is thrown, the method instead returns the warning icon with the
                // failure text set at the top.
                return icon;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:GetStatusImageIndex] - Exception Error: " + ex);
            }

            return ICON_INDEX_WARNING;
        }

        /// <summary>
        /// Works in two modes. With setDefaultForeColor it colors a new row as AddNewListViewItem
        /// needs. Otherwise it colors only the current step's column: green or red by success, or
        /// black if skipped. When the device is unresponsive, it turns every cell grey instead.
        /// </summary>
        private void SetListViewItemColor(ListViewItem item, bool setDefaultForeColor, bool isSuccess, bool isSkipped, bool isDeviceUnresponsive)
        {
            try
            {
                if (item != null)
                {
                    if (setDefaultForeColor)
                    {
                        item.SubItems[STATUS_COLUMNINDEX].ForeColor = this.blackColor_Default;

                        item.SubItems[DEVICE_NAME_COLUMNINDEX].ForeColor = this.blackColor_Default;

                        item.SubItems[IP_ADDRESS_COLUMNINDEX].ForeColor = this.blackColor_Default;

                        if (this.autoConfigurationSteps.IsNetworkConfigurationStepEnabled)
                        {
                            item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].ForeColor = this.greyColor_Pending;
                        }
                        else
                        {
                            item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].ForeColor = this.blackColor_Default;
                        }

                        if (this.autoConfigurationSteps.IsFwUpgradeStepEnabled)
                        {
                            item.SubItems[FW_UPGRADE_COLUMNINDEX].ForeColor = this.greyColor_Pending;
                        }
                        else
                        {
                            item.SubItems[FW_UPGRADE_COLUMNINDEX].ForeColor = this.blackColor_Default;
                        }

                        if (this.autoConfigurationSteps.IsPasswordConfigurationStepEnabled)
                        {
                            item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].ForeColor = this.greyColor_Pending;
                        }
                        else
                        {
                            item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].ForeColor = this.blackColor_Default;
                        }

                        if (this.autoConfigurationSteps.IsVECameraImportStepEnabled)
                        {
                            item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].ForeColor = this.greyColor_Pending;
                        }
                        else
                        {
                            item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].ForeColor = this.blackColor_Default;
                        }

                        if (this.autoConfigurationSteps.IsHttpsConfigurationStepEnabled)
                        {
                            item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].ForeColor = this.greyColor_Pending;
                        }
                        else
                        {
                            item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].ForeColor = this.blackColor_Default;
                        }

                        // Without this, the row's own style would override the per-cell colors
                        // just set.
                        item.UseItemStyleForSubItems = false;
                    }
                    else
                    {
                        // Stays 0, the Status column, if the current step matches none of the
                        // cases.
                        int index = 0;

                        switch (this.currentAcStep)
                        {
                            case AutoConfiguration.ConfigurationType.NetworkConfiguration:
                                index = NETWORK_CONFIGURATION_COLUMNINDEX;
                                break;
                            case AutoConfiguration.ConfigurationType.FwUpgrade:
                                index = FW_UPGRADE_COLUMNINDEX;
                                break;
                            case AutoConfiguration.ConfigurationType.PasswordConfiguration:
                                index = PASSWORD_CONFIGURATION_COLUMNINDEX;
                                break;
                            case AutoConfiguration.ConfigurationType.VideoEdgeConfiguration:
                                index = VE_CAMERA_IMPORT_COLUMNINDEX;
                                break;
                            case AutoConfiguration.ConfigurationType.HttpsConfiguration:
                                index = HTTPS_CONFIGURATION_COLUMNINDEX;
                                break;
                        }

                        // Greying every cell also overrides the green or red that earlier steps
                        // left in their columns.
                        if (isDeviceUnresponsive)
                        {
                            for (int i = 0; i < item.SubItems.Count; i++)
                            {
                                item.SubItems[i].ForeColor = this.greyColor_Pending;
                            }
                        }
                        else if (isSkipped)
                        {
                            item.SubItems[index].ForeColor = this.blackColor_Default;
                        }
                        else
                        {
                            if (isSuccess) item.SubItems[index].ForeColor = this.greenColor_Success;
                            else item.SubItems[index].ForeColor = this.redColor_Failure;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:SetListViewItemColor] Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Returns the row whose tag equals the URN ignoring case, by upper-casing both sides. A
        /// null or empty URN throws inside the try, is logged and yields null, as does a URN with
        /// no matching row.
        /// </summary>
        private ListViewItem FindListViewItem(string urnuuid)
        {
            try
            {
                if (string.IsNullOrEmpty(urnuuid))
                {
                    throw new ArgumentNullException("urnuuid");
                }

                urnuuid = urnuuid.ToUpperInvariant();

                for (int i = 0; i < this.listView_summary.Items.Count; i++)
                {
                    string tag = this.listView_summary.Items[i].Tag.ToString().ToUpperInvariant();

                    if (tag != null && tag.Equals(urnuuid))
                    {
                        return this.listView_summary.Items[i];
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:FindListViewItem] - Exception Error: " + ex);
            }

            return null;
        }

        /// <summary>
        /// Ends the current step. It marks the step completed, enables Finish on the last step or
        /// when every device was unresponsive, hides the rebooting label and stops the timer. Each
        /// control change goes through Invoke because both the timer and the background passes call
        /// this method.
        /// </summary>
        private void CleanUp(bool allDevicesAreUnresponsive = false)
        {
            this.isProcessCompleted = true;

            // Finish is enabled only at the end of the last step, or earlier when no device in the
            // step answered.
            if (this.isLastAcStep)
            {
                if (this.btn_continue.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.btn_continue.Enabled = true;
                            }));
                }
                else
                {
                    this.btn_continue.Enabled = true;
                }
            }

            if (allDevicesAreUnresponsive)
            {
                if (this.btn_continue.InvokeRequired)
                {
                    this.Invoke(
                        (Action)(() =>
                            {
                                this.btn_continue.Enabled = true;
                            }));
                }
                else
                {
                    this.btn_continue.Enabled = true;
                }
            }

            if (this.InvokeRequired)
            {
                this.Invoke(
                    (Action)(() =>
                        {
                            // hide rebooting status
                            this.label_DevicesRebooting.Visible = false;
                        }));
            }
            else
            {
                // hide rebooting status
                this.label_DevicesRebooting.Visible = false;
            }

            this.StopTimer();
        }

        /// <summary>
        /// Stores the description in the list for the current step; a step matching none of the
        /// five types stores nothing.
        /// </summary>
        private void CacheOutputMessage(string message, string urnUuid)
        {
            if (this.currentAcStep == AutoConfiguration.ConfigurationType.NetworkConfiguration)
            {
                this.outputMessages_NetworkConfiguration.Add(new OutputMessage(urnUuid, message));
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.FwUpgrade)
            {
                this.outputMessages_FwUpgrade.Add(new OutputMessage(urnUuid, message));
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.PasswordConfiguration)
            {
                this.outputMessages_PasswordConfiguration.Add(new OutputMessage(urnUuid, message));
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.VideoEdgeConfiguration)
            {
                this.outputMessages_VideoEdgeCameraImport.Add(new OutputMessage(urnUuid, message));
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.HttpsConfiguration)
            {
                this.outputMessages_HttpsConfiguration.Add(new OutputMessage(urnUuid, message));
            }
        }

        /// <summary>
        /// Chooses the text the details dialog shows for one device and step. Network and password
        /// steps always use fixed texts. Firmware replaces only a successful message containing the
        /// marker, camera import replaces only success, and HTTPS checks the already-set flag
        /// before success. Example: a failed firmware upgrade keeps the worker's message unchanged.
        /// </summary>
        private string GetDescriptionMessage(string currentMessage, bool isSuccess, bool isHttpsError, bool isSkipped)
        {
            string description = currentMessage;

            // A null message becomes empty, so the Contains call below cannot throw.
            if (description == null) description = string.Empty;

            if (this.currentAcStep == AutoConfiguration.ConfigurationType.NetworkConfiguration)
            {
                if (isSuccess)
                {
                    description = NETWORK_CONFIGURATION_SUCCESS;
                }
                else
                {
                    description = this.NETWORK_CONFIGURATION_FAILED;
                }
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.FwUpgrade)
            {
                if (isSuccess && description.Contains(DEFAULT_SUCCESS_MESSAGE_FW_UPGRADE))
                {
                    description = FW_UPGRADE_SUCCESS;
                }
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.PasswordConfiguration)
            {
                if (isSuccess)
                {
                    description = PASSWORD_CHANGE_SUCCESS;
                }
                else
                {
                    description = PASSWORD_CHANGE_FAILURE;
                }
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.VideoEdgeConfiguration)
            {
                if (isSuccess)
                {
                    description = VE_CAMERA_IMPORT_SUCCESS;
                }
            }
            else if (this.currentAcStep == AutoConfiguration.ConfigurationType.HttpsConfiguration)
            {
                if (isHttpsError)
                {
                    description = HTTPS_CONFIGURATION_FAILURE_ALREADY_SET;
                }
                else if (isSuccess)
                {
                    description = HTTPS_CONFIGURATION_SUCCESS;
                }
                else
                {
                    description = HTTPS_CONFIGURATION_FAILURE;
                }
            }

            // Applied after the step texts, so a skipped network, firmware or HTTPS step gets its
            // skip text even if a success text was chosen above.
            if (isSkipped)
            {
                if (this.currentAcStep == AutoConfiguration.ConfigurationType.NetworkConfiguration)
                {
                    description = EXCLUDED_NETWORK_CONFIGURATION_MESSAGE;
                }
                else if (this.currentAcStep == AutoConfiguration.ConfigurationType.FwUpgrade)
                {
                    description = EXCLUDED_FW_UPGRADE_MESSAGE;
                }
                else if (this.currentAcStep == AutoConfiguration.ConfigurationType.HttpsConfiguration)
                {
                    description = EXCLUDED_HTTPS_CONFIGURATION_MESSAGE;
                }
            }

            return description;
        }

        /// <summary>
        /// Linear search for the first message with the URN, ignoring case; it returns an empty
        /// string if there is none.
        /// </summary>
        private string FindOutputMessages(string urnUuid, List<OutputMessage> messages)
        {
            string description = string.Empty;

            foreach (OutputMessage result in messages)
            {
                if (string.Equals(result.UrnUuid, urnUuid, StringComparison.OrdinalIgnoreCase))
                {
                    description = result.Message;

                    break;
                }
            }

            return description;
        }

        /// <summary>
        /// Central row update, always run on the UI thread. It caches a description when asked,
        /// then picks the step status with the priority Skipped, Pending, Success, Failure. On the
        /// last step, a checked device also gets its overall icon and Status text. Online and
        /// unresponsive results recolor the step column, and finally the step column text is
        /// written.
        /// </summary>
        private void UpdateListViewItems(
            bool addOutputMessage,
            bool isSkipped,
            string urnUuid,
            bool isSuccess,
            bool setToPendingStatus,
            bool jobCompleted,
            string message,
            bool isHttpsError,
            bool isPingResponse,
            bool isDeviceUnresponsive)
        {
            try
            {
                ListViewItem item = this.FindListViewItem(urnUuid);

                // The message is cached before the row lookup, so it is kept even when no row
                // matches.
                if (addOutputMessage)
                {
                    this.CacheOutputMessage(this.GetDescriptionMessage(message, isSuccess, isHttpsError, isSkipped), urnUuid);
                }

                if (item != null)
                {
                    string status = string.Empty;

                    int imageIndex = 0;

                    if (isSkipped)
                    {
                        status = STATUS_SKIPPED;
                    }
                    else if (setToPendingStatus)
                    {
                        status = STATUS_PENDING;
                    }
                    else if (isSuccess)
                    {
                        status = STATUS_SUCCESS;
                    }
                    else
                    {
                        status = STATUS_FAILURE;
                    }

                    // jobCompleted comes from isLastAcStep in the online and unresponsive passes,
                    // so the overall status appears only once a device has been checked in the
                    // last step.
                    if (jobCompleted)
                    {
                        string acStatus = string.Empty;

                        imageIndex = this.GetImageIndex(false, urnUuid, out acStatus);

                        // The Status column receives the overall text from GetImageIndex, not the
                        // step status. For an unresponsive device that text is empty, and
                        // UpdateColumnText then writes Unresponsive.
                        if (string.Compare(item.SubItems[STATUS_COLUMNINDEX].Text, status) != 0)
                        {
                            item.SubItems[STATUS_COLUMNINDEX].Text = acStatus;
                        }

                        if (item.ImageIndex != imageIndex)
                        {
                            item.ImageIndex = imageIndex;
                        }
                    }

                    // Only the online and unresponsive passes change colors, so a reported result
                    // keeps the pending color until the device is checked.
                    if (isPingResponse)
                    {
                        this.SetListViewItemColor(item, false, isSuccess, isSkipped, isDeviceUnresponsive);
                    }

                    this.UpdateColumnText(item, status, isDeviceUnresponsive, urnUuid);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:UpdateListView] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Writes the step status into the current step's column, skipping the write when the text
        /// is already equal. For an unresponsive device it also sets the Status column and the
        /// warning icon. It then turns every other step still Not Started into Skipped and caches
        /// the skip message for each. Excluded columns and steps already run keep their text.
        /// </summary>
        private void UpdateColumnText(ListViewItem item, string status, bool isDeviceUnresponsive, string urnUuid)
        {
            try
            {
                if (this.currentAcStep == AutoConfiguration.ConfigurationType.NetworkConfiguration)
                {
                    if (string.Compare(item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].Text, status) != 0)
                    {
                        item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].Text = status;
                    }
                }

                if (this.currentAcStep == AutoConfiguration.ConfigurationType.FwUpgrade)
                {
                    if (string.Compare(item.SubItems[FW_UPGRADE_COLUMNINDEX].Text, status) != 0)
                    {
                        item.SubItems[FW_UPGRADE_COLUMNINDEX].Text = status;
                    }
                }

                if (this.currentAcStep == AutoConfiguration.ConfigurationType.PasswordConfiguration)
                {
                    if (string.Compare(item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].Text, status) != 0)
                    {
                        item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].Text = status;
                    }
                }

                if (this.currentAcStep == AutoConfiguration.ConfigurationType.VideoEdgeConfiguration)
                {
                    if (string.Compare(item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].Text, status) != 0)
                    {
                        item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].Text = status;
                    }
                }

                if (this.currentAcStep == AutoConfiguration.ConfigurationType.HttpsConfiguration)
                {
                    if (string.Compare(item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].Text, status) != 0)
                    {
                        item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].Text = status;
                    }
                }

                if (isDeviceUnresponsive)
                {
                    item.SubItems[STATUS_COLUMNINDEX].Text = STATUS_UNRESPONSIVE_DEVICE;

                    item.ImageIndex = ICON_INDEX_WARNING;

                    if (this.currentAcStep != AutoConfiguration.ConfigurationType.NetworkConfiguration)
                    {
                        if (string.Compare(item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].Text, STATUS_NOT_STARTED) == 0)
                        {
                            item.SubItems[NETWORK_CONFIGURATION_COLUMNINDEX].Text = STATUS_SKIPPED;

                            this.outputMessages_NetworkConfiguration.Add(new OutputMessage(urnUuid, SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE));
                        }
                    }

                    if (this.currentAcStep != AutoConfiguration.ConfigurationType.FwUpgrade)
                    {
                        if (string.Compare(item.SubItems[FW_UPGRADE_COLUMNINDEX].Text, STATUS_NOT_STARTED) == 0)
                        {
                            item.SubItems[FW_UPGRADE_COLUMNINDEX].Text = STATUS_SKIPPED;

                            this.outputMessages_FwUpgrade.Add(new OutputMessage(urnUuid, SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE));
                        }
                    }

                    if (this.currentAcStep != AutoConfiguration.ConfigurationType.PasswordConfiguration)
                    {
                        if (string.Compare(item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].Text, STATUS_NOT_STARTED) == 0)
                        {
                            item.SubItems[PASSWORD_CONFIGURATION_COLUMNINDEX].Text = STATUS_SKIPPED;

                            this.outputMessages_PasswordConfiguration.Add(new OutputMessage(
                                    urnUuid,
                                    SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE));
                        }
                    }

                    if (this.currentAcStep != AutoConfiguration.ConfigurationType.VideoEdgeConfiguration)
                    {
                        if (string.Compare(item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].Text, STATUS_NOT_STARTED) == 0)
                        {
                            item.SubItems[VE_CAMERA_IMPORT_COLUMNINDEX].Text = STATUS_SKIPPED;

                            this.outputMessages_VideoEdgeCameraImport.Add(new OutputMessage(urnUuid, SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE));
                        }
                    }

                    if (this.currentAcStep != AutoConfiguration.ConfigurationType.HttpsConfiguration)
                    {
                        if (string.Compare(item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].Text, STATUS_NOT_STARTED) == 0)
                        {
                            item.SubItems[HTTPS_CONFIGURATION_COLUMNINDEX].Text = STATUS_SKIPPED;

                            this.outputMessages_HttpsConfiguration.Add(new OutputMessage(urnUuid, SKIPPED_UNRESPONSIVE_DEVICE_MESSAGE));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:UpdateColumnText] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// Opens the details dialog for the selected row, and only after the last step has
        /// completed. The row's tag finds the device in the full list, and each step's message is
        /// looked up with that tag. The dialog is modal and centered on this form.
        /// </summary>
        private void OpenDetailedSummaryForm()
        {
            try
            {
                if (!this.isLastAcStep || !this.isProcessCompleted)
                {
                    return;
                }

                string networkConfigurationMessage = string.Empty;

                string fwUpgradeMessage = string.Empty;

                string passwordConfigurationMessage = string.Empty;

                string vECameraImportMessage = string.Empty;

                string httpsConfigurationMessage = string.Empty;

                string urnuuid = string.Empty;

                var device = new Device();

                // MultiSelect is off, so at most one row can be selected; with none selected, the
                // URN stays empty and nothing opens.
                if (this.listView_summary.SelectedItems.Count == 1)
                {
                    foreach (ListViewItem item in this.listView_summary.SelectedItems)
                    {
                        urnuuid = item.Tag.ToString();
                        break;
                    }
                }

                if (urnuuid != string.Empty)
                {
                    foreach (Device dev in this.devices)
                    {
                        if (string.Equals(dev.UrnUuid, urnuuid, StringComparison.OrdinalIgnoreCase)) // the row's tag is lower case
                        {
                            device = dev;
                            break;
                        }
                    }

                    if (device != null)
                    {
                        networkConfigurationMessage = this.FindOutputMessages(urnuuid, this.outputMessages_NetworkConfiguration);

                        fwUpgradeMessage = this.FindOutputMessages(urnuuid, this.outputMessages_FwUpgrade);

                        passwordConfigurationMessage = this.FindOutputMessages(urnuuid, this.outputMessages_PasswordConfiguration);

                        vECameraImportMessage = this.FindOutputMessages(urnuuid, this.outputMessages_VideoEdgeCameraImport);

                        httpsConfigurationMessage = this.FindOutputMessages(urnuuid, this.outputMessages_HttpsConfiguration);

                        var autoConfigurationDetailedSummaryForm = new AutoConfigurationDetailedSummaryForm(
                                device,
                                networkConfigurationMessage,
                                fwUpgradeMessage,
                                passwordConfigurationMessage,
                                vECameraImportMessage,
                                httpsConfigurationMessage) { StartPosition = FormStartPosition.CenterParent };

                        autoConfigurationDetailedSummaryForm.ShowDialog(this);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("AutoConfigurationSummaryForm:moreDetailsToolStripMenuItem_Click" + ex);
            }
        }

        /// <summary>
        /// Background pass started by timer_Tick. It first waits on the static semaphore, which
        /// admits five holders at once across all forms and both kinds of pass. It then asks each
        /// device not yet online whether it answers, marking those that do as online and updating
        /// their rows. If none remain offline the step is cleaned up. Example: four offline devices
        /// of which three answer take offlineCamerasCount from 4 to 1 and set the wait to 5.
        /// </summary>
        private void CheckCameraStatus()
        {
            try
            {
                mSem.Wait();

                foreach (PingDetails details in this.pingDetails)
                {
                    // Devices already online or given up are not queried again.
                    if (!details.IsOnline)
                    {
                        if (this.IsDeviceBackOnline(details.Device))
                        {
                            this.offlineCamerasCount--;

                            details.IsOnline = true;

                            if (this.listView_summary.InvokeRequired)
                            {
                                this.Invoke(
                                    (Action)(() =>
                                        {
                                            this.UpdateListViewItems(
                                                false,
                                                details.IsSkipped,
                                                details.Device.UrnUuid,
                                                details.IsSuccess,
                                                false,
                                                this.isLastAcStep,
                                                string.Empty,
                                                false,
                                                true,
                                                false);
                                        }));
                            }
                            else
                            {
                                this.UpdateListViewItems(
                                    false,
                                    details.IsSkipped,
                                    details.Device.UrnUuid,
                                    details.IsSuccess,
                                    false,
                                    this.isLastAcStep,
                                    string.Empty,
                                    false,
                                    true,
                                    false);
                            }
                        }
                    }

                    // The 100 ms pause follows every entry, including entries already online.
                    Thread.Sleep(100);
                }

                if (this.offlineCamerasCount == 0)
                {
                    this.CleanUp();
                }
                else
                {
                    // Further passes come every five ticks until all devices answer or the
                    // unresponsive limit is reached.
                    this.pingProcessDelay = PING_DELAY_NORMAL;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:CheckCameraStatus] - Exception Error: " + ex);
            }
            finally
            {
                // Cleared before the semaphore is released so the next tick can start another
                // pass, also after an exception.
                this.busyThread_CheckCameraStatus = false;

                mSem.Release();
            }
        }

        /// <summary>
        /// Background pass started at the unresponsive limit. Every device still offline is added
        /// to the unresponsive list, counted as handled and shown grey with the warning icon, and
        /// its unstarted steps become Skipped. The step is then cleaned up in every case.
        /// </summary>
        private void SetCamerasAsUnresponsive()
        {
            try
            {
                mSem.Wait();

                var allDevicesAreUnresponsive = false;

                var unresponsiveDevicesCount = 0;

                foreach (PingDetails details in this.pingDetails)
                {
                    if (!details.IsOnline)
                    {
                        this.unresponsiveDevices.Add(details.Device.UrnUuid);

                        unresponsiveDevicesCount++;

                        this.offlineCamerasCount--;

                        // Setting IsOnline here means only that the device is no longer waited
                        // for.
                        details.IsOnline = true;

                        if (this.listView_summary.InvokeRequired)
                        {
                            this.Invoke(
                                (Action)(() =>
                                    {
                                        this.UpdateListViewItems(
                                            false,
                                            details.IsSkipped,
                                            details.Device.UrnUuid,
                                            details.IsSuccess,
                                            false,
                                            this.isLastAcStep,
                                            string.Empty,
                                            false,
                                            true,
                                            true);
                                    }));
                        }
                        else
                        {
                            this.UpdateListViewItems(
                                false,
                                details.IsSkipped,
                                details.Device.UrnUuid,
                                details.IsSuccess,
                                false,
                                this.isLastAcStep,
                                string.Empty,
                                false,
                                true,
                                true);
                        }
                    }
                }

                // Example: three devices in the step, none of which answered, give a count of 3
                // equal to pingDetails.Count, so Finish is enabled early.
                if (unresponsiveDevicesCount == this.pingDetails.Count)
                {
                    allDevicesAreUnresponsive = true;
                }

                this.CleanUp(allDevicesAreUnresponsive);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:SetCamerasAsUnresponsive] - Exception Error: " + ex);
            }
            finally
            {
                this.busyThread_SetCamerasAsUnresponsive = false;

                mSem.Release();
            }
        }

        /// <summary>
        /// Setting DialogResult closes the modal form with OK; only CleanUp enables this button.
        /// </summary>
        private void btn_continue_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Closes the dialog with Cancel at any time, even while a step is running.
        /// </summary>
        private void btn_cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Runs once a second on the UI thread and drives the step. At the unresponsive limit it
        /// starts the give-up pass. Otherwise, once the wait has run out, it starts an online check
        /// if devices remain offline or cleans up if none do; before that, it counts the wait down.
        /// Example: a 60-tick wait is counted down on the ticks with watcher 0 to 59, and the first
        /// check starts at watcher 60.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Compared for equality, so the give-up pass is started at that one tick only;
                // later ticks fall through to the wait and check logic until CleanUp stops the
                // timer.
                if (this.watcher == UNRESPONSIVE_DEVICE)
                {
                    if (!this.busyThread_SetCamerasAsUnresponsive)
                    {
                        this.busyThread_SetCamerasAsUnresponsive = true;

                        // A background thread does not keep the process alive after the
                        // application's foreground threads end.
                        var thread = new Thread(() =>
                        {
                            this.SetCamerasAsUnresponsive();
                        }) { IsBackground = true };

                        thread.Start();
                    }
                }
                else if (this.pingProcessDelay == 0)
                {
                    if (this.offlineCamerasCount != 0)
                    {
                        if (!this.busyThread_CheckCameraStatus)
                        {
                            this.busyThread_CheckCameraStatus = true;

                            var thread = new Thread(() =>
                            {
                                this.CheckCameraStatus();
                            }) { IsBackground = true };

                            thread.Start();
                        }
                    }
                    else
                    {
                        // Every device has already answered, so the step ends here without another
                        // pass.
                        this.CleanUp();
                    }
                }
                else if (this.pingProcessDelay > 0)
                {
                    // Counting down only while the wait is positive keeps it at 0, so every later
                    // tick tries a check.
                    this.pingProcessDelay--;
                }

                this.watcher++;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("[AutoConfigurationSummaryForm:timer_Tick] - Exception Error: " + ex);
            }
        }

        /// <summary>
        /// The context menu item and a double-click open the same dialog, which decides for itself
        /// whether it may open yet.
        /// </summary>
        private void moreDetailsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.OpenDetailedSummaryForm();
        }

        private void listView_summary_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            this.OpenDetailedSummaryForm();
        }

        /// <summary>
        /// Disposing the container releases the timer and the context menu created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The header order set here fixes the COLUMNINDEX constants. The timer is
        /// created stopped and wired to timer_Tick, and the list is single-select with full-row
        /// selection and the context menu attached.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutoConfigurationSummaryForm));
            this.btn_continue = new Button();
            this.btn_cancel = new Button();
            this.label_description = new Label();
            this.listView_summary = new ListView();
            this.columnHdr1 = new ColumnHeader();
            this.columnHdr2 = new ColumnHeader();
            this.columnHdr3 = new ColumnHeader();
            this.columnHdr4 = new ColumnHeader();
            this.columnHdr5 = new ColumnHeader();
            this.columnHdr6 = new ColumnHeader();
            this.columnHdr7 = new ColumnHeader();
            this.columnHdr8 = new ColumnHeader();
            this.contextMenuStrip_MoreDetails = new ContextMenuStrip(this.components);
            this.moreDetailsToolStripMenuItem = new ToolStripMenuItem();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.label_DevicesRebooting = new Label();
            this.contextMenuStrip_MoreDetails.SuspendLayout();
            this.SuspendLayout();

            this.btn_continue.Location = new Point(794, 377);
            this.btn_continue.Name = "btn_continue";
            this.btn_continue.Size = new Size(78, 23);
            this.btn_continue.TabIndex = 0;
            this.btn_continue.Text = "Finish";
            this.btn_continue.UseVisualStyleBackColor = true;
            this.btn_continue.Click += new EventHandler(this.btn_continue_Click);

            this.btn_cancel.Location = new Point(878, 377);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(78, 23);
            this.btn_cancel.TabIndex = 1;
            this.btn_cancel.Text = "Cancel";
            this.btn_cancel.UseVisualStyleBackColor = true;
            this.btn_cancel.Click += new EventHandler(this.btn_cancel_Click);

            this.label_description.AutoSize = true;
            this.label_description.Location = new Point(12, 9);
            this.label_description.Name = "label_description";
            this.label_description.Size = new Size(103, 13);
            this.label_description.TabIndex = 2;
            this.label_description.Text = "Device(s) to update:";

            this.listView_summary.Columns.AddRange(new ColumnHeader[]
            {
                this.columnHdr1,
                this.columnHdr2,
                this.columnHdr3,
                this.columnHdr4,
                this.columnHdr5,
                this.columnHdr6,
                this.columnHdr7,
                this.columnHdr8
            });
            this.listView_summary.ContextMenuStrip = this.contextMenuStrip_MoreDetails;
            this.listView_summary.FullRowSelect = true;
            this.listView_summary.Location = new Point(12, 37);
            this.listView_summary.MultiSelect = false;
            this.listView_summary.Name = "listView_summary";
            this.listView_summary.ShowItemToolTips = true;
            this.listView_summary.Size = new Size(944, 334);
            this.listView_summary.TabIndex = 3;
            this.listView_summary.UseCompatibleStateImageBehavior = false;
            this.listView_summary.View = View.Details;
            this.listView_summary.MouseDoubleClick += new MouseEventHandler(this.listView_summary_MouseDoubleClick);

            this.columnHdr1.Text = "Status";
            this.columnHdr1.Width = 80;

            this.columnHdr2.Text = "Device Name";
            this.columnHdr2.Width = 146;

            this.columnHdr3.Text = "IP Address";
            this.columnHdr3.Width = 89;

            this.columnHdr4.Text = "Network Configuration";
            this.columnHdr4.Width = 125;

            this.columnHdr5.Text = "Firmware Upgrade";
            this.columnHdr5.Width = 103;

            this.columnHdr6.Text = "Password Configuration";
            this.columnHdr6.Width = 129;

            this.columnHdr7.Text = "VideoEdge Camera Import";
            this.columnHdr7.Width = 142;

            this.columnHdr8.Text = "HTTPS Configuration";
            this.columnHdr8.Width = 111;

            this.contextMenuStrip_MoreDetails.Items.AddRange(new ToolStripItem[] { this.moreDetailsToolStripMenuItem });
            this.contextMenuStrip_MoreDetails.Name = "contextMenuStrip1";
            this.contextMenuStrip_MoreDetails.Size = new Size(141, 26);

            this.moreDetailsToolStripMenuItem.Name = "moreDetailsToolStripMenuItem";
            this.moreDetailsToolStripMenuItem.Size = new Size(140, 22);
            this.moreDetailsToolStripMenuItem.Text = "More Details";
            this.moreDetailsToolStripMenuItem.Click += new EventHandler(this.moreDetailsToolStripMenuItem_Click);

            this.timer.Tick += new EventHandler(this.timer_Tick);

            this.label_DevicesRebooting.AutoSize = true;
            this.label_DevicesRebooting.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label_DevicesRebooting.Location = new Point(12, 382);
            this.label_DevicesRebooting.Name = "label_DevicesRebooting";
            this.label_DevicesRebooting.Size = new Size(215, 17);
            this.label_DevicesRebooting.TabIndex = 4;
            this.label_DevicesRebooting.Text = "Device(s) rebooting. Please wait.";

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(968, 412);
            this.Controls.Add(this.label_DevicesRebooting);
            this.Controls.Add(this.listView_summary);
            this.Controls.Add(this.label_description);
            this.Controls.Add(this.btn_cancel);
            this.Controls.Add(this.btn_continue);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "AutoConfigurationSummaryForm";
            this.Text = "Auto Configuration Summary";
            this.contextMenuStrip_MoreDetails.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
