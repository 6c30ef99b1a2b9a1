/*
 * Implements the main window of a device discovery tool. It keeps a list view in step with the
 * shared Devices store (deviceData) and the DeviceControl singleton that runs discovery, and it
 * hosts the toolbar, menus, filter bar and two diagnostic panels. The constructor builds the
 * status icons and a snapshot image list that runs index-parallel to them, then subscribes to
 * DeviceControl's static device events. Load reads the settings and starts listening. Shown either
 * opens Options, when no NIC is chosen, or starts a search. FormClosing saves the settings,
 * unsubscribes, stops discovery and undoes any NIC aliases. Every long job runs on a background
 * thread watched by a modal WaitOnThreadProgressForm, which is parked in
 * DeviceControl.WaitOnThreadProgressForm and set back to null once the dialog closes. Display
 * changes go through UpdateList, which marshals itself onto the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using TORLEVO.Enterprise;

using DiscoveryTool.Properties;
using DrawingControl = DiscoveryTool.BulkCameraConfigurationForm.DrawingControl;

namespace DiscoveryTool
{
    public partial class DiscoveryToolForm : Form
    {
        #region Constants
        const string CSV_SEPARATOR = ",";
        const string AUTOCONFIG_MODEL = "Model";
        const int PingTimeout = 1000;   // msec, as AutoConfigurationSummaryForm.PING_TIMEOUT
        // One width per column of devicesListView, in column order.
        const string DefaultWindowDisplayConfigurationSettings = "50,140,140,110,110,100,110,100,120";
        // Known plain text whose encrypted copy is kept as Settings.ConfirmPassword.
        const string encrypterDoubleCheck = "DiscoveryTool.ConfirmPassword";
        /// <summary>
        /// Size of a snapshot thumbnail in LargeIcon view; the constructor scales the no-image
        /// placeholder to this size.
        /// </summary>
        const int LargeImageWidth = 160;
        const int LargeImageHeight = 120;
        // 4 statuses x (PTZ, no PTZ) x (open, secured): see GetStatusImageIndex.
        const int StatusImageCount = 16;

        // Park-Miller multiplicative generator over 1..65536 (65537 is prime and 3 a primitive
        // root of it), used to pick link-local alias candidates.
        const long pmmlcg_prime = 65537;
        const long pmmlcg_root = 3;
        /// <summary>
        /// Static, so every instance of the form shares the one value.
        /// </summary>
        static long pmmlcg_seed = 0;
        #endregion

        #region Fields
        /// <summary>
        /// Both are process-wide singletons. deviceData holds the detected devices, the chosen
        /// subnets and the stored credentials; deviceControl runs probes and device queries.
        /// </summary>
        Devices deviceData = Devices.Instance;
        DeviceControl deviceControl = DeviceControl.Instance;

        ImageList devicesImageList;
        ImageList devicesSnapshotList;
        List<KeyValuePair<string, int>> loadedSnapshots = new List<KeyValuePair<string, int>>();

        /// <summary>
        /// SearchForDevices resets this flag, and UpdateList sets it when a thread abort reaches
        /// it.
        /// </summary>
        bool userCanceledSearchQuery = false;
        bool isInDebugMode = false;
        bool showFilterMenu = true;
        bool highlightRalraViaDevices = false;
        /// <summary>
        /// Stays null until SetDeviceSearchStatus first works it out; from then on the cached value
        /// is reused.
        /// </summary>
        bool? isElevated = null;
        /// <summary>
        /// The Options dialog replaces this value and also writes it to Settings.Default.NicGroup.
        /// </summary>
        string nicGroupFilter = "IPv4+IPv6";
        /// <summary>
        /// Set by the three credential menu items and read by RunDiagnostic; None means requests go
        /// out with empty credentials.
        /// </summary>
        SecurityType diagnosticCredentials = SecurityType.None;

        // Display refresh state (updateTimer_Tick, DelayedUpdateList).
        int updateNeeded = 0;
        bool updateArg = false;
        DateTime lastUpdate = DateTime.MinValue;
        DateTime nextUpdate = DateTime.MinValue;
        bool refreshPropertyAfterCancel = false;
        List<Thread> refreshOnRun_workerThreads = new List<Thread>();

        List<Device> alreadyDisplayedDevices = new List<Device>();
        /// <summary>
        /// UploadLicense adds to this list only the detected devices that are not already in it, so
        /// repeated uploads do not duplicate entries.
        /// </summary>
        List<Device> allDetectedDevices = new List<Device>();
        List<DuplicateDevices> duplicateDevices = new List<DuplicateDevices>();

        // Auto-alias: NICs switched from DHCP to static, and (nic index, alias address) pairs;
        // both are undone when the form closes.
        List<string> autoAliasedLocalNicNames = new List<string>();
        List<KeyValuePair<string, string>> autoAliasedLocalNicAddresses = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// autoConfiguration_Click replaces this object with the deserialized settings file
        /// whenever that file exists; otherwise the defaults, or the last file read, stay in use.
        /// </summary>
        AutoConfigSettings autoConfigSettings = new AutoConfigSettings();
        // Beside the Backup/Log/Support Files folders; holds the auto configuration settings file.
        static readonly string AutoConfigurationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RalraVia", "Auto Configuration");
        bool isAutoConfigurationMode = false;
        bool isResolveIpConflictsInit = false;

        // Options: last NIC choice and the addresses of a user IP-list file.
        List<string> tempChosenNIC = new List<string>();
        /// <summary>
        /// Set together by the Options dialog. SearchForDevices uses them only when the path is
        /// non-empty and the address list holds at least one entry.
        /// </summary>
        string _userUploadedTextFile = null;
        List<string> _userSpecifiedAddresses = new List<string>();
        #endregion

        #region Nested types
        delegate void NewDeviceDelegate(Device dev, bool populateSnapshot);
        delegate void RemovedDeviceDelegate(string uuid);
        delegate void NonNvtDeviceDelegate(string nicAddress, string ipAddress);
        delegate bool DoesDisplayNeedUpdatedDelegate();
        /// <summary>
        /// Has the same shape as DeviceControl's Diagnostic* methods, so those can be passed to
        /// RunDiagnostic as method groups. sent and received are what gets logged.
        /// </summary>
        delegate void DiagnosticAction(Device device, out string sent, out string received, bool hashPassword);

        /// <summary>
        /// Sub-item indexes of devicesListView; 0 is the item text (status label).
        /// </summary>
        enum ListViewColumns
        {
            /// <summary>
            /// ListViewItemComparer checks for IPAddress to choose address-order sorting over text
            /// sorting.
            /// </summary>
            SystemName = 1, Name = 2, IPAddress = 3, Model = 4, UPC = 5, Manufacturer = 6, Version = 7, MacAddress = 8
        }

        /// <summary>
        /// Status icon of a block of 4; +4 without PTZ, +8 secured. NotQueriedYet (0) is also the
        /// "no snapshot" index of devicesSnapshotList.
        /// </summary>
        enum ListViewImageIndex
        {
            /// <summary>
            /// NotQueriedYet and Online share 0, so both show the green icon. Example: Offline (2),
            /// without PTZ (+4), secured (+8) gives index 14.
            /// </summary>
            NotQueriedYet = 0, Online = 0, Conflicted = 1, Offline = 2, UpgradingFirmware = 3
        }

        enum DevicesListViewColumns
        {
            status = 0, message = 1
        }

        /// <summary>
        /// Settings handed to ConflictManager and AutoConfiguration.
        /// </summary>
        public class AutoConfigSettings
        {
            /// <summary>
            /// Public read/write properties on a public class, so XmlSerializer can fill them from
            /// AutoConfigSettings.xml.
            /// </summary>
            public bool ResolveConflicts { get; set; }
            public string IpAddressStart { get; set; }
            public string IpAddressEnd { get; set; }
            /// <summary>
            /// Starts as an empty list, so a new settings object never hands out a null manifest
            /// list.
            /// </summary>
            public List<DiscoveryToolForm.FirmwareManifest> FirmwareManifest { get; set; } = new List<DiscoveryToolForm.FirmwareManifest>();
        }

        /// <summary>
        /// One firmware file and the product codes it upgrades.
        /// </summary>
        public class FirmwareManifest
        {
            /// <summary>
            /// Starts empty rather than null.
            /// </summary>
            public List<string> ProductCodes { get; set; } = new List<string>();
            public string FirmwareLocation { get; set; }
            public bool IsFilePathValid
            {
                // Evaluated on every read, so a file deleted after it was chosen turns this false.
                // A null or empty path is rejected before File.Exists is called.
                get { return !string.IsNullOrEmpty(FirmwareLocation) && File.Exists(FirmwareLocation); }
            }
        }

        /// <summary>
        /// Sorts rows by one column: status icon for column 0, address order for the IP column,
        /// text otherwise.
        /// </summary>
        class ListViewItemComparer : IComparer
        {
            /// <summary>
            /// Public so devicesListView_ColumnClick can tell whether the same column was clicked
            /// again.
            /// </summary>
            public int Column { get; private set; }
            readonly SortOrder order;

            public ListViewItemComparer(int column, SortOrder order)
            {
                Column = column;
                this.order = order;
            }

            /// <summary>
            /// The rows' tag and image index are set elsewhere; this method reads only the image
            /// index and the sub-item texts.
            /// </summary>
            public int Compare(object x, object y)
            {
                var a = (ListViewItem)x;
                var b = (ListViewItem)y;
                int result = 0;
                if (0 == Column)
                {
                    // Image indexes lie in 0..15, so the subtraction cannot overflow. Rows sort by
                    // status first, because the colour is the low part of the index: Online (0)
                    // comes before Conflicted (1), and every unsecured icon (0..7) comes before
                    // every secured one (8..15).
                    result = a.ImageIndex - b.ImageIndex;
                }
                else if (Column < a.SubItems.Count && Column < b.SubItems.Count)
                {
                    if ((int)ListViewColumns.IPAddress == Column)
                    {
                        result = NetUtilities.CompareIPAddress(NetUtilities.LongFormIPAddress(a.SubItems[Column].Text),
                                                               NetUtilities.LongFormIPAddress(b.SubItems[Column].Text));
                    }
                    else
                    {
                        // Comparison is culture-aware and ignores case. A row missing this
                        // sub-item falls through with result 0 and counts as equal.
                        result = string.Compare(a.SubItems[Column].Text, b.SubItems[Column].Text, StringComparison.CurrentCultureIgnoreCase);
                    }
                }
                // Descending order is made by negating the ascending result.
                return (SortOrder.Descending == order) ? -result : result;
            }
        }
        #endregion

        public DiscoveryToolForm()
        {
            // InitializeComponent must run first, because every control used below is created
            // there.
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            // Status icons and snapshots stay index-parallel (AddSnapshotToImageList).
            devicesImageList = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
            devicesSnapshotList = new ImageList(components) { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(LargeImageWidth, LargeImageHeight) };
            // The same placeholder is added once for each status index, so the snapshot list's
            // indexes 0..15 line up with the status icons. Real snapshots are appended after them.
            var noSnapshot = ScaleImageToFit(Resources.NoImage, LargeImageWidth, LargeImageHeight);
            for (int i = 0; i < StatusImageCount; i++)
            {
                // Icon i is drawn from its own bits, so icon i always matches ListViewImageIndex
                // plus the PTZ and secured offsets.
                devicesImageList.Images.Add(CreateStatusImage(i));
                devicesSnapshotList.Images.Add(noSnapshot);
            }
            // Details view shows the 16x16 status icons; LargeIcon view shows the snapshots.
            devicesListView.SmallImageList = devicesImageList;
            devicesListView.LargeImageList = devicesSnapshotList;

            filterToolStripComboBox.Items.AddRange(new object[] {
                Resources.FILTER_DEVICE_NAME,
                Resources.FILTER_IP_ADDRESS,
                Resources.FILTER_HOSTNAME,
                Resources.FILTER_MODEL,
                Resources.FILTER_PRODUCT_CODE,
                Resources.FILTER_MANUFACTURER,
                Resources.FILTER_FIRMWARE_VERSION,
                Resources.FILTER_STATUS,
                Resources.FILTER_UUID });
            // Index 0, the device name entry, is the default filter field.
            filterToolStripComboBox.SelectedIndex = 0;
            // Mono lays a ToolStripTextBox out as wide as its text; the minimum keeps the designed width.
            filterToolStripTextBox.Control.MinimumSize = filterToolStripTextBox.Size;
            // Mono sizes the top tool strip panel as if menu and tool bar shared one row whenever the
            // tool bar is narrower than the window; the minimum keeps the tool bar row visible.
            toolStripContainer1.TopToolStripPanel.MinimumSize = new Size(0, mainToolStrip.Bottom);

            // The events are static, so these subscriptions would keep the form reachable after it
            // closes; FormClosing removes them.
            DeviceControl.DeviceAddedEvent += OnNewDeviceDetected;
            DeviceControl.DeviceRemovedEvent += OnDeviceRemoved;
            DeviceControl.NonNvtDeviceDetectedEvent += OnNonNvtDetected;

            // The panels stay hidden until their View menu items turn them on.
            discoveryPanel.Visible = false;
            advancedPanel.Visible = false;
            ptzPanel.Visible = false;

            isInDebugMode = DiagnosticHelper.IsDebugMode();
        }

        /// <summary>
        /// Draws status icon [index]: colour by status, a ring when PTZ is supported, a lock mark
        /// when secured.
        /// </summary>
        static Image CreateStatusImage(int index)
        {
            // The colours follow ListViewImageIndex order: green Online, red Conflicted, gray
            // Offline, blue UpgradingFirmware. Example: index 13 = 1 + 4 + 8 gives red (13 % 4 =
            // 1), no ring (bit 4 set) and the lock square (bit 8 set).
            var colors = new[] { Color.ForestGreen, Color.Red, Color.Gray, Color.RoyalBlue };
            // ARGB cleared to transparent, so only the drawn shapes cover the row background.
            var img = new Bitmap(16, 16, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(img))
            {
                g.Clear(Color.Transparent);
                using (var brush = new SolidBrush(colors[index % 4]))
                {
                    g.FillEllipse(brush, 2, 2, 11, 11);
                }
                // Bit 4 means "no PTZ", so the black ring appears only when bit 4 is clear.
                if (0 == (index & 4))
                {
                    g.DrawEllipse(Pens.Black, 1, 1, 13, 13);
                }
                if (0 != (index & 8))
                {
                    g.FillRectangle(Brushes.Goldenrod, 10, 9, 6, 6);
                    // The outline is one pixel smaller than the fill, because a GDI+ pen rectangle
                    // covers width + 1 pixels; both therefore end on the same 16-pixel edge.
                    g.DrawRectangle(Pens.Black, 10, 9, 5, 5);
                }
            }
            return img;
        }

        #region Form events
        private void DiscoveryToolForm_Load(object sender, EventArgs e)
        {
            // Shows a wait cursor for the whole load.
            using (new SpinCursor("DiscoveryToolForm_Load"))
            {
                // A failure is only traced here; Shown deals with an empty NIC selection by
                // opening Options.
                if (!LoadSettings())
                {
                    Dbg.WarningTrace("no usable NIC selected: {0}", string.Join(", ", deviceData.selectedSubNets));
                }
                groupByProtocolToolStripMenuItem.Checked = GroupsEnabled;

                // The stored credentials go into DeviceControl before discovery starts, so the
                // first queries already use them.
                DeviceControl.MasterUsername = deviceData.Username;
                DeviceControl.MasterPassword = deviceData.Password;

                // A separate copy, so later edits to deviceData.selectedSubNets do not change it.
                tempChosenNIC = new List<string>(deviceData.selectedSubNets);
                try
                {
                    // A failure to start discovery is reported but not rethrown, so the window
                    // still opens and Options can pick another NIC.
                    deviceControl.InitializeDiscovery();
                    deviceControl.ListenForDevices(deviceData.selectedSubNets, false);
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "starting discovery");
                }
                SetDeviceSearchStatus();
                // The refresh timer starts only after listening has begun.
                updateTimer.Start();
            }
        }

        private void DiscoveryToolForm_Shown(object sender, EventArgs e)
        {
            // Paints the form before the modal Options dialog or the search progress dialog
            // appears.
            Update();
            // Without a usable NIC the user chooses one first; Options then searches.
            if (0 == deviceData.selectedSubNets.Count)
            {
                // If the user cancels Options here, no search runs and the list stays empty until
                // a search is started by hand.
                optionsToolStripMenuItem1_Click(sender, e);
            }
            else
            {
                SearchForDevices();
            }
        }

        private void DiscoveryToolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The timer stops first, so no list refresh runs during teardown.
            updateTimer.Stop();
            // Credentials may have changed through Options, so they are copied back before
            // SaveSettings writes them.
            deviceData.Username = DeviceControl.MasterUsername;
            deviceData.Password = DeviceControl.MasterPassword;
            SaveSettings();

            DeviceControl.DeviceAddedEvent -= OnNewDeviceDetected;
            DeviceControl.DeviceRemovedEvent -= OnDeviceRemoved;
            DeviceControl.NonNvtDeviceDetectedEvent -= OnNonNvtDetected;
            try
            {
                // Stop failures are only reported, so the alias undo below still runs.
                deviceControl.StopLookingForDevices();
                deviceControl.StopListeningForDevices();
                deviceControl.Closing();
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "stopping discovery");
            }

            // Undo the auto-alias changes made to local NICs.
            foreach (var alias in autoAliasedLocalNicAddresses)
            {
                if (!NicManagement.DelSTATIC(alias.Key, alias.Value))
                {
                    Dbg.ErrorTrace("Can't remove alias {0} from nicIndex [{1}]", alias.Value, alias.Key);
                }
            }
            foreach (var nicIndex in autoAliasedLocalNicNames)
            {
                if (!NicManagement.SetDHCP(nicIndex))
                {
                    Dbg.ErrorTrace("Can't put nicIndex [{0}] back to DHCP", nicIndex);
                }
            }
        }

        private void DiscoveryToolForm_Resize(object sender, EventArgs e)
        {
            // No list refresh while the window is minimized.
            if (IsHandleCreated)
            {
                // Resize can arrive before the window handle exists; until then the timer is left
                // alone.
                updateTimer.Enabled = (FormWindowState.Minimized != WindowState);
            }
        }
        #endregion

        #region Searching
        /// <summary>
        /// Searches the chosen NICs, or the addresses of the user's IP-list file when one is set.
        /// </summary>
        void SearchForDevices()
        {
            // Cleared at the start of every search, so an earlier cancel does not carry over.
            userCanceledSearchQuery = false;
            try
            {
                // The file path and a non-empty address list are both needed. A chosen file that
                // yielded no addresses falls back to probing the NICs.
                if (!string.IsNullOrEmpty(_userUploadedTextFile) && 0 < _userSpecifiedAddresses.Count)
                {
                    QueryAndPopulateUserSpecificIP();
                }
                else
                {
                    OneThreadProbeAndPopulate(deviceData.selectedSubNets.ToArray());
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "searching for devices");
            }
            // Runs even after an exception, so whatever was found before the failure gets shown.
            DelayedUpdateList(true);
        }

        /// <summary>
        /// Probes the given NIC subnets one after another on one worker thread under the modal
        /// progress form; the found devices arrive through DeviceControl.DeviceAddedEvent and are
        /// populated by AddNewDevice. False when the user cancelled.
        /// </summary>
        private bool OneThreadProbeAndPopulate(params string[] subnetsToProbe)
        {
            Dbg.DebugTrace("( {0} )", string.Join(", ", subnetsToProbe));
            // Runs on the UI thread before the worker starts, so the reset cannot overlap that
            // worker's probe results. Only the subnets being probed are affected.
            deviceData.ClearFoundFlagsForSubnet(subnetsToProbe);

            var workerThread = new Thread(sa => {
                using (new ThreadLifetime())
                {
                    Dbg.ThreadName = "oneThreadProbe";
                    foreach (var subnet in (string[])sa)
                    {
                        deviceControl.ProbeJob(subnet);
                    }
                }
            });
            // A background thread does not keep the process alive if the window closes while it
            // runs.
            workerThread.IsBackground = true;

            // The progress form is created and given the thread before Start, so it watches the
            // worker from its first moment. It is published through DeviceControl for as long as
            // the dialog is open.
            deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(Resources.SEARCH_TOOLTIP,
                string.Format(Resources.SEARCHING_ON_TEXT, string.Join(", ", subnetsToProbe)), workerThread, 0, true);
            workerThread.Start(subnetsToProbe);
            using (new TimeThis("waiting for dialog monitoring oneThreadProbe"))
            {
                // Blocks the UI thread until the progress form closes.
                deviceControl.WaitOnThreadProgressForm.ShowDialog();
            }

            // UserCancelled is read before the field is cleared; after that the form is no longer
            // reachable here.
            var cancelled = deviceControl.WaitOnThreadProgressForm.UserCancelled;
            deviceControl.WaitOnThreadProgressForm = null;
            return !cancelled;
        }

        /// <summary>
        /// Populates the devices read from the user's IP list; total counts devices, loops calls.
        /// </summary>
        private void PopulateDevices(List<Device> devices, ref int total, ref int loops)
        {
            // The counters are passed by ref, so a caller can add up several batches. Example:
            // batches of 3 and 2 devices leave total 5 and loops 2.
            ++loops;
            total += devices.Count;
            internal_PopulateDevices(devices.ToArray());
        }

        /// <summary>
        /// F5: directed probes for the listed devices that were not found on the latest search or
        /// are offline.
        /// </summary>
        private void RefreshPendingDevices()
        {
            var pending = new List<Device>();
            // The pending devices are copied under the list's lock and probed outside it, so the
            // lock is not held during the network work.
            lock (deviceData.detectedDevices)
            {
                // A device counts as pending when it was missed by the latest search or when it is
                // reported offline.
                pending.AddRange(deviceData.detectedDevices.Where(X => !X.FoundOnLatestSearch || DeviceStatus.Offline == X.CurrentStatus));
            }
            Dbg.DebugTrace("{0} pending device{1}", pending.Count, 1 == pending.Count ? "" : "s");
            // With nothing to probe, no thread or dialog is created; the list is only refreshed.
            if (0 == pending.Count)
            {
                DelayedUpdateList(true);
                return;
            }

            var probeThread = new Thread(DProbeJob);
            probeThread.IsBackground = true;
            deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(Resources.QUERYING_ON_TITLE,
                Resources.QUERYING_POTENTIAL_DEVICES, probeThread, 0, true);
            // The worker gets both the device list and the form. It reports through
            // args.NeedUpdate, which is read only after the dialog has closed.
            var args = new DProbeJob_Args { Pending = pending, WaitForm = deviceControl.WaitOnThreadProgressForm };
            probeThread.Start(args);
            deviceControl.WaitOnThreadProgressForm.ShowDialog();
            deviceControl.WaitOnThreadProgressForm = null;
            DelayedUpdateList(args.NeedUpdate);
        }

        /// <summary>
        /// Thin forwarders to the Devices store and the snapshot code, kept as form members.
        /// </summary>
        static void BusyWaitForAllThreads(List<Thread> threads, bool causeAbort)
        {
            Devices.BusyWaitForAllThreads(threads, causeAbort);
        }

        void RememberLostDevices(Device dev)
        {
            deviceData.RememberLostDevices(dev);
        }

        void UpdateNonNvtList(string nicAddress, string ipAddress)
        {
            deviceData.AddNonNvtAddress(nicAddress, ipAddress);
        }

        void UpdateImageAsync(Device dev)
        {
            UpdateSnapshotAsync(dev);
        }
        #endregion

        #region Displaying the list
        /// <summary>
        /// Brings devicesListView in line with deviceData: rows of devices no longer shown are
        /// removed, the others added or updated; clearList rebuilds every row. The selection is
        /// kept.
        /// </summary>
        void UpdateList(bool clearList)
        {
            // Calls arrive from worker threads as well. Invoke runs the same method synchronously
            // on the UI thread, so the caller waits until the list is updated.
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(UpdateList), clearList);
                return;
            }
            using (new TimeThis("UpdateList( {0} )", clearList))
            {
                // The selection is saved by tag before any row is removed, and ReSelectDevices
                // restores it at the end.
                var selectedTags = GetSelectedDeviceTags();
                // Drawing is suspended for the whole rebuild and resumed in finally, even when an
                // exception occurs.
                DrawingControl.SuspendDrawing(devicesListView);
                try
                {
                    var shown = GetShouldBeDisplayedDevices();
                    if (clearList)
                    {
                        devicesListView.Items.Clear();
                    }
                    // The loop walks backwards, so RemoveAt does not shift rows that have not been
                    // visited yet.
                    for (int i = devicesListView.Items.Count - 1; 0 <= i; --i)
                    {
                        // Each row's Tag holds the device's UrnUuid, matched without regard to
                        // case.
                        var tag = devicesListView.Items[i].Tag.ToString();
                        if (!shown.Any(X => X.UrnUuid.Equals(tag, StringComparison.OrdinalIgnoreCase)))
                        {
                            devicesListView.Items.RemoveAt(i);
                        }
                    }
                    foreach (var dev in shown)
                    {
                        // Rows follow their device's property changes (device_PropertyChanged).
                        dev.PropertyChanged -= device_PropertyChanged;
                        dev.PropertyChanged += device_PropertyChanged;
                        AddDeviceToListView(dev, false);
                    }
                    // The list is re-sorted only after the user has picked a sort column.
                    if (null != devicesListView.ListViewItemSorter)
                    {
                        devicesListView.Sort();
                    }
                    ReSelectDevices(selectedTags);
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "UpdateList( {0} )", clearList);
                    // A thread abort marks the search as cancelled and is rethrown. Any other
                    // exception is only reported, so the UI keeps running.
                    if (Dbg.ContainsThreadAbortException(ex))
                    {
                        userCanceledSearchQuery = true;
                        throw;
                    }
                }
                finally
                {
                    DrawingControl.ResumeDrawing(devicesListView);
                }
                // The status strip is updated after drawing has resumed, outside the try.
                UpdateStatusStrip();
            }
        }

        /// <summary>
        /// Grey for a device not found on the latest search, dark red for one outside the NIC's
        /// subnet; RalraVia devices get a highlighted background while that view option is on.
        /// </summary>
        void SetListViewItemColor(ListViewItem item, Device dev)
        {
            if (null == item || null == dev)
            {
                return;
            }
            var foreColor = SystemColors.WindowText;
            // "Not found" wins over "outside the subnet". Example: a device found on the latest
            // search but not visible from the NIC is shown dark red; a device missed by the search
            // is gray, whatever its subnet.
            if (!dev.FoundOnLatestSearch)
            {
                foreColor = Color.Gray;
            }
            else if (!dev.IsVisibleFromNic)
            {
                foreColor = Color.DarkRed;
            }
            item.ForeColor = foreColor;
            // The background is reset on every call, so turning the highlight off restores the
            // normal colour.
            item.BackColor = (highlightRalraViaDevices && DiscoveryHelper.IsRalraViaDevice(dev.UrnUuid))
                ? Color.LightYellow : SystemColors.Window;
        }

        bool IsPtzSupported(Device dev)
        {
            var onvifDevice = dev as OnvifDevice;
            // An ONVIF device counts as PTZ when it has a PTZ service address. Any device, ONVIF
            // or not, also counts when DiscoveryHelper.IsIpSpeedDome accepts its UrnUuid.
            return (null != onvifDevice && !string.IsNullOrEmpty(onvifDevice.PtzServiceAddress))
                || DiscoveryHelper.IsIpSpeedDome(dev.UrnUuid);
        }

        /// <summary>
        /// The local NIC addresses: only the usable ones when onlyGood, link-local ones only when
        /// includeLinkLocal.
        /// </summary>
        List<string> GetIpNetworksList(bool includeLinkLocal, bool onlyGood)
        {
            var networks = new List<string>();
            // onlyGood picks AllUsefulNicInfo; otherwise every NIC is listed. NICs without an
            // address are skipped.
            foreach (var nic in (onlyGood ? ArpUtilities.AllUsefulNicInfo : ArpUtilities.AllNicInfo))
            {
                if (null == nic.IPAddress || (!includeLinkLocal && NetUtilities.IsLinkLocal(nic.IPAddress)))
                {
                    continue;
                }
                var address = nic.IPAddress.ToString();
                // An address shared by two NIC entries is listed once. The first-seen order is
                // kept.
                if (!networks.Contains(address))
                {
                    networks.Add(address);
                }
            }
            return networks;
        }

        /// <summary>
        /// The status image tells whether the tool runs elevated (needed for NIC aliases); its
        /// tooltip carries the warning when not.
        /// </summary>
        void SetDeviceSearchStatus()
        {
            if (null == isElevated)
            {
                // Computed once. It needs admin group membership or running as administrator, and
                // also an elevated process.
                isElevated = (DiscoveryHelper.IsUserInAdminGroup() || Utilities.IsRunningAsAdministrator) && Utilities.UacHelper.IsProcessElevated;
            }
            toolStripStatusImage.Image = isElevated.Value ? Resources.SuccessImage : Resources.FailedImage;
            // The tooltip is empty when elevated; toolStripStatusImage_Click shows a message only
            // when the tooltip is not empty.
            toolStripStatusImage.ToolTipText = isElevated.Value ? string.Empty : Resources.STATUS_TOOLSTRIP_ADMIN_WARNING;
        }

        bool ShowFilterMenu
        {
            get { return showFilterMenu; }
            set
            {
                // The stored flag, every filter-bar control and the menu check mark are changed
                // together, so they never disagree.
                showFilterMenu = value;
                toolStripSeparator6.Visible = value;
                filterToolStripComboBox.Visible = value;
                filterToolStripLabel.Visible = value;
                filterToolStripTextBox.Visible = value;
                filterToolStripApplyButton.Visible = value;
                filterToolStripClearButton.Visible = value;
                showFilterToolStripMenuItem.Checked = value;
            }
        }
        #endregion

        #region Toolbar, menu and context menu handlers
        private void searchForDevices_Click(object sender, EventArgs e)
        {
            SearchForDevices();
        }

        private void searchForDevicesToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SearchForDevices();
        }

        private void resolveConflictsTool_Click(object sender, EventArgs e)
        {
            ResolveConflicts();
        }

        private void resolveConflictsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ResolveConflicts();
        }

        private void autoConfiguration_Click(object sender, EventArgs e)
        {
            // Works on the selected non-foreign devices and falls back to all displayed
            // non-foreign ones. When both are empty, the user is told and nothing runs.
            var devices = GetSelectedNotForeignDevices();
            if (0 == devices.Count)
            {
                devices = GetDisplayedNotForeignDevices();
            }
            if (0 == devices.Count)
            {
                MessageBox.Show(Resources.ERROR_MUST_SELECT_DEVICE_TO_CONTINUE);
                return;
            }
            try
            {
                // Firmware manifest, address range and conflict choice come from the settings file in the folder.
                var settingsFile = Path.Combine(AutoConfigurationFolder, "AutoConfigSettings.xml");
                // When the file is missing, the current autoConfigSettings object is kept.
                if (File.Exists(settingsFile))
                {
                    using (var stream = File.OpenRead(settingsFile))
                    {
                        // A malformed file throws; the catch below reports it, and neither the
                        // dialog nor the configuration runs.
                        autoConfigSettings = (AutoConfigSettings)new System.Xml.Serialization.XmlSerializer(typeof(AutoConfigSettings)).Deserialize(stream);
                    }
                }
                using (var dlg = new AutoConfigurationSettingsForm(devices, autoConfigSettings, this))
                {
                    dlg.StartPosition = FormStartPosition.CenterParent;
                    if (DialogResult.OK == dlg.ShowDialog(this))
                    {
                        // The configuration runs only after OK, with the options taken from the
                        // dialog and the same settings object the dialog was given.
                        new AutoConfiguration(devices, dlg.GetAutoConfigurationOptions(), autoConfigSettings, this).InitAutoConfguration();
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "auto configuration");
            }
        }

        private void toolStripBtn_BulkConfig_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraConfigurationForm();
        }

        private void bulkConfigurationToolMenuItem_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraConfigurationForm();
        }

        private void bulkConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraConfigurationForm();
        }

        private void uploadLicenseToolStripButton_Click(object sender, EventArgs e)
        {
            UploadLicense();
        }

        private void uploadLicenseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UploadLicense();
        }

        /// <summary>
        /// The licence form gets every detected device: those of the list and those read from an
        /// IP-list file.
        /// </summary>
        void UploadLicense()
        {
            lock (deviceData.detectedDevices)
            {
                // The lambda checks the list while it is being extended, so only devices not
                // already in allDetectedDevices are added.
                allDetectedDevices.AddRange(deviceData.detectedDevices.Where(X => !allDetectedDevices.Contains(X)));
            }
            DisplayUploadLicenseForm();
        }

        private void toolStripBtn_BulkLicensing_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraLicensingForm();
        }

        private void bulkLicensingToolMenuItem_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraLicensingForm();
        }

        private void bulkLicensingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayBulkCameraLicensingForm();
        }

        private void propertiesToolStripButton_Click(object sender, EventArgs e)
        {
            DisplayPropertiesForm(GetSelectedDevice());
        }

        private void propertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayPropertiesForm(GetSelectedDevice());
        }

        private void configureIPToolStripButton_Click(object sender, EventArgs e)
        {
            DisplayAppropriateIPForm();
        }

        private void configureIPAddressToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            DisplayAppropriateIPForm();
        }

        private void configureUsersToolStripButton_Click(object sender, EventArgs e)
        {
            DisplayManageUsersForm();
        }

        private void configureUsersToolMenuItem_Click(object sender, EventArgs e)
        {
            DisplayManageUsersForm();
        }

        private void configureDateTimeToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            ConfigureDateTime();
        }

        private void configureDateTimeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ConfigureDateTime();
        }

        private void maintenanceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayMaintenanceForm();
        }

        private void upgradeFirmwareToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpgradeFirmware();
        }

        private void accessControlToolMenuItem_Click(object sender, EventArgs e)
        {
            DisplayAccessControlForm();
        }

        private void accessControlToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayAccessControlForm();
        }

        private void launchWebGUIToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisplayWebGUI(GetSelectedDevice());
        }

        private void launchWebGUIConfigurationToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            DisplayWebGUI(GetSelectedDevice());
        }

        private void refreshSnapshotToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            UpdateSnapshot();
        }

        private void refreshSnapshotToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateSnapshot();
        }

        private void refreshPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PopulateSelectedDevices(true, GetSelectedDevices().ToArray());
        }

        private void deleteFromListToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var devices = GetSelectedDevices();
            // DelDevice is not called when nothing is selected. The list is rebuilt only when
            // DelDevice returns true.
            if (0 < devices.Count && deviceData.DelDevice(devices.ToArray()))
            {
                UpdateList(true);
            }
        }

        /// <summary>
        /// Routes the four context items that have no Click handler of their own.
        /// </summary>
        private void deviceListContextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem == configureIPMenuItem)
            {
                // The context menu is hidden before the modal form opens, so it does not stay on
                // screen behind the dialog.
                deviceListContextMenu.Hide();
                DisplayAppropriateIPForm();
            }
            else if (e.ClickedItem == configureUsersContextMenuItem)
            {
                deviceListContextMenu.Hide();
                DisplayManageUsersForm();
            }
            else if (e.ClickedItem == maintenanceContextMenuItem)
            {
                deviceListContextMenu.Hide();
                DisplayMaintenanceForm();
            }
            else if (e.ClickedItem == propertiesMenuItem)
            {
                deviceListContextMenu.Hide();
                DisplayPropertiesForm(GetSelectedDevice());
            }
        }

        /// <summary>
        /// The Device sub-menu lists the selected devices; choosing one shows its properties.
        /// </summary>
        private void deviceSubMenuItem_Click(object sender, EventArgs e)
        {
            // The sub-menu is rebuilt on every click, from the devices selected at that moment.
            deviceContextSubMenu.Items.Clear();
            foreach (var dev in GetSelectedDevices())
            {
                var device = dev;
                var label = string.IsNullOrEmpty(dev.DeviceName) ? dev.IpAddress : dev.DeviceName + " (" + dev.IpAddress + ")";
                // Each item's handler captures its own device copy, so every entry opens the
                // device it names.
                deviceContextSubMenu.Items.Add(label, null, (s, a) => DisplayPropertiesForm(device));
            }
            if (deviceListContextMenu.Visible)
            {
                // The drop-down is opened only while the context menu itself is still visible.
                deviceSubMenuItem.ShowDropDown();
            }
        }

        private void fileToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Save is enabled only when the list has at least one row.
            saveDevicesListToolStripMenuItem1.Enabled = (0 < devicesListView.Items.Count);
        }

        private void saveDevicesListToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            SaveDevices();
        }

        private void exitToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void optionsToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // The dialog gets a copy of the subnet list, so nothing in the store changes unless
            // the user presses OK.
            using (var dlg = new NICSelectionForm(new List<string>(deviceData.selectedSubNets),
                DeviceControl.MasterUsername, DeviceControl.MasterPassword, SearchIPv4, SearchIPv6, Devices.PreferIPv6))
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                // Cancel changes nothing and starts no search.
                if (DialogResult.OK != dlg.ShowDialog(this))
                {
                    return;
                }

                var chosenNIC = new List<string>(dlg.GetSelectedIPSubnets());
                // The new subnets are sorted in address order before they are compared and stored.
                chosenNIC.Sort(NetUtilities.CompareIPAddress);
                // The comparison is made before deviceData.selectedSubNets is replaced, so it is
                // measured against the old choice.
                var nicsChanged = CheckIfNICSettingsHaveChanged(new List<string>(chosenNIC));
                deviceData.selectedSubNets = chosenNIC;
                NetUtilities.NicRestrictions = deviceData.selectedSubNets.ToArray();

                // The NIC group goes both into the field and into the saved settings.
                nicGroupFilter = Settings.Default.NicGroup = dlg.GetNicGroup();
                Settings.Default.SearchProtocol = dlg.GetSearchProtocol();
                // These are set after SearchProtocol has been stored.
                Devices.SearchCgi = SearchCgi;
                Devices.SearchOnvif = SearchOnvif;
                Devices.PreferIPv6 = dlg.PreferIPv6;

                DeviceControl.MasterUsername = dlg.GetUsername();
                DeviceControl.MasterPassword = dlg.GetPassword();
                deviceData.Username = DeviceControl.MasterUsername;
                deviceData.Password = DeviceControl.MasterPassword;

                if (dlg.useSpecificIP)
                {
                    _userUploadedTextFile = dlg.ipListFilePath;
                    _userSpecifiedAddresses = new List<string>(dlg.getSpecificIPAddresses());
                }
                else
                {
                    _userUploadedTextFile = null;
                    _userSpecifiedAddresses = new List<string>();
                }

                // Settings are saved before listening restarts and before any search starts.
                SaveSettings();

                // The listener restarts only when the NIC set changed.
                if (nicsChanged)
                {
                    deviceControl.StopListeningForDevices();
                    deviceControl.ListenForDevices(deviceData.selectedSubNets, true);
                }
                // A changed NIC set or an IP-list search starts a new search; anything else only
                // refreshes the list under the new settings.
                if (nicsChanged || dlg.useSpecificIP)
                {
                    SearchForDevices();
                }
                else
                {
                    DelayedUpdateList(true);
                }
            }
        }

        /// <summary>
        /// Opens the auto configuration folder (created when missing).
        /// </summary>
        private void showACFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var folder = AutoConfigurationFolder;
            try
            {
                // CreateDirectory does nothing when the folder already exists. A failure in
                // creating or opening the folder is reported, not thrown.
                Directory.CreateDirectory(folder);
                NetUtilities.RunCommand(folder);
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "opening {0}", folder);
            }
        }

        private void diagnosticsAddDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (var dlg = new AddDeviceManuallyForm { SelectedSubnets = deviceData.selectedSubNets.ToArray() })
            {
                dlg.StartPosition = FormStartPosition.CenterParent;
                // OK without a device adds nothing. The new device goes through AddNewDevice with
                // true.
                if (DialogResult.OK == dlg.ShowDialog(this) && null != dlg.theDevice)
                {
                    AddNewDevice(dlg.theDevice, true);
                }
            }
        }

        private void helpToolStripAbout_Click(object sender, EventArgs e)
        {
            DisplayAboutForm();
        }

        /// <summary>
        /// Opens the licence agreement file kept beside the program.
        /// </summary>
        private void helpToolStripEULA_Click(object sender, EventArgs e)
        {
            // GetEntryAssembly can return null, for example when the code is hosted by an
            // unmanaged process; the executing assembly's folder is used then.
            var home = Path.GetDirectoryName((System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).Location);
            if (!launchUserManual(home, "EULA*"))
            {
                Dbg.WarningTrace("No EULA file in {0}", home);
            }
        }

        private void toolStripStatusImage_Click(object sender, EventArgs e)
        {
            // Clicking does nothing when the tool runs elevated, because the tooltip is empty
            // then.
            if (!string.IsNullOrEmpty(toolStripStatusImage.ToolTipText))
            {
                MessageBox.Show(toolStripStatusImage.ToolTipText, Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
        #endregion

        #region View menu, filter bar and list view
        private void showFilterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowFilterMenu = !ShowFilterMenu;
        }

        private void groupByProtocolToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The menu check is set from the property after the toggle, so it shows the state the
            // property actually took.
            GroupsEnabled = !GroupsEnabled;
            groupByProtocolToolStripMenuItem.Checked = GroupsEnabled;
        }

        private void highlightRalraViaDevicesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            highlightRalraViaDevices = !highlightRalraViaDevices;
            highlightRalraViaDevicesToolStripMenuItem.Checked = highlightRalraViaDevices;
            // The existing rows are recoloured in place, with no rebuild. Each row's device is
            // looked up by its Tag.
            foreach (ListViewItem item in devicesListView.Items)
            {
                SetListViewItemColor(item, deviceData.GetDevice(item.Tag.ToString()));
            }
        }

        private void toggleViewToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The view switches between LargeIcon and Details. The menu check follows the new
            // view, and the rows are then rebuilt.
            devicesListView.View = (View.LargeIcon == devicesListView.View) ? View.Details : View.LargeIcon;
            displaySnapshotsToolStripMenuItem.Checked = (View.LargeIcon == devicesListView.View);
            UpdateList(true);
        }

        private void filterToolStripApplyButton_Click(object sender, EventArgs e)
        {
            FilterDeviceList();
        }

        private void filterToolStripClearButton_Click(object sender, EventArgs e)
        {
            // Clearing the text and applying shows the list unfiltered.
            filterToolStripTextBox.Text = string.Empty;
            FilterDeviceList();
        }

        private void filterToolStripTextBox_TextChanged(object sender, EventArgs e)
        {
            // The text filter is pending until applied (FilterShowDevice).
            filterToolStripApplyButton.Enabled = true;
        }

        private void filterToolStripTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((char)Keys.Enter == e.KeyChar)
            {
                // Handled stops the Enter key from reaching the text box.
                e.Handled = true;
                FilterDeviceList();
            }
        }

        private void devicesListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            var current = devicesListView.ListViewItemSorter as ListViewItemComparer;
            // The order is Descending only when the same column is clicked again while ascending;
            // any other click gives Ascending. Example: IP column once gives ascending, twice
            // descending, a third time ascending again.
            var order = (null != current && current.Column == e.Column && SortOrder.Ascending == devicesListView.Sorting)
                ? SortOrder.Descending : SortOrder.Ascending;
            devicesListView.Sorting = order;
            // A new comparer carries the column and the order, and Sort applies it at once.
            devicesListView.ListViewItemSorter = new ListViewItemComparer(e.Column, order);
            devicesListView.Sort();
        }

        /// <summary>
        /// Fills the diagnostic panel with the selected device while it is shown.
        /// </summary>
        private void devicesListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing is queried while the panel is hidden;
            // displayDiagnosticScreenToolStripMenuItem_Click calls this method when the panel is
            // shown.
            if (!advancedPanel.Visible)
            {
                return;
            }
            var dev = GetSelectedDevice();
            nameTextBox.Text = (null == dev) ? string.Empty : dev.DeviceName;
            ipTextBox.Text = (null == dev) ? string.Empty : dev.IpAddress;
            firmwareTextBox.Text = (null == dev) ? string.Empty : dev.FirmwareVersion;
            // The URI boxes are cleared before the queries, so a failed query does not leave the
            // previous device's URIs on screen.
            streamUriTextBox.Text = string.Empty;
            snapshotUriTextBox.Text = string.Empty;
            // The PTZ controls are shown only for a selected device that IsPtzSupported accepts.
            ptzPanel.Visible = (null != dev) && IsPtzSupported(dev);
            if (null == dev)
            {
                return;
            }
            using (new SpinCursor("stream and snapshot URIs of {0}", dev))
            {
                try
                {
                    // Mono: a WCF call on the UI thread can wait on its SynchronizationContext until it times out
                    streamUriTextBox.Text = System.Threading.Tasks.Task.Run(() => deviceControl.GetDefaultStreamUri(dev)).GetAwaiter().GetResult();
                    // Task.Run executes on a pool thread with no UI SynchronizationContext.
                    // GetResult blocks the UI thread and rethrows the task's own exception, not an
                    // AggregateException. When the first call throws, the snapshot URI is never
                    // asked for.
                    snapshotUriTextBox.Text = System.Threading.Tasks.Task.Run(() => deviceControl.GetUpdatedSnapshotUri(dev)).GetAwaiter().GetResult();
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "reading URIs of {0}", dev);
                }
            }
        }

        private void devicesListView_DoubleClick(object sender, EventArgs e)
        {
            DisplayPropertiesForm(GetSelectedDevice());
        }
        #endregion

        #region Diagnostic screen
        private void displayDiagnosticScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The two diagnostic panels exclude each other: showing this one hides the discovery
            // panel and clears its check mark.
            advancedPanel.Visible = !advancedPanel.Visible;
            displayDiagnosticScreenToolStripMenuItem.Checked = advancedPanel.Visible;
            if (advancedPanel.Visible)
            {
                discoveryPanel.Visible = false;
                displayDiagnosticDiscoveryToolStripMenuItem.Checked = false;
                advancedPanel.BringToFront();
                // Fills the panel with the current selection as soon as it appears.
                devicesListView_SelectedIndexChanged(sender, e);
            }
        }

        private void credentialsNone_Click(object sender, EventArgs e)
        {
            diagnosticCredentials = SecurityType.None;
        }

        private void credentialsMaster_Click(object sender, EventArgs e)
        {
            diagnosticCredentials = SecurityType.MasterCredentials;
        }

        private void credentialsDevice_Click(object sender, EventArgs e)
        {
            // With OverriddenCredentials, RunDiagnostic leaves the device's own credentials in
            // place.
            diagnosticCredentials = SecurityType.OverriddenCredentials;
        }

        /// <summary>
        /// Runs one diagnostic request on the selected device with the chosen credentials (none,
        /// master or the device's own) and logs what was sent and received.
        /// </summary>
        void RunDiagnostic(string what, DiagnosticAction action)
        {
            var dev = GetSelectedDevice();
            if (null == dev)
            {
                MessageBox.Show(Resources.ERROR_MUST_SELECT_DEVICE, Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string sent = string.Empty, received = string.Empty;
            // The device's own credentials are saved first, because the request may run with
            // others.
            var username = dev.Username;
            var password = dev.Password;
            using (new SpinCursor("{0}( {1} )", what, dev))
            {
                // Queue processing stays paused while the device carries the temporary
                // credentials; it is restarted in finally.
                deviceControl.PauseQueueProcessing();
                try
                {
                    // OverriddenCredentials matches neither branch, so the device's own
                    // credentials are used.
                    if (SecurityType.None == diagnosticCredentials)
                    {
                        dev.Username = string.Empty;
                        dev.Password = string.Empty;
                    }
                    else if (SecurityType.MasterCredentials == diagnosticCredentials)
                    {
                        dev.Username = DeviceControl.MasterUsername;
                        dev.Password = DeviceControl.MasterPassword;
                    }
                    // The hashed check box decides the hashPassword argument.
                    action(dev, out sent, out received, credentialsHashed.Checked);
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "{0}( {1} )", what, dev);
                    // The exception text replaces the received text, so a failure still shows up
                    // in the log.
                    received = string.Format("{0}: {1}", ex.GetType().Name, ex.Message);
                }
                finally
                {
                    // The original credentials are restored even when the request failed.
                    dev.Username = username;
                    dev.Password = password;
                    deviceControl.RestartQueueProcessing(true);
                }
            }
            // One sent line and one received line are appended per request; with no device
            // selected, the method has already returned.
            diagnosticTextBox.AppendText(sent + Environment.NewLine + received + Environment.NewLine);
        }

        void RunPtz(PanDirection direction)
        {
            // A device that is not an OnvifDevice is sent a null media profile.
            RunDiagnostic(direction.ToString(), (Device d, out string s, out string r, bool h) =>
                deviceControl.DiagnosticPanCamera(direction, d, (d as OnvifDevice)?.DefaultMediaProfile, out s, out r, h));
        }

        private void deviceInfoButton_Click(object sender, EventArgs e)
        {
            // The Diagnostic* methods match DiagnosticAction and are passed directly.
            RunDiagnostic("DeviceInfo", deviceControl.DiagnosticDeviceInfo);
        }

        private void networkInfoButton_Click(object sender, EventArgs e)
        {
            RunDiagnostic("NetworkInfo", deviceControl.DiagnosticNetworkInfo);
        }

        private void dateInfoButton_Click(object sender, EventArgs e)
        {
            RunDiagnostic("DateInfo", deviceControl.DiagnosticDateInfo);
        }

        private void capabilitiesButton_Click(object sender, EventArgs e)
        {
            RunDiagnostic("Capabilities", deviceControl.DiagnosticCapabilities);
        }

        private void logBbutton_Click(object sender, EventArgs e)
        {
            // Log 0 is the system log.
            RunDiagnostic("SystemLog", (Device d, out string s, out string r, bool h) =>
                deviceControl.DiagnosticGetSystemLog(d, 0, out s, out r, h));
        }

        private void zoomInButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.ZoomIn);
        }

        private void zoomOutButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.ZoomOut);
        }

        private void panRightButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.Right);
        }

        private void panUpButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.Up);
        }

        private void panLeftButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.Left);
        }

        private void panDownButton_Click(object sender, EventArgs e)
        {
            RunPtz(PanDirection.Down);
        }

        private void clearButton_Click(object sender, EventArgs e)
        {
            diagnosticTextBox.Clear();
        }

        // The logs take no typed text; selecting, copying (Ctrl+C) and Ctrl+A still work.
        private void diagnosticTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            LogKeyDown(diagnosticTextBox, e);
        }

        private void diagnosticTextBox_KeyPress_1(object sender, KeyPressEventArgs e)
        {
            // Printable characters are dropped, while control characters such as Ctrl+C (0x03) get
            // through. Backspace is a control character, so LogKeyDown stops it instead.
            e.Handled = !char.IsControl(e.KeyChar);
        }

        static void LogKeyDown(RichTextBox log, KeyEventArgs e)
        {
            // Ctrl+A selects all, and its key press is suppressed.
            if (e.Control && Keys.A == e.KeyCode)
            {
                log.SelectAll();
                e.SuppressKeyPress = true;
            }
            else if (Keys.Delete == e.KeyCode || Keys.Back == e.KeyCode || (e.Control && (Keys.X == e.KeyCode || Keys.V == e.KeyCode)))
            {
                e.SuppressKeyPress = true;
            }
        }
        #endregion

        #region Discovery diagnostic panel
        private void displayDiagnosticDiscoveryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            discoveryPanel.Visible = !discoveryPanel.Visible;
            displayDiagnosticDiscoveryToolStripMenuItem.Checked = discoveryPanel.Visible;
            if (discoveryPanel.Visible)
            {
                advancedPanel.Visible = false;
                displayDiagnosticScreenToolStripMenuItem.Checked = false;
                discoveryPanel.BringToFront();
                // Only usable NICs are listed here, link-local ones included.
                ipComboBox.Items.Clear();
                ipComboBox.Items.AddRange(GetIpNetworksList(true, true).ToArray());
                // The first chosen subnet is preferred. Otherwise the first listed NIC is used;
                // with neither, the box stays empty.
                if (0 < deviceData.selectedSubNets.Count)
                {
                    ipComboBox.Text = deviceData.selectedSubNets[0];
                }
                else if (0 < ipComboBox.Items.Count)
                {
                    ipComboBox.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Probes the chosen NIC and logs every device that answered.
        /// </summary>
        private void discoverButton_Click(object sender, EventArgs e)
        {
            var nic = ipComboBox.Text.Trim();
            if (string.IsNullOrEmpty(nic))
            {
                MessageBox.Show(Resources.ERROR_NO_NETWORK_SELECTED, Resources.ERROR_MESSAGE_TITLE);
                return;
            }
            // DeviceControl returns the thread, and the progress form watches it while the dialog
            // is up.
            var probeThread = deviceControl.FindDevicesNoProcessing(nic);
            deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(Resources.SEARCH_TOOLTIP,
                string.Format(Resources.SEARCHING_ON_TEXT, nic), probeThread, 0, true);
            deviceControl.WaitOnThreadProgressForm.ShowDialog();
            deviceControl.WaitOnThreadProgressForm = null;

            // The probed devices are read only after the dialog has closed.
            var found = deviceControl.ProbedDevices;
            discoveryRichTextBox.AppendText(string.Format(Resources.SEARCHING_ON_TEXT, nic) + Environment.NewLine);
            foreach (var dev in found)
            {
                discoveryRichTextBox.AppendText(dev + Environment.NewLine);
            }
            // Every run ends with a count line.
            discoveryRichTextBox.AppendText(string.Format(Resources.STATUS_TOOLSTRIP_MULTIPLE_DEVICES_FORMAT, found.Count) + Environment.NewLine);
        }

        private void getDeviceInfoBtn_Click(object sender, EventArgs e)
        {
            // Same lookup done through the ONVIF control; the next handler uses
            // DeviceControl.InstanceMelralin.
            LogDeviceInfo(DeviceControl.InstanceOnvif);
        }

        private void getCDeviceInfoBtn_Click(object sender, EventArgs e)
        {
            LogDeviceInfo(DeviceControl.InstanceMelralin);
        }

        /// <summary>
        /// Asks the address typed in deviceTextBox directly, through one protocol's control, and
        /// logs the device it reads.
        /// </summary>
        void LogDeviceInfo(DeviceControl control)
        {
            var address = deviceTextBox.Text.Trim();
            if (string.IsNullOrEmpty(address))
            {
                return;
            }
            Device dev = null;
            // Both control values are read on the UI thread before the worker starts, because the
            // worker must not touch controls.
            var nic = ipComboBox.Text.Trim();
            var worker = new Thread(() => {
                using (new ThreadLifetime())
                {
                    try
                    {
                        // dev is captured by the lambda. The worker writes it, and the UI thread
                        // reads it only after the dialog has closed.
                        dev = control.GetDevice(address, string.Empty, nic);
                        if (null != dev)
                        {
                            control.PopulateDevice(dev);
                        }
                    }
                    catch (Exception ex)
                    {
                        DiagnosticHelper.ReportException(ex, "asking {0}", address);
                    }
                }
            });
            worker.IsBackground = true;
            deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(Resources.QUERYING_ON_TITLE,
                string.Format(Resources.QUERYING_DEVICE_TEXT, address), worker, 0, true);
            worker.Start();
            deviceControl.WaitOnThreadProgressForm.ShowDialog();
            deviceControl.WaitOnThreadProgressForm = null;
            // A null dev, whether not found or after an exception, is logged with the not-found
            // text.
            discoveryRichTextBox.AppendText(address + ": " + (null == dev ? Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND : dev.ToString()) + Environment.NewLine);
        }

        private void clearDiscoveryLogButton_Click(object sender, EventArgs e)
        {
            discoveryRichTextBox.Clear();
        }

        private void discoveryRichTextBox_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            // The clicked link text is handed straight to NetUtilities.RunCommand.
            NetUtilities.RunCommand(e.LinkText);
        }

        private void discoveryRichTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            LogKeyDown(discoveryRichTextBox, e);
        }

        private void discoveryRichTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = !char.IsControl(e.KeyChar);
        }
        #endregion
    }
}
