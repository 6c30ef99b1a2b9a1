namespace DiscoveryTool
{
    partial class NTPServerForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NTPServerForm));
            this.label1 = new System.Windows.Forms.Label();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.manualTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.datePicker = new System.Windows.Forms.DateTimePicker();
            this.serverTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.nowButton = new System.Windows.Forms.Button();
            this.timePicker = new System.Windows.Forms.DateTimePicker();
            this.timeZoneCombo = new System.Windows.Forms.ComboBox();
            this.dstCheckBox = new System.Windows.Forms.CheckBox();
            this.ntpServerControl = new System.Windows.Forms.TextBox();
            this.computerTimeRadioButton = new System.Windows.Forms.RadioButton();
            this.checkButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // deviceListView
            // 
            resources.ApplyResources(this.deviceListView, "deviceListView");
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.ShowItemToolTips = true;
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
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
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // manualTimeRadioButton
            // 
            resources.ApplyResources(this.manualTimeRadioButton, "manualTimeRadioButton");
            this.manualTimeRadioButton.Name = "manualTimeRadioButton";
            this.manualTimeRadioButton.TabStop = true;
            this.manualTimeRadioButton.UseVisualStyleBackColor = true;
            this.manualTimeRadioButton.CheckedChanged += new System.EventHandler(this.manualTimeRadioButton_CheckedChanged);
            // 
            // datePicker
            // 
            resources.ApplyResources(this.datePicker, "datePicker");
            this.datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.datePicker.Name = "datePicker";
            // 
            // serverTimeRadioButton
            // 
            resources.ApplyResources(this.serverTimeRadioButton, "serverTimeRadioButton");
            this.serverTimeRadioButton.Name = "serverTimeRadioButton";
            this.serverTimeRadioButton.TabStop = true;
            this.serverTimeRadioButton.UseVisualStyleBackColor = true;
            this.serverTimeRadioButton.CheckedChanged += new System.EventHandler(this.manualRadioButton_CheckedChanged);
            // 
            // nowButton
            // 
            resources.ApplyResources(this.nowButton, "nowButton");
            this.nowButton.Name = "nowButton";
            this.nowButton.UseVisualStyleBackColor = true;
            this.nowButton.Click += new System.EventHandler(this.nowButton_Click);
            // 
            // timePicker
            // 
            resources.ApplyResources(this.timePicker, "timePicker");
            this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.timePicker.Name = "timePicker";
            this.timePicker.ShowUpDown = true;
            // 
            // timeZoneCombo
            // 
            resources.ApplyResources(this.timeZoneCombo, "timeZoneCombo");
            this.timeZoneCombo.FormattingEnabled = true;
            this.timeZoneCombo.Name = "timeZoneCombo";
            this.timeZoneCombo.SelectedValueChanged += new System.EventHandler(this.timeZoneCombo_SelectedValueChanged);
            // 
            // dstCheckBox
            // 
            resources.ApplyResources(this.dstCheckBox, "dstCheckBox");
            this.dstCheckBox.Name = "dstCheckBox";
            this.dstCheckBox.UseVisualStyleBackColor = true;
            // 
            // ntpServerControl
            // 
            resources.ApplyResources(this.ntpServerControl, "ntpServerControl");
            this.ntpServerControl.Name = "ntpServerControl";
            // 
            // computerTimeRadioButton
            // 
            resources.ApplyResources(this.computerTimeRadioButton, "computerTimeRadioButton");
            this.computerTimeRadioButton.Name = "computerTimeRadioButton";
            this.computerTimeRadioButton.TabStop = true;
            this.computerTimeRadioButton.UseVisualStyleBackColor = true;
            // 
            // checkButton
            // 
            resources.ApplyResources(this.checkButton, "checkButton");
            this.checkButton.Name = "checkButton";
            this.checkButton.UseVisualStyleBackColor = true;
            this.checkButton.Click += new System.EventHandler(this.checkButton_Click);
            // 
            // NTPServerForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.checkButton);
            this.Controls.Add(this.computerTimeRadioButton);
            this.Controls.Add(this.ntpServerControl);
            this.Controls.Add(this.serverTimeRadioButton);
            this.Controls.Add(this.manualTimeRadioButton);
            this.Controls.Add(this.dstCheckBox);
            this.Controls.Add(this.datePicker);
            this.Controls.Add(this.timeZoneCombo);
            this.Controls.Add(this.nowButton);
            this.Controls.Add(this.timePicker);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.deviceListView);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NTPServerForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.NTPServerForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView deviceListView;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.RadioButton manualTimeRadioButton;
        private System.Windows.Forms.DateTimePicker datePicker;
        private System.Windows.Forms.RadioButton serverTimeRadioButton;
        private System.Windows.Forms.Button nowButton;
        private System.Windows.Forms.DateTimePicker timePicker;
        private System.Windows.Forms.ComboBox timeZoneCombo;
        private System.Windows.Forms.CheckBox dstCheckBox;
        private System.Windows.Forms.TextBox ntpServerControl;
        private System.Windows.Forms.RadioButton computerTimeRadioButton;
        private System.Windows.Forms.Button checkButton;
    }
}
