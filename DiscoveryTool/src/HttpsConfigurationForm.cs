using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Switches the selected iAPI cameras to HTTPS only, or back to HTTP and HTTPS, with the same
    /// element keys the auto configuration's HTTPS step writes, and lists the result per camera.
    /// </summary>
    public partial class HttpsConfigurationForm : Form
    {
        private const string HTTP_AND_HTTPS_NETWORK_METHOD = "Network.Https.Enabled=1&Network.Http.Enabled=1";
        private const string HTTP_AND_HTTPS_SECURITY_METHOD = "Security.HTTPMethod.Https=1&Security.HTTPMethod.Http.Enabled=1";

        private const int columnResult = 2;

        private readonly IAPIManager iAPIManager = new IAPIManager();

        public HttpsConfigurationForm(List<Device> devices)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            foreach (Device device in devices)
            {
                ListViewItem item = devicesListView.Items.Add(device.DeviceName);
                item.SubItems.Add(device.IpAddress);
                item.SubItems.Add(string.Empty);
                item.Tag = device;
            }
            httpsOnlyRadioButton.Checked = true;
            Dbg.DebugTrace("( {0} device(s) )", devices.Count);
        }

        private void applyButton_Click(object sender, EventArgs e)
        {
            bool httpsOnly = httpsOnlyRadioButton.Checked;
            using (new SpinCursor())
            {
                foreach (ListViewItem item in devicesListView.Items)
                {
                    item.SubItems[columnResult].Text = SetHttpMethod((Device)item.Tag, httpsOnly);
                    devicesListView.Update();
                }
            }
        }

        /// <summary>
        /// Writes the Network.Http(s) keys, and the Security.HTTPMethod keys when a camera refuses
        /// those. Cameras that are known not to be iAPI3 are left alone.
        /// </summary>
        private string SetHttpMethod(Device device, bool httpsOnly)
        {
            if (IAPIType.iAPI3 != device.IAPIVersion && IAPIType.Unknown != device.IAPIVersion)
            {
                Dbg.DebugTrace("( {0} ) not iAPI3: {1}", device, device.IAPIVersion);
                return Properties.Resources.GENERIC_NOT_SUPPORTED;
            }

            string networkMethod = httpsOnly ? IAPIProperties.IAPI3_CMD_ENABLE_HTTPS_ONLY_NETWORK_METHOD : HTTP_AND_HTTPS_NETWORK_METHOD;
            string securityMethod = httpsOnly ? IAPIProperties.IAPI3_CMD_ENABLE_HTTPS_ONLY_SECURITY_METHOD : HTTP_AND_HTTPS_SECURITY_METHOD;
            bool result = iAPIManager.HTTPUpdateRequest(device, networkMethod, device.Username, device.Password, "UPDATE") ||
                          iAPIManager.HTTPUpdateRequest(device, securityMethod, device.Username, device.Password, "UPDATE");
            if (result)
            {
                // Later iAPI requests to this camera go over HTTPS.
                device.IsHttpsOnly = httpsOnly;
            }
            Dbg.DebugTrace("( {0}, https only = {1} ) == {2}", device, httpsOnly, result);
            return result ? Properties.Resources.RESULT_SUCCESS : Properties.Resources.RESULT_FAILURE;
        }
    }
}
