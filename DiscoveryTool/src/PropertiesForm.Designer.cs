namespace DiscoveryTool
{
    partial class PropertiesForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PropertiesForm));
            this.label1 = new System.Windows.Forms.Label();
            this.deviceNameBox = new System.Windows.Forms.TextBox();
            this.deviceInfoListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.okButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.refreshSnapshotButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cameraTransform = new System.Windows.Forms.ComboBox();
            this.cameraTransformLabel = new System.Windows.Forms.Label();
            this.refreshButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // deviceNameBox
            // 
            resources.ApplyResources(this.deviceNameBox, "deviceNameBox");
            this.deviceNameBox.Name = "deviceNameBox";
            this.deviceNameBox.TextChanged += new System.EventHandler(this.deviceNameBox_TextChanged);
            // 
            // deviceInfoListView
            // 
            this.deviceInfoListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.deviceInfoListView.GridLines = true;
            resources.ApplyResources(this.deviceInfoListView, "deviceInfoListView");
            this.deviceInfoListView.Name = "deviceInfoListView";
            this.deviceInfoListView.ShowItemToolTips = true;
            this.deviceInfoListView.UseCompatibleStateImageBehavior = false;
            this.deviceInfoListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // applyButton
            // 
            resources.ApplyResources(this.applyButton, "applyButton");
            this.applyButton.Name = "applyButton";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox1.ErrorImage = global::DiscoveryTool.Properties.Resources.NoImage;
            this.pictureBox1.InitialImage = global::DiscoveryTool.Properties.Resources.NoImage;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // refreshSnapshotButton
            // 
            resources.ApplyResources(this.refreshSnapshotButton, "refreshSnapshotButton");
            this.refreshSnapshotButton.Name = "refreshSnapshotButton";
            this.refreshSnapshotButton.UseVisualStyleBackColor = true;
            this.refreshSnapshotButton.Click += new System.EventHandler(this.refreshSnapshotButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cameraTransform);
            this.groupBox1.Controls.Add(this.cameraTransformLabel);
            this.groupBox1.Controls.Add(this.refreshSnapshotButton);
            this.groupBox1.Controls.Add(this.pictureBox1);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // cameraTransform
            // 
            this.cameraTransform.FormattingEnabled = true;
            resources.ApplyResources(this.cameraTransform, "cameraTransform");
            this.cameraTransform.Name = "cameraTransform";
            // 
            // cameraTransformLabel
            // 
            resources.ApplyResources(this.cameraTransformLabel, "cameraTransformLabel");
            this.cameraTransformLabel.Name = "cameraTransformLabel";
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshPropertiesButton_Click);
            // 
            // PropertiesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.applyButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.deviceInfoListView);
            this.Controls.Add(this.deviceNameBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertiesForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.PopertiesForm_Load);
            this.Shown += new System.EventHandler(this.PropertiesForm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox deviceNameBox;
        private System.Windows.Forms.ListView deviceInfoListView;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button applyButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button refreshSnapshotButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.ComboBox cameraTransform;
        private System.Windows.Forms.Label cameraTransformLabel;
    }
}
