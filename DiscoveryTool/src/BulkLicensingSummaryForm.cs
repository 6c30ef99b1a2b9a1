/*
 * Lists a batch of discovered devices with a pass or fail licensing result for each, and opens a
 * detail dialog for the selected one. For every non-null device, checkLicenseRequestGenerated
 * tests the serial number, MAC address, firmware version, product code and license support. It
 * fills shared flag fields, a message list and resultSuccess, which AddDeviceToListView reads
 * straight after to add or update the device's row, keyed by its UUID tag. The Details button
 * reruns the check for the chosen device so the shared fields describe it, then passes them to
 * BulkLicensingDetailedReport.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace DiscoveryTool
{
    public class BulkLicensingSummaryForm : Form
    {
        #region Constants
        private const int NUMBEROFCOLUMNS = 3;
        /// <summary>
        /// Subitem positions for each row, in the same order as the four columns added in
        /// InitializeComponent.
        /// </summary>
        private const int IPADDRESSCOLUMNINDEX = 0;
        private const int NAMECOLUMNINDEX = 1;
        private const int HOSTCOLUMNINDEX = 2;
        private const int RESULTCOLUMNINDEX = 3;
        #endregion
        #region Variables
        /// <summary>
        /// These hold the outcome of the latest checkLicenseRequestGenerated call, which
        /// AddDeviceToListView reads and the detailed report receives; they start as true.
        /// </summary>
        private bool serialNumberExists = true;
        private bool macAddressExists = true;
        private bool firmwareVersionExists = true;
        private bool productCodeExists = true;
        private bool supportedIAPIDevice = true;
        private bool supportsUpload = true;
        private bool wasLicenseRequestGenerated;
        /// <summary>
        /// Result column text for the device checked last.
        /// </summary>
        private string resultSuccess = "";
        private List<iAPIDevice> iAPIDevices = new List<iAPIDevice>();
        /// <summary>
        /// Holds one message per test from the latest check; the same list instance goes to the
        /// detailed report and is cleared on the next check.
        /// </summary>
        private List<string> listOfErrors = new List<string>();
        private List<string> productCodes = new List<string>();
        #endregion
        #region Components
        private IContainer components;
        private ListView DeviceList_ListView;
        private Button btn_details;
        private Button btn_close;
        private ColumnHeader colHdr_DeviceIP;
        private ColumnHeader colHdr_DeviceName;
        private ColumnHeader colHdr_HostID;
        private ColumnHeader colHdr_Result;
        #endregion
        public BulkLicensingSummaryForm(List<iAPIDevice> _deviceList)
        {
            // Controls are created first because SetGUI and the row adds use the list view and the
            // button.
            InitializeComponent();           
            iAPIDevices = _deviceList;
            SetGUI();
            AddNewDeviceToViewList();
        }

        #region Event Handlers

        private void btn_details_Click(object sender, EventArgs e)
        {
            // Each selected row's tag holds the device UUID used to look the device up in
            // iAPIDevices. With several rows the last lookup wins, though SetGUI enables the
            // button only for one selection.
            iAPIDevice selectedDevice = new iAPIDevice();
            for (int j = 0; j < DeviceList_ListView.SelectedItems.Count; j++)
            {
                selectedDevice = selectedDevice.GetDevice(DeviceList_ListView.SelectedItems[j].Tag.ToString(), iAPIDevices);
            }
            // Rerunning the check makes the shared flags and the message list describe this device
            // rather than the device checked last while filling the list.
            checkLicenseRequestGenerated(selectedDevice);
            BulkLicensingDetailedReport _detailedReport = new BulkLicensingDetailedReport(selectedDevice, listOfErrors,
                wasLicenseRequestGenerated, serialNumberExists, macAddressExists, firmwareVersionExists, productCodeExists, supportsUpload, supportedIAPIDevice);
            _detailedReport.StartPosition = FormStartPosition.CenterParent;
            _detailedReport.ShowDialog();
        }

        private void btn_close_Click(object sender, EventArgs e)
        {
            // When the form is shown as a modal dialog, setting DialogResult closes it.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void DeviceList_ListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetGUI();
        }

        #endregion

        #region Helper Function

        /// <summary>
        /// Details needs exactly one selected row; zero or several rows disable it.
        /// </summary>
        private void SetGUI()
        {
            if (DeviceList_ListView.SelectedItems.Count == 1)
            {
                btn_details.Enabled = true;
            }
            else
            {
                btn_details.Enabled = false;
            }
        }

        private void AddNewDeviceToViewList()
        {
            foreach (iAPIDevice dev in iAPIDevices)
            {
                if (dev != null)
                    AddDeviceToListView(dev);
            }
        }

        /// <summary>
        /// Resets the shared flags and messages, then runs each test in order, adding a message per
        /// test and clearing wasLicenseRequestGenerated on any failure. The supported product codes
        /// are fetched again on every call.
        /// </summary>
        private void checkLicenseRequestGenerated(iAPIDevice dev)
        {
            listOfErrors.Clear();
            serialNumberExists = true;
            macAddressExists = true;
            firmwareVersionExists = true;
            productCodeExists = true;
            wasLicenseRequestGenerated = true;
            
            productCodes = DiscoveryHelper.getSupportedProductCodes();

            // For a null device the reset values stand: all flags are true, there are no messages,
            // and resultSuccess keeps whatever the previous call set.
            if (dev == null)
            {
                System.Diagnostics.Trace.WriteLine("ArgumentNullException: dev");
                return;
            }

            if (String.IsNullOrWhiteSpace(dev.SerialNumber))
            {
                serialNumberExists = false;
                wasLicenseRequestGenerated = false;
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_SERIAL_FAILED);
            }
            else
            {
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_SERIAL_SUCCESS);
            }

            // The MAC test fails when the address is blank, or when dev.IsInsightCamera is false
            // and the address starts with neither 00-50 nor 00:50. Both dash and colon separators
            // are accepted, and those cameras skip the prefix test.
            if (String.IsNullOrWhiteSpace(dev.MacAddress) || ((!dev.IsInsightCamera) && (!dev.MacAddress.StartsWith("00-50") && (!dev.MacAddress.StartsWith("00:50")))))
            {
                macAddressExists = false;
                wasLicenseRequestGenerated = false;

                if (String.IsNullOrWhiteSpace(dev.MacAddress))
                {
                    listOfErrors.Add(Properties.Resources.BULK_LICENSING_MAC_FAILED);
                }
                else if (!dev.MacAddress.StartsWith("00-50") || (!dev.MacAddress.StartsWith("00-50") && (!dev.MacAddress.StartsWith("00:50"))))
                {
                    listOfErrors.Add(Properties.Resources.ERROR_MAC_ADDRESS_LICENSE_INVALID);
                }
            }
            else
            {
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_MAC_SUCCESS);
            }

            if (String.IsNullOrWhiteSpace(dev.FirmWareVersion))
            {
                firmwareVersionExists = false;
                wasLicenseRequestGenerated = false;
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_FIRMWARE_FAILED);
            }
            else
            {
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_FIRMWARE_SUCCESS);
            }

            bool prodCodeSupported = false;
            // A product code passes when it starts with any supported entry, so an entry that is a
            // prefix of the code is enough; a null code never matches.
            foreach (string code in productCodes)
            {
                if(dev.ProductCode != null && dev.ProductCode.StartsWith(code))
                {
                    prodCodeSupported = true;
                }
            }
            
            if (String.IsNullOrWhiteSpace(dev.ProductCode) || !prodCodeSupported)
            {
                productCodeExists = false;
                wasLicenseRequestGenerated = false;
                if (String.IsNullOrWhiteSpace(dev.ProductCode))
                {
                    listOfErrors.Add(Properties.Resources.BULK_LICENSING_PRODUCT_CODE_FAILED);
                }else if (!prodCodeSupported)
                {
                    listOfErrors.Add(Properties.Resources.BULK_LICENSING_PRODUCT_CODE_INVALID);
                }   
             }
            else
            {
                listOfErrors.Add(Properties.Resources.BULK_LICENSING_PRODUCT_CODE_SUCCESS);
            }

            // A device without license support fails overall. Devices not on iAPI3 are reported as
            // unsupported, while iAPI3 devices are reported as lacking upload. The detailed report
            // looks for keywords such as iAPI3 and upload in these message texts to choose each
            // row's icon, so the resource wording decides which flag a row shows.
            if(dev.License_Supported == false)
            {
                wasLicenseRequestGenerated = false;
                if(dev.IAPIVersion != IAPIType.iAPI3)
                {
                    supportedIAPIDevice = false;
                    listOfErrors.Add(Properties.Resources.BULK_LICENSING_IAPI_FAILED);
                }
                else
                {
                    supportsUpload = false;
                    listOfErrors.Add(Properties.Resources.BULK_LICENSING_UPLOAD_FUNCTION_FAILED);
                }
            }

            if (wasLicenseRequestGenerated == true)
            {
                resultSuccess = Properties.Resources.BULK_LICENSING_RESULT_SUCCESS;
            }
            else
            {
                resultSuccess = Properties.Resources.BULK_LICENSING_RESULT_FAILED;
            }            
        }

        /// <summary>
        /// Add a new device to the List View 
        /// If it is already there it will be updated
        /// </summary>
        /// <param name="dev"></param>
        private void AddDeviceToListView(iAPIDevice dev)
        {
            // This must run before the row is written because it sets the resultSuccess shown in
            // the result column. FindListViewItem then throws if dev.UrnUuid is null or empty, and
            // nothing here catches it.
            checkLicenseRequestGenerated(dev);
            // search for the device in the list view by the UUID
            ListViewItem deviceItem = FindListViewItem(dev.UrnUuid);
            // if we find it see if we need to update the list view
            if (deviceItem != null)
            {
                // update the IP Address if needed
                if (string.Compare(deviceItem.SubItems[IPADDRESSCOLUMNINDEX].Text, dev.IPAddress) != 0)
                {
                    deviceItem.SubItems[IPADDRESSCOLUMNINDEX].Text = dev.IPAddress;
                }
                // update the Host Name
                if (string.Compare(deviceItem.SubItems[NAMECOLUMNINDEX].Text, dev.DeviceName) != 0)
                {
                    deviceItem.SubItems[NAMECOLUMNINDEX].Text = dev.DeviceName;
                }

                if (string.Compare(deviceItem.SubItems[HOSTCOLUMNINDEX].Text, dev.MacAddress) != 0)
                {
                    deviceItem.SubItems[HOSTCOLUMNINDEX].Text = dev.MacAddress;
                }

                // The result text is compared too, since a rerun check can change it; each column
                // is written only when its text differs.
                if (string.Compare(deviceItem.SubItems[RESULTCOLUMNINDEX].Text, resultSuccess) != 0)
                {
                    deviceItem.SubItems[RESULTCOLUMNINDEX].Text = resultSuccess;
                }
            }
            else
            {
                // Add in a new item
                //  Insert a new item at the beginning of the ListViewItem subitem collection
                deviceItem = new ListViewItem();
                // A new item starts with one empty subitem, and the four inserts shift it to index
                // 4, past the last column, making the IP address the item text. With Sorting set
                // to Ascending, the list view orders rows by that text rather than by insertion.
                deviceItem.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(deviceItem, dev.IPAddress));
                deviceItem.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(deviceItem, dev.DeviceName));
                deviceItem.SubItems.Insert(HOSTCOLUMNINDEX, new ListViewItem.ListViewSubItem(deviceItem, dev.MacAddress));
                deviceItem.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(deviceItem, resultSuccess));
                // The UUID tag is what FindListViewItem and the Details button use to locate the
                // device.
                deviceItem.Tag = dev.UrnUuid;

                // Add the new item to the DeviceList_ListView
                this.DeviceList_ListView.Items.Add(deviceItem);

            }
        }

        /// <summary>
        /// Find a ListViewItem by searching for the tag that contains the UUID
        /// </summary>
        /// <param name="urnuuid"></param>
        /// <returns></returns>
        private ListViewItem FindListViewItem(string urnuuid)
        {
            // validate that we don't want string. empty or null
            if (string.IsNullOrEmpty(urnuuid))
            {
                throw new ArgumentNullException("urnuuid");
            }

            // put the UUID in a well known format in order to do the compare
            urnuuid = urnuuid.ToUpperInvariant();
            // loop thru the items in the ListViewItemCollection until we find one we want
            //  exit the look when we find the tag = the UUID string
            for (int i = 0; i < this.DeviceList_ListView.Items.Count; i++)
            {
                // Both sides are upper-cased with the invariant culture, so the match ignores
                // case; the first matching row is returned, or null if none matches.
                if (this.DeviceList_ListView.Items[i].Tag.ToString().ToUpperInvariant().Equals(urnuuid))
                {
                    return this.DeviceList_ListView.Items[i];
                }
            }
            return null;
        }

        #endregion Helper Function

        #region Event Handler Methods


        /// <summary>
        /// Releases the designer components, if any, before the base form disposes its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column widths, texts and control layout come from the form's resource file. The list
        /// view selects whole rows, keeps the selection visible when unfocused, and raises
        /// SelectedIndexChanged to refresh the Details button.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BulkLicensingSummaryForm));
            this.DeviceList_ListView = new System.Windows.Forms.ListView();
            this.colHdr_DeviceIP = new System.Windows.Forms.ColumnHeader();
            this.colHdr_DeviceName = new System.Windows.Forms.ColumnHeader();
            this.colHdr_HostID = new System.Windows.Forms.ColumnHeader();
            this.colHdr_Result = new System.Windows.Forms.ColumnHeader();
            this.btn_details = new System.Windows.Forms.Button();
            this.btn_close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // DeviceList_ListView
            // 
            this.DeviceList_ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHdr_DeviceIP,
            this.colHdr_DeviceName,
            this.colHdr_HostID,
            this.colHdr_Result});
            this.DeviceList_ListView.FullRowSelect = true;
            this.DeviceList_ListView.GridLines = true;
            this.DeviceList_ListView.HideSelection = false;
            resources.ApplyResources(this.DeviceList_ListView, "DeviceList_ListView");
            this.DeviceList_ListView.Name = "DeviceList_ListView";
            this.DeviceList_ListView.ShowItemToolTips = true;
            this.DeviceList_ListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.DeviceList_ListView.UseCompatibleStateImageBehavior = false;
            this.DeviceList_ListView.View = System.Windows.Forms.View.Details;
            this.DeviceList_ListView.SelectedIndexChanged += new System.EventHandler(this.DeviceList_ListView_SelectedIndexChanged);
            // 
            // colHdr_DeviceIP
            // 
            resources.ApplyResources(this.colHdr_DeviceIP, "colHdr_DeviceIP");
            // 
            // colHdr_DeviceName
            // 
            resources.ApplyResources(this.colHdr_DeviceName, "colHdr_DeviceName");
            // 
            // colHdr_HostID
            // 
            resources.ApplyResources(this.colHdr_HostID, "colHdr_HostID");
            // 
            // colHdr_Result
            // 
            resources.ApplyResources(this.colHdr_Result, "colHdr_Result");
            // 
            // btn_details
            // 
            resources.ApplyResources(this.btn_details, "btn_details");
            this.btn_details.Name = "btn_details";
            this.btn_details.UseVisualStyleBackColor = true;
            this.btn_details.Click += new System.EventHandler(this.btn_details_Click);
            // 
            // btn_close
            // 
            resources.ApplyResources(this.btn_close, "btn_close");
            this.btn_close.Name = "btn_close";
            this.btn_close.UseVisualStyleBackColor = true;
            this.btn_close.Click += new System.EventHandler(this.btn_close_Click);
            // 
            // BulkLicensingSummaryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_close);
            this.Controls.Add(this.btn_details);
            this.Controls.Add(this.DeviceList_ListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkLicensingSummaryForm";
            this.ResumeLayout(false);
        }

        #endregion Event Handler
    }
}
