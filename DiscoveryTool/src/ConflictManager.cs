using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    class ConflictManager
    {
        private Form _owner = null;
        private List<string> _subnetsModified = new List<string>();
        private List<Device> _devicesModified = new List<Device>();
        private List<Conflicts> _conflicts = new List<Conflicts>();
        private List<string> _knownIP = new List<string>();

        private WaitOnThreadProgressForm _threadWaitForm = null;

        // Constants
        const string IPSpeedDomeInitialIP = "192.168.1.168";
        const string IPv4AddressRegEx = @"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
        // constant holding current max IP Resolve Time per device, one minute plus overhead
        const int MaxTimeForSingleIPResolve = 70 * 1000;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public ConflictManager()
        {
            _owner = null;
        }

        /// <summary>
        /// A parameterized constructor that allows the caller to specify an owner for any UI that will be displayed
        /// from the ConflictManager
        /// </summary>
        /// <param name="owner">the owner of all UI that will be displayed from the ConflictManager</param>
        public ConflictManager(Form owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Delegate definition for DeviceIpAddressUpdatedEventHandler
        /// </summary>
        /// <param name="sender">The object generating the event</param>
        /// <param name="e">The event arguments, including details of the updated device</param>
        public delegate void DeviceIpAddressUpdatedEventHandler(object sender, UpdatedDeviceArgs e);

        /// <summary>
        /// Event to notify subscribers that a device's IP Address has been updated
        /// </summary>
        public static event DeviceIpAddressUpdatedEventHandler DeviceIpAddressUpdatedEvent;

        /// <summary>
        /// This method is the main entry point into the conflict management logic. It accepts as a param the current search, and
        /// from it identifies all devices in conflict.  It will throw up the UI to notify the user of any issues that need addressed,
        /// and display a dialog allowing them to select individual settings for any conflicted devices it finds.  One of the method's req
        /// features is that it will loop through all of the devices passed to it, and only process those *visible* from the NIC to
        /// which they are attached.  Techically, if they are not visible from a NIC, telnet entry won't work, since we can't ping for
        /// an address-conflict resolution, ...
        /// </summary>
        /// <param name="devices">The current Devices collection (to search for conflicts)</param>
        /// <param name="nonOnvifIPs">The list of IPs that WS-Discovery collected, but couldn't get descriptions for</param>
        public bool ResolveConflicts(Devices devices, List<string> nonOnvifIPs, DiscoveryToolForm.AutoConfigSettings configSettings)
        {
            bool isAutoConfig = false;
            if (devices.detectedDevices.Count > 0)
            {
                for (int i = 0; i < 1; i++)
                {
                    // Whether this is an automatic run is taken from the first detected device
                    // only.
                    isAutoConfig = devices.detectedDevices.ElementAt(i).IsAutoConfigurationMode;
                }
            }
            _conflicts = GetConflictList(devices);
            _knownIP = GetKnownAddresses(devices, nonOnvifIPs);

            if ((null == _conflicts) || (0 == _conflicts.Count))
            {
                // Only show a message if this is not an automatic configuration attempt.
                if (!isAutoConfig)
                {
                    if (null != _owner)
                    {
                        MessageBox.Show(_owner, DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_NO_DEVICES,
                                        DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                    }
                    else
                    {
                        MessageBox.Show(DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_NO_DEVICES,
                                        DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                    }
                }

                // False tells the caller that no address was changed.
                return false;
            }

            return ProcessDetectedConflicts(_conflicts, _knownIP, isAutoConfig, configSettings);
        }

        /// <summary>
        /// A helper method created to allow for proper user-response when a search was cancelled, but we want to resolve
        /// conflicts anyway (next we call BeginResolveConflicts to collect conflicts based on our thread of execution)
        /// </summary>
        /// <param name="devices">Collection of Devices on which to operate</param>
        /// <param name="nonOnvifIPs">Collection of IPs on which to operate (versus the Devices for ws-discovery found-but-not-onvif queried</param>
        public void BeginResolveConflicts(Devices devices, List<string> nonOnvifIPs)
        {
            // Results are kept in fields so that EndResolveConflicts can finish the work later.
            _conflicts = GetConflictList(devices);
            _knownIP = GetKnownAddresses(devices, nonOnvifIPs);
        }

        /// <summary>
        /// A helper method created to allow for proper user-response when a search was cancelled, but we now want to resolve
        /// conflicts (after calling BeginResolveConflicts to collect conflicts we now do the ending bit to wrap up)
        /// </summary>
        public bool EndResolveConflicts()
        {
            // This always runs in manual mode with no automatic settings. It works on whatever
            // BeginResolveConflicts last collected, and returns false when nothing was collected.
            return ProcessDetectedConflicts(_conflicts, _knownIP, false, null);
        }

        /// <summary>
        /// Returns a readonly collection of subnets affected by this conflict
        /// </summary>
        public ReadOnlyCollection<string> SubnetsModified
        {
            // AsReadOnly wraps the live list, so the returned collection also shows subnets added
            // by later calls on this instance.
            get { return _subnetsModified.AsReadOnly(); }
        }

        /// <summary>
        /// Returns a readonly collection of devices affected by this conflict
        /// </summary>
        public ReadOnlyCollection<Device> DevicesModified
        {
            get { return _devicesModified.AsReadOnly(); }
        }

        /// <summary>
        /// Provide read-only access to the Conflicts list
        /// </summary>
        public ReadOnlyCollection<ConflictingDevice> Conflicts
        {
            // A new flat list is built on every read, so later changes to the groups are not
            // reflected in a collection that was already returned.
            get
            {
                // build list containing all child (flat) members of parent (perhaps recursive) list
                List<ConflictingDevice> workList = new List<ConflictingDevice>();

                foreach (Conflicts conflict in _conflicts)
                {
                    workList.AddRange(conflict.conflictingDevices);
                }

                // bake read-only collection to return
                return workList.AsReadOnly();
            }
        }

        /// <summary>
        /// Processes conflicts
        /// </summary>
        /// <param name="allConflicts">the conflicts list to process</param>
        /// <param name="knownDeviceIPs">the list of device IPs known</param>
        /// <param name="isAutoConfiguration">true if this is an automatic configuration based upon an AutoConfigSettings instance</param>
        /// <param name="configSettings">the automatic configuration settings if that applies</param>
        private bool ProcessDetectedConflicts(List<Conflicts> allConflicts, List<string> knownDeviceIPs,
            bool isAutoConfiguration, DiscoveryToolForm.AutoConfigSettings configSettings)
        {
            if ((null == allConflicts) || (0 == allConflicts.Count))
            {
                Dbg.ErrorTrace("( empty, ... )");
                return false;
            }

            // load global NIC card from NIC combobox into NIC IP variable
            bool useDhcpSetting = true;
            string subnetStartRange = "";
            string subnetEndRange = "";
            string availableIPAddress = ""; // Keeps track of any available IP addresses we come across.
            ResolveQuestionForm.ResolveDialogResult resolveResult = ResolveQuestionForm.ResolveDialogResult.Ok;

            // For the moment, I'm assuming that we process conflicts only for the current
            // network adapter (e.g. NIC) and not all adapters at all times (requires "loop"
            // where it now requires a single processing pass).
            foreach (Conflicts conflict in allConflicts)
            {
                // Each NIC subnet is recorded once, and addresses are compared as IP addresses
                // rather than as raw strings.
                if (!_subnetsModified.Any(X => NetUtilities.CompareIPAddress(X, conflict.nicIpAddress) == 0))
                {
                    _subnetsModified.Add(conflict.nicIpAddress);
                }

                // verify not more than one conflicted device on the net has DHCP enabled
                // (that is a condition we won't be able to resolve, as a result, so detect it early)
                CheckForDHCPProblem(conflict);

                // means manual resolution
                if (!isAutoConfiguration)
                {
                    // popup dialog (currently modal)

                    // displays octet range and DHCP option
                    // sets results to:
                    //    useDhcp - whether to use Dhcp
                    //    subnetStartRange - the subnet default start range
                    //    subnetEndRange - the subnet default end range
                    if ((ResolveQuestionForm.ResolveDialogResult.OkToAll != resolveResult) &&
                        (ResolveQuestionForm.ResolveDialogResult.Cancel != resolveResult))
                    {
                        // pass AllConflicts to the dialog and all below it in the form
                        ResolveQuestionForm rqForm = new ResolveQuestionForm(conflict, allConflicts.Count);

                        rqForm.ShowDialog();

                        resolveResult = rqForm.ResolveResult;
                        useDhcpSetting = rqForm.UseDhcp;
                        subnetStartRange = rqForm.SubnetStartAddress;
                        subnetEndRange = rqForm.SubnetEndAddress;
                    }

                    if ((ResolveQuestionForm.ResolveDialogResult.Ok == resolveResult) ||
                        (ResolveQuestionForm.ResolveDialogResult.OkToAll == resolveResult))
                    {
                        // The address returned here is carried into the next conflict, so the
                        // free-address search for later groups starts after addresses already
                        // handed out in this pass.
                        availableIPAddress = ProcessConflict(useDhcpSetting, subnetStartRange, subnetEndRange, conflict,
                            availableIPAddress, knownDeviceIPs);
                    }
                    else if (ResolveQuestionForm.ResolveDialogResult.Skip == resolveResult)
                    {
                        foreach (ConflictingDevice device in conflict.conflictingDevices)
                        {
                            device.Status = ResolveStatus.Skipped;
                        }
                    }
                    else if (ResolveQuestionForm.ResolveDialogResult.Cancel == resolveResult)
                    {
                        foreach (ConflictingDevice device in conflict.conflictingDevices)
                        {
                            device.Status = ResolveStatus.Cancelled;
                        }
                        // Cancelled groups are never handed to ProcessConflict, so no worker
                        // thread is started for them.
                        continue;
                    }
                }
                else // automatic 
                {
                    // If we get here, we are doing an automated process that will not require user interaction.
                    useDhcpSetting = false;
                    // In automatic mode configSettings must not be null, and the range comes only
                    // from it. DHCP is never used on this path.
                    subnetStartRange = configSettings.IpAddressStart;
                    subnetEndRange = configSettings.IpAddressEnd;

                    availableIPAddress = ProcessConflict(useDhcpSetting, subnetStartRange, subnetEndRange, conflict,
                        availableIPAddress, knownDeviceIPs);
                }
            }

            // display list of devices to user and status of each
            ResolveResultsForm rrForm = new ResolveResultsForm(allConflicts);

            rrForm.ShowDialog();

            // NOTE: originally, on devices in the Rebooting state, we would temporarily
            // *remove* them from whatever IP address they wound up on, and then, much
            // later on, *re-add* them to the application, and after a while this added
            // "ghost" devices to our UI!!!  Because detailed development is no longer
            // active on this Win32 port, I made a quick and dirty behavioral change,
            // as opposed to a code change, and we now just put up a dialog telling the
            // user that devices are still rebooting so they shouldn't kick off another
            // search too quickly, allowing the messed up state to self-correct itself.

            // popup modal dialog that device(s), if any, are rebooting
            if (IsDeviceRebooting(allConflicts))
            {
				if (null != _owner)
                {
                    MessageBox.Show(_owner, DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_REBOOTING_MSG,
                        DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                }
                else
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_REBOOTING_MSG,
                        DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                }
            }

            foreach (Conflicts conflict in allConflicts)
            {
                foreach (ConflictingDevice device in conflict.conflictingDevices)
                {
                    // Only successful static moves raise the event. A DHCP move clears
                    // NewIpAddress, so it would fail the length test anyway.
                    if ((ResolveStatus.Success == device.Status) && (BooleanFlag.False == device.UsesDhcp) &&
                        (0 < device.NewIpAddress.Length))
                    {
                        UpdatedDeviceArgs eventArgs = new UpdatedDeviceArgs();
                        eventArgs.newIpAddress = device.NewIpAddress;
                        eventArgs.uuid = device.Uuid;
                        // The event is static, so subscribers receive updates from every
                        // ConflictManager instance.
                        if (null != DeviceIpAddressUpdatedEvent)
                        {
                            // issue event
                            DeviceIpAddressUpdatedEvent(this, eventArgs);
                        }
                    }
                }
            }

            // True as soon as any device in any group reached Success, including devices that were
            // found already elsewhere and were not actually moved.
            return HasIpChanged(allConflicts);
        }

        /// <summary>
        /// Checks to see if the IP for any device has been changed from what it was before.
        /// </summary>
        /// <param name="allConflicts">The list of conflicts to check</param>
        /// <returns>True if any IPs are found to have been changed successfully</returns>
        private bool HasIpChanged(List<Conflicts> allConflicts)
        {
            bool changed = false;

            foreach (Conflicts conflict in allConflicts)
            {
                foreach (ConflictingDevice device in conflict.conflictingDevices)
                {
                    if (ResolveStatus.Success == device.Status)
                    {
                        changed = true;
                        break;
                    }
                }
            }

            return changed;
        }

        /// <summary>
        /// Determines if the device status is rebooting for the list of conflicts passed in
        /// </summary>
        /// <param name="allConflicts">the conflicts list to evaluate</param>
        /// <returns>true if any conflicts are status rebooting</returns>
        private bool IsDeviceRebooting(List<Conflicts> allConflicts)
        {
            bool isRebooting = false;
            foreach (Conflicts conflict in allConflicts)
            {
                foreach (ConflictingDevice device in conflict.conflictingDevices)
                {
                    if (true == device.Rebooting)
                    {
                        isRebooting = true;
                        break;
                    }
                }
            }

            return isRebooting;
        }

        /// <summary>
        /// This method processes a device conflict
        /// </summary>
        /// <param name="useDhcp">whether dhcp will be used on the device</param>
        /// <param name="subnetStartRange">the desired start of the device address range</param>
        /// <param name="subnetEndRange">the desired end of the device address range</param>
        /// <param name="conflict">the conflict to resolve</param>
        /// <param name="availableAddress">the available IP address to apply</param>
        /// <param name="knownDeviceIPs">the known device IP addresses</param>
        /// <returns>the available IP address as Last</returns>
        private string ProcessConflict(bool useDhcp, string subnetStartRange, string subnetEndRange, Conflicts conflict, string availableAddress,
            List<string> knownDeviceIPs)
        {
            Dbg.DebugTrace("( {0}, {1}, {2}, ..., {3}, ... )", useDhcp, subnetStartRange, subnetEndRange, availableAddress);

            try
            {
                Thread resolveThread = new Thread(ProcessConflictJob);
                ResolveConflictInfo resolveConflictInfo = new ResolveConflictInfo();

                // for asynchronous calling, these were originally on the outside looking in, except title/text
                string title = DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_WAIT_DLG_TITLE;
                string text = string.Format(DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_WAIT_DLG_TEXT,
                    conflict.conflictingIpAddress);

                resolveConflictInfo.conflicts = conflict;
                resolveConflictInfo.availableIPAddress = availableAddress;
                resolveConflictInfo.subnetStartRange = subnetStartRange;
                resolveConflictInfo.subnetEndRange = subnetEndRange;
                resolveConflictInfo.useDhcp = useDhcp;
                resolveConflictInfo.knownDeviceIPs = knownDeviceIPs;
                
                // A background thread does not keep the process alive if the application exits
                // while a resolve is still running.
                resolveThread.IsBackground = true; // allow app-wide termination of this thread
                resolveThread.Start(resolveConflictInfo);

                // set wait-maximum (to wait for thread to complete, then exit wait-dialog
                int waitTimeout = resolveConflictInfo.conflicts.conflictingDevices.Count * MaxTimeForSingleIPResolve;

                // display wait dialog (after 500 milliseconds) until thread completes
                try
                {
                    // The dialog is given the thread and the time limit. ShowDialog blocks this UI
                    // thread until the worker finishes, the time runs out, or the user cancels.
                    _threadWaitForm = new WaitOnThreadProgressForm(title, text, resolveThread, waitTimeout, true);
                    _threadWaitForm.ShowDialog();

                    if (_threadWaitForm.UserCancelled)
                    {
                        // there may already be some Success in the list, so just
                        // set the rest to Cancelled

                        foreach (ConflictingDevice device in resolveConflictInfo.conflicts.conflictingDevices)
                        {
                            // Only devices the worker never reached are marked Cancelled, so
                            // results that were already recorded (Success, NotMoving and so on)
                            // stay as they are.
                            if (ResolveStatus.Unknown == device.Status)
                            {
                                device.Status = ResolveStatus.Cancelled;
                            }
                        }
                    }

                    // Clearing the field stops the worker from updating the text of a dialog that
                    // is closed.
                    _threadWaitForm = null;
                }
                catch (Exception waitException)
                {
                    DiagnosticHelper.ReportException(waitException, "waiting for thread dialog");
                }

                // retrieves available address from the job
                availableAddress = resolveConflictInfo.availableIPAddress;
            } // pop up wait dialog (with Cancel) until job completes (while GatherResults)
            catch (Exception e)
            {
                // Any failure is reported and then swallowed, so the address passed in is returned
                // unchanged.
                DiagnosticHelper.ReportException(e, "while processing conflict");
            }

            return availableAddress;
        }

        /// <summary>
        /// This method processes a device conflict on a seperate thread
        /// </summary>
        /// <param name="resolveObject">A param used to pass in the resolution information, includes details about the conflict,
        /// available IP address, subnet ranges, whether to use DHCP, and a list of know device IPs</param>
        private void ProcessConflictJob(object resolveObject)
        {
            // establish thread lifetime bracket (for arp virtual lock)
            using (TORLEVO.Enterprise.ThreadLifetime threadLifetime = new TORLEVO.Enterprise.ThreadLifetime())
            {
                // establish thread name for debug output
                Dbg.ThreadName = "resolveConflicts";

                try
                {
                    ResolveConflictInfo resolveConflictInfo = (ResolveConflictInfo)resolveObject;
                    bool outOfAddresses = false;

                    // rfe#500 (if any of conflicts is IPv4LL, execute netsh (run it!)
                    // execute this one (pass NIC IP address) only once per outer resolution iteration
                    // instead of executing it inside of every foreach GroupConflicting(conflict item)
                    if (true == NetUtilities.IsIPv4LinkLocal(resolveConflictInfo.conflicts.conflictingIpAddress))
                    {
                        Dbg.DebugTrace("IPv4LL in conflict list? {0} via: {1}", resolveConflictInfo.conflicts.conflictingIpAddress, resolveConflictInfo.conflicts.nicIpAddress);
                        DeviceControl.Instance.SetupLinkLocal(resolveConflictInfo.conflicts.nicIpAddress);
                    }

                    // Loop through conflicting devices and
                    //   determine new static IP address for all but the first device.
                    //   determine if use DHCP for all but the first device.
                    foreach (ConflictingDevice conflictingDevice in resolveConflictInfo.conflicts.conflictingDevices)
                    {
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: ResolveConflict for: {1} @ {2} => {3}",
                            DiagnosticHelper.CurrentLocation,
                            conflictingDevice.MacAddress, resolveConflictInfo.conflicts.conflictingIpAddress,
                            resolveConflictInfo.useDhcp ? "DHCP" : string.IsNullOrEmpty(resolveConflictInfo.availableIPAddress)
                                ? resolveConflictInfo.subnetStartRange : resolveConflictInfo.availableIPAddress);

                        // update old/new IP contents of this conflicted item (i.e. whether to update Macfilter?)
                        string text = string.Format(DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_WAIT_DLG_TEXT,
                            string.Format("{0} [{1}]", resolveConflictInfo.conflicts.conflictingIpAddress, conflictingDevice.MacAddress));

                        // update the wait dialog text (we're on the thread of that dialog)
                        if (null != _threadWaitForm)
                        {
                            _threadWaitForm.SetTitleAndText(null, text);
                        }

                        // Once the range is used up, every remaining device in the group is marked
                        // NoFreeAddresses without another search.
                        if (outOfAddresses)
                        {
                            //we're out of addresses (for reasons unknown)
                            DiagnosticHelper.AlwaysWriteLine("{0}: warning: no free IP Addresses left for {1}",
                                DiagnosticHelper.CurrentLocation, conflictingDevice);
                            conflictingDevice.Status = ResolveStatus.NoFreeAddresses;
                        }
                        else
                        {
                            bool currentlyUsingDhcp = conflictingDevice.UsesDhcp.Equals(BooleanFlag.True) ? true : false;

                            // check for properly set DevType and OldIpAddress properties
                            if ((conflictingDevice.DevType == 0) ||
                                true == string.IsNullOrEmpty(conflictingDevice.OldIpAddress) ||
                                true == string.IsNullOrEmpty(conflictingDevice.SubnetIpAddress) ||
                                (conflictingDevice.DevType == DeviceType.Onvif && true == string.IsNullOrEmpty(conflictingDevice.XAddr)))
                            {
                                // final check that all the required portions of the device description are valid
                                DiagnosticHelper.AlwaysWriteLine("{0}: warning: missing network information for {1}",
                                    DiagnosticHelper.CurrentLocation, conflictingDevice);
                                Dbg.DebugTrace(".DevType         = {0}", conflictingDevice.DevType);
                                Dbg.DebugTrace(".OldIpAddress    = {0}", conflictingDevice.OldIpAddress);
                                Dbg.DebugTrace(".SubnetIpAddress = {0}", conflictingDevice.SubnetIpAddress);
                                Dbg.DebugTrace(".XAddr           = {0}", conflictingDevice.XAddr);
                                Dbg.DebugTrace(".SecurityType    = {0}", conflictingDevice.SecurityType);
                                Dbg.DebugTrace(".Username        = {0}", conflictingDevice.Username);
                                Dbg.DebugTrace(".UsesDhcp        = {0}", conflictingDevice.UsesDhcp);

                                // yep, some are missing (can't move it anywhere)
                                conflictingDevice.Status = ResolveStatus.UnableToMove;
                            }
                            else if (currentlyUsingDhcp && resolveConflictInfo.useDhcp)
                            {
                                // this device is already using Dhcp
                                DiagnosticHelper.AlwaysWriteLine("{0}: warning: already DHCP for {1}",
                                    DiagnosticHelper.CurrentLocation, conflictingDevice.MacAddress);
                                conflictingDevice.Status = ResolveStatus.NotMoving;
                            }
                            else
                            {
                                if (!NeedToMoveAnotherDevice(
                                     resolveConflictInfo.conflicts.conflictingDevices,
                                     resolveConflictInfo.conflicts.conflictingIpAddress,
                                     currentlyUsingDhcp,
                                     resolveConflictInfo.useDhcp,
                                     resolveConflictInfo.subnetStartRange,
                                     resolveConflictInfo.conflicts.wsDiscoveryConflict))
                                {
                                    // we don't need to move it (same subnet, same setting, and not a WS-Discovery conflict)
                                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: no need to move {1}",
                                        DiagnosticHelper.CurrentLocation, conflictingDevice.MacAddress);
                                    conflictingDevice.Status = ResolveStatus.NotMoving;
                                    // the address stays with this device: pin it here, as a moved device answers at it until its reboot
                                    ArpUtilities.ClearAndSetArp(resolveConflictInfo.conflicts.conflictingIpAddress, conflictingDevice.MacAddress, resolveConflictInfo.conflicts.nicIpAddress);
                                }
                                else
                                {
                                    bool rebooting = false;

                                    // A static address is needed whenever static addressing was
                                    // chosen, and also when DHCP was chosen but the device does
                                    // not support it.
                                    if (!resolveConflictInfo.useDhcp || !conflictingDevice.DhcpSupported)
                                    {
                                        // only determine a new ip address(es) if static IP is selected.
                                        // nope - useStatic includes static-but-only-for-non-dhcp-devices
                                        resolveConflictInfo.availableIPAddress = GetFreeIPv4Address(
                                            resolveConflictInfo.subnetStartRange,
                                            resolveConflictInfo.subnetEndRange,
                                            resolveConflictInfo.availableIPAddress,
                                            resolveConflictInfo.knownDeviceIPs);

                                        // An empty result means the range held no free address, or
                                        // the search failed. Either way, this device and all
                                        // remaining devices stop here.
                                        if (string.IsNullOrEmpty(resolveConflictInfo.availableIPAddress))
                                        {
                                            // yes, we have no free address, let the user know
                                            string noFreeText = string.Format(DiscoveryTool.Properties.Resources.RESOLVE_CONFLICT_NO_FREE_ADDRESSES,
                                                resolveConflictInfo.conflicts.conflictingIpAddress);
                                            // This message box is shown from the worker thread,
                                            // and it is owned by the form when one was given.
                                            if (null != _owner)
                                            {
                                                MessageBox.Show(_owner, noFreeText,
                                                    DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                            }
                                            else
                                            {
                                                MessageBox.Show(noFreeText,
                                                    DiscoveryTool.Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                                            }

                                            //we can't move devices anywhere, (no room left)
                                            conflictingDevice.Status = ResolveStatus.NoFreeAddresses;
                                            outOfAddresses = true;
                                        }
                                    }

                                    if (!outOfAddresses)
                                    {
                                        // clear old IP <=> MAC entry, set new IP <=> MAC entry
                                        if (string.IsNullOrEmpty(conflictingDevice.MacAddress))
                                        {
                                            // set new IP <=> UUID entry for GetMacUsingUuid(...)
                                            ArpUtilities.ClearAndSetArp(
                                                resolveConflictInfo.conflicts.conflictingIpAddress,
                                                conflictingDevice.Uuid,
                                                resolveConflictInfo.conflicts.nicIpAddress);
                                        }
                                        else
                                        {
                                            // set new IP <=> MAC address entry
                                            ArpUtilities.ClearAndSetArp(
                                                resolveConflictInfo.conflicts.conflictingIpAddress,
                                                conflictingDevice.MacAddress,
                                                resolveConflictInfo.conflicts.nicIpAddress);
                                        }

                                        DiagnosticHelper.DetailedWriteLine("{0}: debug: Move Device: {1} @ {2} => {3}",
                                            DiagnosticHelper.CurrentLocation,
                                            conflictingDevice.MacAddress,
                                            resolveConflictInfo.conflicts.conflictingIpAddress,
                                            resolveConflictInfo.useDhcp
                                                ? "DHCP"
                                                : resolveConflictInfo.availableIPAddress);

                                        // Try to move the device to its new IP address.
                                        MoveDevice(
                                            resolveConflictInfo.conflicts.nicIpAddress,
                                            conflictingDevice,
                                            resolveConflictInfo.conflicts.conflictingIpAddress,
                                            resolveConflictInfo.availableIPAddress,
                                            resolveConflictInfo.useDhcp,
                                            out rebooting);
                                        // the pinned entry must not outlive the move, or the device left at this address stays unreachable
                                        ArpUtilities.ClearArp(resolveConflictInfo.conflicts.conflictingIpAddress, resolveConflictInfo.conflicts.nicIpAddress);
                                    }
                                } // need to move another device
                            } // not missing network connection information
                        } // not out of addresses
                    } // for each conflicting device

                    // Returning inside the try still disposes the ThreadLifetime through the using
                    // block.
                    return;
                } // establish thread binding and lifetime
                catch (Exception e)
                {
                    // Exceptions end the job quietly, and devices not yet reached keep their
                    // current status.
                    DiagnosticHelper.ReportException(e, "processing conflict in worker thread");
                }
            } // establish thread binding and lifetime
        }

        /// <summary>
        /// This method determines if we need to move an additional device based upon the conflicting devices and the
        /// settings a user has provided.  A device does not need to be moved if:
        ///   1.  It is not in the same subnet as the conflicting device
        ///   2.  They both are using DHCP and that is what the user wants
        ///   3.  They both are not using DHCP and the user does not want DHCP
        /// </summary>
        /// <param name="conflictingDevices">the device conflicts</param>
        /// <param name="conflictingIpAddress">the conflicting IP address</param>
        /// <param name="currentlyUsingDHCP">whether dhcp is in use</param>
        /// <param name="willUseDhcp">whether dhcp will be in use</param>
        /// <param name="subnetToUse">the appropriate subnet</param>
        /// <param name="wsDiscoveryConflict">true if there is a WS-Discovery conflict verse a UI mover</param>
        /// <returns>true if we need to move another device, else false</returns>
        private bool NeedToMoveAnotherDevice(List<ConflictingDevice> conflictingDevices, string conflictingIpAddress,
            bool currentlyUsingDHCP, bool willUseDhcp, string subnetToUse, bool wsDiscoveryConflict)
        {
            bool moveDevice = true;
            int resolved = 0;

            // don't try resolving the initial ip address of an ip speed dome, bad things can happen to it
            if (0 == NetUtilities.CompareIPAddress(conflictingIpAddress, IPSpeedDomeInitialIP))
            {
                return moveDevice;
            }

            // don't try resolving DHCP/Link-Local/Auto-IP, bad things can happen to it or nic
            if (true == NetUtilities.IsIPv4LinkLocal(conflictingIpAddress))
            {
                return moveDevice;
            }

            foreach (ConflictingDevice device in conflictingDevices)
            {
                if (ResolveStatus.Success == device.Status)
                {
                    resolved++;
                }
            }

            // A group counts as resolved once all but one of its devices report Success. For
            // example, with three devices and two successes, 3 - 1 <= 2 holds, and the remaining
            // device may keep the shared address if its settings already match.
            if (conflictingDevices.Count - 1 <= resolved)
            {
                // we have resolved this conflict
                if (true == currentlyUsingDHCP && true == willUseDhcp)
                {
                    // current and new settings are the same, don't move them
                    moveDevice = false;
                }
                else if (false == currentlyUsingDHCP && false == willUseDhcp)
                {
                    // make sure all devices connecting to the wire are in our subnet, and we aren't just pinging
                    string conflictIP = DiscoveryHelper.ExtractSubnetStringFromFullIPv4(conflictingIpAddress);
                    string activeIP = DiscoveryHelper.ExtractSubnetStringFromFullIPv4(subnetToUse);

                    // A static device already in the target subnet can stay only when the conflict
                    // was not flagged by WS-Discovery. A WS-Discovery conflict still forces a move
                    // even when the subnets match.
                    if ((true == conflictIP.Equals(activeIP, StringComparison.OrdinalIgnoreCase)) && (!wsDiscoveryConflict))
                    {
                        // not required to force through another range
                        moveDevice = false;
                    }
                }
            }

            return moveDevice;
        }

        /// <summary>
        /// Gets a free IPv4 address.  The start address represents the first possible IP address that can be used.
        /// The end range represents the last possible IP address that can be used.
        /// </summary>
        /// <param name="startAddress">the start address</param>
        /// <param name="endAddress">the end address</param>
        /// <param name="previouslyFreeAddress">the previously free IP address</param>
        /// <param name="knownDeviceIPs">the known device addresses</param>
        /// <returns>the free IPv4 address in string format</returns>
        private string GetFreeIPv4Address(string startAddress, string endAddress, string previouslyFreeAddress, List<string> knownDeviceIPs)
        {
            string freeIP = "";
            Dbg.DebugTrace("( start={0}, end={1}, previous={2}, #known={3} )", startAddress, endAddress, previouslyFreeAddress, knownDeviceIPs.Count());

            try
            {
                Regex ipv4Regex = new Regex(IPv4AddressRegEx, RegexOptions.IgnoreCase);

                // Only the start address is checked for IPv4 format. The end address contributes
                // just its last octet, and its subnet is ignored.
                if (!ipv4Regex.IsMatch(startAddress))
                {
                    DiagnosticHelper.WriteLine("Error: Subnet not supplied in IPv4 format so cannot find free IP address");
                    return freeIP;
                }

                int startingOctet = DiscoveryHelper.ExtractEndOctet(startAddress);
                int endingOctet = DiscoveryHelper.ExtractEndOctet(endAddress);
                string startingSubnet = DiscoveryHelper.ExtractSubnetStringFromFullIPv4(startAddress);
                string previousSubnet = string.IsNullOrEmpty(previouslyFreeAddress)
                    ? string.Empty : DiscoveryHelper.ExtractSubnetStringFromFullIPv4(previouslyFreeAddress);
                Dbg.DebugTrace(".range on {0} in [.{1} .. .{2}]", startingSubnet, startingOctet, endingOctet);

                // This allows us to find a free IP for a second conflicted device. Otherwise it keeps giving us the
                // same one for every device to get moved.
                if (previousSubnet.Equals(startingSubnet))
                {
                    int lastOctet = DiscoveryHelper.ExtractEndOctet(previouslyFreeAddress);
                    // A last octet of 0 or less is ignored, and the search keeps the caller's
                    // starting octet.
                    if (0 < lastOctet)
                    {
                        startingOctet = lastOctet + 1;
                    }                    
                }

                int i = 0;
                // The range is inclusive at both ends and stays within the subnet of the start
                // address. If the start octet is greater than the end octet, no address is tried
                // and the result is empty.
                for (i = startingOctet; i <= endingOctet; i++)
                {
                    string testAddress = startingSubnet + "." + i.ToString();

                    // The speed dome initial address is never handed out, even when it lies inside
                    // the range.
                    if (testAddress.Equals(IPSpeedDomeInitialIP))
                    {
                        Dbg.DebugTrace("reject: {0} because it is the IpSpeedDomeInitialIp", testAddress);
                        continue;
                    }

                    // Known addresses come from discovery results, the non-ONVIF list and
                    // non-device addresses. Such an address is rejected without sending any ARP.
                    if (true == knownDeviceIPs.Contains(testAddress))
                    {
                        Dbg.DebugTrace("reject: {0} because it is in our Known IP list", testAddress);
                        continue;
                    }

                    // sanity check against devices we know about but did not discover, as well
                    if (true == Devices.Instance.IsDeviceInIPConflict(testAddress, string.Empty))
                    {
                        Dbg.DebugTrace("reject: {0} because it is in our Known non-NVT or NVT list", testAddress);
                        continue;
                    }

                    // delete any ip address <=> mac address associations, as they get
                    // in our way when pinging
                    NetUtilities.IPHLPAPI.DeleteIpEntry(NetUtilities.ParseIPAddress(testAddress));

                    // issue actual NIC network discovery
                    if (IsAddressFreeViaArp(testAddress))
                    {
                        freeIP = testAddress;
                        break;
                    }

                    // This means we had a response and we shouldn't use this address
                    Dbg.DebugTrace("reject: {0} because ARP says it is in use", testAddress);
                }

                // When no address is found, i has already gone one past the end octet, which is
                // why it is logged against endAddress.
                if (string.IsNullOrEmpty(freeIP))
                {
                    Dbg.DebugTrace("reject: {0} because exceeded endAddress {1}", 
                        startingSubnet + "." + i.ToString(), endAddress);
                }
            }
            catch (System.Exception e)
            {
                // A failure here returns an empty string, which callers treat as having no free
                // address.
                System.Diagnostics.Trace.WriteLine("Exception thrown while getting a free IP Address: " + e.Message);
            }

            return freeIP;
        }

        /// <summary>
        /// Tests whether an address is free via Ping
        /// </summary>
        /// <param name="ipAddress">The address to ping</param>
        /// <returns>True if the pinged address is free.</returns>
        private bool IsAddressFreeViaPing(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                return false;
            }

            bool isFree = false;
            try
            {
                System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
                System.Net.NetworkInformation.PingOptions options = new System.Net.NetworkInformation.PingOptions();

                // Use the default Ttl value which is 128, but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "Pinging For Address-in-Use test!";
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(data);
                int timeout = 120;
                System.Net.NetworkInformation.PingReply reply = ping.Send(ipAddress, timeout, buffer, options);

                // Any status other than Success counts as free, including a timeout after 120
                // milliseconds. A host that ignores ping therefore looks free.
                if (reply.Status != System.Net.NetworkInformation.IPStatus.Success) 
                {
                    isFree = true;
                }
            }
            catch (System.Exception e)
            {
                Dbg.ReportException(e, "Exception thrown while PINGing for IP: " + ipAddress);            
            }

            // An exception leaves isFree false, so a failed ping marks the address as in use.
            return isFree;
        }

        /// <summary>
        /// Common ARP interface to determine if an IP address is free.
        /// </summary>
        /// <param name="ipAddress">The IP address to test.</param>
        /// <returns>True if the IP address is free.</returns>
        private bool IsAddressFreeViaArp(string ipAddress, string nicAddress = null)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                Dbg.ErrorTrace("ArgumentNullException: ipAddress");
                return false;
            }

            bool isFree = false;
            try
            {
                string macAddress;
                IPAddress destinationIP = NetUtilities.ParseIPAddress(ipAddress);
                // Without a NIC address the request is sent from IPAddress.Any, and the system
                // picks the interface.
                IPAddress sourceIP = string.IsNullOrEmpty(nicAddress)
                    ? IPAddress.Any : NetUtilities.ParseIPAddress(nicAddress);
                // A resolved MAC address means some host answered for this address, so it is
                // taken.
                if (NetUtilities.IPHLPAPI.TrySendARP(destinationIP, sourceIP, out macAddress))
                {
                    Dbg.DebugTrace("{0} <=> {1}", destinationIP, macAddress);
                    isFree = false;
                }
                else
                {
                    isFree = true;
                }
            }
            catch (System.Exception e)
            {
                Dbg.ReportException(e, "Exception thrown while ARPing for IP: " + ipAddress);
            }

            // An exception leaves isFree false, so the address is treated as in use.
            return isFree;
        }

        /// <summary>
        /// This method determines how to move the device, and calls into common code to update an existing entry.
        /// It passes back the current status of devices (via IRMessageEvents's interface).
        /// </summary>
        /// <param name="nicAddress">the current nic IP address</param>
        /// <param name="device">the device to move</param>
        /// <param name="existingIPAddress">the previous IP address</param>
        /// <param name="newIpAddress">the new ip address</param>
        /// <param name="useDhcp">whether to use DHCP</param>
        /// <param name="rebooting">out param that determines whether a device is rebooting</param>
        /// <returns>0 on success, 1 on failure</returns>
        private int MoveDevice(string nicAddress, ConflictingDevice device, string existingIPAddress,
            string newIpAddress, bool useDhcp, out bool rebooting)
        {
            // The result stays 1 unless a step below sets it to 0.
            int resultCode = 1;
            rebooting = false;
            DeviceControl control = DeviceControl.Instance;

            DiagnosticHelper.AlwaysWriteLine("{0}: debug: MoveDevice: NIC={1}, TYPE={2}, MAC={3}, OLD={4}, NEW={5}, ...",
                DiagnosticHelper.CurrentLocation, nicAddress, device.DevType, device.MacAddress,
                existingIPAddress, useDhcp ? "DHCP " : newIpAddress);

            // Only a static move to the address the device already holds is skipped. Any DHCP
            // request goes ahead.
            if (DeviceNeedsMoved(device, existingIPAddress, newIpAddress, useDhcp))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: DeviceNeedsMoved: MAC {1} Old IP = {2} new IP = {3} DHCP = {4}",
                    DiagnosticHelper.CurrentLocation, device.MacAddress, existingIPAddress, newIpAddress, useDhcp);

                // so set NewIpAddress early on, if we're not staying on DHCP
                if (false == string.IsNullOrEmpty(device.NewIpAddress) && (0 != NetUtilities.CompareIPAddress(device.NewIpAddress, newIpAddress)))
                {
                    if (false == useDhcp)
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: warning: device.NewIP is at {1} instead of at {2} as expected.",
                            DiagnosticHelper.CurrentLocation, device.NewIpAddress, newIpAddress);
                    }

                    device.NewIpAddress = newIpAddress; // to cause ResolveConflictForm: New IP = DHCP
                }

                // A DHCP request to a device that reports no DHCP support is only logged, and the
                // attempt still goes ahead.
                if ((useDhcp) && (false == device.DhcpSupported))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: device.DhcpSupported is {1} but trying to set useDHCP to {2} may fail!",
                        DiagnosticHelper.CurrentLocation, device.DhcpSupported, useDhcp);
                }

                bool success = true;

                // Find the device
                Dbg.DebugTrace("GetDevice( {0} )", device.Uuid);
                // A device missing from the global list skips address lookup and security checks,
                // and goes straight to SetIPAddress with the data held on the ConflictingDevice.
                Device foundDevice = Devices.Instance.GetDevice(device.Uuid);
                Dbg.DebugTrace("GetDevice: {0}", foundDevice);

                if (null != foundDevice)
                {
                    // A device that is not ready for display is populated first. A failure is
                    // logged, and processing continues.
                    if ((false == foundDevice.ReadyForDisplay) && (false == DeviceControl.Instance.PopulateDevice(foundDevice)))
                    {
                        Dbg.ErrorTrace("Failed to PopulateDevice( {0} )", foundDevice);
                    }

                    // DetermineControlUrl (better say...get onvifXAddress using DeviceControl DetermineOnvifXAddress method!)
                    string xAddress = device.XAddr;
                    // When the device carries no XAddr, one is derived from the found device's
                    // type: the ONVIF address, or a cgi form built from the Melralin record.
                    if (string.IsNullOrEmpty(xAddress))
                    {
                        string discoveryIsOnvif = foundDevice.Capability(".DiscoveryResolve");
                        if (foundDevice is OnvifDevice)
                        {
                            xAddress = (foundDevice as OnvifDevice).OnvifXAddress;
                            Dbg.DebugTrace("OnvifDevice.OnvifXAddress == {0}", xAddress);
                        }
                        else if (foundDevice is MelralinDevice)
                        {
                            MelralinDevice melralinDevice = ((MelralinControl)DeviceControl.InstanceMelralin).GetSpecificDevice(
                                foundDevice.SubnetIpAddress,
                                NetUtilities.MacAddressInHumanFormat(foundDevice.UrnUuid));

                            if (melralinDevice != null)
                            {
                                xAddress = string.Format("cgi://{0}:{1}/{2}/{3}",
                                    melralinDevice.IpAddress, melralinDevice.HttpPort,
                                    melralinDevice.MacAddress, melralinDevice.SubnetIpAddress);
                                Dbg.DebugTrace("MelralinDevice.OnvifXAddress == {0}", xAddress);
                            }
                        }
                    }

                    // Without a control address the device is marked Unknown and dropped from the
                    // latest search, and nothing is sent to it.
                    if (string.IsNullOrEmpty(xAddress))
                    {
                        Dbg.ErrorTrace("Failure: determining xAddress( {0} )", foundDevice);
                        foundDevice.FoundOnLatestSearch = false;
                        device.Status = ResolveStatus.Unknown;
                        success = false;
                        rebooting = false;
                        resultCode = 0;
                        DiagnosticHelper.AlwaysWriteLine("{0}: debug: {1}: MoveDevice: NIC={2}, TYPE={3}, MAC={4}, OLD={5}, NEW={6}, BOOTING={7}",
                        DiagnosticHelper.CurrentLocation, "FAILURE", nicAddress, device.DevType, device.MacAddress,
                            existingIPAddress, useDhcp ? "DHCP[" + device.NewIpAddress + "]" : newIpAddress, rebooting);
                        return resultCode;
                    }
                    else
                    {
                        Dbg.DebugTrace("Success: determine xAddress( {0} ) = {1}", foundDevice, xAddress);
                        IPAddress ipFromXAddress = NetUtilities.ParseIPAddress(xAddress);
                        Dbg.DebugTrace("{0} <== {1}", ipFromXAddress, xAddress);

                        // If the control address already points somewhere other than the
                        // conflicting address, the device is treated as already moved. It is
                        // marked Success at that address, and no change is sent.
                        if ((null != ipFromXAddress) && (0 != NetUtilities.CompareIPAddress(ipFromXAddress, existingIPAddress)))
                        {
                            Dbg.DebugTrace("Not Moving: ( {0} ) @ {1}", foundDevice, ipFromXAddress);
                            foundDevice.IpAddress = ipFromXAddress.ToString(); // eliminate hostname-style IPv6 details if present
                            device.OldIpAddress = foundDevice.IpAddress;
                            device.NewIpAddress = foundDevice.IpAddress;
                            device.Status = ResolveStatus.Success;
                            success = true;
                            rebooting = false;
                            resultCode = 0;
                            DiagnosticHelper.AlwaysWriteLine("{0}: debug: {1}: MoveDevice: NIC={2}, TYPE={3}, MAC={4}, OLD={5}, NEW={6}, BOOTING={7}",
                            DiagnosticHelper.CurrentLocation, "UNNEEDED", nicAddress, device.DevType, device.MacAddress,
                                existingIPAddress, useDhcp ? "DHCP[" + device.NewIpAddress + "]" : newIpAddress, rebooting);
                            return resultCode;
                        } // else keep going, don't give up yet...

                        bool hasSecurity = false;
                        // Automatic configuration skips the security probe and assumes the
                        // credentials held on the found device.
                        if (foundDevice.IsAutoConfigurationMode)
                        {
                            hasSecurity = true;
                        }
                        else
                        {
                            hasSecurity = control.DetermineSecurity(foundDevice);
                        }

                        Dbg.DebugTrace("{1}: DetermineSecurity( {0} )", foundDevice, hasSecurity ? "Success" : "Failure");
                        if (true == hasSecurity)
                        {
                            device.Username = foundDevice.Username;
                            device.Password = foundDevice.Password;
                            device.SecurityType = foundDevice.SecurityType;

                            // this section tests manual mode, where we don't know the creds., so leave all None, or default creds. come back
                            // even if we use "admin"/"admin" in our credentials, we want SecurityType.DefaultCredentials
                            // so the Website knows to prompt and send ChangeDefaultCredentials first...
                            // use one of the same three known credentials as (public) DetermineSecurity
                            // (basically using these creds is just a bookkeeping way to mark this as using defaults)
                            if (foundDevice.IsAutoConfigurationMode
                                && ((0 == (int)device.SecurityType) || ("" == device.Username) || ("" == device.Password)))
                            {
                                device.Username = "admin";
                                device.Password = "admin";
                                device.SecurityType = SecurityType.DefaultCredentials;
                            }
                        }
                        else
                        {
                            // Without usable credentials the device is marked UnknownCredentials
                            // and SetIPAddress is never called.
                            device.Status = ResolveStatus.UnknownCredentials;
                            foundDevice.FoundOnLatestSearch = false;
                            success = false;
                        }
                    } // found foundDevice @ xAddress
                } // found foundDevice

                // all three Eligo and all three Melralin have xAddress pointing to devices
                if (success)
                {
                    // SetIPAddress also reports whether the device is rebooting to apply the
                    // change.
                    success = control.SetIPAddress(device, nicAddress, existingIPAddress, newIpAddress, useDhcp, out rebooting);

                    DiagnosticHelper.AlwaysWriteLine("{0}: debug: {1}: MoveDevice: NIC={2}, TYPE={3}, MAC={4}, OLD={5}, NEW={6}, BOOTING={7}",
                        DiagnosticHelper.CurrentLocation, success ? "SUCCESS" : "FAILURE", nicAddress, device.DevType, device.MacAddress,
                        existingIPAddress, useDhcp ? "DHCP[" + device.NewIpAddress + "]" : newIpAddress, rebooting);

                    if (success)
                    {
                        resultCode = 0;

                        // success == true => OnvifDevice.SetAddress OK of some sort (immediately)
                        // rebooting => OnvifDevice.PostSetAddressWorkerCallback (various delays later)
                        // per: PostSetAddressWorkerCallback's initial GetNetworkInterfaces, this can be inaccurate,
                        // but it's all we have in Eligo...so let's just proceed to the end...

                        if (useDhcp)
                        {
                            // After a DHCP move the new address is unknown, so it is left empty
                            // and no IP-updated event is raised for this device.
                            device.NewIpAddress = "";
                            device.UsesDhcp = BooleanFlag.True;
                        }
                        else
                        {
                            device.NewIpAddress = newIpAddress;
                            device.UsesDhcp = BooleanFlag.False;
                        }

                        // track reboot state for each ConflictingDevice/ResolveConflictForm
                        device.Rebooting = rebooting;

                        // Success is set last, after the address, DHCP flag and reboot state are
                        // recorded, because the later stages read all of them together.
                        device.Status = ResolveStatus.Success;

                        // this will drive the ip address change in monitored
                        // data for Eligo 3DRP's to properly reset when we next search, as
                        // the 3DRP's used to reboot infite times on resolve conflict,
                        // where other cameras (ironically) did not...(?)
                        if (null != foundDevice)
                        {
                            // Clearing this flag makes the next search rediscover the device at
                            // its new address.
                            foundDevice.FoundOnLatestSearch = false;
                        }
                    } // SetIPAddress OK
                    else
                    {
                        // device.Rebooting is 1st-chance Rebooting...
                        device.Status = ResolveStatus.Failure;
                    } // SetIPAddress Failed
                }
                else // determine control URL or DetermineSecurity failed
                {
                    Dbg.WarningTrace("not attempted because Determine control URL or DetermineSecurity failed: {0}", device);
                } // not attempted because Determine control URL or DetermineSecurity failed
            }
            else
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: debug: {1}: MoveDevice: NIC={2}, TYPE={3}, MAC={4}, OLD={5}, NEW={6}, BOOTING={7}",
                    DiagnosticHelper.CurrentLocation, "STAYPUT", nicAddress, device.DevType, device.MacAddress,
                    existingIPAddress, useDhcp ? "DHCP" : newIpAddress, rebooting);
                // A device that needs no change is marked NotMoving and keeps the result code of
                // 1.
                device.Status = ResolveStatus.NotMoving;
            }

            return resultCode;
        }

        /// <summary>
        /// Determines if a particular device needs moved - if it is already on the right subnet and on DHCP, don't move.
        /// </summary>
        /// <param name="device">The device to test</param>
        /// <returns>True if device is already in place.</returns>
        private bool DeviceNeedsMoved(ConflictingDevice device, string existingIPAddress, string newIpAddress, bool useDhcp)
        {
            bool needsMoved = true;

            // don't needlessly equate the existing ip address and the old static ip address, or try moving a DHCP
            // device to a static address that's already in place.
            if ((!useDhcp) &&
                (0 == NetUtilities.CompareIPAddress(existingIPAddress, newIpAddress)))
            {
                needsMoved = false;
            }

            return needsMoved;
        }

        /// <summary>
        /// Converts the passed in Devices structure into a Conflicts list of lists, which is a bit easier to
        /// handle than iterating over the entire Devices collection a number of times.
        /// </summary>
        /// <param name="devices">The conflicted devices</param>
        /// <returns>A conflicts list of lists.</returns>
        private List<Conflicts> GetConflictList(Devices devices)
        {
            List<Conflicts> resolves = new List<Conflicts>();

            // multi-thread locking for devices list
            lock (devices.detectedDevices)
            {
                // for detected devices in the current search, look for WS-Discovery conflicts
                // (which are DeviceStatus.IpAddress conflicts, really...)
                // update our resolves collection to reflect such conflicting devices
                foreach (Device ourDevice in devices.detectedDevices)
                {
                    // RFE 363 ver 1.0.1 build 21: IPv6 Conflicts?
                    if (NetUtilities.IsIPv6(ourDevice.IpAddress))
                    {
                        DiagnosticHelper.DetailedWriteLine("{0}: debug: IPv6 can't conflict?: {1}",
                            DiagnosticHelper.CurrentLocation, ourDevice.IpAddress);
                        DiagnosticHelper.AlwaysWriteLine("{0}: warning: can't resolve IPv6 conflict: {1}",
                            DiagnosticHelper.CurrentLocation, ourDevice);
                        continue;
                    }

                    // ignore WS-Discovery description probe timeouts, which don't report interface name or prefix-length...
                    if (false == ourDevice.IsVisibleFromNic)
                    {
                        Dbg.WarningTrace("Can't resolve device in foreign subnet: {0}", ourDevice);
                        continue;
                    }

                    // a device listed before its twin arrived was tested only against the devices
                    // listed then: test it against the list as it is now
                    if (!ourDevice.IsConflicted && devices.IsDeviceInNvtIPConflict(ourDevice.IpAddress, ourDevice.MacAddress))
                    {
                        ourDevice.CurrentStatus = DeviceStatus.DeviceConflict;
                    }

                    // handle isValidForDisplay devices
                    if (ourDevice.IsConflicted)
                    {
                        // make sure the device is actually added to the list of conflicted devices
                        // - see if it's already there first.
                        if (!_devicesModified.Any(X => ReferenceEquals(X, ourDevice)))
                        {
                            _devicesModified.Add(ourDevice);
                        }

                        // generated conflicting device structure for ConflictingResolveQuestionForm
                        // pass along device type, device name, device description, logo image,
                        // multicast flag(s), ipv6 flag, authentication details, primary flag(?)

                        bool conflictListItemAdded = false;
                        ConflictingDevice conflictingDevice = new ConflictingDevice(ourDevice);

                        // add the conflicts to the conflict list of lists - later
                        // we can simply iterate i = all lists, j = all devices within list
                        // instead of what used to be a loop over i, k...
                        foreach (Conflicts conflict in resolves)
                        {
                            // Groups are keyed by the conflicting address alone. The first group
                            // with a matching address takes the device, even if the device sits
                            // behind a different NIC.
                            if (0 == NetUtilities.CompareIPAddress(ourDevice.IpAddress, conflict.conflictingIpAddress))
                            {
                                conflict.conflictingDevices.Add(conflictingDevice);

                                // if this device was previously in a different conflicting group, OR
                                // if this device was at first in our subnet, later in others, do WS-Discovery conflict
                                // in all cases, we want to use DHCP to resolve...
                                if (DeviceStatus.WsDiscoveryConflict == ourDevice.CurrentStatus)
                                {
                                    conflict.wsDiscoveryConflict = true;
                                }

                                conflictListItemAdded = true;
                                if (0 == NetUtilities.CompareIPAddress(conflict.nicIpAddress, ourDevice.SubnetIpAddress))
                                {
                                    break;
                                }

                                // A device from another subnet stays in the group, and the
                                // mismatch is only logged and sent to syslog.
                                DiagnosticHelper.AlwaysWriteLine("{0}: error: device in {1} added to conflict group for {2}",
                                    DiagnosticHelper.CurrentLocation, ourDevice.SubnetIpAddress, conflict.nicIpAddress);
                                TORLEVO.Enterprise.SyslogClient.Instance.Send(TORLEVO.Enterprise.SyslogFacility.User, TORLEVO.Enterprise.SyslogSeverity.Error,
                                    "Device added to conflict group for NIC {0}: {1}", conflict.nicIpAddress, ourDevice);

                                break;
                            }
                        }

                        // if conflict entry not already there, add a new conflict entry
                        if (!conflictListItemAdded)
                        {
                            Conflicts conflicts = new Conflicts();

                            conflicts.conflictingIpAddress = ourDevice.IpAddress;
                            // The group's NIC address is taken from the first device found at this
                            // conflicting address.
                            conflicts.nicIpAddress = ourDevice.SubnetIpAddress;

                            // if this device was first in a range, and now is in ok_use_conflict
                            // still a ws-discovery-problem-only...
                            if (DeviceStatus.WsDiscoveryConflict == ourDevice.CurrentStatus)
                            {
                                conflicts.wsDiscoveryConflict = true;
                            }

                            conflicts.conflictingDevices.Add(conflictingDevice);
                            resolves.Add(conflicts);
                        } // conflictListItemAdded
                    }
                }
            } // multi-thread locking for devices list

            return resolves;
        }

        /// <summary>
        /// This method returns a list of know IPs for devices, specifically the NonOnvif conflicting addresses
        /// from WSDiscovery probes, as well as any IPV4 IP Addresses that are known
        /// </summary>
        /// <param name="devices">A collection of detected devices</param>
        /// <returns>A List of known addresses</returns>
        private List<string> GetKnownAddresses(Devices devices, List<string> nonOnvifDevices)
        {
            List<string> knownAddresses = new List<string>();

            // first insert the system device ip addresses (as well as any adapter cards, etc)
            knownAddresses.InsertRange(0, nonOnvifDevices);

            // now, lock and iterate the detected devices collection to find any IPV4
            // addresses (ignore identical IPV6 addresses, etc)
            lock (devices.detectedDevices)
            {
                foreach (Device dev in devices.detectedDevices)
                {
                    // Only IPv4 addresses are added, and duplicates are detected by IP comparison
                    // rather than by string equality.
                    if (NetUtilities.IsIPv4(dev.IpAddress) && (0 == knownAddresses.Count(X => NetUtilities.CompareIPAddress(X, dev.IpAddress) == 0)))
                    {
                        knownAddresses.Add(dev.IpAddress);
                    }
                }

                foreach (string addr in devices.NonDeviceAddresses)
                {
                    if ((NetUtilities.IsIPv4(addr)) &&
                        (0 == knownAddresses.Count(X => (NetUtilities.CompareIPAddress(X, addr) == 0))))
                        knownAddresses.Add(addr);
                }
            }

            return knownAddresses;
        }

        /// <summary>
        /// This method checks the list of conflicting devices to ensure that more than one of the devices is not
        /// set to use DHCP.  Cameras should not be set to DHCP, and only one camera should be set to DHCP, if devices
        /// have not been properly set, log a message.
        /// </summary>
        /// <param name="conflicts">the conflicts to check</param>
        /// <returns>true if there is a dhcp conflict found</returns>
        private bool CheckForDHCPProblem(Conflicts conflicts)
        {
            bool isProblem = false;
            int dhcpDevices = 0;

            // Loop through our devices and see if more than one one is set to use DHCP.
            foreach (ConflictingDevice device in conflicts.conflictingDevices)
            {
                if (BooleanFlag.True == device.UsesDhcp)
                {
                    dhcpDevices++;
                }
            }

            // A single DHCP device is accepted. Two or more only produce a warning in the log.
            if (1 < dhcpDevices)
            {
                isProblem = true;
                DiagnosticHelper.WriteLine("WARNING: Several conflicting devices are set to use DHCP on " + conflicts.conflictingIpAddress);
            }

            return isProblem;
        }
    } // class ConflictManager
} // namespace DiscoveryTool
