namespace DiscoveryTool
{
    partial class MultipleNetworkSettingsResultsForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleNetworkSettingsResultsForm));
            this.resultsListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
                        this.oldAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.newAddressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.descriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.statusImageList = new System.Windows.Forms.ImageList(this.components);
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // resultsListView
            // 
            this.resultsListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.resultsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.oldAddressColumnHeader,
            this.newAddressColumnHeader,
            this.statusColumnHeader,
            this.descriptionColumnHeader});
            this.resultsListView.FullRowSelect = true;
            this.resultsListView.Location = new System.Drawing.Point(12, 12);
            this.resultsListView.Size = new System.Drawing.Size(636, 240);
            this.resultsListView.Name = "resultsListView";
            this.resultsListView.SmallImageList = this.statusImageList;
            this.resultsListView.TabIndex = 1;
            this.resultsListView.UseCompatibleStateImageBehavior = false;
            this.resultsListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.nameColumnHeader, "nameColumnHeader");
            this.nameColumnHeader.Width = 170;
            resources.ApplyResources(this.oldAddressColumnHeader, "oldAddressColumnHeader");
            this.oldAddressColumnHeader.Width = 105;
            resources.ApplyResources(this.newAddressColumnHeader, "newAddressColumnHeader");
            this.newAddressColumnHeader.Width = 105;
            resources.ApplyResources(this.statusColumnHeader, "statusColumnHeader");
            this.statusColumnHeader.Width = 90;
            resources.ApplyResources(this.descriptionColumnHeader, "descriptionColumnHeader");
            this.descriptionColumnHeader.Width = 220;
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
            this.okButton.Location = new System.Drawing.Point(573, 262);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 0;
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // MultipleNetworkSettingsResultsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(660, 297);
            this.Controls.Add(this.resultsListView);
            this.Controls.Add(this.okButton);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Name = "MultipleNetworkSettingsResultsForm";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView resultsListView;
        private System.Windows.Forms.ColumnHeader nameColumnHeader;
        private System.Windows.Forms.ColumnHeader oldAddressColumnHeader;
        private System.Windows.Forms.ColumnHeader newAddressColumnHeader;
        private System.Windows.Forms.ColumnHeader statusColumnHeader;
        private System.Windows.Forms.ColumnHeader descriptionColumnHeader;
        private System.Windows.Forms.ImageList statusImageList;
        private System.Windows.Forms.Button okButton;
    }
}
