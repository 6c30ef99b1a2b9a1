using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class BulkCameraConfigurationForm : Form
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BulkCameraConfigurationForm));
            this.DeviceListViewCollection = new System.Windows.Forms.ListView();
            this.colHrd_Status = new System.Windows.Forms.ColumnHeader();
            this.colHrd_Name = new System.Windows.Forms.ColumnHeader();
            this.colHrd_IPAddress = new System.Windows.Forms.ColumnHeader();
            this.deviceListContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.selectAsTemplate_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btn_ApplySettings = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.comboBox_SelectTemplate = new System.Windows.Forms.ComboBox();
            this.bgWorker_AddDevice = new System.ComponentModel.BackgroundWorker();
            this.listView_iAPIcmds = new System.Windows.Forms.ListView();
            this.colHrd_iAPIcmdKey = new System.Windows.Forms.ColumnHeader();
            this.colHrd_iAPIcmdValue = new System.Windows.Forms.ColumnHeader();
            this.comboBox_iAPIKey = new System.Windows.Forms.ComboBox();
            this.txtBox_iAPIValue = new System.Windows.Forms.TextBox();
            this.btn_Add_iAPIcmd = new System.Windows.Forms.Button();
            this.btn_Remove_iAPIcmd = new System.Windows.Forms.Button();
            this.datePicker = new System.Windows.Forms.DateTimePicker();
            this.timePicker = new System.Windows.Forms.DateTimePicker();
            this.btn_SelectAsTemplate = new System.Windows.Forms.Button();
            this.comboBox_TimeZone = new System.Windows.Forms.ComboBox();
            this.bgWorker_SelectAsTemplate = new System.ComponentModel.BackgroundWorker();
            this.btn_DeleteTemplate = new System.Windows.Forms.Button();
            this.comboBox_iAPIValue = new System.Windows.Forms.ComboBox();
            this.txtBox_EditProperty = new System.Windows.Forms.TextBox();
            this.comboBox_EditProperty = new System.Windows.Forms.ComboBox();
            this.timePicker_EditProperty = new System.Windows.Forms.DateTimePicker();
            this.datePicker_EditProperty = new System.Windows.Forms.DateTimePicker();
            this.timeZone_EditProperty = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtBox_FilePath = new System.Windows.Forms.TextBox();
            this.btn_Browse = new System.Windows.Forms.Button();
            this.label_Instructions = new System.Windows.Forms.Label();
            this.deviceListContextMenuStrip.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // DeviceListViewCollection
            // 
            this.DeviceListViewCollection.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHrd_Status,
            this.colHrd_Name,
            this.colHrd_IPAddress});
            this.DeviceListViewCollection.ContextMenuStrip = this.deviceListContextMenuStrip;
            this.DeviceListViewCollection.FullRowSelect = true;
            this.DeviceListViewCollection.HideSelection = false;
            resources.ApplyResources(this.DeviceListViewCollection, "DeviceListViewCollection");
            this.DeviceListViewCollection.Name = "DeviceListViewCollection";
            this.DeviceListViewCollection.ShowItemToolTips = true;
            this.DeviceListViewCollection.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.DeviceListViewCollection.UseCompatibleStateImageBehavior = false;
            this.DeviceListViewCollection.View = System.Windows.Forms.View.Details;
            this.DeviceListViewCollection.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.DeviceListViewCollection_ColumnClick);
            this.DeviceListViewCollection.SelectedIndexChanged += new System.EventHandler(this.DeviceListViewCollection_SelectedIndexChanged);
            this.DeviceListViewCollection.Click += new System.EventHandler(this.DeviceListViewCollection_Click);
            // 
            // colHrd_Status
            // 
            resources.ApplyResources(this.colHrd_Status, "colHrd_Status");
            // 
            // colHrd_Name
            // 
            resources.ApplyResources(this.colHrd_Name, "colHrd_Name");
            // 
            // colHrd_IPAddress
            // 
            resources.ApplyResources(this.colHrd_IPAddress, "colHrd_IPAddress");
            // 
            // deviceListContextMenuStrip
            // 
            this.deviceListContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.selectAsTemplate_ToolStripMenuItem});
            this.deviceListContextMenuStrip.Name = "deviceListContextMenuStrip";
            this.deviceListContextMenuStrip.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.deviceListContextMenuStrip.ShowImageMargin = false;
            resources.ApplyResources(this.deviceListContextMenuStrip, "deviceListContextMenuStrip");
            // 
            // selectAsTemplate_ToolStripMenuItem
            // 
            this.selectAsTemplate_ToolStripMenuItem.Name = "selectAsTemplate_ToolStripMenuItem";
            resources.ApplyResources(this.selectAsTemplate_ToolStripMenuItem, "selectAsTemplate_ToolStripMenuItem");
            this.selectAsTemplate_ToolStripMenuItem.Click += new System.EventHandler(this.selectAsTemplate_ToolStripMenuItem_Click);
            // 
            // btn_ApplySettings
            // 
            resources.ApplyResources(this.btn_ApplySettings, "btn_ApplySettings");
            this.btn_ApplySettings.Name = "btn_ApplySettings";
            this.btn_ApplySettings.UseVisualStyleBackColor = true;
            this.btn_ApplySettings.Click += new System.EventHandler(this.btn_ApplySettings_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btn_Cancel
            // 
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "txt";
            resources.ApplyResources(this.openFileDialog, "openFileDialog");
            this.openFileDialog.InitialDirectory = "C:\\ProgramData\\Renvenor\\RalraVia\\Templates";
            // 
            // comboBox_SelectTemplate
            // 
            this.comboBox_SelectTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SelectTemplate.DropDownWidth = 120;
            this.comboBox_SelectTemplate.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_SelectTemplate, "comboBox_SelectTemplate");
            this.comboBox_SelectTemplate.Name = "comboBox_SelectTemplate";
            this.comboBox_SelectTemplate.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectTemplate_SelectedIndexChanged);
            // 
            // bgWorker_AddDevice
            // 
            this.bgWorker_AddDevice.WorkerSupportsCancellation = true;
            this.bgWorker_AddDevice.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            // 
            // listView_iAPIcmds
            // 
            this.listView_iAPIcmds.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colHrd_iAPIcmdKey,
            this.colHrd_iAPIcmdValue});
            this.listView_iAPIcmds.FullRowSelect = true;
            this.listView_iAPIcmds.GridLines = true;
            this.listView_iAPIcmds.HideSelection = false;
            resources.ApplyResources(this.listView_iAPIcmds, "listView_iAPIcmds");
            this.listView_iAPIcmds.Name = "listView_iAPIcmds";
            this.listView_iAPIcmds.UseCompatibleStateImageBehavior = false;
            this.listView_iAPIcmds.View = System.Windows.Forms.View.Details;
            this.listView_iAPIcmds.SelectedIndexChanged += new System.EventHandler(this.listView_iAPIcmds_SelectedIndexChanged);
            this.listView_iAPIcmds.Click += new System.EventHandler(this.listView_iAPIcmds_Click);
            this.listView_iAPIcmds.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView_iAPIcmds_KeyDown);
            this.listView_iAPIcmds.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView_iAPIcmds_MouseDoubleClick);
            // 
            // colHrd_iAPIcmdKey
            // 
            resources.ApplyResources(this.colHrd_iAPIcmdKey, "colHrd_iAPIcmdKey");
            // 
            // colHrd_iAPIcmdValue
            // 
            resources.ApplyResources(this.colHrd_iAPIcmdValue, "colHrd_iAPIcmdValue");
            // 
            // comboBox_iAPIKey
            // 
            this.comboBox_iAPIKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_iAPIKey.DropDownWidth = 150;
            resources.ApplyResources(this.comboBox_iAPIKey, "comboBox_iAPIKey");
            this.comboBox_iAPIKey.Name = "comboBox_iAPIKey";
            this.comboBox_iAPIKey.SelectedIndexChanged += new System.EventHandler(this.comboBox_iAPIKey_SelectedIndexChanged);
            // 
            // txtBox_iAPIValue
            // 
            resources.ApplyResources(this.txtBox_iAPIValue, "txtBox_iAPIValue");
            this.txtBox_iAPIValue.Name = "txtBox_iAPIValue";
            this.txtBox_iAPIValue.TextChanged += new System.EventHandler(this.txtBox_iAPIValue_TextChanged);
            // 
            // btn_Add_iAPIcmd
            // 
            resources.ApplyResources(this.btn_Add_iAPIcmd, "btn_Add_iAPIcmd");
            this.btn_Add_iAPIcmd.Name = "btn_Add_iAPIcmd";
            this.btn_Add_iAPIcmd.UseVisualStyleBackColor = true;
            this.btn_Add_iAPIcmd.Click += new System.EventHandler(this.btn_Add_iAPIcmd_Click);
            // 
            // btn_Remove_iAPIcmd
            // 
            resources.ApplyResources(this.btn_Remove_iAPIcmd, "btn_Remove_iAPIcmd");
            this.btn_Remove_iAPIcmd.Name = "btn_Remove_iAPIcmd";
            this.btn_Remove_iAPIcmd.UseVisualStyleBackColor = true;
            this.btn_Remove_iAPIcmd.Click += new System.EventHandler(this.btn_Remove_iAPIcmd_Click);
            // 
            // datePicker
            // 
            this.datePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            resources.ApplyResources(this.datePicker, "datePicker");
            this.datePicker.Name = "datePicker";
            // 
            // timePicker
            // 
            this.timePicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.timePicker, "timePicker");
            this.timePicker.Name = "timePicker";
            this.timePicker.ShowUpDown = true;
            // 
            // btn_SelectAsTemplate
            // 
            resources.ApplyResources(this.btn_SelectAsTemplate, "btn_SelectAsTemplate");
            this.btn_SelectAsTemplate.Name = "btn_SelectAsTemplate";
            this.btn_SelectAsTemplate.UseVisualStyleBackColor = true;
            this.btn_SelectAsTemplate.Click += new System.EventHandler(this.btn_SelectAsTemplate_Click);
            // 
            // comboBox_TimeZone
            // 
            this.comboBox_TimeZone.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBox_TimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_TimeZone.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_TimeZone, "comboBox_TimeZone");
            this.comboBox_TimeZone.Name = "comboBox_TimeZone";
            this.comboBox_TimeZone.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBox_TimeZone_DrawItem);
            this.comboBox_TimeZone.DropDown += new System.EventHandler(this.comboBox_TimeZone_DropDown);
            this.comboBox_TimeZone.SelectedIndexChanged += new System.EventHandler(this.comboBox_TimeZone_SelectedIndexChanged);
            this.comboBox_TimeZone.DropDownClosed += new System.EventHandler(this.comboBox_TimeZone_DropDownClosed);
            // 
            // bgWorker_SelectAsTemplate
            // 
            this.bgWorker_SelectAsTemplate.WorkerSupportsCancellation = true;
            this.bgWorker_SelectAsTemplate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgWorker_SelectAsTemplate_DoWork);
            // 
            // btn_DeleteTemplate
            // 
            resources.ApplyResources(this.btn_DeleteTemplate, "btn_DeleteTemplate");
            this.btn_DeleteTemplate.Name = "btn_DeleteTemplate";
            this.btn_DeleteTemplate.UseVisualStyleBackColor = true;
            this.btn_DeleteTemplate.Click += new System.EventHandler(this.btn_DeleteTemplate_Click);
            // 
            // comboBox_iAPIValue
            // 
            this.comboBox_iAPIValue.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_iAPIValue.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_iAPIValue, "comboBox_iAPIValue");
            this.comboBox_iAPIValue.Name = "comboBox_iAPIValue";
            // 
            // txtBox_EditProperty
            // 
            resources.ApplyResources(this.txtBox_EditProperty, "txtBox_EditProperty");
            this.txtBox_EditProperty.Name = "txtBox_EditProperty";
            this.txtBox_EditProperty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditProperty_KeyPress);
            this.txtBox_EditProperty.Leave += new System.EventHandler(this.txtBox_EditProperty_Leave);
            // 
            // comboBox_EditProperty
            // 
            this.comboBox_EditProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_EditProperty.FormattingEnabled = true;
            resources.ApplyResources(this.comboBox_EditProperty, "comboBox_EditProperty");
            this.comboBox_EditProperty.Name = "comboBox_EditProperty";
            this.comboBox_EditProperty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditProperty_KeyPress);
            this.comboBox_EditProperty.Leave += new System.EventHandler(this.comboBox_EditProperty_Leave);
            // 
            // timePicker_EditProperty
            // 
            this.timePicker_EditProperty.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            resources.ApplyResources(this.timePicker_EditProperty, "timePicker_EditProperty");
            this.timePicker_EditProperty.Name = "timePicker_EditProperty";
            this.timePicker_EditProperty.ShowUpDown = true;
            this.timePicker_EditProperty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditProperty_KeyPress);
            this.timePicker_EditProperty.Leave += new System.EventHandler(this.EditTimePicker_Leave);
            // 
            // datePicker_EditProperty
            // 
            this.datePicker_EditProperty.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            resources.ApplyResources(this.datePicker_EditProperty, "datePicker_EditProperty");
            this.datePicker_EditProperty.Name = "datePicker_EditProperty";
            this.datePicker_EditProperty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditProperty_KeyPress);
            this.datePicker_EditProperty.Leave += new System.EventHandler(this.EditDatePicker_Leave);
            // 
            // timeZone_EditProperty
            // 
            this.timeZone_EditProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.timeZone_EditProperty.FormattingEnabled = true;
            resources.ApplyResources(this.timeZone_EditProperty, "timeZone_EditProperty");
            this.timeZone_EditProperty.Name = "timeZone_EditProperty";
            this.timeZone_EditProperty.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.EditProperty_KeyPress);
            this.timeZone_EditProperty.Leave += new System.EventHandler(this.timeZone_EditProperty_Leave);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.DeviceListViewCollection);
            this.groupBox1.Controls.Add(this.btn_SelectAsTemplate);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtBox_FilePath);
            this.groupBox2.Controls.Add(this.btn_Browse);
            this.groupBox2.Controls.Add(this.label_Instructions);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.txtBox_EditProperty);
            this.groupBox2.Controls.Add(this.comboBox_EditProperty);
            this.groupBox2.Controls.Add(this.timePicker_EditProperty);
            this.groupBox2.Controls.Add(this.datePicker_EditProperty);
            this.groupBox2.Controls.Add(this.timeZone_EditProperty);
            this.groupBox2.Controls.Add(this.listView_iAPIcmds);
            this.groupBox2.Controls.Add(this.comboBox_SelectTemplate);
            this.groupBox2.Controls.Add(this.btn_DeleteTemplate);
            this.groupBox2.Controls.Add(this.comboBox_iAPIKey);
            this.groupBox2.Controls.Add(this.btn_Remove_iAPIcmd);
            this.groupBox2.Controls.Add(this.btn_Add_iAPIcmd);
            this.groupBox2.Controls.Add(this.comboBox_iAPIValue);
            this.groupBox2.Controls.Add(this.datePicker);
            this.groupBox2.Controls.Add(this.timePicker);
            this.groupBox2.Controls.Add(this.comboBox_TimeZone);
            this.groupBox2.Controls.Add(this.txtBox_iAPIValue);
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            this.groupBox2.MouseCaptureChanged += new System.EventHandler(this.groupBox2_MouseCaptureChanged);
            // 
            // txtBox_FilePath
            // 
            resources.ApplyResources(this.txtBox_FilePath, "txtBox_FilePath");
            this.txtBox_FilePath.Name = "txtBox_FilePath";
            // 
            // btn_Browse
            // 
            resources.ApplyResources(this.btn_Browse, "btn_Browse");
            this.btn_Browse.Name = "btn_Browse";
            this.btn_Browse.UseVisualStyleBackColor = true;
            this.btn_Browse.Click += new System.EventHandler(this.btn_Browse_Click);
            // 
            // label_Instructions
            // 
            resources.ApplyResources(this.label_Instructions, "label_Instructions");
            this.label_Instructions.Name = "label_Instructions";
            // 
            // BulkCameraConfigurationForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_ApplySettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BulkCameraConfigurationForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BulkCameraConfigurationForm_FormClosing);
            this.Click += new System.EventHandler(this.BulkCameraConfigurationForm_Click);
            this.deviceListContextMenuStrip.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Sorts device rows by one column: image index for column 0, IP address for column 2, text
        /// otherwise.
        /// </summary>
        class ListViewItemComparer : System.Collections.IComparer
        {
            private int col;
            private System.Windows.Forms.SortOrder order;

            public ListViewItemComparer()
            {
                col = 0;
                order = System.Windows.Forms.SortOrder.Ascending;
            }

            public ListViewItemComparer(int column, System.Windows.Forms.SortOrder order)
            {
                col = column;
                this.order = order;
            }

            public int Compare(object x, object y)
            {
                // If either item lacks the column, the result stays -1, which descending turns
                // into 1.
                int retVal = -1;

                try
                {
                    if (col < ((ListViewItem)x).SubItems.Count && col < ((ListViewItem)y).SubItems.Count)
                    {
                        string X = ((ListViewItem)x).SubItems[col].Text;
                        string Y = ((ListViewItem)y).SubItems[col].Text;

                        // First column is ImageIndex so do a simple compare to group images
                        if (col == 0)
                        {
                            // Items without an image have ImageIndex -1, so they sort before any
                            // item with one.
                            retVal = ((ListViewItem)x).ImageIndex - ((ListViewItem)y).ImageIndex;
                        }
                        else if (col == 2)
                        {
                            // Both addresses go through the same conversion before comparing.
                            X = NetUtilities.LongFormIPAddress(X);
                            Y = NetUtilities.LongFormIPAddress(Y);

                            retVal = NetUtilities.CompareIPAddress(X, Y);
                        }
                        else
                        {
                            retVal = String.Compare(X, Y);
                        }
                    }

                    if (order == System.Windows.Forms.SortOrder.Descending)
                    {
                        retVal *= -1;
                    }
                }
                catch (Exception ex)
                {
                    DiagnosticHelper.ReportException(ex, "while sorting list view", new object[0]);

                    // Other exceptions are reported and swallowed so the sort keeps going with the
                    // current retVal.
                    if (Dbg.ContainsThreadAbortException(ex))
                    {
                        throw;
                    }
                }

                return retVal;
            }
        }

        class ListViewGroupSorter : System.Collections.IComparer
        {
            System.Windows.Forms.SortOrder order;

            public ListViewGroupSorter(System.Windows.Forms.SortOrder theOrder)
            {
                order = theOrder;
            }

            public int Compare(object x, object y)
            {
                // Groups are ordered by header text only.
                int retVal = String.Compare(((ListViewGroup)x).Header, ((ListViewGroup)y).Header);

                if (order == System.Windows.Forms.SortOrder.Ascending)
                {
                    return retVal;
                }
                else
                {
                    return -retVal;
                }
            }
        }

        internal static class DrawingControl
        {
            [global::System.Runtime.InteropServices.DllImport("user32.dll")]
            public static extern int SendMessage(IntPtr hWnd, int wMsg, bool wParam, int lParam);

            private const int WM_SETREDRAW = 11;

            /// <summary>
            /// Must be paired with ResumeDrawing, or the control stays unpainted.
            /// </summary>
            public static void SuspendDrawing(Control parent)
            {
                SendMessage(parent.Handle, WM_SETREDRAW, false, 0);
            }

            public static void ResumeDrawing(Control parent)
            {
                SendMessage(parent.Handle, WM_SETREDRAW, true, 0);
                // Turning redraw back on does not repaint by itself, so Refresh is needed to show
                // changes made while suspended.
                parent.Refresh();
            }
        }
    }
}
