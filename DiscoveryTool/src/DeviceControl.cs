/*
 * Routes operations on cameras of two families to per-family singleton controls and sends
 * discovery work to both of them. Per-device calls pick a control through Appropriate, which
 * matches by runtime type, by DeviceType or by exact Type. Probing, listening and queue calls go
 * to the ONVIF and Melralin singletons, in the order Devices.PreferOnvif sets where order matters.
 * The combined control, not the family controls, subscribes to the family controls' static events
 * and re-raises them through its own static events; FireNewDeviceDetected and the background
 * refresh job feed the same path. Static state shared by every control includes the master
 * credentials given to each ONVIF management service object, the three public events and
 * HttpMethod.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using TORLEVO.Enterprise;

namespace DiscoveryTool
{
    #region public class DeviceControl
    /// <summary>
    /// Front for the two device families. Per-device calls go to MelralinControl or OnvifControl,
    /// chosen by Appropriate, and discovery calls go to both. Both family controls derive from this
    /// class. A family control that does not override a forwarding method gets itself back from
    /// Appropriate and calls itself again without end. Only the diagnostic methods guard against
    /// that.
    /// </summary>
    public class DeviceControl : IDisposable
    {
        // Singleton is 'Instance' for the combined control, plus one per device family
        private static DeviceControl singleton_DeviceControl = new DeviceControl();
        /// <summary>
        /// Static fields initialize in text order, so the combined control above is built first,
        /// and these two are still null while its constructor runs. That constructor touches only
        /// the family classes' static events, not these fields. Each of these two also runs the
        /// base constructor, whose type test keeps it from subscribing.
        /// </summary>
        private static MelralinControl singleton_MelralinControl = new MelralinControl();
        private static OnvifControl singleton_OnvifControl = new OnvifControl();
        /// <summary>
        /// Both start empty and are passed to every OnvifDeviceMgmtService this class creates, so a
        /// value set through MasterUsername or MasterPassword takes effect on the next ONVIF call.
        /// Dispose(true) sets both to null.
        /// </summary>
        private static string masterUsername = "";
        private static string masterPassword = "";

        /// <summary>
        /// Set only in the combined control's constructor; the family controls keep the default
        /// false. The final value is copied into onvifDiscovery.TFS_138067 there.
        /// </summary>
        private bool tfs_138067;

        /// <summary>
        /// The combined control. Its forwarding methods choose a family singleton through
        /// Appropriate, and its constructor is the one that subscribes to the family events.
        /// </summary>
        public static DeviceControl Instance =>
            singleton_DeviceControl;

        /// <summary>
        /// Typed as DeviceControl but holds the MelralinControl singleton, which is why
        /// UpgradeDeviceEx can cast it back.
        /// </summary>
        public static DeviceControl InstanceMelralin =>
            singleton_MelralinControl;

        /// <summary>
        /// UpgradeDevice and UpgradeDeviceEx compare the chosen control with this reference to
        /// decide whether to try the Melralin fallback.
        /// </summary>
        public static DeviceControl InstanceOnvif =>
            singleton_OnvifControl;

        /// <summary>
        /// Matching uses 'is', so a subclass of MelralinDevice or OnvifDevice gets its family control.
        /// A null or any other Device throws, and so does every forwarding method below for such
        /// devices.
        /// </summary>
        public static DeviceControl Appropriate(Device device)
        {
            // Needed before the 'is' tests. 'is' yields false for null, so a null would otherwise
            // fall through to the ArgumentException below, and device.GetType() there would throw
            // NullReferenceException instead.
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (device is MelralinDevice)
                return singleton_MelralinControl;

            if (device is OnvifDevice)
                return singleton_OnvifControl;

            // The message carries the runtime type name, so a trace shows which Device class had
            // no family.
            throw new ArgumentException(string.Format("DeviceControl.Appropriate({0}) unknown Device type", device.GetType().Name), "device");
        }

        public static DeviceControl Appropriate(DeviceType devType)
        {
            // Only Onvif, MelralinM and MelralinH map to a control; every other value, IAPI
            // included, reaches the default and throws. SetNtp and SetIPAddress depend on this
            // overload. For example, SetNtp on a device whose DeviceType is IAPI throws
            // ArgumentException rather than returning a result code.
            switch (devType)
            {
                case DeviceType.Onvif:
                    return singleton_OnvifControl;

                case DeviceType.MelralinM:
                case DeviceType.MelralinH:
                    return singleton_MelralinControl;

                case DeviceType.Unknown:
                default:
                    throw new ArgumentException(string.Format("DeviceControl.Appropriate({0}) unknown DeviceType", devType), "devType");
            }
        }

        /// <summary>
        /// Unlike the overloads above, this compares exact types, so a subclass of MelralinDevice or
        /// OnvifDevice throws here.
        /// </summary>
        private static DeviceControl Appropriate(Type devType)
        {
            // A null Type is rejected with ArgumentNullException before the comparisons, so
            // devType.Name in the final throw is read only for a real type.
            if (null == devType)
            {
                throw new ArgumentNullException("devType");
            }

            if (typeof(MelralinDevice) == devType)
                return singleton_MelralinControl;

            if (typeof(OnvifDevice) == devType)
                return singleton_OnvifControl;

            throw new ArgumentException(string.Format("DeviceControl.Appropriate({0}) unknown Device type", devType.Name), "devType");
        }


        #region Waiting UI
        /// <summary>
        /// The getter and setter take the same lock as SetWaitThreadTitleAndText. A form swapped in
        /// or cleared from another thread is therefore not replaced while a probe thread is in the
        /// middle of updating it.
        /// </summary>
        public WaitOnThreadProgressForm WaitOnThreadProgressForm
        {
            get
            {
                lock (syncWaitOnThreadProgressForm)
                {
                    return _waitOnThreadProgressForm;
                }
            }
            set
            {
                lock (syncWaitOnThreadProgressForm)
                {
                    _waitOnThreadProgressForm = value;
                }
            }
        }
        /// <summary>
        /// Every access in this class holds syncWaitOnThreadProgressForm; the public
        /// WaitOnThreadProgressForm property is the locked way to read or set it.
        /// </summary>
        private WaitOnThreadProgressForm _waitOnThreadProgressForm { get; set; }
        /// <summary>
        /// One lock per instance, not static. ProbeJob writes to the form of the control it runs
        /// on, while ActionChangeCallback writes to Instance's form. The two share a form and a
        /// lock only when the job runs on Instance.
        /// </summary>
        private object syncWaitOnThreadProgressForm = new object();



        /// <summary>
        /// The form call runs while the lock is held, so a caller setting WaitOnThreadProgressForm
        /// waits until it returns. A disposed form is skipped without a trace. With no form at all,
        /// the title and text go only to the debug trace and are lost.
        /// </summary>
        public void SetWaitThreadTitleAndText(string title, string text)
        {
            lock (syncWaitOnThreadProgressForm)
            {
                if (null != _waitOnThreadProgressForm)
                {
                    if (!_waitOnThreadProgressForm.IsDisposed)
                    {
                        _waitOnThreadProgressForm.SetTitleAndText(title, text);
                    }
                }
                else
                {
                    // Both values are traced, so the text a missing form would have shown can
                    // still be read in the log.
                    Dbg.DebugTrace("NULL WaitOnThreadProgressForm: title={0}; text={1}; lost", title, text);
                }
            }
        }
        #endregion Waiting UI


        #region protected DeviceControl()
        /// <summary>
        /// MelralinControl and OnvifControl run this constructor too. The type test keeps them out, so
        /// each family event is forwarded once, by the combined control only. Without it every
        /// control would subscribe, and one new device would be reported several times.
        /// </summary>
        protected DeviceControl()
        {
            if (!(this is OnvifControl) && !(this is MelralinControl))
            {
                // The device family controls fire these events,
                // the combined control forwards them.
                OnvifControl.OnvifDeviceAddedEvent += OnNewDeviceDetected;
                // Removal and non-NVT detection are subscribed from the ONVIF control only. The
                // Melralin control is subscribed for additions alone, and both families' additions
                // go to the same handler.
                OnvifControl.OnvifDeviceRemovedEvent += OnDeviceRemoved;
                OnvifControl.NonNvtOnvifDeviceDetectedEvent += OnNonNvtDetected;
                MelralinControl.MelralinDeviceAddedEvent += OnNewDeviceDetected;

                // The default before the override below: a missing or empty user variable leaves
                // it true, subject to the administrator test that follows.
                tfs_138067 = true;

                try
                {
                    // Reads the user-scope variable, not the process environment. The comparison
                    // is ordinal and ignores case against bool.TrueString, so 'TRUE' or 'true'
                    // gives true, while any other non-empty value, such as '1' or 'yes', gives
                    // false.
                    var tfsSetting = Environment.GetEnvironmentVariable("TFS_138067",
                        EnvironmentVariableTarget.User);

                    if (!string.IsNullOrEmpty(tfsSetting))
                    {
                        tfs_138067 = 0 == string.Compare(tfsSetting, bool.TrueString, StringComparison.OrdinalIgnoreCase);

                        Dbg.DebugTrace("EnvironmentVariable(TFS_138067) overrides to {0} in {1}",
                            tfs_138067, GetType().Name);
                    }
                }
                catch (Exception exent)
                {
                    // Any failure reading the variable, for instance a security exception, is only
                    // traced. The flag keeps the value it had, which is true at that point.
                    Dbg.DebugTrace("ignoring: {0}: {1}: GetEnvironmentVariable( 'TFS_138067' )", exent.GetType().Name, exent.Message);
                }

                // Elevation is required in every case. The flag goes off when the process is not
                // elevated, or when the user is neither in the admin group nor running as
                // administrator. For example, an admin-group member in a process that is not
                // elevated ends with false.
                if ((!DiscoveryHelper.IsUserInAdminGroup() && !TORLEVO.Enterprise.Utilities.IsRunningAsAdministrator) ||
                    !TORLEVO.Enterprise.Utilities.UacHelper.IsProcessElevated)
                {
                    Dbg.DebugTrace("turn off tfs_138067 in {0} as not Administrator", GetType().Name);
                    tfs_138067 = false;
                }

                // Pushes the final value into the ONVIF discovery library's static setting. This
                // happens when the combined singleton is built during static initialization.
                TORLEVO.Enterprise.OnvifClient.onvifDiscovery.TFS_138067 = tfs_138067;
            }
        }
        #endregion protected DeviceControl()

        #region destructor
        /// <summary>
        /// Exceptions are caught because one escaping a finalizer ends the process. Dispose(false)
        /// only marks the object disposed and leaves the static events and credentials alone.
        /// </summary>
        ~DeviceControl()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception Ex)
            {
                Dbg.ReportException(Ex, "Ignored in {0} finalizer", GetType().FullName);
            }
        }
        #endregion destructor

        #region public void Dispose()
        /// <summary>
        /// The events and credentials it clears are static, so disposing any control that reaches
        /// the base Dispose(bool) affects every control in the process.
        /// </summary>
        public void Dispose()
        {
            // Dispose of resources
            Dispose(true);
            // Very important to tell the GC that it doesn't need to do it.
            GC.SuppressFinalize(this);
        }
        #endregion public void Dispose()

        #region internal virtual void Dispose(bool safeToDisposeManaged)
        internal virtual void Dispose(bool safeToDisposeManaged)
        {
            // Makes a second Dispose a no-op. The flag is set before the cleanup, so a re-entrant
            // call during StopListeningForDevices also returns at once.
            if (IsDisposed)
                return;

            IsDisposed = true;

            // The finalizer has safeToDisposeManaged == false
            if (safeToDisposeManaged)
            {
                // Assigning null to a field-like event inside its declaring class drops every
                // subscriber. After this, no added, removed or non-NVT device reaches any handler
                // until callers subscribe again.
                DeviceControl.DeviceAddedEvent = null;
                DeviceControl.DeviceRemovedEvent = null;
                DeviceControl.NonNvtDeviceDetectedEvent = null;

                // Virtual; on the combined control this stops the listeners of both family
                // singletons.
                StopListeningForDevices();

                // Afterwards MasterUsername and MasterPassword return null, and any ONVIF
                // management service created later gets null credentials.
                masterUsername = null;
                masterPassword = null;
            }
        }
        #endregion internal virtual void Dispose(bool safeToDisposeManaged)

        #region public bool IsDisposed{get;private set;}
        /// <summary>
        /// Per instance. In this class only Dispose(bool) reads it, so other members keep working
        /// after disposal.
        /// </summary>
        public bool IsDisposed { get; private set; } = false;
        #endregion public bool IsDisposed{get;private set;}

        #region public static string MasterUsername{get;set;}
        /// <summary>
        /// Static and shared by every control. It is read each time this class creates an
        /// OnvifDeviceMgmtService.
        /// </summary>
        public static string MasterUsername { get { return masterUsername; } set { masterUsername = value; } }
        #endregion public static string MasterUsername{get;set;}

        #region public static string MasterPassword{get;set;}
        /// <summary>
        /// Shared in the same way as MasterUsername; Dispose(true) resets the backing field to
        /// null.
        /// </summary>
        public static string MasterPassword { get { return masterPassword; } set { masterPassword = value; } }
        #endregion public static string MasterPassword{get;set;}

        #region public virtual string DefaultUsername {get;}
        /// <summary>
        /// Runs when a control does not override it. GetDefaultUsername calls it on the family
        /// singleton, so this error trace means that family control has no override.
        /// </summary>
        public virtual string DefaultUsername
        {
            get
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: DefaultUsername in base class returning String.Empty", DiagnosticHelper.CurrentLocation);
                return string.Empty;
            }
        }
        #endregion public virtual string DefaultUsername {get;}

        #region public virtual int SpotCheckMachineCode(Device device)
        /// <summary>
        /// The CGI control overrides this: it asks the camera itself. Reaching the base version is
        /// logged as an error and yields the unknown code 0.
        /// </summary>
        public virtual int SpotCheckMachineCode(Device device)
        {
            DiagnosticHelper.AlwaysWriteLine("{0}: error: SpotCheckMachineCode in base class returning 0", DiagnosticHelper.CurrentLocation);
            return 0;
        }
        #endregion public virtual int SpotCheckMachineCode(Device device)

        #region public virtual string SpotCheckFirmwareVersion(Device device)
        /// <summary>
        /// The CGI control overrides this: it asks the camera itself. Reaching the base version is
        /// logged as an error and yields an empty version.
        /// </summary>
        public virtual string SpotCheckFirmwareVersion(Device device)
        {
            DiagnosticHelper.AlwaysWriteLine("{0}: error: SpotCheckFirmwareVersion in base class returning String.Empty", DiagnosticHelper.CurrentLocation);
            return string.Empty;
        }
        #endregion public virtual string SpotCheckFirmwareVersion(Device device)

        #region public string GetDefaultUsername(Device device)
        /// <summary>
        /// Chooses by runtime type. A null device throws ArgumentNullException, and a Device of any
        /// other family throws ArgumentException.
        /// </summary>
        public string GetDefaultUsername(Device device)
        {
            return Appropriate(device).DefaultUsername;
        }
        #endregion public string GetDefaultUsername(Device device)

        #region public virtual string DefaultPassword {get;}
        public virtual string DefaultPassword
        {
            get
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: DefaultPassword in base class returning String.Empty", DiagnosticHelper.CurrentLocation);
                return string.Empty;
            }
        }
        #endregion public virtual string DefaultPassword {get;}

        #region public string GetDefaultPassword(Device device)
        /// <summary>
        /// Same dispatch and the same exceptions as GetDefaultUsername.
        /// </summary>
        public string GetDefaultPassword(Device device)
        {
            return Appropriate(device).DefaultPassword;
        }
        #endregion public string GetDefaultPassword(Device device)

        public static bool IgnoreDuplicateUrnUuid { get; set; }

        #region Events - the most important
        /// <summary>
        /// The three events are static, so one subscription sees devices from every control. Their
        /// sender is the combined control that re-raises them, not the family control that found
        /// the device.
        /// </summary>
        public delegate void DeviceAddedEventHandler(object sender, NewDeviceArgs e);
        public static event DeviceAddedEventHandler DeviceAddedEvent;

        public delegate void DeviceRemovedEventHandler(object sender, RemovedDeviceArgs e);
        public static event DeviceRemovedEventHandler DeviceRemovedEvent;

        public delegate void NonNvtOnvifDeviceDetectedEventHandler(object sender, NonNvtDeviceArgs e);
        public static event NonNvtOnvifDeviceDetectedEventHandler NonNvtDeviceDetectedEvent;

        #region void OnNewDeviceDetected(object sender, NewDeviceArgs e)
        /// <summary>
        /// Handler for both families' added events. Copying the delegate into a local means a
        /// subscriber removed by another thread between the test and the call cannot cause a call
        /// through null. With no subscriber the device is only traced and is not kept.
        /// </summary>
        void OnNewDeviceDetected(object sender, NewDeviceArgs e)
        {
            // DeviceAddedEvent can be null
            var ev = DeviceAddedEvent;
            if (null != ev)
            {
                ev(this, e);
            }
            else
            {
                Dbg.WarningTrace("lost: {0}", e.newDevice);
            }
        }

        /// <summary>
        /// A null device is ignored without a trace. The arguments are marked populate = true. The
        /// handlers run on the caller's thread, which for RefreshDevicesJob is a background thread.
        /// </summary>
        public void FireNewDeviceDetected(Device dev, string xAddr = null)
        {
            if (dev != null)
            {
                var newDec = new NewDeviceArgs
                {
                    newDevice = dev,
                    xAddress = xAddr,
                    populate = true
                };

                OnNewDeviceDetected(this, newDec);
            }
        }
        #endregion void OnNewDeviceDetected(object sender, NewDeviceArgs e)

        #region void OnDeviceRemoved(object sender, RemovedDeviceArgs e)
        /// <summary>
        /// Re-raises ONVIF removals with the combined control as sender. With no subscriber, the
        /// removal is dropped without a trace.
        /// </summary>
        void OnDeviceRemoved(object sender, RemovedDeviceArgs e)
        {
            if (DeviceRemovedEvent != null)
            {
                DeviceRemovedEvent(this, e);
            }
        }
        #endregion void OnDeviceRemoved(object sender, RemovedDeviceArgs e)

        #region void OnNonNvtDetected(object sender, NonNvtDeviceArgs e)
        /// <summary>
        /// Same local-copy pattern as OnNewDeviceDetected, but a non-NVT device with no subscriber
        /// is dropped without a trace.
        /// </summary>
        void OnNonNvtDetected(object sender, NonNvtDeviceArgs e)
        {
            // NonNvtDeviceDetectedEvent can be null
            var ev = NonNvtDeviceDetectedEvent;
            if (null != ev)
            {
                ev(this, e);
            }
        }
        #endregion void OnNonNvtDetected(object sender, NonNvtDeviceArgs e)
        #endregion Events - the most important

        /// <summary>
        /// The base version only writes a detailed trace and does not forward to the family
        /// controls.
        /// </summary>
        public virtual void Closing()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: Closing", DiagnosticHelper.CurrentLocation);
        }

        #region Device Management Service Fundamental Stuff
        /// <summary>
        /// Merges the result into the device only on success. Security type, username and password
        /// are then always overwritten, but the descriptive fields only when the summary value is
        /// non-empty, so a blank Model in the reply keeps the Model already known. ProductID and
        /// Description apply to Melralin devices only. On failure the device is left untouched.
        /// </summary>
        public bool DetermineSecurity(Device device)
        {
            SecurityType xsecurityType;
            UserInfo xsecureUser;
            DeviceInfoSummary xsummary;

            var result = DetermineSecurity(device, 
                out xsecurityType, 
                out xsecureUser, 
                out xsummary);

            if (result == true)
            {
                device.SecurityType = xsecurityType;

                device.Username = xsecureUser.Name;
                device.Password = xsecureUser.Password;

                if (!string.IsNullOrEmpty(xsummary.Model))
                {
                    device.Model = xsummary.Model;
                }
                if (!string.IsNullOrEmpty(xsummary.FirmwareVersion))
                {
                    device.FirmwareVersion = xsummary.FirmwareVersion;
                }
                if (!string.IsNullOrEmpty(xsummary.SerialNumber))
                {
                    device.SerialNumber = xsummary.SerialNumber;
                }
                if (!string.IsNullOrEmpty(xsummary.HardwareID))
                {
                    device.HardwareID = xsummary.HardwareID;
                }
                if (!string.IsNullOrEmpty(xsummary.Manufacturer))
                {
                    device.Manufacturer = xsummary.Manufacturer;
                }

                if (device is MelralinDevice)
                {
                    MelralinDevice melralinDevice = device as MelralinDevice;

                    if (!string.IsNullOrEmpty(xsummary.ProductID))
                    {
                        melralinDevice.ProductID = xsummary.ProductID;
                    }
                    if (!string.IsNullOrEmpty(xsummary.Description))
                    {
                        melralinDevice.Description = xsummary.Description;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses by the DeviceType property, not the runtime type, and casts to match. A device
        /// whose DeviceType says Onvif but which is not an OnvifDevice throws InvalidCastException.
        /// Each ONVIF call builds a new management service with the current master credentials. A
        /// null device throws NullReferenceException at the first test.
        /// </summary>
        public bool DetermineSecurity(Device device,
            out SecurityType securityType,
            out UserInfo secureUser,
            out DeviceInfoSummary summary)
        {
            bool rv = false;

            if (DeviceType.Onvif == device.DeviceType)
            {
                OnvifDeviceMgmtService odms = new OnvifDeviceMgmtService(masterUsername, masterPassword);

                rv = odms.DetermineSecurity((OnvifDevice)device,
                    out securityType,
                    out secureUser,
                    out summary);
            }
            else if (DiscoveryHelper.IsMelralinDevice(device.DeviceType))
            {
                rv = singleton_MelralinControl.DetermineSecurity((MelralinDevice)device,
                    out securityType,
                    out secureUser,
                    out summary);
            }
            else
            {
                // Unknown types still assign every out parameter, with new empty objects, so
                // callers get non-null values alongside false.
                DiagnosticHelper.WriteLine("{0}: warning: Unknown Device Type: {1}", DiagnosticHelper.CurrentLocation, device.GetType().Name);
                securityType = SecurityType.Unknown;
                secureUser = new UserInfo();
                summary = new DeviceInfoSummary();
                rv = false;
            }

            return rv;
        }

        /// <summary>
        /// Returns 0 for success and non-zero for failure: rv starts at 1, and the fallback
        /// triggers on any non-zero result. The first attempt passes false for isFlexGen2Camera
        /// whatever the caller gave. The rv and message returned are those of the last attempt
        /// made.
        /// </summary>
        public virtual int UpgradeDevice(Device device, string filePath, bool isFlexGen2Camera, bool isInsightCamera, out string message)
        {
            int rv = 1;

            message = string.Empty;

            // This runs before the IAPI test. Even an IAPI device must therefore be an MelralinDevice
            // or OnvifDevice, or this throws.
            DeviceControl ctl = Appropriate(device);
            if (DeviceType.IAPI != device.DeviceType)
            {
                // The device type is known already...
                rv = ctl.UpgradeDevice(device, filePath, false, isInsightCamera, out message);

                // Fallback only when the ONVIF control failed; an Melralin failure is returned as is.
                // The test compares references with the ONVIF singleton.
                if (0 != rv && (InstanceOnvif == ctl))
                {
                    // The same MelralinControl singleton is used by both fallback branches below.
                    DeviceControl melralinCtl = DeviceControl.InstanceMelralin;

                    DiagnosticHelper.AlwaysWriteLine("{0}: error: UpgradeDevice: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, device);
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: attempting to locate CGI personality", DiagnosticHelper.CurrentLocation);

                    Device cgiDevice = null;
                    // Builds a CGI device for the same camera from its addresses, port and
                    // credentials, so the upgrade can be retried through the Melralin control.
                    cgiDevice = MelralinControl.CreateNewDevice(
                        device.SubnetIpAddress,
                        device.MacAddress,
                        device.IpAddress,
                        device.HttpPort,
                        device.Username,
                        device.Password
                        );

                    if (null != cgiDevice)
                    {
                        // A port that fails verification is only logged; the upgrade is still
                        // tried through that device.
                        if (!cgiDevice.VerifyHttpPort())
                        {
                            Dbg.ErrorTrace("HttpPort {0} does not appear to be valid!", cgiDevice.HttpPort);
                        }
                        DiagnosticHelper.AlwaysWriteLine("{0}: warning: found CGI personality: {1}", DiagnosticHelper.CurrentLocation, cgiDevice);
                        // UpdateDeviceInfo is not virtual, so this runs the base code in this
                        // class, which chooses by cgiDevice.DeviceType. Its result is ignored, and
                        // the upgrade goes ahead even if the refresh failed.
                        melralinCtl.UpdateDeviceInfo(cgiDevice);
                        DiagnosticHelper.AlwaysWriteLine("{0}: warning: using CGI personality: {1}", DiagnosticHelper.CurrentLocation, cgiDevice);

                        // The fallback's rv and message replace the ONVIF ones. For example, ONVIF
                        // returning 5 and the fallback returning 0 makes the method return 0 with
                        // the fallback's message.
                        rv = melralinCtl.UpgradeDevice(
                            cgiDevice,
                            filePath,
                            false, // isFlexGen2Camera
                            false, // isInsightCamera
                            out message);
                        DiagnosticHelper.AlwaysWriteLine("{0}: warning: fallback UpgradeDevice: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, cgiDevice);
                    }
                    else // if (null != cgiDevice)
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: FW Upgrade using iAPI3 HTTP request: Attempt: fallback UpgradeDevice: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, cgiDevice);
                        // With no CGI device, the original device is retried through the Melralin
                        // control with isFlexGen2Camera set, the iAPI3 HTTP request path.
                        rv = melralinCtl.UpgradeDevice(
                            device,
                            filePath,
                            true, // isFlexGen2Camera 
                            false, // isInsightCamera
                            out message);
                        DiagnosticHelper.AlwaysWriteLine("{0}: FW Upgrade using iAPI3 HTTP request: Results: fallback UpgradeDevice: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, cgiDevice);
                    }
                }
            }
            else
            {
                // IAPI devices skip the family control and go straight to the Melralin control.
                // Insight cameras go with isInsightCamera, all others as FlexGen2.
                DeviceControl melralinCtl = DeviceControl.InstanceMelralin;
                if (isInsightCamera)
                {
                    rv = melralinCtl.UpgradeDevice(
                        device,
                        filePath,
                        false, // isFlexGen2Camera
                        isInsightCamera,
                        out message);
                }
                else
                {
                    rv = melralinCtl.UpgradeDevice(
                        device,
                        filePath,
                        true, // isFlexGen2Camera
                        false, // isInsightCamera
                        out message);
                }
            }

            // Every branch above assigns rv, so the initial 1 is only returned if a family control
            // itself reports 1.
            return rv;
        }

        /// <summary>
        /// Uses the same ONVIF-to-Melralin fallback as UpgradeDevice, with three differences. There
        /// is no IAPI branch. The CGI device is looked up with GetSpecificDevice instead of being
        /// built with CreateNewDevice. When none is found, the ONVIF failure is returned unchanged.
        /// </summary>
        public virtual int UpgradeDeviceEx(
            Device device,
            string filePath, // can be a directory path or URL
            out string message)
        {
            int rv = 1;
            message = string.Empty;

            DeviceControl ctl = Appropriate(device);
            // The device type is known already...
            rv = ctl.UpgradeDeviceEx(device,
                filePath,
                out message);

            // Only a failed ONVIF attempt falls back; a Melralin failure is returned as it is.
            if (0 != rv && (InstanceOnvif == ctl))
            {
                DeviceControl melralinCtl = DeviceControl.InstanceMelralin;

                DiagnosticHelper.AlwaysWriteLine("{0}: error: UpgradeDeviceEx: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, device);
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: attempting to locate CGI personality", DiagnosticHelper.CurrentLocation);

                // The cast needs InstanceMelralin to be an MelralinControl, which its initializer gives.
                Device cgiDevice = ((MelralinControl)melralinCtl).GetSpecificDevice(
                    device.SubnetIpAddress,
                    device.MacAddress,
                    device.IpAddress,
                    device.Username,
                    device.Password
                    );

                // With no CGI device found, rv and message stay those of the failed ONVIF attempt.
                if (null != cgiDevice)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: found CGI personality: {1}", DiagnosticHelper.CurrentLocation, cgiDevice);
                    // Refreshes the found device through the non-virtual UpdateDeviceInfo before
                    // the upgrade; the refresh result is ignored.
                    melralinCtl.UpdateDeviceInfo(cgiDevice);
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: using CGI personality: {1}", DiagnosticHelper.CurrentLocation, cgiDevice);

                    rv = melralinCtl.UpgradeDeviceEx(
                        cgiDevice,
                        filePath,
                        out message);
                    DiagnosticHelper.AlwaysWriteLine("{0}: warning: fallback UpgradeDeviceEx: {1}: {2}: {3}", DiagnosticHelper.CurrentLocation, rv, message, cgiDevice);
                }
            }

            return rv;
        }


        /// <summary>
        /// Wraps internalGetTimeInfo, which has its own catch. Any exception that still arrives
        /// here is reported and gives false, except one containing a ThreadAbortException, which is
        /// rethrown.
        /// </summary>
        public bool GetTimeInfo(Device device)
        {
            bool rv = false;

            try
            {
                rv = internalGetTimeInfo(device);
            }
            catch (Exception Ex)
            {
                DiagnosticHelper.ReportException(Ex, "while calling GetTimeInfo");
                if (Dbg.ContainsThreadAbortException(Ex))
                {
                    throw;
                }
            }

            return rv;
        }

        /// <summary>
        /// Dispatches by DeviceType with the same casts as DetermineSecurity. ONVIF uses a new
        /// management service with the master credentials. Melralin devices go to the singleton's
        /// UpdateTimeInfo. An unknown type writes a trace and returns false.
        /// </summary>
        private bool internalGetTimeInfo(Device device)
        {
            bool rv = false;

            try
            {
                if (DeviceType.Onvif == device.DeviceType)
                {
                    OnvifDevice xdevice = (OnvifDevice)device;
                    OnvifDeviceMgmtService odms = new OnvifDeviceMgmtService(masterUsername, masterPassword);
                    rv = odms.GetTimeInfo(xdevice);
                }
                else if (DiscoveryHelper.IsMelralinDevice(device.DeviceType))
                {
                    MelralinDevice appDevice = (MelralinDevice)device;
                    rv = singleton_MelralinControl.UpdateTimeInfo(appDevice);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Cannot get date time from unknown device type");
                }
            }
            catch (Exception Ex)
            {
                DiagnosticHelper.ReportException(Ex, "while calling GetTimeInfo");
                if (Dbg.ContainsThreadAbortException(Ex))
                {
                    throw;
                }
            }

            return rv;
        }


        /// <summary>
        /// Wraps the device in a DeviceConfigurationInfo and uses the overload below, so both entry
        /// points share the same dispatch and ordering.
        /// </summary>
        public TimeConfigurationResult SetTimeInfo(
            Device device,
            bool manualDateTime,
            DateTime utcTime,
            TimeZoneInfo timezone,
            bool usesDst,
            bool ntpUsesDhcp,
            string ntpServer)
        {
            DeviceConfigurationInfo displayedDevice = new DeviceConfigurationInfo(device);
            return SetTimeInfo(displayedDevice, manualDateTime, utcTime, timezone, usesDst, ntpUsesDhcp, ntpServer);
        }

        /// <summary>
        /// The result starts as DateTimeFailure. Exceptions are reported and not rethrown, so the
        /// method returns whatever the last completed call assigned, or DateTimeFailure if none
        /// did.
        /// </summary>
        public TimeConfigurationResult SetTimeInfo(
            DeviceConfigurationInfo device,
            bool manualDateTime,
            DateTime utcTime,
            TimeZoneInfo timezone,
            bool usesDst,
            bool ntpUsesDhcp,
            string ntpServer)
        {
            TimeConfigurationResult rv = TimeConfigurationResult.DateTimeFailure;

            try
            {
                if (DeviceType.Onvif == device.DeviceType)
                {
                    OnvifDeviceMgmtService odms = new OnvifDeviceMgmtService(masterUsername, masterPassword);

                    // NTP first, date\time later:
                    if (!manualDateTime)
                    {
                        // Set NTP first:
                        rv = odms.SetNtp(device, ntpUsesDhcp, ntpServer);

                        // If the NTP was set, then try the date time:
                        if (TimeConfigurationResult.Success == rv)
                        {
                            // Reached only after SetNtp returned Success. Any other NTP result is
                            // returned as is, and the date and time are left alone.
                            rv = odms.SetDateTime(
                                device,
                                manualDateTime,
                                utcTime,
                                timezone,
                                usesDst);
                        }
                    }
                    else
                    {
                        // In manual mode SetNtp is skipped, so ntpUsesDhcp and ntpServer have no
                        // effect on an ONVIF device.
                        rv = odms.SetDateTime(
                               device,
                               manualDateTime,
                               utcTime,
                               timezone,
                               usesDst);
                    }
                }
                else if (DiscoveryHelper.IsMelralinDevice(device.DeviceType))
                {
                    // Only MelralinH counts as IVA; MelralinM passes false. For Melralin one call carries
                    // the date, time and NTP settings together.
                    bool isIVA = (DeviceType.MelralinH == device.DeviceType);

                    // Passes PortNumber, not HttpPort, together with the addresses, credentials
                    // and MAC taken from the configuration info.
                    rv = singleton_MelralinControl.SetDateTime(
                         device.SubnetIpAddress,
                         device.IpAddress,
                         device.PortNumber,
                         manualDateTime,
                         utcTime,
                         timezone,
                         usesDst,
                         ntpUsesDhcp,
                         ntpServer,
                         device.Username,
                         device.Password,
                         device.MacAddress,
                         isIVA);
                }
                else
                {
                    // rv remains DateTimeFailure for unknown types.
                    System.Diagnostics.Trace.WriteLine("Cannot set date time on unknown device type");
                }
            }
            catch (Exception Ex)
            {
                DiagnosticHelper.ReportException(Ex, "while calling SetTimeInfo");
            }

            return rv;
        }

        /// <summary>
        /// Uses the DeviceType overload of Appropriate, so IAPI or Unknown devices throw
        /// ArgumentException rather than returning a TimeConfigurationResult.
        /// </summary>
        public virtual TimeConfigurationResult SetNtp(
            DeviceConfigurationInfo device,
            bool usesDhcp,
            string ntpServer)
        {
            return Appropriate(device.DeviceType).SetNtp(device, usesDhcp, ntpServer);
        }        

        /// <summary>
        /// ONVIF is initialized before Melralin, whatever Devices.PreferOnvif says.
        /// </summary>
        public virtual void InitializeDiscovery()
        {
            singleton_OnvifControl.InitializeDiscovery();
            singleton_MelralinControl.InitializeDiscovery();
        }

        /// <summary>
        /// Will LISTEN for devices on the specified subnets
        /// </summary>
        /// <param name="subnets">The list of NIC subnets on which to listen</param>
        public virtual void ListenForDevices(List<string> subnets, bool checkOldThreads)
        {
            // Both families get the same subnet list and checkOldThreads flag; ONVIF starts first.
            singleton_OnvifControl.ListenForDevices(subnets, checkOldThreads);
            singleton_MelralinControl.ListenForDevices(subnets, checkOldThreads);
        }

        public virtual void StopListeningForDevices()
        {
            // Also called from Dispose(true). Stops ONVIF before Melralin.
            singleton_OnvifControl.StopListeningForDevices();
            singleton_MelralinControl.StopListeningForDevices();
        }

        public virtual void PauseQueueProcessing()
        {
            // Pauses both queues, ONVIF first; RestartQueueProcessing resumes them in the same
            // order.
            singleton_OnvifControl.PauseQueueProcessing();
            singleton_MelralinControl.PauseQueueProcessing();
        }

        public virtual void RestartQueueProcessing(bool queryDevicesInQueue)
        {
            // The queryDevicesInQueue flag is passed unchanged to both families.
            singleton_OnvifControl.RestartQueueProcessing(queryDevicesInQueue);
            singleton_MelralinControl.RestartQueueProcessing(queryDevicesInQueue);
        }

        /// <summary>
        /// The null guard returns null with an error trace instead of letting Appropriate throw
        /// ArgumentNullException.
        /// </summary>
        public virtual Device GetDevice(Device oldDevice)
        {
            if (null == oldDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot re-GetDevice on null Device", DiagnosticHelper.CurrentLocation);
                return null; // to avoid NPE below
            }

            return Appropriate(oldDevice).GetDevice(oldDevice);
        }

        // This will overcome "Already Discovered" devices and will
        // REPROBE them
        public virtual Device GetDeviceFresh(Device oldDevice)
        {
            // Same null guard as GetDevice. A non-null device is handed to its family's
            // GetDeviceFresh.
            if (null == oldDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot re-GetDevice on null Device", DiagnosticHelper.CurrentLocation);
                return null; // to avoid NPE below
            }

            return Appropriate(oldDevice).GetDeviceFresh(oldDevice);
        }


        /// <summary>
        /// Only the IP address is required. A missing MAC or NIC address produces just a warning,
        /// and the lookup goes ahead.
        /// </summary>
        public virtual Device GetDevice(string oldIPAddress, string oldMACAddress, string oldNICAddress)
        {
            if (string.IsNullOrEmpty(oldIPAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot re-GetDevice with no IP Address", DiagnosticHelper.CurrentLocation);
                return null; // to avoid NPE below
            }

            if (string.IsNullOrEmpty(oldMACAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: probably Cannot re-GetDevice with no MAC Address", DiagnosticHelper.CurrentLocation);
            }

            if (string.IsNullOrEmpty(oldNICAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: probably Cannot re-GetDevice with no NIC Address", DiagnosticHelper.CurrentLocation);
            }

            Device getDev = null;
            Device getOnvif = null;
            Device getApro = null;

            // Both families are queried every time, even when the preferred one answers; the
            // preference only picks which non-null result wins. For example, with PreferOnvif
            // true, a null ONVIF result and a Melralin device, the Melralin device is returned.
            // Both null gives null.
            getOnvif = InstanceOnvif.GetDevice(oldIPAddress, oldMACAddress, oldNICAddress);
            getApro = InstanceMelralin.GetDevice(oldIPAddress, oldMACAddress, oldNICAddress);
            if (Devices.PreferOnvif)
            {
                getDev = null != getOnvif ? getOnvif : getApro;
            }
            else
            {
                getDev = null != getApro ? getApro : getOnvif;
            }

            return getDev;
        }

        /// <summary>
        /// DeviceType.Unknown in the overload means both families are asked.
        /// </summary>
        public virtual List<Device> GetSpecificDevices(string nicAddress, params string[] uuidORmacAddresses)
        {
            return GetSpecificDevices(DeviceType.Unknown, nicAddress, uuidORmacAddresses);
        }

        /// <summary>
        /// A null or empty address list returns an empty list without asking either family. Results
        /// are concatenated, ONVIF before Melralin whatever Devices.PreferOnvif says, and no
        /// duplicates are removed, so a camera found by both families appears twice. Other types,
        /// such as IAPI, match neither branch and also give an empty list.
        /// </summary>
        public List<Device> GetSpecificDevices(DeviceType deviceType, string nicAddress, params string[] uuidORmacAddresses)
        {
            List<Device> rv = new List<Device>();

            if (null != uuidORmacAddresses && 0 != uuidORmacAddresses.Length)
            {
                if (DeviceType.Onvif == deviceType ||
                    DeviceType.Unknown == deviceType)
                {
                    List<Device> devices = singleton_OnvifControl.GetSpecificDevices(nicAddress, uuidORmacAddresses);
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: GetSpecificDevices( {1}, ... ) returned {2} ONVIF", DiagnosticHelper.CurrentLocation, nicAddress, devices.Count);
                    rv.AddRange(devices);
                }

                if (DeviceType.MelralinH == deviceType ||
                    DeviceType.MelralinM == deviceType ||
                    DeviceType.Unknown == deviceType)
                {
                    List<Device> devices = singleton_MelralinControl.GetSpecificDevices(nicAddress, uuidORmacAddresses);
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: GetSpecificDevices( {1}, ... ) returned {2} MELRALIN", DiagnosticHelper.CurrentLocation, nicAddress, devices.Count);
                    rv.AddRange(devices);
                }
            }

            DiagnosticHelper.DetailedWriteLine("{0}: debug: GetSpecificDevices( {1}, {2}, ... ) returned {3} TOTAL", DiagnosticHelper.CurrentLocation, deviceType, nicAddress, rv.Count);
            return rv;
        }


        public virtual bool PopulateDevice(Device theDevice)
        {
            // A null device returns false with an error trace rather than reaching Appropriate.
            if (null == theDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot PopulateDevice on null Device", DiagnosticHelper.CurrentLocation);
                return false; // to avoid NPE below
            }

            // A device outside the NIC's subnet is marked ready for display without being
            // contacted. True is returned even though no information was obtained.
            if (!theDevice.IsVisibleFromNic)
            {
                Dbg.WarningTrace("Device {0} can't be seen via NIC {1} (according to mask {2})", theDevice.IpAddress, theDevice.SubnetIpAddress, theDevice.SubnetMask);

                theDevice.InformationObtained = false;
                theDevice.ReadyForDisplay = true;
                return true;
            }

            // Appropriate sits outside the try, so a device of an unknown family still throws
            // ArgumentException to the caller.
            DeviceControl ctl = Appropriate(theDevice);

            bool rv = false;

            try
            {
                // An exception from the family populate is reported and leaves rv false, except
                // one containing a ThreadAbortException, which is rethrown.
                rv = ctl.PopulateDevice(theDevice);
            }
            catch (Exception Ex)
            {
                Dbg.ReportException(Ex, "PopulateDevice( {0} )", theDevice);
                if (Dbg.ContainsThreadAbortException(Ex))
                {
                    throw;
                }
            }

            // Runs whether or not the populate succeeded. When no mask was reported, it fills in
            // one derived from the device's own IP address.
            if (string.IsNullOrEmpty(theDevice.SubnetMask))
            {
                theDevice.SubnetMask = NetUtilities.SubnetMaskFromAddress(theDevice.IpAddress);
                Dbg.ErrorTrace("Missing SubnetMask! assuming {0} uses {1}", theDevice.IpAddress, theDevice.SubnetMask);
            }

            return rv;
        }

        #region Queue Management Service for Listening (Probes) and Instructions (sent from Events)
        public virtual Thread FindDevicesNoProcessing(string subnet)
        {
            // Background threads do not keep the process alive. The thread is returned so the
            // caller can wait on it, and the subnet string travels as the thread's start object.
            Thread probeThread = new Thread(ProbeJobNoProcessing);
            probeThread.IsBackground = true;
            probeThread.Start(subnet);
            return probeThread;
        }

        public virtual Thread FindDevices(string subnet)
        {
            // Same as FindDevicesNoProcessing, but runs ProbeJob, which also processes the ONVIF
            // results and updates the wait form.
            Thread probeThread = new Thread(ProbeJob);
            probeThread.IsBackground = true;
            probeThread.Start(subnet);
            return probeThread;
        }

        public virtual void StopLookingForDevices()
        {
            // Forwards to both families, ONVIF first. It is separate from StopListeningForDevices,
            // which Dispose uses.
            singleton_OnvifControl.StopLookingForDevices();
            singleton_MelralinControl.StopLookingForDevices();
        }

        /// <summary>
        /// When ONVIF is preferred only the ONVIF probe runs. Otherwise Melralin probes first, then
        /// ONVIF. Nothing probed is processed in this job.
        /// </summary>
        public virtual void ProbeJobNoProcessing(object subnet)
        {
            using (new ThreadLifetime())
            {
                string sSubnet = (string)subnet;
                // The thread name carries the subnet, so traces from probes on several NICs can be
                // told apart.
                Dbg.ThreadName = "probeJob: " + sSubnet;
                try
                {
                    if (Devices.PreferOnvif)
                    {
                        singleton_OnvifControl.ProbeJob(subnet);
                    }
                    else
                    {
                        singleton_MelralinControl.ProbeJob(subnet);
                        singleton_OnvifControl.ProbeJob(subnet);
                    }
                }
                catch (ThreadAbortException threadAbortEx)
                {
                    // A thread abort is reported and rethrown so the abort continues. Any other
                    // exception is reported and ends the job quietly.
                    DiagnosticHelper.ReportException(threadAbortEx, "in Search Thread: {0}", sSubnet);

                    throw;
                }
                catch (Exception Ex)
                {
                    DiagnosticHelper.ReportException(Ex, "in Search Thread: {0}", sSubnet);
                }
            }
        }

        /// <summary>
        /// Both families are always probed, in the order set by Devices.PreferOnvif. Only the ONVIF
        /// control's ProcessProbedDevices runs here, with ActionChangeCallback reporting each
        /// address in the wait form. When ONVIF is preferred, its devices are processed before the
        /// Melralin probe starts.
        /// </summary>
        public virtual void ProbeJob(object subnet)
        {
            using (new ThreadLifetime())
            {
                try
                {
                    // The cast is inside the try here, so a non-string argument is reported as an
                    // exception rather than escaping the thread.
                    string sSubnet = (string)subnet;
                    Dbg.ThreadName = "probeJob: " + sSubnet;

                    Dbg.DebugTrace("( {0} )", subnet);

                    if (Devices.PreferOnvif)
                    {
                        // Wait-form updates go through this instance's form. When the job runs on
                        // a control with no form, they are only traced.
                        SetWaitThreadTitleAndText(
                            Properties.Resources.SEARCHING_ONVIF_TITLE,
                            string.Format(Properties.Resources.SEARCHING_ON_TEXT, sSubnet)
                        );

                        // ONVIF is probed and its devices processed before the Melralin probe
                        // begins, so ONVIF query progress is shown first.
                        singleton_OnvifControl.ProbeJob(subnet);

                        SetWaitThreadTitleAndText(
                            null,
                            string.Format(Properties.Resources.QUERYING_ON_TEXT, sSubnet)
                        );

                        // The action updates the dialog text thread safe
                        singleton_OnvifControl.ProcessProbedDevices((ip) => ActionChangeCallback(ip));

                        SetWaitThreadTitleAndText(
                            Properties.Resources.SEARCHING_MELRALIN_TITLE,
                            string.Format(Properties.Resources.SEARCHING_ON_TEXT, sSubnet)
                        );

                        // Melralin devices are probed here but not processed in this job.
                        singleton_MelralinControl.ProbeJob(subnet);
                    }
                    else
                    {
                        SetWaitThreadTitleAndText(
                            Properties.Resources.SEARCHING_MELRALIN_TITLE,
                            string.Format(Properties.Resources.SEARCHING_ON_TEXT, sSubnet)
                        );

                        singleton_MelralinControl.ProbeJob(subnet);

                        SetWaitThreadTitleAndText(
                            Properties.Resources.SEARCHING_ONVIF_TITLE,
                            string.Format(Properties.Resources.SEARCHING_ON_TEXT, sSubnet)
                        );

                        // In this order ONVIF is probed last and then processed, so processing
                        // waits until both probes finish.
                        singleton_OnvifControl.ProbeJob(subnet);

                        SetWaitThreadTitleAndText(
                            null,
                            string.Format(Properties.Resources.QUERYING_ON_TEXT, sSubnet)
                        );

                        // The action updates the dialog text thread safe
                        singleton_OnvifControl.ProcessProbedDevices((ip) => ActionChangeCallback(ip));
                    }
                }
                catch (ThreadAbortException threadAbortEx)
                {
                    DiagnosticHelper.ReportException(threadAbortEx, "in Search Thread");

                    throw;
                }
                catch (Exception Ex)
                {
                    DiagnosticHelper.ReportException(Ex, "in Search Thread");
                }
            }
        }

        public void ActionChangeCallback(string ipAddress)
        {
            // Writes to Instance's wait form whatever control the job runs on, so per-address
            // progress appears only where Instance has a form.
            DeviceControl.Instance.SetWaitThreadTitleAndText(null,
                string.Format(Properties.Resources.QUERYING_DEVICE_TEXT, ipAddress)
            );
        }

        /// <summary>
        /// Melralin is asked only when the ONVIF probe gave no address. The ONVIF call always assigns
        /// xAddress first.
        /// </summary>
        public virtual void PerformDProbe(string nicIpAddress, string uuid, out string xAddress)
        {
            xAddress = string.Empty;
            // ONVIF is tried first. A null or empty address then lets Melralin overwrite xAddress,
            // so when both find nothing, the result is whatever Melralin assigned.
            singleton_OnvifControl.PerformDProbe(nicIpAddress, uuid, out xAddress);
            if (string.IsNullOrEmpty(xAddress))
            {
                singleton_MelralinControl.PerformDProbe(nicIpAddress, uuid, out xAddress);
            }
        }



        // Processes devices that have been probed,
        // and removes them from ProbedDevices

        public virtual void ProcessProbedDevices(Action<string> action)
        {
            // The same action is passed to both families, so the callback cannot tell which family
            // an address came from.
            if (Devices.PreferOnvif)
            {
                singleton_OnvifControl.ProcessProbedDevices(action);
                singleton_MelralinControl.ProcessProbedDevices(action);
            }
            else
            {
                singleton_MelralinControl.ProcessProbedDevices(action);
                singleton_OnvifControl.ProcessProbedDevices(action);
            }
        }

        // The current number of devices
        // in the ProbedQueue
        public virtual int CountProbedDevices
        {
            get
            {
                // A plain sum, so a camera queued by both families counts twice, and this can
                // exceed ProbedDevices.Count, which removes such duplicates.
                return singleton_OnvifControl.CountProbedDevices +
                    singleton_MelralinControl.CountProbedDevices;
            }
        }

        // The current members of the probed queue, without duplicates
        public virtual List<Device> ProbedDevices
        {
            get
            {
                // Each device is tested with SameDevice against every device already kept. The
                // first family in preference order supplies the object, so a camera in both queues
                // appears once, as that family's device.
                List<Device> rv = new List<Device>();

                if (Devices.PreferOnvif)
                {
                    foreach (Device dev in singleton_OnvifControl.ProbedDevices)
                    {
                        if (!rv.Any((X) => dev.SameDevice(X)))
                        {
                            rv.Add(dev);
                        }
                    }

                    foreach (Device dev in singleton_MelralinControl.ProbedDevices)
                    {
                        if (!rv.Any((X) => dev.SameDevice(X)))
                        {
                            rv.Add(dev);
                        }
                    }
                }
                else
                {
                    foreach (Device dev in singleton_MelralinControl.ProbedDevices)
                    {
                        if (!rv.Any((X) => dev.SameDevice(X)))
                        {
                            rv.Add(dev);
                        }
                    }

                    foreach (Device dev in singleton_OnvifControl.ProbedDevices)
                    {
                        if (!rv.Any((X) => dev.SameDevice(X)))
                        {
                            rv.Add(dev);
                        }
                    }
                }
                return rv;
            }
        }
        #endregion Queue Management Service for Listening (Probes) and Instructions (sent from Events)

        public Thread RefreshDevices(string subnet, params string[] macAddresses)
        {
            // The Unknown protocol makes RefreshDevicesJob query both families.
            return RefreshDevices(subnet, DeviceType.Unknown, macAddresses);
        }

        public Thread RefreshDevices(string subnet, DeviceType protocol, params string[] macAddresses)
        {
            // Called with no addresses, params yields an empty array, and the job later stops with
            // an error trace. An explicit null array makes string.Join throw ArgumentNullException
            // here, before any thread starts.
            Dbg.DebugTrace("( {0}, {1}, [{2}] )", subnet, protocol, string.Join(", ", macAddresses));

            // Runs in the background and returns at once. Discovered devices arrive later through
            // DeviceAddedEvent on that thread.
            Thread refreshThread = new Thread(RefreshDevicesJob);
            refreshThread.IsBackground = true;
            refreshThread.Start(new RefreshDevicesArgs(subnet, protocol, macAddresses));
            return refreshThread;
        }


        /// <summary>
        /// Bundles the three values because Thread.Start passes a single object.
        /// </summary>
        private class RefreshDevicesArgs
        {
            public string Subnet { get; set; }
            public DeviceType Protocol { get; set; }
            public string[] UuidOrMacAddresses { get; set; }

            public RefreshDevicesArgs(string subnet, DeviceType protocol, params string[] macAddresses)
            {
                Subnet = subnet;
                Protocol = protocol;
                UuidOrMacAddresses = macAddresses;
            }
        }

        void RefreshDevicesJob(object searchTuple)
        {
            using (new ThreadLifetime())
            {
                Dbg.DebugTrace("( {0} )", searchTuple);

                System.Threading.Thread.Sleep(500);

                // Bad or missing arguments end the thread with an error trace. Nothing is thrown
                // back to the starter, which has already returned.
                if (null == searchTuple)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: RefreshDevicesJob( NULL )", DiagnosticHelper.CurrentLocation);
                    return;
                }

                RefreshDevicesArgs tuple = searchTuple as RefreshDevicesArgs;

                if (null == tuple)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: RefreshDevicesJob( {1} )", DiagnosticHelper.CurrentLocation, searchTuple.GetType().Name);
                    return;
                }

                // Trimmed first, so a subnet made only of spaces counts as empty and stops the
                // job.
                var subnet = tuple.Subnet?.Trim();
                Dbg.ThreadName = "refresh: " + subnet;
                Dbg.DebugTrace("( {0}, {1}, ... )", subnet, tuple.Protocol);


                if (string.IsNullOrEmpty(subnet))
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: RefreshDevicesJob( [ NULL, ..., ... ] )", DiagnosticHelper.CurrentLocation);
                    return;
                }

                List<string> whichComeAndWhichStay = new List<string>();
                #region Strip Out Duplicate Entries
                // Keeps the first of any entries that CompareMacAddress reports as equal and
                // preserves input order. UUID entries go through the same comparison.
                for (int j = 0; j < tuple.UuidOrMacAddresses.Length; j++)
                {
                    if
                    (
                        !whichComeAndWhichStay
                        .Any((X) => 0 == NetUtilities.CompareMacAddress(X, tuple.UuidOrMacAddresses[j]))
                    )
                    {
                        whichComeAndWhichStay.Add(tuple.UuidOrMacAddresses[j]);
                    }
                }
                #endregion Strip Out Duplicate Entries

                Dbg.DebugTrace("( {0}, {1}, [{2}] )", subnet, tuple.Protocol, string.Join(", ", whichComeAndWhichStay));
                // With nothing left, neither family is asked and no event fires.
                if (0 == whichComeAndWhichStay.Count)
                {
                    DiagnosticHelper.AlwaysWriteLine("{0}: error: RefreshDevicesJob( \"{1}|{2}|NULL\" )", DiagnosticHelper.CurrentLocation, subnet, tuple.Protocol);
                    return;
                }


                try
                {
                    List<Device> onvifdevices = new List<Device>();
                    List<Device> approdevices = new List<Device>();

                    // A specific protocol asks only that family. IAPI and any other value go to
                    // the default case and ask both, in preference order.
                    switch (tuple.Protocol)
                    {
                        case DeviceType.Onvif:
                            onvifdevices = singleton_OnvifControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                            break;

                        case DeviceType.MelralinM:
                        case DeviceType.MelralinH:
                            approdevices = singleton_MelralinControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                            break;

                        case DeviceType.Unknown:
                        default:
                            if (Devices.PreferOnvif)
                            {
                                onvifdevices = singleton_OnvifControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                                approdevices = singleton_MelralinControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                            }
                            else
                            {
                                approdevices = singleton_MelralinControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                                onvifdevices = singleton_OnvifControl.GetSpecificDevices(subnet, whichComeAndWhichStay.ToArray());
                            }
                            break;
                    }

                    // Events fire in preference order, so subscribers see the preferred family's
                    // devices first. Every ONVIF result must be an OnvifDevice for the cast. Melralin
                    // devices are raised with an empty xAddress.
                    if (Devices.PreferOnvif)
                    {
                        // Onvif First:
                        Dbg.DebugTrace("found {0} OnvifDevice{1}", onvifdevices.Count, (1 == onvifdevices.Count ? "" : "s"));
                        foreach (Device dev in onvifdevices)
                        {
                            // Each ONVIF device passes its OnvifXAddress into the event arguments.
                            FireNewDeviceDetected(dev, ((OnvifDevice)dev).OnvifXAddress);
                        }

                        // Melralin next!
                        Dbg.DebugTrace("found {0} MelralinDevice{1}", approdevices.Count, (1 == approdevices.Count ? "" : "s"));
                        foreach (Device dev in approdevices)
                        {
                            FireNewDeviceDetected(dev, string.Empty);
                        }
                    }
                    else
                    {
                        // Melralin First:
                        Dbg.DebugTrace("found {0} MelralinDevice{1}", approdevices.Count, (1 == approdevices.Count ? "" : "s"));
                        foreach (Device dev in approdevices)
                        {
                            FireNewDeviceDetected(dev, string.Empty);
                        }

                        // Onvif next!
                        Dbg.DebugTrace("found {0} OnvifDevice{1}", onvifdevices.Count, (1 == onvifdevices.Count ? "" : "s"));
                        foreach (Device dev in onvifdevices)
                        {
                            FireNewDeviceDetected(dev, ((OnvifDevice)dev).OnvifXAddress);
                        }

                    }
                }
                catch (Exception Ex)
                {
                    // Reports the raw arguments, not the trimmed and de-duplicated ones. Events
                    // fired before the failure stay fired; the rest of the lists are skipped.
                    DiagnosticHelper.ReportException(Ex, "RefreshDevicesJob( {0}, {1}, [{2}] )", tuple.Subnet, tuple.Protocol, string.Join(", ", tuple.UuidOrMacAddresses));
                    if (Dbg.ContainsThreadAbortException(Ex))
                    {
                        throw;
                    }
                }
            }
        }


        public virtual bool SetDnsSettings(Device device, string newDnsServer, bool useDHCP)
        {
            DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot set DNS on unknown device type: {1}", DiagnosticHelper.CurrentLocation, device.GetType().Name);
            return Appropriate(device).SetDnsSettings(device, newDnsServer, useDHCP);
        }


        public virtual bool SetSubnetMask(Device device, string newSubnetMask, out bool rebooting)
        {
            bool rv = false;
            rebooting = false;

            rv = Appropriate(device).SetSubnetMask(device, newSubnetMask, out rebooting);
            DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot set subnet mask on unknown device type: {1}", DiagnosticHelper.CurrentLocation, device.GetType().Name);

            return rv;
        }


        public virtual bool SetDefaultGateway(Device device, string newGateway)
        {
            bool rv = false;

            rv = Appropriate(device).SetDefaultGateway(device, newGateway);
            DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot set default gateway on unknown device type: {1}", DiagnosticHelper.CurrentLocation, device.GetType().Name);

            return rv;
        }

        /// <summary>
        /// Chooses the family from ConflictingDevice.DevType through the DeviceType overload, so
        /// IAPI and Unknown throw ArgumentException.
        /// </summary>
        public virtual bool SetIPAddress(ConflictingDevice device, string nicIpAddress, string existingIPAddress, string newIpAddress, bool useDhcp, out bool rebooting)
        {
            rebooting = false;

            return Appropriate(device.DevType).SetIPAddress(
                device,
                nicIpAddress,
                existingIPAddress,
                newIpAddress, useDhcp, out rebooting);
        }

        public virtual bool SetNetwork(Device device, bool useDhcp, string newIpAddress, string dnsAddress, string gatewayAddress, string subnetMask, out bool rebooting, out bool failure)
        {
            // Both out flags start false and are then assigned by the family control's SetNetwork.
            rebooting = false; failure = false;
            return Appropriate(device).SetNetwork(device, useDhcp, newIpAddress, dnsAddress, gatewayAddress, subnetMask, out rebooting, out failure);
        }

        #region Diagnostic Routines
        public virtual void DiagnosticPanCamera(PanDirection pan, Device device,
            string profileToken, out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // On the combined control, Appropriate returns a family singleton, never this, so the
            // call is forwarded. The test is true when a family control without its own override
            // runs this method and Appropriate hands back that same singleton. The method then
            // traces and returns with empty sent and received instead of calling itself again.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticPanCamera(pan, device, profileToken, out sent, out received, hashPassword);
        }


        public virtual void DiagnosticDeviceInfo(Device device, 
            out string sent, out string received, bool hashPassword = false)
        {
            // sent and received are set to empty strings first, so they hold defined values when
            // the guard returns early.
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same self-forwarding guard as DiagnosticPanCamera.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticDeviceInfo(device, out sent, out received, hashPassword);
        }


        #region network info
        public virtual void DiagnosticNetworkInfo(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard; a family control lacking this override returns empty strings.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}", device.GetType().Name);
                return;
            }

            ctl.DiagnosticNetworkInfo(device, out sent, out received, hashPassword);
        }

        #endregion

        #region system info - date and time
        public virtual void DiagnosticDateInfo(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard; only a different family singleton receives the call.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticDateInfo(device, out sent, out received, hashPassword);
        }

        #endregion

        #region system info - "GetDeviceCapabilities"
        public virtual void DiagnosticCapabilities(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard as the other diagnostic routines.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticCapabilities(device, out sent, out received, hashPassword);
        }

        #endregion

        #region system info - "GetSystemUris"
        public virtual void DiagnosticGetSystemUris(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard as the other diagnostic routines.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}", device.GetType().Name);
                return;
            }

            ctl.DiagnosticGetSystemUris(device, out sent, out received, hashPassword);
        }

        #endregion

        #region system info - Backup Files
        public virtual void DiagnosticGetSystemBackup(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard as the other diagnostic routines.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticGetSystemBackup(device, out sent, out received, hashPassword);
        }
        #endregion

        #region system info - Systems Logs
        public virtual void DiagnosticGetSystemLog(Device device, int whichLog,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard. whichLog is passed through unchanged, and its meaning belongs to the
            // family control.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}",
                    device.GetType().Name);
                return;
            }

            ctl.DiagnosticGetSystemLog(device, whichLog, out sent, out received, hashPassword);
        }
        #endregion

        #region system info - Support Information File
        public virtual void DiagnosticGetSystemSupportInformation(Device device,
            out string sent, out string received, bool hashPassword = false)
        {
            sent = "";
            received = "";

            DeviceControl ctl = Appropriate(device);
            // Same guard as the other diagnostic routines.
            if (ctl == this)
            {
                Dbg.ErrorTrace("NOT SUPPORTING ADVANCED DIAGNOSTICS FOR unknown device type: {0}", device.GetType().Name);
                return;
            }

            ctl.DiagnosticGetSystemSupportInformation(device, out sent, out received, hashPassword);
        }

        #endregion
        #endregion Diagnostic Routines


        #region Streams and snapshots
        #region public virtual string GetDefaultStreamUri(Device device)

        public virtual string GetDefaultStreamUri(Device device)
        {
            // A thin forwarder: the result is whatever the family control returns, and null or
            // unknown devices throw from Appropriate.
            return Appropriate(device).GetDefaultStreamUri(device);
        }
        #endregion public virtual string GetDefaultStreamUri(Device device)

        #region public virtual bool SetFriendlyName(Device device, string friendlyName)

        public virtual bool SetFriendlyName(Device device, string friendlyName)
        {
            // Forwards by runtime type; the family control decides what a friendly name change
            // means.
            return Appropriate(device).SetFriendlyName(device, friendlyName);
        }
        #endregion public virtual bool SetFriendlyName(Device device, string friendlyName)

        #region public virtual string GetUpdatedSnapshotUri(Device device)
        public virtual string GetUpdatedSnapshotUri(Device device)
        {
            string rv = string.Empty;

            // A device that cannot be seen from its NIC gets an empty string without being
            // contacted. This reads device before Appropriate, so a null device throws
            // NullReferenceException here.
            if (!device.IsVisibleFromNic)
            {
                Dbg.ErrorTrace("Device is in a foreign subnet: {0}", device);
                return rv;
            }

            rv = Appropriate(device).GetUpdatedSnapshotUri(device);

            return rv;
        }
        #endregion public virtual string GetUpdatedSnapshotUri(Device device)

        #region public virtual System.Drawing.Image GetUpdatedSnapshot(Device device)
        public virtual System.Drawing.Image GetUpdatedSnapshot(Device device)
        {
            // Unlike GetUpdatedSnapshotUri, no visibility check is made; the family control is
            // asked directly.
            return Appropriate(device).GetUpdatedSnapshot(device);
        }

        #endregion public virtual System.Drawing.Image GetUpdatedSnapshot(Device device)

        #region public virtual System.Drawing.Image GetSnapshot(Device device)
        public virtual System.Drawing.Image GetSnapshot(Device device)
        {
            // Forwards by runtime type with no visibility check.
            return Appropriate(device).GetSnapshot(device);
        }
        #endregion public virtual System.Drawing.Image GetSnapshot(Device device)
        #endregion Streams and snapshots

        /// <summary>
        /// Not virtual, so family controls that call it, as the upgrade fallbacks do, run this same
        /// code. Elapsed time is measured with DateTime.Now around the work, then written to the
        /// debug trace and sent to syslog as informational, whatever the result.
        /// </summary>
        public bool UpdateDeviceInfo(Device device)
        {
            bool updated = false;

            DateTime start = DateTime.Now;

            updated = internalUpdateDeviceInfo(device);

            TimeSpan sleepfree = (DateTime.Now - start);

            Dbg.InfoTrace(Dbg.TraceLevel.Debug, "( {0} ) == {1}; took: {2}", device, updated, sleepfree);
            TORLEVO.Enterprise.SyslogClient.Instance.Send(TORLEVO.Enterprise.SyslogFacility.application,
                TORLEVO.Enterprise.SyslogSeverity.informational,
                "UpdateDeviceInfo( {0} ) == {1}; took: {2}", device, updated, sleepfree);

            return updated;
        }


        #region protected bool internalUpdateDeviceInfo(Device device)
        protected bool internalUpdateDeviceInfo(Device device)
        {
            bool updated = false;

            // A null device returns false.
            if (null == device)
            {
                return updated;
            }

            if (device.IsIPv4LinkLocal)
            {
                // A link-local IPv4 device first gets a route through its NIC so the queries below
                // can reach it.
                NetUtilities.RouteThisLinkLocal(device.IpAddress, device.SubnetIpAddress, true);
            }

            if (DeviceType.Onvif == device.DeviceType)
            {
                OnvifDevice onvifDevice = (OnvifDevice)device;
                // ONVIF devices are refreshed by a new management service built with the current
                // master credentials; the result is that service's own verdict.
                OnvifDeviceMgmtService odms = new OnvifDeviceMgmtService(MasterUsername, MasterPassword);

                using (TimeThis tt = new TimeThis("internalUpdateDeviceInfo( {0} )", device))
                {
                    updated = odms.UpdateDeviceInfo(onvifDevice);
                }
            }
            else if (DiscoveryHelper.IsMelralinDevice(device))
            {
                using (TimeThis tt = new TimeThis("internalUpdateDeviceInfo( {0} )", device))
                {
                    MelralinDevice appDevice = (MelralinDevice)device;
                    SecurityType rightHash;
                    UserInfo firstUser;
                    DeviceInfoSummary readableInfo;

                    // Melralin refresh reuses the four-out DetermineSecurity and, on success,
                    // copies every field, empty ones included. The UpdateTimeInfo result is
                    // ignored, and the method reports true.
                    if (DetermineSecurity(
                            device,
                            out rightHash,
                            out firstUser,
                            out readableInfo
                        ) == true)
                    {
                        device.SecurityType = rightHash;

                        device.Username = firstUser.Name;
                        device.Password = firstUser.Password;

                        appDevice.Description = readableInfo.Description;
                        appDevice.FirmwareVersion = readableInfo.FirmwareVersion;
                        appDevice.HardwareID = readableInfo.HardwareID;
                        appDevice.Manufacturer = readableInfo.Manufacturer;
                        appDevice.Model = readableInfo.Model;
                        appDevice.ProductID = readableInfo.ProductID;
                        appDevice.SerialNumber = readableInfo.SerialNumber;

                        singleton_MelralinControl.UpdateTimeInfo(appDevice);
                    }
                    else
                    {
                        Dbg.WarningTrace("DetermineSecurity failed: {0}", device);
                        // On failure the security type is reset to Unknown, but credentials and
                        // descriptive fields are left as they were.
                        device.SecurityType = SecurityType.Unknown;
                        return false;
                    }
                    updated = true;
                }
            }
            else
            {
                // Devices of any other family return false without being contacted.
                return false;
            }

            return updated;
        }
        #endregion protected bool internalUpdateDeviceInfo(Device device)

        #region public virtual ReadOnlyCollection<UserInfo> GetUsers(Device device)
        public virtual ReadOnlyCollection<UserInfo> GetUsers(Device device)
        {
            ReadOnlyCollection<UserInfo> rv = null;

            // Returns null, not an empty collection, for a device outside the NIC's subnet, so
            // callers must test for null.
            if (device.IsVisibleFromNic)
            {
                rv = Appropriate(device).GetUsers(device);
            }
            return rv;
        }
        #endregion public virtual ReadOnlyCollection<UserInfo> GetUsers(Device device)

        #region public bool CreateUser(Device device,UserInfo user)
        public virtual bool CreateUser(Device device, UserInfo user)
        {
            // User management forwards by runtime type; Appropriate throws for null or unknown
            // devices.
            return Appropriate(device).CreateUser(device, user);
        }

        #endregion public bool CreateUser(Device device,UserInfo user)

        #region public bool DeleteUser(Device device,UserInfo user)
        public virtual bool DeleteUser(Device device, UserInfo user)
        {
            return Appropriate(device).DeleteUser(device, user);
        }

        #endregion public bool DeleteUser(Device device,UserInfo user)

        #region public bool UpdateUser(Device device,UserInfo user)
        public virtual bool UpdateUser(Device device, UserInfo user)
        {
            return Appropriate(device).UpdateUser(device, user);
        }
        #endregion public bool UpdateUser(Device device,UserInfo user)

        #region public virtual string GetHostname(Device device)
        public virtual string GetHostname(Device device)
        {
            return Appropriate(device).GetHostname(device);
        }
        #endregion public virtual string GetHostname(Device device)

        #region public virtual bool SetHostname(Device device, string hostname)
        public virtual bool SetHostname(Device device, string hostname)
        {
            return Appropriate(device).SetHostname(device, hostname);
        }
        #endregion public virtual bool SetHostname(Device device, string hostname)

        #region public virtual bool SystemFactoryDefault(Device device,bool softReset)
        public virtual bool SystemFactoryDefault(Device device, bool softReset)
        {
            // softReset is passed through unchanged to the family control.
            return Appropriate(device).SystemFactoryDefault(device, softReset);
        }
        #endregion public virtual bool SystemFactoryDefault(Device device,bool softReset)

        #region public virtual bool SystemReboot(Device device,out string rebootMessage)
        public virtual bool SystemReboot(Device device, out string rebootMessage)
        {
            rebootMessage = string.Empty;

            return Appropriate(device).SystemReboot(device, out rebootMessage);
        }
        #endregion public virtual bool SystemReboot(Device device,out string rebootMessage)

        #region public virtual bool GetSystemBackupFiles(Device device,out DeviceNamedFile[] backupFiles,out string message)
        public virtual bool GetSystemBackupFiles(Device device, out DeviceNamedFile[] backupFiles, out string message)
        {
            // An empty array is assigned first; the family call then assigns its own result.
            backupFiles = new DeviceNamedFile[] { };
            message = string.Empty;

            return Appropriate(device).GetSystemBackupFiles(device, out backupFiles, out message);
        }
        #endregion public virtual bool GetSystemBackupFiles(Device device,out DeviceNamedFile[] backupFiles,out string message)

        #region protected virtual bool BackupFileValidForDevice(Device deviceInfo,DeviceNamedFileCollection backupFiles)
        // A backup only fits a device of the same manufacturer, model and firmware
        protected virtual bool BackupFileValidForDevice(Device deviceInfo, DeviceNamedFileCollection backupFiles)
        {
            // All three values must match. string.Compare(string, string) is culture-sensitive and
            // case-sensitive, so 'X1' and 'x1' differ. Two null values compare equal, so a device
            // and a backup that both lack a model still match on that field.
            return string.Compare(deviceInfo.Manufacturer, backupFiles.Manufacturer) == 0 &&
                string.Compare(deviceInfo.Model, backupFiles.Model) == 0 &&
                string.Compare(deviceInfo.FirmwareVersion, backupFiles.FirmwareVersion) == 0;
        }
        #endregion protected virtual bool BackupFileValidForDevice(Device deviceInfo,DeviceNamedFileCollection backupFiles)

        #region public virtual bool RestoreSystemBackupFiles(Device device,DeviceNamedFileCollection backupFiles,out string message)
        public virtual bool RestoreSystemBackupFiles(Device device, DeviceNamedFileCollection backupFiles, out string message)
        {
            message = string.Empty;

            return Appropriate(device).RestoreSystemBackupFiles(device, backupFiles, out message);
        }
        #endregion public virtual bool RestoreSystemBackupFiles(Device device,DeviceNamedFileCollection backupFiles,out string message)

        #region public virtual bool GetSystemLogFile(Device device,bool accessLog,out DeviceFile logFile,out string message)
        public virtual bool GetSystemLogFile(Device device, bool accessLog, out DeviceFile logFile, out string message)
        {
            logFile = new DeviceFile();
            message = string.Empty;

            return Appropriate(device).GetSystemLogFile(device, accessLog, out logFile, out message);
        }

        #endregion public virtual bool GetSystemLogFile(Device device,bool accessLog,out DeviceFile logFile,out string message)

        #region public virtual bool GetSystemSupportInformationFile(Device device,out DeviceFile supportFile,out string message)
        public virtual bool GetSystemSupportInformationFile(Device device, out DeviceFile supportFile, out string message)
        {
            supportFile = new DeviceFile();
            message = string.Empty;

            return Appropriate(device).GetSystemSupportInformationFile(device, out supportFile, out message);
        }
        #endregion public virtual bool GetSystemSupportInformationFile(Device device,out DeviceFile supportFile,out string message)
        #endregion Device Management Service Fundamental Stuff

        #region Link Local Support
        #region public void SetupLinkLocal(string subnetToProbe)
        public void SetupLinkLocal(string subnetToProbe)
        {
            bool alignment = false;
            // Three cases are handled. A route that is present and aligned is left alone. A route
            // that is present but not aligned gets RouteLinkLocal with false. No route at all gets
            // RouteLinkLocal with true.
            if (NetUtilities.IsLinkLocalRoutePresent(subnetToProbe, out alignment))
            {
                if (!alignment)
                {
                    NetUtilities.RouteLinkLocal(subnetToProbe, false);
                }
            }
            else
            {
                NetUtilities.RouteLinkLocal(subnetToProbe, true);
            }
        }
        #endregion public void SetupLinkLocal(string subnetToProbe)

        #region public static void CorrectSubnetAddress(Device dev)
        /// <summary>
        /// Makes sure the device's NIC address is one from which the device can be seen,
        /// switching to a NIC alias that can see it when needed.
        /// </summary>
        /// <param name="dev">The Device whose IP and NIC are verified/corrected</param>
        public static void CorrectSubnetAddress(Device dev)
        {
            if (null == dev)
            {
                Dbg.ErrorTrace("null dev");
                return;
            }
            // The unspecified IPv4 and IPv6 addresses count as no address at all.
            if (string.IsNullOrEmpty(dev.IpAddress) ||
                0 == NetUtilities.CompareIPAddress(dev.IpAddress, "0.0.0.0") ||
                0 == NetUtilities.CompareIPAddress(dev.IpAddress, "[::]"))
            {
                Dbg.ErrorTrace("null dev.IP : {0}", dev);
                return;
            }
            if (string.IsNullOrEmpty(dev.SubnetIpAddress))
            {
                Dbg.ErrorTrace("null dev.NIC : {0}", dev);
                return;
            }
            // A link-local device keeps its NIC address, and only a warning is written.
            if (NetUtilities.IsIPv4LinkLocal(dev.IpAddress))
            {
                Dbg.WarningTrace("dev.IPv4LL: {0}", dev);
                return;
            }

            NetUtilities.NicInfoSummary sum = NetUtilities.GetNicInfo(dev.SubnetIpAddress);

            // If the current NIC can see the device, nothing changes.
            if (null != sum && sum.CanSee(dev.IpAddress))
            {
                // this is the right NIC then
                Dbg.DebugTrace("dev.goodNIC: {0}", dev);
                return;
            }
            Dbg.DebugTrace("dev.oldNIC: {0}", dev);

            // Try the NIC aliases, one at a time, until one can see the device
            ReadOnlyCollection<NetUtilities.NicInfoSummary> aliases = NetUtilities.GetNicAliases(dev.SubnetIpAddress);
            if (null != aliases && 0 < aliases.Count)
            {
                // The first alias that can see the device wins, in the order GetNicAliases returns
                // them, and is forced in as the NIC address. If none can, the device keeps its old
                // NIC and a warning is written.
                foreach (NetUtilities.NicInfoSummary sum1 in aliases)
                {
                    if (sum1.CanSee(dev.IpAddress))
                    {
                        dev.ForceSubnetIpAddress = sum1.IpAddress.ToString();
                        Dbg.DebugTrace("dev.newNIC: {0}", dev);
                        return;
                    }
                }
            }
            Dbg.WarningTrace("dev.foreignNIC: {0}", dev);
        }
        #endregion public static void CorrectSubnetAddress(Device dev)
        #endregion Link Local Support


        #region public static HttpMethodType HttpMethod {get;set;}
        /// <summary>
        /// Static, so one setting applies to every control; it starts as plain Http.
        /// </summary>
        public static HttpMethodType HttpMethod { get; set; } = DeviceControl.HttpMethodType.Http;
        #endregion public static HttpMethodType HttpMethod {get;set;}

        /// <summary>
        /// Backed by int with explicit values 0 to 2.
        /// </summary>
        public enum HttpMethodType : int
        {
            Http = 0,
            Https = 1,
            HttpsIfPossible = 2,
        }
    }
    #endregion public class DeviceControl
}
