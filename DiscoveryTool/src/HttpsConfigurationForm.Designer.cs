namespace DiscoveryTool
{
    partial class HttpsConfigurationForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HttpsConfigurationForm));
            this.devicesListView = new System.Windows.Forms.ListView();
            this.nameColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.addressColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.resultColumnHeader = new System.Windows.Forms.ColumnHeader();
            this.httpsOnlyRadioButton = new System.Windows.Forms.RadioButton();
            this.httpAndHttpsRadioButton = new System.Windows.Forms.RadioButton();
            this.applyButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // devicesListView
            // 
            this.devicesListView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.devicesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.nameColumnHeader,
            this.addressColumnHeader,
            this.resultColumnHeader});
            this.devicesListView.FullRowSelect = true;
            this.devicesListView.Location = new System.Drawing.Point(12, 12);
            this.devicesListView.Size = new System.Drawing.Size(456, 200);
            this.devicesListView.Name = "devicesListView";
            this.devicesListView.TabStop = false;
            this.devicesListView.UseCompatibleStateImageBehavior = false;
            this.devicesListView.View = System.Windows.Forms.View.Details;
            resources.ApplyResources(this.nameColumnHeader, "nameColumnHeader");
            this.nameColumnHeader.Width = 180;
            resources.ApplyResources(this.addressColumnHeader, "addressColumnHeader");
            this.addressColumnHeader.Width = 120;
            resources.ApplyResources(this.resultColumnHeader, "resultColumnHeader");
            this.resultColumnHeader.Width = 150;
            // 
            // httpsOnlyRadioButton
            // 
            resources.ApplyResources(this.httpsOnlyRadioButton, "httpsOnlyRadioButton");
            this.httpsOnlyRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.httpsOnlyRadioButton.AutoSize = true;
            this.httpsOnlyRadioButton.Location = new System.Drawing.Point(12, 222);
            this.httpsOnlyRadioButton.Name = "httpsOnlyRadioButton";
            this.httpsOnlyRadioButton.TabIndex = 0;
            // 
            // httpAndHttpsRadioButton
            // 
            resources.ApplyResources(this.httpAndHttpsRadioButton, "httpAndHttpsRadioButton");
            this.httpAndHttpsRadioButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.httpAndHttpsRadioButton.AutoSize = true;
            this.httpAndHttpsRadioButton.Location = new System.Drawing.Point(12, 246);
            this.httpAndHttpsRadioButton.Name = "httpAndHttpsRadioButton";
            this.httpAndHttpsRadioButton.TabIndex = 1;
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.applyButton.Location = new System.Drawing.Point(312, 276);
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.Name = "applyButton";
            this.applyButton.TabIndex = 2;
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(393, 276);
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.Name = "closeButton";
            this.closeButton.TabIndex = 3;
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // HttpsConfigurationForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.closeButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 311);
            this.Controls.Add(this.devicesListView);
            this.Controls.Add(this.httpsOnlyRadioButton);
            this.Controls.Add(this.httpAndHttpsRadioButton);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.closeButton);
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "HttpsConfigurationForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView devicesListView;
        private System.Windows.Forms.ColumnHeader nameColumnHeader;
        private System.Windows.Forms.ColumnHeader addressColumnHeader;
        private System.Windows.Forms.ColumnHeader resultColumnHeader;
        private System.Windows.Forms.RadioButton httpsOnlyRadioButton;
        private System.Windows.Forms.RadioButton httpAndHttpsRadioButton;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button closeButton;
    }
}
