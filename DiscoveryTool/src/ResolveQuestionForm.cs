using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Asks how to resolve one group of devices that share an IP address: by DHCP or by free
    /// static addresses from a range of the same subnet; for this group only (OK), for all the
    /// remaining groups (OK to all), not at all (Skip), or to stop resolving (Cancel).
    /// </summary>
    public partial class ResolveQuestionForm : Form
    {
        public enum ResolveDialogResult { Ok, OkToAll, Skip, Cancel }

        /// <summary>
        /// Host part of the proposed range: neither .0/.1 nor .254/.255.
        /// </summary>
        private const int MinimumRangeValue = 2;
        private const int MaximumRangeValue = 253;

        private readonly Conflicts conflict;

        public ResolveQuestionForm(Conflicts conflict, int conflictGroupCount)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            this.conflict = conflict;
            ResolveResult = ResolveDialogResult.Cancel;
            UseDhcp = false;
            SubnetStartAddress = string.Empty;
            SubnetEndAddress = string.Empty;

            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResolveQuestionForm));
            questionLabel.Text = string.Format(resources.GetString("questionLabel.Format"),
                conflict.conflictingDevices.Count, conflict.conflictingIpAddress, conflict.nicIpAddress, conflictGroupCount);
            foreach (ConflictingDevice device in conflict.conflictingDevices)
            {
                ListViewItem item = devicesListView.Items.Add(device.Name);
                item.SubItems.Add(device.MacAddress);
                item.SubItems.Add(device.Model);
                item.SubItems.Add(device.DhcpSupported ? Properties.Resources.RESULT_TRUE : Properties.Resources.RESULT_FALSE);
            }

            // The proposed range lies in the subnet of the network card that sees the devices.
            string subnet = DiscoveryHelper.ExtractSubnetStringFromFullIPv4(NetUtilities.IsIPv4(conflict.nicIpAddress)
                ? conflict.nicIpAddress : conflict.conflictingIpAddress);
            if (!string.IsNullOrEmpty(subnet))
            {
                startAddressTextBox.Text = subnet + "." + MinimumRangeValue;
                endAddressTextBox.Text = subnet + "." + MaximumRangeValue;
            }

            dhcpRadioButton.Enabled = conflict.conflictingDevices.Any(X => X.DhcpSupported);
            okToAllButton.Enabled = 1 < conflictGroupCount;
            staticRadioButton.Checked = true;
            Dbg.DebugTrace("( {0} on {1} via {2}, {3} group(s) )", conflict.conflictingDevices.Count, conflict.conflictingIpAddress,
                conflict.nicIpAddress, conflictGroupCount);
        }

        public ResolveDialogResult ResolveResult { get; private set; }
        public bool UseDhcp { get; private set; }
        public string SubnetStartAddress { get; private set; }
        public string SubnetEndAddress { get; private set; }

        /// <summary>
        /// The range is needed for static addresses, and with DHCP for the devices that do not
        /// support it.
        /// </summary>
        private bool RangeNeeded
        {
            get { return staticRadioButton.Checked || conflict.conflictingDevices.Any(X => !X.DhcpSupported); }
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            startAddressTextBox.Enabled = endAddressTextBox.Enabled = toLabel.Enabled = RangeNeeded;
        }

        /// <summary>
        /// A valid range is two IPv4 addresses of one subnet (first three parts), the start not
        /// after the end.
        /// </summary>
        private bool IsValidRange(string start, string end)
        {
            IPAddress first, last;
            return IPAddress.TryParse(start, out first) && IPAddress.TryParse(end, out last) &&
                AddressFamily.InterNetwork == first.AddressFamily && AddressFamily.InterNetwork == last.AddressFamily &&
                first.GetAddressBytes().Take(3).SequenceEqual(last.GetAddressBytes().Take(3)) &&
                first.GetAddressBytes()[3] <= last.GetAddressBytes()[3];
        }

        private void Answer(ResolveDialogResult result)
        {
            if ((ResolveDialogResult.Ok == result || ResolveDialogResult.OkToAll == result) && RangeNeeded &&
                !IsValidRange(startAddressTextBox.Text.Trim(), endAddressTextBox.Text.Trim()))
            {
                MessageBox.Show(this, Properties.Resources.RESOLVE_CONFLICT_INVALID_IP_ENTERED, Properties.Resources.GENERIC_MESSAGE_BOX_TITLE);
                startAddressTextBox.Focus();
                return;
            }

            ResolveResult = result;
            UseDhcp = dhcpRadioButton.Checked;
            SubnetStartAddress = startAddressTextBox.Text.Trim();
            SubnetEndAddress = endAddressTextBox.Text.Trim();
            Dbg.DebugTrace("{0}: dhcp={1} [{2} .. {3}]", ResolveResult, UseDhcp, SubnetStartAddress, SubnetEndAddress);
            DialogResult = ResolveDialogResult.Cancel == result ? DialogResult.Cancel : DialogResult.OK;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            Answer(ResolveDialogResult.Ok);
        }

        private void okToAllButton_Click(object sender, EventArgs e)
        {
            Answer(ResolveDialogResult.OkToAll);
        }

        private void skipButton_Click(object sender, EventArgs e)
        {
            Answer(ResolveDialogResult.Skip);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Answer(ResolveDialogResult.Cancel);
        }
    }
}
