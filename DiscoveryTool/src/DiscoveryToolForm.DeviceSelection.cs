/*
 * Merges discovered devices into the shared device store, decides which of them the devices list
 * view shows, and maps list rows back to Device objects. internal_PopulateDevices passes each
 * device in an array to internal_PopulateDevice, which merges it by MAC, probes it and fetches a
 * snapshot before setting ReadyForDisplay. FilterShowDevice rejects devices without that flag, so
 * FilterDeviceList and GetShouldBeDisplayedDevices only list fully populated devices. The Get…
 * helpers read rows under a lock on devicesListView and resolve each row's Tag string through
 * deviceData.GetDevice. Most methods log and swallow exceptions; a thread abort instead sets
 * userCanceledSearchQuery and is rethrown so a canceled search still unwinds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TORLEVO.Enterprise;
using DrawingControl = DiscoveryTool.BulkCameraConfigurationForm.DrawingControl;

namespace DiscoveryTool
{
    public partial class DiscoveryToolForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Folds one discovered device into deviceData and fills in its details; tag is used only
        /// in timing and log text, such as "[3]" from internal_PopulateDevices. The order matters:
        /// merge first, then probe, then snapshot, and only then show. A failing probe does not
        /// stop the snapshot or the display flag; only an exception does.
        /// </summary>
        private void internal_PopulateDevice(string tag, Device incomingDevice)
        {
            // A null device is logged and ignored; callers get no exception.
            if (incomingDevice == null)
            {
                Dbg.ErrorTrace("ArgumentNullException: incomingDevice");
                return;
            }
            
            // TimeThis is disposed when the block exits, including by return or rethrow, so every
            // pass gets a timing entry.
            using (new TimeThis("{0}: ( {1} )", tag, incomingDevice))
            {
                // Both locals are declared outside the try so the catch can tell how far the merge
                // got before it failed.
                Device existingDevice = null;
                Device addedDevice = null;

                try
                {
                    // Reset before the device is looked up, merged and probed.
                    incomingDevice.InformationObtained = false;

                    /// Does device exists?
                    existingDevice = this.deviceData.GetDeviceByMAC(incomingDevice.MacAddress);

                    // Only a device whose MAC is not yet in the store is hidden here, because
                    // FilterShowDevice skips devices with ReadyForDisplay false. A device already
                    // known keeps its current display state while it is refreshed.
                    if (existingDevice == null)
                    {
                        incomingDevice.ReadyForDisplay = false;
                    }

                    /// Insert New Device
                    addedDevice = AddDeviceInDeviceData(incomingDevice);

                    /// should be able to read network details over CGI or be programming.
                    if (this.deviceControl.PopulateDevice(addedDevice))
                    {
                        /// Mark as Found on last search
                        addedDevice.CommunicationSuccessful();
                    }
                    
                    // Get Video 
                    addedDevice.Snapshot = DeviceControl.Instance.GetUpdatedSnapshot(addedDevice);

                    /// Device quite ready for display
                    addedDevice.ReadyForDisplay = true;
                    
                    NewDeviceArgs args = new NewDeviceArgs();
                    args.populate = true;
                    args.newDevice = addedDevice;
                              
                    return;
                }
                catch (System.Exception exception)
                {
                    // Every failure is logged first; only a thread abort leads to more handling
                    // below.
                    Dbg.ReportException(exception, "{0}: populate: {1}", tag, incomingDevice);

                    // A thread abort means the search was canceled. The cancel flag is set and the
                    // exception is rethrown so the calling loop unwinds too.
                    if (Dbg.ContainsThreadAbortException(exception))
                    {
                        userCanceledSearchQuery = true;

                        if (incomingDevice != null)
                        {
                            Dbg.DebugTrace("incomingDevice: hash={0}, {1}", incomingDevice.GetHashCode(), incomingDevice);
                        }

                        if (existingDevice != null)
                        {
                            Dbg.DebugTrace("existingDevice: hash={0}, {1}", existingDevice.GetHashCode(), existingDevice);
                        }

                        if (addedDevice != null)
                        {
                            Dbg.DebugTrace("addedDevice:    hash={0}, {1}", addedDevice.GetHashCode(), addedDevice);
                        }

                        // A device that was new to the store is remembered as lost. addedDevice is
                        // preferred because it is the stored object; if the abort came inside
                        // AddDeviceInDeviceData, addedDevice is still null and incomingDevice is
                        // remembered instead.
                        if (existingDevice == null && addedDevice != null)
                        {
                            Dbg.DebugTrace("User Canceled during Search! lost device: {0}", addedDevice);
                            RememberLostDevices(addedDevice);
                        }
                        else if (existingDevice == null && incomingDevice != null)
                        {
                            Dbg.DebugTrace("User Canceled during Search! lost device: {0}", incomingDevice);
                            RememberLostDevices(incomingDevice);
                        }

                        // need to re-throw
                        throw;
                    }

                    // Any other exception is swallowed. A new device that failed here can be left
                    // with ReadyForDisplay false and so stays out of the list.
                    return;
                }
            }
        }

        /// <summary>
        /// Parses a license text into the device's license fields, reading it block by block. Trace
        /// for "name=Pro,expirydate=unlimited,max_instances=4": the name starts at index 0, so
        /// _exp_index is 9. The ten characters after "expirydate=" are "unlimited," and are stored
        /// as "unlimited". The type length counts positions 5 to 7, so the type is "Pro". The text
        /// is then cut after "max_instances", leaving "=4", which has no "name", so the loop ends.
        /// </summary>
        private void getLicenseProperties(Device dev, string result)
        {
            string _EXP = "expirydate";
            string _NAME = "name";
            string _MAX = "max_instances";
            // The length of "expirydate=", so the value starts right after the equals sign.
            const int _SIZE_OF_EXP = 11; //11 characters.
            int _exp_index = 0;
            // The length of "name=", so the type starts right after the equals sign.
            const int _POS_NAME = 5;
            int _name_index = 0;

            // Both lists are cleared first, so each call replaces the earlier results instead of
            // adding to them.
            dev.License_ExpiryDate.Clear();
            dev.License_LicenseType.Clear();      
      
            // The text counts as licensed if either key is present. Otherwise the else branch
            // records "No" with one "-" entry in each list.
            if (result.Contains(_EXP) || result.Contains(_NAME)) //Found
            {             
                dev.License_Licensed = "Yes";
                //Build up information                
                bool _exit= false;
                string value = "";
                do
                {
                    // Each pass handles one license block and then drops the text up to the end of
                    // "max_instances", so the next IndexOf finds the next block.
                    if (result.Contains(_NAME))
                    {
                        int _max_index = 0;
                        if (result.Contains(_EXP))
                        {
                            _exp_index = result.IndexOf(_EXP);
                            _max_index = result.IndexOf(_MAX);
                            // Exactly ten characters are taken. "unlimited" is nine characters, so
                            // its trailing delimiter is caught as well and trimmed below.
                            value = result.Substring(_exp_index + _SIZE_OF_EXP, 10);
                            if ((null != value) && (value.Equals("unlimited,")))
                            {
                                value = "unlimited";
                            }
                            dev.License_ExpiryDate.Add(value);
                        }

                        _name_index = result.IndexOf(_NAME);
                        int _value = 0;
                        // The loop runs from just after "name=" to one character before
                        // "expirydate", and its count becomes the length of the type substring.
                        for (int i = _name_index + _POS_NAME; i < _exp_index - 1; i++)
                        {
                            if (!result[i].Equals("="))
                            {
                                _value++;
                            }
                        }

                        value = result.Substring(_name_index + 5, _value);
                        dev.License_LicenseType.Add(value);

                        // This drops the block just parsed, so the loop condition sees only the
                        // remaining blocks.
                        result = result.Substring(_max_index + _MAX.Length);
                    }
                    else
                    {
                        _exit = true;
                    }                   
                } while (!_exit);
            }
            else //Not Found
            {
                // The "-" placeholders keep both lists non-empty, so an unlicensed device still
                // has one entry in each list.
                dev.License_Licensed = "No";
                dev.License_LicenseType.Add("-");     
                dev.License_ExpiryDate.Add("-");
            }
        }
          
        /// <summary>
        /// 
        /// </summary>
        /// <param name="devices"></param>
        private void internal_PopulateDevices(Device[] devices)
        {
            // A null array is logged and ignored; an empty array just runs the loop zero times.
            if (devices == null)
            {
                Dbg.ErrorTrace("( Device[] devices == null )");
                return;
            }

            // Only the first device's IP is logged as a sample; an empty array logs "none".
            Dbg.DebugTrace("( #[{0}] == {1} )", devices.Length, devices.Length > 0 ? devices[0].IpAddress : "none");

            using (new TimeThis("( #[{0}] == {1} )", devices.Length, devices.Length > 0 ? devices[0].IpAddress : "none"))
            {
                try
                {
                    // Each device has its own try, so one device that throws does not stop the
                    // rest of the batch. Only a thread abort escapes the loop.
                    for (int i = 0; i < devices.Length; i++)
                    {
                        try
                        {
                            Device incomingDevice = devices[i];
                            // The index is passed as the tag, so log lines from
                            // internal_PopulateDevice show which array slot they belong to.
                            internal_PopulateDevice(string.Format("[{0}]", i), incomingDevice);
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception, "( #[{0}] == {1} )", devices.Length, (devices.Length > 0 ? devices[0].IpAddress : "none"));

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }

                    return;
                }
                catch (System.Exception e)
                {
                    // This catches the abort rethrown by the inner handler, logs it once more and
                    // rethrows it again, so cancellation reaches the caller.
                    Dbg.ReportException(e, "( #[{0}] == {1} )", devices.Length, (devices.Length > 0 ? devices[0].IpAddress : "none"));

                    if (Dbg.ContainsThreadAbortException(e))
                    {
                        this.userCanceledSearchQuery = true;
                        // need to re-throw
                        throw;
                    }

                    return;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the list view from every detected device that passes FilterShowDevice. Drawing
        /// is suspended and sorting is turned off while rows are added; the finally block puts both
        /// back even after an error.
        /// </summary>
        private void FilterDeviceList()
        {
            // The current sort settings are saved so the finally block can restore whatever the
            // user had chosen.
            System.Windows.Forms.SortOrder tempSortOrder = this.devicesListView.Sorting;
            System.Collections.IComparer tempListViewItemSorter = this.devicesListView.ListViewItemSorter;

            try
            {
                // Stopping the form drawing and data updates will mess up the forms stat packet (disable) 
                DrawingControl.SuspendDrawing(devicesListView);

                // remove all the devices
                this.devicesListView.Sorting = System.Windows.Forms.SortOrder.None;
                // Turning off the sort order and sorter keeps the ListView from re-sorting on
                // every insert; one Sort call in the finally block orders the rebuilt rows.
                this.devicesListView.ListViewItemSorter = null;
                // FilterShowDevice applies the text filter only while this button is disabled, so
                // disabling it here is what makes the typed filter take effect during the rebuild.
                this.filterToolStripApplyButton.Enabled = false;
                this.devicesListView.Items.Clear();

                // Locks the same collection that GetShouldBeDisplayedDevices locks, so the device
                // list cannot be changed while it is being enumerated.
                lock(this.deviceData.detectedDevices)
                {
                    using (new TimeThis("adding all devices that pass filters"))
                    {
                        foreach (Device device in this.deviceData.detectedDevices)
                        {
                            if (FilterShowDevice(device))
                            {
                                // A device that fails to add is logged and skipped; the other
                                // devices are still listed.
                                try
                                {
                                    using (new TimeThis("adding filtered device: {0}", device))
                                    {
                                        AddDeviceToListView(device);
                                    }
                                }
                                catch (System.Exception exception)
                                {
                                    Dbg.ReportException(exception, "FilterDeviceList() adding: {0}", device);

                                    if (Dbg.ContainsThreadAbortException(exception))
                                    {
                                        this.userCanceledSearchQuery = true;
                                        // need to re-throw
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }

                return;
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception, "FilterDeviceList()");

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }

                return;
            }
            finally
            {
                // This runs even after an exception, so the list view is never left unsorted,
                // without its sorter or with drawing suspended.
                this.devicesListView.Sorting = tempSortOrder;
                this.devicesListView.ListViewItemSorter = tempListViewItemSorter;
                this.devicesListView.Sort();

                // The status strip is refreshed after the rows are rebuilt.
                UpdateStatusStrip();

                // Stopping the form drawing and data updates will mess up the forms stat packet (enable) 
                DrawingControl.ResumeDrawing(devicesListView);
                Dbg.DebugTrace("devicesListView.ResumeLayout()");
            }
        }
   
        /// <summary>
        /// Decides whether a device belongs in the list view. A device must be ReadyForDisplay,
        /// unless ignoreReadyForDisplay is set. Its type must be enabled by the SearchCgi or
        /// SearchOnvif settings. It must also match the text filter, when one is active.
        /// </summary>
        private bool FilterShowDevice(Device device, bool ignoreReadyForDisplay = false)
        {
            if (device == null)
            {
                return false;
            }

            // With the default argument, a device that internal_PopulateDevice has not finished is
            // hidden.
            if (!ignoreReadyForDisplay && !device.ReadyForDisplay)
            {
                return false;
            }
           
            switch (device.DeviceType)
            {
                // Both Melralin types are shown only when CGI searching is on. They then jump to
                // the IAPI case for the shared class and text checks.
                case DeviceType.MelralinM:
                case DeviceType.MelralinH:
                    if (this.SearchCgi == false)
                    {
                        return false;
                    }

                    // Do not return here, SHALL CONTINUE through following in switch cases
                    goto case DeviceType.IAPI;

                // ONVIF devices are shown only when ONVIF searching is on. They then jump to the
                // IAPI case for the same checks.
                case DeviceType.Onvif:
                    if (this.SearchOnvif == false)
                    {
                        return false;
                    }

                    // Do not return here, SHALL CONTINUE through following in switch cases
                    goto case DeviceType.IAPI;
                
                case DeviceType.Unknown:
                    return false;

                // Any type not listed here is logged and hidden, so a new DeviceType stays hidden
                // until a case is added.
                default:
                    Dbg.ErrorTrace("device.DeviceType == {0}", device.DeviceType);
                    return false;
                
                case DeviceType.IAPI:

                    // This second check is by runtime class rather than DeviceType. It hides a
                    // Melralin or ONVIF object even when its DeviceType is IAPI.
                    if (this.SearchCgi == false && device is MelralinDevice)
                    {
                        Dbg.DebugTrace("safety net caught filtered out device: {0}", device);
                        return false;
                    }

                    if (this.SearchOnvif == false && device is OnvifDevice)
                    {
                        Dbg.DebugTrace("safety net caught filtered out device: {0}", device);
                        return false;
                    }

                    // if no filter string show all
                    if (string.IsNullOrWhiteSpace(this.filterToolStripTextBox.Text) == false
                        && this.filterToolStripApplyButton.Enabled == false)
                    {
                        // The combo box choice picks which device field is matched. If no resource
                        // name matches the choice, deviceContent stays "" and a non-empty filter
                        // never matches, so the device is hidden.
                        string filterContent = this.filterToolStripTextBox.Text;
                        string selectedComboBoxItem = filterToolStripComboBox.Items[filterToolStripComboBox.SelectedIndex].ToString();

                        if (string.IsNullOrEmpty(filterContent) == false)
                        {
                            string deviceContent = "";
                            if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_DEVICE_NAME))
                            {
                                deviceContent = device.DeviceName;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_FIRMWARE_VERSION))
                            {
                                deviceContent = device.FirmwareVersion;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_HOSTNAME))
                            {
                                deviceContent = device.Hostname;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_IP_ADDRESS))
                            {
                                deviceContent = device.IpAddress;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_MANUFACTURER))
                            {
                                deviceContent = device.Manufacturer;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_MODEL))
                            {
                                deviceContent = device.Model;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_PRODUCT_CODE))
                            {
                                deviceContent = device.HardwareID;
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_STATUS))
                            {
                                deviceContent = device.CurrentStatus.ToString();
                            }
                            else if (selectedComboBoxItem.Contains(DiscoveryTool.Properties.Resources.FILTER_UUID))
                            {
                                deviceContent = device.UrnUuid;
                            }

                            try
                            {
                                // This is a case-insensitive substring match in the current
                                // culture. For example, filter "cam" matches the name "Lobby
                                // Camera". A null field throws here, is reported and leads to
                                // false below.
                                if (-1 != deviceContent.IndexOf(filterContent, 0, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    return true;
                                }
                            }
                            catch (System.Exception exception)
                            {
                                DiagnosticHelper.ReportException(exception, "in FilterDeviceList");

                                if (Dbg.ContainsThreadAbortException(exception))
                                {
                                    this.userCanceledSearchQuery = true;
                                    // need to re-throw
                                    throw;
                                }
                            }

                            // The text filter is active and the device did not match, so it is
                            // hidden.
                            return false;
                        }

                        return true;
                    }

                    // With no active text filter, every device that reaches this point is shown.
                    return true;
            }
        }
        
        private List<Device> GetDisplayedDevices()
        {
            // Each row's Tag is used as the key for deviceData.GetDevice. Rows whose key no longer
            // resolves are skipped, so the list may hold fewer devices than there are rows.
            List<Device> deviceList = new List<Device>();

            try
            {
                // The lock only serializes this method with the other methods here that lock the
                // same list view object.
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.Items)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }
        
        private List<Device> GetDisplayedNotConflictedNotForeignDevices()
        {
            // Keeps every listed row's device unless it is conflicted or not visible from the
            // network adapter (IsVisibleFromNic false).
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.Items)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsConflicted == false && device.IsVisibleFromNic)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }

        private List<Device> GetDisplayedNotForeignDevices()
        {
            // Keeps every listed row's device that is visible from the network adapter; conflicted
            // devices are included.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.Items)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsVisibleFromNic)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }
        
        private List<Device> GetSelectedDevices()
        {
            // Works like GetDisplayedDevices but reads only the selected rows, in SelectedItems
            // order.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.SelectedItems)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }
        
        private List<Device> GetSelectedNotConflictedDevices()
        {
            // Keeps the selected devices that are not conflicted. DisplayAppropriateIPForm uses
            // this to choose the single-device or the multi-device network form.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.SelectedItems)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsConflicted == false)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }
        
        private List<Device> GetSelectedNotConflictedNotForeignDevices()
        {
            // Keeps the selected devices that are both not conflicted and visible from the network
            // adapter.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.SelectedItems)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsConflicted == false && device.IsVisibleFromNic)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }

        private List<Device> GetSelectedNotForeignDevices()
        {
            // Keeps the selected devices that are visible from the network adapter, whether
            // conflicted or not.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.SelectedItems)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsVisibleFromNic)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }
        
        private List<Device> GetNotConflictedDevices()
        {
            // Reads all listed rows, not just the selected ones, and drops conflicted devices.
            List<Device> deviceList = new List<Device>();

            try
            {
                lock (this.devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.Items)
                    {
                        try
                        {
                            Device device = this.deviceData.GetDevice(item.Tag.ToString());

                            if (device != null && device.IsConflicted == false)
                            {
                                deviceList.Add(device);
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Dbg.ReportException(exception);

                            if (Dbg.ContainsThreadAbortException(exception))
                            {
                                this.userCanceledSearchQuery = true;
                                // need to re-throw
                                throw;
                            }
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceList;
        }

        private List<string> GetSelectedDeviceTags()
        {
            // Returns the raw Tag strings without looking them up. ReSelectDevices(List<string>)
            // takes this form and resolves the tags again after the list has been rebuilt.
            List<string> deviceTagList = new List<string>();

            try
            {
                lock (devicesListView)
                {
                    foreach (ListViewItem item in this.devicesListView.SelectedItems)
                    {
                        deviceTagList.Add(item.Tag.ToString());
                    }
                }
            }
            catch (System.Exception exception)
            {
                Dbg.ReportException(exception);

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return deviceTagList;
        }
        
        private Device GetSelectedDevice()
        {
            // Builds the whole selected list and returns its first entry, or null if nothing
            // selected resolves to a device.
            List<Device> selectedDevices = GetSelectedDevices();

            if (selectedDevices.Count > 0)
            {
                return selectedDevices[0];
            }

            return null;
        }

        private Device GetSelectedDevice(int index)
        {
            // A negative or too-large index returns null instead of throwing. The index counts
            // only selected rows that resolved to devices.
            List<Device> selectedDevices = GetSelectedDevices();

            if ((0 <= index) && (index < selectedDevices.Count))
            {
                return selectedDevices[index];
            }

            return null;
        }
        
        /// <summary>
        /// Looks up the device for row index by its Tag and falls back to the MAC when the tag
        /// lookup fails. An index out of range returns null.
        /// </summary>
        private Device GetListedDevice(int index)
        {
            if ((0 > index) || (index >= this.devicesListView.Items.Count))
            {
                return null;
            }

            string uuid = this.devicesListView.Items[index].Tag.ToString();
            // The MAC is taken as the text after the last '-' or ':' in the tag; for
            // "abc-def-123456" that is "123456". With neither character present, LastIndexOfAny
            // gives -1, so the whole tag is used.
            string mac = uuid.Substring(uuid.LastIndexOfAny(new char[] { '-', ':' }) + 1);

            Device device = null;

            try
            {
                // Lookup by the full tag comes first; a miss is logged and retried by MAC, and a
                // second miss is logged and returns null.
                device = this.deviceData.GetDevice(uuid);

                if (device == null)
                {
                    DiagnosticHelper.WriteLine("warning: Device UUID not found: " + uuid);
                    device = this.deviceData.GetDeviceByMAC(mac);

                    if (device == null)
                    {
                        DiagnosticHelper.WriteLine("warning: Device UUID and MAC not found: " + uuid);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // A failed lookup is written to the trace with the row index and returns null,
                // unless it was a thread abort.
                System.Diagnostics.Trace.WriteLine(string.Format("{0}: {1}: GetListedDevice( {2} )", exception.GetType().Name, exception.Message, index));

                if (Dbg.ContainsThreadAbortException(exception))
                {
                    this.userCanceledSearchQuery = true;
                    // need to re-throw
                    throw;
                }
            }

            return device;
        }

        /// <summary>
        /// Finds a row by linear scan, comparing the device's UrnUuid with each Tag ordinally and
        /// ignoring case. A null device, or no matching row, returns null.
        /// </summary>
        private ListViewItem GetListViewItem(Device device)
        {
            if (device != null)
            {
                foreach (ListViewItem item in this.devicesListView.Items)
                {
                    if (string.Compare(device.UrnUuid, item.Tag.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item;
                    }
                }
            }


            return null;
        }
        
        /// <summary>
        /// Runs the same check as FilterDeviceList, including the ReadyForDisplay test, but leaves
        /// the list view untouched.
        /// </summary>
        private List<Device> GetShouldBeDisplayedDevices()
        {
            List<Device> devices = new List<Device>();
            
            lock (deviceData.detectedDevices)
            {
                foreach (Device device in this.deviceData.detectedDevices)
                {
                    if (FilterShowDevice(device, false))
                {
                        devices.Add(device);
                }
            }
                    }
            // The same list instance is stored in alreadyDisplayedDevices and returned, so a
            // caller that changes the result also changes that field.
            alreadyDisplayedDevices = devices;

            return devices;
        }

        /// <summary>
        /// Only adds to the selection and never clears it, so rows already selected stay selected.
        /// Devices that no longer have a row are skipped.
        /// </summary>
        private void ReSelectDevices(List<Device> devices)
        {
            if (devices != null)
            {
                foreach (Device device in devices)
                {
                    ListViewItem listViewItem = GetListViewItem(device);
                    if (listViewItem != null)
                    {
                        listViewItem.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Each tag is resolved to a device and then mapped back to its row by UrnUuid. A tag that
        /// no longer resolves, or has no row, is skipped.
        /// </summary>
        private void ReSelectDevices(List<string> deviceTags)
        {
            if (deviceTags != null)
            {
                foreach (string tag in deviceTags)
                {
                    Device device = this.deviceData.GetDevice(tag);

                    if (device != null)
                    {
                        ListViewItem listViewItem = GetListViewItem(device);
                        if (listViewItem != null)
                        {
                            listViewItem.Selected = true;
                        }
                    }
                }
            }
        }
                                                                                       
        private void DisplayAppropriateIPForm()
        {
            /// NETWORK
            List<Device> selectedDevices = GetSelectedNotConflictedDevices();


            // Zero covers both a selection with only conflicted devices and an empty selection;
            // both get the conflicted-device warning.
            if (selectedDevices.Count == 0)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.NETWORK_SETTINGS_CANNOT_CONFIGURE_CONFLICTED,
                                DiscoveryTool.Properties.Resources.ERROR_MESSAGE_TITLE,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (selectedDevices.Count == 1)
            {
                DisplayIPForm(selectedDevices[0]);
            }
            else if (selectedDevices.Count > 1)
            {
                DisplayMultipleIPForm(selectedDevices);
            }
            
            
        }

        /// <summary>
        /// Opens the IPv4 or IPv6 settings dialog for one device and copies the results back into
        /// it. Device queue processing is paused for the whole method. The finally block always
        /// calls DelayedUpdateList and restarts the queue, even after an exception or the offline
        /// message.
        /// </summary>
        private void DisplayIPForm(Device selectedDevice)
        {
            Device deviceAfter = null;
            bool ignoreNewDevice = false;

            try
            {
                this.deviceControl.PauseQueueProcessing();
                DuplicateDevices duplicateDeviceAfter = null;
                // Offline devices and devices updating firmware are refused with a message box,
                // and the dialog is not opened.
                if (selectedDevice.CurrentStatus != DeviceStatus.Offline && selectedDevice.CurrentStatus != DeviceStatus.UpgradingFirmware)
                {
                    bool resetSuccess = false;
                    bool resetRequired = false;
                    bool usingDhcp = false;

                    // SetupLinkLocal is called with the device's address and subnet before any
                    // dialog opens.
                    SetupLinkLocal(selectedDevice.IpAddress, selectedDevice.SubnetIpAddress);

                    string ipAddress;
                    string subnetMask;
                    string defaultGatewayAddress;
                    string dnsIPAddress;

                    // The dialog is chosen from the device's current address family. Both dialogs
                    // report the same set of results, which are read into the locals after
                    // ShowDialog returns.
                    if(NetUtilities.IsIPv6(selectedDevice.IpAddress))
                    {
                        /// show IPv6 IP address setting form.
                        IPv6AddressForm ipv6AddressForm = new IPv6AddressForm(selectedDevice);
                        ipv6AddressForm.StartPosition = FormStartPosition.CenterParent;
                        ipv6AddressForm.ShowDialog();
                        
                        resetSuccess = ipv6AddressForm.ResetSuccess;
                        usingDhcp = ipv6AddressForm.UsingDhcp;
                        ipAddress = ipv6AddressForm.IpAddress;
                        subnetMask = ipv6AddressForm.SubnetMask;
                        defaultGatewayAddress = ipv6AddressForm.DefaultGatewayAddress;
                        dnsIPAddress = ipv6AddressForm.DnsIPAddress;
                        deviceAfter = ipv6AddressForm.DeviceAfter;
                        resetRequired = ipv6AddressForm.DeviceRebooting;                                               
                    }
                    else
                    {
                        /// show IPv4 IP address setting form.
                        IPAddressForm ipAddressForm = new IPAddressForm(selectedDevice);
                        //Here is a case: current device has had an IP address which is same as the static IP of the new selectedDevice.
                        duplicateDeviceAfter = new DuplicateDevices(selectedDevice.IpAddress, selectedDevice.UrnUuid);
                        ipAddressForm.StartPosition = FormStartPosition.CenterParent;
                        ipAddressForm.ShowDialog();

                        resetSuccess = ipAddressForm.ResetSuccess;
                        usingDhcp = ipAddressForm.UsingDhcp;
                        ipAddress = ipAddressForm.IpAddress;
                        subnetMask = ipAddressForm.SubnetMask;
                        defaultGatewayAddress = ipAddressForm.DefaultGatewayAddress;
                        dnsIPAddress = ipAddressForm.DnsIPAddress;
                        deviceAfter = ipAddressForm.DeviceAfter;
                        resetRequired = ipAddressForm.DeviceRebooting;
                    }

                    if (resetSuccess)
                    {
                        // The address is copied only when the dialog returned one. The subnet,
                        // gateway and DNS fields are copied only for a static setup, because with
                        // DHCP they would not come from the dialog.
                        selectedDevice.UsesDhcp = usingDhcp ? BooleanFlag.True : BooleanFlag.False;
                        selectedDevice.DnsUsesDhcp = usingDhcp;
                        
                        if (String.IsNullOrEmpty(ipAddress) == false)
                        {
                            selectedDevice.IpAddress = ipAddress;
                        }

                        if (!usingDhcp)
                        {
                            selectedDevice.SubnetMask = subnetMask;
                            selectedDevice.DefaultGateway = defaultGatewayAddress;
                            selectedDevice.DnsIpAddress = dnsIPAddress;
                        }
                        ignoreNewDevice = false;

                        try
                        {
                            // Duplicate entries are updated after a successful change. First,
                            // entries matching the device's new IP and UUID are collected. Second,
                            // the pre-dialog pair is added unless an identical pair is already
                            // listed. For example, moving from IP A to IP B adds (A, uuid) and
                            // removes any (B, uuid). The removal list is built before the add, so
                            // an entry added in this call is never removed by it.
                            List<DuplicateDevices> deviceToRemove = new List<DuplicateDevices>();
                            foreach (DuplicateDevices duplicate in this.duplicateDevices)
                            {
                                if (duplicate.GetIPAddress() == selectedDevice.IpAddress && duplicate.GetUrnUuid() == selectedDevice.UrnUuid)
                                {
                                    deviceToRemove.Add(duplicate);
                                }
                            }
                            bool addNew = duplicateDeviceAfter != null;
                            foreach (DuplicateDevices ips in this.duplicateDevices)
                            {
                                if (addNew && ips.GetIPAddress() == duplicateDeviceAfter.GetIPAddress() && ips.GetUrnUuid() == duplicateDeviceAfter.GetUrnUuid())
                                {
                                    addNew = false;
                                    break;
                                }
                            }
                            if (addNew)
                            {
                                this.duplicateDevices.Add(duplicateDeviceAfter);
                            }
                            if (deviceToRemove.Count > 0)
                            {
                                foreach (DuplicateDevices ips in deviceToRemove)
                                {
                                    this.duplicateDevices.Remove(ips);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in this bookkeeping is traced and swallowed, so the
                            // address updates above are kept.
                            System.Diagnostics.Trace.WriteLine(e.ToString());
                        }
                    }
                    // These branches are exclusive. A rebooting device is marked not found so a
                    // later search can pick it up again. A dialog that produced a different Device
                    // object swaps the found flags and adds the new object. Otherwise only a
                    // changed IP address is copied over.
                    if (resetRequired)
                    {
                        selectedDevice.FoundOnLatestSearch = false;
                        ignoreNewDevice = false;

                        if (String.IsNullOrEmpty(ipAddress) == false
                            && NetUtilities.CompareIPAddress(ipAddress, selectedDevice.IpAddress) != 0)
                        {
                            selectedDevice.IpAddress = ipAddress;
                        }
                    }
                    else if (deviceAfter != null && !ReferenceEquals(deviceAfter, selectedDevice))
                    {
                        selectedDevice.FoundOnLatestSearch = false;
                        deviceAfter.FoundOnLatestSearch = true;

                        // ignoreNewDevice is set to true only on this path, where deviceAfter has
                        // already been added here; the finally block passes it to
                        // DelayedUpdateList.
                        AddNewDevicePostponeDisplayUpdate(deviceAfter, true);
                        ignoreNewDevice = true;

                    }
                    else if (String.IsNullOrEmpty(ipAddress) == false 
                            && NetUtilities.CompareIPAddress(ipAddress, selectedDevice.IpAddress) != 0)
                    {
                        selectedDevice.IpAddress = ipAddress;
                        selectedDevice.FoundOnLatestSearch = true;
                        ignoreNewDevice = false;
                    }

                }
                else
                {
                    MessageBox.Show(DiscoveryTool.Properties.Resources.CONFIGURE_OFFLINE_IP, DiscoveryTool.Properties.Resources.CONFIGURE_OFFLINE_IP_TITLE);
                }
                return;
            }
            catch (System.Exception exception)
            {
                // Errors are reported rather than rethrown, and the finally block still resumes
                // queue processing.
                DiagnosticHelper.ReportException(exception, "configuring the network settings");
            }
            finally
            {
                DelayedUpdateList(ignoreNewDevice);
                this.deviceControl.RestartQueueProcessing(true);
            }
        }
    }
}
