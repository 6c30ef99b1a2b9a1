/*
 * Fills a two-column detail list for one host ID from the licence upload report. The constructor
 * looks the host ID up first among the devices that succeeded and then among those that failed.
 * The list it was found in picks the outcome resource key, and that key alone decides the status
 * icon. Device properties are listed only when some device matched, and AddRow returns each item
 * so the caller can still set its icon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DiscoveryTool.Properties;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Details of one row of the licence upload report: the host ID (MAC address) the licence
    /// names, the result, what happened to it, and the camera that has this host ID.
    /// </summary>
    public partial class UploadLicenseDetailedReport : Form
    {
        /// <summary>
        /// Image indices in statusImageList.
        /// </summary>
        private const int SuccessImageIndex = 0;
        private const int FailedImageIndex = 1;

        public UploadLicenseDetailedReport(string hostId, string result, List<iAPIDevice> successfulDevices, List<iAPIDevice> failedDevices,
            List<string> undetectedDevices)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            statusImageList.Images.Add(Resources.SuccessImage);
            statusImageList.Images.Add(Resources.FailedImage);
            Text = Resources.TITLE_HEADER + " " + hostId;

            ComponentResourceManager resources = new ComponentResourceManager(typeof(UploadLicenseDetailedReport));
            // Compares MAC address to host ID ignoring case and passes over null list entries, so
            // a host ID written in upper case still finds a device that reports it in lower case.
            Func<iAPIDevice, bool> hasHostId = X => null != X && string.Equals(X.MacAddress, hostId, StringComparison.OrdinalIgnoreCase);
            iAPIDevice device = successfulDevices.FirstOrDefault(hasHostId);
            string outcome = "Detail.Success";
            if (null == device)
            {
                device = failedDevices.FirstOrDefault(hasHostId);
                // A device found in both lists counts as succeeded, because the failed list is
                // searched only when the first search finds nothing.
                outcome = null != device ? "Detail.Failed" : "Detail.Undetected";
            }
            bool succeeded = "Detail.Success" == outcome;

            AddRow(resources.GetString("Row.HostId"), hostId);
            // The icon follows the lookup, not the result text: when the host ID was not among the
            // successful devices, the failure icon is shown whatever result says.
            AddRow(Resources.PROPERTY_FORM_STATUS, result).ImageIndex = succeeded ? SuccessImageIndex : FailedImageIndex;
            // The nameless row shows the resource text for the outcome key chosen above.
            AddRow(string.Empty, resources.GetString(outcome));
            if (null != device)
            {
                AddRow(Resources.PROPERTY_FORM_IPADDRESS, device.IPAddress);
                AddRow(resources.GetString("Row.Name"), device.DeviceName);
                AddRow(Resources.PROPERTY_FORM_MODEL, device.Model);
                AddRow(Resources.PROPERTY_FORM_PRODUCT_CODE, device.ProductCode);
                AddRow(Resources.PROPERTY_FORM_SERIAL_NUMBER, device.SerialNumber);
                AddRow(Resources.PROPERTY_FORM_FIRMWARE_VERSION, device.FirmWareVersion);
            }
            Dbg.DebugTrace("( {0}, {1} ) {2} {3}", hostId, result, outcome, null != device ? device.IPAddress : "-");
        }

        private ListViewItem AddRow(string name, string value)
        {
            ListViewItem item = detailsListView.Items.Add(name);
            item.SubItems.Add(value);
            return item;
        }
    }
}
