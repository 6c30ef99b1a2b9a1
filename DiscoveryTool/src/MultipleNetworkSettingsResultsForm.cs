using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Read-only results of a multiple-device network configuration: one row per device with
    /// its old and new address, the status and its description.
    /// </summary>
    public partial class MultipleNetworkSettingsResultsForm : Form
    {
        public MultipleNetworkSettingsResultsForm(List<NetworkConfigurationHelper> results)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            // Order fixed by NetworkConfigurationHelper.StatusIndex: 0 failed, 1 success, 2 rebooting.
            statusImageList.Images.Add(Properties.Resources.FailedImage);
            statusImageList.Images.Add(Properties.Resources.SuccessImage);
            statusImageList.Images.Add(Properties.Resources.Unknown);

            // With DHCP the new address is not known here.
            string dhcpAddress = new ComponentResourceManager(typeof(MultipleNetworkSettingsResultsForm)).GetString("DhcpAddress");
            foreach (NetworkConfigurationHelper result in results)
            {
                ListViewItem item = resultsListView.Items.Add(result.device.DeviceName);
                item.SubItems.Add(result.oldAddress);
                item.SubItems.Add(result.useDHCP ? dhcpAddress : result.newAddress);
                item.SubItems.Add(result.StatusString);
                item.SubItems.Add(result.StatusDescription);
                item.ImageIndex = result.StatusIndex;
                Dbg.DebugTrace("{0}: {1} -> {2}: {3}", result.device, result.oldAddress, result.newAddress, result.StatusString);
            }
        }
    }
}
