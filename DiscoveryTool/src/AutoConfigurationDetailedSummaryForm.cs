/*
 * Shows a read-only two-column list of the five auto configuration steps for one camera, each with
 * the message passed in for it, under a label naming the camera by name, IP and MAC address.
 */
using System.ComponentModel;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// The messages of the five auto configuration steps for one camera.
    /// </summary>
    public partial class AutoConfigurationDetailedSummaryForm : Form
    {
        /// <summary>
        /// Rows are added in a fixed order, network, firmware, password, camera import, HTTPS,
        /// whatever the messages contain.
        /// </summary>
        public AutoConfigurationDetailedSummaryForm(Device device, string networkConfigurationMessage, string fwUpgradeMessage,
            string passwordConfigurationMessage, string veCameraImportMessage, string httpsConfigurationMessage)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            ComponentResourceManager resources = new ComponentResourceManager(typeof(AutoConfigurationDetailedSummaryForm));
            deviceLabel.Text = string.Format(resources.GetString("deviceLabel.Format"), device.DeviceName, device.IpAddress, device.MacAddress);
            AddStep(resources.GetString("Step.NetworkConfiguration"), networkConfigurationMessage);
            AddStep(resources.GetString("Step.FwUpgrade"), fwUpgradeMessage);
            AddStep(resources.GetString("Step.PasswordConfiguration"), passwordConfigurationMessage);
            AddStep(resources.GetString("Step.CameraImport"), veCameraImportMessage);
            AddStep(resources.GetString("Step.HttpsConfiguration"), httpsConfigurationMessage);
            Dbg.DebugTrace("( {0} )", device);
        }

        private void AddStep(string step, string message)
        {
            // The step name fills the first column and the message the second; the tooltip repeats
            // the message so long text can be read in full.
            ListViewItem item = stepsListView.Items.Add(step);
            item.SubItems.Add(message);
            item.ToolTipText = message;
        }
    }
}
