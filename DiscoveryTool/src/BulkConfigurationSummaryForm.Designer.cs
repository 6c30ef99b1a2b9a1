namespace DiscoveryTool
{
    partial class BulkConfigurationSummaryForm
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkConfigurationSummaryForm));
            this.contextMenu_DetailedReport = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripItem_DetailedReport = new System.Windows.Forms.ToolStripMenuItem();
            this.DeviceList_ListView = new System.Windows.Forms.ListView();
            this.colHrd_Status = new System.Windows.Forms.ColumnHeader();
            this.colHrd_DeviceIPAddress = new System.Windows.Forms.ColumnHeader();
            this.colHrd_DeviceName = new System.Windows.Forms.ColumnHeader();
            this.colHdr_Result = new System.Windows.Forms.ColumnHeader();
            this.btn_Close = new System.Windows.Forms.Button();
            this.bgThread = new System.ComponentModel.BackgroundWorker();
            this.btn_DisplayDetailedReport = new System.Windows.Forms.Button();
            this.btn_DownloadDetailedReport = new System.Windows.Forms.Button();
            this.radioBtn_txtFormat = new System.Windows.Forms.RadioButton();
            this.radioBtn_csvFormat = new System.Windows.Forms.RadioButton();
            this.btn_ViewDetailedReport = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenu_DetailedReport.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenu_DetailedReport
            // 
            this.contextMenu_DetailedReport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripItem_DetailedReport});
            this.contextMenu_DetailedReport.Name = "contextMenu_DetailedReport";
            this.contextMenu_DetailedReport.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.contextMenu_DetailedReport.ShowImageMargin = false;
            resources.ApplyResources(this.contextMenu_DetailedReport, "contextMenu_DetailedReport");
            // 
            // toolStripItem_DetailedReport
            // 
            this.toolStripItem_DetailedReport.Name = "toolStripItem_DetailedReport";
            resources.ApplyResources(this.toolStripItem_DetailedReport, "toolStripItem_DetailedReport");
            this.toolStripItem_DetailedReport.Click += new System.EventHandler(this.toolStripItem_DetailedReport_Click);
            // 
            // DeviceList_ListView
            // 
            this.DeviceList_ListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHrd_Status,
            this.colHrd_DeviceIPAddress,
            this.colHrd_DeviceName,
            this.colHdr_Result});
            this.DeviceList_ListView.ContextMenuStrip = this.contextMenu_DetailedReport;
            this.DeviceList_ListView.FullRowSelect = true;
            this.DeviceList_ListView.GridLines = true;
            resources.ApplyResources(this.DeviceList_ListView, "DeviceList_ListView");
            this.DeviceList_ListView.Name = "DeviceList_ListView";
            this.DeviceList_ListView.UseCompatibleStateImageBehavior = false;
            this.DeviceList_ListView.View = System.Windows.Forms.View.Details;
            this.DeviceList_ListView.SelectedIndexChanged += new System.EventHandler(this.DeviceList_ListView_SelectedIndexChanged);
            // 
            // colHrd_Status
            // 
            resources.ApplyResources(this.colHrd_Status, "colHrd_Status");
            // 
            // colHrd_DeviceIPAddress
            // 
            resources.ApplyResources(this.colHrd_DeviceIPAddress, "colHrd_DeviceIPAddress");
            // 
            // colHrd_DeviceName
            // 
            resources.ApplyResources(this.colHrd_DeviceName, "colHrd_DeviceName");
            // 
            // colHdr_Result
            // 
            resources.ApplyResources(this.colHdr_Result, "colHdr_Result");
            // 
            // btn_Close
            // 
            resources.ApplyResources(this.btn_Close, "btn_Close");
            this.btn_Close.Name = "btn_Close";
            this.btn_Close.UseVisualStyleBackColor = true;
            this.btn_Close.Click += new System.EventHandler(this.btn_Close_Click);
            // 
            // bgThread
            // 
            this.bgThread.WorkerSupportsCancellation = true;
            this.bgThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgThread_DoWork);
            // 
            // btn_DisplayDetailedReport
            // 
            resources.ApplyResources(this.btn_DisplayDetailedReport, "btn_DisplayDetailedReport");
            this.btn_DisplayDetailedReport.Name = "btn_DisplayDetailedReport";
            this.btn_DisplayDetailedReport.UseVisualStyleBackColor = true;
            this.btn_DisplayDetailedReport.Click += new System.EventHandler(this.btn_DisplayReport_Click);
            // 
            // btn_DownloadDetailedReport
            // 
            resources.ApplyResources(this.btn_DownloadDetailedReport, "btn_DownloadDetailedReport");
            this.btn_DownloadDetailedReport.Name = "btn_DownloadDetailedReport";
            this.btn_DownloadDetailedReport.UseVisualStyleBackColor = true;
            this.btn_DownloadDetailedReport.Click += new System.EventHandler(this.btn_DownloadDetailedReport_Click);
            // 
            // radioBtn_txtFormat
            // 
            resources.ApplyResources(this.radioBtn_txtFormat, "radioBtn_txtFormat");
            this.radioBtn_txtFormat.Name = "radioBtn_txtFormat";
            this.radioBtn_txtFormat.TabStop = true;
            this.radioBtn_txtFormat.UseVisualStyleBackColor = true;
            // 
            // radioBtn_csvFormat
            // 
            resources.ApplyResources(this.radioBtn_csvFormat, "radioBtn_csvFormat");
            this.radioBtn_csvFormat.Name = "radioBtn_csvFormat";
            this.radioBtn_csvFormat.TabStop = true;
            this.radioBtn_csvFormat.UseVisualStyleBackColor = true;
            // 
            // btn_ViewDetailedReport
            // 
            resources.ApplyResources(this.btn_ViewDetailedReport, "btn_ViewDetailedReport");
            this.btn_ViewDetailedReport.Name = "btn_ViewDetailedReport";
            this.btn_ViewDetailedReport.UseVisualStyleBackColor = true;
            this.btn_ViewDetailedReport.Click += new System.EventHandler(this.btn_ViewDetailedReport_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btn_DownloadDetailedReport);
            this.groupBox1.Controls.Add(this.btn_ViewDetailedReport);
            this.groupBox1.Controls.Add(this.radioBtn_csvFormat);
            this.groupBox1.Controls.Add(this.radioBtn_txtFormat);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // BulkConfigurationSummaryForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_DisplayDetailedReport);
            this.Controls.Add(this.btn_Close);
            this.Controls.Add(this.DeviceList_ListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SummaryForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SummaryForm_FormClosing);
            this.contextMenu_DetailedReport.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView DeviceList_ListView;
        private System.Windows.Forms.ColumnHeader colHrd_DeviceIPAddress;
        private System.Windows.Forms.ColumnHeader colHrd_DeviceName;
        private System.Windows.Forms.ColumnHeader colHrd_Status;
        private System.Windows.Forms.Button btn_Close;
        private System.ComponentModel.BackgroundWorker bgThread;
        private System.Windows.Forms.ContextMenuStrip contextMenu_DetailedReport;
        private System.Windows.Forms.ToolStripMenuItem toolStripItem_DetailedReport;
        private System.Windows.Forms.Button btn_DisplayDetailedReport;
        private System.Windows.Forms.Button btn_DownloadDetailedReport;
        private System.Windows.Forms.RadioButton radioBtn_txtFormat;
        private System.Windows.Forms.RadioButton radioBtn_csvFormat;
        private System.Windows.Forms.Button btn_ViewDetailedReport;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ColumnHeader colHdr_Result;
        private System.Windows.Forms.Timer timer1;
    }
}
