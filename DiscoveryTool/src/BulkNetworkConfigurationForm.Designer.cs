namespace DiscoveryTool
{
    partial class BulkNetworkConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkNetworkConfigurationForm));
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.btn_OK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.listView = new System.Windows.Forms.ListView();
            this.colHdr_DeviceName = new System.Windows.Forms.ColumnHeader();
            this.colHdr_MacAddress = new System.Windows.Forms.ColumnHeader();
            this.colHrd_CurrentIPAddress = new System.Windows.Forms.ColumnHeader();
            this.colHdr_NewIPAddress = new System.Windows.Forms.ColumnHeader();
            this.txtBox_EditControl = new IPAddressControlLib.IPAddressControl();
            this.SuspendLayout();
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(492, 250);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(86, 23);
            this.btn_Cancel.TabIndex = 0;
            this.btn_Cancel.Text = "Close";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(411, 250);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 1;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(137, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "List of devices to configure:";
            // 
            // listView
            // 
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHdr_DeviceName,
            this.colHdr_MacAddress,
            this.colHrd_CurrentIPAddress,
            this.colHdr_NewIPAddress});
            this.listView.FullRowSelect = true;
            this.listView.Location = new System.Drawing.Point(12, 25);
            this.listView.Name = "listView";
            this.listView.ShowItemToolTips = true;
            this.listView.Size = new System.Drawing.Size(566, 219);
            this.listView.TabIndex = 9;
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.Click += new System.EventHandler(this.listView_Click);
            this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
            // 
            // colHdr_DeviceName
            // 
            this.colHdr_DeviceName.Text = "Device Name";
            this.colHdr_DeviceName.Width = 160;
            // 
            // colHdr_MacAddress
            // 
            this.colHdr_MacAddress.Text = "MAC Address";
            this.colHdr_MacAddress.Width = 117;
            // 
            // colHrd_CurrentIPAddress
            // 
            this.colHrd_CurrentIPAddress.Text = "Current IP Address";
            this.colHrd_CurrentIPAddress.Width = 122;
            // 
            // colHdr_NewIPAddress
            // 
            this.colHdr_NewIPAddress.Text = "New IP Address";
            this.colHdr_NewIPAddress.Width = 140;
            // 
            // txtBox_EditControl
            // 
            this.txtBox_EditControl.AllowInternalTab = false;
            this.txtBox_EditControl.AutoHeight = true;
            this.txtBox_EditControl.BackColor = System.Drawing.SystemColors.Window;
            this.txtBox_EditControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtBox_EditControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.txtBox_EditControl.Location = new System.Drawing.Point(482, 25);
            this.txtBox_EditControl.MinimumSize = new System.Drawing.Size(87, 20);
            this.txtBox_EditControl.Name = "txtBox_EditControl";
            this.txtBox_EditControl.ReadOnly = false;
            this.txtBox_EditControl.Size = new System.Drawing.Size(96, 20);
            this.txtBox_EditControl.TabIndex = 10;
            this.txtBox_EditControl.Text = "...";
            this.txtBox_EditControl.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBox_EditControl_KeyDown);
            this.txtBox_EditControl.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtBox_EditControl_KeyPress);
            // 
            // BulkNetworkConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(593, 289);
            this.Controls.Add(this.txtBox_EditControl);
            this.Controls.Add(this.listView);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkNetworkConfigurationForm";
            this.Text = "Network Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BulkNetworkConfigurationForm_FormClosing);
            this.Click += new System.EventHandler(this.NetworkConfigurationForm_Click);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader colHdr_DeviceName;
        private System.Windows.Forms.ColumnHeader colHdr_MacAddress;
        private System.Windows.Forms.ColumnHeader colHrd_CurrentIPAddress;
        private System.Windows.Forms.ColumnHeader colHdr_NewIPAddress;
        private IPAddressControlLib.IPAddressControl txtBox_EditControl;
    }
}
