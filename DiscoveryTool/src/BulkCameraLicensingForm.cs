/*
 * Shows a dialog that lists the devices handed to it, probes each one over HTTP to learn whether
 * it can take an analytics license and which licenses it already holds, and lets the user write a
 * license request XML file for the supported ones. The constructor starts
 * backgroundWorker_AddDevice, whose AddNewDeviceToViewList runs a chain of probes per device
 * (supported commands, then analytics engines, then license status), stores the findings on the
 * Device, and marshals a row into the list view with Invoke. Rows go into a supported or an
 * unsupported group; unsupported rows are grayed and cannot stay selected. The Generate button
 * runs bgWorker_GenerateLicenseRequest, which asks for a file name, writes one camera element per
 * supported row that passes validation, deletes the file if none was written, then closes this
 * form and opens a summary form. The form's fields carry state between these steps: iAPIDevices,
 * allSupportedDevices, groupTables, isGroupCreated and wait_thread.
 */
using TORLEVO.Enterprise;
using IPAddressControlLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;


namespace DiscoveryTool
{
    public partial class BulkCameraLicensingForm : Form
    {
        #region Constructors
        public BulkCameraLicensingForm(List<Device> pDevicesList, bool isDebugModeOn)
        {
            // The device list and the master credentials must be stored before
            // GroupSelectedDevices starts the worker that reads them, and SetupImageList must
            // follow InitializeComponent because it attaches the image list to the
            // designer-created list view.
            isInDebugMode = isDebugModeOn;
            devicesList = pDevicesList;
            InitializeComponent();
            // The credentials are read once here; every probe below uses these fields, so a later
            // change to DeviceControl.MasterUsername or MasterPassword while the form is open has
            // no effect on it.
            masterUserName = DeviceControl.MasterUsername;
            masterPassword = DeviceControl.MasterPassword;
            SetupGUI();
            SetupImageList();
            // Mono: Invoke throws until the handle exists, and the worker then added the rows on its
            // own thread, drawing (libgdiplus) beside the UI thread; the handle is made first.
            IntPtr handle = this.Handle;
            // This runs last, once the handle exists, so that the worker's Invoke calls into this
            // form can succeed.
            GroupSelectedDevices();
        }

        #endregion
        #region Private Members
        /// <summary>
        /// Only enables the Generate button. It is called again on each selection change, so the
        /// button stays enabled whatever is selected.
        /// </summary>
        private void SetupGUI()
        {
            btn_GenerateLRF.Enabled = true;
        }

        /// <summary>
        /// The IsBusy check keeps a second call from starting the worker twice. The wait dialog
        /// gets the worker and is shown modally on its own thread, so it runs its own message loop
        /// and does not block this form's UI thread.
        /// </summary>
        private void GroupSelectedDevices()
        {
            if (!backgroundWorker_AddDevice.IsBusy)
            {
                backgroundWorker_AddDevice.RunWorkerAsync();
                // The thread is kept in wait_thread so that AbortThreads can stop it when the user
                // cancels or after a request file is generated.
                wait_thread = new Thread(new ThreadStart(() =>
                {
                    WaitForDeviceListToLoad waitForm = new WaitForDeviceListToLoad(Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_TITLE, Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_DESCRIPTION, backgroundWorker_AddDevice);
                    waitForm.StartPosition = FormStartPosition.CenterParent;
                    waitForm.ShowDialog();
                }));
                // As a background thread it does not keep the process alive if the application
                // exits while the dialog is still open.
                wait_thread.IsBackground = true;
                wait_thread.Start();
            }
        }

        /// <summary>
        /// First probe of the chain. Only iAPI3 devices are probed; any other device is left with
        /// whatever License_Supported it already had. The digest request built here targets the
        /// License CGI with the Explain action, and the same object is retargeted and reused by the
        /// later steps. Any exception is traced and ends the chain for this device without marking
        /// it unsupported.
        /// </summary>
        private void QuerySupportedDevices(Device incomingDevice)
        {
            IAPIManager.CustomDigestAuth digestReq = new IAPIManager.CustomDigestAuth(IAPIManager.CgiType.License, IAPIManager.ActionType.Explain, incomingDevice, (string[])null);
            try
            {
                if (incomingDevice.IAPIVersion == IAPIType.iAPI3)
                {
                    string command = "supportedDevices";
                    string result = "";
                    // Credentials rule, shared by all three probes: DefaultCredentials devices get
                    // the default pair, while Master and Unknown devices get the master pair.
                    // Digest devices go through CustomDigestAuth; all others go through
                    // IAPIManager.HTTPReadRequest with a command name.
                    if (incomingDevice.CredentialsType == CredentialsType.DefaultCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(DEFAULT_USERNAME, DEFAULT_PASSWORD);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, DEFAULT_USERNAME, DEFAULT_PASSWORD, out result, -1);
                        }
                    }
                    else if (incomingDevice.CredentialsType == CredentialsType.MasterCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, masterUserName, masterPassword, out result, -1);
                        }
                    }
                    else if (incomingDevice.CredentialsType == CredentialsType.UnknownCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, masterUserName, masterPassword, out result, -1);
                        }
                        // A non-empty answer to the master pair promotes an Unknown device to
                        // MasterCredentials, so the later probes take the master branch directly.
                        // An empty string is treated as no answer.
                        if (result != "")
                        {
                            incomingDevice.CredentialsType = CredentialsType.MasterCredentials;
                        }
                    }
                    // If CredentialsType matched none of the three branches, result is still empty
                    // here and the device ends up unsupported.
                    checkForDownloadCommand(digestReq, incomingDevice, result);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// The device moves on to the analytics probe only when the explain response contains the
        /// text "Download". A null or empty response, or one without that text, marks it
        /// unsupported.
        /// </summary>
        private void checkForDownloadCommand(IAPIManager.CustomDigestAuth digestReq, Device dev, string result)
        {
            if (!string.IsNullOrEmpty(result) && result.Contains("Download"))
            {
                QueryDeviceForAnalyticsEngines(digestReq, dev);
                return;
            }
            unsupportedDevice(dev);
        }

        /// <summary>
        /// Second probe: the same digest object is switched to the Analytics CGI while its action
        /// stays Explain. It uses the same credential rule as QuerySupportedDevices but has no iAPI
        /// version check, since it is only reached from that method's iAPI3 branch.
        /// </summary>
        private void QueryDeviceForAnalyticsEngines(IAPIManager.CustomDigestAuth digestReq, Device dev)
        {
            string command = "analyticsCMD";
            string result = "";
            digestReq.UpdateCgiType(IAPIManager.CgiType.Analytics);
            try
            {
                if (dev.CredentialsType == CredentialsType.MasterCredentials)
                {
                    if (dev.Authentication == Authentication.Digest)
                    {
                        result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                    }
                    else
                    {
                        iAPIManager.HTTPReadRequest(dev, command, masterUserName, masterPassword, out result, -1);
                    }
                }
                else if (dev.CredentialsType == CredentialsType.DefaultCredentials)
                {
                    if (dev.Authentication == Authentication.Digest)
                    {
                        result = digestReq.CreateCustomGetDigestHttpReq(DEFAULT_USERNAME, DEFAULT_PASSWORD);
                    }
                    else
                    {
                        iAPIManager.HTTPReadRequest(dev, command, DEFAULT_USERNAME, DEFAULT_PASSWORD, out result, -1);
                    }
                }
                else if (dev.CredentialsType == CredentialsType.UnknownCredentials)
                {
                    if (dev.Authentication == Authentication.Digest)
                    {
                        result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                    }
                    else
                    {
                        iAPIManager.HTTPReadRequest(dev, command, masterUserName, masterPassword, out result, -1);
                    }
                    if (result != "")
                    {
                        dev.CredentialsType = CredentialsType.MasterCredentials;
                    }
                }
                // Runs inside the try, so an exception raised while evaluating the result is also
                // caught and traced here.
                checkAnalyticsEngine(digestReq, dev, result);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("QueryDeviceForEdgeAnalytics() Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// The device counts as supported if the response names either engine. License_Supported is
        /// set before the license status is requested, so the row lands in the supported group even
        /// if that last request fails or returns nothing.
        /// </summary>
        private void checkAnalyticsEngine(IAPIManager.CustomDigestAuth digestReq, Device device, string result)
        {
            string objectTrackingEngine = "ObjectTrackingEngineV1";
            string faceDetectionEngine = "FaceDetectionConfigV1";
            if (!string.IsNullOrEmpty(result))
            {
                if (result.Contains(objectTrackingEngine) || result.Contains(faceDetectionEngine))
                {
                    device.License_Supported = true;
                    RequestLicenseInformation(digestReq, device);
                    return;
                }
            }
            unsupportedDevice(device);
        }

        /// <summary>
        /// Third probe: the digest object is switched back to the License CGI with the Status
        /// action. The response is parsed by getLicenseProperties, which fills the device's license
        /// lists, and the parsed lists are then traced.
        /// </summary>
        private void RequestLicenseInformation(IAPIManager.CustomDigestAuth digestReq, Device incomingDevice)
        {
            string command = "licenseStatus";
            string result = "";
            digestReq.UpdateCgiType(IAPIManager.CgiType.License);
            digestReq.UpdateActionType(IAPIManager.ActionType.Status);
            try
            {
                if (incomingDevice.IAPIVersion == IAPIType.iAPI3)
                {
                    if (incomingDevice.CredentialsType == CredentialsType.DefaultCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(DEFAULT_USERNAME, DEFAULT_PASSWORD);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, DEFAULT_USERNAME, DEFAULT_PASSWORD, out result, -1);
                        }
                    }
                    else if (incomingDevice.CredentialsType == CredentialsType.MasterCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, masterUserName, masterPassword, out result, -1);
                        }
                    }
                    else if (incomingDevice.CredentialsType == CredentialsType.UnknownCredentials)
                    {
                        if (incomingDevice.Authentication == Authentication.Digest)
                        {
                            result = digestReq.CreateCustomGetDigestHttpReq(masterUserName, masterPassword);
                        }
                        else
                        {
                            iAPIManager.HTTPReadRequest(incomingDevice, command, masterUserName, masterPassword, out result, -1);
                        }
                        if (result != "")
                        {
                            incomingDevice.CredentialsType = CredentialsType.MasterCredentials;
                        }
                    }
                    getLicenseProperties(incomingDevice, result);
                    Trace.WriteLine("Device License Information: " + incomingDevice.IpAddress + "\nLicense Type: " + string.Join(", ", incomingDevice.License_LicenseType) + "\tLicense Expiry: " + string.Join(", ", incomingDevice.License_ExpiryDate));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Parses the license status text as a series of records, taking the first "uuid", "name",
        /// "expirydate" and "max_instances" key in each pass and then cutting the text past that
        /// max_instances so the next pass sees the next record. The offsets are the key length plus
        /// one separator character. For example, in
        /// "uuid=abc,name=X,expirydate=unlimited,max_instances=1" the uuid is at 0 and the name at
        /// 9, so the uuid is Substring(5, 9-1-5) = "abc". The expiry is at 16, so the name runs
        /// from 14 to before 15 and comes out as "X". The expiry is Substring(27, 10) =
        /// "unlimited,", and the remaining text is cut from 37+13.
        /// </summary>
        private void getLicenseProperties(Device dev, string result)
        {
            string expiryKey = "expirydate";
            string nameKey = "name";
            string maxInstancesKey = "max_instances";
            string uuidKey = "uuid";
            int expiryValueOffset = 11;
            int expiryIndex = 0;
            int nameValueOffset = 5;
            int nameIndex = 0;
            int uuidValueOffset = 5;
            int uuidIndex = 0;
            List<string> licenseUuids = new List<string>();
            // Both lists are cleared first so that probing the same device again replaces its
            // earlier results instead of appending to them.
            dev.License_ExpiryDate.Clear();
            dev.License_LicenseType.Clear();
            if (!string.IsNullOrEmpty(result))
            {
                if (result.Contains(expiryKey) || result.Contains(nameKey))
                {
                    bool done = false;
                    string value = "";
                    do
                    {
                        if (result.Contains(nameKey))
                        {
                            int maxInstancesIndex = 0;
                            if (result.Contains(expiryKey))
                            {
                                expiryIndex = result.IndexOf(expiryKey);
                                maxInstancesIndex = result.IndexOf(maxInstancesKey);
                                // The expiry value is always read as exactly 10 characters after
                                // "expirydate=". The marker "unlimited," is also 10 characters
                                // long, so it matches here and is replaced by the localized
                                // full-suite expiry text.
                                value = result.Substring(expiryIndex + expiryValueOffset, 10);
                                if (value != null && value.Equals("unlimited,"))
                                {
                                    value = Properties.Resources.BULK_LICENSE_FORM_FULL_SUITE_LICENCE_EXPIRY;
                                }
                                dev.License_ExpiryDate.Add(value);
                            }
                            nameIndex = result.IndexOf(nameKey);
                            int nameLength = 0;
                            for (int i = nameIndex + nameValueOffset; i < expiryIndex - 1; i++)
                            {
                                if (!result[i].Equals("="))
                                {
                                    nameLength++;
                                }
                            }
                            // The name runs from just after "name=" to one character before
                            // "expirydate", so it depends on name coming before expirydate with a
                            // single separator between them.
                            value = result.Substring(nameIndex + nameValueOffset, nameLength);
                            dev.License_LicenseType.Add(value);
                            uuidIndex = result.IndexOf(uuidKey);
                            // The uuid spans from just after "uuid=" to one character before
                            // "name", so uuid must come before name in each record.
                            value = result.Substring(uuidIndex + uuidValueOffset, nameIndex - 1 - (uuidIndex + uuidValueOffset));
                            licenseUuids.Add(value);
                            // Drops everything up to the end of this record's max_instances key,
                            // so the next pass finds the following record's keys first.
                            result = result.Substring(maxInstancesIndex + maxInstancesKey.Length);
                        }
                        else
                        {
                            // The loop ends once no "name" key is left. The collected uuids then
                            // decide License_Licensed; in any case that sets nothing below,
                            // License_Licensed keeps whatever value it had before this call.
                            done = true;
                            // With more than three licenses, the list is searched from the end for
                            // the full-suite uuid. Its position is stored in
                            // License_Full_Suite_Index, which AddDeviceToListView uses to pick the
                            // entry of License_ExpiryDate to show, so it lines up only when each
                            // record had an expiry.
                            if (licenseUuids.Count > 3)
                            {
                                bool fullSuiteFound = false;
                                for (int i = licenseUuids.Count - 1; i >= 0; i--)
                                {
                                    if (licenseUuids.ElementAt<string>(i) == FULL_SUITE_LICENSE_UUID)
                                    {
                                        fullSuiteFound = true;
                                        dev.License_Full_Suite_Index = i;
                                        break;
                                    }
                                }
                                if (fullSuiteFound)
                                {
                                    dev.License_Licensed = Properties.Resources.BULK_LICENSE_FORM_FULL_SUITE_LICENSE;
                                }
                            }
                            else
                            {
                                // With three or fewer licenses, the uuids listed in
                                // DEFAULT_LICENSE_UUIDS are removed; if none remain, the device is
                                // shown with an empty license cell. The loop walks backwards so
                                // RemoveAt does not shift entries it has yet to check.
                                for (int i = licenseUuids.Count - 1; i >= 0; i--)
                                {
                                    string licenseUuid = licenseUuids.ElementAt<string>(i);
                                    foreach (string defaultUuid in DEFAULT_LICENSE_UUIDS)
                                    {
                                        if (licenseUuid == defaultUuid)
                                        {
                                            licenseUuids.RemoveAt(i);
                                            break;
                                        }
                                    }
                                }
                                if (licenseUuids.Count == 0)
                                {
                                    dev.License_Licensed = "";
                                }
                            }
                        }
                    } while (!done);
                    return;
                }
            }
            // For an empty response, or one with neither key, the device shows as unlicensed and
            // gets a "-" placeholder in each list. The trace and the XML writer therefore see one
            // entry, and the XML gets a license name of "-".
            dev.License_Licensed = "";
            dev.License_LicenseType.Add("-");
            dev.License_ExpiryDate.Add("-");
        }

        private void unsupportedDevice(Device dev)
        {
            dev.License_Supported = false;
        }

        /// <summary>
        /// Runs on the worker thread and probes devices one at a time in list order, so each row
        /// appears only after its device's probes finish. Devices flagged IsInsightCamera skip all
        /// probes and are treated as supported, with whatever license lists they already carry.
        /// </summary>
        public void AddNewDeviceToViewList()
        {
            foreach(Device device in devicesList)
            {
                if (device.IsInsightCamera==false)
                {
                    QuerySupportedDevices(device);
                }
                else
                {
                    device.License_Supported = true;
                }
                // Every device gets an iAPIDevice wrapper. Its IPv6 address is normalized before
                // it is traced and stored, and iAPIDevices is later searched by UrnUuid when the
                // request file is written.
                iAPIDevice cdev = new iAPIDevice(device);
                ValidateIPAddress(cdev);
                Trace.WriteLine("New Device Added: " + cdev.IPAddress + " - " + cdev.CredentialsType.ToString() + " - ForceHttpProtocol: " + cdev.ForceHttpProtocol.ToString());
                iAPIDevices.Add(cdev);
                if (cdev != null)
                {
                    try
                    {
                        // List view changes are marshalled to the UI thread. isGroupCreated is set
                        // after the first row, so the group tables are built only once. If Invoke
                        // throws, the row is added directly from the worker thread instead.
                        Invoke(new Action(() =>
                        {
                            AddDeviceToListView(cdev);
                            isGroupCreated = true;                            
                        }));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Exception Error: " + ex.ToString());
                        AddDeviceToListView(cdev);
                        isGroupCreated = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rows are matched to devices by UrnUuid, kept in each item's Tag. An existing row has
        /// only its changed cells rewritten; a device not yet shown gets a new row, which is
        /// grouped by SetGroups. Both paths end by recoloring the row from its group.
        /// </summary>
        private void AddDeviceToListView(iAPIDevice dev)
        {
            if (dev == null)
            {
                Dbg.ErrorTrace("ArgumentNullException: dev");
                return;
            }
            //Look for existing (matching) device
            ListViewItem item = FindListViewItem(dev.UrnUuid);
            if (item != null)
            {
                //Device already exists in view. Update the existing item.
                int imageIndex = GetImageIndex(dev);
                string shortIpv4Address = ShortIPAddress(dev.IPAddress);
                string toolTipText = GetTooltip(dev);
                if (string.Compare(item.SubItems[NAMECOLUMNINDEX].Text, dev.DeviceName) != 0)
                {
                    item.SubItems[NAMECOLUMNINDEX].Text = dev.DeviceName;
                }
                if (string.Compare(item.SubItems[IPADDRESSCOLUMNINDEX].Text, shortIpv4Address) != 0)
                {
                    item.SubItems[IPADDRESSCOLUMNINDEX].Text = shortIpv4Address;
                }
                if (string.Compare(item.SubItems[HOSTIDCOLUMNINDEX].Text, dev.MacAddress) != 0)
                {
                    item.SubItems[HOSTIDCOLUMNINDEX].Text = dev.MacAddress;
                }
                
                if (string.Compare(item.SubItems[LICENSETYPECOLUMNINDEX].Text, dev.License_Licensed) != 0)
                    {
                        item.SubItems[LICENSETYPECOLUMNINDEX].Text = dev.License_Licensed;
                    }

                // The expiry cell is filled only for licensed devices and shows the expiry at
                // License_Full_Suite_Index; otherwise it is blanked.
                if (!string.IsNullOrEmpty(dev.License_Licensed))
                {
                    if (string.Compare(item.SubItems[EXPIRYDATECOLUMNINDEX].Text, dev.License_ExpiryDate.ElementAt<string>(dev.License_Full_Suite_Index).ToString()) != 0)
                    {
                        item.SubItems[EXPIRYDATECOLUMNINDEX].Text = dev.License_ExpiryDate.ElementAt<string>(dev.License_Full_Suite_Index).ToString();
                    }
                }
                else
                {
                    item.SubItems[EXPIRYDATECOLUMNINDEX].Text = "";
                }


                if (item.ImageIndex != imageIndex)
                {
                    item.ImageIndex = imageIndex;
                }
                if (string.Compare(item.ToolTipText, toolTipText) != 0)
                {
                    item.ToolTipText = toolTipText;
                }
            }
            else
            {
                //Device not in view, add new view item.
                item = new ListViewItem();
                item.ImageIndex = GetImageIndex(dev);
                item.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.DeviceName));
                item.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, ShortIPAddress(dev.IPAddress)));
                item.SubItems.Insert(HOSTIDCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.MacAddress));
                item.SubItems.Insert(LICENSETYPECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.License_Licensed));
                if (!string.IsNullOrEmpty(dev.License_Licensed))
                {
                    item.SubItems.Insert(EXPIRYDATECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.License_ExpiryDate.ElementAt<string>(dev.License_Full_Suite_Index).ToString()));
                }
                else
                {
                    item.SubItems.Insert(EXPIRYDATECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, ""));
                }                
                item.Tag = dev.UrnUuid;
                item.ToolTipText = GetTooltip(dev);
                DeviceListViewCollection.Items.Add(item);
                // The group tables are built on the first new row while isGroupCreated is still
                // false: one table per column, though SetGroups reads only column 0.
                if (!isGroupCreated)
                {
                    groupTables = new Hashtable[DeviceListViewCollection.Columns.Count];
                    for (int i = 0; i < DeviceListViewCollection.Columns.Count; i++)
                    {
                        groupTables[i] = CreateGroupsTable(i);
                    }
                }
                // Grouping must follow Items.Add and come before SetListViewItemColor, which reads
                // item.Group.Header.
                SetGroups(0, dev, item);
            }
            SetListViewItemColor(item, dev);
        }

        private int GetImageIndex(iAPIDevice dev)
        {

            // The status icon is the only image source for a row, so the image index always comes
            // from the password icon state.
            return GetStatusImageIndex(dev);

        }

        /// <summary>
        /// Maps the icon state to an index in devicesImageList, whose order is set in
        /// SetupImageList (0 green, 1 ember, 2 red, 3 white). DefaultIcon therefore shows red,
        /// StrongIcon green, WeakIcon ember and UnknownIcon white; any other value falls back to 0.
        /// </summary>
        private int GetStatusImageIndex(iAPIDevice dev)
        {
            int imageIndex = 0;
            switch (dev.IconsType)
            {
                case IconsType.DefaultIcon:
                    imageIndex = 2;
                    break;
                case IconsType.StrongIcon:
                    imageIndex = 0;
                    break;
                case IconsType.WeakIcon:
                    imageIndex = 1;
                    break;
                case IconsType.UnknownIcon:
                    imageIndex = 3;
                    break;
            }
            return imageIndex;
        }
        /// <summary>
        /// Matching ignores case because both sides are upper-cased. A null or empty key throws
        /// inside the try and returns null, and so does an exception on any row, such as a null
        /// Tag. A null result makes AddDeviceToListView add a new row.
        /// </summary>
        private ListViewItem FindListViewItem(string urnuuid)
        {
            try
            {
                if (string.IsNullOrEmpty(urnuuid))
                {
                    throw new ArgumentNullException("urnuuid");
                }
                else
                {
                    urnuuid = urnuuid.ToUpperInvariant();
                    for (int i = 0; i <= DeviceListViewCollection.Items.Count - 1; i++)
                    {
                        string itemUrnUuid = DeviceListViewCollection.Items[i].Tag.ToString().ToUpperInvariant();
                        if (itemUrnUuid != null && itemUrnUuid.Equals(urnuuid))
                        {
                            return DeviceListViewCollection.Items[i];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception error: " + e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Rows in the supported group are drawn black and all others gray. item.Group must already
        /// be set, since its Header is read without a null check.
        /// </summary>
        private void SetListViewItemColor(ListViewItem item, iAPIDevice device)
        {
            if (device != null && item != null)
            {
                Color black = Color.Black;
                Color gray = Color.Gray;
                if (item.Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED))
                {
                    item.ForeColor = black;
                }
                else
                {
                    item.ForeColor = gray;
                }
            }
        }

        /// <summary>
        /// In Details view, which the designer sets, the tooltip starts with the status text; in
        /// other views it lists name, IP address and model. Lines are then added when
        /// DiscoveryHelper.IsRalraViaDevice is false, when the device is not visible from the NIC,
        /// and for the password icon state.
        /// </summary>
        private string GetTooltip(iAPIDevice dev)
        {
            string tip = "";
            if (dev == null)
            {
                return Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }
            if (View.Details == DeviceListViewCollection.View)
            {
                tip = GetStatusTooltip(dev);
            }
            else
            {
                tip += string.Format(Properties.Resources.TOOLTIP_NAME_FORMAT, dev.DeviceName) + Environment.NewLine;
                tip += string.Format(Properties.Resources.TOOLTIP_IP_ADDRESS_FORMAT, dev.IPAddress) + Environment.NewLine;
                tip += string.Format(Properties.Resources.TOOLTIP_MODEL_FORMAT, dev.Model);
            }
            if (!DiscoveryHelper.IsRalraViaDevice(dev.UrnUuid))
            {
                tip += Environment.NewLine;
                tip += Properties.Resources.TOOLTIP_NOT_CALRANIA;
            }
            if (!dev.IsVisibleFromNic)
            {
                tip = Properties.Resources.TOOLTIP_IP_FOREIGN_SUBNET + Environment.NewLine + tip;
            }
            tip += Environment.NewLine;
            // The icon state name loses its last four characters, so "StrongIcon" becomes
            // "Strong"; this relies on every IconsType name ending in those four letters.
            tip += Properties.Resources.ICONS_TOOLTIP_PASSWORD + " " + dev.IconsType.ToString().Substring(0, dev.IconsType.ToString().Length - 4);
                
            // Resource strings may hold a literal backslash-t sequence; this replaces it with a
            // real tab.
            return tip.Replace("\\t", "\t");
        }

        /// <summary>
        /// Status values not listed here give an empty tooltip. An online device not found in the
        /// latest search gets the device-not-found text, and an online one with a security type
        /// other than None gets the security variant.
        /// </summary>
        private string GetStatusTooltip(iAPIDevice dev)
        {
            string tip = "";
            if (dev == null)
            {
                return Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
            }
            switch (dev.CurrentStatus)
            {
                case DeviceStatus.DeviceConflict:
                case DeviceStatus.WsDiscoveryConflict:
                    tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_CONFLICTED;
                    break;
                case DeviceStatus.Offline:
                    tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_OFFLINE;
                    break;
                case DeviceStatus.UpgradingFirmware:
                    tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_UPGRADING_FIRMWARE;
                    break;
                case DeviceStatus.Online:
                    if (dev.FoundOnLatestSearch)
                    {
                        if (SecurityType.None == dev.SecurityType)
                        {
                            tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_ONLINE;
                        }
                        else
                        {
                            tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_ONLINE_SECURITY;
                        }
                    }
                    else
                    {
                        tip = DiscoveryTool.Properties.Resources.LIST_TOOLTIP_DEVICE_NOT_FOUND;
                    }
                    break;
            }
            return tip;
        }
        /// <summary>
        /// The list shows this short form of the address; ListViewItemComparer converts it back to
        /// the long form before comparing.
        /// </summary>
        private static string ShortIPAddress(string ipAddress)
        {
            return NetUtilities.ShortFormIPAddress(ipAddress);
        }

        /// <summary>
        /// Builds two groups keyed by their header text. SetGroups looks groups up by that text,
        /// and other code compares Header or ToString() with the same resource strings, so the two
        /// headers must stay distinct. The column argument does not change the result.
        /// </summary>
        private Hashtable CreateGroupsTable(int column)
        {
            return new Hashtable
        {
             {Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED,
                new ListViewGroup(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED,HorizontalAlignment.Left)}
        ,
             {Properties.Resources.BULK_LICENSING_GROUP_UNSUPPORTED,
                new ListViewGroup(Properties.Resources.BULK_LICENSING_GROUP_UNSUPPORTED,HorizontalAlignment.Left)}
        };
        }
        /// <summary>
        /// The list's groups are cleared and re-added from the same objects in groupTables on each
        /// call, sorted by header in the list's current Sorting order. The new item is then placed
        /// by License_Supported.
        /// </summary>
        private void SetGroups(int column, iAPIDevice dev, ListViewItem item)
        {
            DeviceListViewCollection.Groups.Clear();
            Hashtable groups = groupTables[column];
            ListViewGroup[] groupsArray = new ListViewGroup[groups.Count];
            groups.Values.CopyTo(groupsArray, 0);
            Array.Sort(groupsArray, new ListViewGroupSorter(DeviceListViewCollection.Sorting));
            DeviceListViewCollection.Groups.AddRange(groupsArray);

                if (dev.License_Supported)
                {
                    item.Group = (ListViewGroup)groups[Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED];
                }
                else
                {
                    item.Group = (ListViewGroup)groups[Properties.Resources.BULK_LICENSING_GROUP_UNSUPPORTED];
                }

            // Unsupported rows get a fixed tooltip that replaces the one AddDeviceToListView set
            // just before.
            if (item.Group == (ListViewGroup)groups[Properties.Resources.BULK_LICENSING_GROUP_UNSUPPORTED])
            {
                item.ToolTipText = string.Format(Properties.Resources.BULK_CONFIGURATION_UNSUPPORTED_GROUP_TOOLTIP, Environment.NewLine);
            }
        }
        public void ValidateIPAddress(iAPIDevice device)
        {
            string ipAddress = device.IPAddress;
            string ipv6Address = "[{0}]:80";
            if (ipAddress.Split(new char[] { ':' }).Length > 2)
            {
                try
                {
                    string devIpAddress = device.IPAddress;
                    if (devIpAddress.Contains("%"))
                    {
                        int suffixSeparatorIndex = devIpAddress.IndexOf("%");
                        device.IPAddress = string.Format(ipv6Address, devIpAddress.Substring(0, suffixSeparatorIndex));
                    }
                    else
                    {
                        device.IPAddress = string.Format(ipv6Address, device.IPAddress);
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write("Exception Error: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// The order of the Add calls fixes the indices that GetStatusImageIndex returns. A failure
        /// is reported through DiagnosticHelper and does not stop the form from opening.
        /// </summary>
        private void SetupImageList()
        {
            try
            {
                Image okIcon = Properties.Resources.PasswordCheck_Green;
                Image warningIcon = Properties.Resources.PasswordCheck_Ember;
                Image failedIcon = Properties.Resources.PasswordCheck_Red;
                Image undefinedIcon = Properties.Resources.PasswordCheck_White;
                devicesImageList.Images.Add(okIcon);
                devicesImageList.Images.Add(warningIcon);
                devicesImageList.Images.Add(failedIcon);
                devicesImageList.Images.Add(undefinedIcon);
                Size imageSize = new Size(42, 24);
                devicesImageList.ImageSize = imageSize;
                DeviceListViewCollection.SmallImageList = devicesImageList;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "setting up list");
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// The wait dialog thread is stopped first. Setting DialogResult then closes this form when
        /// it is shown modally.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            AbortThreads();
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Group.ToString() returns the group header, which is compared with the supported header.
        /// The first supported row starts the worker, and IsBusy keeps later supported rows from
        /// starting it again. With no supported row, a message is shown instead.
        /// </summary>
        private void btn_GenerateLRF_Click(object sender, EventArgs e)
        {
            try
            {

                bool supportedDeviceFound = false;
                for (int i = 0; i < DeviceListViewCollection.Items.Count; i++)
                {
                    if (DeviceListViewCollection.Items[i].Group.ToString() == Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED)
                    {
                        supportedDeviceFound = true;
                        if (!bgWorker_GenerateLicenseRequest.IsBusy)
                        {
                            bgWorker_GenerateLicenseRequest.RunWorkerAsync();
                        }
                    }
                }
                if (!supportedDeviceFound)
                {
                    MessageBox.Show(Properties.Resources.BULK_LICENSING_NO_SUPPORTED_DEVICES_DESC, Properties.Resources.BULK_LICENSING_NO_SUPPORTED_DEVICES_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                
            }
            catch(Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// The first click on a column sorts it ascending; clicking the same column again flips the
        /// order. The arrow marker is removed from the previous header and added to the current
        /// one. Redraw is suspended around the sort so the rows do not repaint one by one.
        /// </summary>
        private void DevicesListViewCollection_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            lock (DeviceListViewCollection)
            {
                Dbg.DebugTrace("devicesListView.SuspendLayout()");
                DrawingControl.SuspendDrawing(DeviceListViewCollection);
                if (e.Column != sortColumn)
                {
                    //Clear last sort column type
                    if (0 <= sortColumn)
                    {
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text.Replace(sortUpMarker, "").Replace(sortDnMarker, "");
                    }
                    //Set new column
                    sortColumn = e.Column;
                    DeviceListViewCollection.Sorting = SortOrder.Ascending;
                    DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + (sortUpMarker);
                }
                else
                {
                    //Clear last sort column type
                    if (0 <= sortColumn)
                    {
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text.Replace(sortUpMarker, "").Replace(sortDnMarker, "");
                    }
                    //Flip sort ordering
                    if (DeviceListViewCollection.Sorting == SortOrder.Ascending)
                    {
                        DeviceListViewCollection.Sorting = SortOrder.Descending;
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + (sortDnMarker);
                    }
                    else
                    {
                        DeviceListViewCollection.Sorting = SortOrder.Ascending;
                        DeviceListViewCollection.Columns[sortColumn].Text = DeviceListViewCollection.Columns[sortColumn].Text + (sortUpMarker);
                    }
                }

                // A fresh comparer is built for the clicked column and the new order. Sort()
                // applies it, and ResumeDrawing then repaints once.
                DeviceListViewCollection.ListViewItemSorter = new ListViewItemComparer(e.Column, DeviceListViewCollection.Sorting);
                DeviceListViewCollection.Sort();
                DrawingControl.ResumeDrawing(DeviceListViewCollection);
                Dbg.DebugTrace("DeviceListViewCollection.ResumeLayout()");
            }
        }

        private void BackgroudThread()
        {
            AddNewDeviceToViewList();
        }
        /// <summary>
        /// Runs on a thread-pool thread, which is why AddNewDeviceToViewList has to Invoke to touch
        /// the list view.
        /// </summary>
        private void backgroundWorker_AddDevice_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroudThread();
        }

        /// <summary>
        /// Exceptions from generation are traced here, so they do not reach the worker's completion
        /// result.
        /// </summary>
        private void bgWorker_GenerateLicenseRequest_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                generateLicenseRequestXML();
            }
            catch(Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Rows in the unsupported group are deselected as soon as they are picked. With
        /// MultiSelect off, at most one row is affected.
        /// </summary>
        private void DeviceListViewCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                //invoke selected index change setupgui
                SetupGUI();
                foreach (ListViewItem item in DeviceListViewCollection.SelectedItems)
                {
                    if (item != null && item.Group.Header.Equals(Properties.Resources.BULK_LICENSING_GROUP_UNSUPPORTED))
                    {
                        item.Selected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the generation worker. The save dialog is shown through Invoke, which blocks
        /// this thread until the dialog closes. Only when the user confirms is the file written,
        /// possibly deleted, and this form replaced by the summary form; cancelling the dialog
        /// leaves the form open and writes nothing.
        /// </summary>
        private void generateLicenseRequestXML()
        {
            bool showCompletedLRFForm = false;
            bool deleteXMLFile = true;
            bool canBeGenerated = true;
            string saveName = "";
            productCodes = DiscoveryHelper.getSupportedProductCodes();
            iAPIDevice supportedDevice = new iAPIDevice();
            iAPIDevice dev = new iAPIDevice();
            SaveLicenseRequestForm saveLicense = new SaveLicenseRequestForm();
            Invoke(new Action(() =>
            {
                saveLicense.StartPosition = FormStartPosition.CenterParent;
                saveLicense.ShowDialog(this);
            }));
            if (saveLicense.DialogResult == DialogResult.OK)
            {
                showCompletedLRFForm = true;
                saveName = saveLicense.GetLicenseName();
                // ".xml" is appended only when the name does not already contain it anywhere, so a
                // name such as "a.xml.bak" is kept as typed.
                if (!saveName.Contains(".xml"))
                {
                    saveName += ".xml";
                }

                XmlWriterSettings settings = new XmlWriterSettings();
                // XmlWriter.Create opens the file at saveName; a name without a directory is
                // resolved against the current working directory.
                XmlWriter writer = XmlWriter.Create(saveName, settings);
                writer.WriteStartDocument();
                writer.WriteComment("License Request file - generated by Bulk Camera Licensing Tool");
                writer.WriteStartElement("license_request");
                writer.WriteAttributeString("version", "2.1");
                // The rows are read inside the list view's Invoke, on the UI thread, and the
                // camera elements are written from there too. The end of the document below is
                // written on the worker thread after that call returns.
                if (DeviceListViewCollection.InvokeRequired)
                {
                    DeviceListViewCollection.Invoke(new MethodInvoker(delegate {

                        for (int i = 0; i < DeviceListViewCollection.Items.Count; i++)
                        {
                            if (DeviceListViewCollection.Items[i].Group.ToString() == Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED)
                            {
                                // Each supported row's Tag (its UrnUuid) is looked up in
                                // iAPIDevices, and every device found is collected for the summary
                                // form, whether or not it passes the checks below.
                                supportedDevice = supportedDevice.GetDevice((string)DeviceListViewCollection.Items[i].Tag, iAPIDevices);
                                if (supportedDevice != null)
                                {
                                    allSupportedDevices.Add(supportedDevice);
                                }
                                dev = dev.GetDevice((string)DeviceListViewCollection.Items[i].Tag, iAPIDevices);
                                bool is_supported_product_code = false;
                                foreach (string productCode in productCodes)
                                {
                                    if (!string.IsNullOrEmpty(dev.ProductCode) && dev.ProductCode.StartsWith(productCode))
                                    {
                                        is_supported_product_code = true;
                                    }
                                }
                                // A row is written only with a serial number, a MAC starting with
                                // 00-50 or 00:50 (Insight cameras are exempt from the prefix), a
                                // firmware version, and a product code starting with one of the
                                // supported codes. canBeGenerated is set once before the loop and
                                // only ever cleared, so after the first failing row no later row
                                // is written and the failure message is shown.
                                if (string.IsNullOrWhiteSpace(dev.SerialNumber))
                                {
                                    canBeGenerated = false;
                                }
                                else if (string.IsNullOrWhiteSpace(dev.MacAddress) || ((!dev.MacAddress.StartsWith("00-50") && !dev.MacAddress.StartsWith("00:50")) && !dev.IsInsightCamera))
                                {
                                    canBeGenerated = false;
                                }
                                else if (string.IsNullOrWhiteSpace(dev.FirmWareVersion))
                                {
                                    canBeGenerated = false;
                                }
                                else if (string.IsNullOrWhiteSpace(dev.ProductCode) || is_supported_product_code == false)
                                {
                                    canBeGenerated = false;
                                }
                                if (canBeGenerated == true)
                                {
                                    // Writing at least one camera element keeps the file from
                                    // being deleted below.
                                    deleteXMLFile = false;
                                    writeLicenseRequestData(writer, dev.DeviceName, dev.SerialNumber, dev.MacAddress, dev.FirmWareVersion, dev.ProductCode, dev.IsInsightCamera, dev.License_LicenseType);
                                }
                            }
                        }
                    }));
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                writer.Close();
                // The message depends only on canBeGenerated, so a file in which some rows were
                // written before a failing row is kept, yet reported with the failure message.
                if (canBeGenerated == true)
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.BULK_LICENSING_LICENSE_SUCCESS_DESC + "\n" + saveName, Properties.Resources.BULK_LICENSING_TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(Properties.Resources.BULK_LICENSING_LICENSE_FAILED_DESC, Properties.Resources.BULK_LICENSING_ERROR_TITLE, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                }
            }
            // The file is deleted when the user confirmed a name but no camera element was
            // written.
            if (showCompletedLRFForm && deleteXMLFile)
            {
                File.Delete(saveName);
            }
            if(showCompletedLRFForm)
            {
                // Runs on the UI thread: stops the wait thread, hides and closes this form, then
                // opens the summary form with every supported device collected above.
                Invoke(new Action(() =>
                {
                    AbortThreads();
                    Hide();
                    Close();
                    openSummaryForm(allSupportedDevices);
                }));
            }
        }

        /// <summary>
        /// Writes one camera element, with the MAC as a lower-case attribute and child elements for
        /// serial number, firmware version, name and product code. A licenses element follows with
        /// one name per license type. If there are no license types and the device is an Insight
        /// camera, an empty licenses element holding only a comment is written; otherwise no
        /// licenses element is written.
        /// </summary>
        private void writeLicenseRequestData(XmlWriter writer, string device_name, string serial_no, string mac_address, string firmware_ver, string product_code, bool isInsightCamera, List<string> license_types)
        {
            writer.WriteStartElement("camera");
            writer.WriteAttributeString("mac_address", mac_address.ToLower());
            writer.WriteStartElement("serial_number");
            writer.WriteValue(serial_no);
            writer.WriteEndElement();
            writer.WriteStartElement("firmware_version");
            writer.WriteValue(firmware_ver);
            writer.WriteEndElement();
            writer.WriteStartElement("name");
            writer.WriteValue(device_name);
            writer.WriteEndElement();
            writer.WriteStartElement("product_code");
            writer.WriteValue(product_code);
            writer.WriteEndElement();
            if (license_types.Any() == true)
            {
                writer.WriteStartElement("licenses");
                foreach (string license_type in license_types)
                {
                    writer.WriteStartElement("name");
                    writer.WriteValue(license_type);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (isInsightCamera == true && license_types.Count == 0)
            {
                writer.WriteStartElement("licenses");
                writer.WriteComment("Insight Camera Language Pack License");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Shows the summary modally with this form as owner; any exception is traced and not
        /// passed on.
        /// </summary>
        private void openSummaryForm(List<iAPIDevice> supportedDevices)
        {
            try
            {
                BulkLicensingSummaryForm fSummaryForm = new BulkLicensingSummaryForm(supportedDevices);
                fSummaryForm.StartPosition = FormStartPosition.CenterParent;
                fSummaryForm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OpenSummaryForm Exception Error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Stops the wait dialog thread if it was started and is still running.
        /// </summary>
        private void AbortThreads()
        {
            if (this.wait_thread != null && this.wait_thread.IsAlive)
            {
                this.wait_thread.Abort();
            }
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Toggles window repainting with the WM_SETREDRAW message: false stops a control from
        /// repainting and true re-enables it. Refresh then forces a repaint, because changes made
        /// while suspended were not drawn.
        /// </summary>
        private static class DrawingControl
        {
            private const int WM_SETREDRAW = 11;

            [DllImport("user32.dll", EntryPoint = "SendMessage")]
            public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

            public static void SuspendDrawing(Control parent)
            {
                SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
            }

            public static void ResumeDrawing(Control parent)
            {
                SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
                parent.Refresh();
            }
        }

        /// <summary>
        /// Sorts rows by one column. The status column compares image indices, so an ascending sort
        /// puts green (0) before ember (1), red (2) and white (3). The IP column compares long-form
        /// addresses with NetUtilities.CompareIPAddress rather than the shortened cell text, and
        /// every other column uses string.Compare on the cell text.
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            private int col;
            private SortOrder order;
            /// <summary>
            /// With no arguments, the comparer sorts the status column in ascending order.
            /// </summary>
            public ListViewItemComparer()
            {
                col = 0;
                order = SortOrder.Ascending;
            }
            public ListViewItemComparer(int column, SortOrder order)
            {
                col = column;
                this.order = order;
            }
            public int Compare(object x, object y)
            {
                // Starts at -1 so that a column index failing the range check still yields an
                // ordering, which is negated for descending like any other result.
                int returnVal = -1;
                try
                {
                    if (col <= ((ListViewItem)x).SubItems.Count && col <= ((ListViewItem)y).SubItems.Count)
                    {
                        string xColText = ((ListViewItem)x).SubItems[col].Text;
                        string yColText = ((ListViewItem)y).SubItems[col].Text;
                        if (STATUSCOLUMNINDEX == col)
                        {
                            returnVal = ((ListViewItem)x).ImageIndex - ((ListViewItem)y).ImageIndex;
                        }
                        else if (IPADDRESSCOLUMNINDEX == col)
                        {
                            xColText = NetUtilities.LongFormIPAddress(xColText);
                            yColText = NetUtilities.LongFormIPAddress(yColText);
                            returnVal = NetUtilities.CompareIPAddress(xColText, yColText);
                        }
                        else
                        {
                            returnVal = string.Compare(xColText, yColText);
                        }
                    }
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                }
                catch (Exception exc)
                {
                    // Errors are reported and the current value is returned, so one bad row does
                    // not stop the sort; a thread abort is rethrown so that it is not swallowed.
                    DiagnosticHelper.ReportException(exc, "while sorting list view");
                    if (Dbg.ContainsThreadAbortException(exc))
                    {
                        throw;
                    }
                }
                return returnVal;
            }
        }


        /// <summary>
        /// Orders groups by header text, ascending or reversed. Any order other than Ascending,
        /// including None, reverses it, so the supported and unsupported groups swap places with
        /// the list's sort order each time SetGroups runs.
        /// </summary>
        private class ListViewGroupSorter : IComparer
        {
            private SortOrder order;

            public ListViewGroupSorter(SortOrder theOrder)
            {
                order = theOrder;
            }
            public int Compare(object x, object y)
            {
                int result = string.Compare(((ListViewGroup)x).Header, ((ListViewGroup)y).Header);
                if (order == SortOrder.Ascending)
                {
                    return result;
                }
                return -result;
            }
        }

        #endregion

        #region private vars
        /// <summary>
        /// These indices must follow the designer's column order: status, device name, IP address,
        /// host ID (filled with the MAC address), license type and license expiry.
        /// </summary>
        private const int STATUSCOLUMNINDEX = 0;
        private const int NAMECOLUMNINDEX = 1;
        private const int IPADDRESSCOLUMNINDEX = 2;
        private const int HOSTIDCOLUMNINDEX = 3;
        private const int LICENSETYPECOLUMNINDEX = 4;
        private const int EXPIRYDATECOLUMNINDEX = 5;
        private bool isInDebugMode;
        private ImageList devicesImageList = new ImageList();

        /// <summary>
        /// The input devices, probed and updated in place by the worker.
        /// </summary>
        private List<Device> devicesList = new List<Device>();
        /// <summary>
        /// One wrapper per input device, appended by the worker and searched by UrnUuid when the
        /// request file is written.
        /// </summary>
        private List<iAPIDevice> iAPIDevices = new List<iAPIDevice>();
        /// <summary>
        /// Filled during generation with every supported row's device and handed to the summary
        /// form.
        /// </summary>
        private List<iAPIDevice> allSupportedDevices = new List<iAPIDevice>();

        /// <summary>
        /// License uuids that getLicenseProperties drops when a device reports three or fewer
        /// licenses; a device holding only these is shown with an empty license cell.
        /// </summary>
        private static readonly string[] DEFAULT_LICENSE_UUIDS = new string[] { "08485dc5-f9e2-4dee-ae2a-0f9544b6fd40",
            "38475aa5-093c-461f-bdf1-8637b25ba78d",
            "6eb8471c-f21a-415c-8644-abc75563f7b9" };

        /// <summary>
        /// Looked for when a device reports more than three licenses; a match shows the full-suite
        /// license text and selects the expiry to display.
        /// </summary>
        private static readonly string FULL_SUITE_LICENSE_UUID = "10c66fc8-6a20-4c4f-8a4e-35f7b3959d9d";

        /// <summary>
        /// False until the first row is added; while false, AddDeviceToListView builds groupTables.
        /// </summary>
        private bool isGroupCreated;
        /// <summary>
        /// Indexed by column number; only index 0 is used for grouping.
        /// </summary>
        private Hashtable[] groupTables;
        /// <summary>
        /// Used for devices whose CredentialsType is DefaultCredentials.
        /// </summary>
        private const string DEFAULT_USERNAME = "admin";
        private const string DEFAULT_PASSWORD = "admin";

        /// <summary>
        /// The thread that shows the wait dialog; null until GroupSelectedDevices starts it.
        /// </summary>
        private Thread wait_thread;

        private string masterUserName = "";
        private string masterPassword = "";

        /// <summary>
        /// Appended to the sorted column's header and removed again with Replace, so a header text
        /// must not itself contain these strings.
        /// </summary>
        private const string sortUpMarker = "  ↑";
        private const string sortDnMarker = "  ↓";
        /// <summary>
        /// -1 means no column has been sorted yet, so there is no marker to clear.
        /// </summary>
        private int sortColumn = -1;

        /// <summary>
        /// Loaded from DiscoveryHelper each time a request file is generated; a device's product
        /// code must start with one of these.
        /// </summary>
        private List<string> productCodes = new List<string>();

        /// <summary>
        /// Used for the non-digest requests, which take a command name and an out result.
        /// </summary>
        IAPIManager iAPIManager = new IAPIManager();
        #endregion

        #region Designer
        //Form overrides dispose to clean up the component list.
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        private GroupBox groupBox1;
        private ListView DeviceListViewCollection;
        private ContextMenuStrip deviceListContextMenuStrip;
        private System.Windows.Forms.ColumnHeader colHrd_Status;
        private ColumnHeader colHrd_DeviceName;
        private ColumnHeader colHrd_IPAddress;
        private ColumnHeader colHrd_HostID;
        private ColumnHeader colHdr_LicenseType;
        private Button btn_GenerateLRF;
        private Button btn_Cancel;
        private System.ComponentModel.BackgroundWorker backgroundWorker_AddDevice;
        private BackgroundWorker bgWorker_GenerateLicenseRequest;
        private SaveFileDialog saveFileDialog;
        private ColumnHeader colHdr_LicenseExpiry;
        /// <summary>
        /// Builds the controls. The order in Columns.AddRange fixes the *COLUMNINDEX constants, and
        /// View is set to Details, which GetTooltip checks. The list allows a single selection and
        /// shows item tooltips, and the handlers for the buttons, column clicks, selection changes
        /// and both workers' DoWork are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkCameraLicensingForm));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.DeviceListViewCollection = new System.Windows.Forms.ListView();
            this.colHrd_Status = new System.Windows.Forms.ColumnHeader();
            this.colHrd_DeviceName = new System.Windows.Forms.ColumnHeader();
            this.colHrd_IPAddress = new System.Windows.Forms.ColumnHeader();
            this.colHrd_HostID = new System.Windows.Forms.ColumnHeader();
            this.colHdr_LicenseType = new System.Windows.Forms.ColumnHeader();
            this.colHdr_LicenseExpiry = new System.Windows.Forms.ColumnHeader();
            this.deviceListContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btn_GenerateLRF = new System.Windows.Forms.Button();
            this.backgroundWorker_AddDevice = new System.ComponentModel.BackgroundWorker();
            this.bgWorker_GenerateLicenseRequest = new System.ComponentModel.BackgroundWorker();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btn_Cancel);
            this.groupBox1.Controls.Add(this.DeviceListViewCollection);
            this.groupBox1.Controls.Add(this.btn_GenerateLRF);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // btn_Cancel
            // 
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // DeviceListViewCollection
            // 
            this.DeviceListViewCollection.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHrd_Status,
            this.colHrd_DeviceName,
            this.colHrd_IPAddress,
            this.colHrd_HostID,
            this.colHdr_LicenseType,
            this.colHdr_LicenseExpiry});
            this.DeviceListViewCollection.ContextMenuStrip = this.deviceListContextMenuStrip;
            this.DeviceListViewCollection.FullRowSelect = true;
            this.DeviceListViewCollection.HideSelection = false;
            resources.ApplyResources(this.DeviceListViewCollection, "DeviceListViewCollection");
            this.DeviceListViewCollection.MultiSelect = false;
            this.DeviceListViewCollection.Name = "DeviceListViewCollection";
            this.DeviceListViewCollection.ShowItemToolTips = true;
            this.DeviceListViewCollection.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.DeviceListViewCollection.UseCompatibleStateImageBehavior = false;
            this.DeviceListViewCollection.View = System.Windows.Forms.View.Details;
            this.DeviceListViewCollection.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.DevicesListViewCollection_ColumnClick);
            this.DeviceListViewCollection.SelectedIndexChanged += new System.EventHandler(this.DeviceListViewCollection_SelectedIndexChanged);
            // 
            // colHrd_Status
            // 
            resources.ApplyResources(this.colHrd_Status, "colHrd_Status");
            // 
            // colHrd_DeviceName
            // 
            resources.ApplyResources(this.colHrd_DeviceName, "colHrd_DeviceName");
            // 
            // colHrd_IPAddress
            // 
            resources.ApplyResources(this.colHrd_IPAddress, "colHrd_IPAddress");
            // 
            // colHrd_HostID
            // 
            resources.ApplyResources(this.colHrd_HostID, "colHrd_HostID");
            // 
            // colHdr_LicenseType
            // 
            resources.ApplyResources(this.colHdr_LicenseType, "colHdr_LicenseType");
            // 
            // colHdr_LicenseExpiry
            // 
            resources.ApplyResources(this.colHdr_LicenseExpiry, "colHdr_LicenseExpiry");
            // 
            // deviceListContextMenuStrip
            // 
            this.deviceListContextMenuStrip.Name = "deviceListContextMenuStrip";
            resources.ApplyResources(this.deviceListContextMenuStrip, "deviceListContextMenuStrip");
            // 
            // btn_GenerateLRF
            // 
            resources.ApplyResources(this.btn_GenerateLRF, "btn_GenerateLRF");
            this.btn_GenerateLRF.Name = "btn_GenerateLRF";
            this.btn_GenerateLRF.UseVisualStyleBackColor = true;
            this.btn_GenerateLRF.Click += new System.EventHandler(this.btn_GenerateLRF_Click);
            // 
            // backgroundWorker_AddDevice
            // 
            this.backgroundWorker_AddDevice.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_AddDevice_DoWork);
            // 
            // bgWorker_GenerateLicenseRequest
            // 
            this.bgWorker_GenerateLicenseRequest.WorkerSupportsCancellation = true;
            this.bgWorker_GenerateLicenseRequest.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_GenerateLicenseRequest_DoWork);
            // 
            // saveFileDialog
            // 
            resources.ApplyResources(this.saveFileDialog, "saveFileDialog");
            this.saveFileDialog.InitialDirectory = "C:\\";
            // 
            // BulkCameraLicensingForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkCameraLicensingForm";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
