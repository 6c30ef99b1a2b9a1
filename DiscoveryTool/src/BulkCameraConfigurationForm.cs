/*
 * Lets the user pick cameras from a grouped device list, build a list of key/value commands (typed
 * in or loaded from a template file), and then apply them. The constructor copies in the device
 * list and master credentials, builds the controls, and then starts bgWorker_AddDevice so the
 * device rows load off the UI thread. Most button and key handlers pass the work to a single
 * method and catch and trace any exception, so a failure never escapes the event. The template
 * combo box holds template names followed by two special entries, browse and save-as; new names
 * are inserted just before the browse entry and then selected. Selecting a name re-enters the
 * selection handler, which validates the template and remembers it in the user settings.
 */
namespace DiscoveryTool
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Threading;
    using System.Net.Sockets;
    using System.ServiceModel;
    using System.ServiceModel.Discovery;
    using System.IO;
    using System.Collections;
    using System.Linq;
    using System.Globalization;
    using System.Drawing;
    using System.Security.Cryptography;
    using System.ServiceModel.Channels;
    using System.Diagnostics;

    public partial class BulkCameraConfigurationForm : Form
    {
        #region Variables
        /// <summary>
        /// Column positions in DeviceListViewCollection: status first, then name, then IP address.
        /// </summary>
        private const int STATUSCOLUMNINDEX = 0;
        private const int NAMECOLUMNINDEX = 1;
        private const int IPADDRESSCOLUMNINDEX = 2;
        private const string DEFAULTUSERNAME = "admin";
        private const string DEFAULTPASSWORD = "admin";
        /// <summary>
        /// Template files live in this fixed folder as name + TXT_FILE_EXTENSION; the delete
        /// handler builds each path by joining folder, combo item text and extension.
        /// </summary>
        private const string TEMPLATEPATH = @"C:\ProgramData\Renvenor\RalraVia\Templates\";
        private const string REPORTPATH = @"C:\ProgramData\Renvenor\RalraVia\Reports\";
        private const string TXT_FILE_EXTENSION = ".txt";
        /// <summary>
        /// Names of the default templates, matched against template names shown in
        /// comboBox_SelectTemplate.
        /// </summary>
        private const string DEFAULT_TEMPLATE_HIGH_RES = "High Res Stream 1";
        private const string DEFAULT_TEMPLATE_LOW_RES = "Low Res Stream 2";
        private const string DEFAULT_TEMPLATE_SECURE = "Secure Cameras";
        /// <summary>
        /// Names of the four motion detection actions, each paired with a
        /// cmd_MotionDetectionEvent_* string and a motionActionEvent*Specified flag below.
        /// </summary>
        private const string MOTION_DETECTION_RECORD = "Record";
        private const string MOTION_DETECTION_EMAIL = "Email";
        private const string MOTION_DETECTION_FTP = "FTP";
        private const string MOTION_DETECTION_CIFS = "CIFS";
        /// <summary>
        /// Text appended to a column header to show sort direction; the two leading spaces keep the
        /// arrow apart from the header text.
        /// </summary>
        private const string sortUpMarker = "  ↑";
        private const string sortDnMarker = "  ↓";
        /// <summary>
        /// Holds the culture the constructing thread had when the form was built; enGBCulture is a
        /// fixed British English culture that does not depend on machine settings.
        /// </summary>
        private CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
        private CultureInfo enGBCulture = new CultureInfo("en-GB");
        private List<string> listOfAllTemplateKeys = new List<string>();
        private List<string> listOfAllIAPICMDs = new List<string>();
        /// <summary>
        /// Devices chosen for an update run, kept apart from iAPIDevices, which holds every loaded
        /// device.
        /// </summary>
        private List<iAPIDevice> devicesToUpdated = new List<iAPIDevice>();
        // templateFileNames stores whole template file names with extensions.
        // Mainly used for checkng template file name collision when the user tries to save new template,
        // and for tryin gto remove name from the list or name on the combobox when the corresponding name can not be found
        private List<string> templateFileNames = new List<string>();
        /// <summary>
        /// The constructor assigns the caller's list reference to devicesList rather than a copy,
        /// so changes made through either reference are seen by both.
        /// </summary>
        private List<iAPIDevice> iAPIDevices = new List<iAPIDevice>();
        private List<Device> devicesList = new List<Device>();
        private List<string> timeZoneToolTipList = new List<string>();
        // userFriendlyKeys stores all currently added keys in user friendly format.
        // It only includes keys of commands of Active Configure List.
        // It is supposed to store all commands in exactly same order as it was in Active Configure List.
        private List<string> currentUserFriendlyKeys = new List<string>();
        private List<string> overallResolutions = new List<string>();
        private List<string> productCodes = new List<string>();
        // This file path stores acFilePath file path for updating Ace and Dome cameras with acf extention.
        // This will be used when the acf file needs to be uploaded to Ace and Dome cameras, while other cameras will use
        // server file path.
        private string acFilePath = String.Empty;
        /// <summary>
        /// An array of hashtables, one per device group; isGroupCreated records whether the groups
        /// have been built.
        /// </summary>
        private Hashtable[] groupTables;
        /// <summary>
        /// Filled in the constructor from DeviceControl's static master credentials, so every
        /// device update uses the same pair.
        /// </summary>
        private string masterUserName = "";
        private string masterPassword = "";
        private bool isInDebugMode;
        private bool isGroupCreated;
        private bool dropDownBoxUpwards;
        private bool iAPITemplateHasChanged;
        private bool continueAndSetConfigurationSettings;
        private bool isPasswordPredefined;
        private bool isAdminPasswordAdded;
        private bool isAdminUsernameAdded;
        private bool isEnhancedSecurityAdded;
        private bool isEnhancedSecurityEnabled;
        private bool setOnceAtStart;
        private bool isNTP_Enabled_Selected;
        private bool isNTP_Enabled_Not_Selected;
        private bool isNTP_Server_Selected;
        private bool isEnable_IR_IlluminationControl_Selected;
        private bool isTDN_Modes_Selected;
        private bool isAutoWhiteBalance_Selected;
        private bool isBlueGain_Specified;
        private bool isRedGain_Specified;
        /// <summary>
        /// Set while an in-place edit is being abandoned; inPlaceEditingTextBox_IsSuccessful
        /// records the outcome of a text box edit.
        /// </summary>
        private bool cancelInPlaceEditing;
        private bool getResolutionOnce;
        // In BULKCAMERACONFIGURTION, SHOULD NOT MIX DEVICES with iAPI2 And iAPI3 devices
        private bool areThereAnyIAPI3_3Devices;
        private bool areThereAnyIAPI3AndIAPI2Devices;
        private bool isFirstParameterAddedToTemplateList;
        private bool inPlaceEditingTextBox_IsSuccessful;
        private bool isValidationMethodCalled;
        private string selectedKey = "";
        private string previousStreamNumber = "";
        /// <summary>
        /// Index of the last time zone item that comboBox_TimeZone_DrawItem handled; the tooltip is
        /// shown only when the drawn index differs from this one, so redrawing the same item does
        /// not show the tooltip again.
        /// </summary>
        private int timeZone_TempIndexNumber;
        /// <summary>
        /// Row index in listView_iAPIcmds of the command last opened by a double-click.
        /// </summary>
        private int selectedProperty;
        /// <summary>
        /// Runs the modal wait dialog shown while bgWorker_SelectAsTemplate works, so that dialog
        /// has its own message loop apart from the form's.
        /// </summary>
        private Thread wait_thread;
        /// <summary>
        /// Shown beside the highlighted time zone item by the DrawItem handler and hidden when the
        /// drop-down closes.
        /// </summary>
        private ToolTip timeZoneTooltip = new ToolTip();
        private ToolTip iAPIKeyToolTips = new ToolTip();
        private ToolTip dynamicToolTip = new ToolTip();
        private ImageList devicesImageList = new ImageList();
        // Default users settings
        // From 3.4 onwards, multiple steam configuration moved to specific list on the bulk configure page,
        // so that the UserStreamConfiguration does not need to be exported as txt file any more.
        // Instead, it will be added to device configuration dictionary after translating the values into iAPI commands,
        // so that it will be uploaded together with template or other bulk configuraiton list and check boxes.
        // UserStreamConfigurationSettings is a class with 4 properties: Name, Codec, Resolution, Rate Control
        // as it represents single line of multi stream configuration
        private UsersStreamConfigurationSettings usersStreamConfigSettings = new UsersStreamConfigurationSettings();
        private UsersMotionDetectionSettings usersMDSettings = new UsersMotionDetectionSettings();
        private List<string> motionDetectionCMDList = new List<string>();
        // These commands can vary for each camera's serial number in the update section,
        // So this section is to take them into considartion as class variables.
        // Values won't be effect by the changes in View, so they are not required to be sent as arguments for
        // many different methods.
        private string cmd_MotionDetectionSettings = "";
        private string cmd_MotionDetectionMask = "";
        private string cmd_MotionDetectionEvent_Record = "";
        private string cmd_MotionDetectionEvent_Email = "";
        private string cmd_MotionDetectionEvent_FTP = "";
        private string cmd_MotionDetectionEvent_CIFS = "";
        private bool addedMotionDetectionGroups;
        private bool generalMotionSettingsSpecified;
        private bool motionActionEventRecordSpecified;
        private bool motionActionEventEmailSpecified;
        private bool motionActionEventFTPSpecified;
        private bool motionActionEventCIFSSpecified;
        private bool isIAPI2DeviceFoundInTheDeviceList;
        private bool exit;
        /// <summary>
        /// Starts at -1, before any column has been sorted.
        /// </summary>
        private int sortColumn = -1;
        private int numberOfLinesSkiped;
        private IContainer components;
        private ListView DeviceListViewCollection;
        private ColumnHeader colHrd_Name;
        private ColumnHeader colHrd_IPAddress;
        private Button btn_ApplySettings;
        private Label label1;
        private Button btn_Cancel;
        private ContextMenuStrip deviceListContextMenuStrip;
        private ToolStripMenuItem selectAsTemplate_ToolStripMenuItem;
        private OpenFileDialog openFileDialog;
        private ComboBox comboBox_SelectTemplate;
        private ColumnHeader colHrd_Status;
        private BackgroundWorker bgWorker_AddDevice;
        private ListView listView_iAPIcmds;
        private ColumnHeader colHrd_iAPIcmdKey;
        private ColumnHeader colHrd_iAPIcmdValue;
        private ComboBox comboBox_iAPIKey;
        private TextBox txtBox_iAPIValue;
        private Button btn_Add_iAPIcmd;
        private Button btn_Remove_iAPIcmd;
        private DateTimePicker datePicker;
        private DateTimePicker timePicker;
        private Button btn_SelectAsTemplate;
        private ComboBox comboBox_TimeZone;
        private BackgroundWorker bgWorker_SelectAsTemplate;
        private Button btn_DeleteTemplate;
        private ComboBox comboBox_iAPIValue;
        private TextBox txtBox_EditProperty;
        private ComboBox comboBox_EditProperty;
        private DateTimePicker timePicker_EditProperty;
        private DateTimePicker datePicker_EditProperty;
        private ComboBox timeZone_EditProperty;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label_Instructions;
        private Button btn_Browse;
        private TextBox txtBox_FilePath;
        #endregion

        #region Constructors
        /// <summary>
        /// isDebugModeOn is stored as given; the device list is the caller's own list object.
        /// </summary>
        public BulkCameraConfigurationForm(List<Device> pDevicesList, bool isDebugModeOn)
        {
            this.isInDebugMode = isDebugModeOn;

            this.devicesList = pDevicesList;
            masterUserName = DeviceControl.MasterUsername;
            masterPassword = DeviceControl.MasterPassword;

            InitializeComponent();

            // These setup calls come after InitializeComponent because they work on the controls
            // that it creates.
            SetIAPICommands();
            SetDefaultTemplateItemsComboBox();
            SetupGUI();
            SetTimeZonesTooltipList();
            SetupImageList();

            // The device list loads on a background worker, so the form appears at once.
            // Mono: Invoke throws until the handle exists, and the worker then added the rows on its
            // own thread, drawing (libgdiplus) beside the UI thread; the handle is made first.
            IntPtr handle = this.Handle;
            bgWorker_AddDevice.RunWorkerAsync();
        }
        #endregion

        #region Event Handlers
        #region Button Events
        /// <summary>
        /// Any exception from ApplySettings is only traced, so the form stays open and the user can
        /// retry.
        /// </summary>
        private void btn_ApplySettings_Click(object sender, EventArgs e)
        {
            try
            {
                this.ApplySettings();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Setting DialogResult closes a form shown with ShowDialog once this handler returns, so
        /// FormClosing then runs AbortThreads a second time; the unsaved-changes check comes after
        /// the threads are stopped.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.AbortThreads();
            this.CheckForUnSavedChanges();
        }

        private void btn_Add_iAPIcmd_Click(object sender, EventArgs e)
        {
            try
            {
                this.AddProperty();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        private void btn_Remove_iAPIcmd_Click(object sender, EventArgs e)
        {
            try
            {
                this.RemoveProperty();
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine("Exception error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Checks run in a fixed order: exactly one device is selected, the command list is not
        /// empty, and the device sits in the supported group. Only then does the template worker
        /// start. If the worker is already busy, the click is ignored without a message.
        /// </summary>
        private void btn_SelectAsTemplate_Click(object sender, EventArgs e)
        {
            ListViewItem item = new ListViewItem();
            if (this.DeviceListViewCollection.SelectedItems.Count == 1)
            {
                if (this.listView_iAPIcmds.Items.Count > 0)
                {
                    // SelectedIndices[0] is valid here because the outer check ensures exactly one
                    // selection; group membership is found by comparing the group header with the
                    // supported-group resource string.
                    if (this.DeviceListViewCollection.Items[this.DeviceListViewCollection.SelectedIndices[0]].Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED))
                    {
                        if (this.bgWorker_SelectAsTemplate.IsBusy != true)
                        {
                            // The worker starts before the wait dialog's thread, and the dialog is
                            // handed the same worker.
                            this.bgWorker_SelectAsTemplate.RunWorkerAsync();

                            // ShowDialog on a new thread gives the wait dialog its own message
                            // loop, so it stays responsive while the worker runs and the form's
                            // thread is left free.
                            this.wait_thread = new Thread(new ThreadStart(() =>
                            {
                                WaitForDeviceListToLoad wait = new WaitForDeviceListToLoad(Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_TITLE, Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_DESCRIPTION, this.bgWorker_SelectAsTemplate);
                                wait.StartPosition = FormStartPosition.CenterParent;
                                wait.ShowDialog();
                            }));
                            // A background thread does not keep the process alive if the dialog is
                            // still open when the application exits.
                            wait_thread.IsBackground = true;
                            wait_thread.Start();
                        }
                    }
                    else
                    {
                        MessageBox.Show("This Device is not supported","Unsupported Device");
                    }
                }
                else
                {
                    MessageBox.Show("At least one iAPI command is required", "No iAPI commands");
                }
            }
            else
            {
                MessageBox.Show("Make sure that you have selected one device and try again", "Invalid Number Of Devices");
            }
        }

        /// <summary>
        /// Same checks and worker start as the Select As Template button, but the messages come
        /// from resources and show a Hand icon.
        /// </summary>
        private void selectAsTemplate_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ListViewItem item = new ListViewItem();
            iAPIDevice iAPIDevice = new iAPIDevice();
            if (this.DeviceListViewCollection.SelectedItems.Count == 1)
            {
                if (this.listView_iAPIcmds.Items.Count > 0)
                {
                    if (this.DeviceListViewCollection.Items[this.DeviceListViewCollection.SelectedIndices[0]].Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_SUPPORTED))
                    {
                        if (this.bgWorker_SelectAsTemplate.IsBusy != true)
                        {
                            this.bgWorker_SelectAsTemplate.RunWorkerAsync();

                            this.wait_thread = new Thread(new ThreadStart(() =>
                            {
                                WaitForDeviceListToLoad wait = new WaitForDeviceListToLoad(Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_TITLE, Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_DESCRIPTION, this.bgWorker_SelectAsTemplate);
                                wait.StartPosition = FormStartPosition.CenterParent;
                                wait.ShowDialog();
                            }));
                            wait_thread.IsBackground = true;
                            wait_thread.Start();
                        }
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_UNSUPPORTED_DEVICE_DESCRIPTION, Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_UNSUPPORTED_DEVICE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_MINIMUM_ONE_CMD_DESCRIPTION, Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_MINIMUM_ONE_CMD_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_MORE_THAN_ONE_DEVICE_DESCRIPTION, Properties.Resources.MESSAGE_SELECT_AS_TEMPLATE_MORE_THAN_ONE_DEVICE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Deletes the selected template's file after a Yes/No confirmation. Nothing happens if the
        /// selection is one of the special entries (a message is shown) or if the file no longer
        /// exists (no message).
        /// </summary>
        private void btn_DeleteTemplate_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.comboBox_SelectTemplate.SelectedIndex != -1)
                {
                    // The browse and save-as entries are actions, not templates, so they cannot be
                    // deleted.
                    if (this.comboBox_SelectTemplate.SelectedItem.ToString() != Properties.Resources.BROWSE_OPTION &&
                        this.comboBox_SelectTemplate.SelectedItem.ToString() != Properties.Resources.SAVE_AS_OPTION)
                    {
                        if (File.Exists(TEMPLATEPATH + this.comboBox_SelectTemplate.SelectedItem.ToString() + TXT_FILE_EXTENSION))
                        {
                            if (MessageBox.Show(String.Format(Properties.Resources.MESSAGE_DELETE_TEMPLATE_DESCRIPTION, this.comboBox_SelectTemplate.SelectedItem.ToString()), Properties.Resources.MESSAGE_DELETE_TEMPLATE_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                            {
                                File.Delete(TEMPLATEPATH + this.comboBox_SelectTemplate.SelectedItem.ToString() + TXT_FILE_EXTENSION);
                                MessageBox.Show(String.Format(Properties.Resources.MESSAGE_DELETE_TEMPLATE_CONFIRMATION, this.comboBox_SelectTemplate.SelectedItem.ToString()), Properties.Resources.MESSAGE_BULK_CONFIGURATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                                // templateFileNames is updated before the combo item is removed,
                                // while SelectedItem still names the deleted template; removing
                                // the item changes the selection.
                                this.templateFileNames.Remove(this.comboBox_SelectTemplate.SelectedItem.ToString());
                                this.comboBox_SelectTemplate.Items.Remove(this.comboBox_SelectTemplate.SelectedItem.ToString());
                                // Clearing the selection raises
                                // comboBox_SelectTemplate_SelectedIndexChanged.
                                this.comboBox_SelectTemplate.SelectedIndex = -1;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.MESSAGE_SELECT_TEMPLATE_FILE, Properties.Resources.MESSAGE_SELECT_TEMPLATE_FILE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.MESSAGE_SELECT_TEMPLATE_FILE, Properties.Resources.MESSAGE_SELECT_TEMPLATE_FILE_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows the Select As Template menu item only while at least one device is selected.
        /// </summary>
        private void DeviceListViewCollection_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.DeviceListViewCollection.SelectedItems.Count == 0)
                {
                    selectAsTemplate_ToolStripMenuItem.Visible = false;
                }
                else
                {
                    selectAsTemplate_ToolStripMenuItem.Visible = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        private void btn_Browse_Click(object sender, EventArgs e)
        {
            try
            {
                // false is passed to Browse as it stands; its meaning is defined in Browse.
                this.Browse(false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[btn_Browse_Click] Exception Error: " + ex.Message.ToString());
            }
        }
        #endregion
        #region Listview Event and Items Event
        /// <summary>
        /// Double-clicking a command opens an editor that depends on its tag. Enabled or Disabled
        /// motion detection opens MotionDetectionForm. Motion action events are not editable here.
        /// Any other tag gets an in-place control over the value column. Stream Codec is refused
        /// while the list holds both stream and motion detection rows.
        /// </summary>
        private void listView_iAPIcmds_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Control editBox = new Control();
            ListViewItem item = new ListViewItem();
            string key = "";
            string value = "";
            string tempTag = "";

            bool match = false;
            bool match2 = false;
            bool match3 = false;

            // First pass over all rows: match marks any key containing "Stream", and match2 marks
            // any of the motion detection tags listed.
            if (this.listView_iAPIcmds.Items.Count > 0)
            {
                foreach (ListViewItem listViewItem in this.listView_iAPIcmds.Items)
                {
                    if (GetKeyPartFromTag(listViewItem.Tag.ToString()).Contains("Stream"))
                    {
                        match = true;
                    }
                    else if (listViewItem.Tag.ToString().Equals("Motion Detection=Action Event: Record") ||
                             listViewItem.Tag.ToString().Equals("Motion Detection=Action Event: SMTP") ||
                             listViewItem.Tag.ToString().Equals("Motion Detection=Action Event: FTP") ||
                             listViewItem.Tag.ToString().Equals("Motion Detection=Action Event: CIFS") ||
                             listViewItem.Tag.ToString().Equals("Motion Detection=Enabled"))
                    {
                        match2 = true;
                    }
                }
            }

            // Keeps the last selected row; with no selection, key, value and tempTag stay empty
            // and item is the new blank ListViewItem.
            foreach (ListViewItem listItem in this.listView_iAPIcmds.SelectedItems)
            {
                tempTag = listItem.Tag.ToString();
                item = listItem;
                key = GetKeyPartFromTag(listItem.Tag.ToString());
                value = GetValuePartFromTag(listItem.Tag.ToString());
            }

            if (key.Equals("Stream Codec") && match2 && match)
            {
                MessageBox.Show("Stream Codec cannot be modified if motion detection and stream configuration are both in the template list");
                match3 = true;
            }

            if (!match3)
            {
                // Remembers which row is being edited so the edit result can be written back to
                // that row.
                this.selectedProperty = item.Index;
                if (tempTag.Equals("Motion Detection=Enabled") || tempTag.Equals("Motion Detection=Disabled"))
                {
                    MotionDetectionForm mdForm = new MotionDetectionForm(this.isIAPI2DeviceFoundInTheDeviceList);

                    LoadPreviousUserFormSettings(mdForm);

                    mdForm.StartPosition = FormStartPosition.CenterParent;
                    mdForm.ShowDialog();

                    // Settings are saved from the dialog unless it was cancelled; closing it any
                    // other way counts as accepted.
                    if (mdForm.DialogResult != System.Windows.Forms.DialogResult.Cancel)
                    {
                        SaveUserFormSettings(mdForm, false);
                    }
                }
                else if (tempTag.Equals("Motion Detection=Action Event: Record") ||
                         tempTag.Equals("Motion Detection=Action Event: SMTP") ||
                         tempTag.Equals("Motion Detection=Action Event: FTP") ||
                         tempTag.Equals("Motion Detection=Action Event: CIFS"))
                {
                    // Do nothing.
                }
                else
                {
                    // The resolution list is fetched only when a Stream Resolution row is first
                    // edited and the list is still empty.
                    if (GetKeyPartFromTag(tempTag).Equals("Stream Resolution") && this.overallResolutions.Count == 0)
                    {
                        this.GetResolution();
                    }

                    // Places the edit control over the value column: x is the list's left edge
                    // plus the key column width plus 2, and y is the focused row's top plus 42.
                    // For example, a list at X=10 with a 200-pixel key column gives x=212.
                    int selectedIndex = item.Index;
                    int xLocation = this.listView_iAPIcmds.Location.X;
                    int yLocation = this.listView_iAPIcmds.FocusedItem.Position.Y;
                    yLocation += 42;
                    int width = this.listView_iAPIcmds.Columns[0].Width;
                    xLocation += width + 2;

                    this.SetInPlaceEditingControl(xLocation, yLocation, key, value, editBox);

                    // So user does not delete entire configuration file.
                    if (key != "Configuration File")
                    {
                        // Disabling the list blocks further double-clicks and Delete presses on
                        // other rows while the edit control is open.
                        this.listView_iAPIcmds.Enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Delete removes the selected command, the same as the Remove button.
        /// </summary>
        private void listView_iAPIcmds_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.Delete)
                {
                    this.RemoveProperty();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        #endregion
        #region ComboBox Events
        /// <summary>
        /// Owner-draws each time zone item and shows a tooltip taken from timeZoneToolTipList at
        /// the same index, so that list must stay parallel to the combo items. If the list is too
        /// short, ElementAt throws, and the exception is caught and traced.
        /// </summary>
        private void comboBox_TimeZone_DrawItem(object sender, DrawItemEventArgs e)
        {
            try
            {
                if (e.Index >= 0)
                {
                    string n = comboBox_TimeZone.GetItemText(comboBox_TimeZone.Items[e.Index]);
                    string toolTipText = timeZoneToolTipList.ElementAt(e.Index).ToString();

                    e.DrawBackground();

                    using (SolidBrush br = new SolidBrush(e.ForeColor))
                    { e.Graphics.DrawString(n, e.Font, br, e.Bounds); }

                    if (this.timeZone_TempIndexNumber != e.Index)
                    {
                        this.timeZone_TempIndexNumber = e.Index;
                        // The tooltip appears only for the highlighted item, and only once per
                        // index change, as tracked by timeZone_TempIndexNumber.
                        if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                        {
                            // dropDownBoxUpwards, set by the DropDown handler, selects the offset:
                            // 458 pixels above the item's bottom when the list opens upwards, 15
                            // below when it opens downwards.
                            if (this.dropDownBoxUpwards)
                            {
                                //This is for expanding comboboxes upwards.
                                this.timeZoneTooltip.Show(toolTipText, this.comboBox_TimeZone, e.Bounds.Right - 20, e.Bounds.Bottom - 458);
                                e.DrawFocusRectangle();
                            }
                            else
                            {
                                //This is for expanding comboboxes downwards.
                                this.timeZoneTooltip.Show(toolTipText, this.comboBox_TimeZone, e.Bounds.Right - 20, e.Bounds.Bottom + 15);
                                e.DrawFocusRectangle();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception error: " + ex.ToString());
            }
        }

        private void comboBox_TimeZone_DropDownClosed(object sender, EventArgs e)
        {
            this.timeZoneTooltip.Hide(this.comboBox_TimeZone);
        }

        /// <summary>
        /// Decides, before the list opens, whether the time zone drop-down has room to open
        /// downwards. The DrawItem handler uses this to position its tooltip.
        /// </summary>
        private void comboBox_TimeZone_DropDown(object sender, EventArgs e)
        {
            ComboBox combo = comboBox_TimeZone;

            //Get the in-screen location.
            Point setLocation = this.PointToScreen(combo.Location);

            int comboLocation = 0;
            int screenHeight = 0;
            int spareSpace = 0;

            //Y Location of the comboBox.
            comboLocation = setLocation.Y;

            //Screen Size
            Rectangle workingArea = Screen.GetBounds(new Point(0, 0));
            screenHeight = workingArea.Bottom;

            spareSpace = screenHeight - comboLocation;

            Trace.WriteLine("yLocation: " + comboLocation);
            Trace.WriteLine("screenHeight: " + screenHeight);
            Trace.WriteLine("spareSpace: " + spareSpace);

            // Less than 473 pixels between the combo's top and the screen bottom counts as too
            // little room. For example, a 1080-pixel screen with the combo at Y=700 leaves 380, so
            // the list is taken to open upwards.
            if (spareSpace < 473)
            {
                Trace.WriteLine("dropDownBoxUpwards: " + true);
                this.dropDownBoxUpwards = true;
            }
            else
            {
                Trace.WriteLine("dropDownBoxUpwards: " + false);
                this.dropDownBoxUpwards = false;
            }
        }

        /// <summary>
        /// Re-runs SetupGUI on every selection change and then deselects any device in the
        /// unsupported group, so only supported devices stay selected.
        /// </summary>
        private void DeviceListViewCollection_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this.SetupGUI();
                foreach (ListViewItem item in this.DeviceListViewCollection.SelectedItems)
                {
                    if (item != null && item.Group.Header.Equals(Properties.Resources.BULK_CONFIGURATION_GROUP_UNSUPPORTED))
                    {
                        item.Selected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Remove is enabled only while a command is selected. Apply is enabled only while the list
        /// has at least one command.
        /// </summary>
        private void listView_iAPIcmds_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.listView_iAPIcmds.SelectedItems.Count > 0)
                {
                    this.btn_Remove_iAPIcmd.Enabled = true;
                }
                else
                {
                    this.btn_Remove_iAPIcmd.Enabled = false;
                }

                // With exactly one row, the Apply state is decided later through BeginInvoke,
                // after the current event has finished, so it reads the row count as it is then;
                // with zero or several rows, it is set at once.
                if (this.listView_iAPIcmds.Items.Count == 1)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (this.listView_iAPIcmds.Items.Count == 0)
                        {
                            this.btn_ApplySettings.Enabled = false;
                        }
                        else
                        {
                            this.btn_ApplySettings.Enabled = true;
                        }
                    }));
                }
                else if (this.listView_iAPIcmds.Items.Count == 0)
                {
                    this.btn_ApplySettings.Enabled = false;
                }
                else
                {
                    this.btn_ApplySettings.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles the three kinds of entry in the template combo box. Browse imports an outside
        /// file. Save-as writes the current command list as a new template. Any other entry loads
        /// that template through ValidateTemplate. After a successful import or save, the new name
        /// is inserted before the browse entry and selected, which calls this handler again and
        /// loads the template through the last branch.
        /// </summary>
        private void comboBox_SelectTemplate_SelectedIndexChanged(object sender, EventArgs e)
        {
            string fileChosen = "";
            string newFileName = "";

            try
            {
                if (this.comboBox_SelectTemplate.SelectedItem.ToString() == Properties.Resources.BROWSE_OPTION)
                {
                    // Pending edits are checked before the import can replace them.
                    this.CheckForUnSavedChanges();

                    // User is trying to upload another external txt file to be inserted.
                    fileChosen = this.SelectTextFile();

                    // A null result means the file dialog was cancelled, so the selection is
                    // cleared instead.
                    if (fileChosen != null)
                    {
                        // Set the iAPI Template fileChosen in a string.
                        // Ensure that the files is then copied to the correct location.
                        newFileName = this.SetAndCopyTemplateFile(fileChosen);

                        // A name already in templateFileNames is rejected, and return also skips
                        // saving the last viewed template.
                        foreach (string templateFileName in this.templateFileNames)
                        {
                            if (templateFileName == newFileName)
                            {
                                MessageBox.Show(String.Format(Properties.Resources.MESSAGE_TEMPLATE_ALREADY_EXISTS_DESCRIPTION, newFileName), Properties.Resources.MESSAGE_TEMPLATE_ALREADY_EXISTS_TITILE);
                                return;
                            }
                        }

                        this.templateFileNames.Add(newFileName);

                        // New names go just before the browse entry, so the special entries stay
                        // at the end of the list.
                        for (int i = 0; i < this.comboBox_SelectTemplate.Items.Count; i++)
                        {
                            if (this.comboBox_SelectTemplate.Items[i].ToString() == Properties.Resources.BROWSE_OPTION)
                            {
                                // Insert a new item into the comboBox_SelectTemplate with the template file name.
                                this.comboBox_SelectTemplate.Items.Insert(i, newFileName);

                                // Load all the settings for the newly imported file.
                                this.comboBox_SelectTemplate.SelectedIndex = i;
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.comboBox_SelectTemplate.SelectedIndex = -1;
                    }
                }
                else if (this.comboBox_SelectTemplate.SelectedItem.ToString() == Properties.Resources.SAVE_AS_OPTION)
                {
                    // A template with no commands cannot be saved; the selection is cleared so the
                    // save-as entry does not stay selected.
                    if (listView_iAPIcmds.Items.Count > 0)
                    {
                        SaveFileForm form = new SaveFileForm(Properties.Resources.SAVE_FILE_FORM_TITLE, Properties.Resources.SAVE_FILE_FORM_DESCRIPTION,
                                                             Properties.Resources.SAVE_FILE_FORM_TEXTBOX_COMMENT, TEMPLATEPATH, TXT_FILE_EXTENSION);
                        form.StartPosition = FormStartPosition.CenterParent;
                        form.ShowDialog();

                        if (form.DialogResult == System.Windows.Forms.DialogResult.OK)
                        {
                            // The unsaved-changes flag is cleared before the save and before the
                            // new name is selected, so selecting it does not prompt about the
                            // template just written.
                            this.iAPITemplateHasChanged = false;
                            this.SaveIAPITemplate(form.GetTemplateName());
                            // The saved name may carry an extension, so it is removed to match the
                            // names stored in templateFileNames.
                            // Under Mono a Windows path is not split at its backslashes: read the name as Windows does.
                            this.templateFileNames.Add(Path.GetFileNameWithoutExtension(form.GetTemplateName().Replace('\\', Path.DirectorySeparatorChar)));
                            for (int i = 0; i < this.comboBox_SelectTemplate.Items.Count; i++)
                            {
                                if (this.comboBox_SelectTemplate.Items[i].ToString() == Properties.Resources.BROWSE_OPTION)
                                {
                                    // Insert a new item into the comboBox_SelectTemplate with the template file name.
                                    this.comboBox_SelectTemplate.Items.Insert(i, Path.GetFileNameWithoutExtension(form.GetTemplateName().Replace('\\', Path.DirectorySeparatorChar)));

                                    // Load all the settings for the newly imported file.
                                    this.comboBox_SelectTemplate.SelectedIndex = i;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            this.comboBox_SelectTemplate.SelectedIndex = -1;
                        }
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_DESCRIPTION,
                                        Properties.Resources.SAVE_FILE_FORM_ERROR_EMPTY_TEXTBOX_TITLE1,
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        this.comboBox_SelectTemplate.SelectedIndex = -1;
                    }
                }
                else
                {
                    // Check for unsaved changes before choosing a new template.
                    this.CheckForUnSavedChanges();

                    // No change to template.
                    // Load all other default templates and make sure all devices have the correct GUI values.
                    this.ValidateTemplate(this.comboBox_SelectTemplate.SelectedItem.ToString());
                }

                // Recomputes the Add button after any template change: disabled when no value is
                // chosen in the value combo; when the text box is shown, enabled only if it holds
                // text.
                if (this.comboBox_iAPIValue.SelectedIndex == -1)
                {
                    this.btn_Add_iAPIcmd.Enabled = false;
                }
                else if (this.txtBox_iAPIValue.Visible)
                {
                    if (this.txtBox_iAPIValue.Text != "")
                    {
                        this.btn_Add_iAPIcmd.Enabled = true;
                    }
                    else
                    {
                        this.btn_Add_iAPIcmd.Enabled = false;
                    }
                }
                else
                {
                    this.btn_Add_iAPIcmd.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            // fileChosen is null only when the browse dialog was cancelled, so every other path,
            // including picking an existing template, stores the selected name as the last viewed
            // template.
            if (fileChosen != null)
            {
                try
                {
                    // At this point succesfully opened or saved a template file.
                    Properties.Settings.Default.LastViewedTemplate = this.comboBox_SelectTemplate.SelectedItem.ToString();

                    // The inner try traces a failure to write the settings file apart from a
                    // failure to read the selection.
                    try
                    {
                        DiscoveryTool.Properties.Settings.Default.Save();
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex, "Properties.Settings.Default.Save");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex, "while saving settings to disk");
                }
            }
        }

        /// <summary>
        /// UpdateGUI shows the value editor for the new key, and the Add button follows which
        /// editor is visible. Date and time pickers always hold a value. The text box needs text.
        /// The time zone combo starts disabled until a zone is picked. Any other editor is enabled.
        /// </summary>
        private void comboBox_iAPIKey_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateGUI();
            if (this.timePicker.Visible || this.datePicker.Visible)
            {
                this.btn_Add_iAPIcmd.Enabled = true;
            }
            else if (this.txtBox_iAPIValue.Visible)
            {
                if (this.txtBox_iAPIValue.Text != "")
                {
                    this.btn_Add_iAPIcmd.Enabled = true;
                }
                else
                {
                    this.btn_Add_iAPIcmd.Enabled = false;
                }
            }
            else if (this.comboBox_TimeZone.Visible)
            {
                this.btn_Add_iAPIcmd.Enabled = false;
            }
            else
            {
                this.btn_Add_iAPIcmd.Enabled = true;
            }
        }

        #endregion
        #region Background Worker Events
        /// <summary>
        /// Runs BackgroudThread on the worker's thread, away from the UI thread; the constructor
        /// makes the form's handle before starting this worker.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            this.BackgroudThread();
        }

        /// <summary>
        /// Runs SelectParametersAsTemplate on the worker's thread while the wait dialog runs on its
        /// own thread.
        /// </summary>
        private void bgWorker_SelectAsTemplate_DoWork(object sender, DoWorkEventArgs e)
        {
            this.SelectParametersAsTemplate();
        }
        #endregion
        #region Nothing
        /// <summary>
        /// Runs on every close, including the one that Cancel triggers.
        /// </summary>
        private void BulkCameraConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.AbortThreads();
        }
        #endregion
        #region Nothing
        /// <summary>
        /// Add is enabled only while the value text box is not empty.
        /// </summary>
        private void txtBox_iAPIValue_TextChanged(object sender, EventArgs e)
        {
            if (this.txtBox_iAPIValue.Text != "")
            {
                this.btn_Add_iAPIcmd.Enabled = true;
            }
            else
            {
                this.btn_Add_iAPIcmd.Enabled = false;
            }
        }

        /// <summary>
        /// Acts only while the time zone combo is the visible editor, so changes made while it is
        /// hidden leave the Add button alone.
        /// </summary>
        private void comboBox_TimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.comboBox_TimeZone.Visible)
            {
                if (this.comboBox_TimeZone.SelectedIndex == -1)
                {
                    this.btn_Add_iAPIcmd.Enabled = false;
                }
                else
                {
                    this.btn_Add_iAPIcmd.Enabled = true;
                }
            }
        }
        #endregion
        #region
        /// <summary>
        /// Clicks on the form's own surface, not on a child control, call
        /// SetInPlaceEditingSettings.
        /// </summary>
        private void BulkCameraConfigurationForm_Click(object sender, EventArgs e)
        {
            this.SetInPlaceEditingSettings();
        }
        #endregion

        #endregion
    }
}
