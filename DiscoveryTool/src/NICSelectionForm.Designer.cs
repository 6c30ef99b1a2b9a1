namespace DiscoveryTool
{
    using System.Windows.Forms;

    partial class NICSelectionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DiscoveryTool.NICSelectionForm));
            this.label1 = new System.Windows.Forms.Label();
            this.OKButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.subnetListBox = new System.Windows.Forms.CheckedListBox();
            this.label2 = new System.Windows.Forms.Label();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.usernameTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.usernameLabel = new System.Windows.Forms.Label();
            this.securityCheckBox = new System.Windows.Forms.CheckBox();
            this.ipv4ANDipv6 = new System.Windows.Forms.RadioButton();
            this.ipv4ONLY = new System.Windows.Forms.RadioButton();
            this.ipv6ONLY = new System.Windows.Forms.RadioButton();
            this.ipv6Preferred = new System.Windows.Forms.CheckBox();
            this.groupProtocol = new System.Windows.Forms.GroupBox();
            this.uploadIPList_Radio = new System.Windows.Forms.RadioButton();
            this.uploadIPList_Browse = new System.Windows.Forms.Button();
            this.discoverCgi = new System.Windows.Forms.RadioButton();
            this.uploadIPList_TextBox = new System.Windows.Forms.TextBox();
            this.discoverOnvif = new System.Windows.Forms.RadioButton();
            this.discoverBoth = new System.Windows.Forms.RadioButton();
            this.groupBox_HttpMethods = new System.Windows.Forms.GroupBox();
            this.radioBtn_HttpsIfPossible = new System.Windows.Forms.RadioButton();
            this.radioBtn_Https = new System.Windows.Forms.RadioButton();
            this.radioBtn_Http = new System.Windows.Forms.RadioButton();
            this.browseIPFile = new System.Windows.Forms.OpenFileDialog();
            this.groupMasterCredentials = new System.Windows.Forms.GroupBox();
            this.groupProtocol.SuspendLayout();
            this.groupBox_HttpMethods.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // OKButton
            // 
            resources.ApplyResources(this.OKButton, "OKButton");
            this.OKButton.Name = "OKButton";
            this.OKButton.UseVisualStyleBackColor = true;
            this.OKButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // subnetListBox
            // 
            this.subnetListBox.CheckOnClick = true;
            this.subnetListBox.FormattingEnabled = true;
            resources.ApplyResources(this.subnetListBox, "subnetListBox");
            this.subnetListBox.Name = "subnetListBox";
            this.subnetListBox.SelectedIndexChanged += new System.EventHandler(this.subnetListBox_SelectedIndexChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.passwordTextBox_KeyUp);
            // 
            // usernameTextBox
            // 
            resources.ApplyResources(this.usernameTextBox, "usernameTextBox");
            this.usernameTextBox.Name = "usernameTextBox";
            this.usernameTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.usernameTextBox_KeyUp);
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // usernameLabel
            // 
            resources.ApplyResources(this.usernameLabel, "usernameLabel");
            this.usernameLabel.Name = "usernameLabel";
            // 
            // securityCheckBox
            // 
            resources.ApplyResources(this.securityCheckBox, "securityCheckBox");
            this.securityCheckBox.Name = "securityCheckBox";
            this.securityCheckBox.UseVisualStyleBackColor = true;
            this.securityCheckBox.CheckedChanged += new System.EventHandler(this.securityCheckBox_CheckedChanged);
            // 
            // ipv4ANDipv6
            // 
            resources.ApplyResources(this.ipv4ANDipv6, "ipv4ANDipv6");
            this.ipv4ANDipv6.Name = "ipv4ANDipv6";
            this.ipv4ANDipv6.TabStop = true;
            this.ipv4ANDipv6.UseVisualStyleBackColor = true;
            this.ipv4ANDipv6.Click += new System.EventHandler(this.ipv4ANDipv6_Click);
            // 
            // ipv4ONLY
            // 
            resources.ApplyResources(this.ipv4ONLY, "ipv4ONLY");
            this.ipv4ONLY.Name = "ipv4ONLY";
            this.ipv4ONLY.TabStop = true;
            this.ipv4ONLY.UseVisualStyleBackColor = true;
            this.ipv4ONLY.Click += new System.EventHandler(this.ipv4ONLY_Click);
            // 
            // ipv6ONLY
            // 
            resources.ApplyResources(this.ipv6ONLY, "ipv6ONLY");
            this.ipv6ONLY.Name = "ipv6ONLY";
            this.ipv6ONLY.TabStop = true;
            this.ipv6ONLY.UseVisualStyleBackColor = true;
            this.ipv6ONLY.Click += new System.EventHandler(this.ipv6ONLY_Click);
            // 
            // ipv6Preferred
            // 
            resources.ApplyResources(this.ipv6Preferred, "ipv6Preferred");
            this.ipv6Preferred.Name = "ipv6Preferred";
            this.ipv6Preferred.UseVisualStyleBackColor = true;
            // 
            // groupProtocol
            // 
            this.groupProtocol.Controls.Add(this.uploadIPList_Radio);
            this.groupProtocol.Controls.Add(this.uploadIPList_Browse);
            this.groupProtocol.Controls.Add(this.discoverCgi);
            this.groupProtocol.Controls.Add(this.uploadIPList_TextBox);
            this.groupProtocol.Controls.Add(this.discoverOnvif);
            this.groupProtocol.Controls.Add(this.discoverBoth);
            resources.ApplyResources(this.groupProtocol, "groupProtocol");
            this.groupProtocol.Name = "groupProtocol";
            this.groupProtocol.TabStop = false;
            // 
            // uploadIPList_Radio
            // 
            resources.ApplyResources(this.uploadIPList_Radio, "uploadIPList_Radio");
            this.uploadIPList_Radio.Name = "uploadIPList_Radio";
            this.uploadIPList_Radio.TabStop = true;
            this.uploadIPList_Radio.UseVisualStyleBackColor = true;
            this.uploadIPList_Radio.CheckedChanged += new System.EventHandler(this.uploadIPList_Radio_CheckedChanged_1);
            // 
            // uploadIPList_Browse
            // 
            resources.ApplyResources(this.uploadIPList_Browse, "uploadIPList_Browse");
            this.uploadIPList_Browse.Name = "uploadIPList_Browse";
            this.uploadIPList_Browse.UseVisualStyleBackColor = true;
            this.uploadIPList_Browse.Click += new System.EventHandler(this.uploadIPList_Browse_Click);
            // 
            // discoverCgi
            // 
            resources.ApplyResources(this.discoverCgi, "discoverCgi");
            this.discoverCgi.Name = "discoverCgi";
            this.discoverCgi.UseVisualStyleBackColor = true;
            this.discoverCgi.Click += new System.EventHandler(this.discoverCgi_Click);
            // 
            // uploadIPList_TextBox
            // 
            resources.ApplyResources(this.uploadIPList_TextBox, "uploadIPList_TextBox");
            this.uploadIPList_TextBox.Name = "uploadIPList_TextBox";
            // 
            // discoverOnvif
            // 
            resources.ApplyResources(this.discoverOnvif, "discoverOnvif");
            this.discoverOnvif.Name = "discoverOnvif";
            this.discoverOnvif.UseVisualStyleBackColor = true;
            this.discoverOnvif.Click += new System.EventHandler(this.discoverOnvif_Click);
            // 
            // discoverBoth
            // 
            resources.ApplyResources(this.discoverBoth, "discoverBoth");
            this.discoverBoth.Checked = true;
            this.discoverBoth.Name = "discoverBoth";
            this.discoverBoth.TabStop = true;
            this.discoverBoth.UseVisualStyleBackColor = true;
            this.discoverBoth.Click += new System.EventHandler(this.discoverBoth_Click);
            // 
            // groupBox_HttpMethods
            // 
            this.groupBox_HttpMethods.Controls.Add(this.radioBtn_HttpsIfPossible);
            this.groupBox_HttpMethods.Controls.Add(this.radioBtn_Https);
            this.groupBox_HttpMethods.Controls.Add(this.radioBtn_Http);
            resources.ApplyResources(this.groupBox_HttpMethods, "groupBox_HttpMethods");
            this.groupBox_HttpMethods.Name = "groupBox_HttpMethods";
            this.groupBox_HttpMethods.TabStop = false;
            // 
            // radioBtn_HttpsIfPossible
            // 
            resources.ApplyResources(this.radioBtn_HttpsIfPossible, "radioBtn_HttpsIfPossible");
            this.radioBtn_HttpsIfPossible.Name = "radioBtn_HttpsIfPossible";
            this.radioBtn_HttpsIfPossible.UseVisualStyleBackColor = true;
            this.radioBtn_HttpsIfPossible.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioBtn_Https
            // 
            resources.ApplyResources(this.radioBtn_Https, "radioBtn_Https");
            this.radioBtn_Https.Name = "radioBtn_Https";
            this.radioBtn_Https.UseVisualStyleBackColor = true;
            this.radioBtn_Https.CheckedChanged += new System.EventHandler(this.radioBtn_Https_CheckedChanged);
            // 
            // radioBtn_Http
            // 
            resources.ApplyResources(this.radioBtn_Http, "radioBtn_Http");
            this.radioBtn_Http.Checked = true;
            this.radioBtn_Http.Name = "radioBtn_Http";
            this.radioBtn_Http.TabStop = true;
            this.radioBtn_Http.UseVisualStyleBackColor = true;
            this.radioBtn_Http.CheckedChanged += new System.EventHandler(this.radioBtn_Http_CheckedChanged);
            // 
            // browseIPFile
            // 
            this.browseIPFile.InitialDirectory = "C:\\";
            // 
            // groupMasterCredentials
            // 
            this.groupMasterCredentials.Controls.Add(this.passwordTextBox);
            this.groupMasterCredentials.Controls.Add(this.usernameTextBox);
            this.groupMasterCredentials.Controls.Add(this.passwordLabel);
            this.groupMasterCredentials.Controls.Add(this.usernameLabel);
            this.groupMasterCredentials.Controls.Add(this.securityCheckBox);
            resources.ApplyResources(this.groupMasterCredentials, "groupMasterCredentials");
            this.groupMasterCredentials.Name = "groupMasterCredentials";
            this.groupMasterCredentials.TabStop = false;
            // 
            // NICSelectionForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupMasterCredentials);
            this.Controls.Add(this.groupBox_HttpMethods);
            this.Controls.Add(this.groupProtocol);
            this.Controls.Add(this.ipv6Preferred);
            this.Controls.Add(this.ipv6ONLY);
            this.Controls.Add(this.ipv4ONLY);
            this.Controls.Add(this.ipv4ANDipv6);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.subnetListBox);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.OKButton);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NICSelectionForm";
            this.ShowInTaskbar = false;
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new System.EventHandler(this.NICSelectionForm_Load);
            this.groupProtocol.ResumeLayout(false);
            this.groupProtocol.PerformLayout();
            this.groupBox_HttpMethods.ResumeLayout(false);
            this.groupBox_HttpMethods.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button OKButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.CheckedListBox subnetListBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox passwordTextBox;
        private System.Windows.Forms.TextBox usernameTextBox;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label usernameLabel;
        private System.Windows.Forms.CheckBox securityCheckBox;
        private System.Windows.Forms.RadioButton ipv4ANDipv6;
        private System.Windows.Forms.RadioButton ipv4ONLY;
        private System.Windows.Forms.RadioButton ipv6ONLY;
        private System.Windows.Forms.CheckBox ipv6Preferred;
        private System.Windows.Forms.GroupBox groupProtocol;
        private System.Windows.Forms.RadioButton discoverCgi;
        private System.Windows.Forms.RadioButton discoverOnvif;
        private System.Windows.Forms.RadioButton discoverBoth;
        private System.Windows.Forms.GroupBox groupBox_HttpMethods;
        private System.Windows.Forms.RadioButton radioBtn_Https;
        private System.Windows.Forms.RadioButton radioBtn_Http;
        private System.Windows.Forms.RadioButton radioBtn_HttpsIfPossible;
        private System.Windows.Forms.OpenFileDialog browseIPFile;
        private System.Windows.Forms.Button uploadIPList_Browse;
        private System.Windows.Forms.TextBox uploadIPList_TextBox;
        private System.Windows.Forms.RadioButton uploadIPList_Radio;
        private System.Windows.Forms.GroupBox groupMasterCredentials;
    }
}
