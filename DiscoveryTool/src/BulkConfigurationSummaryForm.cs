/*
 * Sends each device its own list of configuration commands over HTTP, shows each device's progress
 * as a row in a list view, and builds detailed txt or csv reports afterwards. The constructor
 * reorders the command lists and starts a BackgroundWorker. That worker adds one row per device
 * and starts one thread per device; each thread runs RunHttpRequest, which handles enhanced
 * security and then passes the list to QueryDevices to send the commands and update the row on the
 * UI thread. A timer compares finished runs with the device count to close the waiting dialog and
 * re-enable the controls. Per-device state lives in form fields, so deviceLock makes the device
 * threads take turns.
 */
using TORLEVO.Enterprise;
using DiscoveryTool.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace DiscoveryTool
{
    public partial class BulkConfigurationSummaryForm : Form
    {

        /// <summary>
        /// Set by UpdateDeviceCredentialInfo whenever a password or enhanced security change is
        /// counted, and read by SummaryForm_FormClosing to warn the user. Nothing clears it again,
        /// so a change on any one device is enough to trigger the warning when the form closes.
        /// </summary>
        bool passwordChangeDetected = false;
        /// <summary>
        /// The new admin password from the most recent password command. ConvertValueParameter or
        /// SetEnhancedSecuritySettings sets it, and UpdateDeviceCredentialInfo reads it to choose
        /// the device's credential type and icon. It belongs to the form, not to a device, so it
        /// keeps its value from one device to the next until another password command replaces it.
        /// </summary>
        string newAdminPassword = "";
        /// <summary>
        /// A static counting semaphore. RunHttpRequest waits on it after taking deviceLock and
        /// releases it in its finally block, before it releases the lock.
        /// </summary>
        private static SemaphoreSlim mSem = new SemaphoreSlim(5);
        /// <summary>
        /// Held by a device worker for its whole RunHttpRequest: the fields it uses (credentials,
        /// motion detection counters, SD card state, result lists) are the form's, so one device of
        /// this form runs at a time.
        /// </summary>
        readonly object deviceLock = new object();
        /// <summary>
        /// Passed to every HTTP request made for the current device. RunHttpRequest clears it for
        /// each device, and SetEnhancedSecuritySettings sets it only after enhanced security has
        /// been enabled. The enhanced security requests themselves are therefore made with it
        /// false.
        /// </summary>
        bool forceDigestAuth = false;

        /// <summary>
        /// The new credentials that SetEnhancedSecuritySettings stores on success.
        /// GetCorrectCredentails returns them only while both isEnhancedSecurityFound and
        /// isEnhancedSecuritySuccessful are true.
        /// </summary>
        string enhancedSecurityCred_Username = "";
        string enhancedSecurityCred_Password = "";
        /// <summary>
        /// RunHttpRequest resets both flags for each device. QueryDevices turns them into the
        /// synthetic Enhanced Security Mode command that is counted in the device's result.
        /// </summary>
        bool isEnhancedSecuritySuccessful = false;
        bool isEnhancedSecurityFound = false;

        /// <summary>
        /// Created inside the callback that BgWorkCheck posts to the UI thread, and closed by
        /// timer1_Tick. It stays null until that callback has run.
        /// </summary>
        WaitForDeviceListToLoad waitForDeviceToLoad;

        /// <summary>
        /// Devices whose Security.SessionAuthentication command succeeded; their Authentication
        /// property has already been switched. GetDevicesToUpdate hands this list to the caller. A
        /// device is added once for each successful command of that kind, so it can appear more
        /// than once.
        /// </summary>
        List<iAPIDevice> devicesToUpdated = new List<iAPIDevice>();
        /// <summary>
        /// One "address=version" entry per supported device, for example "address=iAPI2", filled by
        /// PopulateIAPIVersionList. The report builders split each entry at its first "=" to find a
        /// device's version from its address.
        /// </summary>
        List<string> iAPIVersionList = new List<string>();

        /// <summary>
        /// DownloadDeatiledReport appends one list per matched row on every call, and
        /// SaveAsTxtFormat and SaveAsCSVFormat read entry i for list row i. Each detailed list is
        /// flat, with three strings per command. Each less detailed list holds the address, name
        /// and result text in that order.
        /// </summary>
        List<List<string>> save_DetailedReport = new List<List<string>>();
        List<List<string>> save_LessDetailedReport = new List<List<string>>();

        /// <summary>
        /// One DetailedResult per device whose QueryDevices run got past its final row update.
        /// Worker threads add to it while holding deviceLock, and the UI handlers search it by IP
        /// address.
        /// </summary>
        List<DetailedResult> detailedResultList = new List<DetailedResult>();

        /// <summary>
        /// Both lists are the caller's own instances, assigned in the constructor. The supported
        /// list drives the rows, the threads and iAPIVersionList. The unsupported list appears only
        /// at the end of the reports.
        /// </summary>
        List<iAPIDevice> supportedDeviceList = new List<iAPIDevice>();
        List<iAPIDevice> notSupportedDeviceList = new List<iAPIDevice>();

        /// <summary>
        /// One command list per supported device, in the same order as supportedDeviceList, after
        /// OrderIAPIsCmds has reordered them. AddNewDeviceToViewList hands each inner list itself,
        /// not a copy, to a device thread. RunHttpRequest and QueryDevices then add and remove
        /// commands in that same list.
        /// </summary>
        List<List<string>> iAPICommandList = new List<List<string>>();

        /// <summary>
        /// Written by SetMotionDetectionSettingsViaAPI for iAPI3 devices only, and read by the
        /// report builders for the main Motion Detection line. It belongs to the form, so at report
        /// time it holds the value left by the last iAPI3 group that was sent, whichever device
        /// that was.
        /// </summary>
        bool isMotionDetectionEnabled = false;
        /// <summary>
        /// currentThreadNumber counts finished device runs and numberOfThreads is the number of
        /// runs expected; timer1_Tick compares the two for exact equality.
        /// </summary>
        int currentThreadNumber = 0;
        int numberOfThreads = 0;

        /// <summary>
        /// Position in iAPICommandList for the device being started. AddNewDeviceToViewList
        /// advances it for every entry of supportedDeviceList, null entries included, so devices
        /// and command lists stay paired by position.
        /// </summary>
        int index = 0;
        /// <summary>
        /// numberOfActionEvents counts "Motion Detection" commands and currentMotionDetectionLoop
        /// counts those handled. QueryDevices resets both for each device.
        /// </summary>
        int numberOfActionEvents = 0;
        int currentMotionDetectionLoop = 0;
        /// <summary>
        /// Counts calls to ConvertBoolToSucessOrFailureString, whichever result they convert. The
        /// two SaveAs methods reset it to zero.
        /// </summary>
        int indexNum = 0;

        /// <summary>
        /// checkIfSDCardExists covers one SetMotionDetectionSettingsViaAPI call. trickleStorCheck
        /// is set after a device's first DevStatus read for Record commands, and cleared for each
        /// device and whenever isSDCardAvailable is cleared.
        /// </summary>
        bool checkIfSDCardExists = false;
        /// <summary>
        /// isSDCardAvailable is a form field and is also passed to every
        /// BulkConfigurationDetailedReportForm the form creates. Those forms therefore see its
        /// value at the moment they are created, not a value kept per device.
        /// </summary>
        bool isSDCardAvailable = false;
        bool trickleStorCheck = false;

        /// <summary>
        /// The file that QueryDevices uploads for System.Config commands on Insight cameras.
        /// </summary>
        string acFilePath = string.Empty;

        /// <summary>
        /// Every Motion Detection group string that QueryDevices handled, for all devices, in
        /// sending order. The report builders scan it for the group that matches a report line.
        /// </summary>
        List<string> motionDetectionExpandedPropertyList = new List<string>();
        List<string> listOfIPAddressesOnlyIAPI3Devices = new List<string>();

        /// <summary>
        /// NUMBEROFCOLUMNS is the stride of the flat detailed report list (name, value and
        /// description per command), not the list view's column count. The list view uses the four
        /// indexes below, and RESULTCOLUMNINDEX is the fourth sub-item.
        /// </summary>
        const int NUMBEROFCOLUMNS = 3;
        const int STATUSCOLUMNINDEX = 0;
        const int IPADDRESSCOLUMNINDEX = 1;
        const int NAMECOLUMNINDEX = 2;
        const int RESULTCOLUMNINDEX = 3;

        /// <summary>
        /// The bool[2] results of the non-SMTP commands of one motion detection group. It is
        /// cleared at the start of each SetMotionDetectionSettingsViaAPI call and checked by
        /// ApproveResults.
        /// </summary>
        List<bool[]> resultsBackup = new List<bool[]>();
        /// <summary>
        /// One entry per device address. Each entry collects the per-command results of that
        /// device's motion detection groups in sending order, and the report builders read them
        /// back in that same order.
        /// </summary>
        List<MotionDetectionExpandedProperty> motionDetectionExpandedPropertyListResults = new List<MotionDetectionExpandedProperty>();

        /// <summary>
        /// Copied from DeviceControl once, in the constructor. GetCorrectCredentails returns them
        /// for devices with master or unknown credentials.
        /// </summary>
        string masterPassword = "";
        string masterUserName = "";

        /// <summary>
        /// These break lines frame each device block and the unsupported-device section of the txt
        /// report.
        /// </summary>
        const string BREAKLINE = "--------------------------------------------------------------------------------------------------------------------------------";
        const string BREAKLINE_UNSUPPORTEDDEVICES = "----------------------------------------------------------------";
        const string BREAKLINE_UNSUPPORTEDDEVICES_COMMENT = "-----------------";
        /// <summary>
        /// Placeholder for the CIFS domain value. When a group's third CIFS value equals it, no
        /// Cifs.Domain command is sent and no domain line is reported.
        /// </summary>
        const string IGNOREDVALUE = "IGNORE_THIS";

        /// <summary>
        /// Each flag is set when its group is the first action event group in a device's command
        /// list, and QueryDevices resets all four for each device. The iAPI2 conversion and the
        /// iAPI2 reports emit the matching Motion.*Rec command or action line only when the flag
        /// for that group is set.
        /// </summary>
        bool actionEventRecord = false;
        bool actionEventEmail = false;
        bool actionEventFTP = false;
        bool actionEventCIFS = false;
        /// <summary>
        /// The fault action number chosen by the iAPI3 Motion Detection=Enabled conversion, taken
        /// from the last character of its third value. Later iAPI3 action event groups and the
        /// disable pass build their Action.{n}.* names from it, so the Enabled group must be
        /// converted before them for the number to apply.
        /// </summary>
        string faultActionSelected = "";
        /// <summary>
        /// A slot becomes "1" when a group of that kind is converted for the current device. The
        /// disable pass in SetMotionDetectionSettingsViaAPI sends a disabling command for each slot
        /// still at "0".
        /// </summary>
        string[] enabledActionEvents = { "0", "0", "0", "0" }; //in order: Action Event: Record, SMTP, FTP, CIFS

        /// <summary>
        /// Passed to each iAPICommandsConversion the form builds, for friendly names and value
        /// translation.
        /// </summary>
        UsersStreamConfigurationSettings streamConfigurationSettings = new UsersStreamConfigurationSettings();

        /// <summary>
        /// Returned by GetCorrectCredentails for default credentials and for any credential type it
        /// does not list. UpdateDeviceCredentialInfo compares new passwords against the same
        /// default text.
        /// </summary>
        const string DEFAULT_CREDENTIALS_USERNAME = "admin";
        const string DEFAULT_CREDENTIALS_PASSWORD = "admin";

        #region public methods

        /// <summary>
        /// The order of the steps matters. The command lists are reordered before the worker starts
        /// reading them, and the window handle must exist before the worker's first Invoke. The
        /// worker runs on another thread while this constructor continues, so the waiting dialog is
        /// posted rather than shown, and the timer takes over once the constructor returns.
        /// </summary>
        public BulkConfigurationSummaryForm(List<iAPIDevice> _notSelectedDeviceList, List<iAPIDevice> _deviceList, List<List<string>> _iAPICommands, UsersStreamConfigurationSettings usersStreamConfigSettings, string filePath)
        {                                          
            InitializeComponent();
            // Stored by reference. SaveAsCSVFormat later replaces commas in the names of devices
            // in notSupportedDeviceList, and the caller sees those changes.
            supportedDeviceList = _deviceList;
            notSupportedDeviceList = _notSelectedDeviceList;
            streamConfigurationSettings = usersStreamConfigSettings;
            acFilePath = filePath;       
            // Read only once, so later changes to DeviceControl's master credentials do not reach
            // this form.
            masterUserName = DeviceControl.MasterUsername;
            masterPassword = DeviceControl.MasterPassword;
            // Must run before RunWorkerAsync, because AddNewDeviceToViewList reads iAPICommandList
            // by index.
            OrderIAPIsCmds(_iAPICommands);            
            // No row is selected yet, so this leaves the display button disabled until a selection
            // exists.
            SetGUI();
            // Builds the address=version list that the report builders use; it depends only on
            // supportedDeviceList.
            PopulateIAPIVersionList();
            // Mono: Invoke works only once the handle exists.
            IntPtr handle = this.Handle;
            // DoWork runs AddNewDeviceToViewList on a thread-pool thread, which disables the
            // controls and adds the rows through Invoke.
            bgThread.RunWorkerAsync();
            // Posts the waiting dialog to the UI thread's queue; it appears once the message loop
            // runs after this constructor has returned.
            BgWorkCheck();
            // Text format is the default choice for both report buttons.
            radioBtn_txtFormat.Checked = true;
            // The tick handler checks every 500 ms whether all device runs have finished, and
            // stops the timer when they have.
            timer1.Start();
            timer1.Interval = 500;                   
        }

        /// <summary>
        /// Returns the form's own list, not a copy. The list is complete only after every device
        /// thread has finished.
        /// </summary>
        public List<iAPIDevice> GetDevicesToUpdate()
        {
            return devicesToUpdated;
        }

        #endregion
        #region User Control Methods

        /// <summary>
        /// Closes the form.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btn_Close_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modally shown form closes it, which raises FormClosing and
            // its password warning.
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Displays a detailed report on the command affected.
        /// </summary>        
        private void btn_DisplayReport_Click(object sender, EventArgs e)
        {
            try
            {
                // Exactly one selected row shows that row's report. With no selection or several,
                // the branch below still shows the only row when the list holds just one.
                if (DeviceList_ListView.SelectedItems.Count == 1)
                {
                    foreach (ListViewItem item in DeviceList_ListView.SelectedItems)
                    {
                        // Sub-item 1 holds the newest address that QueryDevices inserted, and it
                        // is the key used to look up the DetailedResult.
                        string itemIPAddress = item.SubItems[IPADDRESSCOLUMNINDEX].Text;
                        ShowDetailedReport(itemIPAddress);
                    }
                }
                else if (DeviceList_ListView.Items.Count == 1)
                {
                    foreach (ListViewItem item in DeviceList_ListView.Items)
                    {
                        string itemIPAddress = item.SubItems[IPADDRESSCOLUMNINDEX].Text;
                        ShowDetailedReport(itemIPAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex);
            }
        }

        /// <summary>
        /// Displays a detailed report for the selected item from the context menu.
        /// </summary>
        private void toolStripItem_DetailedReport_Click(object sender, EventArgs e)
        {
            try
            {
                // Unlike the display button, the context menu needs exactly one selected row and
                // has no fallback for a single-row list.
                if (DeviceList_ListView.SelectedItems.Count == 1)
                {
                    foreach (ListViewItem item in DeviceList_ListView.SelectedItems)
                    {
                        string itemIPAddress = item.SubItems[IPADDRESSCOLUMNINDEX].Text;
                        foreach (DetailedResult detailedResult in detailedResultList)
                        {
                            // Matches by IP address text, so each DetailedResult with that address
                            // opens its own modal dialog, one after the other.
                            if (detailedResult.GetIAPIDevice().IPAddress == itemIPAddress)
                            {
                                // isSDCardAvailable is the form's field, which
                                // SetMotionDetectionSettingsViaAPI clears after each call. It
                                // therefore reflects the state after the last motion detection
                                // group of any device, not of this device.
                                BulkConfigurationDetailedReportForm bCDRForm = new BulkConfigurationDetailedReportForm(detailedResult.GetIAPIDevice(), detailedResult.GetiAPICMDList(), detailedResult.GetiAPICMDResultList(), isSDCardAvailable);
                                bCDRForm.StartPosition = FormStartPosition.CenterParent;
                                bCDRForm.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dbg.ReportException(ex);
            }
        }

        /// <summary>
        /// Updates the GUI when the selection in the list changes.
        /// </summary>
        private void DeviceList_ListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the display button depends on the selection; SetUISettings handles the other
            // controls.
            SetGUI();
        }

        /// <summary>
        /// Starts adding the devices to the view list in the background.
        /// </summary>
        private void bgThread_DoWork(object sender, DoWorkEventArgs e)
        {
            // Returns as soon as every device thread has been started, so DoWork ends long before
            // the devices finish. The timer, not the worker, tracks completion.
            AddNewDeviceToViewList();
        }

        /// <summary>
        /// Informs the user that a password has been changed when the form closes.
        /// </summary>
        private void SummaryForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including through the Close button, once any device's password
            // or enhanced security change has been counted.
            if (passwordChangeDetected)
            {
                MessageBox.Show(DiscoveryTool.Properties.Resources.MESSAGEBOX_DESCRIPTION_PASSWORD_CHANGED, DiscoveryTool.Properties.Resources.MESSAGEBOX_TITLE_PASSWORD_CHANGED, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Shows the detailed report for selected item in the list.
        /// </summary>
        /// <param name="itemIPAddress">IP address for the selected item.</param>
        private void ShowDetailedReport(string itemIPAddress)
        {           
            // Each DetailedResult whose device address equals the given text opens a modal report
            // in turn; with no match nothing is shown.
            foreach (DetailedResult detailedResult in detailedResultList)
            {
                if (detailedResult.GetIAPIDevice().IPAddress == itemIPAddress)
                {
                    BulkConfigurationDetailedReportForm bCDRForm = new BulkConfigurationDetailedReportForm(detailedResult.GetIAPIDevice(), detailedResult.GetiAPICMDList(), detailedResult.GetiAPICMDResultList(), isSDCardAvailable);
                    bCDRForm.StartPosition = FormStartPosition.CenterParent;
                    bCDRForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Download the detailed report for the summary.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btn_DownloadDetailedReport_Click(object sender, EventArgs e)
        {            
            // false means the report is built and the user is asked where to save it.
            DownloadDeatiledReport(false);
        }

        /// <summary>
        /// Writes the report to a fixed file name in the TEMP folder, overwritten each time, and
        /// then opens that file.
        /// </summary>
        private void btn_ViewDetailedReport_Click(object sender, EventArgs e)
        {
            // The TEMP environment variable. DownloadDeatiledReport uses the same folder and file
            // names when viewBtnClicked is true.
            string tempPath = Environment.GetEnvironmentVariable("TEMP");
            // Must finish writing the file before it is opened below.
            DownloadDeatiledReport(true);
            
            try
            {
                Process dFiles = new Process();

                // The two radio buttons share a group box, so at most one is checked and a single
                // file name is chosen.
                if (radioBtn_txtFormat.Checked == true)
                {
                    dFiles.StartInfo.FileName = tempPath + "\\bulkConfigSettingsReport.txt";
                }

                if (radioBtn_csvFormat.Checked == true)
                {
                    dFiles.StartInfo.FileName = tempPath + "\\bulkConfigSettingsReport.csv";
                }
                
                // Any failure to open the file is only written to Trace.
                dFiles.Start();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Verify and run the appropriate update and read request..
        /// </summary>
        /// <param name="cmdList"> List of commands.</param>
        private void RunHttpRequest(List<string> cmdList, iAPIDevice dev)
        {
            // mSem is static, so at most five device workers run past this point at once across
            // every instance of this form in the process. The others block here until a slot is
            // released. Within one form the devices take turns (deviceLock).
            Monitor.Enter(deviceLock);
            // Taken after deviceLock, so a thread that holds the lock may wait here for a slot.
            // The finally block releases the two in reverse order.
            mSem.Wait();                    
            // Clears the previous device's enhanced security state. Without this,
            // GetCorrectCredentails could hand that device's new credentials to this one.
            enhancedSecurityCred_Username = "";
            enhancedSecurityCred_Password = "";
            forceDigestAuth = false;
            isEnhancedSecuritySuccessful = false;
            isEnhancedSecurityFound = false;
            try
            {
                //Start of Enhanced Security portion
                string[] credentials;
                // Only this exact command text starts enhanced security; any other Security.Mode
                // value is sent as an ordinary command.
                foreach (string cmd in cmdList)
                {
                    if (cmd == "Security.Mode=Enhanced")
                    {
                        isEnhancedSecurityFound = true;
                        break;
                    }
                }                    
                // Both flags that select the enhanced credentials are false at this point. These
                // credentials therefore come from the device's own credential type, and they are
                // the current login used to create the new user.
                credentials = GetCorrectCredentails(dev);

                if (isEnhancedSecurityFound)
                {
                    // iAPI2 devices do not get enhanced security. The Security.Mode, Admin
                    // Username and Admin Password commands are removed, scanning backwards so
                    // RemoveAt does not skip entries, and the failure flag makes QueryDevices
                    // report Enhanced Security Mode=0.
                    if (dev.IAPIVersion == IAPIType.iAPI2)
                    {
                        for (int num = cmdList.Count - 1; num >= 0; num--)
                        {
                            if (cmdList.ElementAt<string>(num).Contains("Security.Mode") || cmdList.ElementAt<string>(num).Contains("Admin Username") || cmdList.ElementAt<string>(num).Contains("Admin Password"))
                            {
                                cmdList.RemoveAt(num);
                            }
                        }
                        isEnhancedSecuritySuccessful = false;
                    }
                    else if (dev.SpecificIAPIVer == SpecificIAPIVersion.Version3 || dev.SpecificIAPIVer == SpecificIAPIVersion.Version3_3 || dev.SpecificIAPIVer == SpecificIAPIVersion.Version3_3_1)
                    {
                        // Version3, Version3_3 and Version3_3_1 use the adjusted path, which
                        // updates the existing user instead of deleting it. Either path removes
                        // the security commands from the list it returns.
                        cmdList = SetEnhancedSecuritySettings(dev, cmdList, credentials[0], credentials[1], true);
                    }
                    else
                    {
                        // Any other specific version takes the path that creates a new user and
                        // then deletes the old one.
                        cmdList = SetEnhancedSecuritySettings(dev, cmdList, credentials[0], credentials[1], false);
                    }
                    
                    // A fixed three-second pause after every attempt, successful or not, before
                    // the remaining commands are sent.
                    Thread.Sleep(3000);
                }
                //End of Enhanced Security portion

                QueryDevices(dev, cmdList);
            }
            catch (Exception ex)
            {
                // An exception stops this device's commands, but the finally block still counts
                // the run as finished.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            finally
            {
                // timer1_Tick treats the run as finished when this count reaches numberOfThreads,
                // so a device counts as done even when its work ended in an exception. It is read on
                // the UI thread.
                Interlocked.Increment(ref currentThreadNumber);
                mSem.Release();
                // Released last, so the next device cannot start before this one has given back
                // its semaphore slot.
                Monitor.Exit(deviceLock);
            }
        }

        #endregion
        #region methods

        /// <summary>
        /// Builds a new list per device that drops null and empty commands and moves every command
        /// containing one of AUTOMATIC_REBOOT_TRIGGER's texts to the end. Relative order is kept
        /// within both groups. Example: A, R1, (empty), B, R2, where R1 and R2 hold trigger text,
        /// becomes A, B, R1, R2. The outer order is also kept, so entry i still belongs to
        /// supported device i.
        /// </summary>
        private void OrderIAPIsCmds(List<List<string>> iAPIs)
        {
            IAPIProperties iAPIProperties = new IAPIProperties();
            List<List<string>> iAPIListCMD = new List<List<string>>();
            List<string> automaticRebootTrigger_list = new List<string>();
            try
            {
                for (int i = 0; i < iAPIs.Count; i++)
                {
                    List<string> iAPISingleListCmd = new List<string>();
                    // The trigger list is reused for each device, so it is emptied before that
                    // device's trigger commands are collected.
                    if (automaticRebootTrigger_list.Count > 0)
                    {
                        automaticRebootTrigger_list.Clear();
                    }
                    for (int j = 0; j < iAPIs.ElementAt(i).Count; j++)
                    {
                        if (!string.IsNullOrEmpty(iAPIs.ElementAt(i).ElementAt(j)))
                        {
                            bool trigger = false;
                            // A substring match against any one trigger is enough to mark the
                            // command.
                            for (int k = 0; k < iAPIProperties.AUTOMATIC_REBOOT_TRIGGER.Count; k++)
                            {
                                if (iAPIs.ElementAt(i).ElementAt(j).Contains(iAPIProperties.AUTOMATIC_REBOOT_TRIGGER.ElementAt(k)))
                                {
                                    trigger = true;
                                    break;
                                }
                            }

                            if (!trigger)
                            {       
                                iAPISingleListCmd.Add(iAPIs.ElementAt(i).ElementAt(j));
                            }
                            else
                            {
                                automaticRebootTrigger_list.Add(iAPIs.ElementAt(i).ElementAt(j));
                            }
                        }
                    }

                    if (automaticRebootTrigger_list.Count > 0)
                    {
                        foreach (string automaticRebootTrigger in automaticRebootTrigger_list)
                        {
                            iAPISingleListCmd.Add(automaticRebootTrigger);
                        }
                    }

                    iAPIListCMD.Add(iAPISingleListCmd);
                }
            }
            catch (Exception ex)
            {
                // On an exception the original lists are used as they are, with empty commands and
                // their original order unchanged.
                iAPIListCMD = iAPIs;
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            // Assigned once, after every device's list has been processed or the fallback has been
            // chosen.
            iAPICommandList = iAPIListCMD;
        }

        /// <summary>
        /// Adds new device to the view list.
        /// </summary>
       private void AddNewDeviceToViewList()
        {
            try
            {
                // The timer waits for this many finished device runs (RunHttpRequest).
                numberOfThreads = supportedDeviceList.Count;
                // Invoke blocks this worker thread until the UI thread has disabled the controls,
                // so no report button can be used while rows are added.
                this.Invoke(new Action(() => SetUISettings(false)));

                foreach (iAPIDevice device in supportedDeviceList)
                {
                    List<string> tempList = new List<string>();
                    // The inner list itself, not a copy. ElementAt throws when there are fewer
                    // command lists than devices, which ends the loop through the catch below.
                    tempList = iAPICommandList.ElementAt(index);
                    
                    // A null entry gets no row and no thread, but it still uses up its command
                    // list through index.
                    if (device != null)
                    {
                        // Mono: on the UI thread, as the rows' later updates.
                        this.Invoke(new Action(() => AddDeviceToListView(device)));
                        // One background thread per device. Each blocks on deviceLock and mSem in
                        // RunHttpRequest, so they all start but one runs at a time. IsBackground lets
                        // the process exit while some are still waiting.
                        Thread t = new Thread(() => RunHttpRequest(tempList, device)) { IsBackground = true };
                        t.Start();                                    
                    }

                    // Advanced for every entry so the next device gets the next command list.
                    index++;
                }
            }
            catch (Exception ex)
            {
                // Devices after a failure get no row and no thread.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds device to list view.
        /// </summary>
        /// <param name="dev">iAPI device.</param>
        private void AddDeviceToListView(iAPIDevice dev)
        {
            try
            {
                // A null device writes a trace line and adds nothing.
                if (dev == null)
                {
                    Trace.WriteLine("ArgumentNullException: dev");
                    return;
                }

                // Looks up the row by UrnUuid, ignoring case; null means the device has no row
                // yet.
                ListViewItem item = FindListViewItem(dev.UrnUuid);
                string name = string.Empty;

                // Name choice: DeviceName when it is set; for IAPI devices without a DeviceName,
                // FriendlyName and then HostName. Example: an IAPI device with an empty DeviceName
                // and FriendlyName but HostName "cam-7" shows "cam-7". A non-IAPI device without a
                // DeviceName shows an empty name.
                if (!string.IsNullOrEmpty(dev.DeviceName))
                {
                    name = dev.DeviceName;
                }

                // Check device name is empty
                if (dev.DeviceType == DeviceType.IAPI)
                {
                    if (!string.IsNullOrEmpty(dev.DeviceName))
                    {
                        name = dev.DeviceName;
                    }
                    else if (!string.IsNullOrEmpty(dev.FriendlyName))
                    {
                        name = dev.FriendlyName;
                    }
                    else if (!string.IsNullOrEmpty(dev.HostName))
                    {
                        name = dev.HostName;
                    }
                }

                // An existing row is updated only where its text differs, so an unchanged row is
                // not rewritten.
                if (item != null)
                {
                    /* Make updates as necessary to avoid UI flashes */
                    if (string.Compare(item.SubItems[IPADDRESSCOLUMNINDEX].Text, dev.IPAddress) != 0)
                    {
                        item.SubItems[IPADDRESSCOLUMNINDEX].Text = dev.IPAddress;
                    }

                    if (string.Compare(item.SubItems[NAMECOLUMNINDEX].Text, name) != 0)
                    {
                        item.SubItems[NAMECOLUMNINDEX].Text = name;
                    }
                }
                else
                {
                    // A new ListViewItem already holds one empty sub-item. Inserting at 0, 1 and 2
                    // pushes it to index 3, where it serves as the result column, still empty.
                    item = new ListViewItem();
                    item.SubItems.Insert(STATUSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Resources.REPORT_STATUS_IN_PROGRESS));
                    item.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, dev.IPAddress));
                    item.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, name));
                    // The tag carries the device id that FindListViewItem matches, so rows are
                    // found by id, not by address.
                    item.Tag = dev.UrnUuid;
                    DeviceList_ListView.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Get items in the list view.
        /// </summary>
        /// <param name="urnuuid">iAPI urnuuid.</param>
        /// <returns></returns>
        private ListViewItem FindListViewItem(string urnuuid)
        {
            try
            {
                // A null or empty id throws here and lands in the catch, so the method returns
                // null for it.
                if (string.IsNullOrEmpty(urnuuid))
                {
                    throw new ArgumentNullException("urnuuid");
                }

                // Both sides are upper-cased with the invariant culture, so ids that differ only
                // in case match.
                urnuuid = urnuuid.ToUpperInvariant();

                for (int i = 0; i < DeviceList_ListView.Items.Count; i++)
                {
                    // A linear scan in which the first row with a matching tag wins. A row whose
                    // tag is null throws, which also ends in null.
                    if (DeviceList_ListView.Items[i].Tag.ToString().ToUpperInvariant().Equals(urnuuid))
                    {
                        return DeviceList_ListView.Items[i];
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Convert boolean result from request to Sucess or Failed string.
        /// </summary>
        /// <param name="status">Status of boolean.</param>
        /// <returns>True or false as a string.</returns>
        private string ConvertBoolToSucessOrFailureString(bool status)
        {
            // Returns the success or failure resource text followed by one space, the prefix of
            // each motion detection report line. indexNum advances in both cases.
            if (status)
            {
                indexNum++;
                return DiscoveryTool.Properties.Resources.REPORT_RESULT_SUCCESS + " "; 
            }
            else
            {
                indexNum++;
                return DiscoveryTool.Properties.Resources.REPORT_RESULT_FAILURE + " ";
            }
        }

        /// <summary>
        /// Query does the workload of the configurations to the selected devices.
        /// </summary>
        /// <param name="iAPIdevice">iAPI Device needed to send the configurations.</param>
        /// <param name="cmdList">A list on items to be configured on the device.</param>
        private void QueryDevices(iAPIDevice iAPIdevice, List<string> cmdList)
        {
            // Declared once for the whole loop. A command whose branch sets nothing keeps the
            // previous command's result: for example a Stream4 or Stream5 resolution line while
            // changeStream3Res is false, or a Time line whose conversion is empty.
            Boolean result = true;
            List<string> resultList = new List<string>();
            List<bool> results = new List<bool>();
            // One manager per device run, used for every update and read request below.
            IAPIManager iAPIManager = new IAPIManager();

            // Used only for Insight cameras; its CGI type, action type and value are set again
            // before each command.
            IAPIManager.CustomDigestAuth customDigestAuth = new IAPIManager.CustomDigestAuth(IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, iAPIdevice, null);

            // This is null when no row has the device's id. The commands are still sent, but the
            // first row update throws, so the device gets no DetailedResult.
            ListViewItem item = FindListViewItem(iAPIdevice.UrnUuid);

            string adminPassword = "";

            // The tiny start value keeps successCount above zero without changing the rounded
            // percentage. Example: three commands give onePercent 0.03, and after two successes
            // 2.0000000001 / 0.03 rounds to 67.
            double successCount = 0.0000000001; //START OF: Setting up percentage
            double onePercent;
            double percentage = 0;
            // position ends as the index of the last Time.NTP.Server command found;
            // actionEventPosToRemove becomes the index of the first admin password command.
            int position = 0;
            int actionEventPosToRemove = 0;

            // Set when a PrimaryStream or SecondaryStream command succeeds. The next Stream4 or
            // Stream5 resolution command is then counted as a success without being sent, and the
            // flag clears.
            bool changeStream3Res = false;
            
            bool isNtpEnabled = false;
            bool isNtpServerFound = false;
            bool adminPwdCmdFound = false;
            bool actionEventAdded = false;

            // These fields belong to the form, so they are reset for each device before its
            // commands are scanned.
            actionEventRecord = false;
            actionEventEmail = false;
            actionEventFTP = false;
            actionEventCIFS = false;
            numberOfActionEvents = 0;
            currentMotionDetectionLoop = 0;
            enabledActionEvents = new string[] { "0", "0", "0", "0" };
            trickleStorCheck = false;

            try
            {
                // The same name fallback as AddDeviceToListView, used for the row updates below.
                string name = string.Empty;

                if (!string.IsNullOrEmpty(iAPIdevice.DeviceName))
                {
                    name = iAPIdevice.DeviceName;
                }

                // Check device name is empty
                if (iAPIdevice.DeviceType == DeviceType.IAPI)
                {
                    if (!string.IsNullOrEmpty(iAPIdevice.DeviceName))
                    {
                        name = iAPIdevice.DeviceName;
                    }
                    else if (!string.IsNullOrEmpty(iAPIdevice.FriendlyName))
                    {
                        name = iAPIdevice.FriendlyName;
                    }
                    else if (!string.IsNullOrEmpty(iAPIdevice.HostName))
                    {
                        name = iAPIdevice.HostName;
                    }
                }

                // Adds a synthetic command that is never sent. The Enhanced Security Mode branch
                // below counts it as a success or failure, so the enhanced security outcome shows
                // up in the percentage and the report.
                if (isEnhancedSecurityFound)
                {
                    if (isEnhancedSecuritySuccessful)
                    {
                        cmdList.Add("Enhanced Security Mode=1");
                    }
                    else
                    {
                        cmdList.Add("Enhanced Security Mode=0");
                    }
                }

                // With more than one command, the first admin password command is moved to the end
                // and rebuilt with the display key, keeping everything after its first "=". Once
                // it succeeds, UpdateDeviceCredentialInfo may change the device's CredentialsType,
                // and with it the credentials GetCorrectCredentails returns; sending it last keeps
                // the earlier commands on the old login.
                if (cmdList.Count > 1)
                {
                    for (int i = 0; i < cmdList.Count; i++)
                    {
                        if (cmdList[i].Contains(DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD))
                        {
                            adminPwdCmdFound = true;
                            actionEventPosToRemove = i;
                            break;
                        }
                    }
                    if (adminPwdCmdFound)
                    {
                        int lPos = cmdList.ElementAt(actionEventPosToRemove).IndexOf("=");
                        adminPassword = cmdList.ElementAt(actionEventPosToRemove).Substring(lPos + 1);
                        cmdList.RemoveAt(actionEventPosToRemove);
                        cmdList.Add(DiscoveryTool.Properties.Resources.DISPLAYKEY_ADMIN_PASSWORD + "=" + adminPassword);                      
                    }
                }

                // Fetched once for the white balance step; later requests fetch their credentials
                // on each call.
                string[] credentials = GetCorrectCredentails(iAPIdevice);                
                // If any manual gain command is present, the white balance mode is first set to
                // manual, once, using the property names of the device's iAPI version. The gain
                // commands themselves are sent later in the main loop, and this request's result
                // is not recorded.
                for (int i = 0; i < cmdList.Count; i++)
                {
                    if (iAPIdevice.IAPIVersion == IAPIType.iAPI2)
                    {
                        if (cmdList[i].Contains("ImageSource.Sensor.MWB.BGain") ||
                            cmdList[i].Contains("ImageSource.Sensor.MWB.RGain"))
                        {
                            iAPIManager.HTTPUpdateRequest(iAPIdevice, "ImageSource.Sensor.WhiteBalanceMode=1", credentials[0], credentials[1], "UPDATE", forceDigestAuth);
                            break;
                        }
                    }
                    else if (iAPIdevice.IAPIVersion == IAPIType.iAPI3)
                    {
                        if (cmdList[i].Contains("ImageSource.WB.Manual.BGain") ||
                            cmdList[i].Contains("ImageSource.WB.Manual.RGain"))
                        {
                            iAPIManager.HTTPUpdateRequest(iAPIdevice, "ImageSource.WB.Mode=Manual", credentials[0], credentials[1], "UPDATE", forceDigestAuth);
                            break;
                        }
                    }
                }

                // isNtpEnabled is set by a command that disables NTP. When such a command and a
                // Time.NTP.Server command are both present, the last server command is removed.
                // Example: Time.NTP.Server=x followed by Time.NTP.Enabled=0 leaves only
                // Time.NTP.Enabled=0. Only one server command is ever removed.
                for (int i = 0; i < cmdList.Count; i++)
                {
                    if (cmdList[i].Equals("Time.NTP.Enabled=0") || cmdList[i].Equals("NTP Enabled=Disabled"))
                    {
                        isNtpEnabled = true;
                    }
                    else if (cmdList[i].Contains("Time.NTP.Server"))
                    {
                        isNtpServerFound = true;                        
                        position = i;
                    }
                }

                if (isNtpEnabled && isNtpServerFound)
                {
                    cmdList.RemoveAt(position);
                }

                // numberOfActionEvents counts every command that contains Motion Detection, which
                // decides when the disable pass runs. Only the first action event group in the
                // list sets its flag, because actionEventAdded blocks the rest.
                foreach (string cmd in cmdList)
                {
                    if (cmd.Contains("Motion Detection"))
                    {
                        numberOfActionEvents++;
                    }
                    if (!actionEventAdded)
                    {
                        if (cmd.Contains("[Motion Detection=Action Event: Record]"))
                        {
                            actionEventRecord = true;
                            actionEventAdded = true;
                        }
                        else if (cmd.Contains("[Motion Detection=Action Event: SMTP]"))
                        {
                            actionEventEmail = true;
                            actionEventAdded = true;
                        }
                        else if (cmd.Contains("[Motion Detection=Action Event: FTP]"))
                        {
                            actionEventFTP = true;
                            actionEventAdded = true;
                        }
                        else if (cmd.Contains("[Motion Detection=Action Event: CIFS]"))
                        {
                            actionEventCIFS = true;
                            actionEventAdded = true;
                        }
                    }
                }

                // The percentage is successes over the full command count, including the synthetic
                // enhanced security command. With an empty list the loop does not run and the row
                // ends at 0%.
                onePercent = cmdList.Count / 100.0;                
                foreach (string cmd in cmdList)
                {
                    //first split cmd at "="
                    int index = cmd.IndexOf("=");
                    string cmdParam = "";
                    // cmdParam is the text before the first "=". A command with no "=", or one
                    // starting with it, has an empty cmdParam and falls to the general branch
                    // unless an earlier branch handles it.
                    if (index > 0)
                    {
                        cmdParam = cmd.Substring(0, index); //everything before "="
                    }

                    // Insight cameras bypass every other branch, and their non-empty commands use
                    // the device's own UserName and Password, not GetCorrectCredentails. A
                    // System.Config command uploads acFilePath and succeeds on a return of 0. Any
                    // other command is an element update that succeeds on a non-null reply.
                    if (iAPIdevice.IsInsightCamera)
                    {
                        if (cmd != string.Empty)
                        {
                            string[] val = new string[1];

                            if (!cmd.Contains("System.Config"))
                            {
                                val[0] = cmd;
                                customDigestAuth.UpdateCgiType(IAPIManager.CgiType.Element);
                                customDigestAuth.UpdateActionType(IAPIManager.ActionType.Update);
                                customDigestAuth.UpdateIAPIValue(val);
                                if (customDigestAuth.CreateCustomGetDigestHttpReq(iAPIdevice.UserName, iAPIdevice.Password) != null)
                                {
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            else
                            {
                                string restultUpload = string.Empty;

                                customDigestAuth.UpdateCgiType(IAPIManager.CgiType.Config);
                                customDigestAuth.UpdateActionType(IAPIManager.ActionType.Upload);
                                customDigestAuth.UpdateIAPIValue(null);
                                
                                if (customDigestAuth.CreateCustomPostDigestHttpReq(iAPIdevice.UserName, iAPIdevice.Password, acFilePath, out restultUpload, true) == 0)
                                {
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                        }
                    }
                    else if (cmdParam.Equals("Time") || cmdParam.Equals("Date") || cmdParam.Equals("Admin Password"))
                    {
                        //Convert string to iAPI sytlized commands
                        string result_2 = "";
                        // Turns the value into the device's query form. An empty string, returned
                        // for a device that is neither iAPI2 nor iAPI3, means nothing is sent and
                        // result keeps its previous value.
                        result_2 = ConvertValueParameter(iAPIdevice, cmd);
                        if (result_2 != "")
                        {
                            result = GetHttpUpdateRequestResult(iAPIManager, iAPIdevice, result_2, true);

                            if (cmdParam.Equals("Admin Password"))
                            {
                                if (result)
                                {
                                    // Only a successful password change updates the stored
                                    // credential type, the icon and the change flag.
                                    UpdateDeviceCredentialInfo(iAPIdevice);
                                }
                            }
                        }
                    }

                    //Start of Motion Detection commands separated by "|"
                    else if (cmdParam.Contains("Motion Detection"))
                    {
                        // Stored for the report builders before it is sent, so the groups of every
                        // device accumulate here.
                        motionDetectionExpandedPropertyList.Add(cmd);
                        if (cmd != "")
                        {
                            //Convert MD grouped string into multiple iAPI commands for a specific device.
                            result = SetMotionDetectionSettingsViaAPI(iAPIManager, iAPIdevice, cmd, false);
                        }

                        // After the last Motion Detection command, and only when there were two or
                        // more, the disable pass turns off the action events that no group
                        // enabled. Its return value does not change result. Example: with three
                        // groups, the pass runs right after the third one.
                        currentMotionDetectionLoop++;
                        if (numberOfActionEvents > 1 && currentMotionDetectionLoop == numberOfActionEvents)
                        {
                            //Add new fault acttion property to the list of results for the device.
                            SetMotionDetectionSettingsViaAPI(iAPIManager, iAPIdevice, cmd, true);
                        }
                    }
                    //End of Motion Detection commands separated by "|"
                    //Start of Action Events (for Record only) portion
                    else if (cmdParam.Contains("Record.Enabled") || cmdParam.Contains("Record.StreamId"))
                    {
                        // DevStatus is read only the first time a Record.Enabled or
                        // Record.StreamId command appears for this device, or after
                        // SetMotionDetectionSettingsViaAPI cleared isSDCardAvailable. Later ones
                        // reuse isSDCardAvailable.
                        if (!trickleStorCheck)
                        {
                            // A failed read, or empty or "SD Card not present" content, marks the
                            // card as missing. Record commands are then counted as failures
                            // without being sent.
                            if (!GetHttpUpdateRequestResult(iAPIManager, iAPIdevice, "DevStatus", false))
                            {
                                isSDCardAvailable = false;
                            }
                            else
                            {
                                isSDCardAvailable = true;
                            }
                            trickleStorCheck = true;

                        }

                        if (isSDCardAvailable)
                        {
                            result = GetHttpUpdateRequestResult(iAPIManager, iAPIdevice, cmd, true);
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    //End of Action Events
                    //Start of Enhanced Security Mode portion
                    else if (cmdParam.Contains("Enhanced Security Mode"))
                    {
                        // Nothing is sent here. A value of 1 counts as success and updates the
                        // credential info; any other value counts as failure.
                        if (cmd.Substring(index + 1).Equals("1"))
                        {                            
                            result = true;
                            UpdateDeviceCredentialInfo(iAPIdevice);
                        }
                        else
                        {
                            result = false;
                        }

                    }
                    //End of Enhanced Security Mode portion
                    //Start of all other general commands
                    else if (cmd != ""){
                        //if IAPI v2 device does not support the stream then return a true value.                        
                        if (iAPIdevice.IAPIVersion == IAPIType.iAPI2 && cmd.Equals("IGNORE=1"))
                        {
                            result = true;
                        }
                        else{

                            // Stream5Resolution and Stream4Resolution are never sent. They count
                            // as success only right after a successful primary or secondary stream
                            // command.
                            if (cmdParam.Equals(String.Format("Image.Appearance.Stream{0}Resolution", 5)) || cmdParam.Equals(String.Format("Image.Appearance.Stream{0}Resolution", 4)))
                            {                                
                                if (changeStream3Res)
                                {
                                    result = true;
                                    changeStream3Res = false;
                                }
                            }
                            else
                            {
                                // Every other non-empty command is sent as an update with the
                                // current credentials.
                                result = GetHttpUpdateRequestResult(iAPIManager, iAPIdevice, cmd, true);
                            }

                            // For product codes on IsRebootRequiredForCodec's list, each
                            // PrimaryStream or SecondaryStream command is followed by a 15-second
                            // pause, whether or not it succeeded.
                            if (IsRebootRequiredForCodec(iAPIdevice.ProductCode))
                            {
                                if (cmd.Contains("PrimaryStream") ||
                                    cmd.Contains("SecondaryStream"))
                                {
                                    //Automatic reboot is required after updating codec setting for these cameras.
                                    Thread.Sleep(15000); 
                                }
                            }
                        }
                    } 
                    
                    // The percentage is recomputed only on success, so a failure leaves the
                    // previous value showing on the row.
                    if (result)
                    {
                        successCount = successCount + 1;
                        percentage = successCount / onePercent;
                        percentage = Math.Round(percentage, 0);

                        if (cmdParam.Equals("Image.Appearance.PrimaryStream") ||
                            cmdParam.Equals("Image.Appearance.SecondaryStream"))
                        {
                            if (result)
                            {
                                changeStream3Res = true;
                            }
                        }

                        // The exact value Basic selects basic authentication and any other value
                        // selects digest. The device is then handed to the caller through
                        // devicesToUpdated.
                        if (cmdParam.Equals("Security.SessionAuthentication"))
                        {
                            if (cmd == "Security.SessionAuthentication=Basic")
                            {
                                iAPIdevice.Authentication = Authentication.Basic;
                            }
                            else
                            {
                                iAPIdevice.Authentication = Authentication.Digest;
                            }

                            devicesToUpdated.Add(iAPIdevice);
                        }
                    }
                    //End of all other general commands

                    if (cmd != "")
                    {
                        // resultList and results stay parallel, with one entry per non-empty
                        // command, and become the DetailedResult below.
                        resultList.Add(cmd);
                        results.Add(result);
                    }

                    // Insert, not assignment: each command pushes four fresh sub-items in at
                    // indexes 0 to 3 and shifts the earlier ones past the visible columns. The row
                    // therefore always shows the latest status, address, name and percentage, and
                    // the item gains four sub-items per command. Any code that reads SubItems by
                    // index sees only the newest values at 0 to 3.
                    // Mono: the row is written on the UI thread (a list measured from here beside it corrupted libgdiplus).
                    this.Invoke(new Action(() =>
                    {
                        item.SubItems.Insert(STATUSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Resources.REPORT_STATUS_IN_PROGRESS));
                        item.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, iAPIdevice.IPAddress.ToString()));
                        item.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, name));
                        item.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Convert.ToString(percentage + "%")));
                    }));
                }

                // The final row shows status completed and a label picked from the rounded
                // percentage: 100 is success, 0 is failure, anything between is partial. Example:
                // 67 shows partial with 67%.
                // Mono: on the UI thread, as above.
                this.Invoke(new Action(() =>
                {
                    item.SubItems.Insert(STATUSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Resources.REPORT_STATUS_COMPLATED));
                    item.SubItems.Insert(IPADDRESSCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, iAPIdevice.IPAddress.ToString()));
                    item.SubItems.Insert(NAMECOLUMNINDEX, new ListViewItem.ListViewSubItem(item, name));
                    // percentage has already been rounded, so 199 successes out of 200 commands,
                    // which gives 99.50000000005, shows as success with 100%.
                    if (percentage == 100)
                    {
                        item.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Convert.ToString(Resources.REPORT_RESULT_SUCCESS + percentage + "%")));
                    }
                    else if (percentage == 0)
                    {
                        item.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Convert.ToString(Resources.REPORT_RESULT_FAILURE + percentage + "%")));
                    }
                    else if ((percentage > 0) && (percentage < 100))
                    {
                        item.SubItems.Insert(RESULTCOLUMNINDEX, new ListViewItem.ListViewSubItem(item, Convert.ToString(Resources.REPORT_RESULT_PARTIAL_SUCCESS + percentage + "%")));
                    }
                }));
                //END OF: Setting up percentage

                iAPICommandsConversion conversion = new iAPICommandsConversion(streamConfigurationSettings);
                // Reached only when every row update above succeeded. The stored commands are
                // converted to friendly names for the detailed report.
                DetailedResult dResult = new DetailedResult(conversion.ConvertInToFriendlyKey(iAPIdevice, resultList), results, iAPIdevice);
                detailedResultList.Add(dResult);
            }
            catch (Exception ex)
            {
                // An exception skips the DetailedResult, so the device has no detailed report,
                // although RunHttpRequest still counts its run as finished.
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// An exact, case-sensitive match on the device's product code. Any code not listed returns
        /// false and gets no pause.
        /// </summary>
        private bool IsRebootRequiredForCodec(string productCode)
        {
            switch (productCode)
            {
                case "ADCi600-M111":
                case "ADCi610-M111":
                case "ADCi600-D111":
                case "ADCi600-D011":
                case "ADCi600-D131":
                case "ADCi600-D031":
                case "ADCi600-D113":
                case "ADCi600-D013":
                case "ADCi600-D133":
                case "ADCi600-D033":
                case "ADCi600-D121":
                case "ADCi600-D021":
                case "ADCi600-D141":
                case "ADCi600-D041":
                case "ADCi600-D123":
                case "ADCi600-D023":
                case "ADCi600-D143":
                case "ADCi600-D043":
                case "ADCi600-D321":
                case "ADCi600-D341":
                case "ADCi600-D323":
                case "ADCi600-D343":
                case "ADCi600-D521":
                case "ADCi600-D541":
                case "ADCi600-D523":
                case "ADCi600-D543":
                case "ADCi610-D111":
                case "ADCi610-D011":
                case "ADCi610-D131":
                case "ADCi610-D031":
                case "ADCi610-D113":
                case "ADCi610-D013":
                case "ADCi610-D133":
                case "ADCi610-D033":
                case "ADCi610LT-D111":
                case "ADCi610LT-D113":
                case "ADCi610-D121":
                case "ADCi610-D021":
                case "ADCi610-D141":
                case "ADCi610-D041":
                case "ADCi610-D123":
                case "ADCi610-D023":
                case "ADCi610-D143":
                case "ADCi610-D043":
                case "ADCi610-D321":
                case "ADCi610-D341":
                case "ADCi610-D323":
                case "ADCi610-D343":
                case "ADCi610-D521":
                case "ADCi610-D541":
                case "ADCi610-D523":
                case "ADCi610-D543":
                case "ADCi610-M022":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Wait for the list of devices to load using a thread.
        /// </summary>
        private void BgWorkCheck()
        {
            // The waiting dialog is shown from the form's own loop, once it runs, so this constructor
            // is not blocked. timer1_Tick closes it once all devices are done. Mono: a dialog on a
            // thread of its own drew (libgdiplus) beside the UI thread and corrupted the native heap.
            SynchronizationContext.Current.Post(_ =>
            {
                // ShowDialog runs a nested message loop, so the UI keeps running while the dialog
                // is up, including timer1_Tick and the worker's Invoke calls.
                waitForDeviceToLoad = new WaitForDeviceListToLoad(DiscoveryTool.Properties.Resources.WAITING_DIALOG_TITLE, DiscoveryTool.Properties.Resources.WAITING_DIALOG_TEXT);
                waitForDeviceToLoad.StartPosition = FormStartPosition.CenterParent;
                waitForDeviceToLoad.ShowDialog();
                
            }, null);
           
        }

        /// <summary>
        /// Sets the look of GUI.
        /// </summary>
        private void SetGUI()
        {
            // Enables the display button only when exactly one row is selected. Once the run ends,
            // SetUISettings(true) enables it regardless of the selection.
            if (DeviceList_ListView.SelectedItems.Count == 1)
            {                
                btn_DisplayDetailedReport.Enabled = true;
            }
            else
            {
                btn_DisplayDetailedReport.Enabled = false;
            }
        }

        /// <summary>
        /// Invoked when the timer for setting the User Interface Settings
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            try
            {
                // Runs on the UI thread. Equality with numberOfThreads means every started device
                // run has finished.
                if (currentThreadNumber == numberOfThreads)
                {
                    timer1.Stop();
                    // Closing the waiting dialog ends its ShowDialog call in the callback that
                    // BgWorkCheck posted.
                    waitForDeviceToLoad.Close();
                    // Re-enables every control, the list view included.
                    SetUISettings(true);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Get the number of items for Motion Detection commands that use ";" as a seperator.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns the number of items.</returns>
        private int GetNumberOfItems(string value)
        {
            // Counts the ";" separators and adds one, giving the number of fields GetListOfParam
            // returns. Example: "0;1;5;15" gives 4, while a text with no ";" and an empty text
            // each give 1. A null value throws inside the loop, and the method then returns 0.
            int num = 0;
            int pos;
            int check = 0;
            string matchPhrase = ";";
            try
            {
                while (value.Contains(matchPhrase))
                {
                    pos = (value.IndexOf(matchPhrase));
                    num++;
                    value = value.Substring(pos + 1);
                    check++;
                }
                num++;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return num;
        }

        /// <summary>
        /// Get a list of parameters that use ";" as a seperator.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns the list of parameters.</returns>
        private string[] GetListOfParam(string value)
        {
            // Splits at every ";" and keeps empty fields. Example: "a;;b;" gives "a", "", "b" and
            // "", because the last field is whatever follows the final ";".
            int pos;
            int currentPos = 0;
            int numOfItems;
            string matchPhrase = ";";

            numOfItems = GetNumberOfItems(value);
            string[] param = new String[numOfItems];

            while (value.Contains(matchPhrase))
            {
                pos = (value.IndexOf(matchPhrase));
                param[currentPos] = value.Substring(0, pos);
                value = value.Substring(pos + 1);
                currentPos++;
            }
            param[numOfItems-1] = value;
            return param;           
        }

        /// <summary>
        /// Test if the device from the selected ipaddress is an iAPI2 device.
        /// </summary>
        /// <param name="ipAddress">IP address of the device.</param>
        /// <returns>Returns True if device is iAPI2 device. OR Returns False if device is NOT iAPI2 device.</returns>
        private bool IsIAPI2Device(string ipAddress)
        {
            // Scans every entry and keeps the verdict of the last one whose address matches. An
            // address that is not in the list gives false. Each entry must contain "=", which
            // PopulateIAPIVersionList guarantees.
            bool isIAPI2 = false;
            string tempIpAddress = "";
            string tempIAPIVer = "";
            int pos;

            foreach(string iAPI in iAPIVersionList)
            {
                pos = iAPI.IndexOf("=");
                tempIpAddress = iAPI.Substring(0, pos);
                tempIAPIVer = iAPI.Substring(pos + 1);
                if (ipAddress == tempIpAddress)
                {
                    if (tempIAPIVer == IAPIType.iAPI2.ToString())
                    {
                        isIAPI2 = true;
                    }
                    else
                    {
                        isIAPI2 = false;
                    }
                }
            }
            return isIAPI2;
        }

        /// <summary>
        /// Save the Results as a text file.
        /// </summary>
        /// <param name="resultView"></param>
        private List<string> SaveAsTxtFormat(List<string> temp_DetailedReport, List<string> temp_LessDetailedReport, List<string> txtFormat, List<string> resultView)
        {                                   
            // Builds one text block per list row: a title with the name, the address and the "x of
            // y" count from resultView, then one line per command, with motion detection groups
            // expanded inside braces. The temp_ parameters are overwritten before they are used.
            indexNum = 0;
            string ipAddress = "";
            string name = "";
            string paramName = "";
            string value = "";
            string descriptionRating = "";
            string resultTitle = "";

            // Requires a saved entry in save_DetailedReport, save_LessDetailedReport and
            // resultView for each row. With fewer entries ElementAt throws, and the report comes
            // out empty.
            for (int i = 0; i < DeviceList_ListView.Items.Count; i++)
            {
                string param = "";
                int index = 0;
                int nextIndex = 1;
                int lastIndex = 2;

                temp_DetailedReport = save_DetailedReport.ElementAt(i);
                temp_LessDetailedReport = save_LessDetailedReport.ElementAt(i);

                //Remember to update this part of the code if the display title changes.                
                ipAddress = temp_LessDetailedReport.ElementAt(0).ToString();
                name = temp_LessDetailedReport.ElementAt(1).ToString();

                // Integer division drops a trailing incomplete triple. Example: seven strings give
                // two command lines.
                for (int j = 0; j < (temp_DetailedReport.Count / NUMBEROFCOLUMNS); j++)
                {
                    // Entries 3j, 3j+1 and 3j+2 are the name, value and description of command j,
                    // and each becomes one "name : value, description" line.
                    paramName = temp_DetailedReport.ElementAt(index).ToString();
                    value = temp_DetailedReport.ElementAt(nextIndex).ToString();
                    descriptionRating = temp_DetailedReport.ElementAt(lastIndex).ToString();
                    param = param + paramName + " : " + value + ", " + descriptionRating + "\r\n";

                    //Add in detailed data for Motion Detection Expanded settings
                    if (motionDetectionExpandedPropertyList.Count > 0)
                    {
                        //This part of the code adds the motion detection expanded properties to the user's text view GUI and the user's downloaded txt file.
                        if (value.Contains("Motion Detection"))
                        {
                            param += "{";
                            param += "\r\n";
                            // The device's version is looked up by its address. The exact text
                            // iAPI2 selects the iAPI2 builder and any other version selects the
                            // iAPI3 one. An address missing from the list leaves the braces empty.
                            foreach (string item in iAPIVersionList)
                            {
                                int pos = item.IndexOf("=");
                                string ip = item.Substring(0, pos);
                                string iAPIVersion = item.Substring(pos + 1);
                                if (ip == ipAddress)
                                {
                                    if (iAPIVersion == "iAPI2")
                                    {
                                        param = param + ConvertMotionDetectionGroupsToReport_IAPI2_Txt(value, ipAddress);
                                        break;
                                    }
                                    else
                                    {
                                        param = param + ConvertMotionDetectionGroupsToReport_IAPI3_Txt(value, ipAddress);
                                        break;
                                    }
                                }                                
                            }
                            param += "}";
                            param += "\r\n";
                        }
                    }

                    // Advances all three indexes by one triple.
                    index = index + NUMBEROFCOLUMNS;
                    nextIndex = nextIndex + NUMBEROFCOLUMNS;
                    lastIndex = lastIndex + NUMBEROFCOLUMNS;
                }

                // resultView.ElementAt(i) holds the "x of y" count that DownloadDeatiledReport
                // built for this row.
                resultTitle = DiscoveryTool.Properties.Resources.DEVICE_NAME + " " + name + "\r\n" + DiscoveryTool.Properties.Resources.DEVICE_IP_ADDRESS + " " + ipAddress + "\r\n" + DiscoveryTool.Properties.Resources.DEVICE_SUCCESSFUL_PARAMETERS_COUT + " (" + resultView.ElementAt(i) + ")" ;

                txtFormat.Add(resultTitle + "\r\n" + "\r\n" + param + "\r\n" + BREAKLINE + "\r\n");
            }

            // Unsupported devices are listed after all supported ones, with their name and address
            // only.
            if (notSupportedDeviceList.Count > 0)
            {
                txtFormat.Add("\r\n");
                txtFormat.Add(BREAKLINE_UNSUPPORTEDDEVICES + "\r\n" + BREAKLINE_UNSUPPORTEDDEVICES_COMMENT + " " + DiscoveryTool.Properties.Resources.LIST_OF_UNSUPPORTED_DEVICES + " " + BREAKLINE_UNSUPPORTEDDEVICES_COMMENT + "\r\n" + BREAKLINE_UNSUPPORTEDDEVICES + "\r\n");
                txtFormat.Add(DiscoveryTool.Properties.Resources.UNSUPPORTED_DEVICES_COMMENT + "\r\n" + "\r\n");
                foreach (iAPIDevice device in notSupportedDeviceList)
                {
                    txtFormat.Add(DiscoveryTool.Properties.Resources.DEVICE_NAME + " " + device.DeviceName + "\r\n" + DiscoveryTool.Properties.Resources.DEVICE_IP_ADDRESS + " " + device.IPAddress + "\r\n");
                }
                txtFormat.Add(BREAKLINE_UNSUPPORTEDDEVICES + "\r\n" + BREAKLINE_UNSUPPORTEDDEVICES + "\r\n" + BREAKLINE_UNSUPPORTEDDEVICES + "\r\n");
            }
            return txtFormat;

        }

        /// <summary>
        /// Save the results as a CSV file.
        /// </summary>
        /// <param name="resultView"></param>
        private List<string> SaveAsCSVFormat(List<string> temp_DetailedReport, List<string> temp_LessDetailedReport, List<string> csvFormat, List<string> resultView)
        {
            // Builds a single string holding a header and one line per command of every row,
            // followed by one line per unsupported device. Fields are joined with ", ". Only
            // device names have their commas replaced by spaces, so a value that contains a comma
            // adds a field.
            indexNum = 0;
            string ipAddress = "";
            string name = "";
            string paramName = "";
            string value = "";
            string descriptionRating = "";
            string title = "";

            // The header ends with two newline characters, which leave an empty line before the
            // first row.
            title = DiscoveryTool.Properties.Resources.DEVICE_NAME + ", " + DiscoveryTool.Properties.Resources.DEVICE_IP_ADDRESS + ", " + DiscoveryTool.Properties.Resources.DEVICE_RESULT + ", " + DiscoveryTool.Properties.Resources.DEVICE_PARAMETER + ", " + DiscoveryTool.Properties.Resources.DEVICE_DESCRIPTION + "\n\n";
            for (int i = 0; i < DeviceList_ListView.Items.Count; i++)
            {
                int index = 0;
                int nextIndex = 1;
                int lastIndex = 2;
                
                temp_DetailedReport = save_DetailedReport.ElementAt(i);
                temp_LessDetailedReport = save_LessDetailedReport.ElementAt(i);
                                
                //Remember to make sure this part of the code is updated if display title changes.
                ipAddress = temp_LessDetailedReport.ElementAt(0).ToString();
                name = temp_LessDetailedReport.ElementAt(1).ToString();

                // Example: the name "Lobby, East" becomes "Lobby  East", with two spaces.
                if (name != null && name.Contains(","))
                {
                    //this is a check to make sure the device name does not contain a comma.
                    //The comma is not allowed in the csv format unless the acii value is different.
                    name = name.Replace(",", " ");
                }
                
                for (int j = 0; j < (temp_DetailedReport.Count / NUMBEROFCOLUMNS); j++)
                {
                    paramName = temp_DetailedReport.ElementAt(index).ToString();
                    value = temp_DetailedReport.ElementAt(nextIndex).ToString(); //Note: for some of the values the comma might break the csv file's structure.
                    descriptionRating = temp_DetailedReport.ElementAt(lastIndex).ToString();
                    // The whole report accumulates in title, which is added to csvFormat below as
                    // a single element.
                    title = title + name + ", " + ipAddress + ", " + paramName + ", " + value + ", " + descriptionRating + "\n";                    
                    
                    if (motionDetectionExpandedPropertyList.Count > 0)
                    {
                        if (value.Contains("Motion Detection"))
                        {
                            // The same version lookup as the txt report. The csv builders prefix
                            // every motion detection line with the name and address.
                            foreach (string item in iAPIVersionList)
                            {
                                int pos = item.IndexOf("=");
                                string ip = item.Substring(0, pos);
                                string iAPIVersion = item.Substring(pos + 1);
                                if (ip == ipAddress)
                                {
                                    if (iAPIVersion == "iAPI2")
                                    {
                                        title = title + ConvertMotionDetectionGroupsToReport_IAPI2_Csv(value, name, ipAddress);
                                        break;
                                    }
                                    else
                                    {
                                        title = title + ConvertMotionDetectionGroupsToReport_IAPI3_Csv(value, name, ipAddress);
                                        break;
                                    }
                                }
                            }
                        }                        
                    }

                    index = index + NUMBEROFCOLUMNS;
                    nextIndex = nextIndex + NUMBEROFCOLUMNS;
                    lastIndex = lastIndex + NUMBEROFCOLUMNS;
                }
            }

            csvFormat.Add(title);

            if (notSupportedDeviceList.Count > 0)
            {
                foreach (iAPIDevice device in notSupportedDeviceList)
                {
                    // The replacement is written back to the device object, so the caller's
                    // unsupported list keeps the changed name.
                    if (device.DeviceName != null && device.DeviceName.Contains(","))
                    {
                        //this is a check to make sure the device name does not contain a comma.
                        //The comma is not allowed in the csv format unless the acii value is different.
                        device.DeviceName = device.DeviceName.Replace(",", " ");
                    } 
                    // Unsupported devices carry the fixed UNSUPPORTED_CAMERA_TYPE text instead of
                    // command lines.
                    csvFormat.Add(device.DeviceName + ", " + device.IPAddress + ", " + Resources.UNSUPPORTED_CAMERA_TYPE);
                }
            }
             return csvFormat;           
        }

        /// <summary>
        /// Determine if the device is a flexible camera.
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        private bool IsFlexCamera(string productCode)
        {
            // An exact match against a fixed set of product codes; the enhanced security steps
            // branch on it.
            switch (productCode)
            {
                case "ADCi600F-X002":
                case "ADCi600F-X002a":
                case "ADCi600F-B521":
                case "ADCi600F-B521a":
                case "ADCi600F-D111":
                case "ADCi600F-D111a":
                case "ADCi600F-D021":
                case "ADCi600F-D021a":
                case "ADCi800F-D111":
                case "ADCi800F-D111a":
                case "ADCi800F-X002":
                case "ADCi800F-X002a":
                case "ADCi800F-B521":
                case "ADCi800F-B521a":
                case "ADCi800F-D021":
                case "ADCi800F-D021a":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determine if the device is an Insight camera.
        /// </summary>
        /// <param name="productCode"></param>
        /// <returns></returns>
        private bool IsInsightCamera(string productCode)
        {
            // Only one product code counts. This check is separate from
            // iAPIDevice.IsInsightCamera, which QueryDevices uses.
            switch (productCode)
            {
                case "II-AN00INT01":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Save file as a txt or csv format.
        /// </summary>
        /// <param name="viewBtnClicked"></param>
        private void DownloadDeatiledReport(bool viewBtnClicked)
        {
            // Collects report data from the rows and formats it as txt or csv. It then either asks
            // for a file name and saves there, or writes the fixed temp file that
            // btn_ViewDetailedReport_Click opens. Errors in either half are only written to Trace.
            List<string> csvFormat = new List<string>();
            List<string> txtFormat = new List<string>();
            List<string> temp_DetailedReport = new List<string>();
            List<string> temp_LessDetailedReport = new List<string>();
            List<string> resultView = new List<string>();

            string format = "";
            int count = 0;
            bool viewBtn_isClicked = viewBtnClicked;

            try
            {
                // Reads sub-items 1, 2 and 3, which QueryDevices' inserts keep as the newest
                // address, name and result.
                foreach (ListViewItem item in DeviceList_ListView.Items)
                {
                    string ipAddress = item.SubItems[IPADDRESSCOLUMNINDEX].Text;

                    foreach (DetailedResult detailedResult in detailedResultList)
                    {
                        if (detailedResult.GetIAPIDevice().IPAddress == ipAddress)
                        {
                            // The detailed report form is created but never shown; it is used only
                            // to build the flat name, value and description list for this device.
                            BulkConfigurationDetailedReportForm BCDRForm = new BulkConfigurationDetailedReportForm(detailedResult.GetIAPIDevice(), detailedResult.GetiAPICMDList(), detailedResult.GetiAPICMDResultList(), isSDCardAvailable);
                            List<string> lessDetailedReportList = new List<string>();
                            List<string> detailedReportList = new List<string>();

                            lessDetailedReportList.Add(item.SubItems[IPADDRESSCOLUMNINDEX].Text);
                            lessDetailedReportList.Add(item.SubItems[NAMECOLUMNINDEX].Text);
                            lessDetailedReportList.Add(item.SubItems[RESULTCOLUMNINDEX].Text);                            
                            
                            List<bool> iAPICmdResultList = detailedResult.GetiAPICMDResultList();
                            // Example: results true, false and true give "2",
                            // REPORT_SUCCESSFUL_CMDS_OUT_OF and "3".
                            resultView.Add(ConvertPercentageResultToString(iAPICmdResultList));

                            detailedReportList = BCDRForm.GetDetailedReportList();

                            // Appended on every call, in row order; the formatters read the
                            // entries by row index.
                            save_LessDetailedReport.Add(lessDetailedReportList);
                            save_DetailedReport.Add(detailedReportList);
                            count++;
                        }
                    }
                }

                if (radioBtn_txtFormat.Checked == true)
                {
                    // Despite the variable's name, the txt lines also go into csvFormat, which
                    // both save paths write out.
                    csvFormat = SaveAsTxtFormat(temp_DetailedReport, temp_LessDetailedReport, csvFormat, resultView);
                    format = ".txt";
                }

                if (radioBtn_csvFormat.Checked == true)
                {
                    csvFormat = SaveAsCSVFormat(temp_DetailedReport, temp_LessDetailedReport, csvFormat, resultView);
                    format = ".csv";
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString());
            }

            try
            {
                //START OF: Code to download txt or csv file 
                if (!viewBtn_isClicked)
                {
                    SaveFileForm SFForm;
                    // Offers a fixed default reports folder and the chosen extension;
                    // GetTemplateName returns the path that is written below.
                    SFForm = new SaveFileForm(DiscoveryTool.Properties.Resources.SAVE_REPORT_TITLE, DiscoveryTool.Properties.Resources.SAVE_REPORT_FORMAT_COMMENT, DiscoveryTool.Properties.Resources.SAVE_REPORT_COMMENT, "C:\\ProgramData\\Renvenor\\RalraVia\\Reports\\", format);
                    SFForm.StartPosition = FormStartPosition.CenterParent;
                    SFForm.ShowDialog();
                    if (SFForm.DialogResult == DialogResult.OK)
                    {
                        using (StreamWriter sw = new StreamWriter(SFForm.GetTemplateName()))
                        {
                            // Each non-empty element becomes one WriteLine. The csv report is
                            // mostly a single element that already contains its own line breaks.
                            foreach (string item in csvFormat)
                            {
                                if (item != "")
                                {
                                    sw.WriteLine(item);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Cancelling only shows a notice; nothing is written.
                        MessageBox.Show(DiscoveryTool.Properties.Resources.SAVE_REPORT_CANCELLING, DiscoveryTool.Properties.Resources.MESSAGE_BULK_CONFIGURATION_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                {
                    string tempPath = Environment.GetEnvironmentVariable("TEMP");
                    string fileDownload = "";
                    if (radioBtn_txtFormat.Checked == true)
                    {
                        fileDownload = tempPath + "\\bulkConfigSettingsReport.txt";
                    }

                    if (radioBtn_csvFormat.Checked == true)
                    {
                        fileDownload = tempPath + "\\bulkConfigSettingsReport.csv";
                    }

                    // Overwrites the temp file every time the view button is used.
                    using (StreamWriter sw = new StreamWriter(fileDownload))
                    {
                        foreach (string item in csvFormat)
                        {
                            if (item != "")
                            {
                                sw.WriteLine(item);
                            }
                        }
                    }
                }
                //END OF:  Code to download txt or csv file
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Perform HTTP update request on the device based on the requested command.
        /// </summary>
        /// <param name="iAPIManager">IAPIManager class.</param>
        /// <param name="iAPIdevice">iAPI device.</param>
        /// <param name="iAPIcmd">iAPI command.</param>
        /// <returns></returns>
        private bool GetHttpUpdateRequestResult(IAPIManager iAPIManager, iAPIDevice iAPIdevice, string iAPIcmd, bool isUpdateRequest)
        {
            // Returns false unless the request succeeds; an exception is written to Trace and also
            // gives false.
            bool result = false;
            string contents = "";
            try
            {
                // Credentials are fetched on each call, so a change of CredentialsType or of
                // enhanced security state earlier in the run applies immediately.
                string[] credentials = GetCorrectCredentails(iAPIdevice);
                if (isUpdateRequest)
                {
                    result = iAPIManager.HTTPUpdateRequest(iAPIdevice, iAPIcmd, credentials[0], credentials[1], "UPDATE", forceDigestAuth);
                }
                else
                {
                    // A read counts as success only when content came back and is not exactly "SD
                    // Card not present"; the manager's own return value is not used.
                    iAPIManager.HTTPReadRequest(iAPIdevice, iAPIcmd, credentials[0], credentials[1], out contents, forceDigestAuth);
                    if (contents == "SD Card not present" || contents == "")
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }

                // Unknown and master credentials map to the same login in GetCorrectCredentails.
                // This promotion therefore changes the device's recorded type, not what later
                // requests send.
                if (iAPIdevice.CredentialsType == CredentialsType.UnknownCredentials && result == true)
                {
                    iAPIdevice.CredentialsType = CredentialsType.MasterCredentials;                    
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Get HttpUpdateRequestResult returns a more detailed result instead of just returning a boolean.
        /// </summary>
        /// <param name="iAPIManager"></param>
        /// <param name="iAPIdevice"></param>
        /// <param name="iAPIcmd"></param>
        /// <returns></returns>
        private bool[] GetHttpUpdateRequestDetailedResult(IAPIManager iAPIManager, iAPIDevice iAPIdevice, string iAPIcmd)
        {
            // Element 0 is the request's success and element 1 is the secondary flag that
            // ApproveResults checks. Without an exception the manager's array replaces this one;
            // after an exception both stay false. This overload is given no forceDigestAuth.
            bool[] result = new bool[2];

            try
            {
                string[] credentials = GetCorrectCredentails(iAPIdevice);
                result = iAPIManager.HTTPUpdateRequest(iAPIdevice, iAPIcmd, credentials[0], credentials[1], false);

                if (iAPIdevice.CredentialsType == CredentialsType.UnknownCredentials && result[0] == true)
                {
                    iAPIdevice.CredentialsType = CredentialsType.MasterCredentials;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Gets the Username and Password of the device.
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        private string[] GetCorrectCredentails(iAPIDevice dev)
        {
            // Priority: the enhanced security credentials while both flags are true, then by
            // CredentialsType. Default gives the default pair, master and unknown give the master
            // pair, and any other type gives the default pair. Example: a device of default type
            // gets the enhanced pair after a successful enhanced security step.
            string[] credentials = new string[2];
            
            if (isEnhancedSecurityFound && isEnhancedSecuritySuccessful)
            {
                credentials[0] = enhancedSecurityCred_Username;
                credentials[1] = enhancedSecurityCred_Password;
            }
            else if (dev.CredentialsType == CredentialsType.DefaultCredentials)
            {
                credentials[0] = DEFAULT_CREDENTIALS_USERNAME;
                credentials[1] = DEFAULT_CREDENTIALS_PASSWORD;
            }
            else if (dev.CredentialsType == CredentialsType.MasterCredentials)
            {
                credentials[0] = masterUserName;
                credentials[1] = masterPassword;
            }
            else if (dev.CredentialsType == CredentialsType.UnknownCredentials)
            {                
                credentials[0] = masterUserName;
                credentials[1] = masterPassword;
            }
            else
            {
                credentials[0] = DEFAULT_CREDENTIALS_USERNAME;
                credentials[1] = DEFAULT_CREDENTIALS_PASSWORD;
            }
            return credentials;
        }       

        /// <summary>
        /// Convert the values it finds "=" to be true or false.
        /// </summary>
        /// <param name="resultView"></param>
        private string ConvertIntValueToTrueFalse(string value)
        {
            // Only the exact strings "0" and "1" become the false and true resource texts; any
            // other value, null included, is returned unchanged.
            string newValue = "";
            try
            {
                switch (value)
                {
                    case "0":
                        newValue = Resources.RESULT_FALSE;
                        break;
                    case "1":
                        newValue = Resources.RESULT_TRUE;
                        break;
                    default:
                        newValue = value;
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }

            return newValue;
        }

        /// <summary>
        /// Converts the parameters needed to true or false or set format strings.
        /// </summary>
        /// <param name="dev"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private string ConvertValueParameter(iAPIDevice dev, string cmd)
        {
            // Turns a Time, Date or Admin Password command into its iAPI query text. Callers pass
            // only commands that contain "=", because Substring throws when it is missing.
            string value = "";

            int lPos = cmd.IndexOf("=");
            string resultTitle = cmd.Substring(0, lPos);
            string checkAgainst = cmd.Substring(lPos + 1);

            //Code related to check if parameter needs to be formated.
            if (resultTitle.Equals("Time") || resultTitle.Equals("Date"))
            {
                string hrs = "";
                string mins = "";
                string sec = "";

                if (resultTitle.Equals("Time"))
                {
                    // Time is read at fixed positions: "09:05:30" gives 09, 05 and 30, which an
                    // iAPI3 device receives as
                    // Time.ServerTime.Hour=09&Time.ServerTime.Minute=05&Time.ServerTime.Second=30.
                    // A shorter value throws, and QueryDevices' catch then ends that device's run.
                    hrs = checkAgainst.Substring(0, 2);
                    mins = checkAgainst.Substring(3, 2);
                    sec = checkAgainst.Substring(6, 2);
                }
                else
                {
                    // Format is DD-MM-YYYY
                    sec = checkAgainst.Substring(0, 2);
                    // For Date, the variables hold the parts of a DD-MM-YYYY value: sec takes DD,
                    // mins takes MM and hrs takes YYYY. The iAPI3 text is therefore Year=YYYY,
                    // Month=MM, Day=DD, and the iAPI2 text is year, month, day.
                    mins = checkAgainst.Substring(3, 2);
                    hrs = checkAgainst.Substring(6, 4);
                }

                if (dev.IAPIVersion == IAPIType.iAPI3)
                {
                    if (resultTitle.Equals("Time"))
                    {
                        value = String.Format("Time.ServerTime.Hour={0}&Time.ServerTime.Minute={1}&Time.ServerTime.Second={2}", hrs, mins, sec);
                    }
                    else
                    {
                        value = String.Format("Time.ServerDate.Year={0}&Time.ServerDate.Month={1}&Time.ServerDate.Day={2}", hrs, mins, sec);
                    }
                }
                else if (dev.IAPIVersion == IAPIType.iAPI2)
                {
                    if (resultTitle.Equals("Time"))
                    {
                        value = String.Format("hour={0}&minute={1}&second={2}", hrs, mins, sec);
                    }
                    else
                    {
                        value = String.Format("year={0}&month={1}&day={2}", hrs, mins, sec);
                    }
                }
            }
            else
            {
                // The password is percent-encoded for the query, but newAdminPassword keeps the
                // raw text for the credential checks. The request names the device's current
                // UserName.
                string convertedStr = Uri.EscapeDataString(checkAgainst);

                if (dev.IAPIVersion == IAPIType.iAPI3)
                {
                    value = String.Format("user={0},password={1},level={2}", dev.UserName, convertedStr, "Administrator");
                    newAdminPassword = checkAgainst;
                }
                else if (dev.IAPIVersion == IAPIType.iAPI2)
                {
                    value = String.Format("user={0}&pwd={1}", dev.UserName, convertedStr);
                    newAdminPassword = checkAgainst;
                }
            }

            return value;

        }

        /// <summary>
        /// Convert the result to a percentage to inform the user on 
        /// what percentage of the commend was a sucess.
        /// </summary>
        /// <param name="resultView"></param>
        private string ConvertPercentageResultToString(List<bool> results)
        {
            // Builds "successes REPORT_SUCCESSFUL_CMDS_OUT_OF total"; an empty list gives 0 out of
            // 0.
            int counter = 0;
            int num = results.Count;
            
            foreach (bool result in results)
            {
                if (result)
                {
                    counter++;
                }
            }

            return counter + " " + Resources.REPORT_SUCCESSFUL_CMDS_OUT_OF + " " + num;
        }

        /// <summary>
        /// Populates the iAPI version list.
        /// </summary>
        private void PopulateIAPIVersionList()
        {
            // Each entry is the address, "=", and the enum name of the device's version, which the
            // report builders compare with the text iAPI2.
            foreach (iAPIDevice device in supportedDeviceList)
            {
                iAPIVersionList.Add(device.IPAddress + "=" + device.IAPIVersion);
            }
        }

        /// <summary>
        /// Sets the User Interface Settings
        /// </summary>
        private void SetUISettings(bool enable)
        {
            // true enables the same seven controls that false disables. The display button is
            // enabled here whatever the current selection is.
            if (enable)
            {
                btn_Close.Enabled = true;
                btn_DisplayDetailedReport.Enabled = true;
                btn_ViewDetailedReport.Enabled = true;
                btn_DownloadDetailedReport.Enabled = true;
                radioBtn_txtFormat.Enabled = true;
                radioBtn_csvFormat.Enabled = true;
                DeviceList_ListView.Enabled = true;
            }
            else
            {
                btn_Close.Enabled = false;
                btn_DisplayDetailedReport.Enabled = false;
                btn_ViewDetailedReport.Enabled = false;
                btn_DownloadDetailedReport.Enabled = false;
                radioBtn_txtFormat.Enabled = false;
                radioBtn_csvFormat.Enabled = false;
                DeviceList_ListView.Enabled = false;
            }
        }

        /// <summary>
        /// Updates the Device Credential Info
        /// </summary>
        /// <param name="dev"></param>
        private void UpdateDeviceCredentialInfo(iAPIDevice dev)
        {
            // The close-time warning is armed even when no new password is known.
            passwordChangeDetected = true; 
            if (newAdminPassword != "")
            {
                // A new password equal to the default one returns the device to default
                // credentials and the default icon. Any other password marks master credentials,
                // with a strong or weak icon chosen by isEnhancedPasswordCriteriaMet.
                if (newAdminPassword != "admin")
                {
                    dev.CredentialsType = CredentialsType.MasterCredentials;
                    if (isEnhancedPasswordCriteriaMet(newAdminPassword))
                    {
                        dev.IconsType = IconsType.StrongIcon;
                    }
                    else
                    {
                        dev.IconsType = IconsType.WeakIcon;
                    }
                }
                else
                {
                    dev.CredentialsType = CredentialsType.DefaultCredentials;
                    dev.IconsType = IconsType.DefaultIcon;
                }
                // The updated device is added to UpdateDeviceCredentials' list in either branch.
                UpdateDeviceCredentials.AddUpdatedDeviceToTheList(dev);
            }
        }

        /// <summary>
        /// Hides the value of password commands before they are written to the trace log.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private static string MaskSecretForLog(string cmd)
        {
            // When the name before the first "=" contains Password (case-sensitive), the name and
            // "=" are kept and the value is replaced with four asterisks. Example:
            // "Smtp.Password=x" becomes "Smtp.Password=****", while "Smtp.UserName=u" passes
            // unchanged.
            if (string.IsNullOrEmpty(cmd))
            {
                return cmd;
            }
            int pos = cmd.IndexOf("=");
            if (pos > 0 && cmd.Substring(0, pos).Contains("Password"))
            {
                return cmd.Substring(0, pos + 1) + "****";
            }
            return cmd;
        }

        /// <summary>
        /// This method takes the given property set and converts it into iAPI calls.
        /// </summary>        
        /// <param name="iAPIManager"></param>
        /// <param name="iAPIDevice"></param>
        /// <param name="iAPIcmd"></param>
        /// <returns></returns>
        private bool SetMotionDetectionSettingsViaAPI(IAPIManager iAPIManager, iAPIDevice iAPIDevice, string iAPIcmd, bool runActionEventUpdate)
        {
            // With runActionEventUpdate false, it converts one group to commands for the device's
            // version, sends them and records one result per command in
            // motionDetectionExpandedPropertyListResults. With true, it sends disabling commands
            // for every action event that no group enabled and records nothing. The return value
            // is isCMDsAccepted, which starts true and is cleared only by the cases that set it
            // explicitly, not by every failed command.
            List<string> iAPIcmds = new List<string>();
            bool finalResult = true;
            bool isActiveEvent = false;
            bool isCMDsAccepted = true;
            // Limited to this call, so the DevStatus read below happens at most once per group.
            checkIfSDCardExists = false;

            if (resultsBackup.Count > 0)
            {
                // resultsBackup describes only the current group.
                resultsBackup.Clear();
            }

            if (!runActionEventUpdate)
            {
                if (iAPIDevice.IAPIVersion == IAPIType.iAPI3)
                {
                    iAPIcmds = ConvertMotionDetectionGroupsToIAPICall_IAPI3(iAPIcmd);
                }
                else if (iAPIDevice.IAPIVersion == IAPIType.iAPI2)
                {
                    iAPIcmds = ConvertMotionDetectionGroupsToIAPICall_IAPI2(iAPIcmd);
                }

                foreach (string ncmd in iAPIcmds)
                {
                    // The NOT SUPPORTED marker, which the iAPI2 conversion produces for CIFS,
                    // records one failed result and stops the group.
                    if (!ncmd.Equals("NOT SUPPORTED"))
                    {
                        // IGNORE is accepted without a request and records no result.
                        if (ncmd.Equals("IGNORE"))
                        {
                            //special case with IAPI v2 devices
                            //it does not support secondary stream (ie profile 2)
                            isCMDsAccepted = true;
                        }
                        else
                        {
                            //Start of ActionEvent: Record check
                            if (!checkIfSDCardExists && ncmd.Contains("Record."))
                            {
                                checkIfSDCardExists = true;
                                // If the group's first Record. command finds no SD card, six
                                // failed results are recorded, one for each Record line the iAPI3
                                // report prints, and the rest of the group is skipped. With a card
                                // present, one success is recorded for the card check line and the
                                // command is then sent like the others.
                                if (!GetHttpUpdateRequestResult(iAPIManager, iAPIDevice, "DevStatus", false))
                                {
                                    isSDCardAvailable = false;
                                    isCMDsAccepted = false;
                                    for (int i = 0; i < 6; i++)
                                    {
                                        AddNewMotionDetectionExpandedresult(iAPIDevice.IPAddress, isCMDsAccepted);
                                        System.Diagnostics.Trace.WriteLine("****************************************************");
                                        System.Diagnostics.Trace.WriteLine("Track Motion Detetcion Results");
                                        System.Diagnostics.Trace.WriteLine("Property: Action Event: Record ");
                                        System.Diagnostics.Trace.WriteLine("Result: " + isCMDsAccepted.ToString());
                                        System.Diagnostics.Trace.WriteLine("****************************************************");
                                    }
                                    break;
                                }
                                else
                                {
                                    isSDCardAvailable = true;
                                    AddNewMotionDetectionExpandedresult(iAPIDevice.IPAddress, true);
                                    System.Diagnostics.Trace.WriteLine("****************************************************");
                                    System.Diagnostics.Trace.WriteLine("Track Motion Detetcion Results");
                                    System.Diagnostics.Trace.WriteLine("Property: " + MaskSecretForLog(ncmd));
                                    System.Diagnostics.Trace.WriteLine("Result: " + isCMDsAccepted.ToString());
                                    System.Diagnostics.Trace.WriteLine("****************************************************");
                                }
                            }
                            //End of ActionEvent: Record check
                            if (ncmd.Equals("Smtp.Enabled=1"))
                            {
                                // Smtp.Enabled=1 is sent as a plain update. Its result is recorded
                                // but never clears finalResult and never enters resultsBackup.
                                isActiveEvent = GetHttpUpdateRequestResult(iAPIManager, iAPIDevice, ncmd, true);
                                AddNewMotionDetectionExpandedresult(iAPIDevice.IPAddress, isActiveEvent);
                                System.Diagnostics.Trace.WriteLine("****************************************************");
                                System.Diagnostics.Trace.WriteLine("Track Motion Detetcion Results");
                                System.Diagnostics.Trace.WriteLine("Property: " + MaskSecretForLog(ncmd));
                                System.Diagnostics.Trace.WriteLine("Result: " + isCMDsAccepted.ToString());
                                System.Diagnostics.Trace.WriteLine("****************************************************");
                            }
                            else
                            {
                                // Other commands use the detailed request. Any failure clears
                                // finalResult, and the result pair is kept for ApproveResults.
                                bool[] tempResult = GetHttpUpdateRequestDetailedResult(iAPIManager, iAPIDevice, ncmd);
                                AddNewMotionDetectionExpandedresult(iAPIDevice.IPAddress, tempResult[0]);
                                System.Diagnostics.Trace.WriteLine("****************************************************");
                                System.Diagnostics.Trace.WriteLine("Track Motion Detetcion Results");
                                System.Diagnostics.Trace.WriteLine("Property: " + MaskSecretForLog(ncmd));
                                System.Diagnostics.Trace.WriteLine("Result: " + isCMDsAccepted.ToString());
                                System.Diagnostics.Trace.WriteLine("****************************************************");
                                if (!tempResult[0])
                                {
                                    finalResult = false;
                                }
                                resultsBackup.Add(tempResult);
                                
                            }
                        }
                    }
                    else
                    {
                        isCMDsAccepted = false;
                        AddNewMotionDetectionExpandedresult(iAPIDevice.IPAddress, isCMDsAccepted);
                        System.Diagnostics.Trace.WriteLine("****************************************************");
                        System.Diagnostics.Trace.WriteLine("Track Motion Detetcion Results");
                        System.Diagnostics.Trace.WriteLine("Property: " + MaskSecretForLog(ncmd));
                        System.Diagnostics.Trace.WriteLine("Result: " + isCMDsAccepted.ToString());
                        System.Diagnostics.Trace.WriteLine("****************************************************");
                        break;
                    }
                }

                // For iAPI3, the group's overall outcome goes to isMotionDetectionEnabled.
                // ApproveResults can still approve a failed Enabled or Disabled group, but a
                // failed action event group stays failed.
                if (iAPIDevice.IAPIVersion == IAPIType.iAPI3)
                {
                    isMotionDetectionEnabled = finalResult;
                    //Start of Approve fault action.
                    if (!finalResult)
                    {
                        if (iAPIcmd.Contains("[Motion Detection=Enabled]") | iAPIcmd.Contains("[Motion Detection=Disabled]"))
                        {
                            finalResult = ApproveResults(resultsBackup);
                        }
                        isCMDsAccepted = finalResult;
                        isMotionDetectionEnabled = finalResult;
                    }
                    //End of Approve fault action.
                }
                else if (!finalResult)
                {
                    // For iAPI2, any failed detailed command makes the whole group fail.
                    isCMDsAccepted = false;
                }
            }
            else
            {
                //For IAPI Version 3 Devices
                if (iAPIDevice.IAPIVersion == IAPIType.iAPI3)
                {
                    // Example: enabledActionEvents "1", "0", "0", "0" with faultActionSelected "2"
                    // sends Action.2.Smtp.Enabled=0, Action.2.Ftp.Enabled=0 and
                    // Action.2.Cifs.Enabled=0.
                    if (enabledActionEvents[0].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Action.{0}.Record.Enabled={1}", faultActionSelected, enabledActionEvents[0]));
                    }
                    if (enabledActionEvents[1].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Action.{0}.Smtp.Enabled={1}", faultActionSelected, enabledActionEvents[1]));
                    }
                    if (enabledActionEvents[2].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Action.{0}.Ftp.Enabled={1}", faultActionSelected, enabledActionEvents[2]));
                    }
                    if (enabledActionEvents[3].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Action.{0}.Cifs.Enabled={1}", faultActionSelected, enabledActionEvents[3]));
                    }
                }
                //For IAPI Version 2 Devices                
                else if (iAPIDevice.IAPIVersion == IAPIType.iAPI2)
                {
                    // iAPI2 has no CIFS disabling command; its SD, SMTP and FTP recording switches
                    // are turned off instead.
                    if (enabledActionEvents[0].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Motion.SdRec={0}", enabledActionEvents[0]));
                    }
                    if (enabledActionEvents[1].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Motion.SmtpRec={0}", enabledActionEvents[1]));
                    }
                    if (enabledActionEvents[2].Equals("0"))
                    {
                        iAPIcmds.Add(String.Format("Motion.FtpRec={0}", enabledActionEvents[2]));
                    }
                }

                foreach (string ncmd in iAPIcmds)
                {
                    // On iAPI2, a converted CIFS group stops the pass at the first command and
                    // reports failure.
                    if (!(iAPIDevice.IAPIVersion == IAPIType.iAPI2 && enabledActionEvents[3] == "1")) //does not include CIFS
                    {
                        // && binds tighter than ||, so a command is sent if it is not a Record
                        // command, or if it is one and isSDCardAvailable is true; otherwise it
                        // counts as not accepted. Every earlier call of this method cleared the
                        // flag on exit, so it is true here only if a Record.Enabled or
                        // Record.StreamId command handled after the last group read DevStatus
                        // successfully.
                        if (!ncmd.Contains(".Record.") && !ncmd.Contains("Motion.SdRec") || (isSDCardAvailable && (ncmd.Contains(".Record.") || ncmd.Contains("Motion.SdRec"))))
                        {
                            isCMDsAccepted = GetHttpUpdateRequestResult(iAPIManager, iAPIDevice, ncmd, true);
                            if (!isCMDsAccepted)
                            {
                                finalResult = false;
                            }
                        }
                        else
                        {
                            isCMDsAccepted = false;
                        }
                    }
                    else
                    {
                        isCMDsAccepted = false;
                        break;
                    }
                }

                //Start of Approve fault action.
                if (!finalResult)
                {
                    // Any failed send makes the pass fail, even if the last command succeeded.
                    isCMDsAccepted = false;
                }
                //End of Approve fault action.
                
            }

            // Cleared after every call in both modes, so the next reader sees false until
            // DevStatus is read again, which the next Record command does.
            isSDCardAvailable = false;
            trickleStorCheck = false;

            return isCMDsAccepted;
        }

        /// <summary>
        /// Add a new fault action to the list of results for the device.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="result"></param>
        private void AddNewMotionDetectionExpandedresult(string ipAddress, bool result)
        {
            // Appends the result to this address's entry, creating the entry on first use. Entries
            // and results are never reordered, and the report builders rely on that insertion
            // order.
            bool found = false;
            int position = 0;
            
            try
            {
                if (motionDetectionExpandedPropertyListResults.Count > 0)
                {
                    foreach (MotionDetectionExpandedProperty mDRF in motionDetectionExpandedPropertyListResults)
                    {
                        if (mDRF.GetIPAddress() == ipAddress)
                        {
                            found = true;
                            break;
                        }
                        position ++; 
                    }
                    if (found)
                    {
                        motionDetectionExpandedPropertyListResults.ElementAt(position).AddCMDResultList(result);
                    }
                    else
                    {
                        motionDetectionExpandedPropertyListResults.Add(new MotionDetectionExpandedProperty(ipAddress, result));
                    }
                }
                else
                {
                    motionDetectionExpandedPropertyListResults.Add(new MotionDetectionExpandedProperty(ipAddress, result));
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }                       
        }

        /// <summary>
        /// Get the IP addresses with their Motion Detection results.
        /// </summary>
        /// <param name="ipAddress">An IAPI3 device IP Address.</param>
        /// <returns></returns>
        private MotionDetectionExpandedProperty GetMotionDetectionExpandedresult(string ipAddress)
        {
            // Returns the first entry with this address, or null when there is none. The report
            // builders then throw on their first read and return the text built so far.
            MotionDetectionExpandedProperty mDRF = null;
            try
            {
                foreach (MotionDetectionExpandedProperty mDRF_temp in motionDetectionExpandedPropertyListResults)
                {
                    if (mDRF_temp.GetIPAddress() == ipAddress)
                    {
                        mDRF = mDRF_temp;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception Error: " + ex.ToString());
            }
            return mDRF;            
        }

        /// <summary>
        /// Determines if the device passed the stages of the algorithm for enabling fault actions:
        /// the first step failed with its secondary result set, the second step succeeded and all further steps succeeded.
        /// </summary>
        /// <param name="resultBackup"></param>
        /// <returns></returns>
        private bool ApproveResults(List<bool[]> resultBackup)
        {
            //resultBackup.ElementAt(Step#, Secondary Boolean Result)
            if (!resultBackup.ElementAt(0)[0])
            {
                // Example: (false,true), (true,_), (true,_) is approved, while (false,false) or a
                // first step that succeeded is not. Reaching step 1 requires the list to hold at
                // least two entries.
                if (resultBackup.ElementAt(0)[1])
                {
                    if (resultBackup.ElementAt(1)[0])
                    {
                        // Every step from index 2 onward must have succeeded; their secondary
                        // flags are not checked.
                        for (int i = 2; i < resultBackup.Count; i++)
                        {
                            if (!resultBackup.ElementAt(i)[0])
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convert MD group settings into iAPI Version 3 calls.
        /// </summary>
        /// <param name="iAPIcmd">MD group</param>
        /// <returns></returns>
        private List<string> ConvertMotionDetectionGroupsToIAPICall_IAPI3(string iAPIcmd)
        {
            // Groups look like "[Motion Detection=Kind]values", with ";" between the values, and
            // an Enabled group also carries "|" followed by the mask. The kind is the text between
            // the first character and the first "]". A malformed group throws inside the method;
            // the catch returns the commands built so far, possibly none, and an empty list sends
            // nothing and counts as success.
            string faultAction = "";
            List<string> iAPICall = new List<string>();
            string determineActionEvent = "";

            try
            {
                int index = iAPIcmd.IndexOf("]");
                determineActionEvent = iAPIcmd.Substring(1, index - 1);
                
                //convert MD group string into the corresponding iAPI v3 CGI commands.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))
                {
                    // Enabled: the mask is the text after the first "|" up to the next ";", and
                    // the values are the text between "]" and "|". Example: "[Motion
                    // Detection=Enabled]1;Medium;x2;1|m;y" sends Motion.Enabled=1,
                    // Motion.1.Enabled=1, Motion.1.Mask=m, Motion.1.Sensitivity=Medium,
                    // Motion.1.Action=2 and Stream.1.Enabled=1, and sets faultActionSelected to 2.
                    index = iAPIcmd.IndexOf("|");
                    faultAction = iAPIcmd.Substring(index + 1);

                    index = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(0, index);

                    index = iAPIcmd.IndexOf("]");
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    index = iAPIcmd.IndexOf("|");
                    iAPIcmd = iAPIcmd.Substring(0, index);

                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    iAPICall.Add("Motion.Enabled=" + iAPIParam[0]);
                    iAPICall.Add("Motion.1.Enabled=" + iAPIParam[0]);
                    iAPICall.Add("Motion.1.Mask=" + faultAction);
                    iAPICall.Add("Motion.1.Sensitivity=" + iAPIParam[1]);
                    iAPIParam[2] = iAPIParam[2].Substring(iAPIParam[2].Length - 1);
                    iAPICall.Add("Motion.1.Action=" + iAPIParam[2]);
                    iAPICall.Add(String.Format("Stream.{0}.Enabled", iAPIParam[3]) + "=1");
                    faultActionSelected = iAPIParam[2];
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    // index still points at the first "]", so the value is everything after it.
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    iAPICall.Add("Motion.Enabled=" + iAPIcmd);
                    iAPICall.Add("Motion.1.Enabled=" + iAPIcmd);
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0;1;5;15"
                {
                    // Record: the values are enabled, stream, post and pre, in that order.
                    // Example: "0;s1;5;15" sends Record.Enabled=0, Record.StreamId=1,
                    // Record.Duration.Pre=15 and Record.Duration.Post=5, then enables the record
                    // action for faultActionSelected.
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    iAPICall.Add("Record.Enabled=" + iAPIParam[0]);
                    iAPIParam[1] = iAPIParam[1].Substring(iAPIParam[1].Length - 1);
                    iAPICall.Add("Record.StreamId=" + iAPIParam[1]);
                    iAPICall.Add("Record.Duration.Pre=" + iAPIParam[3]);
                    iAPICall.Add("Record.Duration.Post=" + iAPIParam[2]);
                    iAPICall.Add(String.Format("Action.{0}.Record.Enabled={1}", faultActionSelected, "1"));
                    enabledActionEvents[0] = "1";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    // SMTP: Smtp.Enabled=1 comes first, and SetMotionDetectionSettingsViaAPI sends
                    // it as a plain update. The username and password are sent only when there are
                    // exactly seven values.
                    iAPICall.Add("Smtp.Enabled=1");
                    iAPICall.Add("Smtp.Server=" + iAPIParam[0]);
                    iAPICall.Add("Smtp.ServerPort=" + iAPIParam[1]);
                    iAPICall.Add("Smtp.Sender=" + iAPIParam[2]);
                    iAPICall.Add("Smtp.Recipient=" + iAPIParam[3]);
                    iAPICall.Add("Smtp.AuthEnabled=" + iAPIParam[4]);
                    if (iAPIParam.Length == 7)
                    {
                        iAPICall.Add("Smtp.UserName=" + iAPIParam[5]);
                        iAPICall.Add("Smtp.Password=" + iAPIParam[6]);
                    }
                    iAPICall.Add(String.Format("Action.{0}.Smtp.Enabled={1}", faultActionSelected, "1"));
                    enabledActionEvents[1] = "1";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    // FTP takes eight values, or nine when a trickle cap follows the trickle flag.
                    iAPICall.Add("Ftp.Enabled=" + iAPIParam[0]);
                    iAPICall.Add("Ftp.SecureEnabled=" + iAPIParam[1]);
                    iAPICall.Add("Ftp.Server=" + iAPIParam[2]);
                    iAPICall.Add("Ftp.ServerPort=" + iAPIParam[3]);
                    iAPICall.Add("Ftp.UserName=" + iAPIParam[4]);
                    iAPICall.Add("Ftp.Password=" + iAPIParam[5]);
                    iAPICall.Add("Ftp.UploadPath=" + iAPIParam[6]);
                    iAPICall.Add("Network.Trickle.Enabled=" + iAPIParam[7]);

                    if (iAPIParam.Length == 9)
                    {
                        //Checks the size of the param since Trickle Enable makes the final value not required for Ftp
                        iAPICall.Add("Network.Trickle.Cap=" + iAPIParam[8]);
                    }

                    iAPICall.Add(String.Format("Action.{0}.Ftp.Enabled={1}", faultActionSelected, "1"));
                    enabledActionEvents[2] = "1";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    iAPICall.Add("Cifs.Enabled=" + iAPIParam[0]);
                    iAPICall.Add("Cifs.NetworkPath=" + iAPIParam[1]);

                    // The domain command is skipped when the third value is the placeholder.
                    if (!iAPIParam[2].Equals(IGNOREDVALUE))
                    {
                        iAPICall.Add("Cifs.Domain=" + iAPIParam[2]);
                    }

                    iAPICall.Add("Cifs.UserName=" + iAPIParam[3]);
                    iAPICall.Add("Cifs.Password=" + iAPIParam[4]);
                    iAPICall.Add(String.Format("Action.{0}.Cifs.Enabled={1}", faultActionSelected, "1"));
                    enabledActionEvents[3] = "1";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }
            return iAPICall;
        }

        /// <summary>
        /// Convert MD group settings into iAPI Version 2 calls.
        /// </summary>
        /// <param name="iAPIcmd">MD group</param>
        /// <returns></returns>
        private List<string> ConvertMotionDetectionGroupsToIAPICall_IAPI2(string iAPIcmd)
        {
            string faultAction = "";
            List<string> iAPICall = new List<string>();
            string determineActionEvent = "";

            try
            {
                // The same group layout as the iAPI3 conversion, mapped to iAPI2 names. A
                // malformed group likewise returns the commands built before the exception.
                int index = iAPIcmd.IndexOf("]");
                determineActionEvent = iAPIcmd.Substring(1, index - 1);
                
                //convert MD group string into the corresponding iAPI v2 CGI commands.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))
                {
                    // Unlike iAPI3, the mask is everything after the first ";" that follows "|".
                    // Example: "[Motion Detection=Enabled]1;High|a;b" sends Motion.Block=b,
                    // Motion.Enable=1 and Motion.Level=3, in that order.
                    index = iAPIcmd.IndexOf("|");
                    faultAction = iAPIcmd.Substring(index + 1);

                    index = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(index + 1);

                    index = iAPIcmd.IndexOf("]");
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    index = iAPIcmd.IndexOf("|");
                    iAPIcmd = iAPIcmd.Substring(0, index);

                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    iAPICall.Add("Motion.Block=" + faultAction);
                    iAPICall.Add("Motion.Enable=" + iAPIParam[0]);
                    
                    // Sensitivity names map Lowest to 0 through Highest to 4; any other text is
                    // sent unchanged.
                    if (iAPIParam[1].Equals("Lowest"))
                    {
                        iAPIParam[1] = "0";
                    }
                    else if (iAPIParam[1].Equals("Low"))
                    {
                        iAPIParam[1] = "1";
                    }
                    else if (iAPIParam[1].Equals("Medium"))
                    {
                        iAPIParam[1] = "2";
                    }
                    else if (iAPIParam[1].Equals("High"))
                    {
                        iAPIParam[1] = "3";
                    }
                    else if (iAPIParam[1].Equals("Highest"))
                    {
                        iAPIParam[1] = "4";
                    }

                    iAPICall.Add("Motion.Level=" + iAPIParam[1]);
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    iAPICall.Add("Motion.Enable=" + iAPIcmd);
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0"
                {
                    // Record adds Motion.SdRec=1 only when this was the device's first action
                    // event group; otherwise the group sends nothing.
                    if (actionEventRecord == true)
                    {
                        iAPICall.Add("Motion.SdRec=1");
                        enabledActionEvents[0] = "1";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    // SMTP on iAPI2 sends no port and no enable command. The action switch follows
                    // only for the first action event group.
                    iAPICall.Add("Smtp.ServerIP=" + iAPIParam[0]);
                    iAPICall.Add("Smtp.Sender=" + iAPIParam[2]);
                    iAPICall.Add("Smtp.Receiver=" + iAPIParam[3]);
                    iAPICall.Add("Smtp.AuthEnable=" + iAPIParam[4]);
                    if (iAPIParam.Length == 7)
                    {
                        iAPICall.Add("Smtp.UserName=" + iAPIParam[5]);
                        iAPICall.Add("Smtp.Password=" + iAPIParam[6]);
                    }
                    if (actionEventEmail == true)
                    {
                        iAPICall.Add("Motion.SmtpRec=1");
                        enabledActionEvents[1] = "1";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    iAPIcmd = iAPIcmd.Substring(index + 1);
                    string[] iAPIParam = GetListOfParam(iAPIcmd);

                    // FTP uses values 2 to 6 only; the enable, secure and trickle values are not
                    // sent.
                    iAPICall.Add("Ftp.ServerIP=" + iAPIParam[2]);
                    iAPICall.Add("Ftp.ServerPort=" + iAPIParam[3]);
                    iAPICall.Add("Ftp.UserName=" + iAPIParam[4]);
                    iAPICall.Add("Ftp.Password=" + iAPIParam[5]);
                    iAPICall.Add("Ftp.UploadPath=" + iAPIParam[6]);
                    if (actionEventFTP == true)
                    {
                        iAPICall.Add("Motion.FtpRec=1");
                        enabledActionEvents[2] = "1";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    // CIFS yields only the marker, which fails the group, and it marks the slot so
                    // the disable pass stops on iAPI2.
                    iAPICall.Add("NOT SUPPORTED");
                    enabledActionEvents[3] = "1";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }
            return iAPICall;
        }

        /// <summary>
        /// True when the stored group is the one a detailed report line names. The line holds the
        /// group's display text, as the detailed report converts it (the SMTP group reads
        /// "Action Event: Email").
        /// </summary>
        private bool IsMotionDetectionGroupOfReportLine(string group, string detectedMDType, IAPIType iAPIVersion)
        {
            // A throwaway device that carries only the version lets the conversion render the
            // group the way the detailed report would.
            iAPIDevice device = new iAPIDevice();
            device.IAPIVersion = iAPIVersion;
            return new iAPICommandsConversion(streamConfigurationSettings).ConvertInToFriendlyKey(device, new List<string> { group }).Contains(detectedMDType);
        }

        /// <summary>
        /// Converts the Motion Detection Groups IAPI3 Calls into a TXT file report.
        /// </summary>
        /// <param name="detectedMDType"></param>
        /// <returns></returns>
        private string ConvertMotionDetectionGroupsToReport_IAPI3_Txt(string detectedMDType, string deviceIPAddress)
        {
            // Finds the stored group whose display text equals detectedMDType, the value text from
            // the detailed report. The list holds groups from every device; each device of this form
            // was sent the same groups, so the first match is used. If none matches, the last entry
            // is reported. Report lines call
            // GetCMDResultList in the same order SetMotionDetectionSettingsViaAPI added results
            // for the device, so adding, dropping or reordering a line here changes which result
            // later lines show.
            string temp = "";
            string mDParams = "";
            string determineActionEvent = "";
            int position = 0;

            try
            {
                // When the loop ends, temp and determineActionEvent hold the matching group, or
                // the last group examined. With no stored groups, determineActionEvent stays
                // empty, no branch matches and the method returns an empty string.
                foreach (string item in motionDetectionExpandedPropertyList)
                {
                    temp = item;
                    position = temp.IndexOf("]");
                    determineActionEvent = temp.Substring(1, position - 1);
                    if (IsMotionDetectionGroupOfReportLine(item, detectedMDType, IAPIType.iAPI3))
                    {
                        break;
                    }
                }
                
                // Null for an address that has no recorded results; the first read below then
                // throws and the catch returns what has been built.
                MotionDetectionExpandedProperty mDRT = GetMotionDetectionExpandedresult(deviceIPAddress);

                //convert the iAPI v3 CGI commands to a txt file.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))
                {
                    iAPICommandsConversion iAPICmdsConv = new iAPICommandsConversion(streamConfigurationSettings);
                    position = temp.IndexOf("|");
                    string faultAction = temp.Substring(position + 1);
                    position = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(0, position);

                    position = temp.IndexOf("]");
                    temp = temp.Substring(position + 1);
                    position = temp.IndexOf("|");
                    temp = temp.Substring(0, position);

                    string[] iAPIParam = GetListOfParam(temp);
                    // The first two results, for Motion.Enabled and Motion.1.Enabled, are read and
                    // dropped; the enabled line uses isMotionDetectionEnabled instead.
                    mDRT.GetCMDResultList();
                    mDRT.GetCMDResultList();
                    
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(isMotionDetectionEnabled) + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    // The area line takes the Motion.1.Mask result and prints a fixed pattern
                    // instead of the mask value.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_MOTION_AREA_SETTINGS + "=" + "xxxxx:xxxxx:xxxxx:xxxxx:xxxxx" + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SENSITIVITY + "=" + iAPICmdsConv.GetValueTranslation(iAPIParam[1].ToString()) + "\r\n";

                    // Action values 1 to 5 print a line and read the Action result. Any other
                    // value prints nothing and reads nothing, so the stream line then takes the
                    // Action result.
                    iAPIParam[2] = iAPIParam[2].Substring(iAPIParam[2].Length - 1);
                    if (iAPIParam[2].ToString().Equals("1"))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_1 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("2"))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_2 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("3"))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_3 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("4"))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_4 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("5"))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_5 + "\r\n";
                    }


                    // A value of 1 reports stream 1, and anything else reports stream 2.
                    if (iAPIParam[3].ToString() == "1")
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_STREAM_NUMBER + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1 + "\r\n";
                    }
                    else
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_STREAM_NUMBER + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM2 + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    temp = temp.Substring(position + 1);
                    // Disabled sent two commands, so two results are read and dropped; the line
                    // itself uses isMotionDetectionEnabled.
                    bool enableMotionProp = mDRT.GetCMDResultList();
                    bool iAPIParam1Prop = mDRT.GetCMDResultList();

                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(isMotionDetectionEnabled) + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0;0;5;15"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);
                    iAPIParam[1] = iAPIParam[1].Substring(iAPIParam[1].Length - 1);
                    
                    // Six lines in the order the results were recorded: the card check, enabled
                    // and stream source, then pre (the fourth value) and post (the third value),
                    // then the action switch.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SD_CARD_CHECK + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD_SOURCE + "=" + iAPIParam[1] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PRE_EVENT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_POST_EVENT + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);
                    
                    // Lines follow the send order: enable, server, port, sender, recipient and
                    // authentication, then username and password for seven-value groups, then the
                    // action switch.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAIL_SERVER + "=" + iAPIParam[0] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SERVER_PORT + "=" + iAPIParam[1] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FROM_ADDRESS + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_TO_ADDRESS + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USE_AUTHENTICATION + "=" + ConvertIntValueToTrueFalse(iAPIParam[4]) + "\r\n";

                    if (iAPIParam.Length == 7)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[5] + "\r\n";
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[6] + "\r\n";
                    }
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    // Ftp.SecureEnabled is sent second; its line stays below the port line.
                    bool secureFtpResult = mDRT.GetCMDResultList();
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_SERVER + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_PORT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(secureFtpResult) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SECURE_FTP + "=" + ConvertIntValueToTrueFalse(iAPIParam[1]) + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[5] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_UPLOAD_PATH + "=" + iAPIParam[6] + "\r\n";
                    // The trickle flag is shown as the limit line, and the optional cap as the
                    // maximum rate.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_LIMIT_TRANSFER_RATE + "=" + ConvertIntValueToTrueFalse(iAPIParam[7]) + "\r\n";
                    if (iAPIParam.Length == 9)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAX_TRANSFER_RATE + "=" + iAPIParam[8] + "\r\n";
                    }
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";

                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);
                    
                    // The domain line appears, and reads a result, only when a domain was sent.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_NETWORK_PATH + "=" + iAPIParam[1] + "\r\n";
                    if (!iAPIParam[2].Equals(IGNOREDVALUE))
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_DOMAIN_NAME + "=" + iAPIParam[2] + "\r\n";
                    }
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_CIFS_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }            
            return mDParams;
        }

        /// <summary>
        /// Converts the Motion Detection Groups IAPI2 Calls into a TXT file report.
        /// </summary>
        /// <param name="detectedMDType"></param>
        /// <returns></returns>
        private string ConvertMotionDetectionGroupsToReport_IAPI2_Txt(string detectedMDType, string deviceIPAddress)
        {
            string temp = "";
            string mDParams = "";
            string determineActionEvent = "";
            int position = 0;

            try
            {
                // The group lookup works as in the iAPI3 report, but the group is rendered with
                // iAPI2 names.
                foreach (string item in motionDetectionExpandedPropertyList)
                {
                    temp = item;
                    position = temp.IndexOf("]");
                    determineActionEvent = temp.Substring(1, position - 1);
                    if (IsMotionDetectionGroupOfReportLine(item, detectedMDType, IAPIType.iAPI2))
                    {
                        break;
                    }
                }
                
                MotionDetectionExpandedProperty mDRT = GetMotionDetectionExpandedresult(deviceIPAddress);

                //convert the iAPI v2 CGI commands to a txt file.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))//Example: "Motion Detection=Enabled|0;0"
                {
                    position = temp.IndexOf("|");
                    string faultAction = temp.Substring(position + 1);
                    position = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(position + 1);

                    position = temp.IndexOf("]");
                    temp = temp.Substring(position + 1);
                    position = temp.IndexOf("|");
                    temp = temp.Substring(0, position);

                    string[] iAPIParam = GetListOfParam(temp);
                    // Motion.Block is sent first; its result goes on the area line below.
                    bool motionAreaResult = mDRT.GetCMDResultList();

                    // Results are read in send order: Block was held above, Enable goes to this
                    // line, and Level goes to the sensitivity line.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList())  + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";

                    // The sensitivity names that the iAPI2 conversion maps to numbers are shown
                    // here as their display texts.
                    if (iAPIParam[1].Equals("Lowest"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST;
                    }
                    else if (iAPIParam[1].Equals("Low"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW;
                    }
                    else if (iAPIParam[1].Equals("Medium"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
                    }
                    else if (iAPIParam[1].Equals("High"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH;
                    }
                    else if (iAPIParam[1].Equals("Highest"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST;
                    }

                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SENSITIVITY + "=" + iAPIParam[1].ToString() + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(motionAreaResult) + DiscoveryTool.Properties.Resources.REPORT_MD_MOTION_AREA_SETTINGS + "=" + "xxxxx:xxxxx:xxxxx:xxxxx:xxxxx" + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    temp = temp.Substring(position + 1);
                    // Disabled sent one command, so one result is read.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0"
                {
                    // Tested against the form's field, which at report time holds the last
                    // device's value, not necessarily this device's.
                    if (actionEventRecord == true)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // Four lines, or six for seven-value groups, then the action line only when
                    // actionEventEmail is set, matching the commands the iAPI2 conversion
                    // produced.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAIL_SERVER + "=" + iAPIParam[0] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FROM_ADDRESS + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_TO_ADDRESS + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USE_AUTHENTICATION + "=" + ConvertIntValueToTrueFalse(iAPIParam[4]) + "\r\n";

                    if (iAPIParam.Length == 7)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[5] + "\r\n";
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[6] + "\r\n";
                    }
                    if (actionEventEmail == true)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // Five lines for server, port, username, password and upload path, the only
                    // FTP values iAPI2 sends.
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_SERVER + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_PORT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[5] + "\r\n";
                    mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_UPLOAD_PATH + "=" + iAPIParam[6] + "\r\n";
                    
                    if (actionEventFTP == true)
                    {
                        mDParams = mDParams + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    // No result is read here, although sending the group recorded one failed
                    // result for the NOT SUPPORTED marker.
                    mDParams = mDParams + DiscoveryTool.Properties.Resources.REPORT_MD_NOT_SUPPORTED_BY_THIS_CAMERA_MODEL + "\r\n";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }           
            return mDParams;
        }

        /// <summary>
        /// Converts the Motion Detection Groups IAPI3 Calls into a CSV file report.
        /// </summary> 
        /// <param name="detectedMDType"></param>
        /// <returns></returns>
        private string ConvertMotionDetectionGroupsToReport_IAPI3_Csv(string detectedMDType, string deviceName, string deviceIPAddress)
        {
            string temp = "";
            string mDParams = "";
            string determineActionEvent = "";
            int position = 0;

            try
            {
                // The same lookup and result order as the iAPI3 txt builder. Each line is
                // "name,address,result,text", and the result text ends with a space.
                foreach (string item in motionDetectionExpandedPropertyList)
                {
                    temp = item;
                    position = temp.IndexOf("]");
                    determineActionEvent = temp.Substring(1, position - 1);
                    if (IsMotionDetectionGroupOfReportLine(item, detectedMDType, IAPIType.iAPI3))
                    {
                        break;
                    }
                }
                
                MotionDetectionExpandedProperty mDRT = GetMotionDetectionExpandedresult(deviceIPAddress);

                //convert the iAPI v3 CGI commands to a csv file.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))
                {
                    iAPICommandsConversion iAPICmdsConv = new iAPICommandsConversion(streamConfigurationSettings);
                    position = temp.IndexOf("|");
                    string faultAction = temp.Substring(position + 1);
                    position = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(0, position);

                    position = temp.IndexOf("]");
                    temp = temp.Substring(position + 1);
                    position = temp.IndexOf("|");
                    temp = temp.Substring(0, position);

                    string[] iAPIParam = GetListOfParam(temp);
                    // The two results for Motion.Enabled and Motion.1.Enabled are dropped, as in
                    // the txt builder.
                    mDRT.GetCMDResultList();
                    mDRT.GetCMDResultList();

                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(isMotionDetectionEnabled) + "," + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," +  ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_MOTION_AREA_SETTINGS + "=" + "xxxxx:xxxxx:xxxxx:xxxxx:xxxxx" + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SENSITIVITY + "=" + iAPICmdsConv.GetValueTranslation(iAPIParam[1].ToString()) + "\r\n";

                    // Action values outside 1 to 5 print no line and read no result.
                    iAPIParam[2] = iAPIParam[2].Substring(iAPIParam[2].Length - 1);
                    if (iAPIParam[2].ToString().Equals("1"))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_1 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("2"))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_2 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("3"))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_3 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("4"))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_4 + "\r\n";
                    }
                    else if (iAPIParam[2].ToString().Equals("5"))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION + "=" + DiscoveryTool.Properties.Resources.REPORT_MD_FAULT_ACTION_5 + "\r\n";
                    }
                    if (iAPIParam[3].ToString() == "1")
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_STREAM_NUMBER + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM1 + "\r\n";
                    }
                    else
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_STREAM_NUMBER + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_STREAM2 + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    temp = temp.Substring(position + 1);
                    // Both Disabled results are read and dropped; the line uses
                    // isMotionDetectionEnabled.
                    bool enableMotionProp = mDRT.GetCMDResultList();
                    bool iAPIParam1Prop = mDRT.GetCMDResultList();

                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(isMotionDetectionEnabled) + "," + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0;0;5;15"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);
                    iAPIParam[1] = iAPIParam[1].Substring(iAPIParam[1].Length - 1);

                    // The same six Record lines, in the same order, as the txt report.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SD_CARD_CHECK + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD_SOURCE + "=" + iAPIParam[1] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PRE_EVENT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_POST_EVENT + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // SMTP lines in send order, with seven-value groups adding username and
                    // password.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAIL_SERVER + "=" + iAPIParam[0] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SERVER_PORT + "=" + iAPIParam[1] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FROM_ADDRESS + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_TO_ADDRESS + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USE_AUTHENTICATION + "=" + ConvertIntValueToTrueFalse(iAPIParam[4]) + "\r\n";

                    if (iAPIParam.Length == 7)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[5] + "\r\n";
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[6] + "\r\n";
                    }
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // The secure FTP result is read second but printed after the port line,
                    // matching the txt layout.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    bool secureFtpResult = mDRT.GetCMDResultList();
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_SERVER + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_PORT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(secureFtpResult) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_SECURE_FTP + "=" + ConvertIntValueToTrueFalse(iAPIParam[1]) + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[5] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_UPLOAD_PATH + "=" + iAPIParam[6] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_LIMIT_TRANSFER_RATE + "=" + ConvertIntValueToTrueFalse(iAPIParam[7]) + "\r\n";
                    if (iAPIParam.Length == 9)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAX_TRANSFER_RATE + "=" + iAPIParam[8] + "\r\n";
                    }
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // The CIFS domain line appears only when a domain was sent.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_NETWORK_PATH + "=" + iAPIParam[1] + "\r\n";
                    if (!iAPIParam[2].Equals(IGNOREDVALUE))
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_DOMAIN_NAME + "=" + iAPIParam[2] + "\r\n";
                    }
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_CIFS + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_CIFS_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }
            return mDParams;
        }

        /// <summary>
        /// Converts the Motion Detection Groups IAPI2 Calls into a CSV file report.
        /// </summary>
        /// <param name="detectedMDType"></param>
        /// <returns></returns>
        private string ConvertMotionDetectionGroupsToReport_IAPI2_Csv(string detectedMDType, string deviceName, string deviceIPAddress)
        {
            string temp = "";
            string mDParams = "";
            string determineActionEvent = "";
            int position = 0;

            try
            {
                // The same lookup as the iAPI2 txt builder, with one comma-joined line per report
                // line.
                foreach (string item in motionDetectionExpandedPropertyList)
                {
                    temp = item;
                    position = temp.IndexOf("]");
                    determineActionEvent = temp.Substring(1, position - 1);
                    if (IsMotionDetectionGroupOfReportLine(item, detectedMDType, IAPIType.iAPI2))
                    {
                        break;
                    }
                }                
                MotionDetectionExpandedProperty mDRT = GetMotionDetectionExpandedresult(deviceIPAddress);

                //convert the iAPI v2 CGI commands to a csv file.
                if (determineActionEvent.Equals("Motion Detection=Enabled"))//Example: "Motion Detection=Enabled|0;0"
                {
                    position = temp.IndexOf("|");
                    string faultAction = temp.Substring(position + 1);
                    position = faultAction.IndexOf(";");
                    faultAction = faultAction.Substring(position + 1);

                    position = temp.IndexOf("]");
                    temp = temp.Substring(position + 1);
                    position = temp.IndexOf("|");
                    temp = temp.Substring(0, position);

                    string[] iAPIParam = GetListOfParam(temp);
                    // Block's result is held back for the area line, which is written last.
                    bool motionAreaResult = mDRT.GetCMDResultList();
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";

                    if (iAPIParam[1].Equals("Lowest"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOWEST;
                    }
                    else if (iAPIParam[1].Equals("Low"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_LOW;
                    }
                    else if (iAPIParam[1].Equals("Medium"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_MEDIUM;
                    }
                    else if (iAPIParam[1].Equals("High"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGH;
                    }
                    else if (iAPIParam[1].Equals("Highest"))
                    {
                        iAPIParam[1] = DiscoveryTool.Properties.Resources.DISPLAYKEY_VBR_QUALITY_HIGHEST;
                    }

                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SENSITIVITY + "=" + iAPIParam[1].ToString() + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(motionAreaResult) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_MOTION_AREA_SETTINGS + "=" + "xxxxx:xxxxx:xxxxx:xxxxx:xxxxx" + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Disabled")) //Example: "Motion Detection=Disabled|0"
                {
                    temp = temp.Substring(position + 1);
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.DISPLAYKEY_MOTION_DETECTION + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_DISABLED_VALUE + "\r\n";
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: Record")) //Example: "Motion Detection=Action Event: Record|0"
                {
                    // Tested against the form's field, as in the txt builder.
                    if (actionEventRecord == true)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_RECORD + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_RECORD_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: SMTP")) //Example: "Motion Detection=Action Event: SMTP|203.0.113.4;25;from@mail.example;to@mail.example;0;user;123"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // SMTP lines mirror the iAPI2 send order.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_MAIL_SERVER + "=" + iAPIParam[0] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FROM_ADDRESS + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_TO_ADDRESS + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USE_AUTHENTICATION + "=" + ConvertIntValueToTrueFalse(iAPIParam[4]) + "\r\n";

                    if (iAPIParam.Length == 7)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[5] + "\r\n";
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[6] + "\r\n";
                    }
                    if (actionEventEmail == true)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_SMTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_SMTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: FTP")) //Example: "Motion Detection=Action Event: FTP|0;0;203.0.113.4;21;user;123;uploadpath;1;100"
                {
                    temp = temp.Substring(position + 1);
                    string[] iAPIParam = GetListOfParam(temp);

                    // FTP lines mirror the five iAPI2 FTP commands, plus the action line for the
                    // first action event group.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) +","+ DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_SERVER + "=" + iAPIParam[2] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_FTP_PORT + "=" + iAPIParam[3] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_USERNAME + "=" + iAPIParam[4] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_PASSWORD + "=" + iAPIParam[5] + "\r\n";
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_UPLOAD_PATH + "=" + iAPIParam[6] + "\r\n";
                    if (actionEventFTP == true)
                    {
                        mDParams = mDParams + deviceName + "," + deviceIPAddress + "," + ConvertBoolToSucessOrFailureString(mDRT.GetCMDResultList()) + "," + DiscoveryTool.Properties.Resources.REPORT_MD_FTP + " " + DiscoveryTool.Properties.Resources.REPORT_MD_ACTION_FTP_ENABLED + "=" + DiscoveryTool.Properties.Resources.DISPLAYKEY_ENABLED_VALUE + "\r\n";
                    }
                }
                else if (determineActionEvent.Equals("Motion Detection=Action Event: CIFS")) //Example: "Motion Detection=Action Event: CIFS|0;networkpath;IGNORE_THIS;username;password"
                {
                    // N/A fills the result column because no result is read.
                    mDParams = mDParams + deviceName + "," + deviceIPAddress + ",N/A," + DiscoveryTool.Properties.Resources.REPORT_MD_NOT_SUPPORTED_BY_THIS_CAMERA_MODEL + "\r\n";
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Execution Error:" + ex.ToString());
            }            
            return mDParams;
        }

        /// <summary>
        /// Apply enhanced security mode to the device.
        /// </summary>
        /// <param name="iAPIdevice">IAPI device</param>
        /// <param name="cmdList">List of commands.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <returns></returns>
        private List<string> SetEnhancedSecuritySettings(iAPIDevice device, List<string> cmdList, string username, string password, bool isAdjustedUseCase)
        {
            // Reads the new admin username and password from the command list and runs
            // AttemptToEnableEnhancedSecurity. It then removes the Security.Mode, Admin Username
            // and Admin Password commands whatever the outcome, and records the new credentials
            // only on full success. It returns the same list instance it was given.
            bool result = true;
            int pos = 0;
            string[] credentials = new string[2];

            //Find the new admin Username and Password
            for (int i = 0; i < cmdList.Count; i++)
            {
                if (cmdList.ElementAt(i).Contains("Admin Username"))
                {
                    // The value after the first "=" is taken, and with several such commands the
                    // last one wins. A missing command leaves its slot null.
                    pos = cmdList[i].IndexOf("=");
                    credentials[0] = cmdList[i].Substring(pos + 1);
                }

                if (cmdList.ElementAt(i).Contains("Admin Password"))
                {
                    pos = cmdList[i].IndexOf("=");
                    credentials[1] = cmdList[i].Substring(pos + 1);
                }
            }

            // Set before the attempt, so UpdateDeviceCredentialInfo sees it later when
            // QueryDevices counts Enhanced Security Mode=1.
            newAdminPassword = credentials[1];
            int[] TestResults;

            TestResults = AttemptToEnableEnhancedSecurity(device, credentials, username, password, isAdjustedUseCase);
            // Any step left at 0, whether it ran or was skipped, makes the whole attempt fail.
            foreach(int TestResult in TestResults)
            {
                if (TestResult == 0)
                {
                    result = false;
                    break;
                }
            }

            // Scans backwards so RemoveAt does not skip the next entry. This also removes the
            // admin password command that QueryDevices would otherwise move to the end.
            for (int num = cmdList.Count - 1; num >= 0; num--)
            {
                if (cmdList.ElementAt<string>(num).Contains("Security.Mode") || cmdList.ElementAt<string>(num).Contains("Admin Username") || cmdList.ElementAt<string>(num).Contains("Admin Password"))
                {
                    cmdList.RemoveAt(num);
                }
            }

            if (result)
            {
                isEnhancedSecuritySuccessful = true;
                // A flex camera in the adjusted case creates no user: the old one keeps its name.
                enhancedSecurityCred_Username = (isAdjustedUseCase && IsFlexCamera(device.ProductCode)) ? username : credentials[0];
                enhancedSecurityCred_Password = credentials[1];
                // From here on, every request for this device forces digest authentication.
                forceDigestAuth = true;
            }
            else
            {
                // On failure the device keeps its old credentials, and QueryDevices reports
                // Enhanced Security Mode=0.
                isEnhancedSecuritySuccessful = false;
            }

            return cmdList;
        }

        /// <summary>
        /// Set enhanced security Mode to the specified device if possible.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="newCredentials"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="isAdjustedUseCase"></param>
        /// <returns></returns>
        private int[] AttemptToEnableEnhancedSecurity(iAPIDevice device, string[] newCredentials, string username, string password, bool isAdjustedUseCase)
        {
            // Runs up to three steps, each stored as 1 for success or 0 for failure. A step runs
            // only after the previous one succeeded, so a failure leaves every later step at 0;
            // for example, a successful create followed by a failed second step gives 1, 0, 0. All
            // requests pass forceDigestAuth, which is still false here.
            IAPIManager newUserLevelFunc = new IAPIManager();

            int[] Results = new int[3];
            Results[0] = 0;
            Results[1] = 0;
            Results[2] = 0;

            //Create a new token       
            if (!IsFlexCamera(device.ProductCode))
            {
                // Step 0 creates the new administrator while authenticated with the current login;
                // flex cameras skip it and count it as done.
                Results[0] = Convert.ToInt32(newUserLevelFunc.HTTPUpdateRequest(device, String.Format("user={0},password={1},level={2}", newCredentials[0], newCredentials[1], "Administrator"), username, password, "CREATE", forceDigestAuth));
            }
            else
            {
                Results[0] = 1;
            }

            if (!isAdjustedUseCase)
            {
                // Standard path: step 1 deletes the old user while authenticated as the new one,
                // and step 2 switches the mode, also as the new user.
                if (Results[0] == 1)
                {

                    //Delete the old token
                    Results[1] = Convert.ToInt32(newUserLevelFunc.HTTPUpdateRequest(device, String.Format("user={0}", username), newCredentials[0], newCredentials[1], "DELETE", forceDigestAuth));
                }

                if (Results[1] == 1)
                {
                    //Change the Security Mode to Enhanced
                    Results[2] = Convert.ToInt32(newUserLevelFunc.HTTPUpdateRequest(device, "Security.Mode=Enhanced", newCredentials[0], newCredentials[1], "UPDATE", forceDigestAuth));
                }
            }
            else
            {
                // Adjusted path: step 1 keeps the old username but gives it the new password, and
                // step 2 switches the mode.
                string tempUsername = newCredentials[0];
                string tempPassword = newCredentials[1];
                
                if (Results[0] == 1)
                {
                    // Flex and Insight cameras require authentication with the previous user to update an existing one
                    if (IsFlexCamera(device.ProductCode) || IsInsightCamera(device.ProductCode))
                    {
                        tempUsername = username;
                        tempPassword = password;
                    }

                    // Authenticates with the new login, or with the old one on flex and Insight
                    // cameras.
                    Results[1] = Convert.ToInt32(newUserLevelFunc.HTTPUpdateRequest(device, String.Format("user={0},password={1},level={2}", username, newCredentials[1], "Administrator"), tempUsername, tempPassword, "UPDATE", forceDigestAuth));
                }

                // Step 2 authenticates with the new login, or on flex and Insight cameras with the
                // old username and the new password after a one-second pause.
                if (Results[1] == 1)
                {
                    tempUsername = newCredentials[0];
                    tempPassword = newCredentials[1];
                    // After changing the user level password, You need to authenticate with the new user credentials when changing the session authentication mode
                    if (IsFlexCamera(device.ProductCode) || IsInsightCamera(device.ProductCode))
                    {
                        tempUsername = username;
                        tempPassword = newCredentials[1];
                        Thread.Sleep(1000);
                    }

                    Results[2] = Convert.ToInt32(newUserLevelFunc.HTTPUpdateRequest(device, "Security.Mode=Enhanced", tempUsername, tempPassword, "UPDATE", forceDigestAuth));
                }
            }
            // SetEnhancedSecuritySettings treats any 0 in the result as failure.
            return Results;
        }

        /// <summary>
        /// Make sure the admin password is 8 or more characters and matches at least three of:
        /// upper case character, lower case character, number, punctuation character
        /// </summary>
        /// <param name="proposedPassword"></param>
        /// <returns></returns>
        private bool isEnhancedPasswordCriteriaMet(string proposedPassword)
        {
            // Example: "abcdefg1" has lower case and a digit, two classes, and fails; "Abcdefg1"
            // has three and passes; any seven-character password fails at once. A null value
            // throws on Length.
            int counter = 0;
            string matchAZ = "[A-Z]+";
            string matchaz = "[a-z]+";
            string match09 = "[0-9]+";
            // Only the characters listed here count as punctuation. Others, such as "*", "&", "."
            // or a space, count toward no class.
            string matchPunc = @"([@%+\\/'!#$^?:,(){}[\]~\-_`])+";

            if (proposedPassword.Length < 8)
            {
                return false;
            }
            
            if(Regex.IsMatch(proposedPassword, matchAZ))
            {
                counter ++;
            }

            if(Regex.IsMatch(proposedPassword, matchaz))
            {
                counter++;
            }

            if(Regex.IsMatch(proposedPassword, match09))
            {
                counter ++;
            }

            if(Regex.IsMatch(proposedPassword, matchPunc))
            {
                counter++;
            }

            // Three of the four classes are enough; all four are not required.
            if (counter >= 3)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
