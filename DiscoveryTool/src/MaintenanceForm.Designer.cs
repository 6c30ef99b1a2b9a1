namespace DiscoveryTool
{
    partial class MaintenanceForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MaintenanceForm));
            this.closeButton = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.identityTab = new System.Windows.Forms.TabPage();
            this.deviceNameControl = new System.Windows.Forms.TextBox();
            this.idTabNameLabel = new System.Windows.Forms.Label();
            this.setHostnameButton = new System.Windows.Forms.Button();
            this.modelControl = new System.Windows.Forms.TextBox();
            this.idTabModelLabel = new System.Windows.Forms.Label();
            this.manufacturerControl = new System.Windows.Forms.TextBox();
            this.idTabManufacturerLabel = new System.Windows.Forms.Label();
            this.ipAddressControl = new System.Windows.Forms.TextBox();
            this.idTabIpLabel = new System.Windows.Forms.Label();
            this.macAddressControl = new System.Windows.Forms.TextBox();
            this.idTabMacLabel = new System.Windows.Forms.Label();
            this.uuidControl = new System.Windows.Forms.TextBox();
            this.idTabUuidLabel = new System.Windows.Forms.Label();
            this.hostnameControl = new System.Windows.Forms.TextBox();
            this.idTabHostnameLabel = new System.Windows.Forms.Label();
            this.refreshIdentityButton = new System.Windows.Forms.Button();
            this.networkTab = new System.Windows.Forms.TabPage();
            this.ipOtherGroup = new System.Windows.Forms.GroupBox();
            this.netTabSubnetLabel = new System.Windows.Forms.Label();
            this.setIpOnlyControl = new System.Windows.Forms.RadioButton();
            this.setAllFieldsControl = new System.Windows.Forms.RadioButton();
            this.dnsServerControl = new IPAddressControlLib.IPAddressControl();
            this.netTabDnsLabel = new System.Windows.Forms.Label();
            this.ipGatewayControl = new IPAddressControlLib.IPAddressControl();
            this.netTabGatewayLabel = new System.Windows.Forms.Label();
            this.subnetMaskControl = new IPAddressControlLib.IPAddressControl();
            this.networkApplyButton = new System.Windows.Forms.Button();
            this.ipAddressGroup = new System.Windows.Forms.GroupBox();
            this.netTabToLabel = new System.Windows.Forms.Label();
            this.ipAddressControlMax = new IPAddressControlLib.IPAddressControl();
            this.ipAddressControlMin = new IPAddressControlLib.IPAddressControl();
            this.useStaticControl = new System.Windows.Forms.RadioButton();
            this.useDhcpControl = new System.Windows.Forms.RadioButton();
            this.setSelectedControl = new System.Windows.Forms.RadioButton();
            this.setAllDevicesControl = new System.Windows.Forms.RadioButton();
            this.networkv6Tab = new System.Windows.Forms.TabPage();
            this.ipv6OtherGroup = new System.Windows.Forms.GroupBox();
            this.ipv6GatewayControl = new System.Windows.Forms.TextBox();
            this.ipv6DnsServerControl = new System.Windows.Forms.TextBox();
            this.ipv6SubnetMaskControl = new System.Windows.Forms.TextBox();
            this.netTabipv6SubnetLabel = new System.Windows.Forms.Label();
            this.ipv6SetIpOnlyControl = new System.Windows.Forms.RadioButton();
            this.ipv6SetAllFieldsControl = new System.Windows.Forms.RadioButton();
            this.netTabipv6DnsLabel = new System.Windows.Forms.Label();
            this.netTabipv6GatewayLabel = new System.Windows.Forms.Label();
            this.ipv6NetworkApplyButton = new System.Windows.Forms.Button();
            this.ipv6AddressGroup = new System.Windows.Forms.GroupBox();
            this.ipv6AddressControlMin = new System.Windows.Forms.TextBox();
            this.ipv6AndFollowingLabel = new System.Windows.Forms.Label();
            this.ipv6UseStaticControl = new System.Windows.Forms.RadioButton();
            this.ipv6UseDhcpControl = new System.Windows.Forms.RadioButton();
            this.ipv6SetSelectedControl = new System.Windows.Forms.RadioButton();
            this.ipv6SetAllDevicesControl = new System.Windows.Forms.RadioButton();
            this.resetTab = new System.Windows.Forms.TabPage();
            this.resetTabHardHelpLabel = new System.Windows.Forms.Label();
            this.rebootButton = new System.Windows.Forms.Button();
            this.resetTabSoftHelpLabel = new System.Windows.Forms.Label();
            this.softResetButton = new System.Windows.Forms.Button();
            this.hardResetButton = new System.Windows.Forms.Button();
            this.firmwareTab = new System.Windows.Forms.TabPage();
            this.startFirmwareUploadButton = new System.Windows.Forms.Button();
            this.uploadFirmwareButton = new System.Windows.Forms.Button();
            this.uploadToSelected = new System.Windows.Forms.RadioButton();
            this.uploadToAll = new System.Windows.Forms.RadioButton();
            this.firmwareBrowseButton = new System.Windows.Forms.Button();
            this.firmwareFile = new System.Windows.Forms.TextBox();
            this.fwTabFileLabel = new System.Windows.Forms.Label();
            this.filesTab = new System.Windows.Forms.TabPage();
            this.getSupportInformationButton = new System.Windows.Forms.Button();
            this.getAccessLogButton = new System.Windows.Forms.Button();
            this.getSystemLogButton = new System.Windows.Forms.Button();
            this.restoreBackupFilesButton = new System.Windows.Forms.Button();
            this.getBackupFilesButton = new System.Windows.Forms.Button();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.progressTimer = new System.Windows.Forms.Timer(this.components);
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.progressLabel = new System.Windows.Forms.Label();
            this.tabControl.SuspendLayout();
            this.identityTab.SuspendLayout();
            this.networkTab.SuspendLayout();
            this.ipOtherGroup.SuspendLayout();
            this.ipAddressGroup.SuspendLayout();
            this.networkv6Tab.SuspendLayout();
            this.ipv6OtherGroup.SuspendLayout();
            this.ipv6AddressGroup.SuspendLayout();
            this.resetTab.SuspendLayout();
            this.firmwareTab.SuspendLayout();
            this.filesTab.SuspendLayout();
            this.SuspendLayout();
            // 
            // closeButton
            // 
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.identityTab);
            this.tabControl.Controls.Add(this.networkTab);
            this.tabControl.Controls.Add(this.networkv6Tab);
            this.tabControl.Controls.Add(this.resetTab);
            this.tabControl.Controls.Add(this.firmwareTab);
            this.tabControl.Controls.Add(this.filesTab);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            this.tabControl.TabIndexChanged += new System.EventHandler(this.tabControl_TabIndexChanged);
            // 
            // identityTab
            // 
            this.identityTab.Controls.Add(this.deviceNameControl);
            this.identityTab.Controls.Add(this.idTabNameLabel);
            this.identityTab.Controls.Add(this.setHostnameButton);
            this.identityTab.Controls.Add(this.modelControl);
            this.identityTab.Controls.Add(this.idTabModelLabel);
            this.identityTab.Controls.Add(this.manufacturerControl);
            this.identityTab.Controls.Add(this.idTabManufacturerLabel);
            this.identityTab.Controls.Add(this.ipAddressControl);
            this.identityTab.Controls.Add(this.idTabIpLabel);
            this.identityTab.Controls.Add(this.macAddressControl);
            this.identityTab.Controls.Add(this.idTabMacLabel);
            this.identityTab.Controls.Add(this.uuidControl);
            this.identityTab.Controls.Add(this.idTabUuidLabel);
            this.identityTab.Controls.Add(this.hostnameControl);
            this.identityTab.Controls.Add(this.idTabHostnameLabel);
            this.identityTab.Controls.Add(this.refreshIdentityButton);
            resources.ApplyResources(this.identityTab, "identityTab");
            this.identityTab.Name = "identityTab";
            this.identityTab.UseVisualStyleBackColor = true;
            // 
            // deviceNameControl
            // 
            resources.ApplyResources(this.deviceNameControl, "deviceNameControl");
            this.deviceNameControl.Name = "deviceNameControl";
            this.deviceNameControl.ReadOnly = true;
            // 
            // idTabNameLabel
            // 
            resources.ApplyResources(this.idTabNameLabel, "idTabNameLabel");
            this.idTabNameLabel.Name = "idTabNameLabel";
            // 
            // setHostnameButton
            // 
            resources.ApplyResources(this.setHostnameButton, "setHostnameButton");
            this.setHostnameButton.Name = "setHostnameButton";
            this.setHostnameButton.UseVisualStyleBackColor = true;
            this.setHostnameButton.Click += new System.EventHandler(this.setHostnameButton_Click);
            // 
            // modelControl
            // 
            resources.ApplyResources(this.modelControl, "modelControl");
            this.modelControl.Name = "modelControl";
            this.modelControl.ReadOnly = true;
            // 
            // idTabModelLabel
            // 
            resources.ApplyResources(this.idTabModelLabel, "idTabModelLabel");
            this.idTabModelLabel.Name = "idTabModelLabel";
            // 
            // manufacturerControl
            // 
            resources.ApplyResources(this.manufacturerControl, "manufacturerControl");
            this.manufacturerControl.Name = "manufacturerControl";
            this.manufacturerControl.ReadOnly = true;
            // 
            // idTabManufacturerLabel
            // 
            resources.ApplyResources(this.idTabManufacturerLabel, "idTabManufacturerLabel");
            this.idTabManufacturerLabel.Name = "idTabManufacturerLabel";
            // 
            // ipAddressControl
            // 
            resources.ApplyResources(this.ipAddressControl, "ipAddressControl");
            this.ipAddressControl.Name = "ipAddressControl";
            this.ipAddressControl.ReadOnly = true;
            // 
            // idTabIpLabel
            // 
            resources.ApplyResources(this.idTabIpLabel, "idTabIpLabel");
            this.idTabIpLabel.Name = "idTabIpLabel";
            // 
            // macAddressControl
            // 
            resources.ApplyResources(this.macAddressControl, "macAddressControl");
            this.macAddressControl.Name = "macAddressControl";
            this.macAddressControl.ReadOnly = true;
            // 
            // idTabMacLabel
            // 
            resources.ApplyResources(this.idTabMacLabel, "idTabMacLabel");
            this.idTabMacLabel.Name = "idTabMacLabel";
            // 
            // uuidControl
            // 
            resources.ApplyResources(this.uuidControl, "uuidControl");
            this.uuidControl.Name = "uuidControl";
            this.uuidControl.ReadOnly = true;
            // 
            // idTabUuidLabel
            // 
            resources.ApplyResources(this.idTabUuidLabel, "idTabUuidLabel");
            this.idTabUuidLabel.Name = "idTabUuidLabel";
            // 
            // hostnameControl
            // 
            resources.ApplyResources(this.hostnameControl, "hostnameControl");
            this.hostnameControl.Name = "hostnameControl";
            // 
            // idTabHostnameLabel
            // 
            resources.ApplyResources(this.idTabHostnameLabel, "idTabHostnameLabel");
            this.idTabHostnameLabel.Name = "idTabHostnameLabel";
            // 
            // refreshIdentityButton
            // 
            resources.ApplyResources(this.refreshIdentityButton, "refreshIdentityButton");
            this.refreshIdentityButton.Name = "refreshIdentityButton";
            this.refreshIdentityButton.UseVisualStyleBackColor = true;
            this.refreshIdentityButton.Click += new System.EventHandler(this.refreshIdentityButton_Click);
            // 
            // networkTab
            // 
            this.networkTab.Controls.Add(this.ipOtherGroup);
            this.networkTab.Controls.Add(this.networkApplyButton);
            this.networkTab.Controls.Add(this.ipAddressGroup);
            this.networkTab.Controls.Add(this.setSelectedControl);
            this.networkTab.Controls.Add(this.setAllDevicesControl);
            resources.ApplyResources(this.networkTab, "networkTab");
            this.networkTab.Name = "networkTab";
            this.networkTab.UseVisualStyleBackColor = true;
            // 
            // ipOtherGroup
            // 
            this.ipOtherGroup.Controls.Add(this.netTabSubnetLabel);
            this.ipOtherGroup.Controls.Add(this.setIpOnlyControl);
            this.ipOtherGroup.Controls.Add(this.setAllFieldsControl);
            this.ipOtherGroup.Controls.Add(this.dnsServerControl);
            this.ipOtherGroup.Controls.Add(this.netTabDnsLabel);
            this.ipOtherGroup.Controls.Add(this.ipGatewayControl);
            this.ipOtherGroup.Controls.Add(this.netTabGatewayLabel);
            this.ipOtherGroup.Controls.Add(this.subnetMaskControl);
            resources.ApplyResources(this.ipOtherGroup, "ipOtherGroup");
            this.ipOtherGroup.Name = "ipOtherGroup";
            this.ipOtherGroup.TabStop = false;
            // 
            // netTabSubnetLabel
            // 
            resources.ApplyResources(this.netTabSubnetLabel, "netTabSubnetLabel");
            this.netTabSubnetLabel.Name = "netTabSubnetLabel";
            // 
            // setIpOnlyControl
            // 
            resources.ApplyResources(this.setIpOnlyControl, "setIpOnlyControl");
            this.setIpOnlyControl.Name = "setIpOnlyControl";
            this.setIpOnlyControl.TabStop = true;
            this.setIpOnlyControl.UseVisualStyleBackColor = true;
            this.setIpOnlyControl.CheckedChanged += new System.EventHandler(this.setIpOnlyControl_CheckedChanged);
            // 
            // setAllFieldsControl
            // 
            resources.ApplyResources(this.setAllFieldsControl, "setAllFieldsControl");
            this.setAllFieldsControl.Name = "setAllFieldsControl";
            this.setAllFieldsControl.TabStop = true;
            this.setAllFieldsControl.UseVisualStyleBackColor = true;
            this.setAllFieldsControl.CheckedChanged += new System.EventHandler(this.setAllFieldsControl_CheckedChanged);
            // 
            // dnsServerControl
            // 
            this.dnsServerControl.AllowInternalTab = false;
            this.dnsServerControl.AutoHeight = true;
            this.dnsServerControl.BackColor = System.Drawing.SystemColors.Window;
            this.dnsServerControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dnsServerControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.dnsServerControl, "dnsServerControl");
            this.dnsServerControl.Name = "dnsServerControl";
            this.dnsServerControl.ReadOnly = false;
            // 
            // netTabDnsLabel
            // 
            resources.ApplyResources(this.netTabDnsLabel, "netTabDnsLabel");
            this.netTabDnsLabel.Name = "netTabDnsLabel";
            // 
            // ipGatewayControl
            // 
            this.ipGatewayControl.AllowInternalTab = false;
            this.ipGatewayControl.AutoHeight = true;
            this.ipGatewayControl.BackColor = System.Drawing.SystemColors.Window;
            this.ipGatewayControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipGatewayControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.ipGatewayControl, "ipGatewayControl");
            this.ipGatewayControl.Name = "ipGatewayControl";
            this.ipGatewayControl.ReadOnly = false;
            // 
            // netTabGatewayLabel
            // 
            resources.ApplyResources(this.netTabGatewayLabel, "netTabGatewayLabel");
            this.netTabGatewayLabel.Name = "netTabGatewayLabel";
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
            // 
            // networkApplyButton
            // 
            resources.ApplyResources(this.networkApplyButton, "networkApplyButton");
            this.networkApplyButton.Name = "networkApplyButton";
            this.networkApplyButton.UseVisualStyleBackColor = true;
            this.networkApplyButton.Click += new System.EventHandler(this.networkApplyButton_Click);
            // 
            // ipAddressGroup
            // 
            this.ipAddressGroup.Controls.Add(this.netTabToLabel);
            this.ipAddressGroup.Controls.Add(this.ipAddressControlMax);
            this.ipAddressGroup.Controls.Add(this.ipAddressControlMin);
            this.ipAddressGroup.Controls.Add(this.useStaticControl);
            this.ipAddressGroup.Controls.Add(this.useDhcpControl);
            resources.ApplyResources(this.ipAddressGroup, "ipAddressGroup");
            this.ipAddressGroup.Name = "ipAddressGroup";
            this.ipAddressGroup.TabStop = false;
            // 
            // netTabToLabel
            // 
            resources.ApplyResources(this.netTabToLabel, "netTabToLabel");
            this.netTabToLabel.Name = "netTabToLabel";
            // 
            // ipAddressControlMax
            // 
            this.ipAddressControlMax.AllowInternalTab = false;
            this.ipAddressControlMax.AutoHeight = true;
            this.ipAddressControlMax.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddressControlMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddressControlMax.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.ipAddressControlMax, "ipAddressControlMax");
            this.ipAddressControlMax.Name = "ipAddressControlMax";
            this.ipAddressControlMax.ReadOnly = false;
            // 
            // ipAddressControlMin
            // 
            this.ipAddressControlMin.AllowInternalTab = false;
            this.ipAddressControlMin.AutoHeight = true;
            this.ipAddressControlMin.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddressControlMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddressControlMin.Cursor = System.Windows.Forms.Cursors.IBeam;
            resources.ApplyResources(this.ipAddressControlMin, "ipAddressControlMin");
            this.ipAddressControlMin.Name = "ipAddressControlMin";
            this.ipAddressControlMin.ReadOnly = false;
            // 
            // useStaticControl
            // 
            resources.ApplyResources(this.useStaticControl, "useStaticControl");
            this.useStaticControl.Name = "useStaticControl";
            this.useStaticControl.TabStop = true;
            this.useStaticControl.UseVisualStyleBackColor = true;
            this.useStaticControl.CheckedChanged += new System.EventHandler(this.useStaticControl_CheckedChanged);
            // 
            // useDhcpControl
            // 
            resources.ApplyResources(this.useDhcpControl, "useDhcpControl");
            this.useDhcpControl.Name = "useDhcpControl";
            this.useDhcpControl.TabStop = true;
            this.useDhcpControl.UseVisualStyleBackColor = true;
            this.useDhcpControl.CheckedChanged += new System.EventHandler(this.useDhcpControl_CheckedChanged);
            // 
            // setSelectedControl
            // 
            resources.ApplyResources(this.setSelectedControl, "setSelectedControl");
            this.setSelectedControl.Name = "setSelectedControl";
            this.setSelectedControl.UseVisualStyleBackColor = true;
            this.setSelectedControl.CheckedChanged += new System.EventHandler(this.setSelectedControl_CheckedChanged);
            // 
            // setAllDevicesControl
            // 
            resources.ApplyResources(this.setAllDevicesControl, "setAllDevicesControl");
            this.setAllDevicesControl.Checked = true;
            this.setAllDevicesControl.Name = "setAllDevicesControl";
            this.setAllDevicesControl.TabStop = true;
            this.setAllDevicesControl.UseVisualStyleBackColor = true;
            this.setAllDevicesControl.CheckedChanged += new System.EventHandler(this.setAllDevicesControl_CheckedChanged);
            // 
            // networkv6Tab
            // 
            this.networkv6Tab.Controls.Add(this.ipv6OtherGroup);
            this.networkv6Tab.Controls.Add(this.ipv6NetworkApplyButton);
            this.networkv6Tab.Controls.Add(this.ipv6AddressGroup);
            this.networkv6Tab.Controls.Add(this.ipv6SetSelectedControl);
            this.networkv6Tab.Controls.Add(this.ipv6SetAllDevicesControl);
            resources.ApplyResources(this.networkv6Tab, "networkv6Tab");
            this.networkv6Tab.Name = "networkv6Tab";
            this.networkv6Tab.UseVisualStyleBackColor = true;
            // 
            // ipv6OtherGroup
            // 
            this.ipv6OtherGroup.Controls.Add(this.ipv6GatewayControl);
            this.ipv6OtherGroup.Controls.Add(this.ipv6DnsServerControl);
            this.ipv6OtherGroup.Controls.Add(this.ipv6SubnetMaskControl);
            this.ipv6OtherGroup.Controls.Add(this.netTabipv6SubnetLabel);
            this.ipv6OtherGroup.Controls.Add(this.ipv6SetIpOnlyControl);
            this.ipv6OtherGroup.Controls.Add(this.ipv6SetAllFieldsControl);
            this.ipv6OtherGroup.Controls.Add(this.netTabipv6DnsLabel);
            this.ipv6OtherGroup.Controls.Add(this.netTabipv6GatewayLabel);
            resources.ApplyResources(this.ipv6OtherGroup, "ipv6OtherGroup");
            this.ipv6OtherGroup.Name = "ipv6OtherGroup";
            this.ipv6OtherGroup.TabStop = false;
            // 
            // ipv6GatewayControl
            // 
            resources.ApplyResources(this.ipv6GatewayControl, "ipv6GatewayControl");
            this.ipv6GatewayControl.Name = "ipv6GatewayControl";
            // 
            // ipv6DnsServerControl
            // 
            resources.ApplyResources(this.ipv6DnsServerControl, "ipv6DnsServerControl");
            this.ipv6DnsServerControl.Name = "ipv6DnsServerControl";
            // 
            // ipv6SubnetMaskControl
            // 
            resources.ApplyResources(this.ipv6SubnetMaskControl, "ipv6SubnetMaskControl");
            this.ipv6SubnetMaskControl.Name = "ipv6SubnetMaskControl";
            // 
            // netTabipv6SubnetLabel
            // 
            resources.ApplyResources(this.netTabipv6SubnetLabel, "netTabipv6SubnetLabel");
            this.netTabipv6SubnetLabel.Name = "netTabipv6SubnetLabel";
            // 
            // ipv6SetIpOnlyControl
            // 
            resources.ApplyResources(this.ipv6SetIpOnlyControl, "ipv6SetIpOnlyControl");
            this.ipv6SetIpOnlyControl.Name = "ipv6SetIpOnlyControl";
            this.ipv6SetIpOnlyControl.TabStop = true;
            this.ipv6SetIpOnlyControl.UseVisualStyleBackColor = true;
            // 
            // ipv6SetAllFieldsControl
            // 
            resources.ApplyResources(this.ipv6SetAllFieldsControl, "ipv6SetAllFieldsControl");
            this.ipv6SetAllFieldsControl.Name = "ipv6SetAllFieldsControl";
            this.ipv6SetAllFieldsControl.TabStop = true;
            this.ipv6SetAllFieldsControl.UseVisualStyleBackColor = true;
            // 
            // netTabipv6DnsLabel
            // 
            resources.ApplyResources(this.netTabipv6DnsLabel, "netTabipv6DnsLabel");
            this.netTabipv6DnsLabel.Name = "netTabipv6DnsLabel";
            // 
            // netTabipv6GatewayLabel
            // 
            resources.ApplyResources(this.netTabipv6GatewayLabel, "netTabipv6GatewayLabel");
            this.netTabipv6GatewayLabel.Name = "netTabipv6GatewayLabel";
            // 
            // ipv6NetworkApplyButton
            // 
            resources.ApplyResources(this.ipv6NetworkApplyButton, "ipv6NetworkApplyButton");
            this.ipv6NetworkApplyButton.Name = "ipv6NetworkApplyButton";
            this.ipv6NetworkApplyButton.UseVisualStyleBackColor = true;
            // 
            // ipv6AddressGroup
            // 
            this.ipv6AddressGroup.Controls.Add(this.ipv6AddressControlMin);
            this.ipv6AddressGroup.Controls.Add(this.ipv6AndFollowingLabel);
            this.ipv6AddressGroup.Controls.Add(this.ipv6UseStaticControl);
            this.ipv6AddressGroup.Controls.Add(this.ipv6UseDhcpControl);
            resources.ApplyResources(this.ipv6AddressGroup, "ipv6AddressGroup");
            this.ipv6AddressGroup.Name = "ipv6AddressGroup";
            this.ipv6AddressGroup.TabStop = false;
            // 
            // ipv6AddressControlMin
            // 
            resources.ApplyResources(this.ipv6AddressControlMin, "ipv6AddressControlMin");
            this.ipv6AddressControlMin.Name = "ipv6AddressControlMin";
            // 
            // ipv6AndFollowingLabel
            // 
            resources.ApplyResources(this.ipv6AndFollowingLabel, "ipv6AndFollowingLabel");
            this.ipv6AndFollowingLabel.Name = "ipv6AndFollowingLabel";
            // 
            // ipv6UseStaticControl
            // 
            resources.ApplyResources(this.ipv6UseStaticControl, "ipv6UseStaticControl");
            this.ipv6UseStaticControl.Name = "ipv6UseStaticControl";
            this.ipv6UseStaticControl.TabStop = true;
            this.ipv6UseStaticControl.UseVisualStyleBackColor = true;
            // 
            // ipv6UseDhcpControl
            // 
            resources.ApplyResources(this.ipv6UseDhcpControl, "ipv6UseDhcpControl");
            this.ipv6UseDhcpControl.Name = "ipv6UseDhcpControl";
            this.ipv6UseDhcpControl.TabStop = true;
            this.ipv6UseDhcpControl.UseVisualStyleBackColor = true;
            // 
            // ipv6SetSelectedControl
            // 
            resources.ApplyResources(this.ipv6SetSelectedControl, "ipv6SetSelectedControl");
            this.ipv6SetSelectedControl.Checked = true;
            this.ipv6SetSelectedControl.Name = "ipv6SetSelectedControl";
            this.ipv6SetSelectedControl.TabStop = true;
            this.ipv6SetSelectedControl.UseVisualStyleBackColor = true;
            // 
            // ipv6SetAllDevicesControl
            // 
            resources.ApplyResources(this.ipv6SetAllDevicesControl, "ipv6SetAllDevicesControl");
            this.ipv6SetAllDevicesControl.Name = "ipv6SetAllDevicesControl";
            this.ipv6SetAllDevicesControl.UseVisualStyleBackColor = true;
            // 
            // resetTab
            // 
            this.resetTab.Controls.Add(this.resetTabHardHelpLabel);
            this.resetTab.Controls.Add(this.rebootButton);
            this.resetTab.Controls.Add(this.resetTabSoftHelpLabel);
            this.resetTab.Controls.Add(this.softResetButton);
            this.resetTab.Controls.Add(this.hardResetButton);
            resources.ApplyResources(this.resetTab, "resetTab");
            this.resetTab.Name = "resetTab";
            this.resetTab.UseVisualStyleBackColor = true;
            // 
            // resetTabHardHelpLabel
            // 
            resources.ApplyResources(this.resetTabHardHelpLabel, "resetTabHardHelpLabel");
            this.resetTabHardHelpLabel.Name = "resetTabHardHelpLabel";
            // 
            // rebootButton
            // 
            resources.ApplyResources(this.rebootButton, "rebootButton");
            this.rebootButton.Name = "rebootButton";
            this.rebootButton.UseVisualStyleBackColor = true;
            this.rebootButton.Click += new System.EventHandler(this.rebootButton_Click);
            // 
            // resetTabSoftHelpLabel
            // 
            resources.ApplyResources(this.resetTabSoftHelpLabel, "resetTabSoftHelpLabel");
            this.resetTabSoftHelpLabel.Name = "resetTabSoftHelpLabel";
            // 
            // softResetButton
            // 
            resources.ApplyResources(this.softResetButton, "softResetButton");
            this.softResetButton.Name = "softResetButton";
            this.softResetButton.UseVisualStyleBackColor = true;
            this.softResetButton.Click += new System.EventHandler(this.softResetButton_Click);
            // 
            // hardResetButton
            // 
            resources.ApplyResources(this.hardResetButton, "hardResetButton");
            this.hardResetButton.Name = "hardResetButton";
            this.hardResetButton.UseVisualStyleBackColor = true;
            this.hardResetButton.Click += new System.EventHandler(this.hardResetButton_Click);
            // 
            // firmwareTab
            // 
            this.firmwareTab.Controls.Add(this.startFirmwareUploadButton);
            this.firmwareTab.Controls.Add(this.uploadFirmwareButton);
            this.firmwareTab.Controls.Add(this.uploadToSelected);
            this.firmwareTab.Controls.Add(this.uploadToAll);
            this.firmwareTab.Controls.Add(this.firmwareBrowseButton);
            this.firmwareTab.Controls.Add(this.firmwareFile);
            this.firmwareTab.Controls.Add(this.fwTabFileLabel);
            resources.ApplyResources(this.firmwareTab, "firmwareTab");
            this.firmwareTab.Name = "firmwareTab";
            this.firmwareTab.UseVisualStyleBackColor = true;
            // 
            // startFirmwareUploadButton
            // 
            resources.ApplyResources(this.startFirmwareUploadButton, "startFirmwareUploadButton");
            this.startFirmwareUploadButton.Name = "startFirmwareUploadButton";
            this.startFirmwareUploadButton.UseVisualStyleBackColor = true;
            this.startFirmwareUploadButton.Click += new System.EventHandler(this.startFirmwareUploadButton_Click);
            // 
            // uploadFirmwareButton
            // 
            resources.ApplyResources(this.uploadFirmwareButton, "uploadFirmwareButton");
            this.uploadFirmwareButton.Name = "uploadFirmwareButton";
            this.uploadFirmwareButton.UseVisualStyleBackColor = true;
            this.uploadFirmwareButton.Click += new System.EventHandler(this.uploadFirmwareButton_Click);
            // 
            // uploadToSelected
            // 
            resources.ApplyResources(this.uploadToSelected, "uploadToSelected");
            this.uploadToSelected.Name = "uploadToSelected";
            this.uploadToSelected.TabStop = true;
            this.uploadToSelected.UseVisualStyleBackColor = true;
            // 
            // uploadToAll
            // 
            resources.ApplyResources(this.uploadToAll, "uploadToAll");
            this.uploadToAll.Name = "uploadToAll";
            this.uploadToAll.TabStop = true;
            this.uploadToAll.UseVisualStyleBackColor = true;
            // 
            // firmwareBrowseButton
            // 
            resources.ApplyResources(this.firmwareBrowseButton, "firmwareBrowseButton");
            this.firmwareBrowseButton.Name = "firmwareBrowseButton";
            this.firmwareBrowseButton.UseVisualStyleBackColor = true;
            this.firmwareBrowseButton.Click += new System.EventHandler(this.firmwareBrowseButton_Click);
            // 
            // firmwareFile
            // 
            resources.ApplyResources(this.firmwareFile, "firmwareFile");
            this.firmwareFile.Name = "firmwareFile";
            // 
            // fwTabFileLabel
            // 
            resources.ApplyResources(this.fwTabFileLabel, "fwTabFileLabel");
            this.fwTabFileLabel.Name = "fwTabFileLabel";
            // 
            // filesTab
            // 
            this.filesTab.Controls.Add(this.getSupportInformationButton);
            this.filesTab.Controls.Add(this.getAccessLogButton);
            this.filesTab.Controls.Add(this.getSystemLogButton);
            this.filesTab.Controls.Add(this.restoreBackupFilesButton);
            this.filesTab.Controls.Add(this.getBackupFilesButton);
            resources.ApplyResources(this.filesTab, "filesTab");
            this.filesTab.Name = "filesTab";
            this.filesTab.UseVisualStyleBackColor = true;
            // 
            // getSupportInformationButton
            // 
            resources.ApplyResources(this.getSupportInformationButton, "getSupportInformationButton");
            this.getSupportInformationButton.Name = "getSupportInformationButton";
            this.getSupportInformationButton.UseVisualStyleBackColor = true;
            this.getSupportInformationButton.Click += new System.EventHandler(this.getSupportInformationButton_Click);
            // 
            // getAccessLogButton
            // 
            resources.ApplyResources(this.getAccessLogButton, "getAccessLogButton");
            this.getAccessLogButton.Name = "getAccessLogButton";
            this.getAccessLogButton.UseVisualStyleBackColor = true;
            this.getAccessLogButton.Click += new System.EventHandler(this.getAccessLogButton_Click);
            // 
            // getSystemLogButton
            // 
            resources.ApplyResources(this.getSystemLogButton, "getSystemLogButton");
            this.getSystemLogButton.Name = "getSystemLogButton";
            this.getSystemLogButton.UseVisualStyleBackColor = true;
            this.getSystemLogButton.Click += new System.EventHandler(this.getSystemLogButton_Click);
            // 
            // restoreBackupFilesButton
            // 
            resources.ApplyResources(this.restoreBackupFilesButton, "restoreBackupFilesButton");
            this.restoreBackupFilesButton.Name = "restoreBackupFilesButton";
            this.restoreBackupFilesButton.UseVisualStyleBackColor = true;
            this.restoreBackupFilesButton.Click += new System.EventHandler(this.restoreButton_Click);
            // 
            // getBackupFilesButton
            // 
            resources.ApplyResources(this.getBackupFilesButton, "getBackupFilesButton");
            this.getBackupFilesButton.Name = "getBackupFilesButton";
            this.getBackupFilesButton.UseVisualStyleBackColor = true;
            this.getBackupFilesButton.Click += new System.EventHandler(this.getBackupFilesButton_Click);
            // 
            // deviceListView
            // 
            this.deviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.HideSelection = false;
            resources.ApplyResources(this.deviceListView, "deviceListView");
            this.deviceListView.MultiSelect = false;
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            this.deviceListView.SelectedIndexChanged += new System.EventHandler(this.deviceListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // progressTimer
            // 
            this.progressTimer.Interval = 1000;
            this.progressTimer.Tick += new System.EventHandler(this.progressTimer_Tick);
            // 
            // progressBar
            // 
            resources.ApplyResources(this.progressBar, "progressBar");
            this.progressBar.Maximum = 120;
            this.progressBar.Name = "progressBar";
            this.progressBar.Value = 20;
            // 
            // progressLabel
            // 
            resources.ApplyResources(this.progressLabel, "progressLabel");
            this.progressLabel.Name = "progressLabel";
            // 
            // MaintenanceForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.progressLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.deviceListView);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.closeButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MaintenanceForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.MaintenanceForm_Load);
            this.tabControl.ResumeLayout(false);
            this.identityTab.ResumeLayout(false);
            this.identityTab.PerformLayout();
            this.networkTab.ResumeLayout(false);
            this.networkTab.PerformLayout();
            this.ipOtherGroup.ResumeLayout(false);
            this.ipOtherGroup.PerformLayout();
            this.ipAddressGroup.ResumeLayout(false);
            this.ipAddressGroup.PerformLayout();
            this.networkv6Tab.ResumeLayout(false);
            this.networkv6Tab.PerformLayout();
            this.ipv6OtherGroup.ResumeLayout(false);
            this.ipv6OtherGroup.PerformLayout();
            this.ipv6AddressGroup.ResumeLayout(false);
            this.ipv6AddressGroup.PerformLayout();
            this.resetTab.ResumeLayout(false);
            this.resetTab.PerformLayout();
            this.firmwareTab.ResumeLayout(false);
            this.firmwareTab.PerformLayout();
            this.filesTab.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage resetTab;
        private System.Windows.Forms.ListView deviceListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Label resetTabSoftHelpLabel;
        private System.Windows.Forms.Button softResetButton;
        private System.Windows.Forms.Button hardResetButton;
        private System.Windows.Forms.Timer progressTimer;
        private System.Windows.Forms.Button rebootButton;
        private System.Windows.Forms.TabPage filesTab;
        private System.Windows.Forms.Button getBackupFilesButton;
        private System.Windows.Forms.Button restoreBackupFilesButton;
        private System.Windows.Forms.TabPage identityTab;
        private System.Windows.Forms.TextBox hostnameControl;
        private System.Windows.Forms.Label idTabHostnameLabel;
        private System.Windows.Forms.Button refreshIdentityButton;
        private System.Windows.Forms.TextBox macAddressControl;
        private System.Windows.Forms.Label idTabMacLabel;
        private System.Windows.Forms.TextBox uuidControl;
        private System.Windows.Forms.Label idTabUuidLabel;
        private System.Windows.Forms.Button setHostnameButton;
        private System.Windows.Forms.TextBox modelControl;
        private System.Windows.Forms.Label idTabModelLabel;
        private System.Windows.Forms.TextBox manufacturerControl;
        private System.Windows.Forms.Label idTabManufacturerLabel;
        private System.Windows.Forms.TextBox ipAddressControl;
        private System.Windows.Forms.Label idTabIpLabel;
        private System.Windows.Forms.Label resetTabHardHelpLabel;
        private System.Windows.Forms.TabPage networkTab;
        private System.Windows.Forms.GroupBox ipAddressGroup;
        private System.Windows.Forms.RadioButton setSelectedControl;
        private System.Windows.Forms.RadioButton setAllDevicesControl;
        private System.Windows.Forms.RadioButton useDhcpControl;
        private System.Windows.Forms.RadioButton useStaticControl;
        private System.Windows.Forms.Label netTabToLabel;
        private IPAddressControlLib.IPAddressControl ipAddressControlMax;
        private IPAddressControlLib.IPAddressControl ipAddressControlMin;
        private System.Windows.Forms.Button networkApplyButton;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label progressLabel;
        private System.Windows.Forms.TextBox deviceNameControl;
        private System.Windows.Forms.Label idTabNameLabel;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.GroupBox ipOtherGroup;
        private System.Windows.Forms.Label netTabSubnetLabel;
        private System.Windows.Forms.RadioButton setIpOnlyControl;
        private System.Windows.Forms.RadioButton setAllFieldsControl;
        private IPAddressControlLib.IPAddressControl dnsServerControl;
        private System.Windows.Forms.Label netTabDnsLabel;
        private IPAddressControlLib.IPAddressControl ipGatewayControl;
        private System.Windows.Forms.Label netTabGatewayLabel;
        private IPAddressControlLib.IPAddressControl subnetMaskControl;
        private System.Windows.Forms.Button getSupportInformationButton;
        private System.Windows.Forms.Button getAccessLogButton;
        private System.Windows.Forms.Button getSystemLogButton;
        private System.Windows.Forms.TabPage firmwareTab;
        private System.Windows.Forms.Button startFirmwareUploadButton;
        private System.Windows.Forms.Button uploadFirmwareButton;
        private System.Windows.Forms.RadioButton uploadToSelected;
        private System.Windows.Forms.RadioButton uploadToAll;
        private System.Windows.Forms.Button firmwareBrowseButton;
        private System.Windows.Forms.TextBox firmwareFile;
        private System.Windows.Forms.Label fwTabFileLabel;
        private System.Windows.Forms.TabPage networkv6Tab;
        private System.Windows.Forms.GroupBox ipv6OtherGroup;
        private System.Windows.Forms.TextBox ipv6GatewayControl;
        private System.Windows.Forms.TextBox ipv6DnsServerControl;
        private System.Windows.Forms.TextBox ipv6SubnetMaskControl;
        private System.Windows.Forms.Label netTabipv6SubnetLabel;
        private System.Windows.Forms.RadioButton ipv6SetIpOnlyControl;
        private System.Windows.Forms.RadioButton ipv6SetAllFieldsControl;
        private System.Windows.Forms.Label netTabipv6DnsLabel;
        private System.Windows.Forms.Label netTabipv6GatewayLabel;
        private System.Windows.Forms.Button ipv6NetworkApplyButton;
        private System.Windows.Forms.GroupBox ipv6AddressGroup;
        private System.Windows.Forms.TextBox ipv6AddressControlMin;
        private System.Windows.Forms.Label ipv6AndFollowingLabel;
        private System.Windows.Forms.RadioButton ipv6UseStaticControl;
        private System.Windows.Forms.RadioButton ipv6UseDhcpControl;
        private System.Windows.Forms.RadioButton ipv6SetSelectedControl;
        private System.Windows.Forms.RadioButton ipv6SetAllDevicesControl;
    }
}
