/*
 * Shows the outcome of a bulk license upload as a list with IP address, name, host and result
 * columns. The constructor wraps the succeeded and failed devices as iAPIDevice objects and keeps
 * the undetected entries as plain strings. It then fills the list in a fixed order: successes
 * first, then failures, then undetected entries, each with a result text taken from resources.
 * Rows for known devices carry their UrnUuid in the item Tag, so a later call for the same device
 * updates that row instead of adding one. Selecting exactly one row enables the details button,
 * which opens a detailed report dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DiscoveryTool
{
	public class UploadLicenseReportForm : Form
	{
		const int NUMBEROFCOLUMNS = 3;

		const int IPADDRESSCOLUMNINDEX = 0;
		const int NAMECOLUMNINDEX = 1;
		const int HOSTCOLUMNINDEX = 2;
		const int RESULTCOLUMNINDEX = 3;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView LicensedDevices_listView;
		private System.Windows.Forms.ColumnHeader colHdr_deviceIP;
		private System.Windows.Forms.ColumnHeader colHdr_deviceName;
		private System.Windows.Forms.ColumnHeader colHdr_HostID;
		private System.Windows.Forms.ColumnHeader colHdr_result;
		private System.Windows.Forms.Button btn_OK;
		private System.Windows.Forms.Button btn_details;
		
		List<iAPIDevice> successfulDevices = new List<iAPIDevice>();
		List<iAPIDevice> failedDevices = new List<iAPIDevice>();
		List<string> undetectedDevices = new List<string>();
		
		public UploadLicenseReportForm(List<Device> _successfulDevices, List<Device> _failedDevices, List<string> _undetectedDevices)
		{
			// Must run first: it creates the list view and buttons that SetupGUI and the fill step
			// use.
			InitializeComponent();
			
			foreach (Device dev in _successfulDevices)
			{
				iAPIDevice device = new iAPIDevice(dev);
				successfulDevices.Add(device);
			}
			
			foreach (Device dev in _failedDevices)
			{
				iAPIDevice device = new iAPIDevice(dev);
				failedDevices.Add(device);
			}
			
			// The caller's list is kept by reference, not copied, so later changes to it are seen
			// here and by the details dialog.
			undetectedDevices = _undetectedDevices;
				
			SetupGUI();
			AddNewDeviceToListView();
		}

		void SetupGUI()
		{
			// Details is enabled only for exactly one selected row, and btn_details_Click reads
			// SelectedItems[0] relying on this; at construction nothing is selected, so the button
			// starts disabled.
			if (this.LicensedDevices_listView.SelectedItems.Count == 1) {
				btn_details.Enabled = true;
			}
			else {
				btn_details.Enabled = false;
			}
		}

		void AddNewDeviceToListView()
		{
			foreach (iAPIDevice iDev in successfulDevices)
			{
				if (iDev != null)
				{
					AddDeviceToListView(iDev, Properties.Resources.BULK_LICENSING_RESULT_SUCCESS);
				}
			}
			
			// Failures are added after successes, so a device in both lists ends as failed: its
			// row is found by UrnUuid and only the result cell changes.
			foreach (iAPIDevice iDev in failedDevices)
			{
				if (iDev != null)
				{
					AddDeviceToListView(iDev, Properties.Resources.BULK_LICENSING_RESULT_FAILED);
				}
			}
			
			foreach (string str in undetectedDevices)
			{
				if (str != null)
				{
					AddDeviceToListView(str, Properties.Resources.BULK_LICENSING_RESULT_FAILED);
				}
			}
		}

		/// <summary>
		/// Updates the row whose Tag matches dev.UrnUuid, rewriting only cells whose text differs,
		/// or else appends a new row tagged with it. dev.UrnUuid must be non-empty, or
		/// FindListViewItem throws.
		/// </summary>
		void AddDeviceToListView(iAPIDevice dev, string result)
		{
			ListViewItem listItem = FindListViewItem(dev.UrnUuid);
			if (listItem != null)
			{
				if (String.Compare(listItem.SubItems[IPADDRESSCOLUMNINDEX].Text, dev.IPAddress) != 0) {
					listItem.SubItems[IPADDRESSCOLUMNINDEX].Text = dev.IPAddress;
				}
				if (String.Compare(listItem.SubItems[NAMECOLUMNINDEX].Text, dev.DeviceName) != 0) {
					listItem.SubItems[NAMECOLUMNINDEX].Text = dev.DeviceName;
				}
				if (String.Compare(listItem.SubItems[HOSTCOLUMNINDEX].Text, dev.MacAddress) != 0) {
					listItem.SubItems[HOSTCOLUMNINDEX].Text = dev.MacAddress;
				}
				if (String.Compare(listItem.SubItems[RESULTCOLUMNINDEX].Text, result) != 0) {
					listItem.SubItems[RESULTCOLUMNINDEX].Text = result;
				}
			}
			else 
			{
				listItem = new ListViewItem();
				listItem.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, dev.IPAddress));
				listItem.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, dev.DeviceName));
				listItem.SubItems.Insert(HOSTCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, dev.MacAddress));
				listItem.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, result));
				listItem.Tag = dev.UrnUuid;
				LicensedDevices_listView.Items.Add(listItem);
			}
		}

		/// <summary>
		/// Adds a row for an entry known only by a string: IP and name show a dash and the string
		/// goes in the host column. The empty Tag never matches a lookup, so duplicate strings each
		/// get their own row.
		/// </summary>
		void AddDeviceToListView(string dev, string result)
		{
			ListViewItem listItem = null;
			
			listItem = new ListViewItem();
			listItem.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, "-"));
			listItem.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, "-"));
			listItem.SubItems.Insert(HOSTCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, dev));
			listItem.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(listItem, result));
			listItem.Tag = "";
			LicensedDevices_listView.Items.Add(listItem);
		}

		/// <summary>
		/// Scans row Tags in order and compares them case-insensitively, since both sides are
		/// upper-cased; for example, a Tag of abc matches a search for ABC. Returns null when no
		/// row matches.
		/// </summary>
		ListViewItem FindListViewItem(string urnuuid)
		{
			if (string.IsNullOrEmpty(urnuuid))
				throw new ArgumentNullException("urnuuid");
			
			urnuuid = urnuuid.ToUpperInvariant();
			for (int i = 0; i < this.LicensedDevices_listView.Items.Count; i ++)
			{
				if (LicensedDevices_listView.Items[i].Tag.ToString().ToUpperInvariant().Equals(urnuuid))
				{
					return LicensedDevices_listView.Items[i];
				}
			}
			return null;
		}

		void btn_OK_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes this form when it is shown as a modal dialog.
			this.DialogResult = DialogResult.Cancel;
		}

		void btn_details_Click(object sender, EventArgs e)
		{
			iAPIDevice dev = new iAPIDevice();

			for (int i = 0; i < LicensedDevices_listView.SelectedItems.Count; i++)
			{
				dev = dev.GetDevice((string)LicensedDevices_listView.SelectedItems[i].Tag, successfulDevices);
			}
			
			string result = "";

			// Exactly one row is selected here, because the button is enabled only in that case.
			ListViewItem item = this.LicensedDevices_listView.SelectedItems[0];
			
			result = item.SubItems[RESULTCOLUMNINDEX].Text;

			// The detail dialog receives the selected row's host and result text together with all
			// three full lists.
			UploadLicenseDetailedReport fUploadLicenseDetailedReport = new UploadLicenseDetailedReport(
				item.SubItems[HOSTCOLUMNINDEX].Text,
				result,
				successfulDevices,
				failedDevices,
				undetectedDevices);
			fUploadLicenseDetailedReport.StartPosition = FormStartPosition.CenterParent;
			fUploadLicenseDetailedReport.ShowDialog();
		}

		void LicensedDevices_listView_SelectedIndexChanged(object sender, EventArgs e)
		{
			SetupGUI();
		}
	
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadLicenseReportForm));
			this.LicensedDevices_listView = new System.Windows.Forms.ListView();
			this.colHdr_deviceIP = new System.Windows.Forms.ColumnHeader();
			this.colHdr_deviceName = new System.Windows.Forms.ColumnHeader();
			this.colHdr_HostID = new System.Windows.Forms.ColumnHeader();
			this.colHdr_result = new System.Windows.Forms.ColumnHeader();
			this.btn_OK = new System.Windows.Forms.Button();
			this.btn_details = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// LicensedDevices_listView
			// 
			this.LicensedDevices_listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.colHdr_deviceIP,
				this.colHdr_deviceName,
				this.colHdr_HostID,
				this.colHdr_result});
			this.LicensedDevices_listView.FullRowSelect = true;
			this.LicensedDevices_listView.GridLines = true;
			this.LicensedDevices_listView.HideSelection = false;
			resources.ApplyResources(this.LicensedDevices_listView, "LicensedDevices_listView");
			this.LicensedDevices_listView.Name = "LicensedDevices_listView";
			this.LicensedDevices_listView.ShowItemToolTips = true;
			this.LicensedDevices_listView.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.LicensedDevices_listView.TileSize = new System.Drawing.Size(168, 30);
			this.LicensedDevices_listView.UseCompatibleStateImageBehavior = false;
			this.LicensedDevices_listView.View = System.Windows.Forms.View.Details;
			this.LicensedDevices_listView.SelectedIndexChanged += new System.EventHandler(this.LicensedDevices_listView_SelectedIndexChanged);
			// 
			// colHdr_deviceIP
			// 
			resources.ApplyResources(this.colHdr_deviceIP, "colHdr_deviceIP");
			// 
			// colHdr_deviceName
			// 
			resources.ApplyResources(this.colHdr_deviceName, "colHdr_deviceName");
			// 
			// colHdr_HostID
			// 
			resources.ApplyResources(this.colHdr_HostID, "colHdr_HostID");
			// 
			// colHdr_result
			// 
			resources.ApplyResources(this.colHdr_result, "colHdr_result");
			// 
			// btn_OK
			// 
			this.btn_OK.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.btn_OK, "btn_OK");
			this.btn_OK.Name = "btn_OK";
			this.btn_OK.UseVisualStyleBackColor = false;
			this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
			// 
			// btn_details
			// 
			this.btn_details.BackColor = System.Drawing.SystemColors.Control;
			resources.ApplyResources(this.btn_details, "btn_details");
			this.btn_details.Name = "btn_details";
			this.btn_details.UseVisualStyleBackColor = false;
			this.btn_details.Click += new System.EventHandler(this.btn_details_Click);
			// 
			// UploadLicenseReportForm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.btn_details);
			this.Controls.Add(this.btn_OK);
			this.Controls.Add(this.LicensedDevices_listView);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UploadLicenseReportForm";
			this.ResumeLayout(false);
		}
	}
}
