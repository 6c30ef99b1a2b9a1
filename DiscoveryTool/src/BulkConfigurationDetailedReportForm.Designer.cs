namespace DiscoveryTool
{
    partial class BulkConfigurationDetailedReportForm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkConfigurationDetailedReportForm));
            this.listView_Output = new System.Windows.Forms.ListView();
            this.colHrd_iAPIResult = new System.Windows.Forms.ColumnHeader();
            this.colHrd_iAPICMD = new System.Windows.Forms.ColumnHeader();
            this.colHrd_Description = new System.Windows.Forms.ColumnHeader();
            this.btn_OK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView_Output
            // 
            this.listView_Output.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHrd_iAPIResult,
            this.colHrd_iAPICMD,
            this.colHrd_Description});
            this.listView_Output.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            resources.ApplyResources(this.listView_Output, "listView_Output");
            this.listView_Output.MultiSelect = false;
            this.listView_Output.Name = "listView_Output";
            this.listView_Output.UseCompatibleStateImageBehavior = false;
            this.listView_Output.View = System.Windows.Forms.View.Details;
            // 
            // colHrd_iAPIResult
            // 
            resources.ApplyResources(this.colHrd_iAPIResult, "colHrd_iAPIResult");
            // 
            // colHrd_iAPICMD
            // 
            resources.ApplyResources(this.colHrd_iAPICMD, "colHrd_iAPICMD");
            // 
            // colHrd_Description
            // 
            resources.ApplyResources(this.colHrd_Description, "colHrd_Description");
            // 
            // btn_OK
            // 
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.listView_Output);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DetailedReportForm";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ListView listView_Output;
        private System.Windows.Forms.ColumnHeader colHrd_iAPICMD;
        private System.Windows.Forms.ColumnHeader colHrd_iAPIResult;
        private System.Windows.Forms.ColumnHeader colHrd_Description;
        private System.Windows.Forms.Button btn_OK;
    }
}
