namespace DiscoveryTool
{
    partial class ManageUsersForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageUsersForm));
            this.labelDeviceList = new System.Windows.Forms.Label();
            this.addButton = new System.Windows.Forms.Button();
            this.setButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.usersListView = new System.Windows.Forms.ListView();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.labelUserList = new System.Windows.Forms.Label();
            this.userLabel = new System.Windows.Forms.Label();
            this.usernameControl = new System.Windows.Forms.TextBox();
            this.passwordControl = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.levellabel = new System.Windows.Forms.Label();
            this.accessControl = new System.Windows.Forms.ComboBox();
            this.passwordSecure = new System.Windows.Forms.CheckBox();
            this.allButton = new System.Windows.Forms.Button();
            this.noneButton = new System.Windows.Forms.Button();
            this.refreshButton = new System.Windows.Forms.Button();
            this.userFieldsGroup = new System.Windows.Forms.GroupBox();
            this.passwordSecure2 = new System.Windows.Forms.Label();
            this.useMasterButton = new System.Windows.Forms.Button();
            this.useDefaultButton = new System.Windows.Forms.Button();
            this.overrideButton = new System.Windows.Forms.Button();
            this.masterGroup = new System.Windows.Forms.GroupBox();
            this.clearMasterButton = new System.Windows.Forms.Button();
            this.selectMasterButton = new System.Windows.Forms.Button();
            this.masterPasswordControl = new System.Windows.Forms.TextBox();
            this.masterPasswordLabel = new System.Windows.Forms.Label();
            this.masterUsernameControl = new System.Windows.Forms.TextBox();
            this.masterUsernameLabel = new System.Windows.Forms.Label();
            this.userFieldsGroup.SuspendLayout();
            this.masterGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelDeviceList
            // 
            resources.ApplyResources(this.labelDeviceList, "labelDeviceList");
            this.labelDeviceList.Name = "labelDeviceList";
            // 
            // addButton
            // 
            resources.ApplyResources(this.addButton, "addButton");
            this.addButton.Name = "addButton";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // setButton
            // 
            resources.ApplyResources(this.setButton, "setButton");
            this.setButton.Name = "setButton";
            this.setButton.UseVisualStyleBackColor = true;
            this.setButton.Click += new System.EventHandler(this.setButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.closeButton, "closeButton");
            this.closeButton.Name = "closeButton";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // deleteButton
            // 
            resources.ApplyResources(this.deleteButton, "deleteButton");
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.UseVisualStyleBackColor = true;
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            // 
            // deviceListView
            // 
            this.deviceListView.CheckBoxes = true;
            this.deviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.HideSelection = false;
            resources.ApplyResources(this.deviceListView, "deviceListView");
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.ShowItemToolTips = true;
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            this.deviceListView.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.deviceListView_ItemChecked);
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
            // usersListView
            // 
            this.usersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5,
            this.columnHeader6});
            this.usersListView.FullRowSelect = true;
            this.usersListView.HideSelection = false;
            resources.ApplyResources(this.usersListView, "usersListView");
            this.usersListView.MultiSelect = false;
            this.usersListView.Name = "usersListView";
            this.usersListView.ShowItemToolTips = true;
            this.usersListView.UseCompatibleStateImageBehavior = false;
            this.usersListView.View = System.Windows.Forms.View.Details;
            this.usersListView.SelectedIndexChanged += new System.EventHandler(this.usersListView_SelectedIndexChanged);
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // labelUserList
            // 
            resources.ApplyResources(this.labelUserList, "labelUserList");
            this.labelUserList.Name = "labelUserList";
            // 
            // userLabel
            // 
            resources.ApplyResources(this.userLabel, "userLabel");
            this.userLabel.Name = "userLabel";
            // 
            // usernameControl
            // 
            resources.ApplyResources(this.usernameControl, "usernameControl");
            this.usernameControl.Name = "usernameControl";
            this.usernameControl.TextChanged += new System.EventHandler(this.usernameControl_TextChanged);
            // 
            // passwordControl
            // 
            resources.ApplyResources(this.passwordControl, "passwordControl");
            this.passwordControl.Name = "passwordControl";
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // levellabel
            // 
            resources.ApplyResources(this.levellabel, "levellabel");
            this.levellabel.Name = "levellabel";
            // 
            // accessControl
            // 
            this.accessControl.FormattingEnabled = true;
            resources.ApplyResources(this.accessControl, "accessControl");
            this.accessControl.Name = "accessControl";
            this.accessControl.SelectedIndexChanged += new System.EventHandler(this.accessControl_SelectedIndexChanged);
            // 
            // passwordSecure
            // 
            resources.ApplyResources(this.passwordSecure, "passwordSecure");
            this.passwordSecure.Name = "passwordSecure";
            this.passwordSecure.UseVisualStyleBackColor = true;
            // 
            // allButton
            // 
            resources.ApplyResources(this.allButton, "allButton");
            this.allButton.Name = "allButton";
            this.allButton.UseVisualStyleBackColor = true;
            this.allButton.Click += new System.EventHandler(this.allButton_Click);
            // 
            // noneButton
            // 
            resources.ApplyResources(this.noneButton, "noneButton");
            this.noneButton.Name = "noneButton";
            this.noneButton.UseVisualStyleBackColor = true;
            this.noneButton.Click += new System.EventHandler(this.noneButton_Click);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // userFieldsGroup
            // 
            this.userFieldsGroup.Controls.Add(this.passwordSecure2);
            this.userFieldsGroup.Controls.Add(this.useMasterButton);
            this.userFieldsGroup.Controls.Add(this.useDefaultButton);
            this.userFieldsGroup.Controls.Add(this.overrideButton);
            this.userFieldsGroup.Controls.Add(this.addButton);
            this.userFieldsGroup.Controls.Add(this.setButton);
            this.userFieldsGroup.Controls.Add(this.deleteButton);
            resources.ApplyResources(this.userFieldsGroup, "userFieldsGroup");
            this.userFieldsGroup.Name = "userFieldsGroup";
            this.userFieldsGroup.TabStop = false;
            // 
            // passwordSecure2
            // 
            resources.ApplyResources(this.passwordSecure2, "passwordSecure2");
            this.passwordSecure2.Name = "passwordSecure2";
            // 
            // useMasterButton
            // 
            resources.ApplyResources(this.useMasterButton, "useMasterButton");
            this.useMasterButton.Name = "useMasterButton";
            this.useMasterButton.UseVisualStyleBackColor = true;
            this.useMasterButton.Click += new System.EventHandler(this.useMasterButton_Click);
            // 
            // useDefaultButton
            // 
            resources.ApplyResources(this.useDefaultButton, "useDefaultButton");
            this.useDefaultButton.Name = "useDefaultButton";
            this.useDefaultButton.UseVisualStyleBackColor = true;
            this.useDefaultButton.Click += new System.EventHandler(this.useDefaultButton_Click);
            // 
            // overrideButton
            // 
            resources.ApplyResources(this.overrideButton, "overrideButton");
            this.overrideButton.Name = "overrideButton";
            this.overrideButton.UseVisualStyleBackColor = true;
            this.overrideButton.Click += new System.EventHandler(this.overrideButton_Click);
            // 
            // masterGroup
            // 
            this.masterGroup.Controls.Add(this.clearMasterButton);
            this.masterGroup.Controls.Add(this.selectMasterButton);
            this.masterGroup.Controls.Add(this.masterPasswordControl);
            this.masterGroup.Controls.Add(this.masterPasswordLabel);
            this.masterGroup.Controls.Add(this.masterUsernameControl);
            this.masterGroup.Controls.Add(this.masterUsernameLabel);
            resources.ApplyResources(this.masterGroup, "masterGroup");
            this.masterGroup.Name = "masterGroup";
            this.masterGroup.TabStop = false;
            // 
            // clearMasterButton
            // 
            resources.ApplyResources(this.clearMasterButton, "clearMasterButton");
            this.clearMasterButton.Name = "clearMasterButton";
            this.clearMasterButton.UseVisualStyleBackColor = true;
            this.clearMasterButton.Click += new System.EventHandler(this.clearMasterButton_Click);
            // 
            // selectMasterButton
            // 
            resources.ApplyResources(this.selectMasterButton, "selectMasterButton");
            this.selectMasterButton.Name = "selectMasterButton";
            this.selectMasterButton.UseVisualStyleBackColor = true;
            this.selectMasterButton.Click += new System.EventHandler(this.selectMasterButton_Click);
            // 
            // masterPasswordControl
            // 
            resources.ApplyResources(this.masterPasswordControl, "masterPasswordControl");
            this.masterPasswordControl.Name = "masterPasswordControl";
            // 
            // masterPasswordLabel
            // 
            resources.ApplyResources(this.masterPasswordLabel, "masterPasswordLabel");
            this.masterPasswordLabel.Name = "masterPasswordLabel";
            // 
            // masterUsernameControl
            // 
            resources.ApplyResources(this.masterUsernameControl, "masterUsernameControl");
            this.masterUsernameControl.Name = "masterUsernameControl";
            // 
            // masterUsernameLabel
            // 
            resources.ApplyResources(this.masterUsernameLabel, "masterUsernameLabel");
            this.masterUsernameLabel.Name = "masterUsernameLabel";
            // 
            // ManageUsersForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.accessControl);
            this.Controls.Add(this.levellabel);
            this.Controls.Add(this.passwordControl);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.usernameControl);
            this.Controls.Add(this.userLabel);
            this.Controls.Add(this.masterGroup);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.noneButton);
            this.Controls.Add(this.allButton);
            this.Controls.Add(this.passwordSecure);
            this.Controls.Add(this.labelUserList);
            this.Controls.Add(this.usersListView);
            this.Controls.Add(this.deviceListView);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.labelDeviceList);
            this.Controls.Add(this.userFieldsGroup);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageUsersForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ManageUsersForm_Load);
            this.Shown += new System.EventHandler(this.ManageUsersForm_Shown);
            this.userFieldsGroup.ResumeLayout(false);
            this.userFieldsGroup.PerformLayout();
            this.masterGroup.ResumeLayout(false);
            this.masterGroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelDeviceList;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button setButton;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.ListView deviceListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ListView usersListView;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.Label labelUserList;
        private System.Windows.Forms.Label userLabel;
        private System.Windows.Forms.TextBox usernameControl;
        private System.Windows.Forms.TextBox passwordControl;
        private System.Windows.Forms.Label passwordLabel;
        private System.Windows.Forms.Label levellabel;
        private System.Windows.Forms.ComboBox accessControl;
        private System.Windows.Forms.CheckBox passwordSecure;
        private System.Windows.Forms.Button allButton;
        private System.Windows.Forms.Button noneButton;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.GroupBox userFieldsGroup;
        private System.Windows.Forms.GroupBox masterGroup;
        private System.Windows.Forms.TextBox masterPasswordControl;
        private System.Windows.Forms.Label masterPasswordLabel;
        private System.Windows.Forms.TextBox masterUsernameControl;
        private System.Windows.Forms.Label masterUsernameLabel;
        private System.Windows.Forms.Button clearMasterButton;
        private System.Windows.Forms.Button selectMasterButton;
        private System.Windows.Forms.Button overrideButton;
        private System.Windows.Forms.Button useMasterButton;
        private System.Windows.Forms.Button useDefaultButton;
        private System.Windows.Forms.Label passwordSecure2;
    }
}
