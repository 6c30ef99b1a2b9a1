namespace DiscoveryTool
{
    partial class AutoConfigurationDetailedSummaryForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoConfigurationDetailedSummaryForm));
            this.deviceLabel = new System.Windows.Forms.Label();
            this.stepsListView = new System.Windows.Forms.ListView();
            this.stepColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.messageColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new System.Drawing.Point(12, 12);
            this.deviceLabel.Name = "deviceLabel";
            // 
            // stepsListView
            // 
            this.stepsListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.stepsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.stepColumnHeader,
            this.messageColumnHeader});
            this.stepsListView.FullRowSelect = true;
            this.stepsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.stepsListView.Location = new System.Drawing.Point(12, 36);
            this.stepsListView.Size = new System.Drawing.Size(596, 140);
            this.stepsListView.Name = "stepsListView";
            this.stepsListView.ShowItemToolTips = true;
            this.stepsListView.TabIndex = 1;
            this.stepsListView.UseCompatibleStateImageBehavior = false;
            this.stepsListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.stepColumnHeader, "stepColumnHeader");
            this.stepColumnHeader.Width = 170;
            resources.ApplyResources(this.messageColumnHeader, "messageColumnHeader");
            this.messageColumnHeader.Width = 400;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(533, 186);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 0;
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // AutoConfigurationDetailedSummaryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(620, 221);
            this.Controls.Add(this.deviceLabel);
            this.Controls.Add(this.stepsListView);
            this.Controls.Add(this.okButton);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "AutoConfigurationDetailedSummaryForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label deviceLabel;
        private System.Windows.Forms.ListView stepsListView;
        private System.Windows.Forms.ColumnHeader stepColumnHeader;
        private System.Windows.Forms.ColumnHeader messageColumnHeader;
        private System.Windows.Forms.Button okButton;
    }
}
