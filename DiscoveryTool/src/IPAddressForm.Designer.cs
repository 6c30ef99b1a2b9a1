namespace DiscoveryTool
{
    partial class IPAddressForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IPAddressForm));
            this.useDHCPRadio = new System.Windows.Forms.RadioButton();
            this.manualIPRadio = new System.Windows.Forms.RadioButton();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.deviceIPAddressControl = new IPAddressControlLib.IPAddressControl();
            this.ipAddressLabel = new System.Windows.Forms.Label();
            this.subnetMaskControl = new IPAddressControlLib.IPAddressControl();
            this.gatewayLabel = new System.Windows.Forms.Label();
            this.gatewayAddressControl = new IPAddressControlLib.IPAddressControl();
            this.subnetLabel = new System.Windows.Forms.Label();
            this.ipGroupBox = new System.Windows.Forms.GroupBox();
            this.primaryDNSAddress = new IPAddressControlLib.IPAddressControl();
            this.dnsLabel = new System.Windows.Forms.Label();
            this.device = new System.Windows.Forms.Label();
            this.model = new System.Windows.Forms.Label();
            this.macLabel = new System.Windows.Forms.Label();
            this.deviceName = new System.Windows.Forms.TextBox();
            this.modelName = new System.Windows.Forms.TextBox();
            this.macAddress = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.deviceipSubnetControl = new IPAddressControlLib.IPAddressControl();
            this.nicAddressLabel = new System.Windows.Forms.Label();
            this.ipGroupBox.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // useDHCPRadio
            // 
            resources.ApplyResources(this.useDHCPRadio, "useDHCPRadio");
            this.useDHCPRadio.Name = "useDHCPRadio";
            this.useDHCPRadio.TabStop = true;
            this.useDHCPRadio.UseVisualStyleBackColor = true;
            this.useDHCPRadio.CheckedChanged += new System.EventHandler(this.useDHCPRadio_CheckedChanged);
            // 
            // manualIPRadio
            // 
            resources.ApplyResources(this.manualIPRadio, "manualIPRadio");
            this.manualIPRadio.Name = "manualIPRadio";
            this.manualIPRadio.TabStop = true;
            this.manualIPRadio.UseVisualStyleBackColor = true;
            this.manualIPRadio.CheckedChanged += new System.EventHandler(this.manualIPRadio_CheckedChanged);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // deviceIPAddressControl
            // 
            this.deviceIPAddressControl.AllowInternalTab = false;
            this.deviceIPAddressControl.AutoHeight = true;
            this.deviceIPAddressControl.BackColor = System.Drawing.SystemColors.Window;
            this.deviceIPAddressControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.deviceIPAddressControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.deviceIPAddressControl, "deviceIPAddressControl");
            this.deviceIPAddressControl.Name = "deviceIPAddressControl";
            this.deviceIPAddressControl.ReadOnly = false;
            this.deviceIPAddressControl.TextChanged += new System.EventHandler(this.deviceIPAddressControl_TextChanged);
            // 
            // ipAddressLabel
            // 
            resources.ApplyResources(this.ipAddressLabel, "ipAddressLabel");
            this.ipAddressLabel.Name = "ipAddressLabel";
            // 
            // subnetMaskControl
            // 
            this.subnetMaskControl.AllowInternalTab = false;
            this.subnetMaskControl.AutoHeight = true;
            this.subnetMaskControl.BackColor = System.Drawing.SystemColors.Window;
            this.subnetMaskControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.subnetMaskControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.subnetMaskControl, "subnetMaskControl");
            this.subnetMaskControl.Name = "subnetMaskControl";
            this.subnetMaskControl.ReadOnly = false;
            this.subnetMaskControl.TextChanged += new System.EventHandler(this.subnetMaskControl_TextChanged);
            // 
            // gatewayLabel
            // 
            resources.ApplyResources(this.gatewayLabel, "gatewayLabel");
            this.gatewayLabel.Name = "gatewayLabel";
            // 
            // gatewayAddressControl
            // 
            this.gatewayAddressControl.AllowInternalTab = false;
            this.gatewayAddressControl.AutoHeight = true;
            this.gatewayAddressControl.BackColor = System.Drawing.SystemColors.Window;
            this.gatewayAddressControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gatewayAddressControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.gatewayAddressControl, "gatewayAddressControl");
            this.gatewayAddressControl.Name = "gatewayAddressControl";
            this.gatewayAddressControl.ReadOnly = false;
            this.gatewayAddressControl.TextChanged += new System.EventHandler(this.gatewayAddressControl_TextChanged);
            // 
            // subnetLabel
            // 
            resources.ApplyResources(this.subnetLabel, "subnetLabel");
            this.subnetLabel.Name = "subnetLabel";
            // 
            // ipGroupBox
            // 
            this.ipGroupBox.Controls.Add(this.deviceipSubnetControl);
            this.ipGroupBox.Controls.Add(this.nicAddressLabel);
            this.ipGroupBox.Controls.Add(this.primaryDNSAddress);
            this.ipGroupBox.Controls.Add(this.dnsLabel);
            this.ipGroupBox.Controls.Add(this.deviceIPAddressControl);
            this.ipGroupBox.Controls.Add(this.ipAddressLabel);
            this.ipGroupBox.Controls.Add(this.manualIPRadio);
            this.ipGroupBox.Controls.Add(this.subnetMaskControl);
            this.ipGroupBox.Controls.Add(this.gatewayAddressControl);
            this.ipGroupBox.Controls.Add(this.gatewayLabel);
            this.ipGroupBox.Controls.Add(this.subnetLabel);
            resources.ApplyResources(this.ipGroupBox, "ipGroupBox");
            this.ipGroupBox.Name = "ipGroupBox";
            this.ipGroupBox.TabStop = false;
            // 
            // primaryDNSAddress
            // 
            this.primaryDNSAddress.AllowInternalTab = false;
            this.primaryDNSAddress.AutoHeight = true;
            this.primaryDNSAddress.BackColor = System.Drawing.SystemColors.Window;
            this.primaryDNSAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.primaryDNSAddress.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.primaryDNSAddress, "primaryDNSAddress");
            this.primaryDNSAddress.Name = "primaryDNSAddress";
            this.primaryDNSAddress.ReadOnly = false;
            this.primaryDNSAddress.TextChanged += new System.EventHandler(this.primaryDNSAddress_TextChanged);
            // 
            // dnsLabel
            // 
            resources.ApplyResources(this.dnsLabel, "dnsLabel");
            this.dnsLabel.Name = "dnsLabel";
            // 
            // device
            // 
            resources.ApplyResources(this.device, "device");
            this.device.Name = "device";
            // 
            // model
            // 
            resources.ApplyResources(this.model, "model");
            this.model.Name = "model";
            // 
            // macLabel
            // 
            resources.ApplyResources(this.macLabel, "macLabel");
            this.macLabel.Name = "macLabel";
            // 
            // deviceName
            // 
            resources.ApplyResources(this.deviceName, "deviceName");
            this.deviceName.Name = "deviceName";
            // 
            // modelName
            // 
            resources.ApplyResources(this.modelName, "modelName");
            this.modelName.Name = "modelName";
            // 
            // macAddress
            // 
            resources.ApplyResources(this.macAddress, "macAddress");
            this.macAddress.Name = "macAddress";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.ipGroupBox);
            this.panel1.Controls.Add(this.useDHCPRadio);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // deviceipSubnetControl
            // 
            this.deviceipSubnetControl.AllowInternalTab = false;
            this.deviceipSubnetControl.AutoHeight = true;
            this.deviceipSubnetControl.BackColor = System.Drawing.SystemColors.Window;
            this.deviceipSubnetControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.deviceipSubnetControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.deviceipSubnetControl, "deviceipSubnetControl");
            this.deviceipSubnetControl.Name = "deviceipSubnetControl";
            this.deviceipSubnetControl.ReadOnly = true;
            // 
            // nicAddressLabel
            // 
            resources.ApplyResources(this.nicAddressLabel, "nicAddressLabel");
            this.nicAddressLabel.Name = "nicAddressLabel";
            // 
            // IPAddressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.macAddress);
            this.Controls.Add(this.modelName);
            this.Controls.Add(this.deviceName);
            this.Controls.Add(this.macLabel);
            this.Controls.Add(this.model);
            this.Controls.Add(this.device);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IPAddressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.IPAddressForm_Load);
            this.ipGroupBox.ResumeLayout(false);
            this.ipGroupBox.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.RadioButton useDHCPRadio;
        private System.Windows.Forms.RadioButton manualIPRadio;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private IPAddressControlLib.IPAddressControl deviceIPAddressControl;
        private System.Windows.Forms.Label ipAddressLabel;
        private IPAddressControlLib.IPAddressControl subnetMaskControl;
        private System.Windows.Forms.Label gatewayLabel;
        private IPAddressControlLib.IPAddressControl gatewayAddressControl;
        private System.Windows.Forms.Label subnetLabel;
        private System.Windows.Forms.GroupBox ipGroupBox;
        private System.Windows.Forms.Label device;
        private System.Windows.Forms.Label model;
        private System.Windows.Forms.Label macLabel;
        private System.Windows.Forms.TextBox deviceName;
        private System.Windows.Forms.TextBox modelName;
        private System.Windows.Forms.TextBox macAddress;
        private IPAddressControlLib.IPAddressControl primaryDNSAddress;
        private System.Windows.Forms.Label dnsLabel;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip toolTip1;
        private IPAddressControlLib.IPAddressControl deviceipSubnetControl;
        private System.Windows.Forms.Label nicAddressLabel;
    }
}
