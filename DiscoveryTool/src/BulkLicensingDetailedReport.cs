/*
 * Shows one device's licensing check as a detail dialog, turning each message string passed in
 * into a list row with a result word and a success or failed icon. The constructor stores the
 * messages and the per-check flags, builds the controls, loads the two-image list and then fills
 * the rows. Each row's flag is chosen by searching its message text for fixed keywords, and the
 * icon indexes 0 and 1 rely on the order in which SetupImageList adds the images. The window title
 * carries the device IP address, and the OK button closes the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace DiscoveryTool
{
    public class BulkLicensingDetailedReport : Form
    {
        #region Constants
        private const int RESULTCOLUMNINDEX = 0;
        private const int DEVICENAMECOLUMNINDEX = 1;
        private const int DEVICEIPCOLUMNINDEX = 2;
        /// <summary>
        /// Message text goes in the second column; DisplayResult inserts the result word at
        /// position 0 and the message at 1.
        /// </summary>
        private const int ERRORCOLUMNINDEX = 1;
        #endregion
        #region Variables
        private bool licenseRequestGenerated;
        private List<string> listOfErrorMessages = new List<string>();
        private iAPIDevice device;
        private bool doesSerialExist;
        private bool doesMacExist;
        private bool doesFirmwareExist;
        private bool doesProductCodeExist;
        /// <summary>
        /// Text for the result column; the constructor seeds it from licenseRequestGenerated and
        /// DisplayResult overwrites it row by row.
        /// </summary>
        private string requestSuccess = "";
        /// <summary>
        /// Holds the success icon at index 0 and the failed icon at index 1, the indexes
        /// GetImageIndex returns.
        /// </summary>
        private ImageList devicesImageList = new ImageList();
        private bool supportsUpload;
        private bool supportedIAPIDevice;
        #endregion
        #region Components


        private IContainer components;
        private ListView listViewDetails;
        private Button btn_OK;
        private ColumnHeader colHdr_Result;
        private ColumnHeader colHdr_Error;

        #endregion
        #region Constructor
        public BulkLicensingDetailedReport(iAPIDevice _device, 
            List<string> _errorMessages,
            bool _licenseRequestGenerated,
            bool _serialNumberExists,
            bool _macAddressExists,
            bool _firmwareVersExists,
            bool _productCodeExists, 
            bool _supportsUpload,
            bool _supportedIAPIDevice)
        {
            device = _device;
            listOfErrorMessages = _errorMessages;
            licenseRequestGenerated = _licenseRequestGenerated;
            doesSerialExist = _serialNumberExists;
            doesMacExist = _macAddressExists;
            doesFirmwareExist = _firmwareVersExists;
            doesProductCodeExist = _productCodeExists;
            supportsUpload = _supportsUpload;
            supportedIAPIDevice = _supportedIAPIDevice;
            // Initial result word, which is used for a first row whose message matches none of the
            // keywords in DisplayResult.
            if (licenseRequestGenerated == true)
            {
                requestSuccess = "Successful";
            }
            else
            {
                requestSuccess = "Failed";
            }            
            // The controls must exist before the image list is attached and the rows are added, so
            // InitializeComponent runs first.
            InitializeComponent();
            SetupImageList();
            DisplayResult();
            this.Text = "Detailed Report for Device: " + device.IPAddress;
        }
    #endregion Constructor

        #region Event Handler Functions

        private void btn_OK_Click(object sender, EventArgs e)
        {
            Close();
        }
    #region Helper Functions
        /// <summary>
        /// Maps a check flag to an icon index: true gives 0 (success image) and false gives 1
        /// (failed image), matching the add order in SetupImageList.
        /// </summary>
        private int GetImageIndex(bool status)
        {
            int val = 1;
            if (status == true)
                val = 0;
            else
                val = 1;
            return val;
        }

        /// <summary>
        /// SetupImageList create an image list for the control
        /// This should be called once
        /// </summary>
        private void SetupImageList()
        {
            // If a resource image fails to load, the error is only traced; rows are still added,
            // but their icon indexes point into an incomplete or unattached list.
            try
            {
                //Create an image list for the List View to hold the display status images.
                Image successImage = Properties.Resources.SuccessImage;
                Image failedImage = Properties.Resources.FailedImage;
                // The add order fixes the indexes: success first, failed second.
                devicesImageList.Images.Add(successImage);
                devicesImageList.Images.Add(failedImage);
                listViewDetails.SmallImageList = devicesImageList;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("SetupImageList Exception Error: " + ex.ToString());
            }
        }
        /// <summary>
        /// Builds one row per message, in list order. The first keyword chain picks serial, MAC,
        /// firmware or product code. The second check, for iAPI3 or upload, runs on its own and, if
        /// it also matches, replaces the icon and the result word. For example, a message
        /// containing Mac Address with doesMacExist false gets icon 1 and Failed. A message
        /// matching no keyword gets no icon index and keeps requestSuccess from the previous row.
        /// </summary>
        private void DisplayResult()
        {                       
            for (int index = 0; index < listOfErrorMessages.Count(); index++)
            {
                var lviDetailedErrors = new ListViewItem();
                if (listOfErrorMessages.ElementAt(index).Contains("Serial Number"))
                {
                    lviDetailedErrors.ImageIndex = GetImageIndex(doesSerialExist);
                    if (doesSerialExist == true)
                    {                        
                        requestSuccess = "Success";
                    }
                    else
                    {
                        requestSuccess = "Failed";
                    }
                }
                else if(listOfErrorMessages.ElementAt(index).Contains("Mac Address"))
                {
                     lviDetailedErrors.ImageIndex = GetImageIndex(doesMacExist);
                     if (doesMacExist == true)
                     {
                         requestSuccess = "Success";
                     }
                     else
                     {
                         requestSuccess = "Failed";
                     }
                }
                else if (listOfErrorMessages.ElementAt(index).Contains("Firmware Version"))
                {
                    lviDetailedErrors.ImageIndex = GetImageIndex(doesFirmwareExist);
                    if (doesFirmwareExist == true)
                    {
                        requestSuccess = "Success";
                    }
                    else
                    {
                        requestSuccess = "Failed";
                    }
                }
                else if (listOfErrorMessages.ElementAt(index).Contains("Product Code"))
                {
                    lviDetailedErrors.ImageIndex = GetImageIndex(doesProductCodeExist);
                    if (doesProductCodeExist == true)
                    {
                        requestSuccess = "Success";
                    }
                    else
                    {
                        requestSuccess = "Failed";
                    }
                }

                if(listOfErrorMessages.ElementAt(index).Contains("iAPI3"))
                {
                    lviDetailedErrors.ImageIndex = GetImageIndex(supportedIAPIDevice);
                    if (supportedIAPIDevice == false)
                    {
                        requestSuccess = "Failed";
                    }
                    else
                    {
                        requestSuccess = "Success";
                    }
                }
                else if (listOfErrorMessages.ElementAt(index).Contains("upload"))
                {
                    lviDetailedErrors.ImageIndex = GetImageIndex(supportsUpload);
                    if (supportsUpload == false)
                    {
                        requestSuccess = "Failed";
                    }
                    else
                    {
                        requestSuccess = "Success";
                    }
                }

                // A new ListViewItem starts with one empty subitem, and inserting at 0 and 1
                // pushes it to index 2. The result word becomes the item text in the first column,
                // and the message fills the second.
                lviDetailedErrors.SubItems.Insert(0, new ListViewItem.ListViewSubItem(lviDetailedErrors, requestSuccess));
                lviDetailedErrors.SubItems.Insert(1, new ListViewItem.ListViewSubItem(lviDetailedErrors, listOfErrorMessages.ElementAt(index)));
                this.listViewDetails.Items.Add(lviDetailedErrors);
            }
        }

        #endregion Helper Functions

    #endregion event handler func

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
        /// Columns are created without headers in details view; sizes, positions and texts come
        /// from the form's resource file through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BulkLicensingDetailedReport));
            this.listViewDetails = new System.Windows.Forms.ListView();
            this.colHdr_Result = new System.Windows.Forms.ColumnHeader();
            this.colHdr_Error = new System.Windows.Forms.ColumnHeader();
            this.btn_OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listViewDetails
            // 
            this.listViewDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHdr_Result,
            this.colHdr_Error});
            this.listViewDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.listViewDetails, "listViewDetails");
            this.listViewDetails.MultiSelect = false;
            this.listViewDetails.Name = "listViewDetails";
            this.listViewDetails.UseCompatibleStateImageBehavior = false;
            this.listViewDetails.View = System.Windows.Forms.View.Details;
            // 
            // colHdr_Result
            // 
            resources.ApplyResources(this.colHdr_Result, "colHdr_Result");
            // 
            // colHdr_Error
            // 
            resources.ApplyResources(this.colHdr_Error, "colHdr_Error");
            // 
            // btn_OK
            // 
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // BulkLicensingDetailedReport
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.listViewDetails);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkLicensingDetailedReport";
            this.ResumeLayout(false);

        }
    #endregion Event handlers
    }
}
