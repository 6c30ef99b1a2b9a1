using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DiscoveryTool
{
    partial class MultipleNetworkSettingsForm
    {
        /// <summary>
        ///  Required designer variable.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MultipleNetworkSettingsForm));
            this.label1 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.dhcpRadioButton = new System.Windows.Forms.RadioButton();
            this.staticRadioButton = new System.Windows.Forms.RadioButton();
            this.ipAddressControlMin = new IPAddressControlLib.IPAddressControl();
            this.ipAddressControlMax = new IPAddressControlLib.IPAddressControl();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.toLabel = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.subnetMaskControl = new IPAddressControlLib.IPAddressControl();
            this.ipGatewayControl = new IPAddressControlLib.IPAddressControl();
            this.label4 = new System.Windows.Forms.Label();
            this.dnsServerControl = new IPAddressControlLib.IPAddressControl();
            this.label5 = new System.Windows.Forms.Label();
            this.staticGroupBox = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.staticGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // dhcpRadioButton
            // 
            resources.ApplyResources(this.dhcpRadioButton, "dhcpRadioButton");
            this.dhcpRadioButton.Name = "dhcpRadioButton";
            this.dhcpRadioButton.TabStop = true;
            this.dhcpRadioButton.UseVisualStyleBackColor = true;
            this.dhcpRadioButton.CheckedChanged += new System.EventHandler(this.dhcpRadioButton_CheckedChanged);
            // 
            // staticRadioButton
            // 
            resources.ApplyResources(this.staticRadioButton, "staticRadioButton");
            this.staticRadioButton.Name = "staticRadioButton";
            this.staticRadioButton.TabStop = true;
            this.staticRadioButton.UseVisualStyleBackColor = true;
            this.staticRadioButton.CheckedChanged += new System.EventHandler(this.staticRadioButton_CheckedChanged);
            // 
            // ipAddressControlMin
            // 
            resources.ApplyResources(this.ipAddressControlMin, "ipAddressControlMin");
            this.ipAddressControlMin.AllowInternalTab = false;
            this.ipAddressControlMin.AutoHeight = true;
            this.ipAddressControlMin.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddressControlMin.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddressControlMin.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipAddressControlMin.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipAddressControlMin.Name = "ipAddressControlMin";
            this.ipAddressControlMin.ReadOnly = false;
            this.ipAddressControlMin.TextChanged += new System.EventHandler(this.ipAddressControlMin_TextChanged);
            // 
            // ipAddressControlMax
            // 
            resources.ApplyResources(this.ipAddressControlMax, "ipAddressControlMax");
            this.ipAddressControlMax.AllowInternalTab = false;
            this.ipAddressControlMax.AutoHeight = true;
            this.ipAddressControlMax.BackColor = System.Drawing.SystemColors.Window;
            this.ipAddressControlMax.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipAddressControlMax.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipAddressControlMax.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipAddressControlMax.Name = "ipAddressControlMax";
            this.ipAddressControlMax.ReadOnly = false;
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.ShowItemToolTips = true;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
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
            // toLabel
            // 
            resources.ApplyResources(this.toLabel, "toLabel");
            this.toLabel.Name = "toLabel";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // subnetMaskControl
            // 
            resources.ApplyResources(this.subnetMaskControl, "subnetMaskControl");
            this.subnetMaskControl.AllowInternalTab = false;
            this.subnetMaskControl.AutoHeight = true;
            this.subnetMaskControl.BackColor = System.Drawing.SystemColors.Window;
            this.subnetMaskControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.subnetMaskControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.subnetMaskControl.MinimumSize = new System.Drawing.Size(87, 20);
            this.subnetMaskControl.Name = "subnetMaskControl";
            this.subnetMaskControl.ReadOnly = false;
            // 
            // ipGatewayControl
            // 
            resources.ApplyResources(this.ipGatewayControl, "ipGatewayControl");
            this.ipGatewayControl.AllowInternalTab = false;
            this.ipGatewayControl.AutoHeight = true;
            this.ipGatewayControl.BackColor = System.Drawing.SystemColors.Window;
            this.ipGatewayControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.ipGatewayControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.ipGatewayControl.MinimumSize = new System.Drawing.Size(87, 20);
            this.ipGatewayControl.Name = "ipGatewayControl";
            this.ipGatewayControl.ReadOnly = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // dnsServerControl
            // 
            resources.ApplyResources(this.dnsServerControl, "dnsServerControl");
            this.dnsServerControl.AllowInternalTab = false;
            this.dnsServerControl.AutoHeight = true;
            this.dnsServerControl.BackColor = System.Drawing.SystemColors.Window;
            this.dnsServerControl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dnsServerControl.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.dnsServerControl.MinimumSize = new System.Drawing.Size(87, 20);
            this.dnsServerControl.Name = "dnsServerControl";
            this.dnsServerControl.ReadOnly = false;
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // staticGroupBox
            // 
            resources.ApplyResources(this.staticGroupBox, "staticGroupBox");
            this.staticGroupBox.Controls.Add(this.label6);
            this.staticGroupBox.Controls.Add(this.toLabel);
            this.staticGroupBox.Controls.Add(this.dnsServerControl);
            this.staticGroupBox.Controls.Add(this.label5);
            this.staticGroupBox.Controls.Add(this.ipAddressControlMax);
            this.staticGroupBox.Controls.Add(this.ipAddressControlMin);
            this.staticGroupBox.Controls.Add(this.label3);
            this.staticGroupBox.Controls.Add(this.ipGatewayControl);
            this.staticGroupBox.Controls.Add(this.subnetMaskControl);
            this.staticGroupBox.Controls.Add(this.label4);
            this.staticGroupBox.Name = "staticGroupBox";
            this.staticGroupBox.TabStop = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // MultipleNetworkSettingsForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.staticRadioButton);
            this.Controls.Add(this.dhcpRadioButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.staticGroupBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MultipleNetworkSettingsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.MultipleNetworkSettingsForm_Load);
            this.staticGroupBox.ResumeLayout(false);
            this.staticGroupBox.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.RadioButton dhcpRadioButton;
        private System.Windows.Forms.RadioButton staticRadioButton;
        private IPAddressControlLib.IPAddressControl ipAddressControlMin;
        private IPAddressControlLib.IPAddressControl ipAddressControlMax;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private Label toLabel;
        private Label label3;
        private IPAddressControlLib.IPAddressControl subnetMaskControl;
        private IPAddressControlLib.IPAddressControl ipGatewayControl;
        private Label label4;
        private IPAddressControlLib.IPAddressControl dnsServerControl;
        private Label label5;
        private System.Windows.Forms.GroupBox staticGroupBox;
        private Label label6;
    }
}
