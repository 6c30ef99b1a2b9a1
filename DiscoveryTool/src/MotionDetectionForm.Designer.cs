using System.Windows.Forms;
using DiscoveryTool.Properties;

namespace DiscoveryTool
{
    partial class MotionDetectionForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MotionDetectionForm));
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl = new System.Windows.Forms.TabControl();
            this.generalTabPage = new System.Windows.Forms.TabPage();
            this.recordTabPage = new System.Windows.Forms.TabPage();
            this.emailTabPage = new System.Windows.Forms.TabPage();
            this.ftpTabPage = new System.Windows.Forms.TabPage();
            this.cifsTabPage = new System.Windows.Forms.TabPage();
            this.generalTable = CreateFieldTable("generalTable");
            this.recordTable = CreateFieldTable("recordTable");
            this.emailTable = CreateFieldTable("emailTable");
            this.ftpTable = CreateFieldTable("ftpTable");
            this.cifsTable = CreateFieldTable("cifsTable");
            this.maskTable = new System.Windows.Forms.TableLayoutPanel();
            this.eventsPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.enabledCheckBox = new System.Windows.Forms.CheckBox();
            this.sensitivityLabel = new System.Windows.Forms.Label();
            this.sensitivityComboBox = new System.Windows.Forms.ComboBox();
            this.actionLabel = new System.Windows.Forms.Label();
            this.actionComboBox = new System.Windows.Forms.ComboBox();
            this.streamLabel = new System.Windows.Forms.Label();
            this.streamComboBox = new System.Windows.Forms.ComboBox();
            this.maskLabel = new System.Windows.Forms.Label();
            this.eventsLabel = new System.Windows.Forms.Label();
            this.recordCheckBox = new System.Windows.Forms.CheckBox();
            this.emailCheckBox = new System.Windows.Forms.CheckBox();
            this.ftpCheckBox = new System.Windows.Forms.CheckBox();
            this.cifsCheckBox = new System.Windows.Forms.CheckBox();
            this.recordSourceLabel = new System.Windows.Forms.Label();
            this.recordSourceComboBox = new System.Windows.Forms.ComboBox();
            this.preEventLabel = new System.Windows.Forms.Label();
            this.preEventNumeric = new System.Windows.Forms.NumericUpDown();
            this.postEventLabel = new System.Windows.Forms.Label();
            this.postEventNumeric = new System.Windows.Forms.NumericUpDown();
            this.mailServerLabel = new System.Windows.Forms.Label();
            this.mailServerTextBox = new System.Windows.Forms.TextBox();
            this.serverPortLabel = new System.Windows.Forms.Label();
            this.serverPortNumeric = new System.Windows.Forms.NumericUpDown();
            this.fromAddressLabel = new System.Windows.Forms.Label();
            this.fromAddressTextBox = new System.Windows.Forms.TextBox();
            this.toAddressLabel = new System.Windows.Forms.Label();
            this.toAddressTextBox = new System.Windows.Forms.TextBox();
            this.useAuthenticationCheckBox = new System.Windows.Forms.CheckBox();
            this.emailUsernameLabel = new System.Windows.Forms.Label();
            this.emailUsernameTextBox = new System.Windows.Forms.TextBox();
            this.emailPasswordLabel = new System.Windows.Forms.Label();
            this.emailPasswordTextBox = new System.Windows.Forms.TextBox();
            this.secureFtpCheckBox = new System.Windows.Forms.CheckBox();
            this.ftpServerLabel = new System.Windows.Forms.Label();
            this.ftpServerTextBox = new System.Windows.Forms.TextBox();
            this.ftpPortLabel = new System.Windows.Forms.Label();
            this.ftpPortNumeric = new System.Windows.Forms.NumericUpDown();
            this.ftpUsernameLabel = new System.Windows.Forms.Label();
            this.ftpUsernameTextBox = new System.Windows.Forms.TextBox();
            this.ftpPasswordLabel = new System.Windows.Forms.Label();
            this.ftpPasswordTextBox = new System.Windows.Forms.TextBox();
            this.uploadPathLabel = new System.Windows.Forms.Label();
            this.uploadPathTextBox = new System.Windows.Forms.TextBox();
            this.limitTransferRateCheckBox = new System.Windows.Forms.CheckBox();
            this.maxTransferRateLabel = new System.Windows.Forms.Label();
            this.maxTransferRateNumeric = new System.Windows.Forms.NumericUpDown();
            this.networkPathLabel = new System.Windows.Forms.Label();
            this.networkPathTextBox = new System.Windows.Forms.TextBox();
            this.domainNameLabel = new System.Windows.Forms.Label();
            this.domainNameTextBox = new System.Windows.Forms.TextBox();
            this.cifsUsernameLabel = new System.Windows.Forms.Label();
            this.cifsUsernameTextBox = new System.Windows.Forms.TextBox();
            this.cifsPasswordLabel = new System.Windows.Forms.Label();
            this.cifsPasswordTextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tabControl.Controls.AddRange(new Control[] { this.generalTabPage, this.recordTabPage, this.emailTabPage, this.ftpTabPage, this.cifsTabPage });
            this.tabControl.Location = new System.Drawing.Point(12, 12);
            this.tabControl.Size = new System.Drawing.Size(456, 306);
            this.tabControl.Name = "tabControl";
            this.tabControl.TabIndex = 0;
            // 
            // tab pages
            // 
            resources.ApplyResources(this.generalTabPage, "generalTabPage");
            this.generalTabPage.Name = "generalTabPage";
            this.generalTabPage.Controls.Add(this.generalTable);
            this.recordTabPage.Text = Resources.REPORT_MD_RECORD;
            this.recordTabPage.Name = "recordTabPage";
            this.recordTabPage.Controls.Add(this.recordTable);
            this.emailTabPage.Text = Resources.REPORT_MD_SMTP;
            this.emailTabPage.Name = "emailTabPage";
            this.emailTabPage.Controls.Add(this.emailTable);
            this.ftpTabPage.Text = Resources.REPORT_MD_FTP;
            this.ftpTabPage.Name = "ftpTabPage";
            this.ftpTabPage.Controls.Add(this.ftpTable);
            this.cifsTabPage.Text = Resources.REPORT_MD_CIFS;
            this.cifsTabPage.Name = "cifsTabPage";
            this.cifsTabPage.Controls.Add(this.cifsTable);
            // 
            // generalTable
            // 
            resources.ApplyResources(this.enabledCheckBox, "enabledCheckBox");
            this.enabledCheckBox.Name = "enabledCheckBox";
            this.enabledCheckBox.CheckedChanged += new System.EventHandler(this.UpdateEnabledControls);
            this.sensitivityLabel.Text = Resources.REPORT_MD_SENSITIVITY;
            this.sensitivityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.actionLabel.Text = Resources.REPORT_MD_ACTION;
            this.actionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.streamLabel.Text = Resources.REPORT_MD_STREAM_NUMBER;
            this.streamComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.maskLabel.Text = Resources.REPORT_MD_MOTION_AREA_SETTINGS;
            this.maskTable.AutoSize = true;
            this.maskTable.ColumnCount = 5;
            this.maskTable.RowCount = 5;
            this.maskTable.CellBorderStyle = TableLayoutPanelCellBorderStyle.Single;
            this.maskTable.Name = "maskTable";
            resources.ApplyResources(this.eventsLabel, "eventsLabel");
            this.recordCheckBox.Text = Resources.REPORT_MD_RECORD;
            this.emailCheckBox.Text = Resources.REPORT_MD_SMTP;
            this.ftpCheckBox.Text = Resources.REPORT_MD_FTP;
            this.cifsCheckBox.Text = Resources.REPORT_MD_CIFS;
            this.eventsPanel.AutoSize = true;
            this.eventsPanel.Name = "eventsPanel";
            foreach (CheckBox eventCheckBox in new[] { this.recordCheckBox, this.emailCheckBox, this.ftpCheckBox, this.cifsCheckBox })
            {
                eventCheckBox.AutoSize = true;
                eventCheckBox.CheckedChanged += new System.EventHandler(this.UpdateEnabledControls);
                this.eventsPanel.Controls.Add(eventCheckBox);
            }
            AddRow(this.generalTable, null, this.enabledCheckBox);
            AddRow(this.generalTable, this.sensitivityLabel, this.sensitivityComboBox);
            AddRow(this.generalTable, this.actionLabel, this.actionComboBox);
            AddRow(this.generalTable, this.streamLabel, this.streamComboBox);
            AddRow(this.generalTable, this.maskLabel, this.maskTable);
            AddRow(this.generalTable, this.eventsLabel, this.eventsPanel);
            // 
            // recordTable
            // 
            this.recordSourceLabel.Text = Resources.REPORT_MD_RECORD_SOURCE;
            this.recordSourceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.preEventLabel.Text = Resources.REPORT_MD_PRE_EVENT;
            this.preEventNumeric.Maximum = 3600;
            this.preEventNumeric.Value = 5;
            this.postEventLabel.Text = Resources.REPORT_MD_POST_EVENT;
            this.postEventNumeric.Maximum = 3600;
            this.postEventNumeric.Value = 15;
            AddRow(this.recordTable, this.recordSourceLabel, this.recordSourceComboBox);
            AddRow(this.recordTable, this.preEventLabel, this.preEventNumeric);
            AddRow(this.recordTable, this.postEventLabel, this.postEventNumeric);
            // 
            // emailTable
            // 
            this.mailServerLabel.Text = Resources.REPORT_MD_MAIL_SERVER;
            this.serverPortLabel.Text = Resources.REPORT_MD_SERVER_PORT;
            this.serverPortNumeric.Minimum = 1;
            this.serverPortNumeric.Maximum = 65535;
            this.serverPortNumeric.Value = 25;
            this.fromAddressLabel.Text = Resources.REPORT_MD_FROM_ADDRESS;
            this.toAddressLabel.Text = Resources.REPORT_MD_TO_ADDRESS;
            this.useAuthenticationCheckBox.Text = Resources.REPORT_MD_USE_AUTHENTICATION;
            this.useAuthenticationCheckBox.CheckedChanged += new System.EventHandler(this.UpdateEnabledControls);
            this.emailUsernameLabel.Text = Resources.REPORT_MD_USERNAME;
            this.emailPasswordLabel.Text = Resources.REPORT_MD_PASSWORD;
            this.emailPasswordTextBox.UseSystemPasswordChar = true;
            AddRow(this.emailTable, this.mailServerLabel, this.mailServerTextBox);
            AddRow(this.emailTable, this.serverPortLabel, this.serverPortNumeric);
            AddRow(this.emailTable, this.fromAddressLabel, this.fromAddressTextBox);
            AddRow(this.emailTable, this.toAddressLabel, this.toAddressTextBox);
            AddRow(this.emailTable, null, this.useAuthenticationCheckBox);
            AddRow(this.emailTable, this.emailUsernameLabel, this.emailUsernameTextBox);
            AddRow(this.emailTable, this.emailPasswordLabel, this.emailPasswordTextBox);
            // 
            // ftpTable
            // 
            this.secureFtpCheckBox.Text = Resources.REPORT_MD_SECURE_FTP;
            this.ftpServerLabel.Text = Resources.REPORT_MD_FTP_SERVER;
            this.ftpPortLabel.Text = Resources.REPORT_MD_FTP_PORT;
            this.ftpPortNumeric.Minimum = 1;
            this.ftpPortNumeric.Maximum = 65535;
            this.ftpPortNumeric.Value = 21;
            this.ftpUsernameLabel.Text = Resources.REPORT_MD_USERNAME;
            this.ftpPasswordLabel.Text = Resources.REPORT_MD_PASSWORD;
            this.ftpPasswordTextBox.UseSystemPasswordChar = true;
            this.uploadPathLabel.Text = Resources.REPORT_MD_UPLOAD_PATH;
            this.limitTransferRateCheckBox.Text = Resources.REPORT_MD_LIMIT_TRANSFER_RATE;
            this.limitTransferRateCheckBox.CheckedChanged += new System.EventHandler(this.UpdateEnabledControls);
            this.maxTransferRateLabel.Text = Resources.REPORT_MD_MAX_TRANSFER_RATE;
            this.maxTransferRateNumeric.Minimum = 1;
            this.maxTransferRateNumeric.Maximum = 1000000;
            this.maxTransferRateNumeric.Value = 100;
            AddRow(this.ftpTable, null, this.secureFtpCheckBox);
            AddRow(this.ftpTable, this.ftpServerLabel, this.ftpServerTextBox);
            AddRow(this.ftpTable, this.ftpPortLabel, this.ftpPortNumeric);
            AddRow(this.ftpTable, this.ftpUsernameLabel, this.ftpUsernameTextBox);
            AddRow(this.ftpTable, this.ftpPasswordLabel, this.ftpPasswordTextBox);
            AddRow(this.ftpTable, this.uploadPathLabel, this.uploadPathTextBox);
            AddRow(this.ftpTable, null, this.limitTransferRateCheckBox);
            AddRow(this.ftpTable, this.maxTransferRateLabel, this.maxTransferRateNumeric);
            // 
            // cifsTable
            // 
            this.networkPathLabel.Text = Resources.REPORT_MD_NETWORK_PATH;
            this.domainNameLabel.Text = Resources.REPORT_MD_DOMAIN_NAME;
            this.cifsUsernameLabel.Text = Resources.REPORT_MD_USERNAME;
            this.cifsPasswordLabel.Text = Resources.REPORT_MD_PASSWORD;
            this.cifsPasswordTextBox.UseSystemPasswordChar = true;
            AddRow(this.cifsTable, this.networkPathLabel, this.networkPathTextBox);
            AddRow(this.cifsTable, this.domainNameLabel, this.domainNameTextBox);
            AddRow(this.cifsTable, this.cifsUsernameLabel, this.cifsUsernameTextBox);
            AddRow(this.cifsTable, this.cifsPasswordLabel, this.cifsPasswordTextBox);
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.Location = new System.Drawing.Point(312, 326);
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 1;
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(393, 326);
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 2;
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // MotionDetectionForm
            // 
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 361);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Name = "MotionDetectionForm";
            this.tabControl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A two-column table (label, field) across the top of its tab page, as high as its rows.
        /// </summary>
        private static TableLayoutPanel CreateFieldTable(string name)
        {
            TableLayoutPanel table = new TableLayoutPanel { Name = name, Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            return table;
        }

        /// <summary>
        /// Adds one row: the label and its field, or a field across both columns.
        /// </summary>
        private static void AddRow(TableLayoutPanel table, Label label, Control field)
        {
            int row = table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            if (null != label)
            {
                label.AutoSize = true;
                label.Anchor = AnchorStyles.Left;
                table.Controls.Add(label, 0, row);
            }
            if (field is CheckBox)
            {
                ((CheckBox)field).AutoSize = true;
            }
            field.Anchor = (field is TextBox || field is ComboBox) ? AnchorStyles.Left | AnchorStyles.Right : AnchorStyles.Left;
            table.Controls.Add(field, null == label ? 0 : 1, row);
            if (null == label)
            {
                table.SetColumnSpan(field, 2);
            }
        }

        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage generalTabPage;
        private System.Windows.Forms.TabPage recordTabPage;
        private System.Windows.Forms.TabPage emailTabPage;
        private System.Windows.Forms.TabPage ftpTabPage;
        private System.Windows.Forms.TabPage cifsTabPage;
        private System.Windows.Forms.TableLayoutPanel generalTable;
        private System.Windows.Forms.TableLayoutPanel recordTable;
        private System.Windows.Forms.TableLayoutPanel emailTable;
        private System.Windows.Forms.TableLayoutPanel ftpTable;
        private System.Windows.Forms.TableLayoutPanel cifsTable;
        private System.Windows.Forms.TableLayoutPanel maskTable;
        private System.Windows.Forms.FlowLayoutPanel eventsPanel;
        private System.Windows.Forms.CheckBox enabledCheckBox;
        private System.Windows.Forms.Label sensitivityLabel;
        private System.Windows.Forms.ComboBox sensitivityComboBox;
        private System.Windows.Forms.Label actionLabel;
        private System.Windows.Forms.ComboBox actionComboBox;
        private System.Windows.Forms.Label streamLabel;
        private System.Windows.Forms.ComboBox streamComboBox;
        private System.Windows.Forms.Label maskLabel;
        private System.Windows.Forms.Label eventsLabel;
        private System.Windows.Forms.CheckBox recordCheckBox;
        private System.Windows.Forms.CheckBox emailCheckBox;
        private System.Windows.Forms.CheckBox ftpCheckBox;
        private System.Windows.Forms.CheckBox cifsCheckBox;
        private System.Windows.Forms.Label recordSourceLabel;
        private System.Windows.Forms.ComboBox recordSourceComboBox;
        private System.Windows.Forms.Label preEventLabel;
        private System.Windows.Forms.NumericUpDown preEventNumeric;
        private System.Windows.Forms.Label postEventLabel;
        private System.Windows.Forms.NumericUpDown postEventNumeric;
        private System.Windows.Forms.Label mailServerLabel;
        private System.Windows.Forms.TextBox mailServerTextBox;
        private System.Windows.Forms.Label serverPortLabel;
        private System.Windows.Forms.NumericUpDown serverPortNumeric;
        private System.Windows.Forms.Label fromAddressLabel;
        private System.Windows.Forms.TextBox fromAddressTextBox;
        private System.Windows.Forms.Label toAddressLabel;
        private System.Windows.Forms.TextBox toAddressTextBox;
        private System.Windows.Forms.CheckBox useAuthenticationCheckBox;
        private System.Windows.Forms.Label emailUsernameLabel;
        private System.Windows.Forms.TextBox emailUsernameTextBox;
        private System.Windows.Forms.Label emailPasswordLabel;
        private System.Windows.Forms.TextBox emailPasswordTextBox;
        private System.Windows.Forms.CheckBox secureFtpCheckBox;
        private System.Windows.Forms.Label ftpServerLabel;
        private System.Windows.Forms.TextBox ftpServerTextBox;
        private System.Windows.Forms.Label ftpPortLabel;
        private System.Windows.Forms.NumericUpDown ftpPortNumeric;
        private System.Windows.Forms.Label ftpUsernameLabel;
        private System.Windows.Forms.TextBox ftpUsernameTextBox;
        private System.Windows.Forms.Label ftpPasswordLabel;
        private System.Windows.Forms.TextBox ftpPasswordTextBox;
        private System.Windows.Forms.Label uploadPathLabel;
        private System.Windows.Forms.TextBox uploadPathTextBox;
        private System.Windows.Forms.CheckBox limitTransferRateCheckBox;
        private System.Windows.Forms.Label maxTransferRateLabel;
        private System.Windows.Forms.NumericUpDown maxTransferRateNumeric;
        private System.Windows.Forms.Label networkPathLabel;
        private System.Windows.Forms.TextBox networkPathTextBox;
        private System.Windows.Forms.Label domainNameLabel;
        private System.Windows.Forms.TextBox domainNameTextBox;
        private System.Windows.Forms.Label cifsUsernameLabel;
        private System.Windows.Forms.TextBox cifsUsernameTextBox;
        private System.Windows.Forms.Label cifsPasswordLabel;
        private System.Windows.Forms.TextBox cifsPasswordTextBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
    }
}
