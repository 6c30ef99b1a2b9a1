/*
 * Handles several jobs of the main device window: choosing a free address on another subnet,
 * keeping the device list in step with the device data, opening the configuration and licensing
 * dialogs, and probing a user-supplied list of addresses. Long-running work runs on a background
 * thread while a modal WaitOnThreadProgressForm is shown. That form is stored in
 * deviceControl.WaitOnThreadProgressForm before ShowDialog and set back to null afterwards, so the
 * timer and worker code can tell whether a progress dialog is open. DelayedUpdateList and
 * updateTimer_Tick share updateNeeded, updateArg and lastUpdate. The first requests list refreshes
 * and the second carries them out, at a limited rate, on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.XPath;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
	/// <summary>
	/// This form is the core UI for the application, it presents a table of 
	/// all the supported devices found on the network.
	/// </summary>
	public partial class DiscoveryToolForm : Form
	{
        /// <summary>
        /// Returns an address on remoteNet's /24 that ARP reports as free, preferring the one
        /// nearest the local NIC's host number, or null when none is free. The scan runs on a
        /// background thread while a modal progress dialog is shown, and the choice is made only
        /// after that dialog closes.
        /// </summary>
        string SelectForeignSubnetNode(string deviceIP, string remoteNet, string localNIC) {
            Dbg.DebugTrace("( {0}, {1}, {2} )", deviceIP, remoteNet, localNIC);

            // Link-local targets are handed to a separate routine, and none of the range logic
            // below is applied to them.
            if (NetUtilities.IsIPv4LinkLocal(deviceIP))
            {
                return SelectForeignLinkLocalNode(deviceIP, remoteNet, localNIC);
            }

            // Both lists are written by the worker thread through the out parameters and read here
            // only after ShowDialog returns. If the scan fails or is cancelled before filling
            // them, they stay null and the method returns null.
            List<NetUtilities.ArpDetails> good = null, bad = null;
            var second = remoteNet.Split('.');
            second[3] = "0";
            string remoteFirst = string.Join(".", second);
            second[3] = "255";
            string remoteLast = string.Join(".", second);

            var local = localNIC.Split('.');
            second[3] = local[3];
            var assumedDefAliasIpAddress = string.Join(".", second);

            // start the thread to discover the local IP addresses to avoid during the subnet search
            try
            {
                using (new TimeThis("aliasThread searching {0} for available nodes.", remoteNet))
                {
                    // Exceptions inside the worker are only reported, so a failed ARP scan shows
                    // up to the caller as null lists, not as a thrown error.
                    var aliasThread = new Thread(() => {
                        try
                        {
                            using (new ThreadLifetime())
                            {
                                Dbg.ThreadName  = "aliasThread: " + remoteNet;
                                var            start = DateTime.Now;
                                Dbg.DebugTrace("( {0}, {1}, {2} )", deviceIP, remoteNet, localNIC);
                                // Per the trace messages that follow, good holds addresses that
                                // answered (in use) and bad holds addresses that did not (free).
                                // Only bad is used to choose the result.
                                NetUtilities.ArpRange(localNIC, remoteFirst, remoteLast, out good, out bad);
                                if (good != null)
                                {
                                    Dbg.DebugTrace(
                                        "There {2} {0} used result{1} via {3}",
                                        good.Count, 1 == good.Count ? "" : "s", 1 == good.Count ? "is" : "are", localNIC);
                                }
                                if (bad != null)
                                {
                                    Dbg.DebugTrace(
                                        "There {2} {0} free result{1} via {3}", 
                                        bad.Count, 1 == bad.Count ? "" : "s", 1 == bad.Count ? "is" : "are", localNIC);
                                }
                                Dbg.DebugTrace("( {0}, {1}, {2} ) took {3}", deviceIP, remoteNet, localNIC, DateTime.Now.Subtract(start));
                            }
                        }
                        catch (Exception ex)
                        {
                            Dbg.ReportException(ex, "ignored in {0}", Dbg.ThreadName);
                        }
                    });

                    var TitleText   = DiscoveryTool.Properties.Resources.AUTOALIAS_TITLE;
                    var MessageText = string.Format(DiscoveryTool.Properties.Resources.AUTOALIAS_SELECTING_FORMAT, remoteNet, localNIC);
                    const int StepMS = 10000;
                    var workerThread = aliasThread;
                    // The form is stored on deviceControl before the thread starts, so other code
                    // can see that a progress dialog is open. The final argument matches the
                    // cancel flag of the later call, and 10000 is passed as the step in
                    // milliseconds.
                    deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(TitleText, MessageText, workerThread, StepMS, true);
                    // As a background thread, the scan will not keep the process alive if the
                    // application exits while it is still running.
                    aliasThread.IsBackground = true;

                    aliasThread.Start();

                    using (new TimeThis("waiting for dialog monitoring aliasThread"))
                    {
                        // Blocks here, as a modal dialog, until the dialog closes, either because
                        // the worker thread is done or because the user cancels.
                        deviceControl.WaitOnThreadProgressForm.ShowDialog();
                    }

                    // On cancel the method still goes on to select from whatever lists the worker
                    // has filled so far.
                    if (deviceControl.WaitOnThreadProgressForm.UserCancelled)
                    {
                        Dbg.DebugTrace("canceled dialog to select alias on {0} for {1}", remoteNet, localNIC);
                    }
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex);
            }
            finally
            {
                Dbg.DebugTrace("dereferencing dialog to select alias on {0} for {1}", remoteNet, localNIC);
                // Cleared in finally so that updateTimer_Tick and other callers never see a dialog
                // that has already closed.
                deviceControl.WaitOnThreadProgressForm = null;
            }

            string result = null;
            // Chooses by count: no free address gives null, exactly one free address is returned
            // as is, and two or more go through a nearest-match search.
            if (bad != null) {
                if (bad.Count == 0) {
                    Dbg.DebugTrace("no 'bad' address available in {0} via {1}", remoteNet, localNIC);
                    result = null;
                }
                else if (1 == bad.Count) {
                    Dbg.DebugTrace("only 1 'bad' address available {0}, in {1} via {2}", bad[0].IPAddress, remoteNet, localNIC);
                    result = bad[0].IPAddress.ToString();
                }
                else {
                    Dbg.DebugTrace("selecting from {0} 'bad' address{1} in {2} via {3}", bad.Count, 1 == bad.Count ? "" : "es", remoteNet, localNIC);
                    // The binary search below depends on this ascending order, sorted with the
                    // same comparison it uses.
                    bad.Sort((a, b) => {
                        return NetUtilities.CompareIPAddress(a.IPAddress, b.IPAddress);
                    });
                    // If the preferred address is free, it is returned. Otherwise mid ends at the
                    // last index probed, which sits next to where that address would go. Example:
                    // free .10, .20, .30 with preferred .25 probes .20, then .30, and returns .30.
                    int lo  = 0,  hi = bad.Count - 1,  mid = -1;
                    while (lo <= hi)
                    {
                        mid = (lo + hi) / 2;
                        int comp    = NetUtilities.CompareIPAddress(bad[mid].IPAddress, assumedDefAliasIpAddress);
                        if (comp < 0)
                        {
                            lo  = mid + 1;
                        }
                        else if (comp > 0)
                        {
                            hi  = mid - 1;
                        }
                        else
                        {
                            lo  = hi = mid;
                            break;
                        }
                    }
                    Dbg.DebugTrace(".lo = {0} .mid = {1} .hi = {2} .count = {3}", lo, mid, hi, bad.Count);
                    // These clamps keep mid inside the list bounds before it is used as an index.
                    if (mid < 0)
                    {
                        mid = 0;
                    }
                    if (mid >= bad.Count)
                    {
                        mid = bad.Count - 1;
                    }
                    if (0 <= mid && mid < bad.Count)
                    {
                        result  = bad[mid].IPAddress.ToString();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Check if update to Display is needed 
        /// </summary>
        /// <returns>True or false</returns>
        private bool DoesDisplayNeedUpdated()
        {
            // Reads the list view, so calls from worker threads are marshalled to the UI thread
            // and the bool is returned from there.
            if (InvokeRequired)
            {
                return (bool)Invoke(new DoesDisplayNeedUpdatedDelegate(DoesDisplayNeedUpdated));
            }

            bool needsUpdate    = false;
            // Stops at the first device whose row differs. One stale or missing row is enough to
            // ask for an update.
            foreach (var device in GetShouldBeDisplayedDevices())
            {
                if (DoesDeviceDisplayNeedsUpdated(device))
                {
                    needsUpdate = true;
                    break;
                }
            }

            return needsUpdate;            
        }

        /// <summary>
        /// Builds the values the row for this device should show and compares them with what the
        /// ListViewItem shows now. Any difference, or a device that has no row yet, returns true.
        /// </summary>
        private bool DoesDeviceDisplayNeedsUpdated(Device device)
        {
            var item = GetListViewItem(device);

            if (item == null)
            {
                //An new device, will need to update;
                return true;
            }
            // check status columns
            var newStatus       = GetStatusLabel(device.DeviceName, device.IpAddress);
            var newIPAddress    = ShortIPAddress(device.IpAddress);
            var newImageIndex   = GetImageIndex(device);
            var newTooltip      = GetTooltip(device);
            // MelralinDevice entries belong in group 1 and all others in group 0. When groups are
            // disabled the expected group is null.
            var newGroupIndex   = device is MelralinDevice ? 1 : 0;
            var newGroup        = GroupsEnabled ? devicesListView.Groups[newGroupIndex] : null;

            // Subitem indices are fixed column positions. Any change to the list view's column
            // order must be matched here. string.Compare treats two nulls as equal, so empty
            // device fields do not cause false updates.
            if (string.Compare(item.Text, newStatus) != 0)                      return true;
            if (string.Compare(item.SubItems[1].Text, device.DeviceName) != 0)    return true;
            if (string.Compare(item.SubItems[2].Text, device.DeviceName) != 0)    return true;
            if (string.Compare(item.SubItems[3].Text, newIPAddress) != 0)       return true;
            if (string.Compare(item.SubItems[4].Text, device.Model) != 0)         return true;
            if (string.Compare(item.SubItems[5].Text, device.HardwareID) != 0)    return true;
            if (string.Compare(item.SubItems[6].Text, device.Manufacturer) != 0)  return true;
            if (string.Compare(item.SubItems[7].Text, device.FirmwareVersion) != 0) return true;
            if (string.Compare(item.SubItems[8].Text, device.MacAddress) != 0)    return true;
            if (item.ImageIndex != newImageIndex)                               return true;
            if (string.Compare(item.ToolTipText, newTooltip) != 0)              return true;
            // Compares by reference against the group object in devicesListView.Groups, or against
            // null when groups are off.
            if (item.Group != newGroup)                                         return true;

            return false;                       // no changes to update
        }

        /// <summary>
        /// Each tick first moves the cancel and auto-configuration state along. Then, unless a
        /// panel is covering the list, it runs at most one pending list update, no sooner than
        /// DisplayUpdateSeconds after the previous one.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            Dbg.ThreadName  = "updateTimer";

            try
            {
                // A progress dialog other than the property-update one is open. Mark that the
                // pending worker list must be dropped once it closes.
                if (deviceControl.WaitOnThreadProgressForm != null && deviceControl.WaitOnThreadProgressForm.Text != "Updating Device Properties")
                {
                    refreshPropertyAfterCancel = true;

                }
                else if (refreshPropertyAfterCancel)
                {
                    // First tick after that dialog has closed: clear the flag and forget queued
                    // refresh workers, so no stale results are shown.
                    refreshPropertyAfterCancel = false;

                    // a background thread may be trying to present a useless list
                    if (refreshOnRun_workerThreads.Count > 0)
                    {
                        refreshOnRun_workerThreads.Clear();
                    }

                }
                else if ( refreshOnRun_workerThreads.Count == 0 && isAutoConfigurationMode && autoConfigSettings.ResolveConflicts && !isResolveIpConflictsInit)
                {
                    isResolveIpConflictsInit = true;
                    ResolveConflicts();
                }
                else if (refreshOnRun_workerThreads.Count == 0 && isAutoConfigurationMode && !isResolveIpConflictsInit)
                {
                    // When conflict resolution is turned off, the flag is still set, so this
                    // branch is taken only once as well.
                    isResolveIpConflictsInit = true;
                }


            }
            catch (Exception ex)
            {
                // Errors in the state handling are only traced, so the display update below still
                // runs on this tick.
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            // Don't want to change display while the Discovery panel is up.
            if (discoveryPanel.Visible)
            {
                return;
            }

            // Don't want to change selections while the Advanced panel is up.
            if (advancedPanel.Visible)
            {
                return;
            }

            // A detected difference adds one pass only when no update is already pending, so
            // polling alone never raises updateNeeded above 1.
            if (DoesDisplayNeedUpdated() && 0 == updateNeeded)
            {
                updateNeeded = 1;            
            }

            if (updateNeeded == 0)
            {
                return;
            }          
            
            // enforce a minimum update interval
            if ((DateTime.Now - lastUpdate).TotalSeconds >= Properties.Settings.Default.DisplayUpdateSeconds)
            {
                // Runs the update through Invoke, passing updateArg, which is true when
                // DelayedUpdateList asked for the list to be cleared.
                Invoke((Action<bool>)
                    delegate(bool b) {
                        UpdateList(b);
                        SetDeviceSearchStatus();
                    },
                    updateArg
                );

                // Resets the clear request after one use. Each pass that runs uses up one count of
                // updateNeeded and restarts the interval.
                updateArg       = false;
                updateNeeded--;
                lastUpdate      = DateTime.Now;
            }
        }

        /// <summary>
        /// DelayedUpdateList: delays the list update for at least 1 second so that if many 
        /// devices are added (due to discovery search), then the list will be easier for the 
        /// user to read.
        /// </summary>
        private void DelayedUpdateList(bool clearList)
        {
            // Only records a request. The list is rebuilt later by updateTimer_Tick.
            Dbg.DebugTrace("( {0} )", clearList);

            if (clearList)
            {
                // The clear request stays set until the next update pass uses it.
                updateArg = true;
            }

            // Makes updateNeeded at least 2 after every call: 0 becomes 2, 1 becomes 2, and 3
            // becomes 4. So at least two timed passes follow each request.
            updateNeeded++;

            if (updateNeeded < 2)
            {
                updateNeeded++;
            }

            // The throttle in updateTimer_Tick measures from lastUpdate. This value is kept one
            // second ahead of now.
            nextUpdate  = DateTime.Now.Add(new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// Method to Display BulkCamera Configuration Form
        /// </summary>
        private void DisplayBulkCameraConfigurationForm()
        {
            try
            {
                // Uses the selected devices, or, if nothing is selected, every displayed device. A
                // message is shown only when both are empty.
                List<Device> selectedDevicesList = GetSelectedNotForeignDevices();
                if ( selectedDevicesList.Count == 0 )
                {
                    // try to send out all present devices ...
                    selectedDevicesList = GetDisplayedNotForeignDevices();
                }
                if (selectedDevicesList.Count == 0)
                {
                    MessageBox.Show( DiscoveryTool.Properties.Resources.ERROR_MUST_SELECT_DEVICE_TO_CONTINUE );
                    return;
                }
                
                BulkCameraConfigurationForm bulkCameraConfigForm;

                // When UpdateDeviceCredentials holds entries, the list first goes through it, and
                // the dialog receives the updated list from GetUpdatedList.
                if (UpdateDeviceCredentials.GetNumberOfDevicesIntheList() == 0)
                {
                    bulkCameraConfigForm = new BulkCameraConfigurationForm(selectedDevicesList, isInDebugMode);
                }
                else
                {                    
                    UpdateDeviceCredentials updateDeviceCredential = new UpdateDeviceCredentials(selectedDevicesList);
                    bulkCameraConfigForm = new BulkCameraConfigurationForm(updateDeviceCredential.GetUpdatedList(), isInDebugMode);
                }

                bulkCameraConfigForm.StartPosition = FormStartPosition.CenterParent;
                bulkCameraConfigForm.ShowDialog();

                // After the modal dialog closes, the authentication settings it returns are copied
                // back onto the matching Device objects.
                List<iAPIDevice> APIDeviceList = bulkCameraConfigForm.GetDevicesToUpdate();

                if (APIDeviceList.Count > 0)
                {
                    foreach (iAPIDevice APIDevice in APIDeviceList)
                    {
                        // Only rows that are currently selected are searched. A device counts as a
                        // match only when both UrnUuid and IP address are equal, and the search
                        // stops at the first match.
                        foreach (ListViewItem deviceItem in devicesListView.SelectedItems)
                        {
                            Device device = deviceData.GetDevice(deviceItem.Tag.ToString());

                            // make sure we're updating the right device                        
                            if (APIDevice.UrnUuid == device.UrnUuid && APIDevice.IPAddress == device.IpAddress)
                            {
                                device.Authentication = APIDevice.Authentication;
                                break;
                            }

                        }
                    }

                }

            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "Display BulkCameraConfigurationForm");
            }
        }

        /// <summary>
        /// Method to Display AccessControl Form
        /// </summary>
        private void DisplayAccessControlForm()
        {
            try
            {
                // Only the first selected device is used. With nothing selected, no dialog opens.
                Device device = GetSelectedDevice(0);

                if (device != null)
                {
                    AccessControlForm accessControlForm = new AccessControlForm(device);
                    accessControlForm.StartPosition = FormStartPosition.CenterParent;
                    accessControlForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Trace.Write("[DisplayAccessControlForm] Exception Error: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Intercepts keys before normal control handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Dbg.DebugTrace("( [{0}], {1} )", msg, keyData);

            bool handled = false;

            // F5 requests a refresh of pending devices. Every other key goes to base processing.
            if( keyData == Keys.F5 )
            {
                RefreshPendingDevices( );
                handled = true;
            }

            // A handled F5 returns true without calling the base method. All other keys go through
            // normal processing.
            return handled || base.ProcessCmdKey(ref msg, keyData);
        }

        private void httpsConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same test that DisplayHttpsConfigurationForm uses to choose its list, so the dialog
            // never opens with an empty list.
            if (GetSelectedNotForeignDevices().Count > 0 || GetDisplayedNotForeignDevices().Count > 0)
            {
                DisplayHttpsConfigurationForm();
            }
            else
            {
                MessageBox.Show( DiscoveryTool.Properties.Resources.ERROR_MUST_SELECT_DEVICE_TO_CONTINUE );
            }
        }

        /// <summary>
        /// Method to Display HTTPS Configuration Form
        /// </summary>
        private void DisplayHttpsConfigurationForm()
        {
            try
            {   
                // Falls back from the selected devices to all displayed devices, as the bulk forms
                // do.
                List<Device> selectedDevicesList = GetSelectedNotForeignDevices();
                if (selectedDevicesList.Count == 0)
                {
                    selectedDevicesList = GetDisplayedNotForeignDevices();
                }
                HttpsConfigurationForm DlgHttps = new HttpsConfigurationForm(selectedDevicesList);
                DlgHttps.StartPosition = FormStartPosition.CenterParent;

                DlgHttps.ShowDialog();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Excepetion Error: " + ex.ToString()); 
            }
        }

        /// <summary>
        /// Reports whether chosenNIC differs from the previous non-empty list, comparing in order.
        /// For example, ["a","b"] against ["b","a"] is a change. A list of a different length is
        /// always a change. An empty list returns false and leaves the stored list as it is.
        /// </summary>
        bool CheckIfNICSettingsHaveChanged(List<string> chosenNIC)
        {
            bool result = false;
            try
            {
                if (chosenNIC.Count>0)
                {


                    if (chosenNIC.Count == tempChosenNIC.Count)
                    {
                        int count = 0;
                        foreach (string nic in chosenNIC)
                        {
                            // Compares position by position against the stored list, so a
                            // reordered list with the same entries still counts as changed.
                            if (nic == tempChosenNIC.ElementAt(count))
                            {
                                result = false;
                            }
                            else
                            {

                                result = true;
                                break;
                            }
                            count++;
                        }

                    }
                    else
                    {
                        result = true;
                    }
                    // Stores the caller's list object itself, not a copy. Later changes the caller
                    // makes to that list also change what the next call compares against.
                    tempChosenNIC = chosenNIC;
                }
            }
            catch (Exception)
            {

                
            }
            // Any exception is swallowed, and the result so far is returned.
            return result;
        }

        /// <summary>
        /// Searches for devices based on subnets that the user wants to search for
        /// </summary>
        /// <param name="subnetsToProbe"></param>
        /// <returns></returns>
        private bool QueryAndPopulateUserSpecificIP(params string[] subnetsToProbe) 
        {        
            // Filled by the worker thread. Read there only after its own loop has finished.
            List<Device> devices = new List<Device>();
            List<string> devicesNotFound = new List<string>();

            // Without arguments, the selected subnets are sorted in place. Since list refers to
            // deviceData's own list, that list is reordered too.
            if (subnetsToProbe==null || subnetsToProbe.Length==0)
            {
                List<string> list = deviceData.selectedSubNets;
                list.Sort(TORLEVO.Enterprise.NetUtilities.CompareIPAddress);
                subnetsToProbe  = list.ToArray( );

            }

            var TitleText   = DiscoveryTool.Properties.Resources.SEARCH_TOOLTIP;
            var MessageText = new List<string>();

            using (new TimeThis("Reading list: {0}", _userUploadedTextFile))
            {
                var FileName = Path.GetFileName(_userUploadedTextFile);
                var thisMessage = "Reading " + FileName + " for devices..";
                MessageText.Add(thisMessage);
                // The worker pings each address in _userSpecifiedAddresses in turn, queries the
                // ones that reply over ONVIF, and passes the devices that gave information to
                // PopulateDevices.
                var workerThread = new Thread(
                    new ParameterizedThreadStart((sa) => {
                        using (new ThreadLifetime())
                        {
                            Dbg.ThreadName = "querySpecificIPThread";

                            var loops = 0;
                            var total = 0;
                            var hasAcceptable = true;
                            var count = 0;
                            List<System.Threading.Thread> querySearches = new List<System.Threading.Thread>();

                            try
                            {
                                // Creates instance of OnvifControl which includes helper for populating devices for Onvif protocol
                                OnvifControl onControl = new OnvifControl();
                                using (new TimeThis("Using specific list of IPs: " + _userSpecifiedAddresses))
                                {
                                    foreach (var deviceIpAddress in _userSpecifiedAddresses)
                                    {
                                        try
                                        {
                                            // Blank entries are skipped without a ping and without
                                            // the 100 ms pause.
                                            if (!string.IsNullOrWhiteSpace(deviceIpAddress))
                                            {

                                                // Fast ping check before the query, so addresses that don't exist
                                                // are skipped without reporting errors to the user.
                                                if (PingDevice(deviceIpAddress))
                                                {
                                                    Trace.WriteLine("PingDevice approved: [" + deviceIpAddress + "] endpoint");
                                                    // Builds the ONVIF device-service URL on plain HTTP
                                                    // from the bare address.
                                                    var onvifdevices = new OnvifDevice("http://" + deviceIpAddress + "/onvif/device_service" , "");

                                                    // Takes the standard 36-character Guid text, drops
                                                    // its last 12-character group, and appends a part
                                                    // derived from the device's MAC, so the identifier
                                                    // ends with the MAC-derived value.
                                                    Guid guid = new Guid();
                                                    string urnuuid = guid.ToString();
                                                    urnuuid = urnuuid.Remove(urnuuid.Length - 12);
                                                    urnuuid = "urn:uuid:" + urnuuid + DiscoveryHelper.ConvertMacToUuidMac(onvifdevices.MacAddress);

                                                    onvifdevices.UrnUuid    = urnuuid;
                                                    onvifdevices.DeviceType = DeviceType.Onvif;

                                                    onControl.PopulateDevice(onvifdevices);


                                                    Console.WriteLine("User Specific device found: {0} \nMac Address: {1} \nUrnUuid: {2} \nCurrent Status: {3}", onvifdevices.IpAddress, onvifdevices.MacAddress, onvifdevices.UrnUuid, onvifdevices.CurrentStatus);

                                                    // Only devices that returned information are shown
                                                    // and added to allDetectedDevices. The others are
                                                    // listed as not found.
                                                    if (onvifdevices.InformationObtained)
                                                    {
                                                        devices.Add(onvifdevices);
                                                        allDetectedDevices.Add(onvifdevices);
                                                        count++;
                                                    }
                                                    else
                                                    {
                                                        // device on the network, but information could not be obtained
                                                        // either because there are issues with packets, onvif compatibility issues,
                                                        // hardware related difficulties, or others
                                                        Console.WriteLine("Could not get information for device: {0}", onvifdevices.IpAddress);
                                                        devicesNotFound.Add(onvifdevices.IpAddress);
                                                    }
                                                }
                                                else
                                                {
                                                    Trace.WriteLine("PingDevice discarded: [" + deviceIpAddress + "] endpoint");
                                                }

                                                // Short pause between addresses, so the probes are
                                                // not sent back to back.
                                                Thread.Sleep(100);
                                            }

                                        }
                                        catch (Exception ex)
                                        {
                                            // A thread abort, as used for cancellation, marks the
                                            // search as cancelled and is rethrown so the loop
                                            // stops. Other errors only add the address to
                                            // devicesNotFound.
                                            if (Dbg.ContainsThreadAbortException(ex))
                                            {
                                                userCanceledSearchQuery = true;
                                                throw;
                                            }

                                            // device on the network, but information could not be obtained
                                            // either because there are issues with packets, onvif compatibility issues,
                                            // hardware related difficulties, or others
                                            Console.WriteLine("Could not find {0}", deviceIpAddress);
                                            devicesNotFound.Add(deviceIpAddress);

                                        }
                                    }

                                    foreach (var deviceNotFound in devicesNotFound)
                                    {
                                        Console.WriteLine("Unable to display device: {0}", deviceNotFound);
                                    }

                                    // The dialog reference is set only after the thread starts, so
                                    // the worker may find it null and must check every time.
                                    if (null != deviceControl.WaitOnThreadProgressForm)
                                    {
                                        deviceControl.WaitOnThreadProgressForm.SetTitleAndText( DiscoveryTool.Properties.Resources.QUERYING_POTENTIAL_DEVICES, "...");
                                        // A cancel seen here skips PopulateDevices, so the found
                                        // devices are added to allDetectedDevices but not passed
                                        // on to populate.
                                        if ( deviceControl.WaitOnThreadProgressForm.UserCancelled ) {
                                            hasAcceptable   = false;
                                        }
                                    }

                                    if (hasAcceptable)
                                    {
                                        // With nothing found, a message is added to the dialog, or
                                        // a message box is shown if there is no dialog.
                                        // PopulateDevices is still called with the empty list.
                                        if ( null == devices || 0 == devices.Count ) {
                                            if (null != deviceControl.WaitOnThreadProgressForm)
                                            {
                                                deviceControl.WaitOnThreadProgressForm.RemoveFromText("...");
                                                deviceControl.WaitOnThreadProgressForm.AppendLineToText( DiscoveryTool.Properties.Resources.STATUS_TOOLSTRIP_NO_DEVICES );
                                            }
                                            else {
                                                MessageBox.Show( DiscoveryTool.Properties.Resources.STATUS_TOOLSTRIP_NO_DEVICES, DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                            }
                                        }

                                        using (new TimeThis("( #[{0}], ... )", devices.Count))
                                        {
                                            Dbg.DebugTrace("Found {0} new Device{1} to give to: PopulateDevices.", devices.Count, 1 == devices.Count ? "" : "s" );
                                            // loops and total are filled by PopulateDevices and
                                            // only appear in the trace in finally.
                                            PopulateDevices(devices, ref total, ref loops);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Dbg.ReportException(ex);
                                // Cancellation is rethrown after reporting. Other errors are
                                // written into the dialog text.
                                if (Dbg.ContainsThreadAbortException(ex))
                                {
                                    userCanceledSearchQuery = true;
                                    throw;
                                }

                                if (null != deviceControl.WaitOnThreadProgressForm)
                                {
                                    deviceControl.WaitOnThreadProgressForm.RemoveFromText("...");
                                    deviceControl.WaitOnThreadProgressForm.AppendLineToText(string.Format("{0}: {1}", ex.GetType().Name, ex.Message));
                                }
                                Dbg.DebugTrace("Calling BusyWaitForAllThreads inside {0}", ex.GetType().Name);
                                // closing dialog may not happen without this.
                                try {
                                    // If the first wait fails, it is reported and the wait is
                                    // tried once more before any abort is rethrown.
                                    BusyWaitForAllThreads(querySearches, true);
                                }
                                catch (Exception ex2) {
                                    Dbg.ReportException(ex2, "in call to BusyWaitForAllThreads");
                                    BusyWaitForAllThreads(querySearches, true);
                                    if (Dbg.ContainsThreadAbortException(ex2))
                                    {
                                        userCanceledSearchQuery = true;
                                        throw;
                                    }
                                }
                                Dbg.DebugTrace("Called  BusyWaitForAllThreads inside {0}", ex.GetType().Name);
                            }
                            finally
                            {
                                Dbg.DebugTrace("{0} iteration{1} needed to search {2} subnet{3} and populate {4} device{5} and remember {6} non-displayed device{7}", loops, 1 == loops ? "" : "s", total, 1 == total ? "" : "s", count, 1 == count ? "" : "s", devicesNotFound.Count, 1 == devicesNotFound.Count ? "" : "s");
                            }
                        }
                    })
                );
                // Starts before the dialog exists. The worker's null checks above cover the short
                // time before the assignment below.
                workerThread.IsBackground = true;
                workerThread.Start( subnetsToProbe );

                var aTitle      = TitleText;
                var aMessage    = string.Join( Environment.NewLine, MessageText );
                var aWorkerThread   = workerThread;
                // A step of 0 is passed, under the name InfinitelyLong, for a search of any
                // length.
                const int InfinitelyLong    = 0;
                var boolMayCancel   = true;

                deviceControl.WaitOnThreadProgressForm = new WaitOnThreadProgressForm(aTitle, aMessage, aWorkerThread, InfinitelyLong, boolMayCancel );

                deviceControl.WaitOnThreadProgressForm.ShowDialog();

                // Both the cancel and normal paths clear the dialog reference. Only the return
                // value tells the caller whether the user cancelled.
                if (deviceControl.WaitOnThreadProgressForm.UserCancelled)
                {
                    deviceControl.WaitOnThreadProgressForm = null;
                    //Release Device control in case user cancels "updating device" form.
                    return false;
                }

            }
            deviceControl.WaitOnThreadProgressForm = null;
            
            //release control
            return true;
        }

        /// <summary>
        /// Ping target device. Using Ping objects we can analyze the roundtrip times 
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        static bool PingDevice(string ipAddress)
        {
            // Sends one echo request with PingTimeout and returns true only for a Success reply.
            bool devicePings = false;

            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply pingReply = ping.Send(ipAddress, PingTimeout);

                    if (pingReply != null && pingReply.Status == IPStatus.Success)
                    {
                        devicePings = true;
                    }
                }

            }
            catch (PingException exPing)
            {
                // Only PingException is caught here and turned into false. Other exceptions from
                // Send reach the caller's own catch.
                Trace.WriteLine("[AutoConfigurationSummaryForm:PingDevice] - Exception Error: " + exPing.ToString() );
            }

            return devicePings;

        }

        /// <summary>
        /// Method to Display Upload License Form
        /// </summary>
        private void DisplayUploadLicenseForm()
        {
            try
            {
                // Uses every device found so far, whatever is selected. The list goes through
                // UpdateDeviceCredentials when that holds entries.
                if (UpdateDeviceCredentials.GetNumberOfDevicesIntheList() != 0)
                {
                    UpdateDeviceCredentials updateDeviceCredential = new UpdateDeviceCredentials(allDetectedDevices);
                    UploadLicenseForm uploadLicenseForm = new UploadLicenseForm(updateDeviceCredential.GetUpdatedList());
                    uploadLicenseForm.StartPosition = FormStartPosition.CenterParent;
                    uploadLicenseForm.ShowDialog();
                }
                else{

                    UploadLicenseForm uploadLicenseForm = new UploadLicenseForm(allDetectedDevices);
                    uploadLicenseForm.StartPosition = FormStartPosition.CenterParent;
                    uploadLicenseForm.ShowDialog();
                }
                
            }
            catch( Exception ex )
            {
                DiagnosticHelper.ReportException(ex, "Display UploadLicenseForm");
            }
        }

        /// <summary>
        /// Method to Display Bulk Camera Licensing Form
        /// </summary>
        private void DisplayBulkCameraLicensingForm()
        {
            try
            {
                // Same selection fallback and empty-list message as the bulk configuration form.
                // Nothing is copied back after this dialog closes.
                List<Device> selectedDevicesList = GetSelectedNotForeignDevices();
                if ( selectedDevicesList.Count == 0 )
                {
                    // try to send out all present devices ...
                    selectedDevicesList = GetDisplayedNotForeignDevices();
                }
                if (selectedDevicesList.Count == 0)
                {
                    MessageBox.Show( DiscoveryTool.Properties.Resources.ERROR_MUST_SELECT_DEVICE_TO_CONTINUE );
                    return;
                }

                BulkCameraLicensingForm bulkCameraLicenseForm;

                if (UpdateDeviceCredentials.GetNumberOfDevicesIntheList() == 0)
                {
                    bulkCameraLicenseForm = new BulkCameraLicensingForm(selectedDevicesList, isInDebugMode);

                }
                else
                {
                    UpdateDeviceCredentials updateDeviceCredential = new UpdateDeviceCredentials(selectedDevicesList);
                    bulkCameraLicenseForm = new BulkCameraLicensingForm(updateDeviceCredential.GetUpdatedList(), isInDebugMode);
                }

                bulkCameraLicenseForm.StartPosition = FormStartPosition.CenterParent;
                bulkCameraLicenseForm.ShowDialog();

            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "Display BulkCameraLicensingForm");
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Standard Dispose: designer components are released only on explicit disposal, not
			// from a finalizer, and base.Dispose always runs.
			if( disposing && ( null != components ) )
				components.Dispose( );
			base.Dispose( disposing );
		}
    }
}
