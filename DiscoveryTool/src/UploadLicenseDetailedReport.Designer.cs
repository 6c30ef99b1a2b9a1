namespace DiscoveryTool
{
    partial class UploadLicenseDetailedReport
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UploadLicenseDetailedReport));
            this.detailsListView = new System.Windows.Forms.ListView();
            this.itemColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.valueColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // detailsListView
            // 
            this.detailsListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.detailsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.itemColumnHeader,
            this.valueColumnHeader});
            this.detailsListView.FullRowSelect = true;
            this.detailsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.detailsListView.Location = new System.Drawing.Point(12, 12);
            this.detailsListView.Size = new System.Drawing.Size(536, 200);
            this.detailsListView.Name = "detailsListView";
            this.detailsListView.SmallImageList = this.statusImageList;
            this.detailsListView.TabIndex = 1;
            this.detailsListView.UseCompatibleStateImageBehavior = false;
            this.detailsListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.itemColumnHeader, "itemColumnHeader");
            this.itemColumnHeader.Width = 140;
            resources.ApplyResources(this.valueColumnHeader, "valueColumnHeader");
            this.valueColumnHeader.Width = 370;
            // 
            // statusImageList
            // 
            this.statusImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.statusImageList.ImageSize = new System.Drawing.Size(16, 16);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(473, 222);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 0;
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // UploadLicenseDetailedReport
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 257);
            this.Controls.Add(this.detailsListView);
            this.Controls.Add(this.okButton);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "UploadLicenseDetailedReport";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView detailsListView;
        private System.Windows.Forms.ColumnHeader itemColumnHeader;
        private System.Windows.Forms.ColumnHeader valueColumnHeader;
        private System.Windows.Forms.ImageList statusImageList;
        private System.Windows.Forms.Button okButton;
    }
}
