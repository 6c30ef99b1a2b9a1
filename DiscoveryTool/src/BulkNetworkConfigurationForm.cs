/*
 * Shows a dialog where the user gives each listed device a new IP address, then hands back the
 * before and after values. The constructor adds one list row per non-null device, prefilling the
 * new-address column from any earlier details that match the device's MAC and current address.
 * Double-clicking a row opens an IP editor over that row's new-address cell and disables the list.
 * Enter, OK or a click on the form commits the edit through PeformValidation, which checks the
 * format and uniqueness and writes the value back, while Escape drops it. On closing, every row is
 * copied into results, which GetResults returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

namespace DiscoveryTool
{
    public partial class BulkNetworkConfigurationForm : Form
    {
        /// <summary>
        /// Devices shown in the list, one row each, in the order given to the constructor.
        /// </summary>
        private List<Device> devices = new List<Device>();
        /// <summary>
        /// Filled only in the FormClosing handler, so it stays empty until the form has closed
        /// without being cancelled.
        /// </summary>
        List<NetworkConfigurationDetails> results = new List<NetworkConfigurationDetails>();
        List<NetworkConfigurationDetails> networkConfigurationDetails = new List<NetworkConfigurationDetails>();
        /// <summary>
        /// Index of the row whose new-address cell is being edited; it is set on double-click and
        /// read by the uniqueness check and by the write-back in PeformValidation.
        /// </summary>
        int selectedIndex;
        const int DEVICE_NAME_COLUMNINDEX = 0;
        const int MAC_ADDRESS_COLUMNINDEX = 1;
        const int CURRENT_IPADDRESS_COLUMNINDEX = 2;
        const int NEW_IPADDRESS_COLUMNINDEX = 3;

        /// <summary>
        /// Placeholder put in the new-address cell of the first row; comparisons against it keep
        /// the prompt from counting as an entered address.
        /// </summary>
        const string TEXT_HELPER = "Double click here to enter a new IP Address";
        const string TEXT_NO_CHANGES_WERE_MADE = "No changes were made, if you continue the Network Configuration step will be skipped. Do you wish to continue ?";

        /// <summary>
        /// One row's outcome: the device MAC, the address it had, and the address chosen for it,
        /// which is empty when none was entered.
        /// </summary>
        public class NetworkConfigurationDetails
        {           
            public string OriginalIPAddress{ get; set; }
            public string NewIPAddress { get; set; }
            public string MACAddress { get; set; }

            public NetworkConfigurationDetails(string macAddress, string originalIPAddress, string newIPAddress)
            {
                MACAddress = macAddress;
                OriginalIPAddress = originalIPAddress;
                NewIPAddress = newIPAddress;
            }

        }

        /// <summary>
        /// Any exception during setup is only traced, so the form can still open with the list
        /// partly filled.
        /// </summary>
        public BulkNetworkConfigurationForm(List<Device> cameraList, List<NetworkConfigurationDetails> ncDetails = null)
        {
            try
            {
                InitializeComponent();
                this.FormBorderStyle = FormBorderStyle.FixedSingle;
                this.devices = cameraList;
                // The editor stays hidden until a double-click places it over a cell.
                txtBox_EditControl.Visible = false;
                this.networkConfigurationDetails = ncDetails;
                PrePopulateListView(ncDetails);                
            }
            catch(Exception e)
            {
                Trace.WriteLine("[BulkNetworkConfigurationForm] - Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// While an edit is open, the dialog closes only if that edit passes validation; otherwise
        /// the error message is shown and the form stays open.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            if (txtBox_EditControl.Visible)
            {
                if (PeformValidation())
                {                    
                    this.DialogResult = DialogResult.OK;
                }
            }
            else
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult still raises FormClosing, so the no-changes prompt and the
            // filling of results also run for Close.
            this.DialogResult = DialogResult.Cancel;
        }

        private void listView_DoubleClick(object sender, EventArgs e)
        {
            var thisItem = new ListViewItem();
            var desc = "";
            int listViewCount = listView.Items.Count;

            //If you click on same subitem value again to edit, get rid of helper text
            foreach (ListViewItem item in listView.Items)
            {
                // Clears only the first row found with the placeholder, so the prompt disappears
                // as soon as any editing starts.
                if (item.SubItems[3].Text == TEXT_HELPER)
                {
                    item.SubItems[3].Text = "";
                    break;
                }
            }

            if (listView.SelectedItems.Count > 0)
            
                {

                    int x = 0;
                    int y = 0;
                    // With several rows selected, the last one wins, because each pass overwrites
                    // the position, the text and the target row.
                    foreach (ListViewItem item in listView.SelectedItems)
                    {
                        var tag = item.Tag.ToString();
                        thisItem = item;
                        desc = item.SubItems[3].Text;
                        x = item.SubItems[3].Bounds.X;
                        y = item.SubItems[3].Bounds.Y;
                    }
                    selectedIndex = thisItem.Index;

                    SetInPlaceEditingControl(x, y, desc);
                    // The list stays disabled until the edit is committed or dropped, so
                    // selectedIndex cannot change mid-edit.
                    listView.Enabled = false;
                }
        }

        private void txtBox_EditControl_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Character 13 is Enter.
            if (e.KeyChar == (char)13)
            {
                if (txtBox_EditControl.Visible  == true)
                {
                    //If you have used Enter to accept new value, default to OK
                    PeformValidation();
                }
            }

        }

        private void txtBox_EditControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == (int)Keys.Escape)
            {
                // Drops the edit without writing anything back, so the cell keeps its earlier
                // value.
                txtBox_EditControl.Visible = false;
                listView.Enabled = true;
            }

        }

        private void NetworkConfigurationForm_Click(object sender, EventArgs e)
        {
            // A click on the form's background commits an open edit the same way Enter does; if
            // validation fails, the editor stays open.
            if (txtBox_EditControl.Visible == true)
            {
                //If you decide not to modify and click away, default to OK
                PeformValidation();
            }
        }

        private void listView_Click(object sender, EventArgs e)
        {
            if (txtBox_EditControl.Visible == true)
            {
                //If you decide not to modify and click away, default to OK
                PeformValidation();
            }
        }

        private void BulkNetworkConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                // A row counts as changed only if its new-address cell holds something other than
                // empty or the placeholder.
                var atleastOneChangeHasBeenMade = false;
                foreach (ListViewItem item in listView.Items)
                {
                    if ( (item.SubItems[3].Text != "") && (item.SubItems[3].Text != TEXT_HELPER) )
                    {
                        atleastOneChangeHasBeenMade = true;
                        break;
                    }
                }

                if (atleastOneChangeHasBeenMade == false)
                {
                    // With nothing changed, answering No sets e.Cancel so the form stays open; Yes
                    // goes on and still records every row, with empty new addresses.
                    if (MessageBox.Show(TEXT_NO_CHANGES_WERE_MADE, this.Text, MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    {
                        atleastOneChangeHasBeenMade = true;
                    }
                    else
                    {
                        atleastOneChangeHasBeenMade = false;
                        e.Cancel = true;
                    }
                }

                if (atleastOneChangeHasBeenMade)
                {
                    //If you click on same subitem value again to edit, get rid of helper text
                    foreach (ListViewItem item in listView.Items)
                    {
                        // Strips any leftover placeholder so it is never reported as a new
                        // address.
                        if (item.SubItems[3].Text == TEXT_HELPER)
                        {
                            item.SubItems[3].Text = "";
                            break;
                        }
                    }

                    foreach (ListViewItem item in listView.Items)
                    {
                        // Columns 1, 2 and 3 hold the MAC, the current address and the new
                        // address, as placed by AddNewItem.
                        results.Add(new NetworkConfigurationDetails(item.SubItems[1].Text, item.SubItems[2].Text, item.SubItems[3].Text));
                    }

                }
            }
            catch (System.Exception err)
            {
                Trace.WriteLine("[BulkNetworkConfigurationForm:BulkNetworkConfigurationForm_FormClosing] Exception Error: " + err.ToString());
            }
        }

        /// <summary>
        /// Returns the rows collected on closing; before that, or after a cancelled close, the list
        /// is empty.
        /// </summary>
        public List<NetworkConfigurationDetails> GetResults()
        {
            return results;
        }

        private static string ShortIPAddress(string ipAddress)
        {
            return TORLEVO.Enterprise.NetUtilities.ShortFormIPAddress(ipAddress);
        }

        private void PrePopulateListView(List<NetworkConfigurationDetails> ncDetails = null)
        {
            // Counts only rows that were actually added, because null devices are skipped and a
            // failed add does not reach the increment; only the first counted row can get the
            // placeholder.
            int listViewItemIndex = 0;
            foreach (var device in devices)
            {
                if (device != null)
                {
                    try
                    {
                        // Marshals the add to the UI thread when called from another thread.
                        if (listView.InvokeRequired)
                        {
                            this.Invoke(new Action(() =>
                            {
                                AddNewItem(device, listViewItemIndex, ncDetails);
                            }));
                        }
                        else
                        {
                            AddNewItem(device, listViewItemIndex, ncDetails);
                        }                        
                        listViewItemIndex++;
                    }
                    catch (System.Exception err)
                    {
                        Trace.WriteLine("[BulkNetworkConfigurationForm:PrePopulateListView] Exception Error: " + err.ToString());
                    }
                }
            }
        }

        private void AddNewItem(Device dev, int listViewItemIndex, List<NetworkConfigurationDetails> ncDetails = null)
        {
            if (dev == null)
            {
                Trace.WriteLine("[BulkNetworkConfigurationForm:PrePopulateListView] Exception Error: ArgumentNullException: dev");
                return;
            }

            var ListViewItem = new ListViewItem();
            var shortIpAddress = ShortIPAddress(dev.IpAddress);
            var NewIpAddress = "";
            if (ncDetails != null)
            {
                foreach (var item in ncDetails)
                {
                    // The first earlier entry with the same MAC and the same shortened current
                    // address supplies the new address; with no match it stays empty.
                    if ((item.MACAddress == dev.MacAddress) && (item.OriginalIPAddress == shortIpAddress))
                    {
                        NewIpAddress = item.NewIPAddress;
                        break;
                    }
                }
            }

            // A new item already holds one empty subitem, so each insert pushes it further right
            // and these four land on columns 0 to 3.
            ListViewItem.SubItems.Insert(DEVICE_NAME_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, dev.DeviceName));
            ListViewItem.SubItems.Insert(MAC_ADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, dev.MacAddress));
            ListViewItem.SubItems.Insert(CURRENT_IPADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, shortIpAddress));
            ListViewItem.SubItems.Insert(NEW_IPADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, NewIpAddress));

            // Inserting again at the new-address column pushes the earlier entry one place right,
            // so this value is the one shown: the placeholder on the first row when no earlier
            // details were passed in, otherwise the carried-over address.
            if ((listViewItemIndex == 0) && (ncDetails == null))
            {
                ListViewItem.SubItems.Insert(NEW_IPADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, TEXT_HELPER));
            }
            else
            {
                ListViewItem.SubItems.Insert(NEW_IPADDRESS_COLUMNINDEX, new ListViewItem.ListViewSubItem(ListViewItem, NewIpAddress));
            }

            // The lower-cased device URN is kept on the row as its tag.
            ListViewItem.Tag = dev.UrnUuid.ToLower();
            listView.Items.Add(ListViewItem);

        }

        private bool IsIpAddressValid(string ipStr)
        {
            switch (ipStr)
            {
                case "255.255.255.255":
                    return false;
                case "0.0.0.0":
                    return false;
                case "127.0.0.0":
                    return false;
                default:
                    IPAddress ip;
                    return IPAddress.TryParse(ipStr, out ip);
            }
        }

        private bool IsIpAddressUnique(String ipAddress)
        {
            foreach (ListViewItem item in listView.Items)
            {
                if (item.Index != selectedIndex)
                {
                    if ((item.SubItems[CURRENT_IPADDRESS_COLUMNINDEX].Text == ipAddress) && (item.SubItems[NEW_IPADDRESS_COLUMNINDEX].Text == ""))
                    {
                        return false;
                    }
                }
            }

            // A clash also arises when another row has already been given the same new address.
            foreach (ListViewItem item in listView.Items)
            {
                if (item.Index != selectedIndex)
                {
                    if (item.SubItems[NEW_IPADDRESS_COLUMNINDEX].Text == ipAddress)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private int ValidateNewIpAddress()
        {
            //1: invalid ip, 2: ip duplicate, 0: success;
            if (txtBox_EditControl.Text == "...")
            {
                return 0;
            }

            if (!IsIpAddressValid(txtBox_EditControl.Text))
            {
                return 1;
            }

            if (!IsIpAddressUnique(txtBox_EditControl.Text))
            {
                return 2;
            }

            return 0;
        }

        private bool PeformValidation()
        {
            // Status codes: 0 accepts, 1 rejects a malformed address, 2 rejects a duplicate.
            var validationStatus = ValidateNewIpAddress();
            string newIpAddress = string.Empty;

            if (validationStatus == 0)
            {

                newIpAddress = txtBox_EditControl.Text;                

                if (newIpAddress == "...")
                {
                    newIpAddress = "";
                }

                // The write-back and the re-enabling of the list are marshalled to the UI thread
                // when needed, and both use selectedIndex from the last double-click.
                if (listView.InvokeRequired)
                {
                    this.Invoke(new Action(() =>
                    {
                        listView.Items[selectedIndex].SubItems[NEW_IPADDRESS_COLUMNINDEX].Text = newIpAddress;
                        listView.Enabled = true;
                    }));
                }

                else
                {
                    listView.Items[selectedIndex].SubItems[NEW_IPADDRESS_COLUMNINDEX].Text = newIpAddress;
                    listView.Enabled = true;
                }

                txtBox_EditControl.Visible = false;

            }
            else
            {
                if (validationStatus == 1)
                {
                    // On failure the editor stays visible and the list stays disabled, so the user
                    // must correct the value or press Escape.
                    var result = MessageBox.Show(txtBox_EditControl.Text + " IP Address is invalid");
                    return false;
                }
                else
                {
                    if (validationStatus == 2)
                    {
                        var result = MessageBox.Show(txtBox_EditControl.Text + " IP Address already exists");
                        return false;
                    }
                }
            }
            return true;
        }

        private void SetInPlaceEditingControl(int xPos, int yPos, string value )
        {
            try
            {
                txtBox_EditControl.Text = value;
                // Subitem bounds are relative to the list, so the offsets move the editor onto the
                // cell in form coordinates. For example, bounds at (440, 20) put the editor at
                // (453, 45).
                yPos = yPos + 25;
                xPos = xPos + 13;

                txtBox_EditControl.Location = new Point(xPos, yPos);
                // One pixel wider than the new-address column, so it covers the whole cell; with
                // the designer width of 140 that gives 141.
                txtBox_EditControl.Width = listView.Columns[3].Width + 1;
                txtBox_EditControl.Visible = true;
                // Focus sends the next keystrokes, including Enter and Escape, to the editor's key
                // handlers.
                txtBox_EditControl.Focus();
            }
            catch (System.Exception err)
            {
                Trace.WriteLine("[NetworkConfigurationForm:SetInPlaceEditingControl] Exception Error: " + err.ToString());
            }
        }
    }
}
