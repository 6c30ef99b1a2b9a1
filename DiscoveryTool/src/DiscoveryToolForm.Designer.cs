namespace DiscoveryTool
{
    public partial class DiscoveryToolForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscoveryToolForm));
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.discoveryPanel = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.ipComboBox = new System.Windows.Forms.ComboBox();
            this.discoveryRichTextBox = new System.Windows.Forms.RichTextBox();
            this.discoverButton = new System.Windows.Forms.Button();
            this.getCDeviceInfoBtn = new System.Windows.Forms.Button();
            this.getDeviceInfoBtn = new System.Windows.Forms.Button();
            this.clearDiscoveryLogButton = new System.Windows.Forms.Button();
            this.deviceTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.advancedPanel = new System.Windows.Forms.Panel();
            this.copyStreamUrl = new System.Windows.Forms.Button();
            this.copySnapshotUrl = new System.Windows.Forms.Button();
            this.credentialsDevice = new System.Windows.Forms.RadioButton();
            this.credentialsMaster = new System.Windows.Forms.RadioButton();
            this.credentialsNone = new System.Windows.Forms.RadioButton();
            this.deviceInfoButton = new System.Windows.Forms.Button();
            this.networkInfoButton = new System.Windows.Forms.Button();
            this.dateInfoButton = new System.Windows.Forms.Button();
            this.capabilitiesButton = new System.Windows.Forms.Button();
            this.logBbutton = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.ptzPanel = new System.Windows.Forms.Panel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.ptzLabel = new System.Windows.Forms.Label();
            this.zoomInButton = new System.Windows.Forms.Button();
            this.zoomOutButton = new System.Windows.Forms.Button();
            this.panRightButton = new System.Windows.Forms.Button();
            this.panUpButton = new System.Windows.Forms.Button();
            this.panLeftButton = new System.Windows.Forms.Button();
            this.panDownButton = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.streamUriTextBox = new System.Windows.Forms.TextBox();
            this.diagnosticTextBox = new System.Windows.Forms.RichTextBox();
            this.clearButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.firmwareTextBox = new System.Windows.Forms.TextBox();
            this.ipTextBox = new System.Windows.Forms.TextBox();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.snapshotUriTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.credentialsHashed = new System.Windows.Forms.RadioButton();
            this.credentialsPlain = new System.Windows.Forms.RadioButton();
            this.devicesListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader9 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader7 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader8 = new System.Windows.Forms.ColumnHeader();
            this.deviceListContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.launchWebGUIConfigurationToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.bulkConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bulkLicensingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureIPMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addForeignSubnetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureUsersContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureDateTimeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.maintenanceContextMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceSubMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deviceContextSubMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.accessControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshSnapshotToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshPropertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator15 = new System.Windows.Forms.ToolStripSeparator();
            this.deleteFromListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.deviceCountLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusMessage = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusImage = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.searchForDevices = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.autoConfigurationToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.bulkConfigurationToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.uploadLicenseToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.bulkLicensingToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.propertiesToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.configureIPToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.configureUsersToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.resolveConflictsTool = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.filterToolStripComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.filterToolStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.filterToolStripTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.filterToolStripApplyButton = new System.Windows.Forms.ToolStripButton();
            this.filterToolStripClearButton = new System.Windows.Forms.ToolStripButton();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.saveDevicesListToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.showFilterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.groupByProtocolToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.highlightRalraViaDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displaySnapshotsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.launchWebGUIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.refreshSnapshotToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.propertiesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.searchForDevicesToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.resolveConflictsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.bulkConfigurationToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.bulkLicensingToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.uploadLicenseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.httpsConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureIPAddressToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.configureUsersToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureDateTimeToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.maintenanceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.upgradeFirmwareToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.accessControlToolMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.showACFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.optionsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.displayDiagnosticScreenToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.displayDiagnosticDiscoveryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.diagnosticsAddDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.eULAToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.usersManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton2 = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton3 = new System.Windows.Forms.ToolStripButton();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveDevicesListToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchLiveFeedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.launchWebGUIConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.searchForDevicesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resolveConflictsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.configureIPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureDNSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.configureGatewayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.showTraceTerminalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pTZControlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateTimer = new System.Windows.Forms.Timer(this.components);
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.discoveryPanel.SuspendLayout();
            this.advancedPanel.SuspendLayout();
            this.ptzPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.deviceListContextMenu.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripContainer1.BottomToolStripPanelVisible = false;
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel1);
            this.toolStripContainer1.ContentPanel.Controls.Add(this.statusStrip1);
            resources.ApplyResources(this.toolStripContainer1.ContentPanel, "toolStripContainer1.ContentPanel");
            resources.ApplyResources(this.toolStripContainer1, "toolStripContainer1");
            this.toolStripContainer1.LeftToolStripPanelVisible = false;
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.RightToolStripPanelVisible = false;
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.mainToolStrip);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.menuStrip1);
            this.toolStripContainer1.TopToolStripPanel.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            //
            // panel1
            // 
            this.panel1.Controls.Add(this.discoveryPanel);
            this.panel1.Controls.Add(this.advancedPanel);
            this.panel1.Controls.Add(this.devicesListView);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // discoveryPanel
            // 
            this.discoveryPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.discoveryPanel.Controls.Add(this.label6);
            this.discoveryPanel.Controls.Add(this.ipComboBox);
            this.discoveryPanel.Controls.Add(this.discoveryRichTextBox);
            this.discoveryPanel.Controls.Add(this.discoverButton);
            this.discoveryPanel.Controls.Add(this.getCDeviceInfoBtn);
            this.discoveryPanel.Controls.Add(this.getDeviceInfoBtn);
            this.discoveryPanel.Controls.Add(this.clearDiscoveryLogButton);
            this.discoveryPanel.Controls.Add(this.deviceTextBox);
            this.discoveryPanel.Controls.Add(this.label5);
            resources.ApplyResources(this.discoveryPanel, "discoveryPanel");
            this.discoveryPanel.Name = "discoveryPanel";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // ipComboBox
            // 
            this.ipComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.ipComboBox, "ipComboBox");
            this.ipComboBox.Name = "ipComboBox";
            // 
            // discoveryRichTextBox
            // 
            this.discoveryRichTextBox.AcceptsTab = true;
            resources.ApplyResources(this.discoveryRichTextBox, "discoveryRichTextBox");
            this.discoveryRichTextBox.Name = "discoveryRichTextBox";
            this.discoveryRichTextBox.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.discoveryRichTextBox_LinkClicked);
            this.discoveryRichTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.discoveryRichTextBox_KeyDown);
            this.discoveryRichTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.discoveryRichTextBox_KeyPress);
            // 
            // discoverButton
            // 
            resources.ApplyResources(this.discoverButton, "discoverButton");
            this.discoverButton.Name = "discoverButton";
            this.discoverButton.UseVisualStyleBackColor = true;
            this.discoverButton.Click += new System.EventHandler(this.discoverButton_Click);
            // 
            // getCDeviceInfoBtn
            // 
            resources.ApplyResources(this.getCDeviceInfoBtn, "getCDeviceInfoBtn");
            this.getCDeviceInfoBtn.Name = "getCDeviceInfoBtn";
            this.getCDeviceInfoBtn.UseVisualStyleBackColor = true;
            this.getCDeviceInfoBtn.Click += new System.EventHandler(this.getCDeviceInfoBtn_Click);
            // 
            // getDeviceInfoBtn
            // 
            resources.ApplyResources(this.getDeviceInfoBtn, "getDeviceInfoBtn");
            this.getDeviceInfoBtn.Name = "getDeviceInfoBtn";
            this.getDeviceInfoBtn.UseVisualStyleBackColor = true;
            this.getDeviceInfoBtn.Click += new System.EventHandler(this.getDeviceInfoBtn_Click);
            // 
            // clearDiscoveryLogButton
            // 
            resources.ApplyResources(this.clearDiscoveryLogButton, "clearDiscoveryLogButton");
            this.clearDiscoveryLogButton.Name = "clearDiscoveryLogButton";
            this.clearDiscoveryLogButton.UseVisualStyleBackColor = true;
            this.clearDiscoveryLogButton.Click += new System.EventHandler(this.clearDiscoveryLogButton_Click);
            // 
            // deviceTextBox
            // 
            resources.ApplyResources(this.deviceTextBox, "deviceTextBox");
            this.deviceTextBox.Name = "deviceTextBox";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // advancedPanel
            // 
            this.advancedPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.advancedPanel.Controls.Add(this.copyStreamUrl);
            this.advancedPanel.Controls.Add(this.copySnapshotUrl);
            this.advancedPanel.Controls.Add(this.credentialsDevice);
            this.advancedPanel.Controls.Add(this.credentialsMaster);
            this.advancedPanel.Controls.Add(this.credentialsNone);
            this.advancedPanel.Controls.Add(this.deviceInfoButton);
            this.advancedPanel.Controls.Add(this.networkInfoButton);
            this.advancedPanel.Controls.Add(this.dateInfoButton);
            this.advancedPanel.Controls.Add(this.capabilitiesButton);
            this.advancedPanel.Controls.Add(this.logBbutton);
            this.advancedPanel.Controls.Add(this.label7);
            this.advancedPanel.Controls.Add(this.ptzPanel);
            this.advancedPanel.Controls.Add(this.label4);
            this.advancedPanel.Controls.Add(this.streamUriTextBox);
            this.advancedPanel.Controls.Add(this.diagnosticTextBox);
            this.advancedPanel.Controls.Add(this.clearButton);
            this.advancedPanel.Controls.Add(this.label3);
            this.advancedPanel.Controls.Add(this.label2);
            this.advancedPanel.Controls.Add(this.firmwareTextBox);
            this.advancedPanel.Controls.Add(this.ipTextBox);
            this.advancedPanel.Controls.Add(this.nameTextBox);
            this.advancedPanel.Controls.Add(this.label1);
            this.advancedPanel.Controls.Add(this.snapshotUriTextBox);
            this.advancedPanel.Controls.Add(this.groupBox1);
            this.advancedPanel.Controls.Add(this.groupBox2);
            resources.ApplyResources(this.advancedPanel, "advancedPanel");
            this.advancedPanel.Name = "advancedPanel";
            // 
            // copyStreamUrl
            // 
            resources.ApplyResources(this.copyStreamUrl, "copyStreamUrl");
            this.copyStreamUrl.Name = "copyStreamUrl";
            this.copyStreamUrl.UseVisualStyleBackColor = true;
            this.copyStreamUrl.Click += new System.EventHandler(this.copyStreamUrl_Click);
            // 
            // copySnapshotUrl
            // 
            resources.ApplyResources(this.copySnapshotUrl, "copySnapshotUrl");
            this.copySnapshotUrl.Name = "copySnapshotUrl";
            this.copySnapshotUrl.UseVisualStyleBackColor = true;
            this.copySnapshotUrl.Click += new System.EventHandler(this.copySnapshotUrl_Click);
            // 
            // credentialsDevice
            // 
            resources.ApplyResources(this.credentialsDevice, "credentialsDevice");
            this.credentialsDevice.Name = "credentialsDevice";
            this.credentialsDevice.UseVisualStyleBackColor = true;
            this.credentialsDevice.Click += new System.EventHandler(this.credentialsDevice_Click);
            // 
            // credentialsMaster
            // 
            resources.ApplyResources(this.credentialsMaster, "credentialsMaster");
            this.credentialsMaster.Name = "credentialsMaster";
            this.credentialsMaster.UseVisualStyleBackColor = true;
            this.credentialsMaster.Click += new System.EventHandler(this.credentialsMaster_Click);
            // 
            // credentialsNone
            // 
            resources.ApplyResources(this.credentialsNone, "credentialsNone");
            this.credentialsNone.Checked = true;
            this.credentialsNone.Name = "credentialsNone";
            this.credentialsNone.TabStop = true;
            this.credentialsNone.UseVisualStyleBackColor = true;
            this.credentialsNone.Click += new System.EventHandler(this.credentialsNone_Click);
            // 
            // deviceInfoButton
            // 
            resources.ApplyResources(this.deviceInfoButton, "deviceInfoButton");
            this.deviceInfoButton.Name = "deviceInfoButton";
            this.deviceInfoButton.UseVisualStyleBackColor = true;
            this.deviceInfoButton.Click += new System.EventHandler(this.deviceInfoButton_Click);
            // 
            // networkInfoButton
            // 
            resources.ApplyResources(this.networkInfoButton, "networkInfoButton");
            this.networkInfoButton.Name = "networkInfoButton";
            this.networkInfoButton.UseVisualStyleBackColor = true;
            this.networkInfoButton.Click += new System.EventHandler(this.networkInfoButton_Click);
            // 
            // dateInfoButton
            // 
            resources.ApplyResources(this.dateInfoButton, "dateInfoButton");
            this.dateInfoButton.Name = "dateInfoButton";
            this.dateInfoButton.UseVisualStyleBackColor = true;
            this.dateInfoButton.Click += new System.EventHandler(this.dateInfoButton_Click);
            // 
            // capabilitiesButton
            // 
            resources.ApplyResources(this.capabilitiesButton, "capabilitiesButton");
            this.capabilitiesButton.Name = "capabilitiesButton";
            this.capabilitiesButton.UseVisualStyleBackColor = true;
            this.capabilitiesButton.Click += new System.EventHandler(this.capabilitiesButton_Click);
            // 
            // logBbutton
            // 
            resources.ApplyResources(this.logBbutton, "logBbutton");
            this.logBbutton.Name = "logBbutton";
            this.logBbutton.UseVisualStyleBackColor = true;
            this.logBbutton.Click += new System.EventHandler(this.logBbutton_Click);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // ptzPanel
            // 
            this.ptzPanel.BackColor = System.Drawing.Color.White;
            this.ptzPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ptzPanel.Controls.Add(this.pictureBox1);
            this.ptzPanel.Controls.Add(this.ptzLabel);
            this.ptzPanel.Controls.Add(this.zoomInButton);
            this.ptzPanel.Controls.Add(this.zoomOutButton);
            this.ptzPanel.Controls.Add(this.panRightButton);
            this.ptzPanel.Controls.Add(this.panUpButton);
            this.ptzPanel.Controls.Add(this.panLeftButton);
            this.ptzPanel.Controls.Add(this.panDownButton);
            resources.ApplyResources(this.ptzPanel, "ptzPanel");
            this.ptzPanel.Name = "ptzPanel";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::DiscoveryTool.Properties.Resources.Zoom;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // ptzLabel
            // 
            resources.ApplyResources(this.ptzLabel, "ptzLabel");
            this.ptzLabel.Name = "ptzLabel";
            // 
            // zoomInButton
            // 
            this.zoomInButton.Image = global::DiscoveryTool.Properties.Resources.ZoomIn;
            resources.ApplyResources(this.zoomInButton, "zoomInButton");
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.UseVisualStyleBackColor = true;
            this.zoomInButton.Click += new System.EventHandler(this.zoomInButton_Click);
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.Image = global::DiscoveryTool.Properties.Resources.ZoomOut;
            resources.ApplyResources(this.zoomOutButton, "zoomOutButton");
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.UseVisualStyleBackColor = true;
            this.zoomOutButton.Click += new System.EventHandler(this.zoomOutButton_Click);
            // 
            // panRightButton
            // 
            this.panRightButton.Image = global::DiscoveryTool.Properties.Resources.PanRight;
            resources.ApplyResources(this.panRightButton, "panRightButton");
            this.panRightButton.Name = "panRightButton";
            this.panRightButton.UseVisualStyleBackColor = true;
            this.panRightButton.Click += new System.EventHandler(this.panRightButton_Click);
            // 
            // panUpButton
            // 
            this.panUpButton.Image = global::DiscoveryTool.Properties.Resources.PanUp;
            resources.ApplyResources(this.panUpButton, "panUpButton");
            this.panUpButton.Name = "panUpButton";
            this.panUpButton.UseVisualStyleBackColor = true;
            this.panUpButton.Click += new System.EventHandler(this.panUpButton_Click);
            // 
            // panLeftButton
            // 
            this.panLeftButton.Image = global::DiscoveryTool.Properties.Resources.PanLeft;
            resources.ApplyResources(this.panLeftButton, "panLeftButton");
            this.panLeftButton.Name = "panLeftButton";
            this.panLeftButton.UseVisualStyleBackColor = true;
            this.panLeftButton.Click += new System.EventHandler(this.panLeftButton_Click);
            // 
            // panDownButton
            // 
            this.panDownButton.Image = global::DiscoveryTool.Properties.Resources.PanDown;
            resources.ApplyResources(this.panDownButton, "panDownButton");
            this.panDownButton.Name = "panDownButton";
            this.panDownButton.UseVisualStyleBackColor = true;
            this.panDownButton.Click += new System.EventHandler(this.panDownButton_Click);
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // streamUriTextBox
            // 
            resources.ApplyResources(this.streamUriTextBox, "streamUriTextBox");
            this.streamUriTextBox.Name = "streamUriTextBox";
            this.streamUriTextBox.ReadOnly = true;
            // 
            // diagnosticTextBox
            // 
            this.diagnosticTextBox.AcceptsTab = true;
            resources.ApplyResources(this.diagnosticTextBox, "diagnosticTextBox");
            this.diagnosticTextBox.Name = "diagnosticTextBox";
            this.diagnosticTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.diagnosticTextBox_KeyDown);
            this.diagnosticTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.diagnosticTextBox_KeyPress_1);
            // 
            // clearButton
            // 
            resources.ApplyResources(this.clearButton, "clearButton");
            this.clearButton.Name = "clearButton";
            this.clearButton.UseVisualStyleBackColor = true;
            this.clearButton.Click += new System.EventHandler(this.clearButton_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // firmwareTextBox
            // 
            resources.ApplyResources(this.firmwareTextBox, "firmwareTextBox");
            this.firmwareTextBox.Name = "firmwareTextBox";
            this.firmwareTextBox.ReadOnly = true;
            // 
            // ipTextBox
            // 
            resources.ApplyResources(this.ipTextBox, "ipTextBox");
            this.ipTextBox.Name = "ipTextBox";
            this.ipTextBox.ReadOnly = true;
            // 
            // nameTextBox
            // 
            resources.ApplyResources(this.nameTextBox, "nameTextBox");
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // snapshotUriTextBox
            // 
            resources.ApplyResources(this.snapshotUriTextBox, "snapshotUriTextBox");
            this.snapshotUriTextBox.Name = "snapshotUriTextBox";
            this.snapshotUriTextBox.ReadOnly = true;
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.credentialsHashed);
            this.groupBox2.Controls.Add(this.credentialsPlain);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // credentialsHashed
            // 
            resources.ApplyResources(this.credentialsHashed, "credentialsHashed");
            this.credentialsHashed.Name = "credentialsHashed";
            this.credentialsHashed.TabStop = true;
            this.credentialsHashed.UseVisualStyleBackColor = true;
            // 
            // credentialsPlain
            // 
            resources.ApplyResources(this.credentialsPlain, "credentialsPlain");
            this.credentialsPlain.Name = "credentialsPlain";
            this.credentialsPlain.TabStop = true;
            this.credentialsPlain.UseVisualStyleBackColor = true;
            // 
            // devicesListView
            // 
            this.devicesListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader9,
            this.columnHeader4,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader7,
            this.columnHeader5,
            this.columnHeader6,
            this.columnHeader8});
            this.devicesListView.ContextMenuStrip = this.deviceListContextMenu;
            resources.ApplyResources(this.devicesListView, "devicesListView");
            this.devicesListView.FullRowSelect = true;
            this.devicesListView.HideSelection = false;
            this.devicesListView.Name = "devicesListView";
            this.devicesListView.UseCompatibleStateImageBehavior = false;
            this.devicesListView.View = System.Windows.Forms.View.Details;
            this.devicesListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.devicesListView_ColumnClick);
            this.devicesListView.SelectedIndexChanged += new System.EventHandler(this.devicesListView_SelectedIndexChanged);
            this.devicesListView.DoubleClick += new System.EventHandler(this.devicesListView_DoubleClick);
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader9
            // 
            resources.ApplyResources(this.columnHeader9, "columnHeader9");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader7
            // 
            resources.ApplyResources(this.columnHeader7, "columnHeader7");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // columnHeader8
            // 
            resources.ApplyResources(this.columnHeader8, "columnHeader8");
            // 
            // deviceListContextMenu
            // 
            this.deviceListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.launchWebGUIConfigurationToolStripMenuItem1,
            this.toolStripSeparator10,
            this.bulkConfigurationToolStripMenuItem,
            this.bulkLicensingToolStripMenuItem,
            this.configureIPMenuItem,
            this.addForeignSubnetToolStripMenuItem,
            this.configureUsersContextMenuItem,
            this.configureDateTimeToolStripMenuItem,
            this.maintenanceContextMenuItem,
            this.deviceSubMenuItem,
            this.accessControlToolStripMenuItem,
            this.toolStripSeparator9,
            this.refreshSnapshotToolStripMenuItem,
            this.propertiesMenuItem,
            this.refreshPropertiesToolStripMenuItem,
            this.toolStripSeparator15,
            this.deleteFromListToolStripMenuItem});
            this.deviceListContextMenu.Name = "contextMenuStrip1";
            this.deviceListContextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.deviceListContextMenu.ShowImageMargin = false;
            resources.ApplyResources(this.deviceListContextMenu, "deviceListContextMenu");
            this.deviceListContextMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.deviceListContextMenu_ItemClicked);
            // 
            // launchWebGUIConfigurationToolStripMenuItem1
            // 
            this.launchWebGUIConfigurationToolStripMenuItem1.Name = "launchWebGUIConfigurationToolStripMenuItem1";
            resources.ApplyResources(this.launchWebGUIConfigurationToolStripMenuItem1, "launchWebGUIConfigurationToolStripMenuItem1");
            this.launchWebGUIConfigurationToolStripMenuItem1.Click += new System.EventHandler(this.launchWebGUIConfigurationToolStripMenuItem1_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            resources.ApplyResources(this.toolStripSeparator10, "toolStripSeparator10");
            // 
            // bulkConfigurationToolStripMenuItem
            // 
            this.bulkConfigurationToolStripMenuItem.Name = "bulkConfigurationToolStripMenuItem";
            resources.ApplyResources(this.bulkConfigurationToolStripMenuItem, "bulkConfigurationToolStripMenuItem");
            this.bulkConfigurationToolStripMenuItem.Click += new System.EventHandler(this.bulkConfigurationToolStripMenuItem_Click);
            // 
            // bulkLicensingToolStripMenuItem
            // 
            this.bulkLicensingToolStripMenuItem.Name = "bulkLicensingToolStripMenuItem";
            resources.ApplyResources(this.bulkLicensingToolStripMenuItem, "bulkLicensingToolStripMenuItem");
            this.bulkLicensingToolStripMenuItem.Click += new System.EventHandler(this.bulkLicensingToolStripMenuItem_Click);
            // 
            // configureIPMenuItem
            // 
            this.configureIPMenuItem.Name = "configureIPMenuItem";
            resources.ApplyResources(this.configureIPMenuItem, "configureIPMenuItem");
            // 
            // addForeignSubnetToolStripMenuItem
            // 
            this.addForeignSubnetToolStripMenuItem.Name = "addForeignSubnetToolStripMenuItem";
            resources.ApplyResources(this.addForeignSubnetToolStripMenuItem, "addForeignSubnetToolStripMenuItem");
            this.addForeignSubnetToolStripMenuItem.Click += new System.EventHandler(this.addForeignSubnetToolStripMenuItem_Click);
            // 
            // configureUsersContextMenuItem
            // 
            this.configureUsersContextMenuItem.Name = "configureUsersContextMenuItem";
            resources.ApplyResources(this.configureUsersContextMenuItem, "configureUsersContextMenuItem");
            // 
            // configureDateTimeToolStripMenuItem
            // 
            this.configureDateTimeToolStripMenuItem.Name = "configureDateTimeToolStripMenuItem";
            resources.ApplyResources(this.configureDateTimeToolStripMenuItem, "configureDateTimeToolStripMenuItem");
            this.configureDateTimeToolStripMenuItem.Click += new System.EventHandler(this.configureDateTimeToolStripMenuItem_Click);
            // 
            // maintenanceContextMenuItem
            // 
            this.maintenanceContextMenuItem.Name = "maintenanceContextMenuItem";
            resources.ApplyResources(this.maintenanceContextMenuItem, "maintenanceContextMenuItem");
            // 
            // deviceSubMenuItem
            // 
            this.deviceSubMenuItem.DropDown = this.deviceContextSubMenu;
            this.deviceSubMenuItem.Name = "deviceSubMenuItem";
            resources.ApplyResources(this.deviceSubMenuItem, "deviceSubMenuItem");
            this.deviceSubMenuItem.Click += new System.EventHandler(this.deviceSubMenuItem_Click);
            // 
            // deviceContextSubMenu
            // 
            this.deviceContextSubMenu.Name = "deviceContextSubMenu";
            this.deviceContextSubMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.deviceContextSubMenu.ShowImageMargin = false;
            resources.ApplyResources(this.deviceContextSubMenu, "deviceContextSubMenu");
            // 
            // accessControlToolStripMenuItem
            // 
            this.accessControlToolStripMenuItem.Name = "accessControlToolStripMenuItem";
            resources.ApplyResources(this.accessControlToolStripMenuItem, "accessControlToolStripMenuItem");
            this.accessControlToolStripMenuItem.Click += new System.EventHandler(this.accessControlToolStripMenuItem_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            resources.ApplyResources(this.toolStripSeparator9, "toolStripSeparator9");
            // 
            // refreshSnapshotToolStripMenuItem
            // 
            this.refreshSnapshotToolStripMenuItem.Name = "refreshSnapshotToolStripMenuItem";
            resources.ApplyResources(this.refreshSnapshotToolStripMenuItem, "refreshSnapshotToolStripMenuItem");
            this.refreshSnapshotToolStripMenuItem.Click += new System.EventHandler(this.refreshSnapshotToolStripMenuItem_Click);
            // 
            // propertiesMenuItem
            // 
            this.propertiesMenuItem.Name = "propertiesMenuItem";
            resources.ApplyResources(this.propertiesMenuItem, "propertiesMenuItem");
            // 
            // refreshPropertiesToolStripMenuItem
            // 
            this.refreshPropertiesToolStripMenuItem.Name = "refreshPropertiesToolStripMenuItem";
            resources.ApplyResources(this.refreshPropertiesToolStripMenuItem, "refreshPropertiesToolStripMenuItem");
            this.refreshPropertiesToolStripMenuItem.Click += new System.EventHandler(this.refreshPropertiesToolStripMenuItem_Click);
            // 
            // toolStripSeparator15
            // 
            this.toolStripSeparator15.Name = "toolStripSeparator15";
            resources.ApplyResources(this.toolStripSeparator15, "toolStripSeparator15");
            // 
            // deleteFromListToolStripMenuItem
            // 
            this.deleteFromListToolStripMenuItem.Name = "deleteFromListToolStripMenuItem";
            resources.ApplyResources(this.deleteFromListToolStripMenuItem, "deleteFromListToolStripMenuItem");
            this.deleteFromListToolStripMenuItem.Click += new System.EventHandler(this.deleteFromListToolStripMenuItem_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deviceCountLabel,
            this.toolStripStatusMessage,
            this.toolStripStatusImage});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.ShowItemToolTips = true;
            // 
            // deviceCountLabel
            // 
            this.deviceCountLabel.Name = "deviceCountLabel";
            resources.ApplyResources(this.deviceCountLabel, "deviceCountLabel");
            // 
            // toolStripStatusMessage
            // 
            this.toolStripStatusMessage.Name = "toolStripStatusMessage";
            resources.ApplyResources(this.toolStripStatusMessage, "toolStripStatusMessage");
            this.toolStripStatusMessage.Spring = true;
            // 
            // toolStripStatusImage
            // 
            this.toolStripStatusImage.Image = global::DiscoveryTool.Properties.Resources.Unknown;
            this.toolStripStatusImage.Name = "toolStripStatusImage";
            resources.ApplyResources(this.toolStripStatusImage, "toolStripStatusImage");
            this.toolStripStatusImage.Click += new System.EventHandler(this.toolStripStatusImage_Click);
            // 
            // mainToolStrip
            // 
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.searchForDevices,
            this.toolStripSeparator5,
            this.autoConfigurationToolStripButton,
            this.bulkConfigurationToolStripButton,
            this.uploadLicenseToolStripButton,
            this.bulkLicensingToolStripButton,
            this.propertiesToolStripButton,
            this.configureIPToolStripButton,
            this.toolStripSeparator12,
            this.configureUsersToolStripButton,
            this.resolveConflictsTool,
            this.toolStripSeparator6,
            this.filterToolStripComboBox,
            this.filterToolStripLabel,
            this.filterToolStripTextBox,
            this.filterToolStripApplyButton,
            this.filterToolStripClearButton});
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // searchForDevices
            // 
            resources.ApplyResources(this.searchForDevices, "searchForDevices");
            this.searchForDevices.Name = "searchForDevices";
            this.searchForDevices.Click += new System.EventHandler(this.searchForDevices_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
            // 
            // autoConfigurationToolStripButton
            // 
            this.autoConfigurationToolStripButton.Image = global::DiscoveryTool.Properties.Resources.AutoConfiguration;
            resources.ApplyResources(this.autoConfigurationToolStripButton, "autoConfigurationToolStripButton");
            this.autoConfigurationToolStripButton.Name = "autoConfigurationToolStripButton";
            this.autoConfigurationToolStripButton.Click += new System.EventHandler(this.autoConfiguration_Click);
            // 
            // bulkConfigurationToolStripButton
            // 
            this.bulkConfigurationToolStripButton.Image = global::DiscoveryTool.Properties.Resources.BulkConfiguration;
            resources.ApplyResources(this.bulkConfigurationToolStripButton, "bulkConfigurationToolStripButton");
            this.bulkConfigurationToolStripButton.Name = "bulkConfigurationToolStripButton";
            this.bulkConfigurationToolStripButton.Click += new System.EventHandler(this.toolStripBtn_BulkConfig_Click);
            // 
            // uploadLicenseToolStripButton
            // 
            resources.ApplyResources(this.uploadLicenseToolStripButton, "uploadLicenseToolStripButton");
            this.uploadLicenseToolStripButton.Name = "uploadLicenseToolStripButton";
            this.uploadLicenseToolStripButton.Click += new System.EventHandler(this.uploadLicenseToolStripButton_Click);
            // 
            // bulkLicensingToolStripButton
            // 
            resources.ApplyResources(this.bulkLicensingToolStripButton, "bulkLicensingToolStripButton");
            this.bulkLicensingToolStripButton.Name = "bulkLicensingToolStripButton";
            this.bulkLicensingToolStripButton.Click += new System.EventHandler(this.toolStripBtn_BulkLicensing_Click);
            // 
            // propertiesToolStripButton
            // 
            resources.ApplyResources(this.propertiesToolStripButton, "propertiesToolStripButton");
            this.propertiesToolStripButton.Name = "propertiesToolStripButton";
            this.propertiesToolStripButton.Click += new System.EventHandler(this.propertiesToolStripButton_Click);
            // 
            // configureIPToolStripButton
            // 
            resources.ApplyResources(this.configureIPToolStripButton, "configureIPToolStripButton");
            this.configureIPToolStripButton.Name = "configureIPToolStripButton";
            this.configureIPToolStripButton.Click += new System.EventHandler(this.configureIPToolStripButton_Click);
            // 
            // toolStripSeparator12
            // 
            this.toolStripSeparator12.Name = "toolStripSeparator12";
            resources.ApplyResources(this.toolStripSeparator12, "toolStripSeparator12");
            // 
            // configureUsersToolStripButton
            // 
            resources.ApplyResources(this.configureUsersToolStripButton, "configureUsersToolStripButton");
            this.configureUsersToolStripButton.Name = "configureUsersToolStripButton";
            this.configureUsersToolStripButton.Click += new System.EventHandler(this.configureUsersToolStripButton_Click);
            // 
            // resolveConflictsTool
            // 
            resources.ApplyResources(this.resolveConflictsTool, "resolveConflictsTool");
            this.resolveConflictsTool.Name = "resolveConflictsTool";
            this.resolveConflictsTool.Click += new System.EventHandler(this.resolveConflictsTool_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
            // 
            // filterToolStripComboBox
            // 
            this.filterToolStripComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filterToolStripComboBox.Margin = new System.Windows.Forms.Padding(3, 0, 1, 0);
            this.filterToolStripComboBox.Name = "filterToolStripComboBox";
            this.filterToolStripComboBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            resources.ApplyResources(this.filterToolStripComboBox, "filterToolStripComboBox");
            // 
            // filterToolStripLabel
            // 
            this.filterToolStripLabel.Margin = new System.Windows.Forms.Padding(1, 1, 1, 2);
            this.filterToolStripLabel.Name = "filterToolStripLabel";
            resources.ApplyResources(this.filterToolStripLabel, "filterToolStripLabel");
            // 
            // filterToolStripTextBox
            // 
            this.filterToolStripTextBox.Name = "filterToolStripTextBox";
            this.filterToolStripTextBox.Padding = new System.Windows.Forms.Padding(1, 0, 1, 0);
            resources.ApplyResources(this.filterToolStripTextBox, "filterToolStripTextBox");
            this.filterToolStripTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.filterToolStripTextBox_KeyPress);
            this.filterToolStripTextBox.TextChanged += new System.EventHandler(this.filterToolStripTextBox_TextChanged);
            // 
            // filterToolStripApplyButton
            // 
            this.filterToolStripApplyButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.filterToolStripApplyButton, "filterToolStripApplyButton");
            this.filterToolStripApplyButton.Name = "filterToolStripApplyButton";
            this.filterToolStripApplyButton.Click += new System.EventHandler(this.filterToolStripApplyButton_Click);
            // 
            // filterToolStripClearButton
            // 
            this.filterToolStripClearButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            resources.ApplyResources(this.filterToolStripClearButton, "filterToolStripClearButton");
            this.filterToolStripClearButton.Name = "filterToolStripClearButton";
            this.filterToolStripClearButton.Click += new System.EventHandler(this.filterToolStripClearButton_Click);
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem1,
            this.toolStripMenuItem1,
            this.toolsToolStripMenuItem1,
            this.advancedToolStripMenuItem1,
            this.helpToolStripMenuItem2});
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            // 
            // fileToolStripMenuItem1
            // 
            this.fileToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveDevicesListToolStripMenuItem1,
            this.toolStripSeparator11,
            this.exitToolStripMenuItem1});
            this.fileToolStripMenuItem1.Name = "fileToolStripMenuItem1";
            resources.ApplyResources(this.fileToolStripMenuItem1, "fileToolStripMenuItem1");
            this.fileToolStripMenuItem1.Click += new System.EventHandler(this.fileToolStripMenuItem1_Click);
            // 
            // saveDevicesListToolStripMenuItem1
            // 
            this.saveDevicesListToolStripMenuItem1.Name = "saveDevicesListToolStripMenuItem1";
            resources.ApplyResources(this.saveDevicesListToolStripMenuItem1, "saveDevicesListToolStripMenuItem1");
            this.saveDevicesListToolStripMenuItem1.Click += new System.EventHandler(this.saveDevicesListToolStripMenuItem1_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            resources.ApplyResources(this.toolStripSeparator11, "toolStripSeparator11");
            // 
            // exitToolStripMenuItem1
            // 
            this.exitToolStripMenuItem1.Name = "exitToolStripMenuItem1";
            resources.ApplyResources(this.exitToolStripMenuItem1, "exitToolStripMenuItem1");
            this.exitToolStripMenuItem1.Click += new System.EventHandler(this.exitToolStripMenuItem1_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showFilterToolStripMenuItem,
            this.groupByProtocolToolStripMenuItem,
            this.highlightRalraViaDevicesToolStripMenuItem,
            this.displaySnapshotsToolStripMenuItem,
            this.toolStripSeparator14,
            this.launchWebGUIToolStripMenuItem,
            this.toolStripSeparator13,
            this.refreshSnapshotToolStripMenuItem1,
            this.propertiesToolStripMenuItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // showFilterToolStripMenuItem
            // 
            this.showFilterToolStripMenuItem.Name = "showFilterToolStripMenuItem";
            resources.ApplyResources(this.showFilterToolStripMenuItem, "showFilterToolStripMenuItem");
            this.showFilterToolStripMenuItem.Click += new System.EventHandler(this.showFilterToolStripMenuItem_Click);
            // 
            // groupByProtocolToolStripMenuItem
            // 
            this.groupByProtocolToolStripMenuItem.Name = "groupByProtocolToolStripMenuItem";
            resources.ApplyResources(this.groupByProtocolToolStripMenuItem, "groupByProtocolToolStripMenuItem");
            this.groupByProtocolToolStripMenuItem.Click += new System.EventHandler(this.groupByProtocolToolStripMenuItem_Click);
            // 
            // highlightRalraViaDevicesToolStripMenuItem
            // 
            this.highlightRalraViaDevicesToolStripMenuItem.Name = "highlightRalraViaDevicesToolStripMenuItem";
            resources.ApplyResources(this.highlightRalraViaDevicesToolStripMenuItem, "highlightRalraViaDevicesToolStripMenuItem");
            this.highlightRalraViaDevicesToolStripMenuItem.Click += new System.EventHandler(this.highlightRalraViaDevicesToolStripMenuItem_Click);
            // 
            // displaySnapshotsToolStripMenuItem
            // 
            this.displaySnapshotsToolStripMenuItem.Name = "displaySnapshotsToolStripMenuItem";
            resources.ApplyResources(this.displaySnapshotsToolStripMenuItem, "displaySnapshotsToolStripMenuItem");
            this.displaySnapshotsToolStripMenuItem.Click += new System.EventHandler(this.toggleViewToolStripMenuItem_Click);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            resources.ApplyResources(this.toolStripSeparator14, "toolStripSeparator14");
            // 
            // launchWebGUIToolStripMenuItem
            // 
            this.launchWebGUIToolStripMenuItem.Name = "launchWebGUIToolStripMenuItem";
            resources.ApplyResources(this.launchWebGUIToolStripMenuItem, "launchWebGUIToolStripMenuItem");
            this.launchWebGUIToolStripMenuItem.Click += new System.EventHandler(this.launchWebGUIToolStripMenuItem_Click);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            resources.ApplyResources(this.toolStripSeparator13, "toolStripSeparator13");
            // 
            // refreshSnapshotToolStripMenuItem1
            // 
            this.refreshSnapshotToolStripMenuItem1.Name = "refreshSnapshotToolStripMenuItem1";
            resources.ApplyResources(this.refreshSnapshotToolStripMenuItem1, "refreshSnapshotToolStripMenuItem1");
            this.refreshSnapshotToolStripMenuItem1.Click += new System.EventHandler(this.refreshSnapshotToolStripMenuItem1_Click);
            // 
            // propertiesToolStripMenuItem
            // 
            this.propertiesToolStripMenuItem.Name = "propertiesToolStripMenuItem";
            resources.ApplyResources(this.propertiesToolStripMenuItem, "propertiesToolStripMenuItem");
            this.propertiesToolStripMenuItem.Click += new System.EventHandler(this.propertiesToolStripMenuItem_Click);
            // 
            // toolsToolStripMenuItem1
            // 
            this.toolsToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.searchForDevicesToolStripMenuItem1,
            this.resolveConflictsToolStripMenuItem1,
            this.toolStripSeparator7,
            this.bulkConfigurationToolMenuItem,
            this.bulkLicensingToolMenuItem,
            this.uploadLicenseToolStripMenuItem,
            this.httpsConfigurationToolStripMenuItem,
            this.configureIPAddressToolStripMenuItem1,
            this.configureUsersToolMenuItem,
            this.configureDateTimeToolStripMenuItem1,
            this.maintenanceToolStripMenuItem,
            this.upgradeFirmwareToolStripMenuItem,
            this.accessControlToolMenuItem,
            this.toolStripSeparator8,
            this.showACFolderToolStripMenuItem,
            this.optionsToolStripMenuItem1});
            this.toolsToolStripMenuItem1.Name = "toolsToolStripMenuItem1";
            resources.ApplyResources(this.toolsToolStripMenuItem1, "toolsToolStripMenuItem1");
            // 
            // searchForDevicesToolStripMenuItem1
            // 
            this.searchForDevicesToolStripMenuItem1.Name = "searchForDevicesToolStripMenuItem1";
            resources.ApplyResources(this.searchForDevicesToolStripMenuItem1, "searchForDevicesToolStripMenuItem1");
            this.searchForDevicesToolStripMenuItem1.Click += new System.EventHandler(this.searchForDevicesToolStripMenuItem1_Click);
            // 
            // resolveConflictsToolStripMenuItem1
            // 
            this.resolveConflictsToolStripMenuItem1.Name = "resolveConflictsToolStripMenuItem1";
            resources.ApplyResources(this.resolveConflictsToolStripMenuItem1, "resolveConflictsToolStripMenuItem1");
            this.resolveConflictsToolStripMenuItem1.Click += new System.EventHandler(this.resolveConflictsToolStripMenuItem1_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
            // 
            // bulkConfigurationToolMenuItem
            // 
            this.bulkConfigurationToolMenuItem.Name = "bulkConfigurationToolMenuItem";
            resources.ApplyResources(this.bulkConfigurationToolMenuItem, "bulkConfigurationToolMenuItem");
            this.bulkConfigurationToolMenuItem.Click += new System.EventHandler(this.bulkConfigurationToolMenuItem_Click);
            // 
            // bulkLicensingToolMenuItem
            // 
            this.bulkLicensingToolMenuItem.Name = "bulkLicensingToolMenuItem";
            resources.ApplyResources(this.bulkLicensingToolMenuItem, "bulkLicensingToolMenuItem");
            this.bulkLicensingToolMenuItem.Click += new System.EventHandler(this.bulkLicensingToolMenuItem_Click);
            // 
            // uploadLicenseToolStripMenuItem
            // 
            this.uploadLicenseToolStripMenuItem.Name = "uploadLicenseToolStripMenuItem";
            resources.ApplyResources(this.uploadLicenseToolStripMenuItem, "uploadLicenseToolStripMenuItem");
            this.uploadLicenseToolStripMenuItem.Click += new System.EventHandler(this.uploadLicenseToolStripMenuItem_Click);
            // 
            // httpsConfigurationToolStripMenuItem
            // 
            this.httpsConfigurationToolStripMenuItem.Name = "httpsConfigurationToolStripMenuItem";
            resources.ApplyResources(this.httpsConfigurationToolStripMenuItem, "httpsConfigurationToolStripMenuItem");
            this.httpsConfigurationToolStripMenuItem.Click += new System.EventHandler(this.httpsConfigurationToolStripMenuItem_Click);
            // 
            // configureIPAddressToolStripMenuItem1
            // 
            this.configureIPAddressToolStripMenuItem1.Name = "configureIPAddressToolStripMenuItem1";
            resources.ApplyResources(this.configureIPAddressToolStripMenuItem1, "configureIPAddressToolStripMenuItem1");
            this.configureIPAddressToolStripMenuItem1.Click += new System.EventHandler(this.configureIPAddressToolStripMenuItem1_Click);
            // 
            // configureUsersToolMenuItem
            // 
            this.configureUsersToolMenuItem.Name = "configureUsersToolMenuItem";
            resources.ApplyResources(this.configureUsersToolMenuItem, "configureUsersToolMenuItem");
            this.configureUsersToolMenuItem.Click += new System.EventHandler(this.configureUsersToolMenuItem_Click);
            // 
            // configureDateTimeToolStripMenuItem1
            // 
            this.configureDateTimeToolStripMenuItem1.Name = "configureDateTimeToolStripMenuItem1";
            resources.ApplyResources(this.configureDateTimeToolStripMenuItem1, "configureDateTimeToolStripMenuItem1");
            this.configureDateTimeToolStripMenuItem1.Click += new System.EventHandler(this.configureDateTimeToolStripMenuItem1_Click);
            // 
            // maintenanceToolStripMenuItem
            // 
            this.maintenanceToolStripMenuItem.Name = "maintenanceToolStripMenuItem";
            resources.ApplyResources(this.maintenanceToolStripMenuItem, "maintenanceToolStripMenuItem");
            this.maintenanceToolStripMenuItem.Click += new System.EventHandler(this.maintenanceToolStripMenuItem_Click);
            // 
            // upgradeFirmwareToolStripMenuItem
            // 
            this.upgradeFirmwareToolStripMenuItem.Name = "upgradeFirmwareToolStripMenuItem";
            resources.ApplyResources(this.upgradeFirmwareToolStripMenuItem, "upgradeFirmwareToolStripMenuItem");
            this.upgradeFirmwareToolStripMenuItem.Click += new System.EventHandler(this.upgradeFirmwareToolStripMenuItem_Click);
            // 
            // accessControlToolMenuItem
            // 
            this.accessControlToolMenuItem.Name = "accessControlToolMenuItem";
            resources.ApplyResources(this.accessControlToolMenuItem, "accessControlToolMenuItem");
            this.accessControlToolMenuItem.Click += new System.EventHandler(this.accessControlToolMenuItem_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            resources.ApplyResources(this.toolStripSeparator8, "toolStripSeparator8");
            // 
            // showACFolderToolStripMenuItem
            // 
            this.showACFolderToolStripMenuItem.Name = "showACFolderToolStripMenuItem";
            resources.ApplyResources(this.showACFolderToolStripMenuItem, "showACFolderToolStripMenuItem");
            this.showACFolderToolStripMenuItem.Click += new System.EventHandler(this.showACFolderToolStripMenuItem_Click);
            // 
            // optionsToolStripMenuItem1
            // 
            this.optionsToolStripMenuItem1.Name = "optionsToolStripMenuItem1";
            resources.ApplyResources(this.optionsToolStripMenuItem1, "optionsToolStripMenuItem1");
            this.optionsToolStripMenuItem1.Click += new System.EventHandler(this.optionsToolStripMenuItem1_Click);
            // 
            // advancedToolStripMenuItem1
            // 
            this.advancedToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.displayDiagnosticScreenToolStripMenuItem,
            this.displayDiagnosticDiscoveryToolStripMenuItem,
            this.diagnosticsAddDeviceToolStripMenuItem});
            this.advancedToolStripMenuItem1.Name = "advancedToolStripMenuItem1";
            resources.ApplyResources(this.advancedToolStripMenuItem1, "advancedToolStripMenuItem1");
            // 
            // displayDiagnosticScreenToolStripMenuItem
            // 
            this.displayDiagnosticScreenToolStripMenuItem.Name = "displayDiagnosticScreenToolStripMenuItem";
            resources.ApplyResources(this.displayDiagnosticScreenToolStripMenuItem, "displayDiagnosticScreenToolStripMenuItem");
            this.displayDiagnosticScreenToolStripMenuItem.Click += new System.EventHandler(this.displayDiagnosticScreenToolStripMenuItem_Click);
            // 
            // displayDiagnosticDiscoveryToolStripMenuItem
            // 
            this.displayDiagnosticDiscoveryToolStripMenuItem.Name = "displayDiagnosticDiscoveryToolStripMenuItem";
            resources.ApplyResources(this.displayDiagnosticDiscoveryToolStripMenuItem, "displayDiagnosticDiscoveryToolStripMenuItem");
            this.displayDiagnosticDiscoveryToolStripMenuItem.Click += new System.EventHandler(this.displayDiagnosticDiscoveryToolStripMenuItem_Click);
            // 
            // diagnosticsAddDeviceToolStripMenuItem
            // 
            this.diagnosticsAddDeviceToolStripMenuItem.Name = "diagnosticsAddDeviceToolStripMenuItem";
            resources.ApplyResources(this.diagnosticsAddDeviceToolStripMenuItem, "diagnosticsAddDeviceToolStripMenuItem");
            this.diagnosticsAddDeviceToolStripMenuItem.Click += new System.EventHandler(this.diagnosticsAddDeviceToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem2
            // 
            this.helpToolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpToolStripMenuItem1,
            this.eULAToolStripMenuItem,
            this.usersManualToolStripMenuItem});
            this.helpToolStripMenuItem2.Name = "helpToolStripMenuItem2";
            resources.ApplyResources(this.helpToolStripMenuItem2, "helpToolStripMenuItem2");
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            resources.ApplyResources(this.helpToolStripMenuItem1, "helpToolStripMenuItem1");
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripAbout_Click);
            // 
            // eULAToolStripMenuItem
            // 
            this.eULAToolStripMenuItem.Name = "eULAToolStripMenuItem";
            resources.ApplyResources(this.eULAToolStripMenuItem, "eULAToolStripMenuItem");
            this.eULAToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripEULA_Click);
            // 
            // usersManualToolStripMenuItem
            // 
            this.usersManualToolStripMenuItem.Name = "usersManualToolStripMenuItem";
            resources.ApplyResources(this.usersManualToolStripMenuItem, "usersManualToolStripMenuItem");
            this.usersManualToolStripMenuItem.Click += new System.EventHandler(this.usersManualToolStripMenuItem_Click);
            // 
            // refreshButton
            // 
            this.refreshButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton2, "toolStripButton2");
            this.toolStripButton2.Name = "toolStripButton2";
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripButton3, "toolStripButton3");
            this.toolStripButton3.Name = "toolStripButton3";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.saveDevicesListToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            // 
            // saveDevicesListToolStripMenuItem
            // 
            this.saveDevicesListToolStripMenuItem.Name = "saveDevicesListToolStripMenuItem";
            resources.ApplyResources(this.saveDevicesListToolStripMenuItem, "saveDevicesListToolStripMenuItem");
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            resources.ApplyResources(this.viewToolStripMenuItem, "viewToolStripMenuItem");
            // 
            // launchLiveFeedToolStripMenuItem
            // 
            this.launchLiveFeedToolStripMenuItem.Name = "launchLiveFeedToolStripMenuItem";
            resources.ApplyResources(this.launchLiveFeedToolStripMenuItem, "launchLiveFeedToolStripMenuItem");
            // 
            // launchWebGUIConfigurationToolStripMenuItem
            // 
            this.launchWebGUIConfigurationToolStripMenuItem.Name = "launchWebGUIConfigurationToolStripMenuItem";
            resources.ApplyResources(this.launchWebGUIConfigurationToolStripMenuItem, "launchWebGUIConfigurationToolStripMenuItem");
            // 
            // toolsToolStripMenuItem
            // 
            this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
            resources.ApplyResources(this.toolsToolStripMenuItem, "toolsToolStripMenuItem");
            // 
            // searchForDevicesToolStripMenuItem
            // 
            this.searchForDevicesToolStripMenuItem.Name = "searchForDevicesToolStripMenuItem";
            resources.ApplyResources(this.searchForDevicesToolStripMenuItem, "searchForDevicesToolStripMenuItem");
            // 
            // resolveConflictsToolStripMenuItem
            // 
            this.resolveConflictsToolStripMenuItem.Name = "resolveConflictsToolStripMenuItem";
            resources.ApplyResources(this.resolveConflictsToolStripMenuItem, "resolveConflictsToolStripMenuItem");
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // configureIPAddressToolStripMenuItem
            // 
            this.configureIPAddressToolStripMenuItem.Name = "configureIPAddressToolStripMenuItem";
            resources.ApplyResources(this.configureIPAddressToolStripMenuItem, "configureIPAddressToolStripMenuItem");
            // 
            // configureDNSToolStripMenuItem
            // 
            this.configureDNSToolStripMenuItem.Name = "configureDNSToolStripMenuItem";
            resources.ApplyResources(this.configureDNSToolStripMenuItem, "configureDNSToolStripMenuItem");
            // 
            // configureGatewayToolStripMenuItem
            // 
            this.configureGatewayToolStripMenuItem.Name = "configureGatewayToolStripMenuItem";
            resources.ApplyResources(this.configureGatewayToolStripMenuItem, "configureGatewayToolStripMenuItem");
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            resources.ApplyResources(this.optionsToolStripMenuItem, "optionsToolStripMenuItem");
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showTraceTerminalToolStripMenuItem,
            this.pTZControlToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            resources.ApplyResources(this.advancedToolStripMenuItem, "advancedToolStripMenuItem");
            // 
            // showTraceTerminalToolStripMenuItem
            // 
            this.showTraceTerminalToolStripMenuItem.Name = "showTraceTerminalToolStripMenuItem";
            resources.ApplyResources(this.showTraceTerminalToolStripMenuItem, "showTraceTerminalToolStripMenuItem");
            // 
            // pTZControlToolStripMenuItem
            // 
            this.pTZControlToolStripMenuItem.Name = "pTZControlToolStripMenuItem";
            resources.ApplyResources(this.pTZControlToolStripMenuItem, "pTZControlToolStripMenuItem");
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            resources.ApplyResources(this.helpToolStripMenuItem, "helpToolStripMenuItem");
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            resources.ApplyResources(this.aboutToolStripMenuItem, "aboutToolStripMenuItem");
            // 
            // updateTimer
            // 
            this.updateTimer.Interval = 500;
            this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
            // 
            // DiscoveryToolForm
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStripContainer1);
            this.KeyPreview = true;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "DiscoveryToolForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DiscoveryToolForm_FormClosing);
            this.Load += new System.EventHandler(this.DiscoveryToolForm_Load);
            this.Shown += new System.EventHandler(this.DiscoveryToolForm_Shown);
            this.Resize += new System.EventHandler(this.DiscoveryToolForm_Resize);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.ContentPanel.PerformLayout();
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.discoveryPanel.ResumeLayout(false);
            this.discoveryPanel.PerformLayout();
            this.advancedPanel.ResumeLayout(false);
            this.advancedPanel.PerformLayout();
            this.ptzPanel.ResumeLayout(false);
            this.ptzPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.deviceListContextMenu.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
