namespace DiscoveryTool
{
    partial class AccessControlForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AccessControlForm));
            this.deviceLabel = new System.Windows.Forms.Label();
            this.securityTypeLabel = new System.Windows.Forms.Label();
            this.securityTypeValueLabel = new System.Windows.Forms.Label();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.resultLabel = new System.Windows.Forms.Label();
            this.applyButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // deviceLabel
            // 
            this.deviceLabel.AutoSize = true;
            this.deviceLabel.Location = new System.Drawing.Point(12, 12);
            this.deviceLabel.Name = "deviceLabel";
            // 
            // securityTypeLabel
            // 
            resources.ApplyResources(this.securityTypeLabel, "securityTypeLabel");
            this.securityTypeLabel.AutoSize = true;
            this.securityTypeLabel.Location = new System.Drawing.Point(12, 40);
            this.securityTypeLabel.Name = "securityTypeLabel";
            // 
            // securityTypeValueLabel
            // 
            this.securityTypeValueLabel.AutoSize = true;
            this.securityTypeValueLabel.Location = new System.Drawing.Point(120, 40);
            this.securityTypeValueLabel.Name = "securityTypeValueLabel";
            // 
            // usernameLabel
            // 
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.AutoSize = true;
            this.usernameLabel.Location = new System.Drawing.Point(12, 70);
            this.usernameLabel.Name = "usernameLabel";
            // 
            // usernameTextBox
            // 
            this.usernameTextBox.Location = new System.Drawing.Point(120, 67);
            this.usernameTextBox.Size = new System.Drawing.Size(200, 20);
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.TabIndex = 0;
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.AutoSize = true;
            this.passwordLabel.Location = new System.Drawing.Point(12, 98);
            this.passwordLabel.Name = "passwordLabel";
            // 
            // passwordTextBox
            // 
            this.passwordTextBox.Location = new System.Drawing.Point(120, 95);
            this.passwordTextBox.Size = new System.Drawing.Size(200, 20);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.TabIndex = 1;
            this.passwordTextBox.UseSystemPasswordChar = true;
            // 
            // resultLabel
            // 
            this.resultLabel.AutoSize = true;
            this.resultLabel.Location = new System.Drawing.Point(12, 126);
            this.resultLabel.Name = "resultLabel";
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Location = new System.Drawing.Point(164, 152);
            this.applyButton.Size = new System.Drawing.Size(75, 23);
            this.applyButton.Name = "applyButton";
            this.applyButton.TabIndex = 2;
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.Location = new System.Drawing.Point(245, 152);
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.Name = "closeButton";
            this.closeButton.TabIndex = 3;
            this.closeButton.UseVisualStyleBackColor = true;
            // 
            // AccessControlForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.applyButton;
            this.CancelButton = this.closeButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 187);
            this.Controls.Add(this.deviceLabel);
            this.Controls.Add(this.securityTypeLabel);
            this.Controls.Add(this.securityTypeValueLabel);
            this.Controls.Add(this.usernameLabel);
            this.Controls.Add(this.usernameTextBox);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.passwordTextBox);
            this.Controls.Add(this.resultLabel);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "AccessControlForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label deviceLabel;
        private System.Windows.Forms.Label securityTypeLabel;
        private System.Windows.Forms.Label securityTypeValueLabel;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.Label resultLabel;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button closeButton;
    }
}
