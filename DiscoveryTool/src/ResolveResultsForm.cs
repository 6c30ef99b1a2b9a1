/*
 * Shows the outcome of conflict resolution as one read-only list row per device, walking every
 * conflict and every device in it in the order given. Each row's status text comes from this
 * form's resources, keyed by the device status, and gets a rebooting note wrapped around it when
 * needed. Its icon comes from GetImageIndex, whose indices depend on the three images being added
 * to statusImageList in the order the constants name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    /// <summary>
    /// Read-only list of every device of the resolved conflicts: name, MAC, old and new address
    /// and how its resolution ended.
    /// </summary>
    public partial class ResolveResultsForm : Form
    {
        /// <summary>
        /// Image indices in statusImageList.
        /// </summary>
        private const int SuccessImageIndex = 0;
        private const int FailedImageIndex = 1;
        private const int EmptyImageIndex = 2;

        public ResolveResultsForm(List<Conflicts> conflicts)
        {
            InitializeComponent();
            Program.ApplyCultureInfo(this);

            // Added in index order 0, 1, 2; moving one of these lines changes which picture each
            // constant points at.
            statusImageList.Images.Add(Properties.Resources.SuccessImage);
            statusImageList.Images.Add(Properties.Resources.FailedImage);
            statusImageList.Images.Add(Properties.Resources.EmptyImage);

            ComponentResourceManager resources = new ComponentResourceManager(typeof(ResolveResultsForm));
            foreach (Conflicts conflict in conflicts)
            {
                foreach (ConflictingDevice device in conflict.conflictingDevices)
                {
                    // The key is "Status." plus the enum member name, e.g.
                    // "Status.NoFreeAddresses"; when no such resource exists the bare member name
                    // is shown instead.
                    string status = resources.GetString("Status." + device.Status) ?? device.Status.ToString();
                    if (device.Rebooting)
                    {
                        // Status.Rebooting is used as a format whose {0} receives the already
                        // translated status text.
                        status = string.Format(resources.GetString("Status.Rebooting"), status);
                    }

                    ListViewItem item = resultsListView.Items.Add(device.Name);
                    item.SubItems.Add(device.MacAddress);
                    item.SubItems.Add(device.OldIpAddress);
                    item.SubItems.Add(device.NewIpAddress);
                    item.SubItems.Add(status);
                    item.ImageIndex = GetImageIndex(device.Status);
                    Dbg.DebugTrace("{0}: {1}", device, status);
                }
            }
        }

        /// <summary>
        /// NotMoving shares the success icon with Success, and four statuses share the failure
        /// icon; any other value gets the empty image.
        /// </summary>
        private static int GetImageIndex(ResolveStatus status)
        {
            switch (status)
            {
                case ResolveStatus.Success:
                case ResolveStatus.NotMoving:
                    return SuccessImageIndex;
                case ResolveStatus.Failure:
                case ResolveStatus.NoFreeAddresses:
                case ResolveStatus.UnableToMove:
                case ResolveStatus.UnknownCredentials:
                    return FailedImageIndex;
                default:
                    return EmptyImageIndex;
            }
        }
    }
}
