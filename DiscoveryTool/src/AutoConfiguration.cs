/*
 * Runs a multi-step setup of the selected cameras: address change, firmware upgrade, password
 * change, import into a recorder, and switch to HTTPS. The steps always run in that fixed order,
 * and disabled steps are skipped. The constructor counts the enabled steps. Each call to
 * InitAutoConfguration starts the next enabled step, which starts one background worker per
 * camera; the first step to run also shows the summary form modally. A one-second UI timer polls
 * that form: when the current step is finished, it reads the unresponsive cameras and starts the
 * next step, or stops once none remain, and it also aborts or prunes the workers. Workers share a
 * static five-slot semaphore, record per-step outcomes in a locked Results list, and update camera
 * fields such as address and password, which later steps read.
 */
using DiscoveryTool.Properties;


using TORLEVO.Enterprise.OnvifClient;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;

namespace DiscoveryTool
{
    /// <summary>
    /// Holds the state of one run: the selected cameras, the chosen options, per-step flags and
    /// counters, and the one summary form that every step reports to. Step dispatch and the timer
    /// run on the UI thread; only the per-camera work runs on background threads.
    /// </summary>
    public class AutoConfiguration
    {
        /// <summary>
        /// Owner window for the modal summary form, set by the constructor.
        /// </summary>
        DiscoveryToolForm parentDialog = null;
        DiscoveryToolForm.AutoConfigSettings configSettings = null;
        /// <summary>
        /// Built on the first InitAutoConfguration call and reused by every step. The timer polls
        /// it for completion and for the unresponsive list, and every worker posts its camera's
        /// outcome to it.
        /// </summary>
        AutoConfigurationSummaryForm acSummaryForm = null;

        /// <summary>
        /// Fixed values applied to every camera whose address is changed: all of them get this
        /// mask, this gateway and an empty DNS entry, and DHCP is never requested.
        /// </summary>
        private const string GATEWAY_ADDRESS = "0.0.0.0";
        private const string SUBNET_MASK = "255.255.255.0";
        private const string DNS_ADDRESS = "";
        private const bool USE_DHCP = false;
        /// <summary>
        /// Return code of DeviceControl.UpgradeDevice that UpgradeSystemFirmware turns into the
        /// invalid-firmware message; other nonzero codes keep the failure reason the call returned.
        /// </summary>
        private const int ERROR_CODE_INVALID_FIRMWARE = 3;
        /// <summary>
        /// Tick period of the thread-watcher timer in milliseconds, so a finished step is noticed
        /// within about a second.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;
        private const int TIMEOUT_LENGTH_NORMAL = 8000;
        private const string CAMERA_ALREADY_SET_TO_HTTPS= "The underlying connection was closed: Could not establish trust relationship for the SSL/TLS secure channel.";

        private const string VEAPI_CameraAdd = "CameraAdd";
        /// <summary>
        /// Error texts the recorder may return in its reply. SendVeApiCall swaps the first for
        /// ERROR1 and the second for ERROR2; any other error text is shown as it came.
        /// </summary>
        private const string VEAPI_CameraAdd_ERROR_MESSAGE_CAMERA_ALREADY_EXISTS = "Device string missing";
        private const string VEAPI_CameraAdd_ERROR_MESSAGE_MAXIMUM_CHANNEL_NUMBER_REACHED = "Failed to add video input";
        private const string VEAPI_CameraAdd_ERROR1 = "Device already exists on NVR";
        private const string VEAPI_CameraAdd_ERROR2 = "Device Maxium channel number has been reached";
        /// <summary>
        /// Request timeout for the camera-add call in milliseconds, i.e. 90 seconds per camera.
        /// </summary>
        private const int VEAPI_CameraAdd_TIMEOUT = 90000;
      

        /// <summary>
        /// Set by InitAutoConfguration when the first step's start returns nonzero. The next timer
        /// tick then aborts every tracked worker and clears the flag again.
        /// </summary>
        bool abortProcess = false;
        /// <summary>
        /// One flag per step, set as that step starts, so on the next call the else-if chain in
        /// InitAutoConfguration passes over it to the next enabled step.
        /// </summary>
        private bool isNetworkConfigurationInit = false;
        private bool isFwUpgradeInit = false;
        private bool isPasswordConfigurationInit = false;
        private bool isHttpsConfigurationInit = false;
        private bool isVECameraImportInit = false;
        /// <summary>
        /// The form is built once. It is shown modally only once, by whichever step starts first;
        /// later steps reset it through DefaultProperties while it is still open.
        /// </summary>
        private bool isSummaryFormInitilised = false;
        private bool isSummaryFormDisplayed = false;
        /// <summary>
        /// Guards StartThreadWatcher so the timer is started only on the first dispatch.
        /// </summary>
        private bool isTimerInitilised = false;
        /// <summary>
        /// Number of enabled steps not yet started. It is counted in the constructor, decremented
        /// as each step begins, and its reaching zero at a completion stops the timer. Example:
        /// with three steps enabled it starts at 3, and the form receives 2 during the first step.
        /// </summary>
        private int stepCounter = 0;
        /// <summary>
        /// Stays -1 until a step starts, then holds the id of the first step run. Only that step
        /// shows the modal form, so only its result code can set abortProcess.
        /// </summary>
        private int stepID = -1;
        /// <summary>
        /// Ids compared with stepID; they start at 1, unlike the ConfigurationType values, which
        /// start at 0.
        /// </summary>
        private const int stepID_NetworkConfiguration = 1;
        private const int stepID_FwUpgrade = 2;
        private const int stepID_PasswordConfiguration = 3;
        private const int stepID_VideoEdgeConfiguration = 4;
        private const int stepID_HttpsConfiguration = 5;

        
        #region Auto-Configuration Parameters

        /// <summary>
        /// Outcome table shared by all workers of all steps; the HTTPS step reads it to decide
        /// which cameras qualify.
        /// </summary>
        private Results results = new Results();
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread, including while the summary form
        /// is open in its modal loop.
        /// </summary>
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Replaced by the caller's options in the constructor. It supplies the enabled steps and
        /// each step's details.
        /// </summary>
        AutoConfigurationSettingsForm.AutoConfigurationOptions acOptions = new AutoConfigurationSettingsForm.AutoConfigurationOptions();
        /// <summary>
        /// One request manager shared by the password and HTTPS workers.
        /// </summary>
        IAPIManager iAPIManager = new IAPIManager();
        /// <summary>
        /// Index of the per-step flags in Results and the step kind passed to the summary form.
        /// </summary>
        public enum ConfigurationType { NetworkConfiguration = 0, FwUpgrade = 1,  PasswordConfiguration = 2, VideoEdgeConfiguration = 3, HttpsConfiguration = 4 };

        /// <summary>
        /// Workers started by the current and earlier steps. They are added on the UI thread and
        /// removed by the timer once stopped or aborted.
        /// </summary>
        List<Thread> threadPool = new List<Thread>();
        /// <summary>
        /// The selected cameras. Workers change these same Device objects (address, password,
        /// status), and later steps read those changes.
        /// </summary>
        List<Device> deviceList = new List<Device>();
        /// <summary>
        /// One helper per camera for the network step, created by FindOrCreateHelper and passed to
        /// the form.
        /// </summary>
        List<NetworkConfigurationHelper> networkConfigurationResults = new List<NetworkConfigurationHelper>();
        List<FwUpgradDetails> fwUpgradeHelper = new List<FwUpgradDetails>();
        /// <summary>
        /// Camera-to-new-address pairs built by StartNetworkConfiguration from the options.
        /// </summary>
        List<IpChangeHelper> ipChangeHelper = new List<IpChangeHelper>();
        /// <summary>
        /// UrnUuids the summary form reported as unresponsive when the last step finished. Every
        /// step leaves these cameras out.
        /// </summary>
        List<string> unresponsiveDevicesUrnUuids = new List<string>();
        /// <summary>
        /// Pairs a camera with the address it should move to, plus whether the change is skipped.
        /// </summary>
        private class IpChangeHelper
        {
            public IpChangeHelper(Device device, string newIpAddress)
            {
                Device = device;
                NewIpAddress = newIpAddress;
                // An empty new address leaves the camera's address unchanged. The camera still
                // gets a network row, recorded as a success.
                if (newIpAddress == "")
                {
                    SkipNetworkConfiguration = true;
                }
                else
                {
                    SkipNetworkConfiguration = false;
                }
            }

            public Device Device { get; set; }

            public string NewIpAddress { get; set; }

            public bool SkipNetworkConfiguration { get; set; }
        }
        #endregion

        #region FwUpgrade
        /// <summary>
        /// Firmware file chosen for one camera. StartFirmwareUpgrade matches entries by UrnUuid,
        /// and a camera with no entry has its upgrade skipped.
        /// </summary>
        public class FwUpgradDetails
        {
            public FwUpgradDetails(string urnUuid, string firmwareLocation)
            {
                FirmwareLocation = firmwareLocation;
                UrnUuid = urnUuid;
            }

            public string UrnUuid { get; }
            public string FirmwareLocation { get;}
        }
        #endregion

        #region VideoEdge CameraImport
        /// <summary>
        /// Builds the XML request body for a recorder call: a root element named by the type
        /// (default property), holding the method name and one parameter element per added
        /// parameter, in the order they were added.
        /// </summary>
        public class CreateXmlEnvelope
        {
            private string methodName;
            private string type;
            private List<veAPiParameter> veAPiParameters = new List<veAPiParameter>();
            /// <summary>
            /// GenerateXmlEnvelope fills METHOD_NAME and TYPE_NAME in place. The DOCTYPE and the
            /// root element both use the type name, and the closing tag is appended later.
            /// </summary>
            private string xmlWraperTemplate = "<?xml version=\"1.0\" encoding=\"utf-8\"?><!DOCTYPE TYPE_NAME SYSTEM \"AdVideoEdge1.dtd\"><TYPE_NAME type=\"GET\"><name>METHOD_NAME</name>";


            public CreateXmlEnvelope(string method)
            {
                this.methodName = method;
                this.type = "property";
            }
            /// <summary>
            /// Changes the root element name. Call it before GetXmlEnvelope, because generation
            /// writes the type into the stored template.
            /// </summary>
            public void Type(string newValue)
            {
                this.type = newValue;
            }
            public void AddParameter(veAPiParameter param)
            {
                this.veAPiParameters.Add(param);
            }

            /// <summary>
            /// Each call rewrites the stored template and appends the parameters to it again, so
            /// one instance yields one envelope. SendVeApiCall builds a new instance per request.
            /// </summary>
            public string GetXmlEnvelope()
            {
                return this.GenerateXmlEnvelope();
            }

            private string GenerateXmlEnvelope()
            {
                xmlWraperTemplate = xmlWraperTemplate.Replace("METHOD_NAME", this.methodName);
                xmlWraperTemplate = xmlWraperTemplate.Replace("TYPE_NAME", this.type);

                foreach (veAPiParameter eachParam in this.veAPiParameters)
                {

                    // Parameter names and values pass through SecurityElement.Escape, so a camera
                    // name containing < or & arrives as an entity. The method name and type are
                    // inserted unescaped.
                    xmlWraperTemplate += ReplaceTemplateValues("<parameter name=\"PARAMETER_NAME\">PARAMETER_VALUE</parameter>", eachParam.Name, eachParam.Value);
                }

                // The closing tag repeats the type, so it always matches the opening root element.
                xmlWraperTemplate += "</" + this.type + ">";

                return (xmlWraperTemplate);
            }
            private string ReplaceTemplateValues(string str, string ParameterName, string ParameterValue)
            {
                // Escapes each part before putting it into the element template.
                str = str.Replace("PARAMETER_VALUE", SecurityElement.Escape(ParameterValue));
                str = str.Replace("PARAMETER_NAME", SecurityElement.Escape(ParameterName));

                return (str);
            }
        }
        /// <summary>
        /// Read-only name and value pair that becomes one parameter element of the envelope.
        /// </summary>
        public class veAPiParameter
        {
            private string parameterName = "";
            private string parameterValue = "";

            public veAPiParameter(string name, string value)
            {
                parameterName = name;
                parameterValue = value;
            }

            public string Name
            {
                get
                {
                    return (parameterName);
                }
            }

            public string Value
            {
                get
                {
                    return (parameterValue);
                }
            }
        }
        
        #endregion

        /// <summary>
        /// Per-camera table of step outcomes, one Result per UrnUuid. The workers fill it, and
        /// SkipHttpsConfiguration reads it to decide whether a camera may be switched to HTTPS.
        /// </summary>
        public class Results
        {
            List<Result> results = new List<Result>();
            
            /// <summary>
            /// A null device is ignored. For a camera already listed, only this step's flag is
            /// overwritten. Otherwise a new row is added with this step set and all other steps
            /// false. Example: a network success and then a firmware failure for the same UrnUuid
            /// leave one row with network true and firmware false.
            /// </summary>
            public void AddNewResult(Device device, bool isSuccess, ConfigurationType autoConfigurationStep)
            {
                // The workers of a step report at once: one adding while another walks the list
                // threw, and that camera's result, row and count were lost.
                lock (results)
                if (device != null)
                {
                    // Stays true only when no row matches the camera's UrnUuid, which is when a
                    // new row is added. A match clears it and updates that row instead.
                    bool deviceExist = true;
                    foreach (Result result in results)
                    {
                        // Rows are matched on UrnUuid, not on the Device instance, so a camera
                        // reported in several steps keeps a single row.
                        if (device.UrnUuid == result.Device.UrnUuid)
                        {
                            deviceExist = false;
                            UpdateTheResult(result, isSuccess, autoConfigurationStep);
                        }
                    }
                    if (deviceExist)
                    {
                        // Convert.ToInt32 turns true into 1 and false into 0, which is the form
                        // the Result constructor takes.
                        var isSuccessTemp = Convert.ToInt32(isSuccess);
                        switch (autoConfigurationStep)
                        {
                            case ConfigurationType.NetworkConfiguration:
                                results.Add(new Result(device, isSuccessTemp, 0, 0, 0, 0));
                                break;
                            case ConfigurationType.FwUpgrade:
                                results.Add(new Result(device, 0, isSuccessTemp, 0, 0, 0));
                                break;
                            case ConfigurationType.PasswordConfiguration:
                                results.Add(new Result(device, 0, 0, isSuccessTemp, 0, 0));
                                break;
                            case ConfigurationType.VideoEdgeConfiguration:
                                results.Add(new Result(device, 0, 0, 0, isSuccessTemp, 0));
                                break;
                            case ConfigurationType.HttpsConfiguration:
                                results.Add(new Result(device, 0, 0, 0, 0, isSuccessTemp));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            /// <summary>
            /// Returns the live list itself, not a copy, so callers also see rows added afterwards.
            /// </summary>
            public List<Result> GetResults()
            {
                return results;
            }

            /// <summary>
            /// Sets only the flag for the given step and leaves the row's other steps as they were.
            /// </summary>
            private void UpdateTheResult(Result result, bool isSuccess , ConfigurationType step)
            {
                switch (step)
                {
                    case ConfigurationType.NetworkConfiguration:
                        result.IsSuccess_NetworkConfiguration = isSuccess;
                        break;
                    case ConfigurationType.FwUpgrade:
                        result.IsSuccess_FwUpgrade = isSuccess;
                        break;
                    case ConfigurationType.PasswordConfiguration:
                        result.IsSuccess_PasswordConfiguration = isSuccess;
                        break;
                    case ConfigurationType.VideoEdgeConfiguration:
                        result.IsSuccess_VeCameraImport = isSuccess;
                        break;
                    case ConfigurationType.HttpsConfiguration:
                        result.IsSuccess_HttpsConfiguration = isSuccess;
                        break;
                    default:
                        break;

                }
            }
        }

        /// <summary>
        /// One camera's outcome for each of the five steps. A step that never reported for the
        /// camera stays false.
        /// </summary>
        public class Result
        {
            /// <summary>
            /// Any nonzero argument becomes true and zero becomes false. AddNewResult passes 1 or 0
            /// for the reporting step and 0 for every other step.
            /// </summary>
            public Result(Device dev, int isSuccess_NetworkConfiguration, int isSuccess_FwUpgrade,
                int isSuccess_PasswordConfiguration, int isSuccess_VeCameraImport, int isSuccess_HttpsConfiguration)
            {
                this.Device = dev;
                if (isSuccess_NetworkConfiguration == 0)
                {
                    this.IsSuccess_NetworkConfiguration = false;
                }
                else
                {
                    this.IsSuccess_NetworkConfiguration = true;
                }
                if (isSuccess_FwUpgrade == 0)
                {
                    this.IsSuccess_FwUpgrade = false;
                }
                else
                {
                    this.IsSuccess_FwUpgrade = true;
                }
                if (isSuccess_PasswordConfiguration == 0)
                {
                    this.IsSuccess_PasswordConfiguration = false;
                }
                else
                {
                    this.IsSuccess_PasswordConfiguration = true;
                }
                if (isSuccess_VeCameraImport == 0)
                {
                    this.IsSuccess_VeCameraImport = false;
                }
                else
                {
                    this.IsSuccess_VeCameraImport = true;
                }
                if (isSuccess_HttpsConfiguration == 0)
                {
                    this.IsSuccess_HttpsConfiguration = false;
                }
                else
                {
                    this.IsSuccess_HttpsConfiguration = true;
                }

            }

            /// <summary>
            /// Read-only, so a row stays tied to the camera it was created for. Rows are looked up
            /// by Device.UrnUuid.
            /// </summary>
            public Device Device { get; }
            public bool IsSuccess_NetworkConfiguration { get; set; }
            public bool IsSuccess_FwUpgrade { get; set; }
            public bool IsSuccess_PasswordConfiguration { get; set; }
            public bool IsSuccess_VeCameraImport { get; set; }
            public bool IsSuccess_HttpsConfiguration { get; set; }
        }

        /// <summary>
        /// Outcome that GetData parses from the recorder's reply: the camera index on success, or
        /// the error code and info text otherwise.
        /// </summary>
        private class CameraAddResult
        {
            public string CameraIndex { get; set; }
            public bool IsError { get; set; }
            public string ErrorCode { get; set; }
            public string ErrorInfo { get; set; }
        }

        /// <summary>
        /// Only stores its arguments, hooks the timer and counts the enabled steps; nothing runs
        /// until InitAutoConfguration is called. Exceptions are traced and swallowed.
        /// </summary>
        public AutoConfiguration(List<Device> selectedDevices, AutoConfigurationSettingsForm.AutoConfigurationOptions acOptions, DiscoveryToolForm.AutoConfigSettings configSettings, DiscoveryToolForm parent)
        {
            try
            {
                this.deviceList = selectedDevices;
                this.configSettings = configSettings;
                this.acOptions = acOptions;
                this.timer.Interval = AutoConfiguration.TIMER_INTERVAL;
                this.timer.Tick += new EventHandler(this.timer_Tick);
                this.parentDialog = parent;

                // Each enabled step adds one. Example: network, password and HTTPS enabled give
                // stepCounter 3.
                if (acOptions.Steps.IsNetworkConfigurationStepEnabled) this.stepCounter++;
                if (acOptions.Steps.IsFwUpgradeStepEnabled) this.stepCounter++;
                if (acOptions.Steps.IsPasswordConfigurationStepEnabled) this.stepCounter++;
                if (acOptions.Steps.IsVECameraImportStepEnabled) this.stepCounter++;
                if (acOptions.Steps.IsHttpsConfigurationStepEnabled) this.stepCounter++;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration] Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Runs on the UI thread once a second after StartThreadWatcher. When the form says the
        /// current step is finished, it refreshes the unresponsive list and either starts the next
        /// step or stops the timer; in both cases it then does the thread bookkeeping.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {

            if (acSummaryForm.IsProcessCompleted())
            {
                Thread.Sleep(100);
                unresponsiveDevicesUrnUuids = acSummaryForm.GetUnresponsiveDevicesList();
                if (this.stepCounter != 0)
                {
                    // The first step's form is still open modally, so this call runs inside that
                    // dialog's message loop. Later steps therefore do not show the form again, and
                    // their return code never sets abortProcess.
                    InitAutoConfguration();
                }
                else
                {
                    StopThreadWatcher();
                }
            }

           
            #region Thread Watcher
            // Thread bookkeeping: applies a requested abort, then drops workers that have ended.
            if (threadPool.Count > 0)
            {
                lock (threadPool)
                {

                    if (this.abortProcess)
                    {
                        for (int i = 0; i < this.threadPool.Count; ++i)
                        {
                            Trace.WriteLine("Aborting Thread: [{0}]", this.threadPool[i].Name);
                            // Every tracked worker is aborted, including ones already finished.
                            // The flag is then cleared so the abort happens only once per request.
                            this.threadPool[i].Abort();
                        }

                        this.abortProcess = false;
                    }

                    // Walks from the end so that RemoveAt does not shift entries not yet visited.
                    // Example: with three workers the loop visits indices 2, 1 and 0.
                    int numThreads = this.threadPool.Count;
                    while (--numThreads >= 0) //only run the loop if the count is non-negative
                    {
                        // ThreadState is a flags value (a background worker reports Background
                        // together with Stopped), so each bit is tested with a mask instead of
                        // equality.
                        if ((System.Threading.ThreadState.Aborted == (System.Threading.ThreadState.Aborted & this.threadPool[numThreads].ThreadState)) ||
                            (System.Threading.ThreadState.Stopped == (System.Threading.ThreadState.Stopped & this.threadPool[numThreads].ThreadState)))
                        {
                            // Finished or aborted
                            this.threadPool.RemoveAt(numThreads);
                        }
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Starts the run and dispatches steps. The first call builds the form and starts the
        /// timer; every call then starts the first enabled step that has not yet started. The owner
        /// calls it once, and timer_Tick calls it after each step completes. Step codes are 0 when
        /// the form closed with OK, 1 otherwise, and 2 when starting threw.
        /// </summary>
        public void InitAutoConfguration()
        {
           
            try
            {
                var isSuccess = 0;
                // The form is built from the selected cameras and the enabled steps before any
                // step runs, because every step reports to it.
                if (!isSummaryFormInitilised)
                {
                    isSummaryFormInitilised = true;
                    acSummaryForm = new AutoConfigurationSummaryForm(deviceList, this.acOptions.Steps);
                }
                if (!this.isTimerInitilised)
                {
                    this.isTimerInitilised = true;
                    StartThreadWatcher();
                }
                
                // Only one step starts per call, in the order network, firmware, password,
                // recorder import, HTTPS; steps that are disabled or already started are passed
                // over.
                if (!this.isNetworkConfigurationInit && this.acOptions.Steps.IsNetworkConfigurationStepEnabled)
                {
                    isSuccess = Phase1_NetworkConfiguration();

                    // stepID equals this step only if it ran first and showed the modal form. A
                    // nonzero code then means the form closed without OK or starting threw, so the
                    // workers are aborted on the next tick. Example: firmware enabled as the first
                    // step and the form cancelled: Phase2 returns 1, stepID is 2, and abort is
                    // set.
                    if (this.stepID == stepID_NetworkConfiguration && isSuccess > 0)
                    {
                        abortProcess = true;
                    }

                }
                else if (!this.isFwUpgradeInit && this.acOptions.Steps.IsFwUpgradeStepEnabled)
                {
                    isSuccess = Phase2_FwUpgrade();
                    if (this.stepID == stepID_FwUpgrade && isSuccess > 0)
                    {
                        abortProcess = true;
                    }
                }
                else if (!this.isPasswordConfigurationInit && this.acOptions.Steps.IsPasswordConfigurationStepEnabled)
                {
                    isSuccess = this.Phase3_PasswordConfiguration();
                    if (this.stepID == stepID_PasswordConfiguration && isSuccess > 0)
                    {
                        abortProcess = true;
                    }
                }
                else if (!this.isVECameraImportInit && this.acOptions.Steps.IsVECameraImportStepEnabled)
                {
                    isSuccess = this.Phase4_VideoEdgeCameraImport();
                    if (this.stepID == stepID_VideoEdgeConfiguration && isSuccess > 0)
                    {
                        abortProcess = true;
                    }
                }
                else if (!this.isHttpsConfigurationInit && this.acOptions.Steps.IsHttpsConfigurationStepEnabled)
                {
                    isSuccess = this.Phase5_HttpsConfiguration();
                    if (this.stepID == stepID_HttpsConfiguration && isSuccess > 0)
                    {
                        abortProcess = true;
                    }
                }
               

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:InitAutoConfguration] Exception Error: " + e.ToString());
            }

        }

        /// <summary>
        /// Starts the one-second polling that drives the later steps and prunes workers.
        /// </summary>
        private void StartThreadWatcher()
        {
            this.timer.Start();
        }

        /// <summary>
        /// Stops polling once no steps remain; workers still running are left to finish.
        /// </summary>
        private void StopThreadWatcher()
        {
            this.timer.Stop();
        }

        /// <summary>
        /// Linear search of the UrnUuids the form reported unresponsive when the previous step
        /// finished. Before any step has finished the list is empty, so the first step tries every
        /// camera.
        /// </summary>
        private bool IsDeviceUnresponsive(string devUrnUuid)
        {
            bool isUnresponsive = false;
            if (unresponsiveDevicesUrnUuids.Count > 0)
            {
                foreach (string eachUrnUuid in unresponsiveDevicesUrnUuids)
                {
                    if (devUrnUuid == eachUrnUuid)
                    {
                        isUnresponsive = true;
                        break;
                    }
                }
            }
            return isUnresponsive;
        }

        #region Auto-Configuration Process 

        #region Network Configuration - Phase-1 
        /******************************************************************************************/
        
        private int Phase1_NetworkConfiguration()
        {
            try
            {
                // Bookkeeping shared by every phase: take one step off the counter, mark this step
                // started so the dispatcher passes it next time, record it as the first step if
                // none has run, and reset the form for this step with the number of steps still to
                // come. An exception here returns 0, which never sets abortProcess.
                this.stepCounter--;
                this.isNetworkConfigurationInit = true;
                if (this.stepID == -1) this.stepID = stepID_NetworkConfiguration;
                acSummaryForm.DefaultProperties(ConfigurationType.NetworkConfiguration, deviceList, this.stepCounter);
                return StartNetworkConfiguration();

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:Phase1_NetworkConfiguration] Exception Error: " + e.ToString());
            }
            return 0;
        }
        
        /// <summary>
        /// Matches each requested address change to a selected camera and starts one worker per
        /// responsive matched camera. It then shows the form if no step has shown it yet. With no
        /// entries in the options nothing starts and the default 1 is returned. With entries that
        /// match no camera, 0 is returned and the form is not shown.
        /// </summary>
        private int StartNetworkConfiguration()
        {
            int result = 1;
            try
            {
                if (this.acOptions.NetworkConfigurationDetails.Count > 0)
                {
                    foreach (BulkNetworkConfigurationForm.NetworkConfigurationDetails eachNWconfig in this.acOptions.NetworkConfigurationDetails)
                    {
                        foreach (Device eachDevice in deviceList)
                        {
                            // A camera matches only when both its short-form IP and its MAC equal
                            // the entry's original values. The first match wins and the search
                            // stops, so each entry changes at most one camera.
                            if (TORLEVO.Enterprise.NetUtilities.ShortFormIPAddress(eachDevice.IpAddress) == eachNWconfig.OriginalIPAddress && eachDevice.MacAddress == eachNWconfig.MACAddress)
                            {
                                ipChangeHelper.Add(new IpChangeHelper(eachDevice, eachNWconfig.NewIPAddress));
                                break;
                            }
                        }

                    }
                    
                    if (ipChangeHelper.Count > 0)
                    {
                        // A fresh helper list for this step; the workers fill it through
                        // FindOrCreateHelper.
                        networkConfigurationResults = new List<NetworkConfigurationHelper>();
                        foreach (IpChangeHelper ipChangeItem in ipChangeHelper)
                        {
                            if (!IsDeviceUnresponsive(ipChangeItem.Device.UrnUuid))
                            {
                                // DHCP is always off here, and every changed camera gets the fixed
                                // mask, gateway and empty DNS from the constants.
                                SetNetworkInterfaces(ipChangeItem.Device, ipChangeItem.SkipNetworkConfiguration, false, ipChangeItem.NewIpAddress, SUBNET_MASK, DNS_ADDRESS, GATEWAY_ADDRESS);
                            }
                        }
                        if (!isSummaryFormDisplayed)
                        {
                            isSummaryFormDisplayed = true;
                            acSummaryForm.StartPosition = FormStartPosition.CenterParent;
                            // ShowDialog blocks this call until the form closes. Meanwhile the
                            // timer keeps ticking inside the modal loop and drives the remaining
                            // steps.
                            acSummaryForm.ShowDialog(this.parentDialog);

                            // OK maps to 0; closing the form any other way maps to 1, which sets
                            // abortProcess for this first step.
                            if (acSummaryForm.DialogResult == DialogResult.OK) { result = 0; }
                            else result = 1;
                        }
                    }
                    else
                    {
                        result = 0;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:StartHttpsConfiguration] Exception Error: " + e.ToString());
                // 2 marks a failure while starting the step; it also sets abortProcess when this
                // was the first step.
                return 2;
            }
            return result;
        }

        /// <summary>
        /// Returns the helper already tracking this Device instance, matched by reference, or adds
        /// a new one seeded with the camera's current address. The lock keeps concurrent workers
        /// from adding while another searches.
        /// </summary>
        private NetworkConfigurationHelper FindOrCreateHelper(Device device)
        {
            // The network workers call this at once: one adding while another walked the list
            // threw, and that camera was never configured nor reported.
            lock (networkConfigurationResults)
            {
                foreach (NetworkConfigurationHelper helper in networkConfigurationResults)
                {
                    if (helper.device == device)
                        return helper;
                }

                NetworkConfigurationHelper newHelper = new NetworkConfigurationHelper(device);
                newHelper.oldAddress = device.IpAddress;
                networkConfigurationResults.Add(newHelper);

                return newHelper;
            }
        }
        
        /// <summary>
        /// Starts one background worker for the camera and tracks it in threadPool so the timer can
        /// abort or prune it. Background threads do not keep the process alive after the main
        /// window closes.
        /// </summary>
        private void SetNetworkInterfaces(Device device, bool skipNetworkConfiguration, bool useDHCP, string newIpAddress, string subnetMask, string dnsAddress, string gatewayAddress)
        {
            try
            {
                Thread networkConfigurationThread = new Thread(() =>
                {
                    SetNetworkInterface(device, skipNetworkConfiguration, newIpAddress, useDHCP, subnetMask, dnsAddress, gatewayAddress);
                });
                networkConfigurationThread.IsBackground = true;
                networkConfigurationThread.Start();

                this.threadPool.Add(networkConfigurationThread);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:SetNetworkInterfaces] Exception Error: " + e.ToString());
            }
        }
   
        /// <summary>
        /// Worker body for one camera: applies or skips the address change, writes the outcome into
        /// the helper and Results, then reports to the form.
        /// </summary>
        private void SetNetworkInterface(Device device, bool skipNetworkConfiguration, string newIpAddress, bool useDHCP, string subnetMask, string dnsAddress, string gatewayAddress)
        {
            try
            {
                // The static semaphore lets at most five workers run at once across all steps and
                // instances; the rest wait here. Each worker releases its slot at the end of its
                // try block.
                mSem.Wait();

                NetworkConfigurationHelper helper = FindOrCreateHelper(device);
                // The old address is captured before SetNetwork overwrites device.IpAddress on
                // success.
                helper.oldAddress = device.IpAddress;
                helper.newAddress = newIpAddress;
                helper.useDHCP = useDHCP;
                
                if (!skipNetworkConfiguration)
                {
                    // The reboot and failure outputs go straight into the helper's fields, which
                    // the message choice below reads.
                    helper.success = SetNetwork(device, useDHCP, newIpAddress, subnetMask, dnsAddress, gatewayAddress, out helper.rebooting, out helper.failed);

                    helper.message = String.Empty;

                    // Message order: success with a reboot uses the rebooting text, or the
                    // fail-while-rebooting text if failed is also set. Success without a reboot
                    // but with failed is a partial failure. An outright failure uses the generic
                    // error, or the DHCP-unsupported text when DHCP was requested from a camera
                    // without DHCP.
                    if (helper.success)
                    {
                        if (helper.rebooting)
                        {
                            helper.message = DiscoveryTool.Properties.Resources.IP_ADDRESS_REBOOTING;

                            if (helper.failed)
                            {
                                helper.message = DiscoveryTool.Properties.Resources.IP_ADDRESS_FAIL_REBOOTING;
                            }
                        }
                        else if (helper.failed)
                        {
                            helper.message = DiscoveryTool.Properties.Resources.IP_ADDRESS_PARTIAL_FAIL;
                        }
                    }
                    else
                    {
                        helper.message = DiscoveryTool.Properties.Resources.ERROR_CONFIGURING_NETWORK;

                        if (useDHCP && (!helper.device.DhcpSupported))
                        {
                            helper.message = DiscoveryTool.Properties.Resources.DHCP_NOT_SUPPORTED;
                        }
                    }

                    results.AddNewResult(device, helper.success, ConfigurationType.NetworkConfiguration);

                }
                else
                {
                    // A camera with no new address counts as a network success in Results, so the
                    // HTTPS step does not skip it for this reason. The helper's success stays
                    // false for the form.
                    results.AddNewResult(device, true, ConfigurationType.NetworkConfiguration);
                    helper.success = false;
                }
                
                // Hands the helper and the skip flag to the form for this camera's row.
                acSummaryForm.UpdateSummaryForm(device, helper, skipNetworkConfiguration);
                mSem.Release();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:SetNetworkInterface] Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Applies the settings through the shared DeviceControl instance. On success it copies
        /// them into the Device: the DHCP flags always, and the address and mask only for a static
        /// setup. Later steps read device.IpAddress, so they reach the camera at its new address.
        /// </summary>
        private bool SetNetwork(Device device, bool useDHCP, string ipAddress, string subnetMask, string dnsAddress, string gatewayAddress, out bool rebooting, out bool failure)
        {
            // set the IP address
            DeviceControl dControl = DeviceControl.Instance;
            rebooting = false;
            failure = false;
            bool success = dControl.SetNetwork(device, useDHCP, ipAddress, dnsAddress, gatewayAddress, subnetMask, out rebooting, out failure);

            if (success)
            {
                device.UsesDhcp = useDHCP ? BooleanFlag.True : BooleanFlag.False;
                device.DnsUsesDhcp = useDHCP;

                if (!useDHCP)
                {
                    // update the IP address of the MCU
                    device.IpAddress = ipAddress;
                    // update the subnet mask of the MCU
                    device.SubnetMask = subnetMask;
                }

                // reload the device info
                device.FoundOnLatestSearch = false;
            }
            else
            {
                // On failure the Device keeps its old settings; the warning logs both the
                // requested and the current address.
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: failed to set DHCP={1}, newIP={2} oldIP={3}", DiagnosticHelper.CurrentLocation, useDHCP, ipAddress, device.IpAddress);
            }

            return success;
        }


        /******************************************************************************************/
        #endregion  

        #region FIRMWARE UPGRADE - Phase-2 
        /******************************************************************************************/
        
        private int Phase2_FwUpgrade()
        {
            try
            {
                // The same start-of-step bookkeeping as the network phase, for the firmware step.
                this.stepCounter--;
                this.isFwUpgradeInit = true;
                if (this.stepID == -1) this.stepID = stepID_FwUpgrade;
                acSummaryForm.DefaultProperties(ConfigurationType.FwUpgrade, deviceList, this.stepCounter);
                return StartFirmwareUpgrade();

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:Phase2_FwUpgrade] Exception Error: " + e.ToString());
            }
            return 0;
        }
        /// <summary>
        /// Starts a worker for every responsive camera, including cameras with no firmware chosen,
        /// so each one gets a row for this step. It then shows the form if no earlier step has
        /// shown it.
        /// </summary>
        private int StartFirmwareUpgrade()
        {
            int result = 1;
            try
            {

                bool skipFwUpgrade = true;
                string fwLocation = "";
                foreach (Device eachQualifiedDevice in deviceList)
                {
                    if (!IsDeviceUnresponsive(eachQualifiedDevice.UrnUuid))
                    {
                        // Reset for each camera so a previous camera's match does not carry over.
                        skipFwUpgrade = true;
                        fwLocation = "";

                        foreach (FwUpgradDetails eachFwUpgradeDetails in acOptions.FwUpgradDetails)
                        {
                            // The first FwUpgradDetails entry with the camera's UrnUuid supplies
                            // the firmware file; no entry means the upgrade is skipped.
                            if (eachQualifiedDevice.UrnUuid == eachFwUpgradeDetails.UrnUuid)
                            {
                                skipFwUpgrade = false;
                                fwLocation = eachFwUpgradeDetails.FirmwareLocation;
                                break;
                            }
                        }
                        UpgradeDevice(eachQualifiedDevice, skipFwUpgrade, fwLocation);
                    }

                }

                if (!isSummaryFormDisplayed)
                {
                    isSummaryFormDisplayed = true;
                    acSummaryForm.StartPosition = FormStartPosition.CenterParent;
                    acSummaryForm.ShowDialog(this.parentDialog);

                    if (acSummaryForm.DialogResult == DialogResult.OK) { result = 0; }
                    else result = 1;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:StartHttpsConfiguration] Exception Error: " + e.ToString());
                return 2;
            }
            return result;
        }

        /// <summary>
        /// Starts the firmware worker for one camera in the background and tracks it in threadPool.
        /// </summary>
        private void UpgradeDevice(Device device, bool skipFwUpgrade, string fwLocation)
        {
            try
            {
                Thread upgradeDeviceThread = new Thread(() =>
                {
                    UpgradeSystemFirmware(device, skipFwUpgrade, fwLocation);
                });
                upgradeDeviceThread.IsBackground = true;
                upgradeDeviceThread.Start();

                this.threadPool.Add(upgradeDeviceThread);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:SetNetworkInterfaces] Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Worker body for one camera. The result passed to the form is 0 only when an upgrade was
        /// actually started; skipped, unsupported and failed cameras all pass nonzero, with
        /// failureReason and the skip flag telling them apart.
        /// </summary>
        private void UpgradeSystemFirmware(Device dev, bool skipFwUpgrade, string fwLocation)
        {
            try
            {
                mSem.Wait();

                DeviceControl devControl = DeviceControl.Instance;
                // A Device that is not an OnvifDevice becomes null here.
                // GetCapabilitiesAndServices then returns 1, and the camera is reported with
                // result 1 and no firmware row.
                OnvifDevice onvifDevice = dev as OnvifDevice;
                string failureReason = "";
                int result = 1;

                // Capabilities are refreshed from the camera first because the check below reads
                // them. If the query fails no firmware outcome is recorded, which leaves the
                // firmware flag false on any existing row.
                if (GetCapabilitiesAndServices(onvifDevice) == 0)
                {
                    result = 0;
                    // The .FirmwareUpgrade capability must read True, in any letter case;
                    // otherwise the camera is reported as unsupported and recorded as a failure.
                    if (!dev.Capability(".FirmwareUpgrade").Equals("True", StringComparison.OrdinalIgnoreCase))
                    {
                        failureReason = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_NOT_SUPPORTED;
                        result = 1;
                    }

                    if (result == 0)
                    {
                        if (!skipFwUpgrade)
                        {
                            if (fwLocation != "")
                            {
                                // Returns 0 when the upgrade has been started and fills
                                // failureReason otherwise; the camera's status then shows the
                                // upgrade in progress.
                                result = devControl.UpgradeDevice(dev, fwLocation, false, dev.IsInsightCamera, out failureReason);

                                if (result == 0)
                                {
                                    dev.CurrentStatus = DeviceStatus.UpgradingFirmware;
                                }
                                else if (ERROR_CODE_INVALID_FIRMWARE == result)
                                {
                                    failureReason = DiscoveryTool.Properties.Resources.FIRMWARE_UPGRADE_INVALID_MESSAGE;
                                }
                            }
                            else
                            {
                                // An entry whose file location is empty counts as a failed
                                // upgrade.
                                result = 1;
                            }
                            if (result == 0)
                            {
                                results.AddNewResult(dev, true, ConfigurationType.FwUpgrade);

                            }
                            else results.AddNewResult(dev, false, ConfigurationType.FwUpgrade);
                        }
                        else
                        {
                            // A camera with no firmware entry is recorded as a success so that the
                            // HTTPS step still runs for it. Result 1 together with skipFwUpgrade
                            // tells the form it was skipped.
                            results.AddNewResult(dev, true, ConfigurationType.FwUpgrade);
                            result = 1;
                        }
                    }
                    else
                    {
                        results.AddNewResult(dev, false, ConfigurationType.FwUpgrade);

                    }
                }

                acSummaryForm.UpdateSummaryForm(dev, result, failureReason, skipFwUpgrade);
                mSem.Release();
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:SetNetworkInterface] Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns 0 when the capability query succeeds and copies the capabilities and the device,
        /// media and PTZ service addresses into the device. Any other value means failure and
        /// leaves the device as it was; a null device or one without an ONVIF address throws inside
        /// the try and so returns 1.
        /// </summary>
        private int GetCapabilitiesAndServices(OnvifDevice deviceInfo)
        {
            try
            {
                if (deviceInfo == null)
                {
                    throw new ArgumentNullException("deviceInfo");
                }

                if (string.IsNullOrEmpty(deviceInfo.OnvifXAddress))
                {
                    throw new ArgumentException(Resources.ERROR_DEVICE_WITHOUT_XADDRESS, "deviceInfo");
                }

                string user = deviceInfo.Username;
                string password = deviceInfo.Password;
                ReadOnlyCollection<KeyValuePair<string, string>> capabilities;
                List<KeyValuePair<string, string>> listCapabilities;
                string devUri;
                string mediaUri;
                string ptzUri;
                int retval = 1;

                // The optional ARP-table lock is held for the whole query, and the using block
                // disposes it even if the query throws. The ARP entry for the ONVIF address is set
                // inside the lock before querying.
                using (var arpLock = new DiscoveryHelper.OptionalArpTableLock(deviceInfo))
                {
                    deviceInfo.ClearAndSetArp(deviceInfo.OnvifXAddress);
                    retval = onvifClient.FnGetCapabilitiesAndServices(deviceInfo.SubnetIpAddress, deviceInfo.DevMgmtServiceAddress, user, password, out capabilities, out devUri, out ptzUri, out mediaUri);

                    if (retval == 0)
                    {
                        // The capabilities are copied into a new list and exposed read-only on the
                        // device.
                        listCapabilities = new List<KeyValuePair<string, string>>(capabilities);
                        deviceInfo.Capabilities = listCapabilities.AsReadOnly();
                        deviceInfo.DevMgmtServiceAddress = devUri;
                        deviceInfo.MediaServiceAddress = mediaUri;
                        deviceInfo.PtzServiceAddress = ptzUri;
                    }
                    else
                    {
                        // A nonzero return comes with no exception, so the client's most recent
                        // exception is logged instead.
                        Exception ex = onvifClient.MostRecentException;
                        Trace.WriteLine("[AutoConfiguration:GetCapabilitiesAndServices] Exception Error: " + ex.ToString());
                    }

                    return retval;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:GetCapabilitiesAndServices] Exception Error: " + e.ToString());
            }
            return 1;
        }
        /******************************************************************************************/
        #endregion

        #region Password Configuration-phase-3
        /******************************************************************************************/

        private int Phase3_PasswordConfiguration()
        {
            try
            {
                // The same start-of-step bookkeeping as the network phase, for the password step.
                this.stepCounter--;
                this.isPasswordConfigurationInit = true;
                if (this.stepID == -1) this.stepID = stepID_PasswordConfiguration;
                acSummaryForm.DefaultProperties(ConfigurationType.PasswordConfiguration, deviceList, this.stepCounter);
                return StartPasswordConfiguration();

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:Phase3_PasswordConfiguration] Exception Error: " + e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Builds one account-update request per responsive camera and starts a worker for each,
        /// then shows the form if no earlier step has. Every camera gets the same new password from
        /// the options.
        /// </summary>
        private int StartPasswordConfiguration()
        {
            int result = 1;
            try
            {

                string uri = string.Empty;
                string finalUrl = string.Empty;
                string currentPassword = acOptions.PasswordConfigurationDetails.CurrentPassword;
                string newPassword = acOptions.PasswordConfigurationDetails.NewPassword;
                foreach (Device eachDevice in deviceList)
                {
                    if (!IsDeviceUnresponsive(eachDevice.UrnUuid))
                    {
                        // Only the password is URL-encoded. Example: user operator and new
                        // password p&ss give user=operator,password=p%26ss,level=Administrator.
                        uri = string.Format("user={0},password={1},level={2}", eachDevice.Username, HttpUtility.UrlEncode(newPassword), "Administrator");
                        string[] Params = new string[] { uri };
                        // The request targets device.IpAddress, which is the new address if the
                        // network step changed it.
                        IAPIManager.IAPIHelper helper = new IAPIManager.IAPIHelper(IAPIManager.CommunicationType.Http, IAPIManager.CgiType.Acctmgmt, IAPIManager.ActionType.Update, eachDevice.IpAddress, Params, true);
                        finalUrl = helper.GetUri(false);

                        // The request authenticates with the current password from the options,
                        // not the password stored on the Device.
                        ChangeCameraPassword(eachDevice, finalUrl, currentPassword, newPassword); 
                    }
                }

                if (!isSummaryFormDisplayed)
                {
                    isSummaryFormDisplayed = true;
                    acSummaryForm.StartPosition = FormStartPosition.CenterParent;
                    acSummaryForm.ShowDialog(this.parentDialog);

                    if (acSummaryForm.DialogResult == DialogResult.OK) { result = 0; }
                    else result = 1;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:StartHttpsConfiguration] Exception Error: " + e.ToString());
                return 2;
            }
            return result;
        }

        /// <summary>
        /// Starts a background worker that sends the account update and records the outcome in
        /// Results and on the form.
        /// </summary>
        private void ChangeCameraPassword(Device device, string uri, string password, string newPassword)
        {
            try
            {
                Thread setHttpsThread = new Thread(() =>
                {
                    mSem.Wait();
                    bool sslError = false;
                    bool webError = false;
                    bool result = iAPIManager.CreateWebRequest(device, uri, password, false, out sslError, out webError);
                    if (result)
                    {
                        // Storing the new password lets later steps log in: the recorder import
                        // sends device.Password, and the HTTPS requests authenticate with it.
                        device.Password = newPassword;
                    }
                   
                    // The outcome is recorded for the HTTPS check whether the change succeeded or
                    // not.
                    results.AddNewResult(device, result, ConfigurationType.PasswordConfiguration);

                    acSummaryForm.UpdateSummaryForm(device, result, false); 
                    mSem.Release();
                });
                setHttpsThread.IsBackground = true;
                setHttpsThread.Start();

                this.threadPool.Add(setHttpsThread);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:SetNetworkInterfaces] Exception Error: " + e.ToString());
            }
        }

        /******************************************************************************************/

        #endregion

        #region VIDEO EDGE CAMERA IMPORT - Phase-4
        /******************************************************************************************/

        private int Phase4_VideoEdgeCameraImport()
        {
            try
            {
                // The same start-of-step bookkeeping as the network phase, for the recorder-import
                // step.
                this.stepCounter--;
                this.isVECameraImportInit = true;
                if (this.stepID == -1) this.stepID = stepID_VideoEdgeConfiguration;
                acSummaryForm.DefaultProperties(ConfigurationType.VideoEdgeConfiguration, deviceList, this.stepCounter);
                return StartVideoEdgeCameraImport();

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:Phase5_VideoEdgeCameraImport] Exception Error: " + e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Starts one import worker per responsive camera, then shows the form if no earlier step
        /// has shown it.
        /// </summary>
        private int StartVideoEdgeCameraImport()
        {
            int result = 1;
            try
            {

                foreach (Device eachDevice in deviceList)
                {
                    if (!IsDeviceUnresponsive(eachDevice.UrnUuid))
                    {
                        // The password is read here, when the worker is created, so it already
                        // includes any change made by the password step.
                        AddCameraToVideoEdge(eachDevice, eachDevice.Password);
                    }

                }

                if (!isSummaryFormDisplayed)
                {
                    isSummaryFormDisplayed = true;
                    acSummaryForm.StartPosition = FormStartPosition.CenterParent;
                    acSummaryForm.ShowDialog(this.parentDialog);

                    if (acSummaryForm.DialogResult == DialogResult.OK) { result = 0; }
                    else result = 1;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:StartVideoEdgeCameraImport] Exception Error: " + e.ToString());
                return 2;
            }
            return result;
        }
        /// <summary>
        /// Worker for one camera. It passes resultCode 0 on success and 1 on failure, together with
        /// the recorder's message, to the form, and records the outcome in Results.
        /// </summary>
        private void AddCameraToVideoEdge(Device device, string password)
        {
            try
            {
                Thread setHttpsThread = new Thread(() =>
                {
                    mSem.Wait();
                    int resultCode = 0;
                    string resultMessage = "";

                    bool isSuccess = SendVeApiCall(VEAPI_CameraAdd, device, password, out resultMessage);
                    if (!isSuccess)
                    {
                        resultCode = 1;
                    }
                    results.AddNewResult(device, isSuccess, ConfigurationType.VideoEdgeConfiguration);
                    acSummaryForm.UpdateSummaryForm(device, resultCode, resultMessage, false);
                    mSem.Release();
                });
                setHttpsThread.IsBackground = true;
                setHttpsThread.Start();

                this.threadPool.Add(setHttpsThread);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:AddCameraToVideoEdge] Exception Error: " + e.ToString());
            }
        }
        #region VideoEdge API Setup

        /// <summary>
        /// Sends a camera-add request to the recorder set in the options. It returns true unless
        /// the reply carries an error or any step throws. message holds the error text, replaced by
        /// a fixed text for the two known cases, and stays empty after an exception.
        /// </summary>
        public bool SendVeApiCall(string veAPIMethod, Device device, string password, out string message)
        {

            var success = true;
            string veXmlResponse = "";
            message = string.Empty;
            // Create a request for the URL. 
            try
            {
                string ipAddress = acOptions.VideoEdgeDetails.IpAddress;
                string port = acOptions.VideoEdgeDetails.Port;
                string username = acOptions.VideoEdgeDetails.Username;
                string passwordVE = acOptions.VideoEdgeDetails.Password;
                string securityGroupID = acOptions.VideoEdgeDetails.SecurityGroupID;

                // Plain HTTP PUT to the recorder's cgi/recorder path on the configured address and
                // port.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + ipAddress + ":" + port + "/cgi/recorder/");

                // Basic authorization value: user:password encoded as ASCII, then Base64. Example:
                // user u and password p give u:p, which encodes to dTpw.
                String authInfo = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(username + ":" + passwordVE));

                request.Method = "PUT";
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authInfo);
                request.Timeout = VEAPI_CameraAdd_TIMEOUT;

                CreateXmlEnvelope xmlEnvelope = new CreateXmlEnvelope(AutoConfiguration.VEAPI_CameraAdd);
                xmlEnvelope.AddParameter(new veAPiParameter("ip", device.IpAddress));
                xmlEnvelope.AddParameter(new veAPiParameter("name", device.DeviceName));
                // A camera whose password is the literal admin goes into password group 0; any
                // other camera goes into the security group from the options.
                if (password == "admin")
                {
                    xmlEnvelope.AddParameter(new veAPiParameter("passwordgroup", "0"));
                }
                else
                {
                    xmlEnvelope.AddParameter(new veAPiParameter("passwordgroup", securityGroupID));
                }
                // Every camera is added with defaultassociations 1 and input 0.
                xmlEnvelope.AddParameter(new veAPiParameter("defaultassociations", "1"));
                xmlEnvelope.AddParameter(new veAPiParameter("input", "0"));

                string postData = xmlEnvelope.GetXmlEnvelope();

                // The body is sent as UTF-8, matching the envelope's declared encoding.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);

                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }

                // Get the response.  

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    using (var postStream = response.GetResponseStream())
                    {
                        // The whole reply is read as UTF-8 before parsing.
                        if (postStream.CanRead)
                        {
                            var reader = new StreamReader(postStream, System.Text.Encoding.UTF8);
                            veXmlResponse = reader.ReadToEnd();

                            CameraAddResult camAddXMLResult = GetData(veXmlResponse);
                            if (camAddXMLResult.IsError)
                            {
                                success = false;
                                // The two known recorder errors get fixed texts; any other error
                                // info is passed through unchanged.
                                if (camAddXMLResult.ErrorInfo == AutoConfiguration.VEAPI_CameraAdd_ERROR_MESSAGE_CAMERA_ALREADY_EXISTS)
                                {
                                    message = VEAPI_CameraAdd_ERROR1;
                                }
                                else if (camAddXMLResult.ErrorInfo == VEAPI_CameraAdd_ERROR_MESSAGE_MAXIMUM_CHANNEL_NUMBER_REACHED)
                                {
                                    message = VEAPI_CameraAdd_ERROR2;
                                }
                                else
                                {
                                    message = camAddXMLResult.ErrorInfo;
                                    

                                }
                            }

                           
                            reader.Close();
                        }
                    }
                    // Close the response.  
                    response.Close();
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("[AutoConfiguration:SendVeApiCall] Exception Error:" + exception.ToString());
                success = false;
            }
            return success;
        }
        #endregion

        #region XML feed processing

        /// <summary>
        /// Parses the recorder's reply into a CameraAddResult and returns null on any exception.
        /// </summary>
        private CameraAddResult GetData(string xml)
        {
            try
            {
                CameraAddResult result = new CameraAddResult();
                // Everything before the first <property is dropped, which removes the XML
                // declaration and DOCTYPE. If the tag is missing, IndexOf returns -1 and Substring
                // throws.
                int startingPoint = xml.IndexOf("<property");
                xml = xml.Substring(startingPoint);
                XmlDocument doc = new XmlDocument();
                // With no resolver, loading resolves no external resources.
                doc.XmlResolver = null;
                doc.LoadXml(xml);
                // Only a root property element is read.
                XmlNodeList nodesProperties = doc.SelectNodes("/property");
                foreach (XmlNode nodeProperty in nodesProperties)
                {
                    XmlNodeList nodesValue = nodeProperty.SelectNodes("value");
                    foreach (XmlNode nodeValue in nodesValue)
                    {
                        // If there are several value elements, the last one's text is kept.
                        result.CameraIndex = nodeValue.InnerText.ToString();
                    }
                    // An empty value marks an error. The code and info are then read from the
                    // error elements, and the last one wins.
                    if (result.CameraIndex == "")
                    {
                        result.IsError = true;
                        XmlNodeList nodesError = nodeProperty.SelectNodes("error");
                        foreach (XmlNode nodeError in nodesError)
                        {
                            result.ErrorCode = nodeError.SelectSingleNode("code").InnerText.ToString();
                            result.ErrorInfo = nodeError.SelectSingleNode("info").InnerText.ToString();
                        }
                    }
                    else
                    {
                        result.IsError = false;
                    }

                }
                return result;
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:GetUsefulData] Exception Error:" + e.ToString());
                return null;
            }
        }
        #endregion

        /******************************************************************************************/

        #endregion

        #region Https Configuration-phase-5
        /******************************************************************************************/

        private int Phase5_HttpsConfiguration()
        {
            try
            {
                // The same start-of-step bookkeeping as the network phase, for the HTTPS step.
                this.stepCounter--;
                this.isHttpsConfigurationInit = true;
                if (this.stepID == -1) this.stepID = stepID_HttpsConfiguration;
                acSummaryForm.DefaultProperties(ConfigurationType.HttpsConfiguration, deviceList, this.stepCounter);
                return this.StartHttpsConfiguration();

            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:Phase4_HttpsConfiguration] Exception Error: " + e.ToString());
            }
            return 0;
        }

        /// <summary>
        /// Starts an HTTPS worker for every responsive camera, then shows the form if no earlier
        /// step has shown it.
        /// </summary>
        private int StartHttpsConfiguration()
        {
            int result = 1;
            try
            {

                foreach (Device eachDevice in deviceList)
                {
                    if (!IsDeviceUnresponsive(eachDevice.UrnUuid))
                    {
                        SetCameraToHttps(eachDevice);
                    }

                }

                if (!isSummaryFormDisplayed)
                {
                    isSummaryFormDisplayed = true;
                    acSummaryForm.StartPosition = FormStartPosition.CenterParent;
                    acSummaryForm.ShowDialog(this.parentDialog);

                    if (acSummaryForm.DialogResult == DialogResult.OK) { result = 0; }
                    else result = 1;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:StartHttpsConfiguration] Exception Error: " + e.ToString());
                return 2;
            }
            return result;
        }

        /// <summary>
        /// Worker for one camera. If its earlier steps qualify it, the worker tries to enable HTTPS
        /// and disable HTTP with one parameter set, then with a second set if the first fails
        /// without an SSL error. The outcome goes only to the form; this step writes no Results
        /// row.
        /// </summary>
        private void SetCameraToHttps(Device device)
        {
            try
            {
                Thread setHttpsThread = new Thread(() =>
                {
                    mSem.Wait();
                    string uri = string.Empty;
                    bool sslError = false;
                    bool webError = false;

                    string[] httpsParameters = new string[1];
                    // SkipHttpsConfiguration reads the outcomes of the earlier steps; a camera
                    // that failed any enabled step is only reported as skipped.
                    if (!SkipHttpsConfiguration(device))
                    {
                        // First parameter set; the request authenticates with device.Password,
                        // which may have been updated by the password step.
                        httpsParameters[0] = "Network.Https.Enabled=1&Network.Http.Enabled=0";
                        IAPIManager.IAPIHelper iAPIHelper = new IAPIManager.IAPIHelper(IAPIManager.CommunicationType.Http, IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, device.IpAddress, httpsParameters, true);
                        uri = iAPIHelper.GetUri(false);
                        bool result = iAPIManager.CreateWebRequest(device, uri, device.Password, false, out sslError, out webError);
                        if (result)
                        {
                            acSummaryForm.UpdateSummaryForm(device, result, sslError);
                        }
                        else
                        {
                            // A failure with no SSL error retries with the second parameter set.
                            // An SSL error ends the attempt as a failure.
                            if (!sslError )
                            {
                                httpsParameters[0] = "Security.HTTPMethod.Https=1&Security.HTTPMethod.Http.Enabled=0";
                                iAPIHelper = new IAPIManager.IAPIHelper(IAPIManager.CommunicationType.Http, IAPIManager.CgiType.Element, IAPIManager.ActionType.Update, device.IpAddress, httpsParameters, true);
                                uri = iAPIHelper.GetUri(false);
                                result = iAPIManager.CreateWebRequest(device, uri, device.Password, false, out sslError, out webError);
                            }
                            else
                            {
                                result = false;
                            }

                            acSummaryForm.UpdateSummaryForm(device, result, sslError);
                        }
                    }
                    else
                    {
                        // Skipped cameras are reported with code 1 and the skip flag.
                        acSummaryForm.UpdateSummaryForm(device, 1, "", true);
                    }
                    mSem.Release();
                });
                setHttpsThread.IsBackground = true;
                setHttpsThread.Start();

                this.threadPool.Add(setHttpsThread);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AutoConfiguration:ConfigureCameraToHttpsOnly] Exception Error: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns false, allowing HTTPS, only when every enabled earlier step succeeded for this
        /// camera; disabled steps count as passed. A camera with no row fails every enabled step.
        /// Example: network disabled, firmware skipped (recorded true), password true, import
        /// false: the camera is skipped.
        /// </summary>
        private bool SkipHttpsConfiguration(Device dev)
        {
            bool result = true;            
            bool isSuccess_NetworkConfiguration = false;
            bool isSuccess_FwUpgrade = false;
            bool isSuccess_PasswordConfiguration = false;
            bool isSuccess_VeCameraImport = false;

            // Reads the first row with this camera's UrnUuid from the shared Results list.
            foreach (Result eachResult in results.GetResults())
            {
                if (dev.UrnUuid == eachResult.Device.UrnUuid)
                {
                    isSuccess_NetworkConfiguration = eachResult.IsSuccess_NetworkConfiguration;
                    isSuccess_FwUpgrade = eachResult.IsSuccess_FwUpgrade;
                    isSuccess_PasswordConfiguration = eachResult.IsSuccess_PasswordConfiguration;
                    isSuccess_VeCameraImport = eachResult.IsSuccess_VeCameraImport;
                    break;
                }

            }

            // Disabled steps are treated as passed, so they never block the switch to HTTPS.
            if (!acOptions.Steps.IsNetworkConfigurationStepEnabled) isSuccess_NetworkConfiguration = true;
            if (!acOptions.Steps.IsFwUpgradeStepEnabled) isSuccess_FwUpgrade = true;
            if (!acOptions.Steps.IsPasswordConfigurationStepEnabled) isSuccess_PasswordConfiguration = true;
            if (!acOptions.Steps.IsVECameraImportStepEnabled) isSuccess_VeCameraImport = true;

            // All four flags must be true for the camera to proceed.
            if (isSuccess_NetworkConfiguration & isSuccess_FwUpgrade & isSuccess_PasswordConfiguration & isSuccess_VeCameraImport )
            {
                result = false;
            }
            return result;
        }

        /******************************************************************************************/

        #endregion

        #endregion

        #region Class Members
        private static SemaphoreSlim mSem = new SemaphoreSlim(5);
        #endregion
    }
}
