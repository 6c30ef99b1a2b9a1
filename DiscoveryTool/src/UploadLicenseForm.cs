/*
 * Lets the user pick a license XML file, checks that it contains a signature element, asks for
 * confirmation, and then, on a background worker, posts the file to every detected device whose
 * MAC address appears as a host_id in it and reboots that device. Control runs from Browse, which
 * stores the chosen path in filePath, to OK, which validates, confirms, starts the worker and
 * blocks on a wait dialog. The worker fills listOfHostIDs and the three public result lists, and
 * the report form shows those lists once this form has closed. filePath, the master credentials
 * captured at construction and the result lists are shared between the UI thread and the worker,
 * so they must be set before the worker starts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    public partial class UploadLicenseForm : Form
    {
        #region Properties
        /// <summary>
        /// Used in the shown code only for the reboot request; the license upload itself is built
        /// directly with HttpWebRequest.
        /// </summary>
        private IAPIManager iAPIManager = new IAPIManager();
        /// <summary>
        /// The constructor replaces this list with the caller's list, so the devices searched are
        /// exactly those passed in.
        /// </summary>
        private List<Device> allDetectedDevices = new List<Device>();
        private List<Device> allLicensedDevices = new List<Device>();
        private List<string> devicesNotDetected = new List<string>();
        /// <summary>
        /// Ids of license lists that ReadLicenseFile has already handled; each call skips these and
        /// takes the next unseen list.
        /// </summary>
        private List<string> listIDScanned = new List<string>();
        private List<Device> devicesToLicense = new List<Device>();
        /// <summary>
        /// Filled by ReadLicenseFile with one descriptive line per device and feature pair whose
        /// list is included by that feature.
        /// </summary>
        private List<string> finalLicenseFiles = new List<string>();
        /// <summary>
        /// Host ids from the license, uppercase and dash-separated, with no duplicates; it is never
        /// reassigned in this class, so it is never null.
        /// </summary>
        private List<string> listOfHostIDs = new List<string>();
        /// <summary>
        /// Devices whose upload and reboot both reported success; passed by reference to the report
        /// form after the worker finishes.
        /// </summary>
        public List<Device> successfulPostDevices = new List<Device>();
        /// <summary>
        /// Devices matched by host id whose upload or reboot failed or threw.
        /// </summary>
        public List<Device> failedPostDevices = new List<Device>();
        /// <summary>
        /// Host id strings from the license that matched no detected device; it holds strings
        /// because there is no Device object for them.
        /// </summary>
        public List<string> undetectedDevices = new List<string>();
        private Thread wait_thread = null;
        /// <summary>
        /// Read from DeviceControl at construction; RebootCamera uses these only when both are
        /// non-empty.
        /// </summary>
        private string masterUserName = "";
        private string masterPassword = "";
        /// <summary>
        /// Counted by ValidateLicenseFile, one per list element; it is incremented on each
        /// validation and not reset here.
        /// </summary>
        private int noOfLists = 0;
        /// <summary>
        /// Compared with noOfLists by ReadLicenseFile, which adds one per call, so the lists are
        /// processed one per call until the counts meet.
        /// </summary>
        private int noOfListsRead = 0;
        /// <summary>
        /// Holds the last validation result; ValidateLicenseFile returns it again when parsing
        /// throws.
        /// </summary>
        private bool validSignature = false;
        /// <summary>
        /// Every XML read and the upload body use this path, so it must name the chosen file before
        /// validation and before the worker starts.
        /// </summary>
        private string filePath = "";
        /// <summary>
        /// Used when a feature element has no max_instances attribute.
        /// </summary>
        private const string DEFAULTMAXINSTANCES = "1";
        /// <summary>
        /// Used when a license element has no expiry attribute.
        /// </summary>
        private const string DEFAULTEXPIRY = "N/A";
        /// <summary>
        /// Default credentials, used for devices reporting DefaultCredentials and by the reboot
        /// whenever master credentials do not apply.
        /// </summary>
        private const string DEFAULT_USERNAME = "admin";
        private const string DEFAULT_PASSWORD = "admin";
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the License Form.
        /// </summary>
        /// <param name="_allDevicesFound">List containing the device(s) found.</param>
        public UploadLicenseForm(List<Device> _allDevicesFound)
        {
            // Shown before the controls exist, so the warning appears even if the user then
            // cancels without choosing a file.
            MessageBox.Show(Properties.Resources.UPLOAD_LICENSE_DESCRIPTION,
                                                Properties.Resources.UPLOAD_LICENSE_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            allDetectedDevices = _allDevicesFound;
            masterUserName = DeviceControl.MasterUsername;
            masterPassword = DeviceControl.MasterPassword;
            // Must run before SetupGUI, which touches controls that only exist after
            // InitializeComponent creates them.
            InitializeComponent();
            SetupGUI();
        }
        #endregion

        #region SetupGUI()
        /// <summary>
        /// Sets up the components on the form.
        /// </summary>
        private void SetupGUI()
        {
            // OK stays disabled until the file dialog returns a non-blank path.
            btn_OK.Enabled = false;
            // With the text box disabled, its text only changes through Browse, although
            // btn_OK_Click still rereads the path from it.
            txtbox_licenseName.Enabled = false;
        }
        #endregion

        #region SelectTextFile()
        /// <summary>
        /// Opens a dialog to search for the License File (.txt)
        /// </summary>
        /// <returns>String containing the full path of the License File.</returns>
        private string SelectTextFile()
        {
            // Starts empty and is turned into null at the end, so callers get null whenever no
            // file was picked or the dialog threw.
            string full_file_path = "";
            try
            {
                // Modal; blocks until the user chooses a file or cancels.
                DialogResult result = openFileDialog.ShowDialog();
                if (result == DialogResult.OK)
                {
                    full_file_path = openFileDialog.FileName;
                    if (!String.IsNullOrWhiteSpace(full_file_path))
                    {
                        // Only a non-blank path enables OK.
                        btn_OK.Enabled = true;
                    }

                }
                else if (result == DialogResult.Cancel)
                {
                    // Cancelling disables OK even when an earlier browse had picked a file, and
                    // the null returned clears that earlier path in the caller.
                    btn_OK.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced; the path stays empty and null is returned.
                Trace.Write(ex.Message + " SelectTextFile()");
            }

            if (full_file_path == "")
            {
                full_file_path = null;
            }
            return full_file_path;
        }
        #endregion

        #region btn_Browse_Click(Object, EventArgs)
        /// <summary>
        /// Occurs when the browse button is clicked.
        /// </summary>
        private void btn_Browse_Click(object sender, EventArgs e)
        {
            // Each click replaces the stored path, including with null when the dialog is
            // cancelled.
            filePath = SelectTextFile();
            txtbox_licenseName.Text = filePath;
        }
        #endregion

        #region btn_OK_Click(Object, EventArgs)
        /// <summary>
        /// Occurs when the "OK" button is clicked.
        /// </summary>
        private void btn_OK_Click(object sender, EventArgs e)
        {
            try
            {
            // The path is reread from the text box, so OK works on whatever Browse last put there.
            filePath = txtbox_licenseName.Text;
            if (!String.IsNullOrWhiteSpace(filePath))
            {
                // Set before any checks; if this form is shown modally, it closes when the handler
                // returns, whether or not the file turns out to be valid.
                DialogResult = System.Windows.Forms.DialogResult.OK;

                    // Passes when at least one signature element exists; it also adds the file's
                    // list count to noOfLists.
                    validSignature = ValidateLicenseFile();

                    if (validSignature)
                    {
                        Console.WriteLine("License file is valid");
                        // Uploads only when the user presses OK in the confirmation box.
                        if (confirmUpload())
                        {
                            // Guards against starting the worker a second time while an upload is
                            // still running.
                            if (!backgroundWorker_UploadLicense.IsBusy)
                            {
                                // DoWork runs on a pool thread; the wait dialog below is given the
                                // worker and blocks this handler while its own message loop keeps
                                // running.
                                backgroundWorker_UploadLicense.RunWorkerAsync();
                                WaitForDeviceListToLoad wait = new WaitForDeviceListToLoad(Properties.Resources.UPLOADING_LICENSE_TITLE, Properties.Resources.WAITFORDEVICELISTTOLOAD_DIALOG_DESCRIPTION, backgroundWorker_UploadLicense);
                                wait.StartPosition = FormStartPosition.CenterParent;
                                wait.ShowDialog();

                                // Runs on the UI thread after the wait dialog's ShowDialog
                                // returns, by which point the result lists have been filled by the
                                // worker.
                                this.Invoke(new Action(delegate ()
                                {
                                    wait.Hide();
                                    wait.Close();
                                    this.Hide();
                                    this.Close();
                                    // Opened after this form is closed, using the three result
                                    // lists collected by UploadLicenseFile.
                                    OpenUploadLicenseReport();
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Shown when no signature element was found or the file could not be
                        // parsed.
                        MessageBox.Show(Properties.Resources.UPLOAD_LICENSE_INVALID_LICENSE_DESC,
                                    Properties.Resources.UPLOAD_LICENSE_INVALID_LICENSE_TITLE,
                                        MessageBoxButtons.OK,MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // Reached when the text box is blank, which happens after a cancelled browse.
                    MessageBox.Show(Properties.Resources.UPLOAD_LICENSE_INVALID_FILE_DESC,
                                        Properties.Resources.UPLOAD_LICENSE_INVALID_LICENSE_TITLE,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

            }
            catch (Exception ex)
            {
                // Any exception, including one from the report or wait dialogs, is only traced.
                Trace.WriteLine(ex.Message);
            }
        }
        #endregion

        #region btn_Cancel_Click(Object, EventArgs)
        /// <summary>
        /// Occurs when the "Cancel" button is clicked.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Setting DialogResult is what ends a modal showing of the form; nothing else is
            // cleaned up here.
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        #endregion

        #region backgroundWorker_UploadLicense_DoWork(Object, DoWorkEventArgs)
        /// <summary>
        /// Runs on the worker thread; exceptions are traced, so the worker always completes without
        /// an error result.
        /// </summary>
        private void backgroundWorker_UploadLicense_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                UploadLicenseFile();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UploadLicense: " + ex.ToString());
            }
        }
        #endregion

        #region confirmUpload()
        /// <summary>
        /// Extracts the file name after the last backslash for the prompt. Example: "C:\lic\a.xml"
        /// (12 chars) sets fromStartSize to 3 and then 7, and at the last index takes Substring(7,
        /// 5) = "a.xml". A path with no backslash is used whole; one ending in a backslash leaves
        /// the name empty, because the last character takes the first branch.
        /// </summary>
        private bool confirmUpload()
        {
            bool shouldUpload = false;
            string deviceInfo = "";
            int stringSize = filePath.Length;
            int fromStartSize = 0;
            int indexCount = 0;

            for (int i = 0; i < stringSize; i++)
            {
                indexCount += 1;
                if (filePath[i].Equals('\\'))
                {
                    fromStartSize = indexCount;
                }
                else if (i == (stringSize - 1))
                {
                    int length = stringSize - fromStartSize;
                    deviceInfo = filePath.Substring(fromStartSize, length);
                }
            }

            // The file name is placed directly in front of the resource texts in one message.
            DialogResult usersChoice = MessageBox.Show(deviceInfo + Properties.Resources.UPLOAD_LICENSE_DESC + Properties.Resources.REBOOT_CAMERA,
                                                    Properties.Resources.UPLOAD_LICENSE_TITLE,
                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning); ;

            // Returns true only for OK; a Cancel shows a second box saying the upload was
            // cancelled before returning false.
            if (usersChoice == DialogResult.OK)
            {
                return shouldUpload = true;
            }
            else if (usersChoice == DialogResult.Cancel)
            {
                MessageBox.Show(Properties.Resources.UPLOAD_LICENSE_CANCEL_UPLOAD_DESC,
                                      Properties.Resources.UPLOAD_LICENSE_CANCEL_UPLOAD_TITLE,
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Information);
                return shouldUpload = false;
            }

            return shouldUpload;
        }
        #endregion

        #region UploadLicenseFile()
        /// <summary>
        /// Uploads the license file to every detected device listed in it
        /// and records which devices succeeded, failed or were not detected.
        /// </summary>
        private void UploadLicenseFile()
        {
            try
            {
                // Fills listOfHostIDs from the file; a parse error here jumps to the catch, so no
                // device is contacted and no completion message is shown.
                GetDevicesFromLicense();
                if (listOfHostIDs != null)
                {
                        // Each detected device is compared in the same dash-separated form as the
                        // host ids, so the MAC's original separator does not matter.
                        foreach (Device device in allDetectedDevices)
                        {
                            // The host ids are read as 00-00-00-00-00-00: the device's MAC is compared in that form.
                            if (listOfHostIDs.Contains(NetUtilities.MacAddressInArpFormat(device.MacAddress)))
                            {
                                // True only when both the POST and the following reboot succeed.
                                if (UploadLicenseToDevice(device))
                                {
                                    successfulPostDevices.Add(device);
                                }

                                else
                                {
                                    // Failures are recorded against the device, not the host id,
                                    // so the report can show its IP address and details.
                                    failedPostDevices.Add(device);
                                }
                            }
                        }

                    // MAC strings of both outcome lists, built so that host ids can be checked
                    // against them below.
                    List<String> successMacAddresses = new List<String>();
                    List<String> failedMacAddresses = new List<String>();

                    foreach (Device successDevices in successfulPostDevices)
                    {
                        successMacAddresses.Add(NetUtilities.MacAddressInArpFormat(successDevices.MacAddress));
                    }

                    foreach (Device failedDevices in failedPostDevices)
                    {
                        failedMacAddresses.Add(NetUtilities.MacAddressInArpFormat(failedDevices.MacAddress));
                    }

                    // Host ids that matched no detected device end up undetected. Example: license
                    // ids AA-.. and BB-.. with only AA detected puts BB-.. in undetectedDevices.
                    foreach (String detectedAddress in listOfHostIDs)
                    {
                        if (!((failedMacAddresses.Contains(detectedAddress)) || (successMacAddresses.Contains(detectedAddress))))
                        {
                            undetectedDevices.Add(detectedAddress);
                        }
                    }
                }

                // Mono: a message box made on this worker thread disables and draws the UI thread's
                // forms from here (libgdiplus from two threads); it is shown on the UI thread, whose
                // wait dialog's loop runs it while this worker waits.
                this.Invoke(new Action(() => MessageBox.Show(Properties.Resources.UPLOAD_LICENSE_ATTEMPT_DESC,
                                Properties.Resources.UPLOAD_LICENSE_ATTEMPT_TITLE,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Information)));

            }
            catch(Exception ex)
            {
                // Whatever was added to the result lists before the exception remains and is still
                // shown by the report.
                Trace.WriteLine("Exception Error: UploadLicenseFile(), " + ex.Message);
            }
        }
        #endregion

        #region GetDevicesFromLicense()
        /// <summary>
        /// Gets list of host_ids from a license file.
        /// Format of host_id: 00-00-00-00-00-00
        /// </summary>
        private void GetDevicesFromLicense()
        {
            // DTDs are parsed, but with a null resolver no external entity or DTD is fetched.
            var settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(filePath, settings);
            // Positions on the root element, so the loop starts reading from its children.
            reader.MoveToContent();

            // Set by a host_id start tag and cleared by any end tag, so only text directly inside
            // host_id is taken as an address.
            bool shouldReadMac = false;
            string macAddress = "";

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "host_id")
                        {
                            shouldReadMac = true;
                        }
                        break;
                    case XmlNodeType.Text:
                        if (shouldReadMac)
                        {
                            macAddress = reader.Value;
                            // Normalises to the ARP form, e.g. "aa:bb:cc:dd:ee:ff" becomes
                            // "AA-BB-CC-DD-EE-FF", so it can match MacAddressInArpFormat.
                            macAddress = macAddress.ToUpper();
                            macAddress = macAddress.Replace(':', '-');
                            // A host id repeated in several lists is stored once, so each device
                            // is uploaded at most once per detected entry.
                            if (!listOfHostIDs.Contains(macAddress))
                            {
                                listOfHostIDs.Add(macAddress);
                            }
                        }
                        break;
                    case XmlNodeType.EndElement:
                        shouldReadMac = false;
                        break;
                }
            }
        }
        #endregion

        #region UploadLicenseToDevice(Device)
        /// <summary>
        /// Uploads the license to the device via http POST request.
        /// Once the license is uploaded to the device, the device will be rebooted.
        /// </summary>
        /// <param name="device">The device to upload the license to.</param>
        /// <returns>True if the license was succesfully uploaded.</returns>
        private bool UploadLicenseToDevice(Device device)
        {
            bool successfulUpload = false;
            try
            {
                // The reboot is attempted only after a successful post, and its result then
                // replaces the upload result.
                successfulUpload = UploadLicenseUsingHttp(device);
                //If file was successfully transfered, then reboot camera.
                if (successfulUpload)
                {
                    successfulUpload = RebootCamera(device);
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported and the method returns false, so the caller counts the
                // device as failed.
                DiagnosticHelper.ReportException(ex, "while attempting to upload license");
            }

            return successfulUpload;
        }
        #endregion

        #region RebootCamera(Device)
        /// <summary>
        /// Reboots the camera.
        /// </summary>
        private bool RebootCamera(Device device)
        {
            bool rebootSuccess = false;

            // Defaults unless the device uses master credentials and both master values are
            // non-empty; the upload instead takes the master values for any type other than
            // DefaultCredentials.
            string username = DEFAULT_USERNAME;
            string password = DEFAULT_PASSWORD;

            try
            {
                if (device.CredentialsType == CredentialsType.MasterCredentials && masterUserName != string.Empty && masterPassword != string.Empty)
                {
                        username = masterUserName;
                        password = masterPassword;
                }

                // The result of this request is the reboot result returned to
                // UploadLicenseToDevice.
                rebootSuccess = iAPIManager.HTTPUpdateRequest(device, "/iAPI/reboot.cgi?",
                                                                        username,
                                                                        password,
                                                                        "UPDATE");
            }
            catch (Exception ex)
            {
                // A thrown exception is traced and reported as a failed reboot.
                Trace.WriteLine("Got an error at RebootCamera. Error: " + ex.Message.ToString());
            }
            return rebootSuccess;
        }
        #endregion

        #region UploadLicenseUsingHttp(Device)
        /// <summary>
        /// Posts the license file to the device as a multipart http request.
        /// </summary>
        /// <param name="device">The device the license is to be uploaded to.</param>
        /// <returns>True if the license was succesfully uploaded.</returns>
        private bool UploadLicenseUsingHttp(Device device)
        {
            bool uploadSuccess = false;
            string fileToUpload = filePath;
            string userName = "";
            string passWord = "";
            string deviceIPAddress = device.IpAddress;

            // Picks the default credentials only for DefaultCredentials; every other credentials
            // type uses the master values, even empty ones.
            if (device.CredentialsType == CredentialsType.DefaultCredentials)
            {
                userName = DEFAULT_USERNAME;
                passWord = DEFAULT_PASSWORD;
            }
            else
            {
                userName = masterUserName;
                passWord = masterPassword;
            }

            Stream requestStream = null;
            HttpWebResponse response = null;

            try
            {
                // The whole file is loaded into memory because the request length must be known
                // before the body is sent.
                FileStream fileStream = File.OpenRead(fileToUpload);
                byte[] fileBytes = new byte[fileStream.Length];
                fileStream.Read(fileBytes, 0, fileBytes.Length);
                fileStream.Close();
                string protocol = "http://";
                // Devices that only accept https are addressed with https; all others with plain
                // http.
                if (device.IsHttpsOnly)
                {
                    protocol = "https://";
                }               

                // An empty file sends nothing and returns false.
                if (fileBytes.Length > 0)
                {
                    // Basic authorization: base64 of "user:password" in ASCII.
                    string authHeader = Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + passWord));
                    // Setup the request and the boundary strings.
                    // Generate a 32 char string to act as token of Http Post Request Boundary .

                    string boundary = Guid.NewGuid().ToString().Replace("-", "");
                    string url = protocol + deviceIPAddress + "/iAPI/license.cgi?action=download";
                    // The request is created through a NetUtilities helper that is also given the
                    // device's subnet address.
                    HttpWebRequest request = NetUtilities.CreateFocusedWebRequest(device.SubnetIpAddress, url);

                    // Set values for the request back.
                    request.Method = "POST";
                    request.KeepAlive = true;

                    // The credentials are sent on the first request rather than after an
                    // authentication challenge.
                    request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authHeader);
                    // Write the values.
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    request.Headers.Add(HttpRequestHeader.KeepAlive, "115");

                    // Build up the post message header
                    MemoryStream memStream = new System.IO.MemoryStream();
                    // Multipart bodies use CRLF line endings between the boundary lines, the
                    // headers and the content.
                    string newline = "\r\n";

                    StreamWriter sStream = new StreamWriter(memStream);
                    sStream.Write("--" + boundary + newline);
                    // The filename field carries the full local path, not just the file name.
                    sStream.Write("Content-Disposition: form-data; name=\"license\"; filename=\""
                                  + fileToUpload + "\"" + newline);
                    sStream.Write("Content-Type: application/octet-stream" + newline + newline);
                    // Flushing the writer before raw bytes go to memStream keeps the part headers
                    // ahead of the file content in the buffer.
                    sStream.Flush();
                    // Write out the file contents.
                    memStream.Write(fileBytes, 0, fileBytes.Length);

                    // Write out the trailing boundary.
                    sStream.Write(newline);
                    // The closing boundary ends with "--", marking the last part.
                    sStream.Write("--" + boundary + "--" + newline);
                    sStream.Flush();

                    // Copy the local temporary memory stream to the request stream.
                    request.ContentLength = memStream.Length;
                    // ContentLength is set before the request stream is opened, because
                    // HttpWebRequest requires it to be fixed before writing begins.
                    requestStream = request.GetRequestStream();
                    memStream.WriteTo(requestStream);
                    memStream.Close();

                    // HttpWebRequest throws a WebException for error statuses, so the else branch
                    // below only sees non-error statuses other than 200.
                    response = (HttpWebResponse)request.GetResponse();

                    Trace.WriteLine("GetPostLicenseResponse for device " + device.IpAddress + ": " + response.StatusCode);

                    if (HttpStatusCode.OK == response.StatusCode)
                    {
                        uploadSuccess = true;
                    }
                    else
                    {
                        uploadSuccess = false;
                    }

                    // Even with status 200, the first line of the body must contain "OK" or the
                    // upload counts as failed.
                    using (Stream messageBody = response.GetResponseStream())
                        if (messageBody.CanRead)
                        {
                            // 120000 ms, i.e. two minutes, for reading the body.
                            messageBody.ReadTimeout = 120000;
                            StreamReader reader = new StreamReader(messageBody, System.Text.Encoding.UTF8);
                            string input = reader.ReadLine();
                            string desiredResponse = response.StatusDescription;
                            // An empty body makes ReadLine return null and this call throw, which
                            // UploadLicenseToDevice reports and treats as a failure.
                            if (!(input.Contains("OK")))
                            {
                                uploadSuccess = false;
                                Trace.WriteLine("Unsuccessful POST: " + device.IpAddress + "/ " + device.MacAddress);
                            }
                        }

                    string subnetDeviceIP = device.SubnetIpAddress;
                }
            }

            catch (WebException ex)
            {
                // A timeout is counted as a successful upload; any other WebException leaves the
                // result false.
                if (WebExceptionStatus.Timeout == ex.Status)
                {
                    uploadSuccess = true;
                }
            }

            return uploadSuccess;
        }

        #endregion

        #region retryUpload(string)
        /// <summary>
        /// Uploads to the first detected device with this IP address and reports the outcome in a
        /// message box.
        /// </summary>
        private void retryUpload(string deviceIP)
        {
            bool deviceFound = false;

            foreach (Device device in allDetectedDevices)
            {
                if (device.IpAddress == deviceIP)
                {
                    deviceFound = true;

                    if (UploadLicenseToDevice(device))
                    {
                        MessageBox.Show("License was successfully uploaded. Rebooting devices.",
                            "Licensing Successful", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                    else
                    {
                        MessageBox.Show("An error occured while uploading the license. Please try again later.",
                            "Licensing Unsuccessful", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    break;
                }
            }

            // With no match, Retry calls the method again with the same address and the same
            // device list.
            if (!deviceFound)
            {
                DialogResult dialogResult = MessageBox.Show("Could not find test device.",
                                                            "Licensing - Error",
                                                            MessageBoxButtons.RetryCancel,
                                                            MessageBoxIcon.Error);
                if (dialogResult == DialogResult.Retry)
                {
                    retryUpload(deviceIP);
                }
            }
        }

        #endregion

        #region OpenUploadLicenseReport()
        /// <summary>
        /// Shows the report modally, owned by this form, with the same list instances the worker
        /// filled.
        /// </summary>
        private void OpenUploadLicenseReport()
        {
            try
            {
                UploadLicenseReportForm licRepForm = new UploadLicenseReportForm(successfulPostDevices,
                                                                               failedPostDevices,
                                                                               undetectedDevices);
                licRepForm.StartPosition = FormStartPosition.CenterParent;
                licRepForm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("OpenUploadLicenseReport Exception Error: " + ex.ToString());
            }
        }
        #endregion

        #region AbortThreads()
        /// <summary>
        /// Abort and dispose of all the threads that are being run.
        /// </summary>
        private void AbortThreads()
        {
            // Aborts only when a wait thread has been assigned and is still running.
            if (wait_thread != null && wait_thread.IsAlive)
            {
                wait_thread.Abort();
            }
        }
        #endregion

        #region ValidateLicenseFile()
        /// <summary>
        /// Treats the file as valid when a signature element appears anywhere below the root, and
        /// counts list elements into noOfLists along the way.
        /// </summary>
        private bool ValidateLicenseFile()
        {
            try
            {
                var settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;
                // The same reader settings as GetDevicesFromLicense, so a file passing validation
                // is parsed the same way there.
                XmlReader reader = XmlReader.Create(filePath, settings);
                reader.MoveToContent();
                bool foundSignature = false;
                while (reader.Read())
                {
                    if(reader.NodeType == XmlNodeType.EndElement && reader.Name.Contains("cameras"))
                    {
                        continue;
                    }
                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (reader.Name == "list")
                            {
                                noOfLists++;
                            }
                            else if (reader.Name == "signature")
                            {
                                foundSignature = true;
                            }
                            break;
                    }
                }

                return foundSignature;
            }
            catch(Exception e)
            {
                Trace.WriteLine("Exception Error: [ValidateLicenseFile] " + e.Message);
                // On a parse error it returns the previous result, which is false on the first
                // validation.
                return validSignature;
            }
        }
        #endregion

        #region ReadLicenseFile()
        /// <summary>
        /// Each call handles the first list whose id is not yet in listIDScanned: it gathers that
        /// list's devices and writes one line per device for each feature whose include names that
        /// list.
        /// </summary>
        private void ReadLicenseFile()
        {
            var settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(filePath, settings);
            reader.MoveToContent();

            bool shouldReadMac = false;
            bool shouldReadListNumbers = false;
            bool shouldReadLicenseFeatures = false;
            bool shouldReadID = true;
            bool readableListNumber = true;
            bool shouldReadLicense = false;

            string listNumber = "";
            string licenseFeature = "";
            string licenseTarget = "";
            string licenseType = "";
            string licenseExpiry = "";
            string maxInstances = "";
            List<Device> _devicesToLicense = new List<Device>();

            //Check if the number of lists we've read is equal to the number of lists in total in the License File.
            if (noOfListsRead != noOfLists)
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Contains("license_file"))
                    {
                        continue;
                    }

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (!shouldReadLicenseFeatures)
                            {
                                if (shouldReadID)
                                {
                                    // A list whose id was already scanned clears shouldReadID so
                                    // its content is skipped, and its end tag sets it back; a new
                                    // list's id is recorded, and its end tag clears shouldReadID
                                    // so later lists in this pass are ignored.
                                    if (reader.Name == "list")
                                    {
                                        readableListNumber = true;
                                        foreach (string listNumId in listIDScanned)
                                        {
                                            if (reader.GetAttribute("id") == listNumId)
                                            {
                                                readableListNumber = false;
                                                shouldReadID = false;
                                                break;
                                            }
                                        }
                                        if (readableListNumber)
                                        {
                                            listNumber = reader.GetAttribute("id");
                                            listIDScanned.Add(listNumber);
                                        }
                                    }
                                    // host_id text inside the chosen list is then matched against
                                    // detected devices.
                                    if (reader.Name == "host_id")
                                    {
                                        shouldReadMac = true;
                                        shouldReadListNumbers = false;
                                    }
                                }
                            }
                            // Feature data is read in both phases; a missing max_instances falls
                            // back to the default.
                            if (reader.Name == "feature")
                            {
                                licenseFeature = reader.GetAttribute("id");
                                if (reader.GetAttribute("max_instances") != null)
                                {
                                    maxInstances = reader.GetAttribute("max_instances");
                                }
                                else
                                {
                                    maxInstances = DEFAULTMAXINSTANCES;
                                }
                            }
                            else if (reader.Name == "include")
                            {
                                // Text inside include is then compared with the current list
                                // number rather than read as an address.
                                shouldReadListNumbers = true;
                                shouldReadMac = false;
                            }
                            // Type and expiry are read only after an include has named the current
                            // list.
                            if (reader.Name == "license" && shouldReadLicense)
                            {
                                if (reader.GetAttribute("type") != null)
                                {
                                    licenseType = reader.GetAttribute("type");
                                }
                                if (reader.GetAttribute("expiry") != null)
                                {
                                    licenseExpiry = reader.GetAttribute("expiry");
                                }
                                else
                                {
                                    licenseExpiry = DEFAULTEXPIRY;
                                }
                            }
                            break;
                        case XmlNodeType.Text:
                            if (shouldReadMac)
                            {
                                foreach (Device device in allDetectedDevices)
                                {
                                    bool found_device = false;
                                    // MACs are compared as raw strings here, not in the
                                    // dash-separated form used by UploadLicenseFile.
                                    if (device.MacAddress == reader.Value && !(_devicesToLicense.Contains(device)))
                                    {
                                        _devicesToLicense.Add(device);
                                        found_device = true;
                                    }
                                    // Devices are also added to the list kept across calls,
                                    // without duplicates.
                                    if (device.MacAddress == reader.Value && !(devicesToLicense.Contains(device)))
                                    {
                                        devicesToLicense.Add(device);
                                        break;
                                    }
                                    if (found_device)
                                    {
                                        break;
                                    }
                                }
                            }
                            // An include naming the current list enables license reading and sets
                            // the target for the feature's end tag.
                            if (shouldReadListNumbers && reader.Value == listNumber)
                            {
                                shouldReadLicense = true;
                                licenseTarget = reader.Value;
                            }
                            break;
                        case XmlNodeType.EndElement:
                            //for list numbers
                            if (reader.Name == "list")
                            {
                                if (!readableListNumber)
                                {
                                    shouldReadID = true;
                                }
                                else
                                {
                                    // After the chosen list ends, later list elements are ignored
                                    // until the next call.
                                    shouldReadID = false;
                                }
                                shouldReadMac = false;
                            }
                            else if (reader.Name == "cameras")
                            {
                                // After the cameras section, element handling skips list and
                                // host_id processing, so only feature, include and license tags
                                // matter.
                                shouldReadLicenseFeatures = true;
                            }
                            else if (reader.Name == "feature")
                            {
                                string deviceInfo = "";
                                if (shouldReadLicense)
                                {
                                    // Writes e.g. "Device: <mac>  License Feature: *f*  License
                                    // Type: *t*  License Expiry: *N/A* License Instances: *1*" for
                                    // each device, then clears the target so the next feature
                                    // needs its own matching include.
                                    if (licenseTarget == listNumber)
                                    {
                                        foreach (Device device in _devicesToLicense)
                                        {
                                            deviceInfo = "Device: " + device.MacAddress + "  License Feature: *" + licenseFeature + "*  License Type: *" + licenseType + "*  License Expiry: *" + licenseExpiry + "* License Instances: *" + maxInstances + "*";
                                            finalLicenseFiles.Add(deviceInfo);
                                        }
                                        licenseTarget = "";
                                    }
                                }
                            }
                            break;
                    }
                }
                // Counts this pass so that the next call starts on the next unscanned list.
                noOfListsRead += 1;
            }
        }
        #endregion

        #region DisplayFeedback(List<Device>, List<String)
        private void DisplayFeedback(List<Device> licensedDevices, List<string> _finalLicenseInformation) { }
        #endregion
    }
}
