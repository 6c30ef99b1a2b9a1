/*
 * Handles the per-device and bulk actions that the discovery window runs on devices picked in its
 * list view, and keeps each list row in step with its device. The dialog-driven actions (network
 * settings, conflict resolution, firmware upgrade) pause the device control's queue first and
 * restart it in a finally block, so the queue never stays paused when a dialog or a device call
 * throws. Results from those dialogs are written back onto the shared Device objects: changed
 * addresses, DHCP flags, and FoundOnLatestSearch cleared so the next pass queries the device
 * again. The duplicateDevices list pairs old IP addresses with UUIDs and is kept free of repeated
 * pairs. The list-view helpers build row text, status icons and tooltips from the current view
 * mode, so their output changes when the view changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using TORLEVO.Enterprise;
using DiscoveryTool.Properties;
using DrawingControl = DiscoveryTool.BulkCameraConfigurationForm.DrawingControl;

namespace DiscoveryTool
{
	public partial class DiscoveryToolForm : Form
	{
		#region Individual Device Action functions(.e.g, GetIP, SetIP, Launch Web UI, Properties, etc.)

        #region Multiple Device Configuration

        /// <summary>
        /// Runs the bulk network-settings dialog for the selected devices and writes what it
        /// reports back onto those devices. Offline devices and devices upgrading firmware are left
        /// out. A selection that mixes IPv4 and IPv6 is refused, because the IPv4 and IPv6 dialogs
        /// each handle only one address family. The queue stays paused from the start until the
        /// finally block, and that includes the early return for a mixed selection.
        /// </summary>
        private void DisplayMultipleIPForm(List<Device> selectedDevices)
        {
            try
            {	// Keep queue paused from now until user clicks "Apply".
                deviceControl.PauseQueueProcessing();

                // Holds only the devices the dialog may change. Each gets an old-address/UUID pair
                // in duplicateDevicesToBeRemoved, which is later checked against the dialog's
                // results.
                List<Device> selectedIPv4OrIPv6 = new List<Device>();
                List<DuplicateDevices> duplicateDevicesToBeRemoved = new List<DuplicateDevices>();

                bool hasIPv4Device = false;
                bool hasIPv6Device = false;
                foreach (Device selectedDevice in selectedDevices)
                {
                    // A device counts only if it is neither Offline nor UpgradingFirmware. If
                    // every selected device is skipped, both flags stay false, and the IPv6 dialog
                    // opens with an empty list.
                    if (selectedDevice.CurrentStatus != DeviceStatus.Offline &&
                        selectedDevice.CurrentStatus != DeviceStatus.UpgradingFirmware)
                    {
                        selectedIPv4OrIPv6.Add(selectedDevice);
                        duplicateDevicesToBeRemoved.Add(new DuplicateDevices(selectedDevice.IpAddress, selectedDevice.UrnUuid));
                        if (NetUtilities.IsIPv6(selectedDevice.IpAddress))
                        {
                            hasIPv6Device = true;
                        }
                        else
                        {
                            hasIPv4Device = true;
                        }
                    }
                }
                // Example: one device at an IPv4 address plus one at an IPv6 address sets both
                // flags, so the user sees the error and the method returns. The finally block
                // still restarts the queue.
                if (hasIPv4Device && hasIPv6Device)
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.ERROR_MUST_SELECT_DEVICES_ALL_IPVX, DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE);
                    return;
                }

                DialogResult dr = DialogResult.Cancel;
                List<NetworkConfigurationHelper> results;
                bool completedConfiguring;

                // Any IPv4 device picks the IPv4 dialog. Otherwise the IPv6 dialog opens. Both
                // dialogs hand back the same list of NetworkConfigurationHelper results, so
                // everything below works for either family.
                if (hasIPv4Device)
                {
                    MultipleNetworkSettingsForm multipleNetworkSettingsForm = new MultipleNetworkSettingsForm(selectedIPv4OrIPv6);
                    multipleNetworkSettingsForm.StartPosition = FormStartPosition.CenterParent;
                    dr = multipleNetworkSettingsForm.ShowDialog();
                    results = multipleNetworkSettingsForm.ConfigurationResults;
                    completedConfiguring = multipleNetworkSettingsForm.UseDhcp;
                }
                else
                {
                    MultipleNetworkIPv6SettingsForm multipleNetworkIPv6SettingsForm = new MultipleNetworkIPv6SettingsForm(selectedIPv4OrIPv6);
                    multipleNetworkIPv6SettingsForm.StartPosition = FormStartPosition.CenterParent;
                    dr = multipleNetworkIPv6SettingsForm.ShowDialog();
                    results = multipleNetworkIPv6SettingsForm.ConfigurationResults;
                    completedConfiguring = multipleNetworkIPv6SettingsForm.UseDhcp;
                }

                //Remove uneccessary duplicate
                try
                {
                    // First gathers every existing duplicateDevices entry whose IP and UUID match
                    // a selected device's current values. These are removed only after the new
                    // entries are added.
                    List<DuplicateDevices> toBeRemoved = new List<DuplicateDevices>();

                    foreach (DuplicateDevices duplicate in duplicateDevices)
                    {
                        foreach (Device device in selectedIPv4OrIPv6)
                        {
                            if (duplicate.GetIPAddress() == device.IpAddress && duplicate.GetUrnUuid() == device.UrnUuid)
                            {
                                toBeRemoved.Add(duplicate);
                            }
                        }
                    }

                    // A pending pair is added only when some result has that pair's old address
                    // and reports success. Once the pair is added, the inner loop breaks, so one
                    // pair gives at most one entry.
                    foreach (DuplicateDevices duplicate in duplicateDevicesToBeRemoved)
                    {
                        foreach (NetworkConfigurationHelper result in results)
                        {
                            if (result.oldAddress == duplicate.GetIPAddress() && result.success == true)
                            {
                                bool isToBeAdded = true;

                                // Skips the add when duplicateDevices already holds the same
                                // IP/UUID pair, which keeps the list free of repeated pairs.
                                foreach (DuplicateDevices @do in duplicateDevices)
                                {
                                    if (@do.GetIPAddress() == duplicate.GetIPAddress() &&
                                        @do.GetUrnUuid() == duplicate.GetUrnUuid())
                                    {
                                        isToBeAdded = false;
                                        break;
                                    }
                                }
                                if (isToBeAdded)
                                {
                                    duplicateDevices.Add(duplicate);
                                    break;
                                }
                            }
                        }
                    }

                    if (toBeRemoved.Count > 0)
                    {
                        foreach (DuplicateDevices removed in toBeRemoved)
                        {
                            duplicateDevices.Remove(removed);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the bookkeeping is only traced, so the results dialog and the
                    // device updates below still run.
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }

                // Both OK and Cancel show the per-device results, since a cancelled dialog can
                // still hold results for devices it already changed. Any other dialog result shows
                // the offline-IP message instead.
                if (dr == DialogResult.OK || dr == DialogResult.Cancel)
                {
                    MultipleNetworkSettingsResultsForm resultsForm = new MultipleNetworkSettingsResultsForm(results);
                    resultsForm.ShowDialog();
                }
                else
                {
                    MessageBox.Show(Resources.CONFIGURE_OFFLINE_IP, Resources.CONFIGURE_OFFLINE_IP_TITLE);
                }

                // Reset the device data
                List<Device> FailedDevices = new List<Device>();
                // Each result is applied to its own Device object. The address, the DHCP flag and
                // FoundOnLatestSearch are set so the next queue pass looks for the device where it
                // should now be.
                foreach (NetworkConfigurationHelper r in results)
                {
                    // Determine if the device should be queried for again.
                    if (!r.useDHCP && false == string.IsNullOrEmpty(r.newAddress) &&
                        0 != NetUtilities.CompareIPAddress(r.newAddress, r.device.IpAddress) && false == r.failed)
                    {
                        r.device.IpAddress = r.newAddress;
                        r.device.FoundOnLatestSearch = false;
                    }
                    if (r.success)
                    {
                        // On success, the device's DHCP flag mirrors the setting that was applied.
                        // A non-empty new address is copied even when DHCP was chosen.
                        r.device.UsesDhcp = (r.useDHCP) ? BooleanFlag.True : BooleanFlag.False;
                        if (false == string.IsNullOrEmpty(r.newAddress))
                        {
                            r.device.IpAddress = r.newAddress;
                        }
                    }
                    // Mark the devices that did not fail to be queried for again.
                    if (false == r.failed)
                    {
                        r.device.FoundOnLatestSearch = false;
                    }

                    if (false == r.rebooting)
                    {
                        // Devices that are not rebooting are gathered here. A rebooting device is
                        // forced into the lost state instead.
                        FailedDevices.Add(r.device);
                    }
                    else
                    {
                        // This device will not respond to PopulateDevice queries for some time.
                        // Force it into the lost state by telling it that it was not found in the most
                        // recent search.
                        r.device.FoundOnLatestSearch = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is reported to the user under the given action text. The
                // finally block still runs.
                DiagnosticHelper.ReportException(ex, "configuring the network settings");
            }
            finally
            {
                // Restarts the queue that was paused at the top, then asks for a list refresh.
                // Both happen under the busy cursor and on every path, including the early return
                // and exceptions.
                using (new SpinCursor())
                {
                    this.deviceControl.RestartQueueProcessing(true);
                    DelayedUpdateList(true);
                }
            }

        }

        private void DisplayAboutForm()
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it.
            using (AboutForm aboutForm = new AboutForm())
            {
                aboutForm.StartPosition = FormStartPosition.CenterParent;
                aboutForm.ShowDialog();
            }
        }

        #endregion // Multiple Device Configuration

        /// <summary>
        /// PopulateSelectedDevices - populate the param "selectedDevices"
        /// Normally this is the list of selected devices in the ListView.
        /// </summary>
        /// <param name="pauseQueue"></param>
        /// <param name="selectedDevices"></param>
        public void PopulateSelectedDevices(bool pauseQueue, params Device[] selectedDevices)
        {
            // A null or empty selection is only logged as a warning and does nothing, so callers
            // need not check first.
            if (null == selectedDevices || 0 == selectedDevices.Length)
            {
                Dbg.WarningTrace("ArgumentException: selectedDevices list is empty.", pauseQueue);
                return;
            }

            DiagnosticHelper.DetailedWriteLine(
                "{0}: debug: RefreshSelectedDevices: selected.Length: {1}",
                DiagnosticHelper.CurrentLocation, selectedDevices.Length);

            // Times the whole refresh for diagnostics, labelled with the number of devices.
            using (new TimeThis("RefreshSelectedDevices( #[{0}] )", selectedDevices.Length))
            {
                try
                {
                    // Pausing is optional because a caller may already hold the queue paused. The
                    // finally block restarts it only when this call paused it, so pause and
                    // restart always come in pairs.
                    if (pauseQueue)
                    {	// If we called Pause here then we must call Restart below.
                        this.deviceControl.PauseQueueProcessing();
                    }

                    // Devices.ParallelizeAction is given the title text, a callback for one
                    // device, and the selection. The callback updates the progress text,
                    // re-queries the device through internal_PopulateDevice, and turns a thread
                    // abort into a lost device.
                    Devices.ParallelizeAction(Resources.QUERYING_ON_TITLE,
                        (Device d) =>
                        {
                            try
                            {
                                // The progress form may not exist. When it does, each address is
                                // removed before it is added, so an address shows at most once
                                // while its query runs, and it is removed again afterwards.
                                if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                                {
                                    if (NetUtilities.IsIPv4LinkLocal(d.IpAddress))
                                    {
                                        // If a link local address, don't show all of them. Just show once.
                                        DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText("169.254.0.0");
                                    }
                                    DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(d.IpAddress);
                                    DeviceControl.Instance.WaitOnThreadProgressForm.AppendLineToText(d.IpAddress);
                                }
                                internal_PopulateDevice(d.IpAddress, d);
                                if (null != DeviceControl.Instance.WaitOnThreadProgressForm)
                                {
                                    DeviceControl.Instance.WaitOnThreadProgressForm.RemoveFromText(
                                        d.IpAddress);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Only an exception that contains a thread abort is acted on here.
                                // It marks the search as cancelled by the user and remembers the
                                // device as lost. Any other exception inside the callback is
                                // swallowed, and the remaining devices go on.
                                if (Dbg.ContainsThreadAbortException(ex))
                                {
                                    this.userCanceledSearchQuery = true;
                                    Dbg.DebugTrace("User Canceled during Search! lost device: {0}", d);
                                    this.RememberLostDevices(d);
                                }
                            }
                        },
                        selectedDevices
                        );
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "configuring the network settings");
                    // A thread abort is re-thrown after it is reported, so the shutdown it signals
                    // reaches the caller. Other exceptions stop at this point.
                    if (Dbg.ContainsThreadAbortException(ex))
                    {	// Let CG know we are shutting down!
                        throw;
                    }
                }
                finally
                {
                    if (pauseQueue)
                    {	// Because we called Pause() above we must resume processing here.
                        // Resume queue processing in the DeviceControl
                        this.deviceControl.RestartQueueProcessing(true);
                    }
                    // The list refresh runs whether or not the queue was paused here, and also
                    // after a failure.
                    DelayedUpdateList(true);
                }
            }
        }

        // Thread style job.
        class DProbeJob_Args
        {
            /// <summary>
            /// Progress window whose text shows which device is being queried. It may be null, and
            /// then no progress is shown.
            /// </summary>
            public WaitOnThreadProgressForm WaitForm { get; set; }
            /// <summary>
            /// Set by DProbeJob: false at start, true if any queried device was found under a
            /// different Device object. The creator of the args reads it once the job ends, to
            /// decide whether the list needs updating.
            /// </summary>
            public bool NeedUpdate { get; set; }
            /// <summary>
            /// Devices to probe, in order. The job enumerates this list, so it should not be
            /// changed while the job runs.
            /// </summary>
            public List<Device> Pending { get; set; }
        }

        /// <summary>
        /// Thread entry point, which is why it takes an object. Anything other than a
        /// DProbeJob_Args does nothing. Each pending device is probed one after another, the
        /// progress text shows its MAC address, and NeedUpdate ends true if at least one probe
        /// reported a change.
        /// </summary>
        private void DProbeJob(object parameter)
        {
            using (new ThreadLifetime())
            {
                DProbeJob_Args args = parameter as DProbeJob_Args;
                if (null != args)
                {
                    args.NeedUpdate = false;
                    foreach (Device pending in args.Pending)
                    {
                        if (null != args.WaitForm)
                        {
                            args.WaitForm.SetTitleAndText(null,
                                string.Format(Resources.QUERYING_DEVICE_TEXT, pending.MacAddress));
                        }
                        if (DProbeJob_QueryDevice(pending))
                        {
                            args.NeedUpdate = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Probes for one device by its subnet and UUID. If an answering service address maps to a
        /// different Device object, that device is treated as newly detected. Returns true only in
        /// that case. An empty probe reply, no matching device, or a match that is the same object
        /// all return false.
        /// </summary>
        private bool DProbeJob_QueryDevice(Device selectedDevice)
        {
            Dbg.DebugTrace("( {0} )", selectedDevice);

            bool needUpdate = false;
            DateTime start = DateTime.Now;
            Device device = null;

            string deviceAddress;
            // PerformDProbe fills deviceAddress through the out parameter. An empty or null value
            // means nothing answered.
            deviceControl.PerformDProbe(selectedDevice.SubnetIpAddress, selectedDevice.UrnUuid, out deviceAddress);
            Dbg.DebugTrace("xAddress: {0}", deviceAddress);

            if (false == string.IsNullOrEmpty(deviceAddress))
            {
                // Only the IP part of the service address is kept. It is then looked up together
                // with the selected device's MAC address and subnet.
                string newIPAddress = DiscoveryHelper.ExtractIPFromServiceAddress(deviceAddress);
                Dbg.DebugTrace("newIPAddress: {0}", newIPAddress);

                device = DeviceControl.Instance.GetDevice(newIPAddress,
                    selectedDevice.MacAddress, selectedDevice.SubnetIpAddress);
                Dbg.DebugTrace("movedDevice: {0}", device);

                if (null == device)
                {
                    device = DeviceControl.Instance.GetDevice(newIPAddress, selectedDevice.MacAddress,
                        selectedDevice.SubnetIpAddress);
                    Dbg.DebugTrace("movedDevice: {0}", device);
                }

                // Reference comparison: a lookup that returns the selected object itself is not a
                // move, and nothing is raised.
                if (null != device && device != selectedDevice)
                {
                    // Case-insensitive UUID comparison. A mismatch is only logged as an error, and
                    // the found device is still reported.
                    if (0 != string.Compare(selectedDevice.UrnUuid, device.UrnUuid, true))
                    {
                        Dbg.ErrorTrace("DProbe seeking: {0}", selectedDevice);
                        Dbg.ErrorTrace("DProbe finding: {0}", device);
                    }
                    // The found device is marked as seen in this search and passed to
                    // OnNewDeviceDetected with populate set, so it is queried in full. ONVIF
                    // devices also pass their service address.
                    device.FoundOnLatestSearch = true;
                    NewDeviceArgs args = new NewDeviceArgs
                    {
                        newDevice = device,
                        populate = true
                    };
                    if (device is OnvifDevice)
                    {
                        args.xAddress = (device as OnvifDevice).OnvifXAddress;
                    }
                    // The elapsed time since start goes both to the trace and to syslog.
                    Dbg.InfoTrace(Dbg.TraceLevel.Info, "Resolve.ProbeDevice: {0} : {1}",
                        DateTime.Now - start, device.ToString());
                    SyslogClient.Instance.Send(SyslogFacility.User, SyslogSeverity.Informational,
                        "Resolve.ProbeDevice: {0} : {1}",
                        DateTime.Now - start, device.ToString());
                    OnNewDeviceDetected(this, args);
                    needUpdate = true;
                }
            }

            return needUpdate;
        }


        /// <summary>
        /// DisplayPropertiesForm - displays the device's properties.
        /// </summary>
        private void DisplayPropertiesForm(Device selectedDevice)
        {
            // A null device is logged and ignored.
            if (null == selectedDevice)
            {
                Dbg.ErrorTrace("null selectedDevice?");
                return;
            }
            try
            {
                // The dialog gets the advanced-mode flag, so what it shows depends on that mode.
                PropertiesForm propertiesDialog =
                    new PropertiesForm(selectedDevice,
                        DiagnosticHelper.IsAdvancedMode());
                propertiesDialog.StartPosition = FormStartPosition.CenterParent;
                propertiesDialog.ShowDialog();
                // Only when the dialog took a new snapshot are the thumbnail list and the row's
                // image index refreshed. In large-icon view the row's image is that thumbnail.
                if (propertiesDialog.SnapshotUpdated)
                {
                    using (new TimeThis("DisplayPropertiesForm: AddSnapshotToImageList: {0}", selectedDevice))
                    {
                        AddSnapshotToImageList(selectedDevice, true); // Update small image list used in the List View.
                    }
                    System.Windows.Forms.ListViewItem listViewItem = GetListViewItem(selectedDevice);
                    if (null != listViewItem)
                    {
                        listViewItem.ImageIndex = GetImageIndex(selectedDevice);
                    }
                }

                using (new TimeThis("DisplayPropertiesForm: UpdateList(false)"))
                {
                    // Runs after every close of the dialog, because the properties dialog may have
                    // changed device fields shown in the list.
                    DelayedUpdateList(false);
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "displaying properties form");
            }
        }


        /// <summary>
        /// DisplayWebGUI - opens the device's web interface in the browser.
        /// </summary>
        private void DisplayWebGUI(Device selectedDevice)
        {
            // A null device is logged and nothing is opened.
            if (null == selectedDevice)
            {
                Dbg.ErrorTrace("( {0} )", selectedDevice);
                return;
            }

            using (new SpinCursor())
            {
                // Show device's web browser.
                string address = selectedDevice.WebGuiAddress;
                DiagnosticHelper.DetailedWriteLine("{0}: debug: DisplayWebGUI: {1}",
                    DiagnosticHelper.CurrentLocation, address);
                try
                {
                    // Clear and set the ARP table BEFORE SetupLinkLocal which adds more potential to
                    // the address resolution.
                    selectedDevice.ClearAndSetArp();
                    // Link-local setup uses both the device address and the address of the subnet
                    // it was found on, and runs only after the ARP reset above.
                    SetupLinkLocal(selectedDevice.IpAddress, selectedDevice.SubnetIpAddress);

                    // This next line just throws an exception if the user tried to launch
                    // https for the UI and their IE is set too low on Windows 2008Server.
                    // Requires user intervention to correct.
                    NetUtilities.RunCommand(address);  // Mono: shell execute of a URL fails; RunCommand starts xdg-open
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex,
                        "in DisplayWebGUI: {0}", address);
                }
            }
        }

        /// <summary>
        /// Resolve IP and Security configuration conflicts
        /// </summary>
        private void ResolveConflicts()
        {
            try
            {
                // Built only for conflicts that were resolved successfully. It records the old
                // address and UUID so the pair can be added to duplicateDevices.
                DuplicateDevices dupeDevice = null;

                // Users outside the admin group see a warning, but resolution still goes ahead.
                if (!DiscoveryHelper.IsUserInAdminGroup())
                {
                    MessageBox.Show(Resources.CONFLICT_RESOLUTION_ADMIN_ADMIN_WARNING,
                        Resources.GENERIC_MESSAGE_BOX_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                deviceControl.PauseQueueProcessing();

                ConflictManager conflictMgr = new ConflictManager(this);
                // The event is static, so the handler is added just for this run and removed in
                // the finally block. Left attached, it would keep this form referenced and update
                // addresses on later runs.
                ConflictManager.DeviceIpAddressUpdatedEvent += new ConflictManager.DeviceIpAddressUpdatedEventHandler(OnDeviceIpUpdated);

                // Device updates are applied only when ResolveConflicts returns true. Otherwise
                // only the finally block runs.
                if(conflictMgr.ResolveConflicts(deviceData, deviceData.NonDeviceAddresses, autoConfigSettings))
                {
                    List<Device> updatedDevices = new List<Device>();
                    
                    foreach (ConflictingDevice conflict in conflictMgr.Conflicts)
                    {
                        // Each conflict is matched to a device by UUID. Conflicts whose device is
                        // no longer known are skipped.
                        Device device = deviceData.GetDevice(conflict.Uuid);
                        if (null != device)
                        {
                            if (ResolveStatus.Success == conflict.Status)
                            {
                                dupeDevice = new DuplicateDevices(conflict.OldIpAddress, conflict.Uuid);

                                // DnsUsesDhcp follows the address DHCP flag: it is true only when
                                // UsesDhcp is BooleanFlag.True.
                                device.UsesDhcp = conflict.UsesDhcp;
                                device.DnsUsesDhcp = (BooleanFlag.True == conflict.UsesDhcp);
                                if (false == String.IsNullOrEmpty(conflict.NewIpAddress))
                                {
                                    device.IpAddress = conflict.NewIpAddress;
                                    // When the new address falls outside the recorded subnet,
                                    // DeviceControl.CorrectSubnetAddress adjusts it. The device is
                                    // logged before and after.
                                    if (!NetUtilities.IsSameSubnet(device.IpAddress, device.SubnetIpAddress))
                                    {
                                        Dbg.WarningTrace("Changed address changing subnet: {0}", device);
                                        DeviceControl.CorrectSubnetAddress(device);
                                        Dbg.WarningTrace("Changed address changed  subnet: {0}", device);
                                    }
                                }

                                // Same rule as in the bulk network dialog: an IP/UUID pair is
                                // added only if duplicateDevices does not already hold it.
                                bool toBeAdded = true;
                                foreach (DuplicateDevices @do in duplicateDevices)
                                {
                                    if (@do.GetIPAddress() == dupeDevice.GetIPAddress() &&
                                        @do.GetUrnUuid() == dupeDevice.GetUrnUuid())
                                    {
                                        toBeAdded = false;
                                        break;
                                    }
                                }
                                if (toBeAdded)
                                {
                                    duplicateDevices.Add(dupeDevice);
                                }
                            }

                            // Rebooting wins over status. A rebooting device is marked lost
                            // whatever the result, and is not collected in updatedDevices.
                            if (conflict.Rebooting)
                            {
                                // This device will not respond to PopulateDevice queries for some time.
                                // Force it into the lost state by telling it that it was not found in the most
                                // recent search.
                                device.FoundOnLatestSearch = false;
                            }
                            else
                            {
                                // Success, Failure, UnableToMove and Unknown are all collected in
                                // updatedDevices. UnknownCredentials is left out because that
                                // device was never queried. Any other status is ignored.
                                switch (conflict.Status)
                                {
                                    case ResolveStatus.Success:
                                    case ResolveStatus.Failure:
                                    case ResolveStatus.UnableToMove:
                                    case ResolveStatus.Unknown:
                                        // Not rebooted & not known creds - Mark the conflicted devices to be queried for again.
                                        updatedDevices.Add(device);
                                        break;
                                    case ResolveStatus.UnknownCredentials:
                                        // Device was never queried due to credentials conflict.
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "resolving conflicts");
            }
            finally
            {
                // Removing a new delegate with the same target and method detaches the one added
                // above, because delegates with the same target and method compare equal.
                ConflictManager.DeviceIpAddressUpdatedEvent -= new ConflictManager.DeviceIpAddressUpdatedEventHandler(OnDeviceIpUpdated);

                // Resume queue processing in the DeviceControl
                this.deviceControl.RestartQueueProcessing(true);

                using (new SpinCursor())
                {   
                    DelayedUpdateList(true);
                }
            }
        }

        /// <summary>
        /// Handler for the conflict manager's address-change event. It sets the new address on the
        /// first detected device whose UUID matches, and ignores unknown UUIDs.
        /// </summary>
        private void OnDeviceIpUpdated(object sender, UpdatedDeviceArgs e)
        {
            // The lock keeps this scan from overlapping with other code that locks the same
            // detected-devices list.
            lock (this.deviceData.detectedDevices)
            {
                foreach (Device  devide in this.deviceData.detectedDevices)
                {
                    if (devide.SameDevice(e.uuid))
                    {
                        devide.IpAddress = e.newIpAddress;
                        break;
                    }
                }
            }
        }

        private static string ShortIPAddress(string ipAddress)
        {
            // Gives the short address form shown in the IP column, so the update path and the add
            // path of AddDeviceToListView format addresses the same way.
            return NetUtilities.ShortFormIPAddress(ipAddress);
        }

        ListViewItem FindListViewItem(string urnuuid)
        {
            // Null or empty UUIDs throw, so callers must check before looking up a row.
            if (string.IsNullOrEmpty(urnuuid))
                throw new ArgumentNullException("urnuuid");

            // Both sides are upper-cased, so the lookup ignores case. Row tags hold the device's
            // UrnUuid, as set when a row is added, and the first matching row is returned.
            urnuuid = urnuuid.ToUpperInvariant();
            
            for (int index = 0; index < devicesListView.Items.Count; ++index)
            {
                if (devicesListView.Items[index].Tag.ToString().ToUpperInvariant().Equals(urnuuid))
                    return devicesListView.Items[index];
            }
            return null;
        }

        /// <summary>
        /// Add the specified device to the devicesListView.
        /// </summary>
        void AddDeviceToListView(Device dev, bool suspendResume = true)
        {
            // A null device is logged and ignored.
            if (null == dev)
            {
                Dbg.ErrorTrace("ArgumentNullException: dev");
                return;
            }

            // Drawing is suspended only when the caller does not already batch updates. Callers
            // that add many rows pass false and suspend around the batch themselves.
            if (suspendResume)
            {
                Dbg.DebugTrace("devicesListView.SuspendLayout()");
                DrawingControl.SuspendDrawing(devicesListView);
            }

            // A row found by UUID is updated in place. Otherwise a new row is built, so each
            // device has at most one row.
            ListViewItem itm = FindListViewItem(dev.UrnUuid);

            if (null != itm)
            {
                // Update the list item with current values from dev.
                string label = GetStatusLabel(dev.DeviceName, dev.IpAddress);
                string ip = ShortIPAddress(dev.IpAddress);
                int imgIndex = GetImageIndex(dev);
                string toolTip = GetTooltip(dev);
                // Melralin devices go to the second group (CGI) and all others to the first
                // (ONVIF), matching the order in which the GroupsEnabled setter adds them. With
                // groups off, grp is null.
                int groupIndex = (dev is MelralinDevice) ? 1 : 0;	//cgi
                ListViewGroup grp = ((this.GroupsEnabled) ? devicesListView.Groups[groupIndex] : null);

                // Every field is written only when it differs from what the row shows, so
                // unchanged rows are not touched during a refresh.
                if (0 != string.Compare(itm.Text, label))
                {
                    itm.Text = label;
                }
                // Outside auto-configuration, IAPI devices show their friendly name as system name
                // and their host name as name.
                if (false == isAutoConfigurationMode && dev.DeviceType == DeviceType.IAPI)
                {
                    if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.SystemName].Text, dev.FriendlyName))
                    {
                        itm.SubItems[(int)ListViewColumns.SystemName].Text = dev.FriendlyName;
                    }

                    if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.Name].Text, dev.Hostname))
                    {
                        itm.SubItems[(int)ListViewColumns.Name].Text = dev.Hostname;
                    }
                }
                else
                {
                    if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.SystemName].Text, dev.DeviceName))
                    {
                        itm.SubItems[(int)ListViewColumns.SystemName].Text = dev.DeviceName;
                    }

                    // Only update the name if not in AutoConfig.
                    if (false == isAutoConfigurationMode &&
                        0 != string.Compare(itm.SubItems[(int)ListViewColumns.Name].Text, dev.FriendlyName) &&
                        false == string.IsNullOrEmpty(dev.FriendlyName))
                    {
                        itm.SubItems[(int)ListViewColumns.Name].Text = dev.FriendlyName;
                    }
                }

                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.IPAddress].Text, ip))
                {
                    itm.SubItems[(int)ListViewColumns.IPAddress].Text = ip;
                }
                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.Model].Text, dev.Model))
                {
                    itm.SubItems[(int)ListViewColumns.Model].Text = dev.Model;
                }
                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.UPC].Text, dev.HardwareID))
                {
                    itm.SubItems[(int)ListViewColumns.UPC].Text = dev.HardwareID;
                }
                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.Manufacturer].Text, dev.Manufacturer))
                {
                    itm.SubItems[(int)ListViewColumns.Manufacturer].Text = dev.Manufacturer;
                }
                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.Version].Text, dev.FirmwareVersion))
                {
                    itm.SubItems[(int)ListViewColumns.Version].Text = dev.FirmwareVersion;
                }
                if (0 != string.Compare(itm.SubItems[(int)ListViewColumns.MacAddress].Text, dev.MacAddress))
                {
                    itm.SubItems[(int)ListViewColumns.MacAddress].Text = dev.MacAddress;
                }

                if (itm.ImageIndex != imgIndex)
                {
                    itm.ImageIndex = imgIndex;
                }
                if (0 != string.Compare(itm.ToolTipText, toolTip))
                {
                    itm.ToolTipText = toolTip;
                }
                if (itm.Group != grp)
                {
                    itm.Group = grp;
                }
            }
            else
            {
                // Add ListItem from device.
                int imgIndex = GetImageIndex(dev);
                int groupIndex = (dev is MelralinDevice) ? 1 : 0;	//cgi
                ListViewGroup grp = ((this.GroupsEnabled) ? devicesListView.Groups[groupIndex] : null);
                // A new item starts with its label as sub-item 0. The inserts below each use their
                // column's enum value as the position, so they must run in ascending column order
                // for every position to exist when it is used.
                itm = new ListViewItem(GetStatusLabel(dev.DeviceName, dev.IpAddress), imgIndex, grp);
                // In auto-configuration the name column is blank. Outside it, non-IAPI devices
                // show friendly name and host name, and IAPI devices show DeviceName in both
                // columns.
                if (false == isAutoConfigurationMode && dev.DeviceType != DeviceType.IAPI)
                {
                    itm.SubItems.Insert((int)ListViewColumns.SystemName, new ListViewItem.ListViewSubItem(itm, dev.FriendlyName));
                    itm.SubItems.Insert((int)ListViewColumns.Name, new ListViewItem.ListViewSubItem(itm, dev.Hostname));
                }
                else
                {
                    itm.SubItems.Insert((int)ListViewColumns.SystemName, new ListViewItem.ListViewSubItem(itm, dev.DeviceName));
                    if (false == isAutoConfigurationMode)
                    {
                        itm.SubItems.Insert((int)ListViewColumns.Name, new ListViewItem.ListViewSubItem(itm, dev.DeviceName));
                    }
                    else
                    {
                        itm.SubItems.Insert((int)ListViewColumns.Name, new ListViewItem.ListViewSubItem(itm, ""));
                    }
                }
                itm.SubItems.Insert((int)ListViewColumns.IPAddress, new ListViewItem.ListViewSubItem(itm, ShortIPAddress(dev.IpAddress)));
                itm.SubItems.Insert((int)ListViewColumns.Model, new ListViewItem.ListViewSubItem(itm, dev.Model));
                itm.SubItems.Insert((int)ListViewColumns.UPC, new ListViewItem.ListViewSubItem(itm, dev.HardwareID));
                itm.SubItems.Insert((int)ListViewColumns.Manufacturer, new ListViewItem.ListViewSubItem(itm, dev.Manufacturer));
                itm.SubItems.Insert((int)ListViewColumns.Version, new ListViewItem.ListViewSubItem(itm, dev.FirmwareVersion));
                itm.SubItems.Insert((int)ListViewColumns.MacAddress, new ListViewItem.ListViewSubItem(itm, dev.MacAddress));

                itm.ImageIndex = imgIndex;
                itm.ToolTipText = GetTooltip(dev);
                itm.Group = grp;
                // The tag holds the UUID that FindListViewItem matches on later.
                itm.Tag = dev.UrnUuid;
                devicesListView.Items.Add(itm);
            }

            // update appearance based on device's current state.
            SetListViewItemColor(itm, dev);

            if (suspendResume)
            {
                DrawingControl.ResumeDrawing(devicesListView);
                Dbg.DebugTrace("devicesListView.ResumeLayout()");
            }
        }

        bool GroupsEnabled
        {
            get
            {
                // True only when there is more than one group, which is the case after the setter
                // has added its two groups.
                return (null != devicesListView && null != devicesListView.Groups && 1 < devicesListView.Groups.Count);
            }
            set
            {
                // Both assigning true and assigning false clear the groups first. True then adds
                // the ONVIF and CGI groups in that order.
                devicesListView.Groups.Clear();
                if (value)
                {
                    // The right-to-left flag of the UI culture converts to 0 or 1, which casts to
                    // HorizontalAlignment.Left or HorizontalAlignment.Right.
                    HorizontalAlignment alignment = (HorizontalAlignment)
                        (Convert.ToInt32(Thread.CurrentThread.CurrentUICulture.TextInfo.IsRightToLeft));

                    devicesListView.Groups.Add(new ListViewGroup(
                        Resources.PROPERTIES_FORM_GROUP_ONVIF, alignment));
                    devicesListView.Groups.Add(new ListViewGroup(
                        Resources.PROPERTIES_FORM_GROUP_CGI, alignment));
                }

                // Rebuilds the list, so existing rows pick up the new groups or lose them.
                this.UpdateList(true);

            }

        }

        /// <summary>
        /// GetStatusLabel - This is the name of the device displayed in large icon view.
        /// </summary>
        string GetStatusLabel(string deviceName, string ipAddress)
        {
            // Only large-icon view has a label. The other views return an empty string, because
            // their name shows in a column.
            string label = "";
            // In details view label is no longer titled "Device" it's now titled "Name",
            // and that contains the deviceName.
            if (View.LargeIcon == devicesListView.View)
            {
                if (false == string.IsNullOrEmpty(deviceName))
                {
                    label = deviceName;
                }
                else
                {
                    label = ipAddress;
                }
            }
            return label;
        }

        /// <summary>
        /// GetImageIndex - This is the image index in the image list.
        /// </summary>
        int GetImageIndex(Device dev)
        {
            // Large-icon view uses the device's snapshot thumbnail. The other views use a status
            // icon.
            int imgIndex = 0;
            if (View.LargeIcon == devicesListView.View)
            {   // Show snapshot thumb-nail image.
                imgIndex = GetSnapshotImageIndex(dev.UrnUuid);
            }
            else
            {
                imgIndex = GetStatusImageIndex(dev);
            }
            return imgIndex;
        }

        /// <summary>
        /// GetStatusImageIndex - the image index of the device's status.
        /// This is the default image index - feel free to change it.
        /// </summary>
        int GetStatusImageIndex(Device dev)
        {
            // Statuses not covered by the switch keep NotQueriedYet as the base image.
            int imgIndex = (int)ListViewImageIndex.NotQueriedYet;

            bool ptzSupported = IsPtzSupported(dev);

            switch (dev.CurrentStatus)
            {
                case DeviceStatus.DeviceConflict:
                case DeviceStatus.WsDiscoveryConflict:
                    imgIndex = (int)ListViewImageIndex.Conflicted;
                    break;
                case DeviceStatus.Offline:
                    imgIndex = (int)ListViewImageIndex.Offline;
                    break;
                case DeviceStatus.UpgradingFirmware:
                    imgIndex = (int)ListViewImageIndex.UpgradingFirmware;
                    break;
                case DeviceStatus.Online:
                    imgIndex = (int)ListViewImageIndex.Online;
                    break;
            }

            // The offsets pick a variant of the base image. Example: an Online device without PTZ
            // and with security gets Online + 4 + 8 = Online + 12, and one with PTZ and no
            // security gets Online.
            if (false == ptzSupported)
            {	// Images without PTZ.
                imgIndex += 4;
            }

            if (SecurityType.None != dev.SecurityType)
            {	// Images with security.
                imgIndex += 8;
            }

            return imgIndex;
        }

        /// <summary>
        /// GetSnapshotImageIndex - the image to use as a small snapshot in the list.
        /// </summary>
        int GetSnapshotImageIndex(string uuid)
        {
            // Falls back to the NotQueriedYet image when no snapshot is loaded for the UUID.
            int i = (int)ListViewImageIndex.NotQueriedYet;

            int index = loadedSnapshots.Count;
            // Scans from the end with a case-insensitive UUID match, so the most recently added
            // entry for a UUID wins.
            while (0 <= --index)
            {
                if (loadedSnapshots[index].Key.Equals(uuid, StringComparison.OrdinalIgnoreCase))
                {
                    i = loadedSnapshots[index].Value;
                    break;
                }
            }

            return i;
        }

        /// <summary>
        /// GetTooltip - Determine what tooltip to use.
        /// </summary>
        string GetTooltip(Device dev)
        {
            // Builds the tooltip in layers: a base text that depends on the view, then an extra
            // line for devices that are not RalraVia devices, then a foreign-subnet header in
            // front.
            string tooltip = "";

            if (null == dev)
            {
                return Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }

            // The details view shows the fields in columns, so its tooltip holds only the status.
            if (View.Details == devicesListView.View)
            {
                tooltip = GetStatusTooltip(dev);
            }
            else
            {
                // Outside details view the tooltip shows every field on its own line, because
                // those views have no columns.
                tooltip = "" +
                    string.Format(Resources.TOOLTIP_STATUS_FORMAT, GetStatusTooltip(dev)) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_NAME_FORMAT, dev.DeviceName) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_HOSTNAME_FORMAT, dev.Hostname) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_IP_ADDRESS_FORMAT, dev.IpAddress) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_MODEL_FORMAT, dev.Model) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_PRODUCT_CODE_FORMAT, dev.HardwareID) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_MANUFACTURER_FORMAT, dev.Manufacturer) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_FIRMWARE_FORMAT, dev.FirmwareVersion) + Environment.NewLine +
                    string.Format(Resources.TOOLTIP_MAC_ADDRESS_FORMAT, dev.MacAddress);
            }
            if (!DiscoveryHelper.IsRalraViaDevice(dev.UrnUuid))
            {
                tooltip += Environment.NewLine + Resources.TOOLTIP_NOT_CALRANIA;
            }
            // Devices not visible from a local network interface get a warning and the NIC subnet
            // address in front of everything else.
            if (dev.IsVisibleFromNic == false)
            {
                tooltip = Resources.TOOLTIP_IP_FOREIGN_SUBNET + Environment.NewLine +
                    string.Format("NIC\t\t: {0}", dev.SubnetIpAddress) + Environment.NewLine +
                    tooltip;
            }
            return tooltip.Replace(@"\t", "\t"); // Resource strings hold escaped tabs.
        }

        /// <summary>
        /// GetStatusTooltip - Determines the text for the device's current status.
        /// </summary>
        string GetStatusTooltip(Device dev)
        {
            // Statuses not handled below give an empty string.
            string status = "";
            if (null == dev)
            {
                return Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }

            switch (dev.CurrentStatus)
            {
                case DeviceStatus.DeviceConflict:
                case DeviceStatus.WsDiscoveryConflict:
                    status = Resources.LIST_TOOLTIP_CONFLICTED;
                    break;
                case DeviceStatus.Offline:
                    status = Resources.LIST_TOOLTIP_OFFLINE;
                    break;
                case DeviceStatus.UpgradingFirmware:
                    status = Resources.LIST_TOOLTIP_UPGRADING_FIRMWARE;
                    break;
                case DeviceStatus.Online:
                    // An Online device that was not found on the latest search is shown as not
                    // found, so that result overrides the Online status.
                    if (dev.FoundOnLatestSearch)
                    {
                        if (SecurityType.None == dev.SecurityType)
                        {
                            status = Resources.LIST_TOOLTIP_ONLINE;
                        }
                        else
                        {
                            status = Resources.LIST_TOOLTIP_ONLINE_SECURITY;
                        }
                    }
                    else
                    {
                        status = Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
                    }
                    break;
            }
            return status;
        }

        /// <summary>
        /// UpgradeFirmware - update the firmware of the device...
        /// </summary>
        void UpgradeFirmware()
        {
            // Conflicted devices are left out of the selection before the upgrade dialog sees it.
            List<Device> selectedDevices = GetSelectedNotConflictedDevices();

            try
            {
                // An empty selection shows a message instead of the dialog.
                if (0 < selectedDevices.Count)
                {
                    deviceControl.PauseQueueProcessing();

                    FirmwareUpgradeForm upgradeFirmwareForm =
                        new FirmwareUpgradeForm(selectedDevices)
                        { StartPosition = FormStartPosition.CenterParent };
                    upgradeFirmwareForm.ShowDialog();

                    // Icons and tooltips are refreshed only for the devices the dialog reports,
                    // because their status may have changed during the upgrade.
                    foreach (Device dev in upgradeFirmwareForm.SelectedDevices)
                    {
                        UpdateIconAndTooltip(dev);
                    }
                }
                else
                {
                    MessageBox.Show(Resources.FIRMWARE_UPGRADE_NO_SELECTED_ITEMS, Resources.ERROR_MESSAGE_TITLE);
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "upgrading firmware");
            }
            finally
            {
                // The restart is in finally, so a failure in the dialog does not leave the queue
                // paused.
                deviceControl.RestartQueueProcessing(true);
            }
        }

        void UpdateIconAndTooltip(Device dev)
        {
            // Only updates a device that is still selected in the list. Unselected or null devices
            // are left alone, and only the first match is used.
            if (null == dev)
            {
                return;
            }
            List<Device> selectedDevices = GetSelectedDevices();
            for (int i = 0; i < selectedDevices.Count; ++i)
            {
                if (dev.SameDevice(selectedDevices[i]))
                {
                    ListViewItem listViewItem = GetListViewItem(dev);
                    if (null != listViewItem)
                    {
                        listViewItem.ImageIndex = GetImageIndex(dev);
                        listViewItem.ToolTipText = GetTooltip(dev);
                    }
                    break;
                }
            }
        }

        #endregion  // Individual Device Action functions(.e.g, GetIP, SetIP, Launch Web UI, Properties, etc.)

        #region bulk actions(reserve IP, aim)

        /// <summary>
        /// Returns true only when every selected device has a RalraVia UUID. An empty selection
        /// returns true.
        /// </summary>
        private bool SelectedDevicesAreAD()
        {
            bool isAD = true;
            List<Device> selectedDeviceList = this.GetSelectedDevices();
            foreach (Device dev in selectedDeviceList)
            {
                if (!DiscoveryHelper.IsRalraViaDevice(dev.UrnUuid))
                {
                    isAD = false;
                    break;
                }
            }
            return isAD;
        }

        /// <summary>
        /// SelectedDevicesAreOnvif - Determines if all selected devices are ONVIF devices.
        /// </summary>
        private bool SelectedDevicesAreOnvif()
        {
            // An empty selection returns true. The loop stops at the first device that is not an
            // OnvifDevice.
            bool isOnvif = true;
            List<Device> selectedDeviceList = this.GetSelectedDevices();
            foreach (Device dev in selectedDeviceList)
            {
                if (!(dev is OnvifDevice))
                {
                    isOnvif = false;
                    break;
                }
            }
            return isOnvif;
        }

        #endregion
    }
}
