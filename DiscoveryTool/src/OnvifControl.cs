using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Net;
using System.Xml;
using System.Drawing;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Discovery;

using TORLEVO.Enterprise;
using TORLEVO.Enterprise.OnvifClient;
using static TORLEVO.Enterprise.OnvifClient.Discovery;
using static TORLEVO.Enterprise.ArpUtilities;

namespace DiscoveryTool
{
    class OnvifControl : DeviceControl
    {
        // onvif event handler
        public delegate void OnvifDeviceAddedEventHandler(object sender, NewDeviceArgs e);
        public delegate void OnvifDeviceRemovedEventHandler(object sender, RemovedDeviceArgs e);
        public static event OnvifDeviceAddedEventHandler OnvifDeviceAddedEvent;
        public static event OnvifDeviceRemovedEventHandler OnvifDeviceRemovedEvent;
        // DLL events
        public static event NonNvtOnvifDeviceDetectedEventHandler NonNvtOnvifDeviceDetectedEvent;
        // private members
        private static object syncObject = new object();
        System.Timers.Timer newDeviceTimer = new System.Timers.Timer();
        private static List<QueuedDeviceInfo> newQueuedDevices = new List<QueuedDeviceInfo>();
        private static List<QueuedDeviceInfo> probeResults = new List<QueuedDeviceInfo>();
        private static List<QueuedDeviceInfo> specificResults = new List<QueuedDeviceInfo>();
        private static List<Device> specificDevices = new List<Device>();
        private bool queryDeviceQueue = true;
        private static bool queueProcessingPaused = false;
        private static string probedIPAddress = "";
        private onvifDiscovery.AnnouncementListener listener = new onvifDiscovery.AnnouncementListener();
        private Dictionary<string, bool> firstSearchCompleted = new Dictionary<string, bool>();

        private const int HelloProcessingTimerDelay = 30000;

        public const string ADOnvifUsername = "admin";
        public const string ADOnvifPassword = "admin";
        public const string ADOnvifMelralinUsername = "admin";
        public const string ADOnvifMelralinPassword = "9999"; // Onvif Password for Melralin Cameras. Melralin has other passwords for Web/etc.

        private const string UrnPrefix = "urn:uuid";
        private const int OnvifLibraryBufferSize = 512;
        private const string FriendlyNameScopePrefix = "onvif://www.onvif.org/name/";
        private const string ScopePrefix = "onvif://www.onvif.org/";

        public static DeviceControl Instance
        {
            get
            {
                return DeviceControl.InstanceOnvif;
            }
        }
        public override String DefaultUsername
        {
            get
            {
                return ADOnvifUsername;
            }
        }
        public override String DefaultPassword
        {
            get
            {
                return ADOnvifPassword;
            }
        }

        private static List<BaseDeviceInfo> baseDevices = new List<BaseDeviceInfo>();

        public OnvifControl()
        {
            newDeviceTimer.Interval = HelloProcessingTimerDelay;
            newDeviceTimer.Elapsed += new ElapsedEventHandler(newDeviceTimer_Elapsed);
        }

        // timer callback for new onvif hello messages. Used to determine which hello messages
        // are from onvif rather than WS3ds.
        void newDeviceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                newDeviceTimer.Stop();

                List<KeyValuePair<string, QueuedDeviceInfo>> devicesToProcess = new List<KeyValuePair<string, QueuedDeviceInfo>>();
                QueuedDeviceInfo dev = null;
                do
                {
                    dev = null;

                    // pop it from the queue
                    lock (newQueuedDevices)
                    {
                        DiagnosticHelper.DetailedWriteLine("newDeviceTimer_Elapsed: {0} new devices @ {1}", newQueuedDevices.Count, DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff"));
                        if (0 < newQueuedDevices.Count)
                        {
                            dev = newQueuedDevices[0];
                            newQueuedDevices.RemoveAt(0);
                        }
                    }

                    if (dev != null)
                    {
                        KeyValuePair<string, QueuedDeviceInfo> addDevice = new KeyValuePair<string, QueuedDeviceInfo>(dev.edm.Address.ToString(), dev);
                        if (0 < devicesToProcess.Count)
                        {
                            foreach (KeyValuePair<string, QueuedDeviceInfo> entry in devicesToProcess)
                            {
                                if (entry.Key.Equals(addDevice.Key, StringComparison.CurrentCultureIgnoreCase)
                                    && dev.searchedNIC.Equals(entry.Value.searchedNIC, StringComparison.OrdinalIgnoreCase))
                                {
                                    if ((null == entry.Value.edm.ListenUris) || (0 == entry.Value.edm.ListenUris.Count))
                                    {
                                        DiagnosticHelper.DetailedWriteLine("{0}: debug: forgetting old BYE: {1}", DiagnosticHelper.CurrentLocation,
                                            entry.Value.edm.Address);
                                    }
                                    else
                                    {
                                        DiagnosticHelper.DetailedWriteLine("{0}: debug: forgetting old HELLO: {1}", DiagnosticHelper.CurrentLocation,
                                            entry.Value.edm.Address);
                                        for (int ix = 0; ix < entry.Value.edm.ListenUris.Count; ++ix)
                                        {
                                            DiagnosticHelper.DetailedWriteLine("{0}: debug: [{1}] = {2}", DiagnosticHelper.CurrentLocation,
                                                ix, entry.Value.edm.ListenUris[ix]);
                                        }
                                    }
                                    devicesToProcess.Remove(entry);
                                    break;
                                }
                            }
                        }

                        devicesToProcess.Add(addDevice);
                    }
                } while (dev != null);

                if (0 < devicesToProcess.Count)
                {
                    foreach (KeyValuePair<string, QueuedDeviceInfo> entry in devicesToProcess)
                    {
                        EndpointDiscoveryMetadata edm = entry.Value.edm;
                        string searchedNIC = entry.Value.searchedNIC;

                        Dbg.DebugTrace("{0} via {1}", edm.Address, searchedNIC);
                        List<String> aList = new List<string>();
                        if (null != edm.ListenUris)
                        {
                            foreach (Uri uri in edm.ListenUris)
                            {
                                aList.Add(uri.Host);
                            }
                        }
                        string listenAddresses = String.Join(" ", aList);
                        if (queryDeviceQueue)
                        {
                            // we'll use the standard discovery path
                            Dbg.DebugTrace("timer adding device: {0} == {1} via {2}", edm.Address, listenAddresses, entry.Value.searchedNIC);
                            AddNewDevice(edm, searchedNIC);
                        }
                        else
                        {
                            OnvifDevice onvifDev = ConvertEDMtoDEV(edm, searchedNIC);
                            if (null != onvifDev)
                            {
                                FireDeviceAddedEvent(onvifDev);
                            }
                        }
                    }
                }

                queryDeviceQueue = true; // restore it back to the default
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "in newDeviceTimer");
            }
            finally
            {
                if (!queueProcessingPaused)
                    newDeviceTimer.Start();
            }
        }

        public static void ItemNeedsUpdateOnRefresh(string uuid)
        {
            lock (baseDevices)
            {
                foreach (BaseDeviceInfo bdi in baseDevices)
                {
                    if (uuid.Equals(bdi.edm.Address.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        bdi.itemNeedsUpdated = true;
                    }
                }
            }
        }

        public override void Closing()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: Closing", DiagnosticHelper.CurrentLocation);
            StopDiscovery();
            StopProbe();
            CleanupDiscovery();
        }

        public override int UpgradeDevice(Device device, String filePath, bool isFlexGen2Camera, bool isInsightCamera, out string message)
        {
            int returnValue = 1;
            message = "";
            try
            {
                OnvifDevice onvifDev = device as OnvifDevice;
                OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                returnValue = deviceMgmtService.UpgradeFirmware(onvifDev, filePath, false, isInsightCamera, out message);
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while attempting to upgrade firmware");
            }
            return returnValue;
        }

        public override int UpgradeDeviceEx(Device device, String filePath, out string message)
        {
            int returnValue = 1;
            message = "";
            try
            {
                OnvifDevice onvifDev = device as OnvifDevice;
                OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                if ("True".Equals(onvifDev.Capability(".HttpFirmwareUpgrade"), StringComparison.OrdinalIgnoreCase))
                {
                    string expectedFirmwareImageFileName, minimumRequiredFirmwareVersion, vendorSpecificHardwareID;
                    returnValue = deviceMgmtService.UpgradeFirmwareEx(onvifDev, filePath, out expectedFirmwareImageFileName, out minimumRequiredFirmwareVersion, out vendorSpecificHardwareID);
                    message = minimumRequiredFirmwareVersion;
                }
                else
                {
                    returnValue = deviceMgmtService.UpgradeFirmware(onvifDev, filePath, false, device.IsInsightCamera, out message);
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while attempting to upgrade firmware");
            }
            return returnValue;
        }

        public override TimeConfigurationResult SetNtp(DeviceConfigurationInfo device, bool usesDhcp, string ntpServer)
        {
            TimeConfigurationResult retVal = TimeConfigurationResult.NtpFailure;

            try
            {
                OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                retVal = deviceMgmtService.SetNtp(device, usesDhcp, ntpServer);
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while calling SetNtp");
            }

            return retVal;
        }

        public override void InitializeDiscovery()
        {
            try
            {
                onvifClient.FnInitializeDiscovery();
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "initializing the onvif client dll");
            }
        }

        private void CleanupDiscovery()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: CleanupDiscovery", DiagnosticHelper.CurrentLocation);
            try
            {
                onvifClient.FnCleanupDiscovery();
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "freeing resources in the onvif client dll");
            }
        }

        public override void ListenForDevices(List<String> nicIpAddresses, bool checkOldThreads)
        {
            try
            {
                if (nicIpAddresses.Count > 0)
                {
                    // Clean up the listener if checkOldThreads is set
                    if (checkOldThreads)
                    {
                        listener.Close();
                    }
                    lock (newQueuedDevices)
                    {
                        if (0 != newQueuedDevices.Count)
                        {
                            Dbg.WarningTrace("dumping pending devices where NIC not in this list: {0}", String.Join(" ", nicIpAddresses));
                            int i, dumped = 0;
                            for (i = newQueuedDevices.Count - 1; i >= 0; --i)
                            {
                                if (!nicIpAddresses.Any(X => NetUtilities.CompareIPAddress(X, newQueuedDevices[i].searchedNIC) == 0))
                                {
                                    Dbg.WarningTrace("dumping pending device: {0}: {1} = {2}", newQueuedDevices[i].searchedNIC, newQueuedDevices[i].edm.Address, String.Join(" ", newQueuedDevices[i].edm.ListenUris));
                                    newQueuedDevices.RemoveAt(i);
                                    ++dumped;
                                }
                            }
                            Dbg.WarningTrace("dumped {0} pending device{1}.", dumped, 1 == dumped ? "" : "s");
                        }
                    }

                    if (DiagnosticHelper.IsUberDiagnosticsMode())
                    {
                        Dbg.DebugTrace("(...) newDeviceTimer.Start() @ {0}", DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff"));
                    }
                    newDeviceTimer.Start();
                    queueProcessingPaused = false;

                    listener = onvifDiscovery.ListenForAllDevices(DeviceOfflineCallback, DeviceOnlineCallback, nicIpAddresses.ToArray(), 0);
                }
                else
                {
                    DiagnosticHelper.WriteLine("Error. No NICs selected to listen to for hello/bye messages");
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "setting up the listeners");
            }
        }

        public override void StopListeningForDevices()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: StopListeningForDevices", DiagnosticHelper.CurrentLocation);
            StopDiscovery();
        }

        private void StopDiscovery()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: StopDiscovery", DiagnosticHelper.CurrentLocation);
            try
            {
                onvifClient.FnDiscoveryStopListener();
                listener.Close();
                Dbg.DebugTrace("() newDeviceTimer.Stop() @ {0}", DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff"));
                newDeviceTimer.Stop();
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "stopping ONVIF listener");
            }
        }

        private void FindOnvifDevices(string nicIpAddress)
        {
            int searchSeconds = DiscoveryTool.Properties.Settings.Default.OnvifSearchSeconds;
            if (searchSeconds < 5)
            {
                Dbg.WarningTrace("Search Time for {0} is too short {1} - enforcing {2} seconds.", nicIpAddress, searchSeconds, 5);
                DiscoveryTool.Properties.Settings.Default.OnvifSearchSeconds = 5;
                searchSeconds = 5;
            }
            if (!firstSearchCompleted.ContainsKey(nicIpAddress) || !firstSearchCompleted[nicIpAddress])
            {
                Dbg.DebugTrace("1st Search for {0} - extending time from {1} to {2} seconds.", nicIpAddress, searchSeconds, searchSeconds * 2);
                searchSeconds *= 2;
            }

            try
            {
                DiagnosticHelper.DetailedWriteLine("Probing for ONVIF device on: " + nicIpAddress);
                probedIPAddress = nicIpAddress;
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("starting discovery thread for: {0}", nicIpAddress);
                }
                Thread thread = onvifDiscovery.AsyncFindDevices(ProbeDiscoveryCallback, null, searchSeconds, new string[] { nicIpAddress });
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("joining discovery thread [{0}] for: {1}", thread.ManagedThreadId, nicIpAddress);
                }
                thread.Join();
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("joined discovery thread for: {0}", nicIpAddress);
                }

                if (!firstSearchCompleted.ContainsKey(nicIpAddress) || !firstSearchCompleted[nicIpAddress])
                {
                    Dbg.DebugTrace("1st Search for {0} - Do it again ({1} seconds), just to be sure!", nicIpAddress, searchSeconds);
                    thread = onvifDiscovery.AsyncFindDevices(ProbeDiscoveryCallback, null, DiscoveryTool.Properties.Settings.Default.OnvifSearchSeconds, new string[] { nicIpAddress });
                    if (DiagnosticHelper.IsUberDiagnosticsMode())
                    {
                        Dbg.DebugTrace("joining 2nd discovery thread for: {0}", nicIpAddress);
                    }
                    thread.Join();
                    if (DiagnosticHelper.IsUberDiagnosticsMode())
                    {
                        Dbg.DebugTrace("joined 2nd discovery thread for: {0}", nicIpAddress);
                    }
                    firstSearchCompleted[nicIpAddress] = true;
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                DiagnosticHelper.WriteLine(String.Format(Properties.Resources.ERROR_SEARCHING_FOR_DEVICES, tae.Message));
                DiagnosticHelper.ReportException(tae);
                throw;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "searching for devices on: {0}", nicIpAddress);
                if (Dbg.ContainsThreadAbortException(ex))
                {
                    throw;
                }
            }
        }

        private void StopProbe()
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: StopProbe", DiagnosticHelper.CurrentLocation);
            try
            {
                onvifClient.FnDiscoveryStopProbe();
                listener.Paused = true;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "stopping ONVIF probe");
            }
        }

        public void PauseListenerQueue()
        {
            try
            {
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("() newDeviceTimer.Stop() @ {0}", DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff"));
                }
                newDeviceTimer.Stop();
                queueProcessingPaused = true;
                listener.Paused = true;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "pausing queue timer");
            }
        }

        private void RestartListenerQueue(bool queryDevicesInQueue)
        {
            try
            {
                queryDeviceQueue = queryDevicesInQueue;
                Dbg.DebugTrace("(...) newDeviceTimer.Start() @ {0}", DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss.fff"));
                newDeviceTimer.Start();
                queueProcessingPaused = false;
                listener.Paused = false;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "restarting queue timer");
            }
        }

        public override Device GetDevice(Device oldDevice)
        {
            if (null == oldDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot re-GetDevice on null Device", DiagnosticHelper.CurrentLocation);
                return null;
            }

            OnvifDevice theDevice = null;

            try
            {
                string xAddress = String.Empty;
                PerformDProbe(oldDevice.SubnetIpAddress, oldDevice.UrnUuid, out xAddress);
                if (!String.IsNullOrEmpty(xAddress))
                {
                    OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);

                    theDevice = new OnvifDevice(xAddress, oldDevice.MacAddress);
                    theDevice.SubnetIpAddress = oldDevice.SubnetIpAddress;

                    if (!mgmt.GetDeviceInfo(oldDevice.UrnUuid, oldDevice.SubnetIpAddress, theDevice, xAddress))
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: error: getting details for {1}", DiagnosticHelper.CurrentLocation, theDevice.IpAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "ONVIF probing: {0}", oldDevice.IpAddress);
                if (Dbg.ContainsThreadAbortException(ex))
                {
                    throw;
                }
            }

            return theDevice;
        }

        public override Device GetDevice(string oldIPAddress, string oldMACAddress, string oldNICAddress)
        {
            if (DiagnosticHelper.IsUberDiagnosticsMode())
            {
                Dbg.DebugTrace("( {0}, {1}, {2} )", oldIPAddress, oldMACAddress, oldNICAddress);
            }

            if (String.IsNullOrEmpty(oldIPAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot re-GetDevice with no IP Address", DiagnosticHelper.CurrentLocation);
                return null;
            }
            if (String.IsNullOrEmpty(oldMACAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: probably Cannot re-GetDevice with no MAC Address", DiagnosticHelper.CurrentLocation);
            }
            if (String.IsNullOrEmpty(oldNICAddress))
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: warning: probably Cannot re-GetDevice with no NIC Address", DiagnosticHelper.CurrentLocation);
            }

            OnvifDevice theDevice = null;
            EndpointDiscoveryMetadata edm = null;

            try
            {
                // Do a direct ONVIF discovery:
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("calling ProbeDevice( {0}, {1} )", oldIPAddress, oldNICAddress);
                }
                edm = onvifDiscovery.ProbeDevice(oldIPAddress, oldNICAddress);
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("null==edm      ?? {0}", ((null == edm) ? "Yes" : "No"));
                }
                if (null != edm)
                {
                    // If it is not null, create a device.
                    if (DiagnosticHelper.IsUberDiagnosticsMode())
                    {
                        Dbg.DebugTrace("creating OnvifDevice( edm, {0} )", oldNICAddress);
                    }
                    theDevice = ConvertEDMtoDEV(edm, oldNICAddress);
                }
                if (theDevice != null)
                {
                    // If it is not null, populate it.
                    if (DiagnosticHelper.IsUberDiagnosticsMode())
                    {
                        Dbg.DebugTrace("populating OnvifDevice( edm, {0} )", oldNICAddress);
                    }
                    OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);

                    if (!mgmt.GetDeviceInfo(theDevice.UrnUuid, theDevice.SubnetIpAddress, theDevice, theDevice.OnvifXAddress))
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: error: getting details for {1}", DiagnosticHelper.CurrentLocation, theDevice.IpAddress);
                    }
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "ONVIF direct probe: {0}", oldIPAddress);
                if (ex is System.NullReferenceException)
                {
                    Dbg.ErrorTrace("nul==edm       ?? {0}", ((null == edm) ? "Yes" : "No"));
                    Dbg.ErrorTrace("nul==theDevice ?? {0}", ((null == theDevice) ? "Yes" : "No"));
                }
                if (Dbg.ContainsThreadAbortException(ex))
                {
                    throw;
                }
            }

            return theDevice;
        }

        public override Device GetDeviceFresh(Device oldDevice)
        {
            if (null == oldDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot GetDeviceFresh on null Device", DiagnosticHelper.CurrentLocation);
                return null;
            }

            return GetDevice(oldDevice.IpAddress, oldDevice.MacAddress, oldDevice.SubnetIpAddress);
        }

        public override bool PopulateDevice(Device theDevice)
        {
            if (null == theDevice)
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot PopulateDevice on null Device", DiagnosticHelper.CurrentLocation);
                return false;
            }
            else if (theDevice is OnvifDevice)
            {
                OnvifDevice onvifDev = theDevice as OnvifDevice;

                // skip outside subnet
                if (!onvifDev.IsVisibleFromNic)
                {
                    Dbg.WarningTrace("Device {0} can't be seen via NIC {1} (according to mask {2})",
                        onvifDev.IpAddress, onvifDev.SubnetIpAddress, onvifDev.SubnetMask);
                    onvifDev.InformationObtained = false;
                    onvifDev.ReadyForDisplay = true;
                    return true;
                }

                OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);

                try
                {
                    if (!mgmt.GetDeviceInfo(onvifDev.UrnUuid, onvifDev.SubnetIpAddress, onvifDev, onvifDev.ServiceAddress))
                    {
                        DiagnosticHelper.AlwaysWriteLine("{0}: error: getting details for {1}", DiagnosticHelper.CurrentLocation, onvifDev.IpAddress);
                    }
                }
                catch (Exception ex)
                {
                    Dbg.ReportException(ex, "PopulateDevice( {0} )", theDevice);
                    if (Dbg.ContainsThreadAbortException(ex))
                    {
                        throw;
                    }
                }

                onvifDev.ReadyForDisplay = true;

                return true;
            }
            else
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: error: Cannot PopulateDevice on {1}", DiagnosticHelper.CurrentLocation, theDevice.GetType().Name);
                return false;
            }
        }

        public override Thread FindDevices(String subnet)
        {
            // Kickoff the probe thread
            Thread thread = new Thread(this.ProbeJob)
            {
                IsBackground = true
            };
            thread.Start(subnet);
            return thread;
        }

        public override void StopLookingForDevices()
        {
            StopProbe();
        }

        public override void ProbeJob(object subnet)
        {
            try
            {
                string nic = (string)subnet;
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.DebugTrace("( {0} )", subnet);
                }
                FindOnvifDevices(nic);
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                DiagnosticHelper.ReportException(tae, "in Search Thread");
                throw;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "in Search Thread");
            }
        }

        // Over-Ride
        public override void PerformDProbe(String nicIpAddress, string uuid, out string xAddress)
        {
            if ("*".Equals(nicIpAddress))
            {
                nicIpAddress = String.Empty;
            }
            xAddress = "";

            using (new ArpTableLock())
            {
                NetUtilities.SetupLinkLocal(nicIpAddress);
                onvifClient.FnDiscoveryDProbe(nicIpAddress, uuid, out xAddress);
            }
        }

        public override void PauseQueueProcessing()
        {
            PauseListenerQueue();
        }

        public override void RestartQueueProcessing(bool queryDevicesInQueue)
        {
            RestartListenerQueue(queryDevicesInQueue);
        }

        // over-ride v1
        public override bool SetDnsSettings(Device device, string newDnsServer, bool useDHCP)
        {
            OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return mgmt.SetDnsSettings(device as OnvifDevice, newDnsServer, useDHCP);
        }

        public override bool SetSubnetMask(Device device, string newSubnetMask, out bool rebooting)
        {
            bool retVal = false;
            rebooting = false;
            if (BooleanFlag.True != device.UsesDhcp)
            {
                OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                bool needsReboot = false;
                retVal = mgmt.SetIPAddress(device as OnvifDevice, device.IpAddress, false, newSubnetMask, out needsReboot);
                if (needsReboot)
                {
                    string rebootMsg = string.Empty;
                    rebooting = mgmt.SystemReboot(device as OnvifDevice, out rebootMsg);
                }
            }
            return retVal;
        }

        // over-ride v1
        public override bool SetDefaultGateway(Device device, string newGateway)
        {
            OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return mgmt.SetDefaultGateway(device as OnvifDevice, newGateway);
        }

        // over-ride
        public override bool SetIPAddress(ConflictingDevice device, string nicIpAddress, string existingIPAddress, string newIpAddress, bool useDhcp, out bool rebooting)
        {
            rebooting = false;
            OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);

            device.NewIpAddress = newIpAddress;

            if (string.IsNullOrEmpty(device.SubnetMask))
            {
                device.SubnetMask = NetUtilities.SubnetMaskFromAddress(newIpAddress); // fall back on classful, standardized
            }

            return mgmt.SetIPAddress(device, nicIpAddress, existingIPAddress, useDhcp, device.SubnetMask, out rebooting);
        }

        // over-ride
        public override bool SetNetwork(Device device, bool useDhcp, string newIpAddress, string dnsAddress, string gatewayAddress, string subnetMask, out bool rebooting, out bool failure)
        {
            rebooting = false;
            failure = false;
            bool retVal = true;
            bool subresult = false;
            bool needsReboot = false;

            OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);

            // set ip address
            DiagnosticHelper.DetailedWriteLine("{0}: debug: Setting IP Address: DHCP= {1} old= {2} new= {3} mask= {4}",
                DiagnosticHelper.CurrentLocation, useDhcp, device.IpAddress, newIpAddress, subnetMask);
            subresult = mgmt.SetIPAddress(device as OnvifDevice, newIpAddress, useDhcp, subnetMask, out needsReboot);
            retVal &= subresult;
            failure = failure || !subresult;

            if (retVal)
            {
                if (needsReboot)
                {
                    string rebootMsg = String.Empty;
                    rebooting = mgmt.SystemReboot(device as OnvifDevice, out rebootMsg);
                    DiagnosticHelper.WriteLine("Reboot message: " + rebootMsg);
                }
                else if (!useDhcp)
                {
                    // let stuff settle
                    if (subresult)
                    {
                        System.Threading.Thread.Sleep(2000);
                        device.IpAddress = newIpAddress;
                    }

                    // set gateway
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: Setting Gateway: old= {1} new= {2} gate= {3}",
                        DiagnosticHelper.CurrentLocation, device.IpAddress, newIpAddress, gatewayAddress);
                    subresult = mgmt.SetDefaultGateway(device as OnvifDevice, gatewayAddress);
                    failure = failure || !subresult;

                    // set DNS
                    DiagnosticHelper.DetailedWriteLine("{0}: debug: Setting DNS: old= {1} new= {2} dns= {3}",
                        DiagnosticHelper.CurrentLocation, device.IpAddress, newIpAddress, dnsAddress);
                    subresult = mgmt.SetDnsSettings(device as OnvifDevice, dnsAddress, useDhcp);
                    failure = failure || !subresult;
                }
            }

            return retVal;
        }

        /*#############################################################################################
         * Diagnostic commands
        #############################################################################################*/
        // Over-ride
        public override void DiagnosticPanCamera(PanDirection pan, Device device, String profileToken, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            OnvifDiagnosticControl onvifDiag = new OnvifDiagnosticControl();
            onvifDiag.PanCamera(pan, device as OnvifDevice, profileToken, out sent, out received, hashPassword);
        }

        // Override
        public override void DiagnosticDeviceInfo(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Device Information
            OnvifDiagnosticControl devInfo = new OnvifDiagnosticControl();
            devInfo.GetDeviceInformation(device as OnvifDevice, out sent, out received, hashPassword);
        }

        // Override
        public override void DiagnosticNetworkInfo(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Network Information
            OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
            diagCtrl.GetNetworkInformation(device as OnvifDevice, out sent, out received, hashPassword);
        }

        public override void DiagnosticDateInfo(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Date Information
            OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
            diagCtrl.GetDateInformation(device as OnvifDevice, out sent, out received, hashPassword);
        }

        public override void DiagnosticCapabilities(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Get Capabilities
            OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
            diagCtrl.GetCapabilities(device as OnvifDevice, out sent, out received, hashPassword);
        }

        public override void DiagnosticGetSystemUris(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            if ((device as OnvifDevice).SupportsProtocolVersion(2.0))
            {
                // Get System Uris
                OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
                diagCtrl.GetSystemUris(device as OnvifDevice, out sent, out received, hashPassword);
            }
            else
            {
                sent = "GetSystemUris ...";
                received = Properties.Resources.GENERIC_NOT_SUPPORTED;
            }
        }

        public override void DiagnosticGetSystemBackup(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Get System Backup
            OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
            diagCtrl.GetSystemBackup(device as OnvifDevice, out sent, out received, hashPassword);
        }

        public override void DiagnosticGetSystemLog(Device device, int whichLog, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            // Get System Log
            OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
            diagCtrl.GetSystemLog(device as OnvifDevice, whichLog, out sent, out received, hashPassword);
        }

        public override void DiagnosticGetSystemSupportInformation(Device device, out String sent, out String received, bool hashPassword = false)
        {
            sent = "";
            received = "";
            bool protocol21 = ((OnvifDevice)device).SupportsProtocolVersion("2.1");
            string uri = device.Capability("SystemUri.SupportInformation");
            if (protocol21 && String.IsNullOrEmpty(uri))
            {
                // Get System Support Information
                OnvifDiagnosticControl diagCtrl = new OnvifDiagnosticControl();
                diagCtrl.GetSystemSupportInformation(device as OnvifDevice, out sent, out received, hashPassword);
            }
            else
            {
                sent = "GetSystemSupportInformation...";
                received = Properties.Resources.GENERIC_NOT_SUPPORTED;
            }
        }

        // onvif stream support
        public override string GetDefaultStreamUri(Device device)
        {
            OnvifMediaService media = new OnvifMediaService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return media.GetStreamUri(device as OnvifDevice, (device as OnvifDevice).DefaultMediaProfile);
        }
        public override bool SetFriendlyName(Device device, String friendlyName)
        {
            bool returnValue = false;
            OnvifDeviceMgmtService mgmt = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            int result = mgmt.SetFriendlyName(device as OnvifDevice, friendlyName);
            if (result == 0)
            {
                device.DeviceName = friendlyName;
                returnValue = true;
            }
            return returnValue;
        }

        // Refresh an existing (possibly stale) Device's snapshot uri
        public override string GetUpdatedSnapshotUri(Device device)
        {
            if (device == null || string.IsNullOrEmpty(device.IpAddress))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: NULL device (or device.IpAddress)", DiagnosticHelper.CurrentLocation);
                return null;
            }
            if (!device.IsVisibleFromNic)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: device in Foreign Subnet.", DiagnosticHelper.CurrentLocation);
                return null;
            }
            if (!string.IsNullOrEmpty(device.SnapshotUri) && !device.SnaphotUriExpires)
            {
                return device.SnapshotUri;
            }

            return GetSnapshotUri(device);
        }

        private string GetSnapshotUri(Device device)
        {
            if (!device.IsVisibleFromNic)
            {
                Dbg.ErrorTrace("Device is in a foreign subnet: {0}", device);
                return string.Empty;
            }
            OnvifDevice onvifDev = device as OnvifDevice;
            OnvifMediaService media = new OnvifMediaService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            if (string.IsNullOrEmpty(onvifDev.DefaultMediaProfile))
            {
                onvifDev.DefaultMediaProfile = media.GetDefaultProfileToken(onvifDev);
            }
            onvifDev.SnapshotUri = media.GetSnapshotUri(onvifDev, onvifDev.DefaultMediaProfile);
            return onvifDev.SnapshotUri;
        }

        // Refresh an existing (possibly stale) Device's snapshot
        public override Image GetUpdatedSnapshot(Device device)
        {
            if (device == null || string.IsNullOrEmpty(device.IpAddress))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: NULL device (or device.IpAddress)", DiagnosticHelper.CurrentLocation);
                return null;
            }
            if (!device.IsVisibleFromNic)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: device in Foreign Subnet: {1}", DiagnosticHelper.CurrentLocation,
                    device);
                return null;
            }
            OnvifDevice onvifDev = device as OnvifDevice;
            if (onvifDev == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(device.SnapshotUri) || device.SnaphotUriExpires
                || String.IsNullOrEmpty(onvifDev.DefaultMediaProfile))
            {
                GetUpdatedSnapshotUri(device);
            }
            return GetSnapshot(device);
        }

        // Get the most updated snapshot for a device
        public override Image GetSnapshot(Device device)
        {
            if (device == null || string.IsNullOrEmpty(device.IpAddress))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: NULL device (or device.IpAddress)", DiagnosticHelper.CurrentLocation);
                return null;
            }
            return GetSnapshot(device, device.Username, device.Password);
        }

        // Get the most updated snapshot for a device, with particular Username and Password
        public static Image GetSnapshot(Device device, String username, String password)
        {
            if (device == null || string.IsNullOrEmpty(device.IpAddress))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: error: NULL device (or device.IpAddress)", DiagnosticHelper.CurrentLocation);
                return null;
            }
            DiagnosticHelper.DetailedWriteLine("{0}: debug: fetching snapshot from '{1}' as '{2}'",
                DiagnosticHelper.CurrentLocation, device.IpAddress, username);
            Image theImage = DiscoveryHelper.GetSnapshotFromDevice(device, username, password);
            if (theImage == null)
            {
                DiagnosticHelper.DetailedWriteLine("{0}: warning: failed to fetch snapshot from {1} using {2}",
                    DiagnosticHelper.CurrentLocation, device.IpAddress, device.SnapshotUri);
            }
            return theImage;
        }

        /* User management */
        public override ReadOnlyCollection<UserInfo> GetUsers(Device device)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return deviceMgmtService.GetUsers(device as OnvifDevice);
        }

        public override bool CreateUser(Device device, UserInfo user)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return 0 == deviceMgmtService.CreateUser(device as OnvifDevice, user.Name, user.Password, user.Level);
        }

        public override bool DeleteUser(Device device, UserInfo user)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return 0 == deviceMgmtService.DeleteUser(device as OnvifDevice, user.Name);
        }

        public override bool UpdateUser(Device device, UserInfo user)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return 0 == deviceMgmtService.UpdateUser(device as OnvifDevice, user.Name, user.Password, user.Level);
        }

        public override String GetHostname(Device device)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return deviceMgmtService.GetHostname(device as OnvifDevice);
        }

        public override bool SetHostname(Device device, String hostname)
        {
            bool success = false;

            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            if (deviceMgmtService.SetHostname(device as OnvifDevice, hostname))
            {
                device.Hostname = hostname;
                success = true;
            }

            return success;
        }

        public override bool SystemFactoryDefault(Device device, bool softReset)
        {
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            return 0 == deviceMgmtService.SystemFactoryDefault(device as OnvifDevice, softReset);
        }

        public override bool SystemReboot(Device device, out string rebootMessage)
        {
            rebootMessage = string.Empty;
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            rebootMessage = string.Empty;
            return deviceMgmtService.SystemReboot(device as OnvifDevice, out rebootMessage);
        }

        public override bool GetSystemBackupFiles(Device device, out DeviceNamedFile[] backupFiles, out string message)
        {
            int result = 0;
            backupFiles = new DeviceNamedFile[0];
            message = string.Empty;
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            OnvifBackupFile[] onvifBackupFiles;
            result = deviceMgmtService.GetSystemBackup(device as OnvifDevice, out onvifBackupFiles, out message);
            if (result == 0 && onvifBackupFiles.Length > 0)
            {
                backupFiles = new DeviceNamedFile[onvifBackupFiles.Length];
                for (int i = 0; i < onvifBackupFiles.Length; i++)
                {
                    backupFiles[i] = new DeviceNamedFile();
                    backupFiles[i].FileName = onvifBackupFiles[i].FileName == null ? null : (string)onvifBackupFiles[i].FileName.Clone();
                    backupFiles[i].FileId = onvifBackupFiles[i].FileId == null ? null : (string)onvifBackupFiles[i].FileId.Clone();
                    backupFiles[i].FileType = onvifBackupFiles[i].FileType == null ? null : (string)onvifBackupFiles[i].FileType.Clone();
                    backupFiles[i].FileOptions = onvifBackupFiles[i].FileOptions == null ? null : (string)onvifBackupFiles[i].FileOptions.Clone();
                    backupFiles[i].FileData = onvifBackupFiles[i].FileData == null ? null : onvifBackupFiles[i].FileData.Clone() as byte[];
                }
                return true;
            }
            else
                return false;
        }

        protected override bool BackupFileValidForDevice(Device device, DeviceNamedFileCollection backupFiles)
        {
            return string.Compare(device.Manufacturer, backupFiles.Manufacturer) == 0
                && string.Compare(device.Model, backupFiles.Model) == 0 && string.Compare(device.FirmwareVersion, backupFiles.FirmwareVersion) == 0;
        }

        public override bool RestoreSystemBackupFiles(Device device, DeviceNamedFileCollection backupFiles, out string message)
        {
            int result = 0;
            message = string.Empty;

            if (!BackupFileValidForDevice(device, backupFiles))
            {
                message = Properties.Resources.MAINTENANCE_INVALID_BACKUP_FILE;
                return false;
            }

            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            OnvifBackupFile[] onvifBackupFiles = new OnvifBackupFile[backupFiles.Files.Length];
            for (int i = 0; i < backupFiles.Files.Length; i++)
            {
                onvifBackupFiles[i] = new OnvifBackupFile();
                onvifBackupFiles[i].FileName = backupFiles.Files[i].FileName;
                onvifBackupFiles[i].FileId = backupFiles.Files[i].FileId;
                onvifBackupFiles[i].FileType = backupFiles.Files[i].FileType;
                onvifBackupFiles[i].FileOptions = backupFiles.Files[i].FileOptions;
                onvifBackupFiles[i].FileData = backupFiles.Files[i].FileData.Clone() as byte[];
            }
            result = deviceMgmtService.RestoreSystemBackup(device as OnvifDevice, onvifBackupFiles, out message);

            return result == 0;
        }

        public override bool GetSystemLogFile(Device device, bool accessLog, out DeviceFile logFile, out string message)
        {
            int result = 0;
            logFile = new DeviceFile();
            message = string.Empty;
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            OnvifMixedFile onvifMixedFile = new OnvifMixedFile();
            result = deviceMgmtService.GetSystemLog(device as OnvifDevice, accessLog, out onvifMixedFile, out message);
            if (result == 0)
            {
                logFile.Identification = accessLog ? "AccessLog" : "SystemLog";
                logFile.FileText = onvifMixedFile.FileText == null ? null : (string)onvifMixedFile.FileText.Clone();
                logFile.FileId = onvifMixedFile.FileId == null ? null : (string)onvifMixedFile.FileId.Clone();
                logFile.FileType = onvifMixedFile.FileType == null ? null : (string)onvifMixedFile.FileType.Clone();
                logFile.FileOptions = onvifMixedFile.FileOptions == null ? null : (string)onvifMixedFile.FileOptions.Clone();
                logFile.FileData = onvifMixedFile.FileData == null ? null : onvifMixedFile.FileData.Clone() as byte[];
            }

            return result == 0;
        }

        public override bool GetSystemSupportInformationFile(Device device, out DeviceFile supportFile, out string message)
        {
            int result = 0;
            supportFile = new DeviceFile();
            message = string.Empty;
            OnvifDeviceMgmtService deviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            OnvifMixedFile onvifMixedFile = new OnvifMixedFile();
            result = deviceMgmtService.GetSystemSupportInformation(device as OnvifDevice, out onvifMixedFile, out message);
            if (result == 0)
            {
                supportFile.Identification = "SupportInformation";
                supportFile.FileText = onvifMixedFile.FileText == null ? null : (string)onvifMixedFile.FileText.Clone();
                supportFile.FileId = onvifMixedFile.FileId == null ? null : (string)onvifMixedFile.FileId.Clone();
                supportFile.FileType = onvifMixedFile.FileType == null ? null : (string)onvifMixedFile.FileType.Clone();
                supportFile.FileOptions = onvifMixedFile.FileOptions == null ? null : (string)onvifMixedFile.FileOptions.Clone();
                supportFile.FileData = onvifMixedFile.FileData == null ? null : onvifMixedFile.FileData.Clone() as byte[];
            }

            return result == 0;
        }

        public override List<Device> GetSpecificDevices(string nicAddress, params string[] macAddresses)
        {
            if (DiagnosticHelper.IsUberDiagnosticsMode())
            {
                Dbg.DebugTrace("( {0}, [{1}] )", nicAddress, String.Join(", ", macAddresses));
            }
            DeviceControl.Instance.SetWaitThreadTitleAndText(DiscoveryTool.Properties.Resources.SEARCHING_ONVIF_TITLE,
                String.Format(DiscoveryTool.Properties.Resources.SEARCHING_ON_TEXT, nicAddress));

            try
            {
                DiagnosticHelper.DetailedWriteLine("Probing for ONVIF device on: " + nicAddress);
                probedIPAddress = nicAddress;
                Thread thread = onvifDiscovery.AsyncFindNetworkVideoTransmitters(ProbeSpecificCallback, null, 5, new string[] { nicAddress });
                thread.Join();
                ProcessProbeSpecificDevices(null);
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                DiagnosticHelper.WriteLine(String.Format(Properties.Resources.ERROR_SEARCHING_FOR_DEVICES, tae.Message));
                DiagnosticHelper.ReportException(tae);
                throw;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "searching for devices on: {0}", nicAddress);
            }

            List<Device> passDevices = new List<Device>();
            Dbg.DebugTrace("processing {0} candidate{1}", specificDevices.Count, 1 == specificDevices.Count ? "" : "s");
            foreach (Device dev in specificDevices)
            {
                if (macAddresses.Any((X) => { return NetUtilities.CompareMacAddress(X, dev.MacAddress) == 0; }))
                {
                    Dbg.DebugTrace("using: {0}", dev);
                    ActionChangeCallback(dev.IpAddress);
                    // Populate this device
                    internalUpdateDeviceInfo(dev);
                    // Add this device to the list of devices in this subnet
                    passDevices.Add(dev);
                }
                else
                {
                    Dbg.DebugTrace("skipping: {0}", dev);
                }
            }
            specificDevices = new List<Device>();
            return passDevices;
        }


        // Queued devices, but not yet processed
        private  class QueuedDeviceInfo
        {
            public EndpointDiscoveryMetadata edm;
            public string searchedNIC;

            public QueuedDeviceInfo(EndpointDiscoveryMetadata e, string nic)
            {
                edm = e;
                searchedNIC = nic;
            }
            public override string ToString()
            {
                string msg = onvifDiscovery.ExtensionMessageType(edm);
                string lip = onvifDiscovery.ExtensionLocalIPAddress(edm);
                string rip = onvifDiscovery.ExtensionRemoteIPAddress(edm);
                string rmac = onvifDiscovery.ExtensionRemoteMACAddress(edm);
                return String.Format("NIC={0}, [MSG={1}, LIP={2}, RIP={3}, RMAC={4}]",
                    searchedNIC, msg, lip, rip, rmac);
            }
        }

        // Devices already seen, with their refresh state
        private class BaseDeviceInfo
        {
            public EndpointDiscoveryMetadata edm;
            public bool itemNeedsUpdated;
        }

        private static void DeviceOnlineCallback(object sender, AddressSpecificAnnouncementEventArgs args)
        {
            string searchedNIC = string.Empty;
            if (null != args.NicIPAddress)
            {
                searchedNIC = args.NicIPAddress.ToString();
            }
            else if (null != args.MulticastUri)
            {
                Dbg.WarningTrace("Using MulticastUri as searchedNIC: {0}", args.MulticastUri);
                searchedNIC = args.MulticastUri.AbsoluteUri;
            }

            if (null != args.EndpointDiscoveryMetadata)
            {
                Dbg.DebugTrace("HELLO from {0} via {1} => {2}", args.EndpointDiscoveryMetadata.Address, args.NicIPAddress, args.MulticastUri);
                NewOnvifDeviceDetected(args.EndpointDiscoveryMetadata, searchedNIC);
                return;
            }

            if (null != args.ScanportDiscoveryResponse)
            {
                Dbg.WarningTrace("CGI from {0} via {1} => {2}", args.ScanportDiscoveryResponse.IPAddress, args.NicIPAddress, args.MulticastUri);
                DeviceDiscovery.ScanportDiscoveryResponse response = args.ScanportDiscoveryResponse;
                MelralinDevice cgiDevice = new MelralinDevice(response.Data, response.IsHSeries);
                cgiDevice.MachineCode = response.MachineCode;
                cgiDevice.IpAddress = response.IPAddress.ToString();
                cgiDevice.MacAddress = NetUtilities.MacAddressInHumanFormat(response.MACAddress.ToString());
                cgiDevice.SubnetIpAddress = searchedNIC;
                cgiDevice.UrnUuid = MelralinControl.MelralinCgiUrnUuidPrefix + NetUtilities.MacAddressInUuidFormat(cgiDevice.MacAddress);
                cgiDevice.HttpPort = response.HttpPort;
                cgiDevice.DefaultGateway = response.Gateway.ToString();
                cgiDevice.SubnetMask = response.SubnetMask.ToString();
                cgiDevice.Description = response.DeviceTitle;
                cgiDevice.DeviceName = response.DeviceTitle;
                cgiDevice.ProductID = response.ProductID;
                cgiDevice.Model = response.Model;
                cgiDevice.Manufacturer = response.Manufacturer;
                cgiDevice.HardwareID = response.ProductID;
                if (!cgiDevice.VerifyHttpPort())
                {
                    Dbg.ErrorTrace("HttpPort {0} does not appear to be valid!", cgiDevice.HttpPort);
                }
                DiagnosticHelper.WriteLine("********** ONVIF PROBE DETECTED CGI: {0} ***** as: {1} ***** via: {2} **********",
                    cgiDevice.MacAddress, cgiDevice.IpAddress, searchedNIC);
                ((MelralinControl)DeviceControl.InstanceMelralin).ProcessFoundDevice(cgiDevice, searchedNIC, DateTime.Now);
                return;
            }

            Dbg.ErrorTrace("both EndpointDiscoveryMetadata and ScanportDiscoveryResponse are null.");
        }

        private static void NewOnvifDeviceDetected(EndpointDiscoveryMetadata edm, string searchedNIC)
        {
            try
            {
                DiagnosticHelper.AlwaysWriteLine("{0}: debug: New device detected and queued for timer via: {1} add: {2} on: .ListenUris[] =\n\t{3}",
                    DiagnosticHelper.CurrentLocation, searchedNIC, edm.Address, String.Join("\n\t", edm.ListenUris));
                DiagnosticHelper.AlwaysWriteLine("{0}: debug: New device {1} RalraVia!", DiagnosticHelper.CurrentLocation,
                    DiscoveryHelper.IsRalraViaDevice(edm.Address.ToString()) ? "IS" : "is NOT");
                if (searchedNIC.Contains("://"))
                {
                    Dbg.ErrorTrace("NOT the searchedNIC but the SOAP URI used for searching!");
                }
                lock (newQueuedDevices)
                {
                    internalRemoveStaleHello(edm, searchedNIC);
                    newQueuedDevices.Add(new QueuedDeviceInfo(edm, searchedNIC));
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while processing new device");
            }
        }

        private static void internalRemoveStaleHello(EndpointDiscoveryMetadata edmHello, IPAddress nicIPAddress)
        {
            internalRemoveStaleHello(edmHello, null == nicIPAddress ? string.Empty : nicIPAddress.ToString());
        }

        private static void internalRemoveStaleHello(EndpointDiscoveryMetadata edmHello, string nicIPAddress)
        {
            List<QueuedDeviceInfo> staleDevices = new List<QueuedDeviceInfo>();
            foreach (QueuedDeviceInfo qdi in newQueuedDevices)
            {
                if (NetUtilities.CompareIPAddress(nicIPAddress, qdi.searchedNIC) == 0 && edmHello.Address.Equals(qdi.edm.Address))
                {
                    if (String.IsNullOrEmpty(nicIPAddress) || NetUtilities.CompareIPAddress(nicIPAddress, qdi.searchedNIC) == 0)
                    {
                        if (null != qdi.edm.ListenUris && 0 != qdi.edm.ListenUris.Count)
                        {
                            Dbg.DebugTrace("forgetting stale HELLO: {0} == {1} via {2}", qdi.edm.Address, String.Join(" ", qdi.edm.ListenUris), qdi.searchedNIC);
                        }
                        else
                        {
                            Dbg.DebugTrace("forgetting stale BYE: {0}", qdi.edm.Address);
                        }
                        staleDevices.Add(qdi);
                        break;
                    }
                }
            }
            foreach (QueuedDeviceInfo qdi in staleDevices)
            {
                newQueuedDevices.Remove(qdi);
            }
        }

        private static void ProbeDiscoveryCallback(object sender, DiscoveryProgressEventArgs args)
        {
            EndpointDiscoveryMetadata edm = args.EndpointDiscoveryMetadata;
            string searchNIC = args.SearchNIC;
            if (null != edm)
            {
                if (DeviceControl.IgnoreDuplicateUrnUuid)
                {
                    Device existing = Devices.Instance.GetDevice(edm.Address.ToString());
                    if (null != existing && NetUtilities.IsIPv4(searchNIC) == NetUtilities.IsIPv4(existing.IpAddress))
                    {
                        Dbg.DebugTrace("Skip Duplicate: {0} => {1}", searchNIC, args.EndpointDiscoveryMetadata.Address);
                        Dbg.DebugTrace("Duplicate of  : {0}", existing);
                        existing.FoundOnLatestSearch = true;
                        return;
                    }
                }

                string listenHosts = string.Empty;
                if (null != edm.ListenUris)
                {
                    foreach (Uri uri in edm.ListenUris)
                    {
                        if (!string.IsNullOrEmpty(listenHosts))
                        {
                            listenHosts += " ";
                        }
                        listenHosts += uri.Host;
                    }
                }
                Dbg.DebugTrace("{0}% {1} {2}% {3} @ {4}", args.ProgressPercentage, searchNIC, args.PercentageUriList, args.EndpointDiscoveryMetadata.Address, listenHosts);
                if (NetUtilities.IsIPv6(args.SearchNIC))
                {
                    string neighborNIC = NetUtilities.NicAddressFromNeighborAddress(true, args.EndpointDiscoveryMetadata.ListenUris.ToArray(), Program.SelectedSubnetList);
                    if (!string.IsNullOrEmpty(neighborNIC))
                    {
                        searchNIC = neighborNIC;
                        Dbg.DebugTrace("{0}% {1} {2}% {3} @ {4}", args.ProgressPercentage, searchNIC, args.PercentageUriList, args.EndpointDiscoveryMetadata.Address, listenHosts);
                    }
                }
                lock (probeResults)
                {
                    probeResults.Add(new QueuedDeviceInfo(edm, searchNIC));
                }
            }
        }

        public void ProbedDeviceDetected(byte[] packet, string nicAddress)
        {
            string packetText;
            FaultException fe;
            string doc;
            EndpointDiscoveryMetadata edm;

            if (null != (edm = WsDiscoveryTranslator.ToEndpointDiscoveryMetadata(packet, out doc)))
            {
                // check if this is actually an NVT: if not, maybe treat it like a hello?
                if (!onvifDiscovery.IsNetworkVideoTransmitter(edm))
                {
                    Dbg.InfoTrace("non-NVT: {0}", edm.Address);
                    onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
                    if (null != edm.ListenUris)
                    {
                        foreach (Uri uri in edm.ListenUris)
                        {
                            AddNonNvtDevice(uri.AbsoluteUri);
                        }
                    }
                    AddToBaseDeviceList(edm, false);
                    return;
                }

                // dispatch the good stuff
                ProbedDeviceDetected(edm, nicAddress);
            }
            else if (null != (fe = WsDiscoveryTranslator.ToSoapFaultException(packet, out packetText)))
            {
                Dbg.ReportException(fe);
            }
            else
            {
                Dbg.DebugTrace("Failed to parse EndpointDiscoveryMetadata from byte[]: {0}", doc);
            }
        }

        public void ProbedDeviceDetected(Device dev)
        {
            if (null != dev)
            {
                OnvifDevice onv = dev as OnvifDevice;
                if (null != onv && ItemNeedsUpdate(onv.MetaData))
                {
                    Dbg.DebugTrace("updating: {0} via {1}", onv.MetaData.Address, dev.SubnetIpAddress);
                    AddNewDevice(onv, onv.SubnetIpAddress);
                }
                else
                {
                    // Send information to the application
                    Dbg.DebugTrace("report, but not refreshing: {0}", dev);
                    FireDeviceAddedEvent(dev);
                }
            }
        }

        private static bool ItemNeedsUpdate(EndpointDiscoveryMetadata edm)
        {
            bool retval = true;
            lock (baseDevices)
            {
                int i = IndexInBaseDevices(edm, true);
                if (i < 0)
                {
                    i = IndexInBaseDevices(edm);
                }
                if (i >= 0)
                {
                    BaseDeviceInfo theItem = baseDevices[i];
                    DiagnosticHelper.WriteLine("{0}: debug: in baseDevices already", DiagnosticHelper.CurrentLocation);
                    if (theItem.itemNeedsUpdated)
                    {
                        DiagnosticHelper.WriteLine("{0}: debug: already needs updated", DiagnosticHelper.CurrentLocation);
                        retval = true;
                        theItem.itemNeedsUpdated = false;
                    }
                    else
                    {
                        DiagnosticHelper.WriteLine("{0}: debug: nothing changed, doesn't need updated", DiagnosticHelper.CurrentLocation);
                        retval = false;
                    }
                }
            }
            return retval;
        }

        public static void ProbedDeviceDetected(EndpointDiscoveryMetadata edm, string searchNIC)
        {
            try
            {
                if (null != edm)
                {
                    DiagnosticHelper.WriteLine("{0}: ********** ONVIF PROBE DETECTED: {1} ***** as: {2} ***** via: {3} **********",
                        DiagnosticHelper.CurrentLocation, edm.Address, edm.ListenUris[0], searchNIC);
                    if (ItemNeedsUpdate(edm))
                    {
                        Dbg.DebugTrace("updating: {0} via {1}",edm.Address, searchNIC);
                        AddNewDevice(edm, searchNIC);
                    }
                    else
                    {
                        OnvifControl onvifCtl = DeviceControl.InstanceOnvif as OnvifControl;
                        OnvifDevice theDevice = onvifCtl.ConvertEDMtoDEV(edm, searchNIC);
                        if (null != theDevice)
                        {
                            Dbg.DebugTrace("report, but not refreshing: {0}", theDevice);
                            FireDeviceAddedEvent(theDevice);
                        }
                    }
                }
                else
                {
                    Dbg.ErrorTrace("no UUID, ignoring null EDM via {0}", searchNIC);
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                DiagnosticHelper.ReportException(tae, "while processing device detected via probe: " + searchNIC);
                throw;
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while processing device detected via probe: " + searchNIC);
            }
        }

        private OnvifDevice ConvertEDMtoDEV(EndpointDiscoveryMetadata edm, String searchedNIC)
        {
            if (null == edm)
            {
                return null;
            }

            OnvifDevice dev;
            string localIP, remoteIP, remoteMAC;
            bool preferIPv6 = NetUtilities.IsIPv6(searchedNIC);
            List<Uri> addresses = new List<Uri>();

            int c = edm.ListenUris.Count;
            for (int i = 0; i < c; ++i)
            {
                if (preferIPv6 == NetUtilities.IsIPv6(edm.ListenUris[i].Host))
                {
                    addresses.Add(edm.ListenUris[i]);
                }
            }
            for (int i = 0; i < c; ++i)
            {
                if (preferIPv6 != NetUtilities.IsIPv6(edm.ListenUris[i].Host))
                {
                    addresses.Add(edm.ListenUris[i]);
                }
            }
            for (int i = 0; i < c; ++i)
            {
                edm.ListenUris[i] = addresses[i];
            }

            // If this is not actually an NVT, Fire a new/pseudo event...
            if (!onvifDiscovery.IsNetworkVideoTransmitter(edm))
            {
                if (DiagnosticHelper.IsUberDiagnosticsMode())
                {
                    Dbg.InfoTrace("non-NVT: {0}", edm.Address);
                    onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
                }
                if (null != edm.ListenUris)
                {
                    foreach (Uri uri in edm.ListenUris)
                    {
                        AddNonNvtDevice(uri.AbsoluteUri);
                    }
                }
                AddToBaseDeviceList(edm, false);
                return null;
            }
            dev = new OnvifDevice(edm, searchedNIC);
            localIP = onvifDiscovery.ExtensionLocalIPAddress(edm);
            remoteIP = onvifDiscovery.ExtensionRemoteIPAddress(edm);
            remoteMAC = onvifDiscovery.ExtensionRemoteMACAddress(edm);

            if (!String.IsNullOrEmpty(localIP))
            {
                if (0 != NetUtilities.CompareIPAddress(localIP, dev.SubnetIpAddress))
                {
                    Dbg.DebugTrace("Accurate SubnetIpAddress is: {0} old value = {1}", localIP, dev.SubnetIpAddress);
                }
                dev.ForceSubnetIpAddress = localIP;
            }
            if (!String.IsNullOrEmpty(remoteIP))
            {
                if (0 != NetUtilities.CompareIPAddress(remoteIP, dev.IpAddress))
                {
                    Dbg.DebugTrace("Accurate IpAddress is: {0} old value = {1}", remoteIP, dev.IpAddress);
                }
                dev.ForceIpAddress = remoteIP;
            }
            if (!String.IsNullOrEmpty(remoteMAC))
            {
                if (0 != NetUtilities.CompareMacAddress(remoteMAC, dev.MacAddress))
                {
                    Dbg.DebugTrace("Accurate MacAddress is: {0} old value = {1}", remoteMAC, dev.MacAddress);
                }
                dev.ForceMacAddress = remoteMAC;
            }

            if (DiagnosticHelper.IsUberDiagnosticsMode())
            {
                Dbg.InfoTrace("NVT: {0}", dev);
                onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
            }

            return dev;
        }


        public override void ProcessProbedDevices(Action<string> action)
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: ProcessProbedDevices() {1} devices", DiagnosticHelper.CurrentLocation, probeResults.Count);

            QueuedDeviceInfo qdi = null;
            do
            {
                qdi = null;

                lock (probeResults)
                {
                    if (0 < probeResults.Count)
                    {
                        qdi = probeResults[0];
                        probeResults.RemoveAt(0);
                    }
                }

                if (null != qdi && null != qdi.edm)
                {
                    bool preferIPv6 = NetUtilities.IsIPv6(qdi.searchedNIC);
                    List<Uri> addresses = new List<Uri>();

                    int c = qdi.edm.ListenUris.Count;
                    for (int i = 0; i < c; ++i)
                    {
                        if (preferIPv6 == NetUtilities.IsIPv6(qdi.edm.ListenUris[i].Host))
                        {
                            addresses.Add(qdi.edm.ListenUris[i]);
                        }
                    }
                    for (int i = 0; i < c; ++i)
                    {
                        if (preferIPv6 != NetUtilities.IsIPv6(qdi.edm.ListenUris[i].Host))
                        {
                            addresses.Add(qdi.edm.ListenUris[i]);
                        }
                    }
                    for (int i = 0; i < c; ++i)
                    {
                        qdi.edm.ListenUris[i] = addresses[i];
                    }

                    // If this is not actually an NVT, Fire a new/pseudo event...
                    if (!onvifDiscovery.IsNetworkVideoTransmitter(qdi.edm))
                    {
                        Dbg.InfoTrace("non-NVT: {0}", qdi.edm.Address);
                        onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(qdi.edm);
                        if (null != qdi.edm.ListenUris)
                        {
                            foreach (Uri uri in qdi.edm.ListenUris)
                            {
                                AddNonNvtDevice(uri.AbsoluteUri);
                            }
                        }
                        AddToBaseDeviceList(qdi.edm, false);
                    }
                    else
                    {
                        if (null != action)
                        {
                            action(qdi.edm.ListenUris[0].Host);
                            System.Threading.Thread.Sleep(250);
                        }
                        ProbedDeviceDetected(qdi.edm, qdi.searchedNIC);
                    }
                }
            } while (null != qdi);

            DiagnosticHelper.DetailedWriteLine("************PROBE COMPLETED*********************");
        }

        public override int CountProbedDevices
        {
            get
            {
                lock (probeResults)
                {
                    return probeResults.Count;
                }
            }
        }

        public override List<Device> ProbedDevices
        {
            get
            {
                List<Device> retVal = new List<Device>();
                QueuedDeviceInfo qdi = null;
                do
                {
                    qdi = null;

                    lock (probeResults)
                    {
                        if (0 < probeResults.Count)
                        {
                            qdi = probeResults[0];
                            probeResults.RemoveAt(0);
                            Dbg.DebugTrace("popping from probeResults: {0}", qdi);
                        }
                    }

                    if (null == qdi)
                    {
                        lock (newQueuedDevices)
                        {
                            if (0 < newQueuedDevices.Count)
                            {
                                qdi = newQueuedDevices[0];
                                newQueuedDevices.RemoveAt(0);
                                Dbg.DebugTrace("popping from newQueuedDevices: {0}", qdi);
                            }
                        }
                    }

                    if (null != qdi && null != qdi.edm)
                    {
                        OnvifDevice dev = ConvertEDMtoDEV(qdi.edm, qdi.searchedNIC);
                        if (null != dev)
                        {
                            retVal.Add(dev);
                        }
                    }
                } while (null != qdi);

                return retVal;
            }
        }

        private static void FireDeviceAddedEvent(Device dev)
        {
            NewDeviceArgs newDeviceArgs = new NewDeviceArgs();
            newDeviceArgs.newDevice = dev;
            newDeviceArgs.populate = true;
            if (dev is OnvifDevice)
            {
                newDeviceArgs.xAddress = (dev as OnvifDevice).ServiceAddress;
            }
            OnvifDeviceAddedEvent(null, newDeviceArgs);
        }

        private static void ProbeSpecificCallback(object sender, DiscoveryProgressEventArgs args)
        {
            EndpointDiscoveryMetadata edm = args.EndpointDiscoveryMetadata;
            string searchNIC = args.SearchNIC;
            object userState = args.UserState;
            if (null != edm)
            {
                Dbg.DebugTrace("{0}% {1} {2}% {3}", args.ProgressPercentage, searchNIC, args.PercentageUriList, args.EndpointDiscoveryMetadata.Address);
                if (NetUtilities.IsIPv6(args.SearchNIC))
                {
                    searchNIC = NetUtilities.NicAddressFromNeighborAddress(true, args.EndpointDiscoveryMetadata.ListenUris.ToArray(), Program.SelectedSubnetList);
                    Dbg.DebugTrace("=> {0}% {1} {2}% {3}", args.ProgressPercentage, searchNIC, args.PercentageUriList, args.EndpointDiscoveryMetadata.Address);
                }
                lock (specificResults)
                {
                    specificResults.Add(new QueuedDeviceInfo(edm, searchNIC));
                }
            }
        }

        public void ProcessProbeSpecificDevices(Action<string> action)
        {
            DiagnosticHelper.DetailedWriteLine("{0}: debug: ProcessProbedDevices() {1} devices", DiagnosticHelper.CurrentLocation, specificResults.Count);

            QueuedDeviceInfo qdi = null;
            do
            {
                qdi = null;
                lock (specificResults)
                {
                    if (0 < specificResults.Count)
                    {
                        qdi = specificResults[0];
                        specificResults.RemoveAt(0);
                    }
                }

                if (null != qdi && null != qdi.edm)
                {
                    OnvifDevice dev = ConvertEDMtoDEV(qdi.edm, qdi.searchedNIC);
                    if (null != dev)
                    {
                        specificDevices.Add(dev);
                    }
                }
            } while (null != qdi);

            DiagnosticHelper.DetailedWriteLine("************PROBE COMPLETED*********************");
        }

        private static void ExtractServiceAddresses
            (EndpointDiscoveryMetadata edm, string searchNIC, out string preferredIPAddress, out string nicIpAddress,
            ref List<string> httpXAddresses, ref List<string> httpsXAddresses, ref List<string> listenIPAddresses)
        {
            preferredIPAddress = string.Empty;
            nicIpAddress = string.Empty;

            if (null == httpXAddresses)
            {
                httpXAddresses = new List<string>();
            }

            if (null == httpsXAddresses)
            {
                httpsXAddresses = new List<string>();
            }

            if (null == listenIPAddresses)
            {
                listenIPAddresses = new List<string>();
            }

            if (null == edm || null == edm.ListenUris || 0 == edm.ListenUris.Count)
            {
                Dbg.ErrorTrace("NullArgumentException: edm (or edm.ListenUri, or empty edm.ListenUri) via {0}", searchNIC);
                onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
                return;
            }

            // get preferred and acute info from ExtensionLocalIPAddress and ExtensionRemoteIPAddress
            string acuteIPAddress = onvifDiscovery.ExtensionLocalIPAddress(edm);
            string preferredAddress = onvifDiscovery.ExtensionRemoteIPAddress(edm);
            string preferredMAC = onvifDiscovery.ExtensionRemoteMACAddress(edm);
            if (!string.IsNullOrEmpty(preferredAddress))
            {
                preferredIPAddress = preferredAddress;
            }
            if (!string.IsNullOrEmpty(acuteIPAddress))
            {
                nicIpAddress = acuteIPAddress;
            }

            // loop through ListenUris to fill in the service addresses
            bool preferIPv6 = NetUtilities.IsIPv6(searchNIC);
            int countIPv6 = 0; // when working with a ListenUri, it should contain only one type of address.
            int countIPv4 = 0; // its sibling can not appear.
            string unused = String.Join(" ", edm.ListenUris);
            foreach (Uri uri in edm.ListenUris)
            {
                listenIPAddresses.Add(uri.Host);

                bool isIPv6 = NetUtilities.IsIPv6(uri.Host);
                if (isIPv6) { ++countIPv6; } else { ++countIPv4; }
                
                if (String.IsNullOrEmpty(preferredIPAddress) && preferIPv6 == isIPv6)
                {
                    preferredIPAddress = uri.Host;
                }

                if (uri.Scheme.Equals("http"))
                {
                    httpXAddresses.Add(uri.AbsoluteUri);
                }
                if (uri.Scheme.Equals("https"))
                {
                    httpsXAddresses.Add(uri.AbsoluteUri);
                }
            }

            if ((preferIPv6 && 1 != countIPv6) || (!preferIPv6 && 1 != countIPv4))
            {
                Dbg.WarningTrace("ArgumentException: edm.ListenUri ambiguous via {0}", searchNIC);
                onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
            }

            if (string.IsNullOrEmpty(preferredIPAddress) && listenIPAddresses.Count != 0)
            {
                preferredIPAddress = listenIPAddresses[0]; //set to first in the list, GetDeviceInfo will attempt the second if first fails even if not supported
                Dbg.InfoTrace("NVT device defaults: {0}", preferredIPAddress);
            }

            NetUtilities.NicInfoSummary nicInfo = null;
            if (!String.IsNullOrEmpty(searchNIC))
            {
                nicInfo = NetUtilities.GetNicInfo((String.IsNullOrEmpty(acuteIPAddress) ? searchNIC : acuteIPAddress));
            }
            else
            {
                Dbg.ErrorTrace("ArgumentNullException: NULL searchNIC! Code must GUESS which NIC to use!");
            }
            if (String.IsNullOrEmpty(nicIpAddress))
            {
                nicIpAddress = ((null != nicInfo && null != nicInfo.IpAddress) ? nicInfo.IpAddress.ToString() : null);
            }
            // override the nicIpAddress preferentially
            if (string.IsNullOrEmpty(nicIpAddress))
            {
                Dbg.WarningTrace("failed to identify NIC from Search: {0}", (String.IsNullOrEmpty(searchNIC) ? "anyNIC" : searchNIC));
                nicInfo = NetUtilities.GetNicInfoForNeighbor(preferredIPAddress, NetUtilities.MACAddressFromIPAddress(preferredIPAddress, Program.SelectedSubnetList), Program.SelectedSubnetList);
                nicIpAddress = ((null != nicInfo && null != nicInfo.IpAddress) ? nicInfo.IpAddress.ToString() : null);
                if (string.IsNullOrEmpty(nicIpAddress))
                {
                    Dbg.WarningTrace("failed to identify NIC from Search for Neighbor: {0}", preferredIPAddress);
                }
                else
                {
                    Dbg.DebugTrace("identified NIC as {0} from Search for Neighbor: {1}", nicIpAddress, preferredIPAddress);
                }
            }
            if (string.IsNullOrEmpty(nicIpAddress))
            {
                Dbg.WarningTrace("could not determine subnet address from {0}, using probed subnet address: {1}, try using subnet: {2}", preferredIPAddress, searchNIC, probedIPAddress);
                nicIpAddress = probedIPAddress;
                nicInfo = NetUtilities.GetNicInfo(probedIPAddress);
                if (null == nicInfo)
                {
                    Dbg.WarningTrace("failed to identify NIC from Probed: {0}", probedIPAddress);
                    return;
                }
                nicIpAddress = nicInfo.IpAddress.ToString();
                Dbg.DebugTrace("identified NIC as {0} from Search for Neighbor: {1}", nicIpAddress, preferredIPAddress);
            }
        }

        private static void AddNewDevice(EndpointDiscoveryMetadata edm, string searchNIC)
        {
            DateTime added = DateTime.Now;

            bool preferIPv6 = NetUtilities.IsIPv6(searchNIC);
            bool edmBye = IsEndpointDiscoveryMetadataBye(edm);

            int foundIndex = IndexInBaseDevices(edm, true);
            if (0 <= foundIndex && !edmBye)
            {
                BaseDeviceInfo theItem = baseDevices[foundIndex];
                if (null != theItem)
                {
                    Dbg.DebugTrace("urnuuid seen before: {0} => {1}", edm.Address, String.Join(" ", edm.ListenUris));
                    // we have seen it exactly!
                    if (0 == CompareEndpointDiscoveryMetadata(theItem.edm, edm, false))
                    {
                        Dbg.WarningTrace("EDM seen before: {0} => {1}", edm.Address, String.Join(" ", edm.ListenUris));
                        Device dev = Devices.Instance.GetDevice(edm.Address.ToString());
                        if (null != dev && preferIPv6 == NetUtilities.IsIPv6(dev.SubnetIpAddress))
                        {
                            Dbg.WarningTrace("Device seen before: {0}", dev);
                            dev.FoundOnLatestSearch = true;
                            Dbg.WarningTrace("reporting old: {0}", dev);
                            FireDeviceAddedEvent(dev);
                            return;
                        }
                    }
                }
            }

            if (onvifDiscovery.IsNetworkVideoTransmitter(edm))
            {
                Dbg.InfoTrace("NVT device detected: {0} via {1}", edm.Address, searchNIC);
                OnvifDeviceMgmtService onvifDeviceMgmtService = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
                OnvifDevice newDevice = null;
                newDevice = onvifDeviceMgmtService.GetDeviceInfo(edm, searchNIC);
                if (null == newDevice)
                {
                    Dbg.ErrorTrace("Failed to create OnvifDevice from {0} via {1}", edm.Address, searchNIC);
                    onvifDiscovery.DbgTrace_EndpointDiscoveryMetadata(edm);
                    return;
                }
                AddNewDevice(newDevice, searchNIC);
            }
        }

        private static void AddNewDevice(OnvifDevice newDevice, string searchNIC)
        {
            DateTime added = DateTime.Now;
            string preferredIPAddress = string.Empty, nicIpAddress = string.Empty;
            bool basicCredentials = false;
            List<string> httpXAddresses = new List<string>(), httpsXAddresses = new List<string>(), listenIPAddresses = new List<string>();
            ExtractServiceAddresses(newDevice.MetaData, searchNIC, out preferredIPAddress, out nicIpAddress, ref httpXAddresses, ref httpsXAddresses, ref listenIPAddresses);

            // get preferred and acute info from ExtensionLocalIPAddress and ExtensionRemoteIPAddress
            if (null != newDevice.MetaData)
            {
                string acuteIPAddress = onvifDiscovery.ExtensionLocalIPAddress(newDevice.MetaData);
                string preferredAddress = onvifDiscovery.ExtensionRemoteIPAddress(newDevice.MetaData);
                string preferredMAC = onvifDiscovery.ExtensionRemoteMACAddress(newDevice.MetaData);

                if (!String.IsNullOrEmpty(acuteIPAddress))
                {
                    if (0 != NetUtilities.CompareIPAddress(acuteIPAddress, newDevice.SubnetIpAddress))
                    {
                        Dbg.DebugTrace("Accurate SubnetIpAddress is: {0} old value = {1}", acuteIPAddress, newDevice.SubnetIpAddress);
                    }
                    newDevice.ForceSubnetIpAddress = acuteIPAddress;
                }
                if (!String.IsNullOrEmpty(preferredAddress))
                {
                    if (0 != NetUtilities.CompareIPAddress(preferredAddress, newDevice.IpAddress))
                    {
                        Dbg.DebugTrace("Accurate IpAddress is: {0} old value = {1}", preferredAddress, newDevice.IpAddress);
                    }
                    newDevice.ForceIpAddress = preferredAddress;
                }
                if (!String.IsNullOrEmpty(preferredMAC))
                {
                    if (0 != NetUtilities.CompareMacAddress(preferredMAC, newDevice.MacAddress))
                    {
                        Dbg.DebugTrace("Accurate MacAddress is: {0} old value = {1}", preferredMAC, newDevice.MacAddress);
                    }
                    newDevice.ForceMacAddress = preferredMAC;
                }
            }

            if (!newDevice.InformationObtained)
            {
                Dbg.ErrorTrace("NO INFO, likely the rest will fail: {0}", preferredIPAddress);
            }

            // 2016.07.11: Melralin hasn't disabled the ONVIF portion of their firmware.
            // We need to cheat and treat the device as a CGI only device, circumventing the existing "OnvifControl::AddNewDevice" code.
            Device altMelralinDevice = null;
            if (Devices.IsDeviceCgiOnly(newDevice))
            {
                Dbg.WarningTrace("CGI Only Device! Aborting ONVIF Discovery!");
                Dbg.WarningTrace(".HardwareID   : {0}", newDevice.HardwareID);
                Dbg.WarningTrace(".IPAddress    : {0}", newDevice.IpAddress);
                Dbg.WarningTrace(".MACAddress   : {0}", newDevice.MacAddress);
                Dbg.WarningTrace(".Manufacturer : {0}", newDevice.Manufacturer);
                Dbg.WarningTrace(".Model        : {0}", newDevice.Model);
                Dbg.WarningTrace(".SerialNumber : {0}", newDevice.SerialNumber);
                Dbg.WarningTrace(".UrnUuid      : {0}", newDevice.UrnUuid);
                if (!Devices.Instance.DeviceExists(newDevice.IpAddress, newDevice.MacAddress, newDevice.SubnetIpAddress))
                {
                    Dbg.WarningTrace("CHEATING: fetching the CGI personality for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                    altMelralinDevice = MelralinControl.CreateNewDevice(newDevice.SubnetIpAddress, newDevice.MacAddress, newDevice.IpAddress, newDevice.HttpPort, newDevice.Username, newDevice.Password);
                    if (null == altMelralinDevice)
                    {
                        Dbg.ErrorTrace("Failed to fetch the CGI personality for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                    }
                    else
                    {
                        altMelralinDevice.FoundOnLatestSearch = true;
                        if (!DeviceControl.InstanceMelralin.DetermineSecurity(altMelralinDevice))
                        {
                            Dbg.ErrorTrace("Issues determining security for the CGI personality for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                        }
                        else
                        {
                            if (!DeviceControl.InstanceMelralin.PopulateDevice(altMelralinDevice))
                            {
                                Dbg.ErrorTrace("Issues populating the CGI personality for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                            }
                            if (null == altMelralinDevice.Snapshot)
                            {
                                altMelralinDevice.Snapshot = DeviceControl.Instance.GetSnapshot(altMelralinDevice);
                            }
                            if (null == altMelralinDevice.Snapshot)
                            {
                                Dbg.ErrorTrace("Issues populating the CGI snapshot for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                            }
                        }
                    }
                }
                else
                {
                    Dbg.DebugTrace("Device already exists for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
                    return;
                }
            }
            if (null != altMelralinDevice)
            {
                // Send information to the application
                Dbg.DebugTrace("report, after refreshing: {0}", altMelralinDevice);
                FireDeviceAddedEvent(altMelralinDevice);
                Dbg.InfoTrace(Dbg.TraceLevel.Info, "Onvif.ProbeDevice: {0} : {1}", (DateTime.Now - added), altMelralinDevice.ToString());
                SyslogClient.Instance.Send(SyslogFacility.Application, SyslogSeverity.Informational, "Onvif.ProbeDevice: {0} : {1}", (DateTime.Now - added), altMelralinDevice.ToString());
                return;
            }

            OnvifMediaService media = new OnvifMediaService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            // Get the default profile of the device
            string username = newDevice.Username, password = newDevice.Password;
            newDevice.DefaultMediaProfile = media.GetDefaultProfileToken(newDevice);
            // Get the snapshot Uri of the device
            newDevice.SnapshotUri = media.GetSnapshotUri(newDevice, newDevice.DefaultMediaProfile);
            // Get the snapshot image of the device
            newDevice.Snapshot = InstanceOnvif.GetSnapshot(newDevice);
            if (null == newDevice.Snapshot)
            {
                Dbg.ErrorTrace("Issues populating the ONVIF snapshot for: {0} via {1}", newDevice.IpAddress, newDevice.SubnetIpAddress);
            }

            // Set all the relevant info...
            newDevice.OnvifSecureXAddress = String.Join(" ", httpsXAddresses);
            newDevice.Types = String.Join(" ", newDevice.MetaData.ContractTypeNames);
            newDevice.Scope = string.Empty;
            foreach (Uri scope in newDevice.MetaData.Scopes)
            {
                if (!string.IsNullOrEmpty(newDevice.Scope))
                {
                    newDevice.Scope += " ";
                }
                newDevice.Scope += Uri.EscapeUriString(scope.AbsoluteUri);
            }

            newDevice.DeviceName = OnvifControl.GetDeviceNameFromScope(newDevice.Scope);

            string deviceName = string.Empty;
            deviceName = GetDeviceNameFromScope(newDevice);
            if (!string.IsNullOrEmpty(deviceName) && !deviceName.Equals(newDevice.DeviceName, StringComparison.OrdinalIgnoreCase))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: warning: deviceName.Hello.Scope = {1}", DiagnosticHelper.CurrentLocation, newDevice.DeviceName);
                DiagnosticHelper.DetailedWriteLine("{0}: warning: deviceName.GetScopes   = {1}", DiagnosticHelper.CurrentLocation, deviceName);
                newDevice.DeviceName = deviceName;
            }

            if (string.IsNullOrEmpty(newDevice.IpAddress) && listenIPAddresses.Count > 0)
            {
                // if preferredIP is not a IP address that we are searching on, we want to make sure to setup on on that Subnet
                bool onAppleCart = false;
                string searchSubnet = DiscoveryHelper.ExtractSubnetStringFromFullIPv4(nicIpAddress);
                foreach (string utlAddress in listenIPAddresses)
                {
                    newDevice.IpAddress = utlAddress;
                    if (utlAddress.Contains(searchSubnet))
                    {
                        onAppleCart = true;
                        Dbg.WarningTrace("GUESS that {0} is physically on the NIC {1}", utlAddress, nicIpAddress);
                        break;
                    }
                }
                if (!onAppleCart)
                {
                    Dbg.ErrorTrace("RANDOM GUESS that {0} is physically on the NIC {1}", newDevice.IpAddress, nicIpAddress);
                    // newDevice.IpAddress is random!
                }
            }

            if (String.IsNullOrEmpty(newDevice.MacAddress))
            {
                newDevice.MacAddress = onvifDiscovery.ExtensionRemoteMACAddress(newDevice.MetaData);
            }
            if (String.IsNullOrEmpty(newDevice.MacAddress))
            {
                if (DiscoveryHelper.IsRalraViaDevice(newDevice.MetaData.Address.ToString()))
                {
                    newDevice.MacAddress = DiscoveryHelper.GetMacAddressFromUUID(newDevice.MetaData.Address.ToString());
                }
                else
                {
                    newDevice.MacAddress = NetUtilities.MACAddressFromUri(String.Join(" ", newDevice.MetaData.ListenUris), Program.SelectedSubnetList);
                    if (newDevice.MacAddress.Contains(' '))
                    {
                        newDevice.CurrentStatus = DeviceStatus.DeviceConflict;
                    }
                }
            }
            if (String.IsNullOrEmpty(newDevice.SubnetIpAddress))
            {
                newDevice.SubnetIpAddress = searchNIC;
            }
            if (!newDevice.InformationObtained && SecurityType.MasterCredentials == newDevice.SecurityType)
            {
                basicCredentials = true;
            }
            Dbg.InfoTrace(Dbg.TraceLevel.Info, "Onvif.ProbeDevice: {0} : {1}", (DateTime.Now - added), newDevice.ToString());
            SyslogClient.Instance.Send(SyslogFacility.Application, SyslogSeverity.Informational, "Onvif.ProbeDevice: {0} : {1}", (DateTime.Now - added), newDevice.ToString());

            AddToBaseDeviceList(newDevice.MetaData, basicCredentials);
            Dbg.DebugTrace("report, after refreshing: {0}", newDevice);
            FireDeviceAddedEvent(newDevice);
        }
        // Bubble what we found...
        private static void AddNonNvtDevice(string xAddress)
        {
            Dbg.DebugTrace("( {0} )", xAddress);
            string ipAddress = DiscoveryHelper.ExtractIPFromServiceAddress(xAddress);
            DiagnosticHelper.WriteLine("NON ONVIF DEVICE - " + ipAddress);
            if (null != NonNvtOnvifDeviceDetectedEvent)
            {
                NonNvtDeviceArgs nndyNewDevArgs = new NonNvtDeviceArgs();
                nndyNewDevArgs.nicAddress = String.Empty;
                nndyNewDevArgs.ipAddress = ipAddress;
                nndyNewDevArgs.xAddress = xAddress;
                NonNvtOnvifDeviceDetectedEvent(null, nndyNewDevArgs);
            }
        }

        private static void DeviceOfflineCallback(object sender, AddressSpecificAnnouncementEventArgs args)
        {
            Dbg.DebugTrace("BYE from {0} via {1}", args.EndpointDiscoveryMetadata.Address, args.MulticastUri);
            lock (newQueuedDevices)
            {
                internalRemoveStaleHello(args.EndpointDiscoveryMetadata, args.NicIPAddress);
            }
            DeviceRemovedDetected(args.EndpointDiscoveryMetadata.Address.ToString());
        }

        private static void DeviceRemovedDetected(string oldUuid)
        {
            try
            {
                DiagnosticHelper.WriteLine("{0}: debug: Removed device detected: {1}", DiagnosticHelper.CurrentLocation, oldUuid);
                if (null != OnvifDeviceRemovedEvent)
                {
                    RemovedDeviceArgs removedDeviceArgs = new RemovedDeviceArgs();
                    removedDeviceArgs.uuid = oldUuid;
                    OnvifDeviceRemovedEvent(null, removedDeviceArgs);
                }
            }
            catch (Exception ex)
            {
                DiagnosticHelper.ReportException(ex, "while processing removed device");
            }
        }

        private static string GetDeviceNameFromScope(string scope)
        {
            ReadOnlyCollection<string> friendlyNameList = GetDeviceNameListFromScope(scope);
            if (0 == friendlyNameList.Count)
            {
                return string.Empty;
            }
            return friendlyNameList[0];
        }

        private static ReadOnlyCollection<string> GetDeviceNameListFromScope(string scope)
        {
            List<string> friendlyNameList = new List<string>();
            List<KeyValuePair<string, List<string>>> scopeList = new List<KeyValuePair<string, List<string>>>();
            foreach (string scopeComponentString in scope.Split(' '))
            {
                if (scopeComponentString.StartsWith(FriendlyNameScopePrefix))
                {
                    string friendlyName = Uri.UnescapeDataString(scopeComponentString.Substring(FriendlyNameScopePrefix.Length));
                    // 2016.06.24: See Console Test "SurroundUrlXmlCdata" for Issue
                    if (friendlyName.Contains("%"))
                    {
                        friendlyName = Uri.UnescapeDataString(friendlyName);
                    }
                    if (!friendlyNameList.Any(X=>X.Equals(friendlyName)))
                    {
                        friendlyNameList.Add(friendlyName);
                    }
                    continue;
                }
                if (scopeComponentString.StartsWith(ScopePrefix))
                {
                    string keyValue = scopeComponentString.Substring(ScopePrefix.Length);
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        continue;
                    }
                    int valueStart = keyValue.IndexOf('/');
                    if (valueStart < 0)
                    {
                        continue;
                    }
                    string key = keyValue.Substring(0, valueStart);
                    string value = Uri.UnescapeDataString(keyValue.Substring(valueStart + 1));
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    // 2016.06.24: See Console Test "SurroundUrlXmlCdata" for Issue
                    if (value.Contains("%"))
                    {
                        value = Uri.UnescapeDataString(value);
                    }
                    bool found = false;
                    foreach (KeyValuePair<string, List<string>> dataPair in scopeList)
                    {
                        if (dataPair.Key.Equals(key))
                        {
                            found = true;
                            dataPair.Value.Add(value);
                            break;
                        }
                    }
                    if (!found)
                    {
                        scopeList.Add(new KeyValuePair<string, List<string>>(key, new List<string>(new string[] { value })));
                    }
                }
            }
            return friendlyNameList.AsReadOnly();
        }

        public static string GetDeviceNameFromScope(OnvifDevice device)
        {
            string enforcedName = string.Empty, fixedName = string.Empty, defaultName = string.Empty;

            List<KeyValuePair<string, List<string>>> urlTable = new List<KeyValuePair<string, List<string>>>();

            // 2016.06.24: Redundantly querying the ONVIF Server for specific data means looping through scope tables to find what I need:
            OnvifDeviceMgmtService s3 = new OnvifDeviceMgmtService(DeviceControl.MasterUsername, DeviceControl.MasterPassword);
            ReadOnlyCollection<ScopeInfo> scopeTable = null;
            scopeTable = s3.GetScopes(device);
            if (null == scopeTable)
            {
                return string.Empty;
            }

            // 2016.06.24: We don't know where the known scopes reside in the list, so we can't skip
            // enumerations fore the secondary table:
            for (int i = 0; i < scopeTable.Count; ++i)
            {
                string theScopeString = scopeTable[i].Url;
                if (string.IsNullOrEmpty(theScopeString))
                {
                    Dbg.WarningTrace("Scope[{0}] is empty!", i);
                    continue;
                }
                // 2016.06.24: I copied this logic from above; the IF is inverted and the tests focus on the friendlynames:
                //             actionable results so far just assist in building the 2D table.
                if (!theScopeString.StartsWith(FriendlyNameScopePrefix))
                {
                    if (theScopeString.Length < ScopePrefix.Length)
                    {
                        Dbg.WarningTrace("Scope[{0}] too short: \"{1}\"", i, theScopeString);
                        continue;
                    }
                    string keyValue = theScopeString.Substring(ScopePrefix.Length);
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        continue;
                    }
                    int valueStart = keyValue.LastIndexOf('/');
                    if (valueStart < 0)
                    {
                        continue;
                    }
                    string key = keyValue.Substring(0, valueStart);
                    string value = keyValue.Substring(valueStart + 1);
                    if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                    {
                        continue;
                    }
                    // 2016.06.24: Fetch or create row (key@value[0], ... , value[n]):
                    bool found = false;
                    foreach (KeyValuePair<string, List<string>> dataPair in urlTable)
                    {
                        if (dataPair.Key.Equals(key))
                        {
                            found = true;
                            dataPair.Value.Add(value);
                            break;
                        }
                    }
                    // 2016.06.24: Insert new row (key@value):
                    if (!found)
                    {
                        urlTable.Add(new KeyValuePair<string, List<string>>(key, new List<string>(new string[] { value })));
                    }
                }
            }

            // 2016.06.24: Data Flow Collation Starts Here
            for (int i = 0; i < scopeTable.Count; ++i)
            {
                string theScopeString = scopeTable[i].Url;
                if (string.IsNullOrEmpty(theScopeString))
                {
                    Dbg.WarningTrace("Scope[{0}] is empty!", i);
                    continue;
                }
                if (theScopeString.StartsWith(FriendlyNameScopePrefix))
                {
                    ScopeInfo scopeInfo = scopeTable[i];
                    string friendlyName = GetDeviceNameFromScope(scopeInfo.Url);
                    if (!string.IsNullOrEmpty(friendlyName))
                    {
                        if (string.IsNullOrEmpty(defaultName))
                        {
                            defaultName = friendlyName;
                        }

                        if (scopeInfo.Fixed)
                        {
                            if (string.IsNullOrEmpty(fixedName))
                            {
                                fixedName = friendlyName;
                            }
                            else
                            {
                                DiagnosticHelper.DetailedWriteLine("{0}: debug: additional {1} name: {2}", DiagnosticHelper.CurrentLocation,
                                    " Fixed", friendlyName);
                            }
                        }

                        if (scopeInfo.Configurable)
                        {
                            if (string.IsNullOrEmpty(enforcedName))
                            {
                                enforcedName = friendlyName;
                            }
                            else
                            {
                                DiagnosticHelper.DetailedWriteLine("{0}: debug: additional {1} name: {2}", DiagnosticHelper.CurrentLocation,
                                    "!Fixed", friendlyName);
                            }
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(enforcedName))
            {
                return enforcedName;
            }
            if (!string.IsNullOrEmpty(fixedName))
            {
                DiagnosticHelper.DetailedWriteLine("{0}: debug: == {1} : {2}", DiagnosticHelper.CurrentLocation, " Fixed", fixedName);
                return fixedName;
            }
            DiagnosticHelper.DetailedWriteLine("{0}: debug: == {1} : {2}", DiagnosticHelper.CurrentLocation, " Only!", defaultName);
            return defaultName;
        }

        private static void AddToBaseDeviceList(EndpointDiscoveryMetadata edm, bool updateDevice)
        {
            bool edmBye = IsEndpointDiscoveryMetadataBye(edm);

            lock (baseDevices)
            {
                int i = -1;
                if (edmBye)
                {
                    i = IndexInBaseDevices(edm, false);
                }
                else
                {
                    i = IndexInBaseDevices(edm, true);
                }
                if (i >= 0)
                {
                    baseDevices[i].itemNeedsUpdated = updateDevice;
                    return;
                }
                    
                DelFromBaseDeviceList(edm.Address.ToString());
                BaseDeviceInfo bdi = new BaseDeviceInfo();
                bdi.edm = edm;
                bdi.itemNeedsUpdated = updateDevice;
                baseDevices.Add(bdi);
            }
        }

        public static void DelFromBaseDeviceList(string urnuuid)
        {
            lock (baseDevices)
            {
                int index = baseDevices.Count;
                while (--index >= 0)
                {
                    if (urnuuid.Equals(baseDevices[index].edm.Address.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        baseDevices.RemoveAt(index);
                    }
                }
            }
        }

        private static int IndexInBaseDevices(EndpointDiscoveryMetadata edm)
        {
            return IndexInBaseDevices(edm, false);
        }

        private static int IndexInBaseDevices(EndpointDiscoveryMetadata edm, bool exact)
        {
            lock (baseDevices)
            {
                for (int result = 0; result < baseDevices.Count; ++result)
                {
                    BaseDeviceInfo item = baseDevices[result];
                    if (exact)
                    {
                        if (0 != CompareEndpointDiscoveryMetadata(item.edm, edm, false))
                        {
                            continue;
                        }
                        return result;
                    }
                    if (item.edm.Address.ToString().Equals(edm.Address.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // do the lists contain the same URIs? if so, we're done here
                        if (item.edm.ListenUris.Count == edm.ListenUris.Count)
                        {
                            int j = 0;
                            for (j = 0; j < edm.ListenUris.Count; ++j)
                            {
                                if (!item.edm.ListenUris[j].AbsoluteUri.Equals(edm.ListenUris[j].AbsoluteUri, StringComparison.OrdinalIgnoreCase))
                                {
                                    break;
                                }
                            }
                            if (j >= edm.ListenUris.Count)
                            {
                                return result;
                            }
                        }
                    }
                }
            }
            return -1;
        }

        private static BaseDeviceInfo FindInBaseDevices(EndpointDiscoveryMetadata edm)
        {
            return FindInBaseDevices(edm.Address.ToString());
        }

        private static BaseDeviceInfo FindInBaseDevices(string urnUuid)
        {
            BaseDeviceInfo retVal = null;
            int retIdx = -1;
            lock (baseDevices)
            {
                for (int ix = 0; ix < baseDevices.Count; ++ix)
                {
                    BaseDeviceInfo item = baseDevices[ix];
                    if (item.edm.Address.ToString().Equals(urnUuid, StringComparison.OrdinalIgnoreCase))
                    {
                        Dbg.DebugTrace("found : [{0,2}] {1} => {2}", ix, item.edm.Address, String.Join(" ", item.edm.ListenUris));
                        if (null == retVal)
                        {
                            retVal = item;
                            retIdx = ix;
                        }
                    }
                }
            }
            if (null != retVal)
            {
                Dbg.DebugTrace("result: [{0,2}] {1} => {2}", retIdx, retVal.edm.Address, String.Join(" ", retVal.edm.ListenUris));
            }
            return retVal;
        }

        public static int CompareEndpointDiscoveryMetadata(EndpointDiscoveryMetadata edm1, EndpointDiscoveryMetadata edm2)
        {
            return CompareEndpointDiscoveryMetadata(edm1, edm2, true);
        }
        private static int CompareEndpointDiscoveryMetadata(EndpointDiscoveryMetadata edm1, EndpointDiscoveryMetadata edm2, bool orderInsensitive)
        {
            if (null == edm1 && null == edm2)
            {
                return 0;
            }
            else if (null == edm1 && null != edm2)
            {
                return -1;
            }
            else if (null != edm1 && null == edm2)
            {
                return 1;
            }

            int retVal = String.Compare(edm1.Address.ToString(), edm2.Address.ToString(), true);
            if (0 != retVal)
            {
                return retVal;
            }

            retVal = CompareCollectionUri(edm1.ListenUris, edm2.ListenUris, orderInsensitive);
            if (0 != retVal)
            {
                return retVal;
            }

            retVal = CompareCollectionXmlQualifiedName(edm1.ContractTypeNames, edm2.ContractTypeNames, orderInsensitive);
            if (0 != retVal)
            {
                return retVal;
            }

            retVal = CompareCollectionScopes(edm1.Scopes, edm2.Scopes, orderInsensitive);
            if (0 != retVal)
            {
                return retVal;
            }

            return 0;
        }
        private static int CompareCollectionUri(Collection<Uri> c1, Collection<Uri> c2, bool orderInsensitive)
        {
            List<string> e1 = new List<string>();
            foreach (Uri entry in c1)
            {
                e1.Add(entry.AbsoluteUri);
            }
            List<string> e2 = new List<string>();
            foreach (Uri entry in c2)
            {
                e2.Add(entry.AbsoluteUri);
            }

            if (e1.Count > e2.Count)
            {
                return 1;
            }
            else if (e1.Count < e2.Count)
            {
                return -1;
            }

            if (orderInsensitive)
            {
                e1.Sort();
                e2.Sort();
            }

            for (int x = 0; x < e1.Count; ++x)
            {
                int retVal = NetUtilities.CompareIPAddress(e1[x], e2[x]);
                if (0 != retVal)
                {
                    return retVal;
                }
                retVal = Uri.Compare(NetUtilities.RebuildUri(e1[x]), NetUtilities.RebuildUri(e2[x]), UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase);
                if (0 != retVal)
                {
                    return retVal;
                }
            }

            return 0;
        }

        private static int CompareCollectionXmlQualifiedName(Collection<XmlQualifiedName> c1, Collection<XmlQualifiedName> c2, bool orderInsensitive)
        {
            List<string> e1 = new List<string>();
            foreach (XmlQualifiedName entry in c1)
            {
                e1.Add(entry.Name);
            }
            List<string> e2 = new List<string>();
            foreach (XmlQualifiedName entry in c2)
            {
                e2.Add(entry.Name);
            }

            return CompareListString(e1, e2, orderInsensitive);
        }

        private static int CompareCollectionScopes(Collection<Uri> c1, Collection<Uri> c2, bool orderInsensitive)
        {
            List<string> e1 = new List<string>();
            foreach (Uri entry in c1)
            {
                e1.Add(entry.AbsoluteUri);
            }
            List<string> e2 = new List<string>();
            foreach (Uri entry in c2)
            {
                e2.Add(entry.AbsoluteUri);
            }

            return CompareListString(e1, e2, orderInsensitive);
        }

        private static int CompareListString(List<string> c1, List<string> c2, bool orderInsensitive)
        {
            List<string> e1 = new List<string>(c1);
            List<string> e2 = new List<string>(c2);

            if (e1.Count > e2.Count)
            {
                return 1;
            }
            else if (e1.Count < e2.Count)
            {
                return -1;
            }

            if (orderInsensitive)
            {
                e1.Sort();
                e2.Sort();
            }

            for (int x = 0; x < e1.Count; ++x)
            {
                int retVal = String.Compare(e1[x], e2[x], true);
                if (0 != retVal)
                {
                    return retVal;
                }
            }

            return 0;
        }

        private static bool IsEndpointDiscoveryMetadataBye(EndpointDiscoveryMetadata edm)
        {
            if (null == edm || null == edm.Address || null == edm.Address.Uri || String.IsNullOrEmpty(edm.Address.Uri.AbsoluteUri))
            {
                ;
            }
            else if (null != edm.ListenUris && 0 < edm.ListenUris.Count)
            {
                ;
            }
            else if (null != edm.ContractTypeNames && 0 < edm.ContractTypeNames.Count)
            {
                ;
            }
            else if (null != edm.Scopes && 0 < edm.Scopes.Count)
            {
                ;
            }
            else
            {
                return true;
            }
            return false;
        }
    }

}
