namespace DiscoveryTool
{
  partial class AutoConfigurationSettingsForm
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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AutoConfigurationSettingsForm));
      this.groupBox2_VECameraImportOptions = new System.Windows.Forms.GroupBox();
      this.label4 = new System.Windows.Forms.Label();
      this.txtBox_Gb2_IpAddress = new IPAddressControlLib.IPAddressControl();
      this.txtBox_Gb2_Port = new System.Windows.Forms.TextBox();
      this.txtBox_Gb2_Username = new System.Windows.Forms.TextBox();
      this.label_Password = new System.Windows.Forms.Label();
      this.txtBox_Gb2_Password = new System.Windows.Forms.TextBox();
      this.label_Username = new System.Windows.Forms.Label();
      this.label7 = new System.Windows.Forms.Label();
      this.shapeContainer2 = new Microsoft.VisualBasic.PowerPacks.ShapeContainer();
      this.errorBorder_VEGroupBox = new Microsoft.VisualBasic.PowerPacks.RectangleShape();
      this.groupBox1_PasswordConfigOptions = new System.Windows.Forms.GroupBox();
      this.txtBox_Gb1_ConfirmNewPassword = new System.Windows.Forms.TextBox();
      this.label_NewPassword = new System.Windows.Forms.Label();
      this.txtBox_Gb1_NewPassword = new System.Windows.Forms.TextBox();
      this.label_CurrentPassword = new System.Windows.Forms.Label();
      this.txtBox_Gb1_CurrentPassword = new System.Windows.Forms.TextBox();
      this.label_ConfirmNewPassword = new System.Windows.Forms.Label();
      this.shapeContainer1 = new Microsoft.VisualBasic.PowerPacks.ShapeContainer();
      this.errorBorder_PasswordGroupBox = new Microsoft.VisualBasic.PowerPacks.RectangleShape();
      this.groupBox4_AutoConfigurationSteps = new System.Windows.Forms.GroupBox();
      this.btn_VECameraImport = new System.Windows.Forms.Button();
      this.btn_HttpsConfiguration = new System.Windows.Forms.Button();
      this.btn_PasswordConfiguration = new System.Windows.Forms.Button();
      this.btn_FwUpgrade = new System.Windows.Forms.Button();
      this.btn_NetworkConfiguration = new System.Windows.Forms.Button();
      this.label10 = new System.Windows.Forms.Label();
      this.btn_StartAutoConfiguration = new System.Windows.Forms.Button();
      this.btn_Close = new System.Windows.Forms.Button();
      this.btn_ChangeIpAddress = new System.Windows.Forms.Button();
      this.groupBox3_NetworkConfigOptions = new System.Windows.Forms.GroupBox();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBox2_VECameraImportOptions.SuspendLayout();
      this.groupBox1_PasswordConfigOptions.SuspendLayout();
      this.groupBox4_AutoConfigurationSteps.SuspendLayout();
      this.groupBox3_NetworkConfigOptions.SuspendLayout();
      this.SuspendLayout();
      // 
      // groupBox2_VECameraImportOptions
      // 
      this.groupBox2_VECameraImportOptions.Controls.Add(this.label4);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.txtBox_Gb2_IpAddress);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.txtBox_Gb2_Port);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.txtBox_Gb2_Username);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.label_Password);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.txtBox_Gb2_Password);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.label_Username);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.label7);
      this.groupBox2_VECameraImportOptions.Controls.Add(this.shapeContainer2);
      this.groupBox2_VECameraImportOptions.Location = new System.Drawing.Point(291, 110);
      this.groupBox2_VECameraImportOptions.Name = "groupBox2_VECameraImportOptions";
      this.groupBox2_VECameraImportOptions.Size = new System.Drawing.Size(265, 111);
      this.groupBox2_VECameraImportOptions.TabIndex = 1;
      this.groupBox2_VECameraImportOptions.TabStop = false;
      this.groupBox2_VECameraImportOptions.Text = "VideoEdge Camera Import Options";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(185, 28);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(29, 13);
      this.label4.TabIndex = 14;
      this.label4.Text = "Port:";
      // 
      // txtBox_Gb2_IpAddress
      // 
      this.txtBox_Gb2_IpAddress.AllowInternalTab = false;
      this.txtBox_Gb2_IpAddress.AutoHeight = true;
      this.txtBox_Gb2_IpAddress.BackColor = System.Drawing.SystemColors.Window;
      this.txtBox_Gb2_IpAddress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
      this.txtBox_Gb2_IpAddress.Cursor = System.Windows.Forms.Cursors.IBeam;
      this.txtBox_Gb2_IpAddress.Location = new System.Drawing.Point(92, 25);
      this.txtBox_Gb2_IpAddress.MinimumSize = new System.Drawing.Size(87, 20);
      this.txtBox_Gb2_IpAddress.Name = "txtBox_Gb2_IpAddress";
      this.txtBox_Gb2_IpAddress.ReadOnly = false;
      this.txtBox_Gb2_IpAddress.Size = new System.Drawing.Size(87, 20);
      this.txtBox_Gb2_IpAddress.TabIndex = 4;
      this.txtBox_Gb2_IpAddress.Text = "...";
      // 
      // txtBox_Gb2_Port
      // 
      this.txtBox_Gb2_Port.Location = new System.Drawing.Point(224, 25);
      this.txtBox_Gb2_Port.Name = "txtBox_Gb2_Port";
      this.txtBox_Gb2_Port.Size = new System.Drawing.Size(35, 20);
      this.txtBox_Gb2_Port.TabIndex = 5;
      // 
      // txtBox_Gb2_Username
      // 
      this.txtBox_Gb2_Username.Location = new System.Drawing.Point(92, 51);
      this.txtBox_Gb2_Username.Name = "txtBox_Gb2_Username";
      this.txtBox_Gb2_Username.Size = new System.Drawing.Size(167, 20);
      this.txtBox_Gb2_Username.TabIndex = 6;
      this.txtBox_Gb2_Username.UseSystemPasswordChar = true;
      // 
      // label_Password
      // 
      this.label_Password.AutoSize = true;
      this.label_Password.Location = new System.Drawing.Point(8, 80);
      this.label_Password.Name = "label_Password";
      this.label_Password.Size = new System.Drawing.Size(56, 13);
      this.label_Password.TabIndex = 13;
      this.label_Password.Text = "Password:";
      // 
      // txtBox_Gb2_Password
      // 
      this.txtBox_Gb2_Password.Location = new System.Drawing.Point(92, 77);
      this.txtBox_Gb2_Password.Name = "txtBox_Gb2_Password";
      this.txtBox_Gb2_Password.Size = new System.Drawing.Size(167, 20);
      this.txtBox_Gb2_Password.TabIndex = 7;
      this.txtBox_Gb2_Password.UseSystemPasswordChar = true;
      // 
      // label_Username
      // 
      this.label_Username.AutoSize = true;
      this.label_Username.Location = new System.Drawing.Point(6, 54);
      this.label_Username.Name = "label_Username";
      this.label_Username.Size = new System.Drawing.Size(58, 13);
      this.label_Username.TabIndex = 12;
      this.label_Username.Text = "Username:";
      // 
      // label7
      // 
      this.label7.AutoSize = true;
      this.label7.Location = new System.Drawing.Point(6, 28);
      this.label7.Name = "label7";
      this.label7.Size = new System.Drawing.Size(61, 13);
      this.label7.TabIndex = 11;
      this.label7.Text = "IP Address:";
      // 
      // shapeContainer2
      // 
      this.shapeContainer2.Location = new System.Drawing.Point(3, 16);
      this.shapeContainer2.Margin = new System.Windows.Forms.Padding(0);
      this.shapeContainer2.Name = "shapeContainer2";
      this.shapeContainer2.Shapes.AddRange(new Microsoft.VisualBasic.PowerPacks.Shape[] {
            this.errorBorder_VEGroupBox});
      this.shapeContainer2.Size = new System.Drawing.Size(259, 92);
      this.shapeContainer2.TabIndex = 18;
      this.shapeContainer2.TabStop = false;
      // 
      // errorBorder_VEGroupBox
      // 
      this.errorBorder_VEGroupBox.Location = new System.Drawing.Point(0, 0);
      this.errorBorder_VEGroupBox.Name = "errorBorder_VEGroupBox";
      this.errorBorder_VEGroupBox.Size = new System.Drawing.Size(0, 0);
      // 
      // groupBox1_PasswordConfigOptions
      // 
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.txtBox_Gb1_ConfirmNewPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.label_NewPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.txtBox_Gb1_NewPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.label_CurrentPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.txtBox_Gb1_CurrentPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.label_ConfirmNewPassword);
      this.groupBox1_PasswordConfigOptions.Controls.Add(this.shapeContainer1);
      this.groupBox1_PasswordConfigOptions.Location = new System.Drawing.Point(12, 110);
      this.groupBox1_PasswordConfigOptions.Name = "groupBox1_PasswordConfigOptions";
      this.groupBox1_PasswordConfigOptions.Size = new System.Drawing.Size(265, 111);
      this.groupBox1_PasswordConfigOptions.TabIndex = 2;
      this.groupBox1_PasswordConfigOptions.TabStop = false;
      this.groupBox1_PasswordConfigOptions.Text = "Password Configuration Options";
      // 
      // txtBox_Gb1_ConfirmNewPassword
      // 
      this.txtBox_Gb1_ConfirmNewPassword.Location = new System.Drawing.Point(159, 77);
      this.txtBox_Gb1_ConfirmNewPassword.Name = "txtBox_Gb1_ConfirmNewPassword";
      this.txtBox_Gb1_ConfirmNewPassword.Size = new System.Drawing.Size(100, 20);
      this.txtBox_Gb1_ConfirmNewPassword.TabIndex = 3;
      this.txtBox_Gb1_ConfirmNewPassword.UseSystemPasswordChar = true;
      // 
      // label_NewPassword
      // 
      this.label_NewPassword.AutoSize = true;
      this.label_NewPassword.Location = new System.Drawing.Point(6, 54);
      this.label_NewPassword.Name = "label_NewPassword";
      this.label_NewPassword.Size = new System.Drawing.Size(81, 13);
      this.label_NewPassword.TabIndex = 12;
      this.label_NewPassword.Text = "New Password:";
      // 
      // txtBox_Gb1_NewPassword
      // 
      this.txtBox_Gb1_NewPassword.Location = new System.Drawing.Point(159, 51);
      this.txtBox_Gb1_NewPassword.Name = "txtBox_Gb1_NewPassword";
      this.txtBox_Gb1_NewPassword.Size = new System.Drawing.Size(100, 20);
      this.txtBox_Gb1_NewPassword.TabIndex = 2;
      this.txtBox_Gb1_NewPassword.UseSystemPasswordChar = true;
      // 
      // label_CurrentPassword
      // 
      this.label_CurrentPassword.AutoSize = true;
      this.label_CurrentPassword.Location = new System.Drawing.Point(6, 28);
      this.label_CurrentPassword.Name = "label_CurrentPassword";
      this.label_CurrentPassword.Size = new System.Drawing.Size(93, 13);
      this.label_CurrentPassword.TabIndex = 0;
      this.label_CurrentPassword.Text = "Current Password:";
      // 
      // txtBox_Gb1_CurrentPassword
      // 
      this.txtBox_Gb1_CurrentPassword.Location = new System.Drawing.Point(159, 25);
      this.txtBox_Gb1_CurrentPassword.Name = "txtBox_Gb1_CurrentPassword";
      this.txtBox_Gb1_CurrentPassword.Size = new System.Drawing.Size(100, 20);
      this.txtBox_Gb1_CurrentPassword.TabIndex = 1;
      this.txtBox_Gb1_CurrentPassword.UseSystemPasswordChar = true;
      // 
      // label_ConfirmNewPassword
      // 
      this.label_ConfirmNewPassword.AutoSize = true;
      this.label_ConfirmNewPassword.Location = new System.Drawing.Point(6, 80);
      this.label_ConfirmNewPassword.Name = "label_ConfirmNewPassword";
      this.label_ConfirmNewPassword.Size = new System.Drawing.Size(119, 13);
      this.label_ConfirmNewPassword.TabIndex = 11;
      this.label_ConfirmNewPassword.Text = "Confirm New Password:";
      // 
      // shapeContainer1
      // 
      this.shapeContainer1.Location = new System.Drawing.Point(3, 16);
      this.shapeContainer1.Margin = new System.Windows.Forms.Padding(0);
      this.shapeContainer1.Name = "shapeContainer1";
      this.shapeContainer1.Shapes.AddRange(new Microsoft.VisualBasic.PowerPacks.Shape[] {
            this.errorBorder_PasswordGroupBox});
      this.shapeContainer1.Size = new System.Drawing.Size(259, 92);
      this.shapeContainer1.TabIndex = 17;
      this.shapeContainer1.TabStop = false;
      // 
      // errorBorder_PasswordGroupBox
      // 
      this.errorBorder_PasswordGroupBox.Location = new System.Drawing.Point(0, 0);
      this.errorBorder_PasswordGroupBox.Name = "errorBorder_PasswordGroupBox";
      this.errorBorder_PasswordGroupBox.Size = new System.Drawing.Size(0, 0);
      // 
      // groupBox4_AutoConfigurationSteps
      // 
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.btn_VECameraImport);
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.btn_HttpsConfiguration);
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.btn_PasswordConfiguration);
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.btn_FwUpgrade);
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.btn_NetworkConfiguration);
      this.groupBox4_AutoConfigurationSteps.Controls.Add(this.label10);
      this.groupBox4_AutoConfigurationSteps.Location = new System.Drawing.Point(12, 4);
      this.groupBox4_AutoConfigurationSteps.Name = "groupBox4_AutoConfigurationSteps";
      this.groupBox4_AutoConfigurationSteps.Size = new System.Drawing.Size(544, 100);
      this.groupBox4_AutoConfigurationSteps.TabIndex = 13;
      this.groupBox4_AutoConfigurationSteps.TabStop = false;
      this.groupBox4_AutoConfigurationSteps.Text = "Auto Configuration Steps";
      // 
      // btn_VECameraImport
      // 
      this.btn_VECameraImport.BackColor = System.Drawing.Color.Gainsboro;
      this.btn_VECameraImport.FlatAppearance.BorderColor = System.Drawing.Color.Silver;
      this.btn_VECameraImport.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_VECameraImport.ForeColor = System.Drawing.SystemColors.AppWorkspace;
      this.btn_VECameraImport.Location = new System.Drawing.Point(327, 19);
      this.btn_VECameraImport.Name = "btn_VECameraImport";
      this.btn_VECameraImport.Size = new System.Drawing.Size(100, 50);
      this.btn_VECameraImport.TabIndex = 14;
      this.btn_VECameraImport.Text = "VideoEdge Camera Import";
      this.btn_VECameraImport.UseVisualStyleBackColor = false;
      this.btn_VECameraImport.Click += new System.EventHandler(this.btn_VECameraImport_Click);
      // 
      // btn_HttpsConfiguration
      // 
      this.btn_HttpsConfiguration.BackColor = System.Drawing.SystemColors.ControlLight;
      this.btn_HttpsConfiguration.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
      this.btn_HttpsConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_HttpsConfiguration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btn_HttpsConfiguration.Location = new System.Drawing.Point(433, 19);
      this.btn_HttpsConfiguration.Name = "btn_HttpsConfiguration";
      this.btn_HttpsConfiguration.Size = new System.Drawing.Size(100, 50);
      this.btn_HttpsConfiguration.TabIndex = 14;
      this.btn_HttpsConfiguration.Text = "HTTPS Configuration";
      this.btn_HttpsConfiguration.UseVisualStyleBackColor = false;
      this.btn_HttpsConfiguration.Click += new System.EventHandler(this.btn_HttpsConfiguration_Click);
      // 
      // btn_PasswordConfiguration
      // 
      this.btn_PasswordConfiguration.BackColor = System.Drawing.SystemColors.ControlLight;
      this.btn_PasswordConfiguration.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
      this.btn_PasswordConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_PasswordConfiguration.Location = new System.Drawing.Point(221, 19);
      this.btn_PasswordConfiguration.Name = "btn_PasswordConfiguration";
      this.btn_PasswordConfiguration.Size = new System.Drawing.Size(100, 50);
      this.btn_PasswordConfiguration.TabIndex = 14;
      this.btn_PasswordConfiguration.Text = "Password Configuration";
      this.btn_PasswordConfiguration.UseVisualStyleBackColor = false;
      this.btn_PasswordConfiguration.Click += new System.EventHandler(this.btn_PasswordConfiguration_Click);
      // 
      // btn_FwUpgrade
      // 
      this.btn_FwUpgrade.BackColor = System.Drawing.SystemColors.ControlLight;
      this.btn_FwUpgrade.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
      this.btn_FwUpgrade.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_FwUpgrade.Location = new System.Drawing.Point(115, 19);
      this.btn_FwUpgrade.Name = "btn_FwUpgrade";
      this.btn_FwUpgrade.Size = new System.Drawing.Size(100, 50);
      this.btn_FwUpgrade.TabIndex = 14;
      this.btn_FwUpgrade.Text = "Firmware Upgrade";
      this.btn_FwUpgrade.UseVisualStyleBackColor = false;
      this.btn_FwUpgrade.Click += new System.EventHandler(this.btn_FwUpgrade_Click);
      // 
      // btn_NetworkConfiguration
      // 
      this.btn_NetworkConfiguration.BackColor = System.Drawing.SystemColors.ControlLight;
      this.btn_NetworkConfiguration.FlatAppearance.BorderColor = System.Drawing.Color.DimGray;
      this.btn_NetworkConfiguration.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.btn_NetworkConfiguration.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btn_NetworkConfiguration.Location = new System.Drawing.Point(9, 19);
      this.btn_NetworkConfiguration.Name = "btn_NetworkConfiguration";
      this.btn_NetworkConfiguration.Size = new System.Drawing.Size(100, 50);
      this.btn_NetworkConfiguration.TabIndex = 14;
      this.btn_NetworkConfiguration.Text = "Network Configuration";
      this.btn_NetworkConfiguration.UseVisualStyleBackColor = false;
      this.btn_NetworkConfiguration.Click += new System.EventHandler(this.btn_NetworkConfiguration_Click);
      // 
      // label10
      // 
      this.label10.AutoSize = true;
      this.label10.Location = new System.Drawing.Point(6, 76);
      this.label10.Name = "label10";
      this.label10.Size = new System.Drawing.Size(366, 13);
      this.label10.TabIndex = 13;
      this.label10.Text = "Left click on a button above to enable or disable an Auto Configuration step.";
      // 
      // btn_StartAutoConfiguration
      // 
      this.btn_StartAutoConfiguration.Location = new System.Drawing.Point(329, 288);
      this.btn_StartAutoConfiguration.Name = "btn_StartAutoConfiguration";
      this.btn_StartAutoConfiguration.Size = new System.Drawing.Size(146, 23);
      this.btn_StartAutoConfiguration.TabIndex = 14;
      this.btn_StartAutoConfiguration.Text = "Start Auto Configuration";
      this.btn_StartAutoConfiguration.UseVisualStyleBackColor = true;
      this.btn_StartAutoConfiguration.Click += new System.EventHandler(this.btn_StartAutoConfiguration_Click);
      // 
      // btn_Close
      // 
      this.btn_Close.Location = new System.Drawing.Point(481, 288);
      this.btn_Close.Name = "btn_Close";
      this.btn_Close.Size = new System.Drawing.Size(75, 23);
      this.btn_Close.TabIndex = 15;
      this.btn_Close.Text = "Close";
      this.btn_Close.UseVisualStyleBackColor = true;
      this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
      // 
      // btn_ChangeIpAddress
      // 
      this.btn_ChangeIpAddress.Location = new System.Drawing.Point(394, 19);
      this.btn_ChangeIpAddress.Name = "btn_ChangeIpAddress";
      this.btn_ChangeIpAddress.Size = new System.Drawing.Size(144, 23);
      this.btn_ChangeIpAddress.TabIndex = 16;
      this.btn_ChangeIpAddress.Text = "Change IP Addresses";
      this.btn_ChangeIpAddress.UseVisualStyleBackColor = true;
      this.btn_ChangeIpAddress.Click += new System.EventHandler(this.btn_ChangeIpAddress_Click);
      // 
      // groupBox3_NetworkConfigOptions
      // 
      this.groupBox3_NetworkConfigOptions.Controls.Add(this.label1);
      this.groupBox3_NetworkConfigOptions.Controls.Add(this.btn_ChangeIpAddress);
      this.groupBox3_NetworkConfigOptions.Location = new System.Drawing.Point(12, 228);
      this.groupBox3_NetworkConfigOptions.Name = "groupBox3_NetworkConfigOptions";
      this.groupBox3_NetworkConfigOptions.Size = new System.Drawing.Size(544, 54);
      this.groupBox3_NetworkConfigOptions.TabIndex = 17;
      this.groupBox3_NetworkConfigOptions.TabStop = false;
      this.groupBox3_NetworkConfigOptions.Text = "Network Configuration Options";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(6, 24);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(334, 13);
      this.label1.TabIndex = 17;
      this.label1.Text = "Click on the Change IP Addresses button to assign new IP Addresses";
      // 
      // AutoConfigurationSettingsForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Control;
      this.ClientSize = new System.Drawing.Size(570, 322);
      this.Controls.Add(this.groupBox3_NetworkConfigOptions);
      this.Controls.Add(this.btn_Close);
      this.Controls.Add(this.btn_StartAutoConfiguration);
      this.Controls.Add(this.groupBox4_AutoConfigurationSteps);
      this.Controls.Add(this.groupBox1_PasswordConfigOptions);
      this.Controls.Add(this.groupBox2_VECameraImportOptions);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.MaximizeBox = false;
      this.Name = "AutoConfigurationSettingsForm";
      this.Text = "Auto Configuration";
      this.Shown += new System.EventHandler(this.AutoConfigurationSettingsForm_Shown);
      this.groupBox2_VECameraImportOptions.ResumeLayout(false);
      this.groupBox2_VECameraImportOptions.PerformLayout();
      this.groupBox1_PasswordConfigOptions.ResumeLayout(false);
      this.groupBox1_PasswordConfigOptions.PerformLayout();
      this.groupBox4_AutoConfigurationSteps.ResumeLayout(false);
      this.groupBox4_AutoConfigurationSteps.PerformLayout();
      this.groupBox3_NetworkConfigOptions.ResumeLayout(false);
      this.groupBox3_NetworkConfigOptions.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

    private Microsoft.VisualBasic.PowerPacks.ShapeContainer shapeContainer1;
    private Microsoft.VisualBasic.PowerPacks.RectangleShape errorBorder_PasswordGroupBox;
    private Microsoft.VisualBasic.PowerPacks.ShapeContainer shapeContainer2;
    private Microsoft.VisualBasic.PowerPacks.RectangleShape errorBorder_VEGroupBox;
    private System.Windows.Forms.GroupBox groupBox2_VECameraImportOptions;
    private System.Windows.Forms.GroupBox groupBox1_PasswordConfigOptions;
    private System.Windows.Forms.Label label_CurrentPassword;
    private System.Windows.Forms.Label label_ConfirmNewPassword;
    private System.Windows.Forms.Label label_NewPassword;
    private System.Windows.Forms.TextBox txtBox_Gb1_CurrentPassword;
    private System.Windows.Forms.TextBox txtBox_Gb1_NewPassword;
    private System.Windows.Forms.TextBox txtBox_Gb1_ConfirmNewPassword;
    private System.Windows.Forms.Label label4;
    private IPAddressControlLib.IPAddressControl txtBox_Gb2_IpAddress;
    private System.Windows.Forms.TextBox txtBox_Gb2_Port;
    private System.Windows.Forms.TextBox txtBox_Gb2_Username;
    private System.Windows.Forms.Label label_Password;
    private System.Windows.Forms.TextBox txtBox_Gb2_Password;
    private System.Windows.Forms.Label label_Username;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.GroupBox groupBox4_AutoConfigurationSteps;
    private System.Windows.Forms.Button btn_VECameraImport;
    private System.Windows.Forms.Button btn_HttpsConfiguration;
    private System.Windows.Forms.Button btn_PasswordConfiguration;
    private System.Windows.Forms.Button btn_FwUpgrade;
    private System.Windows.Forms.Button btn_NetworkConfiguration;
    private System.Windows.Forms.Label label10;
    private System.Windows.Forms.Button btn_StartAutoConfiguration;
    private System.Windows.Forms.Button btn_Close;
    private System.Windows.Forms.Button btn_ChangeIpAddress;
    private System.Windows.Forms.GroupBox groupBox3_NetworkConfigOptions;
    private System.Windows.Forms.Label label1;
  }
}
